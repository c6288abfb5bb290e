/*
 * Matches a string against a filter in which '*' stands for any run of characters, including none,
 * and all other characters must appear literally. The filter is cut into literal segments at each
 * '*'. A leading segment must match at the start of the value. Each later segment is searched for
 * from where the previous match ended. A final segment with no '*' after it must end the value.
 */
using System;

namespace HelperLibrary
{
    public class AdvString
    {
        /// <summary>
        /// The one wildcard character used by every scan and check below.
        /// </summary>
        static char cWildCard = '*';

        public static bool CompareStringLike(string value, string filter, StringComparison stringComp)
        {
            // Null arguments raise ProgramException rather than ArgumentNullException.
            if (value == null || filter == null) throw new ProgramException("Invalid string arguments.");
            // An empty filter matches any value; a non-empty filter never matches an empty value,
            // even "*".
            if (filter.Length == 0) return true;
            if (value.Length == 0) return false;

            // iFilterIndex and iValueIndex are scan positions; iResult holds the next '*'
            // position, or -1 when there is none.
            int iFilterIndex = 0, iValueIndex = 0, iResult = 0;
            string item;

            while (filter.Contains("**")) filter = filter.Replace("**", "*");

            // The literal branch can run only on the first pass, because every segment taken ends
            // at a '*' or at the end of the filter.
            while (iValueIndex < value.Length && iFilterIndex < filter.Length)
            {
                if (filter[iFilterIndex] == cWildCard)
                {
                    iFilterIndex++;
                    if (iFilterIndex >= filter.Length) break;
                    // The segment runs up to the next '*'; if there is none, it is the rest of the
                    // filter.
                    iResult = filter.IndexOf(cWildCard, iFilterIndex);
                    if (iResult > iFilterIndex)
                    {
                        item = filter.Substring(iFilterIndex, iResult - iFilterIndex);
                        iFilterIndex = iResult;
                    }
                    else
                    {
                        item = filter.Substring(iFilterIndex);
                        iFilterIndex += item.Length;
                    }
                    // The last segment must end the value without overlapping text already
                    // matched: "abc" against "a*bc" gives 3-2 >= 1, which is true.
                    if (iResult < 0) return value.Length - item.Length >= iValueIndex && value.EndsWith(item, stringComp);
                    // This takes the first occurrence of the segment, so "a*b*c" against "abxbc"
                    // matches its "b" at index 1.
                    iValueIndex = value.IndexOf(item, iValueIndex, stringComp);
                    if (iValueIndex < 0) return false;
                    iValueIndex += item.Length;
                    if (iResult < iFilterIndex && iValueIndex < value.Length) return false;
                }
                else
                {
                    iResult = filter.IndexOf(cWildCard, iFilterIndex);
                    if (iResult > iFilterIndex)
                    {
                        item = filter.Substring(iFilterIndex, iResult - iFilterIndex);
                        iFilterIndex = iResult;
                    }
                    else
                    {
                        item = filter.Substring(iFilterIndex);
                        iFilterIndex += item.Length;
                    }
                    iValueIndex = value.IndexOf(item, iValueIndex, stringComp);
                    // A leading literal must start at index 0; "xab" against "ab*" gives 1 here
                    // and fails.
                    if (iValueIndex != 0) return false;
                    iValueIndex += item.Length;
                    // With no '*' in the filter, the whole value must equal it.
                    if (iResult < iFilterIndex && iValueIndex < value.Length) return false;
                }
            }

            // The loop can stop with only a trailing '*' left: "ab" against "ab*" stops at filter
            // index 2 and matches.
            return iFilterIndex >= filter.Length || filter.Substring(iFilterIndex) == cWildCard.ToString();
        }

        /// <summary>
        /// Defaults to case-insensitive ordinal matching.
        /// </summary>
        public static bool CompareStringLike(string value, string filter)
        {
            return CompareStringLike(value, filter, StringComparison.OrdinalIgnoreCase);
        }
    }
}
