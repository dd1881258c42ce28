/*
 * Drives one KP through an OPC group whose tags are ItemID plus a suffix. It writes requests
 * (password, file data, system commands) into those tags and blocks until the change handlers
 * deliver an answer. Every exchange follows the same steps: PrepareMode clears CommandResult and
 * the three events and sets Mode, the request tag is written synchronously, and WaitHandles waits
 * until a reply, a cancel or a lost connection is signalled or a progress-aware timeout runs out.
 * OnDataChange (OPCv3) and OnPropertiesChanged (OPCv5) act on a request tag only while Mode
 * matches it, store the reply and set WaitResultEvent. File and command operations resend the
 * stored password when the last accepted one is over 60 seconds old. They take separate paths for
 * a Linux KP and for other KPs, which look up file numbers in a shared, cached file-server ini
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Melnoro.IKPBasis.Interfaces;
using System.Threading;
using System.Reflection;
using System.IO;
using Melnoro.CfgFiles.RAY;
using OPC.Data;
using Valnevia.OPC.Core;
using Valnevia.OPC.Core.Client;
using Melnoro.Channel.OPC.Properties;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.Files;
using Melnoro.IKPBasis.CommonExtensions;
using Melnoro.IKPBasis.CommonExtensions.EnumerableExtensions;
using Melnoro.Model.Services.IEC60870;

namespace Melnoro.Channel.OPC
{
    /// <summary>
    /// Holds the connection state and the single exchange in progress for one KP. It is IDisposable
    /// so that Dispose can detach the OPC group and close the three wait events.
    /// </summary>
    public class KP:
        IKP, IDisposable
    {
        /// <summary>
        /// Set once in the constructor: OPCv5 when a CoreClient is passed, otherwise OPCv3. Close
        /// uses it to decide which change handler to detach.
        /// </summary>
        private readonly OPCType opcType;
        
        /// <summary>
        /// Both connection objects are handed to OPCGroup. Only opcCore is also used directly, to
        /// resolve property definitions in OnPropertiesChanged.
        /// </summary>
        private readonly OpcServer srv = null;
        private readonly CoreClient opcCore = null;

#region OPC Группа
        /// <summary>
        /// The subscription to this KP's tags. Every read, write and wait goes through it. Close
        /// sets it to null, and after that the tag methods return false or their default.
        /// </summary>
        OPCGroup Group = null;
#endregion 
        
#region Закрытые поля
        NLog.Logger _logger;
        /// <summary>
        /// Shared between the calling thread and the change handlers. A handler acts on a request
        /// tag only while Mode is in the matching state, so a reply that arrives outside an
        /// exchange is ignored. It is volatile so that a change made by Cancel on another thread is
        /// seen by the polling loops.
        /// </summary>
        volatile CurrentMode Mode = CurrentMode.None;        //Текущий режим обмена

        /// <summary>
        /// OPCID 
        /// </summary>
        protected readonly int _opcId;
#endregion 

#region Открытые поля
        /// <summary>
        /// Every tag name is built as this prefix plus a suffix such as ".Пароль". OnDataChange
        /// also compares the prefix of each incoming item id against it.
        /// </summary>
        public readonly string ItemID;  //Адресный префикс в пространстве имен OPC тегов
        /// <summary>
        /// PrepareSystemCommand writes its bitwise complement into byte 5 of the system-command
        /// packet; Number 5 gives 0xFA.
        /// </summary>
        public int Number;              //номер КП в конфигурации RAY
#endregion

#region Внутренние (рабочие) поля
        
        /// <summary>
        /// Ticks of the last accepted password; 0 means none has been accepted. SendFile, ReadFile
        /// and the non-Linux ExecuteCommand resend the password when this is 0 or more than 60 s
        /// old. A lost connection resets it to 0 in both change handlers.
        /// </summary>
        long PasswordSendTime = 0;  //Время передачи пароля: если с момента передачи пароля не прошло 60 сек, передавать повторно не нужно

        /// <summary>
        /// Set by the Указатель_файла handler on each progress update and reset to 0 right after a
        /// file request is written. The file wait loops measure their timeout from this value, so
        /// steady progress keeps a long transfer alive.
        /// </summary>
        long FileProgressRecvTime = 0; //Время прихода последнего обновления прогресса пересылки файла
        /// <summary>
        /// Plays the same role for the password exchange. It is reset to 0 after the password is
        /// written and refreshed by Пароль and Пароль.Timestamp updates.
        /// </summary>
        long PasswordProgressRecvTime = 0; //Время прихода последнего обновления прогресса пересылки файла

        /// <summary>
        /// The last Размер_файла value seen during a transfer. It is only logged; the progress
        /// percentage rereads the size tag from the group instead.
        /// </summary>
        uint FileSizeInBytesLast = 0;
        int callbackNumber = 0;

        //Общие ресурсы
        protected byte[] CommandResult;         //Результат обмена с КП

        /// <summary>
        /// Kept from the last SendPasswordInternal call so that later file and command operations
        /// can resend the password by themselves.
        /// </summary>
        protected string Password = string.Empty;       //Пароль для отправки <если COMECHO, то шифр>

        /// <summary>
        /// Static, so every KP instance shares the cached file-server ini text. TryGetFileNumber
        /// fills it through a ref parameter, and writing file 30 clears it.
        /// </summary>
        private static string filesrv_ini = "";

        //Ссылка на ОРС канал, инициировавший создание КП
        protected Channel owner;
#endregion 

#region Кэшированные данные КП
        /// <summary>
        /// Volatile because the change handlers write it and callers such as Open read it from
        /// other threads. It is true when the Нет_связи tag is false.
        /// </summary>
        protected volatile bool FConnected = false; //Связь с КП

        public bool Connected
        {
            get
            {
                return FConnected;
            }
        }
        /// <summary>
        /// Reads .Идентификатор_канала from the group cache. Returns -1 when there is no usable
        /// group or the read fails.
        /// </summary>
        public int ChannelID
        {
            get
            {
                object value;
                string ErrMsg;

                if (!GetPropertyValue(".Идентификатор_канала", out value, out ErrMsg))
                {
                    return -1;
                }
                else
                { 
                    return (int)value;
                }
            }
        }
        /// <summary>
        /// Parsed from the .Версия tag on every access. A null or non-numeric value becomes -1
        /// before GetSoftwareVersionFromNumberDirectly maps it. IsKPOnLinux and GetFileNumber read
        /// this property, so each call rereads the tag.
        /// </summary>
        public KP_Software SoftwareVersion
        {
            get
            {
                object value = -1;
                string ErrMsg;
                GetPropertyValue(".Версия", out value, out ErrMsg);
                int result;
                return (value == null ? -1 : Int32.TryParse(value.ToString(), out result)?result:-1).GetSoftwareVersionFromNumberDirectly();
            }
        }
#endregion

        /// <summary>
        /// Optional callbacks that give TryLoadActualIniFileDataFromCache the locally held ini
        /// data, its hash and the command that hashes the copy on the device. That method returns
        /// false unless all five are set.
        /// </summary>
        public Func<int, bool> FileNumbersByNameFileAlreadyUpToDateHandler { get; set; }
        public Func<byte[]> GetFileNumbersByNameFileDataHandler { get; set; }
        public Func<string> GetCommandCheckHashOnDeviceHandler { get; set; }
        public Func<string> GetFileNumbersByNameFileHashHandler { get; set; }
        public Action<int> SetFileNumbersByNameFileHashHandler { get; set; }

#region Таймауты
        /// <summary>
        /// Upper bounds in milliseconds: 420000 ms is 7 minutes and 60000 ms is 1 minute. The wait
        /// loops shorten each following wait by the time already elapsed since the last progress
        /// update.
        /// </summary>
        private const int ReadFileTimeout = 420000;
        private const int SendFileTimeout = 420000;
        private const int SendPaswordTimeout = 60000;
        private const int SysCommandTimeout = 420000;

        /// <summary>
        /// Slice length used by WaitHandles. A 60000 ms wait becomes 300 slices of 200 ms, with a
        /// cancel check before each slice.
        /// </summary>
        private const int WaitHandlersOnPeriod = 200;
#endregion
       
#region Номера файлов
        
        private const int DefaultFileNumber = 0;//0 - по умолчанию номер всех файлов в случае Linux будет 0, т.е. будут работать с текущим открытым файлом
#endregion

#region Параметры отображения файлов
        /// <summary>
        /// Format of the line searched for in the ini text. For the file "a.cfg" the search string
        /// is "Name=a.cfg".
        /// </summary>
        private const string FileSrvIni_NameFileTemplate = "Name={0}";
#endregion

        // Cancel Requests
        CancellationTokenSource CancelSource = new CancellationTokenSource();

        // Wait states
        readonly ManualResetEvent WaitResultEvent = new ManualResetEvent(false);
        /// <summary>
        /// These are manual-reset events: once set, they stay signalled until PrepareMode or a wait
        /// loop resets them, so a signal that arrives between two wait slices is not lost.
        /// </summary>
        readonly ManualResetEvent CancelEvent = new ManualResetEvent(false);
        readonly ManualResetEvent LostConnectionEvent = new ManualResetEvent(false);
        /// <summary>
        /// The constructor fills it as [WaitResultEvent, CancelEvent, LostConnectionEvent]. Every
        /// wait loop switches on indexes 0, 1 and 2, so this order must not change.
        /// </summary>
        readonly WaitHandle[] waitHandles = new WaitHandle[3];

        #region Обработчик ошибок
        /// <summary>
        /// Kept so that Close can detach the same delegate from the group.
        /// </summary>
        readonly EventHandler<EventArgs> _OnServerNAError;
        #endregion

        /// <summary>
        /// Builds the tag list and the OPCGroup immediately, so updates can arrive before Open is
        /// called. The handlers still ignore request tags until an exchange sets Mode.
        /// </summary>
        public KP(int _OPCID, string _ItemID, int _Number, 
                OpcServer _srv, CoreClient _opcCore,
                Channel ch, EventHandler<EventArgs> OnServerNAError = null)
        {
            owner = ch;
            srv = _srv;
            opcCore = _opcCore;
            // A missing CoreClient selects OPCv3, and the group then relies on the OpcServer.
            opcType = (opcCore == null)?OPCType.OPCv3:OPCType.OPCv5;

            _opcId = _OPCID;
            ItemID = _ItemID;
            Number = _Number;
            // Index order here is the contract for the switch statements in SendPasswordInternal,
            // SendFile, ReadFile and ExecuteCommand.
            waitHandles[0] = WaitResultEvent;
            waitHandles[1] = CancelEvent;
            waitHandles[2] = LostConnectionEvent;

            _logger = NLog.LogManager.GetCurrentClassLogger();

            // Each suffix is a tag this KP subscribes to. The handlers and the exchange methods
            // address the tags by the same suffixes.
            var items = new List<string>
            {
                //Новый протокол обмена
                ItemID+".Пароль",
                ItemID+".Пароль.Timestamp",
                ItemID+".Имя_файла",
                ItemID+".Данные_конфигурации",
                ItemID+".Данные_конфигурации.Timestamp",
                ItemID+".Системная_команда",                
                ItemID+".Ошибка_передачи_файла_строка",
                ItemID+".Указатель_файла",
                ItemID+".Размер_файла",
                ItemID+".Режим_ТУ",
                ItemID+".Тип_ЦП",
                ItemID+".Версия",

                //Циклограмма
                ItemID+".Текущий_канал",
                ItemID+".Резервирование_связи.Резервный_канал2",

                //Общий опрос
                ItemID+".Данные_ТСТИТУ",
                ItemID+".Идентификатор_канала",

                //Состояние КП
                ItemID+".Состояние",
                ItemID+".Нет_связи"
            };

            // Starts idle, so neither handler treats an early update as the reply to a request.
            SetMode(CurrentMode.None);

            // Swaps in a new token source. Open and Close do the same, so each session starts with
            // a token that has not been cancelled.
            CancelSource.Dispose();
            CancelSource = new CancellationTokenSource();

            _OnServerNAError = OnServerNAError;

            // Both handlers are passed to the group, together with the group handle from
            // ChannelDisp. Close later detaches only the one that matches opcType.
            Group = new OPCGroup(srv, opcCore,
                                "KPChannel", ChannelDisp.GetGroupHandle(), 
                                items, 
                                new EventHandler<OnDataChangeEventArgs>(OnDataChange),
                                new EventHandler<PropertiesChangedEventArgs>(OnPropertiesChanged),
                                OnServerNAError,
                                20);
        }

        /// <summary>
        /// Открыть соединение с КП
        /// </summary>
        /// <returns>true, если соединение с КП установлено и все операции по перепредставлениям налаженны,
        /// false - результат отрицательный, ErrMsg содержит результат.</returns>
        public bool Open(string Password, out string ErrMsg)
        {
            //Активизируем токен отмены
            CancelSource.Dispose();
            // A fresh source is needed after an earlier Cancel, because a cancelled
            // CancellationTokenSource cannot be reset.
            CancelSource = new CancellationTokenSource();

            //Ожидаем 30 секунд готовности канала и связи с КП
            //после чего пытаемся открыть сеанс связи с КП
            int waitOPCChannel = 30;
            // Polls once a second until both this KP and its owning channel report a connection.
            // The counter lets the body run at most 31 times, about 31 seconds. The password is
            // sent afterwards whether or not both sides came up.
            do
            {
                //Проверяем, что обмен в канале заработал
                if (Connected && owner.Connected)
                {                    
                    break;
                }
                System.Threading.Thread.Sleep(1000);
            } while (waitOPCChannel-- > 0);

            bool result;
            // SendPassword blocks through its own retries. General polling starts only if the
            // password was accepted.
            result  = SendPassword(Password, out ErrMsg, out _);
             if (!result)
            {
                return result;
            }

            // Requests the general survey by setting the .Данные_ТСТИТУ tag to true.
            StartGeneralSurvey();
            return result;
        }

        /// <summary>
        /// Закрыть соединение с КП
        /// </summary>
        public void Close()
        {
            // Mode goes to None first, so the handlers stop storing replies in CommandResult while
            // the group is being removed.
            SetMode(CurrentMode.None);

            CancelSource.Dispose();
            CancelSource = new CancellationTokenSource();

            // Connected reports false from here on, until a Нет_связи update sets it again.
            FConnected = false;

            try
            {
                if (Group != null)
                {
                    // Detaches the change handler that matches the server type chosen in the
                    // constructor.
                    switch (opcType)
                    {
                        case OPCType.OPCv3:
                            Group.OnDataChange -= OnDataChange;
                            break;
                        case OPCType.OPCv5:
                            Group.OnPropertiesChanged -= OnPropertiesChanged;
                            break;
                    }
                    if (_OnServerNAError != null)
                    {
                        Group.OnServerNAError -= _OnServerNAError;
                    }
                    // Once Group is null, GetPropertyValue, SetPropertyValue and every exchange
                    // fail at once with their no-group result.
                    Group.Remove();
                    Group = null;
                }
            }
            catch (Exception e)
            {
                // Teardown errors are logged, not thrown, so Dispose can go on to close the
                // events.
                if (_logger.IsErrorEnabled) 
                {
                    _logger.Error(e);
                }
            }
        }

        /// <summary>
        /// Завершение работы КП
        /// </summary>
        public void UnInit()
        {
            // Same as Close. Unlike Dispose, it leaves the wait events open.
            Close();
        }
#region Обработка состояний
        /// <summary>
        /// Values are bit flags tested with masks. TransFile (3) covers the SendFile and ReadFile
        /// bits, and AuxFile (4) marks transfers started on behalf of another operation. Example:
        /// AuxReadFile is 6; 6 &amp; 3 = 2, so it counts as a transfer, and 6 &amp; 4 = 4, so the
        /// handlers do not report file-pointer progress for it.
        /// </summary>
        private enum CurrentMode
        {
            None = 0,           //Без обмена
            SendFile = 1,       //Отправка файла
            // 2 - операция чтения файла
            ReadFile = 2,       //Чтение файла
            // 4 - операция вызова файла из процедуры системной команды
            AuxFile = 4,        //Вспомогательный режим пересылки файла
            AuxSendFile = AuxFile + SendFile,  //Отправка файла с системной команды
            AuxReadFile = AuxFile + ReadFile,  //Чтение файла с системной команды
            TransFile = 3,      //Пересылка файлов(общий бит)
            SendPassword = 8,   //Отправка пароля
            SendSysCommand = 16, //Отправка системной команды
            Canceled = 32,      //Отмена
        }
        /// <summary>
        /// True only while Mode is exactly Canceled. Cancel(out) sets None again right after
        /// signalling, so the waits also depend on CancelEvent to notice that cancel.
        /// </summary>
        protected virtual bool Canceled()
        {
            return (Mode == CurrentMode.Canceled);
        }
#endregion

        #region Обработчик изменения тегов
        /// <summary>
        /// OPCv5 update handler. It resolves each update's DefinitionId to a tag name through
        /// opcCore, then applies the same per-tag rules as OnDataChange. Inside the switch,
        /// continue skips to the next update in the batch, which is how updates that don't fit the
        /// current Mode are dropped.
        /// </summary>
        protected void OnPropertiesChanged(object sender, PropertiesChangedEventArgs e)
        {
            Interlocked.Increment(ref callbackNumber);
            var updates = e.Updates;
            var itemIds = new List<ObjectProperty>(updates);
            var defDict = new Dictionary<long, PropertyDefinitionFull>();

            // Fetches the definitions for the whole batch in one call and indexes them by id for
            // the switch below.
            foreach (var def in opcCore.GetSpecificPropertyDefinitions(updates.Select(p=>p.DefinitionId).ToArray()))
            {
                defDict[def.Id] = def;
            }
            foreach (var itemUpdate in updates)
            {
                switch (defDict[itemUpdate.DefinitionId].Name)
                {
                    // Timestamp changes only refresh the progress time. This extends the password
                    // wait in SendPasswordInternal without completing it.
                    case "Пароль.Timestamp":
                        if (Mode != CurrentMode.SendPassword) continue;
                        PasswordProgressRecvTime = DateTime.Now.Ticks;
                        break;
                    case "Пароль":
                        if (Mode != CurrentMode.SendPassword)
                            continue;
                        // An empty array is stored but does not wake the waiter, so an empty
                        // write-back is not taken as a reply. The progress time is refreshed
                        // either way.
                        CommandResult = (byte[])itemUpdate.Value;
                        PasswordProgressRecvTime = DateTime.Now.Ticks;
                        if (CommandResult.Count() == 0)
                            continue;
                        WaitResultEvent.Set();
                        break;
                    // Replies to both file writes and file reads arrive on this tag. Byte 2 is the
                    // result code when there are at least 3 bytes, and the whole reply is logged
                    // as hex; for example [01 00 00] is file 1 with code 0.
                    case "Данные_конфигурации":
                        if ((Mode & CurrentMode.TransFile) == 0)
                            continue;
                        CommandResult = (byte[])itemUpdate.Value;

                        if (CommandResult.Count() == 0)
                            continue;
                        int Result = CommandResult.Count() >= 3 ? CommandResult[2] : 0;
                        string ResultStr = CommandResult.Count() > 0 ? string.Join(" ", CommandResult.Select(x => x.ToString("X2")).ToArray()) : string.Empty;
                        TraceMsg("Результат пересылки файла: " + Result.ToString() + ": [" + ResultStr+"]");
                        WaitResultEvent.Set();
                        //<На входе - массив MAXUSERSDATASIZE=8045 байт, на выходе - результат передачи в виде матрицы: - <Файл> Номер файла (2 байта, 1й стар., 2й мл.) - <Результат> код ошибки длина ответа(min=1, max=MAXUSERSDATASIZE-2): Код Описание 0 Успешное завершение передачи файла/секции 1 Неизвестная ошибка 2 Получено отрицательное подтверждение 3 Нет связи с КП 4 Нет ответа от КП 5 КП отключено 6 Получена отрицательная квитанция 7 Канальный сервис не работает! 8 Канальный сервис не встроен! 9 Нет ожидаемого сообщения от КП 10 Идет предыдущий сеанс 1000 Повторная передача сообщения >
                        break;
                    // Handled only while a system command is pending. Byte 0 is the answer code
                    // that ExecuteCommand loops on.
                    case "Системная_команда":
                        if (Mode != CurrentMode.SendSysCommand)
                            continue;

                        CommandResult = (byte[])itemUpdate.Value;
                        if (CommandResult.Count() == 0)
                            continue;
                        TraceMsg("Результат отправки системной команды: " + CommandResult[0].ToString());
                        WaitResultEvent.Set();
                        //<массив MAXLIFOINBUF*MAXSIGNALS*2=8192 байта > - Дежурная команда (требуемый ответ) - 1 байт: 10 Установлено начало запроса 11 Идет выдача сообщений 0 Запрос успешно выполнен 1 Ошибка длины 2 Ошибочный 1-ый байт запроса к svcon 3 Ошибка формата системной команды (нет завершающего нуля или превышена максимальная длина команды) 4 Ошибка escape-последовательности - 2 байта: - запрос на чтение файла (файл должен быть предварительно передан с помощью Данные_конфигурации) - дежурная команда на сброс КП (файл shutdown)
                        break;
                    case "Размер_файла":
                        if ((Mode & CurrentMode.TransFile) == 0)
                            continue;
                        // Stored only for the trace line below; the percentage in the
                        // Указатель_файла branch does not use it.
                        FileSizeInBytesLast = (uint)itemUpdate.Value;

                        TraceMsg(string.Format("Размер передаваемого файла: {0} байт", FileSizeInBytesLast));

                        break;
                    case "Указатель_файла":
                        // Progress is reported only for transfers started directly, not Aux ones,
                        // and only when the group holds a non-zero size, which also avoids
                        // dividing by zero.
                        if ((Mode & CurrentMode.TransFile) == 0 || (Mode & CurrentMode.AuxFile) != 0)
                            continue;
                        object FileSizeInBytes;
                        if (!Group.GetValue(ItemID + ".Размер_файла", out FileSizeInBytes))
                            continue;
                        if ((uint)FileSizeInBytes == 0)
                            continue;

                        // Refreshing this restarts the file-timeout clock in SendFile and
                        // ReadFile.
                        FileProgressRecvTime = DateTime.Now.Ticks;

                        // The pointer is taken as a percentage of the size tag. For example,
                        // pointer 2048 with size 8192 gives 25.
                        double p = ((uint)itemUpdate.Value * 100d) / (uint)FileSizeInBytes;
                        SendState("Прогресс пересылки файла: " + p.ToString(), p, StateMessageType.FileTransPercent);
                        break;
                    case "Ошибка_передачи_файла_строка":
                        if ((Mode & CurrentMode.TransFile) == 0)
                            continue;

                        SendState("Результат пересылки файла: " + itemUpdate.Value.ToString());
                        break;
                    // Reported in every Mode, outside any exchange as well.
                    case "Состояние":
                        SendState("Состояние КП: " + itemUpdate.Value.ToString());
                        break;
                    case "Нет_связи":
                        // Handled in every Mode. A loss forces a fresh password on the next
                        // operation and sets LostConnectionEvent, which a waiting exchange sees as
                        // index 2 and may retry.
                        FConnected = !((bool)itemUpdate.Value);
                        if (!FConnected)
                        {
                            TraceMsg("Связь с КП утеряна!");
                            PasswordSendTime = 0;
                            LostConnectionEvent.Set();
                        }
                        else
                            TraceMsg("Связь с КП восстановлена!");

                        // Sent with type KPConnectState, which SendState in this class does not
                        // forward.
                        SendState(string.Empty, 0, StateMessageType.KPConnectState, FConnected.ToInt());

                    break;
                }
            }
        }

        /// <summary>
        /// OPCv3 update handler. It splits each item id at its last dot and acts only when the part
        /// before the dot equals ItemID, so timestamp items such as ItemID+".Пароль.Timestamp" do
        /// not match here. The per-tag rules are the same as in OnPropertiesChanged.
        /// </summary>
        protected void OnDataChange(object sender, OnDataChangeEventArgs e)
        {
            Interlocked.Increment(ref callbackNumber);
            foreach (var item in e.data)
            {
                int k = item.ItemID.LastIndexOf('.');
                string s = item.ItemID.Substring(0, k);
                string ss = item.ItemID.Substring(k + 1);
                if (s == ItemID)
                {
                    switch (ss)
                    {
                        case "Пароль":
                            if (Mode != CurrentMode.SendPassword)
                                continue;
                            // The progress time is refreshed before the reply is checked, so even
                            // an empty write-back extends the password wait.
                            PasswordProgressRecvTime = DateTime.Now.Ticks;
                            CommandResult = (byte[])item.Value;
                            if (CommandResult.Count() == 0)
                                continue;
                            WaitResultEvent.Set();
                            break;
                        case "Данные_конфигурации":
                            if ((Mode & CurrentMode.TransFile) == 0)
                                continue;
                            CommandResult = (byte[])item.Value;
                            if (CommandResult.Count() == 0)
                                continue;
                            // Uses the same reply layout as the v5 handler: bytes 0 and 1 are the
                            // file number and byte 2 is the result code.
                            int Result = CommandResult.Count() >= 3 ? CommandResult[2] : 0;
                            TraceMsg("Результат пересылки файла: " + Result.ToString());
                            WaitResultEvent.Set();
                            //<На входе - массив MAXUSERSDATASIZE=8045 байт, на выходе - результат передачи в виде матрицы: - <Файл> Номер файла (2 байта, 1й стар., 2й мл.) - <Результат> код ошибки длина ответа(min=1, max=MAXUSERSDATASIZE-2): Код Описание 0 Успешное завершение передачи файла/секции 1 Неизвестная ошибка 2 Получено отрицательное подтверждение 3 Нет связи с КП 4 Нет ответа от КП 5 КП отключено 6 Получена отрицательная квитанция 7 Канальный сервис не работает! 8 Канальный сервис не встроен! 9 Нет ожидаемого сообщения от КП 10 Идет предыдущий сеанс 1000 Повторная передача сообщения >
                            break;
                        case "Системная_команда":
                            if (Mode != CurrentMode.SendSysCommand)
                                continue;

                            CommandResult = (byte[])item.Value;
                            if (CommandResult.Count() == 0)
                                continue;
                            TraceMsg("Результат отправки системной команды: " + CommandResult[0].ToString());
                            WaitResultEvent.Set();
                            //<массив MAXLIFOINBUF*MAXSIGNALS*2=8192 байта > - Дежурная команда (требуемый ответ) - 1 байт: 10 Установлено начало запроса 11 Идет выдача сообщений 0 Запрос успешно выполнен 1 Ошибка длины 2 Ошибочный 1-ый байт запроса к svcon 3 Ошибка формата системной команды (нет завершающего нуля или превышена максимальная длина команды) 4 Ошибка escape-последовательности - 2 байта: - запрос на чтение файла (файл должен быть предварительно передан с помощью Данные_конфигурации) - дежурная команда на сброс КП (файл shutdown)
                            break;
                        case "Размер_файла":
                            if ((Mode & CurrentMode.TransFile) == 0)
                                continue;
                            FileSizeInBytesLast = (uint)item.Value;

                            TraceMsg(string.Format("Размер передаваемого файла: {0} байт", FileSizeInBytesLast));

                            break;
                        case "Указатель_файла":
                            // Same gating as the v5 handler: no progress for Aux transfers, and a
                            // zero size is skipped.
                            if ((Mode & CurrentMode.TransFile) == 0 || (Mode & CurrentMode.AuxFile) != 0)
                                continue;
                            object FileSizeInBytes;
                            if (!Group.GetValue(ItemID + ".Размер_файла", out FileSizeInBytes))
                                continue;
                            if ((uint)FileSizeInBytes == 0)
                                continue;

                            FileProgressRecvTime = DateTime.Now.Ticks;

                            // The same percentage formula as in OnPropertiesChanged.
                            double p = ((uint)item.Value * 100d) / (uint)FileSizeInBytes;
                            SendState("Прогресс пересылки файла: " + p.ToString(), p, StateMessageType.FileTransPercent);
                            break;
                        case "Ошибка_передачи_файла_строка":
                            if ((Mode & CurrentMode.TransFile) == 0)
                                continue;
                            SendState("Результат пересылки файла: " + item.Value.ToString());
                            break;
                        case "Состояние":
                            SendState("Состояние КП: " + item.Value.ToString());
                            break;
                        case "Нет_связи":
                            // A true Нет_связи means the connection is lost, so FConnected takes
                            // the negation.
                            FConnected = !((bool)item.Value);
                            if (!FConnected)
                            {
                                TraceMsg("Связь с КП утеряна!");
                                PasswordSendTime = 0;
                                LostConnectionEvent.Set();
                            }
                            else
                                TraceMsg("Связь с КП восстановлена!");

                            SendState(string.Empty, 0, StateMessageType.KPConnectState, FConnected.ToInt());
                            break;
                    }
                }
            }
        }
        #endregion

        #region Методы работы с ОРС

        /// <summary>
        /// Прочитать значение из тега КП
        /// </summary>
        /// <param name="propertyName">Имя тега (без идентификатора КП)</param>
        /// <param name="value">Возвращает значение тега</param>
        /// <param name="ErrMsg">Результат</param>
        /// <returns></returns>
        public bool GetPropertyValue(string propertyName, out object value, out string ErrMsg)
        {
            // Fails with a message when there is no usable group. Otherwise it reads the cached
            // value of ItemID + propertyName, so propertyName starts with a dot, as in ".Версия".
            ErrMsg = string.Empty;
            value = null;

            if ((Group == null) || (Group.Error))
            {
                ErrMsg = "Нет подписки ни на одну группу";
                return false;
            }

            bool result = Group.GetValue(ItemID + propertyName, out value);
            if (!result)
            {
                ErrMsg = "Не удалось прочитать значение тега: " + ItemID + propertyName;
            }
            return result;
        }

        /// <summary>
        /// Прочитать значение из тега КП
        /// </summary>
        /// <param name="propertyName">Имя тега (без идентификатора КП)</param>
        /// <param name="value">Возвращает значение тега</param>
        /// <param name="timeStamp">Временная метка</param>
        /// <param name="quality">Качество</param>
        /// <returns>Признак успешного чтения</returns>
        public bool GetPropertyValue(string propertyName, out object value, out DateTime timeStamp, out short quality)
        {
            // The same read with timestamp and quality. With no usable group the outputs stay
            // null, DateTime.MinValue and 0.
            value = null;
            timeStamp = DateTime.MinValue;
            quality = 0;

            if ((Group == null) || (Group.Error))
            {
                return false;
            }

            return Group.GetValue(ItemID + propertyName, out value, out timeStamp, out quality);
        }

        /// <summary>
        /// Прочитать значение из тега КП
        /// </summary>
        /// <param name="propertyName">Имя тега (без идентификатора КП)</param>
        /// <param name="defaultValue">Значение по умолчанию</param>
        /// <returns>Значение тега</returns>
        public object GetPropertyValue(string propertyName, object defaultValue)
        {
            // Returns defaultValue without touching the group when there is no usable group.
            if ((Group == null) || (Group.Error))
            {
                return defaultValue;
            }

            return Group.GetValue(ItemID + propertyName, defaultValue);
        }

        /// <summary>
        /// Записать в тег КП
        /// </summary>
        /// <param name="propertyName">Имя тега (без идентификатора КП)</param>
        /// <param name="value">Значение тега</param>
        /// <returns></returns>
        public bool SetPropertyValue(string propertyName, object value)
        {
            // A synchronous write. It also returns false when there is no usable group.
            if ((Group == null) || (Group.Error))
            {
                return false;
            }

            return Group.SyncWrite(ItemID + propertyName, value);
        }
        #endregion

#region Методы работы с КП

#region Пароль

        /// <summary>
        /// Matches the signature of SendPassword so that it can be started through BeginInvoke.
        /// </summary>
        private delegate bool SendPasswordDelegate(string _Password, out string ErrMsg, out bool IsCanceled);

        /// <summary>
        /// callback для асинхронной записи пароля
        /// </summary>
        /// <param name="ar"></param>
        private void SendPasswordCallback(IAsyncResult ar)
        {
            // Completes the asynchronous call. The result and error text it reads are not passed
            // on anywhere.
            string ErrorString;
            bool IsCanceled;
            SendPasswordDelegate handler = (SendPasswordDelegate)ar.AsyncState;
            handler.EndInvoke(out ErrorString, out IsCanceled, ar);
        }

        /// <summary>
        /// Унаследованный метод асинхронного вызова записи пароля для программного обеспечения с Туннельным интерфейсом
        /// </summary>
        public bool SendPasswordAsync(string _Password, out string ErrMsg, out bool IsCanceled)
        {
            // Returns true at once with an empty ErrMsg and IsCanceled false. The password
            // exchange itself runs asynchronously through BeginInvoke, and its outcome reaches
            // only SendPasswordCallback.
            ErrMsg = string.Empty;
            IsCanceled = false;
            SendPasswordDelegate handler = new SendPasswordDelegate(SendPassword);
            AsyncCallback callback = new AsyncCallback(SendPasswordCallback);
            handler.BeginInvoke(_Password, out ErrMsg, out IsCanceled, callback, handler);
            return true;
        }

        public bool SendPassword(string _Password, out string ErrMsg, out bool IsCanceled)
        {
            // The public entry point, which uses the default of five attempts.
            return SendPasswordInternal(_Password, out ErrMsg, out IsCanceled);            
        }

        /// <summary>
        /// Запустить общий опрос КП
        /// </summary>
        public void StartGeneralSurvey()
        {
            // The result of the tag write is not returned to the caller.
            TraceMsg("Запуск общего опроса...");
            SetPropertyValue(".Данные_ТСТИТУ", true);
        }

        /// <summary>
        /// Подготовить начало операции обмена с КП
        /// </summary>
        /// <param name="mode">Режим обмена</param>
        private void PrepareMode(CurrentMode mode)
        {
            // The events are reset before Mode is set. A reply or lost-connection signal left from
            // an earlier exchange would otherwise wake the new wait at once, and the handlers
            // start storing replies only after Mode is set.
            CommandResult = null;
            CancelEvent.Reset();
            WaitResultEvent.Reset();
            LostConnectionEvent.Reset();
            SetMode(mode);
        }

        /// <summary>
        /// Унаследованный метод записи пароля для программного обеспечения с Туннельным интерфейсом
        /// </summary>
        private bool SendPasswordInternal(string _Password, out string ErrMsg, out bool IsCanceled, int numberAttemps = 5)
        {
            // Writes the ASCII password to .Пароль and waits for a reply whose byte 0 is the
            // result code (0 = accepted). Codes 3 and 4, a lost connection, or a timeout with no
            // recent progress recurse with one attempt fewer after a 2 s pause. With the default
            // of 5 that allows at most 5 exchanges.
            ErrMsg = string.Empty;
            IsCanceled = false;
            if (numberAttemps < 0)
            {
                TraceMsg("Количество попыток записи пароля закончилось...");
                return false;
            }
            TraceMsg("Отправка пароля...");
            // Logs the age of the last accepted password. When none has been accepted,
            // PasswordSendTime is 0 and the age is the whole tick count of the current time.
            TimeSpan diffTimeSpan = new TimeSpan(DateTime.Now.Ticks - PasswordSendTime);
            TraceMsg(String.Format("С момента последней отправки пароля прошло: {0} секунд [ticks={1}]", diffTimeSpan.TotalSeconds, PasswordSendTime));

            if ((Group == null) || (Group.Error))
            {
                ErrMsg = "Не создана ОРС группа";
                return false;
            }

            // Stored before writing, so SendFile, ReadFile and ExecuteCommand can resend it later.
            Password = _Password;

            PrepareMode(CurrentMode.SendPassword);

            try
            { 
                TraceMsg("Пароль: ***\r\n");
                // Encoding.ASCII replaces any non-ASCII character with '?', so only ASCII
                // passwords reach the device unchanged.
                byte[] PasswordBytes = Encoding.ASCII.GetBytes(Password);
                if (!Group.SyncWrite(ItemID + ".Пароль", PasswordBytes))
                {
                    // A failed write is retried at once, without a pause, while the count is above
                    // 0. Starting from 5, the tag is written up to 6 times.
                    if (numberAttemps > 0)
                    {
                        return SendPasswordInternal(_Password, out ErrMsg, out IsCanceled, --numberAttemps);
                    }
                    ErrMsg = "Ошибка при записи в тег Пароль";
                    TraceMsg(ErrMsg + "\r\n");

                    return false;
                }
                // Reset so that a timeout with no progress update is measured from tick 0 and
                // counts as expired straight away.
                PasswordProgressRecvTime = 0;
                int WaitTimeout = SendPaswordTimeout;
                while (true)
                {
                    if (Canceled())
                    {
                        IsCanceled = true;
                        ErrMsg = "Операция пересылки пароля прервана пользователем";
                        TraceMsg(ErrMsg + "\r\n");
                        return false;
                    }
                    int handleResult = WaitHandles(waitHandles, WaitTimeout);
                    // Cleared after every wake-up so that the next wait does not return index 2
                    // again. WaitResultEvent needs no reset here because every index-0 path
                    // returns.
                    LostConnectionEvent.Reset();
                    switch (handleResult) {
                        case 0:
                            if (this.CommandResult != null) {
                                // Byte 0 is the result code. TransmitErrorTxt supplies its text
                                // when the code lies within the table.
                                byte ErrNumber = CommandResult[0];
                                if (ErrNumber == 0)
                                {
                                    // Records the success time that drives the 60-second resend
                                    // rule in the file and command methods.
                                    PasswordSendTime = DateTime.Now.Ticks;
                                    TraceMsg(String.Format("Успешное завершение пересылки пароля [ticks={0}]\r\n", PasswordSendTime));
                                    SendState("Авторизация прошла успешно");
                                    return true;                                
                                }
                                else
                                {
                                    string ErrNumberString = ErrNumber.ToString();
                                    int ErrInd = (int)ErrNumber;
                                    if (ErrInd < TransmitErrorTxt.Count())
                                    {
                                        ErrNumberString += " - " + TransmitErrorTxt[ErrInd];
                                    }
                                    // TransmitErrorTxt lists codes 3 and 4 as no connection and no
                                    // answer from the KP. Only these codes are retried, after 2 s,
                                    // while more than one attempt remains.
                                    if (ErrInd == 3 || ErrInd == 4)
                                    {
                                        //нет связи или нет ответа от КП, тогда пробуем разослать пароль еще раз
                                        if (numberAttemps > 1)
                                        {
                                            TraceMsg("Операция пересылки пароля: Нет ответа КП\r\n");

                                            System.Threading.Thread.Sleep(2000);

                                            return SendPasswordInternal(_Password, out ErrMsg, out IsCanceled, --numberAttemps);
                                        }
                                    }
                                    ErrMsg = "Ошибка при пересылке пароля: " + (ErrNumberString);
                                    TraceMsg(ErrMsg + "\r\n");
                                    SendState(ErrMsg);
                                    return false;
                                }
                            }
                            // A wake-up on index 0 with no stored reply ends the attempt as
                            // failed, with no retry.
                            return false;
                        //Срабатывает CancelEvent
                        case 1:
                            IsCanceled = true;
                            ErrMsg = "Операция пересылки пароля прервана пользователем";
                            TraceMsg(ErrMsg + "\r\n");
                            SendState(ErrMsg);
                            return false;
                        //Срабатывает LostConnectionEvent
                        case 2:
                            // Lost connection during the wait: retried after 2 s while more than
                            // one attempt remains, otherwise reported as no answer.
                            if (numberAttemps > 1)
                            {
                                TraceMsg("Операция пересылки пароля: Соединение с КП утеряно\r\n");
                                System.Threading.Thread.Sleep(2000);
                                return SendPasswordInternal(_Password, out ErrMsg, out IsCanceled, --numberAttemps);
                            }
                            else
                            {
                                ErrMsg = "Ошибка при пересылке пароля: Нет ответа от КП";
                                TraceMsg(ErrMsg + "\r\n");
                                SendState(ErrMsg);
                                return false;
                            }
                        //Таймаут ожидания
                        case WaitHandle.WaitTimeout :
                            // Elapsed time is measured from the last password progress update, not
                            // from the start of the wait. With an update 20 s ago the next wait is
                            // 60000 - 20000 = 40000 ms. With no update it counts from 0, exceeds
                            // 60000 ms and leads to a retry or a failure.
                            TimeSpan howLongWaitPasswordTimeSpan = new TimeSpan(DateTime.Now.Ticks - PasswordProgressRecvTime);
                            TraceMsg("WaitTimeout:" + PasswordProgressRecvTime.ToString()
                                + " " + howLongWaitPasswordTimeSpan.TotalMilliseconds.ToString() + " мс");
                            if (howLongWaitPasswordTimeSpan.TotalMilliseconds >= SendPaswordTimeout)
                            {
                                //нет связи или нет ответа от КП, тогда пробуем разослать пароль еще раз
                                if (numberAttemps > 1)
                                {
                                    TraceMsg("Повтор операции пересылки пароля: По истечении таймаута\r\n");

                                    System.Threading.Thread.Sleep(2000);

                                    return SendPasswordInternal(_Password, out ErrMsg, out IsCanceled, --numberAttemps);
                                }
                                ErrMsg = "Не получен ответ на команду пароля";
                                TraceMsg(ErrMsg + "\r\n");
                                SendState(ErrMsg);
                                return false;
                            }
                            WaitTimeout = SendPaswordTimeout - (int)(howLongWaitPasswordTimeSpan.TotalMilliseconds);
                            break;
                        default:
                            return false;
                    }
                }
            }
            finally
            {
                // On every exit Mode returns to None, so late replies are ignored. This also
                // clears a Canceled mode left by Cancel().
                SetMode(CurrentMode.None);
            }
        }
#endregion

#region Запись файлов
        /// <summary>
        /// Запись файла в КП
        /// </summary>
        /// <param name="FileNumber">Номер файла</param>
        /// <param name="FileData">Данные</param>
        /// <param name="ErrMsg">Результат выполнения</param>
        /// <returns></returns>
        public bool SendFile(int FileNumber, byte[] FileData, out string ErrMsg)
        {
            // The public form: a direct (non-Aux) transfer with five attempts.
            return SendFile(FileNumber, FileData, out ErrMsg, false);
        }

        /// <summary>
        /// Запись файла в КП
        /// </summary>
        /// <param name="FileNumber">Номер файла</param>
        /// <param name="FileData">Данные</param>
        /// <param name="ErrMsg">Результат выполнения</param>
        /// <returns></returns>
        private bool SendFile(int FileNumber, byte[] FileData, out string ErrMsg, bool aux = false, int numberAttemps = 5)
        {
            // Writes [file number low byte, high byte, data...] to .Данные_конфигурации and waits
            // for a 3-byte reply [low, high, code]. Replies for another file number are skipped
            // while the wait goes on. Codes 3 and 4, a lost connection, or a timeout with no
            // recent progress lead to up to 5 exchanges in all, 2 s apart.
            ErrMsg = string.Empty;

            TraceMsg("Отправка файла " + FileNumber.ToString() + "...");
 
            if ((Group == null) || (Group.Error))
            {
                ErrMsg = "Не создана ОРС группа";
                return false;
            }

            if (Canceled())
            {
                ErrMsg = "Операция передачи файла " + FileNumber.ToString() + " прервана пользователем";
                TraceMsg(ErrMsg + "\r\n");
                return false;
            }

            // Resends the stored password when none has been accepted or the last one is more than
            // 60 s old. If that fails, the transfer ends with the password's error text.
            TimeSpan span = new TimeSpan(DateTime.Now.Ticks - PasswordSendTime);
            if (PasswordSendTime == 0 || span.TotalSeconds > 60)
            {
                bool result = SendPassword(Password, out ErrMsg, out _);
                if (!result)
                {
                    return result;
                }
            }

            // aux marks a transfer made for another operation. For such transfers the handlers do
            // not report file-pointer progress.
            CurrentMode rmode = aux?CurrentMode.AuxSendFile:CurrentMode.SendFile;

            // PrepareMode comes after the password step because SendPasswordInternal sets its own
            // Mode and clears it in its finally block.
            PrepareMode(rmode);

            TraceMsg("Режим пересылки файла: " + GetName(rmode));

            try
            {
                if (Canceled())
                {
                    ErrMsg = "Операция пересылки файла " + FileNumber.ToString() + " прервана пользователем";
                    TraceMsg(ErrMsg + "\r\n");
                    return false;
                }

                //Подготовка данных к отправке
                byte[] SendFileData = new byte[FileData.Count() + 2];
                // The number is sent little-endian and only its low 16 bits are kept. File 304
                // (0x0130) gives the bytes 0x30, 0x01.
                SendFileData[0] = (byte)(FileNumber & 0x00FF);
                SendFileData[1] = (byte)((FileNumber & 0xFF00) >> 8);
                FileData.CopyTo(SendFileData, 2);

                bool result = Group.SyncWrite(ItemID + ".Данные_конфигурации", SendFileData);
                // Both are reset after the write, so the timeout below starts counting without any
                // progress.
                FileProgressRecvTime = 0;
                FileSizeInBytesLast = 0;


                if (!result)
                {
                    ErrMsg = "Ошибка при записи в тег Данные_конфигурации";
                    TraceMsg(ErrMsg + "\r\n");
                    return false;
                }

                int WaitTimeout = SendFileTimeout;

                TimeSpan howLongSendFileTimeSpan = TimeSpan.MinValue;

                while (true)
                {
                    if (Canceled())
                    {
                        ErrMsg = "Операция пересылки файла " + FileNumber.ToString() + " прервана пользователем";
                        TraceMsg(ErrMsg + "\r\n");
                        return false;
                    }
                    int handleResult = WaitHandles(waitHandles, WaitTimeout);
                    LostConnectionEvent.Reset();
                    // Resetting both events after each wake-up means a skipped reply for another
                    // file does not wake the next wait again.
                    WaitResultEvent.Reset();
                    
                    switch (handleResult) {
                        case 0:
                            // A reply to a file write must be exactly 3 bytes. Any other length
                            // fails without a retry.
                            if ((CommandResult == null) || (CommandResult.Count() != 3))
                            { 
                                ErrMsg = "Ошибка: получен ответ некорректной длины";
                                TraceMsg(ErrMsg + "\r\n");
                                return false;
                            }

                            // A reply [0x30, 0x01, code] decodes to 0x30 + (0x01 << 8) = 304.
                            int MsgFileNumber = CommandResult[0] + (CommandResult[1] << 8);
                            if (MsgFileNumber != FileNumber)
                            {
                                // Goes back to waiting with the same WaitTimeout value.
                                continue;
                            }

                            byte ErrNumber = CommandResult[2];
                            if (ErrNumber == 0)
                            { 
                                string SuccessMsg = "Успешное завершение пересылки файла";
                                TraceMsg(SuccessMsg + " номер " + MsgFileNumber + "\r\n");
                                SendState(SuccessMsg);                            
                                return result;
                            }
                            else
                            {
                                result = false;
                                string ErrNumberString = ErrNumber.ToString();
                                int ErrInd = (int)ErrNumber;
                                if (ErrInd < TransmitErrorTxt.Count())
                                {
                                    ErrNumberString += " - " + TransmitErrorTxt[(int)ErrNumber];
                                }
                                if (ErrInd == 3 || ErrInd == 4)
                                {
                                    //нет связи или нет ответа от КП, тогда пробуем разослать файл еще раз
                                    if (numberAttemps > 1)
                                    {
                                        TraceMsg("Операция пересылки файла номер"+ FileNumber + ": Нет ответа КП\r\n");

                                        System.Threading.Thread.Sleep(2000);

                                        return SendFile(FileNumber, FileData, out ErrMsg, aux, --numberAttemps);
                                    }
                                }
                                ErrMsg = "Ошибка при пересылке файла: " + (ErrNumberString);
                                TraceMsg(ErrMsg + " номер " + MsgFileNumber + "\r\n");
                                SendState(ErrMsg);
                                return result;
                            }
                        case 1:
                            ErrMsg = "Операция пересылки файла прервана пользователем";
                            TraceMsg("Операция пересылки файла номер " + FileNumber + " прервана пользователем\r\n");
                            // A cancel during the wait also calls CancelFile, which writes two
                            // zero bytes to the file tag and sets Mode to None.
                            CancelFile();
                            SendState(ErrMsg);
                            result = false;
                            return result;
                        case 2:
                            if (numberAttemps > 1)
                            {
                                TraceMsg("Операция пересылки файла номер" + FileNumber + ": Соединение с КП утеряно\r\n");

                                System.Threading.Thread.Sleep(2000);

                                return SendFile(FileNumber, FileData, out ErrMsg, aux, --numberAttemps);
                            }
                            else
                            {
                                ErrMsg = "Ошибка при пересылке файла: Нет ответа от КП";
                                TraceMsg(ErrMsg + " номер " + FileNumber + "\r\n");
                                SendState(ErrMsg);
                                result = false;
                                return result;
                            }
                        case WaitHandle.WaitTimeout:
                            // Measured from FileProgressRecvTime, so a transfer can run longer
                            // than 7 minutes in total as long as no gap between updates reaches
                            // 420000 ms. With the last update 100 s ago, the next wait is 320000
                            // ms.
                            howLongSendFileTimeSpan = new TimeSpan(DateTime.Now.Ticks - FileProgressRecvTime);
                            TraceMsg("WaitTimeout:" + FileProgressRecvTime.ToString()
                                + " " + howLongSendFileTimeSpan.TotalMilliseconds.ToString() + " мс");
                            if (howLongSendFileTimeSpan.TotalMilliseconds >= SendFileTimeout)
                            {
                                //нет связи или нет ответа от КП, тогда пробуем разослать файл еще раз
                                if (numberAttemps > 1)
                                {
                                    TraceMsg("Повтор операции пересылки файла номер" + FileNumber + ": По истечении таймаута\r\n");

                                    System.Threading.Thread.Sleep(2000);

                                    return SendFile(FileNumber, FileData, out ErrMsg, aux, --numberAttemps);
                                }
                                ErrMsg = "Нет ответа на пересылку файла";                            
                                TraceMsg(ErrMsg + " номер " + FileNumber + "\r\n");
                                SendState(ErrMsg);
                                result = false;
                                return result;
                            }
                            WaitTimeout = SendFileTimeout - (int)(howLongSendFileTimeSpan.TotalMilliseconds);                    
                            break;
                        default:
                            howLongSendFileTimeSpan = new TimeSpan(DateTime.Now.Ticks - FileProgressRecvTime);
                            TraceMsg("Код ответа от OPC: [" + handleResult + "] - " + FileProgressRecvTime.ToString()
                                + " " + howLongSendFileTimeSpan.TotalMilliseconds.ToString() + " мс");
                            return result;
                    }
                }
            }
            finally
            {
                // Runs on every exit. Each recursive retry sets and then clears its own Mode.
                SetMode(CurrentMode.None);
            }
        }


        /// <summary>
        /// Записать файл с именем
        /// </summary>
        /// <param name="FileName">Имя файла</param>
        /// <param name="FileData">Файл</param>
        /// <param name="CommandResult">Результат выполнения</param>
        /// <param name="ErrMsg">Ошибка</param>
        /// <returns>true - если файл передан успешно, иначе false</returns>
        public bool SendFile(string FileName, byte[] FileData, out string CommandResult, out string ErrMsg)
        {
            // Resolves the name to a file number, writes the data with the numeric SendFile, and
            // reports 10, 90 and 100 percent of type WriteFileByNameProgress, which SendState does
            // not forward. When the number is FilesrvIni on a non-Linux KP, the device copy is
            // then moved to FileName with cp and rm.
            ErrMsg = string.Empty;
            CommandResult = string.Empty;

            TraceMsg("Запись файла " + FileName + " ...");
            //Перепредставление в номер файла при записи работает иначе
            //При обращении по параметру все файлы адресуются по номеру
            //При записи файлов через параметр файлы адресуются по имени.
            //При записи файла в КП по имени необходимо:
            //1. Передать файл 0730 или 0732 в зависимости от версии ПО КП
            //2. Передать файл по номеру.

            string filename = System.IO.Path.GetFileName(FileName);

            //получаем номер в зависимости от версии ПО КП
            //возможно - надо учитывать max размера буфера TCP 65536 - sizeof(tagData)
            int FileNumber = GetFileNumber(filename, GetDefaultFileNumber(true), out ErrMsg);

            if (Canceled())
            {
                ErrMsg = "Операция передачи файла " + FileName + " прервана пользователем";
                TraceMsg(ErrMsg + "\r\n");
                return false;
            }

            SendState(null, 10, 
                StateMessageType.WriteFileByNameProgress);

            bool result = false;

            try
            { 
                // The numeric send does its own password check and retries.
                if (!SendFile(FileNumber, FileData, out ErrMsg))
                {
                    return false;
                }

                SendState(null, 90, 
                    StateMessageType.WriteFileByNameProgress);
                //если это результат 0730, то надо его перечитать было
                if(FileNumber == 30)
                {
                    // File 30 holds the ini text cached in filesrv_ini, so writing it drops the
                    // static cache and the next lookup reloads it.
                    filesrv_ini = string.Empty;
                }

                #region Отправка на OPC KPChannel
                
                switch ((KP_FN_QNX)FileNumber)
                {
                    case KP_FN_QNX.FilesrvIni:
                        // This case returns false on a Linux KP.
                        if (IsKPOnLinux())
                        {
                            return false;
                        }
                        else
                        {
                            var fn_qnx_fileSrvIni = KP_FN_QNX_Consts.GetFileName(KP_FN_QNX.FilesrvIni);
                            // ExecuteCommand turns each \n into \r\n, so a successful copy must
                            // print exactly "cp: Copying <ini name> to <FileName>" followed by
                            // \r\n. The rm runs before that output is checked, and result stays
                            // false if either command fails.
                            if (ExecuteCommand("cp -cv " + fn_qnx_fileSrvIni + " " + FileName, true, out CommandResult, out ErrMsg))
                            {
                                if (ExecuteCommand("rm -fv " + fn_qnx_fileSrvIni + " ", false, out _, out _))
                                {
                                    if (CommandResult != "cp: Copying " + fn_qnx_fileSrvIni + " to " + FileName + "\r\n")
                                    {
                                        ErrMsg = "Ошибка при записи файла в КП: " + CommandResult;
                                        TraceMsg(ErrMsg + "\r\n");
                                        return false;
                                    }
                                    else
                                    {
                                        result = true;
                                    }
                                }
                            }
                        }
                        break;
                    default:
                        result = true;
                        break;
                }
                #endregion
            }
            finally
            {
                // Also runs on the early returns above, which leave result false and are logged
                // here.
                if (result)
                {
                    SendState(null, 100,
                        StateMessageType.WriteFileByNameProgress);
                }
                else
                { 
                    TraceMsg("Запись файла " + FileName + " произошла неуспешно...");
                }
            }
            
            return result;
        }

        /// <summary>
        /// Прочитать файл
        /// </summary>
        /// <param name="FileName">Имя файла</param>
        /// <param name="FileData">Файл</param>
        /// <param name="CommandResult">Результат выполнения</param>
        /// <param name="ErrMsg">Ошибка</param>
        /// <returns>true - если файл прочитан успешно, иначе false</returns>
        public bool ReadFile(string FileName, out byte[] FileData, out string CommandResult, out string ErrMsg)
        {
            // Resolves the name to a number, falling back to the SystemCmdAnswer number for reads,
            // and reads it with the numeric ReadFile. When the number is SystemCmdAnswer on a
            // non-Linux KP, the named file is first copied on the device onto the SystemCmdAnswer
            // file, so any path can be fetched through that one number.
            ErrMsg = string.Empty;
            CommandResult = string.Empty;

            TraceMsg("Чтение файла " + FileName + " ...");
            FileData = null;
            
            string filename = System.IO.Path.GetFileName(FileName);
            int FileNumber = GetFileNumber(filename, GetDefaultFileNumber(false), out ErrMsg);
            //Если это системные файлы, использовать для передачи имя файла,
            //все остальное номер
            switch ((KP_FN_QNX)FileNumber)
            {
                case KP_FN_QNX.SystemCmdAnswer:
                    // Restores the full path, because the cp command below needs it rather than
                    // the bare name.
                    filename = FileName;
                    break;
            }

            if (Canceled())
            {
                ErrMsg = "Операция чтения файла " + FileName + " прервана пользователем";
                TraceMsg(ErrMsg + "\r\n");
                return false;
            }

            SendState(null, 10,
                StateMessageType.ReadFileByNameProgress);

            bool result = false;
            try
            { 
                if ((FileNumber == (int)KP_FN_QNX.SystemCmdAnswer) && !IsKPOnLinux())
                {
                    //Копируем результат в файл с результатами выполнения командной строки
                    string SysCmdAnswerFN = KP_FN_QNX_Consts.GetFileName(KP_FN_QNX.SystemCmdAnswer);
                    if (!ExecuteCommand("cp -v " + filename + " " + SysCmdAnswerFN, true, out CommandResult, out ErrMsg))
                    {
                        return false;
                    }
                    // The cp output must be exactly the one line "cp: Copying <path> to <answer
                    // file>" ending in \r\n. Any other text, such as an error message, fails the
                    // read.
                    if (CommandResult != "cp: Copying " + filename + " to " + SysCmdAnswerFN + "\r\n")
                    {
                        ErrMsg = "Ошибка при копировании файла в КП: " + CommandResult;
                        TraceMsg(ErrMsg + "\r\n");
                        return false;
                    }
                    SendState(null, 20,
                        StateMessageType.ReadFileByNameProgress);
                }
 
                // The numeric read does its own password check and retries.
                if (!ReadFile(FileNumber, out FileData, out ErrMsg))
                {
                    return false;
                }

                result = true;
            }
            finally
            {
                if (result)
                {
                    SendState(null, 100,
                        StateMessageType.ReadFileByNameProgress);
                }
            }

            return result;
        }

        /// <summary>
        /// Получение файла по пересылке 0730(сервисный ini-файл)
        /// </summary>
        /// <param name="IniFileData">Файл с параметрами файлсервера</param>
        /// <returns></returns>
        public bool TryLoadActualIniFileDataFromCache(ref string IniFileData)
        {
            // Keeps the device's file-server ini in step with the locally held copy and returns
            // that copy. If the up-to-date handler reports the copy as stale for _opcId, a hash
            // command runs on the device; if its output lacks the expected hash, the local data is
            // written as FilesrvIni, and then the hash is recorded. Finally, when the handler
            // reports up to date, the local bytes are decoded as ASCII into IniFileData.
            if (FileNumbersByNameFileAlreadyUpToDateHandler == null
                || GetFileNumbersByNameFileDataHandler == null
                || GetCommandCheckHashOnDeviceHandler == null
                || SetFileNumbersByNameFileHashHandler == null
                || GetFileNumbersByNameFileHashHandler == null
                )
            {
                return false;
            }
            var FileNumber = KP_FN_QNX.FilesrvIni;
            
            string CommandCheckHashResult = string.Empty;
            string ErrorString = string.Empty;
            if (!FileNumbersByNameFileAlreadyUpToDateHandler(_opcId))
            {
                TraceMsg(string.Format("Вычисляем контрольную сумму файла №{0}", FileNumber));
                //Проверить посчитать контрольную сумму
                if (ExecuteCommand(GetCommandCheckHashOnDeviceHandler(), true,
                                    out CommandCheckHashResult, out ErrorString))
                {
                    TraceMsg("Результат:"+CommandCheckHashResult);
                    var Md5HashString = GetFileNumbersByNameFileHashHandler();
                    //Проверяем абентичность файлов
                    if (!CommandCheckHashResult.Contains(Md5HashString))
                    {
                        //Отправить на контроллер
                        if (!SendFile((int)FileNumber, GetFileNumbersByNameFileDataHandler(), out ErrorString))
                        {
                            TraceMsg(string.Format("Не удалось записать актуальную верию файла №{0}: {1}", FileNumber, ErrorString));
                            return false;
                        }
                    }
                    // Recorded whether or not a write was needed, since either way the device copy
                    // now matches the local data.
                    SetFileNumbersByNameFileHashHandler(_opcId);
                }
                else
                {
                    TraceMsg(string.Format("Не удалось вычислить контрольную сумму файла №{0}: {1}", FileNumber, ErrorString));
                    return false;
                }
            }
            // Checked again rather than in an else branch, so that if recording the hash makes the
            // handler report up to date, the data is returned in the same call.
            if (FileNumbersByNameFileAlreadyUpToDateHandler(_opcId))
            {
                TraceMsg(string.Format("Файл №{0} актуален", FileNumber));
                var ByteFileData = GetFileNumbersByNameFileDataHandler();
                try
                {
                    IniFileData = Encoding.ASCII.GetString(ByteFileData);
                }
                catch (Exception ex)
                {
                    TraceMsg(string.Format("Ошибка при декодировании данных файла № {0}: {1}", FileNumber, ex.Message));
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// A Linux KP gets the number straight from NOF_Converter.ToNOF on the name. Other KPs look
        /// the name up in the ini text, and on failure or a result of 0 the caller's
        /// DefaultFileNumber is returned.
        /// </summary>
        public int GetFileNumber(string FileName, int DefaultFileNumber, out string ErrMsg)
        {
            int FileNumber = 0;

            // Reading SoftwareVersion here rereads the version tag only for the trace line, and
            // IsKPOnLinux reads it once more.
            TraceMsg("Версия ПО КП: " + SoftwareVersion.ToString());

            if (IsKPOnLinux())
            {
                //Всегда передаем в файл 0
                ErrMsg = string.Empty;
                //Получаем номер файла
                FileNumber = NOF_Converter.ToNOF(FileName);
                TraceMsg("Номер файла(Linux) " + FileNumber.ToString() + " для " + FileName);

            }
            else
            {                 
                //Попытка получения номера файла каким-либо образом
                if (!TryGetFileNumber(FileName, ref filesrv_ini, out FileNumber, out ErrMsg) || FileNumber == 0)
                {
                    //Если не удалось получить номер файла ведем себя по-старому 
                    //избегая штатных ситуаций
                    return DefaultFileNumber;
                }
            }
            return FileNumber;
        }

        /// <summary>
        /// Looks FileName up in the file-server ini text and takes the number from the [n] section
        /// header just before its Name= line.
        /// </summary>
        public bool TryGetFileNumber(string FileName, ref string IniFileData, out int FileNumber, out string ErrMsg)
        {
            ErrMsg = string.Empty;
            FileNumber = 0;


            TraceMsg("Запрос номера файла " + FileName + " ...");

            string filename = System.IO.Path.GetFileName(FileName);


            // The ini text is loaded from the device only when the cache handlers can't supply it
            // and no text is held yet. It is read as file 30 in Aux mode with 5 attempts.
            if (!TryLoadActualIniFileDataFromCache(ref IniFileData) && string.IsNullOrWhiteSpace(IniFileData))
            {
                byte[] FileData;
                int ar = 30;

                // If the device read fails, a local copy from the assembly folder combined with
                // MainSettings.Default.FileSrvFilePath is written to the device as file 30. True
                // is then returned with FileNumber still 0, which GetFileNumber treats as not
                // found and replaces with its default.
                if (!ReadFile(ar, out FileData, out ErrMsg, true, 5))
                {
                    try
                    {
                        var fileSrvIni_FilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                                                                MainSettings.Default.FileSrvFilePath);
                        var sendFile = File.ReadAllBytes(fileSrvIni_FilePath);

                        if (sendFile != null && sendFile.Length > 0)
                        {
                            FileData = sendFile;
                            // IniFileData is not filled on this path, so the next lookup tries the
                            // load again.
                            SendFile(ar, sendFile, out ErrMsg);
                            return true;
                        }
                        else
                        {
                            TraceMsg("Не найден файл " + fileSrvIni_FilePath + " для отправки на контроллер");
                        }
                    }
                    catch (Exception ex)
                    {
                        TraceMsg("Не удалось отправить файл " + MainSettings.Default.FileSrvFilePath + " на контроллер: " + ex.ToString());
                    }
                    TraceMsg("Не удалось запросить файл с номером " + ar);
                    return false;
                }

                try
                {
                    IniFileData = Encoding.ASCII.GetString(FileData);
                }
                catch (Exception ex)
                {
                    TraceMsg("Ошибка при перекодировке результата системной команды в строку: " + ex.Message);
                    return false;
                }
            }

            // Worked example: in the text "x\n[730]\r\nName=a.cfg" the match starts at index 9.
            // The 8 characters before it are "\n[730]\r\n", with '[' at 1 and ']' at 5, so the
            // number is 730. The section header must therefore end within 8 characters before
            // Name=.
            string pattern = String.Format(FileSrvIni_NameFileTemplate, filename);
            // LastIndexOf searches the whole text, so if the name appears more than once, the last
            // Name= line wins.
            int ind = IniFileData.LastIndexOf(pattern);
            // Matches before index 7 are rejected, since there is no room before them for a
            // bracketed header.
            if (ind == -1 || (ind < 7))
            {
                return false;
            }

            string nameStr = IniFileData.Substring((ind > 7) ? ind - 8 : 0, 8);
            int n1 = nameStr.LastIndexOf('[');
            int n2 = nameStr.LastIndexOf(']');
            if (n1 == -1 || n2 == -1)
            {
                return false;
            }

            string num = nameStr.Substring(n1 + 1, n2 - (n1 + 1));

            try
            {
                // Non-numeric text between the brackets makes Convert throw, and that is reported
                // as not found.
                FileNumber = Convert.ToInt32(num);
            }
            catch (Exception)
            {
                return false;
            }

            TraceMsg("Номер файла " + filename + " = " + FileNumber);

            return true;
        }

        /// <summary>
        /// Прочитать файл из КП
        /// </summary>
        /// <param name="FileNumber">Номер файла</param>
        /// <param name="FileData">Данные</param>
        /// <param name="ErrMsg">Результат выполнения</param>
        /// <returns></returns>
        public bool ReadFile(int FileNumber, out byte[] FileData, out string ErrMsg)
        {
            // The public form: a direct (non-Aux) read with five attempts.
            return ReadFile(FileNumber, out FileData, out ErrMsg, false);
        }

        /// <summary>
        /// Прочитать файл из КП
        /// </summary>
        /// <param name="FileNumber">Номер файла</param>
        /// <param name="FileData">Данные</param>
        /// <param name="ErrMsg">Результат выполнения</param>
        /// <param name="aux">Вызов за пределами пересылочной операции</param>
        /// <returns></returns>
        private bool ReadFile(int FileNumber, out byte[] FileData, out string ErrMsg, bool aux=false, int numberAttemps = 5)
        {
            // Names a local receive file in .Имя_файла, then requests the file by writing its
            // 2-byte number to .Данные_конфигурации, and waits for a reply [low, high, code, ...].
            // A reply longer than 3 bytes carries the data inline. A 3-byte reply with code 0 or
            // 59 means the data is taken from the local receive file.
            ErrMsg = string.Empty;
            FileData = null;

            TraceMsg("Чтение файла " + FileNumber.ToString() + "...");

            if ((Group == null) || (Group.Error))
            {
                ErrMsg = "Не создана ОРС группа";
                return false;
            }

            if (Canceled())
            {
                ErrMsg = "Операция чтения файла " + FileNumber.ToString() + " прервана пользователем";
                TraceMsg(ErrMsg + "\r\n");
                return false;
            }
                     

            // Same 60-second password rule as in SendFile.
            TimeSpan span = new TimeSpan(DateTime.Now.Ticks - PasswordSendTime);
            if (PasswordSendTime == 0 || span.TotalSeconds > 60)
            {
                bool result = SendPassword(Password, out ErrMsg, out _);
                if (!result)
                {
                    return result;
                }
            }

            if (Canceled())
            {
                ErrMsg = "Операция чтения файла " + FileNumber.ToString() + " прервана пользователем";
                TraceMsg(ErrMsg + "\r\n");
                return false;
            }

            byte[] SendFileData = new byte[2];
            SendFileData[0] = (byte)(FileNumber & 0x00FF);
            SendFileData[1] = (byte)((FileNumber & 0xFF00) >> 8);
            // Mode is set only after the password step, because SendPasswordInternal sets and
            // clears its own Mode.
            PrepareMode(aux?CurrentMode.AuxReadFile:CurrentMode.ReadFile);
            try
            { 
                // The receive folder is per day under the common documents folder. CreateDirectory
                // also builds any missing parent folders.
                var dir = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments)
                    + "\\Northwind\\NorthwindSystemManager\\Debug\\WCFCS\\" + DateTime.Today.ToString("yyyy-MM-dd") + "\\KPChannel\\";
                //если параметр не начинается символом '\\', дополнительный символ нужно установить, т.к. в противном случае, каталоги не будут созданы
                if(!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                string fullName = dir + "RcvFile.dat";

                // The same path is read back below when the reply carries no inline data.
                Group.SyncWrite(ItemID + ".Имя_файла", fullName);
                // Передаем номер файла для начала приема
                bool FileRequestWasSended = Group.SyncWrite(ItemID + ".Данные_конфигурации", SendFileData);
                FileProgressRecvTime = 0;
                FileSizeInBytesLast = 0;
                if (!FileRequestWasSended)
                {
                    ErrMsg = "Ошибка при записи в тег Данные_конфигурации";
                    TraceMsg(ErrMsg + "\r\n");
                    return false;
                }
                int WaitTimeout = ReadFileTimeout;
                //При чтении файла результат операции (включая данные самого файла) приходят в значении ОРС-тега Данные_конфигурации (сегменты)
                while (true)
                {
                    if (Canceled())
                    {
                        ErrMsg = "Операция пересылки файла " + FileNumber.ToString() + " прервана пользователем";
                        TraceMsg(ErrMsg + "\r\n");
                        return false;
                    }
                    int handleResult = WaitHandles(waitHandles, WaitTimeout);
                    LostConnectionEvent.Reset();
                    WaitResultEvent.Reset();

                    switch (handleResult)
                    {
                        case 0:
                            // Reads accept 3 or more bytes, while file writes require exactly 3.
                            if ((CommandResult == null) || (CommandResult.Count()<3))
                            {
                                ErrMsg = "Ошибка: получен ответ некорректной длины";
                                TraceMsg(ErrMsg + "\r\n");
                                return false;
                            }
                            int MsgFileNumber = CommandResult[0] + (CommandResult[1] << 8);
                            if (MsgFileNumber != FileNumber)
                            {
                                // A reply for another file number is skipped, and the wait repeats
                                // with the same timeout.
                                continue;
                            }
                            int CommadResultLength = CommandResult.Count();
                            byte ErrNumber = CommandResult[2];
                            // TransmitErrorTxt lists code 59 as a file received successfully but
                            // larger than 20 KB, so it is accepted like 0.
                            if ((CommadResultLength > 3) || (ErrNumber == 0) || (ErrNumber == 59))
                            {
                                string SuccessMsg = "Успешное завершение приема файла";
                                TraceMsg(SuccessMsg + " номер " + MsgFileNumber + "\r\n");
                                if (CommadResultLength > 3)
                                {
                                    // Everything after the two number bytes is returned; a 10-byte
                                    // reply gives 8 bytes of FileData.
                                    FileData = new byte[CommadResultLength - 2];
                                    Array.Copy(CommandResult, 2, FileData, 0, CommadResultLength - 2);
                                    SendState(SuccessMsg);
                                }
                                else
                                {
                                    try
                                    {
                                        FileData = File.ReadAllBytes(fullName);
                                    }
                                    catch (Exception ReadFileException)
                                    {
                                        ErrMsg = "Ошибка при чтении из файла";
                                        TraceMsg(ErrMsg + " " + fullName + ": " + ReadFileException.Message + "\r\n");
                                        SendState(ErrMsg);
                                        return false;
                                    }
                                }                            
                                return true;
                            }
                            else
                            {
                                string ErrNumberString = ErrNumber.ToString();
                                int ErrInd = (int)ErrNumber;
                                if (ErrInd < TransmitErrorTxt.Count())
                                {
                                    ErrNumberString += " - " + TransmitErrorTxt[ErrInd];
                                }

                                if (ErrInd == 3 || ErrInd == 4)
                                {
                                    //нет связи или нет ответа от КП, тогда пробуем разослать файл еще раз
                                    if (numberAttemps > 1)
                                    {
                                        TraceMsg("Операция приема файла номер" + FileNumber + ": Нет ответа КП\r\n");

                                        System.Threading.Thread.Sleep(2000);

                                        return ReadFile(FileNumber, out FileData, out ErrMsg, aux, --numberAttemps);
                                    }
                                }

                                ErrMsg = "Ошибка при приеме файла";
                                TraceMsg(ErrMsg + " номер " + MsgFileNumber + ": " + ErrNumberString + "\r\n");
                                SendState(ErrMsg);
                                return false;
                            }
                        case 1:
                            ErrMsg = "Операция приема файла прервана пользователем";
                            TraceMsg("Операция приема файла номер " + FileNumber + " прервана пользователем\r\n");
                            CancelFile();
                            SendState(ErrMsg);
                            return false;
                        case 2:
                            if (numberAttemps > 1)
                            {
                                TraceMsg("Операция приема файла номер" + FileNumber + ": Соединение с КП утеряно\r\n");

                                System.Threading.Thread.Sleep(2000);

                                return ReadFile(FileNumber, out FileData, out ErrMsg, aux, --numberAttemps);
                            }
                            ErrMsg = "Ошибка при приеме файла: Нет ответа от КП";
                            TraceMsg(ErrMsg + " номер " + FileNumber + "\r\n");
                            SendState(ErrMsg);
                            return false;
                        case WaitHandle.WaitTimeout:
                            TimeSpan howLongReadFileTimeSpan = new TimeSpan(DateTime.Now.Ticks - FileProgressRecvTime);
                            //Если первая попытка чтения файла, FileProgressRecvTime = 0
                            if ((FileProgressRecvTime == 0) && (numberAttemps > 1))
                            {
                                TraceMsg("Повтор операции приема файла номер" + FileNumber + ": По истечении таймаута\r\n");
                                System.Threading.Thread.Sleep(2000);

                                return ReadFile(FileNumber, out FileData, out ErrMsg, aux, --numberAttemps);
                                
                            }
                            // On the last attempt with no progress, elapsed time counts from tick
                            // 0, so the read fails here.
                            if (howLongReadFileTimeSpan.TotalMilliseconds >= ReadFileTimeout)
                            {
                                ErrMsg = "Нет ответа на запрос файла";
                                TraceMsg("Нет ответа на пересылку файла номер " + FileNumber + "\r\n");
                                SendState(ErrMsg);
                                return false;
                            }
                            // With progress, the remaining wait is 420000 ms minus the time since
                            // the last update, as in SendFile.
                            WaitTimeout = ReadFileTimeout - (int)(howLongReadFileTimeSpan.TotalMilliseconds);      
                            break;
                        default:
                            return false;
                    }
                }
            }
            finally
            {
                SetMode(CurrentMode.None);
            }
        }
#endregion

#region Системная команда
        public delegate bool ExecuteCommandDelegate(string Command, bool NeedResult, out string ExecCommandResult, out string ErrMsg);
        /// <summary>
        /// Starts ExecuteCommand with NeedResult true through BeginInvoke and returns at once with
        /// empty outputs. The delegate is passed as the async state so that ExecuteCommandEnd can
        /// recover both the results and this KP.
        /// </summary>
        public bool ExecuteCommandAsync(string Command, out string ExecCommandResult, out string ErrMsg, AsyncCallback cb)
        {
            ErrMsg = string.Empty;
            ExecCommandResult = string.Empty;

            ExecuteCommandDelegate handler = new ExecuteCommandDelegate(ExecuteCommand);
            handler.BeginInvoke(Command, true, out ExecCommandResult, out ErrMsg,
                cb, handler);
            return true;
        }

        /// <summary>
        /// Expects the IAsyncResult from ExecuteCommandAsync, because it casts AsyncState back to
        /// the delegate and the delegate's Target to KP.
        /// </summary>
        public static bool ExecuteCommandEnd(IAsyncResult ar, out string ExecCommandResult, out string ErrMsg, out KP target)
        {
            ExecuteCommandDelegate asyncDelegate = (ExecuteCommandDelegate)ar.AsyncState;
            target = (KP)asyncDelegate.Target;

            return asyncDelegate.EndInvoke(out ExecCommandResult, out ErrMsg, ar);
        }


        /// <summary>
        /// Выполнить системную команду
        /// </summary>
        /// <param name="Command">Команда</param>
        /// <param name="NeedResult">Ожидать результат выполнения команды</param>
        /// <param name="ExecCommandResult">Выходной результат выполнения команды</param>
        /// <param name="ErrMsg">Ошибка</param>
        /// <returns></returns>
        public bool ExecuteCommand(string Command, bool NeedResult, out string ExecCommandResult, out string ErrMsg)
        {
            // Builds the packet with PrepareSystemCommand and runs the byte form. When a result is
            // wanted, it decodes the output as ASCII with each \n turned into \r\n, the form that
            // the cp output checks in the file methods compare against.
            ErrMsg = string.Empty;
            ExecCommandResult = string.Empty;

            TraceMsg("Системная команда " + Command + "...");

            if ((Group == null) || (Group.Error))
            {
                ErrMsg = "Не создана ОРС группа";
                return false;
            }

            byte[] comand = PrepareSystemCommand(Command);

            byte[] ExecCommandResultBytes;
            if (!ExecuteCommand(comand, NeedResult, out ExecCommandResultBytes, out ErrMsg))
            {
                return false;
            }
            if (NeedResult)
            {
                // A null or empty result leaves ExecCommandResult empty and still returns true.
                if (!ExecCommandResultBytes.IsNullOrEmpty())
                {
                    try
                    {
                        ExecCommandResult = System.Text.Encoding.ASCII.GetString(ExecCommandResultBytes);
                        ExecCommandResult = ExecCommandResult.Replace("\n", "\r\n");
                    }
                    catch (Exception ex)
                    {
                        ErrMsg = "Ошибка при перекодировке результата системной команды в строку";
                        TraceMsg(ErrMsg + ": " + ex.Message + "\r\n");
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Выполнить системную команду
        /// </summary>
        /// <param name="p">Пакет системной команды</param>
        /// <param name="NeedResult">Ожидать результат выполнения команды</param>
        /// <param name="ExecCommandResult">Выходной результат выполнения команды</param>
        /// <param name="ErrMsg">Ошибка</param>
        /// <returns></returns>
        public bool ExecuteCommand(byte[] p, bool NeedResult, out byte[] ExecCommandResult, out string ErrMsg)
        {
            // A Linux KP receives the packet as file 250, and the result, if wanted, is polled as
            // file 251. Other KPs receive it through the .Системная_команда tag; the handler
            // delivers the answer code in byte 0, and the output is then read as file 0x100.
            ErrMsg = string.Empty;
            ExecCommandResult = null;

            TraceMsg("Версия ПО КП: " + SoftwareVersion.ToString());

            if (IsKPOnLinux())
            {
                bool result = false;
                try
                {
                    // On Linux the command is simply a file write, so the password check and
                    // retries come from SendFile.
                    if (!SendFile(250, p, out ErrMsg))
                    {
                        ErrMsg = "Не удалось отправить команду для выполнения: " + ErrMsg;
                        TraceMsg(ErrMsg);
                        return result;
                    }

                    if (Canceled())
                    {
                        ErrMsg = "Операция пересылки системной команды прервана пользователем";
                        TraceMsg(ErrMsg + "\r\n");
                        return result;
                    }

                    if (!NeedResult)
                    {
                        TraceMsg("Команда успешно выполнена");
                        result = true;
                        return result;
                    }

                    // Up to 10 reads (k from 0 to 9), with progress 50, 55, … 95 and a 1 s pause
                    // after each read, including the one that succeeds. An empty file counts as
                    // not ready yet.
                    int N = 9;
                    int k = 0;
                    bool res = false;
                    do
                    {
                        SendState(null, 50 + k * 5,
                            StateMessageType.SystemCommandProgress);
                        if (Canceled())
                        {
                            ErrMsg = "Операция чтения результата выполнения системной команды прервана пользователем";
                            TraceMsg(ErrMsg + "\r\n");
                            return result;
                        }
                        TraceMsg(String.Format("Попытка №{0}: Чтение результата выполнения команды", k+1));
                        res = ReadFile(251, out ExecCommandResult, out ErrMsg) && !ExecCommandResult.IsNullOrEmpty();
                        if (Canceled())
                        {
                            ErrMsg = "Операция чтения результата выполнения системной команды прервана пользователем";
                            TraceMsg(ErrMsg + "\r\n");
                            return result;
                        }
                        System.Threading.Thread.Sleep(1000);
                        k++;
                    } while (k <= N && !res);
                    if (!res)
                    {
                        ErrMsg = "Не удалось вычитать результат выполнения команды: " + ErrMsg;
                        TraceMsg(ErrMsg);
                        return result;
                    }
                    result = true;
                    TraceMsg("Команда успешно выполнена, реультат выполнения команды успешно прочитан");
                    return result;
                }
                finally
                { 
                    if (result)
                    {
                        SendState(null, 100,
                            StateMessageType.SystemCommandProgress);
                    }
                    // SendFile and ReadFile already reset Mode; this also covers the returns made
                    // before them.
                    SetMode(CurrentMode.None);
                }
            }
            else
            {
                if ((Group == null) || (Group.Error))
                {
                    ErrMsg = "Не создана ОРС группа";
                    return false;
                }

                // Same 60-second password rule as in the file methods.
                TimeSpan span = new TimeSpan(DateTime.Now.Ticks - PasswordSendTime);
                if (PasswordSendTime == 0 || span.TotalSeconds > 60)
                {
                    bool result = SendPassword(Password, out ErrMsg, out _);
                    if (!result)
                    {
                        return result;
                    }
                }

                if (Canceled())
                {
                    ErrMsg = "Операция пересылки системной команды прервана пользователем";
                    TraceMsg(ErrMsg + "\r\n");
                    return false;
                }

                bool ok = false;

                PrepareMode(CurrentMode.SendSysCommand);

                try
                { 
                    // Sent as is. The answer code arrives through the Системная_команда handler
                    // while Mode is SendSysCommand.
                    if (!Group.SyncWrite(ItemID + ".Системная_команда", p))
                    {                
                        ErrMsg = "Ошибка при записи в тег Системная_команда";
                        TraceMsg(ErrMsg + "\r\n");
                        return false;
                    }

                    if (Canceled())
                    {
                        ErrMsg = "Операция пересылки системной команды прервана пользователем";
                        TraceMsg(ErrMsg + "\r\n");
                        return false;
                    }

                    SendState(null, 
                        NeedResult?10:90, 
                        StateMessageType.SystemCommandProgress);

                    // The wait is 420000 ms when a result is wanted and 1000 ms otherwise.
                    int WaitTimeout = NeedResult?SysCommandTimeout:1000;
                    byte ErrNumber = 0;
                    string execResultMsg = string.Empty;
                    bool CommandFinished = false;
                    // Codes 10 and 11 are intermediate answers (driver start and command start in
                    // SystemTaskAnswerTxt). The loop waits again with the same timeout until
                    // another code arrives.
                    while (!CommandFinished)
                    {
                        int handleResult = WaitHandles(waitHandles, WaitTimeout);
                        LostConnectionEvent.Reset();
                        WaitResultEvent.Reset();

                        switch (handleResult)
                        {
                            case 1:
                                ErrMsg = "Операция пересылки системной команды прервана пользователем";
                                TraceMsg("\r\n");
                                return false;
                            //Поскольку выполняется без задержки передача таймаутов отличаются, поэтому долгое выполнение NeedResult == false может заканчиваться типом WaitEvent WaitTimeout
                            case WaitHandle.WaitTimeout:
                                if (!NeedResult)
                                {
                                    ok = true;
                                    return true;
                                }
                                ErrMsg = "Нет ответа на системную команду";
                                TraceMsg(ErrMsg + "\r\n");
                                return false;
                            case 0:
                                // A wake-up with no stored reply is logged, and the loop waits
                                // again.
                                if (CommandResult == null)
                                {
                                    ErrMsg = "Ошибка: получен ответ некорректной длины";
                                    TraceMsg(ErrMsg + "\r\n");
                                    break;
                                }

                                ErrNumber = CommandResult[0];
                                execResultMsg = ErrNumber.ToString();
                                if (ErrNumber < SystemTaskAnswerTxt.Count())
                                {
                                    execResultMsg += " - " + SystemTaskAnswerTxt[(int)ErrNumber];
                                }

                                execResultMsg = "Код результата системной команды: " + execResultMsg;
                                TraceMsg(execResultMsg + "\r\n");

                                if (ErrNumber != 10 && ErrNumber != 11)
                                {
                                    CommandFinished = true;
                                }
                                break;
                            default:
                                // A lost connection (index 2) falls here, and the loop simply
                                // waits again.
                                break;
                        };
                    }

                    //Очистка очереди системных команд
                    if (ErrNumber == 12 && p.Length == 2 && !NeedResult)
                    {
                        // Code 12 (queue cleared) answers the 2-zero-byte packet that
                        // PrepareSystemCommand builds for an empty command. It counts as success
                        // only for that packet when no result is wanted.
                        ok = true;
                        return true;
                    }

                    // Any other non-zero final code fails, with the coded text as ErrMsg.
                    if (ErrNumber != 0)
                    {
                        ErrMsg = execResultMsg;
                        return false;
                    }

                    //Если результат не нужно ждать, то выходим
                    if (!NeedResult)
                    {
                        ok = true;
                        return true;
                    }

                    if (Canceled())
                    {
                        ErrMsg = "Операция пересылки системной команды прервана пользователем";
                        TraceMsg(ErrMsg + "\r\n");
                        return false;
                    }

                    SendState(null, 50, StateMessageType.SystemCommandProgress); 

                    //пытаемся прочитать результат выполнения системной команды из файла
                    int FileReadRepeatLimit = 2;
                    // Output is read as file 0x100 in Aux mode, at most twice with a 1 s pause
                    // between reads. A cancel ends the method at once.
                    bool ReadFileResult = false;
                    while (FileReadRepeatLimit-- > 0)
                    {
                        string ErrMsg2;
                        ReadFileResult = ReadFile(0x100, out ExecCommandResult, out ErrMsg2, true);
                        if (ReadFileResult)
                            break;

                        if (!Canceled())
                        {
                            ErrMsg = "Ошибка при чтении файла результата выполнения системной команды: " + ErrMsg2;
                            TraceMsg(ErrMsg + "\r\n");
                        }
                        else
                        { 

                            return false;
                        }

                        System.Threading.Thread.Sleep(1000);
                    }


                    // Empty output is allowed; the outcome depends only on whether a read
                    // succeeded.
                    string exec_result = ( ExecCommandResult.IsNullOrEmpty()? string.Empty : Encoding.ASCII.GetString(ExecCommandResult));
                    string trace_message = "Результат выполнения системной команды: " + exec_result + "\r\n";
                    TraceMsg(trace_message);

                    //Если результат нужно ждать, то нужны два условия - живо соединение и успешное выполнение
                    ok = NeedResult ? ReadFileResult : true;

                    return ok;
                }
                finally
                {
                    if (ok)
                    {
                        SendState(null, 100, 
                            StateMessageType.SystemCommandProgress);
                    }
                    SetMode(CurrentMode.None);
                }
            }
        }
#endregion

#region Отмена операции
        /// <summary>
        /// Отменить текущую операцию
        /// </summary>
        /// <param name="ErrMsg">Ошибка</param>
        /// <returns></returns>
        public virtual bool Cancel(out string ErrMsg)
        {
            // Signals cancel to a running exchange: Mode becomes Canceled and both CancelEvent and
            // the token fire. If the previous Mode had a transfer bit, the device transfer is
            // stopped with CancelFile. Mode is then set to None, so a waiting loop mostly learns
            // of the cancel through CancelEvent (index 1), which stays set until the next
            // PrepareMode.
            ErrMsg = null;
            CurrentMode rmode = Mode;

            SetMode(CurrentMode.Canceled);
            try
            {
                CancelEvent.Set();
                CancelSource.Cancel();
            }
            catch (Exception)
            { }
            // With a previous Mode of AuxReadFile (6), 6 & 3 = 2, so CancelFile runs. With
            // SendPassword (8), 8 & 3 = 0, so it does not.
            if ((rmode & CurrentMode.TransFile) != 0)
                CancelFile();
            SetMode(CurrentMode.None);
            return true;
        }

        /// <summary>
        /// Отменить текущую операцию
        /// </summary>
        public virtual void Cancel()
        {
            // Unlike Cancel(out), this leaves Mode as Canceled until the running exchange's
            // finally sets None, and it sends no CancelFile; the file wait loops send it
            // themselves when they see index 1.
            SetMode(CurrentMode.Canceled);
            CancelEvent.Set();
            CancelSource.Cancel();
        }

        /// <summary>
        /// Отменить текущую операцию, отменяет пересылку файлов
        /// </summary>
        /// <returns></returns>
        public bool CancelFile()
        {
            // Writes two zero bytes to the file tag, the same layout as a read request for file
            // number 0, and ends the current Mode.
            if ((Group == null) || (Group.Error))
            {
                return false;
            }

            byte[] DataToSent = new byte[2];
            bool res = Group.SyncWrite(ItemID + ".Данные_конфигурации", DataToSent);

            SetMode(CurrentMode.None);

            if (!res)
            {
                TraceMsg("Ошибка при записи в тег Данные_конфигурации\r\n");
            }

            return res;
        }
#endregion
#endregion

        /// <summary>
        /// Raised by SendState only for NoType and FileTransPercent messages.
        /// </summary>
        public event EventHandler<StateChangeEventArgs> OnStateChange;
        
        /// <summary>
        /// Kinds of state message. Calls throughout the class are tagged with them, but SendState
        /// in this class forwards only two kinds.
        /// </summary>
        public enum StateMessageType
        {
            NoType,
            KPState,
            KPSummaryProgress,
            CommandState,
            SystemCommandProgress,
            RestartCommandProgress,
            ReadFileByNameProgress,
            ReadFileByNumberProgress,
            WriteFileByNameProgress,
            WriteFileByNumberProgress,
            KPStateString,
            ChannelStateString,
            KPConnectState,
            ChannelConnectState,
            FileTransPercent,
            FileTransErrorCode,
            FileTransErrorString,
            ErrorCode
        }

        /// <summary>
        /// Информация о состоянии
        /// </summary>
        protected virtual void SendState(string msg, double p = 0, StateMessageType type=StateMessageType.NoType, int stateCode = 0)
        {
            // Passes msg and the percentage p to OnStateChange. stateCode and all other types are
            // dropped here; since the method is virtual, a derived class can override it to use
            // them.
            if (OnStateChange != null)
            {
                if (type == StateMessageType.NoType || type == StateMessageType.FileTransPercent)
                { 
                    OnStateChange(this, new StateChangeEventArgs(msg, p));
                }
            }
        }


#region Утилиты
        /// <summary>
        /// Сформировать пакет системной команды
        /// </summary>
        /// <param name="Command">Имя системной команды</param>
        /// <returns>Пакет</returns>
        public byte[] PrepareSystemCommand(string Command)
        {
            // On Linux the packet is just the ASCII command. Otherwise an empty command becomes
            // two zero bytes, the queue-clearing request. Any other command is split on ';', each
            // part is redirected to file0100, and the result is framed as [2 checksum
            // bytes][length+9][0][1][~Number][length+7][2 CRC bytes][command][0x0A][0].
            byte[] SysPacket = null;

            if (IsKPOnLinux())
            {
                SysPacket = Encoding.ASCII.GetBytes(Command);
            }
            else
            {
                if (Command == string.Empty)
                {
                    SysPacket = new byte[2];
                    SysPacket[0] = 0;
                    SysPacket[1] = 0;
                    return SysPacket;
                }


                //Разделяем системные комманды
                string[] commandLineItems = Command.Split(';');
                //Формируем массив командных строк с перенаправленным результатом проверки
                for (int i = 0; i < commandLineItems.Length; i++)
                {
                    // "ls;df" becomes "ls >file0100 2>>file0100;df >>file0100 2>>file0100", so the
                    // first command truncates the output file and the rest append to it. The trims
                    // remove a trailing \n and then \r, so "ls\r\n" gives "ls".
                    commandLineItems[i] = commandLineItems[i].Trim('\n').Trim('\r') + (i == 0 ? " >file0100 2>>file0100" : " >>file0100 2>>file0100");
                }
                //Объединяем в одну строку
                string FullCommmands = string.Join(";", commandLineItems);

                byte[] CommandArr = Encoding.ASCII.GetBytes(FullCommmands);
                int CommandArrLength = CommandArr.Count();

                // The command is framed by 11 bytes. "ls" becomes a 24-byte command, a 35-byte
                // packet, byte 2 = 33 and byte 6 = 31. The casts keep only the low 8 bits, so
                // these length fields are exact only for commands of up to 246 bytes.
                SysPacket = new byte[CommandArrLength + 11];
                SysPacket[0] = 0; //1й байт checksum - высчитывается позже
                SysPacket[1] = 0; //2й байт checksum
                //Полная длина пакета без 2х CheckSum
                SysPacket[2] = (byte)(CommandArrLength + 9);
                //3й байт
                SysPacket[3] = 0;
                //4й байт
                SysPacket[4] = 0b0000_0001;
                //Первый и второй байты сообщения - КС сообщения
                SysPacket[5] = (byte)(~this.Number);

                SysPacket[6] = (byte)(CommandArrLength + 7);

                // Only bytes 5 and 6 are fed to the CRC stored in bytes 7 and 8; the command text
                // is not covered by it.
                byte[] NumFieldForCRC = new byte[] { SysPacket[5], SysPacket[6] };
                //Первый и второй байты сообщения - КС сообщения
                UpCRC_Enc(NumFieldForCRC, out SysPacket[7], out SysPacket[8]);

                Array.Copy(CommandArr, 0, SysPacket, 9, CommandArrLength);

                //Первый и второй байты сообщения последние
                SysPacket[CommandArrLength + 9] = 0x0A;
                // The command is closed with a line feed and a zero byte.
                SysPacket[CommandArrLength + 10] = 0;
            }
            return SysPacket;
        }

        /// <summary>
        /// Вычислить CRC системной команды
        /// </summary>
        /// <param name="mass">массив данных, начиная с 5го байта (Метка между адресными байтами)</param>
        /// <param name="Lo_CRC">CRC младший байт</param>
        /// <param name="Hi_CRC">CRC старший байт</param>
        private void UpCRC_Enc(byte[] mass, out byte Lo_CRC, out byte Hi_CRC)
        {
            // Starts from the complement of the first two bytes, feeds the remaining bytes and
            // then two zero bytes through CRC_Enc, and complements the result. Fewer than 2 bytes
            // leaves both outputs 0. With the 2-byte input from PrepareSystemCommand, only the two
            // zero bytes go through the loop-free path.
            Lo_CRC = 0;
            Hi_CRC = 0;
            int n = mass.Count();
            //для нахождения CRC в массиве должно быть не меньше 2-х элементов после Метки между адресными байтами
            if (n < 2)
                return;
            Lo_CRC = (byte)~mass[0];
            Hi_CRC = (byte)~mass[1];
            n = n - 2;
            int p = 2;
            for (; n > 0; n--, p++)
                CRC_Enc(mass[p], ref Lo_CRC, ref Hi_CRC);
            // The two trailing zero bytes are fed after the data, as part of this checksum's
            // definition.
            CRC_Enc(0, ref Lo_CRC, ref Hi_CRC);
            CRC_Enc(0, ref Lo_CRC, ref Hi_CRC);
            Lo_CRC = (byte)~Lo_CRC;
            Hi_CRC = (byte)~Hi_CRC;
        }

        /// <summary>
        /// Добавляет следующий байт в контрольную сумму
        /// </summary>
        /// <param name="ar0h">Следующий байт</param>
        /// <param name="Lo_CRC">CRC младший байт</param>
        /// <param name="Hi_CRC">CRC старший байт</param>
        private void CRC_Enc(byte ar0h, ref byte Lo_CRC, ref byte Hi_CRC)
        {
            // One byte step on the 16-bit register held in Lo_CRC and Hi_CRC. The low byte is
            // mixed with its own 4-bit left shift; the result, shifted down, moves into the low
            // slot together with the old high byte; the incoming byte is mixed into the high slot.
            // Each value is cast back to byte when stored.
            byte a0h;
            a0h = (byte)(Lo_CRC ^ (byte)(Lo_CRC << 4));
            Lo_CRC = (byte)(Hi_CRC ^ (a0h >> 4) ^ (a0h << 3));
            Hi_CRC = (byte)(ar0h ^ a0h ^ (a0h >> 5));
        }
#endregion

        /// <summary>
        /// Calls Close first, so no handler is attached when the events are closed. An exchange
        /// started after Dispose would fail in PrepareMode, because closed wait handles throw
        /// ObjectDisposedException.
        /// </summary>
        public virtual void Dispose()
        {
            Close();
            CancelEvent.Close();
            WaitResultEvent.Close();
            LostConnectionEvent.Close();
            GC.SuppressFinalize(this);
        }
#region Trace
        /// <summary>
        /// Writes only at Trace level. Callers still build the message string even when tracing is
        /// off.
        /// </summary>
        void TraceMsg(string msg)
        {
            if (_logger != null)
            {
                if (_logger.IsTraceEnabled)
                {
                    _logger.Trace(msg);
                }
            }
        }
#endregion

#region Режимы
        /// <summary>
        /// Установить текущий режим обмена с КП
        /// </summary>
        /// <param name="mode">Режим обмена</param>
        private void SetMode(CurrentMode mode)
        {
            // Mode is the flag that the handlers and Canceled() read. Every change is traced by
            // name.
            Mode = mode;

            TraceMsg("OPC-канал: Установка режима = " + GetName(Mode));
        }
#endregion

#region 0 - специфика версий ПО КП для работы с файлами
        /// <summary>
        /// Определить является ли КП версии Linux
        /// </summary>
        /// <returns>true - КП выполняет OS Linux, иначе false</returns>
        private bool IsKPOnLinux()
        {
            // Rereads the version tag on each call. The Linux branches throughout the class are
            // taken when the version maps to KP_Software.QNX6_64bit.
            return SoftwareVersion == KP_Software.QNX6_64bit;
        }
        /// <summary>
        /// Номер файла по умолчанию
        /// </summary>
        /// <param name="OnWritingFile">Запись файла?</param>
        /// <returns>Номер файла - 0 для Linux, иначе - для записи FileSRV.INI или для чтения - результат процедуры</returns>
        private int GetDefaultFileNumber(bool OnWritingFile)
        {
            // Returns 0 on Linux. Otherwise it returns SystemCmdAnswer for reads and FilesrvIni
            // for writes; GetFileNumber uses this value only on the non-Linux path.
            const int DefaultFileNumber0 = 0;//для файла фалового сервера
            if (IsKPOnLinux())
            {
                return DefaultFileNumber0;
            }
            if (!OnWritingFile)
            {
                return (int)(KP_FN_QNX.SystemCmdAnswer);
            }
            else
            {
                return (int)(KP_FN_QNX.FilesrvIni);
            }
        }
#endregion
#region 1 - Обработка ожидания

        /// <summary>
        /// Тоже что WaitHandle.WaitAny(events, timeoutMs), но в отличие от WaitAny,
        /// может прервать ожидание, если срабатывает CancelEvent
        /// </summary>
        /// <param name="handles">Объекты синхронизации</param>
        /// <param name="timeoutMs">Время ожидания</param>
        /// <returns></returns>
        private int WaitHandles(WaitHandle[] handles, int timeoutMs)
        {         
            // Waits in 200 ms slices on waitHandles, checks Canceled() before each slice and
            // returns 1 (the CancelEvent index) when it is set. The first signalled index ends the
            // wait. A 1000 ms timeout gives 5 slices, after which WaitHandle.WaitTimeout is
            // returned; the time is rounded down to whole slices, so 1100 ms also gives 5.
            int result = 0;
            int ExecutedCount = timeoutMs / WaitHandlersOnPeriod;
            //Вполняет цикл ожидания время timeoutMs миллисекунд с перерывом на каждые WaitHandlersOnPeriod
            for (int i = 0; i < ExecutedCount; i++)
            {
                if (Canceled())
                {
                    return 1;
                }
                // WaitAny returns the lowest signalled index, so a reply (0) takes precedence over
                // a cancel (1) or a lost connection (2) signalled at the same time.
                result = WaitHandle.WaitAny(waitHandles, WaitHandlersOnPeriod);
                if (result != WaitHandle.WaitTimeout)
                {
                    return result;
                }
            }
            return result;
        }
#endregion
        /// <summary>
        /// Names used in trace output. Combined values other than the declared ones fall into the
        /// numbered default.
        /// </summary>
        private static string GetName(CurrentMode mode)
        {
            string name;
            switch (mode)
            {
                case CurrentMode.None:
                    name = "Без обмена";
                    break;
                case CurrentMode.SendFile:
                    name = "Отправка файла";
                    break;
                case CurrentMode.ReadFile:
                    name = "Чтение файла";
                    break;
                case CurrentMode.AuxFile:
                    name = "Чтение результата системной команды";
                    break;
                case CurrentMode.AuxSendFile: //отправка файла с системной команды
                    name = "Отправка файла с системной команды";
                    break;
                case CurrentMode.AuxReadFile: //Чтение файла с системной команды
                    name = "Чтение файла с системной команды";
                    break;
                case CurrentMode.TransFile:
                    name = "Пересылка файлов";
                    break;
                case CurrentMode.SendPassword:
                    name = "Отправка пароля";
                    break;
                case CurrentMode.SendSysCommand:
                    name = "Отправка системной команды";
                    break;
                case CurrentMode.Canceled:
                    name = "Отмена";
                    break;
                default:
                    name = String.Format("Неизвестный режим ({0})", (int)mode);
                    break;
            }

            return name;
        }

        /// <summary>
        /// Indexed by the result byte of password and file replies: 83 entries, codes 0 to 82.
        /// Callers append the text only when the code is below the count. Codes 65, 69 and 75 have
        /// empty text, so their message is just the number and a dash.
        /// </summary>
        public static string[] TransmitErrorTxt = new string[] {
                                            "Без ошибок",  //0
                                            "Неизвестная ошибка",    //1
                                            "Получено отрицательное подтверждение",    //2
                                            "Нет связи с КП",  //3
                                            "Нет ответа от КП",    //4
                                            "КП отключено",    //5
                                            "Получена отрицательная квитанция",    //6
                                            "Канальный сервис не работает!",   //7
                                            "Канальный сервис не встроен!", //8
                                            "Нет ожидаемого сообщения от КП",  //9
                                            "Идет предыдущий сеанс",    //10
                                            "Ошибка в параметрах команды", //11
                                            "Исключение в TransmitPassword()", //12
                                            "Получен ответ абонента", //13
                                            "Несоответствие номера файла!",    //14
                                            "Несоответствие кода вызова!", //15
                                            "Несоответствие номера секции!",   //16
                                            "Несоответствие номера секции (нет больше секций)!",   //17
                                            "Сообщение \"Вызов секции\" не ожидалось!",    //18
                                            "Ненулевой код ошибки!",   //19
                                            "Сообщение \"Подтверждение файла\" еще не ожидалось!",  //20
                                            "Сообщение \"Подтверждение файла\" не ожидалось!",    //21
                                            "Сообщение \"Файл готов\" не ожидалось!",  //22
                                            "Файл не готов!",  //23
                                            "Нулевая длина файла!",    //24
                                            "Сообщение \"Сегмент\" не ожидалось!", //25
                                            "Некорректная длина сообщения!",   //26
                                            "Нулевая длина секции!",   //27
                                            "Сумма длин секций больше заявленной длины файла!",    //28
                                            "Несоответствие признака последней секции!",   //29
                                            "Несоответствие CRC файла!",   //30
                                            "Сообщение \"Вызов файла/секции\" не ожидалось!",  //31
                                            "Не получена положительная квитанция на файл!",    //32
                                            "Истекли попытки передачи секции!",    //33
                                            "Не получена положительная квитанция на секцию!",  //34
                                            "Сообщение \"Подтверждение файла/секции\"не ожидалось!",   //35
                                            "Сообщение \"Файл готов\" не ожидалось!",  //36
                                            "Сообщение \"Секция готова\" не ожидалось!",    //37
                                            "Секция не готова!",   //38
                                            "Сообщение \"Сегмент\" не ожидалось!", //39
                                            "Сообщение \"Последняя секция/сегмент\" не ожидалось!",    //40
                                            "Получено отрицательное подтверждение на команду",  //41
                                            "По инициативе клиента",   //42
                                            "Исключение в TransmitFile()", //43
                                            "Исключение в DecodeFileMsg()",    //44
                                            "Ошибка в принятом сообщении", //45
                                            "Ошибка создания или открытия файла",  //46
                                            "Ошибка контрольной суммы файла",  //47
                                            "Непредусмотренная услуга связи",  //48
                                            "Несуществующее имя файла",    //49
                                            "Несуществующее имя секции",   //50
                                            "Недопустимая длина файла",    //51
                                            "Недопустимая длина секции",   //52
                                            "Ошибка минимальной длины данных для задачи",  //53
                                            "Повторное имя секции",    //54
                                            "Нет авторизации", //55
                                            "Мало места на диске", //56
                                            "Ошибка CRC файла для передачи",   //57
                                            "Нет прав в канале на прием/передачу файла",  //58
                                            "Файл принят успешно, но размер файла превышает 20Кб", //59
                                            "Смена протокола обмена",  //60
                                            "Команда не принята каналом (канал не готов)", //61
                                            "Получен ответ абонента: Неиспользуемый код сообщения",    //62
                                            "Получен ответ абонента: Нет каких-либо уставок",  //63
                                            "Получен ответ абонента: Нет текущего времени",    //64
                                            "",    // SSSSSS_КД_65 = 65, - Получен ответ абонента: Контроль активной передачи модема(ПРМ-ПРД)
                                            "Получен ответ абонента: Ответ на \"Подтверждение данных\"",   //66
                                            "Получен ответ абонента: Ответ на \"Отключение\"",  //67
                                            "Получен ответ абонента: Ответ на \"Включение\"",  //68
                                            "",    // SSSSSS_КД_69 = 69, - Получен ответ абонента: Ответ на \"Занос файла\" <outdated>
                                            "Получен ответ абонента: Ошибка длины сообщения",  //70
                                            "Получен ответ абонента: Ошибка декодирования сообщения",  //71
                                            "Получен ответ абонента: Временно неиспользуемый код сообщения",   //72
                                            "Получен ответ абонента: Ошибка формата сообщения",    //73
                                            "Получен ответ абонента: Ответ на \"Уставки\"",    //74
                                            "",    // SSSSSS_КД_75 = 75, - Получен ответ абонента: Ответ на \"счит.ф.\"
                                            "Получен ответ абонента: Ответ на \"Телеуправление\"", //76
                                            "Получен ответ абонента: Ответ на \"Запрос устройства\"",  //77
                                            "Получен ответ абонента: Отсутствие требуемых данных", //78
                                            "Получен ответ абонента: Нет задачи для обработки запроса",    //79
                                            "Получен ответ абонента: Ошибка сжатого сообщения",    //80
                                            "Получен ответ абонента: Нет прав на выполнение команды",  //81
                                            "Получен ответ абонента: Передача команды к задаче"	  //82
                                        };

        /// <summary>
        /// Indexed by byte 0 of a system-command answer, codes 0 to 12. ExecuteCommand treats 10
        /// and 11 as intermediate, 12 as the queue-cleared answer and 0 as success.
        /// </summary>
        public static string[] SystemTaskAnswerTxt = new string[]{
                                                    //KET_SYSC_OK
                                                    "Успешное выполнение",  //0
                                                    //KET_SYSC_LENGTH
                                                    "Ошибка длины", //1
                                                    //KET_SYSC_1ST_BYTE
                                                    "Ошибочный 1-ый байт (команда) запроса к svcon",    //2
                                                    //KET_SYSC_FORMAT
                                                    "Ошибка формата системной команды (нет завершающего нуля или превышена максимальная длина команды)",    //3
                                                    //KET_SYSC_ESC
                                                    "Ошибка escape-последовательности", //4
                                                    //KET_AUTH_ERR
                                                    "Ошибка авторизации",   //5
                                                    //KET_SYSC_NOFILE
                                                    "Нет файла \"shutdown\" (при выполнении сброса)", //6
                                                    //KET_SYSC_SAVED
                                                    "",  //7
                                                    //KET_FAILED="KET_FAILED" /Ошибка при выполнении
                                                    "",//8
                                                    //KET_PROG_NEEDED = 9
                                                    "",//9
                                                    //KET_DRIV_START="KET_DRIV_START"/Запуск драйверов
                                                    "Запуск драйверов",//10
                                                    //KET_SYSC_STARTING="KET_SYSC_STARTING"/Начало выдачи команды
                                                    "Начало выдачи команды",//11
                                                    //KET_LIFO_CLEANED = 12 - Очистка очереди системных команд   
                                                    "Очистка очереди системных команд",//12
                        };
    }
}
