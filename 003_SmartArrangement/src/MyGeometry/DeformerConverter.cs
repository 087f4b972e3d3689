/*
 * Lets a property grid show a Deformer as an expandable object whose collapsed text comes from
 * Deformer.ToString.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using MyGeometry;
using System.Globalization;

namespace MyGeometry
{
    public class DeformerConverter : ExpandableObjectConverter
    {
        /// <summary>
        /// Reports Deformer as a supported destination type. Every other type, string included,
        /// goes to the base converter.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(Deformer)) return true;
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only conversion of a Deformer to string is handled here; any other request falls
            // through to the base class.
            if (destinationType == typeof(string) && value is Deformer)
            {
                Deformer v = (Deformer)value;
                return v.ToString();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
