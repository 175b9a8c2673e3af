/*
 * Supplies the license requirements for the University bucket type, using the same rebuild pattern
 * as the other BravilioBucketUpgradeSpecSimple subclasses. FillLicLists clears LstLicMandatory and
 * LstLicToAdd, builds local lists of new BravilioLicSpec objects, sets their counts, then appends
 * them. The engineering and APM buckets give a large user count and a token range, but this bucket
 * fixes every counted entry at exactly 150 users and exactly 0 tokens. CheckValidAfter names no
 * other bucket type.
 */
namespace TalbeRia
{
    using System;
    using System.Collections.Generic;

    public class BravilioBucketTypeUniversity : BravilioBucketUpgradeSpecSimple
    {
        public override BravilioBucketType BucketType
        {
            get { return BravilioBucketType.University; }
        }

        /// <summary>
        /// Returns a new, empty list on each get.
        /// </summary>
        public override List<Type> CheckValidAfter
        {
            get { return new List<Type>(); }
        }

        protected override void
        FillLicLists()
        {
            LstLicMandatory.Clear();
            List<BravilioLicSpec> lstMand = new List<BravilioLicSpec>();
            lstMand.Add( new BravilioLicSpec( "SLM_BravilioDynamics" ) );
            lstMand.Add( new BravilioLicSpec( "SLM_BravilioTeams" ) );
            lstMand.Add( new BravilioLicSpec( "SLM_BravilioZyqad" ) );
            lstMand.Add( new BravilioLicSpec( "SLM_Econ_IPM" ) );
            lstMand.Add( new BravilioLicSpec( "SLM_HYSYS_Process" ) );
            // The pool entry is added by its inherited name and, as in the other buckets, the loop
            // below leaves it at its default counts.
            lstMand.Add( new BravilioLicSpec( _slmPoolLicName ) );

            for( int iMand = 0; iMand < lstMand.Count; iMand++ )
            {
                // Of the six mandatory names, the five that differ from _slmPoolLicName under an
                // InvariantCulture comparison get NumUsersExact 150 and NumTokensExact 0. Setting
                // NumTokensExact rather than the minimum and maximum fields pins tokens at zero
                // instead of allowing a range.
                if( string.Compare( lstMand[iMand].Name, _slmPoolLicName, StringComparison.InvariantCulture ) != 0 )
                {
                    lstMand[iMand].NumUsersExact = 150;
                    lstMand[iMand].NumTokensExact =  0;
                }
            }

            // The same updated objects are appended, so LstLicMandatory holds them with 150 users
            // and 0 tokens already set.
            foreach( BravilioLicSpec spec in lstMand )
            {
                LstLicMandatory.Add( spec );
            }

            // Cleared before refilling so that calling FillLicLists again leaves no entries from
            // an earlier call in LstLicToAdd.
            LstLicToAdd.Clear();
            List<BravilioLicSpec> lstToAdd = new List<BravilioLicSpec>();

            lstToAdd.Add( new BravilioLicSpec( "SLM_APC_Builder" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_APC_Builder_Inst" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_APC_Builder+" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_APC_IQ" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_APC_IQ+" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_APC_PID" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_APC_PID+" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_Apollo_Desktop_Inst" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_BravilioIQ_Desktp_Inst" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_BravilioIQ_Online_Inst" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_DMCplus_Desktp_Inst" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_IP21PB_Embed" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_IQPowertools_Inst" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_Process_Explorer+" ) );  // v14: changed from Plus to Explorer.
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_ALL_ASPENONECORE" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_ALL_ASPENONEPLAT" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_ALL_ASPENONESRCH" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_ALL_ASPENONEWEB" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APC_DMC3" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_FNC_LICDSHBRD" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_PNS_ASPENONEPLAT" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_TR_PML_HYSYSPIPE" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_TR_PML_HYS_ACIDGAS" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_TR_PML_HYS_PSVPLUS" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_TR_PML_HYSUPSTRMCDB" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_Watch_Desktop_Inst" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_Watch_Server_Inst" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_PML_EDR_CWHE" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_EIE_ABE_ACTDATA" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_PML_PLS_BATCHMOD" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APC_MISC_EM" ) );            // v12.1 changed from R10
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APC_MISC_EM+" ) );           // v12.1
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APM_PROMV_STD" ) );          // 2020-08-30 moved here from APM.
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APM_PROMV_BATCH" ) );        // 2020-08-24 moved here from APM.
            // This name is mandatory in the APM bucket but optional here. Each bucket creates its
            // own BravilioLicSpec instances, so the 150-user, 0-token counts set below do not
            // touch the APM spec with its 32766 users.
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_MNA_Reliability" ) );        // 2020-08-30 moved here from APM.
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_PML_HYSUPSTRM_R4" ) );

            // 2020-12-07 v14 license changes from original doc.
            lstToAdd.Add( new BravilioLicSpec( "SLM_CIMIO_Core" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_ALL_ASPENONEPCXP" ) ); // 2020-08-24 Changed from R10
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APM_PMV_CFG_BAT" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APM_PMV_CFG_CON" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APM_PMV_USER" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APM_PROMV_ON_BAT" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APM_PROMV_ON_CON" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_OS_AOT" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_PME_ASPENONEALYT" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_PME_IP64_PRDSRV" ) ); // replaced SLM_RN_PME_IP21.
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_PME_PLNTDATA" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_PME_PRCEXPL_TK" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APC_AIQINF" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APC_DLIQ" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APM_AFR_CRA" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APC_BATCH" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APC_BATCH_USER" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_PME_IP64_EMBSRV" ) ); // replaced SLM_RN_PME_IP21.

            // All 54 optional entries receive the same exact counts as the mandatory ones, 150
            // users and 0 tokens. No pool name appears in this list, so nothing is skipped.
            for( int iAdd = 0; iAdd < lstToAdd.Count; iAdd++ )
            {
                // update people fields to optimize usage.
                lstToAdd[iAdd].NumUsersExact = 150;
                lstToAdd[iAdd].NumTokensExact = 0;
            }

            // Appends after the counts are set, in the order the names were added above.
            foreach( BravilioLicSpec spec in lstToAdd )
            {
                LstLicToAdd.Add( spec );
            }
        }   // end of FillLicLists().
    }   // end of class.
}   // end of namespace.
