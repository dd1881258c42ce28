/*
 * Exposes a channel's stored protocol settings as typed properties, each read from the channel
 * object with a fixed default and written back to that same object. It also resets three settings
 * from the server type. A new channel runs that reset once when it is created, so BkScanCot,
 * IECGOSTCOTs and TimestampCurr start from its server type rather than from the getter defaults.
 */
using System;
using Grid;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.ASUTP;

namespace Melnoro.Model.KP.Channels
{
	public class ChannelPU_MI120 : ChannelPU_RS
	{
		internal ChannelPU_MI120(Controller controller, IObjectBase channel)
			: base(controller, channel)
		{
			
		}

		#region Properties channels
		public IPropertyBase IECAckFormat
		{
			get { return Object[PropertyType.IecPU_IECAckFormat]; }
		}

		public IPropertyBase IECObjAddrSize
		{
			get { return Object[PropertyType.IecPU_IECObjAddrSize]; }
		}

		/// <summary>
		/// Reads and writes the same stored property that LogicalSubtypeProp returns, and gives 0
		/// when it is unset.
		/// </summary>
		public int LogicalSubtype
		{
			get { return LogicalSubtypeProp.Get(0); }
			set { LogicalSubtypeProp.Set(value); }
		}

		public IPropertyBase LogicalSubtypeProp
		{
			get { return Object[PropertyType.IecPUDevice_LogicalSubtype]; }
		}

		public bool TimestampCurr
		{
			get
			{
				return Object.Get(PropertyType.ChannelPU_TimestampCurr, true);
			}
			set
			{
				Object.Set(PropertyType.ChannelPU_TimestampCurr, value);
			}
		}

		public bool IECTitSVA
		{
			get { return IECTitSVAProp.Get(false); }
			set { IECTitSVAProp.Set(value); }
		}

		public IPropertyBase IECTitSVAProp
		{
			get { return Object[PropertyType.ChannelPU_IECTitSVA]; }
		}

		/// <summary>
		/// When unset, ConfirmIC, ConfirmCS, TerminateIC, FormEI, ClearBufferData and TimestampCurr
		/// read as true, while IECPrioPolicy, IECTitSVA, IECGOSTCOTs and CP24 read as false.
		/// </summary>
		public bool ConfirmIC
		{
			get
			{
				return Object.Get(PropertyType.ChannelPU_ConfirmIC,
				  true);
			}
			set
			{
				Object.Set(PropertyType.ChannelPU_ConfirmIC, value);
			}
		}

		public bool ConfirmCS
		{
			get
			{
				return Object.Get(PropertyType.ChannelPU_ConfirmCS,
							  true);
			}
			set
			{
				Object.Set(PropertyType.ChannelPU_ConfirmCS, value);
			}
		}

		public bool TerminateIC
		{
			get
			{
				return Object.Get(PropertyType.ChannelPU_TerminateIC,
										  true);
			}
			set
			{
				Object.Set(PropertyType.ChannelPU_TerminateIC, value);
			}
		}
		public bool FormEI
		{
			get
			{
				return Object.Get(PropertyType.ChannelPU_FormEI,
										  true);
			}
			set
			{
				Object.Set(PropertyType.ChannelPU_FormEI, value);
			}
		}

		public bool IECPrioPolicy
		{
			get
			{
				return Object.Get(PropertyType.ChannelPU_IECPrioPolicy, false);
			}
			set
			{
				Object.Set(PropertyType.ChannelPU_IECPrioPolicy, value);
			}
		}

		public IPropertyBase MinCycCycle
		{
			get { return Object[PropertyType.ChannelPU_MinCycCycle]; }
		}

		public bool ClearBufferData
		{
			get
			{
				return Object.Get(PropertyType.ChannelPU_ClearBufferData,
										  true);
			}
			set
			{
				Object.Set(PropertyType.ChannelPU_ClearBufferData, value);
			}
		}

		/// <summary>
		/// Both this flag and IECGOSTCOTsProp go through one stored property, so a value set
		/// through either is seen by the other.
		/// </summary>
		public bool IECGOSTCOTs
		{
			get { return IECGOSTCOTsProp.Get(false); }
			set { IECGOSTCOTsProp.Set(value); }
		}

		public IPropertyBase IECGOSTCOTsProp
		{
			get { return Object[PropertyType.IecPU_IECGOSTCOTs]; }
		}

		public IPropertyBase EDT
		{
			get { return Object[PropertyType.ChannelPU_EDT]; }
		}

		/// <summary>
		/// An unset channel reads 2 here, the same value OnChangeTypeServer assigns for Amr_Excel.
		/// </summary>
		public int BkScanCot
		{
			get { return BkScanCotProp.Get(2); }
			set { BkScanCotProp.Set(value); }
		}

		public IPropertyBase BkScanCotProp
		{
			get { return Object[PropertyType.ChannelPU_BkScanCot]; }
		}

		public bool CP24
		{
			get { return Object.Get(PropertyType.ChannelPU_CP24, false); }
			set { Object.Set(PropertyType.ChannelPU_CP24, value); }
		}
		#endregion Properties channels

		public override void OnNewCreate()
		{
			// Runs the server-type defaults so that a new channel starts with settings that match
			// its type.
			OnChangeTypeServer(TypeServer);
		}

		protected override void OnChangeTypeServer(TypeServer type)
		{
			// The base handling runs before the assignments below, so if it sets any of these
			// three properties, the values set here replace them.
			base.OnChangeTypeServer(type);
			// The Amr_Excel server type uses background scan cause 2, no GOST causes of
			// transmission, and timestamps for current values; every other type takes the reverse
			// settings with cause 3. These settings overwrite any user values each time the type
			// changes.
			if (type == TypeServer.Amr_Excel)
			{
				BkScanCot = 2;
				IECGOSTCOTs = false;
				TimestampCurr = true;
			}
			else
			{
				BkScanCot = 3;
				IECGOSTCOTs = true;
				TimestampCurr = false;
			}
		}
	}
}
