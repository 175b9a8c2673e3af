/*
 * Describes the MscStd bucket type through two inherited lists that FillLicLists rebuilds.
 * LstLicMandatory is filled with name-only specs, and LstLicToAdd with specs whose user and token
 * counts are fixed. Some mandatory names end in an underscore, and one comes from the inherited
 * _slmPoolLicName field. The names to add include every plus-suffixed upgrade target that
 * BravilioBucketTypeMscDedicated maps to. CheckValidAfter is empty here, while the dedicated type
 * lists this one as its predecessor.
 */
using System;
using System.Collections.Generic;

namespace TalbeRia
{
    public class BravilioBucketTypeMscStd : BravilioBucketUpgradeSpecSimple
    {
        public override BravilioBucketType BucketType =>
            BravilioBucketType.MscStd;
        /// <summary>
        /// An empty list means no other bucket type is named as a prerequisite for this one.
        /// </summary>
        public override List<Type> CheckValidAfter =>
            //This isn't the first
            new List<Type>();
        /// <summary>
        /// Both inherited lists are built from local lists and then copied in, so the whole set of
        /// names for this bucket type lives in this one method.
        /// </summary>
        protected override void FillLicLists()
        {
            // Each block starts with a Clear, so calling FillLicLists again replaces the contents
            // instead of appending duplicates.
            LstLicMandatory.Clear();
            // Entries ending in an underscore look like name prefixes rather than full license
            // names; how they are matched is decided by BravilioLicSpec.
            var lstMandatoryBase = new List<BravilioLicSpec>
            {
                new BravilioLicSpec("SLM_BravilioRetail_"),
                new BravilioLicSpec("SLM_DPO_"),
                new BravilioLicSpec("SLM_IMOS_"),
                new BravilioLicSpec("SLM_mimispcap_"),
                new BravilioLicSpec("SLM_RN_PNS_DMFRCST"),
                new BravilioLicSpec("SLM_RN_ALL_PLNSCHDINTF"),
                new BravilioLicSpec("SLM_RN_PME_APRMODBC64B"),
                new BravilioLicSpec("SLM_RN_PME_PLNTDATA"),
                new BravilioLicSpec("SLM_RN_PME_HPT"),
                new BravilioLicSpec("SLM_RN_PME_PRCEXPL_TK"),
                new BravilioLicSpec("SLM_APC_SS"),
                new BravilioLicSpec(_slmPoolLicName)
            };
            // Mandatory specs are added with no counts set, so they carry only a name; the last
            // one takes whatever value _slmPoolLicName holds when this runs.
            foreach (var bravilioLicSpec in lstMandatoryBase)
            {
                LstLicMandatory.Add(bravilioLicSpec);
            }
            LstLicToAdd.Clear();
            // Several names appear both plain and with a plus sign, for example
            // SLM_RN_APC_HYSYSRTO and SLM_RN_APC_HYSYSRTO+. Each form is a separate entry, and all
            // of them get the same counts in the loop below.
            var lstAdded = new List<BravilioLicSpec>();
            lstAdded.Add(new BravilioLicSpec("SLM_APC_AM+"));
            lstAdded.Add(new BravilioLicSpec("SLM_APC_AW+"));
            lstAdded.Add(new BravilioLicSpec("SLM_APC_Builder+"));
            lstAdded.Add(new BravilioLicSpec("SLM_APC_Comp+"));
            lstAdded.Add(new BravilioLicSpec("SLM_APC_IQ+"));
            lstAdded.Add(new BravilioLicSpec("SLM_APC_MV+"));
            lstAdded.Add(new BravilioLicSpec("SLM_APC_Olefins_AM+"));
            lstAdded.Add(new BravilioLicSpec("SLM_APC_Olefins_AW+"));
            lstAdded.Add(new BravilioLicSpec("SLM_APC_Olefins_MV+"));
            lstAdded.Add(new BravilioLicSpec("SLM_APC_Olefins_SS+"));
            lstAdded.Add(new BravilioLicSpec("SLM_APC_PID+"));
            lstAdded.Add(new BravilioLicSpec("SLM_APC_SS+"));
            lstAdded.Add(new BravilioLicSpec("SLM_BRAVILIO_VF+"));
            lstAdded.Add(new BravilioLicSpec("SLM_InfoPlus21_DevSys+"));
            lstAdded.Add(new BravilioLicSpec("SLM_InfoPlus21_Hbackup+"));
            lstAdded.Add(new BravilioLicSpec("SLM_IR_PME_IP21_MBL+"));
            lstAdded.Add(new BravilioLicSpec("SLM_IR_PME_IP21_OPCUASV+"));
            lstAdded.Add(new BravilioLicSpec("SLM_Process_Explorer+"));
            // SLM_RN_ALL_ASPENONEPCXP goes in here in its plain form and, on the next line, in its
            // plus form, which is the target MscDedicated upgrades it to.
            lstAdded.Add(new BravilioLicSpec("SLM_RN_ALL_ASPENONEPCXP"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_ALL_ASPENONEPCXP+"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_ALL_ASPENONEPLAT"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_APC_DMC3"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_APC_Olefins_DMC3"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_APC_Olefins_DMC3+"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_APC_PLUSRTO+"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_FNC_LICDSHBRD"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_PME_APRM64CLSSRV"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_PME_APRM64PRDSRV"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_PME_ASPENONEALYT"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_PME_BTCHDEXCLADD+"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_PME_IP21BKUP_TK+"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_PME_IP21DEV_TK+"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_PME_IP64_CLSSRV"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_PME_IP64_OEMSRV"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_PME_IP64_PRDSRV"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_PME_PRCEXPL_TK+"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_PME_WghDsp"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_PME_WghDsp_Web"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_PNS_ASPENONEPLAT"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_UNIF_PIMS_BASE"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_UNIF_PIMS_T1"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_UNIF_PIMS_T2"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_UNIF_PIMS_T3"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_UNIF_PIMS_T4"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_UNIF_PIMS_View"));
            // Both forms of SLM_RN_APC_MISC_EM go in; the plus form is the last upgrade target in
            // MscDedicated's list.
            lstAdded.Add(new BravilioLicSpec("SLM_RN_APC_MISC_EM"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_APC_MISC_EM+"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_PME_ATOMS_BROWSR"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_PME_AORA_DATASVC"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_PNS_ASEUSER"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_PNS_ASESVR"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_SND_AFO_CONNECT"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_APC_AIQINF"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_APC_HYSYSRTO"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_APC_HYSYSRTO+"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_UNIF_PIMS_EXP"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_UNIF_SCHEDULE"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_APC_DLIQ"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_APC_BATCH"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_APC_BATCH_USER"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_PME_IP64_EMBSRV"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_PME_PD_ADDIN"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_PME_PD_ADDIN+"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_UNIF_AVP"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_PNS_AFF"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_PME_MES_COLLAB"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_PML_HMB_PIMS"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_UNIF_SCHED_R2"));
            lstAdded.Add(new BravilioLicSpec("SLM_RN_UNIF_PIMS_RO"));
            //Set the values for all of the added
            for (var i = 0; i < lstAdded.Count; i++)
            {
                // Every added spec ends with exactly 32766 users and exactly 0 tokens. For
                // example, SLM_RN_UNIF_PIMS_RO is created with only its name and leaves this loop
                // with NumUsersExact 32766 and NumTokensExact 0. The same 32766 is the upper token
                // bound MscDedicated puts on its source specs.
                lstAdded[i].NumUsersExact = 32766;
                lstAdded[i].NumTokensExact = 0;
            }
            // LstLicToAdd receives the same spec objects whose counts were just set.
            foreach (var bravilioLicSpec in lstAdded)
            {
                LstLicToAdd.Add(bravilioLicSpec);
            }
        }
    }
}
