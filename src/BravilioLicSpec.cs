/*
 * Describes one license that a bucket type must hold or is given: a name plus optional user and
 * token counts. IsHeldIn checks these against a bucket's licenses, matching the name without case
 * and each count through CountFits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalbeRia.Interfaces;

namespace TalbeRia
{
    public class BravilioLicSpec
    {
        public BravilioLicSpec(string licName, Nullable<int> numUsersExact = null,
                                            Nullable<int> numTokensExact = null)
        {
            Name = licName;
            NumUsersExact = numUsersExact;
            NumTokensExact = numTokensExact;
        }

        public string Name { get; set; }
        public Nullable<int> NumUsersExact { get; set; }
        public Nullable<int> NumTokensExact { get; set; }

        /// <summary>
        /// The constructor never sets the Min and Max bounds; only the setters give them, and each
        /// bound that is set is inclusive.
        /// </summary>
        public Nullable<int> NumUsersMin { get; set; }
        public Nullable<int> NumUsersMax { get; set; }

        public Nullable<int> NumTokensMin { get; set; }
        public Nullable<int> NumTokensMax { get; set; }

        /// <summary>
        /// True when one of the licenses has this name, compared without case, and its user and
        /// token counts meet every count set here; a null count sets nothing.
        /// </summary>
        public bool IsHeldIn(IEnumerable<IBravilioLicense> licenses)
        {
            return licenses.Any(lic => string.Compare(lic.License, Name, true) == 0 &&
                                       CountFits(lic.NumberOfLicenses, NumUsersExact, NumUsersMin, NumUsersMax) &&
                                       CountFits(lic.NumberOfTokens, NumTokensExact, NumTokensMin, NumTokensMax));
        }

        private static bool CountFits(int count, Nullable<int> exact, Nullable<int> min, Nullable<int> max)
        {
            // For example, count 5 with exact null, min 3 and max 5 fits, while count 6 fails on
            // the max. When all three are null, any count fits, including 0.
            return (!exact.HasValue || count == exact.Value) && (!min.HasValue || count >= min.Value) && (!max.HasValue || count <= max.Value);
        }
    }
}
