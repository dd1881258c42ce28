using System;

namespace Melnoro.IKPBasis.Interfaces
{
    /// <summary>
    /// Возможности интерфейсов в задачи осциллографирования
    /// </summary>
    [Flags]
    public enum PossibilityInterfaceInOscillographyTask
    {
        /// <summary> Нет возможностей</summary>
        None = 0,

        /// <summary> Передача команд записи осциллограмм</summary>
        TransmissionWriteOscCommands = 1 << 0,

        /// <summary> Передача команд записи ОЭП</summary>
        TransmissionWriteRmsCommands = 1 << 1,

        /// <summary> Принятие команд записи осциллограмм</summary>
        ReceivingWriteOscCommands = 1 << 2,

        /// <summary> Принятие команд записи ОЭП</summary>
        ReceivingWriteRmsCommands = 1 << 3,
        NotAssigned = 16,
        WRITE_OSC_CMDReceiving = 32,
        WRITE_OSC_CMDTransmission = 64,
        WRITE_RMS_CMDReceiving = 128,
        WRITE_RMS_CMDTransmission = 256,
    }
}
