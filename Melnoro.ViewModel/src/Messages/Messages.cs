/*
 * Message objects for the view model layer, each holding only what its constructor receives.
 * Several carry no data and mean something by their type alone. Others keep their constructor
 * arguments in readonly fields or in properties with private setters that only the constructor
 * assigns. No class here sends, receives or changes a message after construction.
 */
using Melnoro.Model.KP;
using Melnoro.Model.Services.Diagnostics;

namespace Melnoro.ViewModel.Messages
{
    class ReadStartedMessage
    {
    }

    class SelectedConfigurationTabChangedMessage
    {
        /// <summary>
        /// The tab whose selection state changed, paired with Appeared to say whether it was shown
        /// or hidden.
        /// </summary>
        public readonly Grid.TagID ConfigurationTab;
        public readonly bool Appeared;
        public SelectedConfigurationTabChangedMessage(Grid.TagID configurationTab, bool appeared)
        {
            ConfigurationTab = configurationTab;
            Appeared = appeared;
        }
    }

    public class WriteConfigCompletedMessage
    {
        /// <summary>
        /// Both values are fixed at construction and exposed through the get-only properties KP and
        /// Type.
        /// </summary>
        private readonly Melnoro.Model.KP.Controller _kp;
        private readonly ConfigurationType _type;
        public WriteConfigCompletedMessage(Controller kp, ConfigurationType type)
        {
            _kp = kp;
            _type = type;
        }

        public Controller KP
        {
            get { return _kp; }
        }

        public ConfigurationType Type
        {
            get { return _type; }
        }
    }

    class SelectedMainWindowChangedMessage
    {

    }

    public class FocusOnProblemMessage
    {
        public readonly Problem Problem;
        /// <summary>
        /// The object to focus for the problem, passed in as focusObject.
        /// </summary>
        public readonly Grid.IObjectBase Object;
        public FocusOnProblemMessage(Problem problem, Grid.IObjectBase focusObject)
        {
            Problem = problem;
            Object = focusObject;
        }
    }
    class IecAddressingTypeChangedMessage
    {
    }

    public class ObjectRemovedByUserMessage
    {
        public ObjectRemovedByUserMessage(Controller controller, Model.KP.Base @object)
        {
            Controller = controller;
            Object = @object;
        }

        /// <summary>
        /// Private setters are used only by the constructor, so receivers see the values the sender
        /// supplied.
        /// </summary>
        public Controller Controller { get; private set; }
        public Model.KP.Base Object { get; private set; }
    }

    class ObjectsAddedByUserMessage
    {
        public ObjectsAddedByUserMessage(Grid.IObjectBase parent, Grid.IObjectBase child)
        {
            Parent = parent;
            Child = child;
        }

        public Grid.IObjectBase Parent { get; private set; }
        public Grid.IObjectBase Child { get; private set; }
    }

    class ReadCompletedMessage
    {
    }

    class SelectedModuleChangedMessage
    {
        /// <summary>
        /// Both the newly selected and the previously selected module travel together, so a
        /// receiver can act on the old and new selection from one message.
        /// </summary>
        public readonly Model.KP.Base SelectedModule;
        public readonly Model.KP.Base DeselectedModule;
        public SelectedModuleChangedMessage(Model.KP.Base selectedModule, Model.KP.Base deselectedModule)
        {
            SelectedModule = selectedModule;
            DeselectedModule = deselectedModule;
        }
    }

    class SelectedModulesChangedMessage
    {
        /// <summary>
        /// The sequence reference is stored as passed, not copied into a list, so a lazy query or a
        /// collection changed later by the sender shows its state at the time a receiver enumerates
        /// it.
        /// </summary>
        public readonly System.Collections.Generic.IEnumerable<Model.KP.Base> Selection;
        public SelectedModulesChangedMessage(System.Collections.Generic.IEnumerable<Model.KP.Base> selection)
        {
            Selection = selection;
        }
    }

    class SelectionChangedMessage
    {
    }

    public class ShutdownNotifyMessage
    {
    }

    public class WriteConfigMessage
    {
    }
}
