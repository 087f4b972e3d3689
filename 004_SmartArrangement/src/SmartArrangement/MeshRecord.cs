/*
 * Holds one loaded mesh with its transformation, file name, display colors and attached algorithm
 * display objects, and exposes them to a property grid through ComponentModel attributes.
 * Browsable(false) hides a member from the grid, and ReadOnly(true) shows it but blocks edits.
 */
using System.Collections.Generic;
using MyGeometry;
using System.Drawing;


using System.ComponentModel;
using System.Windows.Forms;

namespace SmartArrangement
{
    public class MeshRecord
    {
        [Browsable(false)]
        public Mesh Mesh { get; set; }

        [Browsable(false)]
        public Matrix4d CurrentTransformation { get; set; }

        [Category("Model Info")]
        [ReadOnly(true)]
        public string Filename { get; set; }

        [ReadOnly(true)]
        public string objName { get; set; }

        /// <summary>
        /// Reads straight from Mesh, so Mesh must be set.
        /// </summary>
        [Category("Model Info")]
        public int VertexCount { get { return Mesh.VertexCount; } }

        [Category("Model Info")]
        public int FaceCount { get { return Mesh.FaceCount; } }

        Color modelColor = Color.Tan;
        [Category("Model Info")]
        public Color ModelColor
        {
            get
            {
                return modelColor;
            }
            set
            {
                // Setting the color redraws the mesh view at once through the main form;
                // BackgroundColor does the same.
                modelColor = value;
                Program.GetFormMain().GetMeshView().Refresh();
            }
        }

        Color backgroundColor = Color.White;
        [Category("Model Info")]
        public Color BackgroundColor
        {
            get
            {
                return backgroundColor;
            }
            set
            {
                backgroundColor = value;
                Program.GetFormMain().GetMeshView().Refresh();
            }
        }

        [Browsable(false)]
        public List<MeshView.IMeshDisplay> AlgorithmObjects { get; set; }
        public byte TabIndex;
        /// <summary>
        /// Starts with the identity transformation and an empty display list so that neither is
        /// null.
        /// </summary>
        public MeshRecord(Mesh m) {
            Mesh = m;
            CurrentTransformation = Matrix4d.IdentityMatrix();
            AlgorithmObjects = new List<MeshView.IMeshDisplay>();
        }
    }
}
