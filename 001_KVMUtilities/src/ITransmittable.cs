/*
 * Contract for types that expose their serialized form as bytes.
 */
using System;
using System.Collections.Generic;

namespace KVM.Utilities
{
    public interface ITransmittable
    {
        ICollection<Byte> GetBytes();
    }
}
