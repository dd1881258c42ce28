using System.Collections.ObjectModel;
using Grid;
using ReportLibrary;

namespace ReportLibrary.Interfaces
{
    /// <summary> Интерфейс хэндлера для генерации отчетов.
    /// Хэндлер отвечает за обработку параметров для генерации готового отчета, он в себе содержит класс основной работы приложения для отчетов, тип отчета, дата и время генерации, название документа.
    /// Так же в своем наборе содержит класс с датами исходных параметров.
    /// </summary>
    public interface IReportHandler
    {
        /// <summary>
        /// Gets or sets название отчета.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets основное ядро в котором и создается сам отчет.
        /// </summary>
        ReportExtended Report { get; set; }

        /// <summary>
        /// Gets коллекция каналов измерений отчета может содержать как назначенные, так и отформатированные.
        /// </summary>
        ObservableCollection<ReportChannelProfile> MeterProfiles { get; }

        /// <summary>
        /// Gets or sets время и дата генерации отчета.
        /// </summary>
        System.DateTime GenerationTime { get; set; }

        /// <summary>
        /// Gets or sets коллекция выбранных в дереве отчетов объектов для формирования отчета.
        /// </summary>
        System.Collections.Generic.List<IObjectBase> CheckedObjects { get; set; }

        /// <summary>
        /// Gets or sets дата и диапазон дат для формирования отчета.
        /// </summary>
        DateIntervalHandler DateHandler { get; set; }
    }
}
