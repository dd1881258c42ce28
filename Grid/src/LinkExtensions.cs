/*
 * Predicates over links that test their change state, whether the relation is a parent or owner
 * connection, and whether the dictionary's relation rules require the link; RequiredLinks filters
 * a sequence by that last rule.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;

namespace Grid
{
  public static class LinkExtensions
  {
    public static bool IsBaseLoad(this ILink Link)
    {
      return Link.State == ChangesState.Unmodified;
    }

    public static bool IsNormalConnection(this ILink Link)
    {
      return Link.Relation == Relation.Contains || Link.Relation == Relation.LinkObject; 
    }

    public static bool IsUserCreate(this ILink Link)
    {
      return Link.State == ChangesState.Created;
    }

    /// <summary>
    /// A Canceled link counts as deleted as well.
    /// </summary>
    public static bool IsDeleted(this ILink link)
    {
      return (link.State == ChangesState.Deleted || link.State == ChangesState.Canceled);
    }

    /// <summary>
    /// A link is required while the target's number is below DefaultNumber plus RequiredCount. For
    /// DefaultNumber 1 and RequiredCount 2, numbers 1 and 2 are required and 3 is not. When no
    /// relation is defined between the two definitions, the link is always treated as required.
    /// </summary>
    public static bool IsRequired(this ILink link, IDictionary dictionary)
    {
      var relation = dictionary.RelationBetweenObjects(link.From.Definition, link.To.Definition);
      if (relation == null)
      {
        return true;
      }
      var number = ((IObjectBase)link.To).GetNumber(relation.DefaultNumber);
      return number < relation.DefaultNumber + relation.RequiredCount;
    }

    public static IEnumerable<ILink> RequiredLinks(this IEnumerable<ILink> links, IDictionary dictionary)
    {
      return links.Where(link => link.IsRequired(dictionary));
    }
  }
}
