// Stand-in for the vendor's support log web service (LogService.asmx), which can't be had here.
// It serves the service's methods through ASMX's HTTP POST binding on 127.0.0.1, at the port given
// as its argument: it stands in for the sign-in by opening a session for any non-blank user name
// and password, keeps each report it is sent, and refuses every license request, since it stands
// in for the vendor's license issuing and makes no license.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace LogService
{
    public static class Program
    {
        private static readonly XNamespace Ns = "http://tempuri.org/";
        private static readonly Dictionary<string, string> OpenSessions = new Dictionary<string, string>();
        private static readonly List<XDocument> Reports = new List<XDocument>();

        public static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
            listener.Start();
            Console.WriteLine("log service stand-in listening on port " + args[0]);
            while (true)
            {
                var context = listener.GetContext();
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                var answer = Answer(context.Request.Url.Segments[^1], HttpUtility.ParseQueryString(body));
                context.Response.StatusCode = answer == null ? 404 : 200;
                if (answer != null)
                {
                    var bytes = Encoding.UTF8.GetBytes(answer.ToString());
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                context.Response.Close();
            }
        }

        private static XElement Answer(string method, System.Collections.Specialized.NameValueCollection form)
        {
            var user = form["userName"];
            var password = form["password"];
            string openPassword;
            var inSession = user != null && OpenSessions.TryGetValue(user, out openPassword) && openPassword == password;
            switch (method)
            {
                case "GetUserSession":
                    var signedIn = !string.IsNullOrWhiteSpace(user) && !string.IsNullOrWhiteSpace(password);
                    if (signedIn)
                    {
                        OpenSessions[user] = password;
                    }
                    return new XElement(Ns + "UserSession", new XElement(Ns + "IsValid", signedIn), new XElement(Ns + "Email", ""));
                case "SetUserSessionEnd":
                    return Boolean(inSession && OpenSessions.Remove(user));
                case "SaveSLMServers":
                case "SaveSLMVerificationState":
                case "SaveSLMInstalledState":
                case "SaveSLMUpdateSummary":
                    return Boolean(inSession && KeepReport(form["report"]));
                case "GenerateLicKeys":
                    var reason = inSession ? "This stand-in of the log service issues no licenses." : "No open session.";
                    return new XElement(Ns + "LicKeys", new XElement(Ns + "Success", false), new XElement(Ns + "Error", reason));
                default:
                    return null;
            }
        }

        private static bool KeepReport(string report)
        {
            try
            {
                Reports.Add(XDocument.Parse(report));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static XElement Boolean(bool value)
        {
            return new XElement(Ns + "boolean", value);
        }
    }
}
