/*
 * Numbers four FlexLine features 1 to 4, matching UvxFeatureType by name and value; the default
 * value 0 has no name.
 */
namespace KVM.Protocol.Classes.Extender.FlexLine
{
    /// <summary>
    ///  available FlexLine Features
    /// </summary>
    public enum FlexLineFeatureType
    {
        MULTIVIEW_COMMANDER = 1,
        MOUSE_GLIDE_N_SWITCH = 2,
        POINT_TO_POINT = 3,
        MATRIX_SWITCHING = 4
    };
}
