using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SmartArrangement.Tests
{
    /// <summary>
    /// The program as Program.Main starts it: FormMain, from the output folder that holds data\.
    /// One window serves every test of the collection.
    /// </summary>
    public class ProgramFixture : IDisposable
    {
        public FormMain Form;
        public MeshView View;

        public ProgramFixture()
        {
            // A fresh copy of the output folder's database, so that saving jobs start alike each run.
            string work = Path.Combine(Path.GetTempPath(), "SmartArrangement.Tests." + Guid.NewGuid().ToString("N"));
            CopyFolder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"), Path.Combine(work, "data"));
            Directory.SetCurrentDirectory(work);
            // test.runsettings gives the tests a home of their own, where Mono's file dialog keeps its
            // last folder (.mono); a last folder since deleted would stall the dialog, so each run starts without.
            string home = Environment.GetEnvironmentVariable("HOME");
            if (Path.GetFileName(home) == "SmartArrangement.Tests.home" && Directory.Exists(Path.Combine(home, ".mono")))
                Directory.Delete(Path.Combine(home, ".mono"), true);
            Form = new FormMain();
            typeof(Program).GetField("formMain", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Form);
            View = (MeshView)Get(Form, "meshView");
            Form.Show();
            Application.DoEvents();
        }

        static readonly string[] AnalysisState = { "spatialgraphs", "graphlookupmap", "graphnodelookupmap", "currgraph",
            "meshComponents", "metaComponents", "meshRecord", "currentComponentGraph", "currGraphs2Process", "opt",
            "paIndex", "spaIndex", "currPA", "currSPA", "M1", "M1Similarity", "M2", "M3", "matSPACorrespndence", "visgraph",
            "currSelectedVisNode", "numFinalColors", "finalConsistentArrangements", "finalPAs", "meanConsistentArrangement",
            "embeddingRects", "embeddingRectGrays" };

        /// <summary>
        /// Runs job after Get Graphs (class CHAIR) on a fresh load of the database, as the view loads it (the analysis
        /// changes the graphs in place), then puts the database and the view back as they were.
        /// </summary>
        public void AfterGetGraphs(Action<MeshView> job)
        {
            FieldInfo[] fields = AnalysisState.Select(f => typeof(MeshView).GetField(f, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance)).ToArray();
            object[] saved = fields.Select(f => f.GetValue(View)).ToArray();
            MeshView.LoadSpatialGraphs();
            View.LoadContacts();
            MeshView.ComputeGraphNodeFunctionalities();
            foreach (ComponentGraph g in MeshView.spatialgraphs) { View.FindGroundTouching(g); View.FindRepetitions(g); View.BuildMetaComponents(g); }
            // the whole models GetGraphs reads from D:\Data\Model Meshes\man_made\all_models\<class>\
            CopyFolder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "D:"), "D:");
            Directory.CreateDirectory("res/CHAIR");
            try
            {
                AnswerNextDialog(DialogResult.OK); // GraphMatchOption, class CHAIR
                Click("toolStripGetGraphs_Click");
                job(View);
            }
            finally
            {
                for (int i = 0; i < fields.Length; i++) fields[i].SetValue(View, saved[i]);
                Directory.Delete("D:", true);
                File.Delete("data/_mygraph"); // the part graph that M writes for graclus
                View.Refresh();
            }
        }

        public static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from))
                File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            foreach (string d in Directory.GetDirectories(from))
                CopyFolder(d, Path.Combine(to, Path.GetFileName(d)));
        }

        public static object Get(object target, string field)
        {
            return target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(target);
        }

        /// <summary>
        /// Runs a FormMain event handler by name, as a click or key does.
        /// </summary>
        public void Click(string handler)
        {
            typeof(FormMain).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
                .Invoke(Form, new object[] { Form, EventArgs.Empty });
            Application.DoEvents();
        }

        /// <summary>
        /// Answers the next modal window the program opens (a FormInput, a message box, a file
        /// dialog's form): edit gets the window, then it closes with the given result.
        /// </summary>
        public void AnswerNextDialog(DialogResult result, Action<Form> edit = null)
        {
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                    if (f.Modal && f.Visible)
                    {
                        timer.Stop();
                        timer.Dispose();
                        if (edit != null) edit(f);
                        f.DialogResult = result;
                        return;
                    }
            };
            timer.Start();
        }

        /// <summary>
        /// A left-button drag over the view from (x0, y0) to (x1, y1), in window pixels.
        /// </summary>
        public void Drag(int x0, int y0, int x1, int y1)
        {
            foreach (var step in new[] { "OnMouseDown", "OnMouseMove", "OnMouseUp" })
                typeof(MeshView).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(View,
                    new object[] { new MouseEventArgs(MouseButtons.Left, 1, step == "OnMouseDown" ? x0 : x1, step == "OnMouseDown" ? y0 : y1, 0) });
        }

        /// <summary>
        /// Types the path into the next file dialog's name box and presses its Open or Save button.
        /// </summary>
        public void AnswerNextFileDialog(string path)
        {
            AnswerNextDialog(DialogResult.OK, f =>
            {
                List<Control> all = new List<Control>();
                Action<Control> walk = null;
                walk = c => { all.Add(c); foreach (Control k in c.Controls) walk(k); };
                walk(f);
                all.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                all.OfType<Button>().First(b => b.Text.Replace("&", "") == "Open" || b.Text.Replace("&", "") == "Save").PerformClick();
            });
        }

        public void Dispose()
        {
            Form.Close();
            Form.Dispose();
        }
    }

    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture> { }
}
