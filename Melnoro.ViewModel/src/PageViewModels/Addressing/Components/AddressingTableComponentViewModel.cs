using System;
using GalaSoft.MvvmLight;

namespace Melnoro.ViewModel.PageViewModels.Addressing.Components
{
    /// <summary>
    /// Компонент для плитки таблицы адресации, предназначшенный для связи с внешними UI
    /// </summary>
    public class AddressingTableComponentViewModel : ViewModelBase
    {
        #region Параметры
        private bool _use;
        private readonly AddressingTableViewModel _table;
        #endregion
        #region Параметры

        /// <summary>
        /// Raised on every Use assignment, even if the value did not change.
        /// </summary>
        public event EventHandler<EventArgs> ActivityChanged;
        #endregion

        #region Инициализация
        public AddressingTableComponentViewModel(AddressingTableViewModel table)
        {
            _table = table;
            // A new tile always starts unselected; the owner sets Use after construction.
            _use = false;
        }
        #endregion

        /// <summary>
        /// Идентификатор таблицы
        /// </summary>
        public int ID { get { return _table.Id; } }

        /// <summary>
        /// Имя таблицы
        /// </summary>
        public string Name
        {
            get
            {
                if(_table == null)
                {
                    return string.Empty;
                }
                return _table.FullName;
            }
        }

        /// <summary>
        /// Названия используемых каналов
        /// </summary>
        public string UsedChannelsNames
        {
            get
            {
                if(_table == null)
                {
                    return string.Empty;
                }
                return _table.UsedChannelsNames;
            }
        }

        /// <summary>
        /// Отметка, исопльзуется ил и данная таблица каналом
        /// </summary>
        public bool Use 
        {
            get { return _use; }
            set
            {
                _use = value;
                RaisePropertyChanged("Use");
                // The property notice comes first, so bindings are updated before external
                // listeners react to the change.
                RaiseActivityChanged();
            }
        }

        #region Методы для внешних

        /// <summary>
        /// Выброс уведомления об измении значения открытости
        /// </summary>
        private void RaiseActivityChanged()
        {
            if(ActivityChanged != null)
            {
                ActivityChanged(this, EventArgs.Empty);
            }
        }

        #endregion

    }
}
