/*
 * Drives ExcelInterop end to end against a two-sheet .xlsx that the constructor writes to a
 * temporary file and Dispose deletes; xUnit makes a new instance for each test, so each test
 * starts from the same workbook. Most tests open it through Apri, call interop methods, save with
 * Save(true), then reopen the file directly with DocumentFormat.OpenXml through Salvato, which
 * also validates it. Foglio, Cella, Valore, Formato, CodiceFormato and Carattere walk from a sheet
 * name and cell reference to that cell's value, cell format, number-format code and font in the
 * saved file.
 */
using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using Xunit;
using X = DocumentFormat.OpenXml.Spreadsheet;

namespace xbrl2docx.Tests {

  /// <summary>
  /// ExcelInterop through the Excel stand-in, on an .xlsx that the test makes; the saved file is
  /// read back through DocumentFormat.OpenXml.
  /// </summary>
  public class ExcelInteropTests : IDisposable {

    /// <summary>
    /// A new name for each instance, so tests running side by side do not share a file.
    /// </summary>
    readonly string m_sFile = Path.Combine(Path.GetTempPath(), "xbrl2docx-" + Guid.NewGuid().ToString("N") + ".xlsx");

    public ExcelInteropTests() {

      // Foglio1: A1 "a", A2..A4 "r2".."r4", B2 "x", D5 the number 5; Foglio2: A1 "f2".
      using (SpreadsheetDocument doc = SpreadsheetDocument.Create(m_sFile, SpreadsheetDocumentType.Workbook)) {

        WorkbookPart wbp = doc.AddWorkbookPart();
        wbp.Workbook = new X.Workbook(new X.Sheets());
        Foglio(wbp, "Foglio1", new X.Row(Testo("A1", "a")) { RowIndex = 1 }, new X.Row(Testo("A2", "r2"), Testo("B2", "x")) { RowIndex = 2 },
               new X.Row(Testo("A3", "r3")) { RowIndex = 3 }, new X.Row(Testo("A4", "r4")) { RowIndex = 4 },
               new X.Row(new X.Cell(new X.CellValue("5")) { CellReference = "D5" }) { RowIndex = 5 });
        Foglio(wbp, "Foglio2", new X.Row(Testo("A1", "f2")) { RowIndex = 1 });
      }
    }

    static X.Cell Testo(string s_ref, string s) {

      // Text is stored as an inline string, the form Valore reads first.
      return new X.Cell(new X.InlineString(new X.Text(s))) { CellReference = s_ref, DataType = X.CellValues.InlineString };
    }

    static void Foglio(WorkbookPart wbp, string s_nome, params X.Row[] righe) {

      WorksheetPart wsp = wbp.AddNewPart<WorksheetPart>();
      wsp.Worksheet = new X.Worksheet(new X.SheetData(righe));
      X.Sheets s = wbp.Workbook.Sheets;
      // SheetId follows the count of sheets already listed, giving 1 for Foglio1 and 2 for
      // Foglio2; Id links the sheet to its worksheet part.
      s.AppendChild(new X.Sheet { Id = wbp.GetIdOfPart(wsp), SheetId = (uint)s.ChildElements.Count + 1, Name = s_nome });
    }

    public void Dispose() {

      // The .txt that Stampa writes is deleted by the test that makes it; only the workbook is
      // removed here.
      File.Delete(m_sFile);
    }

    ExcelInterop Apri() {

      ExcelInterop xl = new ExcelInterop();
      // Fails the test at once if the file cannot be opened, so callers can use the returned
      // instance directly.
      Assert.True(xl.OpenFile(m_sFile, false));
      return xl;
    }

    // The saved file, checked against the format's schema.
    SpreadsheetDocument Salvato() {

      SpreadsheetDocument doc = SpreadsheetDocument.Open(m_sFile, false);
      // Any error the validator reports fails the test; the document is left open for the caller
      // to dispose.
      Assert.Empty(new OpenXmlValidator().Validate(doc));
      return doc;
    }

