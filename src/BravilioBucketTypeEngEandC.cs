namespace TalbeRia
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Engineering bucket checked with no prerequisites; mandatory licenses are the shared
    /// engineering core plus SLM_PIMS, and optional ones include platform, RTO and people licenses.
    /// </summary>
    public class BravilioBucketTypeEngEandC : BravilioBucketUpgradeSpecSimple
    {
        public override BravilioBucketType BucketType
        {
            get { return BravilioBucketType.EngEandC; }
        }

        /// <summary>
        /// Empty list means this bucket needs no other bucket type checked before it.
        /// </summary>
        public override List<Type> CheckValidAfter
        {
            get { return new List<Type>(); }
        }

        /// <summary>
        /// Rebuilds both lists from scratch, so repeated calls replace rather than append.
        /// </summary>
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
            // The pool license is added like any other but is skipped by the count loop below, so
            // it keeps whatever counts BravilioLicSpec gives it by default.
            lstMand.Add( new BravilioLicSpec( _slmPoolLicName ) );
            lstMand.Add( new BravilioLicSpec( "SLM_PIMS" ) );

            // 2020-12-07 Changes for R14.
            // update people fields to optimize usage.
            for( int iMand = 0; iMand < lstMand.Count; iMand++ )
            {
                // Ordinal-style invariant comparison; a name differing only in case from
                // _slmPoolLicName would get the fixed counts.
                if( string.Compare( lstMand[iMand].Name, _slmPoolLicName, StringComparison.InvariantCulture ) != 0 )
                {
                    // 32766 is used as an "everyone" user count, matching the INCLUDEALL
                    // generation noted here.
                    lstMand[iMand].NumUsersExact = 32766; // Lic will be generated with INCLUDEALL.
                    // Tokens are given as a range 1..32766 instead of an exact value, so any
                    // positive token count up to 32766 passes.
                    lstMand[iMand].NumTokensMin = 1;      // don't specify exact because can be more
                    lstMand[iMand].NumTokensMax = 32766;  // usually will need more.
                }
            }

            // Specs are built in a local list first so the counts are set before anything reaches
            // LstLicMandatory.
            foreach( BravilioLicSpec spec in lstMand )
            {
                LstLicMandatory.Add( spec );
            }

            // Optional licenses only get a user count; token limits are left unset for them.
            LstLicToAdd.Clear();
            List<BravilioLicSpec> lstToAdd = new List<BravilioLicSpec>();

            // 2020-12-07 R14, added new license flag "Process_Explorer+"
            lstToAdd.Add( new BravilioLicSpec( "SLM_Process_Explorer+" ) ); // v14

            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_ALL_ASPENONECORE" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_ALL_ASPENONESRCH" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_ALL_ASPENONEWEB" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_FNC_LICDSHBRD" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_TR_PML_HYS_ACIDGAS" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_TR_PML_HYS_PSVPLUS" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_TR_PML_HYSUPSTRMCDB" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_TR_PML_HYSYSPIPE" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_ALL_ASPENONEPLAT" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_PNS_ASPENONEPLAT" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_PML_EDR_CWHE" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_EIE_ABE_ACTDATA" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_PML_PLS_BATCHMOD" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_PML_HYSUPSTRM_R4" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_OS_AOT" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_PML_HYSYSRTO" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_PML_HYSYSRTO+" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_PML_PLUSRTO" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_PML_PLUSRTO+" ) );

            // 2020-12-07 R14, people licenses.
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_ENG_ELEARNING" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_ENG_MULTICASE" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_ENG_MC_HYS" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_PML_HMB_APLUS" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_PML_HMB_HYS" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_PML_HMB_PIMS" ) );

            // 2020-12-07 Changes for R14.
            for( int iAdd = 0; iAdd < lstToAdd.Count; iAdd++ )
            {
                // update people fields to optimize usage.
                lstToAdd[iAdd].NumUsersExact = 32766; // will be generated with INCLUDEALL.
            }

            foreach( BravilioLicSpec spec in lstToAdd )
            {
                LstLicToAdd.Add( spec );
            }
        }   // end of FillLicLists().
    }   // end of class.
}   // end of namespace.
