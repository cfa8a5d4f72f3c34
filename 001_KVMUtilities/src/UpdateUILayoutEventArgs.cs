/*
 * Event data telling handlers whether local and remote layouts need updating. The flags can be
 * changed only inside this assembly.
 */
using System;

namespace KVM.Utilities
{
    public class UpdateUILayoutEventArgs : EventArgs
    {
        public UpdateUILayoutEventArgs(bool updateLocals, bool updateRemotes)
        {
            this.UpdateLocals = updateLocals;
            this.UpdateRemotes = updateRemotes;
        }

        public bool UpdateLocals { get; internal set; }

        public bool UpdateRemotes { get; internal set; }
    }
}
