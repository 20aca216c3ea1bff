/*
 * Runs the built converter end to end through Programma, one test per job: the analysis job, the
 * import job with and without Word output, the reported errors, and the crash or bad-ini path.
 * Each test gets its own temporary copy of the stub folder, freed when its using block ends.
 * Esegui writes the input and ini before each run. Results are read back from out.txt, whose first
 * line is OK or KO for the job, and from out.err, whose first line is OK or KO for the run itself.
 */
using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Xunit;

namespace xbrl2docx.Tests {

  /// <summary>
  /// One test for each job of the program, run as the parent program runs it.
  /// </summary>
  public class LavoriTests {

    [Fact]
    public void analisi_scrive_i_dati_della_societa() {

      using (Programma p = new Programma()) {

        p.Esegui("analisi_xbrl", false);

        // The whole file is compared as one array, so an extra, missing or reordered line fails.
        // Each line holds a key and its values separated by tabs, and the period is given as start
        // and end dates in yyyymmdd form.
        Assert.Equal(new[] { "OK", "#denominazione\tESEMPIO S.R.L.", "#piva\t01234567890", "#codice_fiscale\t01234567890",
                             "#periodo\t20180101\t20181231", "#bilancio\t57", "#taxo\t2018-11-04" }, p.Righe("out.txt"));
        // out.err is written even on success, and its first line must be OK.
        Assert.Equal("OK", p.Righe("out.err")[0]);
      }
    }

    [Fact]
    public void importazione_scrive_anagrafica_bilanci_rendiconto_e_prospetti() {

      using (Programma p = new Programma()) {

        p.Esegui("importa_xbrl", false);

        string[] r = p.Righe("out.txt");
        Assert.Equal("OK", r[0]);
        Assert.Equal("#anagrafica", r[1]);
        Assert.Contains("datianagraficidenominazione;ESEMPIO S.R.L.", r);
        Assert.Contains("datianagraficisocietasociounico;true", r);
        // The three rows after the header must be followed at once by the next section header,
        // which pins the section at exactly three rows.
        int i = Array.IndexOf(r, "#bilancio_ese");
        Assert.Equal(new[] { "TD0001;2;10100;150000;140000", "TD0001;3;10200;500000;480000", "TD0001;4;10300;25000;20000", "#bilancio_abb" },
                     r.Skip(i + 1).Take(4));
        // Here Skip starts at the header itself. No row 3 is expected in this section, so it has
        // no TD0001;3 line, unlike the section above.
        Assert.Equal(new[] { "#bilancio_con", "TD0001;2;30100;150000;140000", "TD0001;4;30300;25000;20000", "#bilancio_mic" },
                     r.Skip(Array.IndexOf(r, "#bilancio_con")).Take(4));
        i = Array.IndexOf(r, "#rdc_1");
        // With no Take, these lines must be the very end of the file. The TP0001 lines are
        // row;column;value, and rows 3 and 4 hold the two tuple entries.
        Assert.Equal(new[] { "#rdc_1", "TD0002;2;21000;30000;28000", "#rdc_2", "TD0002;3;31000;-12000;-10000", "#TP0001",
                             "2;2;150000", "2;3;140000", "3;2;ALFA S.R.L.", "3;3;100000", "4;2;BETA S.P.A.", "4;3;40000",
                             "5;2;25000", "5;3;20000" }, r.Skip(i));
        // With Word output off, no docx may be produced at all.
        Assert.False(File.Exists(p.Percorso("out.docx")));
      }
    }

    /// <summary>
    /// Row and column are 1-based and turned into ElementAt indexes, so asking past the last row or
    /// cell throws.
    /// </summary>
    static string Testo(Table t, int i_riga, int i_col) {

      return t.Elements<TableRow>().ElementAt(i_riga - 1).Elements<TableCell>().ElementAt(i_col - 1).InnerText;
    }

