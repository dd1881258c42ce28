using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Common.Strings.Properties;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Microsoft.Win32;

namespace Dialogs
{
    /// <summary>
    /// Сообщения системе.
    /// </summary>
    public static class Service
    {
        /// <summary>
        /// Info about browsed file
        /// </summary>
        public struct FileDialogResult
        {
            /// <summary>
            /// Did users selected file
            /// </summary>
            public bool Confirmed;

            /// <summary>
            /// Full file path
            /// </summary>
            public string FileName;

            /// <summary>
            /// Selected file filter
            /// </summary>
            public string Filter;

            /// <summary>
            /// Selected file filter index
            /// </summary>
            public int FilterIndex;

            /// <summary>
            /// Simple file name
            /// </summary>
            public string SafeFileName;

            /// <summary>
            /// Array of multiselected file names
            /// </summary>
            public string[] FileNames;
        }

        /// <summary>
        /// Показ сообщения MessageBox. Манимульный вариант.
        /// </summary>
        /// <param name="text">Текст сообщения.</param>
        /// <param name="caption">Заголовок окна.</param>
        /// <param name="button">Кнопки окна.</param>
        /// <param name="icon">Пиктограмма окна.</param>
        /// <param name="defaultResult">Кнопка, выбираемая по умолчанию.</param>
        /// <returns>Результат диалога.</returns>
        public static MessageBoxResult MessageBox(string text, string caption, MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.OK)
        {
            // Without a target every registered helper takes the message.
            return Service.MessageBox(null, text, caption, button, icon, defaultResult);
        }

		/// <summary>
		/// Показ сообщения MessageBox. Мануальный вариант.
		/// </summary>
		/// <param name="target">Объект-владелец диалогового окна.</param>
		/// <param name="text">Текст сообщения.</param>
		/// <param name="caption">Заголовок окна.</param>
		/// <param name="button">Кнопки окна.</param>
		/// <param name="icon">Пиктограмма окна.</param>
		/// <param name="defaultResult">Кнопка, выбираемая по умолчанию.</param>
		/// <returns>Результат диалога.</returns>
		public static MessageBoxResult MessageBox(object target, string text, string caption, MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.OK)
		{
			// A SimpleDialogViewModel makes the helper show the system message box instead of a
			// hosted view.
			var dataContext = new SimpleDialogViewModel(text, icon, defaultResult);
			return Service.ShowModal(target, dataContext, caption, button);
		}

		/// <summary>
		/// Выводит диалог, позволяющий выбрать один или несколько файлов.
		/// </summary>
		/// <param name="filter">фильтр. Пример: "Text Documents (*.txt)|*.txt".</param>
		/// <param name="checkFileExists">если true - файл может быть выбран только в том случае, если он существует.</param>
		/// <param name="checkPathExists">если true - путь к фалу должен существовать.</param>
		/// <param name="defaultExt">расширение по умолчанию.</param>
		/// <param name="multiselect">если true - разрешен множественный выбор файлов с использованием Ctrl.</param>
		/// <param name="caption">заголовок окна.</param>
		/// <param name="fileName">имя первого выбранного файла после показа диалога.</param>
		/// <returns>Если диалог закрыт с подтверждением выбора, то результат диалога будет содержать информацию о выбранном файле.</returns>
		public static FileDialogResult OpenFileDialogService(string filter, bool checkFileExists, bool checkPathExists, string defaultExt = null, bool multiselect = false, string caption = null, string fileName = null)
		{
			// FileName preselects the file and its folder becomes the start directory; a bare name
			// gives an empty directory.
			var o = new OpenFileDialog
				{
					CheckFileExists = checkFileExists,
					CheckPathExists = checkPathExists,
					Filter = filter,
					DefaultExt = defaultExt,
					Multiselect = multiselect,
					FileName = fileName
				};
			if (!string.IsNullOrEmpty(fileName))
			{
				o.InitialDirectory = Path.GetDirectoryName(fileName);
			}

			if (!string.IsNullOrEmpty(caption))
			{
				o.Title = caption;
			}

			// ShowDialog is read through Value; a cancelled picker gives Confirmed false, and the
			// file fields then hold what was preset.
			return new FileDialogResult
			{
				Confirmed = o.ShowDialog().Value,
				FileName = o.FileName,
				Filter = filter,
				FilterIndex = o.FilterIndex,
				SafeFileName = o.SafeFileName,
				FileNames = o.FileNames
			};
		}

