using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Xml.Linq;
using Melnoro.ViewModel.PageViewModels;
using Melnoro.ViewModel.PageViewModels.Accounting;
using Melnoro.ViewModel.PageViewModels.Addressing;
using Melnoro.ViewModel.PageViewModels.CommonSettings;
using Melnoro.ViewModel.PageViewModels.Communication;
using Melnoro.ViewModel.PageViewModels.Communication.IU;
using Melnoro.ViewModel.PageViewModels.Measurer;
using Melnoro.ViewModel.PageViewModels.Storage;
using Melnoro.ViewModel.PageViewModels.Time;
using Melnoro.ViewModel.PageViewModels.Traffic;
using Xunit;

namespace Melnoro.Tests.Views
{
    /// <summary>
    /// The settings content that the configuration page's wrapping tabs (common, communication, time, measurer,
    /// storage, traffic, accounting, the addressing tables of the data broadcast) show has a view: every page view
    /// model and property row those tabs create, and in turn their contents create, is mapped (it or a base type) by
    /// a DataTemplate in 052's configpageview.xaml. The types are read from the compiled constructions (newobj).
    /// </summary>
    public class ConfigContentMappingTests
    {
        static readonly Dictionary<short, OpCode> OpCodesByValue = typeof(OpCodes)
            .GetFields(BindingFlags.Public | BindingFlags.Static)
            .Select(f => (OpCode)f.GetValue(null)).ToDictionary(o => o.Value);

        const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;

        [Fact]
        public void EverySettingsContentTheWrappingTabsCreateIsMappedInTheConfigurationPage()
        {
            var wrappers = new[]
            {
                typeof(CommonConfigViewModel),
                typeof(CommunicationConfigViewModel),
                typeof(TimeConfigViewModel),
                typeof(MeasurerConfigViewModel),
                typeof(StorageConfigViewModel),
                typeof(TrafficConfigViewModel),
                typeof(ConfigAccountingViewModel),
                typeof(DataBroadcastMainViewModel),
                typeof(Melnoro.ViewModel.PageViewModels.Debug.DebugConfigViewModel),
                typeof(Melnoro.ViewModel.PageViewModels.Telemechanics.TelemechanicsConfigViewModel),
                typeof(Melnoro.ViewModel.PageViewModels.Oscillograms.Configuration.OscillographyViewModel),
            };
            var mappedOwn = new HashSet<Type>(wrappers.Concat(new[] { typeof(DataRelayConfigViewModel) }));

            // The wrappers' contents, and the contents and rows those create, down to the last.
            var created = new HashSet<Type>();
            var queue = new Queue<Type>(wrappers);
            while (queue.Count > 0)
                foreach (var type in Constructed(queue.Dequeue()))
                    if (!mappedOwn.Contains(type) && created.Add(type))
                        queue.Enqueue(type);

            Assert.Contains(typeof(ControllerCommonConfigViewModel), created);
            Assert.Contains(typeof(IUReserveCommunicationConfigViewModel), created);
            Assert.Contains(typeof(ControllerAddressingTablesConfigViewModel), created);
            Assert.Contains(typeof(PropertyViewModel), created);

            var mapped = Mapped("052_MelnoroView/src/Pages/configpageview.xaml");
            var unmapped = created.Where(t => !Bases(t).Any(b => mapped.Contains(b.FullName)))
                .Select(t => t.FullName).OrderBy(n => n).ToArray();
            Assert.True(unmapped.Length == 0, "No view in configpageview.xaml: " + string.Join(", ", unmapped));
        }

        /// <summary>The page view models and property rows the methods of <paramref name="type"/> (and its lambdas) create.</summary>
        static IEnumerable<Type> Constructed(Type type)
        {
            var methods = new[] { type }.Concat(type.GetNestedTypes(All))
                .SelectMany(t => t.GetMethods(All).Cast<MethodBase>().Concat(t.GetConstructors(All)));
            foreach (var method in methods)
            {
                var il = method.GetMethodBody()?.GetILAsByteArray();
                if (il == null)
                    continue;
                for (int i = 0; i < il.Length;)
                {
                    var op = il[i] == 0xFE ? OpCodesByValue[(short)(0xFE00 | il[i + 1])] : OpCodesByValue[il[i]];
                    i += op.Size;
                    if (op == OpCodes.Newobj)
                    {
                        var created = Resolve(method, BitConverter.ToInt32(il, i));
                        if (created != null && (typeof(PageViewModel).IsAssignableFrom(created) || typeof(PropertyViewModel).IsAssignableFrom(created)))
                            yield return created;
                    }
                    i += op.OperandType == OperandType.InlineNone ? 0
                        : op.OperandType == OperandType.ShortInlineBrTarget || op.OperandType == OperandType.ShortInlineI || op.OperandType == OperandType.ShortInlineVar ? 1
                        : op.OperandType == OperandType.InlineVar ? 2
                        : op.OperandType == OperandType.InlineI8 || op.OperandType == OperandType.InlineR ? 8
                        : op.OperandType == OperandType.InlineSwitch ? 4 + 4 * BitConverter.ToInt32(il, i)
                        : 4;
                }
            }
        }

        static Type Resolve(MethodBase method, int token)
        {
            try { return method.Module.ResolveMethod(token, method.DeclaringType.IsGenericType ? method.DeclaringType.GetGenericArguments() : null, method.IsGenericMethod ? method.GetGenericArguments() : null).DeclaringType; }
            catch (Exception) { return null; }
        }

        static IEnumerable<Type> Bases(Type type)
        {
            for (; type != null; type = type.BaseType)
                yield return type;
        }

        /// <summary>The full names of the types the top-level resources of the XAML file at <paramref name="path"/> map to a view.</summary>
        static HashSet<string> Mapped(string path)
        {
            var xaml = XDocument.Load(Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../" + path)));
            var namespaces = xaml.Root.Attributes().Where(a => a.IsNamespaceDeclaration && a.Value.StartsWith("clr-namespace:"))
                .ToDictionary(a => a.Name.LocalName, a => a.Value.Substring("clr-namespace:".Length).Split(';')[0]);
            return new HashSet<string>(xaml.Root.Elements().Where(e => e.Name.LocalName.EndsWith(".Resources")).SelectMany(e => e.Elements())
                .Select(e => (string)e.Attribute("DataType")).Where(d => d != null)
                .Select(d => d.Trim('{', '}').Substring("x:Type ".Length).Split(':'))
                .Select(p => namespaces[p[0]] + "." + p[1]));
        }
    }
}
