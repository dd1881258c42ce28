using System;
namespace Grid
{
    /// <summary>
    /// Base for property change events; New* values are read live from Property, while Old* values
    /// are captured at construction.
    /// </summary>
    public abstract class PropertyEventArg : EventArgs
    {
        public IProperty Property { get; protected set; }
        public bool Save { get; protected set; }
        protected PropertyEventArg() { }
    }

    /// <summary>
    /// Аргументы для события изменения Timestamp.
    /// </summary>
    public class PropertyValueTimestampChangedArg : PropertyEventArg
    {
	    public DateTime OldTimestamp { get; private set; }
	    /// <summary>
	    /// Reflects the property's timestamp when read, which may differ from the one current when
	    /// the event was raised.
	    /// </summary>
	    public DateTime NewTimestamp { get { return Property.Timestamp; } }

	    public PropertyValueTimestampChangedArg(IProperty property, DateTime oldTimestamp,bool save=false)
	    {
            Save = save;
            Property = property;
		    OldTimestamp = oldTimestamp;
	    }
    }

    /// <summary>
    /// Аргументы для события Quality.
    /// </summary>
    public class PropertyQualityChangedArg : PropertyEventArg
    {
	    public Quality OldQuality { get; private set; }
	    /// <summary>
	    /// Reflects the property's quality when read.
	    /// </summary>
	    public Quality NewQuality { get { return Property.Quality; } }

        public PropertyQualityChangedArg(IProperty property, Quality oldQuality,bool save=false)
	    {
            Save = save;
            Property = property;
		    OldQuality = oldQuality;
	    }
    }
    /// <summary>
    /// Аргументы для события изменения Value.
    /// </summary>
    public class PropertyValueChangedArg : PropertyEventArg
    {
        public PropertyValueChangedArg(IProperty property, System.Object oldValue,bool save=false)
        {
            Property = property;
            OldValue = oldValue;
            Save = save;
        }

        /// <summary>
        /// Старое значение свойства.
        /// </summary>
        public System.Object OldValue { get; private set; }
        /// <summary>
        /// Новое значение для свойства.
        /// </summary>
        public System.Object NewValue
        {
            // Reads the property value on every access; a later update changes what handlers see.
            get { return Property.Value; }
        }
    }


    /// <summary>
    /// Аргументы для события изменения всех значений.
    /// </summary>
    public class PropertyChangedArg : PropertyEventArg
    {
	    /// <summary>
	    /// Старое значение свойства
	    /// </summary>
	    public System.Object OldValue { get; private set; }
	    /// <summary>
	    /// Новое значение свойства
	    /// </summary>
	    public System.Object NewValue {  get { return Property.Value; }}

	    /// <summary>
	    /// Старый Timestamp свойства
	    /// </summary>
	    public DateTime OldTimestamp { get; private set; }
	    /// <summary>
	    /// Новый время изменения(Timestamp) свойства
	    /// </summary>
	    public DateTime NewTimestamp { get { return Property.Timestamp; } }


	    /// <summary>
	    /// Старое обозначение свойства
	    /// </summary>
        public Quality OldQuality { get; private set; }
	    /// <summary>
	    /// Новое обозначение свойства
	    /// </summary>
        public Quality NewQuality { get { return Property.Quality; } }


	    /// <summary>
	    /// Records value, timestamp and quality together; defaults to save=true, unlike the
	    /// single-field events, which default to false.
	    /// </summary>
	    public PropertyChangedArg(IProperty property, System.Object oldValue, DateTime oldTimestamp, Quality oldQuality, bool save = true)
	    {
            Property = property;
		    OldValue = oldValue;
		    OldTimestamp = oldTimestamp;
            OldQuality = oldQuality;
            Save = save;
        }
    }
}
