/*
 * Returns the smallest element of a sequence by IComparable, keeping the first of equal minima.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace KVM.GUI.Utils
{
    public static class KvmMath
    {
        public static T Min<T>(IEnumerable<T> vals) where T : IComparable
        {
            // First throws on an empty sequence.
            var min = vals.First();
            foreach(var val in vals)
            {
                if(val.CompareTo(min) < 0)
                {
                    min = val;
                }
            }
            return min;
        }
    }
}
