/*
 * Loads a language's word list and answers letter and word queries against it.
 * loadDictionaryIfNeeded picks the DictInfo with the matching name and, if its output file is
 * missing, deletes the unpacked dictionary files and unpacks the gzip resource. It then reads the
 * file's first line as XML letter counts and keeps the file open for lookups. getRandomLetter and
 * getLetterValue use those counts, and containsWord binary-searches the open file. s_DictInfos
 * must be set before any load or delete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.IO.Compression;
using WordClick.Shared;

namespace WordClick.Model
{
    public class Dictionary : IDisposable
    {
        /// <summary>
        /// Per-letter counts read from the metadata line; the weights for getRandomLetter and the
        /// divisor in getLetterValue.
        /// </summary>
        Dictionary<char, int> letterToCountM = new Dictionary<char, int>();
        /// <summary>
        /// Kept open after a load for containsWordHelper's seeks; it is replaced on each load and
        /// released by Dispose.
        /// </summary>
        private System.IO.Stream dictionaryStreamM;
        /// <summary>
        /// Sum of all letter counts; the range of the random draw.
        /// </summary>
        int letterCountM;
        private static char[] splitcharM = ";".ToCharArray();
        Random random = new Random();
        /// <summary>
        /// Largest single letter count, the numerator in getLetterValue.
        /// </summary>
        int maxCountM;
        private string dictionaryNameM = "";
        /// <summary>
        /// Entry 0's output path also decides the directory that s_deleteTempDictionarys clears.
        /// </summary>
        public static DictInfo[] s_DictInfos { get; set; }

        public const string STR_SWEDISH = "Swedish";
        public const string STR_ENGLISH = "English";
        public const string STR_GERMAN = "German";
        public const string STR_SPANISH = "Spanish";

        public string dictionaryName
        {
            get { return dictionaryNameM; }
        }

        public Dictionary()
        {
        }



        public static void s_deleteTempDictionarys()
        {
            // Deletes every file matching *.Dictionary* in that directory, so the other languages'
            // unpacked files go too.
            foreach (var file in Directory.GetFiles(Path.GetDirectoryName(s_DictInfos[0].outFileNameM), "*.Dictionary*"))
            {
                File.Delete(file);
            }
        }

        static string[] s_dictinaryNamesM = new string[] { "English", "German", "Spanish", "Swedish" };

        public static string[] s_getDictionaryNames()
        {
            return s_dictinaryNamesM;
        }

        /// <summary>
        /// The loop stops at the first entry with a matching name whose file is missing, leaving di
        /// on it. If no name matches, or the file exists, nothing is unpacked.
        /// </summary>
        static void copyDictionaryIfNeccesary(string dictionaryName, DictInfo[] dictInfos)
        {
            bool doCopy = false;
            DictInfo di = null;
            for (int i = 0; !doCopy && i < dictInfos.Length; i++)
            {

                di = dictInfos[i];
                if (di.dictionaryNameM == dictionaryName)
                {
                    if (!File.Exists(di.outFileNameM))
                    {
                        doCopy = true;
                    }
                }
            }
            if (doCopy)
            {
                // Clearing first leaves at most this one freshly unpacked dictionary on disk.
                s_deleteTempDictionarys();
                decompressFile(di);
            }
        }

        /// <summary>
        /// Streams the gzip resource to outFileNameM in 10000-byte chunks. If it fails partway, the
        /// partial file is deleted, so a later load unpacks it again.
        /// </summary>
        private static void decompressFile(DictInfo di)
        {
            try
            {
                using (Stream SW = new FileStream(di.outFileNameM, FileMode.Create))
                {
                    using (var istream = di.inStreamCreationSubmitterCaller())
                    {
                        using (GZipStream GZread = new GZipStream(istream, CompressionMode.Decompress))
                        {
                            byte[] compBuffer = new byte[10000];
                            int sz = 0;
                            bool first = true;
                            // Read returns 0 only at the end of the decompressed data, which ends
                            // the loop.
                            while ((sz = GZread.Read(compBuffer, 0, compBuffer.Length)) > 0)
                            {
                                if (first)
                                {
                                    first = false;
                                }
                                SW.Write(compBuffer, 0, sz);
                            }
                        }
                    }
                }
            }
            catch (Exception a)
            {
                File.Delete(di.outFileNameM);
                throw a;
            }
        }


        /// <summary>
        /// Weighted draw: subtract counts until the draw falls inside one. With a=3, b=1, sum is
        /// 0..3; 0–2 give 'a', and 3 becomes 0 after subtracting 3, giving 'b'. Returns 'a' when no
        /// counts are loaded.
        /// </summary>
        public char getRandomLetter()
        {
            char ch = 'a';
            // NextDouble is below 1, so sum stays within 0..letterCountM-1.
            int sum = (int)(random.NextDouble() * letterCountM);
            foreach (var pair in letterToCountM)
            {
                if (sum < pair.Value)
                {
                    ch = pair.Key;
                    break;
                }
                else
                {
                    sum -= pair.Value;
                }
            }
            return ch;
        }

        public int getLetterValue(char ch)
        {
            // Rarer letters score higher, capped at 10. With maxCountM 1000 and a count of 300,
            // 3.33 rounds to 3, and the most common letter scores 1. A lower-cased letter missing
            // from the counts throws KeyNotFoundException.
            return Math.Min(10, (int)Math.Round((double)(maxCountM) / letterToCountM[Char.ToLower(ch)]));
        }

        /// <summary>
        /// Metadata is always reloaded, so state is reset first; only the unpacking is conditional.
        /// </summary>
        public void loadDictionaryIfNeeded(string dictionaryName)
        {
            this.dictionaryNameM = dictionaryName;
            letterToCountM.Clear();
            letterCountM = 0;
            maxCountM = 0;

            // If no name matches, di keeps an empty path and opening the file below throws.
            DictInfo di = new DictInfo("", "", null);
            // There is no break, so the last entry with a matching name wins.
            for (int i = 0; i < s_DictInfos.Length; i++)
            {
                if (s_DictInfos[i].dictionaryNameM == dictionaryName)
                {
                    di = s_DictInfos[i];
                }
            }

            // Closed before the copy step, which may delete unpacked files, including the one this
            // stream holds.
            if (dictionaryStreamM != null)
            {
                dictionaryStreamM.Dispose();
                dictionaryStreamM = null;
            }
            copyDictionaryIfNeccesary(dictionaryName, s_DictInfos);
            // This first pass reads only the metadata line. The file is then reopened as a
            // separate stream for random-access searching.
            using (var fs = new FileStream(di.outFileNameM, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (TextReader tr = new StreamReader(fs, Encoding.UTF8))
                {
                    loadDictionaryMetadata(tr);
                }
            }

            dictionaryStreamM = new FileStream(di.outFileNameM, FileMode.Open, FileAccess.Read, FileShare.Read);


        }

        /// <summary>
        /// Expects the first line to hold l elements whose n attribute is a decimal character code
        /// and c a count. A repeated character makes Add throw.
        /// </summary>
        private void loadDictionaryMetadata(TextReader textReader)
        {

            string xml = textReader.ReadLine();
            letterCountM = 0;
            maxCountM = 0;
            using (XmlReader xmlReader1 = XmlReader.Create(new StringReader(xml)))
            {
                while (xmlReader1.ReadToFollowing("l"))
                {
                    xmlReader1.MoveToAttribute("n");
                    char character = (char)Convert.ToInt32(xmlReader1.Value);
                    xmlReader1.MoveToAttribute("c");
                    int count = Convert.ToInt32(xmlReader1.Value);
                    letterCountM += count;
                    letterToCountM.Add(character, count);
                    maxCountM = Math.Max(maxCountM, count);
                }
            }

        }



        #region text
        /// <summary>
        /// Returns the word when found, else "". The metadata line at offset 0 is never compared,
        /// because the search always skips to just past an LF.
        /// </summary>
        internal string containsWord(string lcInWord)
        {
            return containsWordHelper(lcInWord, 0, dictionaryStreamM.Length - 1);
        }



        private enum Utf8ParseState : int { PARSING_CHAR, PARSING_CR, PARSING_LF };

        /// <summary>
        /// Must order words the same way the file is sorted, or the search takes the wrong half.
        /// </summary>
        MyStringComparer stringComparer = new MyStringComparer();


        /// <summary>
        /// Binary search over the byte range of the sorted word file, one word per LF-terminated
        /// line. It seeks to the midpoint, skips the partial line there and compares the next full
        /// line, or searches below the midpoint when there is none; a range of one byte or less
        /// ends the search with "".
        /// </summary>
        private string containsWordHelper(string inWord, long min, long max)
        {
            if (max - min <= 1)
            {
                return "";
            }
            // For min 0, max 1000, mid is 500.
            long mid = min + (max - min) / 2;

            dictionaryStreamM.Seek(mid, SeekOrigin.Begin);
            bool ok = true;
            bool found = false;
            // Skips the partial line at mid; reaching EOF before an LF clears ok.
            while (ok & !found)
            {
                int c = dictionaryStreamM.ReadByte();
                if (c == -1)
                {
                    ok = false;
                }
                if (c == 10)
                {
                    found = true;
                }
            }

            if (ok)
            {

                string dictWord = null;
                // Lines are read into this fixed buffer, so each word line must fit in 100 bytes.
                byte[] dictBytes = new byte[100];
                int dictCount = 0;
                do
                {
                    int c = dictionaryStreamM.ReadByte();
                    if (c == -1)//EOF
                    {
                        ok = false;
                    }
                    else
                    {
                        // Only LF ends a line; any other byte, CR included, becomes part of the
                        // word.
                        if (c != 10)//LF
                        {
                            dictBytes[dictCount++] = (byte)c;
                        }
                        else
                        {
                            dictWord = Encoding.UTF8.GetString(dictBytes, 0, dictCount);
                        }
                    }
                } while (ok && dictWord == null);

                if (ok)
                {
                    int c = stringComparer.Compare(inWord, dictWord);
                    if (c == 0)
                    {
                        return inWord;
                    }
                    else if (c > 0)
                    {
                        // inWord sorts after the line, which lies beyond mid, so mid stays the
                        // lower bound.
                        return containsWordHelper(inWord, mid, max);
                    }
                    else if (c < 0)
                    {
                        return containsWordHelper(inWord, min, mid);
                    }
                }
            }
            // The end of the file was reached, so the midpoint lies in the last line, and the
            // word can only be at a lower offset.
            return containsWordHelper(inWord, min, mid);
        }
        #endregion text
        #region IDisposable Members

        /// <summary>
        /// Closes the search stream. containsWord needs another load before it can run again.
        /// </summary>
        public void Dispose()
        {
            if (dictionaryStreamM != null)
            {
                dictionaryStreamM.Dispose();
                dictionaryStreamM = null;
            }
        }

        #endregion
    }
}
