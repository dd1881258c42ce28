/*
 * Base for wizard dialogs that holds the title and description text, the current page index, and
 * the CanMoveNext and CanFinish flags that derived wizards set. Every page change goes through the
 * abstract OnPageChanged hook, which decides whether the new index is kept. Audit is not stored
 * but is resolved from the current service locator on each access.
 */
using Common.Strings.Properties;
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;
using Melnoro.Model.Services.Audit;

namespace Melnoro.ViewModel.DialogViewModels
{
    public abstract class BaseWizardViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        #region Properties

        #region Text properties

        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                if (value == _title)
                {
                    return;
                }
                _title = value;
                RaisePropertyChanged("Title");
            }
        }

        private string _description;
        public string Description
        {
            get { return _description; }
            set
            {
                if (value == _description)
                {
                    return;
                }
                _description = value;
                RaisePropertyChanged("Description");
            }
        }

        #endregion

        #region Navigation properties

        private int _selectedTabIndex;
        public int SelectedPageIndex
        {
            get { return _selectedTabIndex; }
            set
            { 
                if (_selectedTabIndex == value)
                    return;

                //если смена страницы не разрешена - сбрасываем переход
                if (OnPageChanged(_selectedTabIndex, value))
                    _selectedTabIndex = value;
                
                // The notice is raised even when OnPageChanged refuses the change, so a bound tab
                // control reads the index again and snaps back. For example, at page 1 a request
                // for page 3 that the hook rejects leaves the index at 1, and the view returns to
                // page 1.
                RaisePropertyChanged("SelectedPageIndex");
            }
        }

        private bool _canMoveNext;

        public bool CanMoveNext
        {
            get { return _canMoveNext; }
            // The setter raises a notice on every assignment, even when the value is unchanged.
            protected set
            {
                _canMoveNext = value;
                RaisePropertyChanged("CanMoveNext");
            }
        }

        private bool _canFinish;

        public bool CanFinish
        {
            get { return _canFinish; }
            protected set
            {
                _canFinish = value;
                RaisePropertyChanged("CanFinish");
            }
        }

        #endregion

        #endregion

        protected IServiceLocator Service
        {
            get { return ServiceLocator.Current; }
        }

        protected IAudit Audit
        {
            get { return Service.GetInstance<IAudit>(); }
        }

        protected BaseWizardViewModel()
        {

        }

        protected abstract bool OnPageChanged(int oldSelectedIndex, int newSelectedIndex);
    }
}
