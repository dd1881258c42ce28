/*
 * Holds one device command: its id, target device, type and data, plus a result buffer, optional
 * file fields and an execution state with progress. The SetState overloads change state or
 * progress and raise OnStateChange only when the state or the whole-number part of the progress
 * changes. Cancel marks the command canceled and, if it was executing, cancels the device. Delete
 * asks listeners to close it by id.
 */
using System;
using System.Linq;
using Melnoro.IKPBasis.ICommand;
using Melnoro.IKPBasis.IKP;

namespace Melnoro.Channel.OPC
{
    /// <summary>
    /// Команда для обращения к ОРС серверу
    /// </summary>
    public class Command : ICommand
    {
        private readonly int FID;
        private readonly IKP2 FKP;
        private readonly CommandType FType;
        private readonly byte[] FData;
        public byte[] FResultData;
        public bool readResult;      //нужно для команды записи ТС. нужен результат или нет

        public readonly string DataStr; //нужно для команды передачи файла. это запись

        public readonly string FileName;            //нужно для команд передачи файла
        public readonly int FileNumber;       //нужно для команд передачи файла

        private double FProgress;
        /// <summary>
        /// Volatile because the state is set and read from different threads.
        /// </summary>
        private volatile KPCommandState FState;
        private volatile string FStateText;

        public void SetState(KPCommandState value, string s = null)
        {
            FStateText = s;
            // The text is stored every time, but the event fires only when the state itself
            // changes.
            if (FState != value)
            {
                FState = value;
                SendState();
            }
        }

        public void SetState(double p)
        {
            // Compares whole percents: 12.3 to 12.9 is ignored, 12.9 to 13.0 is stored and
            // reported.
            if ((int)FProgress == (int)p)
                return;

            FProgress = p;
            SendState();
        }

        public void SetState(KPCommandState value, double p, string s = null)
        {
            FStateText = s;
            if (FState != value || (int)FProgress != (int)p)
            {
                FProgress = p;
                FState = value;
                SendState();
            }
        }

        public Command(int id, IKP2 kp, CommandType type, byte[] data, bool read_result, string file_name = null, int file_number = 0, string data_str = null)
        {
            FID = id;
            FKP = kp;
            FType = type;
            FData = data;
            FResultData = null;
            FState = KPCommandState.Ready;
            readResult = read_result;
            FileName = file_name;
            FileNumber = file_number;

            DataStr = data_str;
        }

        #region Члены ICommand

        public int ID { get { return FID; } }

        public IKP2 KP { get { return FKP; } }

        public CommandType Type { get { return FType; } }

        public byte[] Data { get { return FData; } }

        public byte[] ResultData { get { return FResultData; } }

        /// <summary>
        /// Статус исполнения команды в процентах
        /// </summary>
        public double Progress { get { return FProgress; } }

        public KPCommandState State { get { return FState; } }

        private static readonly string[] KPCommandStateText = { "Ready", "WaitingInQueue", "Executing", "Canceled", "Completed", "Error", "ReturnedToQueue" };

        public string StateText
        {
            get
            {
                // An Error state shows the stored text, or "Error" when none was given.
                if (FState == KPCommandState.Error)
                {
                    if (FStateText == string.Empty || FStateText == null)
                        FStateText = "Error";
                    return FStateText;
                }
                // Other states map by numeric value into the seven-entry table; a value of 7 or
                // more falls back to the enum name.
                return (int) FState < KPCommandStateText.Count() ? KPCommandStateText[(int) FState] : FState.ToString();

            }
        }

        public bool Cancel()
        {
            var oldstate = FState;
            // A completed command keeps its state, but the event below is still raised and true is
            // still returned.
            if (oldstate != KPCommandState.Completed)
            {
                FState = KPCommandState.Canceled;
            }
            // если команда находилась в состоянии "выполняется", то производим отбой
            if (oldstate == KPCommandState.Executing) ((KP2)KP).Cancel();
                        
            SendState();
            return true;
        }

        public void SendState()
        {
            if (OnStateChange != null)
                OnStateChange(this, new CommandStateChangeArgs(this, FState, StateText, Progress));
        }

        public void Delete()
        {
            if (OnCloseEvent != null)
                OnCloseEvent(this, new OnCloseArgs(FID));
        }

        public event EventHandler<CommandStateChangeArgs> OnStateChange;
        public event EventHandler<OnCloseArgs> OnCloseEvent;

        /// <summary>
        /// Метка "XXX" команды со статусом callback'а в поток IKP
        /// </summary>
        public volatile bool suspended;

        /// <summary>
        /// Пауза на отправку запроса, чтобы не заклинивало весь поток
        /// </summary>
        public DateTime resumeTime = DateTime.MinValue;

        #endregion
    }
}
