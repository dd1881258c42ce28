/*
 * Wraps an IObjectBase as a checkable node of the report object tree and raises change
 * notifications for UI binding. Children load lazily on the first read of Childs, taken from the
 * object's links that pass the node's filter and sorted by name. Each child gets the same filter
 * and this node as Parent. UncheckAll, CheckAll, GetChecked and UpdateChilds act only on branches
 * already loaded. CheckObject reads Childs, so it loads branches while it searches.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Grid;

namespace ReportLibrary.Tree
{
    /// <summary>
    /// Обертка для объекта, реализует логику отображения 
    /// </summary>
    public class ReportObjectWrapper : INotifyPropertyChanged
    {
        public IObjectBase BaseObject { get; private set; }

        public ReportObjectWrapper Parent { get; private set; }

        /// <summary>
        /// Passed to every child created by CreateChild; UpdateChilds(filter) replaces it on the
        /// way down.
        /// </summary>
        private IReportTreeFilter _filter;

        private bool _isChecked;

        /// <summary>
        /// Null means "not loaded yet"; the tree operations treat such a node as a leaf.
        /// </summary>
        private ObservableCollection<ReportObjectWrapper> _childs;

        /// <summary>
        /// Constructor for child nodes; the parent reference is what lets UpdateChilds(filter) tell
        /// child nodes from the root.
        /// </summary>
        public ReportObjectWrapper(IObjectBase @object, IReportTreeFilter filter, ReportObjectWrapper parent)
        {
            BaseObject = @object;
            Parent = parent;
            _filter = filter;
        }

        /// <summary>
        /// Recursively clears the loaded subtree below this node, leaving this node's own flag
        /// unchanged.
        /// </summary>
        public void UncheckAll()
        {
            if (_childs == null)
            {
                return;
            }
            foreach (var child in _childs)
            {
                child.IsChecked = false;
                child.UncheckAll();
            }
        }

        /// <summary>
        /// Clears the whole loaded subtree, then checks only the direct children. If A has child B
        /// and grandchild C, all checked, A.CheckAll() leaves B checked and C unchecked.
        /// </summary>
        public void CheckAll()
        {
            UncheckAll();
            if (_childs == null)
            {
                return;
            }
            foreach (var child in _childs)
            {
                child.IsChecked = true;
            }
        }

        /// <summary>
        /// Constructor for the root node: Parent stays null and the object is the address-space
        /// root for the filter's root type.
        /// </summary>
        public ReportObjectWrapper(IAddressSpace addressSpace, IReportTreeFilter filter)
        {
            BaseObject = addressSpace.Root(filter.RootObjectType, false);
            _filter = filter;
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // The notification is raised on every set, even when the value does not change.
                _isChecked = value;
                NotifyPropertyChanged("IsChecked");
            }
        }

        public string Name { get { return BaseObject.Name; }  }


        public ObservableCollection<ReportObjectWrapper> Childs
        {
            get
            {
                if (_childs == null)
                {
                    // Only the objects at the end of links that pass the filter become children;
                    // the name sort is applied once, at load time.
                    var children = BaseObject.Links.Select(link => link.To).Where(_filter.Filter).ToList();
                    _childs = new ObservableCollection<ReportObjectWrapper>(children.Select(CreateChild).OrderBy(child => child.Name));
                }
                return _childs;
            }
        }


        private ReportObjectWrapper CreateChild(IObjectBase obj)
        {
            if (obj == null) return null;
            return new ReportObjectWrapper(obj, _filter, this);
        }


        /// <summary>
        /// Returns checked nodes in this subtree, children before the node itself. A node whose
        /// children were never loaded yields only itself, if it is checked.
        /// </summary>
        public IEnumerable<ReportObjectWrapper> GetChecked()
        {
            // The result is post-order: all checked descendants come first, then this node if it
            // is checked.
            if (_childs != null) {
                var checkedChilds = _childs.SelectMany(child => child.GetChecked()).ToList();
                if (IsChecked)
                {
                    checkedChilds.Add(this);
                }
                return checkedChilds;
            }

            return IsChecked ? new[] { this } : new ReportObjectWrapper[] { };
        }

        /// <summary>
        /// Update the children deep in the tree
        /// </summary>
        public void UpdateChilds()
        {
            // Unloaded branches are skipped; they are built fresh from the current links on the
            // next Childs read.
            if (_childs == null)
                return;

            // Links all objects links
            var linkedObjects = BaseObject.Links.Where(link => _filter.Filter(link.To)).Select(link => link.To).ToList();
            // Remove links which are no longer valid/existing
            _childs.Where(child => !linkedObjects.Contains(child.BaseObject)).ToList().ForEach(orphan => _childs.Remove(orphan));
            // Add new objects from current links
            linkedObjects.Where(obj => _childs.All(child => child.BaseObject.Id != obj.Id)).Select(CreateChild).ToList().ForEach(child => System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => _childs.Add(child))));

            // Update childs branches
            foreach (var child in _childs)
            {
                // Children keep the current filter; because their Parent is not null, they do not
                // reload a root.
                child.UpdateChilds(_filter);
            }

            // Raised after the sync so that bindings re-read the whole Childs collection.
            NotifyPropertyChanged("Childs");
        }


        public void UpdateChilds(IReportTreeFilter filter)
        {
            _filter = filter;
            if (Parent == null)
            {
                // For top nodes, it needs to update address space, because it is trey root
                BaseObject = ReportStorage.ReportAddressSpace.Root(filter.RootObjectType, false);
            }
            UpdateChilds();
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion


        /// <summary>
        /// Checks descendants whose Id appears in checkedObjects and removes each match from the
        /// caller's list, stopping the descent once the list is empty. This node itself is never
        /// checked. For example, with [X] where X is a grandchild, the loop reaches X through its
        /// parent, checks it and empties the list.
        /// </summary>
        public void CheckObject(List<IObjectBase> checkedObjects)
        {
            // Reading Childs loads this node's children if needed; an empty list returns at once.
            if (Childs == null || !checkedObjects.Any())
            {
                return;
            }

            foreach (var child in _childs)
            {
                IObjectBase o = checkedObjects.FirstOrDefault(obj => obj.Id == child.BaseObject.Id);
                if (o != null)
                {
                    child.IsChecked = true;
                    checkedObjects.Remove(o);
                }
                if (checkedObjects.Any())
                    child.CheckObject(checkedObjects);
            }

        }

    }
}
