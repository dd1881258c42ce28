using Melnoro.CfgFiles.Common;
using Melnoro.Strings;

namespace Melnoro.ViewModel.DialogViewModels.ConfiguratorConfiguration
{
    /// <summary> Представление элемента списка языков </summary>
    public class LanguageItem : GalaSoft.MvvmLight.ViewModelBase
    {
        #region Конструктор

        /// <summary> Создание нового экземпляра объекта <see cref="LanguageItem"/> </summary>
        /// <param name="type"> Используемый язык </param>
        /// <param name="currentType"> Текущий выбранный язык </param>
        public LanguageItem(LanguageType type, LanguageType currentType)
        {
            // Names are localized into the currently selected language, so the same language can
            // read differently depending on currentType.
            Name = type.NameByLanguageType(currentType);
            FullName = type.FullNameByLanguageType(currentType);
            Value = type;
        }

        #endregion

        #region Открытые методы

        /// <summary> Обновить названия языков </summary>
        public void UpdateNames(LanguageType currentType)
        {
            Name = Value.NameByLanguageType(currentType);
            FullName = Value.FullNameByLanguageType(currentType);

            // Name and FullName have private setters with no notification of their own, so the
            // change is announced here for bindings.
            RaisePropertyChanged("Name");
            RaisePropertyChanged("FullName");
        }

        #endregion

        #region Свойства

        /// <summary> Наименование языка </summary>
        public string Name { get; private set; }

        /// <summary> Полное наименование языка </summary>
        public string FullName { get; private set; }

        /// <summary> Используемый язык </summary>
        public LanguageType Value { get; }

        #endregion

    }
}
