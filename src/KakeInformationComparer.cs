/*
 * Orders license records latest expiration first, since it compares y's date against x's.
 */
using System.Collections;
using System.Collections.Generic;

namespace VdcDorvavia
{
    public class KakeInformationComparer : IComparer<KakeInformation>
    {
        public int Compare(KakeInformation x, KakeInformation y)
        {
            return y.ExpirationDate.CompareTo(x.ExpirationDate);
        }
    }
}
