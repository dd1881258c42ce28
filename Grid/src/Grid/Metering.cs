/*
 * Holds one measured value for an object and data channel over an averaging interval, serializable
 * both as a binary object and as a data contract. Type, ValueInterpretation and IntervalType read
 * through to Channel. Two copy constructors build an instance from another Metering or from the
 * immutable Metering2 form.
 */
using System;
using System.Runtime.Serialization;
using Grid.Measures;

namespace Grid
{
	/// <summary>
	/// Метрологические значение
	/// </summary>
	[Serializable]
	[DataContract]
	public class Metering
	{
		[DataMember]
		public int              IdObject;				// Id объекта измерения
		[DataMember]
		public ChannelDescription Channel;				// Тип канала данных
		[DataMember]
		public DateTime         TimeBegin;				// Начало интервала усреднения == TimeSlice (в утк)
		[DataMember]
		public DateTime         TimeEnd;				// Окончание интервала усреднения == TimeStamp (в утк)
		[DataMember]
		public DateTime         TimeInsert;				// Время записи
		[DataMember]
		public Validity         Status;					// Достоверность значения
		[DataMember]
		public double?          Value;					// Значение
		public Grid.Measures.Type Type {
			get { return Channel.Type; }
		}
		public ValueInterpretation ValueInterpretation
		{
			get { return Channel.ValueInterpretation; }
		}
		public IntervalType IntervalType
		{
			get { return Channel.IntervalType; }
		}

		public Metering()
		{
		}

		public Metering( Metering metering )
		{
			// A null source leaves every field at its default instead of throwing.
			if (metering == null)
				return;
			Channel = metering.Channel;
			IdObject = metering.IdObject;
			TimeBegin = metering.TimeBegin;
			TimeEnd = metering.TimeEnd;
			TimeInsert = metering.TimeInsert;
			Status = metering.Status;
			Value = metering.Value;
		}

		public Metering( Metering2 metering2 )
		{
			if(metering2 == null)
				return;
			Channel = metering2.Identity.Channel;
			IdObject = metering2.Identity.IdObject;
			// Begin and End are converted with ToLocalTime while InsertTime is copied as it
			// stands, so only the interval bounds change their time kind here.
			TimeBegin = metering2.Begin.ToLocalTime();
			TimeEnd = metering2.End.ToLocalTime();
			TimeInsert = metering2.InsertTime;
			Status = metering2.Validity;
			Value = metering2.Value;
		}

		public override string ToString()
		{
			// A null Value prints as an empty slot at the end.
			return string.Format("{0}, {1}, {2} UTC, {3}, IdObject: {4}, {5}",
				Channel.Type,
				Channel.IntervalType,
				TimeEnd,
				Status,
				IdObject,
				Value);
		}
	}
}
