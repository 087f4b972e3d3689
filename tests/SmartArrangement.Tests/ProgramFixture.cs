using System;
using System.IO;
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
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            Form = new FormMain();
            typeof(Program).GetField("formMain", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Form);
            View = (MeshView)Get(Form, "meshView");
            Form.Show();
            Application.DoEvents();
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

        public void Dispose()
        {
            Form.Close();
            Form.Dispose();
        }
    }

    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture> { }
}
