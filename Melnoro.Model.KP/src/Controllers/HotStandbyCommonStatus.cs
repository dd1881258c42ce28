/*
 * Tracks the hot-standby state of a controller pair. It keeps a nullable status word, plus two
 * flags stored outside the word. SetData replaces the word. SetStateInfo overwrites both flags and
 * patches only the RS232 and LAN bits. Both stamp the time and raise CommonStatusChanged with the
 * old and new word. Bit readers and flag getters return false when their source is null.
 */
using System;
using Grid;
using Melnoro.Common.Maths;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP.Objects;

namespace Melnoro.Model.KP.Controllers
{
	public class HotStandbyCommonStatus
	{
		private uint? _commonStatus;
		private bool? _hotStandbyEnabled;
		private bool? _serviceModeEnabled;

		public event EventHandler<ValueEventArg> CommonStatusChanged;

		public HotStandbyCommonStatus()
		{
			_commonStatus = null;
		}

		public uint? CommonStatus
		{
			// Read-only, unlike ControllerCommonStatus: the word changes only through SetData or
			// SetStateInfo.
			get { return _commonStatus; }
		}

		public DateTime CommonStatusDateTime { get; private set; }

		public void SetStateInfo(bool? hotStandbyEnabled, bool? serviceModeEnabled, bool? connectRS232, bool? connectLAN)
		{
			SetStateInfo(hotStandbyEnabled, serviceModeEnabled, connectRS232, connectLAN, DateTime.Now);
		}

		public void SetStateInfo(bool? hotStandbyEnabled, bool? serviceModeEnabled, bool? connectRS232, bool? connectLAN, DateTime dateTime)
		{
			// Both flags are overwritten even with null, so passing null makes the getter read
			// false again.
			_hotStandbyEnabled = hotStandbyEnabled;
			_serviceModeEnabled = serviceModeEnabled;

			uint? data = _commonStatus;
			// A null connection argument leaves its bit as it was. If no word exists yet, the
			// first patch starts from 0.
			if (connectRS232 != null)
				UpdateValueFor(HotStandbyCommonStatusPos.ConnectRS232, connectRS232.Value);

			if (connectLAN != null)
				UpdateValueFor(HotStandbyCommonStatusPos.ConnectLAN, connectLAN.Value);
			var eventArgs = new ValueEventArg(data, _commonStatus);
			CommonStatusDateTime = dateTime;
			if (CommonStatusChanged != null) CommonStatusChanged(this, eventArgs);
		}

		public void SetData(uint data)
		{
			SetData(data, DateTime.Now);
		}

		public void SetData(uint data, DateTime dateTime)
		{
			// The old word is captured before assignment, and the event fires even when the value
			// is the same.
			var eventArgs = new ValueEventArg(_commonStatus, data);
			_commonStatus = data;
			CommonStatusDateTime = dateTime;
			if (CommonStatusChanged != null) CommonStatusChanged(this, eventArgs);
		}

		public bool HotStandbyEnabled
		{
			get
			{
				// A null flag and a false flag both read as false.
				return _hotStandbyEnabled != null && (bool)_hotStandbyEnabled;
			}
		}

		public bool ServiceModeEnabled
		{
			get
			{
				return _serviceModeEnabled != null && (bool)_serviceModeEnabled;
			}
		}

		public bool ThereIsConnectByRS232
		{
			get { return HasValueFor(HotStandbyCommonStatusPos.ConnectRS232); }
		}

		public bool ThereIsConnectByLAN
		{
			get { return HasValueFor(HotStandbyCommonStatusPos.ConnectLAN); }
		}

		public bool SyncedSoftware
		{
			get { return HasValueFor(HotStandbyCommonStatusPos.SyncedSoftware); }
		}

		public bool SyncedNetstart
		{
			get { return HasValueFor(HotStandbyCommonStatusPos.SyncedNetstart); }
		}

		public bool SyncedConfig
		{
			get { return HasValueFor(HotStandbyCommonStatusPos.SyncedConfig); }
		}

		public bool SyncedHotConfig
		{
			get { return HasValueFor(HotStandbyCommonStatusPos.SyncedHotConfig); }
		}

		public bool CorruptedFiles
		{
			get { return HasValueFor(HotStandbyCommonStatusPos.CorruptedFiles); }
		}

		private bool HasValueFor(HotStandbyCommonStatusPos valuePos)
		{
			if (_commonStatus == null)
				return false;
			return ((uint)_commonStatus).GetBitValueByIndex((int)valuePos);
		}

		private void UpdateValueFor(HotStandbyCommonStatusPos valuePos, bool value)
		{
			uint commonStatus = 0;
			if (_commonStatus != null)
				commonStatus = (uint)_commonStatus;
			commonStatus.UpdateMaskByValue((int)valuePos, value);

			// The patched copy is stored back as the new word.
			_commonStatus = commonStatus;
		}
	}
}
