/*
 * Parses tab-separated "name:value" entries into two parallel lists and looks values up by name,
 * ignoring case and an optional leading "ang:" on the query. Push only appends, so duplicate names
 * are kept and lookup returns the first one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Forms;

public class Anagrafici
{
    /// <summary>
    /// Index i here pairs with index i of m_pValori; names are stored lowercased.
    /// </summary>
    List<string> m_pNomi;
    List<string> m_pValori;

    public int m_iPeriodi;

    public Anagrafici ()
    {
        m_pNomi = new List<string>();
        m_pValori = new List<string>();
    }


    // richiede il valore associato ad un nome:
    // restituisce NULL se il nome non esiste
    public string value_by_name(string name)
    {
        // Lowercasing matches the stored names, so "ANG:Nome" looks up "nome".
        name = name.ToLower();
        if (name.StartsWith("ang:"))
        {
            name = name.Substring(4);
        }
        for (int i = 0; i < m_pNomi.Count; i++)
        {
            if (m_pNomi[i] == name)
            {
                return m_pValori[i];
            }
        }
        return null;
    }

    public bool Push(string sValues)
    {
        string[] sRighe = sValues.Split("\t".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < sRighe.Count();i++)
        {
            string sTemp = sRighe[i];
            int iIndice;
            // A colon at index 0, or none, skips the entry; "Nome: Mario " yields name "nome" and
            // value " Mario", leading space kept.
            if ((iIndice = sTemp.IndexOf(':')) >=1)
            {
                string sNome = sTemp.Substring(0, iIndice).Trim().ToLower();
                if (sNome != "")
                {
                    m_pNomi.Add(sNome);
                    m_pValori.Add(sTemp.Substring(iIndice + 1).TrimEnd());
                }
            }
        }
        // Returns true whatever the input held.
        return true;                    
    }
}
