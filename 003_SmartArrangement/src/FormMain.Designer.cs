namespace SmartArrangement
{
    partial class FormMain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonOpenFile = new System.Windows.Forms.ToolStripDropDownButton();
            this.meshFIleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.textureImageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.poseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripDropDownButton1 = new System.Windows.Forms.ToolStripDropDownButton();
            this.meshToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveInComponentsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.componentGraphToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.savePoseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.groundContactsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showComponentGraphToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.currentContentCuboidComponentsInViewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showComponentGraphToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.saveCurrentGraphToPSToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonViewTool = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonGroupingTool = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonSketch = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonSplitCuboidComponent = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonSaveCamera = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonLoadCamera = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.nodeTypeColoredGroup = new System.Windows.Forms.GroupBox();
            this.nodetype14 = new System.Windows.Forms.Button();
            this.nodetype13 = new System.Windows.Forms.Button();
            this.nodetype12 = new System.Windows.Forms.Button();
            this.nodetype11 = new System.Windows.Forms.Button();
            this.nodetype8 = new System.Windows.Forms.Button();
            this.nodetype2 = new System.Windows.Forms.Button();
            this.nodetype3 = new System.Windows.Forms.Button();
            this.nodetype4 = new System.Windows.Forms.Button();
            this.nodetype5 = new System.Windows.Forms.Button();
            this.nodetype6 = new System.Windows.Forms.Button();
            this.nodetype10 = new System.Windows.Forms.Button();
            this.nodetype9 = new System.Windows.Forms.Button();
            this.nodetype7 = new System.Windows.Forms.Button();
            this.nodetype1 = new System.Windows.Forms.Button();
            this.panel_modelList = new System.Windows.Forms.Panel();
            this.modelList = new SmartArrangement.ThumbnailsSequence();
            this.buttonShowHideDownPanel = new System.Windows.Forms.Button();
            this.buttonCloseModel = new System.Windows.Forms.Button();
            this.buttonShowHideRightPanel = new System.Windows.Forms.Button();
            this.panel_graphView = new System.Windows.Forms.Panel();
            this.graphView = new SmartArrangement.MeshView();
            this.saveGroupComponents = new System.Windows.Forms.Button();
            this.buttonMatch = new System.Windows.Forms.Button();
            this.SimplifyGraph = new System.Windows.Forms.Button();
            this.buttonCopyOutputText = new System.Windows.Forms.Button();
            this.buttonClearOutputText = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.textBoxOutputText = new System.Windows.Forms.TextBox();
            this.tabControlMain = new System.Windows.Forms.TabControl();
            this.panel_modelView = new System.Windows.Forms.SplitContainer();
            this.panel_modelview_1 = new System.Windows.Forms.SplitContainer();
            this.panel_varmodelview_2 = new System.Windows.Forms.SplitContainer();
            this.label_varmodel = new System.Windows.Forms.Label();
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
            this.meshView = new SmartArrangement.MeshView();
            this.constructGraph = new System.Windows.Forms.ToolStripButton();
            this.loadGraphInfo = new System.Windows.Forms.ToolStripButton();
            this.userLabel = new System.Windows.Forms.ToolStripButton();
            this.showGraph = new System.Windows.Forms.ToolStripButton();
            this.drawComponent = new System.Windows.Forms.ToolStripButton();
            this.randomReplace = new System.Windows.Forms.ToolStripButton();
            this.delAEdge = new System.Windows.Forms.ToolStripButton();
            this.deform = new System.Windows.Forms.ToolStripButton();
            this.verticald = new System.Windows.Forms.ToolStripButton();
            this.withReplace = new System.Windows.Forms.ToolStripButton();
            this.showVertex = new System.Windows.Forms.ToolStripButton();
            this.updateContact = new System.Windows.Forms.ToolStripButton();
            this.randomchoice = new System.Windows.Forms.ToolStripButton();
            this.edgeBuild = new System.Windows.Forms.ToolStripButton();
            this.test = new System.Windows.Forms.ToolStripButton();
            this.DEGroup = new System.Windows.Forms.ToolStripButton();
            this.replaceSubgraph = new System.Windows.Forms.ToolStripButton();
            this.searchSubgraph = new System.Windows.Forms.ToolStripButton();
            this.selectSubgraph = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.reinitialModel = new System.Windows.Forms.ToolStripButton();
            this.zdeform = new System.Windows.Forms.ToolStripButton();
            this.export = new System.Windows.Forms.ToolStripDropDownButton();
            this.saveGraphInfo = new System.Windows.Forms.ToolStripMenuItem();
            this.selectATypeOfModelTool = new System.Windows.Forms.ToolStripDropDownButton();
            this.showChairModels = new System.Windows.Forms.ToolStripMenuItem();
            this.facadeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.nodeTypeColoredGroup.SuspendLayout();
            this.panel_modelList.SuspendLayout();
            this.panel_graphView.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panel_modelView)).BeginInit();
            this.panel_modelView.Panel1.SuspendLayout();
            this.panel_modelView.Panel2.SuspendLayout();
            this.panel_modelView.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panel_modelview_1)).BeginInit();
            this.panel_modelview_1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panel_varmodelview_2)).BeginInit();
            this.panel_varmodelview_2.SuspendLayout();
            this.contextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonOpenFile,
            this.toolStripDropDownButton1,
            this.toolStripSeparator1,
            this.toolStripButtonViewTool,
            this.toolStripButtonGroupingTool,
            this.toolStripButtonSketch,
            this.toolStripButtonSplitCuboidComponent,
            this.toolStripSeparator6,
            this.selectATypeOfModelTool,
            this.export,
            this.constructGraph,
            this.loadGraphInfo,
            this.userLabel,
            this.showGraph,
            this.drawComponent,
            this.randomReplace,
            this.delAEdge,
            this.deform,
            this.verticald,
            this.withReplace,
            this.showVertex,
            this.updateContact,
            this.randomchoice,
            this.edgeBuild,
            this.test,
            this.DEGroup,
            this.replaceSubgraph,
            this.searchSubgraph,
            this.selectSubgraph,
            this.toolStripButton2,
            this.reinitialModel,
            this.zdeform,
            this.toolStripSeparator2,
            this.toolStripButtonSaveCamera,
            this.toolStripButtonLoadCamera});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.toolStrip1.Size = new System.Drawing.Size(1398, 39);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripButtonOpenFile
            // 
            this.toolStripButtonOpenFile.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonOpenFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.meshFIleToolStripMenuItem,
            this.textureImageToolStripMenuItem,
            this.poseToolStripMenuItem});
            this.toolStripButtonOpenFile.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonOpenFile.Image")));
            this.toolStripButtonOpenFile.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonOpenFile.Name = "toolStripButtonOpenFile";
            this.toolStripButtonOpenFile.Size = new System.Drawing.Size(45, 36);
            this.toolStripButtonOpenFile.Text = "Open File";
            this.toolStripButtonOpenFile.ToolTipText = "F1: Open File";
            // 
            // meshFIleToolStripMenuItem
            // 
            this.meshFIleToolStripMenuItem.Name = "meshFIleToolStripMenuItem";
            this.meshFIleToolStripMenuItem.Size = new System.Drawing.Size(149, 22);
            this.meshFIleToolStripMenuItem.Text = "Mesh File";
            this.meshFIleToolStripMenuItem.Click += new System.EventHandler(this.meshFIleToolStripMenuItem_Click);
            // 
            // toolStripDropDownButton1
            // 
            this.toolStripDropDownButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripDropDownButton1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.meshToolStripMenuItem,
            this.saveInComponentsToolStripMenuItem,
            this.componentGraphToolStripMenuItem,
            this.savePoseToolStripMenuItem,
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
            // saveInComponentsToolStripMenuItem
            // 
            this.saveInComponentsToolStripMenuItem.Name = "saveInComponentsToolStripMenuItem";
            this.saveInComponentsToolStripMenuItem.Size = new System.Drawing.Size(323, 22);
            this.saveInComponentsToolStripMenuItem.Text = "Save in Components";
            // 
            // componentGraphToolStripMenuItem
            // 
            this.componentGraphToolStripMenuItem.Name = "componentGraphToolStripMenuItem";
            this.componentGraphToolStripMenuItem.Size = new System.Drawing.Size(323, 22);
            this.componentGraphToolStripMenuItem.Text = "Components + Graph + Contacts";
            this.componentGraphToolStripMenuItem.Click += new System.EventHandler(this.componentGraphToolStripMenuItem_Click);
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
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 39);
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
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(6, 39);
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
            this.splitContainer1.Panel2.AutoScroll = true;
            this.splitContainer1.Panel2.BackColor = System.Drawing.SystemColors.Control;
            this.splitContainer1.Panel2.Controls.Add(this.panel_modelView);
            this.splitContainer1.Panel2.Controls.Add(this.label_varmodel);
            this.splitContainer1.Size = new System.Drawing.Size(1398, 835);
            this.splitContainer1.SplitterDistance = 1129;
            this.splitContainer1.SplitterWidth = 6;
            this.splitContainer1.TabIndex = 1;
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(0, 36);
            this.splitContainer2.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.nodeTypeColoredGroup);
            this.splitContainer2.Panel1.Controls.Add(this.panel_modelList);
            this.splitContainer2.Panel1.Controls.Add(this.buttonShowHideDownPanel);
            this.splitContainer2.Panel1.Controls.Add(this.buttonCloseModel);
            this.splitContainer2.Panel1.Controls.Add(this.buttonShowHideRightPanel);
            this.splitContainer2.Panel1.Controls.Add(this.panel_graphView);
            this.splitContainer2.Panel1.Controls.Add(this.meshView);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.saveGroupComponents);
            this.splitContainer2.Panel2.Controls.Add(this.buttonMatch);
            this.splitContainer2.Panel2.Controls.Add(this.SimplifyGraph);
            this.splitContainer2.Panel2.Controls.Add(this.buttonCopyOutputText);
            this.splitContainer2.Panel2.Controls.Add(this.buttonClearOutputText);
            this.splitContainer2.Panel2.Controls.Add(this.button3);
            this.splitContainer2.Panel2.Controls.Add(this.button2);
            this.splitContainer2.Panel2.Controls.Add(this.button1);
            this.splitContainer2.Panel2.Controls.Add(this.textBoxOutputText);
            this.splitContainer2.Size = new System.Drawing.Size(1127, 797);
            this.splitContainer2.SplitterDistance = 643;
            this.splitContainer2.SplitterWidth = 5;
            this.splitContainer2.TabIndex = 4;
            // 
            // nodeTypeColoredGroup
            // 
            this.nodeTypeColoredGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Right)); 
            this.nodeTypeColoredGroup.Controls.Add(this.nodetype14);
            this.nodeTypeColoredGroup.Controls.Add(this.nodetype13);
            this.nodeTypeColoredGroup.Controls.Add(this.nodetype12);
            this.nodeTypeColoredGroup.Controls.Add(this.nodetype11);
            this.nodeTypeColoredGroup.Controls.Add(this.nodetype8);
            this.nodeTypeColoredGroup.Controls.Add(this.nodetype2);
            this.nodeTypeColoredGroup.Controls.Add(this.nodetype3);
            this.nodeTypeColoredGroup.Controls.Add(this.nodetype4);
            this.nodeTypeColoredGroup.Controls.Add(this.nodetype5);
            this.nodeTypeColoredGroup.Controls.Add(this.nodetype6);
            this.nodeTypeColoredGroup.Controls.Add(this.nodetype10);
            this.nodeTypeColoredGroup.Controls.Add(this.nodetype9);
            this.nodeTypeColoredGroup.Controls.Add(this.nodetype7);
            this.nodeTypeColoredGroup.Controls.Add(this.nodetype1);
            this.nodeTypeColoredGroup.Location = new System.Drawing.Point(951, 87);
            this.nodeTypeColoredGroup.Name = "nodeTypeColoredGroup";
            this.nodeTypeColoredGroup.Size = new System.Drawing.Size(165, 260);
            this.nodeTypeColoredGroup.TabIndex = 25;
            this.nodeTypeColoredGroup.TabStop = false;
            this.nodeTypeColoredGroup.Text = "Select Component Type";
            // 
            // nodetype14
            // 
            this.nodetype14.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.nodetype14.Location = new System.Drawing.Point(80, 215);
            this.nodetype14.Name = "nodetype14";
            this.nodetype14.Size = new System.Drawing.Size(75, 26);
            this.nodetype14.TabIndex = 13;
            this.nodetype14.Text = "#14 type";
            this.nodetype14.UseVisualStyleBackColor = true;
            // 
            // nodetype13
            // 
            this.nodetype13.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.nodetype13.Location = new System.Drawing.Point(80, 186);
            this.nodetype13.Name = "nodetype13";
            this.nodetype13.Size = new System.Drawing.Size(75, 26);
            this.nodetype13.TabIndex = 12;
            this.nodetype13.Text = "#13 type";
            this.nodetype13.UseVisualStyleBackColor = true;
            // 
            // nodetype12
            // 
            this.nodetype12.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.nodetype12.Location = new System.Drawing.Point(80, 154);
            this.nodetype12.Name = "nodetype12";
            this.nodetype12.Size = new System.Drawing.Size(75, 26);
            this.nodetype12.TabIndex = 11;
            this.nodetype12.Text = "#12 type";
            this.nodetype12.UseVisualStyleBackColor = true;
            // 
            // nodetype11
            // 
            this.nodetype11.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.nodetype11.Location = new System.Drawing.Point(80, 122);
            this.nodetype11.Name = "nodetype11";
            this.nodetype11.Size = new System.Drawing.Size(75, 26);
            this.nodetype11.TabIndex = 10;
            this.nodetype11.Text = "#11 type";
            this.nodetype11.UseVisualStyleBackColor = true;
            // 
            // nodetype8
            // 
            this.nodetype8.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.nodetype8.Location = new System.Drawing.Point(80, 26);
            this.nodetype8.Name = "nodetype8";
            this.nodetype8.Size = new System.Drawing.Size(75, 26);
            this.nodetype8.TabIndex = 9;
            this.nodetype8.Text = "#8 type";
            this.nodetype8.UseVisualStyleBackColor = true;
            // 
            // nodetype2
            // 
            this.nodetype2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.nodetype2.Location = new System.Drawing.Point(6, 58);
            this.nodetype2.Name = "nodetype2";
            this.nodetype2.Size = new System.Drawing.Size(68, 26);
            this.nodetype2.TabIndex = 8;
            this.nodetype2.Text = "#2 type";
            this.nodetype2.UseVisualStyleBackColor = true;
            // 
            // nodetype3
            // 
            this.nodetype3.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.nodetype3.Location = new System.Drawing.Point(6, 87);
            this.nodetype3.Name = "nodetype3";
            this.nodetype3.Size = new System.Drawing.Size(68, 26);
            this.nodetype3.TabIndex = 7;
            this.nodetype3.Text = "#3 type";
            this.nodetype3.UseVisualStyleBackColor = true;
            // 
            // nodetype4
            // 
            this.nodetype4.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.nodetype4.Location = new System.Drawing.Point(6, 119);
            this.nodetype4.Name = "nodetype4";
            this.nodetype4.Size = new System.Drawing.Size(68, 26);
            this.nodetype4.TabIndex = 6;
            this.nodetype4.Text = "#4 type";
            this.nodetype4.UseVisualStyleBackColor = true;
            // 
            // nodetype5
            // 
            this.nodetype5.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.nodetype5.Location = new System.Drawing.Point(6, 151);
            this.nodetype5.Name = "nodetype5";
            this.nodetype5.Size = new System.Drawing.Size(68, 26);
            this.nodetype5.TabIndex = 5;
            this.nodetype5.Text = "#5 type";
            this.nodetype5.UseVisualStyleBackColor = true;
            // 
            // nodetype6
            // 
            this.nodetype6.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.nodetype6.Location = new System.Drawing.Point(6, 183);
            this.nodetype6.Name = "nodetype6";
            this.nodetype6.Size = new System.Drawing.Size(68, 26);
            this.nodetype6.TabIndex = 4;
            this.nodetype6.Text = "#6 type";
            this.nodetype6.UseVisualStyleBackColor = true;
            // 
            // nodetype10
            // 
            this.nodetype10.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.nodetype10.Location = new System.Drawing.Point(80, 90);
            this.nodetype10.Name = "nodetype10";
            this.nodetype10.Size = new System.Drawing.Size(75, 26);
            this.nodetype10.TabIndex = 3;
            this.nodetype10.Text = "#10 type";
            this.nodetype10.UseVisualStyleBackColor = true;
            // 
            // nodetype9
            // 
            this.nodetype9.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.nodetype9.Location = new System.Drawing.Point(80, 58);
            this.nodetype9.Name = "nodetype9";
            this.nodetype9.Size = new System.Drawing.Size(75, 26);
            this.nodetype9.TabIndex = 2;
            this.nodetype9.Text = "#9 type";
            this.nodetype9.UseVisualStyleBackColor = true;
            // 
            // nodetype7
            // 
            this.nodetype7.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.nodetype7.Location = new System.Drawing.Point(6, 215);
            this.nodetype7.Name = "nodetype7";
            this.nodetype7.Size = new System.Drawing.Size(68, 26);
            this.nodetype7.TabIndex = 1;
            this.nodetype7.Text = "#7 type";
            this.nodetype7.UseVisualStyleBackColor = true;
            // 
            // nodetype1
            // 
            this.nodetype1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.nodetype1.Location = new System.Drawing.Point(6, 26);
            this.nodetype1.Name = "nodetype1";
            this.nodetype1.Size = new System.Drawing.Size(68, 26);
            this.nodetype1.TabIndex = 0;
            this.nodetype1.Text = "#1 type";
            this.nodetype1.UseVisualStyleBackColor = true;
            // 
            // panel_modelList
            // 
            this.panel_modelList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel_modelList.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel_modelList.Controls.Add(this.modelList);
            this.panel_modelList.Location = new System.Drawing.Point(3, 487);
            this.panel_modelList.Name = "panel_modelList";
            this.panel_modelList.Size = new System.Drawing.Size(1071, 149);
            this.panel_modelList.TabIndex = 24;
            // 
            // modelList
            // 
            this.modelList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.modelList.AutoScroll = true;
            this.modelList.CurrentThumbnail = null;
            this.modelList.Location = new System.Drawing.Point(0, 1);
            this.modelList.Name = "modelList";
            this.modelList.Size = new System.Drawing.Size(1070, 143);
            this.modelList.TabIndex = 6;
            // 
            // buttonShowHideDownPanel
            // 
            this.buttonShowHideDownPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonShowHideDownPanel.Image = ((System.Drawing.Image)(resources.GetObject("buttonShowHideDownPanel.Image")));
            this.buttonShowHideDownPanel.Location = new System.Drawing.Point(1081, 598);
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
            this.buttonCloseModel.Location = new System.Drawing.Point(1036, 42);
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
            this.buttonShowHideRightPanel.Location = new System.Drawing.Point(1080, 42);
            this.buttonShowHideRightPanel.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.buttonShowHideRightPanel.Name = "buttonShowHideRightPanel";
            this.buttonShowHideRightPanel.Size = new System.Drawing.Size(36, 35);
            this.buttonShowHideRightPanel.TabIndex = 0;
            this.buttonShowHideRightPanel.UseVisualStyleBackColor = true;
            this.buttonShowHideRightPanel.Click += new System.EventHandler(this.buttonShowHideRightPanel_Click);
            // 
            // panel_graphView
            // 
            this.panel_graphView.Controls.Add(this.graphView);
            this.panel_graphView.Location = new System.Drawing.Point(5, 5);
            this.panel_graphView.Name = "panel_graphView";
            this.panel_graphView.Size = new System.Drawing.Size(247, 251);
            this.panel_graphView.TabIndex = 23;
            // 
            // graphView
            // 
            this.graphView.AccumBits = ((byte)(0));
            this.graphView.AutoCheckErrors = false;
            this.graphView.AutoFinish = false;
            this.graphView.AutoMakeCurrent = true;
            this.graphView.AutoSwapBuffers = true;
            this.graphView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.graphView.BackColor = System.Drawing.SystemColors.Control;
            this.graphView.ColorBits = ((byte)(32));
            this.graphView.CurrentMode = SmartArrangement.MeshView.EnumOperationMode.Viewing;
            this.graphView.DepthBits = ((byte)(16));
            this.graphView.Location = new System.Drawing.Point(-2, 0);
            this.graphView.MeshRecord = null;
            this.graphView.Name = "graphView";
            this.graphView.Size = new System.Drawing.Size(251, 251);
            this.graphView.StencilBits = ((byte)(0));
            this.graphView.TabIndex = 0;
            // 
            // meshView
            // 
            this.meshView.AccumBits = ((byte)(0));
            this.meshView.AutoCheckErrors = false;
            this.meshView.AutoFinish = false;
            this.meshView.AutoMakeCurrent = true;
            this.meshView.AutoSwapBuffers = true;
            this.meshView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.meshView.BackColor = System.Drawing.SystemColors.Control;
            this.meshView.ColorBits = ((byte)(32));
            this.meshView.CurrentMode = SmartArrangement.MeshView.EnumOperationMode.Viewing;
            this.meshView.DepthBits = ((byte)(16));
            this.meshView.Location = new System.Drawing.Point(0, 0);
            this.meshView.MeshRecord = null;
            this.meshView.Name = "meshView";
            this.meshView.Size = new System.Drawing.Size(1127, 489);
            this.meshView.StencilBits = ((byte)(0));
            this.meshView.TabIndex = 0;
            // 
            // saveGroupComponents
            // 
            this.saveGroupComponents.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.saveGroupComponents.Location = new System.Drawing.Point(890, -31);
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
            this.buttonMatch.Location = new System.Drawing.Point(770, -32);
            this.buttonMatch.Name = "buttonMatch";
            this.buttonMatch.Size = new System.Drawing.Size(48, 36);
            this.buttonMatch.TabIndex = 21;
            this.buttonMatch.Text = "M";
            this.buttonMatch.UseVisualStyleBackColor = true;
            // 
            // SimplifyGraph
            // 
            this.SimplifyGraph.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.SimplifyGraph.Location = new System.Drawing.Point(824, -32);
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
            this.buttonCopyOutputText.Location = new System.Drawing.Point(872, 6);
            this.buttonCopyOutputText.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.buttonCopyOutputText.Name = "buttonCopyOutputText";
            this.buttonCopyOutputText.Size = new System.Drawing.Size(131, 35);
            this.buttonCopyOutputText.TabIndex = 2;
            this.buttonCopyOutputText.Text = "Copy To Clipboard";
            this.buttonCopyOutputText.UseVisualStyleBackColor = true;
            this.buttonCopyOutputText.Click += new System.EventHandler(this.buttonCopyOutputText_Click);
            // 
            // buttonClearOutputText
            // 
            this.buttonClearOutputText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonClearOutputText.Location = new System.Drawing.Point(1011, 6);
            this.buttonClearOutputText.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.buttonClearOutputText.Name = "buttonClearOutputText";
            this.buttonClearOutputText.Size = new System.Drawing.Size(57, 35);
            this.buttonClearOutputText.TabIndex = 1;
            this.buttonClearOutputText.Text = "Clear";
            this.buttonClearOutputText.UseVisualStyleBackColor = true;
            this.buttonClearOutputText.Click += new System.EventHandler(this.buttonClearOutputText_Click);
            // 
            // button3
            // 
            this.button3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button3.Font = new System.Drawing.Font("Microsoft YaHei", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.button3.Location = new System.Drawing.Point(1031, -31);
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
            this.button2.Location = new System.Drawing.Point(987, -31);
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
            this.button1.Location = new System.Drawing.Point(943, -31);
            this.button1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(36, 34);
            this.button1.TabIndex = 18;
            this.button1.Text = "XY";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.SwitchXY_Click);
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
            this.textBoxOutputText.Size = new System.Drawing.Size(1127, 149);
            this.textBoxOutputText.TabIndex = 0;
            // 
            // tabControlMain
            // 
            this.tabControlMain.Dock = System.Windows.Forms.DockStyle.Top;
            this.tabControlMain.Location = new System.Drawing.Point(0, 0);
            this.tabControlMain.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.tabControlMain.Name = "tabControlMain";
            this.tabControlMain.SelectedIndex = 0;
            this.tabControlMain.Size = new System.Drawing.Size(1127, 36);
            this.tabControlMain.TabIndex = 1;
            this.tabControlMain.SelectedIndexChanged += new System.EventHandler(this.tabControlMain_SelectedIndexChanged);
            // 
            // panel_modelView
            // 
            this.panel_modelView.Location = new System.Drawing.Point(12, 436);
            this.panel_modelView.Name = "panel_modelView";
            this.panel_modelView.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // panel_modelView.Panel1
            // 
            this.panel_modelView.Panel1.Controls.Add(this.panel_modelview_1);
            // 
            // panel_modelView.Panel2
            // 
            this.panel_modelView.Panel2.Controls.Add(this.panel_varmodelview_2);
            this.panel_modelView.Size = new System.Drawing.Size(179, 773);
            this.panel_modelView.SplitterDistance = 413;
            this.panel_modelView.TabIndex = 1;
            // 
            // panel_modelview_1
            // 
            this.panel_modelview_1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel_modelview_1.Location = new System.Drawing.Point(0, 0);
            this.panel_modelview_1.Name = "panel_modelview_1";
            this.panel_modelview_1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.panel_modelview_1.Size = new System.Drawing.Size(179, 413);
            this.panel_modelview_1.SplitterDistance = 195;
            this.panel_modelview_1.TabIndex = 0;
            // 
            // panel_varmodelview_2
            // 
            this.panel_varmodelview_2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel_varmodelview_2.Location = new System.Drawing.Point(0, 0);
            this.panel_varmodelview_2.Name = "panel_varmodelview_2";
            this.panel_varmodelview_2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.panel_varmodelview_2.Size = new System.Drawing.Size(179, 356);
            this.panel_varmodelview_2.SplitterDistance = 238;
            this.panel_varmodelview_2.TabIndex = 0;
            // 
            // label_varmodel
            // 
            this.label_varmodel.AutoSize = true;
            this.label_varmodel.Location = new System.Drawing.Point(13, 404);
            this.label_varmodel.Name = "label_varmodel";
            this.label_varmodel.Size = new System.Drawing.Size(105, 17);
            this.label_varmodel.TabIndex = 0;
            this.label_varmodel.Text = "variation models";
            // 
            // SegProcess
            // 
            this.SegProcess.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.SegProcess.Location = new System.Drawing.Point(1020, 883);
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
            // constructGraph
            //
            this.constructGraph.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.constructGraph.Image = ((System.Drawing.Image)(resources.GetObject("constructGraph.Image")));
            this.constructGraph.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.constructGraph.Name = "constructGraph";
            this.constructGraph.Size = new System.Drawing.Size(36, 36);
            this.constructGraph.Text = "Construct component graph";
            // 
            // loadGraphInfo
            //
            this.loadGraphInfo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.loadGraphInfo.Image = ((System.Drawing.Image)(resources.GetObject("loadGraphInfo.Image")));
            this.loadGraphInfo.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.loadGraphInfo.Name = "loadGraphInfo";
            this.loadGraphInfo.Size = new System.Drawing.Size(36, 36);
            this.loadGraphInfo.Text = "Load components and graph";
            // 
            // userLabel
            //
            this.userLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.userLabel.Image = ((System.Drawing.Image)(resources.GetObject("userLabel.Image")));
            this.userLabel.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.userLabel.Name = "userLabel";
            this.userLabel.Size = new System.Drawing.Size(36, 36);
            this.userLabel.Text = "Label component type";
            // 
            // showGraph
            //
            this.showGraph.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.showGraph.Image = ((System.Drawing.Image)(resources.GetObject("showGraph.Image")));
            this.showGraph.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.showGraph.Name = "showGraph";
            this.showGraph.Size = new System.Drawing.Size(36, 36);
            this.showGraph.Text = "Show Graph in #D for test";
            // 
            // drawComponent
            //
            this.drawComponent.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.drawComponent.Image = ((System.Drawing.Image)(resources.GetObject("drawComponent.Image")));
            this.drawComponent.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.drawComponent.Name = "drawComponent";
            this.drawComponent.Size = new System.Drawing.Size(36, 36);
            this.drawComponent.Text = "Show component color";
            // 
            // randomReplace
            //
            this.randomReplace.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.randomReplace.Image = ((System.Drawing.Image)(resources.GetObject("randomReplace.Image")));
            this.randomReplace.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.randomReplace.Name = "randomReplace";
            this.randomReplace.Size = new System.Drawing.Size(36, 36);
            this.randomReplace.Text = "Randomly replace a component";
            // 
            // delAEdge
            //
            this.delAEdge.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.delAEdge.Image = ((System.Drawing.Image)(resources.GetObject("delAEdge.Image")));
            this.delAEdge.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.delAEdge.Name = "delAEdge";
            this.delAEdge.Size = new System.Drawing.Size(36, 36);
            this.delAEdge.Text = "Delete a selected edge";
            // 
            // deform
            //
            this.deform.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.deform.Image = ((System.Drawing.Image)(resources.GetObject("deform.Image")));
            this.deform.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.deform.Name = "deform";
            this.deform.Size = new System.Drawing.Size(36, 36);
            this.deform.Text = "horizontal deform";
            // 
            // verticald
            //
            this.verticald.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.verticald.Image = ((System.Drawing.Image)(resources.GetObject("verticald.Image")));
            this.verticald.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.verticald.Name = "verticald";
            this.verticald.Size = new System.Drawing.Size(36, 36);
            this.verticald.Text = "vertical deform";
            // 
            // withReplace
            //
            this.withReplace.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.withReplace.Image = ((System.Drawing.Image)(resources.GetObject("withReplace.Image")));
            this.withReplace.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.withReplace.Name = "withReplace";
            this.withReplace.Size = new System.Drawing.Size(36, 36);
            this.withReplace.Text = "With random replacement";
            // 
            // showVertex
            //
            this.showVertex.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.showVertex.Image = ((System.Drawing.Image)(resources.GetObject("showVertex.Image")));
            this.showVertex.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.showVertex.Name = "showVertex";
            this.showVertex.Size = new System.Drawing.Size(36, 36);
            this.showVertex.Text = "Show vertex";
            // 
            // updateContact
            //
            this.updateContact.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.updateContact.Image = ((System.Drawing.Image)(resources.GetObject("updateContact.Image")));
            this.updateContact.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.updateContact.Name = "updateContact";
            this.updateContact.Size = new System.Drawing.Size(36, 36);
            this.updateContact.Text = "update contact point";
            // 
            // randomchoice
            //
            this.randomchoice.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.randomchoice.Image = ((System.Drawing.Image)(resources.GetObject("randomchoice.Image")));
            this.randomchoice.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.randomchoice.Name = "randomchoice";
            this.randomchoice.Size = new System.Drawing.Size(36, 36);
            this.randomchoice.Text = "deform with random replace";
            // 
            // edgeBuild
            //
            this.edgeBuild.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.edgeBuild.Image = ((System.Drawing.Image)(resources.GetObject("edgeBuild.Image")));
            this.edgeBuild.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.edgeBuild.Name = "edgeBuild";
            this.edgeBuild.Size = new System.Drawing.Size(36, 36);
            this.edgeBuild.Text = "build two edges";
            // 
            // test
            //
            this.test.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.test.Image = ((System.Drawing.Image)(resources.GetObject("test.Image")));
            this.test.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.test.Name = "test";
            this.test.Size = new System.Drawing.Size(36, 36);
            this.test.Text = "test";
            // 
            // DEGroup
            //
            this.DEGroup.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.DEGroup.Image = ((System.Drawing.Image)(resources.GetObject("DEGroup.Image")));
            this.DEGroup.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.DEGroup.Name = "DEGroup";
            this.DEGroup.Size = new System.Drawing.Size(36, 36);
            this.DEGroup.Text = "de-group components";
            // 
            // replaceSubgraph
            //
            this.replaceSubgraph.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.replaceSubgraph.Image = ((System.Drawing.Image)(resources.GetObject("replaceSubgraph.Image")));
            this.replaceSubgraph.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.replaceSubgraph.Name = "replaceSubgraph";
            this.replaceSubgraph.Size = new System.Drawing.Size(36, 36);
            this.replaceSubgraph.Text = "replace a subgraph";
            // 
            // searchSubgraph
            //
            this.searchSubgraph.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.searchSubgraph.Image = ((System.Drawing.Image)(resources.GetObject("searchSubgraph.Image")));
            this.searchSubgraph.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.searchSubgraph.Name = "searchSubgraph";
            this.searchSubgraph.Size = new System.Drawing.Size(36, 36);
            this.searchSubgraph.Text = "search replaceable subgraphs";
            // 
            // selectSubgraph
            //
            this.selectSubgraph.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.selectSubgraph.Image = ((System.Drawing.Image)(resources.GetObject("selectSubgraph.Image")));
            this.selectSubgraph.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.selectSubgraph.Name = "selectSubgraph";
            this.selectSubgraph.Size = new System.Drawing.Size(36, 36);
            this.selectSubgraph.Text = "user select a subgraph";
            // 
            // toolStripButton2
            //
            this.toolStripButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton2.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton2.Image")));
            this.toolStripButton2.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Size = new System.Drawing.Size(36, 36);
            this.toolStripButton2.Text = "toolStripButton2";
            // 
            // reinitialModel
            //
            this.reinitialModel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.reinitialModel.Image = ((System.Drawing.Image)(resources.GetObject("reinitialModel.Image")));
            this.reinitialModel.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.reinitialModel.Name = "reinitialModel";
            this.reinitialModel.Size = new System.Drawing.Size(36, 36);
            this.reinitialModel.Text = "re-start model";
            // 
            // zdeform
            //
            this.zdeform.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.zdeform.Image = ((System.Drawing.Image)(resources.GetObject("zdeform.Image")));
            this.zdeform.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.zdeform.Name = "zdeform";
            this.zdeform.Size = new System.Drawing.Size(36, 36);
            this.zdeform.Text = "z-axis";
            // 
            // export
            //
            this.export.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.export.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveGraphInfo});
            this.export.Image = ((System.Drawing.Image)(resources.GetObject("export.Image")));
            this.export.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.export.Name = "export";
            this.export.Size = new System.Drawing.Size(45, 36);
            this.export.Text = "Save single graph / models";
            // 
            // saveGraphInfo
            //
            this.saveGraphInfo.Name = "saveGraphInfo";
            this.saveGraphInfo.Size = new System.Drawing.Size(166, 22);
            this.saveGraphInfo.Text = "Save single graph";
            // 
            // selectATypeOfModelTool
            //
            this.selectATypeOfModelTool.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.selectATypeOfModelTool.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showChairModels,
            this.facadeToolStripMenuItem});
            this.selectATypeOfModelTool.Image = ((System.Drawing.Image)(resources.GetObject("selectATypeOfModelTool.Image")));
            this.selectATypeOfModelTool.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.selectATypeOfModelTool.Name = "selectATypeOfModelTool";
            this.selectATypeOfModelTool.Size = new System.Drawing.Size(45, 36);
            this.selectATypeOfModelTool.Text = "Select a type of model";
            // 
            // showChairModels
            //
            this.showChairModels.Name = "showChairModels";
            this.showChairModels.Size = new System.Drawing.Size(116, 22);
            this.showChairModels.Text = "Chairs";
            // 
            // facadeToolStripMenuItem
            //
            this.facadeToolStripMenuItem.Name = "facadeToolStripMenuItem";
            this.facadeToolStripMenuItem.Size = new System.Drawing.Size(116, 22);
            this.facadeToolStripMenuItem.Text = "Facades";
            // 
            // FormMain
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1398, 874);
            this.Controls.Add(this.SegProcess);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.toolStrip1);
            this.Font = new System.Drawing.Font("Microsoft YaHei", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "FormMain";
            this.Text = "ShapeGraph";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormMain_KeyDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.FormMain_KeyUp);
            this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.FormMain_PreviewKeyDown);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.nodeTypeColoredGroup.ResumeLayout(false);
            this.panel_modelList.ResumeLayout(false);
            this.panel_graphView.ResumeLayout(false);
            this.panel_modelView.Panel1.ResumeLayout(false);
            this.panel_modelView.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panel_modelView)).EndInit();
            this.panel_modelView.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panel_modelview_1)).EndInit();
            this.panel_modelview_1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panel_varmodelview_2)).EndInit();
            this.panel_varmodelview_2.ResumeLayout(false);
            this.contextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton toolStripButtonViewTool;

        private System.Collections.Generic.List<System.Windows.Forms.ToolStripButton> corelatedbuttons = new System.Collections.Generic.List<System.Windows.Forms.ToolStripButton>();
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Button buttonShowHideRightPanel;
        private System.Windows.Forms.TabControl tabControlMain;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private MeshView meshView;
        private System.Windows.Forms.TextBox textBoxOutputText;
        private System.Windows.Forms.Button buttonShowHideDownPanel;
        private System.Windows.Forms.Button buttonCopyOutputText;
        private System.Windows.Forms.Button buttonClearOutputText;
        private System.Windows.Forms.ProgressBar SegProcess;
        private System.Windows.Forms.Button buttonCloseModel;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem groupComponentsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem nullToolStripMenuItem;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButton1;
        private System.Windows.Forms.ToolStripMenuItem meshToolStripMenuItem;
        private System.Windows.Forms.Button SimplifyGraph;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripMenuItem componentGraphToolStripMenuItem;
        private System.Windows.Forms.Button buttonMatch;
        private System.Windows.Forms.ToolStripMenuItem groundContactsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem showComponentGraphToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem showComponentGraphToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem currentContentCuboidComponentsInViewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem savePoseToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveCurrentGraphToPSToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem manualSegmentIndexToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cuboidToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cylinderToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem gCToolStripMenuItem;
        private System.Windows.Forms.Timer timerSimulator;
        private System.Windows.Forms.ToolStripDropDownButton toolStripButtonOpenFile;
        private System.Windows.Forms.ToolStripMenuItem textureImageToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem meshFIleToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem poseToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton toolStripButtonGroupingTool;
        private System.Windows.Forms.ToolStripButton toolStripButtonSketch;
        private System.Windows.Forms.ToolStripButton toolStripButtonSplitCuboidComponent;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton toolStripButtonSaveCamera;
        private System.Windows.Forms.ToolStripButton toolStripButtonLoadCamera;
        private ThumbnailsSequence modelList;
        private MeshView graphView;
        private System.Windows.Forms.Panel panel_graphView;
        private System.Windows.Forms.Panel panel_modelList;
        private System.Windows.Forms.Label label_varmodel;
        private System.Windows.Forms.SplitContainer panel_modelView;
        private System.Windows.Forms.SplitContainer panel_modelview_1;
        private System.Windows.Forms.SplitContainer panel_varmodelview_2;
        private System.Windows.Forms.GroupBox nodeTypeColoredGroup;
        private System.Windows.Forms.Button nodetype2;
        private System.Windows.Forms.Button nodetype3;
        private System.Windows.Forms.Button nodetype4;
        private System.Windows.Forms.Button nodetype5;
        private System.Windows.Forms.Button nodetype6;
        private System.Windows.Forms.Button nodetype10;
        private System.Windows.Forms.Button nodetype9;
        private System.Windows.Forms.Button nodetype7;
        private System.Windows.Forms.Button nodetype1;
        private System.Windows.Forms.Button nodetype8;
        private System.Windows.Forms.Button nodetype12;
        private System.Windows.Forms.Button nodetype11;
        private System.Windows.Forms.Button saveGroupComponents;
        private System.Windows.Forms.Button nodetype13;
        private System.Windows.Forms.Button nodetype14;
        private System.Windows.Forms.ToolStripMenuItem saveInComponentsToolStripMenuItem;
        private System.Windows.Forms.ToolStripDropDownButton selectATypeOfModelTool;
        private System.Windows.Forms.ToolStripMenuItem showChairModels;
        private System.Windows.Forms.ToolStripMenuItem facadeToolStripMenuItem;
        private System.Windows.Forms.ToolStripDropDownButton export;
        private System.Windows.Forms.ToolStripMenuItem saveGraphInfo;
        private System.Windows.Forms.ToolStripButton constructGraph;
        private System.Windows.Forms.ToolStripButton loadGraphInfo;
        private System.Windows.Forms.ToolStripButton userLabel;
        private System.Windows.Forms.ToolStripButton showGraph;
        private System.Windows.Forms.ToolStripButton drawComponent;
        private System.Windows.Forms.ToolStripButton randomReplace;
        private System.Windows.Forms.ToolStripButton delAEdge;
        private System.Windows.Forms.ToolStripButton deform;
        private System.Windows.Forms.ToolStripButton verticald;
        private System.Windows.Forms.ToolStripButton withReplace;
        private System.Windows.Forms.ToolStripButton showVertex;
        private System.Windows.Forms.ToolStripButton updateContact;
        private System.Windows.Forms.ToolStripButton randomchoice;
        private System.Windows.Forms.ToolStripButton edgeBuild;
        private System.Windows.Forms.ToolStripButton test;
        private System.Windows.Forms.ToolStripButton DEGroup;
        private System.Windows.Forms.ToolStripButton replaceSubgraph;
        private System.Windows.Forms.ToolStripButton searchSubgraph;
        private System.Windows.Forms.ToolStripButton selectSubgraph;
        private System.Windows.Forms.ToolStripButton toolStripButton2;
        private System.Windows.Forms.ToolStripButton reinitialModel;
        private System.Windows.Forms.ToolStripButton zdeform;
    }
}
