/*
 * Converts between strings and bools, ints and dotted version numbers for the update XML. Every
 * parse failure becomes XMLBreakException, so callers can catch one type and map it to their own
 * error.
 */
namespace Sony.SDScanUtility
{
    internal class XMLUtility
    {
        private const string ToStringType = "D";

        /// <summary>
        /// bool型を文字列に変換
        /// </summary>
        /// <param name="b">bool型データ</param>
        /// <returns>文字列</returns>
        public static string BoolToString(bool b)
        {
            return (b ? "yes" : "no");
        }

        /// <summary>
        /// 文字列をbool型に変換
        /// </summary>
        /// <param name="s">文字列</param>
        /// <returns>bool型データ</returns>
        public static bool StringToBool(string s)
        {
            // Matching is exact and case-sensitive: "Yes", " yes" or null all throw
            // XMLBreakException.
            if(s == "yes")
            {
                return true;
            }
            else if(s == "no")
            {

                return false;
            }
            else
            {
                throw new XMLBreakException();
            }
        }

        /// <summary>
        /// 文字列をint型に変換
        /// </summary>
        /// <param name="s">文字列</param>
        /// <returns>int型データ</returns>
        public static int StringToInt(string s)
        {
            int ret = 0;
            try
            {
                // Null, non-numeric and out-of-range input such as "2147483648" all become
                // XMLBreakException.
                ret = int.Parse(s);
            }
            catch
            {
                throw new XMLBreakException();
            }
            return ret;
        }

        /// <summary>
        /// int型を文字列に変換
        /// </summary>
        /// <param name="i">int型データ</param>
        /// <returns>文字列</returns>
        public static string IntToString(int i)
        {
            string ret = string.Empty;
            try
            {
                ret = i.ToString(ToStringType);
            }
            catch
            {
                throw new XMLBreakException();
            }
            return ret;
        }

        /// <summary>
        /// バージョン文字列の分離
        /// </summary>
        /// <param name="s">バージョン文字列</param>
        /// <param name="max">分離文字列数</param>
        /// <returns>バージョン配列</returns>
        public static int[] VersionSplit(string s, int max = 0)
        {
            // A null s throws NullReferenceException rather than XMLBreakException, so callers
            // check for null first.
            var split = s.Split('.');

            if (max != 0 && (split.Length < max))
            {
                throw new XMLBreakException();
            }

            var ret = new int[((max != 0) ? max : split.Length)];

            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = StringToInt(split[i]);
            }
            return ret;
        }

        /// <summary>
        /// バージョン配列の結合
        /// </summary>
        /// <param name="i">バージョン配列</param>
        /// <returns>バージョン文字列</returns>
        public static string VersionConnect(int[] i)
        {
            // The array needs at least three entries, and any extras are ignored: [1, 2, 3] gives
            // "1.2.3".
            return IntToString(i[0]) + "." + IntToString(i[1]) + "." + IntToString(i[2]);
        }
    }
}
