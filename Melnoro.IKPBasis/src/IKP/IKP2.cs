using System;
using Melnoro.IKPBasis.ICommand;

namespace Melnoro.IKPBasis.IKP
{
    /// <summary>
    /// Взаимодействие с одним конкретным КП - интерфейс для одного КП
    /// Класс по сути является абстракцией: он скрывает физический протокол передачи данных (Ethernet\DCOM) между клиентом и сервером и
    /// непосредственно КП. Используется для упрощения взаимодействия КП - с одной стороны, и прикладным ПО, использующим  эту DLL - с другой
    /// Связить реально разнообразные КП, осуществляющих сбор данных с разным набором серверов - задача сложная, а  потому нуждающаяся в едином интерфейсе. Таким интерфейсом и является IKP.
    /// Примером использования интерфейса использования IKP является испльзование его в качестве абстракций, с которыми работает диспетчер.
    /// </summary>
    public interface IKP2
    {
        /// <summary>
        /// Идентификатор открывшего ключ окна.
        /// </summary>
        int OPCID { get; }

        /// <summary>
        /// Handle КП.
        /// </summary>
        int Handle { get; }

        /// <summary>
        /// Состояние КП.
        /// </summary>
        KPState KpState { get; }

        /// <summary>
        /// Текст состояния.
        /// </summary>
        string StateText { get; }

        /// <summary>
        /// Процент выполнения команды, с которой работает КП.
        /// </summary>
        double SummaryProgress { get; }

        /// <summary>
        /// Канал связи с КП - CAN1\CAN2\RS_USB\RS_OpticalPort\RS_SIM\ETHERNET.
        /// </summary>
        int ChannelID { get; }


        /// <summary>
        /// Нет  файла Stat_last
        /// </summary>
        bool IsFileAbsent { get; }

        /// <summary>
        /// Закрытие ключа.
        /// </summary>
        void Close();

        /// <summary>
        /// Закрытие ключа с возможностью отмены асинхронной команды.
        /// </summary>
        void Close(bool cancel_command);

        /// <summary>
        /// Отправить команду на КП.
        /// </summary>
        /// <param name="command_data">Текст команды.</param>
        /// <param name="read_result">Запрашивать результат после выпонления команды.</param>        
        /// <param name="command">Комманда.</param>        
        /// <returns>Результат добавления команды в очередь команд.</returns>
        bool ExecuteCommand(string command_data, bool read_result, out ICommand.ICommand command);

        /// <summary>
        /// Перезагрузка контроллера.
        /// </summary>
        /// <param name="forced"> Безусловная перезагрузка.</param>        
        /// <param name="command">Комманда.</param>        
        /// <returns>Результат добавления перезагрузки в очередь команд.</returns>
        bool Restart(bool forced, out ICommand.ICommand command);

        /// <summary>
        /// Чтение файла с controller.
        /// </summary>
        /// <param name="file_name">Имя файла.</param>        
        /// <param name="command">Комманда.</param>
        /// <returns></returns>
        bool ReadFile(string file_name, out ICommand.ICommand command);

        /// <summary>
        /// Чтение файла с controller.
        /// </summary>
        /// <param name="file_number">Номер файла.</param>        
        /// <param name="command">Комманда.</param>
        /// <returns></returns>
        bool ReadFile(int file_number, out ICommand.ICommand command);


        /// <summary>
        /// Запись файла в controller.
        /// </summary>
        /// <param name="file_name">Имя файла.</param>
        /// <param name="data">Данные.</param>
        /// <param name="command">Комманда.</param>
        /// <returns></returns>
        bool WriteFile(string file_name, byte[] data, out ICommand.ICommand command);

        /// <summary>
        /// Запись файла в controller.
        /// </summary>
        /// <param name="file_number">Номер файла.</param>
        /// <param name="data">Данные.</param>
        /// <param name="command">Комманда.</param>
        /// <returns></returns>
        bool WriteFile(int file_number, byte[] data, out ICommand.ICommand command);


        /// <summary>
        /// Чтение значения(не результата команды) объекта дерева.
        /// </summary>
        /// <param name="valuePath">Полный путь или идентификатор объекта Melnoro.</param>        
        /// <param name="command">Комманда.</param>        
        /// <returns></returns>
        bool ReadValue(string valuePath, out ICommand.ICommand command);

        /// <summary>
        /// Событие изменения состояния КП.
        /// </summary>
        event EventHandler<StateChangeArgs> OnStateChange;

        /// <summary>
        /// Событие закрытия ключа.
        /// </summary>
        event EventHandler<OnCloseArgs> OnCloseEvent;
    }
}
