using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Emit;
using System.Reflection;
using System.Xml.Linq;
using System;
using Melnoro.ViewModel.DialogViewModels;
using Melnoro.ViewModel.PageViewModels.Accounting;
using Melnoro.ViewModel.PageViewModels.Addressing;
using Melnoro.ViewModel.PageViewModels.CommonSettings;
using Melnoro.ViewModel.PageViewModels.Communication.IU;
using Melnoro.ViewModel.PageViewModels.Communication;
using Melnoro.ViewModel.PageViewModels.Measurer;
using Melnoro.ViewModel.PageViewModels.Storage;
using Melnoro.ViewModel.PageViewModels.Time;
using Melnoro.ViewModel.PageViewModels.Traffic;
using Melnoro.ViewModel.PageViewModels;
using Xunit;

namespace Melnoro.Tests.Views
{
    /// <summary>
    /// Every view model the configurator shows through the dialog service (Dialogs Service.ShowModal, Show,
    /// ShowWindowWithoutButtons, ShowWindow, Melnoro.ViewModel's ShowModal extension, a ShowDialogMessage's DataContext) has a
    /// view: a DataTemplate for its type in Melnoro.View's DialogsResources/Dialogs.xaml. The types are read from the
    /// compiled calls (the library and the views): the value handed in as the dialog's data context is traced back
    /// to the local, field, parameter, constructor or call that gives it, whose declared type is the dialog's.
    /// The OPC import tool's (Melnoro.Import.OPC) own dialog view models are mapped in its App.xaml's Application resources.
    /// The views' code-behind is not read: under Mono its WPF types do not load, and a type that fails to load while
    /// the code is read stays failed for the whole process (the views' grids in CopyPasteLogicTests).
    /// </summary>
    public class DialogsMappingTests
    {
        static readonly Dictionary<short, OpCode> OpCodesByValue = typeof(OpCodes)
            .GetFields(BindingFlags.Public | BindingFlags.Static)
            .Select(f => (OpCode)f.GetValue(null)).ToDictionary(o => o.Value);

        [Fact]
        public void EveryViewModelShownThroughTheDialogServiceIsMappedInDialogsXaml()
        {
            var library = typeof(Dialogs.Service).Assembly;
            var shows = typeof(Dialogs.Service).GetMethods(BindingFlags.Public | BindingFlags.Static)
                .Concat(typeof(Melnoro.ViewModel.Utils.DialogServiceExtentions).GetMethods(BindingFlags.Public | BindingFlags.Static))
                .Where(m => m.GetParameters().Any(p => p.Name == "dataContext"))
                .Cast<MethodBase>()
                .Concat(new[] { typeof(Dialogs.ShowDialogMessage).GetProperty("DataContext").GetSetMethod() })
                .ToList();

            var shown = new HashSet<Type>();
            var untraced = new List<string>();
            var importTool = Assembly.Load("Melnoro.Import.OPC");
            foreach (var assembly in new[] { library, importTool })
                foreach (var method in Types(assembly).SelectMany(Methods))
                    Trace(method, shows, shown, untraced);

            // A SimpleDialogViewModel is shown by the helper as the system message box (Service.MessageBox).
            shown.Remove(typeof(Dialogs.SimpleDialogViewModel));
            Assert.Empty(untraced);
            // The configurator's start path: the registration (a ShowDialogMessage) and the logon (ShowModal).
            Assert.Contains(typeof(RegisterDialogViewModel), shown);
            Assert.Contains(typeof(LogonDialogViewModel), shown);

            Assert.Contains(importTool.GetType("Melnoro.Import.OPC.ViewModel.Dialogs.MergePlanViewModel"), shown);

            var mapped = Mapped("Melnoro.View/DialogsResources/Dialogs.xaml");
            var importToolMapped = Mapped("Melnoro.Import.OPC/src/App.xaml");
            var unmapped = shown.Where(t => !(t.Assembly == importTool ? importToolMapped : mapped).Contains(t.FullName))
                .Select(t => t.FullName).OrderBy(n => n).ToArray();
            Assert.True(unmapped.Length == 0, "No view in Dialogs.xaml (025's in its App.xaml): " + string.Join(", ", unmapped));
        }

