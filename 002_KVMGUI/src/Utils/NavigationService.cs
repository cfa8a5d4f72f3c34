/*
 * Opens the application's windows and dialogs, each a MetroWindow whose content is a view model or
 * control and whose title usually comes from the view model's VmName. The modal helpers block in
 * ShowDialog and turn the outcome into a return value: a bool, a selection, a text or a
 * KvmMessageBoxResult. Navigate instead publishes the target view model through the MVVM Light
 * messenger, and two message boxes can shut the application down.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using KVM.GUI.View;
using KVM.GUI.View.Controls;
using KVM.GUI.ViewModel;
using KVM.GUI.ViewModel.General;
using MahApps.Metro.Controls;
using System.Reflection;
using log4net;
using KVM.Protocol.Classes.Extender;

namespace KVM.GUI.Utils {
    public class NavigationService {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Turns the extender's notify LED on while its info dialog is open; the finally block
        /// turns it off once the dialog closes, even if building or showing the dialog throws.
        /// </summary>
        internal static void ShowExtenderInfo(ExtenderViewModelBase vm) {
            try {
                vm.BaseKvmExtender.SendNotifyLedCommand(true);
                var window = new MetroWindow() {
                    SizeToContent = SizeToContent.WidthAndHeight,
                    ResizeMode = ResizeMode.NoResize,
                    Title = vm.VmName
                };

                var popupVm = new ExtenderInfoPopupViewModel(vm);
                var popupWindow = new ExtenderInfo() {
                    DataContext = popupVm
                };
                window.Content = popupWindow;
                window.ShowDialog();
            }
            finally {
                vm.BaseKvmExtender.SendNotifyLedCommand(false);
            }
        }

        internal static IEnumerable<T> ShowSelectObjectsListViewWindow<T>(SelectObjectsViewModel<T> viewModel) {
            var window = new MetroWindow() {
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.CanResizeWithGrip,
                Title = viewModel.VmName
            };
            var control = new SelectObjectsControl(viewModel);
            window.Content = control;
            var dialogResult = window.ShowDialog();

            // ShowDialog gives null or false when the window closes without confirmation; both
            // return null here, as does a null selection.
            if (dialogResult.HasValue && dialogResult.Value) {
                System.Collections.IList selectedItems = control.GetSelectedItems();
                if (selectedItems == null) {
                    return null;
                }

                // OfType skips items that are not T, so the result can be shorter than the
                // selection.
                return selectedItems.OfType<T>();
            } else {
                return null;
            }
        }

        internal static void ShowSelectExtenderListWindow(string title, SelectExtenderListViewModel viewModel) {
            var window = new MetroWindow() {
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.CanResizeWithGrip,
                Title = title,
                Content = new SelectExtenderListControl(viewModel)
            };
            window.ShowDialog();
        }

        /// <summary>
        /// The target is broadcast to messenger recipients registered for KvmViewModelBase; a null
        /// target is only logged.
        /// </summary>
        internal static void Navigate(KvmViewModelBase from, KvmViewModelBase to) {
            if (to == null) {
                _logger.Warn("Unable to navigate to view because it is NULL!");
            } else {
                Messenger.Default.Send<KvmViewModelBase>(to);
            }
        }

        internal static bool ShowApplicationRestartMessageBox() {
            KvmMessageBoxResult result = NavigationService.ShowMessageBox(Application.Current.MainWindow, Localization.Strings.ApplicationRestartInfoText,
                                                                                Localization.Strings.ApplicationRestartRequired, KvmMessageBoxButtons.OkCancel);
            // Only Ok shuts the application down; Shutdown is requested and true is still returned
            // to the caller.
            if (result == KvmMessageBoxResult.Ok) {
                Application.Current.Shutdown();
                return true;
            }

            return false;
        }

        internal static bool ShowNetworkInterfaceErrorMessageBox(Window ownerWindow, GeneralSettingsViewModel settingsModel) {
            bool connected = false;

            // wait until network connection was established successfully..
            while (!connected) {
                KvmMessageBoxResult result = NavigationService.ShowMessageBox(ownerWindow, "Network Interface is not available!\n\nPress YES to retry connecting.\nPress NO to select another network interface.\nPress CANCEL to close the application.",
                                                        "Network Error", KvmMessageBoxButtons.YesNoCancel);
                // Cancel shuts the application down and returns false; Yes and No both return
                // true.
                if (result == KvmMessageBoxResult.Cancel) {
                    Application.Current.Shutdown();
                    return false;
                }
                return true;
            }

            return false;
        }

        internal static string ShowInputBox(string message, string title) {
            var viewModel = new ViewModel.InputBoxViewModel(message, title);
            // A dialog closed without confirmation gives null; otherwise the method returns
            // whatever text the view model holds.
            if (OpenDialogWindow(viewModel)) {
                return viewModel.InputText;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Uses the main window as owner, so the box is centered over it.
        /// </summary>
        internal static KvmMessageBoxResult ShowMessageBox(string message, string title = null, KvmMessageBoxButtons buttons = KvmMessageBoxButtons.Ok) {
            return ShowMessageBox(Application.Current.MainWindow, message, title, buttons);
        }

        internal static KvmMessageBoxResult ShowMessageBox(Window ownerWindow, string message, string title = null, KvmMessageBoxButtons buttons = KvmMessageBoxButtons.Ok) {
            var viewModel = new MessageBoxViewModel(message, title, buttons);
            var window = new MetroWindow() {
                Content = viewModel,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Title = title ?? string.Empty,
                Owner = ownerWindow
            };
            // The view model receives the window it lives in; its MessageBoxResult is read only
            // after ShowDialog returns, so whatever it holds when the window closes is the answer.
            viewModel.SetWindow(window);
            window.ShowDialog();
            return viewModel.MessageBoxResult;
        }

        /// <summary>
        /// Non-modal: Show returns at once and nothing is reported back; a null view model opens
        /// nothing.
        /// </summary>
        internal static void OpenWindow(Window ownerWindow, KvmViewModelBase vm, bool fullscreen = false, bool allowResize = false) {
            if (vm == null) {
                return;
            }

            var window = new MetroWindow() {
                Content = vm,
                SizeToContent = fullscreen ? SizeToContent.Manual : SizeToContent.WidthAndHeight,
                WindowState = fullscreen ? WindowState.Maximized : WindowState.Normal,
                ResizeMode = allowResize ? ResizeMode.CanResizeWithGrip : ResizeMode.NoResize,
                Title = vm.VmName,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Owner = ownerWindow
            };

            window.Show();
        }

        /// <summary>
        /// The window hands showOkButton and showCancelButton to the dialog's view as its resources
        /// "ShowOkButton" and "ShowCancelButton".
        /// </summary>
        internal static bool OpenDialogWindow(KvmViewModelBase vm, bool fullscreen = false, bool allowResize = false, double width = 0, double height = 0, bool showOkButton = true, bool showCancelButton = true) {
            if (vm == null) {
                return false;
            }

            var window = new MetroWindow() {
                Content = vm,
                SizeToContent = height == 0d || width == 0d ? SizeToContent.WidthAndHeight : SizeToContent.Manual,
                WindowState = fullscreen ? WindowState.Maximized : WindowState.Normal,
                ResizeMode = allowResize ? ResizeMode.CanResizeWithGrip : ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Width = width,
                Height = height,
                Title = vm.VmName
            };
            window.Resources["ShowOkButton"] = showOkButton;
            window.Resources["ShowCancelButton"] = showCancelButton;

            // GetValueOrDefault maps a null result to false, so only an explicit true counts as
            // confirmed.
            return window.ShowDialog().GetValueOrDefault(false);
        }
    }
}
