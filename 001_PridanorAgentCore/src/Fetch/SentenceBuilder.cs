/*
 * Builds English phrase pieces: joining words with a conjunction before the last one, and choosing
 * "a" or "an" from a word's first letter.
 */
using System.Collections.Generic;
using System.Text;

namespace Pridanor.Agent.Core.Fetch
{
    public class SentenceBuilder
    {
        public static string CreateSentenceFromList(IList<string> words, string joinWord)
        {
            var builder = new StringBuilder();

            for (int index = 0; index < words.Count; ++index)
            {
                // Only the last of two or more words gets the join word, without commas:
                // ["red","green","blue"] with "and" gives "red green and blue"; an empty list
                // gives an empty string.
                if ((words.Count > 1) && 
                    (index == (words.Count - 1)) )
                {
                    builder.Append(' ');
                    builder.Append(joinWord);
                    builder.Append(' ');
                }
                else if (index > 0)
                {
                    builder.Append(" ");
                }

                builder.Append(words[index]);
            }

            return builder.ToString();
        }

        public static string PrefixStringWithAorAn(string str)
        {
            // An empty str throws at the [0] index.
            var firstLetterOfWord = str.ToLower()[0];

            if ((firstLetterOfWord == 'a') || 
                (firstLetterOfWord == 'i') ||
                (firstLetterOfWord == 'e') || 
                (firstLetterOfWord == 'u') || 
                (firstLetterOfWord == 'o'))
            {
                // Vowel words starting "uni" take "a": "unit" becomes "a unit", while "umbrella"
                // becomes "an umbrella".
                if (str.ToLower().StartsWith("uni"))
                {
                    return string.Format("a {0}", str);
                }
                
                return string.Format("an {0}", str);
            }
            else
            {
                return string.Format("a {0}", str);                
            }
        }
    }
}
