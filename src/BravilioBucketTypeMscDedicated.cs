/*
 * Describes the MscDedicated bucket type as a fixed set of one-to-one license upgrades, each
 * mapping a license name to the same name with a plus sign appended. PopulateUpgradeDictionary
 * rebuilds the inherited DicLicUpgrades from a list of name pairs. Every source spec gets a token
 * range, and every target spec gets only its name. CheckValidAfter names BravilioBucketTypeMscStd,
 * whose list of licenses to add contains every target name produced here.
 */
using System;
using System.Collections.Generic;

namespace TalbeRia
{
    public class BravilioBucketTypeMscDedicated : BravilioBucketUpgradeSpecSingleReplacements
    {
        public override BravilioBucketType BucketType =>
            BravilioBucketType.MscDedicated;
        public override List<Type> CheckValidAfter =>
            //This one required that one first
            new List<Type>
            {
                typeof (BravilioBucketTypeMscStd)
            };
        public override void PopulateUpgradeDictionary()
        {
            // Pairs are kept as plain name tuples and only turned into specs in the loop below, so
            // adding an upgrade takes one more Add line here; the loop applies the same token
            // bounds to every pair.
            var lstUpgrades = new List<Tuple<string, string>>();
            lstUpgrades.Add(new Tuple<string, string>("SLM_APC_AM", "SLM_APC_AM+"));
            lstUpgrades.Add(new Tuple<string, string>("SLM_APC_AW", "SLM_APC_AW+"));
            lstUpgrades.Add(new Tuple<string, string>("SLM_APC_Builder", "SLM_APC_Builder+"));
            lstUpgrades.Add(new Tuple<string, string>("SLM_APC_Comp", "SLM_APC_Comp+"));
            lstUpgrades.Add(new Tuple<string, string>("SLM_APC_IQ", "SLM_APC_IQ+"));
            lstUpgrades.Add(new Tuple<string, string>("SLM_APC_MV", "SLM_APC_MV+"));
            lstUpgrades.Add(new Tuple<string, string>("SLM_APC_Olefins_AM", "SLM_APC_Olefins_AM+"));
            lstUpgrades.Add(new Tuple<string, string>("SLM_APC_Olefins_AW", "SLM_APC_Olefins_AW+"));
            lstUpgrades.Add(new Tuple<string, string>("SLM_APC_Olefins_MV", "SLM_APC_Olefins_MV+"));
            lstUpgrades.Add(new Tuple<string, string>("SLM_APC_Olefins_SS", "SLM_APC_Olefins_SS+"));
            lstUpgrades.Add(new Tuple<string, string>("SLM_APC_PID", "SLM_APC_PID+"));
            lstUpgrades.Add(new Tuple<string, string>("SLM_APC_SS", "SLM_APC_SS+"));
            lstUpgrades.Add(new Tuple<string, string>("SLM_BRAVILIO_VF", "SLM_BRAVILIO_VF+"));
            lstUpgrades.Add(new Tuple<string, string>("SLM_InfoPlus21_DevSys", "SLM_InfoPlus21_DevSys+"));
            lstUpgrades.Add(new Tuple<string, string>("SLM_InfoPlus21_Hbackup", "SLM_InfoPlus21_Hbackup+"));
            lstUpgrades.Add(new Tuple<string, string>("SLM_IR_PME_IP21_MBL", "SLM_IR_PME_IP21_MBL+"));
            lstUpgrades.Add(new Tuple<string, string>("SLM_IR_PME_IP21_OPCUASV", "SLM_IR_PME_IP21_OPCUASV+"));
            lstUpgrades.Add(new Tuple<string, string>("SLM_Process_Explorer", "SLM_Process_Explorer+"));
            lstUpgrades.Add(new Tuple<string, string>("SLM_RN_ALL_ASPENONEPCXP", "SLM_RN_ALL_ASPENONEPCXP+"));
            lstUpgrades.Add(new Tuple<string, string>("SLM_RN_APC_Olefins_DMC3", "SLM_RN_APC_Olefins_DMC3+"));
            lstUpgrades.Add(new Tuple<string, string>("SLM_RN_APC_PLUSRTO", "SLM_RN_APC_PLUSRTO+"));
            lstUpgrades.Add(new Tuple<string, string>("SLM_RN_PME_BTCHDEXCLADD", "SLM_RN_PME_BTCHDEXCLADD+"));
            lstUpgrades.Add(new Tuple<string, string>("SLM_RN_PME_IP21BKUP_TK", "SLM_RN_PME_IP21BKUP_TK+"));
            lstUpgrades.Add(new Tuple<string, string>("SLM_RN_PME_IP21DEV_TK", "SLM_RN_PME_IP21DEV_TK+"));
            lstUpgrades.Add(new Tuple<string, string>("SLM_RN_PME_PRCEXPL_TK", "SLM_RN_PME_PRCEXPL_TK+"));
            lstUpgrades.Add(new Tuple<string, string>("SLM_RN_APC_MISC_EM", "SLM_RN_APC_MISC_EM+"));
            // Clearing first means a second call rebuilds the same mapping instead of keeping
            // stale or extra entries.
            DicLicUpgrades.Clear();
            foreach (var tup in lstUpgrades)
            {
                // Only the source side gets bounds: a source spec accepts from 1 to 32766 tokens,
                // while the target spec keeps whatever counts BravilioLicSpec starts with.
                var ls1 = new BravilioLicSpec(tup.Item1)
                {
                    NumTokensMin = 1,
                    NumTokensMax = 32766
                };
                var ls2 = new BravilioLicSpec(tup.Item2);
                // The indexer is used rather than Add, so if two source specs compare equal under
                // BravilioLicSpec's equality, the later pair replaces the earlier one instead of
                // throwing.
                DicLicUpgrades[ls1] = ls2;
            }
        }
    }
}
