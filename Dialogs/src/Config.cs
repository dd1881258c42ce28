using System;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;

namespace Dialogs
{
	/// <summary>
	/// Настройка диалогового окна.
	/// </summary>
	public class Config
	{
		/// <summary>
		/// Конструктор.
		/// </summary>
		public Config()
		{
			// поведение по умолчанию
			this.UseEnterAsOk = true;
		}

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
		/// Gets or sets the confirm button title.
		/// </summary>
		/// <value>The confirm button title.</value>
		public string ConfirmButtonTitle { get; set; }

		/// <summary>
		/// Gets or sets the cancel button title.
		/// </summary>
		/// <value>The cancel button title.</value>
		public string CancelButtonTitle { get; set; }

		/// <summary>
		/// Gets or sets the no button title.
		/// </summary>
		/// <value>The no button title.</value>
		public string NoButtonTitle { get; set; }

		/// <summary>
		/// Gets or sets the closed handler.
		/// </summary>
		/// <value>The closed handler.</value>
		public Action ClosedHandler { get; set; }

		/// <summary>
		/// Обработка события закрытия на уровне представления.
		/// </summary>
		public Func<bool> ClosingHandler { get; set; }

		/// <summary>
		/// Gets or sets the cancel handler.
		/// </summary>
		/// <value>The cancel handler.</value>
		public Action CancelHandler { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [use button ok as cancel].
		/// </summary>
		/// <value><c>true</c> if [use button ok as cancel]; otherwise, <c>false</c>.</value>
		public bool UseButtonOkAsCancel { get; set; }

		/// <summary>
		/// Использовать ли в окне клавишу Enter для подтверждения ввода.
		/// </summary>
		public bool UseEnterAsOk { get; set; }

		/// <summary>
		/// Можно ли менять размер окна.
		/// </summary>
		public bool CanResizeWindow { get; set; }
	}
}
