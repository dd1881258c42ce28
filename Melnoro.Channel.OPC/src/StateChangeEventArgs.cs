/*
 * Immutable event data with a message and a progress value; Channel raises it with progress 0 and
 * the text of its state tag.
 */
using System;

namespace Melnoro.Channel.OPC
{
    public class StateChangeEventArgs : EventArgs
    {
        #region Private Attributes

        private String FMessage;
        private Double FProgress;

        #endregion

        #region Constructor

        public StateChangeEventArgs(String message, Double progress)
        {
            FMessage = message;
            FProgress = progress;
        }

        #endregion

        public String Message { get { return FMessage; } }

        public Double Progress { get { return FProgress; } }
    }
}
