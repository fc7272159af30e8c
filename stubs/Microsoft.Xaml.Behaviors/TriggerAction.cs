// Stands in for the Microsoft.Xaml.Behaviors.Wpf package, which isn't served here.
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// An action a trigger invokes; it is attached to the trigger's element.
    /// </summary>
    public abstract class TriggerAction : Animatable, IAttachedObject
    {
        private DependencyObject _associatedObject;

        internal TriggerAction()
        {
        }

        /// <summary>
        /// The element this action is attached to; null while detached.
        /// </summary>
        protected DependencyObject AssociatedObject
        {
            get
            {
                ReadPreamble();
                return _associatedObject;
            }
        }

        DependencyObject IAttachedObject.AssociatedObject => AssociatedObject;

        /// <summary>
        /// Does the action's work; the parameter is what the trigger passes (an event's args).
        /// </summary>
        protected abstract void Invoke(object parameter);

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }

        internal void CallInvoke(object parameter)
        {
            // A detached action does nothing.
            if (AssociatedObject != null)
            {
                Invoke(parameter);
            }
        }

        void IAttachedObject.Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == _associatedObject)
            {
                return;
            }

            if (_associatedObject != null)
            {
                throw new InvalidOperationException("The action is already attached to another element.");
            }

            WritePreamble();
            _associatedObject = dependencyObject;
            WritePostscript();
        }

        void IAttachedObject.Detach()
        {
            WritePreamble();
            _associatedObject = null;
            WritePostscript();
        }
    }

    /// <summary>
    /// The actions of one trigger (<see cref="TriggerBase.Actions"/>).
    /// </summary>
    public sealed class TriggerActionCollection : AttachableCollection<TriggerAction>
    {
        internal TriggerActionCollection()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return new TriggerActionCollection();
        }
    }
}
