using System;
using System.IO;
using Word = Microsoft.Office.Interop.Word;

/// <summary>
/// Drives one Word application instance and at most one open document. Tables, rows and cells
/// are 1-based as in Word. Failures are caught and reported as false, "" or 0, never thrown.
/// </summary>
public class WordInterop
{
    private Word.Application oWord;
    private Word.Document oDoc;

    public WordInterop()
    {
    }
    public bool OpenFile(string sFile, bool bVisible)
    {
        try
        {
            if (oWord == null)
            {
                oWord = new Word.Application();
                oWord.Visible = bVisible;
            }
            oDoc = oWord.Documents.Open(sFile);
        }
        catch
        {
            return false;
        }
        return true;
    }
    public bool Save(bool bQuit)
    {
        if (oDoc == null)
            return false;
        try
        {
            oDoc.Save();
            if (bQuit)
            {
                oDoc.Close();
                oDoc = null;
                oWord.Quit();
                oWord = null;
            }
        }
        catch
        {
            return false;
        }
        return true;
    }
    public bool Quit()
    {
        try
        {
            if (oDoc != null)
                oDoc.Close(Word.WdSaveOptions.wdDoNotSaveChanges);
            oDoc = null;
            if (oWord != null)
            {
                oWord.Quit();
                oWord = null;
            }
            return true;
        }
        catch
        {
        }
        return false;
    }
    public int num_of_tables()
    {
        try
        {
            return oDoc.Tables.Count;
        }
        catch
        {
        }
        return 0;
    }

    /// <summary>
    /// The text of cell (1,1) of table iTab, without Word's end-of-cell marks.
    /// </summary>
    public string id_tabella(int iTab)
    {
        try
        {
            return oDoc.Tables[iTab].Cell(1, 1).Range.Text.TrimEnd('\r', '\a').Trim();
        }
        catch
        {
        }
        return "";
    }

    /// <summary>
    /// iRow is 0-based, so the text goes into Word row iRow + 1; iCol is Word's column.
    /// </summary>
    public bool insert_tp_cell(int iTab, int iRow, int iCol, string s)
    {
        try
        {
            oDoc.Tables[iTab].Cell(iRow + 1, iCol).Range.Text = s;
            return true;
        }
        catch
        {
        }
        return false;
    }

    /// <summary>
    /// Adds rows at the bottom, like the last one, until the table has iRows rows. No row is
    /// ever removed.
    /// </summary>
    public bool align_table_rows(int iTab, int iRows)
    {
        try
        {
            Word.Table t = oDoc.Tables[iTab];
            while (t.Rows.Count < iRows)
                t.Rows.Add();
            return true;
        }
        catch
        {
        }
        return false;
    }

    /// <summary>
    /// In Word row iRow + 1 the current value goes into the second-last cell and the previous
    /// one into the last.
    /// </summary>
    public bool insert_bil_row(int iTab, int iRow, string sCurr, string sPrev)
    {
        try
        {
            Word.Row r = oDoc.Tables[iTab].Rows[iRow + 1];
            int iCells = r.Cells.Count;
            r.Cells[iCells - 1].Range.Text = sCurr;
            r.Cells[iCells].Range.Text = sPrev;
            return true;
        }
        catch
        {
        }
        return false;
    }

    /// <summary>
    /// The description takes the place of table iTab: the HTML is written to a temporary file
    /// that is inserted over the table's range. An empty sHtml removes the table. sDes names the
    /// taxonomy item and is the title of the HTML.
    /// </summary>
    public bool insert_td_descr(int iTab, string sDes, string sHtml)
    {
        string sTmp = "";
        try
        {
            Word.Table t = oDoc.Tables[iTab];
            if (sHtml == "")
            {
                t.Delete();
                return true;
            }
            sTmp = Path.GetTempPath() + Guid.NewGuid().ToString() + ".html";
            File.WriteAllText(sTmp, "<html><head><meta charset=\"utf-8\"><title>" + sDes + "</title></head><body>" + sHtml + "</body></html>");
            t.Range.InsertFile(sTmp);
            return true;
        }
        catch
        {
        }
        finally
        {
            if (sTmp != "")
                Base.DeleteFile(sTmp);
        }
        return false;
    }
}
