/*
 * Layout choices for the extenders view: grid, tree or list.
 */
using System.Collections.Generic;

namespace KVM.GUI.Enumerations
{
    public enum ExtendersViewLayoutType
    {
        Grid,
        Tree,
        List
    }
}
