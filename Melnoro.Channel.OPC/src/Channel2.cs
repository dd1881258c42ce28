/*
 * Runs commands queued on a channel's KP2 objects, over a single channel object that works with
 * the OPC server. KPs are registered in KP2Map by number and placed in one of two queues according
 * to priority; Execute, on a background thread, always drains the high-priority queue before the
 * normal one. In serial mode (the channel has a COM port property) Execute sends one command at a
 * time through SendCommand. Otherwise each KP runs its own thread and Execute only waits. Before a
 * high-priority command is sent, SetHighPriority switches the channel's active-control properties.
 * RestoreActiveMode puts the saved active mode back once no high-priority KP is left.
 */
using Melnoro.IKPBasis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Valnevia.OPC.Core.Client;
using NLog;
using OPC.Data;
using IKP = Melnoro.IKPBasis.IKP;
using ICommand = Melnoro.IKPBasis.ICommand;
using IKPDispatcher = Melnoro.IKPBasis.IKPDispatcher;

namespace Melnoro.Channel.OPC
{
    public class Channel2 : Channel
    {
        /// <summary>
        /// Property suffixes read or written through GetPropertyValue/SetPropertyValue on this
        /// channel, or on a KP in the case of pTUMode.
        /// </summary>
        public const string pTUMode = ".Режим_ТУ";
        public const string pActive = ".Активность";
        public const string pActiveMode = ".Управление_активностью";
        public const string pComPortNumber = ".СОМ_порт";
        public const string pModem = ".Модем";
        public const string pSerialPolling = ".Последовательный_опрос";
        public const string pCurrentKP = ".Текущее_КП";

        /// <summary>
        /// KPs of this channel keyed by KP number, locked on itself. AddKP throws on a duplicate
        /// number because it uses Dictionary.Add.
        /// </summary>
        public Dictionary<int, KP2> KP2Map = new Dictionary<int, KP2>();

        // This event occurs when Main Queue is not empty
        private readonly AutoResetEvent     // Event occuring when queue is not empty
            QueueNotEmptyEvent = new AutoResetEvent(false);
        /// <summary>
        /// Normal-priority KPs waiting for service; each list is locked on itself and holds a KP at
        /// most once.
        /// </summary>
        private List<KP2> KPQueue = new List<KP2>();
        private List<KP2> HighPrioKPQueue = new List<KP2>();
        public volatile bool
            Terminated = false;
        /// <summary>
        /// Round-robin position in HighPrioKPQueue; -1 means nothing has been taken yet.
        /// </summary>
        private int     CurrIndex = -1;
        private System.Threading.Thread  thread;
        /// <summary>
        /// True when the channel has a COM port property. Commands are then sent one by one by
        /// Execute; otherwise by the KPs' own threads.
        /// </summary>
        private bool    serialMode = true;
        /// <summary>
        /// KP whose command is being sent in serial mode, so Dispose can cancel it and unblock the
        /// waiting send.
        /// </summary>
        private volatile KP2
            CurrKP = null;
        /// <summary>
        /// Active mode saved by SetHighPriority before forcing it to 0; null while nothing has been
        /// saved.
        /// </summary>
        private          byte? _activeControl = null;
        private readonly Logger _logger;



        // Constructor
		public Channel2(string _ItemID, OpcServer _srv, 
            CoreClient _opcCore, EventHandler<EventArgs> OnServerNAError = null)
            : base(_ItemID, _srv, _opcCore, OnServerNAError)
        {
            object val;
            // Serial mode is chosen once here from whether the COM port property exists, before
            // the worker thread starts.
            if (!GetPropertyValue(pComPortNumber, out val))
                serialMode = false;
            _logger = LogManager.GetCurrentClassLogger();
            StartExecute();
        }
		
		
        /// <summary>
        /// Writes back the active mode saved in _activeControl, and only when the current value
        /// differs; it does nothing if none was saved. Called when the last high-priority KP leaves
        /// its queue and on Dispose.
        /// </summary>
        private void RestoreActiveMode()
        {
            if (!_activeControl.HasValue) return;
            object activeMode = GetPropertyValue(pActiveMode, (byte)0);
            if ((byte) activeMode != _activeControl.Value)
			    SetPropertyValue(pActiveMode, _activeControl.Value);                  
        }

