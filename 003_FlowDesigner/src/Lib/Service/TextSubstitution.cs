/*
 * Replaces each [key] placeholder with its value from Variables, one key at a time. For example,
 * "Hi [Name]" with Name set to Ann gives "Hi Ann".
 */
using System;
using System.Collections.Generic;

namespace Flow.Designer.Lib.Service
{
    public class TextSubstitution
    {
        public Dictionary<string, string> Variables { get; set; }

        public TextSubstitution() { Variables = new Dictionary<string, string>(); }

        public string Render(string src)
        {
            foreach (string k in Variables.Keys)
            {
                src = src.Replace("[" + k + "]", Variables[k]);
            }
            return src;
        }
    }
}
