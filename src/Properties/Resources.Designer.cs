namespace TurboCharger.Properties {
    using System.Reflection;
    using System.Resources;
    using System.ComponentModel;
    using System.Diagnostics;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [DebuggerNonUserCodeAttribute()]
    internal class Resources {
        
        private static ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    ResourceManager temp = new ResourceManager("TurboCharger.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string BTN_ADD_NEW_FRIEND {
            get {
                return ResourceManager.GetString("BTN_ADD_NEW_FRIEND", resourceCulture);
            }
        }
        
        internal static string BTN_ADVANCED_SETTINGS {
            get {
                return ResourceManager.GetString("BTN_ADVANCED_SETTINGS", resourceCulture);
            }
        }
        
        internal static string LBL_ACTIVEIP {
            get {
                return ResourceManager.GetString("LBL_ACTIVEIP", resourceCulture);
            }
        }
        
        internal static string LBL_ADD_FRIEND {
            get {
                return ResourceManager.GetString("LBL_ADD_FRIEND", resourceCulture);
            }
        }
        
        internal static string LBL_ADVANCEDSETTINGS {
            get {
                return ResourceManager.GetString("LBL_ADVANCEDSETTINGS", resourceCulture);
            }
        }
        
        internal static string LBL_CANCEL {
            get {
                return ResourceManager.GetString("LBL_CANCEL", resourceCulture);
            }
        }
        
        internal static string LBL_CHANGEFILES {
            get {
                return ResourceManager.GetString("LBL_CHANGEFILES", resourceCulture);
            }
        }
        
        internal static string LBL_CHECKVERSION {
            get {
                return ResourceManager.GetString("LBL_CHECKVERSION", resourceCulture);
            }
        }
        
        internal static string LBL_COMMENT {
            get {
                return ResourceManager.GetString("LBL_COMMENT", resourceCulture);
            }
        }
        
        internal static string LBL_CONNECTION {
            get {
                return ResourceManager.GetString("LBL_CONNECTION", resourceCulture);
            }
        }
        
        internal static string LBL_DEBUGLEVEL {
            get {
                return ResourceManager.GetString("LBL_DEBUGLEVEL", resourceCulture);
            }
        }
        
        internal static string LBL_DISPLAYPOPUPS {
            get {
                return ResourceManager.GetString("LBL_DISPLAYPOPUPS", resourceCulture);
            }
        }
        
        internal static string LBL_FASTPACKETS {
            get {
                return ResourceManager.GetString("LBL_FASTPACKETS", resourceCulture);
            }
        }
        
        internal static string LBL_FILES {
            get {
                return ResourceManager.GetString("LBL_FILES", resourceCulture);
            }
        }
        
        internal static string LBL_HAVE_PUBLIC_IP {
            get {
                return ResourceManager.GetString("LBL_HAVE_PUBLIC_IP", resourceCulture);
            }
        }
        
        internal static string LBL_IPADDRESS {
            get {
                return ResourceManager.GetString("LBL_IPADDRESS", resourceCulture);
            }
        }
        
        internal static string LBL_LANGUAGE {
            get {
                return ResourceManager.GetString("LBL_LANGUAGE", resourceCulture);
            }
        }
        
        internal static string LBL_NAME {
            get {
                return ResourceManager.GetString("LBL_NAME", resourceCulture);
            }
        }
        
        internal static string LBL_NOTEPORTFORWARDING {
            get {
                return ResourceManager.GetString("LBL_NOTEPORTFORWARDING", resourceCulture);
            }
        }
        
        internal static string LBL_PACKETSIZE {
            get {
                return ResourceManager.GetString("LBL_PACKETSIZE", resourceCulture);
            }
        }
        
        internal static string LBL_PASSIVEIP {
            get {
                return ResourceManager.GetString("LBL_PASSIVEIP", resourceCulture);
            }
        }
        
        internal static string LBL_PORT {
            get {
                return ResourceManager.GetString("LBL_PORT", resourceCulture);
            }
        }
        
        internal static string LBL_RECEIVEDFOLDER {
            get {
                return ResourceManager.GetString("LBL_RECEIVEDFOLDER", resourceCulture);
            }
        }
        
        internal static string LBL_RECOMMENDWARNING {
            get {
                return ResourceManager.GetString("LBL_RECOMMENDWARNING", resourceCulture);
            }
        }
        
        internal static string LBL_SENDFILESTO {
            get {
                return ResourceManager.GetString("LBL_SENDFILESTO", resourceCulture);
            }
        }
        
        internal static string LBL_SETTINGS {
            get {
                return ResourceManager.GetString("LBL_SETTINGS", resourceCulture);
            }
        }
        
        internal static string LBL_TEMPFOLDER {
            get {
                return ResourceManager.GetString("LBL_TEMPFOLDER", resourceCulture);
            }
        }
        
        internal static string LBL_UPLOADSPEED {
            get {
                return ResourceManager.GetString("LBL_UPLOADSPEED", resourceCulture);
            }
        }
        
        internal static string MNU_ABOUT {
            get {
                return ResourceManager.GetString("MNU_ABOUT", resourceCulture);
            }
        }
        
        internal static string MNU_DELETE_FRIEND {
            get {
                return ResourceManager.GetString("MNU_DELETE_FRIEND", resourceCulture);
            }
        }
        
        internal static string MNU_EDIT_FRIEND {
            get {
                return ResourceManager.GetString("MNU_EDIT_FRIEND", resourceCulture);
            }
        }
        
        internal static string MNU_FILE {
            get {
                return ResourceManager.GetString("MNU_FILE", resourceCulture);
            }
        }
        
        internal static string MNU_OPENRECEIVEDFILES {
            get {
                return ResourceManager.GetString("MNU_OPENRECEIVEDFILES", resourceCulture);
            }
        }
        
        internal static string MNU_PARTNERS {
            get {
                return ResourceManager.GetString("MNU_PARTNERS", resourceCulture);
            }
        }
        
        internal static string MNU_PAUSETRANSFER {
            get {
                return ResourceManager.GetString("MNU_PAUSETRANSFER", resourceCulture);
            }
        }
        
        internal static string MNU_QUEUE {
            get {
                return ResourceManager.GetString("MNU_QUEUE", resourceCulture);
            }
        }
        
        internal static string MNU_RECOMMENDFILES {
            get {
                return ResourceManager.GetString("MNU_RECOMMENDFILES", resourceCulture);
            }
        }
        
        internal static string MNU_RESUMETRANSFER {
            get {
                return ResourceManager.GetString("MNU_RESUMETRANSFER", resourceCulture);
            }
        }
        
        internal static string MNU_SEND_FILE_TO_FRIEND {
            get {
                return ResourceManager.GetString("MNU_SEND_FILE_TO_FRIEND", resourceCulture);
            }
        }
        
        internal static string MNU_SENDFILES {
            get {
                return ResourceManager.GetString("MNU_SENDFILES", resourceCulture);
            }
        }
        
        internal static string MNU_SUSPEND_FRIEND {
            get {
                return ResourceManager.GetString("MNU_SUSPEND_FRIEND", resourceCulture);
            }
        }
        
        internal static string MNU_UNDO_DELETE {
            get {
                return ResourceManager.GetString("MNU_UNDO_DELETE", resourceCulture);
            }
        }
        
        internal static string MSG_ABORTFILES {
            get {
                return ResourceManager.GetString("MSG_ABORTFILES", resourceCulture);
            }
        }
        
        internal static string MSG_ABORTFILESTITLE {
            get {
                return ResourceManager.GetString("MSG_ABORTFILESTITLE", resourceCulture);
            }
        }
        
        internal static string MSG_DELETEPARTNER {
            get {
                return ResourceManager.GetString("MSG_DELETEPARTNER", resourceCulture);
            }
        }
        
        internal static string MSG_DELETEPARTNERTITLE {
            get {
                return ResourceManager.GetString("MSG_DELETEPARTNERTITLE", resourceCulture);
            }
        }
        
        internal static string MSG_DOWNLOADCOMPLETED {
            get {
                return ResourceManager.GetString("MSG_DOWNLOADCOMPLETED", resourceCulture);
            }
        }
        
        internal static string MSG_IPALREADYREGISTERED {
            get {
                return ResourceManager.GetString("MSG_IPALREADYREGISTERED", resourceCulture);
            }
        }
        
        internal static string MSG_NEWFILESWAITING {
            get {
                return ResourceManager.GetString("MSG_NEWFILESWAITING", resourceCulture);
            }
        }
        
        internal static string MSG_NEWFILESWAITINGTITLE {
            get {
                return ResourceManager.GetString("MSG_NEWFILESWAITINGTITLE", resourceCulture);
            }
        }
        
        internal static string MSG_NEWVERSION {
            get {
                return ResourceManager.GetString("MSG_NEWVERSION", resourceCulture);
            }
        }
        
        internal static string MSG_NEWVERSIONTITLE {
            get {
                return ResourceManager.GetString("MSG_NEWVERSIONTITLE", resourceCulture);
            }
        }
        
        internal static string MSG_PARTNERONLINE {
            get {
                return ResourceManager.GetString("MSG_PARTNERONLINE", resourceCulture);
            }
        }
        
        internal static string MSG_QUICKVIEWNOTPOSSIBLE {
            get {
                return ResourceManager.GetString("MSG_QUICKVIEWNOTPOSSIBLE", resourceCulture);
            }
        }
        
        internal static string MSG_SELECTPARTNER {
            get {
                return ResourceManager.GetString("MSG_SELECTPARTNER", resourceCulture);
            }
        }
        
        internal static string TXT_ADDRESS {
            get {
                return ResourceManager.GetString("TXT_ADDRESS", resourceCulture);
            }
        }
        
        internal static string TXT_COMMENT {
            get {
                return ResourceManager.GetString("TXT_COMMENT", resourceCulture);
            }
        }
        
        internal static string TXT_FILENAME {
            get {
                return ResourceManager.GetString("TXT_FILENAME", resourceCulture);
            }
        }
        
        internal static string TXT_IDONTKNOW {
            get {
                return ResourceManager.GetString("TXT_IDONTKNOW", resourceCulture);
            }
        }
        
        internal static string TXT_LASTSEEN {
            get {
                return ResourceManager.GetString("TXT_LASTSEEN", resourceCulture);
            }
        }
        
        internal static string TXT_NO {
            get {
                return ResourceManager.GetString("TXT_NO", resourceCulture);
            }
        }
        
        internal static string TXT_PARTNER {
            get {
                return ResourceManager.GetString("TXT_PARTNER", resourceCulture);
            }
        }
        
        internal static string TXT_PASSIVE {
            get {
                return ResourceManager.GetString("TXT_PASSIVE", resourceCulture);
            }
        }
        
        internal static string TXT_PERCENT {
            get {
                return ResourceManager.GetString("TXT_PERCENT", resourceCulture);
            }
        }
        
        internal static string TXT_RANK {
            get {
                return ResourceManager.GetString("TXT_RANK", resourceCulture);
            }
        }
        
        internal static string TXT_RECOMMENDFILESTOPARTNER {
            get {
                return ResourceManager.GetString("TXT_RECOMMENDFILESTOPARTNER", resourceCulture);
            }
        }
        
        internal static string TXT_SEGMENTS {
            get {
                return ResourceManager.GetString("TXT_SEGMENTS", resourceCulture);
            }
        }
        
        internal static string TXT_SENDFILETOPARTNER {
            get {
                return ResourceManager.GetString("TXT_SENDFILETOPARTNER", resourceCulture);
            }
        }
        
        internal static string TXT_SIZE {
            get {
                return ResourceManager.GetString("TXT_SIZE", resourceCulture);
            }
        }
        
        internal static string TXT_SPEED {
            get {
                return ResourceManager.GetString("TXT_SPEED", resourceCulture);
            }
        }
        
        internal static string TXT_STATUS {
            get {
                return ResourceManager.GetString("TXT_STATUS", resourceCulture);
            }
        }
        
        internal static string TXT_TIME {
            get {
                return ResourceManager.GetString("TXT_TIME", resourceCulture);
            }
        }
        
        internal static string TXT_TYPE {
            get {
                return ResourceManager.GetString("TXT_TYPE", resourceCulture);
            }
        }
        
        internal static string TXT_YES {
            get {
                return ResourceManager.GetString("TXT_YES", resourceCulture);
            }
        }
    }
}
