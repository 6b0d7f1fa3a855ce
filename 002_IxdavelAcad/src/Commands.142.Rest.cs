using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Spec;


namespace Ixdavel.Acad
{
    public partial class Commands
    {

        internal static string PrefixFirstField(string text, string prefix)
        {
            var matcher = new PrefixMatcher { Prefix = prefix };
            // The text is returned unchanged unless every comma-separated field starts with the
            // prefix and the first field is exactly the prefix plus the marker. Only then is the
            // whole list collapsed to the prefix with the all-suffix. Fields are not trimmed.
            if (!text.Split(',').All(matcher.StartsWithPrefix) || text.Split(',')[0] != matcher.Prefix + StringTable.GetString13())
                return text;
            return matcher.Prefix + StringTable.PrefixAllSuffix();
        }

        private static double SumBomCost(string name, ref BomContext context)
        {
            var matcher = new BomNamePrefixMatcher { name = name };
            // Sums the quantity of every BOM line that the name matcher accepts. It gives 0 when
            // none match.
            return context.bom.Where(matcher.HasBomNamePrefix).Sum(DelegateCache.Instance.GetBomQuantity);
        }

        private static string FindRowValue(string label, ref RowsHolder holder)
        {
            var matcher = new LabelMatcher { label = label };
            // Gives the first matching row's value, or the missing-value text when no row has the
            // label.
            return holder.rows.Where(matcher.HasLabel).Select(DelegateCache.Instance.GetValueAsString).FirstOrDefault() ?? StringTable.MissingValue();
        }

    }
}
