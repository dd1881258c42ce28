/*
 * Static helpers that forward to a dialog Service so view models can open modal dialogs, message
 * boxes and error boxes. MessageBox and ShowError parent their box on
 * ViewModelLocator.Instance.CurrentMainVM, and ShowError also runs on the UI dispatcher.
 */
using System.Windows;
using Dialogs;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Threading;

namespace Melnoro.ViewModel.Utils
{
    public static class DialogServiceExtentions
    {
        public static MessageBoxResult ShowModal(this ViewModelBase parentViewModel,
            object dataContext, string caption,
            MessageBoxButton button = MessageBoxButton.OKCancel,
            Config config = null)
        {
            // The calling view model becomes the dialog's parent.
            return Service.ShowModal(parentViewModel, dataContext, caption, button, config);
        }

        public static MessageBoxResult MessageBox(string text,
            string caption,
            MessageBoxButton button = MessageBoxButton.OK,
            MessageBoxImage icon = MessageBoxImage.None,
            MessageBoxResult defaultResult = MessageBoxResult.OK)
        {
            return Service.MessageBox(ViewModelLocator.Instance.CurrentMainVM, text, caption, button, icon, defaultResult);
        }

        public static MessageBoxResult ShowError(this string text, string header = null)
        {
            // Only null is replaced by the resource text; an empty header is kept.
            if (null == header)
            {
                header = global::Common.Strings.Properties.Resources.Error;
            }
            var result = MessageBoxResult.OK;
            var action = new System.Action(() =>
            {
                result = Service.MessageBox(ViewModelLocator.Instance.CurrentMainVM, text, header,
                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            });
            // Invoke waits until the action finishes on the UI thread, so the result returned
            // below is the one the lambda assigned.
            DispatcherHelper.UIDispatcher.Invoke(action);
            return result;
        }
    }
}
