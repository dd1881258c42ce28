using System.Collections.Generic;
using System.Linq;
using Melnoro.IKPBasis.CEE;

namespace Melnoro.Model.Iec870.Uchet
{
    /// <summary>
    /// Address allocation for metering devices (СЕ) and their ТИИ counters in both the basic and
    /// the DOS layout. Ids run from 1 to 1000, each with 80 pins, or 10 pins in DOS.
    /// </summary>
    public static class IoaAllocatorUchet
    {
        public const int LimitMeter = 1000;
        public const int MeterPinnums = 80;
        public const int MeterDosPinnums = 10; 

        const int TiiPinnums = 10;

        const int LimitTsTii = 24;
        const int LimitMeter300 = 300;
        const int LimitTii324 = 324;

        const int CountMeter96 = 96;
        const int CountMeter176 = 176;
        const int CountMeter280 = 280;

        #region СЕ

        /// <summary>
        ///  Вычислить адрес для нового Учетного прибора с заданным Id
        /// </summary>
        /// <param name="id">ID счетчика</param>
        /// <param name="pinnum">Номер ячейки данных</param>
        /// <returns>Вычисленный адрес объекта</returns>
        public static int IoaResetDataCeeById(int id, int pinnum)
        {
            int ioaByid = 0;
            // Out-of-range ids or pins leave the base at 0, so the result is the bare pin number
            // rather than 0.
            if (id <= LimitMeter && pinnum < MeterPinnums)
            {
                if (id <= CountMeter96)
                    ioaByid = (int)IoaCommon.UchetCeeId1 + (id - 1) * MeterPinnums;
                else if (id <= CountMeter176)
                    ioaByid = (int)IoaCommon.UchetCeeId97 + (id - CountMeter96 - 1) * MeterPinnums;
                else if (id <= CountMeter280)
                    ioaByid = (int)IoaCommon.UchetCeeId177 + (id - CountMeter176 - 1) * MeterPinnums;
                else
                    ioaByid = (int)IoaCommon.UchetCeeId281 + (LimitMeter - id) * MeterPinnums;
            }

            return ioaByid + pinnum;
        }

          /// <summary>
        ///  Вычислить номер для нового Учетного прибора
        /// </summary>
        /// <param name="busyNumbers">Список существующих Id</param>
        /// <param name="lastAllocId">ID последней добавленной записи</param>
        /// <returns>Id нового Учетного прибора</returns>
        public static int AllocateNumber(int lastAllocId, IList<int> busyNumbers)
        {
            // Once any id above 280 is taken, the whole 1–1000 range is searched as one.
            if (busyNumbers.Any(num => num > CountMeter280))
                return AllocateFreeNumber(1, LimitMeter, lastAllocId, busyNumbers);

            if (busyNumbers.Any(num => num > CountMeter96))
            {
                int freeIdCustom = AllocateFreeNumber(1, CountMeter280, lastAllocId, busyNumbers);
                if (freeIdCustom != 0)
                    return freeIdCustom;

                // The lower bound of 280 is already busy or wraps correctly, because
                // AllocateFreeNumber only wraps back to startNumber.
                return AllocateFreeNumber(CountMeter280, LimitMeter, lastAllocId, busyNumbers);
            }

            int freeIdModule = AllocateFreeNumber(1, CountMeter96, lastAllocId, busyNumbers);
            if (freeIdModule != 0)
                return freeIdModule;

            freeIdModule = AllocateFreeNumber(CountMeter96, CountMeter280, lastAllocId, busyNumbers);
            if (freeIdModule != 0)
                return freeIdModule;

            return AllocateFreeNumber(CountMeter280, LimitMeter, lastAllocId, busyNumbers);
        }