        // Dispose()
        public override void Dispose()
        {
            // A second Dispose call returns at once.
            if (Terminated) return;

            Terminated = true;
			// Wakes Execute from its wait so it sees Terminated without waiting out its 5-second
			// timeout.
			QueueNotEmptyEvent.Set();
            if (serialMode)
            {
                KP2 curr_kp = CurrKP;
                if (curr_kp != null)
                    try
                    {
                        // Cancelling the KP being served lets a blocked SendCommand return, so the
                        // Join below can finish.
                        curr_kp.Cancel();
                    }
                    catch (Exception)
                    {
                    }
            }

            // Joins the worker before touching the KPs, so Execute cannot pick a command from a KP
            // that is being disposed.
            thread.Join();

            try
            {
                RestoreActiveMode();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Исключение в Dispose() " + ItemID + " в RestoreActiveMode()");
            }

            try
            {
                base.Dispose();
            }
            catch (Exception ex)
            {
                _logger.Trace(ex, "Исключение в Dispose() " + ItemID + " в base.Dispose()()");
            }

            try
            {
                lock (KP2Map)
                {
                    // Each KP is marked Error before disposal so a SendCommand still
                    // waiting on it returns without sending.
                    foreach (KP2 _kp in KP2Map.Values)
                        try
                        {
                            _kp.SetState(global::Melnoro.IKPBasis.IKP.KPState.Error);
                            _kp.Dispose();
                        }
                        catch (Exception dispose_ex)
                        {
                            _logger.Error(dispose_ex, "Исключение в Dispose() в _kp.Dispose() " + _kp.ItemID);
                        }//foreach с try-catch

                    // The map is cleared under the same lock, so FindKP on this channel returns
                    // null after disposal.
                    KP2Map.Clear();
                }
            }
            catch (Exception)
            {
            }

            KPQueue.Clear();
            HighPrioKPQueue.Clear();
            QueueNotEmptyEvent.Close();
            GC.SuppressFinalize(this);
        }


        // KPQueueGetCommand()
        private Command KPQueueGetCommand()
        {
            // Takes the first available command, with high priority first. High-priority KPs are
            // served round-robin: each pass starts after the index served last and tries at most
            // cnt KPs. Normal KPs are scanned from the start and are only considered while both
            // the channel and the KP report a connection. Returns null when no KP yields a
            // command.
            lock (HighPrioKPQueue)
            {
                int cnt = HighPrioKPQueue.Count;

                if (cnt != 0)  // Если очередь непуста
                {
                    for (int i = 0; i < cnt; i++)
                    {
                        // Wraps the index. With cnt = 3 and CurrIndex = 2, (2 + 1) > 2, so it goes
                        // back to 0. With CurrIndex = 0 it becomes 1.
                        if ((CurrIndex == -1) || (cnt == 1) || ((CurrIndex + 1) > (cnt - 1)))
                            CurrIndex = 0;
                        else
                            CurrIndex++;

                        KP2 kp = HighPrioKPQueue.ElementAt(CurrIndex);
                        _logger.Trace("Из очереди высокого приоритета (всего " + cnt.ToString() +
                            " КП в очереди) взято КП с индексом " + CurrIndex.ToString() + " " + kp.ItemID + " kp_handle = " + kp.Handle);

                        if (kp.CommandsCount != 0)
                        {
                            Command cmd = kp.GetCommand();
                            if (cmd != null)
                                return cmd;
                        }
                    }//for i
                }
            }//lock

            lock (KPQueue)
            {
                if (KPQueue.Count != 0)
                    foreach (var _kp in KPQueue)
                    {
                        if (Connected && _kp.Connected)
                            if (_kp.CommandsCount != 0)
                            {
                                Command cmd = _kp.GetCommand();
                                if (cmd != null)
                                    return cmd;
                            }
                    }
            }//lock

            return null;
        }

        // KPQueueDelCommand()
        public void KPQueueDelCommand(Command cmd)
        {
            ((KP2)cmd.KP).DelCommand(cmd);

            // Signals the worker so it looks for the next command straight away.
            QueueNotEmptyEvent.Set();
        }

        // KPQueueAddKP()
        public void KPQueueAddKP(KP2 kp)
        {
            // Adds the KP to the queue for its current priority, ignoring a KP already queued, and
            // always signals the worker.
            if (kp.Priority == IKPDispatcher.KPPriority.KPP_HIGH)
                lock (HighPrioKPQueue)
                {
                    if (HighPrioKPQueue.IndexOf(kp) == -1)
                        HighPrioKPQueue.Add(kp);
                }
            else lock (KPQueue)
                {
                    if (KPQueue.IndexOf(kp) == -1)
                        KPQueue.Add(kp);
                }
            
            // Without serial mode, the KP's own thread sends its commands. StartThread is called
            // on every add, even when the KP was already queued.
            if (!serialMode)
                kp.StartThread();
            
			QueueNotEmptyEvent.Set();
        }

