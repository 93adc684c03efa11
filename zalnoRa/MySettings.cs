using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace zalnoRa
{
    /// <summary>
    /// The server's settings. Load reads "Name=Value" lines, one field each, from the settings
    /// file when there is one; fields it doesn't name keep these defaults.
    /// </summary>
    public class MySettings
    {
        public const string SETTINGS_FILE = "zalnoRa.settings";

        public string IPAddress = "0.0.0.0";
        public int PortNumber = 119;
        public int IdleTimeoutMins = 0;

        public bool UseListCache = false;
        public int SendTransferBlockSize = 0;   // -1 line by line, 0 all at once, n in blocks of n chars
        public int RefreshPageSize = 0;         // 0 takes the service's maximum page size
        public bool EnableListCloseSession = false;
        public bool EnableNewGroups = true;
        public bool EnableSmartNewGroups = false;
        public bool EnableNewsgroupRemoval = false;
        public bool EnableSessionTrace = false;

        public bool EnableReplyPrefix = true;
        public bool EnableReplyID = false;
        public string LoginID = "";
        public string AlternateReplyID = "";
        public bool EnableUserStatus = true;
        public string RFCFromTemplate = null;   // null takes "\"{from}\" <>"
        public bool EnableForumInfo = false;
        public string ForumInfoTemplate = "";   // {info} stands for the attributes
        public string CSSSourceFragment = "";   // a <style> block or a file name
        public string CSSMailView = "";

        public static MySettings Load(string fileName = SETTINGS_FILE)
        {
            MySettings settings = new MySettings();
            if (File.Exists(fileName))
            {
                foreach (string line in File.ReadAllLines(fileName))
                {
                    string[] nv = line.Split(new char[] { '=' }, 2);
                    FieldInfo fi = typeof(MySettings).GetField(nv[0].Trim());
                    if (nv.Length == 2 && fi != null)
                        fi.SetValue(settings, Convert.ChangeType(nv[1], fi.FieldType, CultureInfo.InvariantCulture));
                }
            }
            return settings;
        }
    }
}
