/*
 * Reads the header and records of a TU journal table through one TUTbl parser held by the
 * instance. Both methods return null for a null stream instead of delegating to the parser.
 */
using System.Collections.Generic;
using System.IO;
using Melnoro.CfgFiles.Common.TUTbl;
using Melnoro.CfgFiles.Common.Wrappers.Tbl;

namespace Melnoro.Model.Services.Journals
{
    public class KPTUJournal
    {
        private readonly TUTbl _tutbl;

        public KPTUJournal()
        {
            _tutbl = new TUTbl();
        }

        public HeadTbl GetHead(Stream stream)
        {
            if (stream == null)
            {
                return null;
            }
            return _tutbl.GetHead(stream);
        }

        public IEnumerable<KPTURecord> GetRecords(Stream stream)
        {
            if (stream == null)
            {
                return null;
            }
            return _tutbl.GetRecords(stream);
        }
    }
}
