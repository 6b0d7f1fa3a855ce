using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using App.Text;
using Ixdavel.Core.Scheme;

namespace Ixdavel.Acad;

/// <summary>
/// The KTP sheet drawn with the factory block library: the sheet layout with the library's
/// graphics, and the overrides stored per element role (edits made on placed factory blocks,
/// see Commands.ApplyDynamicBlockOverrides) put back onto the elements of that role.
/// </summary>
internal static class KtpFactorySheet
{
    public static KtpSheet Build(KtpSheetModel model, OneLineRules rules, Dictionary<string, string> overrides)
    {
        var sheet = KtpSheetLayout.Build(model, rules, AcadTools.GraphicsCache.LoadGraphics());
        foreach (var element in sheet.Drawing.Elements)
        {
            if (!overrides.TryGetValue(element.Role, out var stored)) continue;
            // Each entry is "name<separator>value<separator>old value" (Commands.AddSheetOverride);
            // the value the block was edited to is applied.
            foreach (var entry in stored.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var nameAndRest = entry.Split(new[] { StringTable.QU() }, 2, StringSplitOptions.None);
                if (nameAndRest.Length != 2) continue;
                string name = nameAndRest[0];
                string value = nameAndRest[1].Split(new[] { StringTable.alZ() }, 2, StringSplitOptions.None)[0];
                if (name == StringTable.NameKey()) element.Symbol = value;
                else if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number)) element.Dyn[name] = number;
                else element.Attributes[name] = value;
            }
        }
        return sheet;
    }
}
