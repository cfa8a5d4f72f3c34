namespace KVM.Protocol.Classes.Extender.UVX
{
    /// <summary>
    ///  available Scalable line Features
    /// </summary>
    public enum UvxFeatureType
    {
        /// <summary>
        /// Kept equal to FlexLineFeatureType; change both together.
        /// </summary>
        MULTIVIEW_COMMANDER = 1,
        MOUSE_GLIDE_N_SWITCH = 2,
        POINT_TO_POINT = 3,
        MATRIX_SWITCHING = 4
    };
}
