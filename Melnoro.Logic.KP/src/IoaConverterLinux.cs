using System.Collections.Generic;
using System.Linq;
using Grid;
using Melnoro.Dictionary;
using Melnoro.Model.KP;

namespace Melnoro.Logic.KP
{
    /// <summary>
    /// Свойства агента контроллера Linux и объектов его контроллера, которые передаются по спецификациям протокола агента
    /// (config.json, iecsets.bin).
    /// </summary>
    public static class IoaConverterLinux
    {
        /// <summary>
        /// Все свойства агента и контроллера (со всеми вложенными объектами), у которых есть спецификация протокола
        /// подключения агента, отобранные по правам чтения/записи.
        /// </summary>
        public static IEnumerable<IPropertyBase> GetAllProperties(this AgentController agent, ExtensionsProtocolSpecification.RWModif rW)
        {
            if (agent == null)
                return new List<IPropertyBase>();

            return agent.GetAllPropertiesByProtocol(ConstsDictionary.GetSpecificationByTypeConnect(agent.TypeProtocol))
                .GetPropertiesByRights(rW)
                .ToList();
        }

        /// <summary>
        /// Все свойства агента и контроллера (со всеми вложенными и объединёнными объектами), у которых есть одна из спецификаций
        /// протокола <paramref name="protocolSpecifications"/>.
        /// </summary>
        public static List<IPropertyBase> GetAllPropertiesByProtocol(this AgentController agent, IEnumerable<string> protocolSpecifications)
        {
            var specifications = protocolSpecifications.ToArray();
            var objects = new List<IObjectBase> { agent.Object };
            if (agent.Physical != null)
                objects.AddRange(SelfAndDescendants(agent.Physical.Object));

            return objects.SelectMany(o => o.Properties)
                .Where(p => p.Definition.ProtocolSpecifications.Any(s => specifications.Contains(s.Protocol)))
                .ToList();
        }

        private static IEnumerable<IObjectBase> SelfAndDescendants(IObjectBase obj)
        {
            yield return obj;
            foreach (var child in obj.Children().Concat(obj.Children(Relation.Joint)))
                foreach (var item in SelfAndDescendants(child))
                    yield return item;
        }
    }
}
