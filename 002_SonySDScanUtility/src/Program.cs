using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Sony.SDScanUtility.MultilingualResource;

namespace Sony.SDScanUtility
{
    /// <summary>
    /// Program
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Main entry point
        /// </summary>
        [STAThread]
        static void Main()
        {
            Mutex mutex = null;

            try {
                // Duplication check
                bool isNew = true;

                // The mutex name is keyed by the assembly Guid attribute. Index 0 throws if the
                // attribute is absent, which ends in the catch below.
                string guidString = ((GuidAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), true)[0]).Value;

                // The user name is part of the mutex name, so the limit is one instance per user
                // and different users can each run a copy. The mutex is created owned, so this
                // thread holds it until the release below.
                mutex = new Mutex(true, guidString + Environment.UserName, out isNew);
                if (!isNew) {
                    // It boots no more.
                    return;
                }
            }
            catch (Exception) {
                TraceLib.Error(TraceStringApplication.Main_ErrorMessage1);

                try {
                    MessageBox.Show(MultilingualResource.MultilingualResource.ErrMsgUnexpected, MultilingualResource.MultilingualResource.ApplicationName);
                }
                catch { }
                finally {
                    try {
                        // Any failure of the release is ignored so Main still returns quietly.
                        mutex.ReleaseMutex();
                    }
                    catch { }
                }
                return;
            }

            try {
                // Global exception handler
                Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);

                // Select language
                MultilingualUtility.SelectLanguage();

                TraceLib.Info("Apprication Start");

                // Proceed to the system configuration to use Windows XP style.
                Application.EnableVisualStyles();
                // It sets handling of the text use compatible wildlife Graphics class.
                Application.SetCompatibleTextRenderingDefault(false);

                // HideForm boots.
                Application.Run(new HideForm());

                TraceLib.Info("Apprication End");
            }
            catch (Exception) {
                TraceLib.Error(TraceStringApplication.Main_ErrorMessage2);
                try {
                    MessageBox.Show(MultilingualResource.MultilingualResource.ErrMsgUnexpected, MultilingualResource.MultilingualResource.ApplicationName);
                }
                catch { }
            }
            finally {
                try {
                    // Releasing on every path lets the next launch for this user start.
                    mutex.ReleaseMutex();
                }
                catch { }
            }
        }

        /// <summary>
        /// Occurs in thread.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An System.Threading.ThreadExceptionEventArgs that contains the event data.</param>
        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            TraceLib.Error(TraceStringApplication.Main_ThreadException);

            // Show message
            try {
                // Exit sits in finally so the application closes even if the message box itself
                // throws.
                MessageBox.Show(MultilingualResource.MultilingualResource.ErrMsgUnexpected, MultilingualResource.MultilingualResource.ApplicationName);
            }
            finally {
                // Exit
                Application.Exit();
            }
        }
    }
}
