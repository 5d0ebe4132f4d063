using System;
using System.Windows.Forms;

namespace FieldSecurity
{
    /// <summary>
    /// The program's start.
    /// </summary>
    internal static class Program
    {
        #region Implementation

        /// <summary>
        /// Runs the main window.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FieldSecurity());
        }

        #endregion
    }
}
