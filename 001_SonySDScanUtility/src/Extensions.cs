/*
 * Sets the first length elements of an array to one value. A length of 0 means the whole array,
 * and a length beyond the array throws IndexOutOfRangeException.
 */
namespace Sony.SDScanUtility
{
    public static class Extensions
    {
        public static void Fill<T>(this T[] source, T value, int length = 0)
        {
            int setLength = length;
            if (setLength == 0)
            {
                setLength = source.Length;
            }
            for (int i = 0; i < setLength; i++)
            {
                source[i] = value;
            }
        }
    }

}
