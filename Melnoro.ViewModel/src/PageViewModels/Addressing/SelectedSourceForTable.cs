namespace Melnoro.ViewModel.PageViewModels.Addressing
{
	/// <summary>
	/// Выбранный источник данных для таблицы.
	/// </summary>
	public class SelectedSourceForTable
	{
		/// <summary>
		/// Конструктор.
		/// </summary>
		public SelectedSourceForTable(SourceMeasurementViewModel source, int tableId)
		{
			// Pairs a data source with the table it was chosen for; both are fixed at
			// construction.
			Source = source;
			TableId = tableId;
		}

		/// <summary>
		/// Источник данных.
		/// </summary>
		public SourceMeasurementViewModel Source { get; private set; }

		/// <summary>
		/// Идентификатор выбранной таблицы.
		/// </summary>
		public int TableId { get; private set; }
	}
}
