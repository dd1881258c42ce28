using System;

namespace Grid
{
	public class AvailableChannelsDetectedArgs : EventArgs
	{
		/// <summary>
		/// Идентификатор запроса о доступных измерениях для объектов
		/// </summary>
		public int RequestId { get; private set; }

		/// <summary>
		/// Имеющиеся типы и интервалы архивирования
		/// </summary>
		public AvailableChannels Available { get; private set; }

		/// <summary>
		/// Признак успешного выполнения операции
		/// </summary>
		public bool Success { get; private set; }

		public AvailableChannelsDetectedArgs(int requestId, AvailableChannels available, bool success)
		{
			// A null result is replaced with empty lists, so handlers can enumerate Available
			// without checking for null.
			Available = available ?? new AvailableChannels(new Measures.IntervalType[0], new Measures.Type[0]);
			RequestId = requestId;
			Success = success;
		}
	}
}
