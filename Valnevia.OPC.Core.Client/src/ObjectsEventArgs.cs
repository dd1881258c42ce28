/*
 * Event arguments that carry full object descriptions; the params array is stored exactly as
 * passed.
 */
using System;

namespace Valnevia.OPC.Core.Client
{
	public class ObjectsEventArgs : EventArgs
	{
	    public readonly ObjectInfoFull[] Objects;

		internal ObjectsEventArgs(params ObjectInfoFull[] objects)
		{
		    Objects = objects;
		}	
	}
}
