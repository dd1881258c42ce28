using Melnoro.ViewModel.PageViewModels.Addressing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Melnoro.View.Comparers;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.Grid.Helpers;
using Syncfusion.UI.Xaml.ScrollAxis;
using System.Collections.ObjectModel;
using System.Collections;
using System.ComponentModel;
using System.Windows.Markup;
using System.Text.RegularExpressions;
using Common.Strings;
using Melnoro.Strings.Properties;
using Dialogs;
using Grid;
using Melnoro.ViewModel.DialogViewModels;
using Syncfusion.Data;
using Melnoro.View.Controls.InOutPut;
#pragma warning disable SA1402 // File may only contain a single type
#pragma warning disable SA1649 // File name must match first type name

namespace Melnoro.View.Pages
{
    /// <summary>
    /// Экран конфигурации таблиц адресации.
    /// </summary>
    public partial class AddressingTablesConfigView
    {
        private static readonly IEnumerable<SortComparer> SortComparersAddressingConfigTable =
            new List<SortComparer>
            {
                new SortComparer { PropertyName = "Description", Comparer = new NaturalSortMeasurementAddressingDescComparer(true) },
                new SortComparer { PropertyName = "Name", Comparer = new NaturalSortMeasurementAddressingNameComparer(true) },
                new SortComparer { PropertyName = "UniqueOIDNumbers", Comparer = new MeasurementAddressingOIDComparer(true) },
            };

        /// <summary>
        /// Контекстный контекстное меню
        /// </summary>
        private Point _lastContextMenuPoint;

        /// <summary>
        ///  Контекстное меню для заголовка таблицы
        /// </summary>
        private Point _lastHeaderContextMenuPoint;

        /// <summary>
        /// Языковой контекст для загрузки XAML кода для добавления шаблонов колонок
        /// </summary>
        private readonly ParserContext _parserContext;

        /// <summary>
        /// Начальная строка XAML кода со структурой DataTemplate
        /// </summary>
        private const string XAMLDataTemplate = "<DataTemplate x:Key=\"{0}\">{1}</DataTemplate>";

        /// <summary>
        /// XAML строка кода для добавления шаблона ячейки активности для таблицы адресации IEC60870-101
        /// </summary>
        private const string XAMLActivityAddressingEditTemplate = "<CheckBox IsChecked=\"{{Binding ActivityAddressing[{0}]}}\" IsEnabled=\"{{Binding CanEditAddressing[{0}]}}\" HorizontalAlignment=\"Center\" VerticalAlignment=\"Center\" xmlns:Syncfusion=\"http://schemas.syncfusion.com/wpf\" Syncfusion:FocusManagerHelper.FocusedElement=\"True\"><CheckBox.LayoutTransform><ScaleTransform ScaleX=\"1.2\" ScaleY=\"1.5\" /></CheckBox.LayoutTransform></CheckBox>";

        /// <summary>
        /// XAML строка кода для добавления ячейки редактирования адреса для таблицы адресации IEC60870-101
        /// </summary>
        private const string XAMLAddressEditTemplate = "<smartGui2:SmartControl ObjectProperty=\"{{Binding AddressIOProperty[{0}]}}\" IsEnabled=\"{{Binding CanEditAddressing[{0}]}}\" xmlns:Syncfusion=\"http://schemas.syncfusion.com/wpf\" Syncfusion:FocusManagerHelper.FocusedElement=\"True\"/>";

        /// <summary>
        /// XAML строка кода для добавления ячейки адреса для таблицы адресации IEC60870-101
        /// </summary>
        private const string XAMLAddressCellTemplate = "<controls:DiagnosticResultIndicator HaveProblems=\"{{Binding AddressIOProperty[{0}].HaveProblems}}\" AllowDrop=\"False\"><TextBlock Text=\"{{Binding AddressIO[{1}], UpdateSourceTrigger=PropertyChanged}}\" AllowDrop=\"False\" TextAlignment=\"Center\" VerticalAlignment=\"Center\"/></controls:DiagnosticResultIndicator>";

        /// <summary>
        /// XAML строка кода для добавления ячейки редактирования типа для таблицы адресации IEC60870-101
        /// </summary>
        private const string XAMLTypeASDUEditTemplate = "<DataTemplate.Resources><BooleanToVisibilityConverter x:Key=\"BoolToVisibility\"/></DataTemplate.Resources><ComboBox Visibility=\"{{Binding ActivityAddressing[{0}], Converter={{StaticResource BoolToVisibility}}}}\" IsEnabled=\"{{Binding CanEditAddressing[{0}]}}\" ItemsSource=\"{{Binding TypeASDUItems}}\" SelectedValue=\"{{Binding TypeASDU[{0}], UpdateSourceTrigger=PropertyChanged}}\" SelectedValuePath=\"Key\" DisplayMemberPath=\"Value\" HorizontalAlignment=\"Stretch\" VerticalAlignment=\"Stretch\" xmlns:Syncfusion=\"http://schemas.syncfusion.com/wpf\" Syncfusion:FocusManagerHelper.FocusedElement=\"True\"/>";

        /// <summary>
        /// Шаблон имени таблицы для связи с источником измерений
        /// </summary>
        private const string ActivityTableTemplate = "ActivityAddressing[{0}]";

        /// <summary>
        /// Шаблон имени таблицы адресации IEC60870
        /// </summary>
        private const string AddressTableTemplate = "AddressIO[{0}]";

        /// <summary>
        /// Шаблон имени таблицы свойств адресации
        /// </summary>
        private const string AddressPropertyTableTemplate = "AddressIOProperty[{0}]";

        /// <summary>
        /// Шаблон имени таблицы типа ASDU IEC60870
        /// </summary>
        private const string TypeASDUTableTemplate = "TypeASDU[{0}]";

        /// <summary>
        /// Регулярное выражение для вычленения ID из шаблона имени таблицы для связи с источником измерений
        /// </summary>
        private const string RegexpActivityTableTemplate = "ActivityAddressing\\[(\\d+)\\]";

        /// <summary>
        /// Регулярное выражение для вычленения ID из шаблона имени таблицы адресации IEC60870
        /// </summary>
        private const string RegexpAddressTableIdTemplate = "AddressIO\\[{0}\\]";

        /// <summary>
        /// Регулярное выражение для вычленения ID из шаблона имени таблицы адресации IEC60870
        /// </summary>
        private const string RegexpAddressTableTemplate = "AddressIO\\[(\\d+)\\]";

        /// <summary>
        /// Регулярное выражение для вычленения ID из шаблона имени таблицы свойств адресации
        /// </summary>
        private const string RegexpAddressPropertyTableTemplate = @"AddressIOProperty\[(\d+)\";

        /// <summary>
        /// Регулярное выражение для вычленения ID из шаблона имени таблицы типов ASDU IEC60870
        /// </summary>
        private const string RegexpTypeASDUTableTemplate = "TypeASDU\\[(\\d+)\\]";

        /// <summary>
        /// Шаблон имени таблицы XMLшаблона для связи с источником измерений
        /// </summary>
        private const string ActivityAddressingPropertyCellTemplate = "ActivityAddressingPropertyCellTemplate{0}";

        /// <summary>
        /// Шаблон имени таблицы XMLшаблона для адреса
        /// </summary>
        private const string AddressPropertyCellTemplate = "AddressPropertyCellTemplate{0}";

        /// <summary>
        /// Шаблон имени таблицы XMLшаблона для редактирования адреса
        /// </summary>
        private const string AddressPropertyEditTemplate = "AddressPropertyEditTemplate{0}";

        /// <summary>
        /// Шаблон имени таблицы XMLшаблона для типа ASDU
        /// </summary>
        private const string TypeASDUPropertyCellTemplate = "TypeASDUPropertyCellTemplate{0}";

        /// <summary>
        /// Шаблон имени таблицы для копирования ОИД
        /// </summary>
        private const string CopyOIDTemplate = "Скопировать OID - {0} ({1})";

        /// <summary>
        /// Шаблон заголовка фильтра каналов (Таблицы адресации проверяемые на вхождение объекта в них)
        /// </summary>
        private const string DefaultFilterTableNames = "Выберите таблицы для отображения...";

        /// <summary>
        /// Шаблон заголовка фильтра каналов (Таблицы адресации проверяемые на вхождение объекта в них) - Tooltip
        /// </summary>
        private const string DefaultFilterTableNamesToolTip = "Фильтр по используемым таблицам адресаций в ИВК";

        /// <summary>
        /// Разделитель имен таблиц адресации
        /// </summary>
        private const string MappingNamesDelimeter = ",";

        /// <summary>
        /// Имя MenuItem'а для всех вариантов меню ListBox'а фильтра по используемым таблицам адресации
        /// </summary>
        private const string AllItemsMenuItemName = "Всех";

        /// <summary>
        /// Количество колонок по умолчанию (у нас появляется дополнительная колонка "Группа")
        /// </summary>
        private const int CountDefaultColumns = 5;

        /// <summary>
        /// Количество колонок диспетчерской таблицы
        /// </summary>
        private const int CountColumnsInTable = 3;

