// Stand-in for SharePoint Server's SPHttpUtility (Microsoft.SharePoint.dll can't be had here).
using System;
using System.Text;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPHttpUtility
    {
        // Escapes text for a JavaScript string literal: letters, digits and a few safe marks stay,
        // every other character becomes a \uXXXX escape.
        public static string EcmaScriptStringLiteralEncode(string scriptLiteralToEncode)
        {
            if (scriptLiteralToEncode == null) return null;
            StringBuilder encoded = new StringBuilder();
            foreach (char c in scriptLiteralToEncode)
            {
                if (Char.IsLetterOrDigit(c) || c == ' ' || c == '_' || c == '-' || c == '.' || c == ',') encoded.Append(c);
                else encoded.AppendFormat("\\u{0:x4}", (int)c);
            }
            return encoded.ToString();
        }
    }
}
