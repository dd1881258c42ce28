namespace Melnoro.Model.KP.Task.Electricity
{
    using System;
    using System.Collections;

    using Grid.Logic;
    using Melnoro.Common.Maths;
    using Melnoro.IKPBasis;
    using Melnoro.IKPBasis.CEE;
    using Melnoro.Model.KP.Objects.Properties;
    using CEE = Melnoro.IKPBasis.CEE;

    /// <summary>
    /// Модель свойств объектов типа "Прибор учета электроэнергии"
    /// </summary>
    public class Electricity
    {
        /// <summary>
        /// Размер в байтах объекта класса <see cref="ChannelMask"/>
        /// </summary>
        private const int _channel_size = 8;

        /// <summary>
        /// Размер в байтах переменной <see cref="_energy_supported"/>
        /// </summary>
        private const int _energy_size = 4;

        /// <summary>
        /// Маска по умолчанию для тарифов
        /// </summary>
        private const int _defaultMaskTarif = 1;

        private const int _defaultMaskEnergy = 0;

        private readonly MeterProperties _properties;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="Electricity"/>
        /// </summary>
        /// <param name="properties">Модель свойств</param>
        internal Electricity(MeterProperties properties)
        {
            // Every property reads and writes through this shared object. This class keeps no
            // state of its own.
            _properties = properties;
        }

        #region Properties

        /// <summary>
        /// Gets or sets ID_CEEParameter
        /// </summary>
        public int ID_CEE
        {
            get
            {
                return _properties.ID_CEEParameter.Get(0);
            }

            set
            {
                _properties.ID_CEEParameter.Set(value);
            }
        }

        /// <summary>
        /// Gets TypeCEE
        /// </summary>
        public TypeCEE TypeCEE
        {
            get
            {
                // The type stored on the object comes first. The CSV template is only used when
                // the stored type is Unknown.
                TypeCEE type = _properties.ObjectCEE.GetPropStatic(Grid.PropertyType.TypeCEE, TypeCEE.Unknown);
                if (type == TypeCEE.Unknown)
                {
                    type = _properties.TemplateCsvParameter.Get(string.Empty).TypeCeeByTemplateCsv();
                }

                return type;
            }
        }

        /// <summary>
        /// Gets SubType
        /// </summary>
        public int SubType
        {
            get
            {
                // Any negative stored subtype is treated as unset, and the subtype then comes from
                // the CSV template.
                int type = _properties.ObjectCEE.GetPropStatic(Grid.PropertyType.SubType, -1);
                if (type <= -1)
                {
                    type = _properties.TemplateCsvParameter.Get(string.Empty).SubTypeCeeByTemplateCsv();
                }

                return type;
            }
        }

        /// <summary>
        /// Gets or sets TemplateCsvParameter
        /// </summary>
        public string TemplateCsv
        {
            get
            {
                return _properties.TemplateCsvParameter.Get(string.Empty);
            }

            set
            {
                _properties.TemplateCsvParameter.Set(value);
            }
        }

        /// <summary>
        /// Gets or sets интервал опроса по 4-х часовому графику
        /// </summary>
        public int PeriodAux
        {
            get
            {
                return _properties.PeriodAuxParameter.Get(0);
            }

            set
            {
                _properties.PeriodAuxParameter.Set(value);
            }
        }

        /// <summary>
        /// Gets or sets PeriodProfileTU
        /// </summary>
        public int PeriodProfileTU
        {
            get
            {
                // If nothing is stored, the period defaults to 5.
                return _properties.PeriodProfileTUParameter.Get(5);
            }

            set
            {
                _properties.PeriodProfileTUParameter.Set(value);
            }
        }

        /// <summary>
        /// Gets or sets ModeKoeff
        /// </summary>
        public CEE_Coef ModeKoeff
        {
            get
            {
                // If nothing is stored, the mode defaults to CEE_Coef.Amount.
                return _properties.ModeKoeffParameter.Get(CEE_Coef.Amount);
            }

            set
            {
                _properties.ModeKoeffParameter.Set(value);
            }
        }

        /// <summary>
        /// Gets or sets LogQueryParameter (Не используется)
        /// </summary>
        public bool LogQuery
        {
            get
            {
                return _properties.LogQueryParameter.Get(false);
            }

            set
            {
                _properties.LogQueryParameter.Set(value);
            }
        }

        /// <summary>
        /// Gets or sets LogLevelAccountingParameter (Не используется)
        /// </summary>
        public int LogLevelAccounting
        {
            get
            {
                return _properties.LogLevelAccountingParameter.Get(0);
            }

            set
            {
                _properties.LogLevelAccountingParameter.Set(value);
            }
        }

        /// <summary>
        /// Gets or sets DeliveryPowerProfile1Parameter
        /// </summary>
        public CEE_Delivery DeliveryPowerProfile1
        {
            get
            {
                return _properties.DeliveryPowerProfile1Parameter.Get(CEE_Delivery.None);
            }

            set
            {
                _properties.DeliveryPowerProfile1Parameter.Set(value);
            }
        }

        /// <summary>
        /// Gets or sets DeliveryPowerProfile2Parameter
        /// </summary>
        public CEE_Delivery DeliveryPowerProfile2
        {
            get
            {
                return _properties.DeliveryPowerProfile2Parameter.Get(CEE_Delivery.None);
            }

            set
            {
                _properties.DeliveryPowerProfile2Parameter.Set(value);
            }
        }

        /// <summary>
        /// Gets or sets DeliveryDayProfileParameter
        /// </summary>
        public CEE_Delivery DeliveryDayProfile
        {
            get
            {
                return _properties.DeliveryDayProfileParameter.Get(CEE_Delivery.None);
            }

            set
            {
                _properties.DeliveryDayProfileParameter.Set(value);
            }
        }

        /// <summary>
        /// Gets or sets DeliveryMonthProfileParameter
        /// </summary>
        public CEE_Delivery DeliveryMonthProfile
        {
            get
            {
                return _properties.DeliveryMonthProfileParameter.Get(CEE_Delivery.None);
            }

            set
            {
                _properties.DeliveryMonthProfileParameter.Set(value);
            }
        }

        /// <summary>
        /// Gets or sets DeliveryYearProfileParameter
        /// </summary>
        public CEE_Delivery DeliveryYearProfile
        {
            get
            {
                return _properties.DeliveryYearProfileParameter.Get(CEE_Delivery.None);
            }

            set
            {
                _properties.DeliveryYearProfileParameter.Set(value);
            }
        }

        /// <summary>
        /// Gets or sets Profile2WriteArhivParameter
        /// </summary>
        public bool Profile2WriteArhiv
        {
            get
            {
                return _properties.Profile2WriteArhivParameter.Get(false);
            }

            set
            {
                _properties.Profile2WriteArhivParameter.Set(value);
            }
        }

        /// <summary>
        /// Get or set Tarif1Parameter
        /// </summary>
        public bool Tarif1
        {
            get
            {
                return _properties.Tarif1Parameter.Get(false);
            }

            set
            {
                _properties.Tarif1Parameter.Set(value);
            }
        }

        /// <summary>
        /// Get or set Tarif2Parameter
        /// </summary>
        public bool Tarif2
        {
            get
            {
                return _properties.Tarif2Parameter.Get(false);
            }

            set
            {
                _properties.Tarif2Parameter.Set(value);
            }
        }

        /// <summary>
        /// Get or set Tarif3Parameter
        /// </summary>
        public bool Tarif3
        {
            get
            {
                return _properties.Tarif3Parameter.Get(false);
            }

            set
            {
                _properties.Tarif3Parameter.Set(value);
            }
        }

        /// <summary>
        /// Get or set Tarif4Parameter
        /// </summary>
        public bool Tarif4
        {
            get
            {
                return _properties.Tarif4Parameter.Get(false);
            }

            set
            {
                _properties.Tarif4Parameter.Set(value);
            }
        }

        /// <summary>
        /// метод для получения маски тарифов
        /// </summary>
        /// <returns>Возвращает маску тарифов</returns>
        public int GetMaskTarifs()
        {
            // Bit 0 is always set, because the default is 1 and the tariffs only write bits 1 to
            // 4. With only Tarif1 and Tarif3 on, the mask is 0b01011, which is 11.
            int mask = _defaultMaskTarif;
            BitOperations.UpdateMaskByValue(ref mask, 1, this.Tarif1);
            BitOperations.UpdateMaskByValue(ref mask, 2, this.Tarif2);
            BitOperations.UpdateMaskByValue(ref mask, 3, this.Tarif3);
            BitOperations.UpdateMaskByValue(ref mask, 4, this.Tarif4);
            return mask;
        }

        /// <summary>
        /// метод для получения ВКЛ/ВЫКЛ профиля мощности
        /// </summary>
        /// <returns>Возвращает маску ВКЛ/ВЫКЛ профиля мощности</returns>
        public int GetMaskEnergy()
        {
            // The energy flags use bits 0 to 3, starting from 0. Each flag defaults to true, so an
            // unset object gives 0b1111, which is 15.
            int mask = _defaultMaskEnergy;
            BitOperations.UpdateMaskByValue(ref mask, 0, this.Energy1);
            BitOperations.UpdateMaskByValue(ref mask, 1, this.Energy2);
            BitOperations.UpdateMaskByValue(ref mask, 2, this.Energy3);
            BitOperations.UpdateMaskByValue(ref mask, 3, this.Energy4);
            return mask;
        }


        /// <summary>
        /// Get or set Energy1Parameter
        /// </summary>
        public bool Energy1
        {
            get
            {
                return _properties.Energy1Parameter.Get(true);
            }

            set
            {
                _properties.Energy1Parameter.Set(value);
            }
        }

        /// <summary>
        /// Get or set Energy2Parameter
        /// </summary>
        public bool Energy2
        {
            get
            {
                return _properties.Energy2Parameter.Get(true);
            }

            set
            {
                _properties.Energy2Parameter.Set(value);
            }
        }

        /// <summary>
        /// Get or set Energy3Parameter
        /// </summary>
        public bool Energy3
        {
            get
            {
                return _properties.Energy3Parameter.Get(true);
            }

            set
            {
                _properties.Energy3Parameter.Set(value);
            }
        }

        /// <summary>
        /// Get or set Energy4Parameter
        /// </summary>
        public bool Energy4
        {
            get
            {
                return _properties.Energy4Parameter.Get(true);
            }

            set
            {
                _properties.Energy4Parameter.Set(value);
            }
        }

        /// <summary>
        /// Gets or sets 0-e бита маски поддерживаемых коэф. для ПУ ТС
        /// </summary>
        public bool EnergySupported1
        {
            get
            {
                return GetEnergySupported(0);
            }

            set
            {
                SetEnergySupported(value, 0);
            }
        }

        /// <summary>
        /// Gets or sets  1-е бита маски поддерживаемых коэф. для ПУ ТС
        /// </summary>
        public bool EnergySupported2
        {
            get
            {
                return GetEnergySupported(1);
            }

            set
            {
                SetEnergySupported(value, 1);
            }
        }

        /// <summary>
        /// Gets or sets 2-е бита маски поддерживаемых коэф. для ПУ ТС
        /// </summary>
        public bool EnergySupported3
        {
            get
            {
                return GetEnergySupported(2);
            }

            set
            {
                SetEnergySupported(value, 2);
            }
        }

        /// <summary>
        /// Gets or sets 3-е бита  маски поддерживаемых коэф. для ПУ ТС
        /// </summary>
        public bool EnergySupported4
        {
            get
            {
                return GetEnergySupported(3);
            }

            set
            {
                SetEnergySupported(value, 3);
            }
        }

        /// <summary>
        /// Gets MaskChannelParameter
        /// </summary>
        public int MaskChannel
        {
            // This is read-only here. It changes only through the ToChannelN setters.
            get
            {
                return _properties.MaskChannelParameter.Get(0);
            }
        }

        /// <summary>
        /// Gets or sets 0-е бита маски коналов отправки
        /// </summary>
        public bool ToChannel1
        {
            get
            {
                return GetChannel(0);
            }

            set
            {
                SetChannel(value, 0);
            }
        }

        /// <summary>
        /// Gets or sets 1-е бита маски коналов отправки
        /// </summary>
        public bool ToChannel2
        {
            get
            {
                return GetChannel(1);
            }

            set
            {
                SetChannel(value, 1);
            }
        }

        /// <summary>
        /// Gets or sets 2-е бита маски коналов отправки
        /// </summary>
        public bool ToChannel3
        {
            get
            {
                return GetChannel(2);
            }

            set
            {
                SetChannel(value, 2);
            }
        }

        /// <summary>
        /// Gets or sets 3-е бита маски коналов отправки
        /// </summary>
        public bool ToChannel4
        {
            get
            {
                return GetChannel(3);
            }

            set
            {
                SetChannel(value, 3);
            }
        }

        /// <summary>
        /// Gets or sets 4-е бита маски коналов отправки
        /// </summary>
        public bool ToChannel5
        {
            get
            {
                return GetChannel(4);
            }

            set
            {
                SetChannel(value, 4);
            }
        }

        /// <summary>
        /// Gets or sets 5-е бита маски коналов отправки
        /// </summary>
        public bool ToChannel6
        {
            get
            {
                return GetChannel(5);
            }

            set
            {
                SetChannel(value, 5);
            }
        }

        /// <summary>
        /// Gets or sets 6-е бита маски коналов отправки
        /// </summary>
        public bool ToChannel7
        {
            get
            {
                return GetChannel(6);
            }

            set
            {
                SetChannel(value, 6);
            }
        }

        /// <summary>
        /// Gets or sets 7-е бита маски коналов отправки
        /// </summary>
        public bool ToChannel8
        {
            get
            {
                return GetChannel(7);
            }

            set
            {
                SetChannel(value, 7);
            }
        }

        /// <summary>
        /// Gets or sets FixedImpliedParameter (Не используется)
        /// </summary>
        public int FixedImplied
        {
            get
            {
                return _properties.FixedImpliedParameter.Get(0);
            }

            set
            {
                _properties.FixedImpliedParameter.Set(value);
            }
        }

        /// <summary>
        /// Gets or sets ModePasswordParameter
        /// </summary>
        public CEE_Access ModePassword
        {
            get
            {
                // If nothing is stored, access defaults to password mode.
                return _properties.ModePasswordParameter.Get(CEE_Access.Password);
            }

            set
            {
                _properties.ModePasswordParameter.Set(value);
            }
        }

        #endregion

        /// <summary>
        /// Метод для преобразования числового представления кода приложения (версии ПО) в отображаемый
        /// </summary>
        /// <param name="version">Код приложения (версия ПО)</param>
        /// <returns>Отображаемое представление версии ПО</returns>
        public string SetVersionPO(uint version)
        {
            string stringVersion = string.Empty;

            // These are the four bytes of the code, from lowest to highest. Each case below picks
            // its own subset and format.
            byte lowByte = (byte)(version & 0xff);
            byte lowWord = (byte)((version >> 8) & 0xff);
            byte hiWord = (byte)((version >> 16) & 0xff);
            byte lastByte = (byte)((version >> 24) & 0xff);

            // TypeCEE is read once. Its getter may fall back to parsing the CSV template.
            TypeCEE typeCEE = this.TypeCEE;
            switch (typeCEE)
            {
                // Version 0x00010203 gives hiWord 1, lowWord 0x02 and lowByte 0x03, so it shows as
                // "1.02.03". The parts are in hex, and the top byte is not shown.
                case TypeCEE.TypeA1ALBaseOptix:
                case TypeCEE.TypeA1RLN:
                    // версия х.yy.zz - 4 байта
                    stringVersion = string.Format("{0:X}.{1:X2}.{2:X2}", hiWord, lowWord, lowByte);
                    break;
                // Only the two low bytes are used. 0x0000_0A05 shows as "A.05", in hex.
                case TypeCEE.CE102M:
                case TypeCEE.CE102:
                case TypeCEE.TypeA1ALEffectOptix:
                    // версия x.yy - 2 байта
                    stringVersion = string.Format("{0:X}.{1:X2}", lowWord, lowByte);
                    break;
                // The same three bytes as the first group, but in decimal with no padding.
                // 0x00010203 shows as "1.2.3".
                case TypeCEE.TypeA14ALIN:
                case TypeCEE.TypeA1RLM:
                case TypeCEE.TypeIEK:
                case TypeCEE.TypeA1Optix:
                case TypeCEE.TypeSE102:
                    // версия x.y.z- 4 байта
                    stringVersion = string.Format("{0}.{1}.{2}", hiWord, lowWord, lowByte);
                    break;
                // The two high bytes form one number, high byte first, and its last decimal digit
                // becomes the minor part. lastByte 0 and hiWord 123 give 123, which shows as
                // "12.3".
                case TypeCEE.TypeCE301:
                case TypeCEE.TypeCE302:
                case TypeCEE.CE303:
                    // версия x.yy
                    int iver = lastByte * 256 + hiWord;
                    stringVersion = string.Format("{0}.{1}", iver / 10, iver % 10);
                    break;
                // The two low bytes are shown in decimal without padding. 0x0000_0A05 shows as
                // "10.5".
                case TypeCEE.TypeCE301_BY:
                case TypeCEE.TypeCE102M_R5:
                case TypeCEE.TypeCE201_R5:
                case TypeCEE.TypeCE208:
                case TypeCEE.TypeCE208_R6:
                case TypeCEE.TypeCE208_R7:
                case TypeCEE.TypeCE307:
                case TypeCEE.TypeCE308:
                    // версия  x.yy
                    stringVersion = string.Format("{0}.{1}", lowWord, lowByte);
                    break;
                // Any other meter type shows the whole code in hex, for example 0x1A2B as "1A2B".
                default:
                    stringVersion = version.ToString("X");
                    break;
            }

            // The shown string is also stored in the version parameter, so this call changes the
            // model as well as returning a value.
            this._properties.VersionPOParameter.Set(stringVersion);
            return stringVersion;
        }

        /// <summary>
        /// Метод для установки 0-го 1-и 2-го 3-го битов
        /// метка поддерживаемых профилей(инт) для ПУ ТС
        /// </summary>
        /// <param name="val">Значение</param>
        /// <param name="channel">Номер  бита</param>
        private void SetEnergySupported(bool val, int channel)
        {
            // The current mask is expanded to 32 bits, one bit is changed, and the result is
            // packed back into an int. The other bits keep their values.
            System.Collections.BitArray bArray = new System.Collections.BitArray(BitConverter.GetBytes(_properties.EnergySupportedParameter.Get(ushort.MinValue)));
            bArray[channel] = val;
            // BitArray.CopyTo needs a target large enough for 32 bits, and 4 bytes is exactly
            // that.
            byte[] array = new byte[_energy_size];
            bArray.CopyTo(array, 0);
            _properties.EnergySupportedParameter.Set(BitConverter.ToInt32(array, 0));
        }

        /// <summary>
        /// Метод для чтения 0-го 1-и 2-го 3-го битов
        /// метка поддерживаемых профилей(инт) для ПУ ТС
        /// </summary>
        /// <param name="channel">Номер  бита</param>
        /// <returns>значение бита</returns>
        private bool GetEnergySupported(int channel)
        {
            // A stored mask of 0 is read as "every bit supported", so every EnergySupported getter
            // returns true. Clearing the last set bit therefore makes all four read as true again.
            int store = _properties.EnergySupportedParameter.Get(0);
            if (store == 0)
            {
                return true;
            }

            // The int is read as 32 bits, with bit 0 as the lowest bit. Only indices 0 to 3 are
            // used by the properties.
            System.Collections.BitArray bArray = new System.Collections.BitArray(new[] { store });

            return bArray[channel];
        }

        /// <summary>
        /// Метод для установки бита маски каналов (to)
        /// </summary>
        /// <param name="val">Значение</param>
        /// <param name="channel">Номер бита</param>
        private void SetChannel(bool val, int channel)
        {
            // The mask is read, one bit is changed and the result is written back. Bits not named
            // by channel stay unchanged.
            System.Collections.BitArray bArray = new System.Collections.BitArray(BitConverter.GetBytes(_properties.MaskChannelParameter.Get(ushort.MinValue)));
            bArray[channel] = val;
            // The bits are copied into this buffer, and ToInt32 then reads only its first four
            // bytes.
            byte[] array = new byte[_channel_size];
            bArray.CopyTo(array, 0);
            _properties.MaskChannelParameter.Set(BitConverter.ToInt32(array, 0));
        }

        /// <summary>
        /// Метод для чтения бита маски каналов (to)
        /// </summary>
        /// <param name="channel">Номер бита</param>
        /// <returns>значение бита</returns>
        private bool GetChannel(int channel)
        {
            // Only bits 0 to 7 are exposed as channels. Any other index reads as false and does
            // not touch the stored mask.
            if ((channel < 0) || (channel >= _channel_size))
            {
                return false;
            }

            // An unset mask reads as 0, so every channel reads as off. The energy mask treats 0
            // differently.
            int store = _properties.MaskChannelParameter.Get(0);
            System.Collections.BitArray bArray = new System.Collections.BitArray(new[] { store });
            
            return bArray[channel];
        }
    }
}
