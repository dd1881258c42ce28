/*
 * Catalogue of property, enum and object definitions, each keyed by integer id, with Load and
 * Unload bracketing its use and lookups by object type plus user id or by property id.
 */
using System.Collections.Generic;

namespace OPCBase
{
    public interface IDictionary
    {
        IDictionary<int, IPropertyDefinition> PropertiesDefinition { get; }
        IDictionary<int, IEnumDefinition> EnumsDefinition { get; }
        IDictionary<int, IObjectDefinition> ObjectsDefinition { get; }

        void Load();
        void Unload();

        IObjectDefinition GetObjectByType(ObjectType Type, int UserID);
        IPropertyDefinition GetPropertyByID(int ID);
    }
}
