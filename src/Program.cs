/*
 * Entry point: turns on visual styles and runs the main window until it is closed.
 */
using System;
using System.Windows.Forms;

namespace EdTrainer
{
    static class Program
    {
        /// <summary>
        /// Точка входа приложения
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmMain());
        }
    }
}