    static X.Worksheet Foglio(SpreadsheetDocument doc, string s_nome) {

      // Single throws if no sheet, or more than one sheet, has that name.
      X.Sheet s = doc.WorkbookPart.Workbook.Sheets.Elements<X.Sheet>().Single(x => x.Name == s_nome);
      return ((WorksheetPart)doc.WorkbookPart.GetPartById(s.Id)).Worksheet;
    }

    static X.Cell Cella(X.Worksheet ws, string s_ref) {

      // Gives null when the cell is absent; two cells with the same reference would make
      // SingleOrDefault throw.
      return ws.Descendants<X.Cell>().SingleOrDefault(c => c.CellReference == s_ref);
    }

    static string Valore(X.Worksheet ws, string s_ref) {

      X.Cell c = Cella(ws, s_ref);
      // Takes the inline string's text if there is one, else CellValue's text, else null; for a
      // shared string this would be its index, not its text.
      return c == null ? null : c.InlineString != null ? c.InlineString.InnerText : c.CellValue == null ? null : c.CellValue.Text;
    }

    static X.CellFormat Formato(SpreadsheetDocument doc, X.Cell c) {

      // A cell with no StyleIndex uses cell format 0.
      return doc.WorkbookPart.WorkbookStylesPart.Stylesheet.CellFormats.Elements<X.CellFormat>().ElementAt(c.StyleIndex == null ? 0 : (int)c.StyleIndex.Value);
    }

    static string CodiceFormato(SpreadsheetDocument doc, X.Cell c) {

      uint id = Formato(doc, c).NumberFormatId;
      // Only custom codes are found: a built-in id with no NumberingFormat entry makes Single
      // throw.
      return doc.WorkbookPart.WorkbookStylesPart.Stylesheet.NumberingFormats.Elements<X.NumberingFormat>().Single(n => n.NumberFormatId == id).FormatCode;
    }

    static X.Font Carattere(SpreadsheetDocument doc, X.Cell c) {

      return doc.WorkbookPart.WorkbookStylesPart.Stylesheet.Fonts.Elements<X.Font>().ElementAt((int)Formato(doc, c).FontId.Value);
    }

    [Fact]
    public void apre_mostra_stampa_salva_ed_esce() {

      ExcelInterop xl = Apri();
      xl.Show();
      xl.SuspendLayout();
      xl.ResumeLayout();
      Assert.True(xl.SetCellValue(1, 1, "stampato"));
      Assert.True(xl.Stampa(""));
      // Stampa writes the used area of Foglio1, rows 1 to 5 and columns A to D, as tab-separated
      // lines, with empty cells as empty fields, to a file next to the workbook. The file is named
      // by replacing the extension, so xbrl2docx-<guid>.xlsx becomes xbrl2docx-<guid>.Foglio1.txt.
      Assert.Equal(new[] { "stampato\t\t\t", "r2\tx\t\t", "r3\t\t\t", "r4\t\t\t", "\t\t\t5" },
                   File.ReadAllLines(Path.ChangeExtension(m_sFile, ".Foglio1.txt")));
      File.Delete(Path.ChangeExtension(m_sFile, ".Foglio1.txt"));
      Assert.True(xl.Save(true));
      // With no workbook open after Save(true), Save(false) gives false, as every call does before
      // OpenFile.
      Assert.False(xl.Save(false));

      // After Save(true) and after Quit, the same instance starts Excel again.
      Assert.True(xl.OpenFile(m_sFile, false));
      Assert.Equal("stampato", xl.GetCellValue(1, 1));
      // This change is made before Quit and never saved, so the reopened file still holds
      // stampato.
      Assert.True(xl.SetCellValue(1, 1, "non salvato"));
      Assert.True(xl.Quit());
      Assert.True(xl.OpenFile(m_sFile, false));
      Assert.Equal("stampato", xl.GetCellValue(1, 1));
      xl.Quit();
      using (SpreadsheetDocument doc = Salvato())
        Assert.Equal("stampato", Valore(Foglio(doc, "Foglio1"), "A1"));
    }

