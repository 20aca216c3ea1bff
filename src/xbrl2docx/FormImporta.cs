/*
 * Converts an XBRL financial-statement file into a semicolon-separated text file and, optionally,
 * a filled Word document. Data flows in this order: carica_file_xbrl parses the file into an
 * xmlnode tree, and reperisci_date_contesto finds the current-period context ids and dates. The
 * schemaRef name gives the statement type and taxonomy date, which select the taxonomy CSV folder.
 * popola_valori_taxo copies fact values into the taxonomy items and the registry data. Each item
 * is then offered to the collectors (bilancio_nota, rendiconto_nota and others), which must be
 * resorted before they are written out or queried by table id when the Word template's tables are
 * filled. Progress and errors are sent to a host window when one is given; otherwise they are
 * shown on the form.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.IO;

namespace xbrl2docx {

  /// <summary>
  /// One company-registry entry: its lower-cased item name, the row of the registry table it fills,
  /// and the value taken from the XBRL file.
  /// </summary>
  public class anagrafica {

    public int i_riga;
    public string s_valore;
    public string s_voce = "";

    public anagrafica(string voce, int riga = 0, string valore = "") {

      // The name is lower-cased so it matches the lower-cased element names that
      // popola_valori_taxo passes to push_valore.
      s_voce = voce.ToLower();
      i_riga = riga;
      s_valore = valore;
    }
  }

  /// <summary>
  /// Holds the 18 registry items in a fixed order, each tied to a row of the table whose id is
  /// TH0001. Values start empty and are filled while the XBRL tree is walked.
  /// </summary>
  public class anagrafica_nota {

    public List<anagrafica> p_voci = new List<anagrafica>();

    public anagrafica_nota() {

      // Row numbers run from 4 to 21. The table filler uses i_riga - 1, so this item goes to table
      // row 3, column 2.
      p_voci.Add(new anagrafica("DatiAnagraficiDenominazione",                                                  4, ""));
      p_voci.Add(new anagrafica("DatiAnagraficiSede",                                                           5, ""));
      p_voci.Add(new anagrafica("DatiAnagraficiCapitaleSociale",                                                6, ""));
      p_voci.Add(new anagrafica("DatiAnagraficiCapitaleSocialeInteramenteVersato",                             7, ""));
      p_voci.Add(new anagrafica("DatiAnagraficiCodiceCciaa",                                                    8, ""));
      p_voci.Add(new anagrafica("DatiAnagraficiPartitaIva",                                                     9, ""));
      p_voci.Add(new anagrafica("DatiAnagraficiCodiceFiscale",                                                 10, ""));
      p_voci.Add(new anagrafica("DatiAnagraficiNumeroRea",                                                     11, ""));
      p_voci.Add(new anagrafica("DatiAnagraficiFormaGiuridica",                                                12, ""));
      p_voci.Add(new anagrafica("DatiAnagraficiSettoreAttivitaPrevalenteAteco",                                13, ""));
      p_voci.Add(new anagrafica("DatiAnagraficiSocietaLiquidazione",                                           14, ""));
      p_voci.Add(new anagrafica("DatiAnagraficiSocietaSocioUnico",                                             15, ""));
      p_voci.Add(new anagrafica("DatiAnagraficiSocietaSottopostaAltruiAttivitaDirezioneCoordinamento",         16, ""));
      p_voci.Add(new anagrafica("DatiAnagraficiDenominazioneSocietaEnteEsercitaAttivitaDirezioneCoordinamento",17, ""));
      p_voci.Add(new anagrafica("DatiAnagraficiAppartenenzaGruppo",                                            18, ""));
      p_voci.Add(new anagrafica("DatiAnagraficiDenominazioneSocietaCapogruppo",                                19, ""));
      p_voci.Add(new anagrafica("DatiAnagraficiPaeseCapogruppo",                                               20, ""));
      p_voci.Add(new anagrafica("DatiAnagraficiNumeroIscrizioneAlboCooperative",                               21, ""));
    }

    /// <summary>
    /// Sets the value of the first item whose name equals s_nome. The name must already be
    /// lower-case, because it is not lowered here. An empty value returns at once, so a later empty
    /// fact never clears a value that was already stored. Unknown names are ignored.
    /// </summary>
    public void push_valore(string s_nome, string s_valore) {

      if (s_valore == "")
        return;

      for (int iCnt = 0; iCnt < p_voci.Count; ++iCnt) {

        if (p_voci[iCnt].s_voce == s_nome) {
          
          p_voci[iCnt].s_valore = s_valore;
          return;
        }
      }
    }

    /// <summary>
    /// Unlike push_valore, this lower-cases the name it is given, so callers can pass the
    /// mixed-case names used in the constructor. It returns "" both for an unknown name and for an
    /// item that has no value yet.
    /// </summary>
    public string valore_voce(string s_nome) {

      s_nome = s_nome.ToLower();
      for (int iCnt = 0; iCnt < p_voci.Count; ++iCnt) {

        if (p_voci[iCnt].s_voce == s_nome) {

          return p_voci[iCnt].s_valore;
        }
      }
      return "";
    }

    /// <summary>
    /// Writes the "#anagrafica" header and then one "name;value" line for each item that has a
    /// value. It returns the number of data lines, not counting the header.
    /// </summary>
    public int write_2_file(StreamWriter sw) {

      sw.WriteLine("#anagrafica");

      int iN = 0;
      for (int iCnt = 0; iCnt < p_voci.Count; ++iCnt) {

        anagrafica p = p_voci[iCnt];
        if (p.s_valore != "") {

          sw.WriteLine(p.s_voce + ";" + p.s_valore);
          ++iN;
        }
      }
      return iN;
    }
  }

  /// <summary>
  /// One row of a balance-sheet table. It holds the target table id (s_td), the row in that table,
  /// the item number, the statement type it belongs to, and the current and previous values.
  /// </summary>
  public class bilancio : ICloneable {

    public int i_voce;
    public int i_riga_td;
    public string s_tipo = "";
    public string s_td = "";
    public string s_valore_c = "";
    public string s_valore_p = "";

    public bilancio(string s = "") {

      s_tipo = s;
    }

    /// <summary>
    /// MemberwiseClone copies every field. The fields are ints and immutable strings, so the copy
    /// can be changed without touching the original.
    /// </summary>
    public object Clone() {
      return this.MemberwiseClone();
    }

    /// <summary>
    /// push_voce works on a copy made here, so the template rows kept in voce_taxo keep their empty
    /// values.
    /// </summary>
    public bilancio Duplica() {
      return (bilancio)this.Clone();
    }
  }

  /// <summary>
  /// Collects the balance-sheet rows of one statement type (s_tipo). It lists the table ids they
  /// use so the Word tables can be matched to them.
  /// </summary>
  public class bilancio_nota {

    public string s_tipo = "";
    public List<bilancio> pVoci = new List<bilancio>();
    public List<string> pTDs = new List<string>();

    public bilancio_nota(string s = "") {

      s_tipo = s;
    }

    /// <summary>
    /// Only items marked as having a value are used. Each template row of this collector's type
    /// becomes a copy carrying the item's values, with an empty value written as "0". For example,
    /// a current value of "1500" and a previous value of "" give s_valore_c "1500" and s_valore_p
    /// "0".
    /// </summary>
    public void push_voce(voce_taxo v) {

      if (!v.b_has_value) return;
      for (int iCnt = 0; iCnt < v.p_bilanci.Count; ++iCnt) {

        bilancio x = v.p_bilanci[iCnt];
        if (x.s_tipo == s_tipo) {

          x = x.Duplica();
          x.s_valore_c = (v.s_value == "" ? "0" : v.s_value);
          x.s_valore_p = (v.s_prec_value == "" ? "0" : v.s_prec_value);
          pVoci.Add(x);
        }
      }
    }

    /// <summary>
    /// Sorts the rows by table id, then by row number within the table. pTDs is then rebuilt by
    /// adding each table id the first time it appears in the sorted list. is_td depends on this, so
    /// it finds nothing before resort has run.
    /// </summary>
    public void resort() {

      pVoci.Sort(delegate(bilancio a, bilancio b) {
        int i = a.s_td.CompareTo(b.s_td);
        // Row numbers are small non-negative values, so subtracting them gives the ordering sign
        // without overflow.
        if (i == 0) i = a.i_riga_td - b.i_riga_td;
        return i;
      });

      string s = "";
      for (int iCnt = 0; iCnt < pVoci.Count; ++iCnt) {

        // s starts as "", so rows whose table id is itself "" never add an entry to pTDs.
        if (pVoci[iCnt].s_td != s) {

          s = pVoci[iCnt].s_td;
          pTDs.Add(s);
        }
      }
    }

	/// <summary>
	/// Writes a "#bilancio_&lt;type&gt;" header, then one "table;row;item;current;previous" line
	/// per row in sorted order. It returns the number of rows written.
	/// </summary>
	public int write_2_file(StreamWriter sw) {

      sw.WriteLine("#bilancio_" + s_tipo);

      int iCnt;
      for (iCnt = 0; iCnt < pVoci.Count; ++iCnt) {

        bilancio b = pVoci[iCnt];
        sw.WriteLine(b.s_td + ";" + b.i_riga_td + ";" + b.i_voce + ";" + b.s_valore_c + ";" + b.s_valore_p);
      }
      return iCnt;
	}

    /// <summary>
    /// A linear search over the table ids gathered by resort.
    /// </summary>
    public bool is_td(string s_td) {

      for (int iCnt = 0; iCnt < pTDs.Count; ++iCnt) {

        if (pTDs[iCnt] == s_td)
          return true;
      }
      return false;
    }
  }

  /// <summary>
  /// One row of the cash-flow table. It is like bilancio, except that an integer kind (i_tipo)
  /// takes the place of the type string.
  /// </summary>
  public class rendiconto : ICloneable {

    public int i_tipo;
    public int i_voce;
    public int i_riga_td;
    public string s_td = "";
    public string s_valore_c = "";
    public string s_valore_p = "";

    public rendiconto() {

    }

    public object Clone() {
      return this.MemberwiseClone();
    }

    public rendiconto Duplica() {
      return (rendiconto)this.Clone();
    }
  }

  /// <summary>
  /// Collects cash-flow rows and their table ids. It accepts every cash-flow template of an item,
  /// with no type filter.
  /// </summary>
  public class rendiconto_nota {

    public List<rendiconto> pVoci = new List<rendiconto>();
    public List<string> pTDs = new List<string>();

    public rendiconto_nota() {

    }

    /// <summary>
    /// Every template row of an item that has a value is copied, with empty values written as "0",
    /// in the same way as bilancio_nota.push_voce.
    /// </summary>
    public void push_voce(voce_taxo v) {

      if (!v.b_has_value) return;
      for (int iCnt = 0; iCnt < v.p_rendiconti.Count; ++iCnt) {

        rendiconto x = v.p_rendiconti[iCnt];

        x = x.Duplica();
        x.s_valore_c = (v.s_value == "" ? "0" : v.s_value);
        x.s_valore_p = (v.s_prec_value == "" ? "0" : v.s_prec_value);
        pVoci.Add(x);
      }
    }

    /// <summary>
    /// Uses the same sort order and pTDs rebuild as bilancio_nota.resort.
    /// </summary>
    public void resort() {

      pVoci.Sort(delegate(rendiconto a, rendiconto b) {
        int i = a.s_td.CompareTo(b.s_td);
        if (i == 0) i = a.i_riga_td - b.i_riga_td;
        return i;
      });

      string s = "";
      for (int iCnt = 0; iCnt < pVoci.Count; ++iCnt) {

        if (pVoci[iCnt].s_td != s) {

          s = pVoci[iCnt].s_td;
          pTDs.Add(s);
        }
      }
    }

    /// <summary>
    /// A "#rdc_&lt;kind&gt;" header is written each time the kind changes between adjacent rows.
    /// Rows are sorted by table id, not by kind, so one kind can get several headers. Rows of kind
    /// 0 at the start get no header, because iTipo starts at 0. No "#rdc" line is written when
    /// there are no rows.
    /// </summary>
    public int write_2_file(StreamWriter sw) {

      int iTipo = 0;
      int iCnt;
      for (iCnt = 0; iCnt < pVoci.Count; ++iCnt) {

        rendiconto r = pVoci[iCnt];
        if (iTipo != r.i_tipo) {
          
          iTipo = r.i_tipo;
          sw.WriteLine("#rdc_" + iTipo);
        }
        sw.WriteLine(r.s_td + ";" + r.i_riga_td + ";" + r.i_voce + ";" + r.s_valore_c + ";" + r.s_valore_p);
      }
      return iCnt;
    }
    public bool is_td(string s_td) {

      for (int iCnt = 0; iCnt < pTDs.Count; ++iCnt) {

        if (pTDs[iCnt] == s_td)
          return true;
      }
      return false;
    }
  }

  /// <summary>
  /// One value cell of a prospectus table. It holds the table id (s_tp), row, column, value and a
  /// previous-period flag.
  /// </summary>
  public class prospetto : ICloneable {

    public int i_numero;
    public int i_riga;
    public int i_colonna;
    public bool b_prev;
    public string s_tp = "";
    public string s_valore = "";

    public prospetto() {

    }

    public object Clone() {
      return this.MemberwiseClone();
    }

    public prospetto Duplica() {
      return (prospetto)this.Clone();
    }
  }

  public partial class FormImporta : Form {

    /// <summary>
    /// Settings read from the ini file: paths, operation, and host progress window.
    /// </summary>
    Params m_pParam;
    /// <summary>
    /// The Word automation object. It is created only when a .docx is generated.
    /// </summary>
    WordInterop m_wi;
    /// <summary>
    /// Set on the first Shown event, so the import runs only once.
    /// </summary>
    bool m_bDone;

    /// <summary>
    /// When a host progress window handle is given, the form starts minimized and reports through
    /// that window. Otherwise the label shows progress.
    /// </summary>
    public FormImporta(ref Params p) {

      m_pParam = p;

      InitializeComponent();

      if (m_pParam.m_hProgressWnd != 0) {

        this.WindowState = FormWindowState.Minimized;
        set_text_msg("avvio motore acquisizione documento xbrl");
      } else {

        mainLabel.Text = "Inizializzazione...";
      }
    }


    /// <summary>
    /// Sends message code 301 with the text to the host window, when there is one, and always
    /// updates the label as well.
    /// </summary>
    private void set_text_msg(string sMsg) {

      if (m_pParam.m_hProgressWnd != 0) {

        Base.send_msg_to_nota(m_pParam.m_hProgressWnd, m_pParam.m_hProgressCmd, this.Handle.ToInt32(), 301, sMsg);
      }
      mainLabel.Text = sMsg;
    }


    /// <summary>
    /// Sends code 302 with the maximum progress count. DoEvents lets the form process pending
    /// messages during the long synchronous import.
    /// </summary>
    private void set_progress_max(int iCnt) {

      if (m_pParam.m_hProgressWnd != 0) {

        Base.send_msg_to_nota(m_pParam.m_hProgressWnd, m_pParam.m_hProgressCmd, this.Handle.ToInt32(), 302, iCnt.ToString());
      }
      Application.DoEvents();
    }


    /// <summary>
    /// Sends code 303 with the step size, which defaults to 1, then processes pending messages.
    /// </summary>
    private void step_progress(int iCnt = 1) {

      if (m_pParam.m_hProgressWnd != 0) {

        Base.send_msg_to_nota(m_pParam.m_hProgressWnd, m_pParam.m_hProgressCmd, this.Handle.ToInt32(), 303, iCnt.ToString());
      }
      Application.DoEvents();
    }


    /// <summary>
    /// Reports an error with code 304 to the host, pausing 250 ms afterwards, or with a message box
    /// when there is no host. It then writes "KO" plus the text to the output file and closes the
    /// form. Callers return right after calling it.
    /// </summary>
    private void error_message(string s_text) {

      if (m_pParam.m_hProgressWnd != 0) {

        Base.send_msg_to_nota(m_pParam.m_hProgressWnd, m_pParam.m_hProgressCmd, this.Handle.ToInt32(), 304, s_text);
        Base.wait(250);
      }
      else {

        MessageBox.Show(s_text, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
      File.WriteAllText(m_pParam.m_sOutTxt, "KO\r\n" + s_text);
      this.Close();
    }

    /// <summary>
    /// The whole import runs on the UI thread from here, after the form is first shown. It is
    /// hidden first when a host window takes the progress messages.
    /// </summary>
    private void FormImporta_Shown(object sender, EventArgs e) {

      if (!m_bDone) {

        m_bDone = true;
        if (m_pParam.m_hProgressWnd != 0) 
          this.Visible = false;

        esegui_importazione();
      }
    }

    /// <summary>
    /// Walks the direct children of a node. Only elements with the "itcc-ci:" prefix are used, and
    /// the 8-character prefix is stripped to find the taxonomy item. An element with no text but
    /// with children is treated as a tuple: it is walked again with the item's occurrence count as
    /// the tuple index. Leaf values then go into that tab-separated slot instead of replacing the
    /// whole value.
    /// </summary>
    public void popola_valori_taxo(ref taxo pTaxo, ref anagrafica_nota a_nota, ref xmlnode xbrl, string s_ctx_curr_d, string s_ctx_curr_i, int i_in_tupla = 0) {

      for (int iCnt = 0; iCnt < xbrl.p_childs.Count; ++iCnt) {

        xmlnode n = xbrl.p_childs[iCnt];
        string s = n.s_name.ToLower();

        if (s.StartsWith("itcc-ci:")) {

          voce_taxo v = pTaxo.find(s.Substring(8));
          if (v != null) {

            // Counts occurrences of the item across the document. For a tuple, this count becomes
            // the 1-based slot used by its child values.
            v.i_ref_cnt++;
            if (n.s_value == "" && n.p_childs.Count > 0) {

              popola_valori_taxo(ref pTaxo, ref a_nota, ref n, s_ctx_curr_d, s_ctx_curr_i, v.i_ref_cnt);
            } else {

              bool b_cur = true;
              // An empty contextRef, or one matching either current context id, counts as the
              // current period. Any other context is stored as the previous-period value.
              string ctxref = n.tag_value_not_empty("contextRef").ToLower();
                if (ctxref != "" && ctxref != s_ctx_curr_d && ctxref != s_ctx_curr_i)
                b_cur = false;


              if (i_in_tupla > 0) {

                // Example: the second occurrence of a tuple gives i_in_tupla 2. If s_value holds
                // "5", it splits to ["5"], is padded to ["5",""], and a current child value "10"
                // makes it "5\t10".
                string[] ss = v.s_value.Split("\t".ToCharArray());
                string[] sp = v.s_prec_value.Split("\t".ToCharArray());
                while (ss.Length < i_in_tupla) {
                 
                  Array.Resize(ref ss, ss.Length + 1);
                  ss[ss.Length - 1] = "";
                }
                while (sp.Length < i_in_tupla) {
                 
                  Array.Resize(ref sp, sp.Length + 1);
                  sp[sp.Length - 1] = "";
                }

                if (b_cur)
                  ss[i_in_tupla - 1] = n.s_value;
                else
                  sp[i_in_tupla - 1] = n.s_value;
                v.s_value = String.Join("\t", ss);
                v.s_prec_value = String.Join("\t", sp);
                v.i_numero_tupla = i_in_tupla;
              } else {
               
                if (b_cur)
                  v.s_value = n.s_value;
                else
                  v.s_prec_value = n.s_value;
              }

              // Registry facts are also stored in the registry list. The lower-cased name without
              // its prefix matches the lower-cased names it holds.
              if (s.StartsWith("itcc-ci:datianagrafici"))
                a_nota.push_valore(s.Substring(8), n.s_value); 
            }
          }
        }
      }
    }

    /// <summary>
    /// Takes the contextRef of the company-name fact, or of the VAT-number fact, and derives the
    /// current duration and instant context ids from it. It then reads the period dates from the
    /// matching context element. It returns false when no contextRef is found, when its form is not
    /// recognised, or when either date stays empty.
    /// </summary>
    public bool reperisci_date_contesto(ref xmlnode xbrl, out string ctx_curr_d,  out string ctx_curr_i,  out string s_date_ini,  out string s_date_end) {

      ctx_curr_d = ctx_curr_i = s_date_ini = s_date_end = "";

      xmlnode nome_a = null;
      string s = "";

      nome_a = xbrl.child("itcc-ci:datianagraficidenominazione", -1);
      if (nome_a == null || (s = nome_a.tag_value_not_empty("contextref")) == "") {

        nome_a = xbrl.child("itcc-ci:datianagraficipartitaiva", -1);
        if (nome_a == null || (s = nome_a.tag_value_not_empty("contextref")) == "") {

          nome_a = xbrl.child("itcc-ci:datianagraficipartitaiva", -1);
          if (nome_a != null)
            s = nome_a.tag_value_not_empty("contextref");
        }
      }

      if (s == "")
        return false;

      string s_id_d = null;
      string s_id_i = null;
      // Suffix form: "Corrente_i" gives ctx_curr_d "corrente_d", ctx_curr_i "corrente_i", and
      // s_id_d "Corrente_d" in its original case for the id match.
      if (s.EndsWith("_d") || s.EndsWith("_i")) {

        ctx_curr_d = s.Substring(0, s.Length - 2).ToLower() + "_d";
        ctx_curr_i = s.Substring(0, s.Length - 2).ToLower() + "_i";
        s_id_d = s.Substring(0, s.Length - 2) + "_d";
      }
      else if (s.StartsWith("D_") || s.StartsWith("I_")) {

        ctx_curr_d = "d_" + s.Substring(2).ToLower();
        ctx_curr_i = "i_" + s.Substring(2).ToLower();
        s_id_i = s.Substring(2);
      }
      else
        return false;
  
      // The loop stops at the first context that supplies either date.
      for (int iCnt = 0; s_date_end == "" && s_date_ini == "" && iCnt < xbrl.p_childs.Count; ++iCnt) {

        nome_a = xbrl.p_childs[iCnt];
        string s_id = nome_a.tag_value("id");

        if (nome_a.s_name == "context") {

          // The suffix style needs an exact id match on the duration context. The prefix style
          // accepts any context whose id contains the part after the prefix, in its own case.
          if ((s_id_d != null && s_id == s_id_d) ||
              (s_id_i != null && s_id.IndexOf(s_id_i) >= 0)) {

            s_date_ini = nome_a.child("startDate", -1).s_value;
            s_date_end = nome_a.child("endDate", -1).s_value;
          }
        }
      }

      // Both dates must be present for the periods to count as found.
      return s_date_end != "" && s_date_ini != "";
    }

    /// <summary>
    /// Runs the whole import. Each failure goes through error_message and returns at once, and each
    /// later step relies on the checks before it. In "analisi_xbrl" mode it writes only a summary.
    /// Otherwise it writes the full data file, and then fills the Word template if one is
    /// requested.
    /// </summary>
    private void esegui_importazione() {

      set_text_msg("analisi documento...");
      string s_msg = "";
      xmlnode n = carica_file_xbrl(m_pParam.m_sXbrlFile, out s_msg);
      if (n == null) {

        this.error_message(s_msg);
        return;
      }

      if (n.s_name.ToLower() != "xbrl") {

        this.error_message("formato file xbrl non valido");
        return;
      }

      // Reperisco i contesti principali del documento
      string ctx_curr_d, ctx_curr_i, txt_date_ini, txt_date_end;
      if (!reperisci_date_contesto(ref n, out ctx_curr_d, out ctx_curr_i, out txt_date_ini, out txt_date_end)) {

        this.error_message("periodi esercizio non presenti");
        return;
      }
      
      // Reperisco il tipo di bilancio (abbreviato, ordinario, consolidato, ...) e la tassonomia di riferimento
      string s_tipo_bilancio = "";
      // For an href such as "itcc-ci-abb-2017-07-06.xsd", the prefix is removed, s_tipo_bilancio
      // becomes "abb", and s_taxo becomes "2017-07-06".
      string s_taxo = n.child("link:schemaRef",0).tag_value_not_empty("xlink:href").ToLower();
      if (s_taxo.StartsWith("itcc-ci-")) {
 
        //itcc-ci-ese-2019-11-04.xsd
        s_taxo = s_taxo.Substring(8);
        int i = s_taxo.IndexOf('-');
        if (i > 0) {

          s_tipo_bilancio = s_taxo.Substring(0,i);
          s_taxo = s_taxo.Substring(i+1);

          i = s_taxo.IndexOf('.');
          if (i > 0) {
           
            s_taxo = s_taxo.Substring(0,i);
          }
        }
        else {

          s_taxo = "";
        }
      } else {

        s_taxo = "";
      }

      if (s_tipo_bilancio == "" || s_taxo == "" || txt_date_ini == "" || txt_date_end == "") {

        this.error_message("tipo di bilancio o tassonomia non presenti");
        return;
      }

      int i_tipo_bil = 0;
      // These codes are written to the summary, pick the collector used for the Word tables, and
      // form part of the template file name.
      if (s_tipo_bilancio == "ese")       i_tipo_bil = 57; 
      else if (s_tipo_bilancio == "abb")  i_tipo_bil = 58;
      else if (s_tipo_bilancio == "cons") i_tipo_bil = 60;
      else if (s_tipo_bilancio == "micr") i_tipo_bil = 61;
      else {

        this.error_message("bilancio " + s_tipo_bilancio + " non supportato");
        return;
      }

      // With the dashes removed, "2017-07-06" becomes 20170706, which selects template suffix 5.
      // Only these three taxonomy dates are accepted.
      int i_taxo = Base.Atoi(s_taxo.Replace("-",""));

      int num_tax = 0;
      if (i_taxo == 20161114)       num_tax = 4;
      else if (i_taxo == 20170706)  num_tax = 5;
      else if (i_taxo == 20181104)  num_tax = 6;
      else {

        this.error_message("tassonomia " + s_taxo + " non supportata");
        return;
      }

      string sTaxoDir = m_pParam.m_sNotaxDir + "\\Modelli\\NotaXbrl\\taxo-" + s_taxo;

      taxo pTaxo = new taxo();
      // Only the main taxo.csv is checked. The other taxonomy files below are loaded without
      // checking their result.
      if (!pTaxo.load_from_file(sTaxoDir + "\\taxo.csv")) {

        this.error_message("dati descrizione tassonomia " + s_taxo + " non presenti");
        return;
      }

      // The type tags here ("con", "mic") differ from the schemaRef codes ("cons", "micr"). They
      // must match the s_tipo given to the bilancio_nota collectors below.
      pTaxo.carica_tipo_bilancio(sTaxoDir + "\\taxo-bilancio-ese.csv", "ese");
      pTaxo.carica_tipo_bilancio(sTaxoDir + "\\taxo-bilancio-abb.csv", "abb");
      pTaxo.carica_tipo_bilancio(sTaxoDir + "\\taxo-bilancio-con.csv", "con");
      pTaxo.carica_tipo_bilancio(sTaxoDir + "\\taxo-bilancio-mic.csv", "mic");

      pTaxo.carica_rendiconti(sTaxoDir + "\\taxo-rendiconto-ese.csv");

      string[] sPros = Directory.GetFiles(sTaxoDir + "\\taxo-prospetti", "*.csv", SearchOption.TopDirectoryOnly);
      foreach (string s_file in sPros)
        pTaxo.carica_prospetto(s_file);

      pTaxo.carica_descrizioni(sTaxoDir + "\\taxo-descrizioni.csv");

      anagrafica_nota a_nota = new anagrafica_nota();
      popola_valori_taxo(ref pTaxo, ref a_nota, ref n, ctx_curr_d, ctx_curr_i);

      StreamWriter sw = Base.OpenFile4Write(m_pParam.m_sOutTxt);

      if (sw == null) {

        this.error_message("dati di comunicazione non presenti");
        return;
      }

      // "OK" is the first line of the output file. error_message writes "KO" to the same path
      // instead.
      sw.WriteLine("OK");

      if (m_pParam.m_sOperazione == "analisi_xbrl") { 

        sw.WriteLine("#denominazione\t"        + a_nota.valore_voce("DatiAnagraficiDenominazione")); 
        sw.WriteLine("#piva\t"                 + a_nota.valore_voce("DatiAnagraficiPartitaIva"       )); 
        sw.WriteLine("#codice_fiscale\t"       + a_nota.valore_voce("DatiAnagraficiCodiceFiscale"    )); 
        // Dashes are removed from the dates, so "2020-01-01" is written as "20200101".
        sw.WriteLine("#periodo\t" + txt_date_ini.Replace("-","") + "\t" + txt_date_end.Replace("-","")); 
        sw.WriteLine("#bilancio\t" + i_tipo_bil); 
        sw.WriteLine("#taxo\t" + s_taxo); 
        sw.Close();

        mainLabel.Text = "Operazione terminata";
        // With no host window, the form stays open showing the final message.
        if (m_pParam.m_hProgressWnd != 0)
          this.Close();
        return;
      }

      bilancio_nota bil_ese = new bilancio_nota("ese");
      bilancio_nota bil_abb = new bilancio_nota("abb");
      bilancio_nota bil_con = new bilancio_nota("con");
      bilancio_nota bil_mic = new bilancio_nota("mic");
      rendiconto_nota rdc_fin = new rendiconto_nota();
      prospetto_nota pro_si = new prospetto_nota();
      descrizioni_nota des_si = new descrizioni_nota();

      int iCnt;
      // Every item is offered to every collector, and each collector keeps only what concerns it.
      for (iCnt = 0; iCnt < pTaxo.p_voci.Count; ++iCnt) {

        voce_taxo v = pTaxo.p_voci[iCnt];
        
        bil_ese.push_voce(v);
        bil_abb.push_voce(v);
        bil_con.push_voce(v);
        bil_mic.push_voce(v);
        rdc_fin.push_voce(v);
        pro_si.push_voce(v);
        des_si.push_voce(v);
      }

      // resort must run before write_2_file and is_td, since it orders the rows and builds the
      // table-id lists.
      bil_ese.resort();
      bil_abb.resort();
      bil_con.resort();
      bil_mic.resort();
      rdc_fin.resort();
      pro_si.resort();
      des_si.resort();

      int iNum = 0;
      // Sums the counts of data lines returned by the writers. The descriptions collector is not
      // written to this file.
      iNum += a_nota.write_2_file(sw) + bil_ese.write_2_file(sw) + bil_abb.write_2_file(sw) + bil_con.write_2_file(sw) + bil_mic.write_2_file(sw) + rdc_fin.write_2_file(sw) + pro_si.write_2_file(sw);

      sw.Close();

      // Code 61 is the only other accepted code, so the else branch selects the micro collector.
      bilancio_nota bil = null;
      if (i_tipo_bil == 57) bil = bil_ese;
      else if (i_tipo_bil == 58) bil = bil_abb;
      else if (i_tipo_bil == 60) bil = bil_con;
      else                       bil = bil_mic;

      if (m_pParam.m_b_genera_docx) {

        set_text_msg("Generazione documento nota integrativa...");

        // Copies the template NOTAD<type>_<taxonomy>.DOCX over the output file. For example, "abb"
        // with 2017-07-06 uses NOTAD58_5.DOCX.
        if (!Base.CopyFile(m_pParam.m_sNotaxDir + "\\Modelli\\DOCSTGEN\\NOTAD" + i_tipo_bil + "_" + num_tax + ".DOCX", m_pParam.m_sOutDocx, true)) {

          error_message("errore nella copia del file");
          return;
        }
        // The HTML description file is later appended to, so it is deleted first to start empty.
        if (m_pParam.m_sHtmlDesc != "")
          Base.DeleteFile(m_pParam.m_sHtmlDesc);

        Application.DoEvents();

        m_wi = new WordInterop();
        // When the document cannot be opened, Word is closed before the error is reported.
        if (!m_wi.OpenFile(m_pParam.m_sOutDocx, m_pParam.m_bOleVisible)) {

          this.Visible = false;
          m_wi.Quit();
          error_message("Impossibile accedere a documento " + m_pParam.m_sOutDocx);
          return;
        }

        int i_tab = m_wi.num_of_tables();
        this.set_progress_max(i_tab);
                          
        // Ciclo in ordine inverso, cosi' se viene aggiunta una riga non invalido il conteggio di altre tabelle
        for (iCnt = m_wi.num_of_tables(); iCnt > 0; --iCnt) {

          this.step_progress();
          // Each table is dispatched by the id read from it. The branches are tried in order, so
          // an id matched by an earlier branch is never checked against the later ones.
          string s_cell_1 = m_wi.id_tabella(iCnt);
          if (s_cell_1 != "") {

            string s_des = "";
            string s_all = "";

            if (s_cell_1 == "TH0001") {
              
              for (int j = 0; j < a_nota.p_voci.Count; ++j) {

                anagrafica a = a_nota.p_voci[j];
                if (a.s_valore != "") {

                  string s_imp = a.s_valore;
                  // Boolean facts are shown as "SI" or "NO". The registry row number is turned
                  // into a table row index by subtracting one.
                  if (s_imp == "true") s_imp = "SI";
                  else if (s_imp == "false") s_imp = "NO";

                  m_wi.insert_tp_cell(iCnt, a.i_riga - 1, 2, s_imp);
                }
              }
            }
            else if (s_cell_1.StartsWith("TP")) {

              int ph = 0;
              // The table is given enough rows for this prospectus before its cells are written.
              // ph is the cursor that first_by_tp and next_by_tp move through the cells with this
              // id.
              m_wi.align_table_rows(iCnt, pro_si.max_num_of_rows(s_cell_1));

              prospetto p = pro_si.first_by_tp(s_cell_1, ref ph);
              while (p != null) {

                m_wi.insert_tp_cell(iCnt, p.i_riga, p.i_colonna, p.s_valore);
                p = pro_si.next_by_tp(s_cell_1, ref ph);
              }
            }
            else if (bil.is_td(s_cell_1)) {

              for (int j = 0; j < bil.pVoci.Count; ++j) {

                bilancio b = bil.pVoci[j];
                if (b.s_td == s_cell_1) {

                  // Only rows of the chosen statement type are written, each at its own row in the
                  // table.
                  m_wi.insert_bil_row(iCnt, b.i_riga_td, b.s_valore_c, b.s_valore_p);
                }
              }
            }
            else if (rdc_fin.is_td(s_cell_1)) {

              for (int j = 0; j < rdc_fin.pVoci.Count; ++j) {

                rendiconto b = rdc_fin.pVoci[j];
                if (b.s_td == s_cell_1) {

                  m_wi.insert_bil_row(iCnt, b.i_riga_td, b.s_valore_c, b.s_valore_p);
                }
              }
            }
            else if (des_si.get_text(s_cell_1, ref s_des, ref s_all)) { // Se ho una descrizione              

              // A table HTML block is cleaned before use. When an HTML description file is set, a
              // block headed by the table id and description is appended to it, and write errors
              // are ignored.
              if (s_all != "") {

                s_all = pulisci_header_tabelle(s_all);
                if (m_pParam.m_sHtmlDesc != "") {

                  try {

                    File.AppendAllText(m_pParam.m_sHtmlDesc, "<div><p><b>" + s_cell_1 + " - <i>" + s_des + "</i></b></p>\r\n");
                    File.AppendAllText(m_pParam.m_sHtmlDesc, s_all + "\r\n</div>\r\n");
                  } catch {

                  }
                }
              }
              m_wi.insert_td_descr(iCnt, s_des, s_all);
            }
          }
        }

        set_text_msg("Salvataggio documento...");
        m_wi.Save(true);
      }

      // The final maximum sent is the number of data lines written to the output file.
      set_progress_max(iNum);
      mainLabel.Text = "Operazione terminata";
      if (m_pParam.m_hProgressWnd != 0)
        this.Close();
    }

    // Alcuni file hanno le intestazioni come <th>, il prossimo tag <tbody> comporta l'inserimento della riga in cima alla tabella
    // <tableblock>
    //   <table roworder="bOrderUnsure" colwidths="217.05pt,82.2pt,66.9pt,68.25pt,68.3pt,79.6pt">
    //     <thead>
    //       <tr bwmode="hide">
    //         <th colspan="5" bwmode="space"><div align="center" padding-left="0%" padding-right="0%"><div class="uol_tableblock_0">Anno 2021</div></div></th>
    //         <th colspan="1" bwmode="space"><div align="center" padding-left="0%" padding-right="0%"><div class="uol_tableblock_0">Anno 2019</div></div></th>
    //       </tr>
    //     </thead>
    //     <tbody>
    //       <tr>
    //         <th colspan="6"><div align="center" padding-left="0%" padding-right="0%"><div class="uol_tableblock_0">DETTAGLIO DEGLI IMPEGNI, GARANTIE E PASSIVITÀ POTENZIALI INESISTENTI AL TERMINE DELL’ESERCIZIO</div></div></th>
    //       </tr>
    //       <tr>
    //         <th colspan="6"><div align="center" padding-left="0%" padding-right="0%"><div class="uol_tableblock_0">PASSIVITÀ POTENZIALI</div></div></th>
    //       </tr>
    private string pulisci_header_tabelle(string s_html) {

      // For each table, the content of its thead is moved to the start of its tbody, with th cells
      // turned into td. The text from "<thead>" up to "<tbody>" is replaced by "<tbody>" plus the
      // converted header rows. Example: "<table><thead><tr><th>A</th></tr></thead><tbody><tr>"
      // becomes "<table><tbody><tr><td>A</td></tr><tr>". Tables without both sections, or whose
      // thead closes after the tbody opens, are skipped by moving past "<table" (6 characters).
      int p1 = 0;
      int p2 = 0;
      string s_ret = s_html;
      bool b_done = false;

      try {
     
        // IndexOf returns -1 when no further "<table" exists, which ends the loop.
        while ((p1 = s_html.IndexOf("<table", p2)) >= p2) {

          int p3 = s_html.IndexOf("<thead>", p1); if (p3 < 0) { p2 = p1+6; continue; }
          int p4 = s_html.IndexOf("</thead>", p3 + 6);    if (p4 < 0) { p2 = p1 + 6; continue; }
          int p5 = s_html.IndexOf("<tbody>", p1); if (p5 < 0) { p2 = p1 + 6; continue; }
          int p6 = s_html.IndexOf("</tbody>", p5 + 6);   if (p6 < 0) { p2 = p1 + 6; continue; }

          if (p4 > p5) { p2 = p1 + 6; continue; }
        
          string s_header_tr = s_html.Substring(p3 + 7, p4 - p3 - 7);
          s_header_tr = s_header_tr.Replace("<th", "<td").Replace("</th>", "</td>");

          p4 += 8;

          s_html = s_html.Substring(0, p3) + "<tbody>" + s_header_tr + s_html.Substring(p5 + 7);

          b_done = true;
          // p6 was found before the edit, so it moves back by what the edit took out.
          p2 = p6 - (p5 - p3 - s_header_tr.Length);
        }

        // After any change, the result is parsed as XML inside a wrapping div, with &nbsp; written
        // as &#160; because XmlDocument does not know that HTML entity. Any exception, including a
        // parse failure, returns the input unchanged.
        if (b_done) {

          // Non serve altro che verificare che il documento sia ben formato
          var doc = new XmlDocument();
          doc.LoadXml("<div>" + s_html.Replace("&nbsp;", "&#160;") + "</div>");
        }

      } catch {

        s_html = s_ret;
      }
      return s_html;
    }

    /// <summary>
    /// Parses the XBRL file through a temporary copy in the temp folder, named with a new GUID, and
    /// builds an xmlnode tree from it. The copy is deleted on both success and failure. On any
    /// exception, including a file that cannot be read, it returns null and puts the message in
    /// s_msg.
    /// </summary>
    private xmlnode carica_file_xbrl(string sFileXml, out string s_msg) {

      s_msg = "";
      string sTmp = "";
      XmlReader pReader = null;
      try {

        System.Xml.XmlReaderSettings pSettings = new XmlReaderSettings();

        string sTxtXml = File.ReadAllText(sFileXml);

        // Escaped so that the XML parser accepts it. Values then carry the literal text "&nbsp;".
        sTxtXml = sTxtXml.Replace("&nbsp;", "&amp;nbsp;"); // html 

        sTmp = Path.GetTempPath() + Guid.NewGuid().ToString()  + ".xml";
        File.WriteAllText(sTmp, sTxtXml);
        pReader = XmlReader.Create(sTmp, pSettings);
        xmlnode n = xmlnode.create(ref pReader);
        pReader.Close();

        Base.DeleteFile(sTmp);
        return n;
      } catch (Exception ex) {

        s_msg = "Errore di sintassi nel file xbrl";
        if (ex.Message != "")
          s_msg = s_msg + ": " + ex.Message;

        if (pReader != null)
          pReader.Close();
        // sTmp is still "" when the failure happens before the temporary path is set, so no delete
        // is tried then.
        if (sTmp != "")
          Base.DeleteFile(sTmp);
      }
      return null;
    }

  }
}
