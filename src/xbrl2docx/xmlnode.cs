using System;

namespace xbrl2docx
{
    public class xmlnode
    {
        public string s_name;
        public System.Collections.Generic.List<string> p_attr_names;
        public System.Collections.Generic.List<string> p_attr_values;
        public System.Collections.Generic.List<xmlnode> p_childs; // sotto nodi
        public string s_value; // nel caso ci sia . la parte dopo il tag come "<a>testo</a>"

        public xmlnode()
        {
            s_name = "";
            p_attr_names = new System.Collections.Generic.List<string>();
            p_attr_values = new System.Collections.Generic.List<string>();
            p_childs = new System.Collections.Generic.List<xmlnode>() ;
            s_value = "";
        }
        // Creo il nodo e torno null se non riesco
        public static xmlnode create(ref System.Xml.XmlReader r)
        {
            // Cerco il primo elemento, quello corrente
            while (r.NodeType != System.Xml.XmlNodeType.Element)
            {
                if (!r.Read())
                    return null;
            }
            xmlnode curr = new xmlnode();
            curr.s_name = r.Name;
            curr.s_value = r.Value;
            // Read before moving to the attributes, since IsEmptyElement is false on an attribute
            // node. For "<tag />", no children or end tag follow.
            bool b_empty = r.IsEmptyElement; // <tag /> quando arriva il primo figlio non lo leggiamo

            // Leggo gli atributi
            while(r.MoveToNextAttribute())
            {
                curr.p_attr_names.Add(r.Name);
                curr.p_attr_values.Add(r.Value);
            }

            while (!b_empty && r.Read())
            {
                if (r.NodeType == System.Xml.XmlNodeType.Element)
                {
                    // The nested call returns with the reader on the child's end tag, or on the
                    // child itself if it is empty, so the next Read goes on with the siblings.
                    xmlnode node = xmlnode.create(ref r);
                    if (node == null)
                        break;
                    curr.p_childs.Add(node);
                }
                else if (r.NodeType == System.Xml.XmlNodeType.Text)
                {
                    // Text pieces are joined; whitespace and CDATA nodes are not collected.
                    curr.s_value += r.Value;
                }
                else if (r.NodeType == System.Xml.XmlNodeType.EndElement)
                {
                    b_empty = true;
                }
            }

            // The input ended before this element's end tag, or a child failed, so the whole node
            // is discarded.
            if (!b_empty)
                return null;
            return curr;
        }

        public string tag_value_not_empty(string name)
        {
            string s = tag_value(name);
            if (s == null)
                s = "";
            return s;
        }
        /// <summary>
        /// Looks up an attribute, not a child. Names match ignoring case, and null means absent.
        /// </summary>
        public string tag_value(string name)
        {
            for (int i = 0; i < p_attr_names.Count; i++)
            {
                if (String.Equals( name, p_attr_names[i] , StringComparison.CurrentCultureIgnoreCase))
                    return p_attr_values[i];
            }
            return null;
        }

        xmlnode _find_in_child(string name,int i_curr_level, int i_find_level, string s_tag, string s_tag_value)
        {
            int i;
            bool b_only_name = s_tag == null || s_tag_value == null;
            for (i = 0; i < p_childs.Count; i++)
            {
                xmlnode curr = p_childs[i];
                if (String.Equals(name, curr.s_name, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (b_only_name)
                        return curr;
                    string s = curr.tag_value(s_tag);
                    // The attribute value must match exactly, while element names ignore case.
                    if (s != null && s == s_tag_value)
                        return curr; // Controllo se ha un tag ###
                }
                // Depth first: each child is tested before its own children. A negative level
                // means no limit, and level 0 searches only direct children.
                if ((i_find_level < 0 || i_curr_level < i_find_level))
                {
                    xmlnode c = curr._find_in_child(name, i_curr_level + 1, i_find_level, s_tag, s_tag_value);
                    if (c != null)
                        return c;
                }
            }
            return null;
        }

        // Ritorno una sotto sezione con un livello specifico.
        // Opzionalmente faccio un mento sul valore di un tag se non è nullo
        public xmlnode find_in_childs(string name, int i_level = -1, string s_tag = null, string s_value = null)
        // Se ho un valore per il testo controllo anche che abbiano anche quello, spesso ho 
        // <tag unitRef="U-Monetary">3054500</tag><ce:sum unitRef="U-Monetary">3054500</ce:sum>
        // oppure
        // <tag contextRef="p-03">9458616</tag><tag unitRef="U-Monetary">9458616</tag>
        // Io ho bisogno della seconda, quella dell'unità di misura.
        {
            // A missing value or an empty tag name falls back to matching by name only.
            if (s_value == null || s_tag == null || s_tag == "")
            {
                s_tag = null;
                s_value = null;
            }
            return _find_in_child(name, 0, i_level, s_tag, s_value );
        }

        /// <summary>
        /// Never returns null: a missing child gives an empty node, so calls can be chained.
        /// </summary>
        public xmlnode child(string name, int i_level = -1, string s_tag = null, string s_value = null)
        {
            xmlnode r = find_in_childs(name, i_level, s_tag, s_value);
            if (r == null)
                r = new xmlnode();
            return r;
        }
    }
}
