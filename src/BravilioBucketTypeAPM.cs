/*
 * Supplies the license requirements for the APM bucket type, as one of several
 * BravilioBucketUpgradeSpecSimple subclasses that each override BucketType, CheckValidAfter and
 * FillLicLists. FillLicLists rebuilds the inherited LstLicMandatory and LstLicToAdd. Each list is
 * cleared, filled from a local list of new BravilioLicSpec objects and given its user and token
 * counts before the specs are appended. Because the lists are cleared first, a repeated call
 * replaces the entries instead of doubling them. CheckValidAfter names three engineering bucket
 * types.
 */
namespace TalbeRia
{
    using System;
    using System.Collections.Generic;

    public class BravilioBucketTypeAPM : BravilioBucketUpgradeSpecSimple
    {
        public override BravilioBucketType BucketType
        {
            get { return BravilioBucketType.APM; }
        }

        /// <summary>
        /// Builds a new list on every get, so a caller that adds to or removes from the result does
        /// not change what the next call returns.
        /// </summary>
        public override List<Type> CheckValidAfter
        {
            get
            {
                return new List<Type>()
                {
                    typeof (BravilioBucketTypeEngEandC),
                    typeof (BravilioBucketTypeEng),
                    typeof(BravilioBucketTypeEngHysEss)
                };
            }
        }

        protected override void
        FillLicLists()
        {
            LstLicMandatory.Clear();

            List<BravilioLicSpec> lstMand = new List<BravilioLicSpec>();
            lstMand.Add( new BravilioLicSpec( "SLM_RN_ASSET_USER" ) );
            lstMand.Add( new BravilioLicSpec( "SLM_RN_ASSET_CONFIG" ) );   // 2020-12-07 v14 change from APM_CONFIG.
            lstMand.Add( new BravilioLicSpec( "SLM_RN_ASSET_COLUMN_MON" ) );
            lstMand.Add( new BravilioLicSpec( "SLM_RN_ASSET_RCA_MON" ) );
            lstMand.Add( new BravilioLicSpec( "SLM_RN_MNA_Reliability" ) );
            // The pool license uses the inherited _slmPoolLicName instead of a literal. It is the
            // one mandatory entry whose counts the loop below leaves at whatever BravilioLicSpec
            // starts with.
            lstMand.Add( new BravilioLicSpec( _slmPoolLicName ) );

            for( int iMand = 0; iMand < lstMand.Count; iMand++ )
            {
                // Skips only the entry whose name equals _slmPoolLicName under an InvariantCulture
                // comparison, which ignores the current culture but is not ordinal. Of the six
                // names above, five get users fixed at 32766 and tokens allowed anywhere from 1 to
                // 32766, while the pool entry keeps its defaults.
                if( string.Compare( lstMand[iMand].Name, _slmPoolLicName, StringComparison.InvariantCulture ) != 0 )
                {
                    lstMand[iMand].NumUsersExact = 32766; // Lic will be generated with INCLUDEALL.
                    lstMand[iMand].NumTokensMin = 1;      // don't specify exact because can be more
                    lstMand[iMand].NumTokensMax = 32766;  // usually will need more.
                }
            }

            // The specs appended are the same objects the loop just changed, so LstLicMandatory
            // receives them with their counts already set.
            foreach( BravilioLicSpec spec in lstMand )
            {
                LstLicMandatory.Add( spec );
            }

            LstLicToAdd.Clear();
            List<BravilioLicSpec> lstToAdd = new List<BravilioLicSpec>();

            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_ASSET_EMPRCL_MON" ) );  // v12.1
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_ASSET_EMPRCL_MON+" ) ); // v12.1

            // 2020-12-07 v14 removed generic ones: SLM_RN_ASSET_USER, SLM_RN_ASSET_CONFIG.
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APM_PROMV_STD" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APM_PROMV_BATCH" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APM_AFR_T1" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APM_AFR_T2" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APM_AFR_T3" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APM_AFR_FAST" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APM_MTELL_AGTBLD" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APM_MTELL_AGTBLD+" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APM_MTELL_CBM" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APM_MTELL_CBM+" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APM_MTELL_PRM" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APM_MTELL_PRM+" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_MNA_Reliability+" ) );

            // 2020-12-07 v14 new lines.
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APM_PROMV_ON_BAT" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APM_PMV_CFG_BAT" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APM_PROMV_ON_CON" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APM_PMV_CFG_CON" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APM_PMV_USER" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APM_COL_CONFIG" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APM_COL_USER" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APM_RCA_CONFIG" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APM_RCA_USER" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APM_EMP_CONFIG" ) );
            lstToAdd.Add( new BravilioLicSpec( "SLM_RN_APM_EMP_USER" ) );

            // Optional entries get only NumUsersExact. Unlike the mandatory loop there is no pool
            // check and no token range, so the token fields stay as BravilioLicSpec sets them.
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
