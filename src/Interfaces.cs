using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using System.Windows.Controls;
using TalbeRia.Interfaces;

namespace TalbeRia
{
    public class AddLicServerResults
    {
        public string ErrorMsg { get; set; }
        public IBravilioLicenseServer LicUpgrade { get; set; }
    }

    /// <summary>
    /// Gathers the input and output of one download and license generation run for a group.
    /// </summary>
    public class BravilioBucketFileDownloadResults  
    {
        public BravilioBucketFileDownloadResults(IUpdateWebLogger webLogger = null, IBravilioSupportAccount supportAccount = null)
        {
            this._webLogger = webLogger;
            this.SupportAccount = supportAccount;
        }
        public IBravilioSupportAccount SupportAccount { get{return this._supportAccount;} set{this._supportAccount = value;} }
        public string DownloadLocation { get; set; }
        public string Username { get; set; }
        public string UserPw { get; set; }
        public string ExtraInfo { get; set; }
        public string ErrorMsg { get; set; }
        public string XmlFileText { get; set; }
        public IBravilioBucket Bucket { get; set; }
        public Dictionary<string, IBravilioLicenseUpdate> DicGeneratedCustomLic;
        /// <summary>
        /// Needs SupportAccount to be set; the generated licenses are written into
        /// DicGeneratedCustomLic through the ref argument.
        /// </summary>
        public void GenerateCustomLic(ObservableCollection<IBravilioLicenseUpdate> updatesNeeded, ref string err)
        {
            this.SupportAccount.GenerateCustomLic(updatesNeeded, ref this.DicGeneratedCustomLic, this._webLogger, Bucket, ref err);
        }
        IUpdateWebLogger _webLogger;
        IBravilioSupportAccount _supportAccount;
    }
}

namespace TalbeRia.Interfaces
{
    /// <summary>
    /// Defines methods that must be implemented by an instance of a class, that will contain details abour an Bravilio Plant bucket.
    /// </summary>
    public interface IBravilioBucket : INotifyPropertyChanged
    {
        /// <summary>
        /// To handle cases where we have a Bucket Name as a blank string, which means Default..
        /// </summary>
        string BucketName { get; }
        string ServerName { get; }
        string SystemName { get; }
        bool IsTrial { get; }
        bool IsExpired { get; }
        bool IsAlmostExpired { get; }
        IBravilioLicense SLM_POOL_License { get; }
        /// <summary>
        /// A collection is kept in all cases (single unbucketed license, or license set).
        /// When we retrieve license information, we always store the current license even if there's only one license.
        /// As a result, the service will need to put its tentacle inside this collection and extract the info to display it...easy!
        /// </summary>
        ObservableCollection<IBravilioLicense> ColBravilioLic { get; set; }
        ObservableCollection<IBravilioLicenseUpdate> ColLicUpdatesToInstall { get; set; }
        ObservableCollection<IBravilioLicenseUpdate> ColLicUpdatesToGenerate { get; }
        BravilioBucketType BucketType { get; }
        IBravilioLicenseServer LicServer { get;}
        /// <summary>
        /// Setting it also refreshes the in-progress and error flags and the status message.
        /// </summary>
        BravilioBucketUpdateState BucketUpdateState { get; set; }
        string BravilioUpdateStateMsg { get; }
        string ErrorMsg { get; set; }
        bool ErrorOccurredInUpdate { get; }
        bool IsNotDoneGettingUpdates { get; }
        /// <summary>
        /// Indicates that a valid upgrade exists for this license
        /// </summary>
        bool IsUpdatable { get; }

        /// <summary>
        /// LOA with the downloaded and validated updates
        /// </summary>
        IBravilioBucketUpgradeSpec BucketUpgradeSpec { get; set; }
        /// <summary>
        /// If candidate updates are identified, we will list those updates here
        /// </summary>
        /// <param name="dicUpdates">The list of candidate updates we pulled down from the Internet.</param>
        void CheckUpdatesToBeInstalled(Dictionary<string, string> dicUpdates);

    }
    /// <summary>
    /// Defines methods that must be implemented by an instance of a class, that will contain details about an Bravilio License
    /// </summary>
    public interface IBravilioLicense : INotifyPropertyChanged
    {
        /// <summary>
        /// Bucket name for this license, or in case of single unbucketed license, always empty string (which means default bucket, since this license would be locked to the config file anyway)
        /// </summary>
        string Bucket { get; }
        IBravilioBucket BucketObj { get; set; }
        BravilioBucketUpdateState BucketUpdateStatus { get; }
        string License { get; }
        string DeathDate { get; }
        string BirthDate { get; }
        string ServerName { get; }
        string SystemName { get; }
        bool IsTrial { get; }
        bool IsExpired { get; }
        bool IsAlmostExpired { get; }
        int NumberOfLicenses { get; set; }
        int NumberOfTokens { get; set; }
    }

