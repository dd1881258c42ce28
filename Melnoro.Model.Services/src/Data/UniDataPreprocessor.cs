/*
 * Turns raw telemetry records into device state and formats telemetry values for display.
 * PreprocessRecord sorts a record by module and pin number into a UTD kind and finds the device
 * that owns the record's TOI through a cached lookup. It then applies the value to a Meter or
 * Controller, and for module records it updates the caller's set of devices that answered.
 * GetStringValue is static and separate: it turns quality, version, timestamp, direction-flag and
 * compound values into display strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Melnoro.IKPBasis.CEE;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task;
using Melnoro.Model.KP.Task.TM.Subblocks;

namespace Melnoro.Model.Services.Data
{
	public class UniDataPreprocessor
	{
		private readonly Controller _controller;
		/// <summary>
		/// Cache filled by GetDevice. Entries are never removed, so once a TOI is cached it keeps
		/// resolving to the same device.
		/// </summary>
		private readonly Dictionary<TOI, Device> _devices;
		/// <summary>
		/// The lock covers only the cache lookup, so GetDevice can be called concurrently. The
		/// caller still owns devicesConnected, and this class never locks it.
		/// </summary>
		private readonly object _guard;

		private enum UTD
		{
			Unknown = -1,
			QualityLinkModules = 0,
			QualityLinkIED,
			QualityLinkCEE,
			SerialNumber,
			HaveConnectIVK,
			STARTDConnectIVK,
			KoefU_IED,
			KoefI_IED,
			VersionCEE,
			VersionIED,
			VersionModule,
			ImpKwt,
			RecieveStateModule,
			EventCEE
		}

		public UniDataPreprocessor( Controller controller )
		{
			_guard = new object();
			_controller = controller;
			_devices = new Dictionary<TOI, Device>();
		}

		public void PreprocessRecord( TUniDData item, HashSet<Device> devicesConnected )
		{
			// Unknown (-1) stays for any module/pin pair not listed below, and the check after the
			// lookup then drops the record.
			var utd = UTD.Unknown;

			if ( item.Module == EModule.CEE )
			{
				if ( item.Pinnum == 16 )
					utd = UTD.SerialNumber;
				else if ( item.Pinnum == 12 )
					utd = UTD.KoefU_IED;
				else if ( item.Pinnum == 13 )
					utd = UTD.KoefI_IED;
				else if ( item.Pinnum == 18 )
					utd = UTD.VersionCEE;
				else if ( item.Pinnum == 17 )
					utd = UTD.ImpKwt;
				else if ( item.Pinnum == 8 )
					utd = UTD.QualityLinkCEE;
				else if ( item.Pinnum == 0 )
					utd = UTD.EventCEE;
			}
			else if ( item.Module == EModule.IED )
			{
				if ( item.Pinnum == 15 )
					utd = UTD.SerialNumber;
				else if ( item.Pinnum == 7 )
					utd = UTD.QualityLinkIED;
				else if ( item.Pinnum == 14 )
					utd = UTD.VersionIED;
			}
			else if ( item.Module.IsModuleOrSubbloc() )
			{
				// For modules and subblocks the pin type decides: type 200 pin 0 is the link-loss
				// flag, type 201 pin 1 is the software version, and any other type 201 pin only
				// shows that the module answered.
				if ( (int)item.TypePin == 200 )
				{
					if ( item.Pinnum == 0 )
						utd = UTD.QualityLinkModules; // Флаг потери связи с модулем
				}
				else if ( (int)item.TypePin == 201 )
				{
					if ( item.Pinnum == 1 )
						utd = UTD.VersionModule; // Версия ПО
					else
						utd = UTD.RecieveStateModule;
				}
			}
			else if ( (int)item.Module == 144 )
			{
				if ( item.Pinnum == 286 )
					utd = UTD.HaveConnectIVK;
				else if ( item.Pinnum == 287 )
					utd = UTD.STARTDConnectIVK;
			}
			
			// The record itself serves as the TOI key for the lookup, and records with no owning
			// device are dropped here.
			var device = GetDevice( item );
			if ( device == null || utd <= UTD.Unknown )
				return;

			if ( device is Meter )
			{
				var meter = device as Meter;
				switch ( utd )
				{
					case UTD.QualityLinkIED:
						meter.SetQualityLink( Convert.ToInt32( item.Value ), false );
						break;
					case UTD.QualityLinkCEE:
						meter.SetQualityLink( Convert.ToInt32( item.Value ), true );
						break;
					case UTD.SerialNumber:
						meter.SerialNumber = item.Value.ToString().Split( new[] { ';' } ).FirstOrDefault();
						break;
					case UTD.KoefU_IED:
						meter.KoefficientU = Convert.ToDouble( item.Value );
						break;
					case UTD.KoefI_IED:
						meter.KoefficientI = Convert.ToDouble( item.Value );
						break;
					case UTD.VersionCEE:
						// The record's value is overwritten with what SetVersionPO returns, so the
						// caller sees the converted value afterwards.
						item.Value = meter.CEE.SetVersionPO( Convert.ToUInt32( item.Value ) );
						break;
					case UTD.VersionIED:
						meter.VersionPO = Convert.ToString( item.Value );
						break;
					case UTD.ImpKwt:
						meter.CEE.FixedImplied = Convert.ToInt32( item.Value );
						break;
					case UTD.EventCEE:
						meter.SetStateOrEventData( Convert.ToInt32( item.Value ), item.Timestamp );
						break;
				}
			}
			else if ( device is Controller )
			{
				switch ( utd )
				{
					case UTD.HaveConnectIVK: //Есть связь с ИВК
						( (Controller)device ).SetQualityLink( Convert.ToInt32( item.Value ), false );
						break;
					case UTD.STARTDConnectIVK:
						( (Controller)device ).SetQualityLink( Convert.ToInt32( item.Value ), true );
						break;
				}
			}

			// Работает со всеми устройствами, имеющими модуль OKI, это для модулей
			switch ( utd )
			{
				case UTD.QualityLinkModules:
					// A true value means the link is lost, hence the negation: value 1 gives
					// isLinked false, so the device leaves devicesConnected.
					var isLinked = !Convert.ToBoolean( item.Value );
					if ( !isLinked )
						devicesConnected.Remove( device );
					device.SetQualityLink( isLinked );
					break;
				case UTD.VersionModule:
					// A version record marks the module as answering, and only a SubblocTIT also
					// stores the version byte.
					devicesConnected.Add( device );
					var tit = device as SubblocTIT;
					if ( tit != null )
						tit.Version = Convert.ToByte( item.Value );
					break;
				case UTD.RecieveStateModule:
					devicesConnected.Add( device );
					break;
			}
		}

		/// <summary>
		/// Scans every device of the controller plus the controller itself for one whose
		/// inputs/outputs include this TOI. Only hits are cached, so a TOI with no owner is scanned
		/// again on every call.
		/// </summary>
		private Device GetDevice( TOI toi )
		{
			lock ( _guard )
			{
				if ( toi == null ) return null;
				Device device;
				if ( _devices.TryGetValue( toi, out device ) ) return device;
				var devices = _controller.Devices().ToList();
				devices.Add( _controller );
				foreach ( var d in devices )
					if ( d.InputOutputs().Any( i => i.GetToi().Equals( toi ) ) )
					{
						_devices[ toi ] = d;
						return d;
					}
			}

			return null;
		}

		/// <summary>
		/// Функции интерпретации определенных конфигурацией значений качества для интерфейса 
		/// и замена их на размерные, для совместимости с DataServiceProvider 
		/// </summary>
		public static string GetStringValue( TOI toi, object value, DateTime timestamp )
		{
			if ( toi == null )
				return string.Empty;

			if ( toi.Module.IsModuleOrSubbloc() )
			{
				if ( (int)toi.TypePin == 200 )
				{
					if ( toi.Pinnum == 0 )
					{
						if ( value.Equals( "Да" ) || value.Equals( "Нет" ) )
							return value.ToString();
						var d = Convert.ToBoolean( value );
						if ( !d )
							return "Нет";
						return "Да";
					}
				}
				else if ( (int)toi.TypePin == 201 )
				{
					if ( toi.Pinnum == 1 )
					{
						var element = Convert.ToByte( value );
						// A version byte shows as high nibble dot low nibble: 0x23 (35) gives
						// "2.3".
						return $"{element >> 4}.{element & 0x0F}";
					}
				}
			}
			else if ( toi.Module == EModule.CEE || toi.Module == EModule.module_8DI20DO )
			{
				switch ( toi.Pinnum )
				{
					case 22:
					case 23:
						// Pins 22 and 23 show the timestamp, or "отключен" when it is still
						// DateTime.MinValue.
						if ( timestamp != DateTime.MinValue )
							return timestamp.ToString( System.Globalization.CultureInfo.InvariantCulture );
						return "отключен";
					case 5:
						return timestamp.ToString( System.Globalization.CultureInfo.InvariantCulture );
					case 16:
						return value.ToString().Split( new[] { ';' } ).FirstOrDefault();
					case 21:
						// The low four bits become direction labels: value 5 (bits 0 and 2) gives
						// "A+ R+".
						var collection = new BitArray( BitConverter.GetBytes( Convert.ToInt32( value ) ) );
						var str = string.Empty;
						if ( collection[ 0 ] ) str += "A+ ";
						if ( collection[ 1 ] ) str += "A- ";
						if ( collection[ 2 ] ) str += "R+ ";
						if ( collection[ 3 ] ) str += "R- ";
						return str.TrimEnd();

					case 1:
					case 2:
					case 3:
					case 4:
					case 52:
					case 53:
					case 54:
					case 55:
					case 56:
					case 57:
					case 58:
					case 59:
					case 60:
					case 61:
					case 62:
					case 63:

						var arrStr = value.ToString().Split( new[] { ';' } );
						// With at least five ';' fields, field 0's second character picks the
						// state text and its third character follows "T": "xF1;a;b;c;d" gives "d
						// (c) T1". Shorter values fall through to the generic formatting.
						if ( arrStr.Count() >= 5 )
						{
							var strCheckState = string.Empty;
							switch ( arrStr[ 0 ][ 1 ] )
							{
								case 'N':
									strCheckState = " неполный";
									break;
								case 'B':
									strCheckState = " поврежденный";
									break;
								case 'A':
									strCheckState = " отсутствующий";
									break;
								case 'F':
									break;
								default:
									strCheckState = " " + char.ToString( arrStr[ 0 ][ 1 ] );
									break;
							}

							return arrStr[ 4 ] + " (" + arrStr[ 3 ] + strCheckState + ") T" + ( arrStr[ 0 ][ 2 ] != '0' ? arrStr[ 0 ][ 2 ].ToString() : "сумм." );
						}

						break;
				}
			}

			// Generic fallback: bools become "1"/"0" and anything else uses its own ToString.
			if ( value is bool )
			{
				return ( bool )value ? "1" : "0";
			}

			return value.ToString();
		}
	}
}
