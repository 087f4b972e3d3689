/*
 * Turns the mesh view's current scene and segmentation state into files on disk: screen captures
 * of display modes, merged OBJ meshes with per-face segment label files, a batch file that pairs
 * those outputs, and image montages built from captured PNGs. The capture methods set display
 * flags, call Refresh so the control repaints with them, call ScreenCapture, and then reset the
 * flags, so the order of these steps decides what each image shows. Both mesh writers follow one
 * scheme: gather the leaf nodes of each segment, concatenate their meshes with shifted face
 * indices, and write one label per face in the same order. The "_g" files take their labels from
 * SetSegmentationIndex and the "_i" files from clusterId, and GenerateBatFileforCurrentClass
 * refers to both by name. Helpers for cropping white margins, triangle containment and OpenGL
 * light, material and projection setup follow.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using Tao.OpenGl;
using Tao.Platform.Windows;


using System.Linq;

using Emgu.CV;
using Emgu.CV.Structure;
using Emgu.CV.CvEnum;
using MyGeometry;

namespace SmartArrangement
{
    public partial class MeshView : SimpleOpenGlControl
    {

        #region [ 对每个类别读入图结构以及进行图匹配的接口 ]///////////////////////////////////////

        #region [ 方法：CreateTmpDirectories 建立临时文件夹，用来存储生成的模板图片 ]/////////////////////////////////////
        /// <summary>
        /// Saves five PNGs of the current graph into a folder named after its model, one per
        /// display state: original components, cluster colours, the view with those flags off, the
        /// final arrangement, and the final arrangement with the model hidden. It ends with
        /// showModel set to true and showFinalArrangement set to false, whatever they were on
        /// entry.
        /// </summary>
        public void RecordResultSequence()  //通过截屏记录视频
        {
            if (currGraphs2Process == null)
                return;

            string pathbase = "D:\\Latex\\discoverArrangements\\paper\\experimental_figures\\results\\";
            pathbase += opt.ClassName.ToString();
            if (!System.IO.Directory.Exists(pathbase))
                System.IO.Directory.CreateDirectory(pathbase);
            pathbase += "\\";
            ComponentGraph graph = currentComponentGraph;
            this.Refresh();
            // Substring(0, Length - 4) drops the last four characters, so "bike1.obj" becomes
            // "bike1", which names both the folder and the image files. A name shorter than four
            // characters makes Substring throw ArgumentOutOfRangeException.
            string path = pathbase + graph.objfilename.Substring(0, graph.objfilename.Length - 4);
            if (!System.IO.Directory.Exists(path))
                System.IO.Directory.CreateDirectory(path);

            string imgpath1 =     path + "\\"
                                + opt.ClassName.ToString().ToLower()
                                + "_"
                                + graph.objfilename.Substring(0, graph.objfilename.Length - 4)
                                + "_1.png";
            showOriginalComponents = true;
            // Refresh repaints the control immediately, so the capture that follows sees the flag
            // that was just set and not the previous frame.
            this.Refresh();
                ScreenCapture(screenCapRect, imgpath1);
            showOriginalComponents = false;

            string imgpath2 = path + "\\"
                                + opt.ClassName.ToString().ToLower()
                                + "_"
                                + graph.objfilename.Substring(0, graph.objfilename.Length - 4)
                                + "_2.png";
            ShowClusterColor = true;
            this.Refresh();
                ScreenCapture(screenCapRect, imgpath2);
            ShowClusterColor = false;
            
            string imgpath3 = path + "\\"
                                + opt.ClassName.ToString().ToLower()
                                + "_"
                                + graph.objfilename.Substring(0, graph.objfilename.Length - 4)
                                + "_3.png";
            // No flag is set here, so image 3 shows the view with the two flags above turned back
            // off.
            this.Refresh();
                ScreenCapture(screenCapRect, imgpath3);
            string imgpath4 = path + "\\"
                                + opt.ClassName.ToString().ToLower()
                                + "_"
                                + graph.objfilename.Substring(0, graph.objfilename.Length - 4)
                                + "_4.png";
            showFinalArrangement = true;
            this.Refresh();
                ScreenCapture(screenCapRect, imgpath4);
            string imgpath5 = path + "\\"
                                + opt.ClassName.ToString().ToLower()
                                + "_"
                                + graph.objfilename.Substring(0, graph.objfilename.Length - 4)
                                + "_5.png";
            // Image 5 keeps showFinalArrangement on and also hides the model. Both flags are then
            // set back.
            showModel = false;
            this.Refresh();
                ScreenCapture(screenCapRect, imgpath5);
                showModel = true;
                showFinalArrangement = false;
            this.Refresh();
            Program.OutputText("capture done", true);
        }

        /// <summary>
        /// Captures one base image and then one image per part arrangement (pa_N.png) and per
        /// spatial part arrangement (spa_N.png), numbered from 1. Before each capture it sets
        /// currPA or currSPA and repaints.
        /// </summary>
        public void GeneratePASPASequence()  //生成SPA序列
        {
            if (currGraphs2Process == null)
                return;
            string pathbase = "D:\\Latex\\discoverArrangement\\paper\\experimental_figures\\video_figs\\";

            ComponentGraph graph = currentComponentGraph;
            this.Refresh();
            string path = pathbase + graph.objfilename.Substring(0, graph.objfilename.Length - 4);
            if (!System.IO.Directory.Exists(path))
                System.IO.Directory.CreateDirectory(path);

            path += "\\";
            string path0 = path + "1.png";
            this.Refresh();
            ScreenCapture(screenCapRect, path0);
            
            ShowPA = true;
            // GetAllSpatialPartArrangements runs on demand when allSPAs is still null. The loop
            // below then iterates allPAs.
            if (graph.allSPAs == null)
                graph.GetAllSpatialPartArrangements();
            this.Refresh();
            int index = 1;
            foreach (PA arr in graph.allPAs)
            {
                currPA = arr;
                this.Refresh();
                string path1 = path + "pa_" + (index++) + ".png";
                ScreenCapture(screenCapRect, path1);
            }
            // Clearing currPA and ShowPA before the SPA pass keeps the PA overlay out of the SPA
            // images.
            currPA = null;
            ShowPA = false;

            ShowSPA = true;
            if (graph.allSPAs == null)
                graph.GetAllSpatialPartArrangements();
            this.Refresh();
            index = 1;
            foreach (SPA arr in graph.allSPAs)
            {
                currSPA = arr;
                this.Refresh();
                string path1 = path + "spa_" + (index++) + ".png";
                ScreenCapture(screenCapRect, path1);
            }

            ShowSPA = false;
            currSPA = null;
            this.Refresh();
            Program.OutputText("capture done", true);
        }

        /// <summary>
        /// Saves one original-component capture for every graph in currGraphs2Process, each named
        /// after its model file, directly in the segmentations folder.
        /// </summary>
        public void GenerateSegmentationSequence()  //生成分割结果序列
        {
            if (currGraphs2Process == null)
                return;
            string pathbase = "D:\\Latex\\discoverArrangement\\paper\\experimental_figures\\segmentations\\";

            foreach (ComponentGraph graph in currGraphs2Process)
            {
                // Assigning currentComponentGraph changes what the view draws, so after the loop
                // the last graph in the list remains current.
                currentComponentGraph = graph;

                this.Refresh();
                string path = pathbase + graph.objfilename.Substring(0, graph.objfilename.Length - 4);
                string imgpath = path + ".png";

                showOriginalComponents = true;
                this.Refresh();
                ScreenCapture(screenCapRect, imgpath);
                showOriginalComponents = false;
            }
            Program.OutputText("capture done", true);
        }

        /// <summary>
        /// Writes the current graph as one merged OBJ plus a .seg file with one segment label per
        /// face. The labels are the segmentIndex values assigned through SetSegmentationIndex.
        /// </summary>
        public void SaveCurrentMeshWithSegmentation()  //保存rein_normal.obj形式的分割后模型以及*.seg分割定义文件
        {

            if (currentComponentGraph == null)
            {
                Program.OutputText("cannot save segmentation info.", true);
                return;
            }

            //drawing all components within the segments
            int segmentCount = -1;

            // Labels are 1-based, so the maximum segmentIndex is the number of segments. With no
            // nodes the value stays -1 and nothing is written. If every node has index 0, the
            // arrays below are empty and empty files are written.
            foreach (ComponentGraphNode node in currentComponentGraph.nodes)
            {
                if (segmentCount < node.segmentIndex)
                {
                    segmentCount = node.segmentIndex;
                }
            }

            if (segmentCount < 0)
            {
                Program.OutputText("not segmentation info.", true);
                return;
            }

            List<ComponentGraphNode>[] segments = new List<ComponentGraphNode>[segmentCount];
            for (int i = 0; i < segmentCount; i++)
            {
                segments[i] = new List<ComponentGraphNode>();
            }

            foreach (ComponentGraphNode node in currentComponentGraph.nodes)
            {
                // Index 0 means unassigned and is skipped, and label k goes to slot k-1. The
                // meshes are read from the leaves returned by GetLeafNodes, not from the node
                // itself.
                if (node.segmentIndex > 0)
                {
                    segments[node.segmentIndex - 1].AddRange(node.GetLeafNodes());
                }
            }

            List<Mesh> mList = new List<Mesh>();
            List<int> segMark = new List<int>();
            int segcount = 1;
            // mList and segMark are filled in the same segment order, so the i-th face of the
            // merged mesh and the i-th line of the .seg file belong together. segcount advances
            // even for an empty segment, so the label written always equals that segment's
            // segmentIndex.
            foreach (List<ComponentGraphNode> seg in segments)
            {
                int fcount = 0;
                foreach (ComponentGraphNode node in seg)
                {
                    Mesh m = node.cuboidMeshComponent.mesh;
                    mList.Add(m);
                    fcount += m.FaceCount;
                }


                for (int i = 0; i < fcount; i++)
                {
                    segMark.Add(segcount);
                }
                segcount++;
            }

            // Vertex positions are concatenated as one flat list, while face indices are shifted
            // by the vertex count of all earlier meshes. For example, if the first mesh has 8
            // vertices, index 0 of the second mesh becomes 8.
            List<double> vp = new List<double>();
            foreach (Mesh m in mList)
            {
                vp.AddRange(m.VertexPos);
            }
            List<int> fi = new List<int>();
            int lasti = 0;
            foreach (Mesh m in mList)
            {
                foreach (int a in m.FaceIndex)
                {
                    fi.Add(a + lasti);
                }
                lasti += m.VertexCount;
            }

            // The base name is the text between the last backslash and the last dot of meshfile.
            // For example, "C:\m\bike1.obj" gives "bike1", and the outputs become
            // .\res\<ClassName>\bike1_g.obj and bike1_g.seg.
            string fn = currentComponentGraph.meshfile;
            int nb = fn.LastIndexOf('\\') + 1;
            int ne = fn.LastIndexOf('.');
            string filename0 = fn.Substring(nb, ne - nb);
            string resdir = ".\\res\\" + opt.ClassName;
            if (!System.IO.Directory.Exists(resdir))
                System.IO.Directory.CreateDirectory(resdir);
            filename0 = resdir + "\\" + filename0;

            string filename = filename0 + "_g.obj";
            Mesh m0 = new Mesh(vp, fi);

            System.IO.StreamWriter sw = new System.IO.StreamWriter(filename);
            m0.Write(sw);
            sw.Close();
            Program.OutputText("saved to mesh file " + filename, true);

            string segfn = filename0 + "_g.seg";
            sw = new System.IO.StreamWriter(segfn);
            foreach (int se in segMark)
                sw.WriteLine(se);
            sw.Close();



            Program.OutputText("saved to seg file " + segfn, true);
            // Resetting currSegmentIndex makes the next SetSegmentationIndex() call start
            // labelling at 1 again.
            currSegmentIndex = 1;
        }

        /// <summary>
        /// Gives every selected node the next free segment label and the colour at that index in
        /// colorMall. It then advances the counter and empties the selection, so each call creates
        /// one new segment. Labels must stay within colorMall's size.
        /// </summary>
        public void SetSegmentationIndex()  //设置分割索引，依据鼠标根本框选的块
        {
            foreach (ComponentGraphNode node in selectedPANodes)
            {
                node.segmentIndex = currSegmentIndex;
                node.color = colorMall[currSegmentIndex];
            }
            currSegmentIndex++;

            selectedPANodes.Clear();
        }
        /// <summary>
        /// Assigns an explicit label and colour to the selection without touching currSegmentIndex,
        /// so nodes can be moved into an existing segment.
        /// </summary>
        public void SetSegmentationIndex(int index)
        {
            foreach (ComponentGraphNode node in selectedPANodes)
            {
                node.segmentIndex = index;
                node.color = colorMall[index];
            }

            selectedPANodes.Clear();
        }



        /// <summary>
        /// Runs the same merge-and-label export as SaveCurrentMeshWithSegmentation, but for every
        /// graph in currGraphs2Process. Labels come from clusterId and the files get the "_i"
        /// suffix.
        /// </summary>
        public void SaveCurrentArrangement2MeshAndSegmentation()
        {
            if (currGraphs2Process == null)
                return;
            foreach (ComponentGraph graph in currGraphs2Process)
            {
                //drawing all components within the segments
                int segmentCount = -1;

                // clusterId is 0-based, and -1 means unclustered. A graph whose maximum stays
                // below 0 returns from the whole method, so graphs after it in the list are not
                // written.
                foreach (ComponentGraphNode node in graph.original_nodes)
                {
                    if (segmentCount < node.clusterId)
                    {
                        segmentCount = node.clusterId;
                    }
                }

                if (segmentCount < 0)
                {
                    Program.OutputText("no segmentation info. for " + graph.meshfile, true);
                    return;
                }

                // Slot k holds cluster k, and the label written for it is k+1, so these .seg
                // labels are 1-based like the _g files.
                List<ComponentGraphNode>[] segments = new List<ComponentGraphNode>[segmentCount + 1];
                for (int i = 0; i < segmentCount + 1; i++)
                {
                    segments[i] = new List<ComponentGraphNode>();
                }

                foreach (ComponentGraphNode node in graph.nodes)
                {
                    if (node.clusterId > -1)
                    {
                        segments[node.clusterId].AddRange(node.GetLeafNodes());
                    }
                }


                List<Mesh> mList = new List<Mesh>();
                List<int> segMark = new List<int>();
                int segcount = 1;
                foreach (List<ComponentGraphNode> seg in segments)
                {
                    int fcount = 0;
                    foreach (ComponentGraphNode node in seg)
                    {
                        Mesh m = node.cuboidMeshComponent.mesh;
                        mList.Add(m);
                        fcount += m.FaceCount;
                    }


                    for (int i = 0; i < fcount; i++)
                    {
                        segMark.Add(segcount);
                    }
                    segcount++;
                }

                List<double> vp = new List<double>();
                foreach (Mesh m in mList)
                {
                    vp.AddRange(m.VertexPos);
                }
                List<int> fi = new List<int>();
                int lasti = 0;
                foreach (Mesh m in mList)
                {
                    foreach (int a in m.FaceIndex)
                    {
                        fi.Add(a + lasti);
                    }
                    lasti += m.VertexCount;
                }

                string fn = graph.meshfile;
                int nb = fn.LastIndexOf('\\') + 1;
                int ne = fn.LastIndexOf('.');
                string filename0 = fn.Substring(nb, ne - nb);
                string resdir = ".\\res\\" + opt.ClassName;
                if (!System.IO.Directory.Exists(resdir))
                    System.IO.Directory.CreateDirectory(resdir);
                filename0 = resdir + "\\" + filename0;

                string filename = filename0 + "_i.obj";
                Mesh m0 = new Mesh(vp, fi);

                System.IO.StreamWriter sw = new System.IO.StreamWriter(filename);
                m0.Write(sw);
                sw.Close();
                Program.OutputText("saved to mesh file " + filename, true);

                string segfn = filename0 + "_i.seg";
                sw = new System.IO.StreamWriter(segfn);
                foreach (int se in segMark)
                    sw.WriteLine(se);
                sw.Close();



                Program.OutputText("saved to seg file " + segfn, true);
            }
        }

        /// <summary>
        /// Writes one arrangement_eval command per graph of the current class into
        /// .\res\&lt;ClassName&gt;\&lt;classname&gt;.bat. Each command names the _g and _i mesh and
        /// label pairs plus &lt;ClassName&gt;.txt. Graphs are matched by comparing classname with
        /// the lower-cased class name.
        /// </summary>
        public void GenerateBatFileforCurrentClass()
        {
            List<ComponentGraph> graphs2batch = new List<ComponentGraph>();

            string targetsubstr = opt.ClassName.ToString().ToLower();

            foreach (ComponentGraph graph in spatialgraphs)
            {
                if (graph.classname == targetsubstr)
                {
                    graphs2batch.Add(graph);
                }
            }

            List<ComponentGraph> batchtestlist = new List<ComponentGraph>();

            //for latex pages generation
            if (opt.ClassName == ClassName.BIKE)
            {
                // For BIKE, only the matching graphs at positions 0, 6, 8 and 10 are listed, so at
                // least 11 matching graphs must exist.
                batchtestlist.Add(graphs2batch[0]);
                batchtestlist.Add(graphs2batch[6]);
                batchtestlist.Add(graphs2batch[8]);
                batchtestlist.Add(graphs2batch[10]);

                graphs2batch = batchtestlist;
            }
            // StreamWriter does not create folders, so .\res\<ClassName> must already exist; the
            // two save methods create it.
            string batfilename = ".\\res\\" + opt.ClassName + "\\" + opt.ClassName.ToString().ToLower() + ".bat";

            System.IO.StreamWriter sw = new System.IO.StreamWriter(batfilename);
            string meshfilesubname;
            foreach (ComponentGraph graph in graphs2batch)
            {
                // Cuts objfilename at its last dot. The bat file uses bare file names, so the
                // command resolves them relative to its working directory.
                meshfilesubname = graph.objfilename; meshfilesubname = meshfilesubname.Substring(0, meshfilesubname.LastIndexOf('.'));

                sw.WriteLine("arrangement_eval " +
                            meshfilesubname + "_g.obj " +
                            meshfilesubname + "_g.seg " +
                            meshfilesubname + "_i.obj " +
                            meshfilesubname + "_i.seg " +
                            opt.ClassName + ".txt");
            }
            sw.Close();

            Program.OutputText("saved to file " + batfilename, true);

        }

        #endregion ////////////////////////////////////////////////////////////////


        /// <summary>
        /// Prefixes every file two folder levels below path1 with both folder names, so
        /// results\bike1\3\a.png becomes results\bike1\3\bike1_3_a.png. Running it again adds the
        /// prefix a second time.
        /// </summary>
        public void RenameImages()
        {
            string path1 = "D:\\Latex\\discoverArrangement\\paper\\figures\\results\\";
            string[] dirs1 = System.IO.Directory.GetDirectories(path1);

            foreach (string dir1 in dirs1)
            {
                int ni1 = dir1.LastIndexOf('\\');
                string dirname = dir1.Substring(ni1 + 1, dir1.Length - ni1 - 1);

                string[] dirs2 = System.IO.Directory.GetDirectories(dir1);

                foreach (string dir2 in dirs2)
                {
                    int ni2 = dir2.LastIndexOf('\\');
                    string dirname2 = dir2.Substring(ni2 + 1, dir2.Length - ni2 - 1);

                    string[] filenames = System.IO.Directory.GetFiles(dir2);

                    for (int i = 0; i < filenames.Length; i++)
                    {
                        string fn = filenames[i];
                        int nin = fn.LastIndexOf('\\');
                        string filename = fn.Substring(nin + 1, fn.Length - nin - 1);
                        string newfilename = dir2 + "\\" + dirname + "_" + dirname2 + "_" + filename;

                        System.IO.File.Move(fn, newfilename);
                    }
                }
            }
        }
        /// <summary>
        /// For each model folder under pathbase, recreates empty subfolders 1 to 5 and fills them
        /// by position. The i-th file of every other subfolder is copied into folder i+1, prefixed
        /// with that subfolder's name, so folder k collects the k-th image of each set.
        /// </summary>
        public void CreateTmpDirectories()
        {
            Program.OutputText("creating temp directories ...", true);

            string pathbase = "D:\\Latex\\discoverArrangement\\paper\\experimental_figures\\results\\";


            string[] dirs1 = System.IO.Directory.GetDirectories(pathbase);

            foreach (string dir1 in dirs1)
            {
                // .\\bike1
                string[] dirs2 = System.IO.Directory.GetDirectories(dir1);  //10 matches,1,2,3,4,5,...9
                string[] currdirs = new string[5]; // .\\bike1\\1,.\\bike1\\2,.\\bike1\\3,...

                //create directory: 1-5
                int ni1 = dir1.LastIndexOf('\\');
                string dirname = dir1.Substring(ni1 + 1, dir1.Length - ni1 - 1);

                List<string> olddirs = new List<string>();
                olddirs.AddRange(dirs2);

                for (int i = 0; i < 5; i++)
                {
                    currdirs[i] = dir1 + "\\" + (i + 1);
                    // Existing numbered folders are deleted and removed from olddirs, so their
                    // earlier contents are not copied back in as a source.
                    if (System.IO.Directory.Exists(currdirs[i]))
                    {
                        System.IO.Directory.Delete(currdirs[i], true);
                        olddirs.Remove(currdirs[i]);
                    }
                    System.IO.Directory.CreateDirectory(currdirs[i]);
                }

                dirs2 = olddirs.ToArray();


                foreach (string dir2 in dirs2)
                {
                    //find the right filename
                    int ni2 = dir2.LastIndexOf('\\');
                    string dirname2 = dir2.Substring(ni2 + 1, dir2.Length - ni2 - 1);

                    string[] filenames = System.IO.Directory.GetFiles(dir2);

                    for (int i = 0; i < filenames.Length; i++)
                    {
                        string fn = filenames[i];
                        int nin = fn.LastIndexOf('\\');
                        string filename = fn.Substring(nin + 1, fn.Length - nin - 1);
                        // Files are placed by the order GetFiles returns them. Because currdirs
                        // has five slots, each source folder must hold at most five files.
                        string newfilename = currdirs[i] + "\\" + dirname2 + "_" + filename;

                        // Passing true lets Copy overwrite a file already at the target path.
                        System.IO.File.Copy(filenames[i], newfilename, true);

                    }
                }
            }
            Program.OutputText("done",true);
        }
        /// <summary>
        /// Rebuilds the numbered folders and then, for each model folder, montages the images of
        /// each non-empty folder 1 to 5 into one 1024x768 PNG. Each montage is saved next to those
        /// folders as &lt;model&gt;_&lt;n&gt;.png.
        /// </summary>
        public void GenerateImageThumbsForVideo()
        {

            CreateTmpDirectories();


            Program.OutputText("generating images montages ...", true);

            string pathbase = "D:\\Latex\\discoverArrangement\\paper\\experimental_figures\\results\\";


            string[] dirs1 = System.IO.Directory.GetDirectories(pathbase);

            foreach (string dir1 in dirs1)
            {
                // .\\results\\bike1
                string[] dirs2 = new string[5]; // .\\results\\bike1\\1,.\\results\\bike1\\2,.\\results\\bike1\\3,...

                //create directory: 1-5
                int ni1 = dir1.LastIndexOf('\\');
                string dirname = dir1.Substring(ni1 + 1, dir1.Length - ni1 - 1);

                for (int i = 0; i < 5; i++)
                {
                    dirs2[i] = dir1 + "\\" + (i + 1);
                }

                int segcount = 0;
                foreach (string dir2 in dirs2)
                {
                    List<Image<Bgr, byte>> imgsInDir = new List<Image<Bgr,byte>>();
                    string[] filenames = System.IO.Directory.GetFiles(dir2);//.\\results\\bike1\\1 , fast match

                    foreach (string fn in filenames)
                    {
                        Image<Bgr, byte> img1 = new Image<Bgr,byte>(fn);
                        imgsInDir.Add(img1);
                    }

                    // Skipping empty folders keeps MakeBigImage from receiving an empty list. n
                    // counts only saved montages, so if only folders 1 and 3 hold images, the
                    // files are _0 and _1.
                    if (imgsInDir.Count < 1)
                        continue;

                    Image<Bgr, byte> img = MakeBigImage(imgsInDir);
                    string newimgfile = dir1 + "\\" + dirname + "_" + segcount + ".png";
                    img.Save(newimgfile);
                    Program.OutputText("saved file to " + newimgfile, true);
                    segcount++;
                }
            }

            Program.OutputText("done", true);
        }

        /// <summary>
        /// Lays the images row by row on a white 1024x768 canvas in a near-square grid, each scaled
        /// uniformly to fit its cell. For example, 5 images give sideline = round(sqrt 5) = 2;
        /// since 4 &lt; 5, lineit = 5/2+1 = 3. The cells are then 341x384, with lines =
        /// round(1024/341) = 3 per row and coloums = 2 rows.
        /// </summary>
        private Image<Bgr,byte> MakeBigImage(List<Image<Bgr,byte>> images)
        {
            double w = 1024.0;
            double h = 768.0;

            int count = images.Count;
            int sideline = (int)Math.Round(Math.Sqrt(count));
            // lineit is the number of cells per row and sideline the number of rows. With 3
            // images, sideline is 2 and 4 >= 3 keeps a 2x2 grid.
            int lineit = (sideline * sideline >= count ? sideline : count / sideline + 1);	

            int wper = (int)(w / lineit);
            int hper = (int)(h / sideline);

            Image<Bgr, byte> bigimage = new Image<Bgr, byte>((int)w, (int)h);
            bigimage.SetValue(new Bgr(Color.White));
            // percent = 1 makes moffx and moffy zero and leaves the scale unchanged. A smaller
            // value would shrink each image and shift it inside its cell.
            double percent = 1;
            int moffx = (int)((1.0 - percent) * wper);
            int moffy = (int)((1.0 - percent) * hper);

            int lines = (int)Math.Round(w / wper);
            int coloums = (int)Math.Round(h / hper);

            for (int ci = 0; ci < coloums; ci++)
            {
                int offy = ci * hper;
                for (int li = 0; li < lines; li++)
                {
                    int offx = li * wper;

                    int imgind = ci * lines + li;
                    if(imgind >= images.Count)
                        break;

                    Image<Bgr, byte> img = images[imgind];
                    // Taking the smaller of the two ratios keeps the aspect ratio. For example, a
                    // 1600x1200 image in a 341x384 cell gets s = 341/1600 ≈ 0.213 and is drawn at
                    // 341x255, anchored at the cell's top-left.
                    double sx = (double)wper / img.Width;
                    double sy = (double)hper / img.Height;
                    double s = sx > sy ? sy : sx;

                    s *= percent;

                    int nw = (int)(img.Width * s);
                    int nh = (int)(img.Height * s);

                    int ny = offy + moffy;
                    int nx = offx + moffx;
                    // With the ROI set, cvResize scales img to exactly the ROI size and writes
                    // only inside it. The ROI is reset before the next cell is placed.
                    CvInvoke.cvSetImageROI(bigimage, new Rectangle(nx, ny, nw, nh));
                    CvInvoke.cvResize(img, bigimage, INTER.CV_INTER_CUBIC);
                    CvInvoke.cvResetImageROI(bigimage);
                }
            }
            return bigimage;
        }
        /// <summary>
        /// Crops white borders by searching each half of the image for the outermost column or row
        /// that contains a non-white pixel.
        /// </summary>
        private Image<Bgr, byte> CropImage(Image<Bgr, byte> image)
        {
            int xl = FindLeftMargin(image, 0, image.Width / 2);
            int xh = FindRightMargin(image, image.Width / 2, image.Width);
            int yl = FindTopMargin(image, 0, image.Height / 2);
            int yh = FindBottomMargin(image, image.Height / 2, image.Height);

            // Math.Abs keeps the rectangle's width and height non-negative even if the two found
            // edges cross.
            return image.GetSubRect(new Rectangle(xl, yl, Math.Abs(xh - xl), Math.Abs(yh - yl)));
        }

        /// <summary>
        /// Binary search over columns s..t. If column m has any pixel that is not pure white
        /// (255,255,255), the left edge is at or before m; otherwise it lies after m. The indexer
        /// is img[row, column], and the search assumes content runs without gaps from the edge
        /// towards the centre.
        /// </summary>
        private int FindLeftMargin(Image<Bgr, byte> img, int s, int t)
        {
            if (s >= t)
                return s;

            int height = img.Height;

            int m = (s + t) / 2;

            bool isLeft = false;
            for(int i = 0;i < height;i++)
            {
                Bgr pixel = img[i,m];
                if(pixel.Blue != 255 || pixel.Green != 255 || pixel.Red != 255)
                {
                    isLeft = true;
                    break;
                }
            }

            if(isLeft)
            {
                return FindLeftMargin(img, s, m - 1);
            }
            else
                return FindLeftMargin(img, m + 1, t);
        }
        /// <summary>
        /// Mirror of FindLeftMargin: a non-white column at m moves the search right and a white one
        /// moves it left, closing in on the last content column of the right half.
        /// </summary>
        private int FindRightMargin(Image<Bgr, byte> img, int s, int t)
        {
            if (s >= t)
                return s;

            int height = img.Height;

            int m = (s + t) / 2;

            bool isLeft = false;
            for(int i = 0;i < height;i++)
            {
                Bgr pixel = img[i,m];
                if(pixel.Blue != 255 || pixel.Green != 255 || pixel.Red != 255)
                {
                    isLeft = true;
                    break;
                }
            }

            if(isLeft)
            {
                return FindRightMargin(img, m + 1, t);
            }
            else
                return FindRightMargin(img, s, m - 1);
        }
        /// <summary>
        /// The same search over rows in the top half, where img[m, i] reads row m.
        /// </summary>
        private int FindTopMargin(Image<Bgr,byte> img, int s, int t)
        {
            if (s >= t)
                return s;

            int width = img.Width;

            int m = (s + t) / 2;

            bool isTop = false;
            for (int i = 0; i < width; i++)
            {
                Bgr pixel = img[m,i];
                if (pixel.Blue != 255 || pixel.Green != 255 || pixel.Red != 255)
                {
                    isTop = true;
                    break;
                }
            }

            if (isTop)
            {
                return FindTopMargin(img, s, m - 1);
            }
            else
                return FindTopMargin(img, m + 1, t);
        }
        /// <summary>
        /// Mirror of FindTopMargin for the bottom half: a non-white row moves the search down.
        /// </summary>
        private int FindBottomMargin(Image<Bgr, byte> img, int s, int t)
        {
            if (s >= t)
                return s;

            int width = img.Width;

            int m = (s + t) / 2;

            bool isBottom = false;
            for (int i = 0; i < width; i++)
            {
                Bgr pixel = img[m,i];
                if (pixel.Blue != 255 || pixel.Green != 255 || pixel.Red != 255)
                {
                    isBottom = true;
                    break;
                }
            }

            if (isBottom)
            {
                return FindBottomMargin(img, m + 1, t);
            }
            else
                return FindBottomMargin(img, s, m - 1);
        }



        #endregion ////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Writes the arrangement at gindex in finalConsistentArrangements to
        /// .\res\&lt;ClassName&gt;.txt, the same file name the batch commands pass. The first line
        /// is the node count, then one line per node with every bounding-box corner as x y z
        /// followed by the node colour's R G B.
        /// </summary>
        void SaveCurrentArrangementBoxes()
        {
            if (finalConsistentArrangements == null)
                return;

            string filename = ".\\res\\" + opt.ClassName + ".txt";

            System.IO.StreamWriter sw = new System.IO.StreamWriter(filename);
            
            PA pa = finalConsistentArrangements[gindex];

                sw.WriteLine(pa.nodes.Count());
                foreach(ComponentGraphNode n in pa.nodes)
                {
                    foreach (Point3 p in n.boundingBox.points3)
                    {
                        sw.Write(p.pos.x + " " + p.pos.y + " " + p.pos.z + " ");
                    }

                    sw.Write(n.color.R
                        + " " + n.color.G
                        + " " + n.color.B + "\n");
                    
                }
            sw.Close();
            Program.OutputText("saved file to " + filename, true);
            
        }



        /// <summary>
        /// Same-side test: p is inside when, for each edge, it lies on the same side as the vertex
        /// opposite that edge.
        /// </summary>
        bool PointInTriangle(Vector2d p, Vector2d a, Vector2d b, Vector2d c)
        {
            if (SameSide(p, a, b, c) && SameSide(p, b, a, c) && SameSide(p, c, a, b))
                return true;
            else
                return false;
        }

        bool SameSide(Vector2d p1, Vector2d p2, Vector2d a, Vector2d b)
        {
            Vector3d a0 = new Vector3d(a);
            Vector3d b0 = new Vector3d(b);
            Vector3d p10 = new Vector3d(p1);
            Vector3d p20 = new Vector3d(p2);

            // Both cross products use the edge direction b-a. A non-negative dot product means the
            // same side, and zero counts, so a point on an edge's line is treated as inside.
            Vector3d cp1 = (b0 - a0).Cross((p10 - a0));
            Vector3d cp2 = (b0 - a0).Cross((p20 - a0));

            if (cp1.Dot(cp2) >= 0)
                return true;
            else
                return false;
        }

        #region [ OpenGL 相关方法 ]

        /// <summary>
        /// Sets fixed GL state: dithering off, depth test, point and line smoothing, the default
        /// material and lights, fog parameters and a 0..1 orthographic projection.
        /// </summary>
        private void InitOpenGL()
        {
            Gl.glClearColor(1f,1f, 1f, 0f);  //背景颜色

            Gl.glDisable(Gl.GL_DITHER);  //抖动开关
            Gl.glEnable(Gl.GL_DEPTH_TEST);  //深度测试开关
            Gl.glEnable(Gl.GL_POINT_SMOOTH);  //点平滑开关

            Gl.glEnable(Gl.GL_LINE_SMOOTH);


            SetDefaultMaterial();  //设置缺省的材料属性为黄铜材料
            Gl.glLoadIdentity();  //重置当前指定的矩阵为单位矩阵，如下看到的绘图的效果，简单的opengL程序几乎都是这句话打头

            SetDefaultLight();

            float[] fogAmbe = { 0.3f, 0.3f, 0.4f, 1.0f };
            // Only fog parameters are set here; this method does not enable GL_FOG. In linear mode
            // the density value is unused, and fog runs from 5 to 25.
            Gl.glFogi(Gl.GL_FOG_MODE, Gl.GL_LINEAR);
            Gl.glFogfv(Gl.GL_FOG_COLOR, fogAmbe);
            Gl.glFogf(Gl.GL_FOG_DENSITY, 0.35f);
            Gl.glHint(Gl.GL_FOG_HINT, Gl.GL_DONT_CARE);
            Gl.glFogf(Gl.GL_FOG_START, 5f);
            Gl.glFogf(Gl.GL_FOG_END, 25f);

            // This call replaces the white clear colour set at the top, so the clear colour after
            // this method is black.
            Gl.glClearColor(0.0f, 0.0f, 0.0f, 0.0f);

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            Gl.glOrtho(0f, 1f, 0f, 1f, -1f, 1f);  //设置及使用正交投影的方式
        }

        /// <summary>
        /// Sets up three lights. w = 0 in each position makes them directional, and GL_POSITION is
        /// transformed by the modelview matrix current at the time of the call.
        /// </summary>
        void SetDefaultLight()
        {
            //光源位置  
            float[] lightPos1 /*1*/ = new float[] { 0.1f, 0.1f, -0.02f, 0f };
            float[] lightPos2 /*2*/ = new float[] { -0.1f, 0.1f, -0.02f, 0f }; 
            float[] lightPos3 /*3*/ = new float[] { 0.0f, 0.0f, 0.1f, 0f }; 

            // Diffuse Light Values 漫射光
            float[] lightDiffuse0 = new float[] { 0.7f, 0.7f, 0.8f, 1f };
            float[] lightDiffuse1 = new float[] { 0.8f, 0.7f, 0.7f, 1f };

            // Despite its name, this array is the diffuse and specular colour of light 2: white at
            // full strength.
            float[] lightAmbient = new float[] { 1.0f, 1.0f, 1.0f, 1.0f };
               
            {  //设置第0号光源
                Gl.glEnable(Gl.GL_LIGHT0);
                Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_POSITION, lightPos1);

                Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_DIFFUSE, lightDiffuse0);  //漫射光
                Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_SPECULAR, lightDiffuse0);   //设置镜面光
                
            }

            {  //设置第1号光源
                Gl.glEnable(Gl.GL_LIGHT1);
                Gl.glLightfv(Gl.GL_LIGHT1, Gl.GL_POSITION, lightPos2);

                Gl.glLightfv(Gl.GL_LIGHT1, Gl.GL_DIFFUSE, lightDiffuse1);  //漫射光
                Gl.glLightfv(Gl.GL_LIGHT1, Gl.GL_SPECULAR, lightDiffuse1);   //设置镜面光
            }

            {  //设置第二号光源
                Gl.glEnable(Gl.GL_LIGHT2);
                Gl.glLightfv(Gl.GL_LIGHT2, Gl.GL_POSITION, lightPos3);

                Gl.glLightfv(Gl.GL_LIGHT2, Gl.GL_DIFFUSE, lightAmbient);  //漫射光
                Gl.glLightfv(Gl.GL_LIGHT2, Gl.GL_SPECULAR, lightAmbient);   //设置镜面光
            }
        }
        /// <summary>
        /// The shininess of 120 lies inside OpenGL's allowed range of 0 to 128.
        /// </summary>
        void SetDefaultMaterial()
        {
            float[] ambient = { 0.1f, 0.1f, 0.1f, 1f };  //环境色为亮灰色
            float[] diffuse = { 0.7f, 0.7f, 0.5f, 1.0f };  //漫射色为黄色
            float[] specular = { 1f, 1f, 1f, 1f }; //镜面反射颜色为白色
            float[] shininess = { 120 }; //镜面指数为120
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_AMBIENT, ambient);  //设置材料正反面的环境色
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_DIFFUSE, diffuse);  //设置材料正反面的漫射色
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_SPECULAR, specular);  //设置材料正反面的镜面反射颜色
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_SHININESS, shininess);  //设置材料正反面的镜面指数
        }

        /// <summary>
        /// Builds an orthographic projection in which the shorter side spans one unit and the
        /// longer side scales with the aspect ratio. For example, an 800x600 control gives x in
        /// -0.667..0.667 and y in -0.5..0.5, so shapes are not stretched.
        /// </summary>
        void InitMatrix_Ortho()  //OpenGL初始化
        {
            Size Clientrect = Size;  //获取OpenGL控件大小
            double width = (double)(Clientrect.Width);
            double height = (double)(Clientrect.Height);

            // must called at Form.InitializeComponent()
            Gl.glViewport(0, 0, Clientrect.Width, Clientrect.Height);  //设置当前OpenGL视口的大小
            Gl.glMatrixMode(Gl.GL_PROJECTION);  //设置当前矩阵为投影矩阵
            Gl.glLoadIdentity();  //使用正交投影的模式 
            if (width > height)
            {
                double ratio = width / height;
                ratio /= 2;
                Gl.glOrtho(-ratio, ratio, -0.5f, 0.5f, -100f, 100f);
            }
            else
            {
                double ratio = height / width;
                ratio /= 2;
                Gl.glOrtho(-0.5f, 0.5f, -ratio, ratio, -100, 100);
            }


            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();  //恢复缺省的坐标系
        }


        //初始化投影矩阵为透视投影、并设置观察视点位置
        void InitMatrix()//初始化矩阵均在以下方法中
        {
            // Chooses between the orthographic setup and a 60-degree perspective with near 0.01
            // and far 100, with the camera at (0,0,1) looking at the origin and y up.
            if (useGLOrthoProjection)
            {
                InitMatrix_Ortho();
            }
            else
            {
                double width = (double)(Size.Width);  //得到OpenGL控件的宽度和高度
                double height = (double)(Size.Height);

                //设置当前OpenGL视口的大小
                Gl.glViewport(0, 0, Size.Width, Size.Height);
                // must called at Form.InitializeComponent()
                Gl.glMatrixMode(Gl.GL_PROJECTION);  //设置当前矩阵为投影矩阵
                Gl.glLoadIdentity();  //单位矩阵
                //设置OpenGL空间的观察视景体
                Glu.gluPerspective(60d, width / height, 0.01, 100);
                Gl.glMatrixMode(Gl.GL_MODELVIEW);  //设置当前矩阵为视口矩阵
                Gl.glLoadIdentity();  //单位矩阵
                // gluLookAt sets the viewer's location, and the view volume position and orientation.
                Glu.gluLookAt(
                    0.0d, 0.0d, 1.0d,	//OpenGL空间观察者的位置
                    0.0d, 0.0d, 0.0d,	//视景体方向向量
                    0.0d, 1.0d, 0.0d);  //视景体方向矩阵
            }
        }
        #endregion 
    }
}
