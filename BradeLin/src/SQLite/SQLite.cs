/*
 * Declares a flags enum of table-creation options and an enum of table-change kinds.
 */
using System;

namespace SQLite
{
	[Flags]
    public enum CreateFlags
    {
        None = 0x0,

        ImplicitPK = 0x1,

        ImplicitIndex = 0x2,

        /// <summary>
        /// AllImplicit is ImplicitPK | ImplicitIndex (0x1 | 0x2).
        /// </summary>
        AllImplicit = 0x3,

        AutoIncPK = 0x4
    }

    public enum NotifyTableChangedAction
    {
        Insert,

        Update,

        Delete
    }
}
