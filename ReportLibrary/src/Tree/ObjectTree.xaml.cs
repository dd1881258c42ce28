/*
 * Hosts a checkable object tree. Its root wrapper is built from the report storage address space
 * the first time a report is assigned. Setting Report runs OnReportChanged, which creates the root
 * with the report's object filter if none exists yet. On every later change it re-applies the new
 * filter to the same root's children. CheckAll and UncheckAll pass through to the root and do
 * nothing until a report has produced one.
 */
using System.Windows;
using Telerik.Windows.Controls;

namespace ReportLibrary.Tree
{
    public partial class ObjectTree : RadTreeView
    {
        #region Properties

        /// <summary>
        /// Корень дерева;
        /// </summary>
        public static DependencyProperty RootProperty = DependencyProperty.Register("Root",typeof(ReportObjectWrapper),typeof(ObjectTree),new FrameworkPropertyMetadata());

        /// <summary>
        /// Cвойство фильтра;
        /// </summary>
        public static DependencyProperty ReportProperty = DependencyProperty.Register("Report", typeof(ReportExtended), typeof(ObjectTree),new FrameworkPropertyMetadata(OnReportChanged));

        /// <summary>
        /// Получает/Задает корень дерева;
        /// </summary>
        public ReportObjectWrapper Root
        {
            get { return (ReportObjectWrapper)GetValue(RootProperty); }
            set {SetValue(RootProperty, value);}
        }

        /// <summary>
        /// Получает/Задает расширение фильтра
        /// </summary>
        public ReportExtended Report
        {
            get { 
                
                return (ReportExtended) GetValue(ReportProperty); }
            set
            {
                SetValue(ReportProperty, value);
            }
        }
        #endregion

        /// <summary>
        /// При изменении фильтра обновляет коллекцию объектов;
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnReportChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tree  = d as ObjectTree;
            var root = tree.Root;
            var filter = (e.NewValue as ReportExtended).ObjectFilter;
            // The root is created only once; later report changes keep the same wrapper and only
            // refresh its children with the new filter.
            if (root == null)
            {
                tree.Root = new ReportObjectWrapper(ReportStorage.ReportAddressSpace, filter);
                root = tree.Root;
            }
            // Runs in both branches, so a freshly created root also gets its children built from
            // the filter it was constructed with.
            root.UpdateChilds(filter);
        }

        #region Constructors

        public ObjectTree()
        {
            InitializeComponent();
        }
        #endregion

        /// <summary>
        /// Отмечает все
        /// </summary>
        public void CheckAll()
        {
            // Root stays null until the first Report assignment, so calling this earlier is a
            // no-op.
            if (Root == null) return;
            Root.CheckAll();
        }

        /// <summary>
        /// Снимает все отметки
        /// </summary>
        public void UncheckAll()
        {
            if (Root==null) return;
            Root.UncheckAll();
        }
    }
}
