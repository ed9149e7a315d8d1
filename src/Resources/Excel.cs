/*
 * Reads and writes NPOI spreadsheet cells as plain .NET values. getIndex finds a column by its
 * header text, and that index is then passed to getCellString, getCellNumber or getCellDatetime.
 * Each of those scans the row for the column and coerces the cell, falling back to "", 0 or
 * DateTime.MinValue. setCellValue and copyCell work the other way, writing a value or another
 * cell's content into a target cell.
 */
using Npgsql;
using NPOI.SS.Formula.Functions;
using NPOI.SS.UserModel;
using System;
using System.Windows.Controls;
using System.Windows;

namespace medicine.Resources
{
    public class Excel
    {
        /// <summary>
        /// Returns the column of the first cell whose text equals the trimmed name, or -1. Only
        /// string and numeric cells yield text, and the cell text itself is not trimmed, so a
        /// header " Code" misses "Code".
        /// </summary>
        public static int getIndex(IRow row, string name)
        {
            foreach (var cell in row.Cells)
            {
                string data = "";
                switch (cell.CellType)
                {
                    case CellType.Unknown: data = ""; break;
                    // A numeric header is compared as the double's default text, so 2024.0 becomes
                    // "2024".
                    case CellType.Numeric: double val = cell.NumericCellValue; data = val + ""; break;
                    case CellType.String: data = cell.StringCellValue; break;
                    case CellType.Formula: data = ""; break;
                    case CellType.Blank: data = ""; break;
                    case CellType.Boolean: data = ""; break;
                    case CellType.Error: data = ""; break;
                    default: data = ""; break;
                }
                if (data == name.Trim())
                {
                    return cell.ColumnIndex;
                }
            }
            return -1;
        }
        /// <summary>
        /// A null value leaves the cell untouched. Decimals go through double and can lose
        /// precision. Guid and other TypeCode.Object values are written as their ToString text.
        /// Types such as Int16 or Single reach the default and are written as text naming their
        /// TypeCode.
        /// </summary>
        public static void setCellValue(ICell cell, object val)
        {
            if (val == null) return;
            var type = Type.GetTypeCode(val.GetType());

            switch (type)
            {
                case TypeCode.Decimal: cell.SetCellValue((double)(decimal)val); break;
                case TypeCode.Double: cell.SetCellValue((double)val); break;
                case TypeCode.Int32: cell.SetCellValue((int)val); break;
                case TypeCode.String: cell.SetCellValue((string)val); break;
                case TypeCode.Int64: cell.SetCellValue((long)val); break;
                case TypeCode.DateTime: cell.SetCellValue((DateTime)val); break;
                case TypeCode.Boolean: cell.SetCellValue((bool)val); break;
                case TypeCode.Object: cell.SetCellValue(val.ToString()); break;
                default: cell.SetCellValue("Unknow - " + type); break;
            }
        }
        /// <summary>
        /// Numbers, strings and formulas carry over. An Unknown source writes the word "Unknown".
        /// Blank, boolean and error sources leave the target unchanged.
        /// </summary>
        public static void copyCell(ICell cell, ICell val)
        {
            switch (val.CellType)
            {
                case CellType.Unknown: cell.SetCellValue("Unknown"); break;
                case CellType.Numeric: cell.SetCellValue(val.NumericCellValue); break;
                case CellType.String: cell.SetCellValue(val.StringCellValue); break;
                case CellType.Formula: cell.SetCellFormula(val.CellFormula); break;
                case CellType.Blank: break;
                case CellType.Boolean: break;
                case CellType.Error: break;
            }
        }
        public static string getCellString(ICell cell)
        {
            return getCellString(cell.Row, cell.ColumnIndex);
        }
        /// <summary>
        /// row.Cells holds only cells that exist, so a column with no cell object falls through to
        /// "". String values are trimmed, and formulas, booleans and errors give "".
        /// </summary>
        public static string getCellString(IRow row, int index)
        {
            foreach (var cell in row.Cells)
            {
                if (cell.ColumnIndex == index)
                {
                    switch (cell.CellType)
                    {
                        case CellType.Unknown: return "";
                        case CellType.Numeric: double val = cell.NumericCellValue; return val + "";
                        case CellType.String: return cell.StringCellValue.Trim();
                        case CellType.Formula: return "";
                        case CellType.Blank: return "";
                        case CellType.Boolean: return "";
                        case CellType.Error: return "";
                        default: return "";
                    }
                }
            }
            return "";
        }
        /// <summary>
        /// Text is parsed with double.TryParse under the current culture, and unparsable text gives
        /// 0. Booleans become 1 or 0.
        /// </summary>
        public static double getCellNumber(IRow row, int index)
        {
            foreach (var cell in row.Cells)
            {
                if (cell.ColumnIndex == index)
                {
                    switch (cell.CellType)
                    {
                        case CellType.Unknown: return 0;
                        case CellType.Numeric: return cell.NumericCellValue;
                        case CellType.String: if (double.TryParse(cell.StringCellValue, out var val)) return val; else return 0;
                        // Uses the cached formula result without recalculating: a numeric result
                        // as is, a true boolean as 1, anything else as 0.
                        case CellType.Formula: return cell.CachedFormulaResultType == CellType.Numeric ? cell.NumericCellValue : (cell.CachedFormulaResultType == CellType.Boolean && cell.BooleanCellValue ? 1 : 0);
                        case CellType.Blank: return 0;
                        case CellType.Boolean: return cell.BooleanCellValue ? 1 : 0;
                        case CellType.Error: return 0;
                        default: return 0;
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// DateTime.MinValue marks both a missing cell and an unreadable date, so callers must test
        /// against it.
        /// </summary>
        public static DateTime getCellDatetime(IRow row, int index)
        {
            foreach (var cell in row.Cells)
            {
                if (cell.ColumnIndex == index)
                {
                    switch (cell.CellType)
                    {
                        case CellType.Unknown: return DateTime.MinValue;
                        // A number counts as a date only under a date format; 45000 in General
                        // format returns MinValue.
                        case CellType.Numeric: if (DateUtil.IsCellDateFormatted(cell)) return cell.DateCellValue ?? DateTime.MinValue; else return DateTime.MinValue;
                        // The parsed value is used only when Date.tryConvertDatetime reports
                        // success.
                        case CellType.String: if (medicine.Resources.Date.tryConvertDatetime(cell.StringCellValue, out var dt)) return dt; else return DateTime.MinValue;
                        case CellType.Formula: return DateTime.MinValue;
                        case CellType.Blank: return DateTime.MinValue;
                        case CellType.Boolean: return DateTime.MinValue;
                        case CellType.Error: return DateTime.MinValue;
                        default: return DateTime.MinValue;
                    }
                }
            }
            return DateTime.MinValue;
        }
    }
}
