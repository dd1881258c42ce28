using System.Linq;
using System.Text;
using Melnoro.Channel.Direct.IEC.Consts;
using OPCBase;
using System;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;

namespace Melnoro.Channel.Direct.IEC
{
    public interface IIEC
    {
        /// <summary>
        /// Открытие 104 соединения с устройствами из списка, вернёт порт подключения, если ни к одному из устройств не смогли подключиться вернет -1.
        /// </summary>
        /// <param name="host">хост</param>
        /// <param name="ports">список портов</param>
        /// <param name="addressIEC">сетевой адрес</param>
        /// <param name="cancel">событие на отмену</param>
        /// <returns>порт подключения</returns>
        int TryOpen(string host, IEnumerable<int> ports, short addressIEC, AutoResetEvent cancel, int millisecondsTimeout);

        /// <summary>
        /// Асинхронное открытие 104 соединения с устройствами из списка.
        /// При удачном подключении вернет порт подключения, при неудачном вернет -1.
        /// </summary>
        /// <param name="host">хост</param>
        /// <param name="ports">список портов</param>
        /// <param name="addressIEC">сетевой адрес</param>
        /// <param name="callback">метод, который будет вызван в случае удачного или неудачного открытия порта</param>
        void TryOpenAsync(string host, IEnumerable<int> ports, short addressIEC, Action<OperationStateChangedArgs> callback);



        /// <summary>
        /// Отключение 104 соединения.
        /// </summary>
        void CloseChannel();

        /// <summary>
        /// Дискконект канала
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Выполняет отправку файла на устройство.
        /// Возвращает true при удачной отправке, false в случае неудачи.
        /// </summary>
        /// <param name="fileNumber">номер файла для записи на устройство</param>
        /// <param name="fileContent">содержимое файла</param>
        /// <param name="cancel">событие на отмену</param>
        /// <param name="millisecondsTimeoutWaitResult">время ожидания результата выполнения операции</param>
        /// <returns>успех операции</returns>
        bool SendFile(int fileNumber, byte[] fileContent, AutoResetEvent cancel, int millisecondsTimeoutWaitResult);

        /// <summary>
        /// Асинхронное выполнение отправки файла на устройство.
        /// </summary>
        /// <param name="operationId">идентификатор операции, нужен для отмены операции</param>
        /// <param name="fileNumber">номер файла для записи на устройство</param>
        /// <param name="fileContent">содержимое файла</param>
        /// <param name="callback">метод, который будет вызван по завершению операции</param>
        void SendFileAsync(int operationId, int fileNumber, byte[] fileContent, Action<OperationStateChangedArgs> callback);

        /// <summary>
        /// Выполняет получение файла с устройства.
        /// Возвращает содержимое файла, или пустой массив в случае неудачи.
        /// </summary>
        /// <param name="fileNumber">номер файла, который необходимо получить с устройства</param>
        /// <param name="cancel">событие на отмену</param>
        /// <param name="millisecondsTimeoutWaitResult">время ожидания результата выполнения операции</param>
        /// <returns>содержимое файла</returns>
        byte[] ReceiveFile(int fileNumber, AutoResetEvent cancel, int millisecondsTimeoutWaitResult);

        /// <summary>
        /// Асинхронное выполнение получения файла с устройства.
        /// </summary>
        /// <param name="operationId">идентификатор операции, нужен для отмены операции</param>
        /// <param name="fileNumber">номер файла, который необходимо получить с устройства</param>
        /// <param name="callback">метод, который будет вызван по завершению операции</param>
        void ReceiveFileAsync(int operationId, int fileNumber, Action<OperationStateChangedArgs> callback);



        /// <summary>
        /// Выполняет отправку системной комадны и получения результата ее выполнения - блокирующая операция.
        /// </summary>
        /// <param name="command">системная комадна</param>
        /// <param name="waitResultTimeout">время ожидания результата выполнения операции</param>
        /// <returns>результат выполнения системной комадны</returns>
        string ExecuteSystemCommand(string command, int waitResultTimeout);

        /// <summary>
        /// Выполняет отправку системной комадны и не ожидает результат ее выполнения - блокирующая операция
        /// </summary>
        /// <param name="command">системная комадна</param>
        /// <param name="waitResultTimeout">время ожидания результата выполнения операции</param>
        bool ExecuteSystemCommandSilent(string command, int waitResultTimeout);



        /// <summary>
        /// Чтение параметра из драйвера.
        /// </summary>
        void InitGeneralRequest(int groupNumber, int reqestInterval, Action<ParameterChanged> callback);

        /// <summary>
        /// Остановка получения параметров в общем опросе.
        /// </summary>
        void StopGeneralRequest();

        /// <summary>
        /// Выполняет синхронный запрос значения параметра по его адресу.
        /// Возвращает значение параметра.
        /// </summary>
        /// <param name="parameterAddress">адрес параметра</param>
        /// <param name="cancel">событие на отмену</param>
        /// <param name="millisecondsTimeoutWaitResult">время ожидания результата выполнения операции</param>
        /// <returns>значение параметра</returns>
        object ReadParameter(uint parameterAddress, AutoResetEvent cancel, int millisecondsTimeoutWaitResult);

