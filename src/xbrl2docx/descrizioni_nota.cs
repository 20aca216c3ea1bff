/*
 * Splits taxonomy entries into one copy per description key, sorts the copies by key, and returns
 * the name and current value stored under a key. push_voce and resort run before get_text, which
 * returns the first match it finds.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Word;
namespace xbrl2docx
{
    public class descrizioni_nota
    {
        public List<voce_taxo> pDescrizioni = new List<voce_taxo>();
        public descrizioni_nota()
        {
        }

        public void push_voce(voce_taxo v)
        {
            for (int i = 0; i < v.p_tp_descrizioni.Count; i++)
            {
                voce_taxo v1 = new voce_taxo(v.s_nome);
                // Each copy holds exactly one key, so p_tp_descrizioni[0] is the key that resort
                // and get_text compare.
                v1.p_tp_descrizioni.Add(v.p_tp_descrizioni[i]);
                v1.s_value = v.s_value;
                pDescrizioni.Add(v1);
            }
        }
        public void resort()
        {
            pDescrizioni.Sort(delegate(voce_taxo a, voce_taxo b)
            {
                return a.p_tp_descrizioni[0].CompareTo( b.p_tp_descrizioni[0] );
            });
        }
        public bool get_text(string sname, ref string sTaxoName, ref string sValue)
        {
            for (int i = 0; i < pDescrizioni.Count; i++)
            {
                if( pDescrizioni[i].p_tp_descrizioni[0] == sname )
                {
                    sTaxoName = pDescrizioni[i].s_nome;
                    sValue = pDescrizioni[i].s_value;
                    return true;
                }
            }
            return false;
        }
    }
}
