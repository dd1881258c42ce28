using System.Collections.ObjectModel;

namespace Melnoro.ViewModel.Main.Ribbon
{
    /// <summary>
    /// Вспомогательный класс, использующийся для создания групп кнопок на панели управления лентой
    /// </summary>
    public class ButtonGroupViewModel : ButtonViewModel
    {
        /// <summary>
        /// Определяет, является ли данная группа кнопок групой с маленькими кнопками
        /// </summary>
        private bool isSmallGroup;

        /// <summary>
        /// Набор кнопок, объединённых одной группой
        /// </summary>
        private readonly ObservableCollection<ButtonViewModel> buttons;

        /// <summary>
        /// Конструктор вспомогательного класса, инициализирует набор кнопок
        /// </summary>
        public ButtonGroupViewModel()
        {
            // Button group built by the Create factory; buttons are added in the order given.
            buttons = new ObservableCollection<ButtonViewModel>();
        }

        /// <summary>
        ///  Метод создания и инициализации вспомогательного класса ButtonGroupViewModel.
        /// </summary>
        /// <param name="buttons">Набор кнопок</param>
        /// <returns>Группа кнопок</returns>
        public static ButtonGroupViewModel Create(params ButtonViewModel[] buttons)
        {
            // Zero buttons give an empty group; the buttons collection itself is created once and
            // never replaced.
            var viewModel = new ButtonGroupViewModel();

            foreach (ButtonViewModel buttonViewModel in buttons) 
            {
                viewModel.Buttons.Add(buttonViewModel);
            }

            return viewModel;
        }

        /// <summary>
        /// Свойство, задющее набор кнопок, объединённых одной группой
        /// </summary>
        public ObservableCollection<ButtonViewModel> Buttons
        {
            get { return buttons; }
        }

        /// <summary>
        /// Свойство, задющее является ли данная группа кнопок групой с маленькими кнопками
        /// </summary>
        public bool IsSmallGroup
        {
            // Plain field with no change notification, so it should be set before the view binds.
            get { return isSmallGroup; }
            set { isSmallGroup = value; }
        }
    }
}
