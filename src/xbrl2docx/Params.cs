using System;
using System.IO;

namespace xbrl2docx {

  /// <summary>
  /// The request of the parent program, read from the ini file given with -i=.
  /// </summary>
  public class Params {

    public string m_sXbrlFile = "";
    public string m_sNotaxDir = "";
    public string m_sOutTxt = "";
    public string m_sOutDocx = "";
    // "" when no HTML file of the descriptions is wanted.
    public string m_sHtmlDesc = "";
    // "analisi_xbrl" for the analysis, anything else for the import.
    public string m_sOperazione = "";
    public bool m_b_genera_docx;
    public bool m_bOleVisible;
    // 0 when there is no progress window.
    public int m_hProgressWnd;
    public int m_hProgressCmd;

    /// <summary>
    /// Reads the key=value lines of the ini; other lines, such as [sections], are skipped. The
    /// error file is set first, so that a missing XBRL or output file is reported there.
    /// </summary>
    public bool load_from_ini(string s_file) {

      StreamReader sr = Base.OpenFile4Read(s_file);
      if (sr == null) {

        Base.m_sErrorText += "file ini " + s_file + " non leggibile\r\n";
        return false;
      }

      string s;
      while ((s = sr.ReadLine()) != null) {

        int i = s.IndexOf('=');
        if (i <= 0)
          continue;

        string s_val = s.Substring(i + 1).Trim();
        switch (s.Substring(0, i).Trim().ToLower()) {

          case "file_xbrl":          m_sXbrlFile = s_val; break;
          case "cartella_notax":     m_sNotaxDir = s_val; break;
          case "file_txt":           m_sOutTxt = s_val; break;
          case "file_docx":          m_sOutDocx = s_val; break;
          case "file_html":          m_sHtmlDesc = s_val; break;
          case "operazione":         m_sOperazione = s_val; break;
          case "genera_docx":        m_b_genera_docx = Base.Atoi(s_val) != 0; break;
          case "word_visibile":      m_bOleVisible = Base.Atoi(s_val) != 0; break;
          case "finestra_progresso": m_hProgressWnd = Base.Atoi(s_val); break;
          case "comando_progresso":  m_hProgressCmd = Base.Atoi(s_val); break;
          case "file_errori":        Base.m_sErrorFile = s_val; break;
        }
      }
      sr.Close();

      if (m_sXbrlFile == "" || m_sOutTxt == "") {

        Base.m_sErrorText += "file xbrl o file di uscita non indicati in " + s_file + "\r\n";
        return false;
      }
      return true;
    }
  }
}
