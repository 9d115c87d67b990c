/*
 * Adds a Fill extension for arrays. It writes one value into the first length slots, or into every
 * slot when length is zero.
 */
namespace Sony.SDScanUtility
{
    public static class Extensions
    {
        static Extensions()
        { }

        public static void Fill<T>(this T[] source, T value, int length=0)
        {
            var _length = length;
            if (_length == 0)
            {
                _length = source.Length;
            }
            for (int i = 0; i < _length; i++)
            {
                source[i] = value;
            }
        }
    }
}
