/*
 * Entry point. It joins the arguments after the program path into one string. With no arguments it
 * shows an information box; with "-i=<ini path>" it loads the settings and runs the import form.
 * Exception messages are added to Base.m_sErrorText, and when an error file is set, "OK" or "KO"
 * plus the errors is written there.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography;

namespace xbrl2docx {
  static class Program {
        
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main() {

      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      
      string s_cmd = "";
      string[] a = Environment.GetCommandLineArgs();
      // Index 0 is the program path, so the loop starts at 1.
      for (int iCnt = 1; iCnt < a.Count(); ++iCnt) {
        s_cmd += a[iCnt] + " ";
      }

      s_cmd = s_cmd.Trim();
      try {

        if (s_cmd == "") {

          MessageBox.Show("Importazione documenti xbrl", "xbrl2docx", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        else if (s_cmd.StartsWith("-i=")) {

          // Il file ini deve avere percorso e file completo
          Params p = new Params();
          if (p.load_from_ini(s_cmd.Substring(3).Trim())) {

            Application.Run(new FormImporta(ref p));
          }        
        }

      } catch (Exception e) {

        Base.m_sErrorText += e.Message + "\r\n";
      }

      if (Base.m_sErrorFile != null) {

        if (Base.m_sErrorText != "")
          File.WriteAllText(Base.m_sErrorFile, "KO\r\n" + Base.m_sErrorText);
        else
          File.WriteAllText(Base.m_sErrorFile, "OK\r\n");
      }
    }
  }
}