		/// <summary>
		/// Выводит диалог, позволяющий выбрать место назначения при сохранении файла и имя сохраняемого файла.
		/// </summary>
		/// <param name="filter">фильтр. Пример: "Text Documents (*.txt)|*.txt".</param>
		/// <param name="filterIndex">индекс текущего фильтра. При инициализации ставится в 1.</param>
		/// <param name="defaultExt">расширение по умолчанию.</param>
		/// <param name="fileName">имя сохраняемого файла по умолчанию.</param>
		/// <returns>Результат диалога.</returns>

		public static FileDialogResult SaveFileDialogService(string filter, int filterIndex, string defaultExt, string fileName = null, string title = null)
		{
			// FilterIndex is 1-based in the file dialogs, so 1 is the first filter pair.
			var dlg = new SaveFileDialog
				{
					Filter = filter,
					FilterIndex = filterIndex,
					DefaultExt = defaultExt
				};
			if (!string.IsNullOrEmpty(title))
			{
				dlg.Title = title;
			}

			// Every character that cannot appear in a file name is replaced by an underscore,
			// including path separators, so "a/b.txt" becomes "a_b.txt" and the start directory
			// becomes empty.
			if (!string.IsNullOrEmpty(fileName))
			{
				// check for invalid file name symbols
				dlg.FileName = Path.GetInvalidFileNameChars().Aggregate(fileName, (current, invalid_char) => current.Replace(invalid_char.ToString(), "_"));
				dlg.InitialDirectory = Path.GetDirectoryName(dlg.FileName);
			}

			return new FileDialogResult
			{
				Confirmed = dlg.ShowDialog().Value,
				FileName = dlg.FileName,
				Filter = filter,
				FilterIndex = dlg.FilterIndex
			};
		}

		/// <summary>
		/// Overload with existence checks; unlike the other one, it keeps the file name unchanged,
		/// with its folder as the start directory.
		/// </summary>
		public static FileDialogResult SaveFileDialogService(string filter, bool checkFileExists, bool checkPathExists, string fileName, string title = null)
		{
			var dlg = new SaveFileDialog
				{
					CheckFileExists = checkFileExists,
					CheckPathExists = checkPathExists,
					Filter = filter,
					FileName = fileName
				};
			if (!string.IsNullOrEmpty(fileName))
			{
				dlg.InitialDirectory = Path.GetDirectoryName(fileName);
			}

			if (!string.IsNullOrEmpty(title))
			{
				dlg.Title = title;
			}

			return new FileDialogResult
			{
				Confirmed = dlg.ShowDialog().Value,
				FileName = dlg.FileName,
				Filter = filter,
			};
		}

