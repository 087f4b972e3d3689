/*
 * Main window of a mesh-arrangement tool: it hosts one MeshView control and connects toolbar
 * buttons, menu items, keys, trackbars and a timer to operations on that view. Loading a mesh
 * wraps it in a MeshRecord, hands it to the view, segments it or loads a stored segmentation, and
 * adds a tab whose Tag points back to the record. Tab selection and closing keep each record's
 * TabIndex equal to its page position. Modal tools go through SetMode, which clears every button
 * in corelatedbuttons, sets the view's CurrentMode and checks one button. Most other handlers call
 * a MeshView method and then Refresh so the view redraws. The browsing handlers step indices with
 * wraparound over the static MeshView.spatialgraphs list and over per-graph arrangement lists.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MyGeometry;
using Emgu.CV;
using System.Runtime.Serialization.Formatters.Binary;
using Accord.Statistics.Analysis;
using Accord.Statistics;

namespace SmartArrangement
{
	/// <summary>
	/// # main form of the application
	/// </summary>
	public class FormMain : Form
	{
		private ToolStrip toolStrip1;

		private ToolStripButton toolStripButtonOpenFile;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripButton toolStripButtonViewTool;
		private ToolStripButton toolStripButtonGroupingTool;

		private SplitContainer splitContainer1;


		private Button buttonShowHideRightPanel;

		private ToolStripSeparator toolStripSeparator2;
		private ToolStripButton toolStripButtonSketch;
		private ToolStripButton toolStripButtonShowHideEdges;
		private ToolStripButton toolStripButtonFaceSelection;
		private TabControl tabControlMain;
		private SplitContainer splitContainer2;
		private TextBox textBoxOutputText;
		private Button buttonShowHideDownPanel;
		private ToolStripButton toolStripShowSGraph;
		private ToolStripSeparator toolStripSeparator3;
		private ToolStripButton toolStripButtonPreprocessing;
		private Button buttonCopyOutputText;
		private Button buttonClearOutputText;
		private ToolStripButton toolStripButtonTest;
		private ProgressBar SegProcess;
		private ToolStripButton toolStripButtonSaveCamera;
		private ToolStripButton toolStripButtonAddRelationEdge;
		private ToolStripButton toolStripButtonCuboidFaceTranslation;
		private ToolStripButton toolStripButtonExtrude;
		private ToolStripButton toolStripButtonCuboidTranslation;
		private Button buttonCloseModel;
		private ToolStripButton toolStripButtonXY;
		private ToolStripButton toolStripButtonYZ;
		private ToolStripButton toolStripButtonXZ;
		private ToolStripButton toolStripGetGraphs;
		private Button PrevFP;
		private Button NextFP;
		private Button saveGroupComponents;
		private Button SimplifyGraph;
		private Button buttonMatch;
		private Button ClearSketches;
		private MeshView meshView;
		private ToolStripSeparator toolStripSeparator4;
		private ContextMenuStrip contextMenuStrip;
		private ToolStripMenuItem groupComponentsToolStripMenuItem;
		private ToolStripMenuItem nullToolStripMenuItem;
		private Button buttonLoadSketch;
		private ToolStripButton toolStripButtonShowOriginalGraph;
		private Button buttonComputeContacts;
		private Button button1;
		private Button button3;
		private Button button2;
		private ToolStripDropDownButton toolStripDropDownButton1;
		private ToolStripMenuItem meshToolStripMenuItem;
		private ToolStripButton toolStripButtonShowCompInColors;
		private Button buttonTest;
		private ToolStripButton toolStripButtonSelectCuboidComponent;
		private ToolStripButton toolStripButtonProceessMixClasses;
		private ToolStripButton toolStripButtonShowDemo;
		private ToolStripSeparator toolStripSeparator5;
		private ToolStripSeparator toolStripSeparator6;
		private ToolStripMenuItem componentGraphToolStripMenuItem;
		private ToolStripMenuItem groundContactsToolStripMenuItem;
		private ToolStripMenuItem showComponentGraphToolStripMenuItem;
		private ToolStripMenuItem showComponentGraphToolStripMenuItem1;
		private ToolStripButton toolStripButtonStepReshuffle;
		private ToolStripMenuItem currentContentCuboidComponentsInViewToolStripMenuItem;
		private ToolStripMenuItem saveGroundCOntactToolStripMenuItem;
		private Button button4;
		private Button button5;
		private ToolStripButton toolStripButtonShowModel;
		private ToolStripButton toolStripButtonShowFinalArrangement;
		private ToolStripButton toolStripButtonLoadCamera;
		private ToolStripButton toolStripButtonGetOriginalSegmentations;
		private ToolStripMenuItem saveCurrentGraphToPSToolStripMenuItem;
		private Button button7;
		private Button button6;
		private ToolStripButton toolStripButtonShowSPA;
		private ToolStripButton toolStripButtonUncolor;
		private ToolStripButton toolStripButtonShowPA;
		private ToolStripButton toolStripButtonSpecifyCapRect;
		private ToolStripButton toolStripButton1;
		private ToolStrip toolStrip2;
		private ToolStripButton toolStripButtonShowClusterColor;
		private ToolStripButton toolStripButtonRecord;
		private ToolStripButton toolStripButtonSaveColroScheme;
		private ToolStripButton toolStripButtonShowCuboidComponent;
		private PropertyGrid propertyGrid1;
		private ToolStripButton toolStripButtonLoadColorScheme;
		private ToolStripButton toolStripButtonGeneratePASPAImages;
		private ToolStripButton toolStripButtonSaveComponentsGroupingInformation;
		private ToolStripButton toolStripButtonSaveSeg;
		private ToolStripButton toolStripButtonShowMeanArrangement;
		private ToolStripMenuItem toolStripMenuItem2;
		private ToolStripMenuItem manualSegmentIndexToolStripMenuItem;
		private ToolStripButton toolStripButtonSplitCuboidComponent;
		private ToolStripMenuItem cuboidToolStripMenuItem;
		private ToolStripMenuItem cylinderToolStripMenuItem;
		private ToolStripMenuItem gCToolStripMenuItem;
		private Panel panel1;
		private Label label2;
		private Label label1;
		private TrackBar trackBar2;
		private TrackBar trackBar1;
		private Timer timerSimulator;
		/// <summary>
		/// Buttons whose check mark SetMode clears before it checks the one matching the new mode.
		/// A button left out of this list keeps its check mark when the mode changes.
		/// </summary>
		private List<ToolStripButton> corelatedbuttons = new List<ToolStripButton>();

		/// <summary>
		/// File name with its folder removed, extension included, set by LoadMesh.
		/// toolStripBTest_Click appends ".obj" to it, so loading "chair.obj" later writes
		/// "chair.obj.obj". Before any load the value is null, and the concatenation gives just
		/// ".obj".
		/// </summary>
		string objectName = null;
		/// <summary>
		/// Cursor shared by the two showComponentGraph handlers. It starts at 1. One handler
		/// post-decrements it and the other post-increments it, so each click uses the old value
		/// before changing it.
		/// </summary>
		int index = 1;

		/// <summary>
		/// Owns the context menu and the simulation timer, so Dispose releases both through this
		/// container.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// InitializeComponent must run first: it creates the buttons collected below and the
		/// meshView whose colorpalette is shown in the grid. The order in which buttons are added
		/// does not matter to SetMode.
		/// </summary>
		public FormMain()
		{
			// Necessary for the designer
			InitializeComponent();


			corelatedbuttons.Add(toolStripButtonExtrude);
			corelatedbuttons.Add(toolStripButtonViewTool);
			corelatedbuttons.Add(toolStripButtonSketch);
			corelatedbuttons.Add(toolStripButtonPreprocessing);

			corelatedbuttons.Add(toolStripButtonGroupingTool);
			corelatedbuttons.Add(toolStripButtonFaceSelection);
			corelatedbuttons.Add(toolStripButtonCuboidTranslation);
			corelatedbuttons.Add(toolStripButtonCuboidFaceTranslation);
			corelatedbuttons.Add(toolStripButtonAddRelationEdge);
			corelatedbuttons.Add(toolStripButtonProceessMixClasses);
			corelatedbuttons.Add(toolStripButtonSelectCuboidComponent);
			corelatedbuttons.Add(toolStripButtonShowDemo);
			corelatedbuttons.Add(toolStripButtonSpecifyCapRect);
			corelatedbuttons.Add(toolStripButtonSplitCuboidComponent);
			
			corelatedbuttons.Add(toolStripButtonShowCompInColors);
			
			



			// The property grid edits the view's palette object itself, so changes made in the
			// grid reach the view without any copy step.
			propertyGrid1.SelectedObject = meshView.colorpalette;




		}
		/// <summary>
		/// Unchecks every correlated button, stores the mode on the view, then checks the button
		/// mapped to it. The mapping does not follow button names; for example, FitCircle3D checks
		/// toolStripButtonShowCompInColors and VisGraphNodeNavigation checks
		/// toolStripButtonCuboidFaceTranslation. Modes without a case, such as Picking, leave all
		/// correlated buttons unchecked. The final Refresh redraws the view in the new mode.
		/// </summary>
		public void SetMode(MeshView.EnumOperationMode mode)
		{


			foreach (ToolStripButton item in corelatedbuttons)
				item.Checked = false;

			meshView.CurrentMode = mode;

			switch (mode)
			{
				case MeshView.EnumOperationMode.Viewing:
					toolStripButtonViewTool.Checked = true;
					break;
				case MeshView.EnumOperationMode.SelectPartEmbedPt:
					toolStripButtonPreprocessing.Checked = true;
					break;
				case MeshView.EnumOperationMode.FitCircle3D:
					toolStripButtonShowCompInColors.Checked = true;
					break;

				case MeshView.EnumOperationMode.Sketching:
					toolStripButtonSketch.Checked = true;
					break;
				case MeshView.EnumOperationMode.SelectPATripletEmbedPt:
					toolStripButtonFaceSelection.Checked = true;
					break;
				case MeshView.EnumOperationMode.SpecifyContacts:
					toolStripButtonSpecifyCapRect.Checked = true;
					break;
				case MeshView.EnumOperationMode.VisGraphNodeNavigation:
					toolStripButtonCuboidFaceTranslation.Checked = true;
					break;
				case MeshView.EnumOperationMode.ComponentGrouping:
					toolStripButtonGroupingTool.Checked = true;
					break;
				case MeshView.EnumOperationMode.AddRelationGraphEdge:
					toolStripButtonAddRelationEdge.Checked = true;
					break;
				case MeshView.EnumOperationMode.AddEraseSlotPoints:
					toolStripButtonProceessMixClasses.Checked = true;

					break;
				case MeshView.EnumOperationMode.SelectCuboidMeshComponent:
					toolStripButtonSelectCuboidComponent.Checked = true;
					break;
				case MeshView.EnumOperationMode.SplitCuboidComponent:
					toolStripButtonSplitCuboidComponent.Checked = true;
					break;
				default:
					break;
			}


			this.meshView.Refresh();

		}
		public MeshView GetMeshView()
		{
			return meshView;
		}
		public ContextMenuStrip GetContextMenuStrip()
		{
			return contextMenuStrip;
		}
		/// <summary>
		/// Increment adds step to the bar's Value, and ProgressBar clamps the result at Maximum.
		/// With Step 5 set in the designer, callers choose their own step size here.
		/// </summary>
		public void UpdataSegProcess(int step)
		{
			this.SegProcess.Increment(step);


		}
		/// <summary>
		/// Ends a run started by BeginProcess: the bar is filled to Maximum and then hidden, so it
		/// starts hidden until the next BeginProcess.
		/// </summary>
		public void EndSegProcess()
		{
			this.SegProcess.Value = this.SegProcess.Maximum;

			this.SegProcess.Hide();
		}

		/// <summary>
		/// Resets the bar to Minimum and makes it visible. Call it before UpdataSegProcess, because
		/// the bar is created hidden.
		/// </summary>
		public void BeginProcess()
		{
			this.SegProcess.Value = this.SegProcess.Minimum;
			this.SegProcess.Show();


		}
		public void SetPropertyGridObject(MeshRecord rec)
		{

		}
		/// <summary>
		/// TabIndex is read from the page count before Add, so it equals the position the new page
		/// takes. For example, with two pages it becomes 2. The byte cast wraps past 255 pages.
		/// Setting SelectedTab can raise SelectedIndexChanged, which makes this record current in
		/// the view if the view's meshes list holds it.
		/// </summary>
		public void AddTabObject(MeshRecord rec)
		{

			String filename = rec.Filename;

			TabPage page = new TabPage(filename);
			page.Tag = rec;//  set reference as the rec
			rec.TabIndex = (byte)this.tabControlMain.TabPages.Count;

			this.tabControlMain.TabPages.Add(page);

			this.tabControlMain.SelectedTab = page;
		}
		/// <summary>
		/// Selects the page at the record's stored TabIndex. This only finds the right page if
		/// TabIndex values were renumbered after every close, as buttonCloseModel_Click does. An
		/// index at or past the page count makes the TabPages indexer throw.
		/// </summary>
		public void SetTabObject(MeshRecord rec)
		{
			if (rec == null) return;

			int index = rec.TabIndex;
			if (index < 0) return;
			TabPage page = this.tabControlMain.TabPages[index];
			this.tabControlMain.SelectedTab = page;
		}
		/// <summary>
		/// Writes the view's transformation matrix to the chosen file. The extension test takes the
		/// last four characters and is case-sensitive, so any other name still has an empty file
		/// created or truncated by the StreamWriter.
		/// </summary>
		void SaveCrtCam()
		{

			SaveFileDialog dlg = new SaveFileDialog();
			dlg.FileName = "";
			dlg.Filter = "Exist Segmentation File (*.cam)|*.cam|All files (*.*)|*.*";
			dlg.CheckFileExists = false;
			DialogResult dlgRes = dlg.ShowDialog(this);
			if (dlgRes == DialogResult.OK)
			{
				String filename = dlg.FileName;
				String ext = filename.Substring(filename.Length - 4, 4);
				String n = Path.GetFileName(filename);
				StreamWriter sw = new StreamWriter(filename);
				if (ext.Equals(".cam"))
					meshView.SaveTransformationMatrix(sw);
				sw.Close();
				this.meshView.Refresh();
			}

		}
		/// <summary>
		/// Reads a transformation matrix into the view when the chosen file ends in ".cam"; any
		/// other file is opened and closed without being read. CheckFileExists makes the dialog
		/// reject names that do not exist.
		/// </summary>
		void LoadCrtCam()
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.FileName = "";

			dlg.Filter = "Exist Segmentation File (*.cam)|*.cam|All files (*.*)|*.*";
			dlg.CheckFileExists = true;

			DialogResult dlgRes = dlg.ShowDialog(this);

			if (dlgRes == DialogResult.OK)
			{

				String filename = dlg.FileName;
				String ext = filename.Substring(filename.Length - 4, 4);
				String n = Path.GetFileName(filename);
				StreamReader sr;

				sr = new StreamReader(filename);

				if (ext.Equals(".cam"))
					meshView.LoadTransformationMatrix(sr);
				sr.Close();

				this.meshView.Refresh();
			}
		}


		private void FormMain_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
		}

		/// <summary>
		/// F2 and F3 set CurrentMode directly rather than through SetMode, so the toolbar check
		/// marks are not updated and the view is not refreshed. The other F-keys do nothing here.
		/// </summary>
		private void FormMain_KeyUp(object sender, KeyEventArgs e)
		{


			switch (e.KeyData)
			{
				case Keys.F1:

					break;
				case Keys.F2:

					meshView.CurrentMode = MeshView.EnumOperationMode.Viewing;

					break;
				case Keys.F3:

					meshView.CurrentMode = MeshView.EnumOperationMode.ComponentGrouping;

					break;
				case Keys.F4:
					break;
				case Keys.F5:
					break;
				case Keys.F6:
					break;
				case Keys.F7:
					break;
				case Keys.F8:
					break;
				case Keys.F9:

					break;
				case Keys.F10:
					break;
				default:
					break;

			}

			
		}
		/// <summary>
		/// KeyPreview is enabled in InitializeComponent, so the form sees these keys before the
		/// focused control does. S toggles between Viewing and ComponentGrouping, and any mode
		/// other than Viewing goes to Viewing. L loads a camera, C saves one, and F1 opens a mesh.
		/// D shares the empty default case.
		/// </summary>
		private void FormMain_KeyDown(object sender, KeyEventArgs e)
		{
			switch (e.KeyData)
			{

				case Keys.S:
					
					MeshView crt = Program.CurrentActiveView;
					if (meshView.CurrentMode == MeshView.EnumOperationMode.Viewing)
						this.SetMode(MeshView.EnumOperationMode.ComponentGrouping);
					else
						this.SetMode(MeshView.EnumOperationMode.Viewing);
					break;
				case Keys.L:

					// load current camera

					LoadCrtCam();

					break;
				case Keys.C:

					SaveCrtCam();


					break;
				case Keys.F1:
					this.LoadMesh();

					break;
				case Keys.D:




				default:
					break;
			}

		}

		/// <summary>
		/// Same path as F1 in FormMain_KeyDown. The returned mesh is discarded because LoadMesh
		/// already registers it with the view and the tab strip.
		/// </summary>
		private void toolStripButtonOpenFile_Click(object sender, EventArgs e)
		{
			LoadMesh();
		}

		private void toolStripButtonViewTool_Click(object sender, EventArgs e)
		{
			this.SetMode(MeshView.EnumOperationMode.Viewing);

		}

		private void toolStripButtonPickTool_Click(object sender, EventArgs e)
		{
			this.SetMode(MeshView.EnumOperationMode.Sketching);

		}

		private void toolStripButtonSmoothShading_Click(object sender, EventArgs e)
		{

		}


		/// <summary>
		/// Makes the selected tab's record current only when the view's meshes list contains it.
		/// SetData is then called on every algorithm object of the view's current MeshRecord, which
		/// is the previous record if this one was not found. When no tab is selected, the view's
		/// record is cleared.
		/// </summary>
		private void tabControlMain_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (tabControlMain.SelectedTab != null)
			{
				MeshRecord rec = (MeshRecord)tabControlMain.SelectedTab.Tag;
				if (meshView.meshes.Contains(rec))
					meshView.MeshRecord = rec;
				foreach (MeshView.IMeshDisplay meshdisplay in meshView.MeshRecord.AlgorithmObjects)
				{
					meshdisplay.SetData();
				}
			}
			else
			{
				meshView.MeshRecord = null;
			}
		}

		/// <summary>
		/// The view is cleared before any check, so even with no tab selected the display is
		/// emptied. After the page is removed, the remaining pages are renumbered in order so
		/// TabIndex matches position again. For example, closing B in A0,B1,C2 leaves A0,C1. When
		/// the last record leaves meshes, MeshRecord is set to null.
		/// </summary>
		private void buttonCloseModel_Click(object sender, EventArgs e)
		{
			this.meshView.Clear();

			if (tabControlMain.SelectedTab == null)
				return;

			MeshRecord rec = (MeshRecord)tabControlMain.SelectedTab.Tag;
			if (rec != null)
			{
				tabControlMain.TabPages.Remove(tabControlMain.SelectedTab);
				byte index = 0;
				MeshRecord bk;
				foreach (TabPage page in this.tabControlMain.TabPages)
				{
					bk = (MeshRecord)page.Tag;
					bk.TabIndex = (byte)(index++);
				}
				if (meshView.meshes.Contains(rec))
				{
					meshView.meshes.Remove(rec);

					// check the count of the regions in the meshview
					if (meshView.meshes.Count < 1)
						meshView.MeshRecord = null;
					meshView.Refresh();
				}
			}

		}

		/// <summary>
		/// Flips the collapsed state of the right-hand panel, which holds the property grid.
		/// </summary>
		private void buttonShowHideRightPanel_Click(object sender, EventArgs e)
		{
			if (splitContainer1.Panel2Collapsed == true)
				splitContainer1.Panel2Collapsed = false;
			else
				splitContainer1.Panel2Collapsed = true;

		}
		/// <summary>
		/// Flips the collapsed state of the lower panel, which holds the output text box and the
		/// small command buttons.
		/// </summary>
		private void buttonShowHideDownPanel_Click(object sender, EventArgs e)
		{
			if (splitContainer2.Panel2Collapsed == true)
				splitContainer2.Panel2Collapsed = false;
			else
				splitContainer2.Panel2Collapsed = true;

		}
		private void buttonClearOutputText_Click(object sender, EventArgs e)
		{
			this.textBoxOutputText.Text = "";

		}
		/// <summary>
		/// Clipboard.SetText throws on an empty string, so the copy is skipped when there is no
		/// output.
		/// </summary>
		private void buttonCopyOutputText_Click(object sender, EventArgs e)
		{
			if (textBoxOutputText.Text != "")
				Clipboard.SetText(textBoxOutputText.Text);
		}

		private void toolStripButtonIsolineSegmentation_Click(object sender, EventArgs e)
		{
			this.SetMode(MeshView.EnumOperationMode.SelectPartEmbedPt);
		}

		/// <summary>
		/// Switches Picking to Viewing, and any other mode to FindSharpConcaveFurtherPoints. The
		/// Test button is checked only if the resulting mode is Picking.
		/// </summary>
		private void toolStripButtonRandomWalkSegmentation_Click(object sender, EventArgs e)
		{
			MeshView crtMeshView = Program.CurrentActiveView;

			crtMeshView.CurrentMode = (crtMeshView.CurrentMode == MeshView.EnumOperationMode.Picking ?
				MeshView.EnumOperationMode.Viewing : MeshView.EnumOperationMode.FindSharpConcaveFurtherPoints);

			toolStripButtonTest.Checked = (crtMeshView.CurrentMode == MeshView.EnumOperationMode.Picking);


		}


		/// <summary>
		/// Returns null with no state changed when the dialog is cancelled. Otherwise it parses the
		/// file into a Mesh, wraps it in a MeshRecord with file and object names, and sets it as
		/// the view's model. It then builds segmentation state and adds a tab last.
		/// </summary>
		private MyGeometry.Mesh LoadMesh()
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.FileName = "";
			dlg.Filter = "Wavefront Object File (*.obj;*.off;*.ply)|*.obj;*.off;*.ply|All files (*.*)|*.*";
			dlg.CheckFileExists = true;

			DialogResult dlgRes = dlg.ShowDialog(this);

			if (dlgRes == DialogResult.OK)
			{
				string filename = dlg.FileName;

				// split extention
				char[] splitter = { '.' };
				// The extension is the text after the final '.', so "C:\m\chair.obj" gives "obj".
				// The Mesh constructor picks its parser from this value.
				String[] ext = filename.Split(splitter);
				String extention = "";
				if (ext.Length > 0)
					extention = ext[ext.Length - 1];
				else
					extention = "obj";


				String n = Path.GetFileName(filename);
				// LastIndexOfAny returns -1 when the path has no separator, so Substring keeps the
				// whole name. For "C:\m\chair.obj", lstindex is 4 and objectName is "chair.obj".
				int lstindex = filename.LastIndexOfAny(new char[] { '\\', '/' });
				objectName = filename.Substring(lstindex + 1, filename.Length - lstindex - 1);

				StreamReader sr;

				// The reader is closed right after construction, so the Mesh constructor must read
				// everything it needs from the stream.
				sr = new StreamReader(filename);
				MyGeometry.Mesh mesh = new MyGeometry.Mesh(sr, extention);
				sr.Close();





				MeshRecord rec = new MeshRecord(mesh);
				rec.Filename = filename;
				rec.objName = objectName;

				this.meshView.SetModel(rec);
				
				// LoadSeg's result chooses the path. If it is false, the mesh is split into
				// components, which are assigned to meshComponents before the argument-less merge
				// and component-mesh calls that follow. If it is true, DecomposeBySeg builds
				// components from the loaded segmentation.
				if (!meshView.LoadSeg())
				{
					
					meshView.meshComponents = meshView.DividMeshIntoCompnents(mesh);

					// get imagedion topology and union them together to get better segmentation
					meshView.MergeCoherentPatches();

					meshView.GetComponentMeshes();
				}
				else
				{

					// else  load segmentation
					meshView.DecomposeBySeg();
				}



				this.AddTabObject(rec);

				return mesh;

			}
			else
				return null;

		}
		/// <summary>
		/// Outputs text to the OutputText textbox. A new line is started of newLine is true
		/// </summary>
		/// <param name="s">String to output to textbox</param>
		/// <param name="newLine">Whether to output a new line</param>
		public void OutputText(string s, bool newLine)
		{

			// AppendText keeps earlier output, so nothing is lost unless
			// buttonClearOutputText_Click empties the box.
			if (newLine)
				textBoxOutputText.AppendText(s + Environment.NewLine);
			else
				textBoxOutputText.AppendText(s);

		}

		
		public void DisplayData(double[] data1, double[] data2, int index)
		{
		}

		#region temp code from demobatch project

		/// <summary>
		/// Wired to the "-" button (button5). Adding count before the modulo keeps the index
		/// non-negative: with gindex 0 and 5 graphs, the result is (0-1+5)%5 = 4. This handler does
		/// nothing until a current graph exists. Solid-mesh display is switched off so the graph is
		/// visible.
		/// </summary>
		private void PrevFP_Click(object sender, EventArgs e)
		{
			if (this.meshView.currgraph == null)
				return;
			int count = MeshView.spatialgraphs.Count;
			meshView.gindex = (meshView.gindex - 1 + count) % count;
			meshView.SetCurrentGraph();

			Program.OutputText("current graph index = " + meshView.gindex + ", obj = " + meshView.currgraph.objfilename, true);
			this.meshView.ShowSolidMesh = false;
			this.meshView.Refresh();
		}

		/// <summary>
		/// Wired to the "+" button, whose field is named PrevFP. It steps forward with wraparound:
		/// with gindex 4 and 5 graphs, the result is 0.
		/// </summary>
		private void NextFP_Click(object sender, EventArgs e)
		{
			if (this.meshView.currgraph == null)
				return;

			int count = MeshView.spatialgraphs.Count;
			meshView.gindex = (meshView.gindex + 1) % count;
			meshView.SetCurrentGraph();
			Program.OutputText("current graph index = " + meshView.gindex + ", obj = " + meshView.currgraph.objfilename, true);
			this.meshView.ShowSolidMesh = false;
			this.meshView.Refresh();
		}

		private void RefreshSegColor_Click(object sender, EventArgs e)
		{

		}

		#endregion code from demo project

		

		private void toolStripButtonSaveCamera_Click(object sender, EventArgs e)
		{

			SaveCrtCam();

		}



		private void runSegmentation_Click(object sender, EventArgs e)
		{

		}
		private void saveSegmentation_Click(object sender, EventArgs e)
		{

		}

		private void loadSegmentation_Click(object sender, EventArgs e)
		{

		}



		private void buttonMatch_Click(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// The XY, YZ and XZ toolbar buttons act as a radio group for the edge type used by the
		/// view: XY selects Underneath, YZ selects Symmetry and XZ selects Contact. Each handler
		/// checks its own button and clears the other two.
		/// </summary>
		private void toolStripButtonXY_Click(object sender, EventArgs e)
		{
			meshView.componentTypeMode = ComponentEdgeType.Underneath;
			this.toolStripButtonXY.Checked = true;
			this.toolStripButtonXZ.Checked = false;
			this.toolStripButtonYZ.Checked = false;
		}

		private void toolStripButtonYZ_Click(object sender, EventArgs e)
		{
			meshView.componentTypeMode = ComponentEdgeType.Symmetry;
			this.toolStripButtonYZ.Checked = true;
			this.toolStripButtonXZ.Checked = false;
			this.toolStripButtonXY.Checked = false;
		}

		private void toolStripButtonXZ_Click(object sender, EventArgs e)
		{
			meshView.componentTypeMode = ComponentEdgeType.Contact;
			this.toolStripButtonXZ.Checked = true;
			this.toolStripButtonXY.Checked = false;
			this.toolStripButtonYZ.Checked = false;
		}

		private void runUpdateIsosegmentor_Click(object sender, EventArgs e)
		{


		}

		/// <summary>
		/// This button's tooltip reads "Point to PArrPair", but the handler only triggers the
		/// view's default screen capture and redraws.
		/// </summary>
		private void toolStripButtonExtrude_Click(object sender, EventArgs e)
		{
			meshView.ScreenCaptureDefault();
			meshView.Refresh();
		}

		/// <summary>
		/// Computes contacts on the view. The button is in corelatedbuttons, and SetMode checks it
		/// for SelectPATripletEmbedPt.
		/// </summary>
		private void toolStripButtonFaceSelection_Click(object sender, EventArgs e)
		{
			meshView.ComputeContacts();
			meshView.Refresh();
		}

		private void toolStripButtonFaceTrans_Click(object sender, EventArgs e)
		{
			this.SetMode(MeshView.EnumOperationMode.VisGraphNodeNavigation);
		}


		private void toolStripButtonCuboidTranslation_Click(object sender, EventArgs e)
		{
			meshView.RectifyModel();
		}


		/// <summary>
		/// Does nothing until currGraphs2Process has been set elsewhere in the view.
		/// </summary>
		private void buttonMatch_Click_1(object sender, EventArgs e)
		{
			if (meshView.currGraphs2Process == null)
				return;
			// ExtractPattern leaves the final arrangements and drops its matrices; VisualizePatterns keeps M1-M3.
			meshView.ExtractPattern(meshView.currGraphs2Process);
			meshView.VisualizePatterns(meshView.currGraphs2Process);
			this.meshView.Refresh();
		}



		private void toolStripButtonGroupingTool_Click(object sender, EventArgs e)
		{
			this.SetMode(MeshView.EnumOperationMode.ComponentGrouping);
		}

		private void groupComponentsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// get selected meshcomponents and set them to be one component


			this.meshView.GroupComponents(meshView.selectedMeshComponents);

			meshView.Refresh();
		}

		private void toolStripButtonAddRelationEdge_Click(object sender, EventArgs e)
		{
			this.SetMode(MeshView.EnumOperationMode.AddRelationGraphEdge);
		}

		/// <summary>
		/// Toggles proxy display and mirrors the flag in the button's check mark. Because the
		/// button is in corelatedbuttons, a later SetMode unchecks it while the flag stays on.
		/// </summary>
		private void toolStripButtonSketch_Click(object sender, EventArgs e)
		{
			
			meshView.ShowComponentProxy = !meshView.ShowComponentProxy;
			this.toolStripButtonSketch.Checked = meshView.ShowComponentProxy;
			this.meshView.Refresh();

		}

		/// <summary>
		/// Asks for a class name, then takes the class of each graph from its meshfile. That is the
		/// text after the last '\' with the final four characters dropped, so "D:\data\chair.obj"
		/// yields "chair". The last matching graph wins, and nothing is loaded when none matches.
		/// </summary>
		private void ClearSketches_Click(object sender, EventArgs e)
		{
			int len = MeshView.spatialgraphs.Count;


			MixClassOption opt = new MixClassOption();
			FormInput finput = new FormInput(opt);
			
			if(finput.ShowDialog() == DialogResult.OK)
			{
				String targetclassname = opt.sourceClass;

				ComponentGraph src = null;

				foreach(ComponentGraph graph in MeshView.spatialgraphs)
				{
					String str = graph.meshfile;
					int index = str.LastIndexOf('\\');
					String classname = str.Substring(index + 1, str.Length - index - 5);
					if(classname == targetclassname)
					{
						src = graph;
					}

				}
				if(src != null)
				{
					meshView.LoadComponentGraph2Mesh(src);

					meshView.Refresh();
				}
			}
			
		}

		/// <summary>
		/// Loads a point cloud from the chosen text file into the view.
		/// </summary>
		private void LoadSketch_Click(object sender, EventArgs e)
		{

			OpenFileDialog dlg = new OpenFileDialog();
			dlg.FileName = "";

			dlg.Filter = "Wavefront Object File (*.txt)|*.txt;|All files (*.*)|*.*";
			dlg.CheckFileExists = true;

			DialogResult dlgRes = dlg.ShowDialog(this);

			if (dlgRes == DialogResult.OK)
			{

				meshView.LoadPointCloud(dlg.FileName);


				meshView.Refresh();
			}
		}

		/// <summary>
		/// Wired to the "&lt;" button. When SPA or PA display is on, the arrangement list is built
		/// on first use and then stepped back with wraparound: index 0 with 3 entries goes to 2.
		/// Both lists can step in one click. Voting results also step back, gindex follows the
		/// chosen arrangement's host graph, and the score is read at the same index, so
		/// currVotingValues must stay parallel to currVotingPArrs.
		/// </summary>
		private void PrevFP_Click_1(object sender, EventArgs e)
		{
			if (MeshView.spatialgraphs == null)
				return;
			
            if (meshView.currentComponentGraph != null)
            {
                if (meshView.ShowSPA)
                {
                    if (meshView.currentComponentGraph.allSPAs == null)
                        meshView.currentComponentGraph.GetAllSpatialPartArrangements();

                    int count = meshView.currentComponentGraph.allSPAs.Count;
                    meshView.spaIndex = (meshView.spaIndex - 1 + count) % count;
                    meshView.currSPA = meshView.currentComponentGraph.allSPAs[meshView.spaIndex];
                }

                if (meshView.ShowPA)
                {
                    if (meshView.currentComponentGraph.allPAs == null)
                        meshView.currentComponentGraph.GetAllPartArrangements();

                    int count = meshView.currentComponentGraph.allPAs.Count;
                    meshView.paIndex = (meshView.paIndex - 1 + count) % count;
                    meshView.currPA = meshView.currentComponentGraph.allPAs[meshView.paIndex];


                }
            }

			if(meshView.currVotingPArrs != null)
			{
				meshView.currVotingIndex = (meshView.currVotingIndex - 1 + meshView.currVotingPArrs.Count) % meshView.currVotingPArrs.Count;

				// find if in the class of the graph
				meshView.gindex = meshView.currVotingPArrs[meshView.currVotingIndex].hostgraph.graphIndex;
				Program.OutputText("#voting score = " + meshView.currVotingValues[meshView.currVotingIndex], true);
			}
			this.meshView.Refresh();
		}

		/// <summary>
		/// Wired to the "&gt;" button and mirrors PrevFP_Click_1 with a forward step: index 2 with
		/// 3 entries goes to 0.
		/// </summary>
		private void NextFP_Click_1(object sender, EventArgs e)
		{
			if (MeshView.spatialgraphs == null)
				return;

            if (meshView.currentComponentGraph != null)
            {
                if (meshView.ShowSPA)
                {
                    if (meshView.currentComponentGraph.allSPAs == null)
                        meshView.currentComponentGraph.GetAllSpatialPartArrangements();

                    int count = meshView.currentComponentGraph.allSPAs.Count;
                    meshView.spaIndex = (meshView.spaIndex + 1) % count;
                    meshView.currSPA = meshView.currentComponentGraph.allSPAs[meshView.spaIndex];
                }

                if (meshView.ShowPA)
                {
                    if (meshView.currentComponentGraph.allPAs == null)
                        meshView.currentComponentGraph.GetAllPartArrangements();

                    int count = meshView.currentComponentGraph.allPAs.Count;
                    meshView.paIndex = (meshView.paIndex + 1) % count;
                    meshView.currPA = meshView.currentComponentGraph.allPAs[meshView.paIndex];


                }
            }

            if (meshView.currVotingPArrs != null)
            {
                meshView.currVotingIndex = (meshView.currVotingIndex + 1) % meshView.currVotingPArrs.Count;

				// find if in the class of the graph
				meshView.gindex = meshView.currVotingPArrs[meshView.currVotingIndex].hostgraph.graphIndex;
                Program.OutputText("#voting score = " + meshView.currVotingValues[meshView.currVotingIndex], true);
            }

			this.meshView.Refresh();
		}

		/// <summary>
		/// Writes the current mesh to a path relative to the working directory, built from
		/// objectName, without a dialog.
		/// </summary>
		private void toolStripBTest_Click(object sender, EventArgs e)
		{
			string filename = objectName + ".obj";
			StreamWriter sw = new StreamWriter(filename);

			meshView.MeshRecord.Mesh.Write(sw);
			sw.Close();

			Program.OutputText("saved file to " + filename, true);

		}

		/// <summary>
		/// Rotates every vertex a quarter turn about Z, mapping (x, y) to (-y, x); for example, (1,
		/// 2, z) becomes (-2, 1, z). VertexPos is a flat x,y,z array, so idx advances by 3 per
		/// vertex. The same rotation is applied to each component mesh so components stay aligned
		/// with the whole mesh. Normals are recomputed because the positions changed.
		/// </summary>
		private void SwitchXY_Click(object sender, EventArgs e)
		{
			MeshView thiscam = this.meshView;
			if (thiscam == null || thiscam.MeshRecord == null || thiscam.MeshRecord.Mesh == null)
				return;

			MyGeometry.Mesh mesh = thiscam.MeshRecord.Mesh;
			int i = 0;
			int idx = 0;
			for (; i < mesh.VertexCount; i++, idx += 3)
			{
				double tmp = mesh.VertexPos[idx + 1];
				double tmp2 = mesh.VertexPos[idx];
				mesh.VertexPos[idx + 1] = tmp2;
				mesh.VertexPos[idx] = -tmp;
			}

			mesh.ComputeFaceNormal();
			mesh.ComputeVertexNormal();
			if (thiscam.meshComponents != null)
			{
				MyGeometry.Mesh cmp;
				foreach (MeshComponent mcmp in thiscam.meshComponents)
				{
					cmp = mcmp.mesh;
					i = 0;
					idx = 0;
					for (; i < cmp.VertexCount; i++, idx += 3)
					{
						double tmp = cmp.VertexPos[idx + 1];
						double tmp2 = cmp.VertexPos[idx];
						cmp.VertexPos[idx + 1] = tmp2;
						cmp.VertexPos[idx] = -tmp;
					}
					cmp.ComputeFaceNormal();
					cmp.ComputeVertexNormal();
				}
			}

			thiscam.Refresh();
		}

		/// <summary>
		/// Same pattern as SwitchXY_Click on the Y and Z coordinates, mapping (y, z) to (-z, y);
		/// for example, (x, 1, 2) becomes (x, -2, 1).
		/// </summary>
		private void SwitchYZ_Click(object sender, EventArgs e)
		{

			MeshView thiscam = this.meshView;
			if (thiscam == null || thiscam.MeshRecord == null || thiscam.MeshRecord.Mesh == null)
				return;

			MyGeometry.Mesh mesh = thiscam.MeshRecord.Mesh;
			int i = 0;
			int idx = 0;
			for (; i < mesh.VertexCount; i++, idx += 3)
			{
				double tmp = mesh.VertexPos[idx + 2];
				double tmp2 = mesh.VertexPos[idx + 1];
				mesh.VertexPos[idx + 2] = tmp2;
				mesh.VertexPos[idx + 1] = -tmp;
			}

			mesh.ComputeFaceNormal();
			mesh.ComputeVertexNormal();
			if (thiscam.meshComponents != null)
			{
				MyGeometry.Mesh cmp;
				foreach (MeshComponent mcmp in thiscam.meshComponents)
				{
					cmp = mcmp.mesh;
					i = 0;
					idx = 0;
					for (; i < cmp.VertexCount; i++, idx += 3)
					{
						double tmp = cmp.VertexPos[idx + 2];
						double tmp2 = cmp.VertexPos[idx + 1];
						cmp.VertexPos[idx + 2] = tmp2;
						cmp.VertexPos[idx + 1] = -tmp;
					}
					cmp.ComputeFaceNormal();
					cmp.ComputeVertexNormal();
				}
			}

			thiscam.Refresh();

		}

		/// <summary>
		/// Same pattern on the X and Z coordinates, mapping (x, z) to (-z, x); for example, (1, y,
		/// 2) becomes (-2, y, 1).
		/// </summary>
		private void SwitchXZ_Click(object sender, EventArgs e)
		{

			MeshView thiscam = this.meshView;
			if (thiscam == null || thiscam.MeshRecord == null || thiscam.MeshRecord.Mesh == null)
				return;

			MyGeometry.Mesh mesh = thiscam.MeshRecord.Mesh;
			int i = 0;
			int idx = 0;
			for (; i < mesh.VertexCount; i++, idx += 3)
			{
				double tmp = mesh.VertexPos[idx + 2];
				double tmp2 = mesh.VertexPos[idx];
				mesh.VertexPos[idx + 2] = tmp2;
				mesh.VertexPos[idx] = -tmp;
			}

			mesh.ComputeFaceNormal();
			mesh.ComputeVertexNormal();
			if (thiscam.meshComponents != null)
			{
				MyGeometry.Mesh cmp;
				foreach (MeshComponent mcmp in thiscam.meshComponents)
				{
					cmp = mcmp.mesh;
					i = 0;
					idx = 0;
					for (; i < cmp.VertexCount; i++, idx += 3)
					{
						double tmp = cmp.VertexPos[idx + 2];
						double tmp2 = cmp.VertexPos[idx];
						cmp.VertexPos[idx + 2] = tmp2;
						cmp.VertexPos[idx] = -tmp;
					}
					cmp.ComputeFaceNormal();
					cmp.ComputeVertexNormal();
				}
			}

			thiscam.Refresh();
		}

		private void meshToolStripMenuItem_Click(object sender, EventArgs e)
		{
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.FileName = "";

			dlg.Filter = "Obj File (*.obj;)|*.obj;";
			DialogResult dlgRes = dlg.ShowDialog(this);
			// The file is only created when a record is loaded, so cancelling the dialog or having
			// no mesh writes nothing.
			if (dlgRes == DialogResult.OK && meshView.MeshRecord != null)
			{
				StreamWriter sw = new StreamWriter(dlg.FileName);
				
				meshView.MeshRecord.Mesh.Write(sw);
				// write to objfile
				sw.Close();

				Program.OutputText("saved file to " + dlg.FileName, true);
			}

		}

		private void Test_Click(object sender, EventArgs e)
		{
			meshView.Test();

		}

		/// <summary>
		/// Wired to the toolbar button with the "Simulation" tooltip. The simulation runs once
		/// immediately, and the timer then calls StartSimulation again on every tick.
		/// </summary>
		private void toolStripButtonEraseSlotPoint_Click(object sender, EventArgs e)
		{
			meshView.StartSimulation();
			timerSimulator.Start();
		}

		private void toolStripButtonShowHideEdges_Click(object sender, EventArgs e)
		{
			meshView.showWireFrame = !meshView.showWireFrame;
			this.toolStripButtonShowHideEdges.Checked = meshView.showWireFrame;
			this.meshView.Refresh();
		}

		/// <summary>
		/// After the class name is confirmed, components are saved first, then the graph under that
		/// class name, then the current graph's contacts.
		/// </summary>
		private void componentGraphToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// save components and groupd and graph, and grond contact
			MixClassOption opt = new MixClassOption();
			FormInput finput = new FormInput(opt);
			if(finput.ShowDialog() == DialogResult.OK)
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
		/// Wired to the "Show Component Graph + (0)" item. The index is mirrored from the end and
		/// wrapped with a double modulo so negative values land in range. With 10 graphs and index
		/// 1: index1 = 8, so graph 8 loads and index becomes 0; later clicks load 9, then 0, then
		/// 1.
		/// </summary>
		private void showComponentGraphToolStripMenuItem_Click(object sender, EventArgs e)
		{


			if (MeshView.spatialgraphs == null)
				return;

			int len = MeshView.spatialgraphs.Count;
			int index1 = len - 1 - index--;
			int idx = (index1 % len + len) % len;
			Program.OutputText(idx.ToString(), true);
			meshView.LoadComponentGraph2Mesh(MeshView.spatialgraphs[idx]);
			this.meshView.Refresh();

		}

		/// <summary>
		/// Wired to the "Show Component Graph - (9)" item. It uses the same mirroring, but
		/// post-increments, so it walks backward: with 10 graphs and index 1, graph 8 loads, then
		/// 7, then 6.
		/// </summary>
		private void showComponentGraphToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			if (MeshView.spatialgraphs == null)
				return;

			int len = MeshView.spatialgraphs.Count;
			int index1 = len - 1 - index++;
			int idx = (index1 % len + len) % len;
			Program.OutputText(idx.ToString(), true);
			meshView.LoadComponentGraph2Mesh(MeshView.spatialgraphs[idx]);
			this.meshView.Refresh();
		}

		private void toolStripButtonStepReshuffle_Click(object sender, EventArgs e)
		{
		}

		private void currentContentCuboidComponentsInViewToolStripMenuItem_Click(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// The button named for component colors switches the view into FitCircle3D mode.
		/// </summary>
		private void toolStripButtonShowCompInColors_Click(object sender, EventArgs e)
		{
			this.SetMode(MeshView.EnumOperationMode.FitCircle3D);
		}

		private void toolStripShowSGraph_Click(object sender, EventArgs e)
		{

			meshView.ShowGraph();
			this.meshView.Refresh();
		}

		private void toolStripButtonShowOriginalGraph_Click(object sender, EventArgs e)
		{
			meshView.ShowOriginalGraph();


			this.meshView.Refresh();

		}

		private void toolStripButtonShowModel_Click(object sender, EventArgs e)
		{
			meshView.showModel = !meshView.showModel;
			this.meshView.Refresh();

		}

		/// <summary>
		/// The dialog's options are stored on the view before GetGraphs runs with the chosen class
		/// name; cancelling changes nothing.
		/// </summary>
		private void toolStripGetGraphs_Click(object sender, EventArgs e)
		{
			GraphMatchOption opt = new GraphMatchOption();
			FormInput finput = new FormInput(opt);
			if (finput.ShowDialog() == DialogResult.OK)
			{
				meshView.opt = opt;

				meshView.GetGraphs(opt.ClassName);

				this.meshView.Refresh();
			


			}

		}






		private void toolStripButtonShowFinalArrangement_Click(object sender, EventArgs e)
		{
			meshView.showFinalArrangement = !meshView.showFinalArrangement;
			this.meshView.Refresh();

		}

		private void toolStripButtonLoadCamera_Click(object sender, EventArgs e)
		{
			LoadCrtCam();
		}

		private void toolStripButtonProcessMixClasses_Click(object sender, EventArgs e)
		{
		}

		private void toolStripButtonGetOriginalSegmentations_Click(object sender, EventArgs e)
		{
			meshView.InitialRandomColors(53);
			this.meshView.Refresh();

		}

		private void toolStripButtonPreprocessing_Click(object sender, EventArgs e)
		{
			meshView.FitComponents();
			this.meshView.Refresh();

		}

		public void AddMeshView2FlowLayout(MeshView view)
		{
		}

		private void saveCurrentGraphToPSToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.meshView.SaveCurrentGraph2PSFile();
		}

		private void SimplifyGraph_Click(object sender, EventArgs e)
		{
			meshView.SimplifyGraph(meshView.currentComponentGraph);
			this.meshView.Refresh();
		}

		private void visualizeM1_Click(object sender, EventArgs e)
		{
			meshView.VisualizeMatrixM1();
			this.meshView.Refresh();
		}

		private void visualizeM2_Click(object sender, EventArgs e)
		{
			meshView.VisualizeMatrixM2();
			this.meshView.Refresh();
		}

		private void visualizeM3_Click(object sender, EventArgs e)
		{
			meshView.VisualizeMatrixM3();
			this.meshView.Refresh();
		}

		/// <summary>
		/// Turning SPA display off clears currSPA so the old arrangement is not drawn. Turning it
		/// on leaves currSPA empty until "&lt;" or "&gt;" picks one.
		/// </summary>
		private void toolStripButtonShowSPA_Click(object sender, EventArgs e)
		{
			meshView.ShowSPA = !meshView.ShowSPA;
			this.toolStripButtonShowSPA.Checked = meshView.ShowSPA;
			if (meshView.ShowSPA == false)
				meshView.currSPA = null;
			this.meshView.Refresh();
		}

		private void toolStripButtonUncolor_Click(object sender, EventArgs e)
		{
			meshView.UncolorAllNodes();
			this.meshView.Refresh();
		}

		/// <summary>
		/// Same rule as toolStripButtonShowSPA_Click, applied to part arrangements and currPA.
		/// </summary>
		private void toolStripButtonShowPA_Click(object sender, EventArgs e)
		{
			meshView.ShowPA = !meshView.ShowPA;
			this.toolStripButtonShowPA.Checked = meshView.ShowPA;
			if (meshView.ShowPA == false)
				meshView.currPA = null;
			this.meshView.Refresh();
		}

		private void toolStripButtonSpecifyCapRect_Click(object sender, EventArgs e)
		{
			this.SetMode(MeshView.EnumOperationMode.SpecifyContacts);
		}

		private void toolStripButtonShowClusterColor_Click(object sender, EventArgs e)
		{
			meshView.ShowClusterColor = !meshView.ShowClusterColor;
			this.toolStripButtonShowClusterColor.Checked = meshView.ShowClusterColor;
			this.meshView.Refresh();
		}

		private void toolStripButtonRecord_Click(object sender, EventArgs e)
		{
			meshView.RecordResultSequence();
			this.meshView.Refresh();
		}


		private void toolStripButtonShowCuboidComponent_Click(object sender, EventArgs e)
		{
			meshView.ShowCuboidComponent = !meshView.ShowCuboidComponent;

			this.meshView.Refresh();
		}

		private void toolStripButtonSaveColroScheme_Click(object sender, EventArgs e)
		{
			meshView.SaveColorScheme();
			this.meshView.Refresh();
		}

		private void toolStripButtonLoadColorScheme_Click(object sender, EventArgs e)
		{
			meshView.LoadColorScheme();
			this.meshView.Refresh();
		}

		private void toolStripButtonGeneratePASPAImages_Click(object sender, EventArgs e)
		{
			meshView.GeneratePASPASequence();
			this.meshView.Refresh();
		}

		private void toolStripButtonSaveComponentsGroupingInformation_Click(object sender, EventArgs e)
		{
			meshView.SaveComponentGroupInfo();
		}

		/// <summary>
		/// The options dialog must be confirmed before the view's data is packed to binary;
		/// cancelling writes nothing.
		/// </summary>
		private void toolStripButtonSaveSeg_Click(object sender, EventArgs e)
		{
			GraphMatchOption opt = new GraphMatchOption();
			FormInput finput = new FormInput(opt);
			if (finput.ShowDialog() == DialogResult.OK)
			{
				meshView.opt = opt;

				meshView.PackData2Binary();
				this.meshView.Refresh();



			}
		}

		private void toolStripButtonShowMeanArrangement_Click(object sender, EventArgs e)
		{
			meshView.showMeanArrangement = !meshView.showMeanArrangement;
			this.meshView.Refresh();
		}

		/// <summary>
		/// Uses the same options dialog as toolStripGetGraphs_Click, then generates a batch file
		/// for the current class.
		/// </summary>
		private void toolStripButton1_Click(object sender, EventArgs e)
		{
			GraphMatchOption opt = new GraphMatchOption();
			FormInput finput = new FormInput(opt);
			if (finput.ShowDialog() == DialogResult.OK)
			{
				meshView.opt = opt;

				meshView.GenerateBatFileforCurrentClass();
				this.meshView.Refresh();



			}
		}

		private void toolStripMenuItem2_Click(object sender, EventArgs e)
		{
			this.meshView.TagComponents(this.meshView.selectedMeshComponents);
			this.meshView.Refresh();

		}

		private void nullToolStripMenuItem_Click(object sender, EventArgs e)
		{
			meshView.TagGroundTouching();
			this.meshView.Refresh();
		}

		/// <summary>
		/// This handler belongs to the "Refit Components" parent item. Clicking it asks for a
		/// segment index and passes it to the view, while its sub-items refit with a proxy type.
		/// </summary>
		private void manualSegmentIndexToolStripMenuItem_Click(object sender, EventArgs e)
		{
			SegmentIndexOption opt = new SegmentIndexOption();
			FormInput finput = new FormInput(opt);
			if (finput.ShowDialog() == DialogResult.OK)
			{
				meshView.SetSegmentationIndex(opt.SegmentIndex);

				this.meshView.Refresh();



			}
		}

		/// <summary>
		/// Toggles solid-mesh display and mirrors it in the check mark. Both trackbars force it on,
		/// and the graph browsing buttons turn it off.
		/// </summary>
		private void toolStripButtonSplitCuboidComponent_Click(object sender, EventArgs e)
		{
			//show solid mesh
			meshView.ShowSolidMesh = !meshView.ShowSolidMesh;
			toolStripButtonSplitCuboidComponent.Checked = meshView.ShowSolidMesh;
			this.meshView.Refresh();
		}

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

		/// <summary>
		/// The slider runs from -10 to 10, so delta runs from -1.0 to 1.0; for example, Value 3
		/// gives 0.3. Each scroll passes the slider's absolute position, not a change since the
		/// last event.
		/// </summary>
		private void trackBar1_Scroll(object sender, EventArgs e)
		{
			// set heights of the mesrh components
			
			double delta = trackBar1.Value * 0.1;
			
			
			meshView.ChangeComponentHeight(delta);
			
			
			meshView.ShowSolidMesh = true;
			this.meshView.Refresh();
		}

		/// <summary>
		/// delta centers on 1.0 and runs from 0.0 at Value -10 to 2.0 at Value 10; for example,
		/// Value 5 gives 1.5.
		/// </summary>
		private void trackBar2_Scroll(object sender, EventArgs e)
		{
			// set widths of the mesrh components
			double delta = 1.0 + trackBar2.Value * 0.1;

			meshView.ChangeComponentWidth(delta);
		
			meshView.ShowSolidMesh = true;
			this.meshView.Refresh();
		}

		private void button8_Click(object sender, EventArgs e)
		{
			this.meshView.DeformPropagate();
			this.meshView.Refresh();
		}

		/// <summary>
		/// Repeats the simulation step at the timer's interval after
		/// toolStripButtonEraseSlotPoint_Click starts it.
		/// </summary>
		private void timerSimulator_Tick(object sender, EventArgs e)
		{
			meshView.StartSimulation();
		}

		private void toolStripButtonShowDemo_Click(object sender, EventArgs e)
		{
			SmartArrangement.PhysicsSimulatorDemo.PhysicsSimulatorDemo.Run();
		}

		/// <summary>
		/// Disposing the container also disposes the simulation timer and the context menu it owns.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the layout and event wiring. Several handlers are attached to controls with
		/// unrelated names; for example, the PrevFP button calls NextFP_Click and button4 calls
		/// PrevFP_Click_1. Check the Click += lines before editing a handler. Layout is suspended
		/// while controls are added and resumed at the end.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.toolStripButtonOpenFile = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripButtonViewTool = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonPreprocessing = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonSketch = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonShowCompInColors = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonFaceSelection = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonSpecifyCapRect = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonSplitCuboidComponent = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonSelectCuboidComponent = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonExtrude = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonCuboidFaceTranslation = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripButtonGroupingTool = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripButtonSaveCamera = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonLoadCamera = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonAddRelationEdge = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonXY = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonXZ = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonYZ = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonTest = new System.Windows.Forms.ToolStripButton();
			this.toolStripDropDownButton1 = new System.Windows.Forms.ToolStripDropDownButton();
			this.meshToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.componentGraphToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveGroundCOntactToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.groundContactsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.showComponentGraphToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.currentContentCuboidComponentsInViewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.showComponentGraphToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.saveCurrentGraphToPSToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripButtonShowHideEdges = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonShowDemo = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripButtonCuboidTranslation = new System.Windows.Forms.ToolStripButton();
			this.toolStripShowSGraph = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonShowOriginalGraph = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonShowModel = new System.Windows.Forms.ToolStripButton();
			this.toolStripGetGraphs = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonStepReshuffle = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonProceessMixClasses = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonShowFinalArrangement = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonGetOriginalSegmentations = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonShowSPA = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonShowPA = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonUncolor = new System.Windows.Forms.ToolStripButton();
			this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.splitContainer2 = new System.Windows.Forms.SplitContainer();
			this.panel1 = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.trackBar2 = new System.Windows.Forms.TrackBar();
			this.trackBar1 = new System.Windows.Forms.TrackBar();
			this.toolStrip2 = new System.Windows.Forms.ToolStrip();
			this.toolStripButtonShowClusterColor = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonRecord = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonShowCuboidComponent = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonSaveColroScheme = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonLoadColorScheme = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonGeneratePASPAImages = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonSaveComponentsGroupingInformation = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonSaveSeg = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonShowMeanArrangement = new System.Windows.Forms.ToolStripButton();
			this.buttonShowHideDownPanel = new System.Windows.Forms.Button();
			this.button5 = new System.Windows.Forms.Button();
			this.PrevFP = new System.Windows.Forms.Button();
			this.buttonCloseModel = new System.Windows.Forms.Button();
			this.button4 = new System.Windows.Forms.Button();
			this.NextFP = new System.Windows.Forms.Button();
			this.buttonShowHideRightPanel = new System.Windows.Forms.Button();
			this.meshView = new MeshView();
			this.button7 = new System.Windows.Forms.Button();
			this.button6 = new System.Windows.Forms.Button();
			this.saveGroupComponents = new System.Windows.Forms.Button();
			this.buttonMatch = new System.Windows.Forms.Button();
			this.SimplifyGraph = new System.Windows.Forms.Button();
			this.buttonCopyOutputText = new System.Windows.Forms.Button();
			this.buttonClearOutputText = new System.Windows.Forms.Button();
			this.button3 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.button1 = new System.Windows.Forms.Button();
			this.buttonTest = new System.Windows.Forms.Button();
			this.buttonComputeContacts = new System.Windows.Forms.Button();
			this.buttonLoadSketch = new System.Windows.Forms.Button();
			this.ClearSketches = new System.Windows.Forms.Button();
			this.textBoxOutputText = new System.Windows.Forms.TextBox();
			this.tabControlMain = new System.Windows.Forms.TabControl();
			this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
			this.SegProcess = new System.Windows.Forms.ProgressBar();
			this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.groupComponentsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
			this.manualSegmentIndexToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.cuboidToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.cylinderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.gCToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.nullToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.timerSimulator = new System.Windows.Forms.Timer(this.components);
			this.toolStrip1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
			this.splitContainer2.Panel1.SuspendLayout();
			this.splitContainer2.Panel2.SuspendLayout();
			this.splitContainer2.SuspendLayout();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.trackBar2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBar1)).BeginInit();
			this.toolStrip2.SuspendLayout();
			this.contextMenuStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolStrip1
			// 
			this.toolStrip1.ImageScalingSize = new System.Drawing.Size(32, 32);
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.toolStripButtonOpenFile,
			this.toolStripSeparator1,
			this.toolStripButtonViewTool,
			this.toolStripButtonPreprocessing,
			this.toolStripButtonSketch,
			this.toolStripButtonShowCompInColors,
			this.toolStripButtonFaceSelection,
			this.toolStripButtonSpecifyCapRect,
			this.toolStripButtonSplitCuboidComponent,
			this.toolStripButtonSelectCuboidComponent,
			this.toolStripButtonShowDemo,
			this.toolStripButtonExtrude,
			this.toolStripButtonCuboidFaceTranslation,
			this.toolStripSeparator4,
			this.toolStripButtonGroupingTool,
			this.toolStripSeparator2,
			this.toolStripSeparator3,
			this.toolStripButtonSaveCamera,
			this.toolStripButtonLoadCamera,
			this.toolStripButtonAddRelationEdge,
			this.toolStripButtonXY,
			this.toolStripButtonXZ,
			this.toolStripButtonYZ,
			this.toolStripButtonTest,
			this.toolStripDropDownButton1,
			this.toolStripSeparator5,
			this.toolStripButtonShowHideEdges,
			this.toolStripSeparator6,
			this.toolStripButtonCuboidTranslation,
			this.toolStripShowSGraph,
			this.toolStripButtonShowOriginalGraph,
			this.toolStripButtonShowModel,
			this.toolStripGetGraphs,
			this.toolStripButtonStepReshuffle,
			this.toolStripButtonProceessMixClasses,
			this.toolStripButtonShowFinalArrangement,
			this.toolStripButtonGetOriginalSegmentations,
			this.toolStripButtonShowSPA,
			this.toolStripButtonShowPA,
			this.toolStripButtonUncolor,
			this.toolStripButton1});
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
			this.toolStrip1.Size = new System.Drawing.Size(1383, 39);
			this.toolStrip1.TabIndex = 0;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// toolStripButtonOpenFile
			// 
			this.toolStripButtonOpenFile.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonOpenFile.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonOpenFile.Image")));
			this.toolStripButtonOpenFile.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonOpenFile.Name = "toolStripButtonOpenFile";
			this.toolStripButtonOpenFile.Size = new System.Drawing.Size(36, 36);
			this.toolStripButtonOpenFile.Text = "Open File";
			this.toolStripButtonOpenFile.ToolTipText = "F1: Open File";
			this.toolStripButtonOpenFile.Click += new System.EventHandler(this.toolStripButtonOpenFile_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 39);
			// 
			// toolStripButtonViewTool
			// 
			this.toolStripButtonViewTool.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonViewTool.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonViewTool.Image")));
			this.toolStripButtonViewTool.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonViewTool.Name = "toolStripButtonViewTool";
			this.toolStripButtonViewTool.Size = new System.Drawing.Size(36, 36);
			this.toolStripButtonViewTool.Text = "View Tool";
			this.toolStripButtonViewTool.ToolTipText = "F2: View Tool";
			this.toolStripButtonViewTool.Click += new System.EventHandler(this.toolStripButtonViewTool_Click);
			// 
			// toolStripButtonPreprocessing
			// 
			this.toolStripButtonPreprocessing.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonPreprocessing.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonPreprocessing.Image")));
			this.toolStripButtonPreprocessing.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonPreprocessing.Name = "toolStripButtonPreprocessing";
			this.toolStripButtonPreprocessing.Size = new System.Drawing.Size(36, 36);
			this.toolStripButtonPreprocessing.Text = "Remove Feature Points By Rect";
			this.toolStripButtonPreprocessing.ToolTipText = "Fit proxies to components";
			this.toolStripButtonPreprocessing.Click += new System.EventHandler(this.toolStripButtonPreprocessing_Click);
			// 
			// toolStripButtonSketch
			// 
			this.toolStripButtonSketch.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonSketch.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonSketch.Image")));
			this.toolStripButtonSketch.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonSketch.Name = "toolStripButtonSketch";
			this.toolStripButtonSketch.Size = new System.Drawing.Size(36, 36);
			this.toolStripButtonSketch.Text = "Show/Hide Vertices";
			this.toolStripButtonSketch.ToolTipText = "Show Component Proxy";
			this.toolStripButtonSketch.Click += new System.EventHandler(this.toolStripButtonSketch_Click);
			// 
			// toolStripButtonShowCompInColors
			// 
			this.toolStripButtonShowCompInColors.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonShowCompInColors.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonShowCompInColors.Image")));
			this.toolStripButtonShowCompInColors.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonShowCompInColors.Name = "toolStripButtonShowCompInColors";
			this.toolStripButtonShowCompInColors.Size = new System.Drawing.Size(36, 36);
			this.toolStripButtonShowCompInColors.Text = "toolStripButtonDecompose";
			this.toolStripButtonShowCompInColors.ToolTipText = "Fit Circle 3D";
			this.toolStripButtonShowCompInColors.Click += new System.EventHandler(this.toolStripButtonShowCompInColors_Click);
			// 
			// toolStripButtonFaceSelection
			// 
			this.toolStripButtonFaceSelection.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonFaceSelection.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonFaceSelection.Image")));
			this.toolStripButtonFaceSelection.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonFaceSelection.Name = "toolStripButtonFaceSelection";
			this.toolStripButtonFaceSelection.Size = new System.Drawing.Size(36, 36);
			this.toolStripButtonFaceSelection.Text = "Enable/Disable Smooth Shading";
			this.toolStripButtonFaceSelection.ToolTipText = "Compute Contacts";
			this.toolStripButtonFaceSelection.Click += new System.EventHandler(this.toolStripButtonFaceSelection_Click);
			// 
			// toolStripButtonSpecifyCapRect
			// 
			this.toolStripButtonSpecifyCapRect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonSpecifyCapRect.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonSpecifyCapRect.Image")));
			this.toolStripButtonSpecifyCapRect.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonSpecifyCapRect.Name = "toolStripButtonSpecifyCapRect";
			this.toolStripButtonSpecifyCapRect.Size = new System.Drawing.Size(36, 36);
			this.toolStripButtonSpecifyCapRect.Text = "toolStripButton1";
			this.toolStripButtonSpecifyCapRect.ToolTipText = "Specify contacts (left mouse -- remove, left mouse again -- assign)";
			this.toolStripButtonSpecifyCapRect.Click += new System.EventHandler(this.toolStripButtonSpecifyCapRect_Click);
			// 
			// toolStripButtonSplitCuboidComponent
			// 
			this.toolStripButtonSplitCuboidComponent.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonSplitCuboidComponent.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonSplitCuboidComponent.Image")));
			this.toolStripButtonSplitCuboidComponent.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonSplitCuboidComponent.Name = "toolStripButtonSplitCuboidComponent";
			this.toolStripButtonSplitCuboidComponent.Size = new System.Drawing.Size(36, 36);
			this.toolStripButtonSplitCuboidComponent.Text = "toolStripButton2";
			this.toolStripButtonSplitCuboidComponent.ToolTipText = "Show Solid Mesh";
			this.toolStripButtonSplitCuboidComponent.Click += new System.EventHandler(this.toolStripButtonSplitCuboidComponent_Click);
			// 
			// toolStripButtonSelectCuboidComponent
			// 
			this.toolStripButtonSelectCuboidComponent.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonSelectCuboidComponent.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonSelectCuboidComponent.Image")));
			this.toolStripButtonSelectCuboidComponent.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonSelectCuboidComponent.Name = "toolStripButtonSelectCuboidComponent";
			this.toolStripButtonSelectCuboidComponent.Size = new System.Drawing.Size(36, 36);
			this.toolStripButtonSelectCuboidComponent.Text = "toolStripButtonSelectCuboidComponent";
			this.toolStripButtonSelectCuboidComponent.ToolTipText = "Simulation";
			this.toolStripButtonSelectCuboidComponent.Click += new System.EventHandler(this.toolStripButtonEraseSlotPoint_Click);
			// 
			// toolStripButtonExtrude
			// 
			this.toolStripButtonExtrude.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonExtrude.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonExtrude.Image")));
			this.toolStripButtonExtrude.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonExtrude.Name = "toolStripButtonExtrude";
			this.toolStripButtonExtrude.Size = new System.Drawing.Size(36, 36);
			this.toolStripButtonExtrude.Text = "Save Segmentation";
			this.toolStripButtonExtrude.ToolTipText = "Point to PArrPair";
			this.toolStripButtonExtrude.Click += new System.EventHandler(this.toolStripButtonExtrude_Click);
			// 
			// toolStripButtonCuboidFaceTranslation
			// 
			this.toolStripButtonCuboidFaceTranslation.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonCuboidFaceTranslation.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonCuboidFaceTranslation.Image")));
			this.toolStripButtonCuboidFaceTranslation.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonCuboidFaceTranslation.Name = "toolStripButtonCuboidFaceTranslation";
			this.toolStripButtonCuboidFaceTranslation.Size = new System.Drawing.Size(36, 36);
			this.toolStripButtonCuboidFaceTranslation.Text = "Load Segmentation";
			this.toolStripButtonCuboidFaceTranslation.ToolTipText = "VisGraph Navigation";
			this.toolStripButtonCuboidFaceTranslation.Click += new System.EventHandler(this.toolStripButtonFaceTrans_Click);
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			this.toolStripSeparator4.Size = new System.Drawing.Size(6, 39);
			// 
			// toolStripButtonGroupingTool
			// 
			this.toolStripButtonGroupingTool.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonGroupingTool.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonGroupingTool.Image")));
			this.toolStripButtonGroupingTool.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonGroupingTool.Name = "toolStripButtonGroupingTool";
			this.toolStripButtonGroupingTool.Size = new System.Drawing.Size(36, 36);
			this.toolStripButtonGroupingTool.Text = "Pick Tool";
			this.toolStripButtonGroupingTool.ToolTipText = "F3: Component Grouping";
			this.toolStripButtonGroupingTool.Click += new System.EventHandler(this.toolStripButtonGroupingTool_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(6, 39);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(6, 39);
			// 
			// toolStripButtonSaveCamera
			// 
			this.toolStripButtonSaveCamera.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonSaveCamera.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonSaveCamera.Image")));
			this.toolStripButtonSaveCamera.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonSaveCamera.Name = "toolStripButtonSaveCamera";
			this.toolStripButtonSaveCamera.Size = new System.Drawing.Size(36, 36);
			this.toolStripButtonSaveCamera.Text = "Save Camera";
			this.toolStripButtonSaveCamera.ToolTipText = "S: Save Camera";
			this.toolStripButtonSaveCamera.Click += new System.EventHandler(this.toolStripButtonSaveCamera_Click);
			// 
			// toolStripButtonLoadCamera
			// 
			this.toolStripButtonLoadCamera.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonLoadCamera.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonLoadCamera.Image")));
			this.toolStripButtonLoadCamera.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonLoadCamera.Name = "toolStripButtonLoadCamera";
			this.toolStripButtonLoadCamera.Size = new System.Drawing.Size(36, 36);
			this.toolStripButtonLoadCamera.Text = "toolStripButton1";
			this.toolStripButtonLoadCamera.ToolTipText = "Load Camera";
			this.toolStripButtonLoadCamera.Click += new System.EventHandler(this.toolStripButtonLoadCamera_Click);
			// 
			// toolStripButtonAddRelationEdge
			// 
			this.toolStripButtonAddRelationEdge.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonAddRelationEdge.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonAddRelationEdge.Image")));
			this.toolStripButtonAddRelationEdge.ImageTransparentColor = System.Drawing.Color.Blue;
			this.toolStripButtonAddRelationEdge.Name = "toolStripButtonAddRelationEdge";
			this.toolStripButtonAddRelationEdge.Size = new System.Drawing.Size(36, 36);
			this.toolStripButtonAddRelationEdge.Text = "AddRelationEdge";
			this.toolStripButtonAddRelationEdge.ToolTipText = "Add Relation Grpah Edge";
			this.toolStripButtonAddRelationEdge.Click += new System.EventHandler(this.toolStripButtonAddRelationEdge_Click);
			// 
			// toolStripButtonXY
			// 
			this.toolStripButtonXY.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonXY.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonXY.Image")));
			this.toolStripButtonXY.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonXY.Name = "toolStripButtonXY";
			this.toolStripButtonXY.Size = new System.Drawing.Size(36, 36);
			this.toolStripButtonXY.Text = "Und";
			this.toolStripButtonXY.Click += new System.EventHandler(this.toolStripButtonXY_Click);
			// 
			// toolStripButtonXZ
			// 
			this.toolStripButtonXZ.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonXZ.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonXZ.Image")));
			this.toolStripButtonXZ.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonXZ.Name = "toolStripButtonXZ";
			this.toolStripButtonXZ.Size = new System.Drawing.Size(36, 36);
			this.toolStripButtonXZ.Text = "Con";
			this.toolStripButtonXZ.Click += new System.EventHandler(this.toolStripButtonXZ_Click);
			// 
			// toolStripButtonYZ
			// 
			this.toolStripButtonYZ.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonYZ.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonYZ.Image")));
			this.toolStripButtonYZ.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonYZ.Name = "toolStripButtonYZ";
			this.toolStripButtonYZ.Size = new System.Drawing.Size(36, 36);
			this.toolStripButtonYZ.Text = "Sym";
			this.toolStripButtonYZ.Click += new System.EventHandler(this.toolStripButtonYZ_Click);
			// 
			// toolStripButtonTest
			// 
			this.toolStripButtonTest.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonTest.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonTest.Image")));
			this.toolStripButtonTest.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonTest.Name = "toolStripButtonTest";
			this.toolStripButtonTest.Size = new System.Drawing.Size(36, 36);
			this.toolStripButtonTest.Text = "Random Walk Segmentation";
			this.toolStripButtonTest.ToolTipText = "Direct Save Obj Mesh";
			this.toolStripButtonTest.Click += new System.EventHandler(this.toolStripBTest_Click);
			// 
			// toolStripDropDownButton1
			// 
			this.toolStripDropDownButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripDropDownButton1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.meshToolStripMenuItem,
			this.componentGraphToolStripMenuItem,
			this.saveGroundCOntactToolStripMenuItem,
			this.groundContactsToolStripMenuItem,
			this.showComponentGraphToolStripMenuItem,
			this.currentContentCuboidComponentsInViewToolStripMenuItem,
			this.showComponentGraphToolStripMenuItem1,
			this.saveCurrentGraphToPSToolStripMenuItem});
			this.toolStripDropDownButton1.Image = ((System.Drawing.Image)(resources.GetObject("toolStripDropDownButton1.Image")));
			this.toolStripDropDownButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripDropDownButton1.Name = "toolStripDropDownButton1";
			this.toolStripDropDownButton1.Size = new System.Drawing.Size(45, 36);
			this.toolStripDropDownButton1.Text = "toolStripDropDownButton1";
			// 
			// meshToolStripMenuItem
			// 
			this.meshToolStripMenuItem.Name = "meshToolStripMenuItem";
			this.meshToolStripMenuItem.Size = new System.Drawing.Size(323, 22);
			this.meshToolStripMenuItem.Text = "Mesh";
			this.meshToolStripMenuItem.Click += new System.EventHandler(this.meshToolStripMenuItem_Click);
			// 
			// componentGraphToolStripMenuItem
			// 
			this.componentGraphToolStripMenuItem.Name = "componentGraphToolStripMenuItem";
			this.componentGraphToolStripMenuItem.Size = new System.Drawing.Size(323, 22);
			this.componentGraphToolStripMenuItem.Text = "Components + Graph + Contacts";
			this.componentGraphToolStripMenuItem.Click += new System.EventHandler(this.componentGraphToolStripMenuItem_Click);
			// 
			// saveGroundCOntactToolStripMenuItem
			// 
			this.saveGroundCOntactToolStripMenuItem.Name = "saveGroundCOntactToolStripMenuItem";
			this.saveGroundCOntactToolStripMenuItem.Size = new System.Drawing.Size(323, 22);
			this.saveGroundCOntactToolStripMenuItem.Text = "Ground Contact";
			// 
			// groundContactsToolStripMenuItem
			// 
			this.groundContactsToolStripMenuItem.Name = "groundContactsToolStripMenuItem";
			this.groundContactsToolStripMenuItem.Size = new System.Drawing.Size(323, 22);
			this.groundContactsToolStripMenuItem.Text = "Get Original Mesh for Current Graphs";
			this.groundContactsToolStripMenuItem.Click += new System.EventHandler(this.groundContactsToolStripMenuItem_Click);
			// 
			// showComponentGraphToolStripMenuItem
			// 
			this.showComponentGraphToolStripMenuItem.Name = "showComponentGraphToolStripMenuItem";
			this.showComponentGraphToolStripMenuItem.Size = new System.Drawing.Size(323, 22);
			this.showComponentGraphToolStripMenuItem.Text = "Show Component Graph + (0)";
			this.showComponentGraphToolStripMenuItem.Click += new System.EventHandler(this.showComponentGraphToolStripMenuItem_Click);
			// 
			// currentContentCuboidComponentsInViewToolStripMenuItem
			// 
			this.currentContentCuboidComponentsInViewToolStripMenuItem.Name = "currentContentCuboidComponentsInViewToolStripMenuItem";
			this.currentContentCuboidComponentsInViewToolStripMenuItem.Size = new System.Drawing.Size(323, 22);
			this.currentContentCuboidComponentsInViewToolStripMenuItem.Text = "Current Content (Cuboid Components in View)";
			this.currentContentCuboidComponentsInViewToolStripMenuItem.Click += new System.EventHandler(this.currentContentCuboidComponentsInViewToolStripMenuItem_Click);
			// 
			// showComponentGraphToolStripMenuItem1
			// 
			this.showComponentGraphToolStripMenuItem1.Name = "showComponentGraphToolStripMenuItem1";
			this.showComponentGraphToolStripMenuItem1.Size = new System.Drawing.Size(323, 22);
			this.showComponentGraphToolStripMenuItem1.Text = "Show Component Graph - (9)";
			this.showComponentGraphToolStripMenuItem1.Click += new System.EventHandler(this.showComponentGraphToolStripMenuItem1_Click);
			// 
			// saveCurrentGraphToPSToolStripMenuItem
			// 
			this.saveCurrentGraphToPSToolStripMenuItem.Name = "saveCurrentGraphToPSToolStripMenuItem";
			this.saveCurrentGraphToPSToolStripMenuItem.Size = new System.Drawing.Size(323, 22);
			this.saveCurrentGraphToPSToolStripMenuItem.Text = "Save Current Graph to PS files";
			this.saveCurrentGraphToPSToolStripMenuItem.Click += new System.EventHandler(this.saveCurrentGraphToPSToolStripMenuItem_Click);
			// 
			// toolStripSeparator5
			// 
			this.toolStripSeparator5.Name = "toolStripSeparator5";
			this.toolStripSeparator5.Size = new System.Drawing.Size(6, 39);
			// 
			// toolStripButtonShowHideEdges
			// 
			this.toolStripButtonShowHideEdges.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonShowHideEdges.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonShowHideEdges.Image")));
			this.toolStripButtonShowHideEdges.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonShowHideEdges.Name = "toolStripButtonShowHideEdges";
			this.toolStripButtonShowHideEdges.Size = new System.Drawing.Size(36, 36);
			this.toolStripButtonShowHideEdges.Text = "Show/Hide Edges";
			this.toolStripButtonShowHideEdges.ToolTipText = "F5: Show/Hide Edges";
			this.toolStripButtonShowHideEdges.Click += new System.EventHandler(this.toolStripButtonShowHideEdges_Click);
			// 
			// toolStripButtonShowDemo
			// 
			this.toolStripButtonShowDemo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonShowDemo.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonShowDemo.Image")));
			this.toolStripButtonShowDemo.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonShowDemo.Name = "toolStripButtonShowDemo";
			this.toolStripButtonShowDemo.Size = new System.Drawing.Size(36, 36);
			this.toolStripButtonShowDemo.Text = "toolStripButton";
			this.toolStripButtonShowDemo.ToolTipText = "Show Physical Demo";
			this.toolStripButtonShowDemo.Click += new System.EventHandler(this.toolStripButtonShowDemo_Click);
			// 
			// toolStripSeparator6
			// 
			this.toolStripSeparator6.Name = "toolStripSeparator6";
			this.toolStripSeparator6.Size = new System.Drawing.Size(6, 39);
			// 
			// toolStripButtonCuboidTranslation
			// 
			this.toolStripButtonCuboidTranslation.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonCuboidTranslation.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonCuboidTranslation.Image")));
			this.toolStripButtonCuboidTranslation.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonCuboidTranslation.Name = "toolStripButtonCuboidTranslation";
			this.toolStripButtonCuboidTranslation.Size = new System.Drawing.Size(36, 36);
			this.toolStripButtonCuboidTranslation.Text = "saveCurrCandidateGradient";
			this.toolStripButtonCuboidTranslation.ToolTipText = "Rectify Model (Rotation)";
			this.toolStripButtonCuboidTranslation.Click += new System.EventHandler(this.toolStripButtonCuboidTranslation_Click);
			// 
			// toolStripShowSGraph
			// 
			this.toolStripShowSGraph.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripShowSGraph.Image = ((System.Drawing.Image)(resources.GetObject("toolStripShowSGraph.Image")));
			this.toolStripShowSGraph.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripShowSGraph.Name = "toolStripShowSGraph";
			this.toolStripShowSGraph.Size = new System.Drawing.Size(36, 36);
			this.toolStripShowSGraph.Text = "Enable/Disable Antialiasing";
			this.toolStripShowSGraph.ToolTipText = "Show Simplified Graph";
			this.toolStripShowSGraph.Click += new System.EventHandler(this.toolStripShowSGraph_Click);
			// 
			// toolStripButtonShowOriginalGraph
			// 
			this.toolStripButtonShowOriginalGraph.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonShowOriginalGraph.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonShowOriginalGraph.Image")));
			this.toolStripButtonShowOriginalGraph.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonShowOriginalGraph.Name = "toolStripButtonShowOriginalGraph";
			this.toolStripButtonShowOriginalGraph.Size = new System.Drawing.Size(36, 36);
			this.toolStripButtonShowOriginalGraph.Text = "toolStripButton1";
			this.toolStripButtonShowOriginalGraph.ToolTipText = "Show Original Graph";
			this.toolStripButtonShowOriginalGraph.Click += new System.EventHandler(this.toolStripButtonShowOriginalGraph_Click);
			// 
			// toolStripButtonShowModel
			// 
			this.toolStripButtonShowModel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonShowModel.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonShowModel.Image")));
			this.toolStripButtonShowModel.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonShowModel.Name = "toolStripButtonShowModel";
			this.toolStripButtonShowModel.Size = new System.Drawing.Size(36, 36);
			this.toolStripButtonShowModel.Text = "toolStripButton1";
			this.toolStripButtonShowModel.ToolTipText = "Show Model";
			this.toolStripButtonShowModel.Click += new System.EventHandler(this.toolStripButtonShowModel_Click);
			// 
			// toolStripGetGraphs
			// 
			this.toolStripGetGraphs.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripGetGraphs.Image = ((System.Drawing.Image)(resources.GetObject("toolStripGetGraphs.Image")));
			this.toolStripGetGraphs.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripGetGraphs.Name = "toolStripGetGraphs";
			this.toolStripGetGraphs.Size = new System.Drawing.Size(36, 36);
			this.toolStripGetGraphs.Text = "SaveGraph";
			this.toolStripGetGraphs.ToolTipText = "Get Graphs Only for Visualization";
			this.toolStripGetGraphs.Click += new System.EventHandler(this.toolStripGetGraphs_Click);
			// 
			// toolStripButtonStepReshuffle
			// 
			this.toolStripButtonStepReshuffle.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonStepReshuffle.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonStepReshuffle.Image")));
			this.toolStripButtonStepReshuffle.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonStepReshuffle.Name = "toolStripButtonStepReshuffle";
			this.toolStripButtonStepReshuffle.Size = new System.Drawing.Size(36, 36);
			this.toolStripButtonStepReshuffle.Text = "toolStripButton2";
			this.toolStripButtonStepReshuffle.ToolTipText = "Step Reshuffle (Per node/triplet)";
			this.toolStripButtonStepReshuffle.Click += new System.EventHandler(this.toolStripButtonStepReshuffle_Click);
			// 
			// toolStripButtonProceessMixClasses
			// 
			this.toolStripButtonProceessMixClasses.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonProceessMixClasses.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonProceessMixClasses.Image")));
			this.toolStripButtonProceessMixClasses.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonProceessMixClasses.Name = "toolStripButtonProceessMixClasses";
			this.toolStripButtonProceessMixClasses.Size = new System.Drawing.Size(36, 36);
			this.toolStripButtonProceessMixClasses.Text = "toolStripButtonAddSlotPoint";
			this.toolStripButtonProceessMixClasses.ToolTipText = "Mixing Classes";
			this.toolStripButtonProceessMixClasses.Click += new System.EventHandler(this.toolStripButtonProcessMixClasses_Click);
			// 
			// toolStripButtonShowFinalArrangement
			// 
			this.toolStripButtonShowFinalArrangement.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonShowFinalArrangement.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonShowFinalArrangement.Image")));
			this.toolStripButtonShowFinalArrangement.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonShowFinalArrangement.Name = "toolStripButtonShowFinalArrangement";
			this.toolStripButtonShowFinalArrangement.Size = new System.Drawing.Size(36, 36);
			this.toolStripButtonShowFinalArrangement.Text = "toolStripButton1";
			this.toolStripButtonShowFinalArrangement.ToolTipText = "Show Final Arrangement";
			this.toolStripButtonShowFinalArrangement.Click += new System.EventHandler(this.toolStripButtonShowFinalArrangement_Click);
			// 
			// toolStripButtonGetOriginalSegmentations
			// 
			this.toolStripButtonGetOriginalSegmentations.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonGetOriginalSegmentations.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonGetOriginalSegmentations.Image")));
			this.toolStripButtonGetOriginalSegmentations.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonGetOriginalSegmentations.Name = "toolStripButtonGetOriginalSegmentations";
			this.toolStripButtonGetOriginalSegmentations.Size = new System.Drawing.Size(36, 36);
			this.toolStripButtonGetOriginalSegmentations.Text = "toolStripButton1";
			this.toolStripButtonGetOriginalSegmentations.ToolTipText = "GetOriginalSegmentations";
			this.toolStripButtonGetOriginalSegmentations.Click += new System.EventHandler(this.toolStripButtonGetOriginalSegmentations_Click);
			// 
			// toolStripButtonShowSPA
			// 
			this.toolStripButtonShowSPA.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonShowSPA.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonShowSPA.Image")));
			this.toolStripButtonShowSPA.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonShowSPA.Name = "toolStripButtonShowSPA";
			this.toolStripButtonShowSPA.Size = new System.Drawing.Size(36, 36);
			this.toolStripButtonShowSPA.Text = "toolStripButton1";
			this.toolStripButtonShowSPA.ToolTipText = "Show SPA";
			this.toolStripButtonShowSPA.Click += new System.EventHandler(this.toolStripButtonShowSPA_Click);
			// 
			// toolStripButtonShowPA
			// 
			this.toolStripButtonShowPA.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonShowPA.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonShowPA.Image")));
			this.toolStripButtonShowPA.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonShowPA.Name = "toolStripButtonShowPA";
			this.toolStripButtonShowPA.Size = new System.Drawing.Size(36, 36);
			this.toolStripButtonShowPA.Text = "toolStripButton1";
			this.toolStripButtonShowPA.ToolTipText = "SHow PAs";
			this.toolStripButtonShowPA.Click += new System.EventHandler(this.toolStripButtonShowPA_Click);
			// 
			// toolStripButtonUncolor
			// 
			this.toolStripButtonUncolor.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonUncolor.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonUncolor.Image")));
			this.toolStripButtonUncolor.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonUncolor.Name = "toolStripButtonUncolor";
			this.toolStripButtonUncolor.Size = new System.Drawing.Size(36, 36);
			this.toolStripButtonUncolor.Text = "toolStripButton1";
			this.toolStripButtonUncolor.ToolTipText = "UnColor all nodes";
			this.toolStripButtonUncolor.Click += new System.EventHandler(this.toolStripButtonUncolor_Click);
			// 
			// toolStripButton1
			// 
			this.toolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButton1.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton1.Image")));
			this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButton1.Name = "toolStripButton1";
			this.toolStripButton1.Size = new System.Drawing.Size(36, 36);
			this.toolStripButton1.Text = "toolStripButton1";
			this.toolStripButton1.ToolTipText = "Generate Batch File for CurrentClass (ground truth evaluation)";
			this.toolStripButton1.Click += new System.EventHandler(this.toolStripButton1_Click);
			// 
			// splitContainer1
			// 
			this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.Location = new System.Drawing.Point(0, 39);
			this.splitContainer1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.splitContainer2);
			this.splitContainer1.Panel1.Controls.Add(this.tabControlMain);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.BackColor = System.Drawing.SystemColors.Control;
			this.splitContainer1.Panel2.Controls.Add(this.propertyGrid1);
			this.splitContainer1.Size = new System.Drawing.Size(1383, 723);
			this.splitContainer1.SplitterDistance = 1036;
			this.splitContainer1.SplitterWidth = 6;
			this.splitContainer1.TabIndex = 1;
			// 
			// splitContainer2
			// 
			this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer2.Location = new System.Drawing.Point(0, 30);
			this.splitContainer2.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.splitContainer2.Name = "splitContainer2";
			this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// splitContainer2.Panel1
			// 
			this.splitContainer2.Panel1.Controls.Add(this.panel1);
			this.splitContainer2.Panel1.Controls.Add(this.toolStrip2);
			this.splitContainer2.Panel1.Controls.Add(this.buttonShowHideDownPanel);
			this.splitContainer2.Panel1.Controls.Add(this.button5);
			this.splitContainer2.Panel1.Controls.Add(this.PrevFP);
			this.splitContainer2.Panel1.Controls.Add(this.buttonCloseModel);
			this.splitContainer2.Panel1.Controls.Add(this.button4);
			this.splitContainer2.Panel1.Controls.Add(this.NextFP);
			this.splitContainer2.Panel1.Controls.Add(this.buttonShowHideRightPanel);
			this.splitContainer2.Panel1.Controls.Add(this.meshView);
			// 
			// splitContainer2.Panel2
			// 
			this.splitContainer2.Panel2.Controls.Add(this.button7);
			this.splitContainer2.Panel2.Controls.Add(this.button6);
			this.splitContainer2.Panel2.Controls.Add(this.saveGroupComponents);
			this.splitContainer2.Panel2.Controls.Add(this.buttonMatch);
			this.splitContainer2.Panel2.Controls.Add(this.SimplifyGraph);
			this.splitContainer2.Panel2.Controls.Add(this.buttonCopyOutputText);
			this.splitContainer2.Panel2.Controls.Add(this.buttonClearOutputText);
			this.splitContainer2.Panel2.Controls.Add(this.button3);
			this.splitContainer2.Panel2.Controls.Add(this.button2);
			this.splitContainer2.Panel2.Controls.Add(this.button1);
			this.splitContainer2.Panel2.Controls.Add(this.buttonTest);
			this.splitContainer2.Panel2.Controls.Add(this.buttonComputeContacts);
			this.splitContainer2.Panel2.Controls.Add(this.buttonLoadSketch);
			this.splitContainer2.Panel2.Controls.Add(this.ClearSketches);
			this.splitContainer2.Panel2.Controls.Add(this.textBoxOutputText);
			this.splitContainer2.Size = new System.Drawing.Size(1034, 691);
			this.splitContainer2.SplitterDistance = 574;
			this.splitContainer2.SplitterWidth = 5;
			this.splitContainer2.TabIndex = 4;
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel1.Controls.Add(this.label2);
			this.panel1.Controls.Add(this.label1);
			this.panel1.Controls.Add(this.trackBar2);
			this.panel1.Controls.Add(this.trackBar1);
			this.panel1.Location = new System.Drawing.Point(596, 155);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(213, 200);
			this.panel1.TabIndex = 21;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(55, 10);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(39, 17);
			this.label2.TabIndex = 24;
			this.label2.Text = "width";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(4, 10);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(44, 17);
			this.label1.TabIndex = 23;
			this.label1.Text = "height";
			// 
			// trackBar2
			// 
			this.trackBar2.Location = new System.Drawing.Point(54, 30);
			this.trackBar2.Minimum = -10;
			this.trackBar2.Name = "trackBar2";
			this.trackBar2.Orientation = System.Windows.Forms.Orientation.Vertical;
			this.trackBar2.Size = new System.Drawing.Size(45, 104);
			this.trackBar2.TabIndex = 22;
			this.trackBar2.Scroll += new System.EventHandler(this.trackBar2_Scroll);
			// 
			// trackBar1
			// 
			this.trackBar1.Location = new System.Drawing.Point(3, 30);
			this.trackBar1.Minimum = -10;
			this.trackBar1.Name = "trackBar1";
			this.trackBar1.Orientation = System.Windows.Forms.Orientation.Vertical;
			this.trackBar1.Size = new System.Drawing.Size(45, 104);
			this.trackBar1.TabIndex = 20;
			this.trackBar1.Scroll += new System.EventHandler(this.trackBar1_Scroll);
			// 
			// toolStrip2
			// 
			this.toolStrip2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.toolStrip2.Dock = System.Windows.Forms.DockStyle.None;
			this.toolStrip2.ImageScalingSize = new System.Drawing.Size(32, 32);
			this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.toolStripButtonShowClusterColor,
			this.toolStripButtonRecord,
			this.toolStripButtonShowCuboidComponent,
			this.toolStripButtonSaveColroScheme,
			this.toolStripButtonLoadColorScheme,
			this.toolStripButtonGeneratePASPAImages,
			this.toolStripButtonSaveComponentsGroupingInformation,
			this.toolStripButtonSaveSeg,
			this.toolStripButtonShowMeanArrangement});
			this.toolStrip2.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.VerticalStackWithOverflow;
			this.toolStrip2.Location = new System.Drawing.Point(983, 97);
			this.toolStrip2.Name = "toolStrip2";
			this.toolStrip2.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
			this.toolStrip2.Size = new System.Drawing.Size(37, 362);
			this.toolStrip2.TabIndex = 18;
			this.toolStrip2.Text = "toolStrip2";
			// 
			// toolStripButtonShowClusterColor
			// 
			this.toolStripButtonShowClusterColor.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonShowClusterColor.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonShowClusterColor.Image")));
			this.toolStripButtonShowClusterColor.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonShowClusterColor.Name = "toolStripButtonShowClusterColor";
			this.toolStripButtonShowClusterColor.Size = new System.Drawing.Size(35, 36);
			this.toolStripButtonShowClusterColor.Text = "toolStripButton2";
			this.toolStripButtonShowClusterColor.ToolTipText = "Show Cluster Colors";
			this.toolStripButtonShowClusterColor.Click += new System.EventHandler(this.toolStripButtonShowClusterColor_Click);
			// 
			// toolStripButtonRecord
			// 
			this.toolStripButtonRecord.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonRecord.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonRecord.Image")));
			this.toolStripButtonRecord.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonRecord.Name = "toolStripButtonRecord";
			this.toolStripButtonRecord.Size = new System.Drawing.Size(35, 36);
			this.toolStripButtonRecord.Text = "toolStripButton3";
			this.toolStripButtonRecord.ToolTipText = "Record Result Sequence";
			this.toolStripButtonRecord.Click += new System.EventHandler(this.toolStripButtonRecord_Click);
			// 
			// toolStripButtonShowCuboidComponent
			// 
			this.toolStripButtonShowCuboidComponent.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonShowCuboidComponent.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonShowCuboidComponent.Image")));
			this.toolStripButtonShowCuboidComponent.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonShowCuboidComponent.Name = "toolStripButtonShowCuboidComponent";
			this.toolStripButtonShowCuboidComponent.Size = new System.Drawing.Size(35, 36);
			this.toolStripButtonShowCuboidComponent.Text = "toolStripButton3";
			this.toolStripButtonShowCuboidComponent.ToolTipText = "Show Cuboid Component";
			this.toolStripButtonShowCuboidComponent.Click += new System.EventHandler(this.toolStripButtonShowCuboidComponent_Click);
			// 
			// toolStripButtonSaveColroScheme
			// 
			this.toolStripButtonSaveColroScheme.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonSaveColroScheme.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonSaveColroScheme.Image")));
			this.toolStripButtonSaveColroScheme.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonSaveColroScheme.Name = "toolStripButtonSaveColroScheme";
			this.toolStripButtonSaveColroScheme.Size = new System.Drawing.Size(35, 36);
			this.toolStripButtonSaveColroScheme.Text = "toolStripButton2";
			this.toolStripButtonSaveColroScheme.ToolTipText = "Save Color Scheme";
			this.toolStripButtonSaveColroScheme.Click += new System.EventHandler(this.toolStripButtonSaveColroScheme_Click);
			// 
			// toolStripButtonLoadColorScheme
			// 
			this.toolStripButtonLoadColorScheme.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonLoadColorScheme.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonLoadColorScheme.Image")));
			this.toolStripButtonLoadColorScheme.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonLoadColorScheme.Name = "toolStripButtonLoadColorScheme";
			this.toolStripButtonLoadColorScheme.Size = new System.Drawing.Size(35, 36);
			this.toolStripButtonLoadColorScheme.Text = "toolStripButton2";
			this.toolStripButtonLoadColorScheme.ToolTipText = "Load Color Scheme";
			this.toolStripButtonLoadColorScheme.Click += new System.EventHandler(this.toolStripButtonLoadColorScheme_Click);
			// 
			// toolStripButtonGeneratePASPAImages
			// 
			this.toolStripButtonGeneratePASPAImages.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonGeneratePASPAImages.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonGeneratePASPAImages.Image")));
			this.toolStripButtonGeneratePASPAImages.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonGeneratePASPAImages.Name = "toolStripButtonGeneratePASPAImages";
			this.toolStripButtonGeneratePASPAImages.Size = new System.Drawing.Size(35, 36);
			this.toolStripButtonGeneratePASPAImages.Text = "toolStripButton2";
			this.toolStripButtonGeneratePASPAImages.ToolTipText = "Generate PA & SPA images";
			this.toolStripButtonGeneratePASPAImages.Click += new System.EventHandler(this.toolStripButtonGeneratePASPAImages_Click);
			// 
			// toolStripButtonSaveComponentsGroupingInformation
			// 
			this.toolStripButtonSaveComponentsGroupingInformation.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonSaveComponentsGroupingInformation.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonSaveComponentsGroupingInformation.Image")));
			this.toolStripButtonSaveComponentsGroupingInformation.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonSaveComponentsGroupingInformation.Name = "toolStripButtonSaveComponentsGroupingInformation";
			this.toolStripButtonSaveComponentsGroupingInformation.Size = new System.Drawing.Size(35, 36);
			this.toolStripButtonSaveComponentsGroupingInformation.Text = "toolStripButton2";
			this.toolStripButtonSaveComponentsGroupingInformation.ToolTipText = "save components grouping information";
			this.toolStripButtonSaveComponentsGroupingInformation.Click += new System.EventHandler(this.toolStripButtonSaveComponentsGroupingInformation_Click);
			// 
			// toolStripButtonSaveSeg
			// 
			this.toolStripButtonSaveSeg.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonSaveSeg.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonSaveSeg.Image")));
			this.toolStripButtonSaveSeg.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonSaveSeg.Name = "toolStripButtonSaveSeg";
			this.toolStripButtonSaveSeg.Size = new System.Drawing.Size(35, 36);
			this.toolStripButtonSaveSeg.Text = "toolStripButton2";
			this.toolStripButtonSaveSeg.Click += new System.EventHandler(this.toolStripButtonSaveSeg_Click);
			// 
			// toolStripButtonShowMeanArrangement
			// 
			this.toolStripButtonShowMeanArrangement.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonShowMeanArrangement.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonShowMeanArrangement.Image")));
			this.toolStripButtonShowMeanArrangement.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonShowMeanArrangement.Name = "toolStripButtonShowMeanArrangement";
			this.toolStripButtonShowMeanArrangement.Size = new System.Drawing.Size(35, 36);
			this.toolStripButtonShowMeanArrangement.Text = "toolStripButton2";
			this.toolStripButtonShowMeanArrangement.ToolTipText = "Show Mean Arrangement";
			this.toolStripButtonShowMeanArrangement.Click += new System.EventHandler(this.toolStripButtonShowMeanArrangement_Click);
			// 
			// buttonShowHideDownPanel
			// 
			this.buttonShowHideDownPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonShowHideDownPanel.Image = ((System.Drawing.Image)(resources.GetObject("buttonShowHideDownPanel.Image")));
			this.buttonShowHideDownPanel.Location = new System.Drawing.Point(846, 533);
			this.buttonShowHideDownPanel.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.buttonShowHideDownPanel.Name = "buttonShowHideDownPanel";
			this.buttonShowHideDownPanel.Size = new System.Drawing.Size(42, 36);
			this.buttonShowHideDownPanel.TabIndex = 4;
			this.buttonShowHideDownPanel.UseVisualStyleBackColor = true;
			this.buttonShowHideDownPanel.Click += new System.EventHandler(this.buttonShowHideDownPanel_Click);
			// 
			// button5
			// 
			this.button5.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button5.Location = new System.Drawing.Point(918, 522);
			this.button5.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.button5.Name = "button5";
			this.button5.Size = new System.Drawing.Size(42, 36);
			this.button5.TabIndex = 16;
			this.button5.Text = "-";
			this.button5.UseVisualStyleBackColor = true;
			this.button5.Click += new System.EventHandler(this.PrevFP_Click);
			// 
			// PrevFP
			// 
			this.PrevFP.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.PrevFP.Location = new System.Drawing.Point(978, 522);
			this.PrevFP.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.PrevFP.Name = "PrevFP";
			this.PrevFP.Size = new System.Drawing.Size(42, 36);
			this.PrevFP.TabIndex = 16;
			this.PrevFP.Text = "+";
			this.PrevFP.UseVisualStyleBackColor = true;
			this.PrevFP.Click += new System.EventHandler(this.NextFP_Click);
			// 
			// buttonCloseModel
			// 
			this.buttonCloseModel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCloseModel.Image = ((System.Drawing.Image)(resources.GetObject("buttonCloseModel.Image")));
			this.buttonCloseModel.Location = new System.Drawing.Point(940, 10);
			this.buttonCloseModel.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.buttonCloseModel.Name = "buttonCloseModel";
			this.buttonCloseModel.Size = new System.Drawing.Size(36, 35);
			this.buttonCloseModel.TabIndex = 11;
			this.buttonCloseModel.UseVisualStyleBackColor = true;
			this.buttonCloseModel.Click += new System.EventHandler(this.buttonCloseModel_Click);
			// 
			// button4
			// 
			this.button4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button4.Location = new System.Drawing.Point(978, 433);
			this.button4.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.button4.Name = "button4";
			this.button4.Size = new System.Drawing.Size(42, 36);
			this.button4.TabIndex = 17;
			this.button4.Text = "<";
			this.button4.UseVisualStyleBackColor = true;
			this.button4.Click += new System.EventHandler(this.PrevFP_Click_1);
			// 
			// NextFP
			// 
			this.NextFP.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.NextFP.Location = new System.Drawing.Point(978, 479);
			this.NextFP.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.NextFP.Name = "NextFP";
			this.NextFP.Size = new System.Drawing.Size(42, 36);
			this.NextFP.TabIndex = 17;
			this.NextFP.Text = ">";
			this.NextFP.UseVisualStyleBackColor = true;
			this.NextFP.Click += new System.EventHandler(this.NextFP_Click_1);
			// 
			// buttonShowHideRightPanel
			// 
			this.buttonShowHideRightPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonShowHideRightPanel.Image = ((System.Drawing.Image)(resources.GetObject("buttonShowHideRightPanel.Image")));
			this.buttonShowHideRightPanel.Location = new System.Drawing.Point(984, 10);
			this.buttonShowHideRightPanel.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.buttonShowHideRightPanel.Name = "buttonShowHideRightPanel";
			this.buttonShowHideRightPanel.Size = new System.Drawing.Size(36, 35);
			this.buttonShowHideRightPanel.TabIndex = 0;
			this.buttonShowHideRightPanel.UseVisualStyleBackColor = true;
			this.buttonShowHideRightPanel.Click += new System.EventHandler(this.buttonShowHideRightPanel_Click);
			// 
			// meshView
			// 
			this.meshView.AccumBits = 0;
			this.meshView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.meshView.AutoCheckErrors = false;
			this.meshView.AutoFinish = false;
			this.meshView.AutoMakeCurrent = true;
			this.meshView.AutoSwapBuffers = true;
			this.meshView.BackColor = System.Drawing.SystemColors.Control;
			this.meshView.ColorBits = 32;
			this.meshView.CurrentMode = MeshView.EnumOperationMode.Viewing;
			this.meshView.DepthBits = 16;
			this.meshView.Location = new System.Drawing.Point(3, 3);
			this.meshView.MeshRecord = null;
			this.meshView.Name = "meshView";
			this.meshView.Size = new System.Drawing.Size(1028, 568);
			this.meshView.StencilBits = 0;
			this.meshView.TabIndex = 0;
			// 
			// button7
			// 
			this.button7.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button7.Location = new System.Drawing.Point(609, -23);
			this.button7.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.button7.Name = "button7";
			this.button7.Size = new System.Drawing.Size(46, 35);
			this.button7.TabIndex = 19;
			this.button7.Text = "M3";
			this.button7.UseVisualStyleBackColor = true;
			this.button7.Click += new System.EventHandler(this.visualizeM3_Click);
			// 
			// button6
			// 
			this.button6.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button6.Location = new System.Drawing.Point(557, -23);
			this.button6.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.button6.Name = "button6";
			this.button6.Size = new System.Drawing.Size(46, 35);
			this.button6.TabIndex = 19;
			this.button6.Text = "M2";
			this.button6.UseVisualStyleBackColor = true;
			this.button6.Click += new System.EventHandler(this.visualizeM2_Click);
			// 
			// saveGroupComponents
			// 
			this.saveGroupComponents.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.saveGroupComponents.Location = new System.Drawing.Point(505, -23);
			this.saveGroupComponents.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.saveGroupComponents.Name = "saveGroupComponents";
			this.saveGroupComponents.Size = new System.Drawing.Size(46, 35);
			this.saveGroupComponents.TabIndex = 19;
			this.saveGroupComponents.Text = "M1";
			this.saveGroupComponents.UseVisualStyleBackColor = true;
			this.saveGroupComponents.Click += new System.EventHandler(this.visualizeM1_Click);
			// 
			// buttonMatch
			// 
			this.buttonMatch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonMatch.Location = new System.Drawing.Point(385, -24);
			this.buttonMatch.Name = "buttonMatch";
			this.buttonMatch.Size = new System.Drawing.Size(48, 36);
			this.buttonMatch.TabIndex = 21;
			this.buttonMatch.Text = "M";
			this.buttonMatch.UseVisualStyleBackColor = true;
			this.buttonMatch.Click += new System.EventHandler(this.buttonMatch_Click_1);
			// 
			// SimplifyGraph
			// 
			this.SimplifyGraph.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.SimplifyGraph.Location = new System.Drawing.Point(439, -24);
			this.SimplifyGraph.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.SimplifyGraph.Name = "SimplifyGraph";
			this.SimplifyGraph.Size = new System.Drawing.Size(48, 35);
			this.SimplifyGraph.TabIndex = 20;
			this.SimplifyGraph.Text = "S";
			this.SimplifyGraph.UseVisualStyleBackColor = true;
			this.SimplifyGraph.Click += new System.EventHandler(this.SimplifyGraph_Click);
			// 
			// buttonCopyOutputText
			// 
			this.buttonCopyOutputText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCopyOutputText.Location = new System.Drawing.Point(728, 34);
			this.buttonCopyOutputText.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.buttonCopyOutputText.Name = "buttonCopyOutputText";
			this.buttonCopyOutputText.Size = new System.Drawing.Size(160, 35);
			this.buttonCopyOutputText.TabIndex = 2;
			this.buttonCopyOutputText.Text = "Copy To Clipboard";
			this.buttonCopyOutputText.UseVisualStyleBackColor = true;
			this.buttonCopyOutputText.Click += new System.EventHandler(this.buttonCopyOutputText_Click);
			// 
			// buttonClearOutputText
			// 
			this.buttonClearOutputText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonClearOutputText.Location = new System.Drawing.Point(897, 34);
			this.buttonClearOutputText.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.buttonClearOutputText.Name = "buttonClearOutputText";
			this.buttonClearOutputText.Size = new System.Drawing.Size(99, 35);
			this.buttonClearOutputText.TabIndex = 1;
			this.buttonClearOutputText.Text = "Clear";
			this.buttonClearOutputText.UseVisualStyleBackColor = true;
			this.buttonClearOutputText.Click += new System.EventHandler(this.buttonClearOutputText_Click);
			// 
			// button3
			// 
			this.button3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button3.Font = new System.Drawing.Font("Microsoft YaHei", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 134);
			this.button3.Location = new System.Drawing.Point(918, -24);
			this.button3.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(36, 34);
			this.button3.TabIndex = 18;
			this.button3.Text = "XZ";
			this.button3.UseVisualStyleBackColor = true;
			this.button3.Click += new System.EventHandler(this.SwitchXZ_Click);
			// 
			// button2
			// 
			this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button2.Font = new System.Drawing.Font("Microsoft YaHei", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 134);
			this.button2.Location = new System.Drawing.Point(874, -24);
			this.button2.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(36, 34);
			this.button2.TabIndex = 18;
			this.button2.Text = "YZ";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new System.EventHandler(this.SwitchYZ_Click);
			// 
			// button1
			// 
			this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button1.Font = new System.Drawing.Font("Microsoft YaHei", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 134);
			this.button1.Location = new System.Drawing.Point(830, -24);
			this.button1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(36, 34);
			this.button1.TabIndex = 18;
			this.button1.Text = "XY";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.SwitchXY_Click);
			// 
			// buttonTest
			// 
			this.buttonTest.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonTest.Font = new System.Drawing.Font("Microsoft YaHei", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 134);
			this.buttonTest.Location = new System.Drawing.Point(313, -25);
			this.buttonTest.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.buttonTest.Name = "buttonTest";
			this.buttonTest.Size = new System.Drawing.Size(65, 34);
			this.buttonTest.TabIndex = 18;
			this.buttonTest.Text = "TEST";
			this.buttonTest.UseVisualStyleBackColor = true;
			this.buttonTest.Click += new System.EventHandler(this.Test_Click);
			// 
			// buttonComputeContacts
			// 
			this.buttonComputeContacts.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonComputeContacts.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.buttonComputeContacts.Image = ((System.Drawing.Image)(resources.GetObject("buttonComputeContacts.Image")));
			this.buttonComputeContacts.Location = new System.Drawing.Point(773, -23);
			this.buttonComputeContacts.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.buttonComputeContacts.Name = "buttonComputeContacts";
			this.buttonComputeContacts.Size = new System.Drawing.Size(36, 34);
			this.buttonComputeContacts.TabIndex = 18;
			this.buttonComputeContacts.UseVisualStyleBackColor = true;
			// 
			// buttonLoadSketch
			// 
			this.buttonLoadSketch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonLoadSketch.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.buttonLoadSketch.Image = ((System.Drawing.Image)(resources.GetObject("buttonLoadSketch.Image")));
			this.buttonLoadSketch.Location = new System.Drawing.Point(729, -23);
			this.buttonLoadSketch.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.buttonLoadSketch.Name = "buttonLoadSketch";
			this.buttonLoadSketch.Size = new System.Drawing.Size(36, 34);
			this.buttonLoadSketch.TabIndex = 18;
			this.buttonLoadSketch.UseVisualStyleBackColor = true;
			this.buttonLoadSketch.Click += new System.EventHandler(this.LoadSketch_Click);
			// 
			// ClearSketches
			// 
			this.ClearSketches.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.ClearSketches.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.ClearSketches.Image = ((System.Drawing.Image)(resources.GetObject("ClearSketches.Image")));
			this.ClearSketches.Location = new System.Drawing.Point(685, -23);
			this.ClearSketches.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.ClearSketches.Name = "ClearSketches";
			this.ClearSketches.Size = new System.Drawing.Size(36, 34);
			this.ClearSketches.TabIndex = 18;
			this.ClearSketches.UseVisualStyleBackColor = true;
			this.ClearSketches.Click += new System.EventHandler(this.ClearSketches_Click);
			// 
			// textBoxOutputText
			// 
			this.textBoxOutputText.BackColor = System.Drawing.SystemColors.Window;
			this.textBoxOutputText.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBoxOutputText.Location = new System.Drawing.Point(0, 0);
			this.textBoxOutputText.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.textBoxOutputText.Multiline = true;
			this.textBoxOutputText.Name = "textBoxOutputText";
			this.textBoxOutputText.ReadOnly = true;
			this.textBoxOutputText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBoxOutputText.Size = new System.Drawing.Size(1034, 112);
			this.textBoxOutputText.TabIndex = 0;
			// 
			// tabControlMain
			// 
			this.tabControlMain.Dock = System.Windows.Forms.DockStyle.Top;
			this.tabControlMain.Location = new System.Drawing.Point(0, 0);
			this.tabControlMain.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.tabControlMain.Name = "tabControlMain";
			this.tabControlMain.SelectedIndex = 0;
			this.tabControlMain.Size = new System.Drawing.Size(1034, 30);
			this.tabControlMain.TabIndex = 1;
			this.tabControlMain.SelectedIndexChanged += new System.EventHandler(this.tabControlMain_SelectedIndexChanged);
			// 
			// propertyGrid1
			// 
			this.propertyGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.propertyGrid1.Location = new System.Drawing.Point(0, 0);
			this.propertyGrid1.Margin = new System.Windows.Forms.Padding(4);
			this.propertyGrid1.Name = "propertyGrid1";
			this.propertyGrid1.Size = new System.Drawing.Size(339, 721);
			this.propertyGrid1.TabIndex = 2;
			// 
			// SegProcess
			// 
			this.SegProcess.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.SegProcess.Location = new System.Drawing.Point(1005, 736);
			this.SegProcess.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.SegProcess.Name = "SegProcess";
			this.SegProcess.Size = new System.Drawing.Size(380, 28);
			this.SegProcess.Step = 5;
			this.SegProcess.TabIndex = 3;
			this.SegProcess.Visible = false;
			// 
			// contextMenuStrip
			// 
			this.contextMenuStrip.Font = new System.Drawing.Font("Microsoft YaHei", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 134);
			this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.groupComponentsToolStripMenuItem,
			this.toolStripMenuItem2,
			this.manualSegmentIndexToolStripMenuItem,
			this.nullToolStripMenuItem});
			this.contextMenuStrip.Name = "contextMenuStrip";
			this.contextMenuStrip.Size = new System.Drawing.Size(192, 92);
			// 
			// groupComponentsToolStripMenuItem
			// 
			this.groupComponentsToolStripMenuItem.Name = "groupComponentsToolStripMenuItem";
			this.groupComponentsToolStripMenuItem.Size = new System.Drawing.Size(191, 22);
			this.groupComponentsToolStripMenuItem.Text = "Group Components";
			this.groupComponentsToolStripMenuItem.Click += new System.EventHandler(this.groupComponentsToolStripMenuItem_Click);
			// 
			// toolStripMenuItem2
			// 
			this.toolStripMenuItem2.Name = "toolStripMenuItem2";
			this.toolStripMenuItem2.Size = new System.Drawing.Size(191, 22);
			this.toolStripMenuItem2.Text = "Tag Components";
			this.toolStripMenuItem2.Click += new System.EventHandler(this.toolStripMenuItem2_Click);
			// 
			// manualSegmentIndexToolStripMenuItem
			// 
			this.manualSegmentIndexToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.cuboidToolStripMenuItem,
			this.cylinderToolStripMenuItem,
			this.gCToolStripMenuItem});
			this.manualSegmentIndexToolStripMenuItem.Name = "manualSegmentIndexToolStripMenuItem";
			this.manualSegmentIndexToolStripMenuItem.Size = new System.Drawing.Size(191, 22);
			this.manualSegmentIndexToolStripMenuItem.Text = "Refit Components";
			this.manualSegmentIndexToolStripMenuItem.Click += new System.EventHandler(this.manualSegmentIndexToolStripMenuItem_Click);
			// 
			// cuboidToolStripMenuItem
			// 
			this.cuboidToolStripMenuItem.Name = "cuboidToolStripMenuItem";
			this.cuboidToolStripMenuItem.Size = new System.Drawing.Size(123, 22);
			this.cuboidToolStripMenuItem.Text = "Cuboid";
			this.cuboidToolStripMenuItem.Click += new System.EventHandler(this.cuboidToolStripMenuItem_Click);
			// 
			// cylinderToolStripMenuItem
			// 
			this.cylinderToolStripMenuItem.Name = "cylinderToolStripMenuItem";
			this.cylinderToolStripMenuItem.Size = new System.Drawing.Size(123, 22);
			this.cylinderToolStripMenuItem.Text = "Cylinder";
			this.cylinderToolStripMenuItem.Click += new System.EventHandler(this.cylinderToolStripMenuItem_Click);
			// 
			// gCToolStripMenuItem
			// 
			this.gCToolStripMenuItem.Name = "gCToolStripMenuItem";
			this.gCToolStripMenuItem.Size = new System.Drawing.Size(123, 22);
			this.gCToolStripMenuItem.Text = "GC";
			this.gCToolStripMenuItem.Click += new System.EventHandler(this.gCToolStripMenuItem_Click);
			// 
			// nullToolStripMenuItem
			// 
			this.nullToolStripMenuItem.Name = "nullToolStripMenuItem";
			this.nullToolStripMenuItem.Size = new System.Drawing.Size(191, 22);
			this.nullToolStripMenuItem.Text = "Ground Touching";
			this.nullToolStripMenuItem.Click += new System.EventHandler(this.nullToolStripMenuItem_Click);
			// 
			// timerSimulator
			// 
			this.timerSimulator.Tick += new System.EventHandler(this.timerSimulator_Tick);
			// 
			// FormMain
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1383, 762);
			this.Controls.Add(this.SegProcess);
			this.Controls.Add(this.splitContainer1);
			this.Controls.Add(this.toolStrip1);
			this.Font = new System.Drawing.Font("Microsoft YaHei", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 134);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.Name = "FormMain";
			this.Text = "DiscoverArrangement";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormMain_KeyDown);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.FormMain_KeyUp);
			this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.FormMain_PreviewKeyDown);
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
			this.splitContainer1.ResumeLayout(false);
			this.splitContainer2.Panel1.ResumeLayout(false);
			this.splitContainer2.Panel1.PerformLayout();
			this.splitContainer2.Panel2.ResumeLayout(false);
			this.splitContainer2.Panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
			this.splitContainer2.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.trackBar2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBar1)).EndInit();
			this.toolStrip2.ResumeLayout(false);
			this.toolStrip2.PerformLayout();
			this.contextMenuStrip.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
