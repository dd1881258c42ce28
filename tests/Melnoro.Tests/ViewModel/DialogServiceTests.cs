using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;
using System.Windows;
using Dialogs;
using GalaSoft.MvvmLight.Messaging;
using Melnoro.Model.Services.AccessLevel;
using Melnoro.ViewModel.DialogViewModels;
using Xunit;

namespace Melnoro.Tests.ViewModel
{
    /// <summary>
    /// The dialog service (Dialogs): what the view models ask of it goes out as a ShowDialogMessage on the
    /// messenger; the handler here plays the window, with the HostViewModel the real handler (Helper) builds.
    /// </summary>
    [Collection("SimpleIoc")]
    public class DialogServiceTests : IDisposable
    {
        private readonly object _window = new object();

        public void Dispose()
        {
            Messenger.Default.Unregister<ShowDialogMessage>(_window);
        }

        [Fact]
        public void MessageBoxIsAskedAsASimpleDialogAndGivesTheAnswer()
        {
            ShowDialogMessage asked = null;
            Messenger.Default.Register<ShowDialogMessage>(_window, msg =>
            {
                asked = msg;
                msg.ProcessCallback(MessageBoxResult.No);
            });

            var answer = Service.MessageBox("Удалить контроллер?", "Удаление", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);

            Assert.Equal(MessageBoxResult.No, answer);
            Assert.True(asked.IsModal);
            Assert.Equal("Удаление", asked.Caption);
            Assert.Equal(MessageBoxButton.YesNo, asked.Button);
            var simple = Assert.IsType<SimpleDialogViewModel>(asked.DataContext);
            Assert.Equal("Удалить контроллер?", simple.Message);
            Assert.Equal(MessageBoxImage.Question, simple.Icon);
            Assert.Equal(MessageBoxResult.Yes, simple.DefaultResult);
        }

        [Fact]
        public void DialogClosedByItsViewModelConfirmsAndOtherwiseCancels()
        {
            var storage = new IsolatedStorageService(IsolatedStorageFile.GetUserStoreForAssembly());
            var crypt = new CryptService("test-reset-key", Encoding.ASCII.GetBytes("fedcba9876543210"), 16);
            HostViewModel host = null;
            bool pressBack = true;
            Messenger.Default.Register<ShowDialogMessage>(_window, msg =>
            {
                host = new HostViewModel();
                host.ApplyConfig(msg);
                if (pressBack)
                    ((ResetPasswordViewModel)msg.DataContext).GoBack.Execute(null);
                // The window reports a confirmation (its content was hidden or OK was pressed).
                msg.ProcessCallback(host.InterpretDialogResult(true));
            });
            // As the progress and recovery windows are shown: the only button is "Cancel", and the
            // window closes by itself once the view model sets NeedClose.
            var config = new Config { AutoClosePropertyName = "NeedClose", UseButtonOkAsCancel = true, ConfirmButtonTitle = "Отмена" };

            var closed = Service.ShowModal(null, new ResetPasswordViewModel(new ResetPasswordService(crypt, new XmlService(), storage), crypt, storage), "Восстановление доступа", MessageBoxButton.OK, config);
            Assert.Equal(MessageBoxResult.OK, closed);
            Assert.True(host.NeedClose);
            Assert.Equal("Отмена", host.OkButtonTitle);
            Assert.False(host.CancelButtonVisible);

            pressBack = false;
            var cancelled = Service.ShowModal(null, new ResetPasswordViewModel(new ResetPasswordService(crypt, new XmlService(), storage), crypt, storage), "Восстановление доступа", MessageBoxButton.OK, config);
            Assert.Equal(MessageBoxResult.Cancel, cancelled);
        }
    }
}
