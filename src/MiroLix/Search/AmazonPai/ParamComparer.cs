/*
 * Orders strings by ordinal character comparison, ignoring culture.
 */
using System.Collections;
using System.Collections.Generic;

namespace MiroLix.Search.AmazonPai
{
    class ParamComparer : IComparer<string>
    {
        #region IComparer Members

        public int Compare(string p1, string p2)
        {
            return string.CompareOrdinal(p1, p2);
        }

        #endregion
    }
}
