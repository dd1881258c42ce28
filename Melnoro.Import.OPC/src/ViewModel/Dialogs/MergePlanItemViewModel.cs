/*
 * Wraps an OpcObject of a merge plan as a node of a display tree, exposing its name, action,
 * sorted child nodes and sorted property rows. Children and properties are created on first read
 * and then cached, so only the branches the view asks for are built. Each child built from a
 * source gets its parent's selection callback, so selecting any node reports that node to the one
 * handler given at the root. ActionIndex turns the action into a display index and marks unchanged
 * nodes that have changed content as 2. A second constructor builds static trees for the designer
 * and throws outside design mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using Melnoro.Import.OPC.Model;

namespace Melnoro.Import.OPC.ViewModel.Dialogs
{
    /// <summary>
    /// Вью модель элемента дерева плана слияния 
    /// </summary>
    internal class MergePlanItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Shared empty arrays for design-time nodes, which have no source to build children or
        /// properties from.
        /// </summary>
        private static readonly MergePlanItemViewModel[] NoChildten = new MergePlanItemViewModel[] { };
        private static readonly PropertyMergePlanViewModel[] NoProperties = {};

        private bool _isExpanded;
        private MergePlanItemViewModel[] _children;
        private PropertyMergePlanViewModel[] _properties;
        private readonly OpcObject _source;
        private bool _isSelected;
        private readonly Action<MergePlanItemViewModel> _selectionHandler;

        /// <summary>
        /// конструктор для дизайна
        /// </summary>
        public MergePlanItemViewModel(string name, ImportAction action, IEnumerable<MergePlanItemViewModel> children = null)
        {
            // Design-time nodes have no _source, so the lazy getters would fail on it. For that
            // reason both Children and _properties are preset below.
            if (!IsInDesignMode)
                throw new InvalidOperationException("Этот конструктор только для дизайна");

            Name = name;
            Action = action;
            Children = children ?? NoChildten;
            _properties = NoProperties;
        }

        /// <summary>
        /// Children and properties are not read here; they are built from mergePlanSource on first
        /// access.
        /// </summary>
        public MergePlanItemViewModel(OpcObject mergePlanSource, Action<MergePlanItemViewModel> selectionHandler)
        {
            Name = mergePlanSource.Name;
            Action = mergePlanSource.Action;
            _source = mergePlanSource;
            _selectionHandler = selectionHandler;
        }

        /// <summary>
        /// Имя отображения
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// свод действий, произведенных над элементом
        /// </summary>
        public ImportAction Action { get; private set; }

        /// <summary>
        /// индекс действия для отображения
        /// </summary>
        public int ActionIndex
        {
            get
            {
                // A None item is shown as index 2 when any of its properties or descendants
                // changes; the check recurses through the whole subtree. For example, a None
                // folder whose grandchild is Add shows 2.
                if (Action == ImportAction.Add)
                    return (int)Action;
                if (Action == ImportAction.None)
                {
                    // Properties are checked before children. Reading Properties and Children here
                    // builds both lazily for this node and, through the recursion, for each None
                    // descendant that is reached.
                    var thisHasModifyProperties = Properties.Any(p => p.Action != ImportAction.None);
                    if (thisHasModifyProperties)
                        return 2;
                    var havInconsistentChildren = Children.Any(c => c.ActionIndex != (int) ImportAction.None);
                    if (havInconsistentChildren)
                        return 2;

                    return (int) Action;
                }

                // Any action other than Add or None is shown as its own value, without looking at
                // properties or children.
                return (int) Action;
            }
        }

        /// <summary>
        /// подчиненные элементы
        /// </summary>
        public IEnumerable<MergePlanItemViewModel> Children
        {
            get
            {
                if (_children == null)
                {
                    // The same _selectionHandler is passed down. Children are sorted by Name with
                    // the default string comparer, and the array is cached, so the order and the
                    // instances stay fixed afterwards.
                    _children = _source.Children.Select(c => new MergePlanItemViewModel(c, _selectionHandler))
                        .OrderBy(i=>i.Name).ToArray();
                }
                return _children;
            }
            // Stored as an array so the getter's null check finds an already built list.
            private set { _children = value.ToArray(); }
        }

        /// <summary>
        /// Свойства
        /// </summary>
        public IEnumerable<PropertyMergePlanViewModel> Properties
        {
            get
            {
                if (_properties == null)
                {
                    // Sorted by Name and cached in the same way as Children.
                    _properties = _source.Properties.Select(p=>new PropertyMergePlanViewModel(p)).OrderBy(p=>p.Name).ToArray();
                }
                return _properties;
            }
        }

        /// <summary>
        /// внутренний флаг оформления элемента: состояние свернуто/развернуто
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded == value)
                    return;

                _isExpanded = value;
                RaisePropertyChanged(() => IsExpanded);
            }
        }

        /// <summary>
        /// внутренний флаг оформления элемента: состояние выделения
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                    return;

                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
                // Runs after the notification and only on a real change, so the handler sees both
                // selection and deselection of this node.
                if (_selectionHandler != null)
                    _selectionHandler(this);
            }
        }
    }
}
