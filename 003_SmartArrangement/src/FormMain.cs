/*
 * Drives the main window: toolbar, menu, button and key events are routed to two MeshView
 * controls, meshView for the model and graphView (flagged as the graph view). Most handlers
 * forward to meshView and then call Refresh to redraw. LoadMesh reads a file into a MeshRecord,
 * hands the record to both views, and splits it into components. It then opens a tab whose Tag
 * holds the record. Tab switching and closing read the record back from the Tag and keep each
 * record's TabIndex equal to its tab position. Several handlers share objectName, the index cursor
 * and the static MeshView.spatialgraphs list; the progress bar is reset by BeginProcess, advanced
 * by UpdataSegProcess and finished by EndSegProcess.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MyGeometry;
using Tao.OpenGl;
using System.Windows.Forms.VisualStyles;

namespace SmartArrangement
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Set by LoadMesh to the loaded path's text after the last backslash, extension included.
        /// It stays null until a mesh is loaded, and toolStripBTest_Click builds its output file
        /// name from it.
        /// </summary>
        private string objectName = null;
        /// <summary>
        /// Shared cursor for the two Show Component Graph menu items. It starts at 1; one item
        /// decrements it and the other increments it, and both map its old value to a graph index
        /// with wraparound.
        /// </summary>
        private int index = 1;
        private List<ComponentGraph> _all_shapes = new List<ComponentGraph>();

        /// <summary>
        /// InitializeComponent must come first, because every control and corelatedbuttons are
        /// created or filled through it. The palette colouring reads meshView.colorpalette, so it
        /// also depends on meshView existing.
        /// </summary>
        public FormMain()
        {
            InitializeComponent();

            // SetMode unchecks every button in this list on each mode change. For the Sketch
            // button this clears its check mark without changing meshView.ShowComponentProxy,
            // which that button toggles.
            corelatedbuttons.Add(toolStripButtonViewTool);
            corelatedbuttons.Add(toolStripButtonSketch);

            // The same MeshView class backs both views, and this flag is what tells the two
            // instances apart.
            meshView.isGraphView = false;
            graphView.isGraphView = true;

            SetNodeTypeLabelColor();
            nodeTypeColoredGroup.Hide();
        }

        /// <summary>
        /// Unchecks all correlated buttons and switches meshView to the new mode. Only Viewing
        /// re-checks a button (the View tool); every other mode leaves the correlated buttons
        /// unchecked, and Deformation has an explicit case that adds nothing.
        /// </summary>
        public void SetMode(MeshView.EnumOperationMode mode)
        {
            foreach (ToolStripButton button in corelatedbuttons)
                button.Checked = false;

            meshView.CurrentMode = mode;

            switch (mode)
            {
                case MeshView.EnumOperationMode.Viewing:
                    toolStripButtonViewTool.Checked = true;
                    break;
                case MeshView.EnumOperationMode.Deformation:
                    break;
            }

            meshView.Refresh();
        }

        /// <summary>
        /// Gives palette entries 0 to 13 to nodetype1 through nodetype14 in that order. COLORMALL
        /// must therefore hold at least 14 colours, or the indexing throws.
        /// </summary>
        private void SetNodeTypeLabelColor()
        {
            int colorIdx = 0;
            nodetype1.BackColor = meshView.colorpalette.COLORMALL[colorIdx++];
            nodetype2.BackColor = meshView.colorpalette.COLORMALL[colorIdx++];
            nodetype3.BackColor = meshView.colorpalette.COLORMALL[colorIdx++];
            nodetype4.BackColor = meshView.colorpalette.COLORMALL[colorIdx++];
            nodetype5.BackColor = meshView.colorpalette.COLORMALL[colorIdx++];
            nodetype6.BackColor = meshView.colorpalette.COLORMALL[colorIdx++];
            nodetype7.BackColor = meshView.colorpalette.COLORMALL[colorIdx++];
            nodetype8.BackColor = meshView.colorpalette.COLORMALL[colorIdx++];
            nodetype9.BackColor = meshView.colorpalette.COLORMALL[colorIdx++];
            nodetype10.BackColor = meshView.colorpalette.COLORMALL[colorIdx++];
            nodetype11.BackColor = meshView.colorpalette.COLORMALL[colorIdx++];
            nodetype12.BackColor = meshView.colorpalette.COLORMALL[colorIdx++];
            nodetype13.BackColor = meshView.colorpalette.COLORMALL[colorIdx++];
            nodetype14.BackColor = meshView.colorpalette.COLORMALL[colorIdx++];
        }

        public MeshView GetMeshView()
        {
            return meshView;
        }

        public MeshView GetGraphView()
        {
            return graphView;
        }

        public ContextMenuStrip GetContextMenuStrip()
        {
            return contextMenuStrip;
        }

        /// <summary>
        /// ProgressBar.Increment adds step to Value and clamps the result at Maximum, so
        /// overshooting steps stop at a full bar.
        /// </summary>
        public void UpdataSegProcess(int step)
        {
            SegProcess.Increment(step);
        }

        public void EndSegProcess()
        {
            // Forces the bar full before hiding it, so it reaches its end even if the Increment
            // steps did not add up to Maximum.
            SegProcess.Value = SegProcess.Maximum;
            SegProcess.Hide();
        }

        public void BeginProcess()
        {
            // Resets to Minimum so a new run does not start from the previous run's value.
            SegProcess.Value = SegProcess.Minimum;
            SegProcess.Show();
        }

        public void SetPropertyGridObject(MeshRecord rec)
        {
        }

        /// <summary>
        /// Before the page is added, TabPages.Count equals the index the new page will occupy. For
        /// example, with two tabs open, rec.TabIndex becomes 2 and the page lands at position 2.
        /// Selecting the page can raise tabControlMain_SelectedIndexChanged, which switches
        /// meshView to rec only if meshView.meshes already contains it.
        /// </summary>
        public void AddTabObject(MeshRecord rec)
        {
            string name = rec.Filename;
            TabPage page = new TabPage(name);
            page.Tag = rec;
            // The byte cast wraps once more than 255 tabs exist.
            rec.TabIndex = (byte)tabControlMain.TabPages.Count;
            tabControlMain.TabPages.Add(page);
            tabControlMain.SelectedTab = page;
        }

        /// <summary>
        /// Selects the tab that rec's TabIndex points to. This relies on buttonCloseModel_Click
        /// renumbering records so that TabIndex still equals tab position after a close.
        /// </summary>
        public void SetTabObject(MeshRecord rec)
        {
            if (rec == null) return;
            int tabIdx = rec.TabIndex;
            if (tabIdx < 0) return;
            TabPage page = tabControlMain.TabPages[tabIdx];
            tabControlMain.SelectedTab = page;
        }

        /// <summary>
        /// Writes meshView's transformation matrix to a user-chosen file. The file is created, or
        /// overwritten, as soon as the writer opens. The matrix is written only when the name ends
        /// exactly in ".cam", so any other name, including ".CAM", leaves an empty file.
        /// </summary>
        private void SaveCrtCam()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = "";
            saveFileDialog.Filter = "Exist Segmentation File (*.cam)|*.cam|All files (*.*)|*.*";
            saveFileDialog.CheckFileExists = false;

            DialogResult result = saveFileDialog.ShowDialog(this);
            if (result == DialogResult.OK)
            {
                string filename = saveFileDialog.FileName;
                // Takes the last four characters of the full path, for example "view1.cam" gives
                // ".cam"; the comparison below is case-sensitive.
                string extension = filename.Substring(filename.Length - 4, 4);
                string shortname = Path.GetFileName(filename);
                StreamWriter sw = new StreamWriter(filename);
                if (extension.Equals(".cam"))
                    meshView.SaveTransformationMatrix(sw);
                sw.Close();
                meshView.Refresh();
            }
        }

        /// <summary>
        /// Mirror of SaveCrtCam: the chosen file is opened and closed, and the matrix is read back
        /// into meshView only when the name ends exactly in ".cam".
        /// </summary>
        private void LoadCrtCam()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.FileName = "";
            openFileDialog.Filter = "Exist Segmentation File (*.cam)|*.cam|All files (*.*)|*.*";
            openFileDialog.CheckFileExists = true;

            DialogResult result = openFileDialog.ShowDialog(this);
            if (result == DialogResult.OK)
            {
                string filename = openFileDialog.FileName;
                string extension = filename.Substring(filename.Length - 4, 4);
                string shortname = Path.GetFileName(filename);
                StreamReader sr = new StreamReader(filename);
                if (extension.Equals(".cam"))
                    meshView.LoadTransformationMatrix(sr);
                sr.Close();
                meshView.Refresh();
            }
        }

        private void FormMain_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
        }

        /// <summary>
        /// Sets the mode directly instead of through SetMode, so toolbar check states are not
        /// updated and no Refresh is issued. F3 selects Picking, while the grouping toolbar button
        /// selects ComponentGrouping.
        /// </summary>
        private void FormMain_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.KeyData)
            {
                case Keys.F2:
                    meshView.CurrentMode = MeshView.EnumOperationMode.Viewing;
                    break;
                case Keys.F3:
                    meshView.CurrentMode = MeshView.EnumOperationMode.Picking;
                    break;
            }
        }

        /// <summary>
        /// KeyData includes modifier keys, so only unmodified C, L, S and F1 match; Ctrl+C, for
        /// example, falls through. KeyPreview is enabled on the form, so these keys are seen before
        /// the focused control handles them.
        /// </summary>
        private void FormMain_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyData)
            {
                case Keys.C:
                    SaveCrtCam();
                    break;
                case Keys.L:
                    LoadCrtCam();
                    break;
                case Keys.D:
                    break;
                case Keys.S:
                    {
                        MeshView view = Program.CurrentActiveView;
                        // Plain S toggles: Viewing goes to ComponentGrouping, and any other mode
                        // returns to Viewing, both through SetMode.
                        if (meshView.CurrentMode == MeshView.EnumOperationMode.Viewing)
                            SetMode(MeshView.EnumOperationMode.ComponentGrouping);
                        else
                            SetMode(MeshView.EnumOperationMode.Viewing);
                    }
                    break;
                case Keys.F1:
                    LoadMesh();
                    break;
            }
        }

        private void toolStripButtonViewTool_Click(object sender, EventArgs e)
        {
            SetMode(MeshView.EnumOperationMode.Viewing);
        }

        private void toolStripButtonPickTool_Click(object sender, EventArgs e)
        {
            SetMode(MeshView.EnumOperationMode.Sketching);
        }

        private void toolStripButtonSmoothShading_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The record comes from the tab's Tag. meshView switches to it only if meshView.meshes
        /// contains it. SetData then runs on every algorithm object of whatever record meshView
        /// holds after that check, which is the previous record when the new one is not in
        /// meshView.meshes.
        /// </summary>
        private void tabControlMain_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabControlMain.SelectedTab != null)
            {
                MeshRecord rec = (MeshRecord)tabControlMain.SelectedTab.Tag;
                if (meshView.meshes.Contains(rec))
                    meshView.MeshRecord = rec;
                foreach (MeshView.IMeshDisplay display in meshView.MeshRecord.AlgorithmObjects)
                {
                    display.SetData();
                }
            }
            else
            {
                // No tab selected, for example after the last one closes, so the view is detached
                // from any record.
                meshView.MeshRecord = null;
            }
        }

        /// <summary>
        /// meshView.Clear runs before the null check, so the view is cleared even when no tab is
        /// open. Removing the selected page can raise SelectedIndexChanged, which may switch
        /// meshView to a remaining record before the meshes list below is updated.
        /// </summary>
        private void buttonCloseModel_Click(object sender, EventArgs e)
        {
            meshView.Clear();
            if (tabControlMain.SelectedTab == null) return;

            MeshRecord rec = (MeshRecord)tabControlMain.SelectedTab.Tag;
            if (rec != null)
            {
                tabControlMain.TabPages.Remove(tabControlMain.SelectedTab);

                // Renumbers the remaining pages so TabIndex again equals position. For example,
                // closing the middle of three tabs turns the last record's index from 2 into 1,
                // which keeps SetTabObject valid.
                int tabIdx = 0;
                foreach (TabPage page in tabControlMain.TabPages)
                {
                    MeshRecord pageRec = (MeshRecord)page.Tag;
                    pageRec.TabIndex = (byte)tabIdx++;
                }

                if (meshView.meshes.Contains(rec))
                {
                    meshView.meshes.Remove(rec);
                    // Only when the list becomes empty is the current record cleared; otherwise
                    // meshView keeps whichever record it had.
                    if (meshView.meshes.Count < 1)
                        meshView.MeshRecord = null;
                    meshView.Refresh();
                }
            }
        }

        private void buttonShowHideRightPanel_Click(object sender, EventArgs e)
        {
            splitContainer1.Panel2Collapsed = !splitContainer1.Panel2Collapsed;
        }

        private void buttonShowHideDownPanel_Click(object sender, EventArgs e)
        {
            splitContainer2.Panel2Collapsed = !splitContainer2.Panel2Collapsed;
        }

        private void buttonClearOutputText_Click(object sender, EventArgs e)
        {
            textBoxOutputText.Text = "";
        }

        private void buttonCopyOutputText_Click(object sender, EventArgs e)
        {
            // Clipboard.SetText throws on an empty string, so the copy is skipped when there is no
            // output.
            if (textBoxOutputText.Text != "")
                Clipboard.SetText(textBoxOutputText.Text);
        }

        /// <summary>
        /// Shows an open dialog and returns null on cancel. On OK it returns the new Mesh; both
        /// callers, F1 and the Mesh File menu item, ignore the result.
        /// </summary>
        private Mesh LoadMesh()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.FileName = "";
            openFileDialog.Filter = "Wavefront Object File (*.obj;*.off;*.ply)|*.obj;*.off;*.ply|All files (*.*)|*.*";
            openFileDialog.CheckFileExists = true;

            DialogResult result = openFileDialog.ShowDialog(this);
            if (result == DialogResult.OK)
            {
                string filename = openFileDialog.FileName;
                // The extension is the text after the last dot, for example "C:\m\chair.obj" gives
                // "obj". It is passed to the Mesh constructor to pick the format; a path without a
                // dot yields the whole path.
                string[] parts = filename.Split(new char[] { '.' });
                string extension;
                if (parts.Length > 0)
                    extension = parts[parts.Length - 1];
                else
                    extension = "obj";
                string shortname = Path.GetFileName(filename);
                // With no backslash, pos is -1 and the whole file name is kept. "C:\m\chair.obj"
                // gives objectName "chair.obj".
                int pos = filename.LastIndexOf('\\');
                objectName = filename.Substring(pos + 1, filename.Length - pos - 1);

                StreamReader sr = new StreamReader(filename);
                Mesh mesh = new Mesh(sr, extension);
                sr.Close();

                MeshRecord rec = new MeshRecord(mesh);
                rec.Filename = filename;
                rec.objName = objectName;
                // Both views receive the same record object, so changes made through one view's
                // record are seen by the other.
                meshView.SetModel(rec);
                graphView.SetModel(rec);

                // LoadSegDetail takes no arguments and is called only after both views received
                // rec. When it returns false, the mesh is split into components here; otherwise
                // DecomposeBySeg builds them from what was loaded.
                if (!meshView.LoadSegDetail())
                {
                    meshView.meshComponents = meshView.DividMeshIntoCompnents(mesh);
                    meshView.GetComponentMeshes();
                }
                else
                {
                    meshView.DecomposeBySeg();
                }

                AddTabObject(rec);
                return mesh;
            }
            else
                return null;
        }

        public void OutputText(string s, bool newLine)
        {
            // AppendText adds to the end of the read-only output box and moves the caret there.
            if (newLine)
                textBoxOutputText.AppendText(s + Environment.NewLine);
            else
                textBoxOutputText.AppendText(s);
        }

        public void DisplayData(double[] data1, double[] data2, int index)
        {
        }

        /// <summary>
        /// Steps backward through the static graph list with wraparound. With count 5 and gindex 0,
        /// (0 - 1 + 5) % 5 gives 4; adding count first keeps the left operand non-negative.
        /// SetCurrentGraph must run after gindex changes so currgraph follows the new index before
        /// its file name is printed.
        /// </summary>
        private void PrevFP_Click(object sender, EventArgs e)
        {
            if (meshView.currgraph == null) return;

            int count = MeshView.spatialgraphs.Count;
            meshView.gindex = (meshView.gindex - 1 + count) % count;
            meshView.SetCurrentGraph();
            Program.OutputText("current graph index = " + meshView.gindex + ", obj = " + meshView.currgraph.objfilename, true);
            meshView.ShowSolidMesh = false;
            meshView.Refresh();
        }

        private void NextFP_Click(object sender, EventArgs e)
        {
            if (meshView.currgraph == null) return;

            int count = MeshView.spatialgraphs.Count;
            // Forward step with wraparound: with count 5, gindex 4 becomes 0.
            meshView.gindex = (meshView.gindex + 1) % count;
            meshView.SetCurrentGraph();
            Program.OutputText("current graph index = " + meshView.gindex + ", obj = " + meshView.currgraph.objfilename, true);
            meshView.ShowSolidMesh = false;
            meshView.Refresh();
        }

        private void RefreshSegColor_Click(object sender, EventArgs e)
        {
        }

        private void toolStripButtonSaveCamera_Click(object sender, EventArgs e)
        {
            SaveCrtCam();
        }

        private void toolStripButtonExtrude_Click(object sender, EventArgs e)
        {
            meshView.ScreenCaptureDefault();
            meshView.Refresh();
        }

        private void toolStripButtonCuboidTranslation_Click(object sender, EventArgs e)
        {
            meshView.RectifyModel();
        }

        private void toolStripButtonGroupingTool_Click(object sender, EventArgs e)
        {
            SetMode(MeshView.EnumOperationMode.ComponentGrouping);
        }

        private void groupComponentsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            meshView.GroupComponents(meshView.selectedMeshComponents);
            meshView.Refresh();
        }

        private void toolStripButtonSketch_Click(object sender, EventArgs e)
        {
            this.meshView.ShowComponentProxy = !this.meshView.ShowComponentProxy;
            this.toolStripButtonSketch.Checked = this.meshView.ShowComponentProxy;
            this.meshView.Refresh();
        }

        /// <summary>
        /// Asks for a class name, then finds the graph whose mesh file name, without folder and its
        /// last four characters, equals it. For example, "D:\data\chair01.obj" has pos 7 and length
        /// 19, so Substring(8, 7) gives "chair01". The loop does not stop at a match, so the last
        /// matching graph wins; with no match nothing is loaded.
        /// </summary>
        private void ClearSketches_Click(object sender, EventArgs e)
        {
            int count = MeshView.spatialgraphs.Count;

            MixClassOption opt = new MixClassOption();
            FormInput f = new FormInput(opt);

            if (f.ShowDialog() == DialogResult.OK)
            {
                string classname = opt.sourceClass;
                ComponentGraph hitgraph = null;
                foreach (ComponentGraph g in MeshView.spatialgraphs)
                {
                    string objfilename = g.meshfile;
                    int pos = objfilename.LastIndexOf('\\');
                    string classtype = objfilename.Substring(pos + 1, objfilename.Length - pos - 5); // '.obj'

                    if (classtype == classname)
                    {
                        hitgraph = g;
                    }
                }

                if (hitgraph != null)
                {
                    meshView.LoadComponentGraph2Mesh(hitgraph);
                    meshView.Refresh();
                }
            }
        }
        /// <summary>
        /// Passes the chosen file path straight to LoadPointCloud; the filter offers *.txt files.
        /// </summary>
        private void LoadSketch_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.FileName = "";
            openFileDialog.Filter = "Wavefront Object File (*.txt)|*.txt;|All files (*.*)|*.*";
            openFileDialog.CheckFileExists = true;

            DialogResult result = openFileDialog.ShowDialog(this);
            if (result == DialogResult.OK) // Test result.
            {
                meshView.LoadPointCloud(openFileDialog.FileName);
                meshView.Refresh();
            }
        }

        /// <summary>
        /// Steps backward through the current graph's spatial part arrangements when ShowSPA is on,
        /// and through its part arrangements when ShowPA is on; both advance if both are on. Each
        /// list is built on first use. The lists must be non-empty, since their count is used as a
        /// modulus.
        /// </summary>
        private void PrevFP_Click_1(object sender, EventArgs e)
        {
            if (MeshView.spatialgraphs == null) return;

            if (meshView.currentComponentGraph != null)
            {
                int count;

                if (meshView.ShowSPA)
                {
                    if (meshView.currentComponentGraph.allSPAs == null) meshView.currentComponentGraph.GetAllSpatialPartArrangements();

                    count = meshView.currentComponentGraph.allSPAs.Count;

                    // Backward wraparound: with three arrangements and spaIndex 0, (0 - 1 + 3) % 3
                    // gives 2.
                    meshView.spaIndex = (meshView.spaIndex - 1 + count) % count;

                    meshView.currSPA = meshView.currentComponentGraph.allSPAs[meshView.spaIndex];
                }

                if (meshView.ShowPA)
                {
                    if (meshView.currentComponentGraph.allPAs == null) meshView.currentComponentGraph.GetAllPartArrangements();

                    count = meshView.currentComponentGraph.allPAs.Count;
                    meshView.paIndex = (meshView.paIndex - 1 + count) % count;

                    meshView.currPA = meshView.currentComponentGraph.allPAs[meshView.paIndex];
                }
            }

            // Voting results are browsed independently of the graph branch. currVotingValues is
            // indexed in parallel with currVotingPArrs, and gindex is moved to the graph that
            // hosts the selected arrangement.
            if (meshView.currVotingPArrs != null)
            {
                meshView.currVotingIndex = (meshView.currVotingIndex - 1 + meshView.currVotingPArrs.Count) % meshView.currVotingPArrs.Count;
                meshView.gindex = meshView.currVotingPArrs[meshView.currVotingIndex].hostgraph.graphIndex;
                Program.OutputText("#voting score = " + meshView.currVotingValues[meshView.currVotingIndex], true);
            }

            meshView.Refresh();
        }

        /// <summary>
        /// Forward counterpart of PrevFP_Click_1 with the same lazy list building and the same
        /// non-empty requirement. With count 3, index 2 wraps to 0.
        /// </summary>
        private void NextFP_Click_1(object sender, EventArgs e)
        {
            if (MeshView.spatialgraphs == null) return;

            if (meshView.currentComponentGraph != null)
            {
                int count;

                if (meshView.ShowSPA)
                {
                    if (meshView.currentComponentGraph.allSPAs == null) meshView.currentComponentGraph.GetAllSpatialPartArrangements();
                    count = meshView.currentComponentGraph.allSPAs.Count;
                    meshView.spaIndex = (meshView.spaIndex + 1) % count;

                    meshView.currSPA = meshView.currentComponentGraph.allSPAs[meshView.spaIndex];
                }

                if (meshView.ShowPA)
                {
                    if (meshView.currentComponentGraph.allPAs == null) meshView.currentComponentGraph.GetAllPartArrangements();
                    count = meshView.currentComponentGraph.allPAs.Count;
                    meshView.paIndex = (meshView.paIndex + 1) % count;

                    meshView.currPA = meshView.currentComponentGraph.allPAs[meshView.paIndex];
                }

            }

            if (meshView.currVotingPArrs != null)
            {
                meshView.currVotingIndex = (meshView.currVotingIndex + 1) % meshView.currVotingPArrs.Count;

                meshView.gindex = meshView.currVotingPArrs[meshView.currVotingIndex].hostgraph.graphIndex;
                Program.OutputText("#voting score = " + meshView.currVotingValues[meshView.currVotingIndex], true);
            }

            meshView.Refresh();
        }

        /// <summary>
        /// Writes the current mesh to objectName plus ".obj" in the working directory. Because
        /// objectName keeps the loaded file's extension, loading "chair.obj" produces
        /// "chair.obj.obj".
        /// </summary>
        private void toolStripBTest_Click(object sender, EventArgs e)
        {
            string filehead = objectName;
            string file = filehead + ".obj";
            StreamWriter sr = new StreamWriter(file);
            meshView.MeshRecord.Mesh.Write(sr);
            sr.Close();
            Program.OutputText("saved file to " + file, true);
        }
        /// <summary>
        /// Rotates every vertex a quarter turn about the Z axis, mapping (x, y, z) to (-y, x, z);
        /// for example, (1, 2, 3) becomes (-2, 1, 3). Four clicks restore the original positions.
        /// </summary>
        private void SwitchXY_Click(object sender, EventArgs e)
        {
            MeshView view = meshView;

            if (view == null) return;
            if (view.MeshRecord == null || view.MeshRecord.Mesh == null) return;

            Mesh mesh = view.MeshRecord.Mesh;
            int n = 0;
            int j = 0;

            double temp, temp2;

            // VertexPos is a flat array of x, y, z triples, so n counts vertices while j advances
            // by 3 to the next vertex's x.
            while (n < mesh.VertexCount)
            {
                temp = mesh.VertexPos[j + 1];
                temp2 = mesh.VertexPos[j];

                mesh.VertexPos[j + 1] = temp2;
                mesh.VertexPos[j] = -temp;

                n++;
                j += 3;
            }

            // Face normals are recomputed before vertex normals, since the per-vertex normals are
            // computed after the face normals are refreshed.
            mesh.ComputeFaceNormal();
            mesh.ComputeVertexNormal();

            #region switch the components

            // Each component mesh receives the same rotation as the whole mesh, so the components
            // match the rotated model; otherwise the component meshes would keep their old
            // orientation.
            if (view.meshComponents != null)
            {
                foreach (MeshComponent meshComp in view.meshComponents)
                {
                    Mesh cmesh = meshComp.mesh;

                    n = 0;
                    j = 0;

                    while (n < cmesh.VertexCount)
                    {
                        temp = cmesh.VertexPos[j + 1];
                        temp2 = cmesh.VertexPos[j];

                        cmesh.VertexPos[j + 1] = temp2;
                        cmesh.VertexPos[j] = -temp;

                        n++;
                        j += 3;
                    }

                    cmesh.ComputeFaceNormal();
                    cmesh.ComputeVertexNormal();

                }
            }

            #endregion

            view.Refresh();
        }

        /// <summary>
        /// Quarter turn about the X axis, mapping (x, y, z) to (x, -z, y); for example, (1, 2, 3)
        /// becomes (1, -3, 2). Component meshes get the same rotation.
        /// </summary>
        private void SwitchYZ_Click(object sender, EventArgs e)
        {
            MeshView view = meshView;

            if (view == null) return;
            if (view.MeshRecord == null || view.MeshRecord.Mesh == null) return;

            Mesh mesh = view.MeshRecord.Mesh;
            int n = 0;
            int j = 0;

            double temp, temp2;
            while (n < mesh.VertexCount)
            {
                temp = mesh.VertexPos[j + 2];
                temp2 = mesh.VertexPos[j + 1];

                mesh.VertexPos[j + 2] = temp2;
                mesh.VertexPos[j + 1] = -temp;

                n++;
                j += 3;
            }

            mesh.ComputeFaceNormal();
            mesh.ComputeVertexNormal();

            #region switch the components

            if (view.meshComponents != null)
            {
                foreach (MeshComponent meshComp in view.meshComponents)
                {
                    Mesh cmesh = meshComp.mesh;

                    n = 0;
                    j = 0;

                    while (n < cmesh.VertexCount)
                    {
                        temp = cmesh.VertexPos[j + 2];
                        temp2 = cmesh.VertexPos[j + 1];

                        cmesh.VertexPos[j + 2] = temp2;
                        cmesh.VertexPos[j + 1] = -temp;

                        n++;
                        j += 3;
                    }

                    cmesh.ComputeFaceNormal();
                    cmesh.ComputeVertexNormal();

                }
            }

            #endregion

            view.Refresh();
        }

        /// <summary>
        /// Quarter turn about the Y axis, mapping (x, y, z) to (-z, y, x); for example, (1, 2, 3)
        /// becomes (-3, 2, 1). Component meshes get the same rotation.
        /// </summary>
        private void SwitchXZ_Click(object sender, EventArgs e)
        {
            MeshView view = meshView;

            if (view == null) return;
            if (view.MeshRecord == null || view.MeshRecord.Mesh == null) return;

            Mesh mesh = view.MeshRecord.Mesh;
            int n = 0;
            int j = 0;

            double temp, temp2;

            while (n < mesh.VertexCount)
            {
                temp = mesh.VertexPos[j + 2];
                temp2 = mesh.VertexPos[j];

                mesh.VertexPos[j + 2] = temp2;
                mesh.VertexPos[j] = -temp;

                n++;
                j += 3;
            }

            mesh.ComputeFaceNormal();
            mesh.ComputeVertexNormal();

            #region switch the components

            if (view.meshComponents != null)
            {
                foreach (MeshComponent meshComp in view.meshComponents)
                {
                    Mesh cmesh = meshComp.mesh;

                    n = 0;
                    j = 0;

                    while (n < cmesh.VertexCount)
                    {
                        temp = cmesh.VertexPos[j + 2];
                        temp2 = cmesh.VertexPos[j];

                        cmesh.VertexPos[j + 2] = temp2;
                        cmesh.VertexPos[j] = -temp;

                        n++;
                        j += 3;
                    }

                    cmesh.ComputeFaceNormal();
                    cmesh.ComputeVertexNormal();

                }
            }

            #endregion

            view.Refresh();
        }

        private void meshToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = "";
            saveFileDialog.Filter = "Obj File (*.obj;)|*.obj;";

            DialogResult result = saveFileDialog.ShowDialog(this);
            if (result == DialogResult.OK)
            {
                // The mesh check runs after the dialog closes, so choosing a file with no mesh
                // loaded returns before any file is created.
                if (meshView.MeshRecord == null || meshView.MeshRecord.Mesh == null) return;
                StreamWriter sw = new StreamWriter(saveFileDialog.FileName);
                meshView.MeshRecord.Mesh.Write(sw);
                sw.Close();
                Program.OutputText("saved file to " + saveFileDialog.FileName, true);
            }
        }

        private void Test_Click(object sender, EventArgs e)
        {
            meshView.Test();
        }

        private void toolStripButtonEraseSlotPoint_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// On OK, saves the components, then the component graph under the entered source class
        /// name, then the current graph's contacts, in that order.
        /// </summary>
        private void componentGraphToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MixClassOption opt = new MixClassOption();
            FormInput f = new FormInput(opt);
            if (f.ShowDialog() == DialogResult.OK)
            {
                meshView.SaveComponents();
                meshView.SaveComponentsGraph(opt.sourceClass);
                meshView.SaveCurrGraphContacts();
            }
        }

        private void groundContactsToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Maps the old index to graphIdx = ((last - current) % count + count) % count; the extra
        /// "+ count" keeps the result in range when index is negative. With 5 graphs and index
        /// starting at 1, successive clicks load graphs 3, 4, 0, 1 as index goes 1, 0, -1, -2. The
        /// list must be non-empty, since count is used as a modulus.
        /// </summary>
        private void showComponentGraphToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MeshView.spatialgraphs == null) return;

            int count = MeshView.spatialgraphs.Count;
            int last = count - 1;
            int current = index;
            index = current - 1;
            int graphIdx = ((last - current) % count + count) % count;
            Program.OutputText(graphIdx.ToString(), true);
            meshView.LoadComponentGraph2Mesh(MeshView.spatialgraphs[graphIdx]);
            meshView.Refresh();
        }

        /// <summary>
        /// Same mapping with index moving up, so graph indices go downward: with 5 graphs and index
        /// 1, clicks load 3, 2, 1, 0, 4. Both items share index, so alternating them steps back and
        /// forth.
        /// </summary>
        private void showComponentGraphToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (MeshView.spatialgraphs == null) return;

            int count = MeshView.spatialgraphs.Count;
            int last = count - 1;
            int current = index;
            index = current + 1;
            int graphIdx = ((last - current) % count + count) % count;
            Program.OutputText(graphIdx.ToString(), true);
            meshView.LoadComponentGraph2Mesh(MeshView.spatialgraphs[graphIdx]);
            meshView.Refresh();
        }

        private void toolStripButtonShowModel_Click(object sender, EventArgs e)
        {
            meshView.showModel = !meshView.showModel;
            meshView.Refresh();
        }

        private void toolStripButtonLoadCamera_Click(object sender, EventArgs e)
        {
            LoadCrtCam();
        }

        private void toolStripButtonGetOriginalSegmentations_Click(object sender, EventArgs e)
        {
            meshView.InitialRandomColors(53);
            meshView.Refresh();
        }

        private void saveCurrentGraphToPSToolStripMenuItem_Click(object sender, EventArgs e)
        {
            meshView.SaveCurrentGraph2PSFile();
        }

        /// <summary>
        /// Simplifies whichever graph meshView currently holds as currentComponentGraph.
        /// </summary>
        private void SimplifyGraph_Click(object sender, EventArgs e)
        {
            meshView.SimplifyGraph(meshView.currentComponentGraph);
            meshView.Refresh();
        }

        /// <summary>
        /// Bound to the "M1" button in the lower panel.
        /// </summary>
        private void visualizeM1_Click(object sender, EventArgs e)
        {
            meshView.VisualizeMatrixM1();
            meshView.Refresh();
        }

        private void visualizeM2_Click(object sender, EventArgs e)
        {
            meshView.VisualizeMatrixM2();
            meshView.Refresh();
        }

        private void visualizeM3_Click(object sender, EventArgs e)
        {
            meshView.VisualizeMatrixM3();
            meshView.Refresh();
        }

        private void toolStripButtonShowClusterColor_Click(object sender, EventArgs e)
        {
            meshView.ShowClusterColor = !meshView.ShowClusterColor;
            meshView.Refresh();
        }

        private void toolStripButtonRecord_Click(object sender, EventArgs e)
        {
            meshView.RecordResultSequence();
            meshView.Refresh();
        }

        private void toolStripButtonShowCuboidComponent_Click(object sender, EventArgs e)
        {
            meshView.ShowCuboidComponent = !meshView.ShowCuboidComponent;
            meshView.Refresh();
        }

        private void toolStripButtonSaveColroScheme_Click(object sender, EventArgs e)
        {
            meshView.SaveColorScheme();
            meshView.Refresh();
        }

        private void toolStripButtonLoadColorScheme_Click(object sender, EventArgs e)
        {
            meshView.LoadColorScheme();
            meshView.Refresh();
        }

        private void toolStripButtonGeneratePASPAImages_Click(object sender, EventArgs e)
        {
            meshView.GenerateSegmentationSequence();
            meshView.Refresh();
        }

        private void toolStripButtonSaveComponentsGroupingInformation_Click(object sender, EventArgs e)
        {
            meshView.SaveComponentGroupInfo();
        }

        /// <summary>
        /// PackData2Binary takes no arguments, so the options must be stored on meshView.opt before
        /// the call.
        /// </summary>
        private void toolStripButtonSaveSeg_Click(object sender, EventArgs e)
        {
            GraphMatchOption opt = new GraphMatchOption();
            FormInput f = new FormInput(opt);
            if (f.ShowDialog() == DialogResult.OK)
            {
                meshView.opt = opt;
                meshView.PackData2Binary();
                meshView.Refresh();
            }
        }

        private void toolStripButtonShowMeanArrangement_Click(object sender, EventArgs e)
        {
            meshView.showMeanArrangement = !meshView.showMeanArrangement;
            meshView.Refresh();
        }

        /// <summary>
        /// As with PackData2Binary, the options are stored on meshView.opt before
        /// GenerateBatFileforCurrentClass runs.
        /// </summary>
        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            GraphMatchOption opt = new GraphMatchOption();
            FormInput f = new FormInput(opt);
            if (f.ShowDialog() == DialogResult.OK)
            {
                meshView.opt = opt;
                meshView.GenerateBatFileforCurrentClass();
                meshView.Refresh();
            }
        }

        /// <summary>
        /// Tags the components currently selected in meshView; the same selection list feeds the
        /// Group Components item.
        /// </summary>
        private void toolStripMenuItem2_Click(object sender, EventArgs e)
        {
            meshView.TagComponents(meshView.selectedMeshComponents);
            meshView.Refresh();
        }

        private void nullToolStripMenuItem_Click(object sender, EventArgs e)
        {
            meshView.TagGroundTouching();
            meshView.Refresh();
        }

        /// <summary>
        /// Asks for a segment index and applies it to meshView only when the dialog returns OK.
        /// </summary>
        private void manualSegmentIndexToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SegmentIndexOption opt = new SegmentIndexOption();
            FormInput f = new FormInput(opt);
            if (f.ShowDialog() == DialogResult.OK)
            {
                meshView.SetSegmentationIndex(opt.SegmentIndex);
                meshView.Refresh();
            }
        }

        private void toolStripButtonSplitCuboidComponent_Click(object sender, EventArgs e)
        {
            meshView.ShowSolidMesh = !meshView.ShowSolidMesh;
            // Keeps the button's check mark in step with the toggled solid-mesh flag.
            toolStripButtonSplitCuboidComponent.Checked = meshView.ShowSolidMesh;
            meshView.Refresh();
        }

        /// <summary>
        /// The three refit items differ only in the proxy type passed, and unlike most handlers
        /// they issue no Refresh afterward.
        /// </summary>
        private void cuboidToolStripMenuItem_Click(object sender, EventArgs e)
        {
            meshView.RefitComponents(ProxyType.CUBOID);
        }

        private void cylinderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            meshView.RefitComponents(ProxyType.CYLINDER);
        }

        private void gCToolStripMenuItem_Click(object sender, EventArgs e)
        {
            meshView.RefitComponents(ProxyType.GC);
        }

        private void button8_Click(object sender, EventArgs e)
        {
            meshView.DeformPropagate();
            meshView.Refresh();
        }

        private void meshFIleToolStripMenuItem_Click(object sender, EventArgs e)
        {
            LoadMesh();
        }
    }
}
