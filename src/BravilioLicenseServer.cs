/*
 * Holds one license server's identity, key settings and buckets as a bindable object. Each setter
 * stores a value and raises PropertyChanged only when the value actually changed, using ordinal
 * comparison for most strings and case-insensitive comparison for SystemName. Key settings and
 * install status are read and written under a private lock, and their notifications are raised
 * while that lock is held. Read-only flags such as trial, expired, almost-expired and busy are
 * recomputed on each read by scanning the buckets for any one that matches, and the license count
 * sums licenses across buckets.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using TalbeRia.Interfaces;

namespace TalbeRia
{
    public class BravilioLicenseServer : INotifyPropertyChanged, IBravilioLicenseServer
    {
        #region IBravilioLicenseServer Members

        private string _serverName = string.Empty;
        public string ServerName { get => _serverName; set { if (string.CompareOrdinal(_serverName, value) != 0) { _serverName = value; OnPropChanged("ServerName"); } } }

        private string _systemName = string.Empty;
        /// <summary>
        /// Case-insensitive: changing only the letter case of the system name stores nothing and
        /// raises no notification.
        /// </summary>
        public string SystemName { get => _systemName; set { if (string.Compare(_systemName, value, StringComparison.OrdinalIgnoreCase) != 0) { _systemName = value; OnPropChanged("SystemName"); } } }

        private string _vendorInfoString = string.Empty;

        public string VendorInfoString { get => _vendorInfoString; set { if (string.CompareOrdinal(_vendorInfoString, value) != 0) { _vendorInfoString = value; OnPropChanged("VendorInfoString"); } } }

        private int _lockType = -1;
        /// <summary>
        /// Starts at -1 until assigned. The lock covers both the read and the compare-and-store,
        /// and PropertyChanged handlers run while it is held.
        /// </summary>
        public int LockType { get { lock (_lockObj) { return _lockType; } } set { lock (_lockObj) { if (_lockType != value) { _lockType = value; OnPropChanged("LockType"); } } } }

        private string _lockCode = "";
        public string LockCode { get { lock (_lockObj) { return _lockCode; } } set { lock (_lockObj) { if (_lockCode != value) { _lockCode = value; OnPropChanged("LockCode"); } } } }

        private bool _isStandAlone = false;
        public bool IsStandAlone { get { lock (_lockObj) { return _isStandAlone; } } set { lock (_lockObj) { if (_isStandAlone != value) { _isStandAlone = value; OnPropChanged("IsStandAlone"); } } } }

        private int? _keyLifeTime = null;
        /// <summary>
        /// Counts as changed when exactly one side is null or when both hold different numbers. For
        /// example, null to 30 and 30 to 31 notify, while null to null and 30 to 30 do not.
        /// </summary>
        public int? KeyLifeTime { get { lock (_lockObj) { return _keyLifeTime; } } set { lock (_lockObj) { if ((_keyLifeTime.HasValue != value.HasValue) || (_keyLifeTime.HasValue && value.HasValue && _keyLifeTime.Value != value.Value)) { _keyLifeTime = value; OnPropChanged("KeyLifeTime"); } } } }

        private byte? _logFileEncryptionLevel = null;
        public byte? LogFileEncryptionLevel { get { lock (_lockObj) { return _logFileEncryptionLevel; } } set { lock (_lockObj) { if ((_logFileEncryptionLevel.HasValue != value.HasValue) || (_logFileEncryptionLevel.HasValue && value.HasValue && _logFileEncryptionLevel.Value != value.Value)) { _logFileEncryptionLevel = value; OnPropChanged("LogFileEncryptionLevel"); } } } }

        private ObservableCollection<IBravilioBucket> _colBravilioLicBucket = new ObservableCollection<IBravilioBucket>();
        /// <summary>
        /// Compares references, so assigning a new collection notifies even when it holds the same
        /// items. Adding or removing buckets raises only the collection's own CollectionChanged,
        /// not this event.
        /// </summary>
        public ObservableCollection<IBravilioBucket> ColBravilioLicBucket { get => _colBravilioLicBucket; set { if (_colBravilioLicBucket != value) { _colBravilioLicBucket = value; OnPropChanged("ColBravilioLicBucket"); } } }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropChanged(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion

        #region UI Bound methods and properties

        private bool _isSelected = false;
        /// <summary>
        /// Unlike the lock-guarded properties, IsSelected is read and written without the lock.
        /// </summary>
        public bool IsSelected { get { return _isSelected; } set { if (_isSelected != value) { _isSelected = value; OnPropChanged("IsSelected"); } } }

        private BravilioLicInstallState _installState = BravilioLicInstallState.NotStartedYet;
        public BravilioLicInstallState InstallState { get { lock (_lockObj) { return _installState; } } set { lock (_lockObj) { if (_installState != value) { _installState = value; OnPropChanged("InstallState"); } } } }

        private int _installProgress = 0;
        public int InstallProgress { get { lock (_lockObj) { return _installProgress; } } set { lock (_lockObj) { if (_installProgress != value) { _installProgress = value; OnPropChanged("InstallProgress"); } } } }

        /// <summary>
        /// Nothing in this class raises PropertyChanged for this flag or the other derived flags,
        /// so a binding sees a new value only when it reads the property again.
        /// </summary>
        public bool IsTrialServer
        {
            get
            {
                // An absent or empty bucket list counts as not trial. Otherwise, the first trial
                // bucket ends the scan.
                if (ColBravilioLicBucket == null || ColBravilioLicBucket.Count == 0)
                {
                    return false;
                }

                bool bIsTrial = false;
                foreach (IBravilioBucket bucket in ColBravilioLicBucket)
                {
                    // The cast throws if a bucket is any other IBravilioBucket implementation.
                    if (((BravilioBucket)bucket).IsTrial)
                    {
                        bIsTrial = true;
                        break;
                    }
                }

                return bIsTrial;
            }
        }

        /// <summary>
        /// Uses the same any-bucket scan as IsTrialServer, but reads through the interface, so any
        /// IBravilioBucket implementation works here.
        /// </summary>
        public bool IsExpiredServer
        {
            get
            {
                if (ColBravilioLicBucket == null || ColBravilioLicBucket.Count == 0)
                {
                    return false;
                }

                bool bIsExpired = false;
                foreach (IBravilioBucket bucket in ColBravilioLicBucket)
                {
                    if (bucket.IsExpired)
                    {
                        bIsExpired = true;
                        break;
                    }
                }

                return bIsExpired;
            }
        }

        public bool IsAlmostExpiredServer
        {
            get
            {
                if (ColBravilioLicBucket == null || ColBravilioLicBucket.Count == 0)
                {
                    return false;
                }

                bool bIsAlmostExpired = false;
                foreach (IBravilioBucket bucket in ColBravilioLicBucket)
                {
                    if (bucket.IsAlmostExpired)
                    {
                        bIsAlmostExpired = true;
                        break;
                    }
                }

                return bIsAlmostExpired;
            }
        }

        /// <summary>
        /// Throws if ColBravilioLicBucket is null, unlike the flags above, which return false.
        /// </summary>
        public int NumberOfLicenses
        {
            get
            {
                int iLicCount = 0;

                foreach (IBravilioBucket bucket in ColBravilioLicBucket)
                {
                    // Example: two buckets holding 3 and 4 licenses give 7, and an empty list
                    // gives 0.
                    iLicCount += bucket.ColBravilioLic.Count;
                }

                return iLicCount;
            }
        }
        
        public bool IsBusyUpdating
        {
            get
            {
                if (ColBravilioLicBucket == null || ColBravilioLicBucket.Count == 0)
                {
                    return false;
                }

                bool bIsBusyUpdating = false;
                foreach (IBravilioBucket bucket in ColBravilioLicBucket)
                {
                    // Becomes true as soon as any bucket reports it is not done getting updates.
                    // An empty or missing list gives false.
                    if (bucket.IsNotDoneGettingUpdates)
                    {
                        bIsBusyUpdating = true;
                        break;
                    }
                }

                return bIsBusyUpdating;
            }
        }

        private string _errorMsg = "";
        public string ErrorMsg { get { return _errorMsg; } set { if (string.CompareOrdinal(_errorMsg, value) != 0) { _errorMsg = value; OnPropChanged("ErrorMsg"); } } }

        private Version _slmVersion;
        /// <summary>
        /// System.Version overloads !=, so assigning a new Version object with an equal number does
        /// not notify.
        /// </summary>
        public Version SlmVersion { get { return _slmVersion; } set { if (_slmVersion != value) { _slmVersion = value; OnPropChanged("SlmVersion"); } } }

        private int _systemCount = -1;
        public int SystemCount { get { return _systemCount; } set { if (_systemCount != value) { _systemCount = value; OnPropChanged("SystemCount"); } } }

        #endregion

        /// <summary>
        /// Field initializers run before any constructor body, so the lock object exists before the
        /// first property access even though it is declared last.
        /// </summary>
        private object _lockObj = new object();
    }
}
