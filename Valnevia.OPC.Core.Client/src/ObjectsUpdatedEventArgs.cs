/*
 * Event arguments that hold object updates, set once in the constructor and read-only afterwards.
 */
using System;

namespace Valnevia.OPC.Core.Client
{
	/// <summary>
	/// Класс аргументов события Service.ObjectsUpdated.
	/// </summary>
	public class ObjectsUpdatedEventArgs : EventArgs
	{
		public UpdateObjectData[] Updates { get; }

        /// <summary>
        /// There is no null check, so an explicit null leaves Updates null.
        /// </summary>
        internal ObjectsUpdatedEventArgs(
			params UpdateObjectData[] updates)
		{
			Updates = updates;
		}
	}
}
