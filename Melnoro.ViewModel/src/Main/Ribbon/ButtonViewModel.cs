using GalaSoft.MvvmLight;
using System.Windows.Input;

namespace Melnoro.ViewModel.Main.Ribbon
{
	/// <summary>
	/// Вспомогательный класс, использующийся для создания кнопок на панели управления лентой
	/// </summary>
	public class ButtonViewModel : ViewModelBase
	{
        /// <summary>
        /// Конструктор вспомогательного класса, устанавливает параметры класса.
        /// </summary>
        public ButtonViewModel()
        {
            // Defaults for direct construction; the factories below also set IsEnabled to true and
            // ToolTip to empty, which this constructor leaves at false and null.
            Size = ButtonSize.Medium;
            CommandParameter = null;
        }

		/// <summary>
		/// Метод создания и инициализации вспомогательного класса ButtonViewModel с всплывающей подсказкой.
		/// </summary>
		/// <param name="text">Текст кнопки</param>
		/// <param name="toolTip">Текст всплывающей подсказки</param>
		/// <param name="command">Команда</param>
		/// <param name="smallImage">Малая иконка (если большая пустая, то и малая используется как большая)</param>
		/// <param name="largeImage">Большая иконка (если малая пустая, то и большая используется как малая)</param>
		/// <param name="size">Размер кнопки</param>
		/// <returns></returns>
		public static ButtonViewModel Create(string text, string toolTip, ICommand command, 
            string smallImage = null, string largeImage = null, ButtonSize size = ButtonSize.Medium)
		{
			// Built through the plain overload and then given its tooltip, so UseToolTip is true
			// only for a non-blank tooltip.
			ButtonViewModel button = Create(text, command, smallImage, largeImage, size);
			button.ToolTip = toolTip;

			return button;
		}

		/// <summary>
		/// Метод создания и инициализации вспомогательного класса ButtonViewModel.
		/// </summary>
		/// <param name="text">Текст кнопки</param>
		/// <param name="command">Команда</param>
		/// <param name="smallImage">Малая иконка (если большая пустая, то и малая используется как большая)</param>
		/// <param name="largeImage">Большая иконка (если малая пустая, то и большая используется как малая)</param>
		/// <param name="size">Размер кнопки</param>
		/// <returns></returns>
        public static ButtonViewModel Create(string text, ICommand command,
            string smallImage = null, string largeImage = null, ButtonSize size = ButtonSize.Medium)
        {
            return new ButtonViewModel
            {
                Text = text,
                ToolTip = string.Empty,
                Command = command,
                SmallImage = string.IsNullOrEmpty(smallImage) ? largeImage : smallImage,
                LargeImage = string.IsNullOrEmpty(largeImage) ? smallImage : largeImage,
				Size = size,
                IsEnabled = true
            };
        }

        /// <summary>
        /// Метод создания и инициализации вспомогательного класса ButtonViewModel с параметром команды.
        /// </summary>
        /// <param name="text">Текст кнопки</param>
        /// <param name="command">Команда</param>
        /// <param name="commandParameter">Параметр команды</param>
        /// <param name="smallImage">Малая иконка (если большая пустая, то и малая используется как большая)</param>
        /// <param name="largeImage">Большая иконка (если малая пустая, то и большая используется как малая)</param>
        /// <param name="size">Размер кнопки</param>
        /// <returns></returns>
        public static ButtonViewModel CreateWithParam(string text, ICommand command, object commandParameter,
            string smallImage = null, string largeImage = null, ButtonSize size = ButtonSize.Medium)
        {
            return new ButtonViewModel
            {
                Text = text,
                ToolTip = string.Empty,
                Command = command,
                CommandParameter = commandParameter,
                SmallImage = string.IsNullOrEmpty(smallImage) ? largeImage : smallImage,
                LargeImage = string.IsNullOrEmpty(largeImage) ? smallImage : largeImage,
                Size = size,
                IsEnabled = true
            };
        }
        
