/*
 * Login screen view model that supplies only its display name.
 */
namespace KVM.GUI.ViewModel
{
    internal class LoginViewModel : KvmViewModelBase
    {
        public override string VmName => "Login";
    }
}
