/*
 * Orders strings ordinally, character code by character code, and puts a string before any longer
 * string that starts with it.
 */
using System;
using System.Collections.Generic;

namespace WordClick.Shared
{
    public class MyStringComparer:IComparer<string>
    {
        /// <summary>
        /// Only -1, 0 or +1 is returned, so "ab" vs "ac" gives -1. A null argument throws, because
        /// Length is read without a check.
        /// </summary>
        public int Compare(string x, string y)
        {
            int result = 0;
            int n = Math.Min(x.Length, y.Length);
            for (int i = 0; i < n && result == 0; i++)
            {
                if (x[i] < y[i])
                {
                    result = -1;
                }
                else if (x[i] > y[i])
                {
                    result = +1;
                }
                else
                {
                    result = 0;
                }
            }
            // The strings are equal up to the shorter length, so length decides: "ab" vs "abc"
            // gives -1.
            if (result == 0)
            {
                if (x.Length < y.Length)
                {
                    result = -1;
                }
                if (x.Length > y.Length)
                {
                    result = +1;
                }
            }

            return result;
        }
    }
}
