/*
 * Event arguments that hold changed object properties; unlike the other argument classes, its
 * constructor is public.
 */
using System;

namespace Valnevia.OPC.Core.Client
{
	/// <summary>
	/// Класс аргументов события PropertiesChanged.
	/// </summary>
    public class PropertiesChangedEventArgs : EventArgs
	{
		public ObjectProperty[] Updates { get; }

        /// <summary>
        /// There is no null check, so Updates may be null.
        /// </summary>
        public PropertiesChangedEventArgs(ObjectProperty[] updates) 
        {
            Updates = updates;
        }
    }
}
