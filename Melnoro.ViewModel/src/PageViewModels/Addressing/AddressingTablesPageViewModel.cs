/*
 * View models for a controller's addressing tables. SourceMeasurementViewModel labels a
 * measurement source, which is either a plain object or a retransmission addressing entry.
 * AddressingTableViewModel wraps either a fixed table given by an enum value or an editable
 * TableAddressing. From whichever one it holds, it works out the display name and the address of
 * each input/output. It also passes table and controller change notifications on as its own
 * PropertyChanged and InputsChanged events. AddressingTablesPageViewModel builds its content page
 * once, from the module that ComponentsConfigViewModel has selected when the page is constructed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Melnoro.Function.KP;
using Melnoro.IKPBasis.KP;
using Grid;
using Melnoro.IKPBasis.ObjId;
using Melnoro.IKPBasis;
using Melnoro.Logic.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Controllers;
using Melnoro.Model.KP.Controllers.Addressing;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.PageViewModels.Communication;
using Thread.Utils;

namespace Melnoro.ViewModel.PageViewModels.Addressing
{
	using System.Linq.Expressions;

    #region SourceMeasurementViewModel

    public class SourceMeasurementViewModel : ViewModelBase
	{
		internal SourceMeasurementViewModel(RetransmissionInputOutputAddressing ioAddressing)
		{
			RetransmissionInputAddressing = ioAddressing;
		}

		internal SourceMeasurementViewModel(Base sourceObject)
		{
			SourceObject = sourceObject;
		}

		public bool IsRetransmission
		{
			// True only when a retransmission addressing entry exists and its UniqueTOI reports
			// retransmission, so an instance built from a Base is never a retransmission.
			get { return RetransmissionInputAddressing?.UniqueTOI != null && RetransmissionInputAddressing.UniqueTOI.IsRetransmission(); }
		}

		public string SourceName
		{
			get
			{
				if(!IsRetransmission)
				{
					return SourceObject == null ? string.Empty : SourceObject.NameView;
				}

				// The blank test uses SourceID, but the text is built from SourceOID plus " - "
				// and the type description when one exists; with no description only the OID is
				// shown.
				return RetransmissionInputAddressing == null || string.IsNullOrWhiteSpace(RetransmissionInputAddressing.SourceID) ? string.Empty :
					RetransmissionInputAddressing.SourceOID + (RetransmissionInputAddressing.SourceTOI.HaveTypeDescription() ? " - " + RetransmissionInputAddressing.SourceTOI.TypeDescription(true) : string.Empty);
			}
		}

		public Base SourceObject { get; private set; }

		public RetransmissionInputOutputAddressing RetransmissionInputAddressing { get; private set; }
	}

	#endregion

	#region AddressingTableViewModel

	public class AddressingTableViewModel : ViewModelBase
	{
		public event EventHandler PropertyChanged;

		public event EventHandler InputsChanged;

		/// <summary>
		/// Fixed-table mode keeps the enum value as the id, and FixedTable depends on that value
		/// being non-negative. No table exists here, so no events are subscribed.
		/// </summary>
		public AddressingTableViewModel(KP_AddresingTable tableID, Controller controller)
		{
			_fixedID = (int)tableID;
			_table = null;
			_controller = controller;
		}

		#region Ctor

		public AddressingTableViewModel(TableAddressing table, Controller controller)
		{
			// -1 selects table-backed mode, in which Id comes from _table.Identifier.
			_fixedID = -1;
			_table = table;
			_table.PropertyChanged += Table_PropertyChanged;
			_table.InputsChanged += _table_InputsChanged;
			// Plain input changes and retransmission input changes both raise the same
			// InputsChanged event.
			_table.RetransmissionInputsChanged += _table_InputsChanged;
			_controller = controller;
			_controller.ChangedChannels += _controller_ChangedChannels;
		}

		private void _controller_ChangedChannels(object sender, ChannelKPEventArg e)
		{
			// Null event arguments are ignored. Otherwise the base FullName notification is raised
			// first, then this class's plain PropertyChanged event.
			if(e == null) return;

			RaisePropertyChanged(() => FullName);
			RaisePropertyChanged();
		}

		#endregion

		#region Public properties

		private Melnoro.IKPBasis.KP.DefaultProtoAddresing Addressing()
		{
			// Only called on branches where FixedTable is true, so Id here is _fixedID cast back
			// to its enum.
			return ((KP_AddresingTable)Id).ToDefaultAddressing();
		}

		public int Id => FixedTable ? _fixedID : _table.Identifier;

		public bool FixedTable => _fixedID >= 0;

		public string FullName
		{
			get
			{
				// Example: protocol "P", table "T" and channels "A, B" give "P - T : A, B"; with
				// no channels the result is just "P - T".
				string usedChannels = string.IsNullOrWhiteSpace(UsedChannelsNames) ? string.Empty : string.Concat(" : ", UsedChannelsNames);
				string protocolName = FixedTable ? AddressingProtocol.ShortName(AddressingProtocol.DefaultProtocol()) : AddressingProtocol.ShortName(_table.TypeProtocol);
				string tableName = FixedTable ? AddresingTable.GetName(_fixedTable) : _table.Name;
				return string.Format("{0} - {1}{2}", protocolName, tableName, usedChannels);
			}
		}

		public string UsedChannelsNames
		{
			get
			{
				StringBuilder builder = new StringBuilder();
				if(!_controller.Channels.Centers.IsNullOrEmpty())
				{
					foreach(ChannelPU channelID in _controller.Channels.Centers)
					{
						// A channel counts as using this table when its AddressingTypeValue equals
						// Id, so fixed ids and table identifiers are compared in the same number
						// space.
						if(channelID.AddressingTypeValue == Id)
						{
							builder.AppendFormat("{0}, ", channelID.NameID);
						}
					}
				}

				// Example: "A, B, " is trimmed to "A, B," and then TrimEnd removes the last comma,
				// giving "A, B"; no matches gives an empty string.
				return builder.ToString().Trim().TrimEnd(',');
			}
		}

		#endregion

		#region Public methods

		public IEnumerable<RetransmissionInputOutputAddressing> RetransmissionInputs()
		{
			// Returns null for a fixed table, because _table is null in that case.
			return _table?.RetransmissionInputs;
		}

		public bool InputOutputUsed(InputOutput io, bool isCommand)
		{
			if(io == null) return false;
			var type = isCommand ? ExtensionsIoa.TOIType.Command : ExtensionsIoa.TOIType.Common;
			if(FixedTable)
			{
				return io.SupportTableAddressing(type, Addressing());
			}

			// For a table-backed entry, commands are looked up by the unique command TOI and
			// everything else by the general TOI; if _table is null the result is false.
			return _table?.GetInputOutputAddressing(isCommand ? io.GetUniqueToiCommand() : io.GetToi()) != null;
		}

		public uint InputOutputAddress(InputOutput io, bool isCommand)
		{
			if(io == null) return 0;
			var type = isCommand ? ExtensionsIoa.TOIType.Command : ExtensionsIoa.TOIType.Common;
			// A fixed table that does not support this io falls through to the table lookup.
			// Because _table is null in fixed mode, that path returns 0, the same value used for
			// "no address".
			if(FixedTable && io.SupportTableAddressing(type, Addressing()))
			{
				return (uint)io.GetIoaByTypeAddressing(type, Addressing());
			}

			if(_table == null) return 0;
			var iOA = _table.GetInputOutputAddressing(isCommand ? io.GetUniqueToiCommand() : io.GetToi());
			return iOA?.AddressObjInf ?? 0;
		}

		#endregion

		private void _table_InputsChanged(object sender, PropertyBaseChangedEventArg e)
		{
			RaiseInputsChanged();
		}

		private void Table_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			RaisePropertyChanged();
		}

		private void RaisePropertyChanged()
		{
			PropertyChanged?.Raise(this);
		}

		private void RaiseInputsChanged()
		{
			InputsChanged?.Raise(this);
		}

		#region Private data members

		private readonly TableAddressing _table;

		private readonly Controller _controller;

		private readonly int _fixedID;

		/// <summary>
		/// Turns _fixedID back into the enum by parsing its decimal text. Enum.Parse also accepts
		/// numbers that match no named member.
		/// </summary>
		private KP_AddresingTable _fixedTable => (KP_AddresingTable)Enum.Parse(typeof(KP_AddresingTable), _fixedID.ToString());

		#endregion
	}

	#endregion

	#region AddressingTablesPageViewModel

	public class AddressingTablesPageViewModel : PageViewModel
	{
		#region Ctor

		public AddressingTablesPageViewModel()
		{
			Title = Resources.AddressingTables;
			_components = Service.GetInstance<ComponentsConfigViewModel>();
			// Content is chosen only here: a Controller module gets the controller addressing page
			// and any other module gets an empty page.
			Content = SelectContentFor(_components.SelectedModule);
		}

		#endregion

		#region Overrides PageViewModel

		override internal PageID ID => PageID.AddressingTablesPage;

		public override TagID Function => TagID.AddressingTables;

		public override bool FunctionSupported(TagID tagID = TagID.None) => tagID == Function;

		public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
		{
		}

		#endregion

		#region Public properties

		public PageViewModel Content
		{
			get { return _content; }
			private set
			{
				if(_content == value)
					return;

				// The outgoing content is cleaned up before it is replaced, so it can release its
				// subscriptions.
				_content?.Cleanup();

				_content = value;
				// The page takes the content's title when it has one; otherwise it keeps the
				// AddressingTables title set in the constructor.
				if(!string.IsNullOrEmpty(_content.Title))
					Title = _content.Title;
				RaisePropertyChanged(() => Content);
			}
		}

		#endregion

		private PageViewModel SelectContentFor(Base module)
		{
			var controller = module as Controller;
			if(controller != null)
				return new ControllerAddressingTablesConfigViewModel(controller);

			return new EmptyPageViewModel();
		}

		private readonly ComponentsConfigViewModel _components;
		private PageViewModel _content;
	}

	#endregion
}
