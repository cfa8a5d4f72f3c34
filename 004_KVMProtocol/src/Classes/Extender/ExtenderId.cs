/*
 * Wraps a 64-bit unsigned number as an identifier that converts implicitly to and from ulong, so
 * either form can be passed where the other is expected.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace KVM.Protocol.Classes.Extender
{
    [Serializable]
    public struct ExtenderId
    {
        #region Implicit Conversions
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        private ExtenderId(ulong v)
        {
            Value = v;
        }

       
        public static implicit operator ulong(ExtenderId ts)
        {
            return ts.Value;
        }

#pragma warning disable CA2225
        /// <summary>
        /// Lets a ulong be assigned directly, e.g. ExtenderId id = 5UL gives Value 5.
        /// </summary>
        public static implicit operator ExtenderId(ulong val)
        {
            return new(val);
        }
#pragma warning restore CA2225
        #endregion

        public ulong Value { get; set; }

        /// <summary>
        /// Prints only the number, e.g. "42".
        /// </summary>
        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
