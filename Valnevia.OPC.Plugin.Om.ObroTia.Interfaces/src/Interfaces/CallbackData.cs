using System;
using System.Runtime.InteropServices;


namespace Valnevia.OPC.Plugin.Om.ObroTia.Interfaces
{
    /// <summary>
    /// Sequential layout packed to 8 so the struct matches its native counterpart field by field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct CallbackData
    {
        public CallbackType type;   // Тип события обработки
        /// <summary>
        /// Which handle kind this is depends on type.
        /// </summary>
        public Int32 h;             // Дескриптор свойства или объекта
        [MarshalAs(UnmanagedType.Struct)]
        public PropertyParam propertyParam;             // Значения свойства или объекта
        public CallbackFlags flags; // Флаги обрабатывемого события обратного вызова
    }
}
