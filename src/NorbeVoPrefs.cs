/*
 * Keeps the list of license server names the user manages and stores it as XML in
 * BelneLia\TalbeRia\ALDASettings.xml under the user's roaming application data folder. All file
 * access goes through the IFileIO given to the constructor. Reading replaces the list from the
 * file. Writing saves the current list. Adding a server appends it and trims the list to 15
 * entries by dropping the oldest first. Failures are reported by returning false rather than by
 * throwing.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using TalbeRia.Interfaces;

namespace TalbeRia
{
    public class NorbeVoPrefs : INorbeVoPrefs
    {
        private static readonly string _prefFoldername = "TalbeRia";
        /// <summary>The preferrence internal constant file name.</summary>
        readonly static string _prefFilename = "ALDASettings.xml";
        // Element constants
        static readonly string _ALDAPrefs = "TalbeRiaPrefs";
        /// <summary>
        /// The saved file has a TalbeRiaPrefs root, one LicenseServers element below it, and one
        /// LicenseServer element per server with the server held in its Name attribute.
        /// </summary>
        static readonly string _listLicenseServers = "LicenseServers";
        static readonly string _licenseServer = "LicenseServer";
        // Attribute constants
        static readonly string _name = "Name";
        IFileIO _fileUtil;
        public NorbeVoPrefs(IFileIO fileUtil)
        {
            this._fileUtil = fileUtil;
        }

        public bool WritePrefs()
        {
            var prefFolder = this.PrefsFullPath;
            if (string.IsNullOrWhiteSpace(prefFolder))
            {
                return false;
            }
            // Trimming before building the XML keeps the file at 15 servers or fewer.
            this.TrimSize();

            var aldaPathPrefs = new XDocument(
                new XDeclaration("1.0", "utf-8", "yes"),
                    new XElement(_ALDAPrefs,
                                new XElement(_listLicenseServers,
                                    from slmServer in this.ColSlmServers.Cast<string>()
                                    select new XElement(_licenseServer, new XAttribute(_name, slmServer))
                                    )
                        )
                );
            var xmlContent = string.Empty;
            try
            {
                var sb = new StringBuilder();
                using (TextWriter tw = new StringWriter(sb))
                {
                    aldaPathPrefs.Save(tw);
                }
                xmlContent = sb.ToString();
                // Empty XML or a failed write through FileUtil both return false. Any exception
                // while saving is caught below and also gives false.
                if (string.IsNullOrWhiteSpace(xmlContent) || !this.FileUtil.WriteTextFile(prefFolder, xmlContent))
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
        public void AddServerToList(string serverName)
        {
            // Blank names and exact duplicates are skipped. Contains compares case-sensitively, so
            // "srv1" and "SRV1" are both kept.
            if (!string.IsNullOrWhiteSpace(serverName) && !this.ColSlmServers.Contains(serverName))
            {
                this.ColSlmServers.Add(serverName);
            }
            this.TrimSize();
        }

        public bool ReadPrefValsFromDisk()
        {
            var prefsFolder = this.PrefsFullPath;
            // A missing file returns false and leaves the current list as it is.
            if (string.IsNullOrWhiteSpace(prefsFolder) || !FileUtil.FileExists(prefsFolder))
            {
                return false;
            }
            try
            {
                var docXml = new XDocument();
                var xmlContent = string.Empty;
                if (!FileUtil.ReadTextFile(prefsFolder, ref xmlContent))
                {
                    return false;
                }
                // Malformed XML throws here and is caught below, so the list is cleared only after
                // a successful parse.
                docXml = XDocument.Parse(xmlContent);
                if (docXml == null)
                {
                    return false;
                }
                // The list is cleared and refilled. A LicenseServer element without a Name
                // attribute throws in the loop, which leaves only the names read before it and
                // returns false. No trim happens here, so a file with 20 entries loads all 20
                // until the next add or write.
                this.ColSlmServers.Clear();
                foreach (var sNewSlmServer in docXml.Descendants(_licenseServer).Select(lst => new { 
                    Name = lst.Attribute(_name).Value }))
                {
                    this.ColSlmServers.Add(sNewSlmServer.Name);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
        public ObservableCollection<string> ColSlmServers { get { return this._colSlmServers; } set { if (this._colSlmServers != value) { this._colSlmServers = value; } } }
        ObservableCollection<string> _colSlmServers = new ObservableCollection<string>();
        /// <summary>
        /// Recomputed on every read, which may create the folders. It is empty when no folder can
        /// be made, and WritePrefs and ReadPrefValsFromDisk then return false.
        /// </summary>
        public string PrefsFullPath { get { var appPath = GetAppPrefsFolder(); if (string.IsNullOrWhiteSpace(appPath)) { return string.Empty; } return Path.Combine(appPath, _prefFilename); } }
        public IFileIO FileUtil { get { return _fileUtil; } set { _fileUtil = value; } }
        /// <summary>
        /// This function gets the User's application data folder and appends the BelneLia subfolder, and the App name.
        /// </summary>
        /// <returns></returns>
        public static string GetAppPrefsFolder()
        {
            // Get application config folder path
            var appWorkFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // Any folder that cannot be found or created makes the result an empty string instead
            // of an exception. Creation errors are swallowed and then checked by testing whether
            // the folder exists.
            if(!Directory.Exists(appWorkFolder))
            {
                return string.Empty;
            }
            var userWorkBravilioFolder = Path.Combine(appWorkFolder, "BelneLia");
            if (!Directory.Exists(userWorkBravilioFolder))
            {
                try
                {
                    Directory.CreateDirectory(userWorkBravilioFolder);
                }
                catch
                {
                }
                if (!Directory.Exists(userWorkBravilioFolder))
                {
                    return string.Empty;
                }
            }
            var userWorkAldaFolder = Path.Combine(userWorkBravilioFolder, _prefFoldername);
            if (!Directory.Exists(userWorkAldaFolder))
            {
                try
                {
                    Directory.CreateDirectory(userWorkAldaFolder);
                }
                catch
                {
                }
                if (!Directory.Exists(userWorkAldaFolder))
                {
                    return string.Empty;
                }
            }
            return userWorkAldaFolder;
        }
        public void TrimSize()
        {
            // New names are appended, so index 0 is the oldest. With 17 servers, the first two
            // added are removed.
            while (this.ColSlmServers.Count > this._maxAllowedServers)
            {
                this.ColSlmServers.Remove(this.ColSlmServers[0]);
            }
        }
        int _maxAllowedServers = 15;
    }
}
