/*
 * Builds English status text: joins a list of names into a phrase and picks the article "a" or
 * "an".
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Pridanor.Fetch.Core
{
    public class SentenceBuilder
    {
        public static string CreateSentenceFromList(IList<string> words, string joinWord)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < words.Count; i++)
            {
                // For {A, B, C} with "or" it appends "A", then ", B", then " or C", giving "A, B
                // or C". Two items give "A or B", one gives "A" and none gives an empty string.
                if ((i == words.Count-1) && (words.Count > 1))
                {
                    sb.Append(' ');
                    sb.Append(joinWord);
                    sb.Append(' ');
                }
                else if (i > 0)
                {
                    sb.Append(", ");
                }

                sb.Append(words[i]);
            }

            return sb.ToString();
        }

        public static string PrefixStringWithAorAn(string str)
        {
            // Requires a non-empty string, since reading index 0 of an empty one throws.
            var firstChar = str.ToLower()[0];
            // Vowel starts take "an", except words starting with "one": "Omron" gives "an Omron",
            // while "one unit" gives "a one unit".
            if (!(firstChar == 'a' || firstChar == 'e' || firstChar == 'i' || firstChar == 'o' || firstChar == 'u') ||
                str.ToLower().StartsWith("one"))
            {
                return $"a {str}";
            }

            return $"an {str}";
        }
    }
}
