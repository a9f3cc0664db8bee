using System;
using System.IO;
using System.Windows.Forms;

namespace TurboCharger
{
    /// <summary>
    /// Writes the log file beside the exe and feeds the open MonitorForm. Levels: 1 user actions
    /// and errors, 2 major events, 3 all events; TRACE_LEVEL 0 writes no log file.
    /// </summary>
    internal static class TCLogger
    {
        public const string LOG_FILE = "log.txt";

        /// <summary>
        /// Lines at or below this level go to the log file.
        /// </summary>
        public static int TRACE_LEVEL = 0;

        /// <summary>
        /// The open monitor window, or null; it filters the lines by its own level.
        /// </summary>
        public static MonitorForm MonitoringForm = null;

        private static object lockLog = new object();

        public static void WriteLine(int level, string format, params object[] args)
        {
            WriteLine(level, string.Format(format, args));
        }

        public static void WriteLine(int level, string text)
        {
            string line = DateTime.Now.ToString() + " " + text;
            try
            {
                if (level <= TRACE_LEVEL)
                {
                    lock (lockLog)
                    {
                        File.AppendAllText(Application.StartupPath + "\\" + LOG_FILE, line + Environment.NewLine);
                    }
                }
                // Sockets log from their own threads, so the form is written on its UI thread.
                MonitorForm form = MonitoringForm;
                if (form != null && form.IsHandleCreated)
                    form.BeginInvoke(new MethodInvoker(delegate { form.AppendLog(level, line); }));
            }
            catch
            {
            }
        }

        public static void WriteError(Exception e)
        {
            WriteLine(1, "Error: " + e.ToString());
        }
    }
}
