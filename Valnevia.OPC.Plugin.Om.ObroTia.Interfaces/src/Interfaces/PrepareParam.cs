using System;
using System.Runtime.InteropServices;

namespace Valnevia.OPC.Plugin.Om.ObroTia.Interfaces
{
    /// <summary>
    /// Native-layout parameters for one processing command within an archive or group.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct PrepareParam
    {
        /// <summary>
        /// A null pointer means no subscriber, so nothing needs processing.
        /// </summary>
        public IntPtr pProperty;	    // своства, требующие обработки (NULL - не требуется обрабатывать, так как нет подписчика).
        public Int32 hObject;	        // объект (архив или группа), в рамках которого выполняется команда обработки.
        public Int32 Rate;	            // частота обработки.
        [MarshalAs(UnmanagedType.Bool)]
        public Boolean    CurrGroup;	// параметр для компиляции (является ли группа текущей или нет).
    }
}