        /// <summary>
        /// The settings content that the configuration page's wrapping tabs (common, communication, time, measurer,
        /// storage, traffic, accounting, the addressing tables of the data broadcast, debug, telemechanics, oscillography)
        /// show has a view: every page view model and property row those tabs create, and in turn their contents create,
        /// is mapped (it or a base type) by a DataTemplate in Melnoro.View's configpageview.xaml. The types are read from the
        /// compiled constructions (newobj).
        /// </summary>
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

            var mapped = Mapped("Melnoro.View/src/Pages/configpageview.xaml");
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
                        var created = Resolve(method, BitConverter.ToInt32(il, i))?.DeclaringType;
                        if (created != null && (typeof(PageViewModel).IsAssignableFrom(created) || typeof(PropertyViewModel).IsAssignableFrom(created)))
                            yield return created;
                    }
                    i += OperandSize(op.OperandType, il, i);
                }
            }
        }

        static IEnumerable<Type> Bases(Type type)
        {
            for (; type != null; type = type.BaseType)
                yield return type;
        }

        /// <summary>The full names of the types the resources in the XAML file at <paramref name="path"/> map to a view.</summary>
        static List<string> Mapped(string path)
        {
            var xaml = XDocument.Load(Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../" + path)));
            var namespaces = xaml.Root.DescendantsAndSelf().Attributes().Where(a => a.IsNamespaceDeclaration && a.Value.StartsWith("clr-namespace:"))
                .GroupBy(a => a.Name.LocalName).ToDictionary(g => g.Key, g => g.First().Value.Substring("clr-namespace:".Length).Split(';')[0]);
            // Dialogs.xaml holds its templates at the root, App.xaml in its Application.Resources.
            var resources = xaml.Root.Elements().Where(e => e.Name.LocalName.EndsWith(".Resources")).SelectMany(e => e.Elements());
            return xaml.Root.Elements().Concat(resources).Select(e => (string)e.Attribute("DataType")).Where(d => d != null)
                .Select(d => d.Trim('{', '}').Substring("x:Type ".Length).Split(':'))
                .Select(p => namespaces[p[0]] + "." + p[1]).ToList();
        }

        const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;

        static IEnumerable<Type> Types(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        /// <summary>
        /// Under Mono the members of a type derived from a WPF class (a window, a view's code-behind) can not be
        /// listed, and trying leaves the type failed for the process: those are left out, the view models and services
        /// are all read.
        /// </summary>
        static IEnumerable<MethodBase> Methods(Type type)
        {
            for (var wpf = type.BaseType; wpf != null; wpf = wpf.BaseType)
                if (wpf.Assembly.GetName().Name == "PresentationFramework")
                    return new MethodBase[0];
            try { return type.GetMethods(All).Cast<MethodBase>().Concat(type.GetConstructors(All)).ToList(); }
            catch (TypeLoadException) { return new MethodBase[0]; }
        }

        /// <summary>Adds the type of each data context that <paramref name="method"/> hands to one of <paramref name="shows"/>.</summary>
        static void Trace(MethodBase method, List<MethodBase> shows, HashSet<Type> shown, List<string> untraced)
        {
            byte[] il;
            try { il = method.GetMethodBody()?.GetILAsByteArray(); }
            catch (Exception) { return; }
            if (il == null)
                return;

            var code = new List<Tuple<OpCode, int>>();
            for (int i = 0; i < il.Length;)
            {
                var op = il[i] == 0xFE ? OpCodesByValue[(short)(0xFE00 | il[i + 1])] : OpCodesByValue[il[i]];
                i += op.Size;
                int operand = 0, size = OperandSize(op.OperandType, il, i);
                if (size == 1) operand = op.OperandType == OperandType.ShortInlineI ? (sbyte)il[i] : il[i];
                else if (size == 2) operand = BitConverter.ToUInt16(il, i);
                else if (size >= 4) operand = BitConverter.ToInt32(il, i);
                code.Add(Tuple.Create(op, operand));
                i += size;
            }

            for (int i = 0; i < code.Count; i++)
            {
                if (code[i].Item1 != OpCodes.Call && code[i].Item1 != OpCodes.Callvirt)
                    continue;
                var callee = Resolve(method, code[i].Item2);
                var show = callee == null ? null : shows.FirstOrDefault(s => s.Module == callee.Module && s.MetadataToken == callee.MetadataToken);
                if (show == null)
                    continue;
                var parameters = show.GetParameters();
                var index = show.IsSpecialName ? parameters.Length - 1 : Array.FindIndex(parameters, p => p.Name == "dataContext");
                var type = Producer(method, code, i, parameters.Length - 1 - index);
                // The dialog service's own overloads hand their data context (an object) on.
                if (type == typeof(object) && shows.Contains(method))
                    continue;
                if (type == null || type == typeof(object))
                    untraced.Add(method.DeclaringType.FullName + "." + method.Name);
                else
                    shown.Add(type);
            }
        }

        /// <summary>
        /// Walks back from the call at <paramref name="call"/> to the instruction that pushed the value
        /// <paramref name="above"/> slots below the top of the stack, and gives that value's declared type.
        /// </summary>
        static Type Producer(MethodBase method, List<Tuple<OpCode, int>> code, int call, int above)
        {
            for (int j = call - 1; j >= 0; j--)
            {
                var op = code[j].Item1;
                var operand = code[j].Item2;
                var callee = op.OperandType == OperandType.InlineMethod ? Resolve(method, operand) : null;
                if (op.OperandType == OperandType.InlineMethod && callee == null)
                    return null;
                var pushes = op.StackBehaviourPush == StackBehaviour.Push0 ? 0
                    : op.StackBehaviourPush == StackBehaviour.Push1_push1 ? 2
                    : op.StackBehaviourPush == StackBehaviour.Varpush ? ((callee as MethodInfo)?.ReturnType == typeof(void) ? 0 : 1)
                    : 1;
                if (above >= pushes)
                {
                    above += (op.StackBehaviourPop == StackBehaviour.Pop0 ? 0
                        : op.StackBehaviourPop == StackBehaviour.Varpop ? callee.GetParameters().Length + (callee.IsStatic || op == OpCodes.Newobj ? 0 : 1)
                        : op.StackBehaviourPop.ToString().Split('_').Length) - pushes;
                    continue;
                }
                if (op == OpCodes.Dup)
                {
                    above = 0;
                    continue;
                }
                var name = op.Name;
                if (op == OpCodes.Newobj)
                    return callee.DeclaringType;
                if (op == OpCodes.Call || op == OpCodes.Callvirt)
                    return ((MethodInfo)callee).ReturnType;
                if (op == OpCodes.Ldfld || op == OpCodes.Ldsfld)
                    return method.Module.ResolveField(operand, Generics(method.DeclaringType), Generics(method)).FieldType;
                if (op == OpCodes.Castclass || op == OpCodes.Isinst)
                    return method.Module.ResolveType(operand, Generics(method.DeclaringType), Generics(method));
                if (name == "ldloc" || name.StartsWith("ldloc."))
                    return method.GetMethodBody().LocalVariables[name.Length > 6 && name[6] != 's' ? name[6] - '0' : operand].LocalType;
                if (name == "ldarg" || name.StartsWith("ldarg."))
                {
                    var arg = name.Length > 6 && name[6] != 's' ? name[6] - '0' : operand;
                    if (!method.IsStatic && arg-- == 0)
                        return method.DeclaringType;
                    return method.GetParameters()[arg].ParameterType;
                }
                return null;
            }
            return null;
        }

        static MethodBase Resolve(MethodBase method, int token)
        {
            // Under Mono a method of a WPF type resolves, but its declaring type does not load.
            try
            {
                var callee = method.Module.ResolveMethod(token, Generics(method.DeclaringType), Generics(method));
                return callee.Module != null ? callee : null;
            }
            catch (Exception) { return null; }
        }

        static Type[] Generics(Type type) => type != null && type.IsGenericType ? type.GetGenericArguments() : null;

        static Type[] Generics(MethodBase method) => method.IsGenericMethod ? method.GetGenericArguments() : null;

        static int OperandSize(OperandType type, byte[] il, int at)
        {
            switch (type)
            {
                case OperandType.InlineNone: return 0;
                case OperandType.ShortInlineBrTarget:
                case OperandType.ShortInlineI:
                case OperandType.ShortInlineVar: return 1;
                case OperandType.InlineVar: return 2;
                case OperandType.InlineI8:
                case OperandType.InlineR: return 8;
                case OperandType.InlineSwitch: return 4 + 4 * BitConverter.ToInt32(il, at);
                default: return 4;
            }
        }
    }
}
