/*
 * Base view model for a single row on the addressing comparison screen, exposed through
 * IUnitForComparison. Its descriptive members default to empty strings, zero or null for
 * subclasses to override. Whether a row is empty depends only on its runtime type.
 */
using Melnoro.CfgFiles.Common.Addressing;
using Melnoro.IKPBasis.ObjId;
using GalaSoft.MvvmLight;
using Melnoro.Model.Services.Addressing.Interfaces;

namespace Melnoro.ViewModel.DialogViewModels.Addressing
{
    public class UnitForComparisonViewModel : ViewModelBase , IUnitForComparison
    {
        public uint ID { get; protected set; }
        public bool Uniq { get; protected set; }
        /// <summary>
        /// True only for instances of EmptyUnitForComparisonViewModel, whatever the other members
        /// hold.
        /// </summary>
        public bool Empty { get { return IsEmptyData(); } }
        public bool Duplicate { get; protected set; }

        public string TOIStr
        {
            // A missing TOI is shown as an empty string instead of failing.
            get { return TOI == null ? string.Empty : TOI.ToStringNumeric(); }
        }

        public virtual uint Address { get; }
        public virtual string ModuleName { get; } = string.Empty;
        public virtual string Name { get; } = string.Empty;
        public virtual string Description { get; } = string.Empty;
        public virtual TOI TOI { get; }

        public bool IsUniq()
        {
            return Uniq;
        }

        public bool IsEmptyData()
        {
            return this is EmptyUnitForComparisonViewModel;
        }
    }
}
