using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using MyGeometry;
using Xunit;

namespace SmartArrangement.Tests
{
    /// <summary>
    /// Deforming (track bars, rectify), physics (Simulation button and timer, demo) and point clouds,
    /// on the first chair of the database (seat, back, two legs standing on y = -0.35).
    /// </summary>
    [Collection("Program")]
    public class DeformPhysicsAndPointCloudTests
    {
        readonly ProgramFixture app;
        public DeformPhysicsAndPointCloudTests(ProgramFixture app) { this.app = app; }

        [Fact]
        public void HeightTrackBarLiftsTheSelectedLegsAndTheSeatFollows()
        {
            List<MeshComponent> comps = Chair(out int gindex);
            var proxies = Proxies(comps);
            TrackBar bar = (TrackBar)ProgramFixture.Get(app.Form, "trackBar1");
            try
            {
                app.View.selectedMeshComponents.AddRange(new[] { comps[2], comps[3] });
                bar.Value = 3;
                app.Click("trackBar1_Scroll");
                // 0.25 (leg height) * 0.3 * 2 up: the meshes move with their boxes, the seat rides on the legs
                Assert.Equal(-0.2, comps[2].mesh.MinCoord().y, 9);
                Assert.Equal(-0.1, comps[3].boundingBox.center.pos.y, 9);
                Assert.Equal(0, comps[0].mesh.MinCoord().y, 9);
                bar.Value = 0;
                app.Click("trackBar1_Scroll");
                Assert.Equal(-0.35, comps[2].mesh.MinCoord().y, 9);
            }
            finally
            {
                bar.Value = 0;
                Restore(comps, proxies, gindex);
            }
        }

        [Fact]
        public void RectifyTurnsTheAxisOfTheTwoSelectedPartsOntoX()
        {
            // centres (-0.3, -0.4, 0) and (0.3, 0, 0); lowest y -0.5 keeps the grid
            OpenTwoCubes(-0.4, 0.0, mesh =>
            {
                app.View.selectedMeshComponents.AddRange(app.View.meshComponents);
                app.Click("toolStripButtonCuboidTranslation_Click");
                Vector3d a = Centre(mesh, 0), b = Centre(mesh, 8);
                Assert.Equal(0, a.y - b.y, 9);
                Assert.Equal(0, a.z - b.z, 9);
                Assert.Equal(new Vector3d(0.6, 0.4, 0).Length(), b.x - a.x, 9);
            });
            // two parts already on x stay where they are
            OpenTwoCubes(-0.4, -0.4, mesh =>
            {
                double[] start = (double[])mesh.VertexPos.Clone();
                app.View.selectedMeshComponents.AddRange(app.View.meshComponents);
                app.Click("toolStripButtonCuboidTranslation_Click");
                Assert.Equal(start, mesh.VertexPos);
            });
        }

        [Fact]
        public void APartWithoutProxyOrContactsIsLeftByTheRefitAndWidenedByTheWidthBar()
        {
            TrackBar bar = (TrackBar)ProgramFixture.Get(app.Form, "trackBar2");
            OpenTwoCubes(-0.4, -0.4, mesh =>
            {
                MeshComponent right = app.View.meshComponents.Single(c => c.mesh.MinCoord().x > 0);
                app.View.selectedMeshComponents.Add(right);
                app.Click("cuboidToolStripMenuItem_Click");
                Assert.Null(right.proxy);
                bar.Value = 3;
                app.Click("trackBar2_Scroll");
                bar.Value = 0;
                // x from 0.2..0.4 scaled by 1.3 about the origin
                Assert.Equal(0.26, right.mesh.MinCoord().x, 9);
                Assert.Equal(0.52, right.mesh.MaxCoord().x, 9);
            });
        }

