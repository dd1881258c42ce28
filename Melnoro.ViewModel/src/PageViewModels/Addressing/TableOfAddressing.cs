using Grid;
using GalaSoft.MvvmLight;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Logic.KP.Groups;
using Melnoro.Model.Iec870;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers;
using Melnoro.Model.KP.Controllers.Addressing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melnoro.ViewModel.PageViewModels.Addressing
{
    /// <summary>
    /// Базовый класс параметров полей таблиц адресации
    /// </summary>
    public abstract class BaseItemTables
    {
        #region Фабрика
        /// <summary>
        /// Helpers hold no state of their own; every value is read live through Parent, so they
        /// follow CurrentTOI and Input changes.
        /// </summary>
        internal BaseItemTables(MeasurementAddressingConfigViewModel parent)
        {
            this.Parent = parent;
        }
        #endregion

		/// <summary>
		/// Родительская вкладка в которой расположена информационная таблица (вкладка типа Таблица сигналов \ Table of signals)
		/// </summary>
        protected MeasurementAddressingConfigViewModel Parent { get; private set; }

        /// <summary>
        /// Основная измерительная информация KP
        /// </summary>
        protected InputOutput Input
        {
            get { return this.Parent.Input; }
        }

        /// <summary>
        /// Общая измерительная информация KP
        /// </summary>
        protected TOI CurrentTOI
        {
            get { return this.Parent.CurrentTOI; }
        }

        /// <summary>
        /// Считать данные для ретрансляционной информации
        /// </summary>
        protected bool IsRetransmission
        {
            get { return this.Parent.IsRetransmission; }
        }

        /// <summary>
        /// Считать данные для командной информации
        /// </summary>
        protected bool IsCommand
        {
            get { return this.Parent.IsCommand; }
        }

        /// <summary>
        /// Идентификатор типа адресной информации KP_Iec870
        /// </summary>
        protected ExtensionsIoa.TOIType TypeTOI
        {
            get { return this.Parent.TypeTOI; }
        }

        /// <summary>
        /// Получить ретрансляционные объекты
        /// </summary>
        /// <param name="toi">Информационная единица</param>
        /// <returns>Набор объектов</returns>
        protected IEnumerable<RetransmissionInputOutputAddressing> GetRelayObjects(TOI toi)
        {
            return Parent.Controller.Addressing.GetRelayObjects(toi);
        }

        /// <summary>
        /// Получить таблицу
        /// </summary>
        /// <param name="idTable">Идентификатор таблицы</param>
        /// <returns>Таблица</returns>
        protected TableAddressing GetTable(int idTable)
        {
            if(Parent.Controller.Addressing == null)
            {
                return null;
            }
            return Parent.Controller.Addressing.GetTable(idTable);
        }

        /// <summary>
        /// Получить адресуемый объект типа InputOutputAddressing для текущего объекта \ измерения
        /// </summary>
        /// <param name="idTable">Идентификатор таблицы</param>
        /// <returns>Объект</returns>
        protected InputOutputAddressing GetInputAddressing(int idTable)
        {
            var table = GetTable(idTable);
            if(table == null)
            {
                return null;
            }
            // Without Input the parent's CurrentTOI is used; a relayed TOI yields null here, so
            // the plain and relayed lookups never both return an object.
            var toi = this.Input != null ? this.Input.GetToiBy(this.TypeTOI) : this.CurrentTOI;
            if (toi.IsRetransmission())
            {
                return null;
            }
            return table.GetInputOutputAddressing(toi);
        }

        /// <summary>
        /// Получить адресуемый обьект типа RetransmissionInputOutputAddressing для текущего объекта
        /// </summary>
        /// <param name="idTable">Идентификатор таблицы</param>
        /// <returns>Объект</returns>
        protected RetransmissionInputOutputAddressing GetRetransmissionInputAddressing(int idTable)
        {
            var table = GetTable(idTable);
            if (table == null)
            {
                return null;
            }
            var toi = this.Input != null ? this.Input.GetToiBy(this.TypeTOI) : this.CurrentTOI;
            // This is the mirror of GetInputAddressing: it yields null for any TOI that is not
            // relayed.
            if (toi.IsRetransmission()==false)
            {
                return null;
            }
            return table.GetRetransmissionInputOutputAddressing(toi);
        }
    }

    /// <summary>
    /// Параметры для разрешения ввода полей таблиц
    /// </summary>
    public class CanEditAddressing : BaseItemTables
    {
        #region Фабрика
        internal CanEditAddressing(MeasurementAddressingConfigViewModel parent) : base(parent) { }
        #endregion

        #region Общие методы

        /// <summary>
        /// Считать параметры для поля таблицы
        /// </summary>
        /// <param name="idTable">Идентификатор таблицы</param>
        /// <returns>Значение</returns>
        public bool this[int idTable]
        {
            get { return GetValue(idTable); }
        }

        /// <summary>
        /// Получить параметры для поля таблицы
        /// </summary>
        /// <param name="idTable">Идентификатор таблицы</param>
        /// <returns>Значение</returns>
        private bool GetValue(int idTable)
        {
            // Условия разрешения следующие - ретранляция, пользовательская таблица 
            return this.IsRetransmission || AddresingTable.IsUserTableID((uint)idTable);
        }
        #endregion
    }

    /// <summary>
    /// Параметры для задания типа ASDU
    /// </summary>
    public class TypeASDUValue : BaseItemTables
    {
        #region Инициализация    
        internal TypeASDUValue(MeasurementAddressingConfigViewModel parent) : base(parent)
        {
        }
        #endregion

        #region Проброс данных
        /// <summary>
        /// Считать/записать значение тип ASDU для поля таблицы
        /// </summary>
        /// <param name="idTable">Идентификатор таблицы</param>
        /// <returns>Значение</returns>
        public int this[int idTable]
        {
            get { return GetValue(idTable); }
            set { SetValue(idTable, value); }
        }
        #endregion

        #region Общие методы
        /// <summary>
        /// Считать значение тип ASDU для поля таблицы
        /// </summary>
        /// <param name="idTable">Идентификатор таблицы</param>
        /// <returns>Значение</returns>
        private int GetValue(int idTable)
        {
            if (IsRetransmission)
            {
                var relayObject = GetRetransmissionInputAddressing(idTable);
                if (relayObject == null)
                {
                    // 0 means the default ASDU type when the table or object is missing.
                    return 0;
                }
                return relayObject.DataType;
            }
            var inputOutputAddressing = GetInputAddressing(idTable);
            if (inputOutputAddressing == null)
            {
                return 0;
            }
            return inputOutputAddressing.DataType;
        }

        /// <summary>
        /// Записать значение тип ASDU для поля таблицы
        /// </summary>
        /// <param name="idTable">Идентификатор таблицы</param>
        /// <param name="value">Значение (задание значения)</param>
        private void SetValue(int idTable, int value)
        {
            // A missing table makes the write a no-op, with no error reported.
            if (GetTable(idTable) == null)
            {
                return;
            }
            if (IsRetransmission)
            {
                var relayObject = GetRetransmissionInputAddressing(idTable);
                if (relayObject == null)
                {
                    return;
                }
                relayObject.DataType = value;
            }
            else
            {
                var inputOutputAddressing = GetInputAddressing(idTable);
                if (inputOutputAddressing == null)
                {
                    return;
                }
                inputOutputAddressing.DataType = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// Параметры для информации о свойствах адреса объекта информации
    /// </summary>
    public class AddressPropertyTables : BaseItemTables
    {
        #region Инициализация    
        internal AddressPropertyTables(MeasurementAddressingConfigViewModel parent) : base(parent)
        {
        }
        #endregion

        #region Проброс данных
        /// <summary>
        /// Считать свойства адреса объекта информации для поля таблицы
        /// </summary>
        /// <param name="idTable">Идентификатор таблицы</param>
        /// <returns>Значение</returns>
        public IPropertyBase this[int idTable]
        {
            get { return GetValue(idTable); }
        }
        #endregion

        #region Общие методы
        /// <summary>
        /// Считать свойства адреса объекта информации для поля таблицы
        /// </summary>
        /// <param name="idTable">Идентификатор таблицы</param>
        /// <returns>Значение</returns>
        private IPropertyBase GetValue(int idTable)
        {
            // Default tables the input supports natively have no editable address object, so null
            // tells the view there are no properties to show.
            if (AddresingTable.IsDefaultTableID((uint)idTable)&&Input!=null && Input.SupportTableAddressing(TypeTOI, ((KP_AddresingTable)idTable).ToDefaultAddressing()))
            {
                return null;
            }
            if(IsRetransmission)
            {
                var relayObj = GetRetransmissionInputAddressing(idTable);
                if(relayObj == null)
                {
                    return null;
                }
                return relayObj.CommonProperties.AddressObjInf;
            }
            var obj = GetInputAddressing(idTable);
            if(obj == null)
            {
                return null;
            }
            return obj.CommonProperties.AddressObjInf;
        }
        #endregion  
    }

    /// <summary>
    /// Параметры для задания Адреса объекта информации
    /// </summary>
    public class AddressTables : BaseItemTables
    {
        #region Фабрика
        internal AddressTables(MeasurementAddressingConfigViewModel parent) : base(parent)
        {
        }
        #endregion

        #region Проброс данных
        /// <summary>
        /// Считать/записать адрес объекта информации для поля таблицы
        /// </summary>
        /// <param name="idTable">Идентификатор таблицы</param>
        /// <returns>Значение</returns>
        public uint this[int idTable]
        {
            get { return GetValue(idTable); }
            set { SetValue(idTable, value); }
        }
        #endregion

        #region Общие методы
        /// <summary>
        /// Считать адрес объекта информации для поля таблицы
        /// </summary>
        /// <param name="idTable">Идентификатор таблицы</param>
        /// <returns>Значение адреса объекта информации</returns>
        private uint GetValue(int idTable)
        {
            if (AddresingTable.IsDefaultTableID((uint)idTable) && Input != null && Input.SupportTableAddressing(TypeTOI, ((KP_AddresingTable)idTable).ToDefaultAddressing()))
            {
                // The address shown comes from the device's own per-table IOA, and a write to that
                // cell still goes to the addressing object, if there is one.
                return (uint)Input.GetIoaByTypeAddressing(TypeTOI, ((KP_AddresingTable)idTable).ToDefaultAddressing());
            }
            if (IsRetransmission)
            {
                var relayObj = GetRetransmissionInputAddressing(idTable);
                if (relayObj == null)
                {
                    // 0 stands for an unaddressed table when no object exists.
                    return 0;
                }
                return relayObj.AddressObjInf;
            }
            var obj = GetInputAddressing(idTable);
            if (obj == null)
            {
                return 0;
            }
            return obj.AddressObjInf;
        }

        /// <summary>
        /// Записать адрес объекта информации для поля таблицы
        /// </summary>
        /// <param name="idTable">Идентификатор таблицы</param>
        /// <param name="value">Значение адреса объекта информации</param>
        private void SetValue(int idTable, uint value)
        {
            if (GetTable(idTable) == null)
            {
                return;
            }
            if (IsRetransmission)
            {
                var relayObj = GetRetransmissionInputAddressing(idTable);
                if (relayObj == null)
                {
                    return;
                }
                relayObj.AddressObjInf = value;
                return;
            }
            var obj = GetInputAddressing(idTable);
            if (obj == null)
            {
                return;
            }
            obj.AddressObjInf = value;
        }
        #endregion  
    }

    /// <summary>
    /// Параметры для определения активности полей таблиц
    /// </summary>
    public class ActivityTables : BaseItemTables
    {
        #region Инициализация    
        internal ActivityTables(MeasurementAddressingConfigViewModel parent) : base(parent)
        {
        }
        #endregion

        #region Проброс данных
        /// <summary>
        /// Считать/записать значение (активно/не активно) для поля таблицы
        /// </summary>
        /// <param name="idTable">Идентификатор таблицы</param>
        /// <returns>Значение (активно/не активно)</returns>
        public bool this[int idTable]
        {
            get { return GetValue(idTable); }
            set
            {
                SetValue(idTable, value);
                // Activity decides whether the address, property and type cells exist, so every
                // table binding is refreshed after each write.
                Parent.RefreshTableAddressing();
            }
        }
        #endregion

        #region Общие методы
        /// <summary>
        /// Считать значение для поля таблицы
        /// </summary>
        /// <param name="idTable">Идентификатор таблицы</param>
        /// <returns>Значение</returns>
        private bool GetValue(int idTable)
        {
            if (IsRetransmission)
            {
                // A relayed row is active in a table exactly when a relayed object exists there.
                return GetRetransmissionInputAddressing(idTable) != null;
            }
            if (AddresingTable.IsDefaultTableID((uint)idTable) && Input != null && Input.SupportTableAddressing(TypeTOI, ((KP_AddresingTable)idTable).ToDefaultAddressing()))
            {
                // Default tables the input supports natively always count as active, even with no
                // addressing object.
                return true;
            }
            return GetInputAddressing(idTable) != null;
        }

        /// <summary>
        /// Записать значение для поля таблицы
        /// </summary>
        /// <param name="idTable">Идентификатор таблицы</param>
        /// <param name="value">Значение</param>
        private void SetValue(int idTable, bool value)
        {
            var tableAddressing = GetTable(idTable);
            if (tableAddressing == null)
            {
                return;
            }
            if (value)
            {
                if (IsRetransmission)
                {
                    // Already active: nothing is added, so no duplicates are created.
                    if (GetRetransmissionInputAddressing(idTable) != null)
                    {
                        return;
                    }
                    var toi = this.IsRetransmission ? this.CurrentTOI : this.Input.GetToiBy(this.TypeTOI);
                    tableAddressing.AddRetransmissionInputOutput(toi.ToStringNumeric());
                }
                else if (Input != null && Input.SupportTableAddressing(TypeTOI, ((KP_AddresingTable)idTable).ToDefaultAddressing()))
                {
                    var io = GetInputAddressing(idTable);
                    if (io != null)
                    {
                        return;
                    }
                    // The entry is added once, then looked up so its IOA is
                    // seeded with the device default for this table.
                    tableAddressing.AddInputOutput(Input, TypeTOI);
                    io = GetInputAddressing(idTable);
                    if (io != null)
                    {
                        io.AddressObjInf = (uint)Input.GetIoaIec870DefaultByTable(TypeTOI, (KP_AddresingTable)idTable);
                    }
                }
            }
            else
            {
                if (IsRetransmission)
                {
                    var relayObjs = GetRelayObjects(CurrentTOI);
                    // The last relayed copy is never removed, so a relayed signal always stays in
                    // at least one table.
                    if (relayObjs.IsNullOrEmpty() || (relayObjs.Count()) <= 1)
                    {
                        return;
                    }
                    tableAddressing.RemoveRetransmissionInputOutput(CurrentTOI);
                }
                else if (Input != null)
                {
                    tableAddressing.RemoveInputOutput(Input, TypeTOI);
                }
            }
        }
        #endregion  
    }
}
