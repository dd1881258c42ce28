/*
 * Extension helpers for report building: enum display text from DescriptionAttribute, a reflection
 * lookup of types derived from a given base, searches of the object tree below an IObjectBase, and
 * Telerik spreadsheet formatting for borders, column widths and sheet names. The tree searches run
 * lazily through yield and recurse into children, stopping at each match. The worksheet helpers
 * work on the sheet's used cell range, so they are meant to run after the data is written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using Grid;
using ReportLibrary.ViewModel;
using Telerik.Windows.Documents.Spreadsheet.Model;
using System.ComponentModel;

namespace ReportLibrary
{
    static class ReportsExt
    {
        /// <summary>
        /// Получение описания элемента массива из аттрибута DescriptionAttribute, если аттрибута нет возвращается значение .ToString для элемента
        /// </summary>
        /// <param name="enumObj"></param>
        /// <returns></returns>
        public static string Description(this Enum enumObj)
        {
            // The field is looked up by the value's name, so a value with no single named member,
            // such as an undefined number whose ToString is digits, finds no field and yields an
            // empty string.
            FieldInfo fi = enumObj.GetType().GetField(enumObj.ToString());
            if (fi == null) 
                return string.Empty;
            var attributes = fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            // Without the attribute, the member's name is returned.
            if (attributes.Length == 0)
                return enumObj.ToString();
            else
            {
                var attribute = attributes[0] as DescriptionAttribute;
                if (attribute != null)
                    return attribute.Description;
            }
            return string.Empty;
        }

        /// <summary>
        /// Finds only direct subclasses, compared by full name, among the types in the executing
        /// assembly; results are produced lazily as the sequence is enumerated.
        /// </summary>
        public static IEnumerable<Type> GetChildTypes(this Type baseType)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            if (assembly != null)
            {
                var types = assembly.GetTypes();
                foreach (var type in types)
                {
                    var typeBase = type.BaseType;
                    if (type != null && typeBase != null && typeBase.FullName == baseType.FullName)
                        yield return type;
                }
            }
        }

        /// <summary>
        /// Builds the whole list eagerly, concatenating each substation's connection points in
        /// order.
        /// </summary>
        public static IEnumerable<IObjectBase> GetAllConnectionPoints(this IEnumerable<ReportTransformerSubstation> substations)
        {
            var result = new List<IObjectBase>();
            foreach (var substation in substations)
            {
                result.AddRange(substation.GetAllConnectionPointObjects());
            }
            return result;
        }

        /// <summary>
        /// Objects of the type in the tree under the object, at any depth; below an object found
        /// the search does not go on.
        /// </summary>
        public static IEnumerable<IObjectBase> GetChildFromTree(this IObjectBase baseObject, ObjectConsts type)
        {
            return baseObject.GetChildFromTree(new List<ObjectConsts> { type });
        }

        /// <summary>
        /// Depth-first over Children(): a child matching any listed type is returned and not
        /// searched further, otherwise its own subtree is searched.
        /// </summary>
        public static IEnumerable<IObjectBase> GetChildFromTree(this IObjectBase baseObject, List<ObjectConsts> types)
        {
            foreach (var child in baseObject.Children())
            {
                if (types.Any(type => child.IsType(type)))
                {
                    yield return child;
                    continue;
                }
                foreach (var found in child.GetChildFromTree(types))
                    yield return found;
            }
        }

        /// <summary>
        /// Meter agents in the tree under the object, at any depth.
        /// </summary>
        public static IEnumerable<IObjectBase> GetChildAgentFromTree(this IObjectBase baseObject)
        {
            // Same walk as GetChildFromTree but matching meter agents; an agent's own children are
            // not searched.
            foreach (var child in baseObject.Children())
            {
                if (child.IsMeterAgent())
                {
                    yield return child;
                    continue;
                }
                foreach (var found in child.GetChildAgentFromTree())
                    yield return found;
            }
        }

        public static void SetBorders(this Worksheet sheet)
        {
            var themableColorGray = new ThemableColor(Colors.DimGray);
            var themableColorBlack = new ThemableColor(Colors.Black);

            // Arguments follow Telerik's order (left, top, right, bottom, inside horizontal,
            // inside vertical, two diagonals), giving a medium black outline around the used
            // range, thin gray inner lines and no diagonals.
            CellBorders cellBorders = new CellBorders(
                new CellBorder(CellBorderStyle.Medium, themableColorBlack),
                new CellBorder(CellBorderStyle.Medium, themableColorBlack),
                new CellBorder(CellBorderStyle.Medium, themableColorBlack),
                new CellBorder(CellBorderStyle.Medium, themableColorBlack),
                new CellBorder(CellBorderStyle.Thin, themableColorGray),
                new CellBorder(CellBorderStyle.Thin, themableColorGray),
                new CellBorder(CellBorderStyle.None, themableColorBlack),
                new CellBorder(CellBorderStyle.None, themableColorBlack)
                );
            sheet.Cells[sheet.UsedCellRange.FromIndex, sheet.UsedCellRange.ToIndex].SetBorders(cellBorders);
        }

        public static void SetBottomBorders(this Worksheet sheet, int rowNumber)
        {
            var themableColorGray = new ThemableColor(Colors.DimGray);
            var themableColorBlack = new ThemableColor(Colors.Black);

            // Same layout as SetBorders except the top edge is thin gray, applied to one row
            // across the used columns, so the row closes the outline with a medium bottom edge.
            CellBorders cellBorders = new CellBorders(
                new CellBorder(CellBorderStyle.Medium, themableColorBlack),
                new CellBorder(CellBorderStyle.Thin, themableColorGray),
                new CellBorder(CellBorderStyle.Medium, themableColorBlack),
                new CellBorder(CellBorderStyle.Medium, themableColorBlack),
                new CellBorder(CellBorderStyle.Thin, themableColorGray),
                new CellBorder(CellBorderStyle.Thin, themableColorGray),
                new CellBorder(CellBorderStyle.None, themableColorBlack),
                new CellBorder(CellBorderStyle.None, themableColorBlack)
                );
            sheet.Cells[rowNumber, sheet.UsedCellRange.FromIndex.ColumnIndex, rowNumber,
                        sheet.UsedCellRange.ToIndex.ColumnIndex].SetBorders(cellBorders);
        }

        /// <summary>
        /// Keeps the selection's current borders and only changes the top to medium black, then
        /// applies them to the first selected range's first row from column 0 to the last used
        /// column.
        /// </summary>
        public static void SetRowTopBorders(this RowSelection selection)
        {
            var themableColorBlack = new ThemableColor(Colors.Black);
            CellBorders cellBorders = selection.Worksheet.Cells[selection.CellRanges].GetBorders();
            cellBorders.Top = new CellBorder(CellBorderStyle.Medium, themableColorBlack);
            int rowIndex = (selection.CellRanges.First()).FromIndex.RowIndex;
            selection.Worksheet.Cells[rowIndex, 0, rowIndex,
                        selection.Worksheet.UsedCellRange.ToIndex.ColumnIndex].SetBorders(cellBorders);
        }

        public static void AutoFit(this Worksheet sheet)
        {
            // Fits columns from index 0 onward, as many as the used range spans.
            for (int i = 0; i < sheet.UsedCellRange.ColumnCount; i++)
            {
                sheet.Columns[i].AutoFitWidth();
            }
        }

        public static void SetName(this Worksheet sheet, ReportHandler handler)
        {
            string sheetName = handler.ReportType.Description();
            // Names longer than 30 characters are cut to their first 31, the sheet name limit in
            // Excel; e.g. a 40-character description keeps 31.
            sheet.Name = sheetName.Length < 31 ? sheetName : sheetName.Substring(0, 31);
        }
    }
}
