/*
 * Code-behind for a change-tracking view; the constructor only loads the XAML-defined tree, and
 * all behaviour comes from markup and the base class.
 */
using System.Windows;
using System.Windows.Controls;
using KVM.GUI.Utils;

namespace KVM.GUI.View
{
    /// <summary>
    /// Interaction logic for MouseGlideSwitchBindView.xaml
    /// </summary>
    public partial class MouseGlideSwitchBindView : KVM.GUI.Controls.ChangeTrackingBaseUserControl
    {
        public MouseGlideSwitchBindView()
        {
            InitializeComponent();
        }
    }
}
