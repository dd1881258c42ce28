using Grid;

namespace RightLogic
{
    /// <summary>
    ///     Determine trest is support new child.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <param name="rel">The rel.</param>
    internal delegate bool FnIsSupportNewNodes(IObjectBase parent, IObjectRelation rel);
}
