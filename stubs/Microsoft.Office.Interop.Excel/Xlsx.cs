// Part of the stand-in for Excel: reads and writes the .xlsx of a _Workbook through
// DocumentFormat.OpenXml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using X = DocumentFormat.OpenXml.Spreadsheet;

namespace Microsoft.Office.Interop.Excel
{
    internal static class Xlsx
    {
        /// <summary>
        /// Only six built-in number-format ids are known here, so a cell that uses any other
        /// built-in id, such as a date format, reads back with no number format, whereas Excel
        /// knows every built-in format.
        /// </summary>
        private static readonly Dictionary<uint, string> s_pFormati = new Dictionary<uint, string>
        {
            { 1, "0" }, { 2, "0.00" }, { 3, "#,##0" }, { 4, "#,##0.00" }, { 9, "0%" }, { 10, "0.00%" }
        };
        private static readonly X.HorizontalAlignmentValues[] s_pAllinea =
        {
            X.HorizontalAlignmentValues.Left, X.HorizontalAlignmentValues.Center, X.HorizontalAlignmentValues.Right
        };

        internal static string Ref(int r, int c)
        {
            string s = "";
            for (; c > 0; c = (c - 1) / 26)
                s = (char)('A' + (c - 1) % 26) + s;
            return s + r;
        }

        // Excel's colours are 0x00BBGGRR, the file's "FFRRGGBB".
        private static string Argb(uint c)
        {
            return "FF" + (c & 0xFF).ToString("X2") + ((c >> 8) & 0xFF).ToString("X2") + ((c >> 16) & 0xFF).ToString("X2");
        }

        private static uint? Bgr(X.ColorType col)
        {
            if (col == null || col.Rgb == null)
                return null;
            uint v = Convert.ToUInt32(col.Rgb.Value, 16) & 0xFFFFFF;
            return ((v & 0xFF) << 16) | (v & 0xFF00) | (v >> 16);
        }

        internal static void Read(_Workbook wb)
        {
            using (SpreadsheetDocument doc = SpreadsheetDocument.Open(wb.m_sPath, false))
            {
                WorkbookPart wbp = doc.WorkbookPart;
                X.SharedStringItem[] sst = wbp.SharedStringTablePart == null ? new X.SharedStringItem[0]
                                           : wbp.SharedStringTablePart.SharedStringTable.Elements<X.SharedStringItem>().ToArray();
                X.Stylesheet ss = wbp.WorkbookStylesPart == null ? null : wbp.WorkbookStylesPart.Stylesheet;
                foreach (X.Sheet sh in wbp.Workbook.Sheets.Elements<X.Sheet>())
                {
                    _Worksheet ws = new _Worksheet(wb, sh.Name);
                    wb.m_pSheets.Add(ws);
                    X.Worksheet w = ((WorksheetPart)wbp.GetPartById(sh.Id)).Worksheet;
                    foreach (X.Column col in w.Descendants<X.Column>())
                        for (int c = (int)col.Min.Value; c <= col.Max.Value; c++)
                        {
                            ws.Col(c).Width = col.CustomWidth != null && col.CustomWidth.Value && col.Width != null ? col.Width.Value : (double?)null;
                            ws.Col(c).Hidden = col.Hidden != null && col.Hidden.Value;
                        }
                    foreach (X.Row row in w.Descendants<X.Row>())
                    {
                        RowInfo ri = ws.Row((int)row.RowIndex.Value);
                        if (row.CustomHeight != null && row.CustomHeight.Value && row.Height != null)
                            ri.Height = row.Height.Value;
                        if (row.OutlineLevel != null)
                            ri.Outline = row.OutlineLevel.Value;
                        foreach (X.Cell cell in row.Elements<X.Cell>())
                        {
                            int[] a = Range.Area(cell.CellReference.Value);
                            CellData d = ws.Cell(a[0], a[1]);
                            string v = cell.CellValue == null ? null : cell.CellValue.Text;
                            X.CellValues? t = cell.DataType == null ? (X.CellValues?)null : cell.DataType.Value;
                            if (t == X.CellValues.SharedString)
                                d.Value = sst[int.Parse(v)].InnerText;
                            else if (t == X.CellValues.InlineString)
                                d.Value = cell.InlineString.InnerText;
                            else if (t == X.CellValues.Boolean)
                                d.Value = v == "1";
                            else if (t == X.CellValues.String || t == X.CellValues.Error)
                                d.Value = v;
                            else if (v != null)
                                d.Value = double.Parse(v, CultureInfo.InvariantCulture);
                            if (cell.CellFormula != null)
                                d.Formula = cell.CellFormula.Text;
                            if (cell.StyleIndex != null && ss != null)
                                d.Style = ReadStyle(ss, (int)cell.StyleIndex.Value);
                        }
                    }
                    foreach (X.MergeCell m in w.Descendants<X.MergeCell>())
                        ws.m_merges.Add(Range.Area(m.Reference.Value));
                    // Only manual row breaks are read and written, so column breaks in the file
                    // are dropped, whereas Excel keeps them.
                    foreach (X.RowBreaks rb in w.Elements<X.RowBreaks>())
                        foreach (X.Break b in rb.Elements<X.Break>())
                            ws.m_breaks.Add((int)b.Id.Value + 1);
                }
                if (wb.m_pSheets.Count == 0)
                    throw new InvalidOperationException("cartella senza fogli: " + wb.m_sPath);
            }
        }