    [Fact]
    public void legge_fogli_area_usata_e_valori() {

      ExcelInterop xl = Apri();
      int r0, c0, nr, nc;

      Assert.Equal(2, xl.NumeroSheets());
      Assert.True(xl.RigheColonne(1, out r0, out c0, out nr, out nc));
      // The used area of sheet 1 runs from A1 to D5: r0 and c0 are 1 and 1, nr and nc are 5 and 4.
      Assert.Equal(new[] { 1, 1, 5, 4 }, new[] { r0, c0, nr, nc });
      Assert.Equal("x", xl.GetCellValue(2, 2));
      // Numbers come back as text.
      Assert.Equal("5", xl.GetCellValue(5, 4));
      // Outside the used area the value is null, while before OpenFile GetCellValue gives an empty
      // string.
      Assert.Null(xl.GetCellValue(9, 9));
      xl.Quit();
    }

    [Fact]
    public void scrive_valori_formati_bordi_e_unioni() {

      ExcelInterop xl = Apri();
      double h;
      Assert.True(xl.SetCellValue("C1", "testo"));
      // Colours are 0x00BBGGRR, so 0x0000FF is red and the saved font has RGB FFFF0000, as checked
      // below.
      Assert.True(xl.SetSheetCellValue("Foglio2", 2, 1, "rosso", 0x0000FF));
      Assert.True(xl.SetSheetCellValue("Foglio2", 3, 1, "semplice"));
      Assert.True(xl.SetCellValueWithAlign(6, 1, "destra", 2));
      Assert.True(xl.SetCellValueWithIndent(6, 2, "rientro", 3));
      // With a sheet number first, the formula goes to Foglio2, row 6, column 3, that is C6; the
      // leading = is not kept in the file.
      Assert.True(xl.SetCellFormula(2, 6, 3, "=D5*2"));
      Assert.True(xl.SetCellFormula(6, 4, "=SUM(D1:D5)"));
      // The argument is in percent: 12.5 is stored as 0.125 with the format 0.00%.
      Assert.True(xl.SetCellPercentValue(7, 1, 12.5));
      // The resulting code has empty second and third sections, so negative and zero values show
      // nothing.
      Assert.True(xl.SetCellValutaValue(7, 2, 1234.5, true, "€ ", true));
      Assert.True(xl.SetCellValutaValue("Foglio2", 4, 1, 10, false, null));
      // The value 1234.6 is stored unrounded and only the format #,##0 is set, so rounding happens
      // in display alone.
      Assert.True(xl.SetCellIntValue(7, 3, 1234.6, true));
      // Only the format is set on D7: the saved cell has the $ code and no value.
      Assert.True(xl.FormatoCellaValuta(7, 4, false));
      // On A8 this gives thin left and top borders with theme colour 1 and no right or bottom
      // border, as checked below.
      Assert.True(xl.SetCellBorders(8, 1, 1, 1, 0, -1));
      // The first colour, 0x00FF00, becomes the green fill FF00FF00, and the second, 0xFF0000,
      // becomes the blue font FF0000FF, since the bytes are reordered from 0x00BBGGRR to FFRRGGBB.
      Assert.True(xl.SetCellValue(8, 2, "grassetto", 0x00FF00, 0xFF0000, true, false, 1, false));
      Assert.True(xl.SetCellValue(8, 3, "corsivo", false, true, 0, true));
      Assert.True(xl.SetSheetCellValue(1, 9, 1, "una riga di testo da andare a capo", 0xFFFFFF, 0, false, false, -1, out h));
      // The out value is the row height the text needs when wrapped in column A, where A9 is saved
      // with WrapText.
      Assert.Equal(75, h);
      Assert.True(xl.SetCellValueAnHeight(10, 1, "unita su tre colonne larghe", 0xFFFFFF, 0, false, false, 1, 2, false, out h));
      // Wrapped at the three columns' width, the text takes two lines.
      Assert.Equal(30, h);
      // The saved file lists merges in the order they were made: A10:C10 from SetCellValueAnHeight
      // first, then A11:B11.
      Assert.True(xl.AccorpaCelle(11, 1, 11, 2));
      // Hides column E of sheet 1; the saved Column element starting at 5 carries Hidden.
      Assert.True(xl.ShowColumn(1, "E1", false));
      Assert.True(xl.Save(true));

      using (SpreadsheetDocument doc = Salvato()) {

        X.Worksheet ws = Foglio(doc, "Foglio1");
        Assert.Equal("testo", Valore(ws, "C1"));
        Assert.Equal(X.HorizontalAlignmentValues.Right, Formato(doc, Cella(ws, "A6")).Alignment.Horizontal.Value);
        Assert.Equal(3u, Formato(doc, Cella(ws, "B6")).Alignment.Indent.Value);
        Assert.Equal("D5*2", Cella(Foglio(doc, "Foglio2"), "C6").CellFormula.Text);
        Assert.Equal("SUM(D1:D5)", Cella(ws, "D6").CellFormula.Text);
        Assert.Equal("0.125", Valore(ws, "A7"));
        Assert.Equal("0.00%", CodiceFormato(doc, Cella(ws, "A7")));
        Assert.Equal("€ #,##0.00;;", CodiceFormato(doc, Cella(ws, "B7")));
        Assert.Equal("#,##0", CodiceFormato(doc, Cella(ws, "C7")));
        Assert.Equal("1234.6", Valore(ws, "C7"));
        Assert.Equal("$ #,##0.00", CodiceFormato(doc, Cella(ws, "D7")));
        // D7 was only formatted, never given a value.
        Assert.Null(Valore(ws, "D7"));

        X.Border b = doc.WorkbookPart.WorkbookStylesPart.Stylesheet.Borders.Elements<X.Border>().ElementAt((int)Formato(doc, Cella(ws, "A8")).BorderId.Value);
        Assert.Equal(X.BorderStyleValues.Thin, b.LeftBorder.Style.Value);
        Assert.Equal(1u, b.LeftBorder.Color.Theme.Value);
        Assert.Equal(X.BorderStyleValues.Thin, b.TopBorder.Style.Value);
        Assert.Null(b.RightBorder.Style);
        Assert.Null(b.BottomBorder.Style);

        X.Cell c = Cella(ws, "B8");
        Assert.NotNull(Carattere(doc, c).Bold);
        Assert.Equal("FF0000FF", Carattere(doc, c).Color.Rgb.Value);
        X.Fill f = doc.WorkbookPart.WorkbookStylesPart.Stylesheet.Fills.Elements<X.Fill>().ElementAt((int)Formato(doc, c).FillId.Value);
        Assert.Equal("FF00FF00", f.PatternFill.ForegroundColor.Rgb.Value);
        Assert.NotNull(Carattere(doc, Cella(ws, "C8")).Italic);
        Assert.Equal("FFFF0000", Carattere(doc, Cella(Foglio(doc, "Foglio2"), "A2")).Color.Rgb.Value);
        Assert.Equal("#,##0.00", CodiceFormato(doc, Cella(Foglio(doc, "Foglio2"), "A4")));

        Assert.True(Formato(doc, Cella(ws, "A9")).Alignment.WrapText.Value);
        Assert.Equal(new[] { "A10:C10", "A11:B11" }, ws.Descendants<X.MergeCell>().Select(m => m.Reference.Value));
        // Min 5 is column E.
        X.Column e = ws.Descendants<X.Column>().Single(x => x.Min == 5);
        Assert.True(e.Hidden.Value);
      }
    }

