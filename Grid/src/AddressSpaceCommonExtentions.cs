using System.Linq;

namespace Grid
{
    public static class AddressSpaceCommonExtentions
    {
        /// <summary>
        /// Removes every link of the given relation from 'from' to 'to' and returns how many were removed.
        /// </summary>
        public static int RemoveLink(this IAddressSpaceCommon addressSpace, IObject from, IObject to, Relation relation)
        {
            var links = from.Links.Where(l => l.To == to && l.Relation == relation).ToList();
            foreach (var link in links)
            {
                addressSpace.RemoveLink(link);
            }
            return links.Count;
        }
    }
}
