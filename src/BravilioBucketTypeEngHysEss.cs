/*
 * Supplies the license requirements for the EngHysEss bucket type. FillLicLists clears the
 * inherited LstLicMandatory and LstLicToAdd and rebuilds them from new BravilioLicSpec objects,
 * setting counts before appending, so a repeated call replaces the entries. Mandatory entries
 * other than the pool license get a user count and a token range, while optional entries get only
 * a user count. CheckValidAfter names no other bucket type.
 */
namespace TalbeRia
{
    using System;
    using System.Collections.Generic;

    public class BravilioBucketTypeEngHysEss : BravilioBucketUpgradeSpecSimple
    {
        public override BravilioBucketType BucketType
        {
            get { return BravilioBucketType.EngHysEss; }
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
            // The pool entry sits among the named licenses but is the one the count loop skips.
            lstMand.Add( new BravilioLicSpec( _slmPoolLicName ) );
            lstMand.Add( new BravilioLicSpec( "SLM_RN_HYSYS_Ess_Basic" ) );
            lstMand.Add( new BravilioLicSpec( "SLM_RN_HYSYS_Ess_Adv" ) );

            for( int iMand = 0; iMand < lstMand.Count; iMand++ )
            {
                // Eight mandatory names are listed, so seven receive NumUsersExact 32766 with
                // tokens between 1 and 32766. The pool entry, matched by an InvariantCulture
                // comparison against _slmPoolLicName, keeps its default counts.
                if( string.Compare( lstMand[iMand].Name, _slmPoolLicName, StringComparison.InvariantCulture ) != 0 )
                {
                    lstMand[iMand].NumUsersExact = 32766; // Lic will be generated with INCLUDEALL.
                    lstMand[iMand].NumTokensMin = 1;      // don't specify exact because can be more
                    lstMand[iMand].NumTokensMax = 32766;  // usually will need more.
                }
            }


            foreach( BravilioLicSpec spec in lstMand )
            {
                LstLicMandatory.Add( spec );
            }

            LstLicToAdd.Clear();
            List<BravilioLicSpec> lstToAdd = new List<BravilioLicSpec>();

            lstToAdd.Add( new BravilioLicSpec( "SLM_Process_Explorer+" ) ); // v14

            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_ALL_ASPENONECORE" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_ALL_ASPENONESRCH" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_ALL_ASPENONEWEB" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_FNC_LICDSHBRD" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_TR_PML_HYS_ACIDGAS" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_TR_PML_HYS_PSVPLUS" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_TR_PML_HYSUPSTRMCDB" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_TR_PML_HYSYSPIPE" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_PML_EDR_CWHE" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_EIE_ABE_ACTDATA" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_PML_PLS_BATCHMOD" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_PML_HYSUPSTRM_R4" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_OS_AOT" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_PML_HYSYSRTO" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_PML_HYSYSRTO+" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_PML_PLUSRTO" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_PML_PLUSRTO+" ) );

            // Every optional entry is set to 32766 users. This list holds no pool name, and the
            // token fields are left untouched.
            for( int iAdd = 0; iAdd < lstToAdd.Count; iAdd++ )
            {
                // update people fields to optimize usage.
                lstToAdd[iAdd].NumUsersExact = 32766; // Lic will be generated with INCLUDEALL.
            }

            foreach( BravilioLicSpec spec in lstToAdd )
            {
                LstLicToAdd.Add( spec );
            }
        }   // end of FillLicLists().
    }   // end of class.
}   // end of namespace.