        /// <summary>
        /// Вычислить адрес для учетного прибора с заданным Id
        /// </summary>
        /// <param name="idCee">ID счетчика</param>
        /// <param name="pinnum">Номер ячейки данных</param>
        /// <returns>Вычисленный адрес объекта</returns>
        /// <param name="dosFormat"> Признак, учетного прибора типа dos</param>
        public static int IoaCeeById(ushort idCee, bool dosFormat, PinnumUchet pinnum = 0)
        {
            // Non-DOS ids 1–96, 97–176 and 177–280 each start their own block. For example, id
            // 100, pin 5 gives UchetCeeId97 + 3*80 + 5.
            int Calculate(IoaCommon range, int startId) => (int)range + (idCee - startId) * MeterPinnums + (int)pinnum;

            if (dosFormat)
            {
                if (idCee < 1 || idCee > LimitTii324 || pinnum >= (PinnumUchet)MeterDosPinnums)
                    return 0;

                // Ers, Energy and Rssi use the short DOS area. Every other pin uses the full-size
                // area.
                bool fullSizeDosData = IsUchetDosData(dosFormat, pinnum);
                int startIoa;

                if (idCee <= LimitMeter300)
                    startIoa = fullSizeDosData ? (int)IoaCommon.UchetCeeId1 : (int)IoaCommon.UchetCeeDos;
                else
                {
                    // For ids 301–324 this makes idCee zero-based, so id 301 maps to slot 0 of the
                    // ТИИ area. Ids up to 300 are not shifted, so id 1 starts at startIoa + 10.
                    idCee -= LimitMeter300 + 1;
                    startIoa = fullSizeDosData ? (int)IoaCommon.UchetTiiDos : (int)IoaCommon.UchetCeeTii;
                }

                return startIoa + idCee * MeterDosPinnums + (int)pinnum;
            }

            if (idCee < 1 || idCee > LimitMeter || pinnum >= (PinnumUchet)MeterPinnums)
                return 0;

            if (idCee <= CountMeter280)
            {
                if (idCee <= CountMeter96)
                    return Calculate(IoaCommon.UchetCeeId1, 1);

                if (idCee <= CountMeter176)
                    return Calculate(IoaCommon.UchetCeeId97, CountMeter96 + 1);

                return Calculate(IoaCommon.UchetCeeId177, CountMeter176 + 1);
            }

            return (int)IoaCommon.UchetCeeId281 + (LimitMeter - idCee) * MeterPinnums + (int)pinnum;
        }

        /// <summary>
        /// определить номер объекта в СЕ из адреса объекта для СЕ 
        /// </summary>
        /// <param name="ioa">Адрес IOA объекта СЕ</param>
        /// <param name="dosFormat">Признак идентификатора СЕ, формат ДОС</param>
        /// <returns>Номер объекта в СЕ</returns>
        public static int PinnumByIoa(int ioa, bool dosFormat)
        {
            // This assumes each DOS block start is aligned to 8 or 2 modulo 10. The non-DOS layout
            // assumes alignment to 32 modulo 80.
            if (dosFormat)
            {
                if (ioa >= (int)IoaCommon.UchetCeeDos)
                    return (ioa - 8) % MeterDosPinnums;

                return (ioa - 2) % MeterDosPinnums;
            }

            return (ioa - 32) % MeterPinnums;
        }

