/*
 * Gives two ways to score how alike two strings are. SimilarityTool.CompareStrings splits each
 * string into whitespace-separated words and breaks every word into adjacent two-character pairs.
 * It returns twice the shared pairs over the total pairs, a value from 0 to 1, ignoring case.
 * LevenshteinDistance counts the fewest single-character inserts, deletes and substitutions
 * between the strings and turns that count into a score from 0 to 100.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace MelraBex
{
    public class SimilarityTool
    {
        /// <summary>
        /// compareStrings,得到一个相似性的系数，越大越接近
        /// </summary>
        /// <param name="str1"></param>
        /// <param name="str2"></param>
        /// <returns></returns>
        public double CompareStrings(string str1, string str2)
        {
            List<string> pairWords1 = this.WordLetterPairs(str1.ToUpper());
            List<string> pairWords2 = WordLetterPairs(str2.ToUpper());
            int intersection = 0;
            // Worked example: FRANCE gives FR RA AN NC CE and FRENCH gives FR RE EN NC CH. FR and
            // NC match, so the score is 2 × 2 / 10 = 0.4.
            int union = pairWords1.Count + pairWords2.Count;
            // Happens when neither string has a word of two or more characters, such as "a" and
            // "B". The result is then case-insensitive equality, 1 or 0, which also avoids
            // dividing by zero.
            if (union == 0)
                return str1.ToUpper() == str2.ToUpper() ? 1 : 0;
            for (int i = 0; i < pairWords1.Count; i++)
            {
                for (int j = 0; j < pairWords2.Count; j++)
                {
                    if (pairWords1[i] == pairWords2[j])
                    {
                        intersection++;
                        // Removing the matched pair lets each pair in the second list match only
                        // once. A pair repeated in one string is therefore counted only as often
                        // as both strings contain it.
                        pairWords2.RemoveAt(j);
                        break;
                    }
                }
            }
            return (2.0 * intersection) / union;
        }
        private List<string> WordLetterPairs(string str)
        {
            List<string> allPairs = new List<string>();
            string[] words = Regex.Split(str, "\\s");
            for (int w = 0; w < words.Length; w++)
            {
                // Splitting on a single whitespace character yields empty entries for runs of
                // spaces and for leading spaces. Skipping them also keeps LetterPairs from getting
                // an empty word, where Length - 1 would be negative.
                if (!string.IsNullOrEmpty(words[w]))
                {
                    string[] pairsInWord = LetterPairs(words[w]);
                    for (int p = 0; p < pairsInWord.Length; p++)
                    {
                        allPairs.Add(pairsInWord[p]);
                    }
                }
            }
            return allPairs;
        }
        private string[] LetterPairs(string str)
        {
            // A one-character word gives zero pairs and an empty array.
            int numPairs = str.Length - 1;
            string[] pairs = new string[numPairs];
            for (int i = 0; i < numPairs; i++)
            {
                pairs[i] = str.Substring(i, 2);
            }
            return pairs;
        }
    }

    /// <summary>
    /// Levenshtein距离（Levenshtein Distance），是编辑距离（edit distance）的一种。指两个字串之间，由一个转成另一个所需的最少编辑操作次数。

    /// 允许的编辑操作有将一个字符替换成另一个字符，插入一个字符，删除一个字符。

    /// 例如将 ”kitten“ 一字转成 ”sitting" 所需要的最少编辑操作次数为3，因为需要进行以下3个步骤：

    /// kitten → sitten （置换'k'为's'） 

    /// sitten → sittin （置换'e'为'i'） 

    /// sittin → sitting （插入'g'）
    /// </summary>
    public class LevenshteinDistance
    {


        #region  算法实现
        private int LowerOfThree(int first, int second, int third)
        {
            return Math.Min(Math.Min(first, second), third);
        }
        private int Levenshtein_Distance(string str1, string str2)
        {
            int[,] matrix;
            int len1 = str1.Length;
            int len2 = str2.Length;
            int cost = 0;
            char ch1;
            char ch2;
            int i = 0;
            int j = 0;

            if (len1 == 0)
                return len2;
            if (len2 == 0)
                return len1;
            // matrix[i, j] is the distance between the first i characters of str1 and the first j
            // characters of str2. Row 0 and column 0 are the cost of inserting or deleting
            // everything.
            matrix = new int[len1 + 1, len2 + 1];

            for (i = 0; i <= len1; i++)
            {
                matrix[i, 0] = i;
            }
            for (j = 0; j <= len2; j++)
            {
                matrix[0, j] = j;
            }
            for (i = 1; i <= len1; i++)
            {
                ch1 = str1[i - 1];
                for (j = 1; j <= len2; j++)
                {
                    ch2 = str2[j - 1];
                    if (ch1.Equals(ch2))
                        cost = 0;
                    else
                        cost = 1;
                    // Takes the cheapest of deleting from str1, inserting into str1, or keeping or
                    // substituting the current character pair.
                    matrix[i, j] = LowerOfThree(matrix[i - 1, j] + 1, matrix[i, j - 1] + 1, matrix[i - 1, j - 1] + cost);
                }
            }
            for (i = 0; i <= len1; i++)
            {
                for (j = 0; j <= len2; j++)
                {
                    Console.Write(" {0} ", matrix[i, j]);
                }
                Console.WriteLine("");
            }
            return matrix[len1, len2];
        }

        /// <summary>
        ///<remarks>编辑距离 </remarks>
        /// </summary>
        /// <param name="str1">String 1</param>
        /// <param name="str2">String 2</param>
        /// <returns>返回相似度字符差异率</returns>
        public int LevenshteinDistancePercent(string str1, string str2)
        {
            int maxLen = Levenshtein_Distance(str1, str2);
            // maxLen holds the edit distance, not a length. For kitten and sitting the distance is
            // 3 and the longer length is 7; 300 / 7 is 42 in integer division, so the result is
            // 58. Two empty strings give 100 because the divisor is at least 1.
            return 100 - maxLen * 100 / Math.Max(1, Math.Max(str1.Length, str2.Length));
        }
        #endregion
    }
}
