/*
 * Builds a count label by joining the number, a fixed table string and one of three table forms
 * chosen by the count's last one or two digits.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using App.Text;
using Ixdavel.Core;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Ixdavel.Acad
{
	public partial class Commands
	{
		internal static string FormatWithPluralForm(int count)
		{
			string form;
			string prefix = $"{count}{StringTable.GetString53()}";
			// Takes 1, 21 and 101, but not 11 or 111.
			if (count % 10 == 1 && count % 100 != 11)
			{
				form = StringTable.PluralFormOne();
			}
			else if (count % 10 >= 2 && count % 10 <= 4 && !(count % 100 >= 12 && count % 100 <= 14))
			{
				// Takes 2–4, 22 and 34, but not 12–14 or 112.
				form = StringTable.PluralFormFew();
			}
			else
			{
				// Also takes negative counts, since C# % keeps the sign (-1 % 10 is -1).
				form = StringTable.PluralFormMany();
			}

			return prefix + form;
		}
	}
}