    [Fact]
    public void inserisce_elimina_copia_raggruppa_righe_e_ne_cambia_l_altezza() {

      ExcelInterop xl = Apri();
      // Rows: 1 a, 2 r2/x, 3 r3, 4 r4, 5 D5.
      Assert.True(xl.AddRowAbove(0, 2, 2));
      // 1 a, 2-3 new, 4 r2, 5 r3, 6 r4, 7 D5.
      Assert.True(xl.AddRowBelow(5));
      Assert.True(xl.AddRowBelow(1, 6, 0));
      // 1 a, 2-3 new, 4 r2, 5 r3, 6 new, 7 r4, 8 D5.
      Assert.True(xl.DeleteRow(2));
      // 1 a, 2 new, 3 r2, 4 r3, 5 new, 6 r4, 7 D5.
      Assert.True(xl.SetRowHeight(3, 30));
      // The copies are inserted at rows 6 and 7, pushing r4 and D5 down two rows, and row 3's
      // height of 30 goes with them to row 6.
      Assert.True(xl.CopyRows(3, 4, 6, 7));
      // 1 a, 2 new, 3 r2, 4 r3, 5 new, 6 r2 (copy), 7 r3 (copy), 8 r4, 9 D5.
      Assert.True(xl.GroupRows(8, 9));
      // A range given from 3 down to 2 still returns true, but the saved file has outline levels
      // only on rows 8 and 9.
      Assert.True(xl.GroupRows(3, 2));
      Assert.True(xl.Save(true));

      using (SpreadsheetDocument doc = Salvato()) {

        X.Worksheet ws = Foglio(doc, "Foglio1");
        Assert.Equal(new[] { "a", "r2", "r3", "r2", "r3", "r4" }, ws.Descendants<X.Cell>().Where(c => c.CellReference.Value.StartsWith("A")).Select(c => c.InnerText));
        // The references show the shifts: B3 holds x, B6 its copy and D9 the old D5, while the new
        // rows 2 and 5 have no cells.
        Assert.Equal(new[] { "A1", "A3", "B3", "A4", "A6", "B6", "A7", "A8", "D9" }, ws.Descendants<X.Cell>().Select(c => c.CellReference.Value));
        X.Row[] r = ws.Descendants<X.Row>().ToArray();
        Assert.Equal(new[] { 30.0, 30.0 }, r.Where(x => x.CustomHeight != null).Select(x => x.Height.Value));
        Assert.Equal(new uint[] { 3, 6 }, r.Where(x => x.CustomHeight != null).Select(x => x.RowIndex.Value));
        Assert.Equal(new uint[] { 8, 9 }, r.Where(x => x.OutlineLevel != null).Select(x => x.RowIndex.Value));
      }
    }

