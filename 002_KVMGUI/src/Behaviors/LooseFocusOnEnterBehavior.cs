/*
 * Attaches to a UI element and, when Return is pressed while it has keyboard focus, moves focus to
 * the next element in tab order.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace KVM.GUI.Behaviors {
	class LooseFocusOnEnterBehavior : Behavior<UIElement> {
		protected override void OnAttached() {
			// With no associated element, nothing is subscribed and the base hook is skipped.
			if (AssociatedObject == null) return;

			base.OnAttached();
			AssociatedObject.KeyDown += AssociatedObject_KeyDown;
		}

		protected override void OnDetaching() {
			if (AssociatedObject == null) return;

			// Unsubscribing before the base detach keeps the handler from firing for an element
			// the behavior no longer owns.
			AssociatedObject.KeyDown -= AssociatedObject_KeyDown;
			base.OnDetaching();

		}

		void AssociatedObject_KeyDown(object sender, KeyEventArgs e) {
			var fe = sender as UIElement;
			if (fe == null) return;

			if (e.Key == Key.Return && e.Key == Key.Return) {
				// Focus next UIElement
				fe.MoveFocus(new TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
			}
		}
	}
}
