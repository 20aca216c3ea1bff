using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace xbrl2docx.Tests {

  /// <summary>
  /// Runs the built xbrl2docx.exe as the parent program does, on a copy of stubs/notax in a
  /// temporary folder, with an ini of the test's own.
  /// </summary>
  public class Programma : IDisposable {

    public string m_sDir;
    public string m_sNotax;
    public string m_sXbrl;

    public Programma() {

      string s = AppDomain.CurrentDomain.BaseDirectory;
      while (!Directory.Exists(Path.Combine(s, "stubs", "notax")))
        s = Path.GetDirectoryName(s.TrimEnd('/', '\\'));
      string s_src = Path.Combine(s, "stubs", "notax");

      m_sDir = Path.Combine(Path.GetTempPath(), "xbrl2docx-" + Guid.NewGuid().ToString("N"));
      m_sNotax = Path.Combine(m_sDir, "notax");
      foreach (string f in Directory.GetFiles(s_src, "*", SearchOption.AllDirectories)) {

        string t = m_sNotax + f.Substring(s_src.Length);
        Directory.CreateDirectory(Path.GetDirectoryName(t));
        File.Copy(f, t);
      }
      m_sXbrl = File.ReadAllText(Path.Combine(m_sNotax, "esempio.xbrl"));
    }

    public void Dispose() {

      Directory.Delete(m_sDir, true);
    }

    public string Percorso(string s_nome) {

      return Path.Combine(m_sDir, s_nome);
    }

    public string[] Righe(string s_nome) {

      return File.ReadAllLines(Percorso(s_nome));
    }

    /// <summary>
    /// Writes m_sXbrl and an ini with the given lines, then runs the program with a progress
    /// window handle, so that it ends by itself.
    /// </summary>
    public void Esegui(string s_operazione, bool b_docx, string s_ini = null) {

      File.WriteAllText(Percorso("in.xbrl"), m_sXbrl);
      if (s_ini == null)
        s_ini = "file_xbrl=" + Percorso("in.xbrl") + "\ncartella_notax=" + m_sNotax + "\nfile_txt=" + Percorso("out.txt") +
                "\nfile_docx=" + Percorso("out.docx") + "\nfile_html=" + Percorso("out.html") + "\ngenera_docx=" + (b_docx ? 1 : 0) +
                "\noperazione=" + s_operazione + "\n";
      File.WriteAllText(Percorso("in.ini"), "[xbrl2docx]\n" + s_ini + "file_errori=" + Percorso("out.err") + "\nfinestra_progresso=1\ncomando_progresso=7\n");

      ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "xbrl2docx.exe") + "\" -i=" + Percorso("in.ini"));
      psi.UseShellExecute = false;
      psi.RedirectStandardError = true;
      psi.EnvironmentVariables["MONO_IOMAP"] = "all";
      using (Process p = Process.Start(psi)) {

        System.Threading.Tasks.Task<string> t_err = p.StandardError.ReadToEndAsync();
        bool b_fine = p.WaitForExit(120000);
        if (!b_fine)
          p.Kill();
        Assert.True(b_fine, "il programma non si e' chiuso da solo");
        Assert.True(p.ExitCode == 0, t_err.Result);
      }
    }
  }
}
