namespace Grid
{
    /// <summary>
    /// Column positions in the select list of the property-object relation query
    /// (CfgRelPropertyObject).
    /// </summary>
    enum PropertyRelationsColumn
    {
        ID = Queries.PropertyObjectRelationIdIndex,
        ObjectID = Queries.PropertyObjectRelationObjectIdIndex,
        PropertyID = Queries.PropertyObjectRelationPropertyIdIndex,
        DefaultValue = Queries.PropertyObjectRelationDefaultValueIndex,
        RangeValue = Queries.PropertyObjectRelationRangeIndex,
        Description = Queries.PropertyObjectRelationDescriptionIndex,
        InterpretationID = Queries.PropertyObjectRelationEnumIdIndex,
        AccessRight = Queries.PropertyObjectRelationAccessRightIndex,
        MeasureUnitsID = Queries.PropertyObjectRelationMeasureUnitIdIndex,
        ConstraintValue = Queries.PropertyObjectRelationConstraintsIndex,
        SortGroupID = Queries.PropertyObjectRelationSortGroupIndex,
        DictPropertyID = Queries.PropertyObjectRelationOpcPropertyIdIndex,
        ProtocolSpecifications = Queries.PropertyObjectRelationProtocolSpecificationIndex
    }
}
