/*
 * Holds a controller's status word as a nullable uint, with the time it was last set, and decodes
 * single bits and bit fields from it. SetData replaces the whole word, and SetStateInfo patches
 * only the role bit. Both stamp the time and raise CommonStatusChanged with the old and new word.
 * Every decoder treats a null word as no information: it returns Unknown or false, and the two
 * "main role" checks negate that to true.
 */
using System;
using Grid;
using Melnoro.Common.Maths;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP.Objects;

namespace Melnoro.Model.KP.Controllers
{
	public class ControllerCommonStatus
	{
		/// <summary>
		/// Null means no status has been received yet and is distinct from 0.
		/// </summary>
		private uint? _commonStatus;

		public event EventHandler<ValueEventArg> CommonStatusChanged;

		public ControllerCommonStatus()
		{
			_commonStatus = null;
		}

		public uint? CommonStatus
		{
			get { return _commonStatus; }
			// Assigning the property goes through SetData, so it also stamps the current time and
			// raises the event.
			set { SetData(value); }
		}

		public DateTime CommonStatusDateTime { get; set; }

		public void SetStateInfo(bool? isMainRole)
		{
			SetStateInfo(isMainRole, DateTime.Now);
		}

		public void SetStateInfo(bool? isMainRole, DateTime dateTime)
		{
			// The old word is captured before patching so that the event can carry both values.
			uint? data = _commonStatus;
			if (isMainRole != null)
			{
				// The role bit is inverted: isMainRole true stores false, and false stores true. A
				// null argument leaves the word untouched, but the time is still stamped and the
				// event still fires.
				UpdateValueFor(ControllerCommonStatusPos.Role, !isMainRole.Value);
			}
			var eventArgs = new ValueEventArg(data, _commonStatus);
			CommonStatusDateTime = dateTime;
			if (CommonStatusChanged != null) CommonStatusChanged(this, eventArgs);
		}

		public void SetData(uint? data)
		{
			SetData(data, DateTime.Now);
		}

		public void SetData(uint? data, DateTime dateTime)
		{
			// The event arguments are built before the field is overwritten so that they hold the
			// old word. The event fires even when the value is unchanged.
			var eventArgs = new ValueEventArg(_commonStatus, data);
			_commonStatus = data;
			CommonStatusDateTime = dateTime;
			if (CommonStatusChanged != null) CommonStatusChanged(this, eventArgs);
		}

		public KP_CommonStatus_ControllerStatus Status
		{
			get
			{
				if (_commonStatus == null)
					return KP_CommonStatus_ControllerStatus.Unknown;
				// Reads the field that BitsByOffset(8, 4) selects and casts it to the enum. Any
				// value it yields is cast without a range check.
				return (KP_CommonStatus_ControllerStatus)_commonStatus.Value.BitsByOffset(8, 4);
			}
		}

		public KP_CommonStatus_TimeSynchronization TimeSynchronization//Состояние синхронизации часов
		{
			get
			{
				if (_commonStatus == null)
					return KP_CommonStatus_TimeSynchronization.Unknown;
				return (KP_CommonStatus_TimeSynchronization)_commonStatus.Value.BitsByOffset(0, 3);
			}
		}

		//Подключены ли радиочасы
		public bool ThereIsConnectedRadioClock
		{
			get
			{
				if (_commonStatus == null)
					return false;
				// True when the field selected by BitsByOffset(4, 2) is nonzero.
				return _commonStatus.Value.BitsByOffset(4, 2) != 0;
			}
		}

		//Подключен ли NTP сервер
		public bool ThereIsConnectedNTP
		{
			get
			{
				if (_commonStatus == null)
					return false;
				// True when the field selected by BitsByOffset(6, 2) is nonzero.
				return _commonStatus.Value.BitsByOffset(6, 2) != 0;
			}
		}

		public bool ThereIsConnectedNeighboringController
		{
			get { return HasValueFor(ControllerCommonStatusPos.NeighboringController); }
		}

