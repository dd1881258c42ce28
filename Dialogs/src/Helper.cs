using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;

namespace Dialogs
{
	/// <summary>
	/// Обработчик запросов на показ диалоговых окон.
	/// </summary>
	public class Helper
	{
		/// <summary>
		/// Родительский элемент для главного диалогового окна.
		/// </summary>
		private readonly ContentControl _dialogParent;

		/// <summary>
		/// Объект, регистрирующий и рассылающий сообщения.
		/// </summary>
		private readonly IMessenger _messenger;

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="dialogParent">Родительский элемент для главного диалогового окна.</param>
		/// <param name="messenger">Объект, регистрирующий и рассылающий сообщения.</param>
		public Helper(ContentControl dialogParent, IMessenger messenger)
		{
			// The parent's DataContext is what a message's Target is compared with when deciding
			// whether this helper answers it.
			this._dialogParent = dialogParent;
			this._messenger = messenger;
		}

		/// <summary>
		/// Регистрация обработчика диалоговых окон.
		/// </summary>
		/// <typeparam name="T">Тип диалогового окна.</typeparam>
		public void RegisterDialogHandler<T>() where T : IDialogView, new()
		{
			// Выполнить регистрацию обработчика события.
			this._messenger.Register<ShowDialogMessage>(this, this.HandleDialogRequest<T>);
		}

		/// <summary>
		/// Показ простого диалогового окна.
		/// </summary>
		/// <param name="msg">Сообщение о показе окна.</param>
		private void ShowSimpleDialog(ShowDialogMessage msg)
		{
			// Simple dialogs go to the system message box, and an exception there leaves the
			// result at OK, so the caller always gets a callback.
			var dataContext = (SimpleDialogViewModel)msg.DataContext;
			var result = MessageBoxResult.OK;
			try
			{
				// A message without buttons falls back to a single OK button.
				var button = msg.Button != null ? (MessageBoxButton)msg.Button : MessageBoxButton.OK;
				result = System.Windows.MessageBox.Show(dataContext.Message, msg.Caption, button, dataContext.Icon, dataContext.DefaultResult);
			}
			catch
			{
			}

			// Отосылаем сообщение для вызванного окна.
			msg.ProcessCallback(result);
		}

		/// <summary>
		/// Сняние регистрации обработчика диалоговых запрсов.
		/// </summary>
		public void UnregisterDialogHandler()
		{
			// Отменить регистрацию обработчика диалоговых окон
			this._messenger.Unregister<ShowDialogMessage>(this);
		}

		/// <summary>
		/// Показ окна.
		/// </summary>
		/// <param name="msg">Сообщение о показе окна.</param>
		public static void ShowWindow(ShowDialogMessage msg)
		{
			// Modeless window with a preset size; it has no owner, so it is not tied to any parent
			// window.
			var host_vm = new HostWindowViewModel();
			host_vm.ApplyConfig(msg);
			var v = new WpfWindowView
			{
				Owner = null,
				Title = msg.Caption,
				DataContext = host_vm,
				DialogContent = { DataContext = msg.DataContext, Content = msg.DataContext }
			};
			v.Show();
		}

		/// <summary>
		/// Обработчик сообщения на момент показа диалогового окна.
		/// </summary>
		/// <typeparam name="T">Тип диалогового окна.</typeparam>
		/// <param name="msg">Сообщение о показе окна.</param>
		private void HandleDialogRequest<T>(ShowDialogMessage msg) where T : IDialogView, new()
		{
			IInputElement focus = null;
			try
			{
				// A message with a Target is handled only by the helper whose parent's DataContext
				// is that same object; a null Target is accepted by every registered helper.
				if (msg.Target != null && msg.Target != this._dialogParent.DataContext)
				{
					return;
				}

				// запоминания элемента, который владеет фокусом
				focus = Keyboard.FocusedElement;
			}
			catch (InvalidOperationException)
			{
				// Reading the keyboard focus can throw when called off the UI thread; the request
				// is then dropped without a callback.
				return;
			}

			// Если запрошено показать простой диалог -> выполнить.
			if (msg.DataContext is SimpleDialogViewModel)
			{
				this.ShowSimpleDialog(msg);
				return;
			}

			// Создать объект ViewModel для представления диалога.
			var host_vm = new HostViewModel();
			// The callback runs before CancelCommand, so the caller sees Cancel before any cancel
			// handler runs.
			host_vm.ApplyConfig(msg);

			// Create the view.
			// Внешний хозяин - T - представляем окно WPF.
			// Внутренний хозяин - WpfDialogView - представляет панель с partial формой и кнопками.
			T v = new T { Owner = this._dialogParent, Title = msg.Caption, DataContext = host_vm };
			v.DialogContent.DataContext = msg.DataContext;
			// The hosted view model is the content; the view for it comes from the DataTemplates
			// of the dialog resources.
			v.DialogContent.Content = msg.DataContext;

			bool is_modal_show = msg.IsModal;
			if (is_modal_show)
			{
				// Отображение модального диалогового окна
				v.ShowDialog();

				// Обработка результата.
				// При необходимости вызывается команда Cancel.
				var result = host_vm.InterpretDialogResult(v.DialogResult);

				// Отсылаем сообщение для вызывающего диалогового окна.
				msg.ProcessCallback(result);

				// Если результат диалогового окна был "Отмена" (Cancel)...
				if (result == MessageBoxResult.Cancel)
				{
					// ... выполнить команду host_vm.CancelCommand.
					host_vm.CancelCommand.Execute(null);
				}
			}
			else
			{
				// Отображение немодального диалогового окна.
				v.Show();
			}

			// Focus is restored after both modal and modeless display, so a modeless window may
			// lose focus right after it opens.
			if (focus != null)
			{
				// устанавливаем фокус на последнем активном элементе
				focus.Focus();
			}
		}
	}
}
