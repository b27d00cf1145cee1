using System;
using System.Windows.Forms;

namespace TestComData
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Runs the numbering form on the STA thread that Windows Forms requires.
            Application.Run(new FrmProgrammer());
        }
    }
}
