/*
 * Reads and writes the binary files TM/utstii1.cfg to TM/utstii24.cfg, one per InputsTSTII entry
 * of a USPD controller. Each file holds a 31-byte section of packed fields at fixed offsets.
 * ToModel loads a file into BodyFile, copies its first 31 bytes into section 0 of _body and
 * decodes the fields through the getters. FromModel encodes each active input into BodyFile
 * through the setters and saves it. Getters read the _body copy while setters write BodyFile
 * directly, so reads depend on LoadInfo having run for the current file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Melnoro.CfgFiles.Common;
using Melnoro.CfgFiles.CntCfg;
using Melnoro.CfgFiles.Common.Wrappers.Ini;
using Melnoro.Common.Maths;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers;
using Melnoro.Model.KP.Controllers.Extensions;
using Melnoro.Model.KP.InternalMeasurements;
using Melnoro.Strings;

namespace Melnoro.CfgFiles.UtstiiCfg
{
    public class UtstiiCfg : MemBinFile
    {
        /// <summary>
        /// Byte offsets: byte 0 packs the type (bits 0–1), the reset flag (bit 2) and the energy
        /// type (bits 3–4). ADDR takes 2 bytes; PERIOD, IMP_KVT, KFU, KFI and TIME take 4 each; POK
        /// takes 8. A section therefore spans bytes 0 to 30.
        /// </summary>
        private const short FieldTYPE = 0;
        private const short FieldADDR = 1;
        private const short FieldPERIOD = 3;
        private const short FieldIMP_KVT = 7;
        private const short FieldKFU = 11;
        private const short FieldKFI = 15;
        private const short FieldTIME = 19;
        private const short FieldPOK = 23;
        private const short SizeSection = FieldPOK + 8;

        /// <summary>
        /// Sections by index; only section 0 is ever filled, and it holds a 31-byte copy of the
        /// loaded file.
        /// </summary>
        private readonly Dictionary<int, byte[]> _body = new Dictionary<int, byte[]>();
        /// <summary>
        /// Added to the model time before conversion to unix seconds when writing, and subtracted
        /// after conversion when reading, so a round trip gives back the same time.
        /// </summary>
        private const int HourToUnix = 5;

        public bool ToModel(Controller kp, string dir)
        {
            var result = false;
            ControllerUSPD usp;
            if (!kp.IsUSPDControllerType(out usp))
            {
                return false;
            }
            // Inputs are numbered 1 to 24; a number with no matching input is skipped, and its
            // file is not opened.
            for (var i = 1; i <= 24; i++)
            {
                var numberDev = i;
                var tstii = usp.InputsTSTII().FirstOrDefault(ts => ts.Number == numberDev);
                if (tstii == null)
                {
                    continue;
                }
                var filepath = ExtensionsPath.CombineWin(dir, string.Format("/TM/utstii{0}.cfg", i));
                if (LoadInfo(filepath))
                {
                    if (ToModel(tstii))
                    {
                        result = true;
                        continue;
                    }
                }
                // A file that fails to load, is shorter than a section or cannot be decoded marks
                // the input inactive.
                tstii.Activity = false;
            }
            return result;
        }

        public IEnumerable<string> FromModel(Controller kp, string dir)
        {
            var listFile = new List<string>();
            ControllerUSPD usp;
            if (!kp.IsUSPDControllerType(out usp))
            {
                return listFile;
            }
            // BodyFile may already hold the bytes of a file read by ToModel. A new 31-byte buffer
            // is made only when it is null, and the same buffer serves every input.
            if (BodyFile == null)
            {
                BodyFile = new byte[SizeSection];
            }
            for (var i = 1; i <= 24; i++)
            {
                var numberDev = i;
                var tstii = usp.InputsTSTII().FirstOrDefault(ts => ts.Number == numberDev);
                // Inactive inputs get no file written.
                if (tstii == null || !tstii.Activity)
                {
                    continue;
                }
                var file = string.Format("/TM/utstii{0}.cfg", i);
                LogManager.GetCurrentClassLogger().Info("Формируем файл " + file);
                FromModel(tstii);
                if (SaveFile(ExtensionsPath.CombineWin(dir, file)))
                {
                    listFile.Add(file);
                }
            }
            return listFile;
        }

        #region Чтение/запись секции/полей

        private int GetTypeTSTII()
        {
            // Two bits give values 0 to 3; ToModel treats 0 as inactive and 2 as TypeTII.
            return ReadDigit(0, FieldTYPE, 0, 2);
        }

        private bool GetResetData()
        {
            return ReadBool(0, FieldTYPE, 2);
        }

        private int GetEnergyType()
        {
            return ReadDigit(0, FieldTYPE, 3, 2);
        }

        private int GetAddressIED()
        {
            return ReadUInt16(0, FieldADDR);
        }
        
        private int GetPeriod()
        {
            return ReadDigit(0, FieldPERIOD, 0, 32);
        }

        private int GetFixedImplied()
        {
            return ReadDigit(0, FieldIMP_KVT, 0, 32);
        }

        private float GetKoefVoltage()
        {
            var bytes = ReadBytes(0, FieldKFU, 4);
            return BitConverter.ToSingle(bytes, 0);
        }

        private float GetKoefCurrent()
        {
            var bytes = ReadBytes(0, FieldKFI, 4);
            return BitConverter.ToSingle(bytes, 0);
        }

        private int GetTimestamp()
        {
            return ReadDigit(0, FieldTIME, 0, 32);
        }

        private double GetPok()
        {
            var bytes = ReadBytes(0, FieldPOK, 8);
            return BitConverter.ToDouble(bytes, 0);
        }

        private void SetTypeTSTII(int value)
        {
            // Written at bit offset 0 of byte 0 with a 2-bit width, beside the reset flag at bit 2
            // and the energy type at bits 3–4.
            WriteField(BodyFile, FieldTYPE, GetBitsFromInt(value, 2));
        }

        private void SetResetData(bool value)
        {
            WriteBool(BodyFile, FieldTYPE, 2, value);
        }

        private void SetEnergyType(int value)
        {
            WriteField(BodyFile, FieldTYPE, 3, GetBitsFromInt(value, 2));
        }
        
        private void SetAddressIED(int value)
        {
            WriteType(BodyFile, FieldADDR, (ushort)value);
        }

        private void SetPeriod(int value)
        {
            WriteType(BodyFile, FieldPERIOD, value);
        }

        private void SetFixedImplied(int value)
        {
            WriteType(BodyFile, FieldIMP_KVT, value);
        }

        private void SetKoefVoltage(float value)
        {
            WriteType(BodyFile, FieldKFU, value);
        }

        private void SetKoefCurrent(float value)
        {
            WriteType(BodyFile, FieldKFI, value);
        }

        private void SetTimestamp(int value)
        {
            WriteType(BodyFile, FieldTIME, value);
        }

        private void SetPok(double value)
        {
            WriteType(BodyFile, FieldPOK, value);
        }

        /// <summary>
        /// Only the first 31 bytes become section 0; a shorter file leaves no section, so the input
        /// is not loaded.
        /// </summary>
        private bool LoadInfo(string filepath)
        {
            var result = LoadFile(filepath);
            _body.Clear();
            // _body is cleared before the size check, so a short file cannot leave the previous
            // input's section in place.
            if (result && BodyFile.Count() >= SizeSection)
            {
                _body.Clear();
                var body = new byte[SizeSection];
                Array.Copy(BodyFile, 0, body, 0, SizeSection);
                _body[0] = body;
            }
            return result;
        }

        private bool ToModel(InputTSTII_USPD tstii)
        {
            if (_body.ContainsKey(0))
            {
                var typeTstii = GetTypeTSTII();
                // Type 0 means inactive; 2 sets TypeTII, while 1 and 3 both leave it false.
                tstii.Activity = typeTstii != 0;
                tstii.TypeTII = typeTstii == 2;
                tstii.Energy = GetEnergyType();
                tstii.ResetData = GetResetData();
                // The file stores seconds and the model stores minutes: 900 gives 15, and 90 gives
                // 1 because the division truncates.
                tstii.PeriodMeasure = GetPeriod() / 60;
                tstii.FixedImplied = GetFixedImplied();
                var kofVoltage = GetKoefVoltage();
                // A zero coefficient in the file is read as 1.
                tstii.KoefVoltage = (float)(kofVoltage == 0 ? 1 : kofVoltage);
                var kofCurrent = GetKoefCurrent();
                tstii.KoefCurrent = (float)(kofCurrent == 0 ? 1 : kofCurrent);
                var unixTime = GetTimestamp();
                tstii.Timestamp = unixTime.FromUnixTime().AddHours(-HourToUnix);
                tstii.Mechout = GetPok();
                return true;
            }
            return false;
        }

        private void FromModel(InputTSTII_USPD tstii)
        {
            if (tstii.Activity)
            {
                SetTypeTSTII(tstii.TypeTII ? 2 : 1);
            }
            else
            {
                SetTypeTSTII(0);
            }
            
            SetEnergyType(tstii.Energy);
            SetResetData(tstii.ResetData);
            // The reset flag is sent once: after it is put into the buffer, the model flag is
            // cleared, so the next write stores false unless the flag is set again.
            tstii.ResetData = false;
            SetAddressIED(tstii.AddressIED);
            // Minutes are turned into seconds, so 15 becomes 900.
            SetPeriod(tstii.PeriodMeasure * 60);
            SetFixedImplied(tstii.FixedImplied);
            SetKoefVoltage(tstii.KoefVoltage);
            SetKoefCurrent(tstii.KoefCurrent);
            var unixTime = tstii.Timestamp.AddHours(HourToUnix).ToUnixTime();
            SetTimestamp(unixTime);
            SetPok(tstii.Mechout);
        }
        
        private void WriteField(byte[] dest, short offsetBytes, int offsetBits, BitArray value)
        {
            // Fields are addressed in bits: the byte offset times 8 plus the bit offset, so the
            // energy type at byte 0, bit 3 starts at bit 3.
            WriteBits(dest, offsetBytes * 8 + offsetBits, value);
        }

        private void WriteField(byte[] dest, short offsetBytes, BitArray value)
        {
            WriteBits(dest, offsetBytes * 8, value);
        }

        private void WriteBool(byte[] dest, short offsetBytes, int offsetBits, bool value)
        {
            WriteBool(dest, offsetBytes * 8 + offsetBits, value);
        }

        private ushort ReadUInt16(int section, int offsetBytes)
        {
            var read = ReadBytes(section, offsetBytes, 2);
            byte[] b16 = new byte[2];
            read.CopyTo(b16, 0);
            return BitConverter.ToUInt16(b16, 0);
        }

        private int ReadDigit(int section, int offsetBytes, int offsetBits, int lenBits)
        {
            var bits = ReadBits(section, offsetBytes * 8 + offsetBits, lenBits);
            byte[] b32 = new byte[4];
            // BitArray.CopyTo packs bit 0 into the low bit of byte 0, so a 2-bit read of binary 10
            // gives 2; lenBits must not exceed 32 to fit the 4-byte buffer.
            bits.CopyTo(b32, 0);
            return BitConverter.ToInt32(b32, 0);
        }

        private byte[] ReadBytes(int section, int offsetBytes, int lenBytes)
        {
            if (_body.ContainsKey(section))
            {
                return ReadFromMem(_body[section], offsetBytes, lenBytes);
            }
            // Reading before a section is loaded throws; ToModel checks for section 0 first.
            throw new Exception("Попытка считать отсутствующую секцию");
        }

        private bool ReadBool(int section, int offsetBytes, int offsetBits)
        {
            return ReadBits(section, offsetBytes * 8 + offsetBits, 1)[0];
        }

        private BitArray ReadBits(int section, int offsetBits, int lenBits)
        {
            if (_body.ContainsKey(section))
            {
                return ReadBitsFromMem(_body[section], offsetBits, lenBits);
            }
            throw new Exception("Попытка считать отсутствующую секцию");
        }
        #endregion
    }
}