        /// <summary>
        /// Ширина колонки чекбоксов диспетчерских таблиц адресации
        /// </summary>
        private const int DefaultWidthCheckbox = 20;

        /// <summary>
        /// Ширина колонки адреса
        /// </summary>
        private const int DefaultWidthAddress = 46;

        /// <summary>
        /// Ширина колонки типов ASDU
        /// </summary>
        private const int DefaultWidthType = 90;

        /// <summary>
        /// Начальный Id для динамически создаваемых в интерфейсе диспетчерских таблиц адресации
        /// </summary>
        private const int StartUserTablesId = 100;

        /// <summary>
        /// Максимальное число диспетчерских таблиц адресации
        /// </summary>
        private const int MaxCountTables = 255;

        /// <summary>
        /// Номер базового блока диспетчерских таблиц (0..100)
        /// </summary>
        private const int MaxDefaultBlockTablesCount = 100;

        /// <summary>
        /// Индекс заголовка первого уровня
        /// </summary>
        private const int HeaderRowNumber0 = 0;
        /// <summary>
        /// Индекс заголовка второго уровня
        /// </summary>
        private const int HeaderRowNumber1 = 1;

        /// <summary>
        /// Указания на то, что это первый скопированный объект
        /// </summary>
        private bool CopyDataStarted { get; set; }

