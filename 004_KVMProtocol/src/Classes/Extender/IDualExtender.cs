using KVM.Protocol.EnumCollection;


namespace KVM.Protocol.Classes.Extender
{
    /// <summary>
    /// Extra state for extenders that drive a second screen, alongside the first screen's members.
    /// </summary>
    public interface IDualExtender
    {
        /// <summary>
        /// Status flags for dual extenders
        /// <para>Bit 0: HDMI flex present (indicates whether a flex module is plugged and present at all, if using backward compatibility return value of present extension)</para>
        /// <para>Bit 1: Video input 2 sync present (flex link up)</para>
        /// </summary>
        uint SecondStatus { get; set; }

        DDCSetting SecondDDC { get; set; }

        bool IsSecondLinkUp { get; set; }

        /// <summary>
        /// Height and width of the second video input are read-only here; only status, DDC and link
        /// state are settable.
        /// </summary>
        uint SecondVideoHeight { get; }

        uint SecondVideoWidth { get; }

    }
}
