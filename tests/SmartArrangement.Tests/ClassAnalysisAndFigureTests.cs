using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SmartArrangement.Tests
{
    /// <summary>
    /// Class analysis over the database and figure exports. Drive paths stay as the program
    /// writes them; under MONO_IOMAP they are folders of the working folder (D:\Data\... is "D:/Data/...").
    /// </summary>
    [Collection("Program")]
    public class ClassAnalysisAndFigureTests
    {
        readonly ProgramFixture app;
        public ClassAnalysisAndFigureTests(ProgramFixture app) { this.app = app; }

        [Fact]
        public void ClassAnalysisGetsSimplifiesBrowsesAndSaves()
        {
            app.AfterGetGraphs(v =>
            {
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
            });
        }

        [Fact]
        public void GetGraphsShowsTheChairAndTheSequencesPictureIt()
        {
            string results = "D:/Latex/discoverArrangements/paper/experimental_figures/results/CHAIR/chair_a/";
            string figs = "D:/Latex/discoverArrangement/paper/experimental_figures/video_figs/chair_a/";
            app.AfterGetGraphs(v =>
            {
                // the folders the exports write into, as the build makes them beside the program
                Directory.CreateDirectory(results);
                Directory.CreateDirectory(figs);
                Assert.Same(v.currentComponentGraph, v.currgraph);
                app.Click("toolStripButtonRecord_Click");
                // the original parts, the cluster colours, the graph and the model hidden: four pictures
                Assert.Equal(4, new[] { 1, 2, 3, 5 }.Select(i => Picture(results + "chair_chair_a_" + i + ".png")).Distinct().Count());

                app.Click("toolStripButtonGeneratePASPAImages_Click");
                ComponentGraph chair = v.currentComponentGraph;
                Assert.Equal(1 + chair.allPAs.Count + chair.allSPAs.Count, Directory.GetFiles(figs).Length);
                // an arrangement's parts stand out, so only one of every node looks like the whole graph
                string whole = Picture(figs + "1.png");
                for (int i = 0; i < chair.allPAs.Count; i++)
                    Assert.Equal(chair.allPAs[i].nodes.Distinct().Count() == chair.nodes.Count, Picture(figs + "pa_" + (i + 1) + ".png") == whole);
                for (int i = 0; i < chair.allSPAs.Count; i++)
                    Assert.Equal(chair.allSPAs[i].nodes.Distinct().Count() == chair.nodes.Count, Picture(figs + "spa_" + (i + 1) + ".png") == whole);
            });
        }

        [Fact]
        public void DisplayCommandsChangeTheGraphsPicture()
        {
            app.AfterGetGraphs(v =>
            {
                string plain = View(v);
                foreach (string toggle in new[] { "toolStripShowSGraph_Click", "toolStripButtonShowHideEdges_Click", "toolStripButtonShowModel_Click",
                    "toolStripButtonShowCuboidComponent_Click", "toolStripButtonShowClusterColor_Click" })
                {
                    app.Click(toggle);
                    Assert.NotEqual(plain, View(v));
                    app.Click(toggle);
                    Assert.Equal(plain, View(v));
                }
                // ">" picks the second PA (the back) and the third SPA (seat and legs): the other nodes lose their colours
                foreach (string toggle in new[] { "toolStripButtonShowPA_Click", "toolStripButtonShowSPA_Click" })
                {
                    app.Click(toggle);
                    app.Click("NextFP_Click_1");
                    if (v.currSPA != null)
                        app.Click("NextFP_Click_1");
                    Assert.NotEqual(plain, View(v));
                    app.Click(toggle);
                    Assert.Equal(plain, View(v));
                }
                app.Click("toolStripButtonUncolor_Click");
                Assert.NotEqual(plain, View(v));
            });
        }

        static string Picture(string file)
        {
            return Convert.ToBase64String(File.ReadAllBytes(file));
        }

        static string View(MeshView v)
        {
            v.ScreenCapture(v.screenCapRect, "view.png");
            return Picture("view.png");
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