    public interface INorbeVoPrefs
    {
        /// <summary>
        /// This is the full string of <User>\BravilioTech\TalbeRia
        /// The local user's application data folder \TalbeRia.
        /// </summary>
        string PrefsFullPath { get; }
        /// <summary>
        /// This collection holds all server names for servers that we're managing
        /// </summary>
        ObservableCollection<string> ColSlmServers { get; set; }

        /// <summary>
        /// Returns false when the file is missing, unreadable or not valid XML; the server list is
        /// left unchanged in those cases.
        /// </summary>
        bool ReadPrefValsFromDisk();
        /// <summary>
        /// Method call to have the preferences object write itself to disk.
        /// </summary>
        bool WritePrefs();
        /// <summary>
        /// Ignores blank and duplicate names, then trims the list to its size limit.
        /// </summary>
        void AddServerToList(string serverName);
        IFileIO FileUtil { get; set; }
        /// <summary>
        /// Drops the oldest entries until the list fits the maximum.
        /// </summary>
        void TrimSize();
    }
    /// <summary>
    /// Defines methods that must be implemented by an instance of a class that will contain details about an Bravilio License Update
    /// </summary>
    public interface IBravilioLicenseUpdate
    {
        string Name { get; set; }
        string BucketName { get; set; }
        string LicenseData { get; set; }
        /// <summary>
        /// New updates start as NotInstalledYet.
        /// </summary>
        LicenseUpdateResult UpdateStatus { get; set; }
        string ErrorMsg { get; set; }
        int NumUsers { get; set; }
        /// <summary>
        /// List of filters as to what Bucket Types this update can be installed on.
        /// By default, this update will be installable on all Bucket types.
        /// </summary>
        List<BravilioBucketType> BucketTypeInstallFilters { get; set; }
    }
    /// <summary>
    /// This is the details from one downloaded Bucket Upgrade XML file.
    /// </summary>
    public interface IBravilioBucketFileDownloadResults
    {
        Dictionary<string, IBravilioLicenseUpdate> DicGeneratedCustomLic { get; set; }
        //
        // Summary:
        //     The download location, folder name or web site URL.
        string DownloadLocation { get; set; }
        //
        // Summary:
        //     Details error message if a download was attempted.
        string ErrorMsg { get; set; }
        //
        // Summary:
        //     The history of web URLs used to navigate to and download
        //     the upgrade XML file.
        IUpdateWebLogger HistoricWebsiteList { get; }
        IBravilioBucket Bucket { get; set; }
        void GenerateCustomLic(ObservableCollection<IBravilioLicenseUpdate> updatesNeeded, ref string err);
        void UpdateIsUpgradeAvailable();
    }

    public interface IBravilioSupportAccount
    {
        IBravilioFileDownloader FileDownloader { get; }
        void GenerateCustomLic(ObservableCollection<IBravilioLicenseUpdate> updatesNeeded, ref Dictionary<string, IBravilioLicenseUpdate> dicGeneratedCustomLic, IUpdateWebLogger webLogger, IBravilioBucket bucket, ref string err);
    }

    public interface IUpdateWebLogger
    {
        /// <summary>
        /// The logon's credentials; set before GetUserSession and used by every later call.
        /// </summary>
        string Username { get; set; }
        string UserPw { get; set; }
        /// <summary>
        /// Null when the service can't be reached, false when it refuses the logon, true when it
        /// opened a session; email then holds the address from its answer.
        /// </summary>
        bool? GetUserSession(string username, string buildVersion, ref string email);
        void SetUserSessionEnd();
        /// <summary>
        /// Each report is true when the service took it.
        /// </summary>
        bool SaveSLMServers(ObservableCollection<IBravilioLicenseServer> servers);
        bool SaveSLMVerificationState(ObservableCollection<IBravilioLicenseServer> servers);
        bool SaveSLMInstalledState(ObservableCollection<IBravilioLicenseServer> servers);
        bool SaveSLMUpdateSummary(ObservableCollection<IBravilioLicenseServer> servers);
        /// <summary>
        /// Asks for every update in dicUpdates (name and NumUsers). On success each update's
        /// LicenseData holds its license string; on failure err holds the service's reason.
        /// </summary>
        bool GenerateLicKeys(string systemName, int bucketNumber, string lockCode, bool isStandAlone, int keyLifeTime, byte logEncryptLevel,
            DateTime expiry, string baseNumber, ref Dictionary<string, IBravilioLicenseUpdate> dicUpdates, ref string err);
        void AddToWebRequestHistory(string urlText, string processNameInForm = "");
        /// <summary>
        /// Takes the full history of all web page URLs, and their associated coded values, and their form names or processing instructions as a whole string.
        /// </summary>
        /// <returns>The string with all HREF URLs followed by decoded values, using a ' ' delimiter.</returns>
        string GetWebRequestHistory();
    }

