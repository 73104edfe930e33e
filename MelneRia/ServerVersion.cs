using System;

namespace MelneRia
{
    public static class ServerVersion
    {
        /// <summary>
        /// Shared for callers to lock on. Nothing in this class locks on it.
        /// </summary>
        public static readonly object KeeperHook = new object();

        /// <summary>
        /// Compares two dotted versions part by part as numbers; a missing or non-numeric part
        /// counts as 0, so "1.2" equals "1.2.0" and "1.10" is above "1.9".
        /// </summary>
        /// <returns>Greater than 0 when a is newer than b, 0 when equal, less than 0 when older.</returns>
        public static int CompareVersions(string a, string b)
        {
            string[] pa = (a ?? "").Trim().Split('.');
            string[] pb = (b ?? "").Trim().Split('.');
            for (int i = 0; i < Math.Max(pa.Length, pb.Length); i++)
            {
                long va = i < pa.Length && long.TryParse(pa[i].Trim(), out long x) ? x : 0;
                long vb = i < pb.Length && long.TryParse(pb[i].Trim(), out long y) ? y : 0;
                if (va != vb)
                    return va > vb ? 1 : -1;
            }
            return 0;
        }
    }
}
