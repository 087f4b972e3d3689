/*
 * Starts the WinForms application by creating one FormMain, keeping it in a static field and
 * running the message loop on it. The static helpers let other code send text, data arrays and
 * mesh records to that form without holding a reference to it. They use formMain directly, so they
 * work only after Main has assigned it. The class also holds a shared colour palette and a
 * current-view slot.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace IsolineSegmentation
{
    static class Program
    {
        static FormMain formMain = null;
        /// <summary>
        /// Public static slot that starts as null. Nothing in this class assigns it.
        /// </summary>
        public static MeshView CurrentActiveView = null;

        /// <summary>
        /// Holds 34 opaque colours, since FromArgb with three arguments sets alpha to 255, so any
        /// index into it must lie between 0 and 33.
        /// </summary>
        public static Color[] ColorMall = new Color[] { Color.FromArgb(255, 140, 0), 
            Color.FromArgb(0, 206, 209), Color.FromArgb(222, 141, 184), Color.FromArgb(0, 255, 0), Color.FromArgb(100, 149, 237), 
            Color.FromArgb(30, 144, 255), Color.FromArgb(128, 128, 255), Color.FromArgb(98, 215, 159), 
            Color.FromArgb(243, 147, 78), Color.FromArgb(255, 215, 0), Color.FromArgb(0, 255, 127), Color.FromArgb(255, 99, 71),
            Color.FromArgb(218, 165, 32), Color.FromArgb(230, 34, 110), Color.FromArgb(250, 67, 89), Color.FromArgb(255, 165, 0),
            Color.FromArgb(0, 255, 255), Color.FromArgb(227, 249, 136), Color.FromArgb(210, 105, 30), Color.FromArgb(0, 160, 0),
            Color.FromArgb(173, 255, 47), Color.FromArgb(218, 112, 214), Color.FromArgb(100, 149, 237), Color.FromArgb(255, 79, 163),
            Color.FromArgb(243, 243, 5), Color.FromArgb(255, 255, 0), Color.FromArgb(192, 160, 0), Color.FromArgb(50, 141, 216), 
            Color.FromArgb(186, 85, 211), Color.FromArgb(219, 112, 147), Color.FromArgb(255, 0, 0), Color.FromArgb(148, 0, 211),
            Color.FromArgb(205, 54, 22), Color.FromArgb(32, 192, 255)               
        };

        /// <summary>
        /// WinForms requires a single-threaded apartment on the UI thread for things like dialogs
        /// and the clipboard.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // This must run before the first window is created, which is why it comes before the
            // FormMain constructor.
            Application.SetCompatibleTextRenderingDefault(false);        
            formMain = new FormMain();
            // Blocks until the main form closes, which ends the application.
            Application.Run(formMain);
        }

        public static FormMain GetFormMain()
        {
            return formMain;
        }

        /// <summary>
        /// Before Main assigns formMain, this and the other forwarding helpers throw
        /// NullReferenceException.
        /// </summary>
        public static void OutputText(string s, bool newLine)
        {
            formMain.OutputText(s, newLine);
        }

        public static void DisplayData(double[] data1, double[] data2, int index)
        {
            formMain.DisplayData(data1, data2, index);
        }

        public static void SetPropertyGridObject(MeshRecord rec)
        {
            formMain.SetPropertyGridObject(rec);
        }

        public static void SetTabObject(MeshRecord rec)
        {
            formMain.SetTabObject(rec);
        }        
    }
}
