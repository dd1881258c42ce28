using System;

namespace Valnevia.OPC.Core.Client
{
	/// <summary>
	/// Event arguments carrying the name of the user now registered.
	/// </summary>
	public class UserEventArgs : EventArgs
	{
	    public readonly string UserName;

		public UserEventArgs(string userName)
		{
		    UserName = userName;
		}
	}
}
