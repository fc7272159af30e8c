// Stands in for the Microsoft.Xaml.Behaviors.Wpf package, which isn't served here.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// A collection of attached objects that share its element: items added while the collection is
    /// attached are attached to that element, removed items are detached. Being a Freezable
    /// collection set as a property value of the element, it hands the element's inheritance
    /// context (and so its DataContext) to its items' bindings.
    /// </summary>
    public abstract class AttachableCollection<T> : FreezableCollection<T>, IAttachedObject where T : DependencyObject
    {
        // Items as last seen, so a Reset (Clear) can detach what it removed.
        private readonly List<T> _snapshot = new List<T>();

        internal AttachableCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        internal DependencyObject AssociatedObject { get; private set; }

        DependencyObject IAttachedObject.AssociatedObject => AssociatedObject;

        /// <summary>
        /// Attaches the collection and every item in it to the element.
        /// </summary>
        void IAttachedObject.Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == AssociatedObject)
            {
                return;
            }

            if (AssociatedObject != null)
            {
                throw new InvalidOperationException("The collection is already attached to another element.");
            }

            WritePreamble();
            AssociatedObject = dependencyObject;
            WritePostscript();

            foreach (T item in this)
            {
                ((IAttachedObject)item).Attach(dependencyObject);
            }
        }

        /// <summary>
        /// Detaches every item, then the collection.
        /// </summary>
        void IAttachedObject.Detach()
        {
            foreach (T item in this)
            {
                ((IAttachedObject)item).Detach();
            }

            WritePreamble();
            AssociatedObject = null;
            WritePostscript();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (T item in _snapshot)
                {
                    DetachItem(item);
                }

                foreach (T item in this)
                {
                    AttachItem(item);
                }
            }
            else
            {
                foreach (T item in e.OldItems ?? Array.Empty<T>())
                {
                    DetachItem(item);
                }

                foreach (T item in e.NewItems ?? Array.Empty<T>())
                {
                    AttachItem(item);
                }
            }

            _snapshot.Clear();
            _snapshot.AddRange(this);
        }

        private void AttachItem(T item)
        {
            if (AssociatedObject != null)
            {
                ((IAttachedObject)item).Attach(AssociatedObject);
            }
        }

        private void DetachItem(T item)
        {
            if (AssociatedObject != null)
            {
                ((IAttachedObject)item).Detach();
            }
        }
    }
}
