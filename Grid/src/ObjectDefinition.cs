/*
 * Models one object kind: its identity, type and subtype, OPC mapping, tags, property definitions
 * and relations to other object kinds. The constructor splits the supplied properties into static
 * and non-static lists by IsStaticDefinition, and AddProperty later files each new property into
 * the matching list. Relations live in three lists: outgoing relations added through AddRelation,
 * which also registers each one as incoming on its target; the incoming list itself; and a
 * separate list of original relations filled by AddOriginalRelations. All collections start empty
 * in the constructor and grow through the Add methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OPCBase;

namespace Grid
{
    public class ObjectDefinition : IObjectDefinition
    {
        private readonly int FID;
        private readonly string FName;
        private readonly ObjectType FType;
        /// <summary>
        /// Holds the non-static property definitions; the constructor and AddProperty route static
        /// ones to FStaticProperties instead.
        /// </summary>
        private readonly List<IPropertyDefinition> FProperties;

        /// Список статических свойств объекта
        private readonly List<IPropertyDefinition> FStaticProperties;

        private readonly string FPrintName;
        private readonly string FDescription;
        private readonly IObjectSubtypeDefinition FSubType;
        private readonly int FSortGroup;
        /// <summary>
        /// Keyed by tag ID, so adding a tag whose ID is already present replaces the earlier one
        /// instead of duplicating it.
        /// </summary>
        private readonly Dictionary<TagID, ITag> FTags;
        /// <summary>
        /// AddRelation skips any relation whose FirstObject and Object match an entry already in
        /// this list.
        /// </summary>
        private List<IObjectRelation> FRelations;
        /// <summary>
        /// Filled when some object's AddRelation calls AddIncomingRelation on this object; no
        /// duplicate check is made on this list.
        /// </summary>
        private List<IObjectRelation> FIncomingRelations;
        /// <summary>
        /// Kept apart from FRelations; additions here are neither deduplicated nor mirrored into
        /// any incoming list.
        /// </summary>
        private List<IObjectRelation> _originalRelations;

        public int ID
        {
            get
            {
                return FID;
            }
        }
        public string Name
        {
            get
            {
                return FName;
            }
        }
        public ObjectType Type
        {
            get
            {
                return FType;
            }
        }
        public IObjectSubtypeDefinition SubType
        {
            get
            {
                return FSubType;
            }
        }
        public IEnumerable<IPropertyDefinition> Properties
        {
            get
            {
                return FProperties;
            }
        }
        public IEnumerable<IPropertyDefinition> PropertiesStatic
        {
            get
            {
                return FStaticProperties;
            }
        }
        public string PrintName
        {
            get
            {
                return FPrintName;
            }
        }
        public string Description
        {
            get
            {
                return FDescription;
            }
        }
        public OPCBase.IObjectDefinition OPCObject { get; private set; }
        public OPCBase.IObjectDefinition OPCParentObject { get; private set; }
        public int? OPCNumber { get; private set; }
        /// <summary>
        /// Enumerates the dictionary's values, so each tag ID appears at most once.
        /// </summary>
        public IEnumerable<ITag> Tags
        {
            get
            {
                return FTags.Values;
            }
        }
        /// <summary>
        /// Starts false in the constructor and is never set to true inside this class; callers set
        /// it.
        /// </summary>
        public bool PropertiesLoaded { get; set; }
        public int SortGroup
        {
            get { return FSortGroup; }
        }
        public IEnumerable<IObjectRelation> Relations
        {
            get { return FRelations; }
        }
        public IEnumerable<IObjectRelation> OriginalRelations
        {
            get { return _originalRelations; }
        }
        public IEnumerable<IObjectRelation> IncomingRelations
        {
            get { return FIncomingRelations; }
        }
        public override string ToString()
        {
            return string.Format("{0}, Тип = {1}", Name, Type);
        }

        public ObjectDefinition(int id, string name, ObjectType type, IObjectSubtypeDefinition subType, List<IPropertyDefinition> properties,
            string printName,
            OPCBase.IObjectDefinition opcParentObject, OPCBase.IObjectDefinition opcObject, int? opcNumber, int sortGroup, string description)
        {
            this.FID = id;
            this.FName = name;
            this.FType = type;
            this.FSubType = subType;
            // Each property is tested by both filters, so IsStaticDefinition must give the same
            // answer both times or a property could land in both lists or in neither. A null list
            // throws here.
            this.FProperties = (properties.Where(p => !p.IsStaticDefinition())).ToList();
            this.FStaticProperties = (properties.Where(p => p.IsStaticDefinition())).ToList();
            this.FPrintName = printName;
            // When the description equals the name, the name itself is stored; otherwise the given
            // description, possibly null, is kept. The name must not be null, because Equals is
            // called on it.
            this.FDescription = name.Equals(description) ? this.FName : description;
            this.FTags = new Dictionary<TagID, ITag>();
            this.PropertiesLoaded = false;
            this.FSortGroup = sortGroup;
            this.FRelations = new List<IObjectRelation>();
            this.FIncomingRelations = new List<IObjectRelation>();
            this._originalRelations = new List<IObjectRelation>();
            this.OPCObject = opcObject;
            this.OPCParentObject = opcParentObject;
            this.OPCNumber = opcNumber;
        }
        /// <summary>
        /// Replaces any tag already stored under the same ID; a null tag throws when tag.ID is
        /// read.
        /// </summary>
        public void AddTag(ITag tag)
        {
            this.FTags[tag.ID] = tag;
        }
        /// <summary>
        /// With Update true, the first property in the matching list (static or non-static) that
        /// has the new one's BaseID is removed, and the new one is then appended, so the
        /// replacement moves to the end. With Update false, the property is appended even if one
        /// with that BaseID exists. Example: list [A(base 5), B(base 7)], adding C(base 5) with
        /// Update, gives [B, C].
        /// </summary>
        public void AddProperty(IPropertyDefinition property, bool Update)
        {
            var PropertiesRegion = property.IsStaticDefinition() ? FStaticProperties : FProperties;

            if (Update)
            {
                var existingProperty = PropertiesRegion.FirstOrDefault(p => p.BaseID == property.BaseID);
                if (existingProperty != null)
                {
                    PropertiesRegion.Remove(existingProperty);
                }
            }
            PropertiesRegion.Add(property);
        }
        /// <summary>
        /// Ignores a relation whose FirstObject and Object are the same references as an existing
        /// entry's, whatever its Type; the check is a linear scan. Otherwise it stores the relation
        /// and calls AddIncomingRelation on the target. The target must be an ObjectDefinition,
        /// because for any other IObjectDefinition the as-cast yields null and the call throws
        /// NullReferenceException.
        /// </summary>
        public void AddRelation(IObjectRelation relation)
        {
            if (FRelations.Any(r => (r.FirstObject == relation.FirstObject) && (r.Object == relation.Object)))
            {
                return;
            }
            FRelations.Add(relation);
            (relation.Object as ObjectDefinition).AddIncomingRelation(relation);
        }
        /// <summary>
        /// Called from AddRelation on the relation's target; appends with no duplicate check.
        /// </summary>
        public void AddIncomingRelation(IObjectRelation relation)
        {
            FIncomingRelations.Add(relation);
        }
        public void AddOriginalRelations(IObjectRelation relation)
        {
            _originalRelations.Add(relation);
        }
    }
}
