using System;
using System.Windows.Forms;

namespace TurboCharger
{
    static class Program
    {
        public const string SETTINGS_FILE = "settings.cfg";

        /// <summary>
        /// The argument "boot", which TCSettings.ConfigureAutostart writes into the autostart
        /// entry, starts the main window minimized.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // The first run, or a corrupt settings file, asks for the settings first.
            if (!TCSettings.Load(SETTINGS_FILE))
            {
                using (SettingsForm settings = new SettingsForm())
                {
                    settings.SetConfig();
                    if (settings.ShowDialog() != DialogResult.OK)
                        return;
                    settings.GetConfig();
                    TCSettings.Save(SETTINGS_FILE);
                }
            }
            TCLogger.TRACE_LEVEL = TCSettings.DebugLevel;

            MainForm main = new MainForm();
            if (args.Length > 0 && args[0] == "boot")
                main.WindowState = FormWindowState.Minimized;
            Application.Run(main);
        }
    }
}
