using System;
using GalaSoft.MvvmLight;

namespace Melnoro.ViewModel.Main.Ribbon
{
	/// <summary>
	/// Вспомогательный класс, использующийся для создания радиокнопок на панели управления лентой
	/// </summary>
	public class RadioButtonViewModel : ButtonViewModel
	{
        /// <summary>
        /// Закрытое поле, возвращающее состояние радиокнопки - нажата она или нет
        /// </summary>
        private readonly Func<bool> _getter;

        /// <summary>
        /// Закрытое поле, задающее состояние радиокнопки - нажата она или нет
        /// </summary>
        private readonly Action<bool> _setter;

        /// <summary>
        /// Конструктор вспомогательного класса, устанавливает размер кнопки и инициализирует поля состояния.
        /// </summary>
        /// <param name="isCheckedGetter">Состояние радиокнопки - нажата она или нет</param>
        /// <param name="isCheckedSetter">Действие, задающее состояние радиокнопки - нажата она или нет</param>
        public RadioButtonViewModel(Func<bool> isCheckedGetter, Action<bool> isCheckedSetter) 
		{
			// Medium is set here and then overwritten by Create's size argument, which also
			// defaults to Medium.
			Size = ButtonSize.Medium;
            _getter = isCheckedGetter;
            _setter = isCheckedSetter;
        }

		/// <summary>
		/// Метод создания и инициализации вспомогательного класса RadioButtonViewModel.
		/// </summary>
		/// <param name="text">Текст радиокнопки</param>
		/// <param name="groupName">Имя группы кнопок</param>
		/// <param name="isCheckedGetter">Состояние радиокнопки - нажата она или нет</param>
		/// <param name="isCheckedSetter">Действие, задающее состояние радиокнопки - нажата она или нет</param>
		/// <param name="smallImage">Малая иконка (если большая пустая, то и малая используется как большая)</param>
		/// <param name="largeImage">Большая иконка (если малая пустая, то и большая используется как малая)</param>
		/// <param name="size">Размер кнопки</param>
		/// <returns></returns>
		public static RadioButtonViewModel Create(string text, string groupName, Func<bool> isCheckedGetter, Action<bool> isCheckedSetter, 
            string smallImage = null, string largeImage = null, ButtonSize size = ButtonSize.Medium)
		{
			return new RadioButtonViewModel(isCheckedGetter, isCheckedSetter)
			{
			    Text = text,
			    SmallImage = string.IsNullOrEmpty(smallImage) ? largeImage : smallImage, 
                LargeImage = string.IsNullOrEmpty(largeImage) ? smallImage : largeImage,
				Size = size,
				GroupName = groupName
			};
		}

		/// <summary>
		/// Свойство, задающее состояние радиокнопки - нажата она или нет. При его изменении так же изменяет состояние радиокнопки в соответствии с установленными значениями.
		/// </summary>
		public bool IsChecked
		{
		    // The checked state lives in the owner's getter and setter, not here; a change made
		    // elsewhere shows only when IsChecked is raised again.
		    get { return _getter(); }
            set
            {
                _setter(value);
                // Raises after calling the setter, so the view rereads the state through the
                // getter, which may differ from the value set.
                RaisePropertyChanged(() => IsChecked);
            }
		}

		/// <summary>
		/// Свойство, задающее имя группы кнопок
		/// </summary>
		public string GroupName { get; set; }
	}
}
