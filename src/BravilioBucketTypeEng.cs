namespace TalbeRia
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Engineering bucket without E&amp;C's SLM_PIMS: the E&amp;C lists less SLM_PIMS in the mandatory
    /// list. Its mandatory set lies inside the E&amp;C and Essentials sets, so those fuller types are
    /// checked first and win.
    /// </summary>
    public class BravilioBucketTypeEng : BravilioBucketTypeEngEandC
    {
        public override BravilioBucketType BucketType
        {
            get { return BravilioBucketType.Eng; }
        }

        /// <summary>
        /// Checked after both engineering types whose mandatory sets contain this one.
        /// </summary>
        public override List<Type> CheckValidAfter
        {
            get
            {
                return new List<Type>()
                {
                    typeof (BravilioBucketTypeEngEandC),
                    typeof (BravilioBucketTypeEngHysEss)
                };
            }
        }

        protected override void
        FillLicLists()
        {
            base.FillLicLists();

            // Same counts and optional list as E&C; only SLM_PIMS is not mandatory here.
            LstLicMandatory.RemoveAll( spec => string.Compare( spec.Name, "SLM_PIMS", StringComparison.InvariantCulture ) == 0 );
        }   // end of FillLicLists().
    }   // end of class.
}   // end of namespace.
