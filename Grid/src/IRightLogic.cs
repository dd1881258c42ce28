/*
 * Applies rules to an address space: which definitions may be created under a parent, whether a
 * node may be deleted, and how objects are named and placed. It is set up with Init, which takes
 * the address space and an optional policy. The policy can be replaced later with InitPolicy.
 * Adding and removing objects and links also goes through it, and GetTLogic exposes an
 * ITrickyLogic.
 */
using System;
using System.Collections.Generic;

namespace Grid
{
    public interface IRightLogic : IDisposable
    {
        IAddressSpace Space { get; }

        ITLCommonPolicy Policy { get; }

        bool IsAllowDelete(IObjectBase node);

        IEnumerable<IObjectDefinition> AllowedDefinitionsToCreate(IObjectBase parent);
        IEnumerable<IObjectBase> GetAvaibleObjects(IObjectBase templates, IObjectBase selectObject);
        IEnumerable<IPropertyBase> VisibleTemplateProperty(IObjectBase parent, IObjectBase template, IObjectDefinition objectDefinition);

        string NameObject(IObjectBase objectBase);
        
        IObjectBase GetPhisicalLocate(IObjectBase owner, IObjectDefinition definition);
        
        /// <summary>
        /// The policy is optional, and InitPolicy can set it later.
        /// </summary>
        void Init(IAddressSpace addressSpace, ITLCommonPolicy rightPolicy = null);
        void InitPolicy(ITLCommonPolicy policy);

        /// <summary>
        /// The number defaults to -1 when the caller does not pass one.
        /// </summary>
        IObjectBase AddObject(IObjectBase parent, IObjectDefinition definition, int number = -1);
        IObjectBase AddObject2(IObjectBase parent, IObjectDefinition definition, string name, double coef, DateTime? linkInstall, DateTime? linkUninstall, int number = -1);
        ILinkBase AddLink(IObjectBase parent, IObjectBase child, Relation relation);
        ILinkBase RemoveLink(IObjectBase parent, IObjectBase child);
        /// <summary>
        /// deleteAlsoDevice defaults to true.
        /// </summary>
        void RemoveObject(IObjectBase @object, bool deleteAlsoDevice = true);
        ITrickyLogic GetTLogic();
    }
}
