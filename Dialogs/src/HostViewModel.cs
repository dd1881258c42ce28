/*
 * Backs a dialog host window. ApplyConfig copies a ShowDialogMessage into button titles, button
 * visibility, resizing and keyboard options, and can watch two properties of the message's
 * DataContext through reflection. The property named by AutoClosePropertyName sets NeedClose once
 * its value is nonzero, and the one named by CanConfirmPropertyName drives CanConfirm. After the
 * window closes, InterpretDialogResult maps the window's bool? result onto a MessageBoxResult for
 * the configured button set. ApplyConfig must run before TryClose, either command or
 * InterpretDialogResult, since each of them reads _dialogConfig.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Reflection;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;


namespace Dialogs
{
	public class HostViewModel : ViewModelBase
	{
		/// <summary>
		/// Returns true when no closing handler is configured; otherwise the handler's answer
		/// decides whether the window may close.
		/// </summary>
		public bool TryClose()
		{
			if (_dialogConfig.ClosingHandler == null)
			return true;
			return _dialogConfig.ClosingHandler();
		}

		/// <summary>
		/// Set by ApplyConfig and read by every member that calls a handler or interprets the
		/// result; it is null until then.
		/// </summary>
		protected ShowDialogMessage _dialogConfig;

		/// <summary>
		/// Defaults to true, and is overwritten from the message only when the message specifies a
		/// button set.
		/// </summary>
		public bool UseEnterAsOk { get; set; }

		public bool UseButtonOkAsCancel { get; set; }

		string _okButtonTitle;
		public string OkButtonTitle
		{
			get { return _okButtonTitle; }
			set
			{
				if (_okButtonTitle != value)
				{
					_okButtonTitle = value;
					RaisePropertyChanged("OkButtonTitle");
				}
			}
		}

		bool _okButtonVisible;
		public bool OkButtonVisible
		{
			get { return _okButtonVisible; }
			set
			{
				if (_okButtonVisible != value)
				{
					_okButtonVisible = value;
					RaisePropertyChanged("OkButtonVisible");
				}
			}
		}

		string _noButtonTitle;
		public string NoButtonTitle
		{
			get { return _noButtonTitle; }
			set
			{
				if (_noButtonTitle != value)
				{
					_noButtonTitle = value;
					RaisePropertyChanged("NoButtonTitle");
				}
			}
		}

		bool _noButtonVisible;
		public bool NoButtonVisible
		{
			get { return _noButtonVisible; }
			set
			{
				if (_noButtonVisible != value)
				{
					_noButtonVisible = value;
					RaisePropertyChanged("NoButtonVisible");
				}
			}
		}

		string _cancelButtonTitle;
		public string CancelButtonTitle
		{
			get { return _cancelButtonTitle; }
			set
			{
				if (_cancelButtonTitle != value)
				{
					_cancelButtonTitle = value;
					RaisePropertyChanged("CancelButtonTitle");
				}
			}
		}

		bool _cancelButtonVisible;
		public bool CancelButtonVisible
		{
			get { return _cancelButtonVisible; }
			set
			{
				if (_cancelButtonVisible != value)
				{
					_cancelButtonVisible = value;
					RaisePropertyChanged("CancelButtonVisible");
				}
			}
		}

		/// <summary>
		/// Name of the data-context property whose nonzero value requests closing; it stays null
		/// while no such property is watched.
		/// </summary>
		string _autoClosePropertyName;
		bool _needClose;
		/// <summary>
		/// Only ever set to true here. When UseButtonOkAsCancel is on, InterpretDialogResult reads
		/// it to tell an auto-close apart from a user dismissal.
		/// </summary>
		public bool NeedClose
		{
			get { return _needClose; }
			set
			{
				if (_needClose != value)
				{
					_needClose = value;
					RaisePropertyChanged("NeedClose");
				}
			}
		}

		RelayCommand _closedCommand;
		public ICommand ClosedCommand
		{
			get
			{
				// Built lazily and cached, so every binding gets the same command instance;
				// exceptions from the closed handler are swallowed so they cannot escape the close
				// path.
				return _closedCommand ?? (_closedCommand = new RelayCommand(() =>
				{
					if (_dialogConfig.ClosedHandler != null)
					{
						try
						{ 
							_dialogConfig.ClosedHandler();
						}
						catch (Exception)
						{
						}
					}
				}));
			}
		}

		RelayCommand _cancelCommand;
		public ICommand CancelCommand
		{
			get
			{
				// Cached lazily in the same way as ClosedCommand; a cancel handler that throws is
				// ignored.
				return _cancelCommand ?? (_cancelCommand = new RelayCommand(() => 
				{
					if (_dialogConfig.CancelHandler != null)
					{
						try
						{ 
							_dialogConfig.CancelHandler();
						}
						catch (Exception)
						{
						}
					}
				}));
			}
		}

		string _canConfirmPropertyName;
		/// <summary>
		/// Keeps the shared handler from being attached twice when both the auto-close and the
		/// can-confirm property are watched; only the first source passed in gets subscribed.
		/// </summary>
		bool _propertyChangedSubscribed;

		bool _canConfirm;
		public bool CanConfirm
		{
			get { return _canConfirm; }
			set
			{
				if (_canConfirm != value)
				{
					_canConfirm = value;
					RaisePropertyChanged("CanConfirm");
				}
			}
		}

		bool _canResize;
		public bool CanResize
		{
			get
			{
				return _canResize;
			}
			set
			{
				if (_canResize == value) return;
				_canResize = value;
				RaisePropertyChanged("CanResize");
			}
		}

		/// <summary>
		/// Before any ApplyConfig, the defaults match an OK/Cancel box with the No button hidden
		/// and confirmation allowed.
		/// </summary>
		public HostViewModel()
		{
			_okButtonTitle = Common.Strings.Properties.Resources.Ok;
			_okButtonVisible = true;

			_cancelButtonTitle = Common.Strings.Properties.Resources.CancelTitle;
			_cancelButtonVisible = true;

			_noButtonTitle = Common.Strings.Properties.Resources.No;
			_noButtonVisible = false;

			_canConfirm = true;
			_canResize = false;

			UseEnterAsOk = true;
			UseButtonOkAsCancel = false;
		}

		/// <summary>
		/// With no Button value, all three buttons are hidden and the titles, can-confirm and
		/// keyboard settings keep their current values; the auto-close subscription happens either
		/// way.
		/// </summary>
		public void ApplyConfig(ShowDialogMessage msg)
		{
			_dialogConfig = msg;
			CanResize = msg.CanResizeWindow;
			if (msg.Button.HasValue)
			{
				OkButtonVisible = true;

				// For example, YesNoCancel shows both Cancel and No, while OK shows only the OK
				// button.
				CancelButtonVisible = (msg.Button == MessageBoxButton.OKCancel || msg.Button == MessageBoxButton.YesNoCancel);
				NoButtonVisible = (msg.Button == MessageBoxButton.YesNo || msg.Button == MessageBoxButton.YesNoCancel);

				// The OK button doubles as Yes. Without a custom title it reads Ok for OK and
				// OKCancel, and Yes for YesNo, YesNoCancel and any other value.
				if (!string.IsNullOrEmpty(msg.ConfirmButtonTitle))
				{
					OkButtonTitle = msg.ConfirmButtonTitle;
				}
				else if (msg.Button == MessageBoxButton.OK || msg.Button == MessageBoxButton.OKCancel)
				{
					OkButtonTitle = Common.Strings.Properties.Resources.Ok;
				}
				else
				{
					OkButtonTitle = Common.Strings.Properties.Resources.Yes;
				}

				if (!string.IsNullOrEmpty(msg.CancelButtonTitle))
				{
					CancelButtonTitle = msg.CancelButtonTitle;
				}
				else
				{
					CancelButtonTitle = Common.Strings.Properties.Resources.CancelTitle;
				}

				if (!string.IsNullOrEmpty(msg.NoButtonTitle))
				{
					NoButtonTitle = msg.NoButtonTitle;
				}
				else
				{
					NoButtonTitle = Common.Strings.Properties.Resources.No;
				}

				if (!string.IsNullOrEmpty(msg.CanConfirmPropertyName))
					SubscribeToCanConfirmProperty(msg.DataContext, msg.CanConfirmPropertyName);

				UseEnterAsOk = msg.UseEnterAsOk;
				UseButtonOkAsCancel = msg.UseButtonOkAsCancel;
			}
			else
			{
				OkButtonVisible = false;
				CancelButtonVisible = false;
				NoButtonVisible = false;
			}

			if (!string.IsNullOrEmpty(msg.AutoClosePropertyName))
				SubscribeToAutoCloseProperty(msg.DataContext, msg.AutoClosePropertyName);
		}

		/// <summary>
		/// Example: with Button set to OK and UseButtonOkAsCancel on, any close by the user gives
		/// Cancel, while a close after NeedClose was set gives OK. A null result, as Escape leaves
		/// it, gives No only for YesNo; false gives No for YesNoCancel as well.
		/// </summary>
		public MessageBoxResult InterpretDialogResult(bool? dialogResult)
		{
			if (dialogResult.HasValue)
			{
				if (dialogResult.Value == true)
				{
					switch (_dialogConfig.Button)
					{
						case MessageBoxButton.OK:
							if (_dialogConfig.UseButtonOkAsCancel && !NeedClose)
								return MessageBoxResult.Cancel;
							return MessageBoxResult.OK;

						case MessageBoxButton.OKCancel:
							return MessageBoxResult.OK;

						default:
							return MessageBoxResult.Yes;
					}
				}
				else
				{
					switch (_dialogConfig.Button)
					{
						case MessageBoxButton.OK:
							if (_dialogConfig.UseButtonOkAsCancel && !NeedClose)
								return MessageBoxResult.Cancel;
							return MessageBoxResult.OK;

						case MessageBoxButton.YesNo:
						case MessageBoxButton.YesNoCancel:
							return MessageBoxResult.No;

						default:
							return MessageBoxResult.Cancel;
					}
				}
			}
			else
			{
				switch (_dialogConfig.Button)
				{
					case MessageBoxButton.OK:
						if (_dialogConfig.UseButtonOkAsCancel && !NeedClose)
							return MessageBoxResult.Cancel;
						return MessageBoxResult.OK;

					case MessageBoxButton.YesNo:
						return MessageBoxResult.No;

					default:
						return MessageBoxResult.Cancel;
				}
			}
		}

		void SubscribeToAutoCloseProperty(object dataContext, string propertyName)
		{
			if (string.IsNullOrEmpty(propertyName)) return;

			var eventSource = dataContext as INotifyPropertyChanged;
			if (eventSource == null) return;

			_autoClosePropertyName = propertyName;
			SubscribePropertyChanged(eventSource);
			// Calls the handler once straight away, so a property that is already nonzero closes
			// the dialog without waiting for a change event.
			DataContext_PropertyChanged(dataContext, new PropertyChangedEventArgs(_autoClosePropertyName));
		}

		void SubscribePropertyChanged(INotifyPropertyChanged eventSource)
		{
			if (_propertyChangedSubscribed) return;

			_propertyChangedSubscribed = true;
			eventSource.PropertyChanged += DataContext_PropertyChanged;
		}

		void SubscribeToCanConfirmProperty(object dataContext, string propertyName)
		{
			if (string.IsNullOrEmpty(propertyName)) return;

			var eventSource = dataContext as INotifyPropertyChanged;
			if (eventSource == null) return;

			_canConfirmPropertyName = propertyName;
			SubscribePropertyChanged(eventSource);
			// The immediate call copies the property's current value into CanConfirm.
			DataContext_PropertyChanged(dataContext, new PropertyChangedEventArgs(_canConfirmPropertyName));
		}

		/// <summary>
		/// Reads the watched property by reflection and converts it with Convert.ToInt64, so a bool
		/// true becomes 1 and counts as set. Names that match neither field are ignored, as is a
		/// property the sender's type lacks. If both watched names are equal, only the auto-close
		/// branch runs.
		/// </summary>
		void DataContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (_autoClosePropertyName != null && e.PropertyName == _autoClosePropertyName)
			{
				var propInfo = sender.GetType().GetProperty(_autoClosePropertyName);
				if (propInfo == null) return;

				// A later zero value does not reset NeedClose, so it stays true once set.
				if (Convert.ToInt64(propInfo.GetValue(sender, null)) != 0)
				{
					NeedClose = true;
				}
			}
			else if (_canConfirmPropertyName != null && e.PropertyName == _canConfirmPropertyName)
			{
				var propInfo = sender.GetType().GetProperty(_canConfirmPropertyName);
				if (propInfo == null) return;

				var value = propInfo.GetValue(sender, null);
				CanConfirm = Convert.ToInt64(value) != 0;
			}
		}
	}
}
