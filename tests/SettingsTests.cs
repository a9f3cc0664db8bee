/*
 * Checks the static settings. Every field is written to a settings file and read back, and a short
 * file is rejected. The settings dialog must keep the write buffer unchanged and refuse an empty
 * port. Translated strings must follow the language. Each test sets the fields it relies on, since
 * settings carry over from test to test.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace TurboCharger.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SaveThenLoadKeepsEveryField()
        {
            TCSettings.Name = "alice";
            TCSettings.ActiveIP = true;
            TCSettings.IP = "127.0.0.1";
            TCSettings.Port = 50123;
            TCSettings.TempFolder = "t";
            TCSettings.ReceivedFolder = "r";
            TCSettings.PacketSize = 2000;
            TCSettings.FastPackets = 5;
            TCSettings.DebugLevel = 1;
            TCSettings.AutoRun = false;
            TCSettings.DisplayPopup = false;
            TCSettings.RecommendationWarning = false;
            TCSettings.UniqueID = "uid";
            TCSettings.CheckUpdate = false;
            TCSettings.Language = "HU";
            TCSettings.WriteBuffer = 128;
            TCSettings.BandwidthLimit = 7;
            TCSettings.UpdateMyIP = false;
            // Save takes a bare file name, and the cleanup below deletes it from
            // Application.StartupPath.
            TCSettings.Save("test-settings.cfg");

            // Every field gets a value different from the saved one, so each match below shows it
            // came from the file.
            TCSettings.Name = TCSettings.IP = TCSettings.TempFolder = TCSettings.ReceivedFolder = TCSettings.UniqueID = TCSettings.Language = null;
            TCSettings.ActiveIP = TCSettings.AutoRun = TCSettings.DisplayPopup = TCSettings.RecommendationWarning = TCSettings.CheckUpdate = TCSettings.UpdateMyIP = true;
            TCSettings.Port = TCSettings.PacketSize = TCSettings.FastPackets = TCSettings.DebugLevel = TCSettings.WriteBuffer = TCSettings.BandwidthLimit = 0;
            Assert.True(TCSettings.Load("test-settings.cfg"));

            Assert.Equal(new object[] { "alice", true, "127.0.0.1", 50123, "t", "r", 2000, 5, 1, false, false, false, "uid", false, "HU", 128, 7, false },
                new object[] { TCSettings.Name, TCSettings.ActiveIP, TCSettings.IP, TCSettings.Port, TCSettings.TempFolder, TCSettings.ReceivedFolder,
                    TCSettings.PacketSize, TCSettings.FastPackets, TCSettings.DebugLevel, TCSettings.AutoRun, TCSettings.DisplayPopup,
                    TCSettings.RecommendationWarning, TCSettings.UniqueID, TCSettings.CheckUpdate, TCSettings.Language, TCSettings.WriteBuffer,
                    TCSettings.BandwidthLimit, TCSettings.UpdateMyIP });
            // Language goes back to EN for tests that expect English text.
            TCSettings.Language = "EN";
            File.Delete(Application.StartupPath + "\\test-settings.cfg");
        }

        [Fact]
        public void TruncatedFileDoesNotLoad()
        {
            string path = Application.StartupPath + "\\test-truncated.cfg";
            // Only five lines are written. Load is expected to return false, and CloseMessageBox
            // is started first to answer the box that Load opens.
            File.WriteAllText(path, "alice\n127.0.0.1\n50123\nt\nr\n");
            ProgramSide.CloseMessageBox();
            Assert.False(TCSettings.Load("test-truncated.cfg"));
            File.Delete(path);
        }

        [Fact]
        public void DialogKeepsTheWriteBufferInKilobytes()
        {
            TCSettings.Name = "alice";
            TCSettings.ActiveIP = false;
            TCSettings.Language = "EN";
            TCSettings.DebugLevel = 2;
            TCSettings.AutoRun = false;
            TCSettings.PacketSize = 65000;
            // The value 1024 must pass through SetConfig and GetConfig unchanged.
            TCSettings.WriteBuffer = 1024;
            using (SettingsForm form = new SettingsForm())
            {
                form.SetConfig();
                form.GetConfig();
            }
            Assert.Equal(1024, TCSettings.WriteBuffer);

            // An emptied port is refused before GetConfig reads it.
            TCSettings.ActiveIP = true;
            TCSettings.IP = "127.0.0.1";
            using (SettingsForm form = new SettingsForm())
            {
                form.SetConfig();
                form.Controls.Find("txtPort", true)[0].Text = "";
                ProgramSide.CloseMessageBox();
                // btnOK_Click is private, so it is invoked by reflection with a null sender.
                typeof(SettingsForm).GetMethod("btnOK_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
                // DialogResult stays None, so the dialog is not closed with OK.
                Assert.Equal(DialogResult.None, form.DialogResult);
            }
        }

        [Fact]
        public void TranslatesByLanguage()
        {
            TCSettings.Language = "HU";
            // The same key gives Hungarian or English text by TCSettings.Language, and
            // TranslateFormat fills the name into the message.
            Assert.Equal("Mégse", Translator.Translate("LBL_CANCEL"));
            TCSettings.Language = "EN";
            Assert.Equal("Cancel", Translator.Translate("LBL_CANCEL"));
            Assert.Equal("bob is online.", Translator.TranslateFormat("MSG_PARTNERONLINE", "bob"));
        }
    }
}
