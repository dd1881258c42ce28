/*
 * Returns the IOA addresses tied to one controller capability: the check-bit capability yields
 * 4820–4829 and 4850–4864 inclusive (25 addresses), and any other value yields an empty list.
 */
using System.Collections.Generic;
using Melnoro.IKPBasis.KP;

namespace Melnoro.Model.Iec870
{
	public static class CapabilitiesIoaCommonComparer
	{
		public static IEnumerable<int> RelatedAddresses(KP_Capabilities capabilities)
		{
			List<int> relatedAddresses = new List<int>();
			// The comparison is equality, so a value that combines this capability with other
			// flags gets the empty list.
			if (capabilities == KP_Capabilities.tkpCODECCheckBit)
			{
				for (int i = 4820; i <= 4829; i++)
				{
					relatedAddresses.Add(i);
				}

				for (int i = 4850; i <= 4864; i++)
				{
					relatedAddresses.Add(i);
				}
			}

			return relatedAddresses;
		}
	}
}
