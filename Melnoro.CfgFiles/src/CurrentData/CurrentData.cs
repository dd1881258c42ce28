/*
 * Reads a binary current-data snapshot made of a fixed header followed by RecordsCount records,
 * each read through TUniDData.FromStream. The header is read first, and its count decides how many
 * records follow. The constructor then checks every record's type pin and throws if any fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Melnoro.CfgFiles.Common;
using Melnoro.IKPBasis.ObjId;
using ObjId = Melnoro.IKPBasis.ObjId;


namespace Melnoro.CfgFiles.CurrentData
{
    public class CurrentData
    {
        [Flags]
        public enum Flags:byte
        {
            AllData = 0x1
        }

        public class Header
        {
            public const byte NonChannelDataMask = 0xFF;
            public const byte AllGroupsMask = 0xFF;
            public byte Version { get; private set; }
            public uint Generation { get; private set; }
            public Flags Flags { get; private set; }
            public byte Channel { get; private set; }
            public byte Group { get; private set; }
            public DateTime Timestamp { get; private set; }
            public uint RecordsCount { get; private set; }

            public Header(Stream input)
            {
                // The reader is not disposed, because disposing it would close input, which
                // GetRecords still reads. The fields are read in this order as 1+4+1+1+1+4+4 = 16
                // little-endian bytes, and the timestamp is a Unix time.
                var br = new BinaryReader(input);
                Version = br.ReadByte();
                Generation = br.ReadUInt32();
                Flags = (Flags) br.ReadByte();
                Channel = br.ReadByte();
                Group = br.ReadByte();
                Timestamp = br.ReadInt32().FromUnixTime();
                RecordsCount = br.ReadUInt32();
            }
            
            /// <summary>
            /// A channel byte of 0xFF marks data not tied to a channel, and a group byte of 0xFF
            /// marks data covering all groups.
            /// </summary>
            public bool IsNonChannelData { get { return Channel == NonChannelDataMask; } }
            public bool IsAllGroups { get { return Group == AllGroupsMask; } }

        }

        public Header Info { get; private set; }

        public IEnumerable<TUniDData> Records { get; private set; }

        public CurrentData(Stream input)
        {
            Info = new Header(input);
            // ToList reads every record right away, while the stream still sits just after the
            // header. A lazy sequence would instead read from wherever the stream happened to be
            // later.
            Records = GetRecords(input, Info.RecordsCount).ToList();
            // Any record whose type pin fails IsMelnoroTypePin rejects the whole snapshot.
            if (Records.Any(r => !((TOI) r).TypePin.IsMelnoroTypePin()))
                throw new Exception("дописать конвертер TObjId.GetTypePin. Обратись к ПВС!");
        }

        private static IEnumerable<TUniDData> GetRecords(Stream input, uint count)
        {
            for (uint i = 0; i < count; i++)
            {
                yield return TUniDData.FromStream(input);
            }
        }
    }
}