    [Fact]
    public void attiva_seleziona_copia_rinomina_ed_elimina_fogli() {

      ExcelInterop xl = Apri();
      Assert.True(xl.SetActiveSheet(2, "B2"));
      Assert.True(xl.SelectCell("C3"));
      // Only a cell of the active sheet can be selected.
      Assert.False(xl.SelectCell("A1", "Foglio1"));
      // Writes B1 of the active sheet, Foglio2, not of Foglio1.
      Assert.True(xl.SetCellValue(1, 2, "sul secondo"));
      Assert.True(xl.CopySheet2End(1));
      // The copy goes after the last sheet.
      Assert.True(xl.SetSheetName(3, "Copia"));
      // A1:B2 of Copia is pasted with its top-left corner at row 5, column 3, so a, r2 and x land
      // in C5, C6 and D6.
      Assert.True(xl.CopyAndPasteRange("Copia", "A1:B2", "Foglio2", 5, 3));
      // The break at row 4 of Foglio2 is saved with Id 3, checked below.
      Assert.True(xl.AddPageBreak("Foglio2", 4, 1));
      // Deleting Foglio1 leaves Foglio2 and Copia; deleting sheet 2, Copia, leaves one sheet, and
      // the last sheet cannot be deleted.
      Assert.True(xl.DeleteSheet("Foglio1"));
      Assert.True(xl.DeleteSheet(2));
      Assert.False(xl.DeleteSheet(1));
      Assert.True(xl.Save(true));

      using (SpreadsheetDocument doc = Salvato()) {

        Assert.Equal(new[] { "Foglio2" }, doc.WorkbookPart.Workbook.Sheets.Elements<X.Sheet>().Select(s => s.Name.Value));
        X.Worksheet ws = Foglio(doc, "Foglio2");
        Assert.Equal(new[] { "f2", "sul secondo", "a", "r2", "x" }, ws.Descendants<X.Cell>().Select(c => c.InnerText));
        Assert.Equal("x", Valore(ws, "D6"));
        Assert.Equal(3u, ws.Descendants<X.Break>().Single().Id.Value);
      }
    }

