/*
 * Trigger that runs its actions whenever a chosen RoutedEvent reaches an element. OnAttached
 * subscribes on the associated FrameworkElement, or, when the trigger sits on a Behavior, on the
 * element that Behavior is attached to. RoutedEvent must be set before attaching, because the
 * handler is added only in OnAttached.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;

namespace Melnoro.View
{
    /// <summary>
    /// Re-implementation of EventTrigger, that can handle RoutedEvents 
    /// that escape the scope of the model they are attached.
    /// </summary>
    public class RoutedEventTrigger : EventTriggerBase<DependencyObject>
    {
        private RoutedEvent _routedEvent;

        #region Public Properties

        public RoutedEvent RoutedEvent { get => _routedEvent; set => _routedEvent = value; }

        #endregion

        #region Protected methods

        protected override void OnAttached()
        {
            // When the trigger is attached to a Behavior, the element is taken from that
            // Behavior's AssociatedObject.
            Behavior behavior = AssociatedObject as Behavior;
            FrameworkElement associatedElement = AssociatedObject as FrameworkElement;
            if (behavior != null)
            {
                associatedElement = ((IAttachedObject)behavior).AssociatedObject as FrameworkElement;
            }

            if (associatedElement == null)
            {
                // Also thrown when a Behavior's own associated object is not a FrameworkElement.
                throw new ArgumentException("Routed Event trigger can only be associated to framework elements");
            }

            if (RoutedEvent != null)
            {
                // AddHandler is called without handledEventsToo, so events already marked handled
                // never reach the trigger.
                associatedElement.AddHandler(RoutedEvent, new RoutedEventHandler(OnRoutedEvent));
            }
        }

        #endregion

        void OnRoutedEvent(object sender, RoutedEventArgs args)
        {
            // Passes the routed event args to the base trigger, which runs the attached actions.
            base.OnEvent(args);
        }

        protected override string GetEventName()
        {
            // Reads RoutedEvent.Name, so RoutedEvent must not be null here.
            return RoutedEvent.Name;
        }
    }
}
