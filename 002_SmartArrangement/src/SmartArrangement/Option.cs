/*
 * Holds plain settings objects whose constructors fill in defaults. The Category attributes from
 * System.ComponentModel group properties when an object is shown in a property grid, which sorts
 * categories by name, so the numeric prefixes set the display order. Symmetry simply pairs a
 * centre with an axis.
 */
using System;
using System.ComponentModel;
using MyGeometry;
namespace SmartArrangement
{
    public class Symmetry
    {
        public Vector3d center;
        public Vector3d axis;
        /// <summary>
        /// Keeps the centre and axis as given; nothing normalises the axis or checks that it is
        /// non-zero.
        /// </summary>
        public Symmetry(Vector3d c, Vector3d ax) {
            center = c;
            axis = ax;
        }
    }
	public class ComponentSaveOptions
	{
        /// <summary>
        /// Until a caller sets them, a component is named "Unknown" with type Meta. With no
        /// Category attribute, these properties appear under the grid's default category.
        /// </summary>
        public ComponentSaveOptions() {
            ComponentName = "Unknown";
            ComponentType = ComponentType.Meta;
        }
        #region Properties
        public ComponentType ComponentType { get; set; }
        public String ComponentName { get; set; }
        #endregion
    }
	public class MixClassOption
	{
		/// <summary>
		/// Category names here are shown as written, typo included, so renaming one moves the
		/// property to a different group.
		/// </summary>
		public MixClassOption()
		{
			sourceClass = "table";
			targetClass = "chair";
			synthesisTargetNumber = 10;
			runonetime = false;
		}
		
		[Category("0. Calss Options")]
		public string sourceClass { get; set; }
		[Category("0. Calss Options")]
		public string targetClass { get; set; }
		[Category("1. Other Options")]
		public int synthesisTargetNumber { get; set; }
		[Category("1. Other Options")]
		public bool runonetime { get; set; }
	}

    public class GraphMatchOption
    {
        /// <summary>
        /// Sets defaults for most properties. EvaluateWithRandomSelection,
        /// EvaluateWithRandomSpliting, VisualizeD2EmbeddingOnly and VisualizeM1M2M3Only are not
        /// assigned and start as false.
        /// </summary>
        public GraphMatchOption() {
            ProcessWithBinary = false;
            DensityWindowSize = 10;
            OptimizeK=true;
            DoMRF = true;
            ConfigNumber = 2;
            ClusterNumber = 3;
            DescriptorDistanceThreshold = 0.15;
            DescriptorPercentageThreshold = 0.1;
            ClassName = SmartArrangement.ClassName.CHAIR;
            VisualizeEmbeddingOnly = false;
	        NumModels2Test = 0;
	        NumModels2Evaluate = 0;
	        MAXGRAPHNODESIZE = 10;
	        Sigma2 = 0.01;
	        ContactDistanceThreshold = 0.01;
        }
        [Category("0. Switches")]
        public bool EvaluateWithRandomSelection { get; set; }        
        [Category("0. Switches")]
        public bool EvaluateWithRandomSpliting { get; set; }
        [Category("0. Switches")]
	    public bool ProcessWithBinary { get; set; }
        [Category("0. Switches")]
	    public bool VisualizeEmbeddingOnly { get; set; }
        [Category("0. Switches")]
	    public int DensityWindowSize { get; set; }
        [Category("0. Switches")]
        public bool VisualizeD2EmbeddingOnly { get; set; }
        [Category("0. Switches")]
        public bool VisualizeM1M2M3Only { get; set; }




        [Category("2. Optimization Options")]
	    public bool DoMRF { get; set; }
        [Category("2. Optimization Options")]
	    public bool OptimizeK { get; set; }
        [Category("2. Optimization Options")]
	    public int ClusterNumber { get; set; }
        /// <summary>
        /// Although it is declared after the optimization options, this group sorts between "0.
        /// Switches" and "2. Optimization Options" because of its "1." prefix.
        /// </summary>
        [Category("1. Calss Options")]
	    public int ConfigNumber { get; set; }
        [Category("1. Calss Options")]
	    public ClassName ClassName { get; set; }
        [Category("1. Calss Options")]
	    public double DescriptorDistanceThreshold { get; set; }
        [Category("1. Calss Options")]
	    public double DescriptorPercentageThreshold { get; set; }
        [Category("1. Calss Options")]
	    public double Sigma2 { get; set; }
        [Category("1. Calss Options")]
	    public double ContactDistanceThreshold { get; set; }
        [Category("3. Parameters")]
	    public int NumModels2Test { get; set; }
        [Category("3. Parameters")]
	    public int MAXGRAPHNODESIZE { get; set; }
        [Category("4. Evaluation")]
        public double NumModels2Evaluate { get; set; }
	}

    public class SegmentIndexOption
    {
        /// <summary>
        /// SegmentIndex starts at 1, not 0.
        /// </summary>
        public SegmentIndexOption() {
            SegmentIndex = 1;
        }
        #region Properties
        public int SegmentIndex { get; set; }
        #endregion
    }

    public class VisualizationOption{
        /// <summary>
        /// Every property sits in one category, so the grid shows them together in a single group.
        /// </summary>
        public VisualizationOption() {
            NX = 15;
            NY = 15;
            blendRatio = 1.5;
            NumGrphas2Remove = 0;
        }
        [Category("0. haha")]
        public int NX { get; set; }
        [Category("0. haha")]
        public int NY { get; set; }
        [Category("0. haha")]
        public double blendRatio { get; set; }
        [Category("0. haha")]
        public int NumGrphas2Remove { get; set; }
    }
}
