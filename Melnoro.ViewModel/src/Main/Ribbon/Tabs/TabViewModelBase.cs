/*
 * Base for ribbon tabs. It holds a title, the group list the ribbon shows, and a back flag whose
 * inverse decides whether the title is used. Subclasses decide through Support which objects the
 * tab applies to and identify the tab through Function.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using Grid;
using CommonServiceLocator;
using Melnoro.Model.KP;

namespace Melnoro.ViewModel.Main.Ribbon.Tabs
{
    public abstract class TabViewModelBase : ViewModelBase
    {
        private IEnumerable<ViewModelBase> _groups;

        protected TabViewModelBase()
        {
            _groups = new List<ViewModelBase>();
            // Tabs start with the title shown, because UseTitle is the negation of UseBack.
            UseBack = false;
        }

        public string Title
        {
            get;
            protected set;
        }

        public bool UseBack
        {
            get;
            protected set;
        }

        public bool UseTitle
        {
            get
            {
                return !UseBack;
            }
        }

        public IEnumerable<ViewModelBase> Groups
        {
            get
            {
                return _groups;
            }
            // Only replacing the whole sequence raises the change notification.
            protected set
            {
                _groups = value;
                this.RaisePropertyChanged(() => Groups);
            }
        }

        public abstract bool Support(IObjectBase @object);

        protected IServiceLocator Service
        {
            get
            {
                return ServiceLocator.Current;
            }
        }

        private Melnoro.Model.KP.Controller GetSelectedController()
        {
            // Uses the first selected object, or, with nothing selected, the server object of the
            // connection root; the workspace then maps that object to its controller.
            var obj = Service.GetInstance<ViewModelState>().SelectedObjects.FirstOrDefault() ??
            	(Grid.ObjectBaseExtentions.ServerObject(Service.GetInstance<IAddressSpace>().Root(ObjectConsts.CONN, false)));

            return Service.GetInstance<Melnoro.Model.KP.Workspace>().ControllerByObject(obj);
        }
        
        /// <summary>
        /// Recomputed on each read, so two reads can differ if the selection changes in between.
        /// </summary>
        protected Controller SelectedController { get { return GetSelectedController(); } }
        
        public abstract TagID Function { get; }
    }
}
