/*
 * Provides two attached properties for XAML. Setting Observe to true on an element subscribes to
 * its MouseEnter and MouseLeave events, which then keep that element's MouseOver property true
 * while the pointer is over it. Setting Observe back to false removes both handlers. Styles can
 * then bind or trigger on MouseOver without code-behind.
 */
using System.Windows;
using System.Windows.Input;

namespace KVM.GUI.Utils {
    public static class MouseOverHelpers {

        /// <summary>
        /// OnObserveChanged runs only when the value actually changes, so setting true twice does
        /// not subscribe twice.
        /// </summary>
        public static readonly DependencyProperty ObserveProperty = DependencyProperty.RegisterAttached("Observe", typeof(bool), typeof(MouseOverHelpers), new FrameworkPropertyMetadata(OnObserveChanged));
        public static readonly DependencyProperty MouseOverProperty = DependencyProperty.RegisterAttached("MouseOver", typeof(bool), typeof(MouseOverHelpers));


        public static bool GetObserve(FrameworkElement frameworkElement) {
            return (bool)frameworkElement.GetValue(ObserveProperty);
        }

        public static void SetObserve(FrameworkElement frameworkElement, bool observe) {
            frameworkElement.SetValue(ObserveProperty, observe);
        }

        public static bool GetMouseOver(FrameworkElement frameworkElement) {
            return (bool)frameworkElement.GetValue(MouseOverProperty);
        }

        public static void SetMouseOver(FrameworkElement frameworkElement, bool mouseOver) {
            // SetCurrentValue changes the value without replacing a binding or style setter on the
            // property, and the event handlers below use it in the same way.
            frameworkElement.SetCurrentValue(MouseOverProperty, mouseOver);
        }

        private static void OnObserveChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e) {
            var frameworkElement = (FrameworkElement)dependencyObject;
            if ((bool)e.NewValue) {
                frameworkElement.MouseEnter += FrameworkElement_MouseEnter;
                frameworkElement.MouseLeave += FrameworkElement_MouseLeave;
            } else {
                frameworkElement.MouseEnter -= FrameworkElement_MouseEnter;
                frameworkElement.MouseLeave -= FrameworkElement_MouseLeave;
            }
        }

        private static void FrameworkElement_MouseEnter(object sender, MouseEventArgs e) {
            ((FrameworkElement)sender).SetCurrentValue(MouseOverProperty, true);
        }

        private static void FrameworkElement_MouseLeave(object sender, MouseEventArgs e) {
            ((FrameworkElement)sender).SetCurrentValue(MouseOverProperty, false);
        }
    }
}
