/*
 * Runs the Windows Forms app as a single instance: a named global mutex is claimed first, and a
 * second copy exits at once. The main form is created, a message loop runs without a form
 * argument, and any exception is shown in message boxes before the mutex is released.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using zalnoRa.msforums;

namespace zalnoRa
{
    static class Program
    {
        /// <summary>
        /// Application main entry point.
        /// </summary>
        [STAThread]
        static void Main()
        {
            bool result;
            // The out flag is false when the named mutex already exists, so this copy does not own
            // it.
            Mutex mutex = new Mutex(true, @"Global\Wildcat!LiveExchange", out result);
            if (!result)
            {
                Application.Exit();
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try
            {
                Form1 frm = new Form1();
                // Runs application
                Application.Run();
                // Run holds no reference to frm, so this keeps the form reachable until the
                // message loop ends.
                GC.KeepAlive(frm);
            }
            catch (Exception ex)
            {
                // Errors whose message mentions LiveId get a setup hint instead of the full
                // details.
                if (ex.Message.Contains("LiveId"))
                    MessageBox.Show("Please install the Windows Live ID For Client Applications SDK.");
                else
                {
                    MessageBox.Show(ex.ToString());
                    MessageBox.Show(ex.StackTrace);
                    MessageBox.Show(ex.Message);
                    if (ex.HelpLink != null)
                        MessageBox.Show(ex.HelpLink);
                }
            }
            finally
            {
                // Only reached by the instance that created and owns the mutex.
                mutex.ReleaseMutex();
                Application.Exit();
            }
        }
    }
}
