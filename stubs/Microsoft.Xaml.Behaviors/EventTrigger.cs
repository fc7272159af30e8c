// Stands in for the Microsoft.Xaml.Behaviors.Wpf package, which isn't served here.
using System;
using System.Globalization;
using System.Reflection;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Fires when its element raises the event named by <see cref="EventName"/> (for instance
    /// Loaded) and invokes its actions with the event's args.
    /// </summary>
    public class EventTrigger : TriggerBase
    {
        public static readonly DependencyProperty EventNameProperty = DependencyProperty.Register(
            nameof(EventName), typeof(string), typeof(EventTrigger), new FrameworkPropertyMetadata("Loaded", OnEventNameChanged));

        private static readonly MethodInfo OnEventMethod =
            typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic);

        // The element's event this trigger listens to and the handler added to it.
        private EventInfo _subscribedEvent;
        private Delegate _handler;

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            Subscribe();
        }

        protected override void OnDetaching()
        {
            Unsubscribe();
            base.OnDetaching();
        }

        private static void OnEventNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var trigger = (EventTrigger)d;
            trigger.Unsubscribe();
            trigger.Subscribe();
        }

        private void Subscribe()
        {
            DependencyObject source = AssociatedObject;
            if (source == null || string.IsNullOrEmpty(EventName))
            {
                return;
            }

            EventInfo eventInfo = source.GetType().GetEvent(EventName)
                ?? throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
                    "{0} has no event named {1}.", source.GetType().Name, EventName));

            // OnEvent takes (object, EventArgs), which binds to any handler type whose args derive
            // from EventArgs (RoutedEventHandler, MouseButtonEventHandler, ...).
            _handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, OnEventMethod);
            eventInfo.AddEventHandler(source, _handler);
            _subscribedEvent = eventInfo;
        }

        private void Unsubscribe()
        {
            if (_subscribedEvent != null && AssociatedObject != null)
            {
                _subscribedEvent.RemoveEventHandler(AssociatedObject, _handler);
            }

            _subscribedEvent = null;
            _handler = null;
        }

        private void OnEvent(object sender, EventArgs eventArgs)
        {
            InvokeActions(eventArgs);
        }
    }
}
