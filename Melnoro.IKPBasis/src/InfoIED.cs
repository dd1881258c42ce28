using Melnoro.IKPBasis.ASUTP;
using Melnoro.IKPBasis.KP;

namespace Melnoro.IKPBasis
{
    /// <summary>
    /// IED settings row; the trailing comments name source columns, and it holds a main and a
    /// reserve channel.
    /// </summary>
    public class InfoIED
    {
        /// <summary>
        /// Признак активности
        /// </summary>
        public bool Active;

        public int ID_IED; // "ied_id"

        public TypeIU DevType;
        public int DevMod;
        public string DevAdr;
        public int ComID; // Порт
        public InfoChannel Channel; // "used_interf"

        public int PoolPeriod; // период опроса

        public int EventPollPeriod; // период опроса событий
        public int IzmPeriod; // период измерений
        public int CorrectTime;
        public int DelayTx;
        public int DelayRx;
        public string NameOPC;
        public string Name;
        public string DevOptions;
        public string DevPass;
        public string Ku;
        public string Ki;
        public string TemplateCsv;
        public string DevFileParam;
        public byte MaskCenters;
        public uint MaskGroup;
        public int DeviceReserve;             // Тип резервирования ИУ (0 – нет, 1 - ЭСМ, 2 – другое ИУ)

        /// <summary>
        /// Тип взаимного резервирования, для основного = 24 (Базового), для резервного = 25 (Второго)
        /// </summary>
        public TypeReserveIED TypeReserve;


        public InfoChannel ReserveChannel; // "reserve_interf"

        public bool FixAddresses;//"fixed_addressing"


        /// <summary>
        /// Выбранный интерфейс для физ. канала
        /// </summary>
        public KP_Interface SelectInterface 
        {
            get
            {
                // Same fallback as the meter: no channel means Service.
                return this.Channel != null ? this.Channel.SelectInterface : KP_Interface.Service;
            }
            set
            {
                // Setting Service on a null channel still creates one, because the equality check
                // alone would return early.
                if (this.SelectInterface == value && this.Channel != null)
                {
                    return;
                }
                this.InitChannel(value);
            }
        }

        /// <summary>
        /// Выбранный интерфейс для физ. канала
        /// </summary>
        public KP_Interface SelectInterfaceReserve 
        {
            get
            {
                // The reserve channel is read apart from the main one; it reports Service when
                // ReserveChannel is null.
                return this.ReserveChannel != null ? this.ReserveChannel.SelectInterface : KP_Interface.Service;
            }
            set
            {
                if (this.SelectInterfaceReserve == value && this.ReserveChannel != null)
                {
                    return;
                }
                // Replaces only ReserveChannel and leaves the main Channel alone.
                this.InitReserveChannel(value);
            }
        }
        public override string ToString()
        {
            // TemplateCsv is printed as is, even when empty, unlike the meter and device versions.
            return string.Format("{0} [{1}]: {2} {3} {4} #А{5}",
                this.TemplateCsv,
                this.ID_IED, this.NameOPC, this.Name, this.DevType, this.DevAdr);
        }

        #region Приватные методы

        /// <summary>Инициализация свойства Channel | NULL => new InfoChannel()</summary>
        /// <param name="_interface">Используемый интерфейс</param>
        /// <returns>Информация о канале</returns>
        InfoChannel InitChannel(KP_Interface _interface)
        {
            this.Channel = new InfoChannel();
            this.Channel.SelectInterface = _interface;
            return this.Channel;
        }
        /// <summary>Инициализация свойства ReserveChannel | NULL => new InfoChannel()</summary>
        /// <param name="_interface">Используемый интерфейс резервного устройства</param>
        /// <returns>Информация о резервном канале</returns>
        InfoChannel InitReserveChannel(KP_Interface _interface)
        {
            this.ReserveChannel = new InfoChannel();
            this.ReserveChannel.SelectInterface = _interface;
            return this.ReserveChannel;
        }

        #endregion
    }
}
