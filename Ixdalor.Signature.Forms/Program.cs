/*
 * Starts the WinForms application with ServiceForm as its main window and shows any unhandled
 * UI-thread exception in a message box.
 */
using System;
using System.Windows.Forms;
using Ixdalor.Signature.Forms.Wrappers;

namespace Ixdalor.Signature.Forms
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
            // The handler is attached before Application.Run so that exceptions from the message
            // loop reach it.
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
            Application.Run(new ServiceForm());
        }

        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            MessageBox.Show(e.Exception.ToString());
        }
    }
}
