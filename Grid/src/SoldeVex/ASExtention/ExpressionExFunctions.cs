/*
 * Implements the last formula function. It evaluates the first argument as device ids and the
 * second as channel descriptions, asks the metering storage for the meterings with Last
 * aggregation by channel and returns them as the function result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NCalc;
using Grid;

namespace SoldeVex.ASExtention
{
	internal class ExpressionExFunctions
	{
		private readonly Grid.IMeteringsStorage _meteringsStorage;
		private readonly string _timeZoneId;

		public void Last(string name, FunctionArgs args)
		{
			// Matching ignores case; for any other function name, args.Result is left unset.
			if (string.Compare(name, "last", StringComparison.OrdinalIgnoreCase) != 0)
			{
				return;
			}

			// The as-cast yields null for a value of the wrong type, which is reported the same
			// way as a null value.
			var devices = args.Parameters[0].Evaluate() as IEnumerable<int>;
			if (devices == null)
			{
				throw new CalculatorException("Неверный параметр функции last: devicesIds = null");
			}

			var channelsDefs = args.Parameters[1].Evaluate() as IEnumerable<Grid.ChannelDescription>;
			if (channelsDefs == null)
			{
				throw new CalculatorException("Неверный параметр функции last: channelsDefs = null");
			}

			args.Result = LastSource(devices, channelsDefs);
		}

		private List<Metering> LastSource(IEnumerable<int> devicesIds, IEnumerable<ChannelDescription> channelsDefs)
		{
			try
			{
				// The request enables AllMeterings, aggregates by channel with Last and passes the
				// time zone from construction.
				return _meteringsStorage.GetMeterings(new MeteringRequestParams(devicesIds, channelsDefs)
					{
						AllMeterings = true,
						AggregationByChannels = Aggregation.Last,
						TimeZoneId = _timeZoneId
					}).ToList();
			}
			catch (Exception)
			{
				// Any storage exception is swallowed, so the formula receives an empty list
				// instead of an error.
				return new List<Metering>();
			}
		}

		public ExpressionExFunctions(IMeteringsStorage meteringsStorage, string timeZoneId)
		{
			_meteringsStorage = meteringsStorage;
			_timeZoneId = timeZoneId;
		}
	}
}
