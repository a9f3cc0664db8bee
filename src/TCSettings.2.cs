/*
 * Holds the program's settings as static fields with built-in defaults and stores them in a text
 * file beside the executable, one value per line. Save writes the values in a fixed order and Load
 * reads them back in that same order, so both lists must change together. The values after
 * CheckUpdate are read only while lines remain, so a shorter file leaves them at their current
 * values. ConfigureAutostart adds or removes the program's entry under the current user's Run
 * registry key.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Management;
using Microsoft.Win32;

namespace TurboCharger
{
    /// <summary>
    /// Fajlbol felolvasott beallitasok
    /// </summary>
    internal partial class TCSettings
    {
        public const int COMPLETED_FILE_REMOVE_AFTER_DAYS = 10;
        public const int MAX_NAME_LENGTH = 20;

        public static string IP = "";
        public static int Port = 59991;
        public static bool ActiveIP = false;
        public static int PacketSize = 65000;
        public static int FastPackets = 3;
        public static int DebugLevel = 2;
        public static bool AutoRun = true;
        public static bool DisplayPopup = true;
        public static bool RecommendationWarning = true;
        /// <summary>
        /// A fresh GUID is made at each start and kept only if Load finds no stored one.
        /// </summary>
        public static string UniqueID = Guid.NewGuid().ToString();
        public static string Name;
        public static string TempFolder;
        public static string ReceivedFolder;
        /// <summary>
        /// Set by Load when the settings file is missing and cleared by Save.
        /// </summary>
        public static bool FirstRun = false;
        public static bool CheckUpdate = true;
        public static int WriteBuffer = 1024;
        public static bool UpdateMyIP = true;

        public static string Language = "EN";

        public static int BandwidthLimit = 0;

        /// <summary>
        /// Elmenti az Configokat
        /// </summary>
        /// <param name="FileName">A fájl neve.</param>
        public static void Save(string FileName)
        {
            // The file name is taken relative to the folder of the executable.
            string path = Application.StartupPath + "\\" + FileName;
            using (StreamWriter s = File.CreateText(path))
            {
                s.WriteLine(Name);
                // An inactive address is saved as a single space, which Load reads back as blank
                // and turns into ActiveIP false.
                if (!ActiveIP)
                    s.WriteLine(" ");
                else
                    s.WriteLine(IP);
                s.WriteLine(Port.ToString());
                s.WriteLine(TempFolder);
                s.WriteLine(ReceivedFolder);
                s.WriteLine(PacketSize);
                s.WriteLine(FastPackets);
                s.WriteLine(DebugLevel);
                s.WriteLine(AutoRun);
                s.WriteLine(DisplayPopup);
                s.WriteLine(RecommendationWarning);
                s.WriteLine(UniqueID);
                s.WriteLine(CheckUpdate);
                s.WriteLine(Language);
                s.WriteLine(WriteBuffer);
                s.WriteLine(BandwidthLimit);
                s.WriteLine(UpdateMyIP);
                s.Close();
            }

            FirstRun = false;
        }


        /// <summary>
        /// Loads the Configs from the FILE and returns TRUE if succes otherwise FALSE
        /// </summary>
        /// <param name="FileName">A fájl neve.</param>
        public static bool Load(string FileName)
        {

            try
            {
                string path = Application.StartupPath + "\\" + FileName;

                // A missing file is a first run: it returns false without any message.
                if (!File.Exists(path))
                {
                    FirstRun = true;
                    return false;
                } 

                using (StreamReader s = new StreamReader(path))
                {
                    // Beolvas
                    Name = s.ReadLine();
                    IP = s.ReadLine();
                    if (IP.Trim() == "")
                        ActiveIP = false;
                    else
                        ActiveIP = true;

                    Port = Convert.ToInt32(s.ReadLine());
                    TempFolder = s.ReadLine();
                    ReceivedFolder = s.ReadLine();
                    string temp;
                    temp = s.ReadLine();
                    // A file that ends before the packet size line counts as corrupt.
                    if (temp == null)
                        throw new ArgumentException(temp);

                    PacketSize = Convert.ToInt32(temp);
                    FastPackets = Convert.ToInt32(s.ReadLine());

                    // Each of these checks turns a file that ends too early into the corrupt-file
                    // path.
                    if (s.EndOfStream) throw new SystemException();
                    DebugLevel = Convert.ToInt32(s.ReadLine());
                    AutoRun = Convert.ToBoolean(s.ReadLine());

                    if (s.EndOfStream) throw new SystemException();
                    DisplayPopup = Convert.ToBoolean(s.ReadLine());

                    if (s.EndOfStream) throw new SystemException();
                    RecommendationWarning = Convert.ToBoolean(s.ReadLine());
                    UniqueID = s.ReadLine();

                    // A stored empty ID is replaced by a new GUID, which is written only on the
                    // next Save.
                    if (UniqueID == null ||  UniqueID == "")
                        UniqueID = Guid.NewGuid().ToString();

                    CheckUpdate = Convert.ToBoolean(s.ReadLine());

                    // These last four values are optional so that shorter files still load.
                    if (!s.EndOfStream)
                        Language = s.ReadLine();

                    if (!s.EndOfStream)
                        WriteBuffer = Convert.ToInt32(s.ReadLine());

                    if (!s.EndOfStream)
                        BandwidthLimit = Convert.ToInt32(s.ReadLine());

                    if (!s.EndOfStream)
                        UpdateMyIP = Convert.ToBoolean(s.ReadLine());

                    s.Close();
                }
            }
            catch
            {
                // Any read or conversion error shows this message and returns false; values read
                // before the failure stay assigned.
                MessageBox.Show("Configuration file is corrupt!", "Loading configuration", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;                        
            }

            return true;
        }

        public static void ConfigureAutostart(bool Start)
        {
            string ApplicationName = Application.ProductName;
            // The entry counts as present when any non-empty value is stored under the product
            // name.
            bool OldStart = Registry.GetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Run", ApplicationName, "").ToString() != "";

            if (Start == true && OldStart == false)
            {
                // Adds the quoted executable path followed by the "boot" argument; an entry that
                // already exists is left as it is.
                Registry.SetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Run", ApplicationName, "\"" + Application.ExecutablePath + "\" boot");
            }
            if (Start == false)
            {
                if (OldStart == true)
                {
                    // The Run key is opened writable so the value can be deleted.
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run"))
                    {
                        key.DeleteValue(ApplicationName); 
                    }
                }
            }
        }
    }
}