        [Fact]
        public void SimulationButtonDropsTheChairOntoTheGround()
        {
            List<MeshComponent> comps = Chair(out int gindex);
            var proxies = Proxies(comps);
            try
            {
                Simulate();
                // the ground is the plane y = -0.5; the whole chair came down 0.15 and stands on it
                foreach (MeshComponent leg in new[] { comps[2], comps[3] })
                    Assert.InRange(leg.mesh.MinCoord().y, -0.5003, -0.4999);
                Assert.InRange(comps[0].mesh.MinCoord().y, -0.3003, -0.2999);

                // a seat body that tips a quarter turn about z turns the seat's mesh with it
                Vector3d size = comps[0].mesh.MaxCoord() - comps[0].mesh.MinCoord();
                Jitter.Dynamics.RigidBody seat = app.View.simulator.ComponentBodyMap[comps[0]];
                Jitter.LinearMath.JMatrix o = seat.Orientation;
                seat.Orientation = new Jitter.LinearMath.JMatrix { M11 = -o.M12, M12 = o.M11, M13 = o.M13,
                    M21 = -o.M22, M22 = o.M21, M23 = o.M23, M31 = -o.M32, M32 = o.M31, M33 = o.M33 };
                app.View.simulator.UpdateComponent();
                Vector3d turned = comps[0].mesh.MaxCoord() - comps[0].mesh.MinCoord();
                Assert.Equal(size.y, turned.x, 4);
                Assert.Equal(size.x, turned.y, 4);
                Assert.Equal(size.z, turned.z, 4);
            }
            finally
            {
                app.View.simulator = null;
                Restore(comps, proxies, gindex);
            }
        }

        [Fact]
        public void SimulationRestsTheLegsOnTheGroundAfterTheHeightBarMovedThem()
        {
            List<MeshComponent> comps = Chair(out int gindex);
            var proxies = Proxies(comps);
            TrackBar bar = (TrackBar)ProgramFixture.Get(app.Form, "trackBar1");
            try
            {
                app.View.selectedMeshComponents.AddRange(new[] { comps[2], comps[3] });
                bar.Value = 3;
                app.Click("trackBar1_Scroll");
                bar.Value = 0;
                // up and back: the moved boxes' scale now holds full lengths, not half-extents
                app.Click("trackBar1_Scroll");
                Simulate();
                foreach (MeshComponent leg in new[] { comps[2], comps[3] })
                    Assert.InRange(leg.mesh.MinCoord().y, -0.5003, -0.4999);
            }
            finally
            {
                app.View.simulator = null;
                Restore(comps, proxies, gindex);
            }
        }

        [Fact]
        public void SimulationRestsTheCarsWheelsOnTheGround()
        {
            List<MeshComponent> comps = Chair(out int gindex, 2);
            var proxies = Proxies(comps);
            try
            {
                Simulate();
                // the wheels are cylinders of radius 0.0625 along z, 0.15 above the ground at the start;
                // the body hanging on them presses them 0.0007 into it
                foreach (MeshComponent wheels in new[] { comps[2], comps[3] })
                    Assert.Equal(-0.5, wheels.mesh.MinCoord().y, 2);
            }
            finally
            {
                app.View.simulator = null;
                Restore(comps, proxies, gindex);
            }
        }

        [Fact]
        public void PhysicalDemoBuildsAndStepsEveryScene()
        {
            TextBox output = (TextBox)ProgramFixture.Get(app.Form, "textBoxOutputText");
            app.Click("toolStripButtonShowDemo_Click");
            Assert.Contains("Domino: 11 bodies stepped", output.Text);
            Assert.Contains("Wall: 401 bodies stepped", output.Text);
            Assert.Contains("Tower: ", output.Text);
        }

        [Fact]
        public void LoadSketchShowsThePointsInTheirPaletteColours()
        {
            string file = Path.Combine(Path.GetTempPath(), "points.txt");
            File.WriteAllText(file, "0 0.1 0.2 0\n1.5\t-2 3 2\nnot a point\n");
            MeshView v = app.View;
            try
            {
                v.LoadPointCloud(file);
                v.Refresh();
                Assert.Equal(new[] { 0, 0.1, 0.2, 1.5, -2, 3 }, v.points);
                System.Drawing.Color c = MeshView.colorMall[2];
                Assert.Equal(new[] { c.R / 255.0, c.G / 255.0, c.B / 255.0 }, new[] { v.pointsoclor[3], v.pointsoclor[4], v.pointsoclor[5] });
            }
            finally
            {
                v.points = null;
                v.pointsoclor = null;
                File.Delete(file);
            }
        }