		/// <summary>
		/// Показ модального окна.
		/// </summary>
		/// <param name="target">Объект-владелец диалогового окна.</param>
		/// <param name="dataContext">ViewModel для показа в модальном окне.</param>
		/// <param name="caption">Заголовок окна.</param>
		/// <param name="button">Кнопки окна.</param>
		/// <param name="config">Конфигурация окна.</param>
		/// <returns>Результат диалога.</returns>
		public static MessageBoxResult ShowModal(object target, object dataContext, string caption, MessageBoxButton button = MessageBoxButton.OKCancel, Config config = null)
		{
			// Функция обратного вызова
			var result = MessageBoxResult.OK;
			// The messenger calls handlers synchronously, so by the time Send returns a modal
			// handler has already stored its result here; if no helper handles the message, OK is
			// returned.
			var callback = new Action<MessageBoxResult>(r => result = r);

			// Without a config the titles are empty, Enter confirms and OK is not treated as
			// cancel.
			var message = new ShowDialogMessage(caption, callback)
						  {
							  IsModal = true,
							  Button = button,
							  Target = target,
							  DataContext = dataContext,
							  ConfirmButtonTitle = config != null ? config.ConfirmButtonTitle : string.Empty,
							  CancelButtonTitle = config != null ? config.CancelButtonTitle : string.Empty,
							  NoButtonTitle = config != null ? config.NoButtonTitle : string.Empty,
							  AutoClosePropertyName = config != null ? config.AutoClosePropertyName : string.Empty,
							  CanConfirmPropertyName = config != null ? config.CanConfirmPropertyName : string.Empty,
							  ClosedHandler = config != null ? config.ClosedHandler : null,
							  CancelHandler = config != null ? config.CancelHandler : null,
							  UseEnterAsOk = config != null ? config.UseEnterAsOk : true,
							  UseButtonOkAsCancel = config != null ? config.UseButtonOkAsCancel : false
						  };

			// Отправить сообщение
			Messenger.Default.Send(message);

			// The value comes from the last helper that ran the callback; it stays OK if none did.
			return result;
		}

        /// <summary>
        /// Показ немодального окна.
        /// </summary>
        /// <param name="target">Объект-владелец диалогового окна.</param>
        /// <param name="dataContext">ViewModel для показа в модальном окне.</param>
        /// <param name="caption">Заголовок окна.</param>
        /// <param name="button">Кнопки.</param>
        /// <param name="config">Конфигурация окна.</param>
        public static MessageBoxResult Show(object target, object dataContext, string caption, MessageBoxButton button = MessageBoxButton.OKCancel, Config config = null)
		{
            // Функция обратного вызова
            var result = MessageBoxResult.OK;
            // A modeless window returns at once after Show and never runs the callback, so this
            // method always returns OK.
            var callback = new Action<MessageBoxResult>(r => result = r);

            // The modeless message copies neither the cancel handler nor the Enter setting, so
            // UseEnterAsOk stays false here.
            var message = new ShowDialogMessage(caption, callback)
			{
				IsModal = false,
				Button = button,
				Target = target,
				DataContext = dataContext,
				ConfirmButtonTitle = config != null ? config.ConfirmButtonTitle : string.Empty,
				CancelButtonTitle = config != null ? config.CancelButtonTitle : string.Empty,
				NoButtonTitle = config != null ? config.NoButtonTitle : string.Empty,
				AutoClosePropertyName = config != null ? config.AutoClosePropertyName : string.Empty,
				CanConfirmPropertyName = config != null ? config.CanConfirmPropertyName : string.Empty,
				ClosedHandler = config != null ? config.ClosedHandler : null,
				CanResizeWindow = config != null ? config.CanResizeWindow : false
			};

            // Отправить сообщение
            Messenger.Default.Send(message);

            return result;
        }

        /// <summary>
        /// Показ немодального окна без каких либо кнопок.
        /// </summary>
        /// <param name="dataContext">DataContext for dialog.</param>
        /// <param name="caption">Заголовок окна.</param>
        /// <param name="config">Конфигурация окна.</param>
        public static void ShowWindowWithoutButtons(object dataContext, string caption, Config config = null)
        {
            // Modality is the inverse of CanResizeWindow, so a resizable window is shown modeless,
            // and without a config the window is modal.
            var message = new ShowDialogMessage(caption, null)
            {
                IsModal = config != null ? !config.CanResizeWindow : true, // Запрещаем изменение размера окна
                Button = null, // Без кнопок
                Target = null,
                DataContext = dataContext,
                AutoClosePropertyName = config?.AutoClosePropertyName ?? string.Empty,
                CanResizeWindow = config != null ? config.CanResizeWindow : false,
                ClosingHandler = config?.ClosingHandler
            };

            // Отправить сообщение
            Messenger.Default.Send(message);
        }

