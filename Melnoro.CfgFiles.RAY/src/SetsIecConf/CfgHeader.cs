/*
 * Encodes and decodes the fixed 16-byte header at the start of the settings binary: a version byte
 * at offset 0, a seven-byte CP56Time2a time stamp at offsets 1–7, a channel-type byte at offset 8
 * and seven reserved bytes at offsets 9–15. The parsing constructor and GetData use the same
 * offsets, so a header that is read and then written back keeps its layout. Both constructors call
 * Init first, so a null or too-short buffer gives a header with the current time, version 1 and
 * the default channel.
 */
using lib60870;
using Melnoro.Model.Iec870.KP;
using Melnoro.Model.KP;

namespace Melnoro.CfgFiles.RAY.SetsIecConf
{
    internal class CfgHeader
    {
        // размер структуры в байтах
        internal const int Size = 16;


        // версия заголовка (1)
        internal Versions Version;
        // дата сформирования файла
        internal CP56Time2a Time;
        // выбранный в КП протокол
        internal IEC_KP_Channel_Type Channel;
        // зарезервировано
        internal byte[] res = new byte[7];

        internal CfgHeader()
        {
            Init();
        }

        internal CfgHeader(byte[] data, int startIndex)
        {
            Init();
            if (data == null || data.Length - startIndex < Size)
            {
                return;
            }
            var ver = data[startIndex];
            // Enum.ToObject does not check whether the value is defined, so an unknown version
            // byte is kept as an undefined Versions value and is not rejected.
            Version = (Versions)System.Enum.ToObject(typeof(Versions), ver);
            Time = new CP56Time2a(data, startIndex + 1);
            var typeIec = data[startIndex + 8];
            Channel = (IEC_KP_Channel_Type)System.Enum.ToObject(typeof(IEC_KP_Channel_Type), typeIec);
            var current = startIndex + 9;
            for (var i = 0; i < res.Length; i++)
            {
                // The reserved bytes are kept as read, so GetData writes them back unchanged.
                res[i] = data[current + i];
            }

        }

        internal byte[] GetData()
        {
            var rez = new byte[Size];
            rez[0] = (byte)Version;
            var mas = Time.GetEncodedValue();
            // The time is copied only when its encoding is exactly seven bytes; otherwise bytes
            // 1–7 of the result stay zero.
            if (mas.Length == 7)
            {
                for (var i = 0; i < 7; i++)
                {
                    rez[i + 1] = mas[i];
                }
            }
            rez[8] = (byte)Channel;
            for (var i = 0; i < res.Length; i++)
            {
                rez[i + 9] = res[i];
            }

            return rez;
        }

        private void Init()
        {
            Time = new CP56Time2a(System.DateTime.Now);
            Version = Versions.v1;
            Channel = IEC_KP_Channel_Type.kp_ChannelDefault;
        }

        internal enum Versions
        {
            v1 = 0x01,
        }
    }
}
