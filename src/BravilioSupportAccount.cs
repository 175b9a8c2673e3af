/*
 * Checks support account credentials by downloading a test text, and prepares license key
 * generation for one bucket. ValidateAccount turns the downloader's reachability flag and error
 * text into one of three results. GenerateCustomLic checks the bucket's number, the server's key
 * settings and the expiration date, then fills a dictionary of updates keyed by name from the
 * bucket. It also splits the server's lock code into a base number and a code part and hands
 * everything to the logger's GenerateLicKeys. Failures it detects are reported through the ref err
 * string.
 */
using TalbeRia.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace TalbeRia
{
    public class BravilioSupportAccount : IBravilioSupportAccount, INotifyPropertyChanged
    {
        /// <summary>
        /// The fields are volatile, so each read sees the latest value written by any thread.
        /// </summary>
        private volatile IBravilioFileDownloader _fileDownloader = null;
        private volatile string _commonLicXml = "";
        private volatile string _commonLicError = "";
        private volatile string _commonLicLocation = "";
        private volatile string _supportTestUrl = "";

        public BravilioSupportAccount(IBravilioFileDownloader downloader)
        {
            FileDownloader = downloader;
        }

        #region IBravilioSupportAccount Members

        public string SupportTestDownloadUrl { get => _supportTestUrl; set { if (string.CompareOrdinal(_supportTestUrl, value) != 0) { _supportTestUrl = value; OnPropChanged("SupportTestDownloadUrl"); } } }

        /// <summary>
        /// Lazy default: a null downloader, whether passed to the constructor or set later, is
        /// replaced by a new BravilioFileDownloader on the next read.
        /// </summary>
        public IBravilioFileDownloader FileDownloader { get { if (_fileDownloader == null) { _fileDownloader = new BravilioFileDownloader(); } return _fileDownloader; } set { _fileDownloader = value; } }

        public AccountValidationResult ValidateAccount(string username, string pw)
        {
            // A blank user name or password fails at once, without contacting the server.
            if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(pw))
            {
                return AccountValidationResult.ValidationFailed;
            }

            string sResult = string.Empty;
            string err = string.Empty;
            // Starts true, so only the downloader clearing it through the ref argument reports the
            // server as unreachable.
            bool bCanPingServer = true;

            sResult = FileDownloader.DownloadTextFileFromWeb(Global.SupportTestDownloadUrl, username, pw, ref bCanPingServer, ref err);
            // Reachability is checked first, so an unreachable server gives ServerNotFound even if
            // err is also set.
            if (!bCanPingServer)
            {
                return AccountValidationResult.ServerNotFound;
            }
            else if (sResult.Length == 0 && !string.IsNullOrWhiteSpace(err))
            {
                // An empty download with an error message fails validation. An empty result
                // without an error, or any non-empty result, passes.
                return AccountValidationResult.ValidationFailed;
            }

            return AccountValidationResult.ValidationPassed;
        }

        public void GenerateCustomLic(ObservableCollection<IBravilioLicenseUpdate> updatesNeeded, ref Dictionary<string, IBravilioLicenseUpdate> dicUpdateInfo,
            IUpdateWebLogger logger, IBravilioBucket bucket, ref string err)
        {
            // Returns before touching dicUpdateInfo, so on this path the caller's dictionary is
            // left as it was.
            if (updatesNeeded == null || updatesNeeded.Count == 0)
            {
                err = Global.GetString("NothingFoundToUpdate");
                return;
            }

            // From here on, the caller's dictionary is replaced, so any later early return hands
            // back an empty dictionary along with err.
            dicUpdateInfo = new Dictionary<string, IBravilioLicenseUpdate>();

            int bucketNumber = 0;
            // A blank name, or "default" in any letter case, keeps bucket number 0. Other names
            // must be integers: for example, "3" gives 3, while "A" stops with an error.
            if (!string.IsNullOrWhiteSpace(bucket.BucketName) && string.Compare(bucket.BucketName, "default", true) != 0)
            {
                // not default bucket, save the generated Key to the respective bucket
                int iResult = 0;
                if (!int.TryParse(bucket.BucketName, out iResult))
                {
                    err = Global.GetString("ErrorRetrievingBucketNumber");
                    return;
                }
                bucketNumber = iResult;
            }

            //determine the number of days before expiration
            if (bucket.LicServer == null || !(bucket.LicServer.KeyLifeTime.HasValue && bucket.LicServer.LogFileEncryptionLevel.HasValue))
            {
                err = Global.GetString("ErrorRetrievingLicInfoFromBucket");
                return;
            }

            DateTime dtExp;
            if (!DateTime.TryParse(bucket.SLM_POOL_License.DeathDate, out dtExp))
            {
                err = Global.GetString("ErrorRetrievingLicExpInfo");
                return;
            }

            // For a Local or Unspecified parsed date, this difference is the local UTC offset.
            // With an offset of +2 hours, a parsed 10:00 gives an offset of 2 hours, and
            // dtLocalExp becomes 08:00.
            TimeSpan localOffsetFromUTC = dtExp - dtExp.ToUniversalTime();
            //use the local time for expiration
            DateTime dtLocalExp = dtExp.Subtract(localOffsetFromUTC);

            if (bucket.ColLicUpdatesToInstall == null || bucket.ColLicUpdatesToInstall.Count == 0)
            {
                err = Global.GetString("ErrorRetrievingLicInfoFromBucket");
                return;
            }

            //collect the updates to install from the bucket
            for (int i = 0; i < bucket.ColLicUpdatesToInstall.Count; i++)
            {
                // Indexer assignment keeps the last update when two share a Name, instead of
                // throwing as Add would.
                dicUpdateInfo[bucket.ColLicUpdatesToInstall[i].Name] = bucket.ColLicUpdatesToInstall[i];
            }

            string lockCode = bucket.LicServer.LockCode;
            // Everything from the first $ onward is dropped from the lock code before splitting.
            int len = lockCode.IndexOf("$");
            if (len > -1)
            {
                lockCode = lockCode.Substring(0, len);
            }

            string baseNumber = "0x";
            int iChildIndex = lockCode.LastIndexOf("-");
            if (iChildIndex > -1)
            {
                if (iChildIndex < lockCode.Length - 1)
                {
                    // Trace: "12-ABCD$X" becomes "12-ABCD", and the last dash is at index 2. The
                    // prefix "12" is padded to "012", giving baseNumber "0x012", and lockCode
                    // becomes "ABCD". A prefix of three or more characters is used as it is.
                    baseNumber += (iChildIndex < 3 ? lockCode.Substring(0, iChildIndex).PadLeft(3, '0') : lockCode.Substring(0, iChildIndex));
                    lockCode = lockCode.Substring(iChildIndex + 1);
                }
                else
                {
                    // A trailing dash leaves baseNumber as "0x" and an empty lock code. With no
                    // dash at all, baseNumber stays "0x" and the whole lock code is passed on.
                    lockCode = "";
                }
            }

            //dictionary ready, so let's go ahead and generate the keys
            if (!logger.GenerateLicKeys(bucket.SystemName, bucketNumber, lockCode, bucket.LicServer.IsStandAlone,
                            bucket.LicServer.KeyLifeTime.Value, bucket.LicServer.LogFileEncryptionLevel.Value, dtLocalExp,
                            baseNumber, ref dicUpdateInfo, ref err))
            {
                // Keeps the logger's own error text when it set one, and falls back to a generic
                // message otherwise. On success, err is left untouched.
                if (string.IsNullOrWhiteSpace(err))
                {
                    err = Global.GetString("ErrorGeneratingNewLicenses");
                }
                return;
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        #endregion
    }
}
