/*
 * Exception that carries only a message, passed unchanged to the base Exception.
 */
namespace Grid
{
	#region Using Directives

	using System;

	#endregion

	public class EAddressSpace : Exception
	{
		#region C-tors

		public EAddressSpace(string msg) : base(msg)
		{
		}

		#endregion
	}
}
