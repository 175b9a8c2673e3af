/*
 * Holds process-wide state and helpers: localized string lookup, fixed support and service
 * addresses, a lazily created upgrade spec factory, an override of the web methods URL read from a
 * text file beside the assembly, and an in-memory failure log. ReadConfigOverrideFile must run
 * before WebMethodUrl is read for the override to take effect. Messages passed to LogForFail are
 * masked, stamped when single-line, and appended to one shared StringBuilder that LogForFailSb
 * exposes.
 */
using System;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace TalbeRia
{
    public class Global
    {
        public static readonly string SupportTestDownloadUrl = "https://support.vendor.example/kb/search?SolutionType='ALL'&family=&product=&browse=0";
        /// <summary>
        /// Reads the TalbeRia.Strings resources embedded in this assembly; GetString is the only
        /// reader.
        /// </summary>
        private static ResourceManager _rm = new ResourceManager("TalbeRia.Strings", Assembly.GetExecutingAssembly());
        public static string GetString(string key)
        {
            string retVal = key;
            // Any exception from the resource lookup, such as missing resources, is swallowed and
            // the key itself is returned instead.
            try
            {
                retVal = _rm.GetString(key);
            }
            catch { }
            return retVal;
        }

        public static string AppTitle
        {
            get
            {
                return Global.GetString("AppTitle");
            }
        }
        public static readonly string UNIFIED_POOL_LICENSE_NAME = "SLM_Pool";
        public static readonly string CLicenseProfileLicName = "SLM_LicenseProfile";


        public static readonly string SupportUrl = "https://support.vendor.example/SupportPublic/centers.html";
        public static string WebMethodUrl = "https://support.vendor.example/SLMLicUpgradeV86/LogService.asmx";


        public static Version UpgradeToVersion
        {
            get
            {
                return new Version(12, 0, 0, 0);
            }
        }


        static BravilioBucketUpgradeSpecFactory _upgradeSpecFactory = null;
        public static BravilioBucketUpgradeSpecFactory UpgradeSpecFactory
        {
            get
            {
                // Created on first read; assigning null through the setter makes the next read
                // build a fresh instance.
                if (_upgradeSpecFactory == null)
                    _upgradeSpecFactory = new BravilioBucketUpgradeSpecFactory();

                return _upgradeSpecFactory;
            }

            set {
                _upgradeSpecFactory = value;
            }
        }

        public static void ReadConfigOverrideFile()
        {
            var webMethodUrl = string.Empty;

            try
            {
                // The file is looked for in the directory of the executing assembly, not the
                // working directory; any path or I/O exception is ignored and leaves no override.
                var filePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ALDAConfig.txt");
                if (File.Exists(filePath))
                {
                    foreach (var line in File.ReadAllLines(filePath))
                    {
                        var lineHeader = "WebMethodURL:";
                        // The header match ignores case and surrounding spaces, and when several
                        // lines match the last one wins; for example '  webmethodurl:  abc '
                        // yields 'abc'.
                        if (line.Trim().StartsWith(lineHeader, StringComparison.InvariantCultureIgnoreCase))
                        {
                            webMethodUrl = line.Trim().Substring(lineHeader.Length).Trim();
                        }
                    }
                }
            }
            catch
            {
            }

            if (!string.IsNullOrWhiteSpace(webMethodUrl))
            {                  
                var sb = new StringBuilder();
                sb.AppendLine("A substitute web methods URL has been specified in the ALDAConfig.txt configuration file");
                sb.AppendLine("");
                sb.AppendLine("Previous URL:\r\n" + Global.WebMethodUrl);
                sb.AppendLine("");
                sb.AppendLine("New URL:\r\n" + webMethodUrl);
                sb.AppendLine("");
                sb.AppendLine("Do you want to use the new URL?");

                var result = MessageBox.Show(sb.ToString(), AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Warning);
                // Yes replaces WebMethodUrl for the rest of the process; No keeps the old value
                // and then offers to shut the application down.
                if (result == MessageBoxResult.Yes)
                {
                    Global.WebMethodUrl = webMethodUrl;
                }
                else
                {
                    var exit = MessageBox.Show("Do you want to exit the application now?  Otherwise you will continue to use the old URL... ", AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (exit == MessageBoxResult.Yes)
                    {
                        Application.Current.Shutdown();
                    }
                }
            }
        }

        private static StringBuilder _logForFailSb = new StringBuilder();
        public static StringBuilder LogForFailSb
        {
            get { return Global._logForFailSb; }
        }
        public static void LogForFail(string msg)
        {

            msg = TalbeRia.Global.PrivacyMask(msg);
            var dtStamp = string.Format("[{0}] -->", DateTime.Now);
            var newMsg = string.Empty;
            // Text containing a carriage return, such as a whole multi-line reply, is appended as
            // is; single-line text gets a '[time] -->' prefix.
            if (msg.Contains("\r"))
            {
                newMsg = msg ?? "";
            }
            else
            {
                newMsg = dtStamp + " " + msg;
            }


            LogForFailSb.AppendLine(newMsg);
        }

        private static string PrivacyMask(string xml)
        {
            var tagLst = new string[] { "LoginName", "ServerName" };
            foreach (var tag in tagLst)
            {
                // Replaces the body of each LoginName and ServerName element whose text has no
                // whitespace with a fixed mask, e.g. <LoginName>abc</LoginName> becomes
                // <LoginName>XXXXXXXXXXXX</LoginName>.
                string pattern = @"<" + tag + ">[\\S]*</" + tag + ">";
                string replacement = "<" + tag + ">XXXXXXXXXXXX</" + tag + ">";
                xml = Regex.Replace(xml, pattern, replacement);
            }

            return xml;
        }
        
    }
}
