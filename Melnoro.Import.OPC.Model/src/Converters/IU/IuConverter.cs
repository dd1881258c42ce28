/*
 * Converts a device object by trying specialised converters in a fixed order and falling back to a
 * common converter. The first specialised converter that yields a non-empty sequence wins, so the
 * order of the array decides which converter handles an object that several of them would accept.
 */
using Grid;
using Melnoro.ImportExport;
using System.Collections.Generic;
using System.Linq;

namespace Melnoro.Import.OPC.Model.Converters.IU
{
	internal class IuConverter : ConverterBase, IObjectConverter
	{
		private readonly IuConverterBase _commonConverter;

		private readonly IObjectConverter[] _converters;

		public IuConverter(IDictionary dictionary, int centerIndex, bool scada)
			: base(dictionary, scada) {
			_commonConverter = new IuConverterBase(dictionary, centerIndex, scada);

			_converters = new IObjectConverter[] {
				new ValneviaSConverter(dictionary, centerIndex, scada),
				new SET4TMConverter(dictionary, centerIndex, scada),
				new LibXmlConverter(dictionary, centerIndex, scada)
			};
		}

		/// <summary>
		/// A null or empty result passes control to the next converter. When every specialised
		/// converter yields nothing, the common converter's result is returned as it is.
		/// </summary>
		public IEnumerable<OpcObject> Convert(SmallObject controller, SmallObject @object) {
			foreach (var converter in _converters) {
				var converted = converter.Convert(controller, @object);
				if ((converted != null) && converted.Any()) {
					return converted;
				}
			}

			return _commonConverter.Convert(controller, @object);
		}

		/// <summary>
		/// An object counts as a device only when the base check passes and a device can also be
		/// resolved from the dictionary. The definition returned through the out parameter is not
		/// used.
		/// </summary>
		public static bool IsIuDevice(SmallObject @object, IDictionary dictionary) {
			if (!IuConverterBase.IsIuDevice(@object, dictionary)) return false;

			IObjectDefinition iuDefinition;
			var iuDevice = IuConverterBase.GetDevice(@object, dictionary, out iuDefinition);
			return iuDevice != null;
		}
	}
}
