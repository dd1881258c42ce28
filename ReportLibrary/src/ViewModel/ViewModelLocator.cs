/*
 * Exposes the report dialog view model to XAML bindings. The static constructor installs SimpleIoc
 * as the service locator and registers the view model before the first lookup.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;

namespace ReportLibrary.ViewModel
{
    public class ViewModelLocator
    {
        static ViewModelLocator()
        {
            ServiceLocator.SetLocatorProvider(()=>SimpleIoc.Default);

            SimpleIoc.Default.Register<ReportDialogViewModel>();
        }
        public ReportDialogViewModel ReportViewerViewModel
        {
            get
            {
                // With SimpleIoc's default registration, every read returns the same cached view
                // model instance.
                return ServiceLocator.Current.GetInstance<ReportDialogViewModel>();
            }
        }
    }
}
