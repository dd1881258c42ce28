using Melnoro.CfgFiles.Common.Addressing;

namespace Melnoro.ViewModel.DialogViewModels.Addressing
{
    /// <summary>
    /// Модель вида адресующего звена
    /// </summary>
    public class AddressingUnitForComparisonViewModel : UnitForComparisonViewModel
    {
        /// <summary>
        /// The ID is assigned by the caller. Duplicate defaults to false, so only callers that
        /// detect clashes set it.
        /// </summary>
        public AddressingUnitForComparisonViewModel(uint id, MeasurementAddressingData data, bool uniq, bool duplicate = false)
        {
            ID = id;

            _data = data;
            Uniq = uniq;
            Duplicate = duplicate;
        }

        /// <summary>
        /// Данные телеметрии
        /// </summary>
        private MeasurementAddressingData _data { get; set; }

        /// <summary>
        /// Адрес телеметрии
        /// </summary>
        public override uint Address => _data != null && _data.Address.HasValue ? _data.Address.Value : 0;

        /// <summary>
        /// Модуль адрес телеметрии
        /// </summary>
        public override string ModuleName => _data == null ? string.Empty : _data.ModuleName;

        /// <summary>
        /// Имя адреса телеметрии
        /// </summary>
        public override string Name => _data == null ? string.Empty : _data.Name;

        /// <summary>
        /// Описание адреса телеметрии
        /// </summary>
        public override string Description => _data == null ? string.Empty : _data.Description;

        /// <summary>
        /// Dimension адреса телеметрии
        /// </summary>
        public override Melnoro.IKPBasis.ObjId.TOI TOI => _data == null ? null : _data.GetToi();
    }
}
