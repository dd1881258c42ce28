using System;
using System.Windows;
using GalaSoft.MvvmLight;

namespace Dialogs
{
	/// <summary>
	/// Сообщение о показе диалогового окна.
	/// </summary>
	public class ShowDialogMessage 
	{
		/// <summary>
		/// Функция обратного вызова после завершения диалога.
		/// </summary>
		private readonly Action<MessageBoxResult> _callback;

		/// <summary>
		/// The callback may be null, in which case results are silently dropped.
		/// </summary>
		public ShowDialogMessage(string caption, Action<MessageBoxResult> callback)
		{
			this.Caption = caption;
			this._callback = callback;
		}

		/// <summary>
		/// Объект-владелец диалогового окна.
		/// </summary>
		public object Target { get; set; }

		/// <summary>
		/// DataContext, отображаемый в диалоговом окне.
		/// </summary>
		public object DataContext { get; set; }

		/// <summary>
		/// Заголовок для диалогового окна.
		/// </summary>
		public string Caption { get; set; }

		/// <summary>
		/// Является ли модальным данное окно.
		/// </summary>
		public bool IsModal { get; set; }

		/// <summary>
		/// Кнопки для диалогового окна (из MessageBoxButton).
		/// </summary>
		public MessageBoxButton? Button { get; set; }

		/// <summary>
		/// Gets or sets the confirm button title.
		/// </summary>
		/// <value>The confirm button title.</value>
		public string ConfirmButtonTitle { get; set; }

		/// <summary>
		/// Gets or sets the no button title.
		/// </summary>
		/// <value>The no button title.</value>
		public string NoButtonTitle { get; set; }

		/// <summary>
		/// Gets or sets the cancel button title.
		/// </summary>
		/// <value>The cancel button title.</value>
		public string CancelButtonTitle { get; set; }

		/// <summary>
		/// Gets or sets the name of the auto close property.
		/// </summary>
		/// <value>The name of the auto close property.</value>
		public string AutoClosePropertyName { get; set; }

		/// <summary>
		/// Gets or sets the name of the can confirm property.
		/// </summary>
		/// <value>The name of the can confirm property.</value>
		public string CanConfirmPropertyName { get; set; }

		/// <summary>
		/// Gets or sets the closed handler.
		/// </summary>
		/// <value>The closed handler.</value>
		public Action ClosedHandler { get; set; }

		/// <summary>
		/// Gets or sets the cancel handler.
		/// </summary>
		/// <value>The cancel handler.</value>
		public Action CancelHandler { get; set; }

		/// <summary>
		/// Обработка события закрытия со стороны представления.
		/// </summary>
		public Func<bool> ClosingHandler { get; set; }

		/// <summary>
		/// Использовать ли в окне клавишу Enter для подтверждения ввода.
		/// </summary>
		public bool UseEnterAsOk { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [use button ok as cancel].
		/// </summary>
		/// <value><c>true</c> if [use button ok as cancel]; otherwise, <c>false</c>.</value>
		public bool UseButtonOkAsCancel { get; set; }

		/// <summary>
		/// Можно ли менять размер окна.
		/// </summary>
		public bool CanResizeWindow { get; set; }

		/// <summary>
		/// Заранее определяемые размеры диалогового окна.
		/// </summary>
		public Size WindowSize { get; set; } = Size.Empty;

        /// <summary>
        /// Передача пользователю результата - функции обратного вызова.
        /// </summary>
        /// <param name="result">Результат диалогового запроса.</param>
        public void ProcessCallback(MessageBoxResult result)
		{
			// Вызвать функцию обратного вызова, если таковая задана
			if (this._callback != null)
			{
				// The callback runs once per call; when several helpers take the same message it
				// can run more than once, and the last result wins.
				this._callback(result);
			}
		}
	}
}
