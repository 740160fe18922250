/*
 * Holds one key pairing: a source key, the destination key it maps to, and the SrcKeyType of that
 * source. The class has no logic; its three properties only read and write private fields, which
 * stay null or default until set.
 */
using System;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    public class AssociatedKey
    {
        private String srcKey;
        private String destKey;
        private SrcKeyType keyType;

        public String SrcKey
        {
            get
            {
                return srcKey;
            }
            set
            {
                srcKey = value;
            }
        }

        public String DestKey
        {
            get
            {
                return destKey;
            }
            set
            {
                destKey = value;
            }
        }

        public SrcKeyType SrcKeyType
        {
            get
            {
                return keyType;
            }
            set
            {
                keyType = value;
            }
        }
    }
}
