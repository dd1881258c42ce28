/*
 * One row of the data monitor. It exposes the fields of an RduLog record together with a sequence
 * number and a display name. The name is resolved once in the constructor. If one of the
 * controller's inputs/outputs has a TOI equal to the record's, that object's name is used;
 * otherwise the name stored in the record is used.
 */
using System;
using System.Linq;
using Grid;
using Grid.Logic;
using GalaSoft.MvvmLight;
using Melnoro.CfgFiles.Rdulog;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;

namespace Melnoro.ViewModel.PageViewModels.Diagnostics.DataMonitoring
{
	public class DataViewModel : ViewModelBase
	{
		private readonly RduLog.Record _record;
		private readonly int _number;

		public DataViewModel(
			int number,
			RduLog.Record record,
			Controller controller)
		{
			_record = record;
			_number = number;
			// Linear search over all of the controller's inputs/outputs for each record; the first
			// match wins.
			var inputOutput = controller.TotalInputOutputs().FirstOrDefault(i => i.GetToi().Equals(_record.Toi));

			if (inputOutput == null)
			{
				Name = _record.Name;
			}
			else
			{
				Name = FnController.GetName(inputOutput.Object);
			}
		}

		public int Number
		{
			get { return _number; }
		}

		public int IECAddress
		{
			get { return _record.IECAddress; }
		}

		public DateTime Timestamp
		{
			get { return _record.Timestamp; }
		}

		public DateTime ControllerTime
		{
			get { return _record.ControllerTime; }
		}

		public string Name { get; private set; }

		public string Value
		{
			get { return _record.Value; }
		}

		public Melnoro.IKPBasis.IEC60870.TransferReason Reason
		{
			get { return _record.Reason; }
		}

		public Melnoro.Logic.KP.ExtensionsProtocolSpecification.DataType Type
		{
			get { return _record.Type; }
		}

		public string ObjId
		{
			get { return _record.Toi.ToString(); }
		}

		public Melnoro.IKPBasis.IEC60870.Qualities Qualities
		{
			get { return _record.Qualities; }
		}
	}
}
