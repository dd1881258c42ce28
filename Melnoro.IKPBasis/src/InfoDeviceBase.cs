using System;

namespace Melnoro.IKPBasis
{
    /// <summary>
    /// Базовая информация об устройстве
    /// </summary>
    public class InfoDeviceBase
    {
        /// <summary>
        /// Информация об ИУ
        /// </summary>
        public InfoIED Ied;

        /// <summary>
        /// Информация об ЭСМ
        /// </summary>
        public InfoCEE Cee;

        /// <summary>
        /// шаблон опроса IecTemplateName
        /// </summary>
        public string TemplateCsv;

        /// <summary>
        /// шаблон загруженный из сервера ПО
        /// </summary>
        public string LoadedTemplateCsv;

        /// <summary>
        /// шаблон сопоставления данных IecMapTemplateName.Xml
        /// </summary>
        public string TemplateXml;


        /// <summary>
        /// Имя устройства
        /// </summary>
        public string Name
        {
            // Prefers the IED name; falls back to the meter name only when Ied is null or its Name
            // is null. Null when both are missing.
            get { return this.Ied?.Name ?? this.Cee?.Name; }
        }

        /// <summary>
        /// Имя источника в OPC
        /// </summary>
        public string NameOPC
        {
            // Without an IED the meter's TemplateCsv stands in as the OPC source name, so the two
            // sides do not share one field.
            get { return this.Ied?.NameOPC ?? this.Cee?.TemplateCsv; }
        }

        /// <summary>
        /// Сетевой адрес
        /// </summary>
        public string DeviceAddress
        {
            // Ied wins even when both are set; a null DevAdr on the IED falls through to the meter
            // address.
            get { return this.Ied?.DevAdr ?? this.Cee?.DeviceAddress; }
        }

        /// <summary>
        /// Тип ИУ или ЭСМ
        /// </summary>
        public ASUTP.TypeIU DevType
        {
            // Only an IED carries a device type; a meter-only device always reports Unknown.
            get { return this.Ied?.DevType ?? ASUTP.TypeIU.Unknown; }
        }

        /// <summary>
        /// Выбранный интерфейс
        /// </summary>
        public KP.KP_Interface SelectInterface
        {
            // Falls back to Service when neither part is present or both lack a channel.
            get { return this.Ied?.SelectInterface ?? this.Cee?.SelectInterface ?? KP.KP_Interface.Service; }
        }

        public override String ToString()
        {
            // An empty or whitespace TemplateCsv is replaced by the device type, so the line never
            // starts with a bare ": ".
            return (String.IsNullOrWhiteSpace(this.TemplateCsv) ? this.DevType.ToString() : this.TemplateCsv) + ": " +this.Name + " #А" + this.DeviceAddress+ " OPC=" + this.NameOPC;
        }

        public string ToStringDetail()
        {
            // Each part prints "null" on its own, so a half-filled device still yields a full
            // detail line.
            var strIed = this.Ied == null
                ? "null"
                : String.Format("ID_IED={0},TypeIU={1},TemplateCsv={2},ComID={3}",
                    this.Ied.ID_IED, this.Ied.DevType, this.Ied.TemplateCsv, this.Ied.ComID);
            var strCee = this.Cee == null
                ? "null"
                : String.Format("ID_CEE={0},ID_IED={1},TemplateCsv={2},SelectInterface={3}",
                    this.Cee.ID_CEE, this.Cee.ID_IED, this.Cee.TemplateCsv, this.Cee.SelectInterface);
            return String.Format("Name= \"{0}\" IED =\"{1}\", CEE=\"{2}\"", this.Name, strIed, strCee);
        }
    }
}
