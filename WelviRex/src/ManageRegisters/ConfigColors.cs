/*
 * Holds color rules for tables. TableColor keeps a rule with an integer RULEID, and each subclass
 * wraps an existing TableColor by copying its fields and recasting RULEID to its own enum.
 * TableConfiguredColor is a plain field and RGB pair.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using WelviRex.App.Enums;
using WelviRex.App.Enums.System;

namespace ManageRegisters
{
    [DataContract]
    public class TableConfiguredColor
    {
        [DataMember]
        public string FieldId { get; set; }
        [DataMember]
        public string ColorRGB { get; set; }
    }

    [DataContract]
    public class TableColor
    {
        [DataMember]
        public Tables TABLEID { get; set; }
        [DataMember]
        public int RULEID { get; set; }
        [DataMember]
        public string FIELDID { get; set; }
        [DataMember]
        public int ACTIVE { get; set; }
        [DataMember]
        public string COLORRGB { get; set; }

        /// <summary>
        /// Copies every field except RULEID; the subclass constructors set their own typed RULEID
        /// instead.
        /// </summary>
        public void CopyTo(TableColor color)
        {
            color.TABLEID  = this.TABLEID;
            color.FIELDID  = this.FIELDID;
            color.ACTIVE   = this.ACTIVE;
            color.COLORRGB = this.COLORRGB;
        }
    }

    [DataContract]
    public class TableColorOrders : TableColor
    {
        /// <summary>
        /// This RULEID hides the base one, and the base RULEID is never set, so code holding the
        /// object as a TableColor reads 0 there. The enum cast does not check that the number is
        /// defined.
        /// </summary>
        [DataMember]
        public new ColorRulesOrders RULEID { get; set; }

        public TableColorOrders(TableColor color)
        {
            color.CopyTo(this);
            this.RULEID = (ColorRulesOrders)color.RULEID;
        }
    }

    [DataContract]
    public class TableColorDriverShifts : TableColor
    {
        [DataMember]
        public new ColorRulesDriverShifts RULEID { get; set; }

        public TableColorDriverShifts(TableColor color)
        {
            color.CopyTo(this);
            this.RULEID = (ColorRulesDriverShifts)color.RULEID;
        }
    }

}
