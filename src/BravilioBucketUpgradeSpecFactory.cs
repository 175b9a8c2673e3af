using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TalbeRia.Interfaces;

namespace TalbeRia
{
    /// <summary>
    /// Holds one spec of each bucket type, in the order they are checked: a type comes only after
    /// every type in its CheckValidAfter.
    /// </summary>
    public class BravilioBucketUpgradeSpecFactory
    {
        private readonly List<IBravilioBucketUpgradeSpec> _specsInCheckOrder = new List<IBravilioBucketUpgradeSpec>();

        public BravilioBucketUpgradeSpecFactory()
        {
            var pending = new List<IBravilioBucketUpgradeSpec>
            {
                new BravilioBucketTypeEng(),
                new BravilioBucketTypeEngEandC(),
                new BravilioBucketTypeEngHysEss(),
                new BravilioBucketTypeAPM(),
                new BravilioBucketTypeUniversity(),
                new BravilioBucketTypeMscStd(),
                new BravilioBucketTypeMscDedicated()
            };
            while (pending.Count > 0)
            {
                var next = pending.First(spec => spec.CheckValidAfter.All(type => _specsInCheckOrder.Any(done => done.GetType() == type)));
                _specsInCheckOrder.Add(next);
                pending.Remove(next);
            }
        }

        /// <summary>
        /// Sets spec to the first valid spec in check order, or null when none is valid.
        /// </summary>
        public void GetValidUpgradeSpecs(ObservableCollection<IBravilioLicense> licenses, ref IBravilioBucketUpgradeSpec spec)
        {
            spec = _specsInCheckOrder.FirstOrDefault(candidate => candidate.IsValid(licenses));
        }

        /// <summary>
        /// Each license name that some spec's validity rests on, once.
        /// </summary>
        public List<string> GetAllLicUsedForValidationChecks()
        {
            return _specsInCheckOrder.SelectMany(spec => spec.GetLicUsedForValidationChecks()).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }
    }
}
