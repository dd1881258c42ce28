using System.Windows;
using GalaSoft.MvvmLight;

namespace Dialogs
{
	/// <summary>
	/// Простое диалоговое окно: текст сообщения с пиктограммой.
	/// Helper показывает его системным окном сообщения.
	/// </summary>
	public class SimpleDialogViewModel : ViewModelBase
	{
		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="message">Текст сообщения.</param>
		/// <param name="icon">Пиктограмма окна.</param>
		/// <param name="defaultResult">Кнопка, выбираемая по умолчанию.</param>
		public SimpleDialogViewModel(string message, MessageBoxImage icon, MessageBoxResult defaultResult)
		{
			this.Message = message;
			this.Icon = icon;
			this.DefaultResult = defaultResult;
		}

		/// <summary>
		/// Текст сообщения.
		/// </summary>
		public string Message { get; private set; }

		/// <summary>
		/// Пиктограмма окна.
		/// </summary>
		public MessageBoxImage Icon { get; private set; }

		/// <summary>
		/// Кнопка, выбираемая по умолчанию.
		/// </summary>
		public MessageBoxResult DefaultResult { get; private set; }
	}
}
