/*
 * Carries one license update: its name, target bucket, license data, install result, error text,
 * user count and the bucket types it may go on. It is a plain holder with no change notification,
 * so a view bound to it does not see later edits. Install status starts as NotInstalledYet and the
 * type filter list starts out null.
 */
using System.Collections.Generic;
using System.Windows.Threading;
using TalbeRia.Interfaces;

namespace TalbeRia
{
    public class BravilioLicenseUpdate : IBravilioLicenseUpdate
    {
        /// <summary>
        /// Leaves every field at its default: empty strings, NotInstalledYet, zero users and null
        /// filters.
        /// </summary>
        public BravilioLicenseUpdate()
        {
        }
        public BravilioLicenseUpdate(string name, string bucket, string data)
        {
            this.Name = name;
            this.BucketName = bucket;
            this.LicenseData = data;
        }

        public string Name { get { return this._name; } set { this._name = value; } }
        public string BucketName { get { return this._bucketName; } set { this._bucketName = value; } }
        public string LicenseData { get { return this._licenseData; } set { this._licenseData = value; } }
        public LicenseUpdateResult UpdateStatus { get { return this._updateStatus; } set { this._updateStatus = value; } }
        public string ErrorMsg { get { return this._errorMsg; } set { this._errorMsg = value; } }
        public int NumUsers { get { return this._numUsers; } set { this._numUsers = value; } }
        /// <summary>
        /// Null by default; IBravilioLicenseUpdate describes the default as installable on all group
        /// types, so null has to be read as no filter.
        /// </summary>
        public List<BravilioBucketType> BucketTypeInstallFilters { get { return this._bucketTypeInstallFilters; } set { this._bucketTypeInstallFilters = value; } }

        string _name = "";
        string _bucketName = "";
        string _licenseData = "";
        LicenseUpdateResult _updateStatus = LicenseUpdateResult.NotInstalledYet;
        string _errorMsg = "";
        int _numUsers;
        List<BravilioBucketType> _bucketTypeInstallFilters;
    }
}