        List<MeshComponent> Chair(out int gindex, int graph = 0)
        {
            gindex = app.View.gindex;
            app.View.gindex = graph;
            app.View.SetCurrentGraph();
            return app.View.currgraph.meshComponents;
        }

        /// <summary>Presses Simulation, which starts its timer, and runs one second of it (100 ticks of 0.01 s) with the timer stopped.</summary>
        void Simulate()
        {
            Timer timer = (Timer)ProgramFixture.Get(app.Form, "timerSimulator");
            app.Click("toolStripButtonEraseSlotPoint_Click");
            Assert.True(timer.Enabled);
            timer.Stop();
            for (int i = 0; i < 100; i++)
                app.Click("timerSimulator_Tick");
        }

        /// <summary>Moving a part refits a cuboid proxy's scale (to full lengths) and frame: keep them.</summary>
        static (Vector3d, CoordinateFrame)[] Proxies(List<MeshComponent> comps)
        {
            return comps.ConvertAll(c => (c.proxy.scale, c.proxy.frame)).ToArray();
        }

        /// <summary>
        /// Two cubes of side 0.2 centred at (-0.3, y0, 0) and (0.3, y1, 0), opened and split into their parts as
        /// FormMain.LoadMesh does once the file is chosen; the job gets the mesh, then the database graph comes back.
        /// </summary>
        void OpenTwoCubes(double y0, double y1, Action<Mesh> job)
        {
            StringBuilder obj = new StringBuilder();
            foreach (double[] c in new[] { new[] { -0.3, y0 }, new[] { 0.3, y1 } })
                for (int i = 0; i < 8; i++)
                    obj.AppendFormat("v {0} {1} {2}\n", c[0] + ((i & 4) == 0 ? -0.1 : 0.1), c[1] + ((i & 2) == 0 ? -0.1 : 0.1), (i & 1) == 0 ? -0.1 : 0.1);
            foreach (int o in new[] { 1, 9 })
                foreach (int[] f in new[] { new[] { 0, 1, 3, 2 }, new[] { 4, 6, 7, 5 }, new[] { 0, 4, 5, 1 }, new[] { 2, 3, 7, 6 }, new[] { 0, 2, 6, 4 }, new[] { 1, 5, 7, 3 } })
                    obj.AppendFormat("f {0} {1} {2} {3}\n", f[0] + o, f[1] + o, f[2] + o, f[3] + o);
            Mesh mesh = new Mesh(new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(obj.ToString()))), "obj");
            MeshRecord rec = new MeshRecord(mesh);
            MeshView v = app.View;
            try
            {
                v.SetModel(rec);
                v.meshComponents = v.DividMeshIntoCompnents(mesh);
                job(mesh);
            }
            finally
            {
                v.meshes.Remove(rec);
                v.MeshRecord = null;
                Restore(v.currgraph.meshComponents, null, v.gindex);
            }
        }

        /// <summary>Puts the parts back where they were loaded (their rest positions) and the graph back.</summary>
        void Restore(List<MeshComponent> comps, (Vector3d, CoordinateFrame)[] proxies, int gindex)
        {
            if (proxies != null)
                for (int i = 0; i < comps.Count; i++)
                {
                    comps[i].TransFromOld(Matrix4d.IdentityMatrix());
                    (comps[i].proxy.scale, comps[i].proxy.frame) = proxies[i];
                }
            app.View.selectedMeshComponents.Clear();
            // the track bars switch solid display on; the program starts without
            app.View.ShowSolidMesh = false;
            app.View.gindex = gindex;
            app.View.SetCurrentGraph();
            app.View.Refresh();
        }

        static Vector3d Centre(Mesh m, int first)
        {
            Vector3d s = new Vector3d();
            for (int i = first; i < first + 8; i++) s += new Vector3d(m.VertexPos, 3 * i);
            return s / 8;
        }
    }
}
