/*
 * Code-behind for a view whose base class tracks changes; the constructor only loads the
 * XAML-defined component tree.
 */
using System.Windows;
using System.Windows.Controls;

namespace KVM.GUI.View
{
    /// <summary>
    /// Interaction logic for ExtenderBindingView.xaml
    /// </summary>
    public partial class ExtenderBindingView : KVM.GUI.Controls.ChangeTrackingBaseUserControl
    {
        public ExtenderBindingView()
        {
            InitializeComponent();
        }
    }
}
