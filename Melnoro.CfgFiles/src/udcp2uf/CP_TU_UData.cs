using System;
using System.Linq;
using System.IO;
using System.Collections;
using Melnoro.Model.KP.Task.TM.Subblocks;
using Melnoro.CfgFiles.Common.Wrappers.Uf;
using Melnoro.Common.Maths;

namespace Melnoro.CfgFiles.udcp2uf
{
    /// <summary>   ТУ для БКП2 </summary>
    public class CP_TU_UData
    {
        #region -- Поля и свойства --

        internal byte MaskActive;
        internal ushort[] HoldTime;

        #endregion
        #region -- Вычисляемые процедуры --
        /// <summary>   Записать данные модуля в модель </summary>
        /// <param name="module"> Модуль данных    </param>
        /// <param name="tm">   Модель телемеханики </param>
        /// <returns>   True, если успешно записано </returns>
        public bool ToModel(UfPartCP2 module, Melnoro.Model.KP.Task.TM.Subblocks.TaskSubTM tm)
        {
            Melnoro.Model.KP.Task.TM.Subblocks.SubblocTU tu = tm.SubblocTUbyAdr(module.Address);
            if (tu == null) return false;
            UInt16 mask = Read(new MemoryStream(module.FileData));
            // Only the low byte of the mask is kept, so at most eight outputs can be marked
            // active.
            BitArray bits = new BitArray(new[] { (byte)mask });
            foreach (SubOutputTU output in tu.InputOutputs<SubOutputTU>())
            {
                // Output numbers start at 1, while bit and array indices start at 0.
                int index = output.Number - 1;
                if ((index < 0) || (index >= bits.Count))
                    output.Activity = false;
                else
                {
                    output.Activity = bits.Get(index);
                    // Outputs that have an activity bit but no stored hold time get 100.
                    output.HoldTime = index < HoldTime.Count() ? HoldTime[index] : (ushort)(100);
                }
            }
            return true;
        }

        /// <summary>   Установить значения с полей с использованием модели КП </summary>
        /// <param name="sblk"> (Входящее) Модель КП. </param>
        /// <returns>   Модуль файла </returns>
        public UfPartCP2 FromModel(Melnoro.Model.KP.Task.TM.Subblocks.SubblocBase sblk)
        {
            int address = sblk.DeviceAddress;
            if (address <= 0) return null;
            // The record carries at most six outputs; any further outputs are not written.
            int length = Math.Min(6, sblk.InputOutputs<SubOutputTU>().Count());
            HoldTime = new UInt16[length];
            MaskActive = 0;

            for (int i = 0; i < length; i++)
            {
                SubOutputTU output = sblk.InputByNumber<SubOutputTU>(i + 1);
                // A missing output keeps a zero hold time and an inactive bit.
                if (output == null) continue;
                if (output.Activity) BitOperations.UpdateMaskByValue(ref MaskActive, i, output.Activity);
                HoldTime[i] = (UInt16)output.HoldTime;
            }

            return new UfPartCP2()
            {
                Address = (byte)address,
                Type = SubblokType.TU,
                FileData = GetBytes(),
            };
        }

        /// <summary>   Читает данные.
        ///             Параметры выхода устройств ТУ - маска активности, время удержания ТУ </summary>
        /// <param name="stream"> (Входящее) Поток, из которого читаются данные. </param>
        /// <returns>   Маска активности выходов. </returns>
        private byte Read(Stream stream)
        {
            if (stream == null) return 0;
            BinaryReader reader = new BinaryReader(stream);
            byte mask = reader.ReadByte();
            byte length = reader.ReadByte();
            if (length <= 1)
            {
                HoldTime = new UInt16[0];
            }
            else
            {
                // The length byte counts itself, so a stored value of 4 means three hold-time
                // bytes follow.
                length = (byte)(length - 1u);
                HoldTime = new UInt16[length];
                for (int i = 0; i < length; i++)
                {
                    // The record stores hold time in tens of milliseconds; a stored byte of 3
                    // reads back as 30 and is then raised to the lower limit of 40.
                    var value = (UInt16)(reader.ReadByte() * 10u);
                    if (value < 40)
                        value = 40;
                    HoldTime[i] = value;
                }
            }

            return mask;
        }

        /// <summary> Возвращает байты. </summary>
        /// <returns> Массив байт. </returns>
        private byte[] GetBytes()
        {
            MemoryStream ms = new MemoryStream();
            ms.WriteByte(MaskActive);
            // The written length counts the length byte too, matching the minus one in Read.
            ms.WriteByte((byte)(HoldTime.Count() + 1));
            foreach (var time in HoldTime)
                ms.WriteByte((byte)(time / 10u));
            return ms.ToArray();
        }

        #endregion
    }
}
