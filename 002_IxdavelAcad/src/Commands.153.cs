using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Spec;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed partial class DelegateCache
    {
        /// <summary>
        /// These static delegates are created on first use and bound to Instance, so later runs
        /// reuse them.
        /// </summary>
        public static Func<KlLineRecord, bool> LineFilter2;

        public static Func<KlLineRecord, string> NameKey;

        public static Func<KlLineRecord, string> LineNames;

        public static Func<string[], bool> RowMatchesMarker;

        public static Func<TrenchRecord, bool> TrenchHasMembers;

        public static Func<SectionCable, string> CableLabel;



        internal string GetLineName4(KlLineRecord k)
        {
            return k.Name;
        }

        internal string GetLineDisplayName(KlLineRecord p)
        {
            return p.Name;
        }

        /// <summary>
        /// Returns true when column 3 contains either marker. A row shorter than four entries or a
        /// null cell makes this throw.
        /// </summary>
        internal bool HasFlaggedText(string[] r)
        {
            if (!r[3].Contains(StringTable.bnM()))
            {
                return r[3].Contains(StringTable.aHG());
            }

            return true;
        }

        internal bool HasMembers(TrenchRecord t)
        {
            return t.Members.Count > 0;
        }

        internal string FormatCableLabel(SectionCable c)
        {
            return c.Number.ToString() + StringTable.GetString53() + c.LineName;
        }
    }
}
