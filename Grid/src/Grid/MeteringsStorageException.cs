/*
 * Defines a base exception for metering-storage errors and two derived ones that build their
 * messages from an object and a channel type.
 */
using System;
using Grid.Measures;

namespace Grid
{
	public class MeteringsStorageException : Exception
	{
		public MeteringsStorageException(string str)
			: base(str)
		{
		}
	}

	public class NoChannelException : MeteringsStorageException
	{
		/// <summary>
		/// A null object is shown as "Unknown" in the message instead of causing a failure.
		/// </summary>
		public NoChannelException(IObjectBase objectBase, Measures.Type channel)
			: base(string.Format("Среди потомков объекта {0} не найдено канала типа {1}", objectBase == null ? "Unknown" : objectBase.Name, channel))
		{
		}
	}

	public class UnknownChannelException : MeteringsStorageException
	{
		public UnknownChannelException(Measures.Type channel)
			: base("Не найдено определение канала " + channel)
		{
		}
	}

}
