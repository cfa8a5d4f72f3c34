/*
 * Data holder pairing a key and display name with a bindable ICommand.
 */
using System.Windows.Input;

namespace KVM.GUI.Model
{
    public class InteractionCommandEntry
    {
        public string Key { get; set; }
        public string DisplayName { get; set; }
        public ICommand Command { get; set; }
    }
}
