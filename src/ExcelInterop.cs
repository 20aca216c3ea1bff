/*
 * Drives one Excel instance through COM Interop, holding a single Excel application and one open
 * workbook in fields that every other method reads. A caller first runs Start or OpenFile, then
 * reads or writes cells, rows and sheets, and finally ends the session with Save(true) or Quit,
 * which clear the fields again. Most cell methods take a 1-based row and column and turn them into
 * an A1 address through GetColNameFromIndex and ColumnSpecs, then work on either the active sheet
 * or a sheet picked by index or name. The public methods report success as a bool: they catch
 * exceptions and return false, and the writers return true without touching the sheet when the
 * value is null.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

public class ExcelInterop
{
    /// <summary>
    /// Excel application created by Start; null before Start and after Save(true) or Quit.
    /// </summary>
    private Excel.Application oXL;
    /// <summary>
    /// The one workbook that the cell and sheet methods work on, set by OpenFile. Most methods
    /// return false, or "" in GetCellValue, while it is null.
    /// </summary>
    private Excel._Workbook oWB;
    /// <summary>
    /// True between a successful Start and the next Save(true) or Quit. OpenFile reads it to decide
    /// whether Excel must be started first.
    /// </summary>
    private bool m_bStarted;


    public ExcelInterop()
    {
    }
    /// <summary>
    /// The finalizer only runs Dispose. Neither of them closes the workbook or quits Excel.
    /// </summary>
    ~ExcelInterop()
    {
        Dispose();
    }
    public bool Start(bool bVisible)
    {
        try
        {
            // With the interop assembly this activates Excel's application class; if it can't be
            // created, the exception makes Start return false.
            oXL = new Excel.Application();
            oXL.Visible = bVisible;
            m_bStarted = true;
        }
        catch
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Starts Excel when it isn't running yet, so bVisible only matters on that first start. On
    /// success oWB holds the opened workbook.
    /// </summary>
    public bool OpenFile(string sFile, bool bVisible)
    {
        if (!m_bStarted && !Start(bVisible))
            return false;

        try
        {
            // Workbooks.Open takes fourteen optional parameters after the file name. Type.Missing
            // leaves each of them at Excel's default.
            oWB = oXL.Workbooks.Open(sFile,
                                     Type.Missing,
                                     Type.Missing,
                                     Type.Missing,
                                     Type.Missing,
                                     Type.Missing,
                                     Type.Missing,
                                     Type.Missing,
                                     Type.Missing,
                                     Type.Missing,
                                     Type.Missing,
                                     Type.Missing,
                                     Type.Missing,
                                     Type.Missing,
                                     Type.Missing);
        }
        catch
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// With bQuit false the workbook is only saved and stays open, so editing can go on.
    /// </summary>
    public bool Save(bool bQuit)
    {
        if (oWB == null)
            return false;
        try
        {
            oWB.Save();
            if (bQuit)
            {
                // The workbook is saved first, then closed, then the application quits. The fields
                // are cleared so later calls see no workbook and OpenFile starts Excel again.
                oWB.Close(Type.Missing, Type.Missing, Type.Missing);
                oWB = null;
                oXL.Quit();
                oXL = null;
                m_bStarted = false;
            }
        }
        catch
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Closes without saving, so unsaved edits are discarded. It returns false only when a COM call
    /// throws, and in that case the fields may already be partly cleared.
    /// </summary>
    public bool Quit()
    {
        try
        {
            // xlDoNotSaveChanges stops Excel from asking whether to save.
            if (oWB != null)
                oWB.Close(Excel.XlSaveAction.xlDoNotSaveChanges, Type.Missing, Type.Missing);
            oWB = null;
            if (oXL != null)
            {
                oXL.Quit();
                oXL = null;
                m_bStarted = false;
            }
            // Also returns true when nothing was open.
            return true;
        }
        catch
        {
        }
        return false;

    }
    /// <summary>
    /// Only forces a garbage collection. Ending the Excel session still needs Quit or Save(true).
    /// </summary>
    public void Dispose()
    {
        GC.Collect();
    }

    /// <summary>
    /// Converts a 1-based column number to letters. Excel's letters have no zero digit, so each
    /// round takes one off before dividing. Trace for 28: modulo is 27 % 26 = 1, giving "B", and
    /// the dividend becomes 27 / 26 = 1; then modulo is 0, giving "A", and the result is "AB". For
    /// 26: modulo 25 gives "Z" and the dividend becomes 0. For zero or a negative number the loop
    /// never runs and the result is an empty string.
    /// </summary>
    public static string GetColNameFromIndex(int columnNumber)
    {
        int dividend = columnNumber;
        string columnName = String.Empty;
        while (dividend > 0)
        {
            // Subtracting one maps 1..26 onto 0..25, so 26 becomes 'Z' and does not wrap to the
            // next letter.
            int modulo = (dividend - 1) % 26;
            columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
            dividend = (dividend - modulo) / 26;
        }
        return columnName;
    }

    /// <summary>
    /// The inverse of GetColNameFromIndex. Each letter is read as a digit from 1 to 26, most
    /// significant first: "AB" gives 1, then 1 * 26 + 2 = 28. Lowercase input is upper-cased first,
    /// and an empty string gives 0.
    /// </summary>
    public static int GetColNumberFromName(string columnName)
    {
        char[] characters = columnName.ToUpperInvariant().ToCharArray();
        int sum = 0;
        for (int i = 0; i < characters.Length; i++)
        {
            sum *= 26;
            sum += (characters[i] - 'A' + 1);
        }
        return sum;
    }

    /// <summary>
    /// Builds a single-cell A1 address from the column first and the row second, while callers pass
    /// the row first: column 3, row 5 gives "C5".
    /// </summary>
    public string ColumnSpecs(int iCol, int iRow)
    {
        return GetColNameFromIndex(iCol) + iRow.ToString();
    }
    /// <summary>
    /// Builds a two-corner range such as "A1:C5" from two single-cell addresses.
    /// </summary>
    public string ColumnSpecs(int iCol1, int iRow1, int iCol2, int iRow2)
    {
        return ColumnSpecs(iCol1, iRow1) + ":" + ColumnSpecs(iCol2, iRow2);
    }
    /// <summary>
    /// Parses text that may use either a comma or a dot as the decimal separator, and drops the
    /// style indicator that ValueOf reports.
    /// </summary>
    public double ValueOfNumericString(string s)
    {
        int dummy = 0;
        return ValueOf(s, out dummy);
    }

    /// <summary>
    /// iType reports whether a comma was present. With a comma, dots are removed and the comma
    /// becomes the decimal point, so "1.234,56" becomes "1234.56" before Base.Atodf; without one,
    /// the dot is the decimal point and "12.5" stays as it is.
    /// </summary>
    private double ValueOf(string s, out int iType)
    {
        if (s.IndexOf(',') >= 0)
            iType = 1;    // Europeo
        else
            iType = 0;	// Americano
        if (iType == 1)
        {
            // Dots are removed before commas are replaced. In the reverse order the new decimal
            // point would be stripped along with the thousands dots.
            s = s.Replace(".", "");
            s = s.Replace(",", ".");
        }
        return Base.Atodf(s);
    }

    /// <summary>
    /// Counts the workbook's Sheets collection. Returns 0 when no workbook is open or the call
    /// fails.
    /// </summary>
    public int NumeroSheets()
    {
        if (oWB != null)
            try
            {
                return oWB.Sheets.Count;
            }
            catch
            {
            }
        return 0;
    }
    /// <summary>
    /// Reports the used range of a sheet: its top-left row and column and its size. Row and column
    /// start at the first used cell, which need not be row or column 1. Returns false with all four
    /// outputs at 0 on failure.
    /// </summary>
    public bool RigheColonne(int iSheetNum, out int iStartRow, out int iStartCol, out int iRighe, out int iColonne)
    {
        iStartRow = iStartCol = iRighe = iColonne = 0;
        bool b = false;
        if (oWB != null)
        {
            try
            {
                // Excel's sheet indices are 1-based, so an index of 0 or less falls back to the
                // active sheet.
                Excel.Range r = (iSheetNum > 0 ? oWB.Sheets[iSheetNum] : oWB.ActiveSheet).UsedRange;
                iStartRow = r.Row; iStartCol = r.Column;
                iRighe = r.Rows.Count;
                iColonne = r.Columns.Count;
                b = true;
            }
            catch
            {
            }
        }
        return b;
    }
    /// <summary>
    /// iNum is Excel's 1-based sheet index. sCell, when given, is an A1 address to select on that
    /// sheet.
    /// </summary>
    public bool SetActiveSheet(int iNum, string sCell = null)
    {
        bool b = false;
        if (oWB != null)
        {
            try
            {
                Excel._Worksheet ws = oWB.Sheets[iNum];
                ws.Activate();
                // The sheet is activated first because Excel can select a range only on the active
                // sheet.
                if (sCell != null)
                    ws.Range[sCell].Select();
                b = true;
            }
            catch
            {
            }
        }
        return b;
    }
    /// <summary>
    /// Reads from the active sheet only. Returns "" when there is no workbook or a COM call fails,
    /// and null for an empty cell, so callers can tell the two apart.
    /// </summary>
    public string GetCellValue(int iRow, int iCol)
    {
        if (oWB == null) return "";
        string s = "";
        try
        {
            string spec = ColumnSpecs(iCol, iRow);
            Excel.Range r = oWB.ActiveSheet.Range[spec];
            // r.Value is dynamic. An empty cell yields null. A numeric or date value is returned as
            // its text.
            object o = r.Value;
            s = o == null ? null : o.ToString();
        }
        catch
        {
            s = "";
        }
        return s;
    }
    public bool SetCellValue(int iRow, int iCol, string sValue)
    {
        return SetCellValue(ColumnSpecs(iCol, iRow), sValue);
    }

    /// <summary>
    /// Groups whole rows iStart through iEnd on the active sheet, creating an outline level. An
    /// inverted pair counts as success and does nothing.
    /// </summary>
    public bool GroupRows(int iStart, int iEnd)
    {
        if (iStart > iEnd) return true;
        bool b = false;
        try
        {
            // A range such as "3:7" covers entire rows, not cells.
            oWB.ActiveSheet.Range[iStart.ToString() + ":" + iEnd.ToString()].Group();
            b = true;
        }
        catch
        {
        }
        return b;
    }
    /// <summary>
    /// The value is assigned as a string, and Excel may convert text that looks like a number or a
    /// date when it stores it.
    /// </summary>
    public bool SetCellValue(string sCell, string sValue)
    {
        if (oWB == null) return false;
        // A null value means nothing to write and counts as success. This rule is shared by the
        // other text setters.
        if (sValue == null) return true;
        bool b = false;
        try
        {
            Excel.Range r = oWB.ActiveSheet.Range[sCell];
            r.Value = sValue;
            b = true;
        }
        catch
        {
        }
        return b;
    }

    /// <summary>
    /// The sheet is picked by name. crFore is an Excel colour value, in which red is the low byte
    /// and blue the high byte.
    /// </summary>
    public bool SetSheetCellValue(string sSheet, int iRow, int iCol, string sValue, UInt32 crFore)
    {
        if (oWB == null) return false;
        if (sValue == null) return true;
        bool b = false;
        try
        {
            Excel.Range r = oWB.Sheets[sSheet].Range[ColumnSpecs(iCol, iRow)];
            r.Value = sValue;
            // 0 means leave the font colour alone, so pure black can't be set through this
            // parameter.
            if (crFore != 0)
                r.Font.Color = crFore;
            b = true;
        }
        catch
        {
        }
        return b;
    }

    /// <summary>
    /// Same as the coloured overload, but the font colour is left unchanged.
    /// </summary>
    public bool SetSheetCellValue(string sSheet, int iRow, int iCol, string sValue)
    {
        if (oWB == null) return false;
        if (sValue == null) return true;
        bool b = false;
        try
        {
            Excel.Range r = oWB.Sheets[sSheet].Range[ColumnSpecs(iCol, iRow)];
            r.Value = sValue;
            b = true;
        }
        catch
        {
        }
        return b;
    }
    public bool SetCellValueWithAlign(int iRow, int iCol, string sValue, int iAlign)
    {
        return SetCellValueWithAlign(ColumnSpecs(iCol, iRow), sValue, iAlign);
    }
    /// <summary>
    /// iAlign codes: 0 is left, 1 is centre, 2 is right. -1 and any other value keep the existing
    /// alignment. The same codes are used by the other setters that take iAlign.
    /// </summary>
    public bool SetCellValueWithAlign(string sCell, string sValue, int iAlign)
    {
        if (oWB == null) return false;
        if (sValue == null) return true;
        bool b = false;
        try
        {
            Excel.Range r = oWB.ActiveSheet.Range[sCell];
            r.Value = sValue;
            if (iAlign != -1)
                switch (iAlign)
                {
                    case 0: r.HorizontalAlignment = Excel.XlHAlign.xlHAlignLeft; break;
                    case 1: r.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter; break;
                    case 2: r.HorizontalAlignment = Excel.XlHAlign.xlHAlignRight; break;
                }
            b = true;
        }
        catch
        {
        }
        return b;
    }
    public bool SetCellValueWithIndent(int iRow, int iCol, string sValue, int iIndent)
    {
        return SetCellValueWithIndent(ColumnSpecs(iCol, iRow), sValue, iIndent);
    }
    /// <summary>
    /// IndentLevel is Excel's indent step count for the cell, applied after the value is written.
    /// </summary>
    public bool SetCellValueWithIndent(string sCell, string sValue, int iIndent)
    {
        if (oWB == null) return false;
        if (sValue == null) return true;
        bool b = false;
        try
        {
            Excel.Range r = oWB.ActiveSheet.Range[sCell];
            r.Value = sValue;
            r.IndentLevel = iIndent;
            b = true;
        }
        catch
        {
        }
        return b;
    }
    /// <summary>
    /// An iSheet of 0 or less targets the active sheet; otherwise it is the 1-based sheet index.
    /// </summary>
    public bool SetCellFormula(int iSheet, int iRow, int iCol, string sValue)
    {
        if (oWB == null) return false;
        if (sValue == null) return true;
        bool b = false;
        try
        {
            string spec = ColumnSpecs(iCol, iRow);
            Excel.Range r = (iSheet > 0 ? oWB.Sheets[iSheet] : oWB.ActiveSheet).Range[spec];
            // Assigning Formula makes Excel evaluate the text, so "=A1*2" becomes a live formula
            // rather than literal text.
            r.Formula = sValue;
            b = true;
        }
        catch
        {
        }
        return b;
    }

    public bool SetCellFormula(int iRow, int iCol, string sValue)
    {
        return SetCellFormula(0, iRow, iCol, sValue);
    }

    public bool SetCellPercentValue(int iRow, int iCol, double dVal, bool bRightAlign = true)
    {
        return SetCellPercentValue(ColumnSpecs(iCol, iRow), dVal, bRightAlign);
    }

    /// <summary>
    /// Expects a percentage in points, not a fraction.
    /// </summary>
    public bool SetCellPercentValue(string sCell, double dVal, bool bRightAlign = true)
    {
        if (oWB == null) return false;
        bool b = false;
        try
        {

            Excel.Range r = oWB.ActiveSheet.Range[sCell];
            // The "0.00%" format multiplies by 100 for display, so the value is divided first:
            // 12.5 is stored as 0.125 and shown as 12.50%.
            r.Value = dVal / 100;
            r.NumberFormat = "0.00%";
            if (bRightAlign)
                r.HorizontalAlignment = Excel.XlHAlign.xlHAlignRight;
            else
                r.HorizontalAlignment = Excel.XlHAlign.xlHAlignLeft;
            b = true;
        }
        catch
        {
        }
        return b;
    }
    /// <summary>
    /// Each currency overload ends in SetSheetCellValutaValue. The row and column forms first turn
    /// the position into an A1 address, and the forms without a sheet name pass a null sheet, which
    /// means the active sheet.
    /// </summary>
    public bool SetCellValutaValue(int iRow, int iCol, double dVal, bool bRightAlign = true, string sValuta = "$ ",
                                    bool bHide0 = false,
                                    UInt32 crFore = 0)
    {
        return SetCellValutaValue(ColumnSpecs(iCol, iRow), dVal, bRightAlign, sValuta, bHide0, crFore);
    }
    public bool SetCellValutaValue(string sCell, double dVal, bool bRightAlign = true, string sValuta = "$ ",
                                bool bHide0 = false,
                                UInt32 crFore=0)
    {
        // A null worksheet makes SetSheetCellValutaValue use the active sheet.
        return SetSheetCellValutaValue(null,sCell, dVal, bRightAlign, sValuta, bHide0, crFore);
    }
    public bool SetCellValutaValue(string sSheet, int iRow, int iCol, double dVal, bool bRightAlign = true, string sValuta = "$ ",
                                    bool bHide0 = false,
                                    UInt32 crFore = 0)
    {
        return SetCellValutaValue(sSheet,ColumnSpecs(iCol, iRow), dVal, bRightAlign, sValuta, bHide0, crFore);
    }
    public bool SetCellValutaValue(string sSheet, string sCell, double dVal, bool bRightAlign = true, string sValuta = "$ ",
                                    bool bHide0 = false,
                                    UInt32 crFore = 0)
    {
        bool b = false;
        try
        {
            // Looks the sheet up by name here, inside a try, so that an unknown name returns false
            // instead of throwing.
            b = SetSheetCellValutaValue(oWB.Sheets[sSheet], sCell, dVal, bRightAlign, sValuta, bHide0, crFore);
        }
        catch
        {
        }
        return b;
    }
    /// <summary>
    /// Stores the number itself and applies a currency display format, so Excel can still total the
    /// cell.
    /// </summary>
    private bool SetSheetCellValutaValue(Excel._Worksheet ws, string sCell, double dVal, bool bRightAlign = true, string sValuta = "$ ",
                                        bool bHide0 = false,
                                        UInt32 crFore=0)
    {
        if (oWB == null) return false;
        bool b = false;
        try
        {
            if (ws == null)
                ws = oWB.ActiveSheet;

            Excel.Range r = ws.Range[sCell];
            r.Value = dVal;
            if (sValuta == null) sValuta = "";
            // With the default prefix the format is "$ #,##0.00", and 1234.5 displays as "$
            // 1,234.50". A null prefix gives a plain "#,##0.00".
            string nf = sValuta + "#,##0.00";
            // Appending ";;" adds empty negative and zero sections, so negative and zero values
            // display as blank while the stored value stays.
            if (bHide0) nf += ";;";
            r.NumberFormat = nf;
            if (bRightAlign)
                r.HorizontalAlignment = Excel.XlHAlign.xlHAlignRight;
            else
                r.HorizontalAlignment = Excel.XlHAlign.xlHAlignLeft;
            if (crFore != 0u)
                r.Font.Color = crFore;

            b = true;
        }
        catch
        {
        }
        return b;
    }

    /// <summary>
    /// The value stays a double. The "#,##0" format only rounds what is shown, so 3.6 displays as
    /// 4. With bRightAlign false the alignment is left unchanged.
    /// </summary>
    public bool SetCellIntValue(int iRow, int iCol, double dVal, bool bRightAlign)
    {
        if (oWB == null) return false;
        bool b = false;
        try
        {
            string spec = ColumnSpecs(iCol, iRow);
            Excel.Range r = oWB.ActiveSheet.Range[spec];
            r.Value = dVal;
            r.NumberFormat = "#,##0";
            if (bRightAlign)
                r.HorizontalAlignment = Excel.XlHAlign.xlHAlignRight;
            b = true;
        }
        catch
        {
        }
        return b;
    }

    /// <summary>
    /// Sets fill, font colour, bold and italic together. Any COM failure is swallowed so that the
    /// caller goes on to write the value.
    /// </summary>
    private void CellStyles(Excel.Range r, UInt32 crBack, UInt32 crFore, bool bBold, bool bItalic)
    {
        try
        {
            // White (0xFFFFFF) is mapped to automatic, which removes the fill instead of painting
            // solid white.
            if (crBack == 0xFFFFFF)
                r.Interior.ColorIndex = Excel.XlColorIndex.xlColorIndexAutomatic;
            else
                r.Interior.Color = crBack;
            r.Font.Color = crFore;
            r.Font.Italic = bItalic;
            r.Font.Bold = bBold;
        }
        catch
        {
        }
    }
    /// <summary>
    /// Font weight and slant only. Colours and fill are left unchanged.
    /// </summary>
    private void CellStyles(Excel.Range r, bool bBold, bool bItalic)
    {
        try
        {
            r.Font.Italic = bItalic;
            r.Font.Bold = bBold;
        }
        catch
        {
        }
    }
    /// <summary>
    /// sCol is an address on the chosen sheet, and every column it touches is hidden or shown.
    /// </summary>
    public bool ShowColumn(int iSheet, string sCol, bool bShow)
    {
        if (oWB == null) return false;
        bool b = false;
        try
        {

            Excel.Range r = (iSheet > 0 ? oWB.Sheets[iSheet] : oWB.ActiveSheet).Range[sCol];
            r.EntireColumn.Hidden = !bShow;
            b = true;
        }
        catch
        {
        }
        return b;
    }
    /// <summary>
    /// Writes styled text and returns in iReqrdHeight the row height, in points, that Excel picks
    /// for the wrapped text.
    /// </summary>
    public bool SetSheetCellValue(int iSheet, int iRow, int iCol, string sValue, UInt32 crBack, UInt32 crFore,
                                  bool bBold, bool bItalic,
                                  int iAlign, 
                                  out double iReqrdHeight)
    {
        iReqrdHeight = 0;
        if (oWB == null) return false;
        if (sValue == null) return true;
        bool b = false;
        try
        {
            string spec = ColumnSpecs(iCol, iRow);
            Excel.Range r = (iSheet > 0 ? oWB.Sheets[iSheet] : oWB.ActiveSheet).Range[spec];
            CellStyles(r, crBack, crFore, bBold, bItalic);
            r.WrapText = false;
            r.Value = sValue;
            r.WrapText = true;
            // AutoFit sizes the whole row, and the height read next reflects the tallest wrapped
            // cell in that row, not only this one.
            r.EntireRow.AutoFit();
            iReqrdHeight = r.EntireRow.Height;
            if (iAlign != -1)
                switch (iAlign)
                {
                    case 0: r.HorizontalAlignment = Excel.XlHAlign.xlHAlignLeft; break;
                    case 1: r.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter; break;
                    case 2: r.HorizontalAlignment = Excel.XlHAlign.xlHAlignRight; break;
                }
            b = true;
        }
        catch
        {
        }
        return b;
    }
    /// <summary>
    /// Each edge is set independently. 1 draws a continuous line and 0 removes it. Only the left
    /// edge also receives a theme colour and tint.
    /// </summary>
    public bool SetCellBorders(int iRow, int iCol,
                               int iLeft, int iTop, int iRight, int iBottom) // 0=off, 1=on, -1=unchanged
    {
        bool b = false;
        try
        {
            string spec = ColumnSpecs(iCol, iRow);
            Excel.Borders barr = oWB.ActiveSheet.Range[spec].Borders;
            Excel.Border bb;
            if (iLeft != -1)
            {
                bb = barr[Excel.XlBordersIndex.xlEdgeLeft];
                if (iLeft == 1)
                {
                    bb.LineStyle = Excel.XlLineStyle.xlContinuous;
                    bb.ThemeColor = 1;
                    bb.TintAndShade = -0.349986266670736;
                }
                else
                    bb.LineStyle = Excel.XlLineStyle.xlLineStyleNone;
            }
            if (iTop != -1)
            {
                bb = barr[Excel.XlBordersIndex.xlEdgeTop];
                if (iTop == 1)
                    bb.LineStyle = Excel.XlLineStyle.xlContinuous;
                else
                    bb.LineStyle = Excel.XlLineStyle.xlLineStyleNone;
            }
            if (iRight != -1)
            {
                bb = barr[Excel.XlBordersIndex.xlEdgeRight];
                if (iRight == 1)
                    bb.LineStyle = Excel.XlLineStyle.xlContinuous;
                else
                    bb.LineStyle = Excel.XlLineStyle.xlLineStyleNone;
            }
            if (iBottom != -1)
            {
                bb = barr[Excel.XlBordersIndex.xlEdgeBottom];
                if (iBottom == 1)
                    bb.LineStyle = Excel.XlLineStyle.xlContinuous;
                else
                    bb.LineStyle = Excel.XlLineStyle.xlLineStyleNone;
            }
            b = true;
        }
        catch
        {
        }
        return b;
    }
    /// <summary>
    /// Writes styled text to the active sheet. When bAutoFit is true the row height is refitted
    /// after the value is written.
    /// </summary>
    public bool SetCellValue(int iRow, int iCol, string sValue, UInt32 crBack, UInt32 crFore,
                             bool bBold, bool bItalic,
                             int iAlign, bool bAutoFit)
    {
        if (oWB == null) return false;
        if (sValue == null) return true;
        bool b = false;
        try
        {
            string spec = ColumnSpecs(iCol, iRow);
            Excel.Range r = oWB.ActiveSheet.Range[spec];
            CellStyles(r, crBack, crFore, bBold, bItalic);
            r.Value = sValue;
            if (bAutoFit)
                r.EntireRow.AutoFit();
            if (iAlign != -1)
                switch (iAlign)
                {
                    case 0: r.HorizontalAlignment = Excel.XlHAlign.xlHAlignLeft; break;
                    case 1: r.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter; break;
                    case 2: r.HorizontalAlignment = Excel.XlHAlign.xlHAlignRight; break;
                }
            b = true;
        }
        catch
        {
        }
        return b;
    }
    /// <summary>
    /// Like the overload above, but only bold and italic are set. Fill and font colour are left
    /// unchanged.
    /// </summary>
    public bool SetCellValue(int iRow, int iCol, string sValue,
                        bool bBold, bool bItalic,
                        int iAlign, bool bAutoFit)
    {
        if (oWB == null) return false;
        if (sValue == null) return true;
        bool b = false;
        try
        {
            string spec = ColumnSpecs(iCol, iRow);
            Excel.Range r = oWB.ActiveSheet.Range[spec];
            CellStyles(r, bBold, bItalic);
            r.Value = sValue;
            if (bAutoFit)
                r.EntireRow.AutoFit();
            if (iAlign != -1)
                switch (iAlign)
                {
                    case 0: r.HorizontalAlignment = Excel.XlHAlign.xlHAlignLeft; break;
                    case 1: r.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter; break;
                    case 2: r.HorizontalAlignment = Excel.XlHAlign.xlHAlignRight; break;
                }
            b = true;
        }
        catch
        {
        }
        return b;
    }
    /// <summary>
    /// Writes text meant to span iMergeCount extra columns to the right and reports the row height
    /// the text needs. Excel's AutoFit ignores merged cells, so the height is measured before the
    /// merge. To do this, the first column is temporarily widened to the combined width of all the
    /// columns, the row is fitted, and the width is then restored.
    /// </summary>
    public bool SetCellValueAnHeight(int iRow, int iCol, string sValue, UInt32 crBack, UInt32 crFore,
                         bool bBold, bool bItalic,
                         int iAlign, int iMergeCount, bool bAutoFit, out double iReqrdHeight)
    {
        iReqrdHeight = 0;
        if (oWB == null) return false;
        if (sValue == null) return true;
        bool b = false;
        try
        {
            string spec = ColumnSpecs(iCol, iRow);
            Excel._Worksheet ws = oWB.ActiveSheet;
            Excel.Range r = ws.Range[spec];
            double w0 = r.EntireColumn.ColumnWidth;
            double w = w0;
            CellStyles(r, crBack, crFore, bBold, bItalic);
            // Example: at column C with iMergeCount 2 and widths C=10, D=8, E=12, w grows to 30
            // and D and E get the same styling as C.
            for (int i = 0; i < iMergeCount; i++)
            {
                spec = ColumnSpecs(iCol + i + 1, iRow);
                Excel.Range rr = ws.Range[spec];
                w += rr.EntireColumn.ColumnWidth;
                CellStyles(rr, crBack, crFore, bBold, bItalic);
            }
            // The temporary width is set only when there are extra columns, so a plain cell is
            // measured at its own width.
            if (w != w0)
                r.EntireColumn.ColumnWidth = w;
            // The value is written and wrapped before the row is autofitted, so the height fits the
            // text.
            r.Value = sValue;
            if (bAutoFit || iMergeCount > 0)
            {
                r.WrapText = true;
                r.EntireRow.AutoFit();
            }
            // The height is read while column C is still at the combined width, so it matches the
            // merged layout.
            iReqrdHeight = r.EntireRow.Height;
            if(w != w0)
                r.EntireColumn.ColumnWidth = w0;
            // The merge happens after measuring. In the example it merges "C5:E5" when the row is
            // 5.
            if (iMergeCount > 0)
            {
                spec = ColumnSpecs(iCol, iRow, iCol + iMergeCount, iRow);
                ws.Range[spec].Merge();
            }
            if (iAlign != -1)
                switch (iAlign)
                {
                    case 0: r.HorizontalAlignment = Excel.XlHAlign.xlHAlignLeft; break;
                    case 1: r.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter; break;
                    case 2: r.HorizontalAlignment = Excel.XlHAlign.xlHAlignRight; break;
                }
            b = true;
        }
        catch
        {
        }
        return b;
    }
    /// <summary>
    /// Merges the rectangle between the two corners on the active sheet. ClearContents empties
    /// every cell first, the top-left one included, so the merged cell starts blank.
    /// </summary>
    public bool AccorpaCelle(int iRow1, int iCol1, int iRow2, int iCol2)
    {
        if (oWB == null) return false;
        bool b = false;
        try
        {
            string spec = ColumnSpecs(iCol1, iRow1, iCol2, iRow2);
            Excel.Range r = oWB.ActiveSheet.Range[spec];
            r.ClearContents();
            r.Merge();
            b = true;
        }
        catch
        {
        }
        return b;
    }
    /// <summary>
    /// Inserts iNumRighe blank rows starting at iCurrRow. Each insert pushes the row at that
    /// position down. Trace at row 5 with 2 rows: the first insert makes row 5 blank and moves the
    /// old row 5 to 6; the second makes row 6 blank, so the old row 5 ends at row 7.
    /// </summary>
    public bool AddRowAbove(int iSheet, int iCurrRow, int iNumRighe= 1)
    {
        if (oWB == null) return false;
        bool b = false;
        try
        {
            Excel._Worksheet ws = iSheet > 0 ? oWB.Sheets[iSheet] : oWB.ActiveSheet;
            for (int i = 0; i < iNumRighe; i++)
            {
                string spec = ColumnSpecs(1, iCurrRow + i);
                ws.Range[spec].EntireRow.Insert(Excel.XlInsertShiftDirection.xlShiftDown);
            }
            // Leaves column A of the first inserted row selected.
            string spec1 = ColumnSpecs(1, iCurrRow);
            ws.Range[spec1].Select();
            b = true;
        }
        catch
        {
        }
        return b;
    }
    /// <summary>
    /// Inserting above the next row places the new rows directly below iCurrRow, on the active
    /// sheet.
    /// </summary>
    public bool AddRowBelow(int iCurrRow, int iNumRighe=1)
    {
        return AddRowAbove(0, iCurrRow + 1, iNumRighe);
    }

    public bool AddRowBelow(int iSheet, int iCurrRow, int iNumRighe=1)
    {
        return AddRowAbove(iSheet, iCurrRow + 1, iNumRighe);
    }

    /// <summary>
    /// Sets only the currency format and, optionally, right alignment. The cell's value is left as
    /// it is.
    /// </summary>
    public bool FormatoCellaValuta(int iRow, int iCol, bool bRightAlign)
    {
        bool b = false;
        try
        {
            string spec = ColumnSpecs(iCol, iRow);
            Excel.Range r = oWB.ActiveSheet.Range[spec];
            r.NumberFormat = "$ #,##0.00";
            if (bRightAlign)
                r.HorizontalAlignment = Excel.XlHAlign.xlHAlignRight;
            b = true;
        }
        catch
        {
        }
        return b;
    }

    /// <summary>
    /// Deletes the whole row on the active sheet, and the rows below move up by one.
    /// </summary>
    public bool DeleteRow(int iRow)
    {
        bool b = false;
        try
        {
            string spec = ColumnSpecs(1, iRow);
            oWB.ActiveSheet.Range[spec].EntireRow.Delete(Type.Missing);
            b = true;
        }
        catch
        {
        }
        return b;
    }

    /// <summary>
    /// The height is in points and applies to the whole row on the active sheet.
    /// </summary>
    public bool SetRowHeight(int iCurrRow, double iHeight)
    {
        if (oWB == null) return false;
        bool b = false;
        try
        {
            string spec = ColumnSpecs(1, iCurrRow);
            oWB.ActiveSheet.Range[spec].EntireRow.RowHeight = iHeight;
            b = true;
        }
        catch
        {
        }
        return b;
    }
    /// <summary>
    /// Stops screen redraws during bulk writes. It must be paired with ResumeLayout, or Excel stays
    /// frozen on screen. Does nothing before Start.
    /// </summary>
    public void SuspendLayout()
    {
        if (oXL != null)
            oXL.ScreenUpdating = false;
    }
    public void ResumeLayout()
    {
        if (oXL != null)
            oXL.ScreenUpdating = true;
    }
    public void Show()
    {
        if (oXL != null)
            oXL.Visible = true;
    }
    /// <summary>
    /// PrintOut with no arguments prints the whole workbook using Excel's current print settings.
    /// </summary>
    public bool Stampa(string sPrinter)
    {
        bool b = false;
        try
        {
            oWB.PrintOut();
            b = true;
        }
        catch
        {
        }
        return b;
    }

    public bool DeleteSheet(int iSheet)
    {
        bool b = false;
        try
        {
            // Alerts are switched off so that Excel deletes the sheet without showing a
            // confirmation dialog.
            oXL.DisplayAlerts = false;
            oWB.Sheets[iSheet].Delete();
            oXL.DisplayAlerts = true;
            b = true;
        }
        catch
        {
        }
        return b;
    }
    /// <summary>
    /// Same as the index overload, but the sheet is named.
    /// </summary>
    public bool DeleteSheet(string sSheet)
    {
        bool b = false;
        try
        {
            oXL.DisplayAlerts = false;
            oWB.Sheets[sSheet].Delete();
            oXL.DisplayAlerts = true;
            b = true;
        }
        catch
        {
        }
        return b;
    }
    public bool CopySheet2End(int iSheet)
    {
        bool b = false;
        try
        {
            // Passing the last sheet as the After argument places the copy at the end of the
            // workbook.
            Excel._Worksheet sheet = oWB.Sheets[iSheet];
            //Copy the existing sheet after the last one
            sheet.Copy(Type.Missing, oWB.Sheets[oWB.Sheets.Count]);
            b = true;
        }
        catch
        {
        }
        return b;
    }
    /// <summary>
    /// Excel rejects a duplicate or invalid sheet name with an exception, which turns into false.
    /// </summary>
    public bool SetSheetName(int iSheet, string sName)
    {
        bool b = false;
        try
        {
            oWB.Sheets[iSheet].Name = sName;
            b = true;
        }
        catch
        {
        }
        return b;
    }

    /// <summary>
    /// A null sSheet means the active sheet.
    /// </summary>
    public bool SelectCell(string sCell, string sSheet=null)
    {
        if (oWB == null) return false;
        bool b = false;
        try
        {
            Excel.Range r = (sSheet == null ? oWB.ActiveSheet : oWB.Sheets[sSheet]).Range[sCell];
            r.Select();
            b = true;
        }
        catch
        {
        }
        return b;
    }
    /// <summary>
    /// Range.Copy with a destination pastes directly. Only the top-left cell of the target is
    /// given, and the pasted block takes the source's size.
    /// </summary>
    public bool CopyAndPasteRange(string sSheetFrom, string sRangeFrom, string sSheet2, int iRow2, int iCol2)
    {
        bool b = false;
        try
        {
            Excel.Range r1 = oWB.Sheets[sSheetFrom].Range[sRangeFrom];
            Excel.Range r2 = oWB.Sheets[sSheet2].Range[ColumnSpecs(iCol2, iRow2)];
            r1.Copy(r2);
            b = true;
        }
        catch
        {
        }
        return b;
    }
    /// <summary>
    /// Adds a horizontal page break above the row of the given cell on the named sheet.
    /// </summary>
    public bool AddPageBreak(string sSheet, int iRow, int iCol)
    {
        bool b = false;
        try
        {
            Excel._Worksheet sheet = oWB.Sheets[sSheet];
            Excel.Range r = sheet.Range[ColumnSpecs(iCol, iRow)];
            sheet.HPageBreaks.Add(r);
            b = true;
        }
        catch
        {
        }
        return b;
    }

    /// <summary>
    /// Copies whole rows iFrom1..iFrom2 and inserts the copies at iTo1..iTo2, pushing the existing
    /// rows there downward.
    /// </summary>
    public bool CopyRows(int iSheet, int iFrom1, int iFrom2, int iTo1, int iTo2)
    {
        bool b = false;
        try
        {
            Excel._Worksheet sh = (iSheet > 0 ? oWB.Sheets[iSheet] : oWB.ActiveSheet);
            Excel.Range r1 = sh.Range[iFrom1.ToString() + ":" + iFrom2.ToString()];
            r1.Select();
            // Copy puts the rows on the clipboard. Insert then inserts those copied cells at the
            // target instead of blank rows.
            r1.Copy();
            Excel.Range r2 = sh.Range[iTo1.ToString() + ":" + iTo2.ToString()];
            r2.Select();
            r2.Insert(Excel.XlInsertShiftDirection.xlShiftDown);
            b = true;
        }
        catch
        {
        }
        return b;
    }
    /// <summary>
    /// Works on the active sheet.
    /// </summary>
    public bool CopyRows( int iFrom1, int iFrom2, int iTo1, int iTo2)
    {
        return CopyRows(0, iFrom1, iFrom2, iTo1,iTo2);
    }

}
