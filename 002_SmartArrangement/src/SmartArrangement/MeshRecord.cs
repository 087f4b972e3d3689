/*
 * Wraps a Mesh with its transformation, file and object names, display colors and a list of
 * display objects. Its System.ComponentModel attributes steer how a PropertyGrid shows these:
 * Browsable(false) hides a property, ReadOnly(true) blocks editing and Category groups entries.
 */
using System.Collections.Generic;
using System.ComponentModel;

using MyGeometry;
using MeshView;

using Microsoft.Xna.Framework;

namespace SmartArrangement
{
    public class MeshRecord
    {
        Mesh mesh;
        [Browsable(false)]
        public Mesh Mesh { get { return mesh; } set { mesh = value; } }
        Matrix4d currentTransformation;
        [Browsable(false)]
        public Matrix4d CurrentTransformation { get { return currentTransformation; } set { currentTransformation = value; } }
        string filename;
        [ReadOnly(true)]
        [Category("Model Info")]
        public string Filename { get { return filename; } set { filename = value; } }
        string objectName;
        [ReadOnly(true)]
        public string objName { get { return objectName; } set { objectName = value; } }
           
        /// <summary>
        /// Both counts are read through Mesh on every access, so they follow the current mesh and
        /// need Mesh to be set.
        /// </summary>
        [Category("Model Info")]
        public int VertexCount { get { return Mesh.VertexCount; } }
        [Category("Model Info")]
        public int FaceCount { get { return Mesh.FaceCount; } }

        System.Drawing.Color modelColor = System.Drawing.Color.Tan;
        System.Drawing.Color backgroundColor = System.Drawing.Color.White;
        /// <summary>
        /// Setting either color repaints the mesh view at once through the main form, so the main
        /// form and its view must exist before these setters run.
        /// </summary>
        [Category("Model Info")]
        public System.Drawing.Color ModelColor { get { return modelColor; } set { modelColor = value; Program.GetFormMain().GetMeshView().Refresh(); } }
        [Category("Model Info")]
        public System.Drawing.Color BackgroundColor { get { return backgroundColor; } set { backgroundColor = value; Program.GetFormMain().GetMeshView().Refresh(); } }
        [Browsable(false)]
        List<IMeshDisplay> algorithmObjects;
        [Browsable(false)]
        public List<IMeshDisplay> AlgorithmObjects { get { return algorithmObjects; } set { algorithmObjects = value; } }

        public byte TabIndex=0;
        /// <summary>
        /// Starts with an identity transformation and an empty list of display objects.
        /// </summary>
        public MeshRecord(Mesh m)
        {
            Mesh = m;
            CurrentTransformation = Matrix4d.IdentityMatrix();
            AlgorithmObjects = new List<IMeshDisplay>();
        }
    }
}
