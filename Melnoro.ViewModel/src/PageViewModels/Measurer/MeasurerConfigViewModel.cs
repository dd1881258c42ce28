/*
 * Hosts the measurer configuration page. On construction it reads the selected module from the
 * shared ComponentsConfigViewModel and shows a ControllerMeasurerConfigViewModel for a Controller,
 * or an empty page for anything else. Refresh and Cleanup are forwarded to that inner page, and
 * replacing Content cleans up the old page first and adopts the new page's title when it is not
 * empty.
 */
using Grid;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;

namespace Melnoro.ViewModel.PageViewModels.Measurer
{
    /// <summary>
    /// Конфигуратор ИИ/ИЭ
    /// </summary>
    public class MeasurerConfigViewModel : PageViewModel
    {
        #region Приватные поля

        private PageViewModel _content;
        private readonly ComponentsConfigViewModel _components;

        #endregion


        /// <summary>Конструктор</summary>
        public MeasurerConfigViewModel()
        {
            Title = Strings.Properties.Resources.Measurer;
            _components = Service.GetInstance<ComponentsConfigViewModel>();
            // The private Content setter is called only here, so the inner page is fixed for the
            // lifetime of this instance.
            Content = SelectContentFor(_components.SelectedModule);
        }
        

        public override void Cleanup()
        {
            // The inner page is cleaned up first, then the base.
            if (_content != null) _content.Cleanup();

            base.Cleanup();
        }

        internal override PageID ID
        {
            get { return PageID.MeasurerConfig; }
        }

        public override void Refresh()
        {
            base.Refresh();

            // The base refreshes first, then the inner page.
            if (_content != null) _content.Refresh();
        }

        /// <summary>ИД</summary>
        public override TagID Function
        {
            get { return TagID.CONFIG_MEASURER; }
        }

        public override bool FunctionSupported(TagID tagID = default(TagID))
        {
            return tagID == Function;
        }

        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
            
        }


        public PageViewModel Content
        {
            get { return _content; }
            private set
            {
                // The same instance is ignored, with no cleanup and no notification.
                if (_content == value) return;

                // The previous page is cleaned up before it is replaced.
                if (_content != null) _content.Cleanup();

                _content = value;
                // _content is not checked for null here, so a non-null page must be assigned;
                // SelectContentFor always returns one. An empty title keeps the title set in the
                // constructor.
                if (!string.IsNullOrEmpty(_content.Title))
                    Title = _content.Title;

                RaisePropertyChanged(() => Content);
            }
        }
        

        private PageViewModel SelectContentFor(Base module)
        {
            // Only a Controller gets a real configurator; any other module, including null, gets
            // the empty page.
            var controller = module as Controller;
            if (controller != null)
                return new ControllerMeasurerConfigViewModel(controller);

            // Содержимое по умолчанию
            return new EmptyPageViewModel();
        }
    }
}
