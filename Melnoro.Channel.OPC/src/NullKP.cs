/*
 * Stands in as an IKP2 with no device behind it: every file, command and restart request returns
 * false with a null command, ReadValue throws NotSupportedException, and the properties return
 * fixed values (state Error, channel and handle -1, OPCID 0, no progress). Subscribing to either
 * event throws, while unsubscribing is ignored.
 */
using Melnoro.IKPBasis.ICommand;
using System;
using System.Collections.Generic;
using Melnoro.IKPBasis.IKP;

namespace Melnoro.Channel.OPC
{
    public class NullKP : IKP2
    {
        #region IKP Membres
        public int OPCID
        {
            get { return 0; }
        }

        public void Close()
        {
        }

        public void Close(bool cancel)
        {
        }

        /// <summary>
        /// Does nothing and reports failure, so callers must test the return value before touching
        /// command.
        /// </summary>
        public bool ExecuteCommand(string command_data, bool read_result, out ICommand command)
        {
            command = null;
            return false;
        }

        public bool Restart(bool forced, out ICommand command)
        {
            command = null;
            return false;
        }

        public bool ReadFile(string file_name, out ICommand command)
        {
            command = null;
            return false;
        }

        public bool ReadFile(int file_number, out ICommand command)
        {
            command = null;
            return false;
        }

        public bool WriteFile(string file_name, byte[] data, out ICommand command)
        {
            command = null;
            return false;
        }

        public bool WriteFile(int file_number, byte[] data, out ICommand command)
        {
            command = null;
            return false;
        }

        public bool ReadValue(string valuePath,out ICommand command) 
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Get-only auto-property that nothing assigns, so it always reads false.
        /// </summary>
        public bool IsFileAbsent
        {
            get;
        }

        /// <summary>
        /// Returns null rather than an empty sequence, so callers must check for null before
        /// enumerating.
        /// </summary>
        public IEnumerable<ICommand> Commands
        {
            get { return null; }
        }

        public double SummaryProgress
        {
            get { return 0.0; }
        }

        public int ChannelID
        {
            get { return -1; }
        }

        public int Handle
        {
            get { return -1; }
        }

        public KPState KpState
        {
            // Fixed at Error, matching StateText.
            get { return KPState.Error; }
        }

        public string StateText
        {
            get { return "Error"; }
        }

        public event EventHandler<StateChangeArgs> OnStateChange
        {
            // Adding a handler throws, so no state change is ever raised; removal is accepted
            // silently.
            add { throw new NotSupportedException(); }
            remove { }
        }

        public event EventHandler<Melnoro.IKPBasis.ICommand.OnCloseArgs> OnCloseEvent
        {
            add { throw new NotSupportedException(); }
            remove { }   
        }
        #endregion
    }
}