    public interface IBravilioLicenseServer
    {
        string ServerName { get; set; }
        string SystemName { get; set; }
        string VendorInfoString { get; set; }
        int LockType { get; set; }
        string LockCode { get; set; }
        bool IsStandAlone { get; set; }
        int? KeyLifeTime { get; set; }
        byte? LogFileEncryptionLevel { get; set; }
        ObservableCollection<IBravilioBucket> ColBravilioLicBucket { get; set; }
        BravilioLicInstallState InstallState { get; set; }
        int InstallProgress { get; set; }
        bool IsTrialServer { get; }
        bool IsExpiredServer { get; }
        bool IsAlmostExpiredServer { get; }
        string ErrorMsg { get; set; }
        Version SlmVersion { get; set; }
        int SystemCount { get; set; }
    }

    /// <summary>
    /// The rules of one bucket type: when a bucket is of that type and which licenses it should get.
    /// </summary>
    public interface IBravilioBucketUpgradeSpec
    {
        BravilioBucketType BucketType { get; }
        /// <summary>
        /// The spec types that must be checked before this one.
        /// </summary>
        List<Type> CheckValidAfter { get; }
        bool IsValid(ObservableCollection<IBravilioLicense> licenses);
        List<BravilioLicSpec> GetLicToAdd(ObservableCollection<IBravilioLicense> licenses);
        /// <summary>
        /// The names of the licenses that IsValid looks at.
        /// </summary>
        List<string> GetLicUsedForValidationChecks();
    }

    public interface IBravilioFileDownloader
    {
        string DownloadTextFileFromWeb(string url, string username, string pw, ref bool canPing, ref string err);
    }

    public interface IFileIO
    {
        bool WriteTextFile(string filename, string textToWrite);
        bool ReadTextFile(string filename, ref string fileContents);
        bool CopyFile(string source, string dest, ref string errInfo);
        bool CheckFolWriteAccess(string folPath);
        string GetLocalMachineName();
        bool FileExists(string fn);
        bool IsConnectedToInternet();
    }

    public interface ISLMBucketInfo
    {
        bool InitSentinel();
        void CleanupSentinel();
        void GetBucketList(string server, ref List<string> buckets, ref string error);
        void GetMandatoryLicInfoFromServerBucket(string server, string bucket, ref List<LicenseInfo> licInfoLst, ref string error, ref int numLicOnServer);
        void GetMissingLicenses(string server, IBravilioBucket bucketObj, ref List<string> lstMissingKeys, ref string error);
    }

    public interface IDllDeployer
    {
        bool IsDeployedOk { get; }
        void CleanupDlls();
    }

    public interface ICloseRequester
    {
        event EventHandler OnCloseRequest;
        void RequestCloseNow();
    }

    public interface IInteraction
    {
        bool ConfirmClose();
        bool YesNoQuestionMsgbox(string question, bool defaultYes);
        /// <summary>
        /// Returns "" when the user cancels.
        /// </summary>
        string PromptToSaveTextFile(string title);
        void SimpleMsgError(string msg);
        void SimpleMsgOK(string msg);
    }

    public interface ILocalServerChecker
    {
        bool IsLocalLicServer { get; }
        bool Ping(string host);
    }

    /// <summary>
    /// The Sentinel RMS client library's calls; each returns the library's status, 0 on success.
    /// </summary>
    public interface ISLM
    {
        int VLSinitialize();
        int VLScleanUp();
        int VLSerrorHandle(bool on);
        int VLSdisableLocalRenewal();
        int VLSsetContactServer(string server);
        int VLSgetVersions(string featureName, int bufferSize, StringBuilder versions, StringBuilder error);
        int WrapperVLSgetFeatureInfo(string name, string version, int index, string unitName, ref VLSFeatureInfo featureInfo);
        int WrapperVLSgetServerInfo(string server, ref VLSservInfo servInfo);
        int WrapperVLSgetLeaderServerName(StringBuilder leaderName, int leaderNameLength);
        int VLSaddFeatureToFile(string license, string path, string machine, ref CHALLENGE challenge);
        bool IsSuccessCode(int status);
        bool IsSuccessCode(uint status);
    }
}
