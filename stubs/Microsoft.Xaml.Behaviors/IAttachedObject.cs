// Stands in for the Microsoft.Xaml.Behaviors.Wpf package, which isn't served here.
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// An object that is attached to one element at a time: behaviours, triggers and actions.
    /// </summary>
    internal interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }

        void Attach(DependencyObject dependencyObject);

        void Detach();
    }
}
