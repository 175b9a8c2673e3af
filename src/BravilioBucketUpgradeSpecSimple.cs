using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TalbeRia.Interfaces;

namespace TalbeRia
{
    /// <summary>
    /// A bucket type given by the licenses it must hold (LstLicMandatory) and the licenses it then
    /// gets (LstLicToAdd). Both lists are filled once, when the spec is built.
    /// </summary>
    public abstract class BravilioBucketUpgradeSpecSimple : IBravilioBucketUpgradeSpec
    {
        protected readonly string _slmPoolLicName = Global.UNIFIED_POOL_LICENSE_NAME;
        private readonly List<BravilioLicSpec> _lstLicMandatory = new List<BravilioLicSpec>();
        private readonly List<BravilioLicSpec> _lstLicToAdd = new List<BravilioLicSpec>();

        protected BravilioBucketUpgradeSpecSimple()
        {
            FillLicLists();
        }

        public List<BravilioLicSpec> LstLicMandatory { get { return _lstLicMandatory; } }
        public List<BravilioLicSpec> LstLicToAdd { get { return _lstLicToAdd; } }

        public abstract BravilioBucketType BucketType { get; }
        public abstract List<Type> CheckValidAfter { get; }
        protected abstract void FillLicLists();

        /// <summary>
        /// Valid for a bucket that holds every mandatory spec.
        /// </summary>
        public bool IsValid(ObservableCollection<IBravilioLicense> licenses)
        {
            return LstLicMandatory.All(spec => spec.IsHeldIn(licenses));
        }

        /// <summary>
        /// The specs to add that the bucket doesn't hold yet.
        /// </summary>
        public List<BravilioLicSpec> GetLicToAdd(ObservableCollection<IBravilioLicense> licenses)
        {
            return LstLicToAdd.Where(spec => !spec.IsHeldIn(licenses)).ToList();
        }

        public List<string> GetLicUsedForValidationChecks()
        {
            return LstLicMandatory.Select(spec => spec.Name).ToList();
        }
    }
}
