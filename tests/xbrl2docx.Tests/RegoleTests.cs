/*
 * Exercises the program's classes directly: context lookup, filling taxonomy values from parsed
 * XML, row numbering in prospectus tables, and, through a full run, the cleanup of HTML table
 * headers. Nodo and Form build a parsed tree and an import form with default Params for the tests
 * that call these classes directly.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Xunit;

namespace xbrl2docx.Tests {

  /// <summary>
  /// The rules that the jobs rest on, through the program's own classes.
  /// </summary>
  public class RegoleTests {

    static xmlnode Nodo(string s_xml) {

      XmlReader r = XmlReader.Create(new StringReader(s_xml));
      return xmlnode.create(ref r);
    }

    static FormImporta Form() {

      Params p = new Params();
      return new FormImporta(ref p);
    }

    /// <summary>
    /// The contexts use two id styles: a year style (I_2018/D_2018) and other names (Ab_d,
    /// I_Cor/D_Cor). Each comes in instant and duration pairs.
    /// </summary>
    const string s_contesti =
      "<context id='I_2018'><period><instant>2018-12-31</instant></period></context>" +
      "<context id='D_2018'><period><startDate>2018-01-01</startDate><endDate>2018-12-31</endDate></period></context>" +
      "<context id='Ab_d'><period><startDate>2017-02-01</startDate><endDate>2018-01-31</endDate></period></context>" +
      "<context id='I_Cor'><period><instant>2019-12-31</instant></period></context>" +
      "<context id='D_Cor'><period><startDate>2019-01-01</startDate><endDate>2019-12-31</endDate></period></context>";

    /// <summary>
    /// An item's contextRef chooses the pair, which comes back lower-cased. For example, 'Ab_i'
    /// gives ab_d and ab_i, with the start date 2017-02-01 taken from Ab_d. An unknown 'ctx' gives
    /// false and empty strings.
    /// </summary>
    [Theory]
    [InlineData("<itcc-ci:DatiAnagraficiDenominazione contextRef='D_2018'>X</itcc-ci:DatiAnagraficiDenominazione>", "d_2018", "i_2018", "2018-01-01")]
    [InlineData("<itcc-ci:DatiAnagraficiPartitaIva contextRef='Ab_i'>1</itcc-ci:DatiAnagraficiPartitaIva>", "ab_d", "ab_i", "2017-02-01")]
    [InlineData("<itcc-ci:DatiAnagraficiDenominazione contextRef='I_Cor'>X</itcc-ci:DatiAnagraficiDenominazione>", "d_cor", "i_cor", "2019-01-01")]
    [InlineData("<itcc-ci:DatiAnagraficiPartitaIva contextRef='ctx'>1</itcc-ci:DatiAnagraficiPartitaIva>", "", "", "")]
    public void reperisci_date_contesto_con_i_due_stili_di_id(string s_voce, string s_d, string s_i, string s_ini) {

      xmlnode n = Nodo("<xbrl xmlns:itcc-ci='x'>" + s_contesti + s_voce + "</xbrl>");
      string ctx_d, ctx_i, s_date_ini, s_date_end;

      bool b = Form().reperisci_date_contesto(ref n, out ctx_d, out ctx_i, out s_date_ini, out s_date_end);

      Assert.Equal(s_ini != "", b);
      Assert.Equal(s_d, ctx_d);
      Assert.Equal(s_i, ctx_i);
      Assert.Equal(s_ini, s_date_ini);
    }

    /// <summary>
    /// 'C1_D' must match c1_d, so contexts are compared without regard to case. Each tuple fills
    /// one tab-separated slot, with A and C current and B previous. Totale with no contextRef still
    /// becomes the current value. The empty c1_d Sede leaves Roma in place.
    /// </summary>
    [Fact]
    public void popola_valori_taxo_riempie_gli_slot_delle_tuple_e_i_valori_precedenti() {

      taxo t = new taxo();
      foreach (string s in new[] { "datianagraficisede", "part", "partnome", "totale" })
        t.p_voci.Add(new voce_taxo(s));
      anagrafica_nota a = new anagrafica_nota();
      xmlnode n = Nodo("<xbrl xmlns:itcc-ci='x'>" +
        "<itcc-ci:Part><itcc-ci:PartNome contextRef='C1_D'>A</itcc-ci:PartNome></itcc-ci:Part>" +
        "<itcc-ci:Part><itcc-ci:PartNome contextRef='c0_d'>B</itcc-ci:PartNome></itcc-ci:Part>" +
        "<itcc-ci:Part><itcc-ci:PartNome contextRef='c1_i'>C</itcc-ci:PartNome></itcc-ci:Part>" +
        "<itcc-ci:Totale contextRef='c0_i'>5</itcc-ci:Totale><itcc-ci:Totale>7</itcc-ci:Totale>" +
        "<itcc-ci:DatiAnagraficiSede contextRef='c0_d'>Roma</itcc-ci:DatiAnagraficiSede>" +
        "<itcc-ci:DatiAnagraficiSede contextRef='c1_d'></itcc-ci:DatiAnagraficiSede></xbrl>");

      Form().popola_valori_taxo(ref t, ref a, ref n, "c1_d", "c1_i");

      voce_taxo v = t.find("partnome");
      Assert.Equal("A\t\tC", v.s_value);
      Assert.Equal("\tB\t", v.s_prec_value);
      Assert.Equal(3, v.i_numero_tupla);
      Assert.Equal("7", t.find("totale").s_value);
      Assert.Equal("5", t.find("totale").s_prec_value);
      Assert.Equal("Roma", a.valore_voce("DatiAnagraficiSede"));
    }

    /// <summary>
    /// The writer is flushed before the bytes are read, and \r is removed so the expected text can
    /// use \n only.
    /// </summary>
    static string Scrivi(prospetto_nota pn) {

      MemoryStream ms = new MemoryStream();
      StreamWriter sw = new StreamWriter(ms);
      pn.write_2_file(sw);
      sw.Flush();
      return Encoding.UTF8.GetString(ms.ToArray()).Replace("\r", "");
    }

    /// <summary>
    /// The three-slot tuple at row 3 takes rows 3 to 5, and its empty middle slot writes nothing.
    /// The rows given as 1003 and 1006 come out as 6 and 7, row 2 stays 2, and the highest row
    /// count becomes 8.
    /// </summary>
    [Fact]
    public void prospetto_nota_rinumera_le_righe_dopo_la_tupla() {

      prospetto_nota pn = new prospetto_nota();
      voce_taxo t = new voce_taxo("t");
      t.p_prospetti.Add(new prospetto { s_tp = "TP0001", i_riga = 3, i_colonna = 2 });
      t.s_value = "a\t\tc";
      t.s_prec_value = "\t\t";
      t.i_numero_tupla = 3;
      pn.push_voce(t);
      int[,] righe = { { 2, 2 }, { 1003, 2 }, { 1003, 3 }, { 1006, 2 } };
      for (int i = 0; i < righe.GetLength(0); ++i) {

        voce_taxo v = new voce_taxo("v");
        v.p_prospetti.Add(new prospetto { s_tp = "TP0001", i_riga = righe[i, 0], i_colonna = righe[i, 1] });
        v.s_value = "r" + i;
        pn.push_voce(v);
      }
      pn.resort();

      Assert.Equal("#TP0001\n2;2;r0\n3;2;a\n5;2;c\n6;2;r1\n6;3;r2\n7;2;r3\n", Scrivi(pn));
      Assert.Equal(8, pn.max_num_of_rows("TP0001"));
    }

    /// <summary>
    /// Escaped HTML inside the item is unescaped. The thead rows move into tbody with th turned
    /// into td, but the unclosed br case would not be well formed, so that table stays as written.
    /// </summary>
    [Theory]
    [InlineData("&lt;table&gt;&lt;tr&gt;&lt;td&gt;1&lt;/td&gt;&lt;/tr&gt;&lt;/table&gt;&lt;table&gt;&lt;thead&gt;&lt;tr&gt;&lt;th&gt;A&amp;nbsp;B&lt;/th&gt;&lt;/tr&gt;&lt;/thead&gt;&lt;tbody&gt;&lt;tr&gt;&lt;td&gt;2&lt;/td&gt;&lt;/tr&gt;&lt;/tbody&gt;&lt;/table&gt;",
                "<table><tr><td>1</td></tr></table><table><tbody><tr><td>A&nbsp;B</td></tr><tr><td>2</td></tr></tbody></table>")]
    [InlineData("&lt;table&gt;&lt;thead&gt;&lt;tr&gt;&lt;th&gt;A&lt;br&gt;&lt;/th&gt;&lt;/tr&gt;&lt;/thead&gt;&lt;tbody&gt;&lt;/tbody&gt;&lt;/table&gt;",
                "<table><thead><tr><th>A<br></th></tr></thead><tbody></tbody></table>")]
    public void pulisci_header_tabelle_porta_la_thead_nel_tbody_solo_se_il_risultato_e_ben_formato(string s_testo, string s_html) {

      using (Programma p = new Programma()) {

        // This replaces everything from the first escaped table up to the item's closing tag.
        int i = p.m_sXbrl.IndexOf("&lt;table");
        p.m_sXbrl = p.m_sXbrl.Substring(0, i) + s_testo + p.m_sXbrl.Substring(p.m_sXbrl.IndexOf("</itcc-ci:NotaIntegrativaPartecipazioni>"));
        p.Esegui("importa_xbrl", true);

        Assert.Equal(s_html, File.ReadAllLines(p.Percorso("out.html"))[1]);
      }
    }
  }
}
