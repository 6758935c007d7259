using System;
using System.Windows.Forms;

namespace FaxSendUtility
{
    static class Program
    {
        public static Config cfg = new Config();
        public static FaxDocument faxDoc = null;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Babel.get(cfg.Language);

            ProgressForm pf = new ProgressForm();
            // The handle makes the reader's calls to pf go through Invoke, so they run on this thread.
            IntPtr pfHandle = pf.Handle;
            PrintJobReader pjr = new PrintJobReader();
            pjr.pf = pf;
            pjr.StartJobRead();
            // Gives the print job 40 quarter-seconds, about 10 seconds, to connect.
            if (!pjr.WaitSafetyTimeoutConn(10 * 4))
            {
                pjr.BreakJobRead();
                MessageBox.Show("Document error (timeout)");
                faxDoc = null;
            }
            else
            {
                // A short job may finish, and the reader kill the form, before this line.
                if (!pf.IsDisposed)
                    pf.ShowDialog();
                pjr.WaitJobRead();
                faxDoc = pjr.fax;
            }
            // After a timeout SendFax starts with faxDoc null.
            Application.Run(new SendFax());
            // Mono does not always run the finalizer at exit, and where it does, DPAPI may be gone
            // by then: the settings are saved here, once.
            cfg.Save();
            // Keeps the finalizer from saving a second time.
            GC.SuppressFinalize(cfg);
        }
    }
}
