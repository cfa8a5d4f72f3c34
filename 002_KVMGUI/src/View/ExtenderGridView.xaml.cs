using System.Windows;
using System.Windows.Controls;

namespace KVM.GUI.View
{
    /// <summary>
    /// Interaction logic for ExtenderGridView.xaml
    /// </summary>
    public partial class ExtenderGridView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; the grid's behaviour is defined in markup and bindings.
        /// </summary>
        public ExtenderGridView()
        {
            InitializeComponent();
        }
    }
}
