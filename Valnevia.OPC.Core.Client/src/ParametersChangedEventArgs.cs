/*
 * Event arguments that hold parameter updates, which the constructor requires to be non-null.
 */
using System;

namespace Valnevia.OPC.Core.Client
{
    /// <summary>
    /// Класс аргументов события Service.ParametersChanged.
    /// </summary>
    public class ParametersChangedEventArgs : EventArgs
    {
        public UpdateParameter[] Updates { get; }

        internal ParametersChangedEventArgs(UpdateParameter[] updates)
        {
            // Rejecting null here lets handlers read Updates without a null check; an empty array
            // is still accepted.
            if (updates == null)
            {
                throw new ArgumentNullException(nameof(updates));
            }
            Updates = updates;
        }
    }
}