    [Fact]
    public void importazione_con_word_riempie_il_modello() {

      using (Programma p = new Programma()) {

        p.Esegui("importa_xbrl", true);

        Assert.Equal("OK", p.Righe("out.txt")[0]);
        using (WordprocessingDocument d = WordprocessingDocument.Open(p.Percorso("out.docx"), false)) {

          Body b = d.MainDocumentPart.Document.Body;
          // Tables are named by the code in their first cell.
          Table[] t = b.Elements<Table>().ToArray();
          // The description table TD0003 has given way to the imported HTML.
          Assert.Equal(new[] { "TH0001", "TP0001", "TD0001", "TD0002" }, t.Select(x => Testo(x, 1, 1)));

          // Cells are found by fixed position. Rows 7 and 14 show a boolean as SI or NO, and row
          // 21 must be empty.
          Assert.Equal("ESEMPIO S.R.L.", Testo(t[0], 4, 2));
          Assert.Equal("SI", Testo(t[0], 7, 2));
          Assert.Equal("NO", Testo(t[0], 14, 2));
          Assert.Equal("", Testo(t[0], 21, 2));

          // A prospectus row from the text output lands one row lower here. Text 3;2 ALFA becomes
          // row 4 column 2, and text 5;3 20000 becomes row 6 column 3.
          Assert.Equal(6, t[1].Elements<TableRow>().Count());
          Assert.Equal("ALFA S.R.L.", Testo(t[1], 4, 2));
          Assert.Equal("40000", Testo(t[1], 5, 3));
          Assert.Equal("20000", Testo(t[1], 6, 3));

          // The same one-row offset holds for TD0001 row 3: the current value 500000 goes in
          // column 2 and the previous value 480000 in column 3.
          Assert.Equal("500000", Testo(t[2], 4, 2));
          Assert.Equal("480000", Testo(t[2], 4, 3));
          Assert.Equal("-12000", Testo(t[3], 4, 2));

          // There must be exactly one altChunk, placed between the two named paragraphs. Its part
          // holds the imported HTML, whose header row now uses td cells.
          AltChunk a = b.Elements<AltChunk>().Single();
          Assert.Equal("Partecipazioni", a.PreviousSibling().InnerText);
          Assert.Equal("Fine della nota integrativa", a.NextSibling().InnerText);
          using (StreamReader sr = new StreamReader(d.MainDocumentPart.GetPartById(a.Id).GetStream()))
            Assert.Contains("<tr><td>Societa</td><td>Quota</td></tr><tr><td>ALFA S.R.L.</td>", sr.ReadToEnd());
        }
        // The HTML is also saved to its own file, headed by the table code and the item name.
        string s_html = File.ReadAllText(p.Percorso("out.html"));
        Assert.StartsWith("<div><p><b>TD0003 - <i>notaintegrativapartecipazioni</i></b></p>", s_html);
      }
    }

    [Theory]
    [InlineData("", "Errore di sintassi nel file xbrl")]
    [InlineData("radice", "formato file xbrl non valido")]
    [InlineData("periodi", "periodi esercizio non presenti")]
    [InlineData("bilancio", "bilancio xyz non supportato")]
    [InlineData("tassonomia", "tassonomia 2015-11-04 non supportata")]
    [InlineData("taxo", "dati descrizione tassonomia 2018-11-04 non presenti")]
    [InlineData("modello", "errore nella copia del file")]
    public void ogni_errore_scrive_ko_e_il_messaggio(string s_caso, string s_msg) {

      using (Programma p = new Programma()) {

        string s_taxo = Path.Combine(p.m_sNotax, "Modelli", "NotaXbrl", "taxo-2018-11-04");
        switch (s_caso) {

          // Cutting the file to 400 characters leaves the XML unclosed.
          case "": p.m_sXbrl = p.m_sXbrl.Substring(0, 400); break;
          case "radice": p.m_sXbrl = p.m_sXbrl.Replace("<xbrl ", "<documento ").Replace("</xbrl>", "</documento>"); break;
          // Both items move to a context id that names no period, so no period can be found.
          case "periodi": p.m_sXbrl = p.m_sXbrl.Replace("\"c1_d\">ESEMPIO", "\"ctx\">ESEMPIO").Replace("\"c1_d\">0123", "\"ctx\">0123"); break;
          case "bilancio": p.m_sXbrl = p.m_sXbrl.Replace("itcc-ci-ese-", "itcc-ci-xyz-"); break;
          case "tassonomia": p.m_sXbrl = p.m_sXbrl.Replace("-2018-11-04.xsd", "-2015-11-04.xsd"); break;
          case "taxo": File.Delete(Path.Combine(s_taxo, "taxo.csv")); break;
          case "modello": File.Delete(Path.Combine(p.m_sNotax, "Modelli", "DOCSTGEN", "NOTAD57_6.DOCX")); break;
        }
        // Word output is on so that the run reaches the template copy.
        p.Esegui("importa_xbrl", true);

        string[] r = p.Righe("out.txt");
        Assert.Equal("KO", r[0]);
        Assert.StartsWith(s_msg, r[1]);
        Assert.Equal(new[] { "OK" }, p.Righe("out.err"));
      }
    }

    [Fact]
    public void un_eccezione_o_un_ini_incompleto_finiscono_nel_file_degli_errori() {

      using (Programma p = new Programma()) {

        // Removing this folder makes the run throw, so out.err gets KO and a message that names
        // the folder.
        Directory.Delete(Path.Combine(p.m_sNotax, "Modelli", "NotaXbrl", "taxo-2018-11-04", "taxo-prospetti"), true);
        p.Esegui("importa_xbrl", false);
        string[] r = p.Righe("out.err");
        Assert.Equal("KO", r[0]);
        Assert.Contains("taxo-prospetti", r[1]);

        // The ini has only file_xbrl. Esegui still appends the error file and progress keys, so
        // the same out.err is overwritten with the missing-settings message.
        p.Esegui("", false, "file_xbrl=" + p.Percorso("in.xbrl") + "\n");
        Assert.Equal(new[] { "KO", "file xbrl o file di uscita non indicati in " + p.Percorso("in.ini") }, p.Righe("out.err"));
      }
    }
  }
}
