/*
 * Rebuilds a controller's addressing tables from its stored configuration and reports whether that
 * succeeded. Run passes the bool result of ToLinux to NotifyComplete. ToLinux clears the tables
 * and refills them from the rducfg model data and then from the ieccfg model data. It then removes
 * tables that compare equal to another table and redirects each center channel that used a removed
 * table to a surviving one. Any exception is logged and turns into a false result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using Melnoro.CfgFiles.Common;
using Melnoro.CfgFiles.Common.TM_csv_udmp2uf;
using Melnoro.CfgFiles.IeccfgIni;
using Melnoro.CfgFiles.RducfgIni;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using NLog;

namespace Melnoro.Model.Services.ConfigurationController
{
	public class CfgQnxConverter : ServiceBase
	{
		private Controller _kp;
		private readonly Logger _logger = LogManager.GetCurrentClassLogger();

		public CfgQnxConverter( Controller kp )
		{
			_kp = kp;
		}

		public string FullAgentName => _kp.Agent.GetConnectionString( false, true, true );

		/// <summary>
		/// base.Run goes first, and completion is reported with ToLinux's result, so a failed
		/// conversion is reported as false and no exception escapes from here.
		/// </summary>
		public override void Run()
		{
			base.Run();
			NotifyComplete( ToLinux() );
		}

		/// <summary>
		/// Конвертирует УСО и НП
		/// </summary>
		/// <returns>Результат</returns>
		public bool ToLinux()
		{
			_logger.Info( "[QtL] - Старт конвертации уставок {0}", FullAgentName );
			State = "Обновление конфигурации для " + FullAgentName;

			try
			{
				// The capability is stored and the tables are cleared before the rebuild, so the
				// two ini conversions below fill an empty addressing.
				_kp.SetStoredCapabilities( true, KP_Capabilities.Cap_IEC101_FORMALARMEVENTS );
				_kp.Addressing.ClearTables(); //БПИМ

				var config = Extensions.Settings();
				CalculateCsv.GetCalculateModulesData( _kp );
				// The rducfg data is applied before the ieccfg data, and both write into the same
				// addressing tables that the duplicate pass below scans.
				RducfgIni rducfg = new RducfgIni();
				var data = rducfg.GetDataFromModelOld( _kp, config.OrderByValueRducfg, false );
				rducfg.ToModelAddressing( _kp, data );

				IeccfgIni ieccfg = new IeccfgIni();
				var low_data = ieccfg.GetDataFromModel( _kp );
				ieccfg.ToModelAddressing( _kp, low_data );

				// Maps the identifier of each table about to be removed to the identifier of a
				// table it compares equal to.
				Dictionary<int, int> dict = new Dictionary<int, int>();
				HashSet<int> tableForDelete = new HashSet<int>();
				var tables = _kp.Addressing?.Tables;
				if ( !tables.IsNullOrEmpty() )
				{
					// The outer walk goes from the highest identifier down, so in an equal pair
					// the table reached first is the one removed and mapped.
					var orderedTables = tables.OrderByDescending( t => t.Identifier ).ToList();
					foreach ( var table in orderedTables )
					{
						foreach ( var ident in tables )
						{
							if ( ( ident != table ) && table.Equals( ident, true ) )
							{
								tableForDelete.Add( ident.Identifier );
								dict[ table.Identifier ] = ident.Identifier;
							}
						}
						if ( dict.ContainsKey( table.Identifier ) )
							if ( _kp.Addressing != null ) _kp.Addressing.RemoveTable( table.Identifier );
					}
				}

				if ( !dict.IsNullOrEmpty() && _kp.Channels.Centers != null && !_kp.Channels.Centers.IsNullOrEmpty() )
				{
					foreach ( var kanal in _kp.Channels.Centers )
					{
						if ( dict.TryGetValue( kanal.AddressingTypeValue, out int id ) )
						{
							// Follows the chain to its end so the channel lands on a remaining
							// table: with 3→2 and 2→1, a channel on 3 ends on 1.
							while ( dict.TryGetValue( id, out int next ) )
								id = next;
							kanal.AddressingTypeValue = id;
						}
					}
				}
			}
			catch ( Exception e )
			{
				// An exception skips every step after it and keeps whatever part of the addressing
				// was already rebuilt.
				_logger.Error( e );
				_logger.Info( "[QtL] - Конвертация уставок завершена c ошибкой {0}", FullAgentName );
				return false;
			}
			_logger.Info( "[QtL] - Конвертация уставок завершена успешно {0}", FullAgentName );
			return true;
		}

	}
}