        /// <summary>
        /// Скопированное значение
        /// </summary>
        private string ClipBoardValue { get; set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        public AddressingTablesConfigView()
        {
            InitializeComponent();

            // Natural-order comparers for description, name and OID replace the grid's default
            // sorting for those columns.
            if (AddressingConfigTable != null && !SortComparersAddressingConfigTable.IsNullOrEmpty())
            {
                foreach (var sortComparer in SortComparersAddressingConfigTable)
                {
                    AddressingConfigTable.SortComparers.Add(sortComparer);
                }
            }

            // The prefixes registered here must match the ones in the XAML constants. The empty
            // prefix is the default WPF namespace, "x" is needed for x:Key in XAMLDataTemplate,
            // and "smartGui2" and "controls" are used by the address templates.
            _parserContext = new ParserContext();

            _parserContext.XmlnsDictionary.Add(string.Empty, "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
            _parserContext.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");

            _parserContext.XmlnsDictionary.Add("smartGui2", "clr-namespace:Grid.SmartGUI2;assembly=Melnoro.Library");
            _parserContext.XmlnsDictionary.Add("controls", "clr-namespace:Valnevia.Controls;assembly=Melnoro.Library");

            UpdateExtendedColumns();
        }

        /// <summary>
        /// Метод для замены колонок диспетчерских таблиц до стандартного положения (при загруженном устройстве/устройстве без динамических таблиц)
        /// </summary>
        private void SetDefaultColumnsBack()
        {
            // Removing and re-adding each trio of ids 0..99 moves it, hidden, to the end of the
            // collection. The startPos formula for ids below StartUserTablesId depends on this
            // move.
            for (var i = 0; i < MaxDefaultBlockTablesCount; i++)
            {
                var activeColName = string.Format(ActivityTableTemplate, i);
                var addressColName = string.Format(AddressTableTemplate, i);
                var typeColName = string.Format(TypeASDUTableTemplate, i);

                // The loop ends at the first id for which the lookup or removal throws
                // ArgumentNullException, so later ids in the block are not moved.
                try
                {
                    var tActive = AddressingConfigTable.Columns[activeColName];
                    var tAddress = AddressingConfigTable.Columns[addressColName];
                    var tType = AddressingConfigTable.Columns[typeColName];

                    AddressingConfigTable.Columns.Remove(tActive);
                    AddressingConfigTable.Columns.Remove(tAddress);
                    AddressingConfigTable.Columns.Remove(tType);

                    tActive.IsHidden = true;
                    tAddress.IsHidden = true;
                    tType.IsHidden = true;

                    AddressingConfigTable.Columns.Add(tActive);
                    AddressingConfigTable.Columns.Add(tAddress);
                    AddressingConfigTable.Columns.Add(tType);
                }
                catch (ArgumentNullException)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Метод для получения колонок для нужной таблицы адресации (Создаст новый набор колонок со спецификацией тегов, если данного набора не существует в системе)
        /// </summary>
        /// <param name="tableId">Идентификатор запрашиваемой таблицы адресации</param>
        /// <returns>Возвращает набор созданных / запрашиваемых колонок для нужной таблицы</returns>
        private IEnumerable<GridColumn> GetTableColumns(int tableId)
        {
            List<GridColumn> columns = new List<GridColumn>();

            if (!(ContentGrid.DataContext is AddressingTablesConfigViewModel dataBroadcast))
            {
                return columns;
            }

            // Number of complete trios already present. Example: 305 columns give (305 - 5) / 3 =
            // 100 trios. Integer division drops a partial trio.
            var extendedTablesCount = (AddressingConfigTable.Columns.Count - CountDefaultColumns) / CountColumnsInTable;

            // An id at or beyond the trio count has no columns yet, so a new trio is appended at
            // the end of the collection.
            bool isNeedToCreateNew = tableId >= extendedTablesCount;

            GridTemplateColumn activityAddressingColumnTemplate = null;
            GridTemplateColumn addressColumnTemplate = null;
            GridTemplateColumn typeASDUColumnTemplate = null;

            if (!isNeedToCreateNew)
            {
                // Dynamic columns sit after the CountDefaultColumns fixed ones in trios of
                // activity, address and ASDU type. SetDefaultColumnsBack moves the trios of ids
                // 0..99 to the end of the collection, so they are counted back from the end and
                // ids from StartUserTablesId up are counted forward from the fixed block. Example:
                // with 305 columns, id 0 starts at 305 - 100*3 = 5 and id 99 at 302; id 101 starts
                // at 5 + 1*3 = 8.
                int startPos = tableId < StartUserTablesId
                   ? AddressingConfigTable.Columns.Count - ((StartUserTablesId - tableId) * CountColumnsInTable)
                   : CountDefaultColumns + (((tableId - StartUserTablesId) * CountColumnsInTable));

                GetExistColumns(AddressingConfigTable, startPos, ref activityAddressingColumnTemplate, ref addressColumnTemplate, ref typeASDUColumnTemplate);

                // If any of the three positions does not hold a template column, a whole new trio
                // is built instead, so the three columns of one table always stay together.
                if (activityAddressingColumnTemplate == null || addressColumnTemplate == null || typeASDUColumnTemplate == null)
                {
                    isNeedToCreateNew = true;
                }
            }

            if (isNeedToCreateNew)
            {
                // New columns get their default widths here. The activity width is set again below
                // for reused columns.
                activityAddressingColumnTemplate = new GridTemplateColumn { Width = DefaultWidthCheckbox };
                addressColumnTemplate = new GridTemplateColumn { Width = DefaultWidthAddress };
                typeASDUColumnTemplate = new GridTemplateColumn { Width = DefaultWidthType };

                AddressingConfigTable.Columns?.Add(activityAddressingColumnTemplate);
                AddressingConfigTable.Columns?.Add(addressColumnTemplate);
                AddressingConfigTable.Columns?.Add(typeASDUColumnTemplate);
            }

            activityAddressingColumnTemplate.IsHidden = true;
            activityAddressingColumnTemplate.Width = DefaultWidthCheckbox;
            activityAddressingColumnTemplate.HeaderTemplate = Resources["IconDataUp"] as System.Windows.DataTemplate;
            activityAddressingColumnTemplate.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;

            // New columns start read-only. SetColumnsData turns editing on only for the trios of
            // tables in use.
            if (isNeedToCreateNew)
            {
                activityAddressingColumnTemplate.AllowEditing = false;
            }
            activityAddressingColumnTemplate.AllowFiltering = false;
            activityAddressingColumnTemplate.AllowSorting = false;
            activityAddressingColumnTemplate.AllowGrouping = false;

            var cellActivityKeyTemplate = string.Format(ActivityAddressingPropertyCellTemplate, tableId);
            var acitvityResourceCellTempate = Resources[cellActivityKeyTemplate] as System.Windows.DataTemplate;

            // Cell templates are cached in Resources under a key that holds the table id, so each
            // XAML string is parsed only once per id. The key is checked before Add, which would
            // throw on a duplicate.
            if (acitvityResourceCellTempate != null)
            {
                activityAddressingColumnTemplate.CellTemplate = acitvityResourceCellTempate;
            }
            else
            {
                // The XAML is built in code because the binding paths have to hold the table id.
                // _parserContext supplies the namespace prefixes the strings use.
                var parsedActivityTemplate = System.Windows.Markup.XamlReader.Parse(GetActivityAddressingEditTemplate(cellActivityKeyTemplate, tableId), _parserContext) as System.Windows.DataTemplate;

                Resources.Add(cellActivityKeyTemplate, parsedActivityTemplate);

                activityAddressingColumnTemplate.CellTemplate = parsedActivityTemplate;
            }

            // MappingName and ValueBinding are set again each time, so a reused column always
            // points at the id it is requested for.
            activityAddressingColumnTemplate.MappingName = string.Format(ActivityTableTemplate, tableId);

            activityAddressingColumnTemplate.ValueBinding = new Binding(activityAddressingColumnTemplate.MappingName);

            columns.Add(activityAddressingColumnTemplate);

            addressColumnTemplate.IsHidden = true;
            addressColumnTemplate.HeaderText = "Адрес МЭК";
            addressColumnTemplate.ShowHeaderToolTip = true;

            if (isNeedToCreateNew)
            {
                addressColumnTemplate.AllowEditing = false;
            }

            addressColumnTemplate.AllowFiltering = false;
            addressColumnTemplate.AllowSorting = false;
            addressColumnTemplate.AllowGrouping = false;

            var cellAddressKeyTemplate = string.Format(AddressPropertyCellTemplate, tableId);
            var resourceCellAddressTemplate = Resources[cellAddressKeyTemplate] as System.Windows.DataTemplate;

            if (resourceCellAddressTemplate != null)
            {
                addressColumnTemplate.CellTemplate = resourceCellAddressTemplate;
            }
            else
            {
                var parsedAddressTemplate = System.Windows.Markup.XamlReader.Parse(GetAddressCellTemplate(cellAddressKeyTemplate, tableId), _parserContext) as System.Windows.DataTemplate;

                Resources.Add(cellAddressKeyTemplate, parsedAddressTemplate);

                addressColumnTemplate.CellTemplate = parsedAddressTemplate;
            }

            var addressEditKeyTemplate = string.Format(AddressPropertyEditTemplate, tableId);

            var resourceEditAddressTemplate = Resources[addressEditKeyTemplate] as System.Windows.DataTemplate;

            if (resourceEditAddressTemplate != null)
            {
                addressColumnTemplate.EditTemplate = resourceEditAddressTemplate;
            }
            else
            {
                var parsedEditAddressTemplate = System.Windows.Markup.XamlReader.Parse(GetAddressEditTemplate(addressEditKeyTemplate, tableId), _parserContext) as System.Windows.DataTemplate;

                Resources.Add(addressEditKeyTemplate, parsedEditAddressTemplate);

                addressColumnTemplate.EditTemplate = parsedEditAddressTemplate;
            }

            addressColumnTemplate.MappingName = string.Format(AddressTableTemplate, tableId);
            addressColumnTemplate.ValueBinding = new Binding(addressColumnTemplate.MappingName);

            columns.Add(addressColumnTemplate);

            typeASDUColumnTemplate.IsHidden = true;
            typeASDUColumnTemplate.HeaderText = "Тип ASDU";
            typeASDUColumnTemplate.ShowHeaderToolTip = true;

            typeASDUColumnTemplate.HeaderToolTipTemplate = Resources["ToolTipTypeASDU"] as System.Windows.DataTemplate;

            if (isNeedToCreateNew)
            {
                typeASDUColumnTemplate.AllowEditing = false;
            }
            typeASDUColumnTemplate.AllowFiltering = false;
            typeASDUColumnTemplate.AllowSorting = false;
            typeASDUColumnTemplate.AllowGrouping = false;

            // Overrides the DefaultWidthType given when the column was created.
            typeASDUColumnTemplate.Width = 124;

            var cellTypeASDUKeyTemplate = string.Format(TypeASDUPropertyCellTemplate, tableId);
            var resourceTypeASDUCellTempate = Resources[cellTypeASDUKeyTemplate] as System.Windows.DataTemplate;

            if (resourceTypeASDUCellTempate != null)
            {
                typeASDUColumnTemplate.CellTemplate = resourceTypeASDUCellTempate;
            }
            else
            {
                var parsedTypeASDUTemplate = System.Windows.Markup.XamlReader.Parse(GetTypeASDUEditTemplate(cellTypeASDUKeyTemplate, tableId), _parserContext) as System.Windows.DataTemplate;

                Resources.Add(cellTypeASDUKeyTemplate, parsedTypeASDUTemplate);

                typeASDUColumnTemplate.CellTemplate = parsedTypeASDUTemplate;
            }

            typeASDUColumnTemplate.MappingName = string.Format(TypeASDUTableTemplate, tableId);
            typeASDUColumnTemplate.ValueBinding = new Binding(typeASDUColumnTemplate.MappingName);

            columns.Add(typeASDUColumnTemplate);

            return columns;
        }

        /// <summary>
        /// Создает XAML шаблон ячейки активности воздействия для таблицы адресации.
        /// </summary>
        /// <param name="templateName">Имя шаблона.</param>
        /// <param name="tableID">ID таблицы</param>
        /// <returns>Строка XAML-шаблона.</returns>
        private static string GetActivityAddressingEditTemplate(string templateName, int tableID)
        {
            // Doubled braces in the constants come out of string.Format as single braces. Example:
            // id 101 gives "{Binding ActivityAddressing[101]}".
            var xaml = string.Format(XAMLActivityAddressingEditTemplate, tableID.ToString());

            // The result is wrapped in a DataTemplate whose x:Key is the resource key, so
            // XamlReader.Parse returns a DataTemplate.
            return string.Format(XAMLDataTemplate, templateName, xaml);
        }

        /// <summary>
        /// Создает XAML шаблон ячейки адреса для таблицы адресации.
        /// </summary>
        /// <param name="templateName">Имя шаблона.</param>
        /// <param name="tableID">ID таблицы</param>
        /// <returns>Строка XAML-шаблона.</returns>
        private static string GetAddressCellTemplate(string templateName, int tableID)
        {
            // Both placeholders take the same id: one for the problem indicator path, one for the
            // displayed address.
            var xaml = string.Format(XAMLAddressCellTemplate, tableID.ToString(), tableID.ToString());

            return string.Format(XAMLDataTemplate, templateName, xaml);
        }

        /// <summary>
        /// Создает XAML шаблон ячейки редактирования адреса для таблицы адресации.
        /// </summary>
        /// <param name="templateName">Имя шаблона.</param>
        /// <param name="tableID">ID таблицы</param>
        /// <returns>Строка XAML-шаблона.</returns>
        private static string GetAddressEditTemplate(string templateName, int tableID)
        {
            var xaml = string.Format(XAMLAddressEditTemplate, tableID.ToString());

            return string.Format(XAMLDataTemplate, templateName, xaml);
        }

        /// <summary>
        /// Создает XAML шаблон ячейки ASDU для таблицы адресации.
        /// </summary>
        /// <param name="templateName">Имя шаблона.</param>
        /// <param name="tableID">ID таблицы</param>
        /// <returns>Строка XAML-шаблона.</returns>
        private static string GetTypeASDUEditTemplate(string templateName, int tableID)
        {
            var xaml = string.Format(XAMLTypeASDUEditTemplate, tableID.ToString());

            return string.Format(XAMLDataTemplate, templateName, xaml);
        }

        /// <summary>
        /// Метод для проверки наличия и поиска колонок с заданными позициями
        /// </summary>
        /// <param name="sfDataGrid">DataGrid с таблицами адресации</param>
        /// <param name="startPos">Начальная позиция в коллекции колонок</param>
        /// <param name="activity">Шаблон колонки активности на выходе (ссылка на колонку, которая содержалась в коллекции с позиции startPos, если она существовала)</param>
        /// <param name="address">Шаблон колонки для адреса на выходе (ссылка на колонку, которая содержалась в коллекции с позиции startPos + 1, если она существовала)</param>
        /// <param name="type">Шаблон колонки для типа ASDU на выходе (ссылка на колонку, которая содержалась в коллекции с позиции startPos + 2, если она существовала)</param>
        private void GetExistColumns(SfDataGrid sfDataGrid, int startPos, ref GridTemplateColumn activity, ref GridTemplateColumn address, ref GridTemplateColumn type)
        {
            activity = GetTemplateColumn(sfDataGrid, startPos);

            address = GetTemplateColumn(sfDataGrid, startPos + 1);

            type = GetTemplateColumn(sfDataGrid, startPos + 2);
        }

        /// <summary>
        /// Возвращает ссылку на колонку шаблона в заданом DataGrid с заданной позиции
        /// </summary>
        /// <param name="sfDataGrid">DataGrid</param>
        /// <param name="pos">Позиция</param>
        /// <returns>Колонка из заднного DataGrid'а</returns>
        private GridTemplateColumn GetTemplateColumn(SfDataGrid sfDataGrid, int pos)
        {
            // Null is returned when the grid is missing, has no columns, or pos is past the end,
            // and also when the column there is not a template column.
            if (sfDataGrid == null || sfDataGrid.Columns.IsNullOrEmpty() || sfDataGrid.Columns.Count <= pos)
            {
                return null;
            }

            try
            {
                var col = sfDataGrid.Columns.ElementAt(pos) as GridTemplateColumn;

                if (col != null)
                {
                    return col;
                }
            }
            catch (ArgumentNullException)
            {
                return null;
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }

            return null;
        }

        /// <summary>
        /// Метод для установки данных колонок в таблице адресации
        /// </summary>
        /// <param name="columns">Колллекция колонок таблицы адресации</param>
        /// <param name="table">Таблица адресации</param>
        /// <param name="stackedColumnName">Имя для группирующей колонки</param>
        private void SetColumnsData(IEnumerable<GridColumn> columns, AddressingTableViewModel table, out string stackedColumnName)
        {
            // Empty when nothing matched, so the stacked header cell then has no child columns.
            stackedColumnName = string.Empty;

            if (!(ContentGrid.DataContext is AddressingTablesConfigViewModel dataBroadcast) || table == null || columns.IsNullOrEmpty())
            {
                return;
            }

            var mappingNames = new List<string>();


            foreach (var col in columns)
            {
                if (col is GridTemplateColumn template)
                {
                    var tableId = CalculateColumnTypeAndGetTableId(col, out var isActive, out var isAddress, out var isType);

                    if (isActive || isAddress || isType)
                    {
                        // Only the trio of the table passed in is made visible and editable.
                        // Columns of other ids are left as they are.
                        if (tableId == table.Id)
                        {
                            template.IsHidden = false;
                            template.IsReadOnly = false;
                            template.AllowEditing = true;

                            if (isActive)
                            {
                                template.HeaderText = string.Empty;

                                template.MappingName = string.Format(ActivityTableTemplate, table.Id);
                            }
                            else if (isAddress)
                            {
                                // Here tableId equals table.Id, so all three mapping names use the
                                // same id.
                                template.MappingName = string.Format(AddressTableTemplate, tableId);
                            }
                            else if (isType)
                            {
                                template.MappingName = string.Format(TypeASDUTableTemplate, table.Id);
                            }

                            template.ValueBinding = new Binding(template.MappingName);

                            mappingNames.Add(template.MappingName);
                        }
                    }
                }
            }

            if (!mappingNames.IsNullOrEmpty())
            {
                // The stacked header receives its child columns as mapping names joined by
                // MappingNamesDelimeter, for example
                // "ActivityAddressing[101],AddressIO[101],TypeASDU[101]".
                stackedColumnName = string.Join(MappingNamesDelimeter, mappingNames.ToArray());
            }
        }

        /// <summary>
        /// Обновление списка фильтров
        /// </summary>
        private void UpdateFiltersData()
        {
            if (!(ContentGrid.DataContext is AddressingTablesConfigViewModel dataBroadcast))
            {
                return;
            }

            // With no tables chosen the placeholder text and tooltip are shown.
            if (dataBroadcast.ComponentsTableAddressing.IsNullOrEmpty() || !dataBroadcast.ComponentsTableAddressing.Any(c => c.Use))
            {
                tbFilterTableNames.Text = DefaultFilterTableNames;

                cbFilterTableNames.ToolTip = DefaultFilterTableNamesToolTip;

                return;
            }

            var stringBuilder = new StringBuilder();

            foreach (var component in dataBroadcast.ComponentsTableAddressing)
            {
                if (component.Use)
                {
                    stringBuilder.AppendFormat("{0}, ", component.UsedChannelsNames);
                }
            }

            // Strips the trailing separator. Example: "A, B, " becomes "A, B".
            tbFilterTableNames.Text = stringBuilder.ToString().Trim().TrimEnd(',');

            cbFilterTableNames.ToolTip = string.Format("{0} ({1})", tbFilterTableNames.Text, DefaultFilterTableNamesToolTip);
        }

        /// <summary>
        /// Обновление динамических диспетчерских таблиц адресации
        /// </summary>
        private void UpdateExtendedColumns()
        {
            if (!(ContentGrid.DataContext is AddressingTablesConfigViewModel dataBroadcast) || !dataBroadcast.NeedUpdateTables)
            {
                return;
            }

            try
            {
                // Defers view refreshes while many columns are added, hidden and reordered.
                AddressingConfigTable?.View?.BeginInit(true);

                // Only tables switched on in the filter list are shown. Fixed tables are left out
                // of the dynamic layout.
                var usedTables = dataBroadcast.AddressingTable.Where(t => dataBroadcast.ComponentsTableAddressing.Any(c => c.ID == t.Id && c.Use));

                var extendedTables = usedTables.Where(t => !t.FixedTable);

                var maxCounter = 100;

                var maxTableId = extendedTables.IsNullOrEmpty()
                    ? 0
                    : extendedTables.Max(t => t.Id);

                // Rounds the number of column trios up in blocks of 100, capped at MaxCountTables.
                // Examples: no extended tables leaves 100; a largest id of 130 gives 200; 230
                // gives 255, because 200 + 100 would pass the cap. The condition compares
                // maxCounter with maxTableId, so an id equal to a block boundary such as 200 still
                // moves on to the next block.
                while (maxCounter <= maxTableId && maxCounter < MaxCountTables)
                {
                    if (maxCounter + 100 > MaxCountTables)
                    {
                        maxCounter = MaxCountTables;
                    }
                    else
                    {
                        maxCounter += MaxDefaultBlockTablesCount;
                    }
                }

                // Every dynamic column is hidden first. Only the trios of the used extended tables
                // are shown again by SetColumnsData below.
                for (int i = AddressingConfigTable.Columns.Count - 1; i >= CountDefaultColumns; i--)
                {
                    var col = AddressingConfigTable.Columns[i];

                    if (col != null)
                    {
                        col.IsHidden = true;
                    }
                }

                // Makes sure a trio exists for every id below maxCounter, in id order. New trios
                // are appended, which keeps the positional layout GetTableColumns relies on.
                for (int i = 0; i < maxCounter; i++)
                {
                    GetTableColumns(i);
                }

                // The stacked header row is rebuilt from scratch each time, so groups of removed
                // tables do not stay behind.
                AddressingConfigTable.StackedHeaderRows.Clear();

                // Runs before the extended tables are laid out, so their positions are computed on
                // the reordered collection.
                SetDefaultColumnsBack();

                var stackRow = new StackedHeaderRow();

                foreach (var table in extendedTables)
                {
                    var tableID = table.Id;
                    var columns = GetTableColumns(tableID);

                    SetColumnsData(columns, table, out var stackedColumnsName);

                    var stackColumn = new StackedColumn
                    {
                        HeaderText = table.FullName,
                        ChildColumns = stackedColumnsName
                    };

                    // One stacked header cell per extended table, titled with the table name and
                    // spanning that table's trio.
                    stackRow.StackedColumns.Add(stackColumn);
                }

                AddressingConfigTable.StackedHeaderRows.Add(stackRow);
            }
            finally
            {
                // Runs even on failure. The flag is cleared so that each Loaded or visibility
                // change does not rebuild the columns again until the view model asks for it.
                dataBroadcast.NeedUpdateTables = false;

                GC.Collect();

                // Pairs with BeginInit above, so the grid view refreshes once after all column
                // changes.
                AddressingConfigTable?.View?.EndInit();

                UpdateFiltersData();
            }
        }

        /// <summary>
        /// Закгрузка контроллера
        /// Настройка строк первого и второго уровня заголовка таблицы. Добавление колонок для динамически создаваемых диспетчерских таблиц адресации
        /// </summary>
        /// <param name="sender">Объект отправивший сообщение.</param>
        /// <param name="e">Аргументы события.</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateExtendedColumns();
        }

        /// <summary>
        /// Событие, происходящее при включении/выключении видимости данного контроллера.
        /// Настройка строк первого и второго уровня заголовка таблицы. Добавление колонок для динамически создаваемых диспетчерских таблиц адресации
        /// </summary>
        /// <param name="sender">Объект отправивший сообщение.</param>
        /// <param name="e">Аргументы события.</param>
        private void AddressingConfigTable_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Rebuilds only when the control becomes visible. A value that is not bool also leads
            // to a rebuild.
            if (e.NewValue is bool b)
            {
                if (!b)
                {
                    return;
                }
            }

            UpdateExtendedColumns();
        }

        /// <summary>
        /// Проверка на начало редактирования. Запрет редактирования для колонок адресов и типов для диспетчерских таблиц без активности воздействия, а так же для колонок группы и описания
        /// </summary>
        /// <param name="sender">Объект отправивший сообщение.</param>
        /// <param name="e">Аргументы события.</param>
        private void AddressingConfigTable_CurrentCellBeginEdit(object sender, CurrentCellBeginEditEventArgs e)
        {
            if (sender != null)
            {
                var s = sender as SfDataGrid;

                if (s != null)
                {
                    var vm = s.CurrentItem as MeasurementAddressingConfigViewModel;

                    // Editing is allowed from column index 3 on, except index 4, or on any column
                    // when the row is a retransmission. Every other case, including a sender that
                    // is not an SfDataGrid or a row that is not a measurement, is cancelled below.
                    if (vm != null && ((e.RowColumnIndex.ColumnIndex >= 3 && e.RowColumnIndex.ColumnIndex != 4) || vm.IsRetransmission))
                    {
                        return;
                    }
                }
            }

            e.Cancel = true;
        }

        /// <summary>
        /// Нажатие на кнопку очистки фильтров и сортировок
        /// </summary>
        /// <param name="sender">Отправитель.</param>
        /// <param name="e">Аргументы события.</param>
        private void ClearFilterSort_Click(object sender, RoutedEventArgs e)
        {
            ClearFilterSort();
        }

        /// <summary>
        /// Метод для удаления фильтров и сортировок
        /// </summary>
        private void ClearFilterSort()
        {
            // Sorting and filtering are cleared together. The dynamic columns allow neither, so
            // only the fixed columns are affected.
            AddressingConfigTable?.SortColumnDescriptions.Clear();

            AddressingConfigTable?.ClearFilters();
        }

        /// <summary>
        /// Метод для получения записи по координатной сетке
        /// </summary>
        /// <param name="selectedIndex">Индексы ячейки</param>
        /// <param name="selectedCellsInfo"> Информация обо всех выделенных ячейках</param>
        /// <returns>Ссылка на запись</returns>
        private MeasurementAddressingConfigViewModel GetViewModelItemFrom(RowColumnIndex selectedIndex, List<GridCellInfo> selectedCellsInfo)
        {
            // With an empty index the last selected cell stands for the row. Otherwise the
            // selected cell on the clicked row is used, and null is returned when there is none.
            var rowData = selectedIndex.IsEmpty ? selectedCellsInfo.Last().RowData : null;

            if (!selectedIndex.IsEmpty)
            {
                foreach (var c in selectedCellsInfo)
                {
                    if (AddressingConfigTable.ResolveToRowIndex(c.RowData) == selectedIndex.RowIndex)
                    {
                        rowData = c.RowData;

                        break;
                    }
                }
            }

            if (!(rowData is MeasurementAddressingConfigViewModel measurementAddressingVM))
            {
                return null;
            }

            return measurementAddressingVM;
        }

        /// <summary>
        /// Метод для определения ID таблицы из колонки и типа колонки
        /// </summary>
        /// <param name="column">Колонка, по которой нажали мышкой</param>
        /// <param name="isActive">Выходной параметр - ссылка на то, что данный адрес относится к колонке активности</param>
        /// <param name="isAddress">Выходной параметр - ссылка на то, что данный адрес относится к колонке адреса</param>
        /// <param name="isType">Выходной параметр - ссылка на то, что данный адрес относится к колонке типа ASDU</param>
        /// <returns>ID диспетчерской таблицы</returns>
        private int CalculateColumnTypeAndGetTableId(GridColumn column, out bool isActive, out bool isAddress, out bool isType)
        {
            int tableID = -1;

            isActive = false;
            isAddress = false;
            isType = false;

            if (column == null)
            {
                return tableID;
            }

            // Patterns are tried in the order activity, address, ASDU type. Only the first match
            // sets its flag, and -1 means the column is not dynamic.
            var match = Regex.Match(column.MappingName, RegexpActivityTableTemplate);

            if (match.Success && match.Groups.Count >= 2 && int.TryParse(match.Groups[1].Value, out tableID))
            {
                isActive = true;

                return tableID;
            }

            match = Regex.Match(column.MappingName, RegexpAddressTableTemplate);

            if (match.Success && match.Groups.Count >= 2 && int.TryParse(match.Groups[1].Value, out tableID))
            {
                isAddress = true;

                return tableID;
            }

            match = Regex.Match(column.MappingName, RegexpTypeASDUTableTemplate);

            if (match.Success && match.Groups.Count >= 2 && int.TryParse(match.Groups[1].Value, out tableID))
            {
                isType = true;

                return tableID;
            }

            return tableID;
        }

        /// <summary>
        /// Метод для определения ID таблицы из колонки
        /// </summary>
        /// <param name="column">Колонка, по которой нажали мышкой</param>
        /// <returns>ID диспетчерской таблицы</returns>
        private int GetTableIDFromColumn(GridColumn column)
        {
            int tableID = -1;

            if (!(column is GridTemplateColumn colTemplate))
            {
                return tableID;
            }

            // Same matching as CalculateColumnTypeAndGetTableId, without the column kind.
            // Non-template columns return -1.
            var match = Regex.Match(column.MappingName, RegexpActivityTableTemplate);

            if (match.Success && match.Groups.Count >= 2 && int.TryParse(match.Groups[1].Value, out tableID))
            {
                return tableID;
            }

            match = Regex.Match(column.MappingName, RegexpAddressTableTemplate);

            if (match.Success && match.Groups.Count >= 2 && int.TryParse(match.Groups[1].Value, out tableID))
            {
                return tableID;
            }

            match = Regex.Match(column.MappingName, RegexpTypeASDUTableTemplate);

            if (match.Success && match.Groups.Count >= 2)
            {
                int.TryParse(match.Groups[1].Value, out tableID);

                return tableID;
            }

            return tableID;
        }

        /// <summary>
        /// Событие, возникающие при смене выделения между ячейками.
        /// </summary>
        /// <param name="sender">Объект-отправитель</param>
        /// <param name="e">Аргументы события</param>
        private void AddressingConfigTable_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            // Its return value is not used.
            AddressingConfigTable?.GetSelectedCells();
        }

        /// <summary>
        /// Обработчик щелчка по пункту меню "Копировать"
        /// </summary>
        /// <param name="sender">Объект-отправитель</param>
        /// <param name="e">Аргументы события</param>
        private void CopyMenuItem_Click(object sender, RoutedEventArgs e)
        {
            CopyPasteLogic.CopyObject(AddressingConfigTable.GetSelectedCells());
        }

        /// <summary>
        /// Обработчик щелчка по пункту меню "Вставить"
        /// </summary>
        /// <param name="sender">Объект-отправитель</param>
        /// <param name="e">Аргументы события</param>
        private void PasteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Paste(AddressingConfigTable);
        }

