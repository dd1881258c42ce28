using System;
using System.Runtime.Serialization;

namespace Valnevia.OPC.Plugin.Om.ObroTia.Interfaces
{
    /// <summary>
    /// Bit flags that may be combined, for example fValue with fQuality gives 0x11.
    /// </summary>
    [Flags]
    [DataContract]
    public enum CallbackFlags : uint
    {
        [EnumMember]
        fValue = 0x00000001,      /* Изменено текущее значение */
        [EnumMember]
        fUpdated = 0x00000002,      /* Получено новое значение */
        [EnumMember]
        fSave = 0x00000004,      /* Отправлено на сохранение */
        [EnumMember]
        fCallback = 0x00000008,      /* Отправлено на обработку обратного вызова */
        [EnumMember]
        fQuality = 0x00000010,      /* Изменено качество значения */
        [EnumMember]
        fTimeStamp = 0x00000020,      /* Изменена временная метка значения */
        [EnumMember]
        fCascade = 0x00000040,      /* Упаковано для каскадного обратного вызова */
    } ;
}
