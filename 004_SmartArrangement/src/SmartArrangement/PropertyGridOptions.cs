/*
 * Settings objects whose constructors fill in defaults, shaped for display in a PropertyGrid:
 * CategoryAttribute groups properties under headings, and the digit prefixes order those headings
 * because the grid sorts categories by name.
 */
using System.ComponentModel;

namespace SmartArrangement
{
    /// <summary>
    /// Name and type for a saved component, defaulting to "Unknown" and ComponentType.Meta.
    /// </summary>
    public class ComponentSaveOptions
    {
        public ComponentType ComponentType { get; set; }
        public string ComponentName { get; set; }
        public ComponentSaveOptions()
        {
            ComponentName = "Unknown";
            ComponentType = ComponentType.Meta;
        }
    }

    public class MixClassOption
    {
        [CategoryAttribute("0. Calss Options")]
        public string sourceClass { get; set; }
        [CategoryAttribute("0. Calss Options")]
        public string targetClass { get; set; }
        [CategoryAttribute("1. Other Options")]
        public int synthesisTargetNumber { get; set; }
        [CategoryAttribute("1. Other Options")]
        public bool runonetime { get; set; }

        /// <summary>
        /// The class names are free strings defaulting to table and chair; synthesisTargetNumber
        /// defaults to 10 and runonetime to false.
        /// </summary>
        public MixClassOption()
        {
            this.sourceClass = "table";
            this.targetClass = "chair";
            this.synthesisTargetNumber = 10;
            this.runonetime = false;
        }
    }

    public class GraphMatchOption
    {
        /// <summary>
        /// Switches not set in the constructor (both Evaluate flags and the D2 and M1M2M3 visualize
        /// flags) start false.
        /// </summary>
        [CategoryAttribute("0. Switches")]
        public bool EvaluateWithRandomSelection { get; set; }
        [CategoryAttribute("0. Switches")]
        public bool EvaluateWithRandomSpliting { get; set; }
        [CategoryAttribute("0. Switches")]
        public bool ProcessWithBinary { get; set; }
        [CategoryAttribute("0. Switches")]
        public bool VisualizeEmbeddingOnly { get; set; }
        /// <summary>
        /// An integer grouped with the boolean switches; it defaults to 10.
        /// </summary>
        [CategoryAttribute("0. Switches")]
        public int DensityWindowSize { get; set; }
        [CategoryAttribute("0. Switches")]
        public bool VisualizeD2EmbeddingOnly { get; set; }
        [CategoryAttribute("0. Switches")]
        public bool VisualizeM1M2M3Only { get; set; }

        [CategoryAttribute("2. Optimization Options")]
        public bool DoMRF { get; set; }
        [CategoryAttribute("2. Optimization Options")]
        public bool OptimizeK { get; set; }
        [CategoryAttribute("2. Optimization Options")]
        public int ClusterNumber { get; set; }
        [CategoryAttribute("1. Calss Options")]
        public int ConfigNumber { get; set; }
        [CategoryAttribute("1. Calss Options")]
        public ClassName ClassName { get; set; }
        [CategoryAttribute("1. Calss Options")]
        public double DescriptorDistanceThreshold { get; set; }
        [CategoryAttribute("1. Calss Options")]
        public double DescriptorPercentageThreshold { get; set; }
        [CategoryAttribute("1. Calss Options")]
        public double Sigma2 { get; set; }
        [CategoryAttribute("1. Calss Options")]
        public double ContactDistanceThreshold { get; set; }
        /// <summary>
        /// Both NumModels2Test and NumModels2Evaluate default to 0, while MAXGRAPHNODESIZE defaults
        /// to 10.
        /// </summary>
        [CategoryAttribute("3. Parameters")]
        public int NumModels2Test { get; set; }
        [CategoryAttribute("3. Parameters")]
        public int MAXGRAPHNODESIZE { get; set; }
        [CategoryAttribute("4. Evaluation")]
        public double NumModels2Evaluate { get; set; }

        public GraphMatchOption()
        {
            ProcessWithBinary = false;
            DensityWindowSize = 10;
            OptimizeK = true;
            DoMRF = true;
            ConfigNumber = 2;
            ClusterNumber = 3;
            DescriptorDistanceThreshold = 0.15;
            DescriptorPercentageThreshold = 0.10;
            ClassName = ClassName.CHAIR;
            VisualizeEmbeddingOnly = false;

            NumModels2Test = 0;

            NumModels2Evaluate = 0;
            MAXGRAPHNODESIZE = 10;
            Sigma2 = 0.01;
            ContactDistanceThreshold = 0.01;
        }

    }

    public class SegmentIndexOption
    {
        public int SegmentIndex { get; set; }
        public SegmentIndexOption()
        {
            // The segment number defaults to 1.
            SegmentIndex = 1;
        }
    }

    public class VisualizationOption
    {
        [CategoryAttribute("0. haha")]
        public int NX { get; set; }
        [CategoryAttribute("0. haha")]
        public int NY { get; set; }
        [CategoryAttribute("0. haha")]
        public double blendRatio { get; set; }
        [CategoryAttribute("0. haha")]
        public int NumGrphas2Remove { get; set; }
        /// <summary>
        /// NX and NY default to 15, blendRatio to 1.5 and NumGrphas2Remove to 0.
        /// </summary>
        public VisualizationOption()
        {
            NX = 15;
            NY = 15;
            blendRatio = 1.5;
            NumGrphas2Remove = 0;
        }


    }



}
