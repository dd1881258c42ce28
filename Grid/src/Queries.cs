/*
 * Collects the SQL text that reads each dictionary table, together with the zero-based column
 * positions used to pick fields out of each result row. Each index constant is tied to the column
 * order in its SELECT list, so reordering, adding or removing a column means updating the matching
 * constants. The class has no access modifier and so is internal to the assembly, and every member
 * is a compile-time constant.
 */
using System;

namespace Grid
{
    class Queries
    {
        /////  UNITS

        public const string GetUnitsQuery = @"SELECT [ID], [Name], [FullName] FROM [CfgMeasureUnits]";

        /// <summary>
        /// Positions 0 to 2 follow the SELECT order ID, Name, FullName.
        /// </summary>
        public const int UnitsIdIndex = 0;
        public const int UnitsNameIndex = 1;
        public const int UnitsFullNameIndex = 2; 


        /////   PROPERTY CATEGORIES

        public const string GetPropertyCategoriesQuery = @"SELECT [ID], [Name], [ValueType] FROM [CfgDicPropCategory]";

        /// <summary>
        /// Index 2 reads the ValueType column of CfgDicPropCategory.
        /// </summary>
        public const int PropertyCategoryIdIndex = 0;
        public const int PropertyCategoryNameIndex = 1;
        public const int PropertyCategoryValueTypeIndex = 2;

        /////  OBJECT TYPES

        public const string GetObjectTypesQuery = @"SELECT [ID], [Name] FROM [CfgDicType]";

        public const int ObjectTypeIdIndex = 0;
        public const int ObjectTypeNameIndex = 1;

        /////  OBJECT SUBTYPES

        public const string GetObjectSubtypesQuery = @"SELECT [ID], [Name], [MaskOutput], [DigitsCountOPC] FROM [CfgDicObjectSubType]";

        /// <summary>
        /// Index 2 reads MaskOutput and index 3 reads DigitsCountOPC.
        /// </summary>
        public const int ObjectSubtypeIdIndex = 0;
        public const int ObjectSubtypeNameIndex = 1;
        public const int ObjectSubtypeMaskIndex = 2;
        public const int ObjectSubtypeDigitsCountIndex = 3;

        /////  OBJECT DEFINITIONS

        public const string GetObjectsDefinitionsQuery = @"SELECT [ID], [Name], [ParentID], [SubType], [PrintName], [ImageFile], [Description], [DicObject], [ParentDicObject], [ObjectNumberOPC], [SortGroup] FROM [CfgDicObject]";

        /// <summary>
        /// Positions follow the SELECT list above: index 2 reads ParentID, 7 reads DicObject, 8
        /// reads ParentDicObject, 9 reads ObjectNumberOPC and 10 reads SortGroup.
        /// </summary>
        public const int ObjectDefinitionIdIndex = 0;
        public const int ObjectDefinitionNameIndex = 1;
        public const int ObjectDefinitionTypeIndex = 2;
        public const int ObjectDefinitionSubtypeIndex = 3;
        public const int ObjectDefinitionPrintNameIndex = 4;
        public const int ObjectDefinitionImageFileIndex = 5;
        public const int ObjectDefinitionDescriptionIndex = 6;
        public const int ObjectDefinitionOpcTypeIndex = 7;
        public const int ObjectDefinitionOpcParentTypeIndex = 8;
        public const int ObjectDefinitionOpcObjectNumberIndex = 9;
        public const int ObjectDefinitionSortGroupIndex = 10;
        public const int ObjectDefinitionMeaningIndex = 11;

        /////  TAGS

        public const string GetTagsQuery = @"SELECT [ID], [Name], [Description] FROM [CfgDicTags]";

        public const int TagIdIndex = 0;
        public const int TagNameIndex = 1;
        public const int TagDescriptionIndex = 2;

        /////  TAG-OBJECT RELATIONS

        public const string GetRelTagsObjectQuery = @"SELECT [IDFunction], [IDObject] FROM [CfgRelTagsObject]";