		public bool ThereIsConnectedServer
		{
			get { return HasValueFor(ControllerCommonStatusPos.Server); }
		}

		public bool IsTimeFromControllerPartner
		{
			get { return HasValueFor(ControllerCommonStatusPos.TimeFromControllerPartner); }
		}

		public bool IsTwoControllersWorkInPairs
		{
			get { return HasValueFor(ControllerCommonStatusPos.TwoControllersWorkInPairs); }
		}

		public bool IsControllerWithSecondNumber
		{
			get { return HasValueFor(ControllerCommonStatusPos.ControllerWithSecondNumber); }
		}

		public bool IsMainEstablishedRole
		{
			// Negated bit, so a null word reads as the main established role.
			get { return !HasValueFor(ControllerCommonStatusPos.EstablishedRole); }
		}

		public bool IsMainRole
		{
			// Negated bit, matching the inversion in SetStateInfo. A null word therefore reports
			// the main role.
			get { return !HasValueFor(ControllerCommonStatusPos.Role); }
		}

		public bool IsDataTransferAllowed
		{
			get { return HasValueFor(ControllerCommonStatusPos.DataTransferAllowed); }
		}

		public bool HasAnyFault
		{
			get
			{
				// ORs nine fault flags, so it is false for a null word.
				return HasFaultRadioClock || HasFaultNTP || HasCriticalFaultController || HasFaultControllerFiles || HasFaultControllerFunctioning
					|| HasFaultNetworkSettings || HasFaultTopLevel || HasFaultController || HasFaultFieldLevel;
			}
		}

		public bool HasFaultRadioClock
		{
			get { return HasFaultFor(ControllerCommonStatusFaultPos.FaultRadioClock); }
		}

		public bool HasFaultNTP
		{
			get { return HasFaultFor(ControllerCommonStatusFaultPos.FaultNTP); }
		}

		public bool HasCriticalFaultController
		{
			get { return HasFaultFor(ControllerCommonStatusFaultPos.CriticalFaultController); }
		}

		public bool HasFaultControllerFiles
		{
			get { return HasFaultFor(ControllerCommonStatusFaultPos.FaultControllerFiles); }
		}

		public bool HasFaultControllerFunctioning
		{
			get { return HasFaultFor(ControllerCommonStatusFaultPos.FaultControllerFunctioning); }
		}

		public bool HasFaultNetworkSettings
		{
			get { return HasFaultFor(ControllerCommonStatusFaultPos.FaultNetworkSettings); }
		}

		public bool HasFaultTopLevel
		{
			get { return HasFaultFor(ControllerCommonStatusFaultPos.FaultTopLevel); }
		}

		public bool HasFaultController
		{
			get { return HasFaultFor(ControllerCommonStatusFaultPos.FaultController); }
		}

		public bool HasFaultFieldLevel
		{
			get { return HasFaultFor(ControllerCommonStatusFaultPos.FaultFieldLevel); }
		}

		private bool HasFaultFor(ControllerCommonStatusFaultPos faultPos)
		{
			if (_commonStatus == null)
				return false;
			// The enum's integer value is the bit index in the word.
			return ((uint)_commonStatus).GetBitValueByIndex((int)faultPos);
		}

		private bool HasValueFor(ControllerCommonStatusPos valuePos)
		{
			if (_commonStatus == null)
				return false;
			// Same lookup as HasFaultFor, but indexed by the status-position enum.
			return ((uint)_commonStatus).GetBitValueByIndex((int)valuePos);
		}

		private void UpdateValueFor(ControllerCommonStatusPos valuePos, bool value)
		{
			// Starting from 0 when no word exists means that the first patch yields a word whose
			// other bits are all zero.
			uint commonStatus = 0;
			if (_commonStatus != null)
				commonStatus = (uint)_commonStatus;
			commonStatus.UpdateMaskByValue((int)valuePos, value);

			_commonStatus = commonStatus;
		}
	}
}
