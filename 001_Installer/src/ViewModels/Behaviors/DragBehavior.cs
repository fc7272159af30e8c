/*
 * Lets the user drag the host window by pressing the left mouse button on the attached element.
 * The window is looked up once on attach, and DragMove runs on each press.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace Installer.ViewModels.Behaviors
{
    /// <summary>
    /// Behavior used for dragging Window after using XAML code behind.
    /// </summary>
    /// <seealso cref="Microsoft.Xaml.Behaviors.Behavior&lt;System.Windows.FrameworkElement&gt;" />
    public class DragBehavior : Behavior<FrameworkElement>
    {
        private Window _window;

        protected override void OnAttached()
        {
            _window = Window.GetWindow(AssociatedObject);

            // GetWindow returns null before the element sits in a window. No handler is then
            // attached, so dragging stays off for this attachment.
            if (_window is null)
            {
                return;
            }

            AssociatedObject.PreviewMouseLeftButtonDown += AssociatedObject_MouseLeftButtonDown;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.PreviewMouseLeftButtonDown -= AssociatedObject_MouseLeftButtonDown;
            _window = null;
        }

        private void AssociatedObject_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _window?.DragMove();
        }
    }
}
