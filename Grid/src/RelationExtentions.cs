/*
 * Maps between Relation values and the link-object ids in ObjectConsts, in both directions.
 */
namespace Grid
{
  public static class RelationExtentions
  {
    public static int ToLinkObjectId(this Relation relation)
    {
      // Any relation other than the four listed maps to LinkParent.
      switch (relation)
      {
        case Relation.Contains:
          return (int)ObjectConsts.LinkParent;
        case Relation.LinkObject:
          return (int)ObjectConsts.LinkOwner;
        case Relation.DataSource:
          return (int)ObjectConsts.LinkDataSource;
        case Relation.Template:
          return (int)ObjectConsts.LinkTemplate;
        default:
          return (int)ObjectConsts.LinkParent;
      }
    }

    public static Relation ToRelation(this int linkObjectId)
    {
      switch ((ObjectConsts)linkObjectId)
      {
        case ObjectConsts.LinkParent:
          return Relation.Contains;
        case ObjectConsts.LinkOwner:
          return Relation.LinkObject;
        case ObjectConsts.LinkDataSource:
          return Relation.DataSource;
        case ObjectConsts.LinkTemplate:
          return Relation.Template;
        default:
          // Unknown ids are cast straight to Relation, so the two maps are not inverse for
          // unlisted values: an unlisted relation becomes LinkParent, and LinkParent turns back
          // into Contains.
          return (Relation)linkObjectId;
      }
    }
  }
}