        /// <summary>
        /// определить номер учетного прибора из адреса объекта для СЕ объекта
        /// </summary>
        /// <param name="ioa">Адрес объекта СЕ</param>
        /// <param name="dosFormat">Системная часть ID формата ДОС</param>
        /// <returns>ID прибора</returns>
        public static int IdCeeByIoa(int ioa, bool dosFormat)
        {
            if (dosFormat)
            {
                // The bounds are exclusive, so an address exactly equal to UchetCeeId1 returns 0.
                // The checks run from the highest range to the lowest, so their order must be
                // kept.
                if (ioa > (int)IoaCommon.UchetCeeId1 && ioa < (int)IoaCommon.UchetCeeFree)
                {
                    // Идентификатор ТИИ СЕ
                    if (ioa >= (int)IoaCommon.UchetCeeTii)
                        return CalculateAddr(ioa, IoaCommon.UchetCeeTii, LimitMeter300 + 1);

                    // Идентификатор СЕ ДОС
                    if (ioa > (int)IoaCommon.UchetCeeDos)
                        return CalculateAddr(ioa, IoaCommon.UchetCeeDos);

                    // зарезервирован
                    if (ioa >= (int)IoaCommon.UchetTiiDosEnd)
                        return 0;

                    // Идентификатор ТИИ по ДОС
                    if (ioa >= (int)IoaCommon.UchetTiiDos)
                        return CalculateAddr(ioa, IoaCommon.UchetTiiDos, LimitMeter300 + 1);

                    return CalculateAddr(ioa, IoaCommon.UchetCeeId1);
                }
                else
                {
                    return 0;
                }
            }

            // The non-DOS space runs from UchetCeeId97 up to but not including UchetCeeId8000.
            // Addresses from ASUTP up to UchetCeeId281 return 0.
            if (ioa < (int)IoaCommon.UchetCeeId97 || ioa >= (int)IoaCommon.UchetCeeId8000)
                return 0;

            if (ioa < (int)IoaCommon.ASUTP)
            {
                if (ioa >= (int)IoaCommon.UchetCeeId177)
                    return CalculateIdCee(ioa, IoaCommon.UchetCeeId177, CountMeter176 + 1);

                if (ioa < (int)IoaCommon.UchetCeeId1)
                    return CalculateIdCee(ioa, IoaCommon.UchetCeeId97, CountMeter96 + 1);

                if (ioa < (int)IoaCommon.UchetTask)
                    return CalculateIdCee(ioa, IoaCommon.UchetCeeId1, 1);
                // Задача

                return 0;
            }

            if (ioa >= (int)IoaCommon.UchetCeeId281 && ioa < (int)IoaCommon.UchetCeeId8000)
                return LimitMeter - (ioa - (int)IoaCommon.UchetCeeId281) / MeterPinnums;

            return 0;
        }

        /// <summary>
        /// Определить, нужно ли использовать ТИИ в диапазоне адресов
        /// </summary>
        /// <param name="ioa">Адрес</param>
        /// <param name="uchetSpace">Формат учетного прибора</param>
        /// <returns>true - использовать</returns>
        public static bool HasRangeTii(int ioa, UchetSpace uchetSpace)
        {
            switch (uchetSpace)
            {
                case UchetSpace.DOS:
                    if (ioa >= (int)IoaCommon.UchetTiiDos && ioa < (int)IoaCommon.UchetTiiDosEnd)
                        return true;

                    if (ioa >= (int)IoaCommon.UchetCeeTii && ioa < (int)IoaCommon.UchetCeeFree)
                        return true;
                    break;
                case UchetSpace.Basic:
                case UchetSpace.CustomStep:
                    if (ioa >= (int)IoaCommon.UchetCeeTii && ioa < (int)IoaCommon.UchetCeeFree)
                        return true;
                    break;
            }

            return false;
        }

        #endregion СЕ

        #region ТИИ
        /// <summary>
        /// Вычислить адрес объекта для СЕ ТИИ 
        /// </summary>
        /// <param name="idCeeTii">ID счетчика ТИИ</param>
        /// <param name="dosFormat">Признак идентификатора СЕ, формат ДОС</param>
        /// <param name="pinnum"> Номер пина</param>
        /// <returns>Значение адреса</returns>
        public static int IoaTiiById(ushort idCeeTii, bool dosFormat, PinnumUchet pinnum)
        {
            // Only the last two decimal digits of the id are used, so 125 becomes 25 and is then
            // rejected for exceeding the limit of 24.
            idCeeTii = (ushort)(idCeeTii % 100);

            if (idCeeTii < 1 || idCeeTii > LimitTsTii || pinnum >= (PinnumUchet)TiiPinnums)
                return 0;

            int startIoa;

            if (dosFormat)
                startIoa = IsUchetDosData(dosFormat, pinnum) ? (int)IoaCommon.UchetTiiDos : (int)IoaCommon.UchetCeeTii;
            else
                startIoa = (int)IoaCommon.UchetCeeTii;

            return startIoa + (idCeeTii - 1) * TiiPinnums + (int)pinnum;
        }

