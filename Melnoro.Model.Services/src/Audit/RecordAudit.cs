using System;

namespace Melnoro.Model.Services.Audit
{
    /// <summary>
    /// Запись журнала действий оператора.
    /// </summary>
    public struct RecordAudit
    {
        public int Index;
        public string Text;
        public string Object;
        public string Username;
        public DateTime Timestamp;
    }
}
