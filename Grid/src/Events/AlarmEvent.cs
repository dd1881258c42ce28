using System;

namespace Grid.Events
{
	/// <summary>
	/// Событие объекта. Базовый класс для доменных событий.
	/// </summary>
	public class EventBase: EventId
	{
		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="EventBase"/>
		/// </summary>
		public EventBase() { }

		/// <summary>
		/// Значение, вызвавшее событие у объекта <see cref="EventId.Source"/>.
		/// </summary>
		public double Value;

		/// <summary>
		/// Предыдущее значение свойства <see cref="Value"/>, если оно известно.
		/// </summary>
		public double? PrevValue;

		/// <summary>
		/// Время получения события программой.
		/// </summary>
		public DateTime TimeReceipt;

		/// <summary>
		/// Представление события в удобной для восприятия человеком форме.
		/// </summary>
		/// <returns>Представление события в удобной для восприятия человеком форме.</returns>
		public override string ToString()
		{
			// Throws NullReferenceException if EventObjectType is unset. The "G" format gives the
			// short date and long time pattern of the current culture, so the text varies by
			// locale; Value and PrevValue are not part of it.
			return TimeEvent.ToString("G") + ": " + EventObjectType.Description;
		}
	}

	/// <summary>
	/// Элемент события.
	/// </summary>
	public class EventId
	{
		/// <summary>
		/// Объект, у которого возникло событие.
		/// </summary>
		public IObjectBase Source;

		/// <summary>
		/// Определение события.
		/// </summary>
		public IObjectDefinition EventObjectType;

		/// <summary>
		/// Время события.
		/// </summary>
		public DateTime TimeEvent;
	}

	/// <summary>
	/// Событие объекта.
	/// </summary>
	public class Event: EventBase
	{
		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="Event"/>.
		/// </summary>
		public Event() {}

		/// <summary>
		/// Комментарий к событию.
		/// </summary>
		public string Comment;
		
		/// <summary>
		/// Признак квитирования.
		/// </summary>
		public bool Ack;

		/// <summary>
		/// Время квитирования.
		/// </summary>
		public DateTime? AckTime;

		/// <summary>
		/// Фамилия пользователя, выполнившего квитирование.
		/// </summary>
		public string AckFamily;

        /// <summary>
        /// Время добавления события.
        /// </summary>
        public DateTime? TimeInsert;
    }
}
