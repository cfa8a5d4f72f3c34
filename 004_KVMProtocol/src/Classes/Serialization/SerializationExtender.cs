using System;

namespace KVM.Protocol.Classes.Serialization
{
	/// <summary>
	/// An extender as it is written to XML: by its id only, resolved again when read.
	/// </summary>
	[Serializable]
	public class SerializationExtender
	{
		public ulong ID { get; set; }
	}

	/// <summary>
	/// An extender group as it is written to XML: by its id only.
	/// </summary>
	[Serializable]
	public class SerializationExtenderGroup
	{
		public Guid ID { get; set; }
	}
}
