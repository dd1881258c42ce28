using System;
using System.Diagnostics.CodeAnalysis;

namespace Melnoro.IKPBasis.IEC60870
{
    /// <summary>
    /// Values up to FileTransmit run 0..13 implicitly; inserting a member above GlobalPAnswer
    /// shifts every later implicit value and breaks wire compatibility.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    // Причина передачи
    public enum TransferReason
    {
        None = 0,  // Не определена
        Cyclic,  // Циклическое сообщение
        FonScan,  // Фоновый опрос
        Spont,  // Спорадическое событие
        Init,  // Инициализация
        QData,  // Запросное сообщение (ответ на команду General Interrogation )
        Act,  // Активация ( Activation)
        ActCon,  // Подтверждение активации ( Activation confirm )
        DeAct,  // Деактивация ( Deactivation)
        DeActCon,  // Подтверждение деактивации ( Deactivation confirm )
        ActTerm,  // Завершение активации ( Activation termination )
        RemoteCmdRet,
        LocalCmdRet,
        FileTransmit,  // Файл
        /// <summary>
        /// Explicit 20 restarts numbering, so Group1PAnswer..Group16PAnswer are 21..36,
        /// GlobalCountersPAnswer is 37 and Group1..Group4CountersPAnswer are 38..41.
        /// </summary>
        GlobalPAnswer = 20,  // Ответ на команду General Interrogation
        Group1PAnswer,  // Ответ на команду Group_1 Interrogation
        Group2PAnswer,  // Ответ на команду Group_2 Interrogation
        Group3PAnswer,  // Ответ на команду Group_3 Interrogation
        Group4PAnswer,  // Ответ на команду Group_4 Interrogation
        Group5PAnswer,  // Ответ на команду Group_5 Interrogation
        Group6PAnswer,  // Ответ на команду Group_6 Interrogation
        Group7PAnswer,  // Ответ на команду Group_7 Interrogation
        Group8PAnswer,  // Ответ на команду Group_8 Interrogation
        Group9PAnswer,  // Ответ на команду Group_9 Interrogation
        Group10PAnswer,  // Ответ на команду Group_10 Interrogation
        Group11PAnswer,  // Ответ на команду Group_11 Interrogation
        Group12PAnswer,  // Ответ на команду Group_12 Interrogation
        Group13PAnswer,  // Ответ на команду Group_13 Interrogation
        Group14PAnswer,  // Ответ на команду Group_14 Interrogation
        Group15PAnswer,  // Ответ на команду Group_15 Interrogation
        Group16PAnswer,  // Ответ на команду Group_16 Interrogation
        GlobalCountersPAnswer,  // Ответ на команду General Counter Interrogation
        Group1CountersPAnswer,  // Ответ на команду Group_1 Counter С Interrogation
        Group2CountersPAnswer,  // Ответ на команду Group_2 Counter С Interrogation
        Group3CountersPAnswer,  // Ответ на команду Group_3 Counter С Interrogation
        Group4CountersPAnswer,  // Ответ на команду Group_4 Counter С Interrogation
        /// <summary>
        /// Explicit 44 leaves 42 and 43 unassigned; UnknownTransReason..UnknownObjectAdress follow
        /// as 45..47.
        /// </summary>
        UnknownID = 44,  // Неизвестный Идентификатор типа данных (TypeID )
        UnknownTransReason,  // Неизвестная причина передачи
        UnknownASDUAdress,  // Неизвестный адрес общего DUA (DeviceUnitAddress ASDU)
        UnknownObjectAdress,  // Неизвестный адрес объекта (Object Ioa address)
        /// <summary>
        /// Explicit 54 restarts numbering after a gap from 48; Archive..ReadIU are 55..59.
        /// </summary>
        QFon = 54,  // Запрос фонового опроса
        Archive,
        ArchiveRequest,
        CurrentViaQueue,  // Текущее значение, передаваемое через очередь
        ReadIU,  // Чтение измерений ИУ
        InterrogatedByStation = 59,
    }
}
