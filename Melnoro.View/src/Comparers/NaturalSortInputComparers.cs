using Melnoro.ViewModel.PageViewModels.InOutPutViewModels;

namespace Melnoro.View.Comparers
{
    /// <summary>Input rows by Description in natural order.</summary>
    public class NaturalSortDescComparer : NaturalSortComparer
    {
        public NaturalSortDescComparer(bool invertNotConverted) : base(invertNotConverted)
        {
        }

        protected override string GetText(object row)
        {
            return (row as BaseInputViewModel)?.Description;
        }
    }

    /// <summary>Input rows by Name in natural order.</summary>
    public class NaturalSortNameComparer : NaturalSortComparer
    {
        public NaturalSortNameComparer(bool invertNotConverted) : base(invertNotConverted)
        {
        }

        protected override string GetText(object row)
        {
            return (row as BaseInputViewModel)?.Name;
        }
    }
}
