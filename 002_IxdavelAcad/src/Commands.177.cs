using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Scheme;
using Ixdavel.Core.Spec;

#nullable enable
namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed partial class DelegateCache
    {
        /// <summary>
        /// These delegates are created on first use with ??= and bound to Instance, so later runs
        /// reuse the same objects.
        /// </summary>
        public static Func<(string, string, DocTable), bool>? HasNotesFilter;

        public static Func<(ObjectId, string), string>? EntryKeySelector;

        public static Func<IGrouping<string, (ObjectId, string)>, string>? GroupKeySelector;

        public static Func<IGrouping<string, (ObjectId, string)>, ObjectId>? GroupFirstIdSelector;

        public static Func<KlLineRecord, bool>? LineNamePredicate;

        public static Func<string, bool>? MarkerTextPredicate;

        public static Predicate<ReportItem>? KeyPrefixPredicate;

        public static Predicate<ReportItem>? OldKeyPredicate;

		internal bool GetTupleDistance((string, string, DocTable) p)
		{
			return p.Item3.Notes.Count > 0;
		}

		internal string CountChildNodes((ObjectId, string) x)
		{
			return x.Item2;
		}

		internal string GetGroupKey3(IGrouping<string, (ObjectId, string)> x)
		{
			return x.Key;
		}

		internal ObjectId GetFirstId(IGrouping<string, (ObjectId, string)> x)
		{
			return x.First().Item1;
		}

		internal bool IsNamedLine(KlLineRecord my)
		{
			return my.Name == StringTable.aIK();
		}

		internal bool ContainsMarker5(string my)
		{
			return my.Contains(StringTable.CachedString17731());
		}

		internal bool HasKeyPrefix(ReportItem my)
		{
			return my.Key.StartsWith(StringTable.bXC(), StringComparison.Ordinal);
		}

		internal bool IsOldKey(ReportItem my)
		{
			return my.Key == _updOldKey;
		}
	}
}
