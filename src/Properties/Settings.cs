using System.Windows.Forms;
using System.Drawing;
using System.Configuration;
using System.Collections.Specialized;

namespace TurboCharger.Properties
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "8.0.0.0")]
    internal sealed class Settings : ApplicationSettingsBase
    {
        public Settings()
        {
        }

        private void SettingChangingEventHandler(object sender, System.Configuration.SettingChangingEventArgs e)
        {
        }

        private void SettingsSavingEventHandler(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [UserScopedSetting]
        [System.Diagnostics.DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool ActiveIPSelected
        {
            get
            {
                return (bool)this["ActiveIPSelected"];
            }
            set
            {
                this["ActiveIPSelected"] = value;
            }
        }

        [ApplicationScopedSetting]
        [System.Diagnostics.DebuggerNonUserCode]
        [DefaultSettingValue("True")]
        public bool ActiveIPSelectedApp
        {
            get
            {
                return (bool)this["ActiveIPSelectedApp"];
            }
        }

        [UserScopedSetting]
        [System.Diagnostics.DebuggerNonUserCode]
        [DefaultSettingValue("520, 350")]
        public Size MainFormSize
        {
            get
            {
                return (Size)this["MainFormSize"];
            }
            set
            {
                this["MainFormSize"] = value;
            }
        }

        [UserScopedSetting]
        [System.Diagnostics.DebuggerNonUserCode]
        [DefaultSettingValue("124")]
        public int MainFormListSplitter
        {
            get
            {
                return (int)this["MainFormListSplitter"];
            }
            set
            {
                this["MainFormListSplitter"] = value;
            }
        }

        [UserScopedSetting]
        [System.Diagnostics.DebuggerNonUserCode]
        public StringCollection PartnerListColumnWidths
        {
            get
            {
                return (StringCollection)this["PartnerListColumnWidths"];
            }
            set
            {
                this["PartnerListColumnWidths"] = value;
            }
        }

        [UserScopedSetting]
        [System.Diagnostics.DebuggerNonUserCode]
        public StringCollection QueueListColumnOrder
        {
            get
            {
                return (StringCollection)this["QueueListColumnOrder"];
            }
            set
            {
                this["QueueListColumnOrder"] = value;
            }
        }

        [UserScopedSetting]
        [System.Diagnostics.DebuggerNonUserCode]
        [DefaultSettingValue("Rank")]
        public string QueueListSort
        {
            get
            {
                return (string)this["QueueListSort"];
            }
            set
            {
                this["QueueListSort"] = value;
            }
        }

        [UserScopedSetting]
        [System.Diagnostics.DebuggerNonUserCode]
        public StringCollection QueueListColumnWidths
        {
            get
            {
                return (StringCollection)this["QueueListColumnWidths"];
            }
            set
            {
                this["QueueListColumnWidths"] = value;
            }
        }

        [UserScopedSetting]
        [System.Diagnostics.DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool ShowYourself
        {
            get
            {
                return (bool)this["ShowYourself"];
            }
            set
            {
                this["ShowYourself"] = value;
            }
        }

        private static Settings defaultInstance = (Settings)SettingsBase.Synchronized(new Settings());
    }
}
