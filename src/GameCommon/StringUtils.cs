/*
 * Provides string helpers: recursive pretty-printing of dictionaries and collections with
 * two-space indents, truncation, and word forms for small whole numbers. ToPrettyString picks the
 * dictionary or collection printer, and each printer calls back into it with deeper nesting for
 * every element.
 */
using System;
using System.Text;

namespace GameCommon {
    public static class StringUtils {

        /// <summary>
        /// Indexed directly by the number 0 to 9, which WordIfSmall relies on.
        /// </summary>
        private static string[] NUMBER_WORDS = {
            I18n._x("numwd", "zero"),
            I18n._x("numwd", "one"),
            I18n._x("numwd", "two"),
            I18n._x("numwd", "three"),
            I18n._x("numwd", "four"),
            I18n._x("numwd", "five"),
            I18n._x("numwd", "six"),
            I18n._x("numwd", "seven"),
            I18n._x("numwd", "eight"),
            I18n._x("numwd", "nine")
        };

        /// <summary>
        /// Dictionaries are checked before collections because every IDictionary is also an
        /// ICollection. Strings are not collections, so they print as themselves.
        /// </summary>
        public static string ToPrettyString(object obj, int nesting = 0) {
            if (obj is System.Collections.IDictionary) {
                return DictToPrettyString(obj as System.Collections.IDictionary, nesting);
            } else if (obj is System.Collections.ICollection) {
                return CollectionToPrettyString(obj as System.Collections.ICollection, nesting);
            } else {
                return Nest(nesting) + obj.ToString();
            }
        }

        /**
         * Returns a truncated version of the string if its length exceeds the given 
         * threshold. Otherwise returns the original string.
         */
        public static string Truncate(string str, int toLength) {
            // A null string is returned as null; Truncate("abcdef", 3) gives "abc".
            if (str == null || str.Length <= toLength) {
                return str;
            } else {
                return str.Substring(0, toLength);
            }
        }

        public static string WordIfSmall(
                double val, string format = null, IFormatProvider provider = null) {
            // Only whole numbers from 0 to 9 use the table. For example, 3.0 uses entry three,
            // while 3.5 or 10 go through ToString with the given format and provider.
            if (val >= 0 && val < 10 && (int) val == val) {
                return I18n._("numwd", NUMBER_WORDS[(int) val]);
            } else {
                return val.ToString(format, provider);
            }
        }

        private static string DictToPrettyString(System.Collections.IDictionary dictionary, int nesting) {
            StringBuilder strb = new StringBuilder();
            strb.Append(Nest(nesting) + "{\n");
            foreach (System.Collections.DictionaryEntry entry in dictionary) {
                // Keys sit one level deeper than the braces and values two levels deeper, so a map
                // of a to 1 at nesting 0 prints "{", "  a:", "    1" and "}" on separate lines.
                strb.Append(ToPrettyString(entry.Key, nesting + 1) + ":\n");
                strb.Append(ToPrettyString(entry.Value, nesting + 2) + "\n");
            }
            strb.Append(Nest(nesting) + "}");
            return strb.ToString();
        }

        private static string CollectionToPrettyString(System.Collections.ICollection collection, int nesting) {
            StringBuilder strb = new StringBuilder();
            strb.Append(Nest(nesting) + "[\n");
            foreach (object eachItem in collection) {
                strb.Append(ToPrettyString(eachItem, nesting + 1) + "\n");
            }
            strb.Append(Nest(nesting) + "]");
            return strb.ToString();
        }

        /// <summary>
        /// Adds two spaces per level; zero or a negative level gives an empty string.
        /// </summary>
        private static string Nest(int level) {
            StringBuilder strb = new StringBuilder();
            for (int i = 0; i < level; ++i) {
                strb.Append("  ");
            }
            return strb.ToString();
        }

    }
}