        /// <summary>
        /// Вставка скопированного объекта в выделенные ячейки таблицы
        /// </summary>
        /// <param name="inputDataGrid">Таблица, в которую идет вставка</param>
        private void Paste(SfDataGrid inputDataGrid)
        {
            var allPasted = true;

            try
            {
                foreach (var cellInfo in inputDataGrid.GetSelectedCells())
                {
                    // Values come from CopyPasteLogic's own buffer, which CopyMenuItem_Click
                    // fills.
                    var pasted = CopyPasteLogic.SetValue(cellInfo.RowData, cellInfo.Column.MappingName);

                    // Once one cell fails, allPasted stays false. An exception ends the loop
                    // quietly, and the message shows only if a failure was reported before it.
                    if (allPasted)
                    {
                        allPasted = pasted;
                    }
                }
            }
            catch (Exception)
            {
            }

            if (!allPasted)
            {
                MessageBox.Show("Данные были скопированы не полностью, возможно тип копируемого объекта не соответсвует типу ячейки", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Событие для обработки копирования по CTRL+C.
        /// При копировании идет вставка в системный буфер, а так же копирование во внутренний буфер копировальщика.
        /// Отменяет копирование, если значение ячейки пустое, а также для всех ячеек после первой (их значения накапливаются во внутреннем буфере)
        /// </summary>
        /// <param name="sender">Объект-отправитель</param>
        /// <param name="e">Аргументы события</param>
        private void AddressingConfigTable_CopyGridCellContent(object sender, GridCopyPasteCellEventArgs e)
        {
            // Empty or whitespace cells are dropped from the copy, so they add no entry to the ';'
            // list and do not start a copy sequence.
            if (e?.ClipBoardValue == null || string.IsNullOrWhiteSpace(e.ClipBoardValue.ToString()))
            {
                e.Cancel = true;

                e.Handled = true;

                return;
            }

            var currentClipboardValue = e.ClipBoardValue.ToString();

            // The first copied cell goes through to the system clipboard unchanged. Cells after it
            // are cancelled and their values are only added to ClipBoardValue, separated by ';'.
            if (!CopyDataStarted)
            {
                CopyDataStarted = true;

                ClipBoardValue = currentClipboardValue;

                Dispatcher.BeginInvoke(new Action(() => CopyDataStarted = false));

                return;
            }

            if (!string.IsNullOrWhiteSpace(ClipBoardValue))
            {
                ClipBoardValue = ClipBoardValue + ";" + currentClipboardValue;
            }
            else
            {
                ClipBoardValue = currentClipboardValue;
            }

            e.Cancel = true;

            e.Handled = true;
        }

        /// <summary>
        /// Событие для обработки вставки по CTRL+V.
        /// Заполняет выделенные ячейки колонки значениями из внутреннего буфера копировальщика или вставляемым значением.
        /// </summary>
        /// <param name="sender">Объект отправивший сообщение.</param>
        /// <param name="e">Аргументы события.</param>
        private void AddressingConfigTable_PasteGridCellContent(object sender, GridCopyPasteCellEventArgs e)
        {
            var dataGrid = sender as SfDataGrid;
            if (dataGrid == null || e.Column == null || !e.Column.AllowEditing)
            {
                e.Cancel = true;

                e.Handled = true;

                return;
            }
            string[] listClipboardValue = null;
            if (!string.IsNullOrWhiteSpace(ClipBoardValue))
            {
                var clipboards = ClipBoardValue.Split(';');
                // A list is used only when the buffer holds two or more values. A single value is
                // pasted from e.ClipBoardValue to every selected cell of the column.
                if (clipboards.Length > 1)
                {
                    listClipboardValue = clipboards.ToArray();
                }
            }

            var countClipboard = !listClipboardValue.IsNullOrEmpty();

            var match = Regex.Match(e.Column.MappingName, RegexpActivityTableTemplate);

            if (match.Success && match.Groups.Count >= 2)
            {
                bool parseClipboardValue = bool.TryParse(e.ClipBoardValue.ToString(), out var valueClipboard);

                var copyData = dataGrid.GetSelectedCells();

                // Pasting is limited to tables with ids from StartUserTablesId to MaxCountTables,
                // and the pasted text must parse as bool. Otherwise the paste is cancelled.
                if (!int.TryParse(match.Groups[1].Value, out var tableID) || !parseClipboardValue || tableID < 100 || tableID > MaxCountTables || copyData.IsNullOrEmpty())
                {
                    e.Cancel = true;

                    e.Handled = true;

                    return;
                }
                bool?[] arrayClipboardData = null;

                if (countClipboard)
                {
                    arrayClipboardData = new bool?[listClipboardValue.Length];
                    var i = 0;
                    foreach (string clip in listClipboardValue)
                    {
                       arrayClipboardData[i++] = bool.TryParse(clip, out bool b) ? b : (bool?)null;
                    }
                }

                int counter = 0;

                foreach (var cell in copyData)
                {
                    // The counter grows for every selected cell, not only for cells of this
                    // column, so buffer values go to cells by their position in the whole
                    // selection. Pasting stops once the buffer runs out.
                    if (countClipboard && counter >= listClipboardValue.Length)
                    {
                        break;
                    }
                    if (cell.Column == e.Column)
                    {
                        var viewModel = cell.RowData as MeasurementAddressingConfigViewModel;

                        if (viewModel != null)
                        {
                            // Buffer entries that do not parse are skipped and leave the cell
                            // unchanged.
                            if (countClipboard && arrayClipboardData[counter].HasValue)
                            {
                                viewModel.ActivityAddressing[tableID] = arrayClipboardData[counter].Value;
                            }
                            else if (!countClipboard)
                            {
                                viewModel.ActivityAddressing[tableID] = valueClipboard;
                            }
                        }
                    }
                    counter++;
                }
            }

            match = Regex.Match(e.Column.MappingName, RegexpAddressTableTemplate);

            if (match.Success && match.Groups.Count >= 2)
            {
                bool parseClipboardValue = uint.TryParse(e.ClipBoardValue.ToString(), out var valueClipboard);

                var copyData = dataGrid.GetSelectedCells();


                // Same rules as for activity, but the value has to parse as uint. Negative or
                // non-numeric text cancels the paste.
                if (!int.TryParse(match.Groups[1].Value, out var tableID) || !parseClipboardValue || tableID < 100 || tableID > MaxCountTables || copyData.IsNullOrEmpty())
                {
                    e.Cancel = true;

                    e.Handled = true;

                    return;
                }

                uint?[] arrayclipboardData = null;
                if (countClipboard)
                {
                    arrayclipboardData = new uint?[listClipboardValue.Length];
                    var i = 0;
                    foreach (string clip in listClipboardValue)
                    {
                        arrayclipboardData[i++] = uint.TryParse(clip, out var b) ? b : (uint?)null;
                    }
                }

                int counter = 0;

                foreach (var cell in copyData)
                {
                    if (countClipboard && counter >= listClipboardValue.Length)
                    {
                        break;
                    }
                    if (cell.Column == e.Column)
                    {
                        var viewModel = cell.RowData as MeasurementAddressingConfigViewModel;

                        if (viewModel != null)
                        {
                            if (countClipboard && arrayclipboardData[counter].HasValue)
                            {
                                viewModel.AddressIO[tableID] = arrayclipboardData[counter].Value;
                            }
                            else if (!countClipboard)
                            {
                                viewModel.AddressIO[tableID] = valueClipboard;
                            }

                            // Called after every address change so dependent addressing data in
                            // the row is updated.
                            viewModel.RefreshTableAddressing();
                        }
                    }
                    counter++;
                }
            }

            // Marks the paste as handled, so the grid does not also write the clipboard value into
            // the cell. A column that matches neither pattern ends here without changes.
            e.Handled = true;
            // The copy sequence is also reset here and after each copy operation, so the next
            // copy starts a new ClipBoardValue.
            CopyDataStarted = false;
        }

        /// <summary>
        /// Запрашивает номер начального адреса у пользователя
        /// </summary>
        /// <returns>Запрашиваемый результат: результат запроса пользователя отменить дальнейшие операции и сам номер адреса</returns>
        private bool SuccessGetAddressNumberStartFromUser(out int address)
        {
            address = 0;

            var numberControl = new SelectNumberViewModel(TypeNumber.AddressNumber);

            // address takes the dialog number even on cancel. Callers have to check the returned
            // result first.
            var result = global::Dialogs.Service.ShowModal(ViewModel.ViewModelLocator.Instance.CurrentMainVM, numberControl, Melnoro.Strings.Properties.Resources.AskSelectStartAddress, MessageBoxButton.OKCancel, null);

            address = numberControl.Number;

            return result == MessageBoxResult.OK;
        }

        /// <summary>
        /// Событие для обработки щелчка по пункту "по порядку" меню заголовка колонки адресов
        /// Обработчик запускает заполнение выделенных ячеек адресами по порядку
        /// от запрошенного начального адреса
        /// </summary>
        /// <param name="sender">Объект-отправитель</param>
        /// <param name="e">Аргументы события</param>
        private void NumberConsecutivelyMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var tableID = GetTableIDFromColumn(GetLastColumnFromContextMenu());

            // Works only on dynamic tables from StartUserTablesId to MaxCountTables. Cancelling
            // the start-address dialog also stops it.
            if (tableID < StartUserTablesId
                || tableID > MaxCountTables
                || !SuccessGetAddressNumberStartFromUser(out var startAddress))
            {
                return;
            }

            // Defers view updates until all addresses are written.
            AddressingConfigTable.View.BeginInit(true);

            foreach (var r in AddressingConfigTable.View.Records.ToList())
            {
                if (r.Data is MeasurementAddressingConfigViewModel measurementAddressingVM && measurementAddressingVM.ActivityAddressing[tableID])
                {
                    // Only rows active for this table are numbered, in the current view order
                    // after sorting and filtering. Example: start 10 with three active rows gives
                    // 10, 11, 12. The int counter is cast to uint for each row.
                    measurementAddressingVM.AddressIO[tableID] = (uint)startAddress++;
                }
            }

            AddressingConfigTable.View.EndInit();
        }

        /// <summary>
        /// Событие для обработки щелчка по пункту "применить терипы адаресации" меню заголовка колонки адреса и типа ASDU
        /// Обработчик запускает применения типов и адресов по умолчанию для всех записей выбранной таблицы адресации IEC60870
        /// </summary>
        /// <param name="sender">Объект-отправитель</param>
        /// <param name="e">Аргументы события</param>
        private void DefaultTypeMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var tableID = GetTableIDFromColumn(GetLastColumnFromContextMenu());

            if (tableID < StartUserTablesId
                || tableID > MaxCountTables)
            {
                return;
            }

            AddressingConfigTable.View.BeginInit(true);

            // Default ASDU types are applied to every record in the view, whatever its activity.
            foreach (var record in AddressingConfigTable.View.Records.ToList())
            {
                if (record.Data is MeasurementAddressingConfigViewModel measurmentVM)
                {
                    measurmentVM.SetDefaultType(tableID);
                }
            }

            AddressingConfigTable.View.EndInit();
        }

        /// <summary>
        /// Событие для обработки щелчка по пункту "Заполнить по порядку" меню ячейки адреса таблицы
        /// Обработчик коректирует выделенную множественную выборку ячеек. Запуская заполнение выделенных ячеек адресами по порядку
        /// от самой верхней, начиная с запрращенного миниального адреса
        /// </summary>
        /// <param name="sender">Объект-отправитель</param>
        /// <param name="e">Аргументы события</param>
        private void NumberConsecutivelyForSelectedMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var tableID = CalculateColumnTypeAndGetTableId(GetLastColumnFromContextMenu(false), out var isActive, out var isAddress, out var isType);

            if (tableID < 0 || !isAddress)
            {
                return;
            }

            var itemsCellInfo = AddressingConfigTable?.GetSelectedCells();

            if (itemsCellInfo.IsNullOrEmpty())
            {
                return;
            }

            // Only selected cells of this table's address column are numbered. Cells in other
            // columns are ignored.
            var addressItems = itemsCellInfo
                .Where(c => Regex.IsMatch(c.Column.MappingName, string.Format(RegexpAddressTableIdTemplate, tableID)));

            var countAddressItems = addressItems.IsNullOrEmpty() ? 0 : addressItems.Count();

            // Numbering needs at least two address cells. The context menu item is hidden for
            // fewer.
            if (countAddressItems < 2 || !SuccessGetAddressNumberStartFromUser(out var startAddress))
            {
                return;
            }

            AddressingConfigTable.View.BeginInit(true);

            // Cells are ordered by row index, so the topmost selected row gets the start address
            // whatever order they were selected in.
            foreach (var cell in addressItems.OrderBy(c => AddressingConfigTable.ResolveToRowIndex(c.RowData)))
            {
                if (cell.RowData is MeasurementAddressingConfigViewModel measurmentVM)
                {
                    measurmentVM.AddressIO[tableID] = (uint)startAddress++;
                }
            }

            AddressingConfigTable.View.EndInit();
        }

