using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TalbeRia.Interfaces;

namespace TalbeRia
{
    /// <summary>
    /// A bucket type given by licenses that each have a replacement: DicLicUpgrades maps the spec
    /// of a held license to the spec of the license that replaces it. Filled once, when the spec is
    /// built.
    /// </summary>
    public abstract class BravilioBucketUpgradeSpecSingleReplacements : IBravilioBucketUpgradeSpec
    {
        private readonly Dictionary<BravilioLicSpec, BravilioLicSpec> _dicLicUpgrades = new Dictionary<BravilioLicSpec, BravilioLicSpec>();

        protected BravilioBucketUpgradeSpecSingleReplacements()
        {
            PopulateUpgradeDictionary();
        }

        public Dictionary<BravilioLicSpec, BravilioLicSpec> DicLicUpgrades { get { return _dicLicUpgrades; } }

        public abstract BravilioBucketType BucketType { get; }
        public abstract List<Type> CheckValidAfter { get; }
        public abstract void PopulateUpgradeDictionary();

        /// <summary>
        /// Valid when the bucket holds at least one license that has a replacement.
        /// </summary>
        public bool IsValid(ObservableCollection<IBravilioLicense> licenses)
        {
            return DicLicUpgrades.Keys.Any(spec => spec.IsHeldIn(licenses));
        }

        /// <summary>
        /// The replacements of the held licenses, less those the bucket already holds.
        /// </summary>
        public List<BravilioLicSpec> GetLicToAdd(ObservableCollection<IBravilioLicense> licenses)
        {
            return DicLicUpgrades.Where(kvp => kvp.Key.IsHeldIn(licenses) && !kvp.Value.IsHeldIn(licenses)).Select(kvp => kvp.Value).ToList();
        }

        public List<string> GetLicUsedForValidationChecks()
        {
            return DicLicUpgrades.Keys.Select(spec => spec.Name).ToList();
        }
    }
}
