/*
 * Builds a sorted list of taxonomy entries from a semicolon-separated file, then attaches
 * balance-sheet lines, cash-flow lines, table cells and description keys read from further files
 * to those entries by name. load_from_file must run first, because every other loader finds
 * entries through find, a binary search that relies on the sort done there. Lines with the wrong
 * number of fields and names missing from the list are skipped without error; each loader returns
 * false only when its file cannot be opened. Application.DoEvents calls let the window keep
 * processing messages during long reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
namespace xbrl2docx
{
    public class voce_taxo
    {
        public int i_numero_tupla = 0;
        /// <summary>
        /// An entry has a value when either period is non-empty; prospetto_nota.push_voce ignores
        /// entries without one.
        /// </summary>
        public bool b_has_value
        {
            get
            {
                return s_value != "" || s_prec_value != "";
            }
        }
        // Il nome corto della voce, trovato nella taxo
        public string s_nome = "";
        // Il valore corrente
        public string s_value = "";
        // Il valore precedente
        public string s_prec_value = "";
        // Le voci di bilancio che puntano a questa, se so ci punta la sezione viene svuotata e riempita.
        public List<bilancio> p_bilanci = new List<bilancio>();
        // Come sopra per il rendiconto
        public List<rendiconto> p_rendiconti = new List<rendiconto>();
        // Come sopra per i prospetti, questi però hanno sia la posizione nel rendiconto ma anche l'indice di colonna
        public List<prospetto> p_prospetti = new List<prospetto>(); 
        // Se c'è è una descrizione aggiuntiva da inserire
        public List<string> p_tp_descrizioni = new List<string>();
        public voce_taxo(string s = "")
        {
            s_nome = s;
        }
        public int i_ref_cnt = 0;
    }

    /// <summary>
    /// Compares by s_nome exactly as the sort in load_from_file does, which find's BinarySearch
    /// needs in order to locate entries.
    /// </summary>
    public class taxo_comparer : Comparer<voce_taxo>
    {
        public override int Compare(voce_taxo x, voce_taxo y)
        {
            return x.s_nome.CompareTo(y.s_nome);
        }
    }

    public class taxo
    {
        public List<voce_taxo> p_voci = new List<voce_taxo>();

        public bool load_from_file(string s_file)
        {
            StreamReader sr = Base.OpenFile4Read(s_file);
            if (sr == null)
                return false;

            string s;
            while ((s = sr.ReadLine()) != null)
            {
                // Only the first field is read. Names with the "itcc-ci_" prefix are kept with the
                // prefix removed and in lower case, so "itcc-ci_Foo;x" stores "foo".
                string[] sfs = s.Split(";".ToCharArray());
                s = sfs[0];
                if (s.StartsWith("itcc-ci_"))
                {
                    p_voci.Add(new voce_taxo(s.Substring(8).ToLower()));
                }
                Application.DoEvents();
            }
            sr.Close();
            p_voci.Sort(delegate(voce_taxo a, voce_taxo b)
            {
                return a.s_nome.CompareTo(b.s_nome);
            }
            );
            return true;
        }

        public int i_cnt_desc = 0;

        public bool carica_tipo_bilancio(string s_file, string s_tipo)
        {
            // Carica il file che fa riferimento alle tabelle segnando le voci associate
            StreamReader sr = Base.OpenFile4Read(s_file);
            if (sr == null)
                return false;

            string s;
            while ((s = sr.ReadLine()) != null)
            {
                string[] sfs = s.Split(";".ToCharArray());
                // Lines must have exactly five fields: the table in field 0, the row in field 1,
                // the item number in field 2, and the entry name in field 4; field 3 is not read.
                if (sfs.Count() == 5)
                {
                    voce_taxo tmp = find(sfs[4].Trim());
                    if (tmp != null)
                    {
                        bilancio pb = new bilancio("");
                        pb.s_tipo = s_tipo;
                        pb.i_voce = Base.Atoi(sfs[2]);
                        pb.s_td = sfs[0].Trim();
                        pb.i_riga_td = Base.Atoi(sfs[1]);

                        tmp.p_bilanci.Add(pb);
                        Application.DoEvents();
                    }
                }
            }
            sr.Close();
            return true;
        }

        public bool carica_rendiconti(string s_file)
        {
            // Carica il file che fa riferimento alle tabelle segnando le voci associate
            StreamReader sr = Base.OpenFile4Read(s_file);
            if (sr == null)
                return false;

            string s;
            while ((s = sr.ReadLine()) != null)
            {
                string[] sfs = s.Split(";".ToCharArray());
                if (sfs.Count() == 5)
                {
                    voce_taxo tmp = find(sfs[4].Trim());
                    if (tmp != null)
                    {
                        int d = Base.Atoi(sfs[2]);
                        // Only item numbers from 20000 to 39999 are kept. Numbers up to 29999 give
                        // type 1 and the rest give type 2, so 31500 gives type 2.
                        if (d >= 20000 && d < 40000)
                        {
                            int i_tipo = d < 30000 ? 1 : 2;
                            rendiconto rn = new rendiconto();
                            rn.i_tipo = i_tipo;

                            rn.i_voce = d;
                            rn.i_riga_td = Base.Atoi(sfs[1]);
                            rn.s_td = sfs[0].Trim();

                            tmp.p_rendiconti.Add(rn);
                        }
                        Application.DoEvents();
                    }
                }
            }
            sr.Close();
            return true;
        }

        public bool carica_prospetto(string sFile)
        {
            StreamReader sr = Base.OpenFile4Read(sFile);
            if (sr == null)
                return false;
            // The table name comes from the file name: "dir\tp12.csv" gives "TP12", and "12", the
            // text after the first two characters, is passed to Base.Atoi as the table number.
            int i = sFile.LastIndexOfAny("\\/".ToCharArray());
            string s_tp = sFile.Substring(i + 1);
            s_tp = s_tp.ToUpper();
            s_tp = s_tp.Replace(".CSV", "");
            int iNumero = Base.Atoi(s_tp.Substring(2));
            string s;
            int i_extra_riga = 0;
            while ((s = sr.ReadLine()) != null)
            {
                string[] sfs = s.Split(";".ToCharArray());
                if (sfs.Count() >= 3)
                {
                    int i_riga = Base.Atoi(sfs[0]);
                    // Rows below 2 are skipped. The second field marks tuple rows with "tuple:",
                    // and cells start at the third field, whose index becomes the column.
                    if (i_riga >= 2)
                    {
                        s = sfs[1];
                        bool b_con_tuple = s.StartsWith("tuple:");
                        for (i = 2; i < sfs.Count(); i++)
                        {
                            s = sfs[i].Trim();
                            if (s == "")
                                continue;
                            // A ":prev" suffix marks a previous-period cell and is removed before
                            // the lookup, so "foo:prev" looks up "foo" with b_prev set.
                            int i_prev = s.LastIndexOf(":prev");
                            bool b_prev = false;

                            if (i_prev > 0)
                            {
                                b_prev = true;
                                s = s.Substring(0, i_prev);
                            }
                            voce_taxo tmp = find(s);
                            if (tmp != null)
                            {
                                prospetto p = new prospetto();
                                p.s_tp = s_tp;
                                p.i_numero = iNumero;
                                p.b_prev = b_prev;
                                p.i_colonna = i;
                                p.i_riga = i_riga + i_extra_riga;
                                tmp.p_prospetti.Add(p);
                                Application.DoEvents();

                            }
                        }
                        // Rows after the first tuple row are shifted by 999, which puts them in
                        // the range that write_2_file renumbers. The tuple row itself keeps its
                        // number, and the shift is set only once, so it never grows past 999.
                        if (b_con_tuple && i_extra_riga == 0)
                        {
                            // Nelle tuple le righe non mi servono e mi possono confondere
                            i_extra_riga = 999;
                        }
                    }
                }
            }
            sr.Close();
            return true;
        }

        public bool carica_descrizioni(string s_file)
        {
            StreamReader sr = Base.OpenFile4Read(s_file);
            if (sr == null)
                return false;

            string s;
            while ((s = sr.ReadLine()) != null)
            {
                string[] sfs = s.Split(";".ToCharArray());
                // Lines need exactly two fields, the description key and then the entry name. An
                // empty key is not stored, and i_cnt_desc counts the keys that are stored.
                if (sfs.Count() == 2)
                {
                    voce_taxo tmp = find(sfs[1].Trim());
                    if (tmp != null)
                    {
                        if (sfs[0] != "")
                        {
                            tmp.p_tp_descrizioni.Add(sfs[0]);
                            i_cnt_desc++;
                            Application.DoEvents();
                        }
                    }
                }
            }
            sr.Close();
            return true;
        }

        /// <summary>
        /// Lowercases the name to match the stored form. An empty name, or a name that is not in
        /// the list, gives null.
        /// </summary>
        public voce_taxo find(string nome)
        {
            if (nome == "")
                return null;
            int i_pos = p_voci.BinarySearch(new voce_taxo(nome.ToLower()), new taxo_comparer());
            if (i_pos >= 0)
                return p_voci[i_pos];
            return null;
        }
    }
}
