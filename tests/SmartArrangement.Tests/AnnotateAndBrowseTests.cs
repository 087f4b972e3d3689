/*
 * Drives the main form through its event handlers, using the shared ProgramFixture, on a small
 * stool model and on the database of component graphs. One test opens an OBJ file, picks and tags
 * its two parts, and saves them as a graph; it then reloads the data files and steps onto the new
 * graph. Another test walks the existing graphs with the step buttons, the show menus and the
 * class dialog. The last test checks the 3D circle fit. The tests share MeshView's static graph
 * list and lookup maps, the view's graph index and the data files, so each test keeps them first
 * and puts them back in its finally block. A dialog answer must be queued before the click that
 * opens the dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MyGeometry;
using Xunit;

namespace SmartArrangement.Tests
{
    /// <summary>
    /// Annotating a mesh's parts and their graph and saving them to the database, and browsing the database.
    /// </summary>
    [Collection("Program")]
    public class AnnotateAndBrowseTests
    {
        /// <summary>
        /// Shared by every class in the "Program" collection, so xUnit runs those tests one at a
        /// time against the same form and view.
        /// </summary>
        readonly ProgramFixture app;
        public AnnotateAndBrowseTests(ProgramFixture app) { this.app = app; }

        // A stool: a seat and, apart from it, one leg (two connected parts).
        const string StoolObj = "v -0.2 0.275 -0.2\nv 0.2 0.275 -0.2\nv -0.2 0.325 -0.2\nv 0.2 0.325 -0.2\n" +
            "v -0.2 0.275 0.2\nv 0.2 0.275 0.2\nv -0.2 0.325 0.2\nv 0.2 0.325 0.2\n" +
            "v -0.03 -0.05 -0.03\nv 0.03 -0.05 -0.03\nv -0.03 0.25 -0.03\nv 0.03 0.25 -0.03\n" +
            "v -0.03 -0.05 0.03\nv 0.03 -0.05 0.03\nv -0.03 0.25 0.03\nv 0.03 0.25 0.03\n" +
            "f 1 3 4 2\nf 5 6 8 7\nf 1 2 6 5\nf 3 7 8 4\nf 1 5 7 3\nf 2 4 8 6\n" +
            "f 9 11 12 10\nf 13 14 16 15\nf 9 10 14 13\nf 11 15 16 12\nf 9 13 15 11\nf 10 12 16 14\n";

        [Fact]
        public void PartsTaggedAndJoinedAreSavedAndLoadBack()
        {
            MeshView v = app.View;
            // an absolute path, as the file dialog gives it
            string obj = Path.Combine(Directory.GetCurrentDirectory(), "stool.obj");
            // Gives the open-file handler a real file at the path the queued dialog answer
            // returns.
            File.WriteAllText(obj, StoolObj);
            // Kept by reference: the count check after reloading compares the newly loaded list
            // against this one, and the finally block puts these objects back.
            List<ComponentGraph> graphs = MeshView.spatialgraphs;
            var lookup = MeshView.graphlookupmap;
            var nodelookup = MeshView.graphnodelookupmap;
            // The data files' text before the test, written back in finally; a null for the group
            // file means it did not exist and is deleted instead.
            string sg = File.ReadAllText("data/spatialGraphs.txt"), ct = File.ReadAllText("data/contacts.txt");
            string groups = File.Exists("data/componentGroupInfo.txt") ? File.ReadAllText("data/componentGroupInfo.txt") : null;
            try
            {
                app.AnswerNextFileDialog(obj);
                app.Click("toolStripButtonOpenFile_Click");
                // The seat slab and the leg share no vertices, so splitting the mesh gives two
                // components.
                Assert.Equal(2, v.meshComponents.Count);

                // F3 takes the Pick Tool; a rectangle over the whole view picks both parts
                typeof(FormMain).GetMethod("FormMain_KeyUp", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(app.Form, new object[] { app.Form, new KeyEventArgs(Keys.F3) });
                // Drags from the top-left corner (0, 0) to the bottom-right pixel (Width - 1,
                // Height - 1), so the rectangle covers the whole view.
                app.Drag(0, 0, v.Width - 1, v.Height - 1);
                Assert.Equal(2, v.selectedMeshComponents.Count);
                // The dialog's PropertyGrid edits a ComponentSaveOptions; the callback sets its
                // name before OK is returned.
                app.AnswerNextDialog(DialogResult.OK, f => ((ComponentSaveOptions)Grid(f)).ComponentName = "part");
                app.Click("toolStripMenuItem2_Click");
                app.Click("nullToolStripMenuItem_Click");
                app.Click("toolStripButtonPreprocessing_Click");
                app.Click("cylinderToolStripMenuItem_Click");
                // Checks that the four clicks gave both selected components the name "part", the
                // ground-contact flag and a cylinder proxy.
                Assert.All(v.meshComponents, c => Assert.True(c.name == "part" && c.isgroundcontact && c.proxy.type == ProxyType.CYLINDER));
                // This contact edge is the single edge the reloaded graph must hold.
                v.AddComponentEdge(0, 1, ComponentEdgeType.Contact);
                app.Click("toolStripButtonSaveComponentsGroupingInformation_Click");
                // The expected tail is a header with the model path and part count 2, then one
                // line per part index. Carriage returns are stripped, so the check holds for
                // either line ending.
                Assert.EndsWith("# .\\data\\components\\stool.obj 2\n0 \n1 \n", File.ReadAllText("data/componentGroupInfo.txt").Replace("\r", ""));

                // a cancelled save writes nothing
                app.AnswerNextDialog(DialogResult.Cancel);
                app.Click("componentGraphToolStripMenuItem_Click");
                Assert.False(File.Exists("data/components/stool_0.obj"));
                app.AnswerNextDialog(DialogResult.OK, f => ((MixClassOption)Grid(f)).sourceClass = "stool");
                app.Click("componentGraphToolStripMenuItem_Click");
                Assert.True(File.Exists("data/components/stool_1.obj"));
                // centred copies go to the files; the parts stay where saving put the model, on the ground
                Assert.Equal(-0.5, v.meshComponents.Min(c => c.mesh.MinCoord().y), 9);
                Assert.Contains("# .\\data\\components\\stool.obj stool", File.ReadAllText("data/spatialGraphs.txt"));

                // the next start reads it back, and + steps onto it
                MeshView.LoadSpatialGraphs();
                v.LoadContacts();
                Assert.Equal(graphs.Count + 1, MeshView.spatialgraphs.Count);
                // The new graph is appended after the old ones, so from the old last index the +
                // button lands on index graphs.Count.
                v.gindex = graphs.Count - 1;
                app.Click("NextFP_Click");
                ComponentGraph g = v.currgraph;
                Assert.Equal("stool", g.classname);
                Assert.Equal(new[] { "part", "part" }, g.nodes.Select(n => n.name));
                Assert.Single(g.edges);
                // the leg stands on the ground (y = -0.5) under the seat
                Assert.Equal(-0.5, g.meshComponents[1].mesh.MinCoord().y, 9);
                // Grounding moved the leg's bottom from -0.05 to -0.5, a shift of -0.45, so the
                // seat top at 0.325 ends at 0.325 - 0.45 = -0.125.
                Assert.Equal(0.325 - 0.45, g.meshComponents[0].mesh.MaxCoord().y, 9);
            }
            finally
            {
                // Closes the model, puts the statics and files back, clears the selection, returns
                // to graph 0 and switches back to the View Tool, because F3 took the Pick Tool.
                app.Click("buttonCloseModel_Click");
                MeshView.spatialgraphs = graphs;
                MeshView.graphlookupmap = lookup;
                MeshView.graphnodelookupmap = nodelookup;
                File.WriteAllText("data/spatialGraphs.txt", sg);
                File.WriteAllText("data/contacts.txt", ct);
                if (groups == null) File.Delete("data/componentGroupInfo.txt");
                else File.WriteAllText("data/componentGroupInfo.txt", groups);
                v.selectedMeshComponents.Clear();
                v.gindex = 0;
                v.SetCurrentGraph();
                app.Click("toolStripButtonViewTool_Click");
            }
        }

        [Fact]
        public void GraphsAreBrowsedByStepMenuAndClass()
        {
            MeshView v = app.View;
            List<ComponentGraph> graphs = MeshView.spatialgraphs;
            int n = graphs.Count;
            // Nodes without a loaded part mesh before the test; the finally block unloads them
            // again, so the show menus' loading does not carry into other tests.
            var unloaded = graphs.SelectMany(g => g.nodes).Where(node => node.cuboidMeshComponent == null).ToList();
            try
            {
                // From graph 0, "<" wraps to the last graph and ">" then wraps back to the first.
                app.Click("PrevFP_Click");
                Assert.Same(graphs[n - 1], v.currgraph);
                app.Click("NextFP_Click");
                Assert.Same(graphs[0], v.currgraph);

                // "Show Component Graph + (0)" and "- (9)" load a graph's part meshes, and the view's parts follow
                app.Click("showComponentGraphToolStripMenuItem_Click");
                Assert.Same(graphs[n - 2], v.currgraph);
                // The view shows the graph's own list instance, not a copy.
                Assert.Same(v.currgraph.meshComponents, v.meshComponents);
                Assert.All(v.currgraph.nodes, node => Assert.NotNull(node.cuboidMeshComponent));
                app.Click("showComponentGraphToolStripMenuItem1_Click");
                Assert.Same(graphs[n - 1], v.currgraph);

                // by class: a cancelled dialog or a class no graph has leaves the view; "chair_b" shows it
                app.AnswerNextDialog(DialogResult.Cancel);
                app.Click("ClearSketches_Click");
                app.AnswerNextDialog(DialogResult.OK, f => ((MixClassOption)Grid(f)).sourceClass = "sofa");
                app.Click("ClearSketches_Click");
                Assert.Same(graphs[n - 1], v.currgraph);
                app.AnswerNextDialog(DialogResult.OK, f => ((MixClassOption)Grid(f)).sourceClass = "chair_b");
                app.Click("ClearSketches_Click");
                Assert.Same(graphs[1], v.currgraph);
            }
            finally
            {
                foreach (ComponentGraphNode node in unloaded) node.cuboidMeshComponent = null;
                // Restores the private step index the show menus advanced.
                typeof(FormMain).GetField("index", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(app.Form, 1);
                v.gindex = 0;
                v.SetCurrentGraph();
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void FitCircle3DFindsARingAroundItsAxis(int axis)
        {
            // three rings of a cylinder (radius 0.04, axis along y or z through (0.3, 0, 0.1)) with radial normals
            var pos = new List<Vector3d>();
            var nor = new List<Vector3d>();
            // Three rings at -0.05, 0 and 0.05 along the axis, each with 16 points 22.5 degrees
            // apart, give 48 samples.
            for (int k = -1; k <= 1; k++)
                for (int s = 0; s < 16; s++)
                {
                    Vector3d r = new Vector3d(Math.Cos(s * Math.PI / 8), 0, 0);
                    // For axis 1 the sine goes to z, and for axis 2 to y; with the cosine on x, r
                    // is a unit radial vector perpendicular to the axis.
                    r[3 - axis] = Math.Sin(s * Math.PI / 8);
                    Vector3d along = new Vector3d();
                    along[axis] = 0.05 * k;
                    pos.Add(new Vector3d(0.3, 0, 0.1) + along + r * 0.04);
                    nor.Add(r);
                }
            // The fit gets the positions with their normals, which here point straight out from
            // the axis.
            Circle3D c = app.View.GetBestFit3DCircle(pos, nor);
            Assert.Equal(0.04, c.radius, 6);
            Assert.True((c.center - new Vector3d(0.3, 0, 0.1)).Length() < 1e-6);
            // Only the direction matters; the normal's sign along the axis may be either.
            Assert.Equal(1, Math.Abs(c.normal[axis]), 6);
            // the polygon drawn for it lies on the ring
            Assert.All(c.plg.points3, p => Assert.Equal(0.04, (p.pos - c.center).Length(), 6));
        }

        /// <summary>
        /// The selected object of the dialog's first PropertyGrid; First throws if the form has
        /// none.
        /// </summary>
        static object Grid(Form f)
        {
            return f.Controls.OfType<PropertyGrid>().First().SelectedObject;
        }
    }
}
