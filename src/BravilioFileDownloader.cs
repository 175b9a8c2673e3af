using System;
using System.Net;
using TalbeRia.Interfaces;

namespace TalbeRia
{
    /// <summary>
    /// Downloads text from the support site with the user's credentials.
    /// </summary>
    public class BravilioFileDownloader : IBravilioFileDownloader
    {
        /// <summary>
        /// Returns the text, or "" with err set on failure. canPing is set false only when the host
        /// could not be reached at all, and is left alone otherwise.
        /// </summary>
        public string DownloadTextFileFromWeb(string url, string username, string pw, ref bool canPing, ref string err)
        {
            try
            {
                using (var client = new WebClient())
                {
                    client.Credentials = new NetworkCredential(username, pw);
                    return client.DownloadString(url);
                }
            }
            catch (WebException e)
            {
                err = e.Message;
                if (e.Status == WebExceptionStatus.NameResolutionFailure || e.Status == WebExceptionStatus.ConnectFailure)
                {
                    canPing = false;
                }
            }
            catch (Exception e)
            {
                err = e.Message;
            }
            return string.Empty;
        }
    }
}