        private static CellStyle ReadStyle(X.Stylesheet ss, int iXf)
        {
            CellStyle s = new CellStyle();
            X.CellFormat xf = ss.CellFormats.Elements<X.CellFormat>().ElementAt(iXf);
            uint nf = xf.NumberFormatId == null ? 0 : xf.NumberFormatId.Value;
            X.NumberingFormat fmt = ss.NumberingFormats == null ? null
                                    : ss.NumberingFormats.Elements<X.NumberingFormat>().FirstOrDefault(f => f.NumberFormatId.Value == nf);
            string sFmt;
            s.NumberFormat = fmt != null ? fmt.FormatCode.Value : s_pFormati.TryGetValue(nf, out sFmt) ? sFmt : null;

            X.Font font = ss.Fonts.Elements<X.Font>().ElementAt(xf.FontId == null ? 0 : (int)xf.FontId.Value);
            // Only bold, italic and an RGB font colour are read, so font name, size, underline and
            // theme colours are lost. On writing, every font is 11-point Calibri (see Stili),
            // whereas Excel keeps each font as it was.
            s.Bold = font.Bold != null;
            s.Italic = font.Italic != null;
            s.FontColor = Bgr(font.Color);

            X.PatternFill pf = ss.Fills.Elements<X.Fill>().ElementAt(xf.FillId == null ? 0 : (int)xf.FillId.Value).PatternFill;
            // Only solid fills with an RGB colour are kept; other patterns and theme colours read
            // as no fill, whereas Excel keeps them.
            if (pf != null && pf.PatternType != null && pf.PatternType.Value == X.PatternValues.Solid)
                s.Fill = Bgr(pf.ForegroundColor);

            X.Border bd = ss.Borders.Elements<X.Border>().ElementAt(xf.BorderId == null ? 0 : (int)xf.BorderId.Value);
            X.BorderPropertiesType[] pBordi = { bd.LeftBorder, bd.TopBorder, bd.RightBorder, bd.BottomBorder };
            for (int i = 0; i < 4; i++)
            {
                X.BorderPropertiesType e = pBordi[i];
                // Any border style counts only as present, because every border is written back as
                // thin (see Bordo), and only a theme colour and tint are read, so an RGB border
                // colour is not kept, whereas Excel keeps both.
                if (e == null || e.Style == null || e.Style.Value == X.BorderStyleValues.None)
                    continue;
                s.Border[i] = true;
                if (e.Color != null && e.Color.Theme != null)
                {
                    s.BorderTheme[i] = (int)e.Color.Theme.Value;
                    s.BorderTint[i] = e.Color.Tint == null ? 0 : e.Color.Tint.Value;
                }
            }

            X.Alignment al = xf.Alignment;
            if (al != null)
            {
                // Only left, centre and right are mapped; other horizontal alignments, such as
                // justify, leave HAlign unset.
                int i = al.Horizontal == null ? -1 : Array.IndexOf(s_pAllinea, al.Horizontal.Value);
                if (i >= 0)
                    s.HAlign = (XlHAlign)i;
                s.Indent = al.Indent == null ? 0 : (int)al.Indent.Value;
                s.Wrap = al.WrapText != null && al.WrapText.Value;
            }
            return s;
        }

