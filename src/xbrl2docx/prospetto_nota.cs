/*
 * Collects table cells from taxonomy entries that have a value, orders them by table name, row and
 * column, and either writes them as text lines or hands them out one at a time. push_voce fills
 * pProspetti, and resort must follow before write_2_file, max_num_of_rows or the first_by_tp and
 * next_by_tp pair, because all of these expect the cells of one table to sit next to each other.
 * Rows numbered 999 or more come from tuple tables and are renumbered when the file is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Office.Interop.Word;
namespace xbrl2docx
{
    // ti è passata la voce taxonomy dove hai messo il bilancio associato,
    // tu devi fare l'output !

    // Lui ha le voci e le metto in fila ordinate
    // Poi scrivo il file
    // Per avere il testo mi si presenta con le tabelle, uno alla volta
    // Ad ogni tabella gli do i valori in ordine di riga e di colonna
    public class prospetto_nota
    {
        public List<prospetto> pProspetti = new List<prospetto>();
        public prospetto_nota()
        {
        }

        public void push_voce(voce_taxo v)
        {
            if (!v.b_has_value)
                return;

            for (int i = 0; i < v.p_prospetti.Count; i++)
            {
                // p_clone starts as the template held by the entry; the cells added to the list
                // come from Duplica, not from the template itself.
                prospetto p_clone = v.p_prospetti[i];
                if (v.i_numero_tupla > 0)
                {
                    // For tuples the values are tab-separated, one per row: with curr "a\t\tc" and
                    // prec "x\ty\t", rows i_riga, i_riga+1 and i_riga+2 get a, y and c. A position
                    // that is empty in both strings is skipped, and extra positions in the longer
                    // string are ignored.
                    string[] curr = v.s_value.Split("\t".ToCharArray());
                    string[] prec = v.s_prec_value.Split("\t".ToCharArray());
                    for(int j = 0; j < curr.Length && j < prec.Length; j ++)
                    {
                        if (curr[j] == "" && prec[j] == "")
                            continue;
                        prospetto p2 = p_clone.Duplica();
                        p2.i_riga = p_clone.i_riga + j;
                        p2.s_valore = curr[j] != "" ? curr[j] : prec[j];
                        pProspetti.Add(p2);
                    }

                }
                else
                {
                    // A non-tuple cell takes the previous-period value when its template is marked
                    // b_prev; an empty value adds no cell.
                    string valore = p_clone.b_prev ? v.s_prec_value : v.s_value;
                    if (valore != "")
                    {
                        p_clone = p_clone.Duplica();
                        p_clone.s_valore = valore;
                        pProspetti.Add(p_clone);
                    }
                }
            }
        }
        public void resort()
        {
            // Qui devo riordinare per tupla, riga e col
            pProspetti.Sort(delegate(prospetto a, prospetto b)
            {
                int dif = a.s_tp.CompareTo(b.s_tp);
                if (dif == 0)
                {
                    dif = a.i_riga - b.i_riga;
                    if (dif == 0)
                        dif = a.i_colonna - b.i_colonna;
                }
                return dif;
            }
    );

        }

        public int write_2_file(StreamWriter sw)
        {
            // Qui scrivo i valori, ma su scritta l'indice della tupla
            string s_tp = "";
            int iv, iTmpR = 0, iLastR = 0;
            for (iv = 0; iv < pProspetti.Count; iv++)
            {
                prospetto p = pProspetti[iv];
                // Each new table name writes a "#name" header line and resets the row tracking for
                // that table.
                if( s_tp != p.s_tp )
                {
                    sw.WriteLine("#" + p.s_tp );
                    s_tp = p.s_tp;
                    iLastR = 0;
                    iTmpR = 0;
                }
                // Rows of 999 or more continue from the last ordinary row. For a table with row 5
                // followed by rows 1000, 1000 and 1001, iTmpR is 5, then 6, stays 6, then becomes
                // 7. The new row number is also stored back into the cell.
                if (iLastR != p.i_riga)
                {
                    iLastR = p.i_riga;
                    if (p.i_riga >= 999)
                    {
                        iTmpR++;
                    }
                    else
                    {
                        iTmpR = p.i_riga;
                    }
                }
                if (p.i_riga >= 999)
                    p.i_riga = iTmpR;
                sw.WriteLine(p.i_riga.ToString() + ";" + p.i_colonna.ToString() + ";" + p.s_valore);
            }
            // Returns the number of cell lines written, not counting the header lines.
            return iv;
        }

        /// <summary>
        /// Returns the highest row of the table plus one. Only the first adjacent run of that
        /// table's cells is scanned, so the list must be sorted first; a table with no cells gives
        /// 1.
        /// </summary>
        public int max_num_of_rows(string s_tp)
        {
            int ilast = 0;
            int ii;

            for (ii = 0; ii < pProspetti.Count; ii++)
            {
                if (pProspetti[ii].s_tp == s_tp)
                    break;
            }
            while(ii < pProspetti.Count && pProspetti[ii].s_tp == s_tp)
            { 
                if( pProspetti[ii].i_riga > ilast )
                    ilast = pProspetti[ii].i_riga;
                ii++;
            }
            return ilast + 1;
        }
        // Per generare il testo 
        public prospetto first_by_tp( string s_tp, ref int iStart)
        {
            // Skips cells of other tables. iStart ends just past the returned cell, ready to pass
            // to next_by_tp.
            while (iStart < pProspetti.Count)
            {
                prospetto p = pProspetti[iStart++];
                if (p.s_tp == s_tp)
                    return p;
            }
            return null;
        }
        public prospetto next_by_tp(string s_tp, ref int iPos)
        {
            // Checks only the cell at iPos, so it returns null at the first cell of another table.
            // With sorted cells, this marks the end of the table.
            if (iPos < pProspetti.Count)
            {
                prospetto p = pProspetti[iPos++];
                if (p.s_tp == s_tp)
                    return p;
            }
            return null;
        }
    }
}