        /// <summary>
        /// Заполнение меню из ItemSource
        /// </summary>
        /// <param name="tableId">Укащатель id таблицы</param>
        /// <param name="visible">Отображать или нет</param>
        private void RefreshDefaultValueMenuItem(int tableId, bool visible)
        {
            if (!(ContentGrid.DataContext is AddressingTablesConfigViewModel dataBroadcast))
            {
                return;
            }

            DefaultValueSeparator.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            DefaultValueMenuItem.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;

            if (visible)
            {
                // The command parameter carries the table id of the clicked address column.
                DefaultValueMenuItem.Command = dataBroadcast.SetDefaultValueCommand;

                DefaultValueMenuItem.CommandParameter = tableId;
            }
        }

        /// <summary>
        /// Создание и упаковка элементов меню
        /// </summary>
        /// <param name="tableId">Укащатель id таблицы</param>
        /// <param name="fromHeader">Параметр перечисления режимов</param>
        /// <param name="visible">Отображать или нет</param>
        private void RefreshDefaultValueSourceItemsInMenuItems(int tableId, bool fromHeader, bool visible)
        {
            if (!(ContentGrid.DataContext is AddressingTablesConfigViewModel dataVM))
            {
                return;
            }

            if (fromHeader)
            {
                // The old items are detached before the new collection is set, so the menu is
                // rebuilt on every opening.
                HeaderDefaultValueFor.ItemsSource = null;
            }
            else
            {
                DefaultValueFor.ItemsSource = null;
            }

            // Наполняем контекстное меню перечнем пунктов активации для каждого источника
            var menuItems = new ObservableCollection<object>();

            var allSources = GetMenuItemForAllItems();

            allSources.Command = dataVM.SetDefaultValueForTableCommand;

            // A null source in SelectedSourceForTable stands for all sources of this table.
            allSources.CommandParameter = new SelectedSourceForTable(null, tableId);

            menuItems.Add(allSources);

            // Наполняем контекстное меню перечнем пунктов активации для каждого источника
            if (!dataVM.SourceMeasurements.IsNullOrEmpty())
            {
                // The separator and per-source items are added only when sources exist. Otherwise
                // the menu holds just the "all" item.
                var separator = new Separator();
                menuItems.Add(separator);

                foreach (var source in dataVM.SourceMeasurements)
                {
                    var menuItem = new MenuItem();

                    menuItem.Header = source.SourceName;

                    menuItem.Command = dataVM.SetDefaultValueForTableCommand;

                    menuItem.CommandParameter = new SelectedSourceForTable(source, tableId);

                    menuItem.FontSize = 12;

                    menuItems.Add(menuItem);
                }
            }

            if (fromHeader)
            {
                HeaderDefaultValueFor.ItemsSource = menuItems;

                HeaderDefaultValueFor.Visibility = visible
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
            else
            {
                DefaultValueFor.ItemsSource = menuItems;

                DefaultValueFor.Visibility = visible
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Заполнение меню из ItemSource
        /// </summary>
        /// <param name="tableId">Укащатель id таблицы</param>
        /// <param name="fromHeader">Параметр перечисления режимов</param>
        /// <param name="visible">Отображать или нет</param>
        private void RefreshDefaultTypeSourceItemsInMenuItems(int tableId, bool fromHeader, bool visible)
        {
            if (!(ContentGrid.DataContext is AddressingTablesConfigViewModel dataVM))
            {
                return;
            }

            if (fromHeader)
            {
                HeaderDefaultTypeFor.ItemsSource = null;
            }
            else
            {
                DefaultTypeFor.ItemsSource = null;
            }

            // Наполняем контекстное меню перечнем пунктов активации для каждого источника
            var menuItems = new ObservableCollection<object>();

            var allSources = GetMenuItemForAllItems();

            allSources.Command = dataVM.SetDefaultTypeForTableCommand;

            allSources.CommandParameter = new SelectedSourceForTable(null, tableId);

            menuItems.Add(allSources);

            // Наполняем контекстное меню перечнем пунктов активации для каждого источника
            if (!dataVM.SourceMeasurements.IsNullOrEmpty())
            {
                var separator = new Separator();
                menuItems.Add(separator);

                foreach (var source in dataVM.SourceMeasurements)
                {
                    var menuItem = new MenuItem();

                    menuItem.Header = source.SourceName;

                    menuItem.Command = dataVM.SetDefaultTypeForTableCommand;

                    menuItem.CommandParameter = new SelectedSourceForTable(source, tableId);

                    menuItem.FontSize = 12;

                    menuItems.Add(menuItem);
                }
            }

            if (fromHeader)
            {
                HeaderDefaultTypeFor.ItemsSource = menuItems;

                HeaderDefaultTypeFor.Visibility = visible
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
            else
            {
                DefaultTypeFor.ItemsSource = menuItems;

                DefaultTypeFor.Visibility = visible
                    ? Visibility.Visible
                    : Visibility.Collapsed;

                DefaultTypeForSeparator.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Заполнение меню из ItemSource
        /// </summary>
        /// <param name="tableId">Укащатель id таблицы</param>
        /// <param name="fromHeader">Параметр перечисления режимов</param>
        /// <param name="isActivate">Параметр включения/отключения</param>
        /// <param name="visible">Отображать или нет</param>
        private void RefreshCheckBoxSourceItemsInMenuItems(int tableId, bool fromHeader, bool isActivate, bool visible)
        {
            if (!(ContentGrid.DataContext is AddressingTablesConfigViewModel dataVM))
            {
                return;
            }

            if (isActivate)
            {
                if (fromHeader)
                {
                    HeaderActivateFor.ItemsSource = null;
                }
                else
                {
                    ActivateFor.ItemsSource = null;
                }
            }
            else
            {
                if (fromHeader)
                {
                    HeaderDeactivateFor.ItemsSource = null;
                }
                else
                {
                    DeactivateFor.ItemsSource = null;
                }
            }

            // Наполняем контекстное меню перечнем пунктов активации для каждого источника
            var menuItems = new ObservableCollection<object>();

            var allSources = GetMenuItemForAllItems();

            allSources.Command = isActivate ? dataVM.ActivateForTableCommand : dataVM.DeactivateForTableCommand;

            allSources.CommandParameter = new SelectedSourceForTable(null, tableId);

            menuItems.Add(allSources);

            // Наполняем контекстное меню перечнем пунктов активации для каждого источника
            if (!dataVM.SourceMeasurements.IsNullOrEmpty())
            {
                var separator = new Separator();
                menuItems.Add(separator);

                foreach (var source in dataVM.SourceMeasurements)
                {
                    var menuItem = new MenuItem();

                    menuItem.Header = source.SourceName;

                    menuItem.Command = isActivate ? dataVM.ActivateForTableCommand : dataVM.DeactivateForTableCommand;

                    menuItem.CommandParameter = new SelectedSourceForTable(source, tableId);

                    menuItem.FontSize = 12;

                    menuItems.Add(menuItem);
                }
            }

            if (isActivate)
            {
                if (fromHeader)
                {
                    HeaderActivateFor.ItemsSource = menuItems;

                    HeaderActivateFor.Visibility = visible
                        ? Visibility.Visible
                        : Visibility.Collapsed;
                }
                else
                {
                    ActivateFor.ItemsSource = menuItems;

                    ActivateFor.Visibility = visible
                        ? Visibility.Visible
                        : Visibility.Collapsed;

                    ActivitySeparator.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            else
            {
                if (fromHeader)
                {
                    HeaderDeactivateFor.ItemsSource = menuItems;

                    HeaderDeactivateFor.Visibility = visible
                        ? Visibility.Visible
                        : Visibility.Collapsed;
                }
                else
                {
                    DeactivateFor.ItemsSource = menuItems;

                    DeactivateFor.Visibility = visible
                        ? Visibility.Visible
                        : Visibility.Collapsed;

                    ActivitySeparator.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Получение колонки, над которой было открыто контекстное меню
        /// </summary>
        /// <param name="fromHeader">Параметр перечисления режимов</param>
        /// <returns>Колонка таблицы или null</returns>
        private GridColumn GetLastColumnFromContextMenu(bool fromHeader = true)
        {
            var visualContainer = GridHelper.GetVisualContainer(AddressingConfigTable);

            // Uses the point saved when the header menu or the cell menu opened, because the mouse
            // may have moved before the item is clicked.
            var index = visualContainer.PointToCellRowColumnIndex(fromHeader ? _lastHeaderContextMenuPoint : _lastContextMenuPoint, false);

            if (index.IsEmpty)
            {
                return null;
            }

            // Grouping adds indent columns ahead of the data columns, so their count is subtracted
            // to get an index into Columns.
            var groupCountEditIndex = AddressingConfigTable.AllowGrouping && AddressingConfigTable.GroupColumnDescriptions != null ? AddressingConfigTable.GroupColumnDescriptions.Count : 0;

            var colIndex = index.ColumnIndex - groupCountEditIndex;

            // Index 0 and anything past the end return null, so the first column never leads to a
            // table action.
            if (colIndex <= 0 || colIndex >= AddressingConfigTable.Columns.Count)
            {
                return null;
            }

            return AddressingConfigTable.Columns[colIndex];
        }

        /// <summary>
        /// Заполнение ItemSource menuItem
        /// </summary>
        /// <returns>Пункт меню для всех источников</returns>
        private MenuItem GetMenuItemForAllItems()
        {
            return new MenuItem
            {
                Header = AllItemsMenuItemName,
                FontWeight = FontWeights.Medium,
                FontSize = 13,
            };
        }

        /// <summary>
        /// Обработчик для нажатия шестированного правой кнопкой мыши столбца таблицы.
        /// </summary>
        /// <param name="sender">Объект-отправитель</param>
        /// <param name="e">Аргументы события</param>
        private void AddressingConfigTable_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var visualContainer = GridHelper.GetVisualContainer(AddressingConfigTable);

            var pointToVisualContainer = Mouse.GetPosition(visualContainer);

            _lastContextMenuPoint = pointToVisualContainer;

            var index = visualContainer.PointToCellRowColumnIndex(pointToVisualContainer, false);

            if (!index.IsEmpty)
            {
                // Rows 0 and 1 are the stacked header and the column header. Their right-click
                // goes to the header menu, so the cell menu is suppressed and the selection
                // cleared.
                if (index.RowIndex == HeaderRowNumber0 || index.RowIndex == HeaderRowNumber1)
                {
                    AddressingConfigTable.ClearSelections(false);

                    e.Handled = true;

                    return;
                }
            }

            var itemsCellInfo = AddressingConfigTable?.GetSelectedCells();

            // Without a selection the cell menu is not shown.
            if (itemsCellInfo.IsNullOrEmpty())
            {
                e.Handled = true;

                return;
            }

            var groupCountEditIndex = AddressingConfigTable.AllowGrouping && AddressingConfigTable.GroupColumnDescriptions != null ? AddressingConfigTable.GroupColumnDescriptions.Count : 0;

            var colIndex = index.ColumnIndex - groupCountEditIndex;

            var tableID = 0;
            var isActive = false;
            var isAddress = false;
            var isType = false;

            if (colIndex >= 0 && colIndex < AddressingConfigTable.Columns.Count)
            {
                var column = AddressingConfigTable.Columns[colIndex];

                var matchActive = Regex.Match(column.MappingName, RegexpActivityTableTemplate);

                var matchAddress = Regex.Match(column.MappingName, RegexpAddressTableTemplate);

                var matchType = Regex.Match(column.MappingName, RegexpTypeASDUTableTemplate);

                // tableID is an out argument of each TryParse, so it holds the id from the pattern
                // that matched. It stays 0 when the column is not dynamic, and then every table
                // item is hidden.
                isActive = matchActive.Success && int.TryParse(matchActive.Groups[1].Value, out tableID) && tableID >= 100 && tableID <= MaxCountTables;

                isAddress = matchAddress.Success && int.TryParse(matchAddress.Groups[1].Value, out tableID) && tableID >= 100 && tableID <= MaxCountTables;

                isType = matchType.Success && int.TryParse(matchType.Groups[1].Value, out tableID) && tableID >= 100 && tableID <= MaxCountTables;
            }

            // The same tableID goes into both activate and deactivate lists. Both are shown only
            // for an activity column.
            RefreshCheckBoxSourceItemsInMenuItems(tableID, false, true, isActive);
            RefreshCheckBoxSourceItemsInMenuItems(tableID, false, false, isActive);
            RefreshDefaultValueSourceItemsInMenuItems(tableID, false, isAddress);
            RefreshDefaultTypeSourceItemsInMenuItems(tableID, false, isType);
            RefreshDefaultValueMenuItem(tableID, isAddress);

            // Copy and Paste are offered only on activity columns, although Ctrl+C and Ctrl+V also
            // work on address columns.
            CopyPasteSeparator.Visibility = isActive ? Visibility.Visible : Visibility.Collapsed;
            CopyMenuItem.Visibility = isActive ? Visibility.Visible : Visibility.Collapsed;
            PasteMenuItem.Visibility = isActive ? Visibility.Visible : Visibility.Collapsed;

            var addressItems = itemsCellInfo.Where(c => Regex.IsMatch(c.Column.MappingName, string.Format(RegexpAddressTableIdTemplate, tableID)));

            var countAddress = addressItems.IsNullOrEmpty() ? 0 : addressItems.Count();

            // Shown only on an address column with at least two selected cells of that table,
            // matching the check in the click handler.
            NumberConsecutivelyForSelectedMenuItem.Visibility = isAddress && countAddress > 1 ? Visibility.Visible : Visibility.Collapsed;

            var viewModelItem = GetViewModelItemFrom(index, itemsCellInfo);

            // The first item copies the OID of the clicked row, and is hidden when no row can be
            // found.
            AddressingMenuItem.Header = viewModelItem == null ? string.Empty : string.Format(CopyOIDTemplate, viewModelItem.UniqueOID, viewModelItem.Name);

            AddressingMenuItem.Visibility = viewModelItem == null ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Обработчик для нажатия шестированного правой кнопкой мыши столбца таблицы.
        /// </summary>
        /// <param name="sender">Объект-отправитель</param>
        /// <param name="e">Аргументы события</param>
        private void AddressingConfigTable_GridContextMenuOpening(object sender, GridContextMenuEventArgs e)
        {
            var visualContainer = GridHelper.GetVisualContainer(AddressingConfigTable);

            var pointToVisualContainer = Mouse.GetPosition(visualContainer);

            _lastHeaderContextMenuPoint = pointToVisualContainer;

            var index = visualContainer.PointToCellRowColumnIndex(pointToVisualContainer, false);

            // Handled is set here but the method carries on, so the menu lists below are still
            // refreshed.
            if (index.IsEmpty || index.ColumnIndex >= AddressingConfigTable.Columns.Count)
            {
                e.Handled = true;
            }

            var groupCountEditIndex = AddressingConfigTable.AllowGrouping && AddressingConfigTable.GroupColumnDescriptions != null ? AddressingConfigTable.GroupColumnDescriptions.Count : 0;

            var colIndex = index.ColumnIndex - groupCountEditIndex;

            var tableID = 0;
            var isActive = false;
            var isAddress = false;
            var isType = false;

            if (colIndex >= 0 && colIndex < AddressingConfigTable.Columns.Count)
            {
                var column = AddressingConfigTable.Columns[colIndex];

                var matchActive = Regex.Match(column.MappingName, RegexpActivityTableTemplate);

                var matchAddress = Regex.Match(column.MappingName, RegexpAddressTableTemplate);

                var matchType = Regex.Match(column.MappingName, RegexpTypeASDUTableTemplate);

                isActive = matchActive.Success && int.TryParse(matchActive.Groups[1].Value, out tableID) && tableID >= 100 && tableID <= MaxCountTables;

                isAddress = matchAddress.Success && int.TryParse(matchAddress.Groups[1].Value, out tableID) && tableID >= 100 && tableID <= MaxCountTables;

                isType = matchType.Success && int.TryParse(matchType.Groups[1].Value, out tableID) && tableID >= 100 && tableID <= MaxCountTables;
            }

            RefreshCheckBoxSourceItemsInMenuItems(tableID, true, true, isActive);
            RefreshCheckBoxSourceItemsInMenuItems(tableID, true, false, isActive);
            RefreshDefaultValueSourceItemsInMenuItems(tableID, true, isAddress);
            RefreshDefaultTypeSourceItemsInMenuItems(tableID, true, isType);

            // These are the cell menu items. The header menu's own items get their visibility from
            // the refresh calls above.
            ActivateFor.Visibility = isActive ? Visibility.Visible : Visibility.Collapsed;
            DeactivateFor.Visibility = isActive ? Visibility.Visible : Visibility.Collapsed;

            // Sequential numbering from the header is offered only on address columns.
            NumberConsecutivelyMenuItem.Visibility = isAddress ? Visibility.Visible : Visibility.Collapsed;

            // The header menu is suppressed on columns that do not belong to a dynamic table in
            // range.
            if (!isActive && !isAddress && !isType)
            {
                e.Handled = true;
            }
        }
    }
}
