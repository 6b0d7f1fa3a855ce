using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using agg = Autodesk.AutoCAD.Geometry;
using adb = Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core;
using CoreLabels = Ixdavel.Core.Kl;

namespace Ixdavel.Acad;

public partial class Commands
{
	private sealed partial class DelegateCache
	{
		public static Func<KlLineRecord, bool> LineFilter;

		public static Func<KlLineRecord, ObjectId> LineIdSelector;

		public static Func<CoreLabels.CableOccupancy, string> CableNameSelector;

		public static Func<CoreLabels.SectionCable, string> SectionCableNameSelector;



		internal ObjectId GetId(KlLineRecord line)
		{
			return line.Id;
		}

		internal string DescribeCable(CoreLabels.CableOccupancy cable)
		{
			return cable.LineName;
		}

		internal string DescribeCable(CoreLabels.SectionCable cable)
		{
			return cable.Number.ToString() + global::App.Text.StringTable.GetString53() + cable.LineName;
		}
	}
}
