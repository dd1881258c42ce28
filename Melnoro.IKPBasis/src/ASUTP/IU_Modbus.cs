/*
 * One Modbus enum mixes two byte-order choices, values 0 and 1, with device and transport variants
 * from 2 upward; it has no Flags attribute, so a setting of this type holds one of them, not a
 * byte order plus a device.
 */
namespace Melnoro.IKPBasis.ASUTP
{
    /// <summary>
    /// Поддержка формата модбас
    /// </summary>
    public enum IU_Modbus
    {
        /// <summary>
        /// Молодший байт вперед (L-H)
        /// </summary>
        L_H_word = 0,

        /// <summary>
        /// Старший байт вперед (H-L)
        /// </summary>
        H_L_word = 1,

        RecloserPBA = 2,

        /// <summary>
        /// Модбас МКЗП
        /// </summary>
        MKZP = 3,

        MKZZP = 4,

        /// <summary>
        /// Модбас ТПМ
        /// </summary>
        OVEN_TPM = 5,

        Address1 = 6,

        /// <summary>
        /// Контроллер БР6000
        /// </summary>
        BR6000 = 7,

        /// <summary>
        /// Siemens SIPROTEC
        /// </summary>
        SIPROTEC = 8,

        /// <summary>
        /// ИДТС
        /// </summary>
        IDTS_HDV3_RTU5 = 9,

        /// <summary>
        /// Многофункциональный Power Meter SATEC PM130 EH/PLUS
        /// </summary>
        SatecPM130 = 10,

        /// <summary>
        /// Контроллер присоединения RC5
        /// </summary>
        RecloserRC5 = 11,

        ModbusASCII = 12,

        URE04 = 13,

        /// <summary>
        /// ModbusTCP is 14 here but 4 in IU_Protocol, so the two enums cannot be converted by
        /// casting.
        /// </summary>
        ModbusTCP = 14
    }
}