        /// <summary>
        /// Метод создания и инициализации вспомогательного класса ButtonViewModel с командой вызова помощи.
        /// </summary>
        /// <param name="text">Текст кнопки</param>
        /// <param name="command">Команда</param>
        /// <param name="showHelp">Команда вызова помощи</param>
        /// <param name="smallImage">Малая иконка (если большая пустая, то и малая используется как большая)</param>
        /// <param name="largeImage">Большая иконка (если малая пустая, то и большая используется как малая)</param>
        /// <param name="size">Размер кнопки</param>
        /// <returns></returns>
        public static ButtonViewModel CreateWithHelp(string text, ICommand command, ICommand showHelp,
            string smallImage = null, string largeImage = null, ButtonSize size = ButtonSize.Medium)
        {
            return new ButtonViewModel
            {
                Text = text,
                ToolTip = string.Empty,
                Command = command,
                SmallImage = string.IsNullOrEmpty(smallImage) ? largeImage : smallImage,
                LargeImage = string.IsNullOrEmpty(largeImage) ? smallImage : largeImage,
                Size = size,
                IsEnabled = true,
                ShowHelp = showHelp
            };
        }

        /// <summary>
        /// Метод создания и инициализации вспомогательного класса ButtonViewModel с параметром команды и командой вызова помощи.
        /// </summary>
        /// <param name="text">Текст кнопки</param>
        /// <param name="command">Команда</param>
        /// <param name="commandParameter">Параметр команды</param>
        /// <param name="showHelp">Команда вызова помощи</param>
        /// <param name="smallImage">Малая иконка (если большая пустая, то и малая используется как большая)</param>
        /// <param name="largeImage">Большая иконка (если малая пустая, то и большая используется как малая)</param>
        /// <param name="size">Размер кнопки</param>
        /// <returns></returns>
        public static ButtonViewModel CreateWithParamAndHelp(string text, ICommand command, object commandParameter,
            ICommand showHelp ,string smallImage = null, string largeImage = null, ButtonSize size = ButtonSize.Medium)
        {
            // Same as CreateWithParam plus a help command; hasHelp is true only when showHelp is
            // not null.
            return new ButtonViewModel
            {
                Text = text,
                ToolTip = string.Empty,
                Command = command,
                CommandParameter = commandParameter,
                SmallImage = string.IsNullOrEmpty(smallImage) ? largeImage : smallImage,
                LargeImage = string.IsNullOrEmpty(largeImage) ? smallImage : largeImage,
                Size = size,
                IsEnabled = true,
                ShowHelp = showHelp
            };
        }

        /// <summary>
		/// Свойство, задающее текст кнопки
		/// </summary>
		public string Text { get; set; }

		/// <summary>
		/// Свойство, задающее текст всплывающей подсказки
		/// </summary>
		public string ToolTip { get; set; }

		/// <summary>
		/// Свойство, задающее, нужно ли показывать подсказку
		/// </summary>
		public bool UseToolTip { get { return !string.IsNullOrWhiteSpace(ToolTip); } }

		/// <summary>
		/// Свойство задающее команду
		/// </summary>
		public ICommand Command { get; set; }

        /// <summary>
        /// Свойство задающее параметр команды
        /// </summary>
        public object CommandParameter { get; set; }

        /// <summary>
        /// Свойство задающее команду вызова помощи, присутствует на тех кнопках у которых есть помощь на данный случай
        /// </summary>
        public ICommand ShowHelp { get; set; }

		/// <summary>
		/// Свойство, задающее размер кнопки
		/// </summary>
		public ButtonSize Size { get; set; }

		/// <summary>
		/// Свойство, задающее малую иконку
		/// </summary>
		public string SmallImage { get; set; }

		/// <summary>
		/// Свойство, задающее большую иконку
		/// </summary>
		public string LargeImage { get; set; }

		/// <summary>
		/// Свойство, задающее является ли кнопка активной
		/// </summary>
		public bool IsEnabled { get; set; }

        /// <summary>
        /// Свойство, задающее присутствует ли у команды help
        /// </summary>
        public bool hasHelp { get { return this.ShowHelp != null; } }
    }
}