        /// <summary>
        /// Index 0 reads the IDFunction column and index 1 the IDObject column of CfgRelTagsObject.
        /// </summary>
        public const int RelTagObjectTagIndex = 0;
        public const int RelTagObjectObjectIdIndex = 1;

        /////  PROPERTY TYPES

        public const string GetPropertyTypesQuery = @"SELECT [ID], [Name] FROM [CfgDicTypeProperty]";

        public const int PropertyTypeIdIndex = 0;
        public const int PropertyTypeNameIndex = 1;

        /////  PROPERTY DEFINITIONS

        public const string GetDicPropertiesQuery = @"SELECT [ID], [TypePropertyID], [Type] FROM [CfgDicProperty]";

        /// <summary>
        /// Index 1 reads TypePropertyID and index 2 reads the Type column.
        /// </summary>
        public const int DicPropertyIdIndex = 0;
        public const int DicPropertyTypeIdIndex = 1;
        public const int DicPropertyValueCategoryIdIndex = 2;

        /////  PROPERTY-OBJECT RELATIONS

        public const string GetPropertyObjectRelationsQuery = @"SELECT [ID], [IDObject], [IDProperty], [DefaultValue], [RangeValue], [Description], [EnumID], [AccessRight], [MeasureUnits], [ConstraintValue], [SortGroup], [DicProperty], [ProtocolSpecific] FROM [CfgRelPropertyObject]";

        /// <summary>
        /// The 13 positions follow the SELECT order; for example, index 4 reads RangeValue, 8 reads
        /// MeasureUnits, 9 reads ConstraintValue, 11 reads DicProperty and 12 reads
        /// ProtocolSpecific.
        /// </summary>
        public const int PropertyObjectRelationIdIndex = 0;
        public const int PropertyObjectRelationObjectIdIndex = 1;
        public const int PropertyObjectRelationPropertyIdIndex = 2;
        public const int PropertyObjectRelationDefaultValueIndex = 3;
        public const int PropertyObjectRelationRangeIndex = 4;
        public const int PropertyObjectRelationDescriptionIndex = 5;
        public const int PropertyObjectRelationEnumIdIndex = 6;
        public const int PropertyObjectRelationAccessRightIndex = 7;
        public const int PropertyObjectRelationMeasureUnitIdIndex = 8; 
        public const int PropertyObjectRelationConstraintsIndex = 9;
        public const int PropertyObjectRelationSortGroupIndex = 10;
        public const int PropertyObjectRelationOpcPropertyIdIndex = 11;
        public const int PropertyObjectRelationProtocolSpecificationIndex = 12;


        /////  OBJECT-OBJECT RELATIONS

        public const string GetRelObjectsQuery = @"SELECT [ID], [OwnerID], [ParentID], [MinNum], [MaxNum], [RangeNum], [RelType], [ForOPC], [GroupID] FROM [CfgRelObjects]";

        /// <summary>
        /// Index 1 reads OwnerID and index 2 reads ParentID. Indexes 3 to 5 read MinNum, MaxNum and
        /// RangeNum, 6 reads RelType, 7 reads ForOPC and 8 reads GroupID.
        /// </summary>
        public const int RelObjectIdIndex = 0;
        public const int RelObjectFromIdIndex = 1;
        public const int RelObjectToIdIndex = 2;
        public const int RelObjectMinCountIndex = 3;
        public const int RelObjectMaxCountIndex = 4;
        public const int RelObjectRangeIndex = 5;
        public const int RelObjectTypeIndex = 6;
        public const int RelObjectForOpcIndex = 7;
        public const int RelObjectGroupIdIndex = 8;

        /////   TAG-PROPERTY RELATION

        public const string GetRelTagsPropertyQuery = @"SELECT [FunctionID], [PropertyID] FROM [CfgRelTagsProperty]";

        /// <summary>
        /// Index 0 reads FunctionID and index 1 reads PropertyID of CfgRelTagsProperty.
        /// </summary>
        public const int RelTagPropertyTagIdIndex = 0;
        public const int RelTagPropertyPropertyIdIndex = 1;

    }
}
