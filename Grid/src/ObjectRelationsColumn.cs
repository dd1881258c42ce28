namespace Grid
{
    /// <summary>
    /// Column positions in the select list of the object-object relation query (CfgRelObjects).
    /// </summary>
    enum ObjectRelationsColumn
    {
        ID = Queries.RelObjectIdIndex,
        OwnerID = Queries.RelObjectFromIdIndex,
        ParentID = Queries.RelObjectToIdIndex,
        MinNum = Queries.RelObjectMinCountIndex,
        MaxNum = Queries.RelObjectMaxCountIndex,
        RangeNum = Queries.RelObjectRangeIndex,
        RelType = Queries.RelObjectTypeIndex,
        ForOPC = Queries.RelObjectForOpcIndex,
        GroupID = Queries.RelObjectGroupIdIndex
    }
}
