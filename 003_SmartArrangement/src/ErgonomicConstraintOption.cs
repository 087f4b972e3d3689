/*
 * Holds an editable constraint kind and numeric value through plain get/set properties; a new
 * option starts as a Height constraint with value 0.0.
 */
using System;

namespace SmartArrangement
{
	public class ErgonomicConstraintOption
	{
		private ErgonomicConstraintType constraintType;

		private double constraintValue;

		public ErgonomicConstraintType Type
		{
			get
			{
				return constraintType;
			}
			set
			{
				constraintType = value;
			}
		}

		public double Value
		{
			get
			{
				return constraintValue;
			}
			set
			{
				constraintValue = value;
			}
		}

		public ErgonomicConstraintOption()
		{
			Type = ErgonomicConstraintType.Height;
			Value = 0.0;
		}
	}
}
