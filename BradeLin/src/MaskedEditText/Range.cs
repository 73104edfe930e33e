/*
 * Holds a start and end position, both -1 until assigned.
 */
namespace MaskedEditText
{
    internal class Range
    {
        internal Range()
        {
            Start = -1;
            End = -1;
        }

        public int Start { get; set; }
        public int End { get; set; }
    }
}
