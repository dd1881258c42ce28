using System.Collections.Generic;

namespace Grid
{
    /// <summary>
    /// Naming, numbering and placement rules applied when new objects are added.
    /// </summary>
    public interface ITLCommonPolicy
    {
        string NameObject(IObjectDefinition def, int number);

        string NameObject(IObjectDefinition parent, IObjectDefinition def, int number);

        /// <summary>
        /// Returns true when adding child to parent under relation should be skipped.
        /// </summary>
        bool IgnoreAdding(IObject parent, IObjectDefinition child, Relation relation);

        string FormatNumber(IObjectDefinition child, int numberChild);

        IEnumerable<IObjectRelation> AvaibleRelationsDevice(IObjectBase owner);

        /// <summary>
        /// Возможно ли для переданного объекта добавить объект из отношения.
        /// </summary>
        /// <param name="parent">Рассматриваемый объект.</param>
        /// <param name="rel">Отношение, описывающее следующий вложенный объект/</param>
        /// <returns>True если возможно.</returns>
        bool IsSupportNewNodes(IObjectBase parent, IObjectRelation rel);

        /// <summary>
        /// Возможно ли копировать ОПК ид для замены типа объекта.
        /// Актуально для СИ и СПОДЕС.
        /// </summary>
        /// <returns>True если возможно.</returns>
        bool CopyOPCIDforChangeType();
    }
}