        internal static void Write(_Workbook wb)
        {
            List<CellStyle> pStili = new List<CellStyle> { new CellStyle() };
            Dictionary<string, uint> pIndici = new Dictionary<string, uint> { { pStili[0].Key(), 0 } };
            // The file is rebuilt from the model alone, so anything Read did not load, such as
            // charts, images, comments, conditional formats or column breaks, is gone after
            // saving, whereas Excel keeps it.
            using (SpreadsheetDocument doc = SpreadsheetDocument.Create(wb.m_sPath, SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart wbp = doc.AddWorkbookPart();
                wbp.Workbook = new X.Workbook(new X.BookViews(new X.WorkbookView { ActiveTab = (uint)wb.m_pSheets.IndexOf(wb.m_active) }));
                X.Sheets sheets = wbp.Workbook.AppendChild(new X.Sheets());
                uint id = 1;
                foreach (_Worksheet ws in wb.m_pSheets)
                {
                    WorksheetPart wsp = wbp.AddNewPart<WorksheetPart>();
                    wsp.Worksheet = Foglio(ws, s =>
                    {
                        uint i;
                        string k = s.Key();
                        if (!pIndici.TryGetValue(k, out i))
                        {
                            pIndici[k] = i = (uint)pStili.Count;
                            pStili.Add(s);
                        }
                        return i;
                    });
                    sheets.AppendChild(new X.Sheet { Id = wbp.GetIdOfPart(wsp), SheetId = id++, Name = ws.m_sName });
                }
                wbp.AddNewPart<WorkbookStylesPart>().Stylesheet = Stili(pStili);
            }
        }

        private static X.Worksheet Foglio(_Worksheet ws, Func<CellStyle, uint> xf)
        {
            X.Worksheet w = new X.Worksheet();
            X.SheetView sv = new X.SheetView { WorkbookViewId = 0 };
            if (ws.m_wb.m_active == ws)
                sv.TabSelected = true;
            sv.AppendChild(new X.Selection { ActiveCell = ws.m_sSelection, SequenceOfReferences = new ListValue<StringValue> { InnerText = ws.m_sSelection } });
            w.AppendChild(new X.SheetViews(sv));
            X.SheetFormatProperties fp = w.AppendChild(new X.SheetFormatProperties { DefaultRowHeight = _Worksheet.DefaultHeight });
            if (ws.m_rows.Values.Any(r => r.Outline > 0))
                fp.OutlineLevelRow = (byte)ws.m_rows.Values.Max(r => r.Outline);

            List<int> pCol = ws.m_cols.Keys.OrderBy(c => c).ToList();
            X.Columns cols = new X.Columns();
            for (int i = 0, j; i < pCol.Count; i = j + 1)
            {
                ColInfo ci = ws.m_cols[pCol[i]];
                for (j = i; j + 1 < pCol.Count && pCol[j + 1] == pCol[j] + 1 && ws.m_cols[pCol[j + 1]].Width == ci.Width && ws.m_cols[pCol[j + 1]].Hidden == ci.Hidden; j++)
                    ;
                if (ci.Width == null && !ci.Hidden)
                    continue;
                X.Column col = new X.Column { Min = (uint)pCol[i], Max = (uint)pCol[j], Width = ci.Width ?? _Worksheet.DefaultWidth };
                if (ci.Width != null)
                    col.CustomWidth = true;
                if (ci.Hidden)
                    col.Hidden = true;
                cols.AppendChild(col);
            }
            if (cols.HasChildren)
                w.AppendChild(cols);

            X.SheetData sd = w.AppendChild(new X.SheetData());
            ILookup<int, KeyValuePair<(int, int), CellData>> pRighe = ws.m_cells.ToLookup(kv => kv.Key.Item1);
            foreach (int r in pRighe.Select(g => g.Key).Union(ws.m_rows.Keys).OrderBy(r => r))
            {
                X.Row row = new X.Row { RowIndex = (uint)r };
                RowInfo ri;
                if (ws.m_rows.TryGetValue(r, out ri))
                {
                    if (ri.Height != null)
                    {
                        row.Height = ri.Height.Value;
                        row.CustomHeight = true;
                    }
                    if (ri.Outline > 0)
                        row.OutlineLevel = (byte)ri.Outline;
                }
                foreach (KeyValuePair<(int, int), CellData> kv in pRighe[r].OrderBy(kv => kv.Key.Item2))
                {
                    CellData d = kv.Value;
                    X.Cell cell = new X.Cell { CellReference = Ref(r, kv.Key.Item2) };
                    uint s = xf(d.Style);
                    if (s != 0)
                        cell.StyleIndex = s;
                    if (d.Formula != null)
                        cell.CellFormula = new X.CellFormula(d.Formula);
                    // Text is written as an inline string rather than into a shared-string table
                    // as Excel writes it; Read accepts both forms.
                    if (d.Value is string && d.Formula == null)
                    {
                        cell.DataType = X.CellValues.InlineString;
                        cell.InlineString = new X.InlineString(new X.Text((string)d.Value) { Space = SpaceProcessingModeValues.Preserve });
                    }
                    else if (d.Value is string)
                    {
                        cell.DataType = X.CellValues.String;
                        cell.CellValue = new X.CellValue((string)d.Value);
                    }
                    else if (d.Value is bool)
                    {
                        cell.DataType = X.CellValues.Boolean;
                        cell.CellValue = new X.CellValue((bool)d.Value ? "1" : "0");
                    }
                    else if (d.Value is double)
                        cell.CellValue = new X.CellValue(((double)d.Value).ToString("R", CultureInfo.InvariantCulture));
                    row.AppendChild(cell);
                }
                sd.AppendChild(row);
            }

            if (ws.m_merges.Count > 0)
                w.AppendChild(new X.MergeCells(ws.m_merges.Select(m => new X.MergeCell { Reference = Ref(m[0], m[1]) + ":" + Ref(m[2], m[3]) })));
            if (ws.m_breaks.Count > 0)
                w.AppendChild(new X.RowBreaks(ws.m_breaks.Distinct().OrderBy(b => b).Select(b => new X.Break { Id = (uint)(b - 1), Max = 16383, ManualPageBreak = true })));
            return w;
        }

        private static T Bordo<T>(T e, CellStyle s, int i) where T : X.BorderPropertiesType
        {
            if (!s.Border[i])
                return e;
            e.Style = X.BorderStyleValues.Thin;
            X.Color col = new X.Color();
            if (s.BorderTheme[i] < 0)
                col.Auto = true;
            else
            {
                col.Theme = (uint)s.BorderTheme[i];
                if (s.BorderTint[i] != 0)
                    col.Tint = s.BorderTint[i];
            }
            e.AppendChild(col);
            return e;
        }

        // One font, fill, border and cell format for each distinct style; fills 0 and 1 are the
        // two that the format reserves.
        private static X.Stylesheet Stili(List<CellStyle> pStili)
        {
            X.NumberingFormats nfs = new X.NumberingFormats();
            X.Fonts fonts = new X.Fonts();
            X.Fills fills = new X.Fills(new X.Fill(new X.PatternFill { PatternType = X.PatternValues.None }),
                                        new X.Fill(new X.PatternFill { PatternType = X.PatternValues.Gray125 }));
            X.Borders borders = new X.Borders();
            X.CellFormats xfs = new X.CellFormats();
            Dictionary<string, uint> pCodici = new Dictionary<string, uint>();
            for (int i = 0; i < pStili.Count; i++)
            {
                CellStyle s = pStili[i];
                uint nf = 0;
                if (s.NumberFormat != null && s.NumberFormat != "General" && !pCodici.TryGetValue(s.NumberFormat, out nf))
                {
                    pCodici[s.NumberFormat] = nf = 164 + (uint)pCodici.Count;
                    nfs.AppendChild(new X.NumberingFormat { NumberFormatId = nf, FormatCode = s.NumberFormat });
                }

                X.Font f = new X.Font();
                if (s.Bold)
                    f.AppendChild(new X.Bold());
                if (s.Italic)
                    f.AppendChild(new X.Italic());
                f.AppendChild(new X.FontSize { Val = 11 });
                if (s.FontColor != null)
                    f.AppendChild(new X.Color { Rgb = Argb(s.FontColor.Value) });
                f.AppendChild(new X.FontName { Val = "Calibri" });
                fonts.AppendChild(f);

                fills.AppendChild(s.Fill == null ? new X.Fill(new X.PatternFill { PatternType = X.PatternValues.None })
                                  : new X.Fill(new X.PatternFill(new X.ForegroundColor { Rgb = Argb(s.Fill.Value) }) { PatternType = X.PatternValues.Solid }));
                borders.AppendChild(new X.Border(Bordo(new X.LeftBorder(), s, 0), Bordo(new X.RightBorder(), s, 2), Bordo(new X.TopBorder(), s, 1),
                                                 Bordo(new X.BottomBorder(), s, 3), new X.DiagonalBorder()));

                X.CellFormat xf = new X.CellFormat { NumberFormatId = nf, FontId = (uint)i, FillId = (uint)i + 2, BorderId = (uint)i, FormatId = 0 };
                if (s.HAlign != null || s.Indent != 0 || s.Wrap)
                {
                    X.Alignment al = new X.Alignment();
                    if (s.HAlign != null)
                        al.Horizontal = s_pAllinea[(int)s.HAlign.Value];
                    if (s.Indent != 0)
                        al.Indent = (uint)s.Indent;
                    if (s.Wrap)
                        al.WrapText = true;
                    xf.Alignment = al;
                    xf.ApplyAlignment = true;
                }
                xfs.AppendChild(xf);
            }
            X.Stylesheet ss = new X.Stylesheet();
            if (nfs.HasChildren)
                ss.AppendChild(nfs);
            ss.Append(fonts, fills, borders, new X.CellStyleFormats(new X.CellFormat()), xfs,
                      new X.CellStyles(new X.CellStyle { Name = "Normal", FormatId = 0, BuiltinId = 0 }));
            return ss;
        }
    }
}