        /// <summary>
        /// Показ немодального окна без каких либо кнопок.
        /// </summary>
        /// <param name="target"> Объект-владелец диалогового окна. </param>
        /// <param name="dataContext">DataContext for dialog.</param>
        /// <param name="caption">Заголовок окна.</param>
        /// <param name="config">Конфигурация окна.</param>
        public static void ShowWindowWithoutButtons(object target, object dataContext, string caption, Config config = null)
        {
            // Same as the overload above, but answered only by the helper whose parent's
            // DataContext is the target.
            var message = new ShowDialogMessage(caption, null)
            {
                IsModal = config != null ? !config.CanResizeWindow : true, // Запрещаем изменение размера окна
                Button = null, // Без кнопок
                Target = target,
                DataContext = dataContext,
                AutoClosePropertyName = config?.AutoClosePropertyName ?? string.Empty,
                CanResizeWindow = config != null ? config.CanResizeWindow : false,
                ClosingHandler = config?.ClosingHandler
            };

            // Отправить сообщение
            Messenger.Default.Send(message);
        }

        /// <summary>
        /// Показ сообщения MessageBox c иконкой ошибки и кнопкой ОК.
        /// </summary>
        /// <param name="text">Текст сообщения для оператора.</param>
        /// <param name="header">Заголовок сообщения для оператора.</param>
        /// <returns>Результат диалогового окна.</returns>
        public static MessageBoxResult ShowError(string text, string header = null)
        {
            // An explicit empty header is kept; only null is replaced with the localized default.
            if (header == null)
            {
                header = Resources.Error;
            }

            MessageBoxResult res = MessageBoxResult.OK;
            Action show_error = () =>
            { 
                res = MessageBox(text, header, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            };

            // Invoke blocks until the message box on the UI thread closes, so res holds the user's
            // answer when it is returned.
            DispatcherHelper.UIDispatcher.Invoke(show_error);
            return res;
        }

        /// <summary>
        /// Показ сообщения MessageBox c иконкой ошибки и кнопкой ОК.
        /// </summary>
        /// <param name="target">Объект-владелец диалогового окна.</param>
        /// <param name="text">Текст сообщения для оператора.</param>
        /// <param name="header">Заголовок сообщения для оператора.</param>
        /// <returns>Результат диалогового окна.</returns>
        public static MessageBoxResult ShowError(object target, string text, string header = null)
        {
            if (header == null)
            {
                header = Resources.Error;
            }

            MessageBoxResult res = MessageBoxResult.OK;
            Action show_error = () =>
            {
                // Hand and Error name the same message box icon, so both overloads show the same
                // symbol.
                res = MessageBox(target, text, header, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            };

            DispatcherHelper.UIDispatcher.Invoke(show_error);
            return res;
        }

        /// <summary>
        /// Показ немодального окна с заранее определенного размера.
        /// </summary>
        /// <param name="dataContext">ViewModel для показа в модальном окне.</param>
        /// <param name="caption">Заголовок окна.</param>
        /// <param name="windowSize">Заранее определенный размер окна.</param>
        /// <param name="closedHandler">Обработчик события закрытия диалога.</param>
        public static void ShowWindow(object dataContext, string caption, System.Windows.Size windowSize, Action closedHandler)
        {
            // Goes straight to the helper and skips the messenger, so no registered handler or
            // target filter is involved.
            var msg = new ShowDialogMessage(caption, null)
            {
                IsModal = false, // Запрещаем модальное окно
                DataContext = dataContext, // дата контекст для окна
                WindowSize = windowSize, // размер окна
                ClosedHandler = closedHandler
            };

            Helper.ShowWindow(msg);
        }
    }
}
