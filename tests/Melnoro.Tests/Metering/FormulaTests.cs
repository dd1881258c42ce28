using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using Grid.FollowingMetering;
using Grid.Measures;
using Xunit;

namespace Melnoro.Tests.Metering
{
    /// <summary>Metering formulas (Grid): FollowingMetering over ExpressionEx and NCalc, with last() reading the storage.</summary>
    public class FormulaTests
    {
        /// <summary>A metering storage made for the test: answers with the meterings it is given and records each request.</summary>
        private class Storage : IMeteringsStorage
        {
            public readonly List<MeteringRequestParams> Requests = new List<MeteringRequestParams>();
            public List<Grid.Metering> Data = new List<Grid.Metering>();

            public IEnumerable<Grid.Metering> GetMeterings(MeteringRequestParams req)
            {
                Requests.Add(req);
                return Data;
            }

            public IEnumerable<Grid.Metering> GetMeterings3(MeteringsRequest3 req) { throw new NotSupportedException(); }
            public IEnumerable<Grid.Metering> GetRawMeterings(MeteringRequestParams request) { throw new NotSupportedException(); }
            public bool PutMeterings(IEnumerable<Grid.Metering> meterings) { throw new NotSupportedException(); }
            public int RemoveMeterings(IEnumerable<Grid.Metering> meterings) { throw new NotSupportedException(); }
            public IEnumerable<MeteringHole> GetMeteringHoles(MeteringHolesRequestParams request) { throw new NotSupportedException(); }

            public event EventHandler<MeteringsAddedArgs> MeteringsAdded;

            public void Add(params Grid.Metering[] meterings)
            {
                Data.AddRange(meterings);
                var handler = MeteringsAdded;
                if (handler != null)
                    handler(this, new MeteringsAddedArgs(meterings));
            }
        }

        [Fact]
        public void FormulaIsRecalculatedWhenMeteringsAreAdded()
        {
            var storage = new Storage();
            var parameters = new Dictionary<string, object> { { "a", 20 } };
            using (var metering = new FollowingMetering("[a] * 2 + 1", parameters, storage, "UTC"))
            {
                Assert.Equal(41, Convert.ToInt32(metering.Value));

                var changed = new List<string>();
                metering.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
                parameters["a"] = 1;
                storage.Add(new Grid.Metering { IdObject = 7, Value = 1 });
                Assert.Equal(3, Convert.ToInt32(metering.Value));
                Assert.Equal(new[] { "Value" }, changed);
                metering.Dispose();
                // Disposed: it no longer follows the storage.
                parameters["a"] = 5;
                storage.Add(new Grid.Metering());
                Assert.Equal(3, Convert.ToInt32(metering.Value));
            }
        }

        [Fact]
        public void LastReadsTheLatestMeteringsOfTheDevicesAndChannels()
        {
            var storage = new Storage();
            var channel = new ChannelDescription(Grid.Measures.Type.Profile, IntervalType.Hour, ValueInterpretation.ConsumptionWithK);
            storage.Data.Add(new Grid.Metering { IdObject = 5, Channel = channel, Value = 12.5 });
            var parameters = new Dictionary<string, object> { { "devices", new[] { 5, 6 } }, { "channels", new[] { channel } } };

            using (var metering = new FollowingMetering("last(devices, channels)", parameters, storage, "Europe/Moscow"))
            {
                var result = Assert.IsAssignableFrom<IEnumerable<Grid.Metering>>(metering.Value);
                Assert.Equal(12.5, result.Single().Value);
                var request = storage.Requests.Single();
                Assert.True(request.AllMeterings);
                Assert.Equal(Aggregation.Last, request.AggregationByChannels);
                Assert.Equal("Europe/Moscow", request.TimeZoneId);
            }

            // last() with a wrong argument is refused.
            Assert.ThrowsAny<Exception>(() => new FollowingMetering("last(1, channels)", parameters, storage, "UTC"));
        }
            [Fact]
        public void TheFactoryMakesTheCalculatorOfAFormulaObject()
        {
            using (var shipped = new Melnoro.Tests.Dictionaries.ShippedDictionary())
            {
                var dictionary = new Grid.Dictionary(shipped.ConnectionString);
                dictionary.Load();
                var space = new AddressSpaceInMemory(dictionary);
                var channel = space.CreateObjectInstance(dictionary.GetObjectByID((int)ObjectConsts.LogicalChannel));
                channel.Set(PropertyType.ConditionFormula, "Round(Pow(2, 10) / 3, 2)");
                var factory = new SoldeVex.ASExtention.CalculatorsFactory(space, new Storage(), "UTC");

                Assert.Equal(341.33, Convert.ToDouble(factory.CreateCalculator(channel).Calculate(new Dictionary<string, object>())));
                using (var metering = new FollowingMetering(channel, factory))
                    Assert.Equal(341.33, Convert.ToDouble(metering.Value));

                // Without a formula there is no calculator.
                channel.Set(PropertyType.ConditionFormula, string.Empty);
                Assert.Equal("Формула не задана", Assert.ThrowsAny<Exception>(() => factory.CreateCalculator(channel)).Message);
                Assert.Equal("Не определен объект-формула", Assert.ThrowsAny<Exception>(() => factory.CreateCalculator(null)).Message);
            }
        }
    }
}
