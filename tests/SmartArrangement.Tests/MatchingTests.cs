using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Tao.OpenGl;
using Xunit;

namespace SmartArrangement.Tests
{
    /// <summary>
    /// Matching: M over the graphs Get Graphs loaded (the eight chairs), the matrix pictures M1-M3, TEST's file
    /// of the final arrangement, and VisGraph Navigation.
    /// </summary>
    [Collection("Program")]
    public class MatchingTests
    {
        readonly ProgramFixture app;
        public MatchingTests(ProgramFixture app) { this.app = app; }

        /// <summary>Get Graphs (CHAIR) and M, then the job.</summary>
        void Matched(Action<MeshView> job)
        {
            app.AfterGetGraphs(v =>
            {
                app.Click("buttonMatch_Click_1");
                job(v);
            });
        }

        /// <summary>The colour drawn at (x, y) of the view, from its lower left corner as OpenGL counts.</summary>
        static byte[] Pixel(double x, double y)
        {
            byte[] rgb = new byte[3];
            Gl.glReadPixels((int)x, (int)y, 1, 1, Gl.GL_RGB, Gl.GL_UNSIGNED_BYTE, rgb);
            return rgb;
        }

        [Fact]
        public void MatchingDrawsM1ToM3AndTestSavesTheFinalArrangement()
        {
            Matched(v =>
            {
                app.Click("toolStripButtonShowModel_Click"); // the matrix picture lies behind the model
                foreach (string m in new[] { "visualizeM1_Click", "visualizeM2_Click", "visualizeM3_Click" })
                {
                    app.Click(m);
                    // seven rows of the matrix, each cell drawn in grey, the darker the higher its value
                    var rects = (Rectangle[,])ProgramFixture.Get(v, "embeddingRects");
                    var grays = (double[,])ProgramFixture.Get(v, "embeddingRectGrays");
                    Assert.Equal(49, rects.Length);
                    Assert.Equal(1, grays.Cast<double>().Max());
                    v.Refresh();
                    // a cell's grey shows at one of three places at least, wherever a line of the ground grid crosses it
                    for (int i = 0; i < 7; i++)
                        for (int j = 0; j < 7 && rects[i, j].Bottom < v.Height; j++)
                            Assert.Contains(new[] { 20, 50, 80 }.Select(d => Pixel(rects[i, j].X + d, rects[i, j].Y + d)[0]),
                                grey => Math.Abs(grey - (1 - grays[i, j]) * 255) <= 2);
                }
                app.Click("toolStripButtonShowModel_Click");

                // every chair's final arrangement is its seat and its back; TEST saves the first chair's boxes
                Assert.All(v.finalConsistentArrangements, pa => Assert.Equal(new[] { "seat", "back" }, pa.nodes.Select(n => n.name)));
                app.Click("Test_Click");
                string[] lines = File.ReadAllLines("res/CHAIR.txt");
                Assert.Equal(3, lines.Length);
                Assert.Equal("2", lines[0]);
                Assert.StartsWith("-0.2 -0.15 -0.2 -0.2 -0.1 -0.2 ", lines[1]);
                Directory.Delete("res", true);
            });
        }

        [Fact]
        public void MatchingWithAFixedNumberOfClustersFindsTheFinalArrangements()
        {
            app.AfterGetGraphs(v =>
            {
                // Get Graphs' options with Optimize K off: M clusters into ClusterNumber colours
                v.opt.OptimizeK = false;
                app.Click("buttonMatch_Click_1");
                Assert.Equal(v.opt.ClusterNumber, v.numFinalColors);
                Assert.NotEmpty(v.finalConsistentArrangements);
            });
        }

        [Fact]
        public void VisGraphNavigationDrawsTheNodesAndHoveringPicksOne()
        {
            Matched(v =>
            {
                MeshView.EnumOperationMode mode = v.CurrentMode;
                try
                {
                    app.Click("toolStripButtonFaceTrans_Click");
                    // a node per part of the eight simplified chairs, drawn in its chair's colour on a circle
                    VisGraph g = (VisGraph)ProgramFixture.Get(v, "visgraph");
                    Assert.Equal(24, g.nodes.Count);
                    VisGraphNode node = g.nodes[3];
                    v.Refresh();
                    Assert.Equal(new[] { node.color.R, node.color.G, node.color.B }, Pixel(node.pos.x, node.pos.y));
                    // the mouse over the second chair's first node picks it, and that chair becomes the current graph
                    typeof(MeshView).GetMethod("OnMouseMove", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(v,
                        new object[] { new MouseEventArgs(MouseButtons.None, 0, (int)node.pos.x + 2, v.Height - (int)node.pos.y, 0) });
                    Assert.Same(node, v.currSelectedVisNode);
                    Assert.Same(MeshView.spatialgraphs[1], v.currentComponentGraph);
                }
                finally
                {
                    app.Form.SetMode(mode);
                }
            });
        }
    }
}
