using System.Collections.Generic;

namespace MelneRia.Collections
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// Yields, in ascending order, every position in buffer[index .. index + size) where the
        /// whole pattern starts. Matches do not overlap: the search resumes after each match.
        /// </summary>
        public static IEnumerable<int> Locate(this byte[] buffer, int index, int size, byte[] pattern)
        {
            if (buffer == null || pattern == null || pattern.Length == 0)
                yield break;
            int end = index + size - pattern.Length;
            for (int i = index; i <= end; i++)
            {
                int j = 0;
                while (j < pattern.Length && buffer[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                {
                    yield return i;
                    i += pattern.Length - 1;
                }
            }
        }
    }
}
