/*
 * An empty MVVM Light view model with no state or behaviour.
 */
using GalaSoft.MvvmLight;

namespace KVM.GUI.ViewModel
{
    public class MainViewModel : ViewModelBase
    {
        public MainViewModel()
        {
        }

    }
}
