// Stand-in for Microsoft Excel and its interop assembly, which this machine does not have.
// It holds only the members that ExcelInterop calls. Open reads an .xlsx through
// DocumentFormat.OpenXml, the sheets, rows and cells then live in memory, and Save writes the
// workbook back. Formulas are kept and saved, not calculated. PrintOut writes the active
// sheet's values to a text file beside the workbook, in place of a printer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using X = DocumentFormat.OpenXml.Spreadsheet;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlSaveAction { xlDoNotSaveChanges }
    public enum XlHAlign { xlHAlignLeft, xlHAlignCenter, xlHAlignRight }
    public enum XlColorIndex { xlColorIndexAutomatic }
    public enum XlBordersIndex { xlEdgeLeft, xlEdgeTop, xlEdgeRight, xlEdgeBottom }
    public enum XlLineStyle { xlContinuous, xlLineStyleNone }
    public enum XlInsertShiftDirection { xlShiftDown }

    public class Application
    {
        /// <summary>
        /// Visible, ScreenUpdating and DisplayAlerts only store the value here: nothing is shown
        /// and no prompt is affected, unlike Excel.
        /// </summary>
        public bool Visible { get; set; }
        public bool ScreenUpdating { get; set; } = true;
        public bool DisplayAlerts { get; set; } = true;
        public Workbooks Workbooks { get; }
        // The rows that Range.Copy() put on the clipboard, for Range.Insert.
        internal _Worksheet m_clip;
        // As with Excel, an application that has quit opens no more workbooks.
        internal bool m_bChiusa;

        public Application()
        {
            Workbooks = new Workbooks(this);
        }

        public void Quit()
        {
            Workbooks.m_pBooks.Clear();
            m_bChiusa = true;
        }
    }

    public class Workbooks
    {
        private readonly Application m_app;
        internal readonly List<_Workbook> m_pBooks = new List<_Workbook>();

        internal Workbooks(Application app)
        {
            m_app = app;
        }

        public _Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password,
                              object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter,
                              object Editable, object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            if (m_app.m_bChiusa)
                throw new InvalidOperationException("l'applicazione è chiusa");
            // Every argument but Filename is ignored, so ReadOnly or Password change nothing here,
            // while Excel honours them.
            _Workbook wb = new _Workbook(m_app, Path.GetFullPath(Filename));
            m_pBooks.Add(wb);
            return wb;
        }
    }

    public class _Workbook
    {
        internal readonly Application m_app;
        internal readonly string m_sPath;
        internal readonly List<_Worksheet> m_pSheets = new List<_Worksheet>();
        internal _Worksheet m_active;

        internal _Workbook(Application app, string sPath)
        {
            m_app = app;
            m_sPath = sPath;
            Xlsx.Read(this);
            m_active = m_pSheets[0];
        }

        public Sheets Sheets { get { return new Sheets(this); } }
        public dynamic ActiveSheet { get { return m_active; } }

        public void Save()
        {
            Xlsx.Write(this);
        }

        // Unsaved changes are dropped, whatever SaveChanges says: Save writes the file.
        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            m_app.Workbooks.m_pBooks.Remove(this);
        }

        // Each used row of the active sheet becomes a line of tab-separated values.
        public void PrintOut()
        {
            Range u = m_active.UsedRange;
            List<string> pRighe = new List<string>();
            for (int r = u.m_r1; r <= u.m_r2; r++)
                pRighe.Add(string.Join("\t", Enumerable.Range(u.m_c1, u.m_c2 - u.m_c1 + 1).Select(c => Convert.ToString(m_active.Value(r, c), CultureInfo.InvariantCulture))));
            File.WriteAllLines(Path.ChangeExtension(m_sPath, "." + m_active.m_sName + ".txt"), pRighe);
        }
    }

    public class Sheets
    {
        private readonly _Workbook m_wb;

        internal Sheets(_Workbook wb)
        {
            m_wb = wb;
        }

        public int Count { get { return m_wb.m_pSheets.Count; } }

        // A 1-based position or a name, as in Excel.
        public dynamic this[object Index]
        {
            get
            {
                if (Index is string)
                    return m_wb.m_pSheets.First(s => string.Equals(s.m_sName, (string)Index, StringComparison.OrdinalIgnoreCase));
                return m_wb.m_pSheets[Convert.ToInt32(Index) - 1];
            }
        }
    }

    internal class CellStyle
    {
        public string NumberFormat;
        public uint? FontColor;
        public bool Bold;
        public bool Italic;
        public uint? Fill;
        public XlHAlign? HAlign;
        public int Indent;
        public bool Wrap;
        // Left, top, right, bottom; a theme of -1 is the automatic colour.
        public bool[] Border = new bool[4];
        public int[] BorderTheme = { -1, -1, -1, -1 };
        public double[] BorderTint = new double[4];

        public CellStyle Clone()
        {
            CellStyle s = (CellStyle)MemberwiseClone();
            s.Border = (bool[])Border.Clone();
            s.BorderTheme = (int[])BorderTheme.Clone();
            s.BorderTint = (double[])BorderTint.Clone();
            return s;
        }

        public string Key()
        {
            return string.Join("|", NumberFormat, FontColor, Bold, Italic, Fill, HAlign, Indent, Wrap,
                               string.Join(",", Border), string.Join(",", BorderTheme), string.Join(",", BorderTint));
        }
    }

    internal class CellData
    {
        public object Value;
        public string Formula;
        public CellStyle Style = new CellStyle();

        public CellData Clone()
        {
            CellData c = (CellData)MemberwiseClone();
            c.Style = Style.Clone();
            return c;
        }
    }

    internal class RowInfo
    {
        public double? Height;
        public int Outline;
    }

    internal class ColInfo
    {
        public double? Width;
        public bool Hidden;
    }

    public class _Worksheet
    {
        internal const int MaxRow = 1048576, MaxCol = 16384;
        internal const double DefaultHeight = 15, DefaultWidth = 8.43;

        internal readonly _Workbook m_wb;
        internal string m_sName;
        internal Dictionary<(int, int), CellData> m_cells = new Dictionary<(int, int), CellData>();
        internal Dictionary<int, RowInfo> m_rows = new Dictionary<int, RowInfo>();
        internal Dictionary<int, ColInfo> m_cols = new Dictionary<int, ColInfo>();
        internal List<int[]> m_merges = new List<int[]>();
        // Rows that a horizontal page break stands above.
        internal List<int> m_breaks = new List<int>();
        internal string m_sSelection = "A1";

        internal _Worksheet(_Workbook wb, string sName)
        {
            m_wb = wb;
            m_sName = sName;
        }

        public string Name
        {
            get { return m_sName; }
            // Any name is accepted here, including a duplicate or an over-long one, both of which
            // Excel rejects.
            set { m_sName = value; }
        }

        public Range Range { get { return new Range(this, 1, 1, MaxRow, MaxCol); } }
        public HPageBreaks HPageBreaks { get { return new HPageBreaks(this); } }

        // The smallest range that holds every cell with a value, a formula or a format.
        public Range UsedRange
        {
            get
            {
                if (m_cells.Count == 0)
                    return new Range(this, 1, 1, 1, 1);
                return new Range(this, m_cells.Keys.Min(k => k.Item1), m_cells.Keys.Min(k => k.Item2),
                                 m_cells.Keys.Max(k => k.Item1), m_cells.Keys.Max(k => k.Item2));
            }
        }

        public void Activate()
        {
            m_wb.m_active = this;
        }

        // The copy, named like Excel's "Name (2)", goes before Before or after After.
        public void Copy(object Before, object After)
        {
            _Worksheet s = Clone(m_sName);
            int n = 2;
            while (m_wb.m_pSheets.Any(x => string.Equals(x.m_sName, m_sName + " (" + n + ")", StringComparison.OrdinalIgnoreCase)))
                n++;
            s.m_sName = m_sName + " (" + n + ")";
            _Worksheet b = Before as _Worksheet;
            _Worksheet a = After as _Worksheet;
            // With neither Before nor After the copy is appended to this workbook, whereas Excel
            // puts it in a new workbook.
            int i = b != null ? m_wb.m_pSheets.IndexOf(b) : a != null ? m_wb.m_pSheets.IndexOf(a) + 1 : m_wb.m_pSheets.Count;
            m_wb.m_pSheets.Insert(i, s);
        }

        // As in Excel, a workbook keeps at least one sheet.
        public void Delete()
        {
            if (m_wb.m_pSheets.Count == 1)
                throw new InvalidOperationException("un foglio di lavoro deve restare");
            m_wb.m_pSheets.Remove(this);
            if (m_wb.m_active == this)
                m_wb.m_active = m_wb.m_pSheets[0];
        }

        internal _Worksheet Clone(string sName)
        {
            _Worksheet s = new _Worksheet(m_wb, sName);
            s.m_cells = m_cells.ToDictionary(kv => kv.Key, kv => kv.Value.Clone());
            s.m_rows = m_rows.ToDictionary(kv => kv.Key, kv => new RowInfo { Height = kv.Value.Height, Outline = kv.Value.Outline });
            s.m_cols = m_cols.ToDictionary(kv => kv.Key, kv => new ColInfo { Width = kv.Value.Width, Hidden = kv.Value.Hidden });
            s.m_merges = m_merges.Select(m => (int[])m.Clone()).ToList();
            s.m_breaks = m_breaks.ToList();
            return s;
        }

        internal object Value(int r, int c)
        {
            CellData d;
            return m_cells.TryGetValue((r, c), out d) ? d.Value : null;
        }

        internal CellData Cell(int r, int c)
        {
            CellData d;
            if (!m_cells.TryGetValue((r, c), out d))
                m_cells[(r, c)] = d = new CellData();
            return d;
        }

        internal RowInfo Row(int r)
        {
            RowInfo i;
            if (!m_rows.TryGetValue(r, out i))
                m_rows[r] = i = new RowInfo();
            return i;
        }

        internal ColInfo Col(int c)
        {
            ColInfo i;
            if (!m_cols.TryGetValue(c, out i))
                m_cols[c] = i = new ColInfo();
            return i;
        }

        /// <summary>
        /// n rows are inserted at row iFrom when n is above 0, or rows iFrom to iFrom - n - 1
        /// are deleted when it is below: the cells, rows, merges and page breaks below move.
        /// </summary>
        internal void ShiftRows(int iFrom, int n)
        {
            Func<int, bool> keep = r => n > 0 || r < iFrom || r >= iFrom - n;
            Func<int, int> move = r => r >= iFrom ? r + n : r;
            m_cells = m_cells.Where(kv => keep(kv.Key.Item1)).ToDictionary(kv => (move(kv.Key.Item1), kv.Key.Item2), kv => kv.Value);
            m_rows = m_rows.Where(kv => keep(kv.Key)).ToDictionary(kv => move(kv.Key), kv => kv.Value);
            m_merges = m_merges.Where(m => keep(m[0]) && keep(m[2])).Select(m => new[] { move(m[0]), m[1], move(m[2]), m[3] }).ToList();
            m_breaks = m_breaks.Where(keep).Select(move).ToList();
        }
    }

    public class HPageBreaks
    {
        private readonly _Worksheet m_ws;

        internal HPageBreaks(_Worksheet ws)
        {
            m_ws = ws;
        }

        public void Add(object Before)
        {
            m_ws.m_breaks.Add(((Range)Before).m_r1);
        }
    }

    public class Range
    {
        internal readonly _Worksheet m_ws;
        internal readonly int m_r1, m_c1, m_r2, m_c2;
        // What Count counts: 0 cells, 1 rows, 2 columns.
        private int m_iCount;

        internal Range(_Worksheet ws, int r1, int c1, int r2, int c2)
        {
            m_ws = ws;
            m_r1 = r1; m_c1 = c1; m_r2 = r2; m_c2 = c2;
        }

        private static readonly Regex s_rxRef = new Regex(@"^\$?([A-Za-z]*)\$?(\d*)$");

        // Relative to this range.
        public Range this[string Cell1]
        {
            get
            {
                int[] a = Area(Cell1);
                return new Range(m_ws, m_r1 + a[0] - 1, m_c1 + a[1] - 1, m_r1 + a[2] - 1, m_c1 + a[3] - 1);
            }
        }

        // "B3", "A2:C4", "3:7" (whole rows) or "C:D" (whole columns) as first row, first
        // column, last row, last column.
        internal static int[] Area(string Cell1)
        {
            string[] p = Cell1.Split(':');
            Match m1 = s_rxRef.Match(p[0].Trim());
            Match m2 = s_rxRef.Match(p[p.Length - 1].Trim());
            if (!m1.Success || !m2.Success || p.Length > 2)
                throw new ArgumentException("riferimento non valido: " + Cell1);
            return new[] { Riga(m1, 1), Colonna(m1, 1), Riga(m2, _Worksheet.MaxRow), Colonna(m2, _Worksheet.MaxCol) };
        }

        private static int Colonna(Match m, int iNone)
        {
            string s = m.Groups[1].Value.ToUpperInvariant();
            return s == "" ? iNone : s.Aggregate(0, (n, ch) => n * 26 + ch - 'A' + 1);
        }

        private static int Riga(Match m, int iNone)
        {
            return m.Groups[2].Value == "" ? iNone : int.Parse(m.Groups[2].Value);
        }

        private bool WholeRows { get { return m_c1 == 1 && m_c2 == _Worksheet.MaxCol; } }

        internal void Each(Action<CellData> a)
        {
            for (int r = m_r1; r <= m_r2; r++)
                for (int c = m_c1; c <= m_c2; c++)
                    a(m_ws.Cell(r, c));
        }

        public int Row { get { return m_r1; } }
        public int Column { get { return m_c1; } }
        public Range Rows { get { return new Range(m_ws, m_r1, m_c1, m_r2, m_c2) { m_iCount = 1 }; } }
        public Range Columns { get { return new Range(m_ws, m_r1, m_c1, m_r2, m_c2) { m_iCount = 2 }; } }
        public int Count
        {
            get { return m_iCount == 1 ? m_r2 - m_r1 + 1 : m_iCount == 2 ? m_c2 - m_c1 + 1 : (m_r2 - m_r1 + 1) * (m_c2 - m_c1 + 1); }
        }
        public Range EntireRow { get { return new Range(m_ws, m_r1, 1, m_r2, _Worksheet.MaxCol); } }
        public Range EntireColumn { get { return new Range(m_ws, 1, m_c1, _Worksheet.MaxRow, m_c2); } }

        // The top-left cell's value: a string, a double, a bool, or null when empty.
        public dynamic Value
        {
            // For a range of more than one cell Excel returns a two-dimensional array; this stub
            // gives only the top-left cell's value.
            get { return m_ws.Value(m_r1, m_c1); }
            set
            {
                object o = value;
                object v = o is string || o is bool || o == null ? o : Convert.ToDouble(o);
                Each(d => { d.Value = v; d.Formula = null; });
            }
        }

        public object Formula
        {
            // The formula is kept but not calculated and the value is cleared, so Value then reads
            // null, unlike Excel, which returns the computed result.
            set { Each(d => { d.Formula = ((string)value).TrimStart('='); d.Value = null; }); }
        }

        public object NumberFormat { set { Each(d => d.Style.NumberFormat = (string)value); } }
        public object HorizontalAlignment { set { Each(d => d.Style.HAlign = (XlHAlign)value); } }
        public object IndentLevel { set { Each(d => d.Style.Indent = Convert.ToInt32(value)); } }
        public object WrapText { set { Each(d => d.Style.Wrap = Convert.ToBoolean(value)); } }
        public Font Font { get { return new Font(this); } }
        public Interior Interior { get { return new Interior(this); } }
        public Borders Borders { get { return new Borders(this); } }

        public dynamic ColumnWidth
        {
            // Excel gives null when the columns' widths differ; this stub returns the first
            // column's width.
            get { return m_ws.Col(m_c1).Width ?? _Worksheet.DefaultWidth; }
            set { for (int c = m_c1; c <= m_c2; c++) m_ws.Col(c).Width = Convert.ToDouble((object)value); }
        }

        public object Hidden
        {
            // Hidden always acts on columns, even on a range of whole rows, whereas Excel hides
            // the rows of such a range.
            set { for (int c = m_c1; c <= m_c2; c++) m_ws.Col(c).Hidden = Convert.ToBoolean(value); }
        }

        public dynamic Height
        {
            get
            {
                double h = 0;
                for (int r = m_r1; r <= m_r2; r++)
                    h += m_ws.Row(r).Height ?? _Worksheet.DefaultHeight;
                return h;
            }
        }

        public object RowHeight
        {
            set { for (int r = m_r1; r <= m_r2; r++) m_ws.Row(r).Height = Convert.ToDouble(value); }
        }

        // The height of the most lines a cell of the row needs: wrapped text takes one line for
        // each column width of characters.
        public void AutoFit()
        {
            for (int r = m_r1; r <= m_r2; r++)
            {
                int iLines = 1;
                foreach (KeyValuePair<(int, int), CellData> kv in m_ws.m_cells.Where(kv => kv.Key.Item1 == r && kv.Value.Value != null))
                {
                    int iChars = Math.Max(1, (int)(m_ws.Col(kv.Key.Item2).Width ?? _Worksheet.DefaultWidth));
                    string[] pTesti = Convert.ToString(kv.Value.Value, CultureInfo.InvariantCulture).Split('\n');
                    iLines = Math.Max(iLines, kv.Value.Style.Wrap ? pTesti.Sum(t => Math.Max(1, (t.Length + iChars - 1) / iChars)) : pTesti.Length);
                }
                m_ws.Row(r).Height = iLines * _Worksheet.DefaultHeight;
            }
        }

        public void Merge()
        {
            m_ws.m_merges.Add(new[] { m_r1, m_c1, m_r2, m_c2 });
            for (int r = m_r1; r <= m_r2; r++)
                for (int c = m_c1; c <= m_c2; c++)
                    if (r != m_r1 || c != m_c1)
                        m_ws.Cell(r, c).Value = null;
        }

        public void ClearContents()
        {
            foreach (CellData d in m_ws.m_cells.Where(kv => kv.Key.Item1 >= m_r1 && kv.Key.Item1 <= m_r2 && kv.Key.Item2 >= m_c1 && kv.Key.Item2 <= m_c2).Select(kv => kv.Value))
            {
                d.Value = null;
                d.Formula = null;
            }
        }

        // Inserts whole rows here: the rows on the clipboard, if any, else as many empty rows as
        // this range has.
        public void Insert(object Shift = null)
        {
            _Worksheet clip = m_ws.m_wb.m_app.m_clip;
            int n = clip != null ? clip.m_rows.Count : m_r2 - m_r1 + 1;
            m_ws.ShiftRows(m_r1, n);
            if (clip == null)
                return;
            foreach (KeyValuePair<(int, int), CellData> kv in clip.m_cells)
                m_ws.m_cells[(m_r1 + kv.Key.Item1 - 1, kv.Key.Item2)] = kv.Value.Clone();
            foreach (KeyValuePair<int, RowInfo> kv in clip.m_rows)
                m_ws.m_rows[m_r1 + kv.Key - 1] = new RowInfo { Height = kv.Value.Height, Outline = kv.Value.Outline };
        }

        public void Delete(object Shift = null)
        {
            // The Shift argument is ignored and whole rows are always removed, while Excel moves
            // only the range's own cells for a range that is not whole rows.
            m_ws.ShiftRows(m_r1, -(m_r2 - m_r1 + 1));
        }

        // With no destination the whole rows of this range go to the clipboard, numbered from 1;
        // with one the cells are copied there, keeping their layout.
        public void Copy(object Destination = null)
        {
            Range dst = Destination as Range;
            if (dst == null)
            {
                _Worksheet clip = new _Worksheet(m_ws.m_wb, "");
                for (int r = m_r1; r <= m_r2; r++)
                {
                    clip.m_rows[r - m_r1 + 1] = new RowInfo { Height = m_ws.Row(r).Height, Outline = m_ws.Row(r).Outline };
                    foreach (KeyValuePair<(int, int), CellData> kv in m_ws.m_cells.Where(kv => kv.Key.Item1 == r))
                        clip.m_cells[(r - m_r1 + 1, kv.Key.Item2)] = kv.Value.Clone();
                }
                m_ws.m_wb.m_app.m_clip = clip;
                return;
            }
            List<KeyValuePair<(int, int), CellData>> pCelle = m_ws.m_cells.Where(kv => kv.Key.Item1 >= m_r1 && kv.Key.Item1 <= m_r2 && kv.Key.Item2 >= m_c1 && kv.Key.Item2 <= m_c2).ToList();
            foreach (KeyValuePair<(int, int), CellData> kv in pCelle)
                dst.m_ws.m_cells[(dst.m_r1 + kv.Key.Item1 - m_r1, dst.m_c1 + kv.Key.Item2 - m_c1)] = kv.Value.Clone();
        }

        public void Group()
        {
            for (int r = m_r1; r <= m_r2; r++)
                m_ws.Row(r).Outline++;
        }

        // As in Excel, only a cell of the active sheet can be selected.
        public void Select()
        {
            if (m_ws.m_wb.m_active != m_ws)
                throw new InvalidOperationException("il foglio non e' attivo");
            m_ws.m_sSelection = Xlsx.Ref(m_r1, m_c1);
        }
    }

    public class Font
    {
        private readonly Range m_r;

        internal Font(Range r)
        {
            m_r = r;
        }

        // Colours are 0x00BBGGRR, as Excel's.
        public object Color { set { m_r.Each(d => d.Style.FontColor = Convert.ToUInt32(value)); } }
        public object Bold { set { m_r.Each(d => d.Style.Bold = Convert.ToBoolean(value)); } }
        public object Italic { set { m_r.Each(d => d.Style.Italic = Convert.ToBoolean(value)); } }
    }

    public class Interior
    {
        private readonly Range m_r;

        internal Interior(Range r)
        {
            m_r = r;
        }

        public object Color { set { m_r.Each(d => d.Style.Fill = Convert.ToUInt32(value)); } }
        // The automatic colour index takes the fill away.
        public object ColorIndex { set { m_r.Each(d => d.Style.Fill = null); } }
    }

    public class Borders
    {
        private readonly Range m_r;

        internal Borders(Range r)
        {
            m_r = r;
        }

        public Border this[XlBordersIndex Index] { get { return new Border(m_r, (int)Index); } }
    }

    public class Border
    {
        private readonly Range m_r;
        private readonly int m_i;

        internal Border(Range r, int i)
        {
            m_r = r;
            m_i = i;
        }

        public object LineStyle { set { m_r.Each(d => d.Style.Border[m_i] = (XlLineStyle)value == XlLineStyle.xlContinuous); } }
        public object ThemeColor { set { m_r.Each(d => d.Style.BorderTheme[m_i] = Convert.ToInt32(value)); } }
        public object TintAndShade { set { m_r.Each(d => d.Style.BorderTint[m_i] = Convert.ToDouble(value)); } }
    }
}