    [Fact]
    public void converte_colonne_riferimenti_e_numeri() {

      ExcelInterop xl = new ExcelInterop();
      // Z is 26, and AA is 1 × 26 + 1 = 27; names are read regardless of case.
      Assert.Equal(new[] { "Z", "AA", "AB" }, new[] { 26, 27, 28 }.Select(ExcelInterop.GetColNameFromIndex));
      Assert.Equal(new[] { 26, 27, 28 }, new[] { "Z", "aa", "AB" }.Select(ExcelInterop.GetColNumberFromName));
      Assert.Equal("", ExcelInterop.GetColNameFromIndex(0));
      // Column then row: 28 and 5 give AB5; with four numbers, (1, 2) and (3, 4) are the corners
      // A2 and C4.
      Assert.Equal("AB5", xl.ColumnSpecs(28, 5));
      Assert.Equal("A2:C4", xl.ColumnSpecs(1, 2, 3, 4));
      // As the asserts show, with both a dot and a comma the dot is taken as thousands separator
      // and the comma as decimal point. A dot alone still gives 12.5, and text that is no number
      // gives 0.
      Assert.Equal(1234.56, xl.ValueOfNumericString("1.234,56"));
      Assert.Equal(12.5, xl.ValueOfNumericString("12.5"));
      Assert.Equal(0, xl.ValueOfNumericString("abc"));
    }

    [Fact]
    public void prima_di_openfile_ogni_chiamata_da_false() {

      ExcelInterop xl = new ExcelInterop();
      int a, b, c, d;
      double h;
      Assert.Equal(0, xl.NumeroSheets());
      Assert.Equal("", xl.GetCellValue(1, 1));
      // NumeroSheets gives 0 and GetCellValue an empty string; every other call listed here must
      // return false.
      Assert.All(new Func<bool>[] {
        () => xl.Save(false), () => xl.RigheColonne(0, out a, out b, out c, out d), () => xl.SetActiveSheet(1),
        () => xl.SetCellValue(1, 1, "v"), () => xl.GroupRows(1, 2), () => xl.SetSheetCellValue("F", 1, 1, "v"),
        () => xl.SetSheetCellValue("F", 1, 1, "v", 1), () => xl.SetCellValueWithAlign(1, 1, "v", 0),
        () => xl.SetCellValueWithIndent(1, 1, "v", 1), () => xl.SetCellFormula(1, 1, "=1"), () => xl.SetCellPercentValue(1, 1, 1),
        () => xl.SetCellValutaValue(1, 1, 1), () => xl.SetCellValutaValue("F", 1, 1, 1), () => xl.SetCellIntValue(1, 1, 1, true),
        () => xl.ShowColumn(0, "A1", true), () => xl.SetSheetCellValue(0, 1, 1, "v", 0, 0, false, false, 0, out h),
        () => xl.SetCellBorders(1, 1, 1, 1, 1, 1), () => xl.SetCellValue(1, 1, "v", 0, 0, false, false, 0, false),
        () => xl.SetCellValue(1, 1, "v", false, false, 0, false), () => xl.SetCellValueAnHeight(1, 1, "v", 0, 0, false, false, 0, 1, false, out h),
        () => xl.AccorpaCelle(1, 1, 1, 2), () => xl.AddRowAbove(0, 1), () => xl.AddRowBelow(1), () => xl.FormatoCellaValuta(1, 1, true),
        () => xl.DeleteRow(1), () => xl.SetRowHeight(1, 10), () => xl.Stampa(""), () => xl.DeleteSheet(1), () => xl.DeleteSheet("F"),
        () => xl.CopySheet2End(1), () => xl.SetSheetName(1, "N"), () => xl.SelectCell("A1"), () => xl.CopyAndPasteRange("F", "A1", "G", 1, 1),
        () => xl.AddPageBreak("F", 1, 1), () => xl.CopyRows(1, 1, 2, 2) }, f => Assert.False(f()));
    }
  }
}
