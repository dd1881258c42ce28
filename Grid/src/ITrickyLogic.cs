/*
 * Inserts a node under an owner. It may replace the definition and returns a name, an error and a
 * relation type through out parameters.
 */
using System;

namespace Grid
{
    public interface ITrickyLogic : IDisposable
    {
        int InsertNewNode(IObject owner, ref IObjectDefinition def, int number, TLTypeInsert typeInsert, out string name, out string error, out Relation relType);
        void InitPolicy(ITLCommonPolicy policy = null);
    }
}
