/*
 * Holds one bucket on a license server: its names, its licenses and the state of fetching updates
 * for it, all announced through PropertyChanged for data binding. Trial and expiry flags come from
 * the bucket's SLM_POOL license. When that license is missing they are false. Reading IsUpdatable
 * asks Global.UpgradeSpecFactory for a spec matching ColBravilioLic and stores it in
 * BucketUpgradeSpec, and BucketType reads that stored spec, so BucketType stays NotDetermined
 * until IsUpdatable has been read. While the update state is in progress, a 250 ms DispatcherTimer
 * keeps re-announcing BucketUpdateState.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using System.Windows.Threading;
using System.Xml;
using TalbeRia.Interfaces;

namespace TalbeRia
{
    public class BravilioBucket : INotifyPropertyChanged, IBravilioBucket
    {
        /// <summary>
        /// The timer is made here but left off; only the BucketUpdateState setter switches it on. A
        /// DispatcherTimer ticks on the dispatcher of the thread that creates it, so a bucket
        /// should be built on the thread its views bind from.
        /// </summary>
        public BravilioBucket(string serverName, string systemName, string bucketName, IBravilioLicenseServer licServer)
        {
            this.ServerName = serverName;
            this.SystemName = systemName;
            this.BucketName = bucketName;
            this._licServer = licServer;
            this._timerForAnimation = new DispatcherTimer();
            this._timerForAnimation.Interval = new TimeSpan(0, 0, 0, 0, 250);
            this._timerForAnimation.Tick += this.OnTimerForAnimationTick;
            this._timerForAnimation.IsEnabled = false;
        }
        /// <summary>
        /// A blank or whitespace name reads back as "Default", while the field keeps the raw value,
        /// so the setter compares against the raw value and not against the "Default" shown.
        /// </summary>
        public string BucketName
        {
            get { return (!string.IsNullOrWhiteSpace(this._bucketName)) ? this._bucketName : "Default"; }
            private set { if (string.CompareOrdinal(value, this._bucketName) != 0) { this._bucketName = value; this.OnPropChanged("BucketName"); } }
        }
        public string ServerName
        {
            get { return this._serverName; }
            private set { if (string.CompareOrdinal(value, this._serverName) != 0) { this._serverName = value; this.OnPropChanged("ServerName"); } }
        }
        public string SystemName
        {
            get { return this._systemName; }
            private set { if (string.CompareOrdinal(value, this._systemName) != 0) { this._systemName = value; this.OnPropChanged("SystemName"); } }
        }
        /// <summary>
        /// This and the two flags below pass through the SLM_POOL license's own flags, and give
        /// false when the bucket has no such license.
        /// </summary>
        public bool IsTrial
        {
            get
            {
                var isTrial = false;
                if (this.SLM_POOL_License != null)
                {
                    isTrial = this.SLM_POOL_License.IsTrial;
                }
                return isTrial;
            }
        }
        public bool IsExpired
        {
            get
            {
                var isExpired = false;
                if (this.SLM_POOL_License != null)
                {
                    isExpired = this.SLM_POOL_License.IsExpired;
                }
                return isExpired;
            }
        }
        public bool IsAlmostExpired
        {
            get 
            { 
                bool isAlmostExpired = false; 
                if(this.SLM_POOL_License != null) 
                { 
                    isAlmostExpired = this.SLM_POOL_License.IsAlmostExpired; 
                } 
                return isAlmostExpired; 
            }
        }
        /// <summary>
        /// Looked up lazily by a case-insensitive match on "SLM_POOL" and cached on first hit. The
        /// cache is not cleared when ColBravilioLic is replaced, so a match found earlier stays in
        /// use; a miss is retried on every read.
        /// </summary>
        public IBravilioLicense SLM_POOL_License
        {
            get
            {
                if (this._slm_pool == null)
                {
                    for (var index = 0; index < this.ColBravilioLic.Count; index++)
                    {
                        if (string.Compare(this.ColBravilioLic[index].License, "SLM_POOL", true) == 0)
                        {
                            this._slm_pool = this.ColBravilioLic[index];
                            break;
                        }
                    }
                }
                return this._slm_pool;
            }
        }
        /// <summary>
        /// Replacing the collection raises ColBravilioLic only; flags read through SLM_POOL_License
        /// are not re-announced here.
        /// </summary>
        public ObservableCollection<IBravilioLicense> ColBravilioLic { get { return this._colBravilioLic; } set { if (this._colBravilioLic != value) { this._colBravilioLic = value; this.OnPropChanged("ColBravilioLic"); } } }
        ObservableCollection<IBravilioLicense> _colBravilioLic = new ObservableCollection<IBravilioLicense>();
        BravilioBucketUpdateState _bucketUpdateState;
        public BravilioBucketUpdateState BucketUpdateState
        {
            get { return this._bucketUpdateState;}
            set
            {
                // The setter raises events only on a real change, and then also raises the three
                // properties derived from the state, so bound views refresh them together.
                if (this._bucketUpdateState != value)
                {
                    this._bucketUpdateState = value;
                    this.OnPropChanged("BucketUpdateState");
                    this.OnPropChanged("IsBusyUpdating");
                    this.OnPropChanged("ErrorOccurredInUpdate");
                    this.OnPropChanged("BravilioUpdateStateMsg");
                    // Keeps the animation timer running exactly while the new state counts as in
                    // progress, and stops it as soon as the state leaves that range.
                    this._timerForAnimation.IsEnabled = this.IsNotDoneGettingUpdates;
                }
            }
        }
        DispatcherTimer _timerForAnimation;
        public string BravilioUpdateStateMsg
        {
            get
            {
                // A new converter is built on every read and formats with the invariant culture,
                // so the text does not depend on the user's locale.
                var conv = new BravilioBucketUpdateStateToStringConv();
                var retVal = (string)conv.Convert(this.BucketUpdateState, typeof(string), null, System.Globalization.CultureInfo.InvariantCulture);
                // The error text is appended only in the Error state and only when it is not
                // blank. For example, a converted state "S" with ErrorMsg "timeout" gives "S
                // [timeout]".
                if (!string.IsNullOrWhiteSpace(this.ErrorMsg) && this.BucketUpdateState == BravilioBucketUpdateState.Error)
                {
                    retVal = string.Format("{0} [{1}]", retVal, this.ErrorMsg);
                }
                return retVal;
            }
        }
        public bool IsNotDoneGettingUpdates
        {
            // Only numeric state values 1 through 9 count. For example, 5 gives true, while 0 or
            // 10 give false and stop the timer.
            get {return ((int)this.BucketUpdateState < 10 && (int)this.BucketUpdateState > 0);}
        }
        public bool ErrorOccurredInUpdate
        {
            // Only values 900 through 999 count as an update error. For example, 950 is true and
            // 1000 is false.
            get {return ((int)this.BucketUpdateState >= 900 && (int)this.BucketUpdateState < 1000);}
        }
        public bool IsUpdatable
        {
            get 
            { 
                IBravilioBucketUpgradeSpec bucketUpgradeSpec = null;
                // Each read runs the factory again and overwrites BucketUpgradeSpec, even with
                // null. A getter with this side effect also changes what BucketType returns
                // afterwards.
                Global.UpgradeSpecFactory.GetValidUpgradeSpecs(this.ColBravilioLic, ref bucketUpgradeSpec);
                this.BucketUpgradeSpec = bucketUpgradeSpec;
                return (this.BucketUpgradeSpec != null); 
            }    
        }

        public ObservableCollection<IBravilioLicenseUpdate> ColLicUpdatesToInstall {
            get { return this._licUpdatesToInstall; }
            set {
                if(this._licUpdatesToInstall != value) {
                    this._licUpdatesToInstall = value;
                    this.OnPropChanged("ColLicUpdatesToInstall");
                }
            }
        }
        ObservableCollection<IBravilioLicenseUpdate> _licUpdatesToInstall = new ObservableCollection<IBravilioLicenseUpdate>();
        /// <summary>
        /// Each read builds a new collection holding the same update objects as
        /// ColLicUpdatesToInstall, so adding to or removing from the result leaves the install list
        /// untouched. It is empty when that list is null or empty.
        /// </summary>
        public ObservableCollection<IBravilioLicenseUpdate> ColLicUpdatesToGenerate
        {
            get 
            { 
                var retVal = new ObservableCollection<IBravilioLicenseUpdate>(); 
                if (this._licUpdatesToInstall != null && this._licUpdatesToInstall.Count > 0) 
                {
                    foreach (var up in this._licUpdatesToInstall) 
                    {
                        retVal.Add(up);
                    }
                }
                return retVal; 
            }
        } 
        /// <summary>
        /// Gives the type of the spec stored by the last IsUpdatable read, or NotDetermined if none
        /// was found or none was looked up yet.
        /// </summary>
        public BravilioBucketType BucketType
        {
            get
            {
                var retVal = BravilioBucketType.NotDetermined;
                if (this.BucketUpgradeSpec != null)
                {
                    retVal = this.BucketUpgradeSpec.BucketType;
                }
                return retVal;
            }
        }
        public IBravilioLicenseServer LicServer { get { return this._licServer; } }
        public IBravilioBucketUpgradeSpec BucketUpgradeSpec { get{return this._bucketUpgradeSpec;} set{this._bucketUpgradeSpec = value;} }
        IBravilioBucketUpgradeSpec _bucketUpgradeSpec;
        public string ErrorMsg
        {
            get { return this._errorMsg; }
            // Also raises BravilioUpdateStateMsg, because that text embeds the error message when
            // the state is Error.
            set {if (string.CompareOrdinal(this._errorMsg, value) != 0){this._errorMsg = value; this.OnPropChanged("ErrorMsg");this.OnPropChanged("BravilioUpdateStateMsg");} }
        }

        /// <summary>
        /// The dictionary is static, so every bucket instance sees the same one. It maps an outer
        /// string key to update objects keyed by a second string.
        /// </summary>
        public static Dictionary<string, Dictionary<string, IBravilioLicenseUpdate>> DicLicenseUpdatesPerBucket
        {
            get { return _dicLicenseUpdatesPerBucket; }
            set { _dicLicenseUpdatesPerBucket = value; }
        }

        public void CheckUpdatesToBeInstalled(Dictionary<string, string> dicUpdates)
        {
            foreach (var kvpLic in dicUpdates)
            {
                var splits = kvpLic.Key.Split(" ".ToCharArray());
                if (splits.Length != 2)
                {
                    continue;
                }
                var lic = splits[1];
                var date = splits[0];
            }
        }
        private static bool GetLicInfoFromXml(string xmlLic, ref Dictionary<string, Dictionary<string,IBravilioLicenseUpdate>> dicUpdatePerBucket, ref string ErrorMsg, ref string ver, ref string date)
        {
            dicUpdatePerBucket = new Dictionary<string, Dictionary<string, IBravilioLicenseUpdate>>();
            var docLic = new XmlDocument();
            try
            {
                docLic.LoadXml(xmlLic);
            }
            catch (Exception e)
            {
                ErrorMsg = Global.GetString("ErrorParsingDownloadedXmlFile") + ": " + e.Message;
                return false;
            }
            foreach (XmlNode nodeLic in docLic.SelectNodes("//Licenses/License"))
            {
                var keyName = string.Empty;
                var bucketNum = string.Empty;
                var bucketName = string.Empty;
                var isFromFuture = false;
                try
                {
                    keyName = nodeLic.Attributes["KeyName"].Value;
                    bucketNum = nodeLic.Attributes["BucketNumber"].Value;
                    bucketName = nodeLic.InnerText;
                }
                catch
                {
                    isFromFuture = true;
                }
                var licUp = new BravilioLicenseUpdate(keyName, bucketNum, bucketName);
                if (isFromFuture)
                {
                    continue;
                }
                if (!dicUpdatePerBucket.ContainsKey(bucketNum))
                {
                    dicUpdatePerBucket[bucketNum] = new Dictionary<string, IBravilioLicenseUpdate>();
                }
                dicUpdatePerBucket[bucketNum][licUp.Name] = licUp;
            }
            return true;
        }

        static readonly string _commonUpgradeFile = string.Empty;
        static readonly List<IBravilioLicenseUpdate> _lstLicenseUpdates = new List<IBravilioLicenseUpdate>();
        static Dictionary<string, Dictionary<string, IBravilioLicenseUpdate>> _dicLicenseUpdatesPerBucket = new Dictionary<string, Dictionary<string, IBravilioLicenseUpdate>>();
        /// <summary>
        /// Each tick re-raises BucketUpdateState without changing it, so bindings re-read the state
        /// four times a second, for example to drive a busy animation.
        /// </summary>
        private void OnTimerForAnimationTick(object sender, EventArgs args)
        {
            this.OnPropChanged("BucketUpdateState");
        }
        List<IBravilioBucketUpgradeSpec> _bucketUpgradeSpecLstSecondary = new List<IBravilioBucketUpgradeSpec>();
        string _bucketName = string.Empty;
        string _serverName = string.Empty;
        string _systemName = string.Empty;
        IBravilioLicense _slm_pool;
        IBravilioLicenseServer _licServer;
        string _errorMsg = "";
        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropChanged(string propName)
        {
            // The null check covers the case of no subscribers, such as during the constructor,
            // where the private setters already fire.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
