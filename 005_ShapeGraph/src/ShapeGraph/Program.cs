/*
 * Saves and restores a segmented mesh and its part graph as plain-text files, and loads parts from
 * folders of OBJ files. The .seg, .material, .graph, .con and .cycle files sit in a "graphfiles"
 * folder next to the mesh file, or use an explicit filename prefix when one is given. The methods
 * share the view's meshRecord, meshComponents, modelGraph, materialNames, colorMall and nodeNames.
 * Call order matters: meshRecord and meshComponents must exist first, and the material or label
 * loader builds modelGraph. The graph loader then fills nodeNames and the edge list, which the
 * contact and cycle loaders index into.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MyGeometry;
using System.IO;
using TrimeshForCsharp;
using MathTools;
using p = Accord.Statistics.Testing;


namespace ShapeGraph
{ 
  public partial class MeshView : Tao.Platform.Windows.SimpleOpenGlControl
  {
    /// <summary>
    /// merge the component meshes into the current mesh record
    /// </summary>
    public void SaveCurrentMesh()
    {
      // Collects the meshes from the graph's components, not from the view's own meshComponents
      // list, so only parts the graph holds end up in the record; components without a mesh are
      // skipped.
      List<Mesh> meshs = new List<Mesh>();
      foreach (MeshComponent mc in modelGraph.meshComponents)
      {
        if (mc.mesh != null) meshs.Add(mc.mesh);
      }
      Mesh final_mesh = Mesh.CreateMesh(meshs);
      meshRecord = new MeshRecord(final_mesh);
    }

    /// <summary>
    /// write segmentation index into a special file (segfile) respectively
    /// </summary>
    public void SaveSegDetail(string filename)
    {
      if (meshRecord == null || meshComponents == null) return;
      // Derives the output path from the mesh filename: "D:\models\chair.obj" has length 19 and
      // its last backslash at 9, so len = 19 - 5 - 9 = 5 and the prefix is "chair". The result is
      // "D:\models\graphfiles\chair". The 5 removes the separator plus a four-character extension.
      string filestr = meshRecord.Filename;
      int idx = filestr.LastIndexOf("\\");
      string subfolder = filestr.Substring(0, idx);
      subfolder += "\\graphfiles\\";
      int len = filestr.Length - 5 - idx;
      if (idx >= 0 && len > 0 && idx + len < filestr.Length)
        subfolder += filestr.Substring(idx + 1, len);

      // An explicit filename replaces the derived path entirely, so "out\m" gives
      // "out\miter_01.seg".
      if (filename != null)
      {
        subfolder = filename + "iter_01";
      }
      subfolder = subfolder + ".seg";
      StreamWriter segsw = new StreamWriter(subfolder);
      // The first line holds the total face count, which LoadSegDetail checks against the loaded
      // mesh. The two passes must walk meshComponents in the same order.
      int count = 0;
      foreach (MeshComponent mc in meshComponents)
      {
        count += mc.mesh.FaceCount;
      }
      segsw.WriteLine(count);
      count = 0;
      int compIdx = 0;
      // Faces are numbered consecutively across components in list order. With components of 3 and
      // 2 faces the lines are "0 0", "1 0", "2 0", "3 1" and "4 1": a running face index followed
      // by the component's list position.
      foreach (MeshComponent mc in meshComponents)
      {
        for (int i = 0; i < mc.mesh.FaceCount; i++)
        {
          int fidx = count + i;
          segsw.WriteLine(fidx + " " + compIdx);
        }
        compIdx++;
        count += mc.mesh.FaceCount;
      }
      segsw.Close();
      Program.OutputText("saved file to" + subfolder, true);
    }

    /// <summary>
    /// import seg file written by SaveSegDetail
    /// </summary>
    public bool LoadSegDetail()
    {
      if (meshRecord == null) return false;
      // Uses the same folder and prefix rule as SaveSegDetail, so a file saved without an explicit
      // filename is found here.
      string filestr = meshRecord.Filename;
      int idx = filestr.LastIndexOf("\\");
      string subfolder = filestr.Substring(0, idx);
      subfolder += "\\graphfiles\\";
      int len = filestr.Length - 5 - idx;
      string prefix = filestr.Substring(idx + 1, len);
      subfolder = subfolder + prefix + ".seg";

      char[] spliter = {' ', '\t' };
      string str = "";
      if (!File.Exists(subfolder))
      {
        return false;
      }
      // Every slot starts at 0, so a face index missing from the file keeps label 0. A repeated
      // index keeps the label of its last line.
      int[] ClusterIndex = new int[meshRecord.Mesh.FaceCount];
      StreamReader segsr = new StreamReader(subfolder);
      str = segsr.ReadLine();
      string[] substring = str.Split(spliter);
      // Only the first token of the header line is read. A count that differs from the current
      // mesh's face count rejects the file before any labels are assigned.
      int paranumber = int.Parse(substring[0]);
      if (meshRecord.Mesh.FaceCount != paranumber)
      {
        Program.OutputText("Wrong face number!", true);
        return false;
      }
      for (int i = 0; i < paranumber; i++)
      {
        str = segsr.ReadLine();
        substring = str.Split(spliter);
        int secidx = int.Parse(substring[0]);
        int labelidx = int.Parse(substring[1]);
        ClusterIndex[secidx] = labelidx;
      }
      segsr.Close();
      // The view's face labels are replaced only after the whole file has been read, so an early
      // return leaves the previous labels in place.
      faceClusterIndex = ClusterIndex;//assign values to the old value in meshview
      Program.OutputText("loaded seg file from \\" + prefix, true);
      return true;
    }

    /// <summary>
    /// load graph components from a folder
    /// </summary>
    public bool LoadComponentDetail(string dir, int tag)
    {
      string folder = dir;
      // Tag 2 reads the OBJ parts from a "mesh" subfolder. Any other tag reads them from dir
      // itself.
      if (tag == 2) folder += "\\mesh\\";
      string[] filenames = System.IO.Directory.GetFiles(folder, "*.obj");
      char[] spliter = { '.' };
      string extension = "obj";
      // The component list is rebuilt from scratch. Each OBJ file becomes one component, in the
      // order Directory.GetFiles returns them.
      this.meshComponents = new List<MeshComponent>();
      List<Mesh> meshs = new List<Mesh>();
      int pointCount = 0, faceCount = 0;//all meshcomponents' info
      for (int i = 0; i < filenames.Length; i++)
      {
        string filename = filenames[i];
        string[] splits = filename.Split(spliter);
        string filenameonly = Path.GetFileName(filename);
        int idx = filename.LastIndexOf('\\');
        string filenamewext = filename.Substring(idx + 1, filename.Length - idx - 1);

        StreamReader objsr = new StreamReader(filename);
        Mesh newMesh = new Mesh(objsr, extension,false);
        objsr.Close();
        meshs.Add(newMesh);
        pointCount += newMesh.VertexCount;
        faceCount += newMesh.FaceCount;

        MeshComponent mc = new MeshComponent(newMesh);
        // Drops the last four characters, so "leg_1.obj" names the component "leg_1". The label
        // and graph files refer to parts by this name.
        mc.name = filenamewext.Substring(0,filenamewext.Length-4);
        meshComponents.Add(mc);
      }
      Program.OutputText("Load Mesh File From " + folder,true);
      // The parts are merged into one mesh that becomes the current record. Indices and colours
      // are assigned to the components afterwards.
      Mesh mesh = Mesh.CreateMesh(meshs);
      this.MeshRecord = new MeshRecord(mesh);
      GetComponentMeshes();
      AssignMeshComponnetIndex(meshComponents);//also assign node index
      AssignMeshComponnetColor(meshComponents);
      // Tag 1 stops once the combined mesh and components are ready. No material, label or graph
      // files are read.
      if (tag == 1) return true;
      int idx0 = dir.LastIndexOf('\\');
      // Makes the record look like an OBJ file beside the folder: dir "D:\models\chair" gives
      // objName "chair" and Filename "D:\models\chair.obj". The graphfiles path rule then resolves
      // to "D:\models\graphfiles\chair".
      meshRecord.objName = dir.Substring(idx0+1, dir.Length - idx0 - 1);
      meshRecord.Filename = dir + ".obj";
      string filename1 = dir + "\\material.txt";
      // The colour file is optional and must be read before the label file, because its material
      // names decide whether labels are parsed as names or as integers.
      LoadColorFile(filename1);
      string filename2 = dir + "\\labels.txt";
      // A missing labels or graph file returns false, but the mesh and components loaded above
      // stay in place.
      if (!File.Exists(filename2)) return false;
      LoadLabelFile(filename2);
      string filename3 = dir + "\\graph_structure.txt";
      if (!File.Exists(filename3)) return false;
      LoadGraphFile(filename3);
      return true;
    }

    /// <summary>
    /// load a color file with material names and their colors
    /// </summary>
    /// <param name="filename"></param>
    public void LoadColorFile(string filename)
    {
      if (!File.Exists(filename)) return;
      StreamReader sr = new StreamReader(filename);
      char[] spliter = { '\t', ',', '[', ']', ' ' };
      List<Color> colors = new List<Color>();
      materialNames = new List<string>();
      // Reading stops at the first empty line or at end of file. Lines starting with '#' or '%'
      // are skipped.
      while (true)
      {
        string line = sr.ReadLine();
        if (line == null || line == "")
        {
          break;
        }
        if (line[0] == '#' || line[0] == '%')
        {
          continue;
        }
        line.Replace(" ", "");

        string[] splits = line.Split(spliter, StringSplitOptions.RemoveEmptyEntries);
        // Components are expected in the form "name [r, g, b]"; empty entries are dropped, so the
        // colour starts at index 1.
        if (splits.Length == 1) {
          continue;
        }
        materialNames.Add(splits[0]);
        // Channels are expected in the 0..1 range and are truncated after scaling: 0.5 becomes 127
        // and 1.0 becomes 255. Color.FromArgb throws for results outside 0..255.
        double red = double.Parse(splits[1]);
        double green = double.Parse(splits[2]);
        double blue = double.Parse(splits[3]);
        int ured = (int)(red * 255.0);
        int ugreen = (int)(green * 255.0);
        int ublue = (int)(blue * 255.0);
        colors.Add(Color.FromArgb(ured, ugreen, ublue));
      }
      // colorMall ends up parallel to materialNames, so a material's position in the file is also
      // its colour index.
      colorMall = new Color[colors.Count];
      for (int i = 0; i < colors.Count; i++)
      {
        colorMall[i] = colors[i];
      }
    }

    public void LoadLabelFile(string filename)
    {
      // Creates a fresh graph for the current components. Each graph node is then addressed with
      // the same index as its component.
      modelGraph = new ModelGraph(this.meshComponents);
      modelGraph.mesh = new Mesh(meshRecord.Mesh);
      StreamReader sr = new StreamReader(filename);
      char[] spliter = { '\t', ' ' };
      int len = meshComponents.Count;
      List<string> componentNames = new List<string>();
      foreach (MeshComponent mc in this.meshComponents) componentNames.Add(mc.name);
      // The loop runs at most one time per component, and comment and one-token lines also use up
      // an iteration. The counter i becomes the component and node index, so the index follows the
      // line position in the file.
      for (int i = 0; i < len; i++)
      {
        string line = sr.ReadLine();
        if (line == null || line == "")
        {
          break;
        }
        if (line[0] == '#' || line[0] == '%')
        {
          continue;
        }
        string[] parts = line.Split(spliter);
        if (parts.Length == 1) {
          continue;
        }
        // The second token is the label. With a material list loaded it must match a material
        // name, and its position there becomes the type. Without a list it is parsed as an
        // integer.
        string code = parts[1];
        code = code.Replace(" ", "");
        int type = -1;
        if (materialNames != null && materialNames.Count > 0)
        {
          type = materialNames.IndexOf(code);
          if (type == -1)
          {
            Program.OutputText("No such material exist!",true);
            // An unknown material name stops reading, so the remaining components keep whatever
            // type and index they had.
            break;
          }
        }
        else
        type = int.Parse(code);

        string str = parts[0].Trim();
        // The component is found by the name in the first token, so the lines of the label file
        // may come in any order.
        int idx = componentNames.IndexOf(str);
        this.modelGraph.graphNodes[idx].name = str;
        this.meshComponents[idx].colorIdx = type;
        this.meshComponents[idx].componentIndex = i;
        this.modelGraph.graphNodes[idx].nodeType = type;
        this.modelGraph.graphNodes[idx].nodeIdx = i;
      }
      sr.Close();
    }

    public void LoadMaterialFile(string filename)
    {
      // Records are assigned in file order to nodes 0, 1, 2 and so on. Lines with one token, such
      // as the count line written by SaveModelGraphInfo, are skipped.
      if (!File.Exists(filename)) return;
      modelGraph = new ModelGraph(this.meshComponents);
      modelGraph.mesh = new Mesh(meshRecord.Mesh);
      StreamReader sr = new StreamReader(filename);
      char[] spliter = {' '};
      int len = meshComponents.Count;
      int count = 0;
      while (true)
      {
        string line = sr.ReadLine();
        if (line == null || line == "")
        {
          break;
        }
        if (line[0] == '#' || line[0] == '%')
        {
          continue;
        }
        string[] parts = line.Split(spliter);
        if (parts.Length == 1)
        {
          continue;
        }
        // The type is parsed as a double and truncated, so both "3" and "3.0" give 3. A type of -1
        // stops reading.
        int id = (int)double.Parse(parts[1]);
        if (id == -1)
        {
          Program.OutputText("Wrong record!",true);
          break;
        }
        this.modelGraph.graphNodes[count].name = parts[0];
        this.meshComponents[count].colorIdx = id;
        this.meshComponents[count].componentIndex = count;
        this.modelGraph.graphNodes[count].nodeType = id;
        this.modelGraph.graphNodes[count].nodeIdx = count;
        count++;
      }
      sr.Close();
      // The log shows only the part of the path from the last backslash onward.
      count = filename.LastIndexOf('\\');
      string sss = filename.Substring(count, filename.Length - count);
      Program.OutputText("Load Material File From " + sss,true);
    }

    public void LoadGraphFile(string filename)
    {
      if (!File.Exists(filename)) return;
      // Each node's adjacency list is cleared, and its name is recorded. nodeNames keeps a copy of
      // these names, which LoadCycleFile and the cycle section below use to look up nodes.
      int num = meshComponents.Count;
      List<string> componentsNames = new List<string>();
      for (int i = 0; i < num; i++)
      {
        componentsNames.Add(modelGraph.graphNodes[i].name);
        modelGraph.graphNodes[i].adjNodes = new List<ModelGraphNode>();
      }
      nodeNames = new List<string>();
      nodeNames.AddRange(componentsNames);
      StreamReader sr = new StreamReader(filename);
      char[] spliter = { ' ', '\t' };
      int edge_count = 0;
      string s;
      modelGraph.graphEdges = new List<ModelGraphEdge>();
      // Edge section: each line names two nodes, and the first empty line ends it, so an empty
      // line must separate the edges from any cycles that follow. Single-token lines such as the
      // saved edge count are skipped.
      while (true)
      {
        s = sr.ReadLine();
        if (s == null || s == "")
        {
          break;
        }
        if (s[0] == '#' || s[0] == '%')
        {
          continue;
        }
        string[] spl = s.Split(spliter);
        if (spl.Length == 1)
        {
          continue;
        }
        string a1 = spl[0];
        string a2 = spl[1];
        int idx1 = componentsNames.IndexOf(a1);
        int idx2 = componentsNames.IndexOf(a2);
        // An unknown node name stops reading edges. Edges read before it are kept.
        if (idx1 == -1 || idx2 == -1)
        {
          Program.OutputText("Error: obj filename!",true);
          break;
        }
        ModelGraphNode node1 = modelGraph.graphNodes[idx1];
        ModelGraphNode node2 = modelGraph.graphNodes[idx2];

        // Edges get a zero position, -1 as the graph index and consecutive ids from 0. Adjacency
        // is recorded in both directions, so a repeated line adds a second edge and duplicate
        // neighbours.
        ModelGraphEdge me = new ModelGraphEdge(new Vector3d(),-1, edge_count++);
        me.AddConnectingNode(node1);
        me.AddConnectingNode(node2);
        node1.adjNodes.Add(node2);
        node2.adjNodes.Add(node1);
        modelGraph.graphEdges.Add(me);
      }
      // The graph's mesh is scaled into a unit box and centred. Then one translation, which moves
      // its minimum corner to the origin, is applied to the record mesh, the graph mesh, every
      // node, component mesh and bounding box.
      modelGraph.mesh.ScaleToUnitBox();
      modelGraph.mesh.MoveToCenter();
      Vector3d minCornor = modelGraph.mesh.MinCoord();
      Matrix4d mat = Matrix4d.TranslationMatrix(-1 * minCornor);
      meshRecord.Mesh.Transform(mat);
      AdjustGridOrientation();
      modelGraph.mesh.Transform(mat);
      foreach (ModelGraphNode node in modelGraph.graphNodes)
      {
        ModelGraphNode n = node;
        n.TransForm(mat);
        n.meshComponent.mesh.Transform(mat);
        n.meshComponent.mesh.UpdateVertexPos();
        n.meshComponent.boundingBox.TransFromOld(mat);
        n.meshComponent.boundingBox.Update();
      }
      //read face cycles
      Face f = null;
      modelGraph.faceCycles = new List<Face>();
      // Cycle section: each node name on a line is added to the current cycle. A line starting
      // with '#' closes the current cycle and opens a new one, and an empty line or end of file
      // closes the last one and stops. At the first '#' there is no current cycle yet, so only a
      // new one is opened.
      while (true)
      {
        s = sr.ReadLine();
        if (s == null || s == "" || s[0] == '#')
        {
          if (f != null)
          {
            modelGraph.faceCycles.Add(f);
            // A cycle gets every edge whose two end nodes both lie in it. A cycle of A, B and C
            // with edges A-B, B-C, C-A and C-D receives the first three.
            foreach (ModelGraphEdge e in modelGraph.graphEdges)
            {
              if (f.vertices.Contains(e.conntectingNodes[0]) && f.vertices.Contains(e.conntectingNodes[1]))
                f.edges.Add(e);
            }
          }
          f = new Face();
          if (!string.IsNullOrEmpty(s) && s[0] == '#') continue;
          else break;
        }
        string[] spl = s.Split(spliter);
        int updx = nodeNames.IndexOf(spl[0]);
        ModelGraphNode node1 = modelGraph.graphNodes[updx];
        f.vertices.Add(node1);
      }
      sr.Close();
      int idx = filename.LastIndexOf('\\');
      string str = filename.Substring(idx, filename.Length - idx);
      Program.OutputText("Load Graph File From " + str,true);
    }

    /// <summary>
    /// write node materials into a .material file:
    /// [#nodes]
    /// [name]    [node type]
    /// and edges into a .graph file:
    /// [#edges]
    /// [name1]    [name2] : names of two connecting nodes
    /// </summary>
    public void SaveModelGraphInfo(string filename)
    {
      if (meshRecord == null || meshComponents == null) return;
      if (modelGraph == null || modelGraph.meshComponents.Count == 0) return;
      string filestr = meshRecord.Filename;
      // With a filename given, the path is taken from it and then replaced by filename +
      // "iter_01". The .material and .graph files share that prefix.
      if (filename != null) filestr = filename;
      int idx = filestr.LastIndexOf("\\");
      string subfolder = filestr.Substring(0, idx);
      if(filename == null) subfolder += "\\graphfiles\\";
      else subfolder += "\\";
      int len = filestr.Length - 5 - idx;
      if (idx >= 0 && len > 0 && idx + len < filestr.Length)
        subfolder += filestr.Substring(idx + 1, len);

      if (filename != null)
      {
        subfolder = filename;
        subfolder = filename + "iter_01";
      }

      string outputfilename = subfolder.Clone() as string;
      subfolder = subfolder + ".graph";
      outputfilename += ".material";

      StreamWriter matsw = new StreamWriter(outputfilename);
      // The header starts with '#' and the count line has one token, so LoadMaterialFile skips
      // both and reads only the "name type" lines.
      matsw.WriteLine("#node number --- node index/color index/node type index");
      matsw.WriteLine(modelGraph.graphNodes.Count);
      foreach (ModelGraphNode n in modelGraph.graphNodes)
      {
        matsw.WriteLine(n.name + " " + n.nodeType);
      }
      matsw.Close();
      Program.OutputText("saved node material file to" + outputfilename, true);

      StreamWriter sw = new StreamWriter(subfolder);
      sw.WriteLine("#edge number --- node 1/node 2");
      // The edge lines are written as "name1 name2 ", with a trailing space. LoadGraphFile reads
      // only the first two tokens. No cycle section is written here; cycles go to a separate
      // .cycle file.
      sw.WriteLine(modelGraph.graphEdges.Count);

      foreach (ModelGraphEdge e in modelGraph.graphEdges)
      {
        if (e.conntectingNodes.Count != 2)
        {
          MessageBox.Show("Wrong number of contacts components!");
          // An edge that does not join exactly two nodes stops the graph file at that point.
          return;
        }
        ModelGraphNode n1 = e.conntectingNodes[0];
        ModelGraphNode n2 = e.conntectingNodes[1];
        sw.Write(n1.name + " " + n2.name + " ");
        sw.WriteLine();
      }
      sw.Close();
      Program.OutputText("saved graph file to" + subfolder, true);
    }

    /// <summary>
    /// load file from graphfiles folder
    /// </summary>
    public ModelGraph LoadModelGraphInfo(int gidx)
    {
      if (meshRecord == null) return null;
      string filestr = meshRecord.Filename;
      int idx = filestr.LastIndexOf("\\");
      // Without a backslash in the filename there is no folder to derive, so no graph is loaded.
      if (idx < 0) return null;
      string subfolder = filestr.Substring(0, idx);
      subfolder += "\\graphfiles\\";
      int len = filestr.Length - 5 - idx;
      string objfilename = filestr.Substring(idx + 1, len);
      subfolder += filestr.Substring(idx + 1, len);
      string matstr = subfolder.Clone() as string;
      string ostr = subfolder.Clone() as string;
      string cstr = subfolder.Clone() as string;
      string camstr = subfolder.Clone() as string;
      subfolder += ".graph";
      matstr += ".material";
      ostr += ".con";
      cstr += ".cycle";
      camstr += ".cam";
      // The order is required. The material file builds modelGraph and its node types. The graph
      // file adds the edges and nodeNames. The contact file fills those edges' face indices in
      // edge order, and the cycle file resolves node names and edges. Missing files are skipped by
      // each loader.
      LoadMaterialFile(matstr);
      LoadGraphFile(subfolder);
      LoadContactFile(ostr);
      LoadCycleFile(cstr);
      modelGraph.objfilename = objfilename;
      // meshfile keeps the mesh folder with its trailing backslash, and objfilename keeps the
      // prefix without an extension.
      modelGraph.meshfile = filestr.Substring(0, idx + 1);
      //load camera
      if (File.Exists(camstr))
      {
        StreamReader sr = new StreamReader(camstr);
        LoadCamera(sr);
        sr.Close();
      }

      return modelGraph;
    }

    /// <summary>
    /// write face cycles into a .cycle file
    /// </summary>
    public void SaveCycleInfo(string filename)
    {
      if (meshRecord == null || meshComponents == null) return;
      if (modelGraph == null || modelGraph.meshComponents.Count == 0) return;
      string filestr = meshRecord.Filename;
      if (filename != null) filestr = filename;
      int idx = filestr.LastIndexOf("\\");
      string subfolder = filestr.Substring(0, idx);
      // Without a filename, the path follows the graphfiles rule. With one, it becomes filename +
      // "iter_08.cycle".
      if (filename == null) subfolder += "\\graphfiles\\";
      else subfolder += "\\";
      if (filename == null)
      {
        int len = filestr.Length - 5 - idx;
        if (idx >= 0 && len > 0 && idx + len < filestr.Length)
          subfolder += filestr.Substring(idx + 1, len);
      }
      else subfolder = filename + "iter_08";
      subfolder += ".cycle";
      StreamWriter sw = new StreamWriter(subfolder);
      int cycleCount = 1;
      if (modelGraph.faceCycles != null)
      {
        // Each cycle is written as a "#Cycle n" line followed by one node name per line.
        // LoadCycleFile treats each '#' line as a separator and end of file as the close of the
        // last cycle.
        foreach (Face f in modelGraph.faceCycles)
        {
          sw.WriteLine("#Cycle " + cycleCount.ToString());
          foreach (ModelGraphNode n in f.vertices) sw.WriteLine(n.name);
          cycleCount++;
        }
      }
      sw.Close();
      Program.OutputText("saved cycle file to" + subfolder, true);
    }

    //loading cycle file
    public void LoadCycleFile(string filename)
    {
      // The parsing matches the cycle section of LoadGraphFile, but reads a separate file. It
      // needs nodeNames and graphEdges from a previous LoadGraphFile call.
      if (!File.Exists(filename)) return;
      StreamReader sr = new StreamReader(filename);
      char[] spliter = { '\t', ' ' };
      Face f = null;
      modelGraph.faceCycles = new List<Face>();
      string s;
      while (true)
      {
        s = sr.ReadLine();
        if (s == null || s == "" || s[0] == '#')
        {
          if (f != null)
          {
            modelGraph.faceCycles.Add(f);
            foreach (ModelGraphEdge e in modelGraph.graphEdges)
            {
              if (f.vertices.Contains(e.conntectingNodes[0]) && f.vertices.Contains(e.conntectingNodes[1]))
                f.edges.Add(e);
            }
          }
          f = new Face();
          if (!string.IsNullOrEmpty(s) && s[0] == '#') continue;
          else break;
        }
        string[] spl = s.Split(spliter);
        int updx = nodeNames.IndexOf(spl[0]);
        ModelGraphNode node1 = modelGraph.graphNodes[updx];
        f.vertices.Add(node1);
      }
      sr.Close();
      int idx = filename.LastIndexOf('\\');
      string str = filename.Substring(idx, filename.Length - idx);
      Program.OutputText("Load Contact File From " + str, true);
    }

    /// <summary >
    ///   Method for loading old file
    /// </summary >
    public ModelGraph LoadModelGraphInfo_old(int gidx)
    {
      if (meshRecord == null) return null;
      string filestr = meshRecord.Filename;
      int idx = filestr.LastIndexOf("\\");
      string subfolder = filestr.Substring(0, idx);
      subfolder += "\\graphfiles\\";
      int len = filestr.Length - 5 - idx;
      string prefixfile = filestr.Substring(idx + 1, len);
      subfolder += filestr.Substring(idx + 1, len);
      string matstr = subfolder.Clone() as string;
      subfolder += ".graph";
      matstr += ".material";
      char[] spliter = { ' ', '\t' };
      string str = "";
      // This older format keeps everything in the .graph file. Node lines use numeric indices
      // instead of names, and nodes are named "Seg_0", "Seg_1" and so on by position.
      if (!File.Exists(subfolder))
      {
        return null;
      }
      if (meshComponents.Count == 0) return null;
      ModelGraph model_graph = new ModelGraph(meshComponents);
      model_graph.mesh = new Mesh(meshRecord.Mesh);
      model_graph.meshfile = filestr.Substring(0, filestr.LastIndexOf('\\')+1);
      model_graph.objfilename = filestr.Substring(idx + 1, len);
      StreamReader sr = new StreamReader(subfolder);
      // The first two lines are skipped, and the third holds the node count.
      str = sr.ReadLine();
      str = sr.ReadLine();
      str = sr.ReadLine();
      string[] substring = str.Split(spliter);
      int paranumber = int.Parse(substring[0]);
      string namepre = "Seg_";
      // Each node line holds component index, colour index and node type. The node is also added
      // to the nodesByType group for its type, so that collection needs an entry for every type in
      // the file.
      for (int i = 0; i < paranumber; i++)
      {
        str = sr.ReadLine();
        substring = str.Split(spliter);
        int comidx = int.Parse(substring[0]);
        int colorid = int.Parse(substring[1]);
        int nodetype = int.Parse(substring[2]);
        model_graph.meshComponents[i].componentIndex = comidx;
        model_graph.meshComponents[i].colorIdx = colorid;
        model_graph.graphNodes[i].nodeType = nodetype;
        model_graph.graphNodes[i].name = namepre + i.ToString();
        model_graph.nodesByType[nodetype].Add(model_graph.graphNodes[i]);
      }
      // After the nodes comes an edge count, then lines "idx1 idx2 x y z". The indices point into
      // the node list, and the three numbers become the edge's local coordinate.
      str = sr.ReadLine();
      substring = str.Split(spliter);
      paranumber = int.Parse(substring[0]);
      model_graph.graphEdges = new List<ModelGraphEdge>();
      for (int i = 0; i < paranumber; i++)
      {
        str = sr.ReadLine();
        substring = str.Split(spliter);
        int idx1 = int.Parse(substring[0]);
        int idx2 = int.Parse(substring[1]);
        Vector3d localCoor = new Vector3d();
        for (int j = 0; j < 3; j++) localCoor[j] = double.Parse(substring[j + 2]);
        ModelGraphNode n1 = model_graph.graphNodes[idx1];
        ModelGraphNode n2 = model_graph.graphNodes[idx2];
        ModelGraphEdge me = new ModelGraphEdge(localCoor, gidx, i);
        me.AddConnectingNode(n1);
        me.AddConnectingNode(n2);
        model_graph.graphEdges.Add(me);
      }
      sr.Close();
      Program.OutputText("loaded graph file", true);
      foreach (ModelGraphNode n in model_graph.graphNodes) 
      {
        ModelGraphNode mn = n;
        mn.OrderEdges(0); 
      }
      // Only a translation is applied here, moving the graph mesh's minimum corner to the origin;
      // unlike LoadGraphFile there is no scaling or centring.
      Vector3d minCornor = model_graph.mesh.MinCoord();
      Matrix4d mat = Matrix4d.TranslationMatrix(-1 * minCornor);

      meshRecord.Mesh.Transform(mat);
      AdjustGridOrientation();
      model_graph.mesh.Transform(mat);
      foreach (ModelGraphNode node in model_graph.graphNodes)
      {
        ModelGraphNode n = node;
        n.TransForm(mat);
        n.meshComponent.mesh.Transform(mat);
        n.meshComponent.mesh.UpdateVertexPos();
        n.meshComponent.boundingBox.TransFromOld(mat);
        n.meshComponent.boundingBox.Update();

        if (n.edges == null) continue;
        //update edge index
        foreach (ModelGraphEdge e in n.edges)
        {
          ModelGraphEdge me = e as ModelGraphEdge;
          // The updated flag makes sure an edge reached from more than one node's edge list is
          // moved only once. The next loop clears every flag so the next transform starts fresh.
          if (me.updated == false)
          {
            me.TransformFromCurrent(mat);
            me.UpdatePos();
            me.updated = true;
          }
        }
      }
      foreach (ModelGraphNode node in model_graph.graphNodes)
      {
        ModelGraphNode n = node;
        if (n.edges == null) continue;
        //update edge index
        foreach (ModelGraphEdge e in n.edges)
        {
          ModelGraphEdge me = e as ModelGraphEdge;
          {
            me.updated = false;
          }
        }
      }
      //for cam scene
      visContactPoints = new List<Vector3d>();
      // The contact points are collected after the transform, so they lie in the translated frame.
      foreach (ModelGraphEdge me in model_graph.graphEdges)
      {
        visContactPoints.Add(me.pos);
      }
      return model_graph;
    }

    //Write MTL file with node info
    public void WriteMTLFile(StreamWriter mtlsw, ModelGraphNode mn)
    {
      int ctype = mn.nodeType;
      mtlsw.WriteLine("newmtl colorGroup" + ctype.ToString());
      // nodeType indexes colorMall directly, so every node type needs a colour entry. Channels are
      // scaled back to 0..1: 255 gives 1 and 128 gives about 0.502. The same colour is written for
      // ambient, diffuse and specular.
      Color color = colorMall[ctype];
      double[] ccolor = new double[3];
      ccolor[0] = color.R / 255.0;
      ccolor[1] = color.G / 255.0;
      ccolor[2] = color.B / 255.0;
      mtlsw.WriteLine("Ka " + ccolor[0] + " " + ccolor[1] + " " + ccolor[2]);
      mtlsw.WriteLine("Kd " + ccolor[0] + " " + ccolor[1] + " " + ccolor[2]);
      mtlsw.WriteLine("Ks " + ccolor[0] + " " + ccolor[1] + " " + ccolor[2]);
    }

    public void WriteMTLFile(StreamWriter mtlsw)
    {
      // Writes one material block per distinct node type, in the order each type first appears
      // among the nodes.
      List<int> avoid = new List<int>();
      foreach (ModelGraphNode mn in modelGraph.graphNodes)
      {
        int ctype = mn.nodeType;
        if (avoid.Contains(ctype)) continue;
        avoid.Add(ctype);
        mtlsw.WriteLine("newmtl colorGroup" + ctype.ToString());
        Color color = colorMall[ctype];
        double[] ccolor = new double[3];
        ccolor[0] = color.R / 255.0;
        ccolor[1] = color.G / 255.0;
        ccolor[2] = color.B / 255.0;
        mtlsw.WriteLine("Ka " + ccolor[0] + " " + ccolor[1] + " " + ccolor[2]);
        mtlsw.WriteLine("Kd " + ccolor[0] + " " + ccolor[1] + " " + ccolor[2]);
        mtlsw.WriteLine("Ks " + ccolor[0] + " " + ccolor[1] + " " + ccolor[2]);
      }
    }

    public void SaveContactInfo(string filename)
    {
      if (meshRecord == null || meshComponents == null) return;
      if (modelGraph == null || modelGraph.meshComponents.Count == 0) return;
      string filestr = meshRecord.Filename;
      if (filename != null) filestr = filename;
      int idx = filestr.LastIndexOf("\\");
      string subfolder = filestr.Substring(0, idx);
      if (filename == null) subfolder += "\\graphfiles\\";
      else subfolder += "\\";
      int len = filestr.Length - 5 - idx;
      if (idx >= 0 && len > 0 && idx + len < filestr.Length)
        subfolder += filestr.Substring(idx + 1, len);
      // The name follows the graphfiles rule or sits beside the given filename. No "iter" suffix
      // is added, so an explicit filename "out\m.obj" gives "out\m.con".
      subfolder += ".con";
      StreamWriter sw = new StreamWriter(subfolder);
      sw.WriteLine("#contact --- face index of two connecting nodes");
      sw.WriteLine("#+-1: X, +-2: Y, +-3: Z");
      // The '#' headers and the one-token count line are skipped by LoadContactFile. Each edge
      // then gets one line with its two face indices, in the graphEdges order that the loader
      // relies on.
      sw.WriteLine(modelGraph.graphEdges.Count);
      foreach (ModelGraphEdge e in modelGraph.graphEdges)
      {
        if (e.conntectingNodes.Count != 2)
        {
          MessageBox.Show("Wrong number of contacts components!");
          return;
        }
        sw.Write(e.faceIndex[0] + " " + e.faceIndex[1]);
        sw.WriteLine();
      }
      sw.Close();
      Program.OutputText("saved contact file to" + subfolder, true);
    }
    private int MapPostivieToNeg(int dir)
    {
      int intdir = -1;
      // Maps 1 to 1, 3 to -1, 6 to 2, 5 to -2, 4 to 3 and 2 to -3. Any other value returns -1, the
      // same result as input 3.
      switch (dir)
      {
        case 1: intdir = 1; break;
        case 3: intdir = -1; break;
        case 6: intdir = 2; break;
        case 5: intdir = -2; break;
        case 4: intdir = 3; break;
        case 2: intdir = -3; break;
      }
      return intdir;
    }

    //loading contact file
    public void LoadContactFile(string filename)
    {
      if (!File.Exists(filename)) return;
      StreamReader sr = new StreamReader(filename);
      char[] spliter = { '\t', ' ' };
      int count = 0;
      while (true)
      {
        string line = sr.ReadLine();
        if (line == null || line == "")
        {
          break;
        }
        if (line[0] == '#' || line[0] == '%')
        {
          continue;
        }
        string[] parts = line.Split(spliter);
        // Only lines with exactly two tokens are used. The pairs are assigned to graphEdges in
        // order, so line k fills edge k. Values are parsed as doubles and truncated.
        if (parts.Count() != 2)
        {
          continue;
        }
        int faceIndex1 = (int)double.Parse(parts[0]);
        int faceIndex2 = (int)double.Parse(parts[1]);
        ModelGraphEdge me = modelGraph.graphEdges[count++];
        me.faceIndex[0] = faceIndex1;
        me.faceIndex[1] = faceIndex2;
      }
      sr.Close();
      int idx = filename.LastIndexOf('\\');
      string str = filename.Substring(idx, filename.Length - idx);
      Program.OutputText("Load Contact File From " + str,true);
    }

    /// <summary >
    ///   mark edges whose first contact face lies on the Y axis as support edges
    /// </summary >
    public void ExtractSupport(ref ModelGraph mg)
    {
      foreach (ModelGraphEdge me in mg.graphEdges)
      {
        // Both +2 and -2 mark an edge as support. The second face index is not checked.
        if (Math.Abs(me.faceIndex[0]) == 2)
        {
          me.support = true;
        }
      }
    }

    /// <summary>
    /// shift bounding box centers of some nodes for visualization
    /// </summary>
    public void UpdateVisPositions(ModelGraph mg, int gIdx)
    {
      //for vis of models
      Vector3d downOne = new Vector3d(0,-0.1,0);
      // These offsets are added to the bounding box centres in place, so each call shifts the same
      // nodes again.
      Vector3d downTwo = new Vector3d(-0.1,0.22,0);
      //move tools to side
      Vector3d toolMove = new Vector3d(0.02,0,0);
      foreach (ModelGraphNode n in mg.graphNodes)
      {
        // Only model types 2 and 5 are shifted, and which nodes move is chosen by node type, node
        // index and the graph index gIdx. Node type 9 with gIdx 1 moves by downOne - 5 * toolMove
        // = (-0.1, -0.1, 0).
        if (mg.modelType == 2) {
          //move human down
          if (n.nodeType == 2) n.meshComponent.boundingBox.center.pos += downOne;
          else if (n.nodeType == 4 && gIdx == 1) n.meshComponent.boundingBox.center.pos += downTwo;
          else if (n.nodeType == 9) { if(gIdx == 1) n.meshComponent.boundingBox.center.pos += downOne- toolMove*5; else n.meshComponent.boundingBox.center.pos += downOne - toolMove * 2; }
          else if (n.nodeType == 10) n.meshComponent.boundingBox.center.pos += toolMove;
          //for monkey move monkey down
          if (gIdx == 2) 
                {
                  // For graph 2, node index 11 moves by -(5 * toolMove + 0.5 * downOne) = (-0.1,
                  // 0.05, 0), and node index 13 moves by the mirror offset (0.1, 0.05, 0).
                  if (n.nodeIdx == 11) n.meshComponent.boundingBox.center.pos -= (toolMove*5+downOne*0.5);
                  else if (n.nodeIdx == 13) n.meshComponent.boundingBox.center.pos += (toolMove*5-downOne*0.5);
                  if (n.nodeType == 6) n.meshComponent.boundingBox.center.pos -= (downOne/2);
                }
        }

        // The switch picks a pair of node indices for graph indices 0 to 3. For any other gIdx
        // both stay 0, so node index 0 gets the first-node shift.
        if (mg.modelType == 5) { 
        int idx1 = 0;
        int idx2 = 0;
        switch(gIdx)
        {
          case 0: idx1 = 2;idx2=4;break;
          case 1: idx1 = 3;idx2=6;break;
          case 2: idx1 = 1;idx2=2;break;
          case 3: idx1 = 2;idx2=4;break;
        }
        if (n.nodeIdx == idx1)
        {
          // For the first node of the pair, graph 3 moves it by -0.5 * downOne = (0, 0.05, 0). The
          // other graphs move it by -(5 * toolMove + 0.5 * downOne) = (-0.1, 0.05, 0).
          if (gIdx == 3) n.meshComponent.boundingBox.center.pos -= (downOne * 0.5);
          else n.meshComponent.boundingBox.center.pos -= toolMove * 5 + downOne*0.5;
        }
        else if (n.nodeIdx == idx2) 
              {
                    if (gIdx == 3) n.meshComponent.boundingBox.center.pos += (toolMove*5-downOne);
                    else n.meshComponent.boundingBox.center.pos += (toolMove*5-downOne*0.5);
              }
        // For graph 3, node indices 6 and 8 get extra shifts. These add to any pair shift above
        // when one of them is also in the selected pair.
        if(gIdx == 3) {
          if(n.nodeIdx == 6) n.meshComponent.boundingBox.center.pos -= downOne;
          else if (n.nodeIdx == 8) n.meshComponent.boundingBox.center.pos -= toolMove*5-downOne;
        }
        // For graph 1, nodes of type 5 move by -2 * downOne = (0, 0.2, 0).
        if(gIdx == 1 && n.nodeType == 5) n.meshComponent.boundingBox.center.pos -= downOne*2;
      }
      }
    }
  }
}