        // KPQueueRemoveKP()
        private void KPQueueRemoveKP(KP2 kp, bool f)
        {
            // When f is true the KP is removed unconditionally; otherwise only when it has no
            // pending commands.
            if (kp.Priority == IKPDispatcher.KPPriority.KPP_HIGH)
            {
                bool last = false;
                lock (HighPrioKPQueue)
                {
                    if (f || (kp.CommandsCount == 0))
                        HighPrioKPQueue.Remove(kp);
                    last = (HighPrioKPQueue.Count == 0);
                }

                // The channel's active mode is restored once the high-priority queue becomes
                // empty. This path returns without signalling the worker.
                if (last)
                    RestoreActiveMode();
                return;
            }
            else
            {
                lock (KPQueue)
                {
                    if (f || (kp.CommandsCount == 0))
                        KPQueue.Remove(kp);
                }
            }
            
            QueueNotEmptyEvent.Set();
        }

        // KPQueueSetPrioKP()
        private void KPQueueSetPrioKP(KP2 kp, IKPDispatcher.KPPriority prio)
        {
            // Moves a KP between the queues. The new priority is stored even when the KP is in
            // neither queue, and then nothing is moved. Each lock is released before the other
            // queue is locked, so the two locks are never held together.
            if (kp.Priority == prio)
                return;

            if (prio == IKPDispatcher.KPPriority.KPP_HIGH)
            {// Пытаемся перевести в очередь высокого приоритета
                lock (KPQueue)
                {
                    kp.Priority = prio;

                    int index = KPQueue.IndexOf(kp);
                    if (index == -1)
                        return;

                    KPQueue.RemoveAt(index);
                }//lock

                lock (HighPrioKPQueue)
                {
                    HighPrioKPQueue.Add(kp);
                }//lock
            }
            else
            {// Пытаемся перевести в обычную очередь
                lock (HighPrioKPQueue)
                {
                    kp.Priority = prio;

                    int index = HighPrioKPQueue.IndexOf(kp);
                    if (index == -1)
                        return;

                    HighPrioKPQueue.RemoveAt(index);
                }//lock

                lock (KPQueue)
                {
                    KPQueue.Add(kp);
                }//lock
            }
        }//KPQueueSetPrioKP()




        // SetKPPriority()
        public void SetKPPriority(KP2 kp, IKPDispatcher.KPPriority prio)
        {
            // Priority only ever rises here: a request for normal priority, or for the priority
            // the KP already has, is ignored.
            if ((prio == IKPDispatcher.KPPriority.KPP_HIGH) && (kp.Priority != prio))
                KPQueueSetPrioKP(kp, prio);
        }

        /// <summary>
        /// Основная функция выполнения команд поставленных в очередь Queue
        /// </summary>
        private void Execute()
        {
            // Worker loop. It waits up to 5 s for a signal, so queues are also rechecked every 5 s
            // without one. An exception is logged and the loop goes on until Terminated is set.
            while (!Terminated)
                try
                {
                    QueueNotEmptyEvent.WaitOne(5000);
                    if (Terminated) break;
                    // In non-serial mode the KPs send their own commands, so the loop only waits.
                    if (!serialMode) continue;

                    Command cmd = KPQueueGetCommand();
                    if (cmd == null) continue;
                    // A command already completed is just removed from its KP, and nothing is
                    // sent.
                    if (cmd.State == ICommand.KPCommandState.Completed)
                    {
                        KPQueueDelCommand(cmd);
                        continue;
                    }

                    SendCommand(cmd);
                    if (Terminated) break;
                    // After sending, a command that ended Completed or Error is removed from its
                    // KP; a command in any other state stays queued for a later pass.
                    if (cmd.State == ICommand.KPCommandState.Completed
                       || cmd.State == ICommand.KPCommandState.Error)
                        KPQueueDelCommand(cmd);
                    else
                        if (cmd.State == ICommand.KPCommandState.Error)
                        {
                            cmd.resumeTime = DateTime.Now.AddSeconds(5);
                            cmd.suspended = true;
                        }
                }
                catch(Exception ex)
                {
                    _logger.Error(ex, "Исключение в Execute()");
                }
        }




