/*
 * Contract for types that consume a byte sequence and return bytes.
 */
using System;
using System.Collections.Generic;

namespace KVM.Utilities
{
    public interface IReceiveable
    {
        IEnumerable<Byte> Deserialize(IEnumerable<Byte> byt);
    }
}
