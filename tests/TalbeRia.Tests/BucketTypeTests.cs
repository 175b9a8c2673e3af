/*
 * Checks how the set of licenses in a bucket decides its type and whether it can be updated. It
 * also checks which licenses a type offers to add, which license names the validation checks ask
 * the server about, and how the trial and expiry flags come from the dates on the pool license.
 * Lic and Bucket build licenses and buckets on one fixed server and system name, and the other
 * test classes reuse them. Licenses appends an SLM_Pool license to each generated set, and
 * BucketsOfEachType feeds the type theory.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TalbeRia;
using TalbeRia.Interfaces;
using Xunit;

namespace TalbeRia.Tests
{
    public class BucketTypeTests
    {
        /// <summary>
        /// These five names are the base for the Eng, University and undetermined cases; the
        /// E&amp;C and Essentials rows add their own names on top.
        /// </summary>
        private static readonly string[] EngCore = { "SLM_BravilioDynamics", "SLM_BravilioTeams", "SLM_BravilioZyqad", "SLM_Econ_IPM", "SLM_HYSYS_Process" };
        /// <summary>
        /// These eleven names make up the MscStd row, together with the pool license that Licenses
        /// appends.
        /// </summary>
        private static readonly string[] MscStdMandatory = { "SLM_BravilioRetail_", "SLM_DPO_", "SLM_IMOS_", "SLM_mimispcap_", "SLM_RN_PNS_DMFRCST", "SLM_RN_ALL_PLNSCHDINTF",
                                                             "SLM_RN_PME_APRMODBC64B", "SLM_RN_PME_PLNTDATA", "SLM_RN_PME_HPT", "SLM_RN_PME_PRCEXPL_TK", "SLM_APC_SS" };

        /// <summary>
        /// The defaults of 32766 users, 100 tokens and dates from 2020 to 2099 give a license that
        /// is neither a trial nor near expiry.
        /// </summary>
        internal static BravilioLicense Lic(string name, int users = 32766, int tokens = 100, string birth = "2020-01-01", string death = "2099-01-01")
        {
            // The constructor takes the death date before the birth date, so the parameters are
            // swapped into place here.
            return new BravilioLicense("LICSRV01", "PLANT7", "Default", name, death, birth, users, tokens);
        }

        /// <summary>
        /// The server is null unless one is given, and licenses are added to ColBravilioLic one at
        /// a time after construction.
        /// </summary>
        internal static BravilioBucket Bucket(IEnumerable<IBravilioLicense> licenses, string bucketName = "Default", IBravilioLicenseServer server = null)
        {
            var bucket = new BravilioBucket("LICSRV01", "PLANT7", bucketName, server);
            foreach (var lic in licenses)
            {
                bucket.ColBravilioLic.Add(lic);
            }
            return bucket;
        }

        private static IEnumerable<IBravilioLicense> Licenses(IEnumerable<string> names, int users = 32766, int tokens = 100)
        {
            // Each name becomes a license with the given counts, and the pool license keeps the
            // defaults. For example, Licenses(EngCore, 150, 0) gives five licenses with 150 users
            // and 0 tokens, then SLM_Pool with 32766 users and 100 tokens.
            return names.Select(name => (IBravilioLicense)Lic(name, users, tokens)).Concat(new[] { Lic("SLM_Pool") });
        }

        public static IEnumerable<object[]> BucketsOfEachType()
        {
            yield return new object[] { BravilioBucketType.Eng, Licenses(EngCore) };
            // E&C and Essentials buckets also hold every Eng license; the fuller type wins.
            yield return new object[] { BravilioBucketType.EngEandC, Licenses(EngCore.Concat(new[] { "slm_pims" })) };
            yield return new object[] { BravilioBucketType.EngHysEss, Licenses(EngCore.Concat(new[] { "SLM_RN_HYSYS_Ess_Basic", "SLM_RN_HYSYS_Ess_Adv" })) };
            yield return new object[] { BravilioBucketType.APM, Licenses(new[] { "SLM_RN_ASSET_USER", "SLM_RN_ASSET_CONFIG", "SLM_RN_ASSET_COLUMN_MON", "SLM_RN_ASSET_RCA_MON", "SLM_RN_MNA_Reliability" }) };
            // These are the same names as the Eng row but with 150 users and 0 tokens; with 151
            // users the undetermined theory expects no type.
            yield return new object[] { BravilioBucketType.University, Licenses(EngCore, 150, 0) };
            // SLM_APC_SS with tokens also fits MscDedicated, which is checked after MscStd.
            yield return new object[] { BravilioBucketType.MscStd, Licenses(MscStdMandatory) };
            // This row has a single license and no pool license.
            yield return new object[] { BravilioBucketType.MscDedicated, new IBravilioLicense[] { Lic("SLM_APC_AM", 10, 5) } };
        }

        [Theory]
        [MemberData(nameof(BucketsOfEachType))]
        public void A_bucket_is_typed_by_its_licenses(BravilioBucketType expected, IEnumerable<IBravilioLicense> licenses)
        {
            var bucket = Bucket(licenses);

            Assert.True(bucket.IsUpdatable);
            Assert.Equal(expected, bucket.BucketType);
        }

        /// <summary>
        /// Each row is compared with University (150 users, 0 tokens) and Eng (32766 users, 100
        /// tokens): one user too many, zero tokens at full users, or a token count above the Eng
        /// one.
        /// </summary>
        [Theory]
        [InlineData(151, 0)]
        [InlineData(32766, 0)]
        [InlineData(32766, 32767)]
        public void Counts_outside_every_spec_leave_the_bucket_undetermined(int users, int tokens)
        {
            var bucket = Bucket(Licenses(EngCore, users, tokens));

            Assert.False(bucket.IsUpdatable);
            Assert.Equal(BravilioBucketType.NotDetermined, bucket.BucketType);
        }

        [Fact]
        public void Licenses_to_add_leave_out_those_already_held()
        {
            // SLM_RN_OS_AOT is held with the default counts, but SLM_RN_PML_HYSYSRTO only with 10
            // users. The asserts expect the first to be left out and the second to still be
            // offered.
            var engLicenses = new ObservableCollection<IBravilioLicense>(Licenses(EngCore)) { Lic("SLM_RN_OS_AOT"), Lic("SLM_RN_PML_HYSYSRTO", 10) };
            var toAdd = new BravilioBucketTypeEng().GetLicToAdd(engLicenses).Select(spec => spec.Name).ToList();
            Assert.DoesNotContain("SLM_RN_OS_AOT", toAdd);
            Assert.Contains("SLM_RN_PML_HYSYSRTO", toAdd);
            Assert.Contains("SLM_Process_Explorer+", toAdd);
            Assert.Contains("SLM_RN_PNS_ASPENONEPLAT", toAdd);

            var mscLicenses = new ObservableCollection<IBravilioLicense> { Lic("SLM_APC_AM", 1, 5), Lic("SLM_APC_AW", 1, 5), Lic("SLM_APC_AW+", 1, 5), Lic("SLM_APC_MV", 1, 0) };
            var replacements = new BravilioBucketTypeMscDedicated().GetLicToAdd(mscLicenses).Select(spec => spec.Name);
            // This is an exact sequence match, so SLM_APC_AM+ must be the only replacement
            // proposed for these four licenses.
            Assert.Equal(new[] { "SLM_APC_AM+" }, replacements);
        }

        [Fact]
        public void The_server_is_asked_once_about_each_license_the_types_rest_on()
        {
            var names = new BravilioBucketUpgradeSpecFactory().GetAllLicUsedForValidationChecks();

            // Names are compared ignoring case, so a name listed in two casings would fail here.
            Assert.Equal(names.Count, names.Distinct(StringComparer.OrdinalIgnoreCase).Count());
            Assert.Contains("SLM_HYSYS_Process", names);
            // Contains is case-sensitive, so the list must hold the upper-case form, even though
            // the E&C row above used slm_pims.
            Assert.Contains("SLM_PIMS", names);
            Assert.Contains("SLM_APC_AM", names);
            Assert.DoesNotContain("SLM_APC_AM+", names);
        }

        [Fact]
        public void Trial_and_expiry_flags_follow_the_pool_license()
        {
            var today = DateTime.Today;
            // Born two days ago and ending in ten days, this pool license is expected to read as a
            // trial that is almost expired.
            var trial = Bucket(new[] { Lic("SLM_Pool", birth: today.AddDays(-2).ToString("yyyy-MM-dd"), death: today.AddDays(10).ToString("yyyy-MM-dd")) });
            Assert.True(trial.IsTrial);
            Assert.True(trial.IsAlmostExpired);
            Assert.False(trial.IsExpired);

            // Born 400 days ago and ended yesterday, this pool license is expected to read only as
            // expired.
            var expired = Bucket(new[] { Lic("SLM_Pool", birth: today.AddDays(-400).ToString("yyyy-MM-dd"), death: today.AddDays(-1).ToString("yyyy-MM-dd")) });
            Assert.True(expired.IsExpired);
            Assert.False(expired.IsTrial);
            Assert.False(expired.IsAlmostExpired);

            // Without a pool license, the flags stay false even with empty dates.
            var noPool = Bucket(new[] { Lic("SLM_HYSYS_Process", birth: "", death: "") });
            Assert.False(noPool.IsTrial || noPool.IsExpired || noPool.IsAlmostExpired);
        }
    }
}
