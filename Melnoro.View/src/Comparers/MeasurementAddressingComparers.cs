using Melnoro.ViewModel.PageViewModels.Addressing;

namespace Melnoro.View.Comparers
{
    /// <summary>Addressing rows by Description in natural order.</summary>
    public class NaturalSortMeasurementAddressingDescComparer : NaturalSortComparer
    {
        public NaturalSortMeasurementAddressingDescComparer(bool invertNotConverted) : base(invertNotConverted)
        {
        }

        protected override string GetText(object row)
        {
            return (row as MeasurementAddressingConfigViewModel)?.Description;
        }
    }

    /// <summary>Addressing rows by Name in natural order.</summary>
    public class NaturalSortMeasurementAddressingNameComparer : NaturalSortComparer
    {
        public NaturalSortMeasurementAddressingNameComparer(bool invertNotConverted) : base(invertNotConverted)
        {
        }

        protected override string GetText(object row)
        {
            return (row as MeasurementAddressingConfigViewModel)?.Name;
        }
    }

    /// <summary>
    /// Addressing rows by the numbers of their OID ("1.2.10"), each number by value, so "1.2.9" comes
    /// before "1.2.10".
    /// </summary>
    public class MeasurementAddressingOIDComparer : NaturalSortComparer
    {
        public MeasurementAddressingOIDComparer(bool invertNotConverted) : base(invertNotConverted)
        {
        }

        protected override string GetText(object row)
        {
            return (row as MeasurementAddressingConfigViewModel)?.UniqueOIDNumbers;
        }
    }
}
