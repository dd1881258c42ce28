using System;
using Melnoro.IKPBasis.CEE;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.Oscillograms;

namespace Melnoro.IKPBasis
{
    /// <summary>
    /// Meter settings row; the trailing comments on fields name the source columns they are filled
    /// from.
    /// </summary>
    public class InfoCEE
    {
        /// <summary>
        /// Признак активности
        /// </summary>
        public bool Activity;
        /// <summary>
        ///     "cee_family"
        /// </summary>
        public string SerialNumber;
        /// <summary>
        /// An int here, while InfoIED keeps the same column as a bool.
        /// </summary>
        public int FixedImplied; // "fixed_addressing"

        public int ID_CEE; // "cee_id",30
        public int ID_IED; // "ied_id",30

        public TypeCEE TypeCEE; // "mark_code",30  код марки счетчика
        public int SubTypeCEE; // "CeeType"
        public string Name; // "cee_name"
        public string Description; // "cee_descr"
        public string TemplateCsv; // "TemplateCsv"
        public string DeviceAddress; // DevAdr
        public int AddressSize;
        public int PeriodAUX;
        public int MaskAUX;
        /// <summary>
        ///     пароль для счётчика
        /// </summary>
        public string Password;
        /// <summary>
        ///     уровень пароля для счётчика
        /// </summary>
        public int ModePassword;
        /// <summary>
        ///     если пароль как hex
        /// </summary>
        public bool AsHexPassword;
        /// <summary>
        ///     общая энергия A+
        /// </summary>
        public bool Energy1;
        /// <summary>
        ///     общая энергия A-
        /// </summary>
        public bool Energy2;
        /// <summary>
        ///     общая энергия R+
        /// </summary>
        public bool Energy3;
        /// <summary>
        ///     общая энергия R-
        /// </summary>
        public bool Energy4;
        /// <summary>
        ///     поддерживаемая энергия A+
        /// </summary>
        public bool EnergySupported1;
        /// <summary>
        ///     поддерживаемая энергия A-
        /// </summary>
        public bool EnergySupported2;
        /// <summary>
        ///     поддерживаемая энергия R+
        /// </summary>
        public bool EnergySupported3;
        /// <summary>
        ///     поддерживаемая энергия R-
        /// </summary>
        public bool EnergySupported4;
        /// <summary>
        ///     тарифная энергия A+
        /// </summary>
        public bool Tarif1;
        /// <summary>
        ///     тарифная энергия A-
        /// </summary>
        public bool Tarif2;
        /// <summary>
        ///     тарифная энергия R+
        /// </summary>
        public bool Tarif3;
        /// <summary>
        ///     тарифная энергия R-
        /// </summary>
        public bool Tarif4;
        /// <summary>
        ///     профиль A+
        /// </summary>
        public bool PowerProfile1;
        /// <summary>
        ///     профиль A-
        /// </summary>
        public bool PowerProfile2;
        /// <summary>
        ///     нужны данные потребления за день
        /// </summary>
        public bool ConsumptionPerDay;
        /// <summary>
        ///     нужны данные потребления за месяц
        /// </summary>
        public bool ConsumptionPerMonth;
        /// <summary>
        ///     Использование коэф-в из счётчика или в ПО
        /// </summary>
        public CEE_Coef ModeCoefficients;
        /// <summary>
        ///     если используются коэф-ты в ПО
        /// </summary>
        public double KI_CFG;
        /// <summary>
        ///     если используются коэф-ты в ПО
        /// </summary>
        public double KU_CFG;
        /// <summary>
        ///     корректировать время на ПК
        /// </summary>
        public bool CorrectHour;
        /// <summary>
        ///     обменивать профиля 1,2
        /// </summary>
        public bool ExchangeProfile1And2;
        /// <summary>
        ///     Искать изменяемые профили в БД для ТУ
        /// </summary>
        public bool SearchDBforTU;
        /// <summary>
        ///     Период возможного изменения (отключения) профиля ч=20 для ТУ т.е. <br />
        ///     0-никогда не отключается <br />
        ///     +19 все кроме энергии тек.мес<br />
        /// </summary>
        public int PeriodProfileTU;
        /// <summary>
        ///     Запись протокола в бинарном формате
        /// </summary>
        public bool BinaryLog;

        /// <summary>
        /// Уровень отладочной информации при работе по МЭК-60870-5-104 <see cref="LogIEC60870Level"/>
        /// </summary>
        public int LogLevel;


        /// <summary>
        ///     Используемый интерфейс
        /// </summary>
        public InfoChannel Channel;

        /// <summary>
        /// Выбранный интерфейс для физ. канала
        /// </summary>
        public KP_Interface SelectInterface
        {
            get
            {
                // With no channel the getter reports Service instead of null, so callers never see
                // a missing interface.
                return this.Channel != null ? this.Channel.SelectInterface : KP_Interface.Service;
            }
            set
            {
                // The Channel null check is needed because the getter reports Service with no
                // channel; without it, setting Service would leave Channel null.
                if (this.SelectInterface == value && this.Channel != null)
                {
                    return;
                }
                // Any real change replaces the whole channel, dropping every other setting the old
                // InfoChannel held.
                this.InitChannel(value);
            }
        }



        /// <summary>
        /// Comparison ignores case through ToUpper; a null TemplateCsv on either side throws.
        /// </summary>
        public bool IsTemplateIu(string templateCsv)
        {
            return this.TemplateCsv.ToUpper() == templateCsv.ToUpper();
        }

        
        /// <summary>
        /// Always builds a fresh channel and never reuses the current one.
        /// </summary>
        InfoChannel InitChannel(KP_Interface _interface)
        {
            this.Channel = new InfoChannel();
            this.Channel.SelectInterface = _interface;
            return this.Channel;
        }

        public override String ToString()
        {
            // Example: TemplateCsv "X", ID 5, name "M1", address "12" gives "X [5]: M1 #А12".
            return String.Format("{0} [{1}]: {2} #А{3}",
                String.IsNullOrWhiteSpace(this.TemplateCsv) ? this.TypeCEE.ToString() : this.TemplateCsv,
                this.ID_CEE, this.Name, this.DeviceAddress);
        }
    }
}
