/*
 * Session entry kinds 0 to 3: connections opened and closed, shares added and removed.
 */
namespace KVM.Protocol.EnumCollection
{
    public enum ExtenderSessionEntryType
    {
        ConnectionOpened = 0,
        ConnectionClosed = 1,
        AddedShare = 2,
        RemovedShare = 3
    }
}
