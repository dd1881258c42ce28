/*
 * Immutable event data pairing a KP_Interface with a boolean RemoveOrAdd flag; both values are
 * fixed in the constructor and exposed only through getters.
 */
using System;
using Melnoro.IKPBasis.KP;

namespace Melnoro.Model.KP.Channels
{
	public class ChannelKPEventArg : EventArgs
	{
		private readonly KP_Interface _kpInterface;
		private readonly bool _removeOrAdd;
		public ChannelKPEventArg(KP_Interface @interface, bool removeOrAdd)
		{
			_kpInterface = @interface;
			_removeOrAdd = removeOrAdd;
		}

		public KP_Interface KPInterface
		{
			get { return _kpInterface; }
		}

		public bool RemoveOrAdd
		{
			get { return _removeOrAdd; }
		}
	}
}
