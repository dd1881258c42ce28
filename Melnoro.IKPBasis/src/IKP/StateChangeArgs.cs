using System;

namespace Melnoro.IKPBasis.IKP
{
    /// <summary>
    /// класс аргументов события состояния ИКП
    /// </summary>
    public class StateChangeArgs : EventArgs
    {
        /// <summary>
        /// определяет ИКП
        /// </summary>
        public IKP2 KP { get; private set; }
        /// <summary>
        /// определяет состояние оборудования
        /// </summary>
        public KPState KpState { get; private set; }
        /// <summary>
        /// определяет состояние текстом
        /// </summary>
        public string StateText { get; private set; }
        /// <summary>
        /// определяет прогресс состояния оборудования
        /// </summary>
        public double SummaryProgress { get; private set; }

        /// <summary>
        /// p is stored as SummaryProgress with no range check.
        /// </summary>
        public StateChangeArgs(IKP2 kp, KPState kpState, string stateText, double p)
        {
            KP = kp;
            KpState = kpState;
            StateText = stateText;
            SummaryProgress = p;
        }
    }
}
