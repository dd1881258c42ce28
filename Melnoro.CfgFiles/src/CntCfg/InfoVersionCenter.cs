/*
 * Holds the fixed settings of one KP entry and a version string that can be replaced only by a
 * valid four-part version.
 */
using Melnoro.Model.Iec870.Uchet;
using Melnoro.IKPBasis.KP;
using static Melnoro.CfgFiles.CntCfg.CntCfg;

namespace Melnoro.CfgFiles.CntCfg {

	/// <summary>
	/// Описатель версии
	/// </summary>
	public class InfoVersionCenter {

		public InfoVersionCenter(int id, int addressKP, ChannelOPC channel, 
		                  TypeKP kpType, TypeGroupCEE groupCEEType, UchetSpace uchetSpaceType,
		                         PO poType, KP_Software kpSoftware) {

			ID = id;
			AddressKP = addressKP;
			ChannelOPCType = channel;
			KPType = kpType;
			GroupCEEType = groupCEEType;
			UchetSpaceType = uchetSpaceType;
			POType = poType;
			// Every new instance starts at DefaultVersion until SetVersion accepts a replacement.
			Version = DefaultVersion;
			KPSoftware = kpSoftware;
		}

		public int ID { get; private set; }

		public int AddressKP { get; private set; }

		public ChannelOPC ChannelOPCType { get; private set; }

		public TypeKP KPType { get; private set; }

		public TypeGroupCEE GroupCEEType { get; private set; }

		public UchetSpace UchetSpaceType { get; private set; }

		public PO POType { get; private set; }

		public KP_Software KPSoftware { get; private set; }

		public string Version { get; private set; }

		public const string DefaultVersion = "4.4.0.0";
		private const char VersionDelimeter = '.';
		private const int CountVersionItems = 4;
		/// <summary>
		/// Accepts a string only if it has exactly four dot-separated parts, each a byte from 0 to
		/// 255; otherwise it returns silently and Version keeps its previous value.
		/// </summary>
		public void SetVersion(string version) {
			// A null version throws here.
			var items = version.Split(VersionDelimeter);
			int countItems = 0;
			foreach(var item in items) {
				byte num;
				// Counting stops at the first part that is not a number, so "4.x.0.0" counts 1 and
				// is rejected.
				if(!byte.TryParse(item, out num)) {
					break;
				}
				countItems++;
			}
			if(countItems != CountVersionItems) {
				return;
			}
			Version = version;
		}
	}
}