        // SendCommand()
        public void SendCommand(Command cmd)
        {
            // Sends one command to its KP. For a high-priority KP it first switches the channel
            // with SetHighPriority and waits up to 60 s for the KP to connect. It returns without
            // sending if the channel is terminating, if the command is already completed, if the
            // KP is in Error (as Dispose sets it), or if no connection came.
            KP2 _kp = (KP2)cmd.KP;
            if (serialMode) CurrKP = _kp;
            string cmdstr = cmd.Type.ToString() + " на КП " + _kp.ItemID;

            _logger.Trace("Пытаемся отправить команду " + cmdstr+" ID="+cmd.ID.ToString()+"...");
            
            if (_kp.Priority == IKPDispatcher.KPPriority.KPP_HIGH)
            {
                // The event is reset before SetHighPriority starts the switch, so a connection
                // signalled during the switch is not lost.
                _kp.ConnectedEvent.Reset();
                SetHighPriority(_kp);

                if (!_kp.Connected || !Connected )
                {
                    _logger.Trace("Ждем установления связи с КП " + _kp.Number.ToString() + "...");
                    _kp.ConnectedEvent.WaitOne(60000);
                }
                if (Terminated)
                    return;
                if (cmd.State == ICommand.KPCommandState.Completed || _kp.KpState == global::Melnoro.IKPBasis.IKP.KPState.Error)
                    return;
                if (!_kp.Connected) // тайм-аут. Не удалось установить связи
                {
                    // On timeout CurrKP is cleared and the worker is signalled, so it takes the
                    // next command instead of waiting out its 5-second timeout.
                    if (serialMode) CurrKP = null;
                    QueueNotEmptyEvent.Set();
                    _logger.Error("Истек тайм-аут ожидания установления связи с КП " + _kp.Number.ToString());
                    return;
                }
            }

            _kp.SendCommand(cmd);
            _logger.Trace("Завершена обработка команды " + cmdstr);
            
            if (serialMode) 
                CurrKP = null;
        }

        // StartExecute()
        private void StartExecute()
        {
            // Background thread, so it does not keep the process alive. It runs Execute until
            // Dispose sets Terminated and joins it.
            thread = new System.Threading.Thread(Execute);
            thread.IsBackground = true;
            thread.Start();
        }


        // FindKp(kpnum)
        public KP2 FindKP(int KPNumber)
        {
            KP2 _kp = null;

            // Returns null when no KP with that number is registered.
            lock (KP2Map)
                if (KP2Map.TryGetValue(KPNumber, out _kp))
                    return _kp;

            return null;
        }

        // AddKP(kp)
        public void AddKP(KP2 kp)
        {
            lock (KP2Map)
            {
                KP2Map.Add(kp.Number, kp);
            }
        }

        // RemoveKP(kpnum)
        public void RemoveKP(int KPNumber)
        {
            KP2 _kp = null;

            // Takes the KP out of the map first, then forces it out of its queue. An unknown
            // number does nothing.
            lock (KP2Map)
                if (KP2Map.TryGetValue(KPNumber, out _kp))
                    KP2Map.Remove(KPNumber);

            if (_kp != null)
                KPQueueRemoveKP(_kp, true);
        }

        // RemoveKP(kp)
        public void RemoveKP(KP2 kp)
        {
            // Forced removal: the KP leaves its queue even if it still has pending commands.
            lock (KP2Map)
            {
                KP2Map.Remove(kp.Number);
            }

            KPQueueRemoveKP(kp, true);
        }



        /// <summary>
        /// Prepares the channel for a high-priority KP and returns false only if an exception
        /// occurs. Without a COM port property it only makes sure the channel is active. Otherwise
        /// a nonzero active mode is saved in _activeControl and set to 0. The branch then depends
        /// on the modem and serial-polling flags.
        /// </summary>
        private bool SetHighPriority(KP2 kp)
        {
            try
            {
                GetPropertyValue(pActive, true);

                object val;
                if (!GetPropertyValue(pComPortNumber, out val))
                {
                    if (!((bool)GetPropertyValue(pActive, true)))
                        SetPropertyValue(pActive, true);
                    return true;
                }

                object active_mode = GetPropertyValue(pActiveMode, (byte)0);
                object modem = GetPropertyValue(pModem, false);
                object serial = GetPropertyValue(pSerialPolling, (byte)0);

                if ((byte)active_mode != 0)
                {
                    _activeControl = (byte) active_mode;
                    SetPropertyValue(pActiveMode, (byte)0);                    
                }
                    
                // Without a modem, or with serial polling 0, the channel is made active and the KP
                // is put into TU mode, both through its property and through TUModeOn.
                if ((!((bool)modem)) || ((byte)serial == 0))
                {
                    if (!((bool)GetPropertyValue(pActive, true)))
                        SetPropertyValue(pActive, true);
                    kp.SetPropertyValue(pTUMode, true);
                    kp.TUModeOn = true;
                    return true;
                }
                // Otherwise the channel is deactivated before pCurrentKP is written with this KP's
                // number, and reactivated after it.
                if ((bool)GetPropertyValue(pActive, true))
                    SetPropertyValue(pActive, false);
                SetPropertyValue(pCurrentKP, kp.Number);
                SetPropertyValue(pActive, true);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Исключение в SetHighPriority()");
                return false;
            }
        }//SetHighPriority()


    }//class Channel2 : Channel
}//namespace Melnoro.Channel.OPC
