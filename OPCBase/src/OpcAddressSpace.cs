/*
 * Adapts the generic address-space base to the concrete Object, ReferenceObject and Property
 * types. It does this by passing the connection string and three static factory methods that the
 * base uses to build instances.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;

namespace OPCBase
{
    public class OpcAddressSpace: OpcAddressSpaceBase<OPCBase.Object, OPCBase.ReferenceObject, Property>
    {
        public OpcAddressSpace(string connectionString) : base(connectionString, CreateObject, CreateRefObject, CreateProperty) { }

        /// <summary>
        /// Creates an object with an empty, mutable property list and null for the two remaining
        /// reference arguments.
        /// </summary>
        private static Object CreateObject(int id, short number, string name, string description, IObjectDefinition definition)
        {
            return new Object(id, number, name, description, null, new List<IProperty>(), definition, null);
        }

        /// <summary>
        /// Builds a reference object the same way as CreateObject, with its own empty property
        /// list.
        /// </summary>
        private static ReferenceObject CreateRefObject(int id, short number, string name, string description, IObjectDefinition definition)
        {
            return new ReferenceObject(id, number, name, description, null, new List<IProperty>(), definition, null);
        }

        /// <summary>
        /// Passes every argument straight through to the Property constructor.
        /// </summary>
        private static Property CreateProperty(int id, Object owner, IPropertyDefinition definition, object value, DateTime timestamp, QualityType quality, bool updated, SeasonType season)
        {
            return new Property(id, owner, definition, value, timestamp, quality, updated, season);
        }
    }
}
