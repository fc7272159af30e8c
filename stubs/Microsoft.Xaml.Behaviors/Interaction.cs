// Stands in for the Microsoft.Xaml.Behaviors.Wpf package, which isn't served here.
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// The attached collections of behaviours and triggers: XAML adds to the collection the getter
    /// returns, and each collection is attached to its element when first asked for.
    /// </summary>
    public static class Interaction
    {
        // Registered under other names than Behaviors/Triggers: were a property of that name found,
        // XAML would read it (null) instead of calling the getter that creates the collection.
        private static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached(
            "ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new FrameworkPropertyMetadata(OnCollectionChanged));

        private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new FrameworkPropertyMetadata(OnCollectionChanged));

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection();
                obj.SetValue(TriggersProperty, triggers);
            }

            return triggers;
        }

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(BehaviorsProperty, behaviors);
            }

            return behaviors;
        }

        private static void OnCollectionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is IAttachedObject oldCollection && oldCollection.AssociatedObject != null)
            {
                oldCollection.Detach();
            }

            if (e.NewValue is IAttachedObject newCollection)
            {
                newCollection.Attach(obj);
            }
        }
    }
}
