using System.Collections.Generic;
using Melnoro.IKPBasis.CommonExtensions.EnumerableExtensions;

namespace Melnoro.CfgFiles.Common.Addressing
{
    /// <summary>
    /// Информация о таблице адресации
    /// </summary>
    public class TableInfo
    {
        #region properties

        /// <summary>
        /// Идентификатор таблицы
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Имя таблицы
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Используемые сечения (их названия)
        /// </summary>
        public string UsedChannels { get; set; }

        /// <summary>
        /// Используемые сечения (их номера)
        /// </summary>
        public IList<int> UsedCenterNumbers { get; set; }

        /// <summary>
        /// Имя протокола используемого для данной таблицы
        /// </summary>
        public string ProtocolType { get; set; }

        /// <summary>
        /// Полное имя в таблице (с учетом используемых блоков)
        /// </summary>
        public string FullName => Name + (string.IsNullOrWhiteSpace(UsedChannels) ? string.Empty : " : " + UsedChannels);

        /// <summary>
        /// Полное имя в таблице (с учетом уникального ID)
        /// </summary>
        public string UniqueName => string.Format("[{0}] {1}", ID, FullName);

        /// <summary>
        /// Данные о измерениях в таблице
        /// </summary>
        public List<MeasurementAddressingInfo> MeasurementAddressingInfos { get; private set; }

        /// <summary>
        /// Получить отсортированный список данных адресации измерений
        /// </summary>
        /// <returns>Данные адресации измерений (коллекция отсортирована по возрастанию адреса)</returns>
        public IEnumerable<MeasurementAddressingInfo> GetSortedMeasurementAddressingInfos()
        {
            // Sorts the stored list in place, so this call also reorders
            // MeasurementAddressingInfos for every other reader. It returns null if nothing was
            // ever added or the list was cleared.
            if (MeasurementAddressingInfos.IsNullOrEmpty() == false)
            {
                // List.Sort is not stable, so entries with the same address may come out in any
                // order relative to each other.
                MeasurementAddressingInfos.Sort(MeasurementAddressingInfo.CompareMeasurementAddressingByAddress);
            }

            return MeasurementAddressingInfos;
        }

        #endregion

        #region methods

        /// <summary>
        /// Очистить список адресов измерений
        /// </summary>
        public void ClearMeasurementAddressings()
        {
            // Empties the list and then drops it, so the property is null afterwards until the
            // next add.
            if (MeasurementAddressingInfos.IsNullOrEmpty() == false)
            {
                MeasurementAddressingInfos.Clear();
            }
            MeasurementAddressingInfos = null;
        }

        /// <summary>
        /// Добавить адреса измерений
        /// </summary>
        /// <param name="measurementAddressingInfos">Адреса измерений</param>
        public void AddMeasurementAddressings(IEnumerable<MeasurementAddressingInfo> measurementAddressingInfos)
        {
            // The list is created even when the input is empty, so after any call the property is
            // non-null.
            if (MeasurementAddressingInfos == null)
            {
                MeasurementAddressingInfos = new List<MeasurementAddressingInfo>();
            }

            // A null or empty input is ignored rather than causing an error.
            if (measurementAddressingInfos.IsNullOrEmpty())
            {
                return;
            }

            MeasurementAddressingInfos.AddRange(measurementAddressingInfos);
        }
        #endregion
    }
}
