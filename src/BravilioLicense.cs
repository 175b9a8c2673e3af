/*
 * Holds one license as read from a server: server, system, bucket, license name, dates as text and
 * counts, and announces changes through PropertyChanged. The dates are parsed with
 * Convert.ToDateTime on every read of IsTrial, IsExpired and IsAlmostExpired, so text that cannot
 * be parsed throws there rather than in the constructor. A blank date makes the license count as
 * trial and expired but not almost expired. BucketObj links back to the owning bucket so that its
 * update state can be shown per license.
 */
using System;
using System.ComponentModel;
using TalbeRia.Interfaces;

namespace TalbeRia
{
    public class BravilioLicense : INotifyPropertyChanged, IBravilioLicense
    {
        /// <summary>
        /// All values go through the change-checking setters. No handlers exist yet at this point,
        /// so no events reach anyone. numTokens is 0 unless given.
        /// </summary>
        public BravilioLicense(string serverName, string systemName, string bucket, string lic, string deathDate, string birthDate, int numLic, int numTokens = 0)
        {
            this.ServerName = serverName;
            this.SystemName = systemName;
            this.Bucket = bucket;
            this.License = lic;
            this.DeathDate = deathDate;
            this.BirthDate = birthDate;
            this.NumberOfLicenses = numLic;
            this.NumberOfTokens = numTokens;
        }
        public string Bucket
        {
            get { return this._bucket; }
            private set { if (string.CompareOrdinal(value, this._bucket) != 0) { this._bucket = value; this.OnPropChanged("Bucket"); } }
        }

        public IBravilioBucket BucketObj { 
            get { return this._bucketObj; } 
            set { if(this._bucketObj != value) { this._bucketObj = value; this.OnPropChanged("BucketObj"); } }
        }

        /// <summary>
        /// Reports the linked bucket's state, or Undefined while no bucket has been attached.
        /// </summary>
        public BravilioBucketUpdateState BucketUpdateStatus {
            get
            {
                var status = BravilioBucketUpdateState.Undefined;
                if (this.BucketObj != null) {
                    status = this.BucketObj.BucketUpdateState;
                }
                return status;
            }
        }
        string _bucket = string.Empty;
        IBravilioBucket _bucketObj;
        public string License
        {
            get { return this._license; }
            private set { if (string.CompareOrdinal(value, this._license) != 0) { this._license = value; this.OnPropChanged("License"); } }
        }
        public string DeathDate
        {
            get { return this._deathDate; }
            // A new death date is announced together with all three flags computed from it.
            private set { if (this._deathDate != value) { this._deathDate = value; this.OnPropChanged("DeathDate"); this.OnPropChanged("IsTrial"); this.OnPropChanged("IsExpired"); this.OnPropChanged("IsAlmostExpired"); } }
        }
        public string BirthDate
        {
            get { return this._birthDate; }
            private set { if (this._birthDate != value) { this._birthDate = value; this.OnPropChanged("BirthDate"); this.OnPropChanged("IsTrial"); } }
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
        public bool IsTrial
        {
            get
            {
                // With either date missing, the license is taken as trial.
                if (string.IsNullOrWhiteSpace(this.BirthDate) || string.IsNullOrWhiteSpace(this.DeathDate))
                {
                    return true;
                }
                // Convert.ToDateTime parses with the current culture, so the same date text can
                // read differently on machines with different locales.
                var death = Convert.ToDateTime(this.DeathDate);
                var birth = Convert.ToDateTime(this.BirthDate);
                // TimeSpan.Days keeps whole days only. A death date 14 days and 23 hours after
                // birth gives 14, which counts as trial, while 15 full days does not.
                return (death.Subtract(birth).Days <= 14);
            }
        }
        public bool IsExpired
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.BirthDate) || string.IsNullOrWhiteSpace(this.DeathDate))
                {
                    return true;
                }
                var death = Convert.ToDateTime(this.DeathDate);
                // Compares against local time now, including the time of day, so a license whose
                // death date is today at midnight is already expired after midnight.
                return death < DateTime.Now;
            }
        }
        public bool IsAlmostExpired
        {
            get
            {
                // With a missing date this returns false, while IsExpired returns true, so such a
                // license never shows as both expired and almost expired.
                if (string.IsNullOrWhiteSpace(this.BirthDate) || string.IsNullOrWhiteSpace(this.DeathDate))
                {
                    return false;
                }
                var death = Convert.ToDateTime(this.DeathDate);
                // Both bounds are strict. A death date 10 days ahead is true, one 20 days ahead is
                // false, and a past one is false because IsExpired covers it.
                return (death > DateTime.Now && death < DateTime.Now.AddDays(14));
            }
        }

        public int NumberOfLicenses { get { return this._numLic; } set { if (this._numLic != value) { this._numLic = value; this.OnPropChanged("NumberOfLicenses"); } } }
        public int NumberOfTokens { get { return this._numberOfTokens; } set { if (this._numberOfTokens != value) { this._numberOfTokens = value; this.OnPropChanged("NumberOfTokens"); } } }
        int _numLic;
        int _numberOfTokens;
        string _license = string.Empty;
        string _deathDate = "";
        string _birthDate = "";
        string _serverName = string.Empty;
        string _systemName = string.Empty;
        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropChanged(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

    }
}
