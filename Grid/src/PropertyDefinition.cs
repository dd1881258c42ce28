/*
 * Describes one property of an object kind: its ID and BaseID, name, type, value type and
 * category, default value, unit, enum, access right, OPC number and protocol details, plus mutable
 * tags and value ranges. The full constructor sets most fields once. The short constructor fills
 * only the value type and enum and sets ID and BaseID to -1. MinValue and MaxValue are derived
 * lazily from the ranges and cached, and AddRange clears the cache flags so the next read
 * recomputes them. SameAs compares two definitions field by field, while CompareTo orders by ID
 * alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using OPCBase;

namespace Grid
{
    [DebuggerDisplay("{Name}")]
    public partial class PropertyDefinition : IPropertyDefinition,IComparable<PropertyDefinition>
    {
        private readonly int FID;
        private readonly int FBaseID;
        private readonly string FName;
        private readonly string FDescription;
        private readonly PropertyType FType;
        private readonly PropertyValueType FValueType;
        private readonly object FDefaultValue;
        private readonly PropertyValueCategory FValueCategory;
        private readonly IMeasureUnit FUnit;
        private readonly OPCBase.IEnumDefinition FValueEnum;

        /// <summary>
        /// Cache flags for MinValue and MaxValue; AddRange resets both so that a newly added range
        /// is included on the next read.
        /// </summary>
        private bool FMinValueCalculated;
        private bool FMaxValueCalculated;
        
        private readonly string FConstraintSet;
        private readonly AccessRight FAccessRight;
        private readonly int FOPCPropertyID;
        private readonly int FSortGroup;
        /// <summary>
        /// Null until Tags or AddTag first creates it; keyed by tag ID, so a repeated ID replaces
        /// the earlier tag.
        /// </summary>
        private Dictionary<TagID, ITag> FTags;

        /// <summary>
        /// Null until ClearRange or AddRange creates it, so Ranges returns null for a definition
        /// that never received any range.
        /// </summary>
        private List<ValueRange> FRanges;

        public int ID
        {
            get
            {
                return FID;
            }
        }
        public int BaseID
        {
            get
            {
                return FBaseID;
            }
        }
        public string Name
        {
            get
            {
                return FName;
            }
        }
        public string Description
        {
            get
            {
                return FDescription;
            }
        }
        public PropertyType Type
        {
            get
            {
                return FType;
            }
        }
        public Type TypeOfValue { get; private set; }
        public PropertyValueType ValueType
        {
            get
            {
                return FValueType;
            }
        }
        public int SortGroup
        {
            get { return FSortGroup; }
        }
        /// <summary>
        /// Orders by ID only, so definitions with equal IDs compare as equal even if everything
        /// else differs; a null argument throws.
        /// </summary>
        public int CompareTo(PropertyDefinition other)
        {
            return FID.CompareTo(other.ID);
        }

        public object DefaultValue
        {
            get
            {
                return FDefaultValue;
            }
        }
        public PropertyValueCategory ValueCategory
        {
            get
            {
                return FValueCategory;
            }
        }
        public IMeasureUnit Unit
        {
            get
            {
                return FUnit;
            }
        }
        public OPCBase.IEnumDefinition ValueEnum
        {
            get
            {
                return FValueEnum;
            }
        }
        /// <summary>
        /// Left unchanged when no ranges exist, so a property without ranges reports -1 from
        /// MinValue.
        /// </summary>
        private double FMinValue = -1;
        public double MinValue
        {
            get 
            {
                // Computed once and then cached as the smallest Min across all ranges. Example:
                // ranges 0..10 and -5..3 give -5. With a null or empty list the flag is still set,
                // so the current value stays until AddRange resets the flag.
                if (!FMinValueCalculated)
                {
                    FMinValueCalculated = true;
                    if ((FRanges != null)&&(FRanges.Any()))
                    {
                        FMinValue = FRanges[0].Min;
                        for (int n = 1; n < FRanges.Count; n++)
                        {
                            if (FRanges[n].Min < FMinValue) FMinValue = FRanges[n].Min;
                        }
                    }
                }
                return FMinValue;
            }
        }
        private double FMaxValue = -1;
        public double MaxValue
        {
            get 
            {
                // Same lazy scheme as MinValue, but it keeps the largest Max. Ranges 0..10 and
                // -5..3 give 10, and with no ranges the initial -1 is returned.
                if (!FMaxValueCalculated)
                {
                    FMaxValueCalculated = true;
                    if ((FRanges != null) && (FRanges.Any()))
                    {
                        FMaxValue = FRanges[0].Max;
                        for (int n = 1; n < FRanges.Count; n++)
                        {
                            if (FRanges[n].Max > FMaxValue) FMaxValue = FRanges[n].Max;
                        }
                    }
                }
                return FMaxValue;
            }
        }
        public string ConstraintSet
        {
            get
            {
                return FConstraintSet;
            }
        }
        public AccessRight AccessRight
        {
            get
            {
                return FAccessRight;
            }
        }
        public int OPCPropertyID
        {
            get
            {
                return FOPCPropertyID;
            }
        }
        public IEnumerable<ITag> Tags
        {
            get
            {
                // Creating the dictionary here lets callers enumerate tags without a null check,
                // even before any AddTag call.
                if (this.FTags == null)
                {
                    this.FTags = new Dictionary<TagID, ITag>();
                }
                return this.FTags.Values;
            }
        }
		public IEnumerable<IValueRange> Ranges
		{
			get 
			{ 
				return FRanges; 
			}
		}
        public IEnumerable<IProtocolSpecification> ProtocolSpecifications { get; private set; }

        /// <summary>
        /// Stores every argument as given, without validation; tags and ranges stay null until
        /// AddTag, Tags, AddRange or ClearRange creates them.
        /// </summary>
        public PropertyDefinition(int id, int baseID, string name, string description, PropertyType type, Type typeOfValue, PropertyValueType valueType,
            object defaultValue, PropertyValueCategory valueCategory, IMeasureUnit unit, 
            OPCBase.IEnumDefinition valueEnum, string constraintSet,
            AccessRight accessRight, int opcPropertyID, IEnumerable<IProtocolSpecification> protocolSpecifications, int sortGroup)
        {
            this.FID = id;
            this.FBaseID = baseID;
            this.FName = name;
            this.FDescription = description;
            this.FType = type;
            this.TypeOfValue = typeOfValue;
            this.FValueType = valueType;
            this.FDefaultValue = defaultValue;
            this.FValueCategory = valueCategory;
            this.FUnit = unit;
            this.FValueEnum = valueEnum;
            this.FConstraintSet = constraintSet;
            this.FAccessRight = accessRight;
            this.FOPCPropertyID = opcPropertyID;
            this.ProtocolSpecifications = protocolSpecifications;
            this.FSortGroup = sortGroup;
            
        }

        /// <summary>
        /// Leaves name, description, default value, unit, type, category, access right and the
        /// other fields at their defaults (null or zero), with ID and BaseID set to -1. TypeOfValue
        /// and ProtocolSpecifications stay null.
        /// </summary>
        public PropertyDefinition(PropertyValueType typeValue = PropertyValueType.String, OPCBase.IEnumDefinition valueEnum = null)
        {
            FID = -1;
            FBaseID = -1;
            FValueEnum = valueEnum;
            FValueType = typeValue;
        }



        /// <summary>
        /// Replaces any tag already stored under the same ID; a null tag throws when Tag.ID is
        /// read.
        /// </summary>
        public void AddTag(ITag Tag)
        {
            if (this.FTags == null)
            {
                this.FTags = new Dictionary<TagID, ITag>();
            }
            this.FTags[Tag.ID] = Tag;
        }
        
        /// <summary>
        /// Ensures an empty range list exists, so Ranges afterwards returns an empty sequence
        /// rather than null.
        /// </summary>
        public void ClearRange()
        {
            if (FRanges == null)
            {
                FRanges = new List<ValueRange>();
            }
            else
            {
                FRanges.Clear();
            }
        }
        
        /// <summary>
        /// Appends without checking for overlaps or duplicates, then resets both cache flags so
        /// that MinValue and MaxValue are recomputed over the whole list on their next read.
        /// </summary>
        public void AddRange(ValueRange range)
        {
            if (FRanges == null)
            {
                FRanges = new List<ValueRange>();
            }
            FRanges.Add(range);

            FMinValueCalculated = false;
            FMaxValueCalculated = false;
        }
        
        /// <summary>
        /// Compares BaseID, not ID, so definitions with different IDs can still match. DefaultValue
        /// matches when both are null or when Equals holds; for boxed values Equals also needs the
        /// same runtime type, so a boxed int 1 differs from a boxed long 1. Unit and ValueEnum are
        /// compared by reference. MinValue and MaxValue are read through their getters, which may
        /// compute and cache them on either object. Ranges, tags, TypeOfValue and
        /// ProtocolSpecifications are not compared, and a null argument throws.
        /// </summary>
        public bool SameAs(PropertyDefinition OtherProperty)
        {
            if ((BaseID == OtherProperty.BaseID)&&
                (Name == OtherProperty.Name)&&
                (Description == OtherProperty.Description)&&
                (Type == OtherProperty.Type)&&
                (ValueType == OtherProperty.ValueType)&&
                ((DefaultValue == null) == (OtherProperty.DefaultValue == null))&&
                ((DefaultValue == null)||(DefaultValue.Equals(OtherProperty.DefaultValue)))&&
                (ValueCategory == OtherProperty.ValueCategory)&&
                (Unit == OtherProperty.Unit) &&
                (ValueEnum == OtherProperty.ValueEnum) &&
                (MinValue.Equals(OtherProperty.MinValue)) &&
                (MaxValue.Equals(OtherProperty.MaxValue)) &&
                (ConstraintSet == OtherProperty.ConstraintSet) &&
                (AccessRight == OtherProperty.AccessRight) &&
                (OPCPropertyID == OtherProperty.OPCPropertyID) &&
                (SortGroup == OtherProperty.SortGroup))
            {
                    return true;
            }

            return false;
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
