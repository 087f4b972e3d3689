/*
 * Starts the Windows Forms application and keeps its single main form in a static field, so other
 * code can reach that form through static helpers. Main must run first: OutputText, DisplayData,
 * SetPropertyGridObject and SetTabObject pass straight through to formMain and throw
 * NullReferenceException while it is still null. CurrentActiveView and ColorMall are shared static
 * state with no logic here.
 */
using System;
using System.Windows.Forms;

namespace SmartArrangement
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Visual styles and the text-rendering default have to be set before any window is
            // created, which is why both come before new FormMain().
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The form is stored before Run so the static helpers work during the message loop;
            // Run returns only after this form closes.
            formMain = new FormMain();
            Application.Run(formMain);
        }

        static FormMain formMain = null;
        /// <summary>
        /// Returns null until Main has built the form.
        /// </summary>
        public static FormMain GetFormMain()
        {
            return formMain;
        }

        public static void OutputText(string s, bool newLine)
        {
            formMain.OutputText(s, newLine);
        }

        public static void DisplayData(double[] data1, double[] data2, int index)
        {
            formMain.DisplayData(data1, data2, index);
        }

        public static MeshView CurrentActiveView = null;

        public static void SetPropertyGridObject(MeshRecord rec)
        {
            formMain.SetPropertyGridObject(rec);
        }

        public static void SetTabObject(MeshRecord rec)
        {
            formMain.SetTabObject(rec);
        }

        /// <summary>
        /// Holds 34 opaque colors, indexed 0 to 33; FromArgb with three components sets alpha to
        /// 255. The array is public and its elements can be replaced by any caller.
        /// </summary>
        public static System.Drawing.Color[] ColorMall = new System.Drawing.Color[] 
        {
            System.Drawing.Color.FromArgb(255,140,0),
            System.Drawing.Color.FromArgb(0,206,209),
            System.Drawing.Color.FromArgb(222, 141, 184),
            System.Drawing.Color.FromArgb(0, 255, 0),
            System.Drawing.Color.FromArgb(100, 149, 237),
            System.Drawing.Color.FromArgb(30, 144, 255),
            System.Drawing.Color.FromArgb(128, 128, 255),
            System.Drawing.Color.FromArgb(98, 215, 159),
            System.Drawing.Color.FromArgb(243, 147, 78),
            System.Drawing.Color.FromArgb(255, 215, 0),
            System.Drawing.Color.FromArgb(0, 255, 127),
            System.Drawing.Color.FromArgb(255, 99, 71),
            System.Drawing.Color.FromArgb(218, 165, 32),
            System.Drawing.Color.FromArgb(230, 34, 110),
            System.Drawing.Color.FromArgb(250, 67, 89),
            System.Drawing.Color.FromArgb(255, 165, 0),
            System.Drawing.Color.FromArgb(0, 255, 255),
            System.Drawing.Color.FromArgb(227, 249, 136),
            System.Drawing.Color.FromArgb(210, 105, 30),
            System.Drawing.Color.FromArgb(0, 160, 0),
            System.Drawing.Color.FromArgb(173, 255, 47),
            System.Drawing.Color.FromArgb(218, 112, 214),
            System.Drawing.Color.FromArgb(100, 149, 237),
            System.Drawing.Color.FromArgb(255, 79, 163),
            System.Drawing.Color.FromArgb(243, 243, 5),
            System.Drawing.Color.FromArgb(255, 255, 0),
            System.Drawing.Color.FromArgb(192, 160, 0),
            System.Drawing.Color.FromArgb(50, 141, 216),
            System.Drawing.Color.FromArgb(186, 85, 211),
            System.Drawing.Color.FromArgb(219, 112, 147),
            System.Drawing.Color.FromArgb(255, 0, 0),
            System.Drawing.Color.FromArgb(148, 0, 211),
            System.Drawing.Color.FromArgb(205, 54, 22),
            System.Drawing.Color.FromArgb(32, 192, 255),
        };
    }
}
