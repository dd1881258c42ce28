using System;
using GalaSoft.MvvmLight;
using Melnoro.CfgFiles.Common.CredentialArchive2arc;
using Melnoro.IKPBasis.CEE;
using Melnoro.Strings;

namespace Melnoro.ViewModel.DialogViewModels.DataViewers.CredentialArchive
{
    /// <summary>
    /// Запись профиля.
    /// </summary>
    public class AccountingUnitViewModel
    {
        /// <summary>
        /// Used by the parent view model to decide which profile page a record belongs to.
        /// </summary>
        public EIndicationType IndicationType;
        
        public ETypeTarifs TarifType;

        /// <summary>
        /// Зимний период.
        /// </summary>
        private const string Winter = "Зима";
        /// <summary>
        /// Летний период.
        /// </summary>
        private const string Summer = "Лето";  

        /// <summary>
        /// Недостоверный интервал времени.
        /// </summary>
        private const string NotFull = "Неполный интервал";

        /// <summary>
        /// Суммарный тариф.
        /// </summary>
        private const string TarifSumm = "Суммарный";
        /// <summary>
        /// 1-й тариф.
        /// </summary>
        private const string Tarif1 = "Тариф 1";
        /// <summary>
        /// 2-й тариф.
        /// </summary>
        private const string Tarif2 = "Тариф 2";
        /// <summary>
        /// 3-й тариф.
        /// </summary>
        private const string Tarif3 = "Тариф 3";
        /// <summary>
        /// 4-й тариф.
        /// </summary>
        private const string Tarif4 = "Тариф 4";
        /// <summary>
        /// Резервный тариф.
        /// </summary>
        private const string TarifReserve = "Резерв";
        /// <summary>
        /// Неисправный тариф.
        /// </summary>
        private const string TarifIncorrect = "Повреждение";
        /// <summary>
        /// Отсутствующий тариф.
        /// </summary>
        private const string TarifAbsent = "Отсутствие";

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="record">Запись из архива достоверности.</param>
        public AccountingUnitViewModel(CredentialArchiveRecord record)
        {
            // All fields are copied once from the archive record, and the text values below are
            // derived from these copies.
            Number = record.Index;
            ID_CEE = record.Devnum;
            Timestamp = record.Time;
            Impulses = record.Pokx;
            Consumption = record.Pokv;
            Indication = record.Pokz;
            IndicationType = record.IndicationType;
            // Only incomplete intervals are marked; any other record has an empty state.
            State = record.IsNotFull ? NotFull : string.Empty;
            WinterSeason = record.IsWinter;
            Pinnum = record.Pinnum;
            TarifType = record.TarifType;
        }

        /// <summary>
        /// Идентификатор счётчика ЭЭ.
        /// </summary>
        public int ID_CEE { get; set; }

        /// <summary>
        /// Номер записи в профиле.
        /// </summary>
        public uint Number { get; set; }

        /// <summary>
        /// Номер счетчика.
        /// </summary>
        public ushort Pinnum { get; private set; }

        /// <summary>
        /// Метка времени записи.
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Метка времени записи.
        /// </summary>
        public string TimestampStr => Timestamp.ToString();

        /// <summary>
        /// Признак зимнего времени года
        /// </summary>
        public bool WinterSeason { get; set; }

        /// <summary>
        /// Название сезона, описывающего время года.
        /// </summary>
        public string WinterSeasonStr => WinterSeason ? Winter : Summer;

        /// <summary>
        /// Начальное значение.
        /// </summary>
        public double Indication { get; set; }

        /// <summary>
        /// Название тарифа.
        /// </summary>
        public string TarifStr => GetTarifName(TarifType);

        /// <summary>
        /// Количество импульсов.
        /// </summary>
        public uint Impulses { get; set; }

        /// <summary>
        /// Потребленная энергия в интервале -
        /// Количество израсходованной энергии в секунду
        /// </summary>
        public double Consumption { get; set; }

        /// <summary>
        /// Состояние записи.
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// The Pinnum value is cast to PinnumUchet, so it must be a value of that enum for this to
        /// give a description.
        /// </summary>
        public string TypeEnergy => ((PinnumUchet)Pinnum).GetDescriptionByPinnum();

        /// <summary>
        /// Возвращает название тарифа по его номеру.
        /// </summary>
        /// <param name="tarifType">Номер тарифа.</param>
        private static string GetTarifName(ETypeTarifs tarifType)
        {
            // Any tariff value not listed here is shown as an empty string instead of raising an
            // error.
            switch (tarifType)
            {
                case ETypeTarifs.TarifSum:
                    return TarifSumm;

                case ETypeTarifs.Tarif1:
                    return Tarif1;

                case ETypeTarifs.Tarif2:
                    return Tarif2;

                case ETypeTarifs.Tarif3:
                    return Tarif3;

                case ETypeTarifs.Tarif4:
                    return Tarif4;

                case ETypeTarifs.TarifReserve:
                    return TarifReserve;

                case ETypeTarifs.TarifIncorrect:
                    return TarifIncorrect;

                case ETypeTarifs.TarifAbsent:
                    return TarifAbsent;

                // Returns an empty string for tariff values not covered above.
                default:
                    return string.Empty;
            }
        }
    }
}