        /// <summary>
        /// Определить id по адресу объекта (СЕ ТИИ)
        /// </summary>
        /// <param name="ioa">Адрес объекта СЕ ТИИ</param>
        /// <param name="dosFormat">Признак идентификатора СЕ, формат ДОС</param>
        /// <returns></returns>
        public static int IdTiiByIoa(int ioa, bool dosFormat)
        {
            if (dosFormat)
            {
                // 36368 Идентификатор в ТИИ СЕ
                if (ioa >= (int)IoaCommon.UchetCeeTii)
                {
                    // Each of the 24 ТИИ ids has 10 pins. An offset of 240 or more falls outside
                    // the table and returns 0.
                    int idTii = (ioa - (int)IoaCommon.UchetCeeTii) / TiiPinnums;

                    if (idTii >= LimitTsTii)
                        return 0;

                    return idTii + 1;
                }
                
                // 32272 Идентификатор ТП ДОС
                if (ioa >= (int)IoaCommon.UchetTiiDos)
                {
                    int idTii = (ioa - (int)IoaCommon.UchetTiiDos) / TiiPinnums;

                    if (idTii >= LimitTsTii)
                        return 0;

                    return idTii + 1;
                }

                return 0;
            }

            // 36368 Идентификатор в ТИИ СЕ
            if (ioa >= (int)IoaCommon.UchetCeeTii)
            {
                int idTii = (ioa - (int)IoaCommon.UchetCeeTii) / TiiPinnums;

                if (idTii >= LimitTsTii)
                    return 0;

                return idTii + 1;
            }

            return 0;
        }

        /// <summary>
        /// определить номер пина из адреса объекта для СЕ ТИИ 
        /// </summary>
        /// <param name="ioa">Адрес объекта СЕ ТИИ</param>
        /// <returns>Номер пина</returns>
        public static int PinnumTiiByIoa(int ioa)
        {
            // The pin is taken as the address modulo 10, after shifting by 8 above UchetCeeTii and
            // by 2 below it.
            if (ioa >= (int)IoaCommon.UchetCeeTii)
                return (ioa - 8) % TiiPinnums;

            return (ioa - 2) % TiiPinnums;
        }

        #endregion ТИИ

        /// <summary>
        /// Определить, полнный формат ДОС-данных или укороченный
        /// </summary>
       
        static bool IsUchetDosData(bool dosFormat, PinnumUchet pinnum)
        {
            if (dosFormat && (pinnum == PinnumUchet.Ers 
                || pinnum == PinnumUchet.Energy 
                || pinnum == PinnumUchet.Rssi))
                return false;

            return true;
        }

        /// <summary>
        /// Получение наименьшего не занятого Id
        /// </summary>
        /// <param name="busyNumbers">Спсиок занятых номеров</param>
        /// <param name="startNumber">Начальный номер диапазона</param>
        /// <param name="endNumber">Конечный номер диапазона</param>
        /// <param name="lastAllocId">Последний присвоенный Id</param>
        /// <returns>Свободный Id</returns>
        static int AllocateFreeNumber(int startNumber, int endNumber, int lastAllocId, IList<int> busyNumbers)
        {
            // The search starts just after the last allocated id so that recently freed ids are
            // not reused at once. It wraps to startNumber and gives up after one full pass.
            int number = (lastAllocId > endNumber) ? startNumber : (lastAllocId + 1);
            //В диапазоне от номера последней записи до диапазона + изииенение каунтера,
            //чтобы в случае удаления ячеек, они попадали в округ попадания.
            for (int index = startNumber; index <= endNumber; index++)
            {
                if (number > endNumber)
                    number = startNumber;

                if (!busyNumbers.Contains(number))
                    return number;

                number++;
            }

            // A return of 0 means every id in the range is busy. Callers treat 0 as "try the next
            // range".
            return 0;// переполнение 
        }

        /// <summary>
        /// DOS step is 10 addresses per id. For example, with range + 25 and startId 301 the result
        /// is 303.
        /// </summary>
        internal static int CalculateAddr(int addr, IoaCommon	range, int startId = 0) => startId + (addr - (int)range) / MeterDosPinnums;
        internal static int CalculateIdCee(int addr, IoaCommon range, int startId) => startId + (addr - (int)range) / MeterPinnums;
    }
}
