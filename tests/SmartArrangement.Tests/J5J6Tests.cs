using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SmartArrangement.Tests
{
    /// <summary>
    /// J5 class analysis over the database and J6 figure exports. Drive paths stay as the program
    /// writes them; under MONO_IOMAP they are folders of the working folder (D:\Data\... is "D:/Data/...").
    /// </summary>
    [Collection("Program")]
    public class J5J6Tests
    {
        readonly ProgramFixture app;
        public J5J6Tests(ProgramFixture app) { this.app = app; }

        static readonly string[] Statics = { "spatialgraphs", "graphlookupmap", "graphnodelookupmap" };
        static readonly string[] ViewState = { "currgraph", "meshComponents", "metaComponents", "meshRecord",
            "currentComponentGraph", "currGraphs2Process", "opt", "paIndex" };

        static FieldInfo Field(string name)
        {
            return typeof(MeshView).GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
        }

        [Fact]
        public void ClassAnalysisGetsSimplifiesBrowsesAndSaves()
        {
            MeshView v = app.View;
            object[] saved = Statics.Concat(ViewState).Select(f => Field(f).GetValue(v)).ToArray();
            // The job simplifies graphs in place: it runs on a fresh load of the database, as the view loads it.
            MeshView.LoadSpatialGraphs();
            v.LoadContacts();
            MeshView.ComputeGraphNodeFunctionalities();
            foreach (ComponentGraph g in MeshView.spatialgraphs) { v.FindGroundTouching(g); v.FindRepetitions(g); v.BuildMetaComponents(g); }
            // the whole models GetGraphs reads from D:\Data\Model Meshes\man_made\all_models\<class>\
            ProgramFixture.CopyFolder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "D:"), "D:");
            Directory.CreateDirectory("res/CHAIR");
            try
            {
                app.AnswerNextDialog(DialogResult.OK); // GraphMatchOption, class CHAIR
                app.Click("toolStripGetGraphs_Click");
                Assert.Equal(new[] { "chair_a.obj", "chair_b.obj" }, v.currGraphs2Process.Take(2).Select(g => g.objfilename));
                ComponentGraph chair = v.currentComponentGraph;
                // the symmetric legs are one node of the simplified graph; the original keeps four parts,
                // and the parts cut from the whole model are the four boxes
                Assert.Equal(3, chair.nodes.Count);
                Assert.Equal(4, chair.originalGraph.nodes.Count);
                Assert.Equal(4, chair.meshComponents.Count);

                app.Click("toolStripButtonShowPA_Click");
                app.Click("PrevFP_Click_1"); // "<" from the first wraps to the last
                Assert.Equal(chair.allPAs.Count - 1, v.paIndex);
                Assert.Same(chair.allPAs[v.paIndex], v.currPA);
                app.Click("NextFP_Click_1");
                Assert.Same(chair.allPAs[0], v.currPA);
                app.Click("toolStripButtonShowPA_Click");

                app.AnswerNextDialog(DialogResult.OK);
                app.Click("toolStripButton1_Click");
                Assert.Equal("arrangement_eval chair_a_g.obj chair_a_g.seg chair_a_i.obj chair_a_i.seg CHAIR.txt",
                    File.ReadAllLines("res/CHAIR/chair.bat")[0]);

                app.AnswerNextDialog(DialogResult.OK);
                app.Click("toolStripButtonSaveSeg_Click");
                // PackData2Binary packs the car class: first the count of its part meshes
                Assert.Equal(4, BitConverter.ToInt32(File.ReadAllBytes("data/CAR.dat"), 0));
            }
            finally
            {
                string[] names = Statics.Concat(ViewState).ToArray();
                for (int i = 0; i < names.Length; i++) Field(names[i]).SetValue(v, saved[i]);
                Directory.Delete("D:", true);
                v.Refresh();
            }
        }

        [Fact]
        public void FigureExportsWriteAnUprightPictureAndPostScriptPages()
        {
            Directory.CreateDirectory("d:");
            try
            {
                // "Save Segmentation": the view to d:\\cap1.jpg; the double backslash leaves IOMAP a
                // file of that very name in the working folder
                app.Click("toolStripButtonExtrude_Click");
                using (Bitmap cap = new Bitmap(@"d:\\cap1.jpg"))
                {
                    // the first chair's back (blue) stands above its seat and legs (red), as on screen
                    Assert.True(MeanRow(cap, c => c.B > c.R + 15) < MeanRow(cap, c => c.R > c.B + 20));
                }
                app.Click("saveCurrentGraphToPSToolStripMenuItem_Click");
                Assert.Equal(6, Directory.GetFiles("d:", "*.ps").Length);
                // a circle per part, and the one symmetry edge (legs) after the four lines of the frame
                Assert.Equal(4, File.ReadAllLines("d:/graph_circle.ps").Count(l => l.Contains(" arc ")));
                Assert.Equal(5, File.ReadAllLines("d:/graph_symmetry_edges.ps").Count(l => l.EndsWith("lineto stroke ")));
            }
            finally
            {
                Directory.Delete("d:", true);
                File.Delete(@"d:\\cap1.jpg");
            }
        }

        static double MeanRow(Bitmap b, Func<Color, bool> pick)
        {
            double sum = 0;
            int n = 0;
            for (int y = 0; y < b.Height; y += 2)
                for (int x = 0; x < b.Width; x += 2)
                    if (pick(b.GetPixel(x, y))) { sum += y; n++; }
            Assert.True(n > 0);
            return sum / n;
        }
    }
}
