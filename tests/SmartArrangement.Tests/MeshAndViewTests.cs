/*
 * Drives FormMain's mesh, camera and colour-scheme handlers through the shared ProgramFixture,
 * queuing a file-dialog answer before each click that opens a dialog. Each test writes its input
 * files into a temp folder of its own, made in the constructor and deleted in Dispose. Results are
 * checked through the view's public fields, and private ones such as the camera matrix are read by
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MyGeometry;
using Xunit;

namespace SmartArrangement.Tests
{
    /// <summary>
    /// Opening, splitting, turning, saving and closing a mesh, and the view (trackball, camera and colour scheme
    /// files), run through FormMain's handlers with their file dialogs answered.
    /// </summary>
    [Collection("Program")]
    public class MeshAndViewTests : IDisposable
    {
        readonly ProgramFixture app;
        /// <summary>
        /// The GUID in the folder name keeps every test instance's files apart, since xunit builds
        /// a new instance for each test.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "MeshAndView." + Guid.NewGuid().ToString("N"));
        readonly List<MeshComponent> startComponents;

        public MeshAndViewTests(ProgramFixture app)
        {
            this.app = app;
            Directory.CreateDirectory(dir);
            // Keeps the list object the view held before the test, so Dispose can assign it back
            // after the handlers change the view's parts.
            startComponents = app.View.meshComponents;
        }

        public void Dispose()
        {
            // Close leaves the view without parts; the database graph's parts come back.
            app.View.meshComponents = startComponents;
            app.View.selectedMeshComponents.Clear();
            Directory.Delete(dir, true);
        }

        string Write(string name, string text)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        MeshRecord Open(string file)
        {
            // The answer must be queued before the click: the handler blocks in the modal dialog,
            // and AnswerNextDialog's timer closes it from inside that wait.
            app.AnswerNextFileDialog(file);
            app.Click("toolStripButtonOpenFile_Click");
            return app.View.MeshRecord;
        }

        double[] Camera()
        {
            // Flattens the private 4×4 view matrix into 16 doubles, so two camera states compare
            // entry by entry.
            return ((Matrix4d)ProgramFixture.Get(app.View, "currTransformation")).ToArray();
        }

        [Fact]
        public void OpenSplitTurnSaveAndCloseAMesh()
        {
            // two triangles of one square, each with its own vertices, and a triangle apart
            string obj = Write("square.obj", "v 0 0 0\nv 0.2 0 0\nv 0.2 0.2 0\nv 0 0 0\nv 0.2 0.2 0\nv 0 0.2 0\n" +
                "v 0.5 0 0\nv 0.7 0 0\nv 0.5 0.2 0\nf 1 2 3\nf 4 5 6\nf 7 8 9\n");
            TabControl tabs = (TabControl)ProgramFixture.Get(app.Form, "tabControlMain");
            int tabCount = tabs.TabCount;
            MeshRecord rec = Open(obj);
            Assert.Equal(obj, rec.Filename);
            // three connected parts; the two that share vertex positions are merged
            Assert.Equal(new[] { 1, 2 }, app.View.meshComponents.Select(c => c.mesh.FaceCount).OrderBy(n => n));

            app.Click("SwitchXY_Click");
            string saved = Path.Combine(dir, "turned.obj");
            app.AnswerNextFileDialog(saved);
            app.Click("meshToolStripMenuItem_Click");
            Mesh back;
            // Reads the saved file back with Mesh's own obj reader; the check below takes vertex 8
            // at offset 7 × 3 = 21 of the flat VertexPos array, rounded to absorb floating error
            // from the turn.
            using (StreamReader sr = new StreamReader(saved)) back = new Mesh(sr, "obj");
            // (x, y, z) became (-y, x, z): (0.7, 0, 0) is now (0, 0.7, 0)
            Assert.Equal(new[] { 0, 0.7, 0 }, back.VertexPos.Skip(21).Take(3).Select(v => Math.Round(v, 9)));

            // Opening the mesh added one tab, and closing it removes that tab and its record.
            Assert.Equal(tabCount + 1, tabs.TabCount);
            app.Click("buttonCloseModel_Click");
            Assert.Equal(tabCount, tabs.TabCount);
            Assert.DoesNotContain(rec, app.View.meshes);

            // with no mesh open, saving writes nothing
            Assert.Null(app.View.MeshRecord);
            string none = Path.Combine(dir, "none.obj");
            app.AnswerNextFileDialog(none);
            app.Click("meshToolStripMenuItem_Click");
            Assert.False(File.Exists(none));
        }

        [Fact]
        public void OpenTakesPartsFromTheSegFileElseSplitsEvenAMeshOfFourVertices()
        {
            // a prism whose 8 triangles carry the labels of wedge.seg
            string ply = Write("wedge.ply", "ply\nformat ascii 1.0\nelement vertex 6\nproperty float x\nproperty float y\n" +
                "property float z\nelement face 5\nproperty list uchar int vertex_indices\nend_header\n" +
                "0 0 0\n0.2 0 0\n0 0.2 0\n0 0 0.2\n0.2 0 0.2\n0 0.2 0.2\n3 0 2 1\n3 3 4 5\n4 0 1 4 3\n4 1 2 5 4\n4 2 0 3 5\n");
            // One label per triangle: the 2 triangles and 3 quads make 2 + 3 × 2 = 8 triangles,
            // and labels 0, 1, 0, 0, 1, 1, 2, 2 give parts of 3, 3 and 2 faces.
            Write("wedge.seg", "0\n1\n0\n0\n1\n1\n2\n2\n");
            // A tetrahedron with no .seg file beside it, so Open must split it itself.
            string off = Write("tetra.off", "OFF\n4 4 0\n0 0 0\n0.2 0 0\n0 0.2 0\n0 0 0.2\n3 0 2 1\n3 0 1 3\n3 0 3 2\n3 1 2 3\n");

            MeshRecord wedge = Open(ply);
            Assert.Equal(new[] { 3, 3, 2 }, app.View.meshComponents.Select(c => c.mesh.FaceCount));
            // fewer vertices than the five neighbours MergeCoherentPatches asks the kd-tree for
            MeshRecord tetra = Open(off);
            Assert.Equal(4, app.View.meshComponents.Single().mesh.FaceCount);

            // One close for each mesh opened above.
            app.Click("buttonCloseModel_Click");
            app.Click("buttonCloseModel_Click");
            Assert.DoesNotContain(wedge, app.View.meshes);
            Assert.DoesNotContain(tetra, app.View.meshes);
        }

        [Fact]
        public void TrackballTurnsTheViewAndTheCameraFileBringsItBack()
        {
            MeshView.EnumOperationMode mode = app.View.CurrentMode;
            // The trackball drags below act only in the view tool's mode; the mode is put back at
            // the end.
            app.Click("toolStripButtonViewTool_Click");
            double[] cam = Camera();
            string file = Path.Combine(dir, "view.cam");
            app.AnswerNextFileDialog(file);
            app.Click("toolStripButtonSaveCamera_Click");
            // One line for each of the matrix's 16 entries.
            Assert.Equal(16, File.ReadAllLines(file).Length);

            // A left drag from (300, 300) to (360, 250) turns the trackball, so the matrix must
            // differ from the saved one.
            app.Drag(300, 300, 360, 250);
            Assert.NotEqual(cam, Camera());
            app.AnswerNextFileDialog(file);
            app.Click("toolStripButtonLoadCamera_Click");
            // the file holds each entry as text of 15 digits
            Assert.Equal(cam.Select(v => Math.Round(v, 9)), Camera().Select(v => Math.Round(v, 9)));

            // a file not named .cam is written empty, and reading it leaves the view as it is
            string txt = Path.Combine(dir, "view.txt");
            app.AnswerNextFileDialog(txt);
            app.Click("toolStripButtonSaveCamera_Click");
            Assert.Equal("", File.ReadAllText(txt));
            app.Drag(300, 300, 360, 250);
            double[] turned = Camera();
            app.AnswerNextFileDialog(txt);
            app.Click("toolStripButtonLoadCamera_Click");
            Assert.Equal(turned, Camera());

            // Loads the first camera again so later tests of the collection start from the view
            // they would have had.
            app.AnswerNextFileDialog(file);
            app.Click("toolStripButtonLoadCamera_Click");
            app.Form.SetMode(mode);
        }

        [Fact]
        public void ColorSchemeFileReplacesTheViewsColoursThroughItsPalette()
        {
            string saved = Path.Combine(dir, "start.clr");
            app.AnswerNextFileDialog(saved);
            app.Click("toolStripButtonSaveColroScheme_Click");
            string[] lines = File.ReadAllLines(saved);
            // One header line, then one "R G B" line per colour, so the first colour sits at
            // lines[1].
            Assert.Equal(MeshView.colorMall.Length + 1, lines.Length);
            Color first = MeshView.colorMall[0];
            Assert.Equal(first.R + " " + first.G + " " + first.B, lines[1]);

            lines[1] = "1 2 3";
            app.AnswerNextFileDialog(Write("mine.clr", string.Join("\n", lines)));
            app.Click("toolStripButtonLoadColorScheme_Click");
            Assert.Equal(Color.FromArgb(1, 2, 3), MeshView.colorMall[0]);
            // Loading keeps the palette and the view on the same colour array, so both see the new
            // colours.
            Assert.Same(MeshView.colorMall, app.View.colorpalette.COLORMALL);

            // Loading the first saved scheme restores the original colours for the tests that
            // follow.
            app.AnswerNextFileDialog(saved);
            app.Click("toolStripButtonLoadColorScheme_Click");
            Assert.Equal(first, MeshView.colorMall[0]);
        }
    }
}
