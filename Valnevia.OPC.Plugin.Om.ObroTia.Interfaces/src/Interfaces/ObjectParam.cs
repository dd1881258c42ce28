using System;
using System.Runtime.InteropServices;
using OPCBase;

namespace Valnevia.OPC.Plugin.Om.ObroTia.Interfaces
{
    /// <summary>
    /// Native-layout object parameters; Pack 8 and the 4-byte BOOL must match the native side.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct ObjectParam
    {
        public ObjectType m_ObjectType;			                // Тип объекта (Архив, Группа и т.п.)
        public Int16	  m_Number;                                 // Номер объекта
        public Int16	  m_Type;							        // Тип объекта (Дискретный, Числовой и т.п. для архивов)
        /// <summary>
        /// Marshalled as a 4-byte BOOL, not a single byte.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public Boolean	  m_Updated;					            // Изменение этого объекта не подлежит дальшейшей обработке
    }
}
