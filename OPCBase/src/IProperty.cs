/*
 * Typed value attached to an IObject, carrying quality, timestamp and season alongside the value
 * itself. Both Set overloads write value, timestamp and quality in one call, with flags choosing
 * whether to save and whether to raise events; the longer one also takes the season and the
 * Updated flag. SetInternals hands the property its save-only view.
 */
using System;

namespace OPCBase
{
    public interface IProperty
    {
        int ID { get; }
        IPropertyDefinition Definition { get; }    
        IObject Owner { get; }
        IQuality Quality { get; }
        DateTime Timestamp { get; set; }
        SeasonType Season { get; set; }
        object Value { get; set; }
        bool Updated { get; set; }
        object Tag { get; set; }

        event EventHandler<PropertyValueChangedArg> ValueChanged;

        // Качество измменилось на "> 150"
        event EventHandler<PropertyValueQualityChangedArg> ValueQualityChanged;

        // Метка времени изменилась на "> 150"
        event EventHandler<PropertyValueTimestampChangedArg> ValueTimestampChanged;

        event EventHandler<PropertyChangedArg> Changed;

        void Set(object sender, object Value, DateTime Timestamp, short Quality, bool Save, bool Notify);
        void Set(object sender, object Value, DateTime Timestamp, SeasonType Season, short Quality, bool Updated, bool Save, bool Notify);

        void SetInternals(IAddressSpaceInternals internals);
    }
}