        /// <summary>
        /// Выполняет асинхронный запрос значения параметра по его адресу.
        /// </summary>
        /// <param name="operationId">идентификатор операции, нужен для отмены операции</param>
        /// <param name="parameterAddress">адрес параметра</param>
        /// <param name="callback">метод, который будет вызван по завершению операции</param>
        void ReadParameterAsync(int operationId, uint parameterAddress, Action<OperationStateChangedArgs> callback);

        /// <summary>
        /// Выполняет синхронную запись значения параметра по его адресу.
        /// </summary>
        /// <param name="address">адрес параметра</param>
        /// <param name="value">значение параметра</param>
        /// <param name="cancel">событие на отмену</param>
        /// <param name="millisecondsTimeoutWaitResult">время ожидания результата выполнения операции</param>
        /// <returns>true в случае успеха, false в слуае неудачи</returns>
        bool WriteParameter(uint address, object value, AutoResetEvent cancel, int millisecondsTimeoutWaitResult);

        /// <summary>
        /// Выполняет асинхронную запись значения параметра по его адресу.
        /// </summary>
        /// <param name="operationId">идентификатор операции, нужен для отмены операции</param>
        /// <param name="address">адрес параметра</param>
        /// <param name="value">значение параметра</param>
        void WriteParameterAsync(int operationId, uint address, object value, Action<OperationStateChangedArgs> callback);

        /// <summary>
        /// Выполняет отправку команды ТУ на устройство.
        /// Возвращает true при удачной отправке, false в случае неудачи
        /// </summary>
        /// <param name="state">состояние</param>
        /// <param name="addressTU">адрес</param>
        /// <param name="cancel">событие на отмену</param>
        /// <param name="millisecondsTimeoutWaitResult">время ожидания результата выполнения операции</param>
        /// <returns>успех операции</returns>
        bool SendTUCommand(int state, uint addressTU, AutoResetEvent cancel, int millisecondsTimeoutWaitResult);

        /// <summary>
        /// Асинхронное выполнение отправки команды ТУ на устройство.
        /// </summary>
        /// <param name="operationId">идентификатор операции, нужен для отмены операции</param>
        /// <param name="state">состояние</param>
        /// <param name="addressTU">адрес</param>
        /// <param name="callback">метод, который будет вызван по завершению операции</param>
        void SendTUCommandAsync(int operationId, int state, uint addressTU, Action<OperationStateChangedArgs> callback);

        /// <summary>
        /// Выполняет отправку команды "Выбор" ТУ на устройство.
        /// Возвращает true при удачной отправке, false в случае неудачи
        /// </summary>
        /// <param name="state">состояние</param>
        /// <param name="addressTU">адресс</param>
        /// <param name="cancel">событие на отмену</param>
        /// <param name="millisecondsTimeoutWaitResult">время ожидания результата выполнения операции</param>
        /// <returns>успех операции</returns>
        bool SendSelectTUCommand(int state, uint addressTU, AutoResetEvent cancel, int millisecondsTimeoutWaitResult);

        /// <summary>
        /// Асинхронное выполнение отправки команды "Выбор" ТУ на устройство.
        /// </summary>
        /// <param name="operationId">идентификатор операции, нужен для отмены операции</param>
        /// <param name="state">состояние</param>
        /// <param name="addressTU">адрес</param>
        /// <param name="callback">метод, который будет вызван по завершению операции</param>
        void SendSelectTUCommandAsync(int operationId, int state, uint addressTU, Action<OperationStateChangedArgs> callback);

        /// <summary>
        /// Выполняет отправку команды "Исполнение" ТУ на устройство.
        /// Возвращает true при удачной отправке, false в случае неудачи
        /// </summary>
        /// <param name="state">состояние</param>
        /// <param name="addressTU">адрес</param>
        /// <param name="cancel">событие на отмену</param>
        /// <param name="millisecondsTimeoutWaitResult">время ожидания результата выполнения операции</param>
        /// <returns>успех операции</returns>
        bool SendAcceptTUCommand(int state, uint addressTU, AutoResetEvent cancel, int millisecondsTimeoutWaitResult);

        /// <summary>
        /// Асинхронное выполнение отправки команды "Исполнение" ТУ на устройство.
        /// </summary>
        /// <param name="operationId">идентификатор операции, нужен для отмены операции</param>
        /// <param name="state">состояние</param>
        /// <param name="addressTU">адрес</param>
        /// <param name="callback">метод, который будет вызван по завершению операции</param>
        void SendAcceptTUCommandAsync(int operationId, int state, uint addressTU, Action<OperationStateChangedArgs> callback);



        /// <summary>
        /// Выполняет отмену текущей операции
        /// </summary>
        /// <param name="operationId">идентификатор операции, задается при асинхронном вызове</param>
        void Cancel(int operationId);
    }
}
