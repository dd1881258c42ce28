/*
 * Shows one RS485 interface on a page. The page's only bound value is the interface name. The
 * constructor registers with the base messenger for ReadCompletedMessage. Each completed read then
 * re-raises Name, so the view picks up a name loaded by that read.
 */
using System;
using GalaSoft.MvvmLight.Messaging;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Interfaces;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.Messages;

namespace Melnoro.ViewModel.PageViewModels.Communication
{
	public class RS485CommunicationConfigViewModel : PageViewModel, IDisposable
	{
		#region Instance data


		private readonly InterfaceRS485 _rs;

		#endregion Instance data

		#region Class's interface

		public RS485CommunicationConfigViewModel(InterfaceRS485 interfaceRS)
		{
			_rs = interfaceRS;
			base.MessengerInstance.Register<ReadCompletedMessage>(this, OnConfigReaded);
		}


		#endregion

		#region IDisposable implementation

		public void Dispose()
		{

		}

		#endregion IDisposable implementation

		/// <summary>
		/// Null when the page was built without an interface.
		/// </summary>
		public string Name => _rs?.Name;


		#region Base class overrides

		internal override PageID ID { get { return PageID.RS485CommunicationConfig; } }
		public override TagID Function { get { return 0; } }
		public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null) { }
		public override bool FunctionSupported(TagID tagID = 0) { return tagID == Function; }
		#endregion


		/// <summary>
		/// True only when an interface and its controller are both present and the controller
		/// reports that it runs on Linux.
		/// </summary>
		private bool OnLinux => _rs?.Controller != null && _rs.Controller.OnLinux();

		private void RefreshView()
		{
			RaisePropertyChanged("Name");
		}

		private void OnConfigReaded(ReadCompletedMessage obj)
		{
			RefreshView();
		}
	}
}
