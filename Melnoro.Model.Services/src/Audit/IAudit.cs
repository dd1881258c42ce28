using System.Collections.Generic;

namespace Melnoro.Model.Services.Audit
{
    /// <summary>
    /// Журнал действий оператора.
    /// </summary>
    public interface IAudit
    {
        bool Load();

        void AddRecord(string text, string @object = null);

        IEnumerable<RecordAudit> Records();

        void AuthorizedUser(string username);
    }
}
