using System;
using System.Collections.Generic;

namespace Melnoro.CfgFiles.Common.Addressing
{
    /// <summary>
    /// Класс-хранилище данных для одного блока адресации
    /// </summary>
    public class AddressingBlockData
    {
        #region constructors

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public AddressingBlockData()
        {
            // Starts with an empty list so callers can add data without a null check;
            // UsedCenterNumbers gets no such default and stays null until set.
            AddressingDatas = new List<MeasurementAddressingData>();
        }

        #endregion

        #region properties

        /// <summary>
        /// Номер центра сбора
        /// </summary>
        public int? Center { get; set; }

        /// <summary>
        /// ИД блока в КП
        /// </summary>
        public int? IdBlock { get; set; }

        /// <summary>
        /// Используемые номера ЦС
        /// </summary>
        public IList<int> UsedCenterNumbers { get;set; }

        /// <summary>
        /// Наименование блока
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Протокол
        /// </summary>
        public string Protocol { get; set; }

        /// <summary>
        /// Тип
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Адресуемые данные
        /// </summary>
        public IList<MeasurementAddressingData> AddressingDatas { get; set; }

        #endregion
    }

    /// <summary>
    /// Класс-хранилище данных сравнения
    /// </summary>
    public class AddressingComparisonData
    {
        #region methods

        /// <summary>
        /// Добавить данные об адресуемых данных блока
        /// </summary>
        /// <param name="data">Данные для сохранения</param>
        public void AddBlockData(AddressingBlockData data)
        {
            // The list is created on the first add, so BlockDatas stays null for a document that
            // never had a block added.
            if (BlockDatas == null)
            {
                BlockDatas = new List<AddressingBlockData>();
            }

            // Null entries and duplicates are accepted as given, with no check.
            BlockDatas.Add(data);
        }

        #endregion

        #region properties

        private const string CurrentVersion = "1.0";

        /// <summary>
        /// A new document starts at the current format version; the setter accepts any string,
        /// including null.
        /// </summary>
        private string _version = CurrentVersion;
        /// <summary>
        /// Версия документа
        /// </summary>
        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        /// <summary>
        /// Наименование таблицы с данными сравнения
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Дата формирования
        /// </summary>
        public DateTime DateTime { get; set; }

        /// <summary>
        /// Данные блоков
        /// </summary>
        public IList<AddressingBlockData> BlockDatas { get; set; }

        #endregion
    }
}
