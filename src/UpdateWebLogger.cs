/*
 * Builds form posts for the support site's log service and turns its XML answers into results.
 * Every public call except the history methods goes through CallWebMethod. CallWebMethod records
 * the URL in the request history and writes the caller's fields to the failure log. Only after
 * that does it add Username and UserPw, post, and parse the reply. GetUserSession sets Username
 * before its own post, so that call and later ones carry the name, and each report names it too.
 * GetValue and IsTrue read answers by local element name, so the service's namespace is ignored.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using TalbeRia.Interfaces;

namespace TalbeRia
{
    /// <summary>
    /// Client of the support site's log service (an ASMX service, HTTP POST binding): each call
    /// posts form fields with the logon's credentials to &lt;url&gt;/&lt;MethodName&gt; and reads
    /// the XML answer.
    /// </summary>
    public class UpdateWebLogger : IUpdateWebLogger
    {
        /// <summary>
        /// The base address of the service; a trailing slash is trimmed before the method name is
        /// appended, so a base with a slash and one without give the same URL.
        /// </summary>
        private readonly string _webMethodUrl;
        private readonly ISLM _slm;
        /// <summary>
        /// Shared between callers under a lock on the list itself; entries are only ever added, so
        /// it keeps every request made through this object.
        /// </summary>
        private readonly List<string> _webRequestHistory = new List<string>();

        public UpdateWebLogger(string webMethodUrl, ISLM slm)
        {
            _webMethodUrl = webMethodUrl;
            _slm = slm;
        }

        public string Username { get; set; }
        public string UserPw { get; set; }

        /// <summary>
        /// Returns null when the service couldn't be reached or gave no XML, and false when IsValid
        /// isn't the text true. Otherwise it returns true, and only then is email changed: set to
        /// the Email text, or to "" when that element is missing.
        /// </summary>
        public bool? GetUserSession(string username, string buildVersion, ref string email)
        {
            // Set before the call because CallWebMethod posts Username as the userName field.
            Username = username;
            var answer = CallWebMethod("GetUserSession", new NameValueCollection { { "buildVersion", buildVersion } });
            if (answer == null)
            {
                return null;
            }
            if (!IsTrue(answer, "IsValid"))
            {
                return false;
            }
            email = GetValue(answer, "Email") ?? string.Empty;
            return true;
        }

        public void SetUserSessionEnd()
        {
            // The answer is discarded, so the caller isn't told whether the session end was
            // accepted.
            CallWebMethod("SetUserSessionEnd", new NameValueCollection());
        }

        public bool SaveSLMServers(ObservableCollection<IBravilioLicenseServer> servers)
        {
            return SaveReport("SaveSLMServers", servers);
        }

        public bool SaveSLMVerificationState(ObservableCollection<IBravilioLicenseServer> servers)
        {
            return SaveReport("SaveSLMVerificationState", servers);
        }

        public bool SaveSLMInstalledState(ObservableCollection<IBravilioLicenseServer> servers)
        {
            return SaveReport("SaveSLMInstalledState", servers);
        }

        public bool SaveSLMUpdateSummary(ObservableCollection<IBravilioLicenseServer> servers)
        {
            return SaveReport("SaveSLMUpdateSummary", servers);
        }

        /// <summary>
        /// On success every update in dicUpdates gets its license string in LicenseData; an update
        /// that the answer lacks fails the whole call.
        /// </summary>
        public bool GenerateLicKeys(string systemName, int bucketNumber, string lockCode, bool isStandAlone, int keyLifeTime, byte logEncryptLevel,
            DateTime expiry, string baseNumber, ref Dictionary<string, IBravilioLicenseUpdate> dicUpdates, ref string err)
        {
            // Each pending update becomes one License element carrying its name and user count,
            // and the whole list is sent unindented as a single form field.
            var licenses = new XElement("Licenses", dicUpdates.Values.Select(up =>
                new XElement("License", new XAttribute("Name", up.Name), new XAttribute("NumUsers", up.NumUsers))));
            // Numbers and the flag go as their ToString text, so isStandAlone is sent as True or
            // False. expiry is sent as year-month-day, with its time of day dropped.
            var fields = new NameValueCollection
            {
                { "systemName", systemName },
                { "bucketNumber", bucketNumber.ToString() },
                { "lockCode", lockCode },
                { "isStandAlone", isStandAlone.ToString() },
                { "keyLifeTime", keyLifeTime.ToString() },
                { "logEncryptLevel", logEncryptLevel.ToString() },
                { "expiry", expiry.ToString("yyyy-MM-dd") },
                { "baseNumber", baseNumber },
                { "licenses", licenses.ToString(SaveOptions.DisableFormatting) }
            };
            var answer = CallWebMethod("GenerateLicKeys", fields);
            if (answer == null)
            {
                // An unreachable service gets a localized message here. A refusal instead copies
                // the service's Error text, which is null when the answer has no Error element.
                err = Global.GetString("UnableToContactBravilioServer");
                return false;
            }
            if (!IsTrue(answer, "Success"))
            {
                err = GetValue(answer, "Error");
                return false;
            }
            // Names in the answer must be unique ignoring case, since ToDictionary throws on a
            // duplicate; the lookup below ignores case too.
            var generated = answer.Descendants().Where(el => el.Name.LocalName == "License")
                                  .ToDictionary(el => (string)el.Attribute("Name"), el => el.Value.Trim(), StringComparer.OrdinalIgnoreCase);
            foreach (var update in dicUpdates.Values)
            {
                string licenseData;
                // Updates checked before a missing one keep the LicenseData already set. For
                // example, with updates A and B and an answer holding only A, A gets its data,
                // then B returns false.
                if (!generated.TryGetValue(update.Name, out licenseData) || string.IsNullOrWhiteSpace(licenseData))
                {
                    err = Global.GetString("SomeLicensesWereNotGenerated");
                    return false;
                }
                update.LicenseData = licenseData;
            }
            return true;
        }

        /// <summary>
        /// The default empty process name still leaves a trailing space on the entry.
        /// </summary>
        public void AddToWebRequestHistory(string urlText, string processNameInForm = "")
        {
            lock (_webRequestHistory)
            {
                _webRequestHistory.Add(urlText + " " + processNameInForm);
            }
        }

        public string GetWebRequestHistory()
        {
            lock (_webRequestHistory)
            {
                // Gives "" while no request has been recorded.
                return string.Join(" ", _webRequestHistory);
            }
        }

        /// <summary>
        /// The report names the user and each server in LoginName and ServerName elements, which
        /// the diagnostic log masks.
        /// </summary>
        private bool SaveReport(string methodName, ObservableCollection<IBravilioLicenseServer> servers)
        {
            // One nested tree: for each server its state, and for each bucket its licenses and the
            // updates to install, as attributes converted to text by LINQ to XML.
            var report = new XElement("SLMReport",
                new XElement("LoginName", Username),
                new XElement("Servers", servers.Select(srv => new XElement("Server",
                    new XElement("ServerName", srv.ServerName),
                    new XElement("SystemName", srv.SystemName),
                    new XElement("SlmVersion", srv.SlmVersion),
                    new XElement("InstallState", srv.InstallState),
                    new XElement("ErrorMsg", srv.ErrorMsg),
                    new XElement("Buckets", srv.ColBravilioLicBucket.Select(bucket => new XElement("Bucket",
                        new XAttribute("Name", bucket.BucketName),
                        new XAttribute("Type", bucket.BucketType),
                        new XAttribute("State", bucket.BucketUpdateState),
                        bucket.ColBravilioLic.Select(lic => new XElement("License",
                            new XAttribute("Name", lic.License),
                            new XAttribute("Expires", lic.DeathDate),
                            new XAttribute("NumLic", lic.NumberOfLicenses),
                            new XAttribute("NumTokens", lic.NumberOfTokens))),
                        bucket.ColLicUpdatesToInstall.Select(up => new XElement("Update",
                            new XAttribute("Name", up.Name),
                            new XAttribute("Status", up.UpdateStatus))))))))));
            var answer = CallWebMethod(methodName, new NameValueCollection { { "report", report.ToString(SaveOptions.DisableFormatting) } });
            // Success needs an answer whose first element named boolean holds true; a missing
            // element gives false.
            return answer != null && IsTrue(answer, "boolean");
        }

        /// <summary>
        /// Returns the answer, or null when the service could not be reached or gave no XML. The
        /// request goes to the diagnostic log without the password.
        /// </summary>
        private XDocument CallWebMethod(string methodName, NameValueCollection fields)
        {
            var url = _webMethodUrl.TrimEnd('/') + "/" + methodName;
            AddToWebRequestHistory(url, methodName);
            var logMsg = new StringBuilder(methodName);
            // Only the caller's fields are logged; userName and password are added afterwards, so
            // the log line never carries the password.
            foreach (string key in fields)
            {
                logMsg.AppendFormat(" {0}={1}", key, fields[key]);
            }
            Global.LogForFail(logMsg.ToString());

            // Add changes the caller's collection; each caller in this class passes a fresh one,
            // so fields don't pile up across calls.
            fields.Add("userName", Username);
            fields.Add("password", UserPw);
            try
            {
                using (var client = new WebClient())
                {
                    // The fields are sent url-encoded as a form body; an HTTP error status throws
                    // WebException and lands in the catch, giving null.
                    var answer = client.UploadValues(url, "POST", fields);
                    // The reply is read as UTF-8; a reply that isn't XML throws in Parse and also
                    // gives null.
                    return XDocument.Parse(Encoding.UTF8.GetString(answer));
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged, not the request, so the failure entry
                // carries no credentials.
                Global.LogForFail(methodName + " failed: " + e.Message);
                return null;
            }
        }

        private static string GetValue(XDocument answer, string elementName)
        {
            // Matches by local name at any depth, ignoring namespace, and takes the first match in
            // document order.
            var element = answer.Descendants().FirstOrDefault(el => el.Name.LocalName == elementName);
            return element == null ? null : element.Value;
        }

        private static bool IsTrue(XDocument answer, string elementName)
        {
            // Null, or any text other than true, gives false; for example True or TRUE passes and
            // 1 fails.
            return string.Compare(GetValue(answer, elementName), "true", StringComparison.OrdinalIgnoreCase) == 0;
        }
    }
}
