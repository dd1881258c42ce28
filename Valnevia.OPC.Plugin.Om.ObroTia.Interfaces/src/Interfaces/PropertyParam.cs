using System;
using System.Runtime.InteropServices;

namespace Valnevia.OPC.Plugin.Om.ObroTia.Interfaces
{
    /// <summary>
    /// Native-layout property value; the object is marshalled as a VARIANT and the time is an OLE
    /// date.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct PropertyParam
    {
        public Int32    m_PropertyID;   // ID свойства из конфигурации драйвера
        [MarshalAs(UnmanagedType.Struct)]
        public Object   m_Value;        // Новое значение
        public Int16    m_Quality;      // Качество
        public Double   m_TimeStamp;    // Время ИЗМЕНЕНИЯ
        /// <summary>
        /// Nonzero means a new value was received, held as a 16-bit flag rather than a BOOL.
        /// </summary>
        public Int16    m_Updated;      // Новое значение: значение было обновлено
        public Int16    m_Season;       // Сезон
        public Int32    m_Handle;       // дескриптор свойства  
    }
}
