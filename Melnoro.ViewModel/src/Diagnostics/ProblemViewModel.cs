/*
 * Wraps one diagnostic Problem for binding, exposing its objects, property, value, description,
 * severity and a list of fix view models built from the supplied fixes. The constructor subscribes
 * to NameChanged on the affected and linked objects, and on their name sources when those are
 * different objects, so the name properties refresh on rename. Cleanup detaches the same handlers
 * and then cleans every other problem in the linked list. The linked list always starts with this
 * instance, and AddLinkedProblem appends to it, which drives IsGrouped and LinkedProblems. When
 * any fix changes its enabled state, the default fix is disabled and ProblemChanged is raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using Grid;
using Grid.Logic;
using NLog;
using Melnoro.Model.Services;
using Melnoro.Model.Services.Diagnostics;
using Melnoro.ViewModel.Messages;
using Thread.Utils;
using PropertyType = Grid.PropertyType;

namespace Melnoro.ViewModel.Diagnostics
{
    public class ProblemViewModel : ViewModelBase
    {
        /// <summary>
        /// Shared by all instances and never added to here, so it is an empty sequence that
        /// LinkedProblems can return when nothing else is linked.
        /// </summary>
        private static readonly List<ProblemViewModel> _linkedProblemsStub = new List<ProblemViewModel>();

        private readonly Problem _problem;
        private ICommand _focusOnObjectCommand;
        private ICommand _focusOnLinkedObjectCommand;
        /// <summary>
        /// Starts with this instance, so a count of 1 means no other problem is linked.
        /// </summary>
        private readonly List<ProblemViewModel> _linkedProblems = new List<ProblemViewModel>();
        private readonly List<FixViewModel> _fixes;

        public ProblemViewModel(Problem problem, IEnumerable<Fix> fixes)
        {
            _problem = problem;
            _linkedProblems.Add(this);
            // The list is built once, so Fixes, DefaultFix and the EnabledChanged subscriptions
            // below all see the same view model objects.
            _fixes = fixes.Select(f => new FixViewModel(this, f)).ToList();

            // AffectedObject is dereferenced without a null check, so the constructor needs it to
            // be set. The name may come from another object, so both are watched; the
            // ReferenceEquals test keeps a handler from being attached twice to one object.
            var objNameSource = _problem.AffectedObject.NameSource();
            objNameSource.NameChanged += OnObjectNameChanged;
            if (!ReferenceEquals(objNameSource, _problem.AffectedObject))
                _problem.AffectedObject.NameChanged += OnObjectNameChanged;

            // A linked object is optional; its handlers are attached only when it is present.
            if (_problem.LinkedObject != null)
            {
                var linkedObjNameSource = _problem.LinkedObject.NameSource();
                linkedObjNameSource.NameChanged += OnLinkedObjectNameChanged;
                if (!ReferenceEquals(linkedObjNameSource, _problem.LinkedObject))
                  _problem.LinkedObject.NameChanged += OnLinkedObjectNameChanged;
            }

            foreach (var fixVm in _fixes)
                fixVm.EnabledChanged += OnFixEnabledChanged;
        }

        /// <summary>
        /// Unsubscribes exactly what the constructor subscribed. A failure is logged and does not
        /// stop the linked problems or the base class from being cleaned.
        /// </summary>
        public override void Cleanup()
        {
            try
            {
                var objNameSource = _problem.AffectedObject.NameSource();
                objNameSource.NameChanged -= OnObjectNameChanged;
                if (!ReferenceEquals(objNameSource, _problem.AffectedObject))
                    _problem.AffectedObject.NameChanged -= OnObjectNameChanged;

                if (_problem.LinkedObject != null)
                {
                    var linkedObjNameSource = _problem.LinkedObject.NameSource();
                    linkedObjNameSource.NameChanged -= OnLinkedObjectNameChanged;
                    if (!ReferenceEquals(linkedObjNameSource, _problem.LinkedObject))
                        _problem.LinkedObject.NameChanged -= OnLinkedObjectNameChanged;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex, "Сбой при отписке от события о смене имени объекта");
            }

            // Every linked problem other than this instance is cleaned; this instance, which stands
            // first in its own list, is skipped.
            foreach (var problem in _linkedProblems)
            {
                if (this == problem) continue;
                problem.Cleanup();
            }

            base.Cleanup();
        }

        public IObjectBase AffectedObject
        {
            get { return _problem.AffectedObject; }
        }

        public string AffectedObjectName
        {
            get { return AffectedObject == null ? string.Empty : AffectedObject.GetName(); }
        }

        public ICommand FocusOnObjectCommand
        {
            get
            {
                // The command is created on first access and cached, so bindings always get the
                // same instance.
                return _focusOnObjectCommand ?? (_focusOnObjectCommand = new MelnoroCommand(() =>
                {
                    // Sends the focus request through the messenger; when there is no affected
                    // object, nothing is sent.
                    if (_problem.AffectedObject != null)
                        MessengerInstance.Send(new FocusOnProblemMessage(_problem, _problem.AffectedObject));
                }));
            }
        }
         public ICommand FocusOnLinkedObjectCommand
        {
            get
            {
                return _focusOnLinkedObjectCommand ?? (_focusOnLinkedObjectCommand = new MelnoroCommand(() =>
                {
                    if (_problem.LinkedObject != null)
                        MessengerInstance.Send(new FocusOnProblemMessage(_problem, _problem.LinkedObject));
                }));
            }
        }

        public PropertyType? AffectedProperty
        {
            get { return _problem.AffectedProperty; }
        }

        public string AffectedPropertyName
        {
            get
            {
                // With no property or no object, the result is an empty string, so the view shows
                // a blank cell.
                if (AffectedProperty == null || AffectedObject == null)
                    return string.Empty;

                // The indexer may return null when the object has no such property, which also
                // yields an empty string.
                var propertyBase = AffectedObject[AffectedProperty.Value];
                return propertyBase == null ? string.Empty : propertyBase.Definition.Name;
            }
        }

        public object AffectedValue
        {
            get
            {
                // The fallbacks return an empty string rather than null, so this object-typed
                // value may be a string.
                if (AffectedProperty == null || AffectedObject == null)
                    return string.Empty;

                var propertyBase = AffectedObject[AffectedProperty.Value];
                return propertyBase == null ? string.Empty : propertyBase.GetValueDescription();
            }
        }

        public IObjectBase LinkedObject
        {
            get { return _problem.LinkedObject; }
        }

        public string LinkedObjectName
        {
            get { return LinkedObject == null ? string.Empty : LinkedObject.GetName(); }
        }

        public bool IsGrouped
        {
            // Because this instance is always in the list, a count above 1 means at least one
            // other problem was added.
            get { return _linkedProblems.Count > 1; }
        }

        public IEnumerable<ProblemViewModel> LinkedProblems
        {
            get { return _linkedProblems.Count <= 1 ? _linkedProblemsStub : _linkedProblems; }
        }

        public ProblemType Type
        {
            get { return _problem.Type; }
        }

        public string Description
        {
            get { return _problem.Description(); }
        }

        public Severity Severity
        {
            get { return _problem.Severity; }
        }

        public IEnumerable<FixViewModel> Fixes
        {
            get { return _fixes; }
        }

        public bool FixAvailable
        {
            get { return _fixes.Any(); }
        }

        public bool MultipleFixesAvailable
        {
            get { return _fixes.Count > 1; }
        }

        public FixViewModel DefaultFix
        {
            // Falls back to FixViewModel.Stub, so bindings never receive null even when no fix
            // exists.
            get { return _fixes.Any() ? _fixes.First() : FixViewModel.Stub; }
        }

        public Problem Problem
        {
            get { return _problem; }
        }

        public event EventHandler ProblemChanged;

        /// <summary>
        /// There is no duplicate check; adding the same problem twice counts twice toward
        /// IsGrouped.
        /// </summary>
        internal void AddLinkedProblem(ProblemViewModel linkedProblem)
        {
            _linkedProblems.Add(linkedProblem);
        }

        void OnFixEnabledChanged(object sender, EventArgs e)
        {
            // The default fix (the first in the list) is disabled whichever fix raised the event.
            // ProblemChanged is raised only when listeners are attached.
            DefaultFix.Enabled = false;
            if (ProblemChanged != null)
                ProblemChanged.Raise(this);
        }

        void OnObjectNameChanged(object sender, NameChangedEventArgs e)
        {
            RaisePropertyChanged(() => AffectedObjectName);
        }

        void OnLinkedObjectNameChanged(object sender, NameChangedEventArgs e)
        {
            RaisePropertyChanged(() => LinkedObjectName);
        }
    }
}
