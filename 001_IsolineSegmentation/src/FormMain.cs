/*
 * Runs the main window of a mesh-editing tool. It holds a toolbar, a tabbed mesh view, an output
 * text box, a thumbnail strip and a progress bar, and its handlers pass most commands on to the
 * MeshView control. Each mesh loaded from an .obj or .off file becomes a MeshRecord that lives
 * both in the view's meshes list and in a tab page's Tag, and the tab index stored on each record
 * must follow the tab order. Shape graphs come from the static MeshView.spatialgraphs list: the
 * form steps through them with a shared counter, looks them up by file name, and lets the user
 * pick up to three through thumbnails for synthesis. SetMode keeps the toolbar check marks in step
 * with the view's operation mode.
 */
namespace IsolineSegmentation
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Collections.Generic;
    using System.IO;
    using Emgu.CV;

    public class FormMain : Form
    {
        private IContainer components;
        private ToolStrip toolStrip1;
        private ToolStripButton toolStripButtonOpenFile;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton toolStripButtonViewTool;
        private ToolStripButton toolStripButtonGroupingTool;
        private SplitContainer splitContainer1;
        private Button buttonShowHideRightPanel;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton toolStripButtonShowHideEdges;
        private TabControl tabControlMain;
        private SplitContainer splitContainer2;
        private TextBox textBoxOutputText;
        private Button buttonShowHideDownPanel;
        private ToolStripButton toolStripButtonSynthesis;
        private ToolStripSeparator toolStripSeparator3;
        private Button buttonCopyOutputText;
        private Button buttonClearOutputText;
        private ProgressBar SegProcess;
        private ToolStripButton toolStripButtonAddRelationEdge;
        private Button buttonCloseModel;
        private ToolStripButton toolStripButtonXY;
        private ToolStripButton toolStripButtonYZ;
        private ToolStripButton toolStripButtonXZ;
        private Button ClearSketches;
        private MeshView meshView;
        private ToolStripSeparator toolStripSeparator4;
        private ThumbnailsSequence flpThumbnails;
        private ContextMenuStrip contextMenuStrip;
        private ToolStripMenuItem groupComponentsToolStripMenuItem;
        private ToolStripMenuItem nullToolStripMenuItem;
        private string objectName;
        private Button button1;
        private Button button3;
        private Button button2;
        private ToolStripDropDownButton toolStripDropDownButton1;
        private ToolStripMenuItem meshToolStripMenuItem;
        private ToolStripButton toolStripButtonInterSynthesis;
        private ToolStripButton toolStripButtonAddSlotPoint;
        private ToolStripButton toolStripButtonSaveSlotPoints;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripMenuItem componentGraphToolStripMenuItem;
        private ToolStripMenuItem groundContactsToolStripMenuItem;
        /// <summary>
        /// Mode buttons that SetMode unchecks before checking the one for the new mode. The
        /// constructor fills it after InitializeComponent, because the buttons do not exist before
        /// then.
        /// </summary>
        private List<ToolStripButton> corelatedbuttons = new List<ToolStripButton>(); 
        private ToolStripMenuItem showComponentGraphToolStripMenuItem;
        /// <summary>
        /// Browsing counter shared by the D0 and D9 keys and the two Show Component Graph menu
        /// items. It starts at 1 and may drift below zero or past the list size, because every use
        /// reduces it modulo the list count before indexing.
        /// </summary>
        private int index = 1;
        private ToolStripMenuItem showComponentGraphToolStripMenuItem1;
        private ToolStripButton toolStripButtonStepReshuffle;
        private ToolStripMenuItem currentContentCuboidComponentsInViewToolStripMenuItem;
        /// <summary>
        /// Graphs matched to the thumbnail images in FormMain_Load, kept in image order.
        /// RegisterObject indexes this list by thumbnail position.
        /// </summary>
        private List<ComponentGraph> _all_shapes = new List<ComponentGraph>();
        private ToolStripButton toolStripButton_3Synthesize;
        private ToolStripButton toolStripButtonPreviousModel;
        private ToolStripButton toolStripButtonNxtModel;

        public FormMain()
        {
            this.InitializeComponent();
            this.corelatedbuttons.Add(this.toolStripButtonViewTool);
            this.corelatedbuttons.Add(this.toolStripButtonGroupingTool);
            this.corelatedbuttons.Add(this.toolStripButtonAddRelationEdge);
            this.corelatedbuttons.Add(this.toolStripButtonAddSlotPoint);
            this.corelatedbuttons.Add(this.toolStripButtonSaveSlotPoints);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and lays out every control and wires the event handlers. KeyPreview is set to
        /// true so the form's KeyDown and KeyUp handlers see keys even while a child control such
        /// as the mesh view has focus.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonOpenFile = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonViewTool = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonGroupingTool = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonSynthesis = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonInterSynthesis = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonAddRelationEdge = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonXY = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonYZ = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonXZ = new System.Windows.Forms.ToolStripButton();
            this.toolStripDropDownButton1 = new System.Windows.Forms.ToolStripDropDownButton();
            this.meshToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.componentGraphToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.groundContactsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showComponentGraphToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showComponentGraphToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.currentContentCuboidComponentsInViewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonShowHideEdges = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonAddSlotPoint = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonSaveSlotPoints = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonStepReshuffle = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_3Synthesize = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonPreviousModel = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonNxtModel = new System.Windows.Forms.ToolStripButton();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.buttonShowHideDownPanel = new System.Windows.Forms.Button();
            this.buttonCloseModel = new System.Windows.Forms.Button();
            this.buttonShowHideRightPanel = new System.Windows.Forms.Button();
            this.meshView = new MeshView();
            this.buttonCopyOutputText = new System.Windows.Forms.Button();
            this.buttonClearOutputText = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.ClearSketches = new System.Windows.Forms.Button();
            this.textBoxOutputText = new System.Windows.Forms.TextBox();
            this.tabControlMain = new System.Windows.Forms.TabControl();
            this.flpThumbnails = new ThumbnailsSequence();
            this.SegProcess = new System.Windows.Forms.ProgressBar();
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.groupComponentsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.nullToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip1.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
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
            this.toolStripSeparator4,
            this.toolStripButtonGroupingTool,
            this.toolStripSeparator2,
            this.toolStripButtonSynthesis,
            this.toolStripButtonInterSynthesis,
            this.toolStripSeparator3,
            this.toolStripButtonAddRelationEdge,
            this.toolStripButtonXY,
            this.toolStripButtonYZ,
            this.toolStripButtonXZ,
            this.toolStripDropDownButton1,
            this.toolStripSeparator5,
            this.toolStripButtonShowHideEdges,
            this.toolStripButtonAddSlotPoint,
            this.toolStripButtonSaveSlotPoints,
            this.toolStripSeparator6,
            this.toolStripButtonStepReshuffle,
            this.toolStripButton_3Synthesize,
            this.toolStripButtonPreviousModel,
            this.toolStripButtonNxtModel});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.toolStrip1.Size = new System.Drawing.Size(1277, 39);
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
            // toolStripButtonSynthesis
            // 
            this.toolStripButtonSynthesis.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSynthesis.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonSynthesis.Image")));
            this.toolStripButtonSynthesis.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSynthesis.Name = "toolStripButtonSynthesis";
            this.toolStripButtonSynthesis.Size = new System.Drawing.Size(36, 36);
            this.toolStripButtonSynthesis.Text = "Enable/Disable Antialiasing";
            this.toolStripButtonSynthesis.ToolTipText = "F7: Object Synthesis";
            this.toolStripButtonSynthesis.Click += new System.EventHandler(this.toolStripButtonSynthesis_Click);
            // 
            // toolStripButtonInterSynthesis
            // 
            this.toolStripButtonInterSynthesis.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonInterSynthesis.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonInterSynthesis.Image")));
            this.toolStripButtonInterSynthesis.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonInterSynthesis.Name = "toolStripButtonInterSynthesis";
            this.toolStripButtonInterSynthesis.Size = new System.Drawing.Size(36, 36);
            this.toolStripButtonInterSynthesis.Text = "toolStripButtonInterSynthesis";
            this.toolStripButtonInterSynthesis.Click += new System.EventHandler(this.toolStripButtonInterSynthesis_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 39);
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
            this.toolStripButtonXY.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButtonXY.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonXY.Name = "toolStripButtonXY";
            this.toolStripButtonXY.Size = new System.Drawing.Size(36, 36);
            this.toolStripButtonXY.Text = "Und";
            this.toolStripButtonXY.Click += new System.EventHandler(this.toolStripButtonXY_Click);
            // 
            // toolStripButtonYZ
            // 
            this.toolStripButtonYZ.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButtonYZ.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonYZ.Image")));
            this.toolStripButtonYZ.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonYZ.Name = "toolStripButtonYZ";
            this.toolStripButtonYZ.Size = new System.Drawing.Size(36, 36);
            this.toolStripButtonYZ.Text = "Sym";
            this.toolStripButtonYZ.Click += new System.EventHandler(this.toolStripButtonYZ_Click);
            // 
            // toolStripButtonXZ
            // 
            this.toolStripButtonXZ.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButtonXZ.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonXZ.Image")));
            this.toolStripButtonXZ.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonXZ.Name = "toolStripButtonXZ";
            this.toolStripButtonXZ.Size = new System.Drawing.Size(35, 36);
            this.toolStripButtonXZ.Text = "Con";
            this.toolStripButtonXZ.Click += new System.EventHandler(this.toolStripButtonXZ_Click);
            // 
            // toolStripDropDownButton1
            // 
            this.toolStripDropDownButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripDropDownButton1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.meshToolStripMenuItem,
            this.componentGraphToolStripMenuItem,
            this.groundContactsToolStripMenuItem,
            this.showComponentGraphToolStripMenuItem,
            this.showComponentGraphToolStripMenuItem1,
            this.currentContentCuboidComponentsInViewToolStripMenuItem});
            this.toolStripDropDownButton1.Image = ((System.Drawing.Image)(resources.GetObject("toolStripDropDownButton1.Image")));
            this.toolStripDropDownButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripDropDownButton1.Name = "toolStripDropDownButton1";
            this.toolStripDropDownButton1.Size = new System.Drawing.Size(45, 36);
            this.toolStripDropDownButton1.Text = "toolStripDropDownButton1";
            // 
            // meshToolStripMenuItem
            // 
            this.meshToolStripMenuItem.Name = "meshToolStripMenuItem";
            this.meshToolStripMenuItem.Size = new System.Drawing.Size(345, 22);
            this.meshToolStripMenuItem.Text = "Mesh";
            this.meshToolStripMenuItem.Click += new System.EventHandler(this.meshToolStripMenuItem_Click);
            // 
            // componentGraphToolStripMenuItem
            // 
            this.componentGraphToolStripMenuItem.Name = "componentGraphToolStripMenuItem";
            this.componentGraphToolStripMenuItem.Size = new System.Drawing.Size(345, 22);
            this.componentGraphToolStripMenuItem.Text = "Components + Graph + slots";
            this.componentGraphToolStripMenuItem.Click += new System.EventHandler(this.componentGraphToolStripMenuItem_Click);
            // 
            // groundContactsToolStripMenuItem
            // 
            this.groundContactsToolStripMenuItem.Name = "groundContactsToolStripMenuItem";
            this.groundContactsToolStripMenuItem.Size = new System.Drawing.Size(345, 22);
            this.groundContactsToolStripMenuItem.Text = "Current Graph Slots";
            this.groundContactsToolStripMenuItem.Click += new System.EventHandler(this.groundContactsToolStripMenuItem_Click);
            // 
            // showComponentGraphToolStripMenuItem
            // 
            this.showComponentGraphToolStripMenuItem.Name = "showComponentGraphToolStripMenuItem";
            this.showComponentGraphToolStripMenuItem.Size = new System.Drawing.Size(345, 22);
            this.showComponentGraphToolStripMenuItem.Text = "Show Component Graph + (0)";
            this.showComponentGraphToolStripMenuItem.Click += new System.EventHandler(this.showComponentGraphToolStripMenuItem_Click);
            // 
            // showComponentGraphToolStripMenuItem1
            // 
            this.showComponentGraphToolStripMenuItem1.Name = "showComponentGraphToolStripMenuItem1";
            this.showComponentGraphToolStripMenuItem1.Size = new System.Drawing.Size(345, 22);
            this.showComponentGraphToolStripMenuItem1.Text = "Show Component Graph - (9)";
            this.showComponentGraphToolStripMenuItem1.Click += new System.EventHandler(this.showComponentGraphToolStripMenuItem1_Click);
            // 
            // currentContentCuboidComponentsInViewToolStripMenuItem
            // 
            this.currentContentCuboidComponentsInViewToolStripMenuItem.Name = "currentContentCuboidComponentsInViewToolStripMenuItem";
            this.currentContentCuboidComponentsInViewToolStripMenuItem.Size = new System.Drawing.Size(345, 22);
            this.currentContentCuboidComponentsInViewToolStripMenuItem.Text = "Current Content (Cuboid Components in View)";
            this.currentContentCuboidComponentsInViewToolStripMenuItem.Click += new System.EventHandler(this.currentContentCuboidComponentsInViewToolStripMenuItem_Click);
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
            // toolStripButtonAddSlotPoint
            // 
            this.toolStripButtonAddSlotPoint.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonAddSlotPoint.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonAddSlotPoint.Image")));
            this.toolStripButtonAddSlotPoint.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonAddSlotPoint.Name = "toolStripButtonAddSlotPoint";
            this.toolStripButtonAddSlotPoint.Size = new System.Drawing.Size(36, 36);
            this.toolStripButtonAddSlotPoint.Text = "toolStripButtonAddSlotPoint";
            this.toolStripButtonAddSlotPoint.ToolTipText = "Add/Erase Slot Points";
            this.toolStripButtonAddSlotPoint.Click += new System.EventHandler(this.toolStripButtonAddSlotPoint_Click);
            // 
            // toolStripButtonSaveSlotPoints
            // 
            this.toolStripButtonSaveSlotPoints.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSaveSlotPoints.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonSaveSlotPoints.Image")));
            this.toolStripButtonSaveSlotPoints.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSaveSlotPoints.Name = "toolStripButtonSaveSlotPoints";
            this.toolStripButtonSaveSlotPoints.Size = new System.Drawing.Size(36, 36);
            this.toolStripButtonSaveSlotPoints.Text = "toolStripButtonSaveSlotPoints";
            this.toolStripButtonSaveSlotPoints.ToolTipText = "Save Slot Points";
            this.toolStripButtonSaveSlotPoints.Click += new System.EventHandler(this.toolStripButtonSaveSlotPoints_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(6, 39);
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
            // toolStripButton_3Synthesize
            // 
            this.toolStripButton_3Synthesize.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton_3Synthesize.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_3Synthesize.Image")));
            this.toolStripButton_3Synthesize.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_3Synthesize.Name = "toolStripButton_3Synthesize";
            this.toolStripButton_3Synthesize.Size = new System.Drawing.Size(36, 36);
            this.toolStripButton_3Synthesize.Text = "toolStripButton2";
            this.toolStripButton_3Synthesize.ToolTipText = "start synthesis";
            this.toolStripButton_3Synthesize.Click += new System.EventHandler(this.toolStripButton_3Synthesize_Click);
            // 
            // toolStripButtonPreviousModel
            // 
            this.toolStripButtonPreviousModel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonPreviousModel.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonPreviousModel.Image")));
            this.toolStripButtonPreviousModel.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonPreviousModel.Name = "toolStripButtonPreviousModel";
            this.toolStripButtonPreviousModel.Size = new System.Drawing.Size(36, 36);
            this.toolStripButtonPreviousModel.Text = "toolStripButton3";
            this.toolStripButtonPreviousModel.Click += new System.EventHandler(this.toolStripButtonPreviousModel_Click);
            // 
            // toolStripButtonNxtModel
            // 
            this.toolStripButtonNxtModel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonNxtModel.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonNxtModel.Image")));
            this.toolStripButtonNxtModel.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonNxtModel.Name = "toolStripButtonNxtModel";
            this.toolStripButtonNxtModel.Size = new System.Drawing.Size(36, 36);
            this.toolStripButtonNxtModel.Text = "toolStripButton2";
            this.toolStripButtonNxtModel.Click += new System.EventHandler(this.toolStripButtonNxtModel_Click);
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
            this.splitContainer1.Panel2.Controls.Add(this.flpThumbnails);
            this.splitContainer1.Size = new System.Drawing.Size(1277, 723);
            this.splitContainer1.SplitterDistance = 877;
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
            this.splitContainer2.Panel1.Controls.Add(this.buttonShowHideDownPanel);
            this.splitContainer2.Panel1.Controls.Add(this.buttonCloseModel);
            this.splitContainer2.Panel1.Controls.Add(this.buttonShowHideRightPanel);
            this.splitContainer2.Panel1.Controls.Add(this.meshView);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.buttonCopyOutputText);
            this.splitContainer2.Panel2.Controls.Add(this.buttonClearOutputText);
            this.splitContainer2.Panel2.Controls.Add(this.button3);
            this.splitContainer2.Panel2.Controls.Add(this.button2);
            this.splitContainer2.Panel2.Controls.Add(this.button1);
            this.splitContainer2.Panel2.Controls.Add(this.ClearSketches);
            this.splitContainer2.Panel2.Controls.Add(this.textBoxOutputText);
            this.splitContainer2.Size = new System.Drawing.Size(875, 691);
            this.splitContainer2.SplitterDistance = 574;
            this.splitContainer2.SplitterWidth = 5;
            this.splitContainer2.TabIndex = 4;
            // 
            // buttonShowHideDownPanel
            // 
            this.buttonShowHideDownPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonShowHideDownPanel.Image = ((System.Drawing.Image)(resources.GetObject("buttonShowHideDownPanel.Image")));
            this.buttonShowHideDownPanel.Location = new System.Drawing.Point(825, 533);
            this.buttonShowHideDownPanel.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.buttonShowHideDownPanel.Name = "buttonShowHideDownPanel";
            this.buttonShowHideDownPanel.Size = new System.Drawing.Size(42, 36);
            this.buttonShowHideDownPanel.TabIndex = 4;
            this.buttonShowHideDownPanel.UseVisualStyleBackColor = true;
            this.buttonShowHideDownPanel.Click += new System.EventHandler(this.buttonShowHideDownPanel_Click);
            // 
            // buttonCloseModel
            // 
            this.buttonCloseModel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCloseModel.Image = ((System.Drawing.Image)(resources.GetObject("buttonCloseModel.Image")));
            this.buttonCloseModel.Location = new System.Drawing.Point(781, 10);
            this.buttonCloseModel.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.buttonCloseModel.Name = "buttonCloseModel";
            this.buttonCloseModel.Size = new System.Drawing.Size(36, 35);
            this.buttonCloseModel.TabIndex = 11;
            this.buttonCloseModel.UseVisualStyleBackColor = true;
            this.buttonCloseModel.Click += new System.EventHandler(this.buttonCloseModel_Click);
            // 
            // buttonShowHideRightPanel
            // 
            this.buttonShowHideRightPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonShowHideRightPanel.Image = ((System.Drawing.Image)(resources.GetObject("buttonShowHideRightPanel.Image")));
            this.buttonShowHideRightPanel.Location = new System.Drawing.Point(825, 10);
            this.buttonShowHideRightPanel.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.buttonShowHideRightPanel.Name = "buttonShowHideRightPanel";
            this.buttonShowHideRightPanel.Size = new System.Drawing.Size(36, 35);
            this.buttonShowHideRightPanel.TabIndex = 0;
            this.buttonShowHideRightPanel.UseVisualStyleBackColor = true;
            this.buttonShowHideRightPanel.Click += new System.EventHandler(this.buttonShowHideRightPanel_Click);
            // 
            // meshView
            // 
            this.meshView.AccumBits = ((byte)(0));
            this.meshView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.meshView.AutoCheckErrors = false;
            this.meshView.AutoFinish = false;
            this.meshView.AutoMakeCurrent = true;
            this.meshView.AutoSwapBuffers = true;
            this.meshView.BackColor = System.Drawing.SystemColors.Control;
            this.meshView.ColorBits = ((byte)(32));
            this.meshView.CurrentMode = MeshView.EnumOperationMode.Viewing;
            this.meshView.DepthBits = ((byte)(16));
            this.meshView.Location = new System.Drawing.Point(3, 3);
            this.meshView.MeshRecord = null;
            this.meshView.Name = "meshView";
            this.meshView.Size = new System.Drawing.Size(869, 568);
            this.meshView.StencilBits = ((byte)(0));
            this.meshView.TabIndex = 0;
            // 
            // buttonCopyOutputText
            // 
            this.buttonCopyOutputText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCopyOutputText.Location = new System.Drawing.Point(569, 72);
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
            this.buttonClearOutputText.Location = new System.Drawing.Point(738, 72);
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
            this.button3.Font = new System.Drawing.Font("Microsoft YaHei", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.button3.Location = new System.Drawing.Point(759, 14);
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
            this.button2.Font = new System.Drawing.Font("Microsoft YaHei", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.button2.Location = new System.Drawing.Point(715, 14);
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
            this.button1.Font = new System.Drawing.Font("Microsoft YaHei", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.button1.Location = new System.Drawing.Point(671, 14);
            this.button1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(36, 34);
            this.button1.TabIndex = 18;
            this.button1.Text = "XY";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.SwitchXY_Click);
            // 
            // ClearSketches
            // 
            this.ClearSketches.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.ClearSketches.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ClearSketches.Image = ((System.Drawing.Image)(resources.GetObject("ClearSketches.Image")));
            this.ClearSketches.Location = new System.Drawing.Point(612, 14);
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
            this.textBoxOutputText.Size = new System.Drawing.Size(875, 112);
            this.textBoxOutputText.TabIndex = 0;
            // 
            // tabControlMain
            // 
            this.tabControlMain.Dock = System.Windows.Forms.DockStyle.Top;
            this.tabControlMain.Location = new System.Drawing.Point(0, 0);
            this.tabControlMain.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.tabControlMain.Name = "tabControlMain";
            this.tabControlMain.SelectedIndex = 0;
            this.tabControlMain.Size = new System.Drawing.Size(875, 30);
            this.tabControlMain.TabIndex = 1;
            this.tabControlMain.SelectedIndexChanged += new System.EventHandler(this.tabControlMain_SelectedIndexChanged);
            // 
            // flpThumbnails
            // 
            this.flpThumbnails.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flpThumbnails.AutoScroll = true;
            this.flpThumbnails.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flpThumbnails.CurrentThumbnail = null;
            this.flpThumbnails.Location = new System.Drawing.Point(0, 0);
            this.flpThumbnails.Name = "flpThumbnails";
            this.flpThumbnails.Size = new System.Drawing.Size(392, 696);
            this.flpThumbnails.TabIndex = 0;
            // 
            // SegProcess
            // 
            this.SegProcess.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.SegProcess.Location = new System.Drawing.Point(899, 736);
            this.SegProcess.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.SegProcess.Name = "SegProcess";
            this.SegProcess.Size = new System.Drawing.Size(380, 28);
            this.SegProcess.Step = 5;
            this.SegProcess.TabIndex = 3;
            this.SegProcess.Visible = false;
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Font = new System.Drawing.Font("Microsoft YaHei", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.groupComponentsToolStripMenuItem,
            this.nullToolStripMenuItem});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Size = new System.Drawing.Size(192, 48);
            // 
            // groupComponentsToolStripMenuItem
            // 
            this.groupComponentsToolStripMenuItem.Name = "groupComponentsToolStripMenuItem";
            this.groupComponentsToolStripMenuItem.Size = new System.Drawing.Size(191, 22);
            this.groupComponentsToolStripMenuItem.Text = "Group Components";
            this.groupComponentsToolStripMenuItem.Click += new System.EventHandler(this.groupComponentsToolStripMenuItem_Click);
            // 
            // nullToolStripMenuItem
            // 
            this.nullToolStripMenuItem.Name = "nullToolStripMenuItem";
            this.nullToolStripMenuItem.Size = new System.Drawing.Size(191, 22);
            this.nullToolStripMenuItem.Text = "Null";
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1277, 762);
            this.Controls.Add(this.SegProcess);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.toolStrip1);
            this.Font = new System.Drawing.Font("Microsoft YaHei", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "FormMain";
            this.Text = "_smartVariation";
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormMain_KeyDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.FormMain_KeyUp);
            this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.FormMain_PreviewKeyDown);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.Panel2.PerformLayout();
            this.splitContainer2.ResumeLayout(false);
            this.contextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Clears the check on all five related buttons, sets the view's mode, and then checks the
        /// button for that mode. Modes with no case, such as Picking or Sketching, leave every
        /// button unchecked. The save-slot button is in the cleared list but is never checked here.
        /// The refresh at the end redraws the view under the new mode.
        /// </summary>
        public void SetMode(MeshView.EnumOperationMode mode)
        {
            foreach (ToolStripButton bt in this.corelatedbuttons)
                bt.Checked = false;
            this.meshView.CurrentMode = mode;
            switch (mode)
            {
                case MeshView.EnumOperationMode.Viewing:
                    this.toolStripButtonViewTool.Checked = true;
                    break;
                case MeshView.EnumOperationMode.ComponentGrouping:
                    this.toolStripButtonGroupingTool.Checked = true;
                    break;
                case MeshView.EnumOperationMode.AddRelationGraphEdge:
                    this.toolStripButtonAddRelationEdge.Checked = true;
                    break;
                case MeshView.EnumOperationMode.AddEraseSlotPoints:
                    this.toolStripButtonAddSlotPoint.Checked = true;
                    break;
                default:
                    break;
            }
            this.meshView.Refresh();
        }
        public MeshView GetMeshView()
        {
            return this.meshView;
        }
        public ContextMenuStrip GetContextMenuStrip()
        {
            return this.contextMenuStrip;
        }        

        /// <summary>
        /// Advances the progress bar by step. ProgressBar.Increment clamps at Maximum, so a long
        /// series of steps stops at full rather than throwing. Call BeginProcess first so the bar
        /// is visible and starts from Minimum.
        /// </summary>
        public void UpdataSegProcess(int step)
        {
            this.SegProcess.Increment(step);
        }

        /// <summary>
        /// Fills the bar to Maximum and hides it, which ends a run that BeginProcess started.
        /// </summary>
        public void EndSegProcess()
        {
            this.SegProcess.Value = this.SegProcess.Maximum;
            this.SegProcess.Hide();
        }

        public void BeginProcess()
        {
            this.SegProcess.Value = this.SegProcess.Minimum;
            this.SegProcess.Show();
        }
        public void SetPropertyGridObject(MeshRecord rec)
        {
           
        }
        /// <summary>
        /// The record's tab index is read from the page count before the page is added, so it
        /// equals the new page's position; with two tabs open, the new record gets 2. It is stored
        /// as a byte, so only positions 0 to 255 are kept exactly. Selecting the new page raises
        /// tabControlMain_SelectedIndexChanged.
        /// </summary>
        public void AddTabObject(MeshRecord rec)
        {
            string fileName = rec.Filename;
            TabPage newPage = new TabPage(fileName);            
            newPage.Tag = rec;
            rec.TabIndex = (byte)this.tabControlMain.TabPages.Count;            
            this.tabControlMain.TabPages.Add(newPage);            
            this.tabControlMain.SelectedTab = newPage;            
        }
        /// <summary>
        /// Selects the tab at the record's stored index. This relies on AddTabObject and
        /// buttonCloseModel keeping that index equal to the page's real position.
        /// </summary>
        public void SetTabObject(MeshRecord rec)
        {
            if (rec == null)
                return;
            int index = rec.TabIndex;
            if (index < 0)
                return;
            TabPage page = this.tabControlMain.TabPages[index];
            this.tabControlMain.SelectedTab = page;
        }

        /// <summary>
        /// Writes the view's transformation matrix to a user-chosen .cam file. It does nothing when
        /// no mesh record is current.
        /// </summary>
        void SaveCrtCam()
	{
	
        if(meshView.MeshRecord == null)
        {
            return;
        }
        
        SaveFileDialog saveFileDlg = new SaveFileDialog();
        saveFileDlg.FileName = "";
        saveFileDlg.Filter = "Exist Segmentation File (*.cam)|*.cam|All files (*.*)|*.*";
        saveFileDlg.CheckFileExists = false;        
        DialogResult mlRes = saveFileDlg.ShowDialog(this);
        
        if( mlRes == DialogResult.OK )
        {
            string fileName = saveFileDlg.FileName;
            // The extension is the last four characters of the path, compared case-sensitively
            // with ".cam", so "view.CAM" would not match.
            string extName = fileName .Substring( (fileName .Length - 4),4);
            string onlyFileName = Path.GetFileName(fileName);

            // The writer creates or truncates the file before the extension check. A name that
            // does not end in ".cam" therefore leaves an empty file behind.
            StreamWriter sw = new StreamWriter(fileName);
            if( extName.Equals(".cam") )
            {
                meshView.SaveTransformationMatrix( sw );
            }

            sw.Close();
            meshView.Refresh();
        }
	}
    /// <summary>
    /// Reads a transformation matrix back from a chosen .cam file into the view, using the same
    /// last-four-characters extension rule as SaveCrtCam. It returns at once when no mesh record is
    /// current.
    /// </summary>
    void LoadCrtCam()
    {
        if (meshView.MeshRecord == null)
        {
            return;
        }

        OpenFileDialog openFileDlg = new OpenFileDialog();
        openFileDlg.FileName = "";
        openFileDlg.Filter = "Exist Segmentation File (*.cam)|*.cam|All files (*.*)|*.*";
        openFileDlg.CheckFileExists = true;        
        DialogResult mlRes = openFileDlg.ShowDialog(this);
        
        if (mlRes == DialogResult.OK)
        {
            string fileName = openFileDlg.FileName;
            string extName = fileName.Substring((fileName.Length - 4), 4);
            string onlyFileName = Path.GetFileName(fileName);
                        
            StreamReader sr = new StreamReader( fileName );
            if (extName.Equals(".cam"))
            {
                meshView.LoadTransformationMatrix(sr);
            }
            
            sr.Close();
            meshView.Refresh();
        }
    }
        
        void FormMain_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
        }

        /// <summary>
        /// F1 opens a mesh. F2 and F3 set the view mode directly rather than through SetMode, so
        /// the toolbar check marks stay as they were and the view is not refreshed here. F4 to F10
        /// do nothing.
        /// </summary>
        void FormMain_KeyUp(object sender, KeyEventArgs e)
        {
            switch ( e.KeyData)
            {
                case Keys.F1:
                    LoadMesh();
                    break;
                case Keys.F2:
                    this.meshView.CurrentMode = MeshView.EnumOperationMode.Viewing;
                    break;
                case Keys.F3:
                    this.meshView.CurrentMode = MeshView.EnumOperationMode.Picking;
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
                
            }

        }

        /// <summary>
        /// D0 and D9 step through MeshView.spatialgraphs in opposite directions using the shared
        /// index field. S toggles between Viewing and ComponentGrouping. C and L save and load the
        /// camera matrix. D does nothing.
        /// </summary>
        void FormMain_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyData)
            {
                case Keys.D0:
                    {
                        if (MeshView.spatialgraphs == null)
                            return;
                        int totalNum = MeshView.spatialgraphs.Count;
                        // The post-increment uses the old counter value. With 5 graphs and index 1
                        // this gives 3 (index becomes 2), then 2, 1, 0, and then 5-1-5 = -1. C#
                        // remainder keeps the sign of the dividend, so -1 % 5 is -1, and the
                        // correction below turns it into 4. If the list is empty, the modulo by
                        // zero throws DivideByZeroException.
                        int index = (totalNum - 1 - (this.index++)) % totalNum;
                        if (index < 0)
                            index += totalNum;
                        Program.OutputText(index.ToString(), true);
                        meshView.LoadComponentGraph2Mesh( MeshView.spatialgraphs[index]);
                        meshView.Refresh();

                        break;
                    }
                case Keys.D9:
                    {
                        if (MeshView.spatialgraphs == null)
                            return;
                        int totalNum = MeshView.spatialgraphs.Count;
                        // This is the post-decrement mirror of D0. With 5 graphs and index 1 it
                        // gives 3, then 4 (index 0), then 5 % 5 = 0 (index -1), so it walks upward
                        // through the list.
                        int index = (totalNum-1-(this.index--)) % totalNum;
                        if (index < 0)
                            index += totalNum;
                        Program.OutputText(index.ToString(), true);
                        meshView.LoadComponentGraph2Mesh(MeshView.spatialgraphs[index]);
                        meshView.Refresh();
                    }
                    break;
                case Keys.S:
                    {
                        // Any mode other than Viewing, including Picking or slot editing, switches
                        // back to Viewing. Only Viewing switches to ComponentGrouping.
                        MeshView view = Program.CurrentActiveView;
                        if (meshView.CurrentMode == MeshView.EnumOperationMode.Viewing)
                        {
                            SetMode(MeshView.EnumOperationMode.ComponentGrouping);

                        }
                        else
                        {
                            SetMode(MeshView.EnumOperationMode.Viewing);
                        }
                    }
                    break;
                case Keys.C:
                    {
                        SaveCrtCam();
                    }
                    break;
                case Keys.L:
                    {
                        LoadCrtCam();
                    }
                    break;
                case Keys.D:
                    {

                    }
                    break;
            }
        }
       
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
        /// The tab Tag holds the MeshRecord. It becomes current only if the view still lists it;
        /// otherwise the previous record stays current. Either way, SetData runs on every algorithm
        /// display object of whichever record is current afterwards.
        /// </summary>
        private void tabControlMain_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.tabControlMain.SelectedTab != null)
            {
                MeshRecord rec = (MeshRecord)this.tabControlMain.SelectedTab.Tag;
             
                if (this.meshView.meshes.Contains(rec))
                {
                    this.meshView.MeshRecord = rec;
                }
                foreach (MeshView.IMeshDisplay display in this.meshView.MeshRecord.AlgorithmObjects)
                {
                    display.SetData();
                }
            }
            else
            {
                this.meshView.MeshRecord = null;
            }
        }

        /// <summary>
        /// Clears the view first, then removes the selected tab and its record. The remaining pages
        /// are renumbered from zero so that each record's stored tab index again matches its
        /// position, which SetTabObject depends on.
        /// </summary>
        private void buttonCloseModel_Click(object sender, EventArgs e)
        {
            this.meshView.Clear();
            if (this.tabControlMain.SelectedTab == null)
                return;
            MeshRecord rec = (MeshRecord)this.tabControlMain.SelectedTab.Tag;
            if (rec != null)
            {               
                tabControlMain.TabPages.Remove(this.tabControlMain.SelectedTab);
                int tabIndex = 0;
                // Example: closing the middle of tabs 0, 1, 2 leaves two pages, and the record
                // that was at 2 gets 0 and 1 reassigned in page order.
                foreach (TabPage page in this.tabControlMain.TabPages)
                {
                    MeshRecord myrec = (MeshRecord)page.Tag;
                    myrec.TabIndex = (byte)tabIndex++;
                }

                if (this.meshView.meshes.Contains(rec))
                {
                    this.meshView.meshes.Remove(rec);
                    // Once no meshes remain, the current record is set to null so the view no
                    // longer points at a removed mesh.
                    if (this.meshView.meshes.Count < 1)
                    {
                        this.meshView.MeshRecord = null;                       
                    }
                    this.meshView.Refresh();
                }
            }
        }

        private void buttonShowHideRightPanel_Click(object sender, EventArgs e)
        {
            this.splitContainer1.Panel2Collapsed = !this.splitContainer1.Panel2Collapsed;
        }

        private void buttonShowHideDownPanel_Click(object sender, EventArgs e)
        {
            this.splitContainer2.Panel2Collapsed = !this.splitContainer2.Panel2Collapsed;
        }

        private void buttonClearOutputText_Click(object sender, EventArgs e)
        {
            this.textBoxOutputText.Text = "";
        }

        private void buttonCopyOutputText_Click(object sender, EventArgs e)
        {
            // Clipboard.SetText throws on an empty string, so an empty box is skipped.
            if (this.textBoxOutputText.Text != "")
            {
                Clipboard.SetText(this.textBoxOutputText.Text);
            }
        }

        #region user commands
        /// <summary>
        /// Shows an open dialog, builds a Mesh from the chosen file, wraps it in a MeshRecord, adds
        /// the record to the view and makes it current, splits it into components, and opens a tab
        /// for it. It returns the mesh, or null if the dialog is cancelled.
        /// </summary>
        private MyGeometry.Mesh LoadMesh()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.FileName = "";
            ofd.Filter = "Wavefront Object File (*.obj;*.off)|*.obj;*.off|All files (*.*)|*.*";
            ofd.CheckFileExists = true;
            DialogResult ofDialogRes = ofd.ShowDialog(this);
            if (ofDialogRes == DialogResult.OK)
            {
                string fileName = ofd.FileName;
                // The extension is the text after the last dot, such as "obj" for "chair.obj".
                // Mesh receives it to choose the parser.
                string[] arr = fileName.Split('.');
                string extName;
                if (arr.Length > 0)
                {
                    extName = arr[arr.Length - 1];
                }
                else
                {
                    extName = "obj";
                }
                string onlyFileName = Path.GetFileName(fileName);
                // Drops the last four characters, so "C:\m\chair.obj" gives "C:\m\chair". This
                // assumes a three-letter extension.
                objectName = fileName.Substring(0, fileName.Length - 4);
                StreamReader sr = new StreamReader(fileName);
                MyGeometry.Mesh m = new MyGeometry.Mesh(sr, extName);
                sr.Close();

                // DividMeshIntoCompnents runs after the record has been added and made current,
                // and the tab is opened last.
                MeshRecord rec = new MeshRecord(m);               
                rec.Filename = fileName;
                this.meshView.meshes.Add(rec);
                this.meshView.MeshRecord = rec;
                this.meshView.DividMeshIntoCompnents();
                AddTabObject(rec);
                return m;
            }
            return null;
        }
        private void CreateIsolineSegmenter()
        {
          
        }
        private void CreateRandomWalkSegmenter()
        {
          
        }
        public void OutputText(string s, bool newLine)
        {
            if (newLine)
                this.textBoxOutputText.AppendText(s + System.Environment.NewLine);
            else this.textBoxOutputText.AppendText(s);
        }
        public void DisplayData(double[] data1, double[] data2, int index)
        {

        }
         
        private void PrevFP_Click(object sender, EventArgs e)
        {
          
        }
        private void NextFP_Click(object sender, EventArgs e)
        {
           
        }
        private void RefreshSegColor_Click(object sender, EventArgs e)
        {
          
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
        #endregion

       
        /// <summary>
        /// This button, the YZ button and the XZ button act as a radio group. Each sets the view's
        /// componentTypeMode (here Underneath) and checks only itself.
        /// </summary>
        private void toolStripButtonXY_Click(object sender, EventArgs e)
        {
            this.meshView.componentTypeMode = ComponentEdgeType.Underneath;
            this.toolStripButtonXY.Checked = true;
            this.toolStripButtonXZ.Checked = false;
            this.toolStripButtonYZ.Checked = false;
        }

        private void toolStripButtonYZ_Click(object sender, EventArgs e)
        {
            this.meshView.componentTypeMode = ComponentEdgeType.Symmetry;
            this.toolStripButtonYZ.Checked = true;
            this.toolStripButtonXZ.Checked = false;
            this.toolStripButtonXY.Checked = false;
        }

        private void toolStripButtonXZ_Click(object sender, EventArgs e)
        {
            this.meshView.componentTypeMode = ComponentEdgeType.Contact;
            this.toolStripButtonXZ.Checked = true;
            this.toolStripButtonXY.Checked = false;
            this.toolStripButtonYZ.Checked = false;
        }

        private void runUpdateIsosegmentor_Click(object sender, EventArgs e)
        {
          
        }

       

        /// <summary>
        /// Stops the thumbnail control's generation before handing it the new image list.
        /// </summary>
        public void MakeThumnails(List<Image> images)
        {

            this.flpThumbnails.StopThumbnailsGeneration();
            this.flpThumbnails.ShowThumbnails(images);
        }

        private void toolStripButtonGroupingTool_Click(object sender, EventArgs e)
        {
            this.SetMode(MeshView.EnumOperationMode.ComponentGrouping);
        }
        private void groupComponentsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.meshView.GroupComponents();
            this.meshView.Refresh();
        }
        private void toolStripButtonAddRelationEdge_Click(object sender, EventArgs e)
        {
            this.SetMode(MeshView.EnumOperationMode.AddRelationGraphEdge);
        }

        #region temp testing
        /// <summary>
        /// Asks for a class name through FormInput and loads into the view the graph whose mesh
        /// file name matches it. If several graphs match, the last one wins. If the dialog is
        /// cancelled or nothing matches, the view is left unchanged.
        /// </summary>
        private void ClearSketches_Click(object sender, EventArgs e)
        {
            int num = MeshView.spatialgraphs.Count;
            MixClassOption cfg = new MixClassOption();
            FormInput dlg = new FormInput( cfg);
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                string matchClass = cfg.sourceClass;
                ComponentGraph shape1 = null;
                foreach (ComponentGraph g in MeshView.spatialgraphs )
                {
                    string meshfile = g.meshfile;
                    int pos = meshfile.LastIndexOf('\\');
                    // Takes the text after the last backslash and drops the last four characters
                    // (the dot and extension). For "dir\chair.obj", pos is 3 and the length is
                    // 13-3-5 = 5, giving "chair". A path with no backslash gives pos -1, and the
                    // name then starts at 0.
                    string onlyfileName = meshfile.Substring(pos + 1, meshfile.Length - pos - 5);

                    if (onlyfileName == matchClass)
                    {
                        shape1 = g;
                    }
                }
                if (shape1 != null)
                {
                    this.meshView.LoadComponentGraph2Mesh(shape1);
                    this.meshView.Refresh();
                }
            }
        }
        #endregion
        #region simple synthesis with one query
        /// <summary>
        /// Looks up the three listed shapes by file name, using one as the query and the others as
        /// templates for TripletsGraphReshuffle. A name with no matching graph leaves the query
        /// null or adds no template.
        /// </summary>
        private void toolStripButtonSynthesis_Click(object sender, EventArgs e)
        {
            int num = MeshView.spatialgraphs.Count;
            List<string> defaultshapes = new List<string>();

            defaultshapes.Add("039_01");            
            defaultshapes.Add("couch_008");
            defaultshapes.Add("057_01_b");

            int num_default_shape = defaultshapes .Count;

            for (int i = 0; i < num_default_shape; i++)
            {
                ComponentGraph query = null;
                string the_shape = defaultshapes[i];                
                foreach (ComponentGraph g in MeshView.spatialgraphs)
                {
                    string meshfile = g.meshfile;
                    int pos = meshfile.LastIndexOf('\\');
                    string onlyfileName = meshfile.Substring(pos + 1, meshfile.Length - pos - 5);

                    if (onlyfileName == the_shape)
                    {
                        query = g;
                    }
                }


                List<ComponentGraph> templateShapes = new List<ComponentGraph>();
                for (int j = 0; j < num_default_shape ;j++)
                {
                    if (j != i)
                    {
                        
                        string the_shape_b = defaultshapes[j];
                        
                        foreach (ComponentGraph g in MeshView.spatialgraphs)
                        {
                            string meshfile = g.meshfile;
                            int pos = meshfile.LastIndexOf('\\');
                            string onlyfileName = meshfile.Substring(pos + 1, meshfile.Length - pos - 5);

                            if (onlyfileName == the_shape_b)
                            {
                                templateShapes.Add(g);
                            }
                        }
                    }
                }
                this.meshView.TripletsGraphReshuffle(query, templateShapes);
                this.meshView.Refresh();
                // The break ends the outer loop after its first pass. Only the first listed shape
                // is used as the query, with the other two as its templates.
                break;
            }
        }

        #endregion

        private void toolStripButtonInterSynthesis_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Rotates every vertex of the active view's mesh a quarter turn about the Z axis: (x, y)
        /// becomes (-y, x), so (1,0,0) goes to (0,1,0). VertexPos stores three doubles per vertex,
        /// hence the stride of 3. This acts on Program.CurrentActiveView, not directly on this
        /// form's meshView.
        /// </summary>
        private void SwitchXY_Click(object sender, EventArgs e)
        {
            MeshView crtView = Program.CurrentActiveView;
            if (crtView == null || crtView.MeshRecord == null || crtView.MeshRecord.Mesh == null)
                return;
            MyGeometry.Mesh mesh = crtView.MeshRecord.Mesh;
            for( int vertID =0, index=0; vertID < mesh.VertexCount; vertID++, index+=3)
            {
                double h = mesh.VertexPos[index+1];
                double x = mesh.VertexPos[index];
                mesh.VertexPos[index + 1] = x;
                mesh.VertexPos[index] = -h;               
            }
            // Face normals are recomputed before vertex normals, because the vertex normals are
            // built from the new positions.
            mesh.ComputeFaceNormal();
            mesh.ComputeVertexNormal();
            crtView.Refresh();
        }

        /// <summary>
        /// Quarter turn about the X axis: (y, z) becomes (-z, y), so (0,1,0) goes to (0,0,1).
        /// Normals are then rebuilt as in SwitchXY.
        /// </summary>
        private void SwitchYZ_Click(object sender, EventArgs e)
        {
            MeshView crtView = Program.CurrentActiveView;
            if (crtView == null || crtView.MeshRecord == null || crtView.MeshRecord.Mesh == null)
                return;
            MyGeometry.Mesh mesh = crtView.MeshRecord.Mesh;
            for (int vertID = 0, index = 0; vertID < mesh.VertexCount; vertID++, index += 3)
            {
                double h = mesh.VertexPos[index + 2];
                double z = mesh.VertexPos[index + 1];
                mesh.VertexPos[index + 2] = z;
                mesh.VertexPos[index + 1] = -h;
            }
            mesh.ComputeFaceNormal();
            mesh.ComputeVertexNormal();
            crtView.Refresh();
        }

        /// <summary>
        /// Quarter turn about the Y axis: (x, z) becomes (-z, x), so (1,0,0) goes to (0,0,1).
        /// Normals are then rebuilt as in SwitchXY.
        /// </summary>
        private void SwitchXZ_Click(object sender, EventArgs e)
        {
            MeshView crtView = Program.CurrentActiveView;
            if (crtView == null || crtView.MeshRecord == null || crtView.MeshRecord.Mesh == null)
                return;
            MyGeometry.Mesh mesh = crtView.MeshRecord.Mesh;
            for (int vertID = 0, index = 0; vertID < mesh.VertexCount; vertID++, index += 3)
            {
                double h = mesh.VertexPos[index + 2];
                double x = mesh.VertexPos[index];
                mesh.VertexPos[index + 2] = x;
                mesh.VertexPos[index] = -h;
            }
            mesh.ComputeFaceNormal();
            mesh.ComputeVertexNormal();
            crtView.Refresh();
        }

        /// <summary>
        /// The dialog opens even with no current record, but the mesh is written only when a record
        /// exists and the user confirms.
        /// </summary>
        private void meshToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFileDlg = new SaveFileDialog();
            saveFileDlg.FileName = "";
            saveFileDlg.Filter = "Sketch image File (*.obj;*.*;)|*.obj;*.*;|All files (*.*)|*.*";
            DialogResult mlRes = saveFileDlg.ShowDialog(this);

            if (mlRes == DialogResult.OK && this.meshView.MeshRecord != null)
            {
                StreamWriter writer = new StreamWriter(saveFileDlg.FileName);                
                this.meshView.MeshRecord.Mesh.Write( writer );
                writer.Close();
                Program.OutputText("saved file to "+saveFileDlg.FileName, true);
            }
        }

        private void toolStripButtonAddSlotPoint_Click(object sender, EventArgs e)
        {
           
            this.SetMode(MeshView.EnumOperationMode.AddEraseSlotPoints);
        }

        private void toolStripButtonSaveSlotPoints_Click(object sender, EventArgs e)
        {
            MeshView.SaveComponentSlots();
        }

        /// <summary>
        /// The button's check mark follows the view's wireframe flag after each toggle, so the two
        /// cannot drift apart.
        /// </summary>
        private void toolStripButtonShowHideEdges_Click(object sender, EventArgs e)
        {
            this.meshView.showWireFrame = !this.meshView.showWireFrame;
            this.toolStripButtonShowHideEdges.Checked = this.meshView.showWireFrame;
            this.meshView.Refresh();
        }

        /// <summary>
        /// Saves the components, the component graph, the current graph slots and the symmetry
        /// triplets, in that order.
        /// </summary>
        private void componentGraphToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.meshView.SaveComponents();
            this.meshView.SaveComponentsGraph();
            this.meshView.SaveCurrGraphSlots();
            this.meshView.SaveCurrSymmetryTriplets();
                      
        }

        private void groundContactsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.meshView.SaveCurrGraphSlots();
        }

        /// <summary>
        /// Uses the same post-decrement stepping as the D9 key and shares its counter, so mixing
        /// this item with the keys continues from wherever the counter stands.
        /// </summary>
        private void showComponentGraphToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MeshView.spatialgraphs == null)
                return;
            int totalNum = MeshView.spatialgraphs.Count;
            int index = (totalNum - 1 - (this.index--)) % totalNum;
            if (index < 0)
                index += totalNum;
            Program.OutputText(index.ToString(), true);

            this.meshView.LoadComponentGraph2Mesh(MeshView.spatialgraphs[index]);
            this.meshView.Refresh();
        }

        /// <summary>
        /// Uses the same post-increment stepping as the D0 key, with the shared counter.
        /// </summary>
        private void showComponentGraphToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (MeshView.spatialgraphs == null)
                return;
            int totalNum = MeshView.spatialgraphs.Count;
            int index = (totalNum - 1 - (this.index++)) % totalNum;
            if (index < 0)
                index += totalNum;
            Program.OutputText(index.ToString(), true);

            this.meshView.LoadComponentGraph2Mesh(MeshView.spatialgraphs[index]);
            this.meshView.Refresh();
        }

        /// <summary>
        /// Finds the graphs whose file names equal the two query strings and passes them to
        /// StepTripletsGraphReshuffle. A name with no match passes null.
        /// </summary>
        private void toolStripButtonStepReshuffle_Click(object sender, EventArgs e)
        {
            int num = MeshView.spatialgraphs.Count;
            string query1 = "080";
            string query2 =  "049";
            ComponentGraph shape1 = null;
            ComponentGraph shape2 = null;
            foreach (ComponentGraph g in MeshView.spatialgraphs)
            {
                string meshfile = g.meshfile;
                int pos = meshfile.LastIndexOf('\\');
                string onlyfileName = meshfile.Substring(pos + 1, meshfile.Length - pos - 5);

                if (onlyfileName == query1)
                {
                    shape1 = g;
                }
                else if (onlyfileName == query2)
                {
                    shape2 = g;
                }
            }
            this.meshView.StepTripletsGraphReshuffle(shape1, shape2 );
        }

        private void currentContentCuboidComponentsInViewToolStripMenuItem_Click(object sender, EventArgs e)
        {

            this.meshView.SaveCuboidComponents2Mesh(this.meshView._cmcsdynamic,"");
        }

        #region Mass synthesis with multiple query
        /// <summary>
        /// Loads every PNG in the image folder as a thumbnail and, for each one, appends the first
        /// graph whose mesh file name matches the image name, ignoring case. It then computes extra
        /// symmetry triplets for each matched graph. If the folder is missing, the list is empty
        /// and no thumbnails or shapes are set up.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            string picDirectory = "D:\\smart_variation_data\\model_images\\";
            // Without the image folder there are no thumbnails, and the form still loads.
            string[] files = Directory.Exists(picDirectory) ? Directory.GetFiles(picDirectory, "*.png") : new string[0];

            List<Image> images = new List<Image>();
            int i = 0;
            foreach (string f in files)
            {
                Bitmap bm = new Bitmap(f);
                images.Add(bm);

                int pos = f.LastIndexOf('\\');
                int pos2 = f.LastIndexOf('.');
                // The name is the text between the last backslash and the last dot, so
                // "x\chair.png" gives "chair".
                string onlyFileName = f.Substring(pos + 1, pos2 - pos - 1);
                // MeshView.spatialgraphs must already be filled when any image exists. An image
                // with no matching graph adds nothing, so after that point thumbnail positions and
                // _all_shapes positions no longer line up.
                foreach (ComponentGraph g in MeshView.spatialgraphs)
                {
                    string meshfile = g.meshfile;
                    int pos3 = meshfile.LastIndexOf('\\');
                    string onlyfileName_graph_save = meshfile.Substring(pos3 + 1, meshfile.Length - pos3 - 5);

                    if (onlyfileName_graph_save.ToLower() == onlyFileName.ToLower())
                    {
                        this._all_shapes.Add(g);
                        break;
                    }
                }
                i++;
            }
            MakeThumnails(images);

            foreach (ComponentGraph g in this._all_shapes)
            {
                g.GetExtraSymmetryTriplets();
            }
        }
        
        /// <summary>
        /// Stores the shape at a thumbnail position into a three-slot ring that is created on first
        /// use. A shape already in the ring is refused with a message. Otherwise it goes into the
        /// current slot, and the slot advances modulo 3. A fourth distinct pick overwrites slot 0.
        /// Positions outside _all_shapes are ignored.
        /// </summary>
        public void RegisterObject(int thumbIndex)
        {
            if (this._all_shapes == null)
                return;
            if (thumbIndex < 0 || thumbIndex >= this._all_shapes.Count)
                return;
            if (this._shape_triplet == null )
            {
                _shape_triplet = new ComponentGraph[3];
                _curr_shape_index = 0;
            }
            ComponentGraph g = this._all_shapes[thumbIndex];
            // find whether object already in list, avoid sysn twice 
            for (int i = 0; i < 3; i++)
            {
                if (_shape_triplet[i] == g)
                {
                    Program.OutputText( "object already in list ...", true);
                    return;
                }
            }
            Program.OutputText(" -- selected object, index = " + this._curr_shape_index, true);
            _shape_triplet[this._curr_shape_index] = g;
            // Example: after picks into slots 0, 1 and 2 the index wraps from 2 to 0.
            _curr_shape_index = (_curr_shape_index + 1) % 3;
        }
        /// <summary>
        /// Shapes chosen for synthesis through RegisterObject. Null until the first pick and again
        /// after each synthesis run.
        /// </summary>
        ComponentGraph[] _shape_triplet;
        int _curr_shape_index = 0;
        /// <summary>
        /// Clears earlier synthesized meshes and requires at least two chosen shapes. Each non-null
        /// shape is then used as the query once, with the other non-null shapes as templates. With
        /// slots A, B and null, A runs with [B] and then B runs with [A]. The selection is reset
        /// afterwards, so the next run needs fresh picks.
        /// </summary>
        private void toolStripButton_3Synthesize_Click(object sender, EventArgs e)
        {
            this.meshView.ClearCurrentSynthesizedMeshes();

            int defaultshapessize = 0;
            if (this._shape_triplet != null)
                foreach (ComponentGraph s in this._shape_triplet)
                {
                    if (s != null)
                        defaultshapessize++;
                }
            if (defaultshapessize < 2)
            {
                Program.OutputText( "please select at least 2 objects!", true);
                return;
            }
            int num_default_shape = this._shape_triplet.Length;
            for (int i = 0; i < num_default_shape; i++)
            {
                ComponentGraph query = this._shape_triplet[i];
                if (query == null)
                    continue;
                List<ComponentGraph> templateShapes = new List<ComponentGraph>();
                for (int j = 0; j < num_default_shape; j++)
                {
                    if (j != i)
                    {
                        ComponentGraph g = this._shape_triplet[j];
                        if (g == null)
                            continue;
                        templateShapes.Add(g);
                    }
                }
                this.meshView.TripletsGraphReshuffle(query, templateShapes);
                this.meshView.Refresh();
            }
            // Dropping the array makes RegisterObject create a new empty ring starting at slot 0.
            this._shape_triplet = null;
            this._curr_shape_index = 0;
        }

        #endregion
        #region use prev model and next model
        /// <summary>
        /// These two buttons only forward to the view's PrevModel and NextModel and change no form
        /// state.
        /// </summary>
        private void toolStripButtonPreviousModel_Click(object sender, EventArgs e)
        {
            this.meshView.PrevModel();
        }

        private void toolStripButtonNxtModel_Click(object sender, EventArgs e)
        {
            this.meshView.NextModel();
        }
        #endregion
    }
}
