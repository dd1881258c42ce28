using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;
using Melnoro.CfgFiles.Common.Wrappers.Arc;

namespace Melnoro.CfgFiles.Common.CredentialArchive2arc
{
    public class CredentialArchive2arc
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private const int SizeRecord = 80;

        public IEnumerable<CredentialArchiveRecord> GetRecords(string filename)
        {
            _logger.Info("Open credential archive {0}", filename);

            if (!File.Exists(filename))
                return Enumerable.Empty<CredentialArchiveRecord>();

            return global::Melnoro.CfgFiles.Common.Extensions.ReadRecordsFromFile(filename, GetRecords);
        }

        public IEnumerable<CredentialArchiveRecord> GetRecords(Stream stream)
        {
            var head = GetHead(stream);
            if (head == null || head.ArchSize == 0)
                yield break;

            var arr = new List<CredentialArchiveRecord>();
            var count = (stream.Length - 54) / head.ArchSize + 1;
            if (head.CurrentNum <= count)
            {
                for (uint i = 0; i < head.CurrentNum; ++i)
                {
                    var val = CredentialArchiveRecord.FromStream(stream, head.ArchSize);
                    if (val != null)
                    {
                        val.Index = i;
                        arr.Add(val);
                    }
                }
            }


            foreach (var credentialRecord in arr)
            {
                yield return credentialRecord;
            }

            yield break;
        }

        public HeadArc GetHead(Stream stream)
        {
            stream.Seek(0, SeekOrigin.Begin);
            var head = new HeadArc();
            if (!head.FromStream(stream, SizeRecord))
                return null;
            return head;
        }
    }
}
