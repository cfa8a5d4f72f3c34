/*
 * A named multihead group whose Type reuses the protocol's MultiheadGroupType; deleting the group
 * deletes its ExtenderIndices rows by cascade.
 */
using System;
using System.Collections.Generic;

namespace Database.Model
{
    public class MultiheadGroup
    {
        public ulong Id { get; set; }
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public KVM.Protocol.Classes.MultiheadGroup.MultiheadGroupType Type { get; set; }
        public int Alignment { get; set; }

        public ICollection<ExtenderIndex> ExtenderIndices { get; set; } = new List<ExtenderIndex>();
    }
}
