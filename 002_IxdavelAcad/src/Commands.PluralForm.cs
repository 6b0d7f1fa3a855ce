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
		internal static string FormatWithPluralForm(int my)
		{
			string mz;
			string ne = $"{my}{StringTable.GetString53()}";
			// Ends in 1 but not 11 (1, 21, 101; not 11, 111). C# keeps the remainder's sign, so
			// negative counts always take the many form.
			if (my % 10 == 1 && my % 100 != 11)
			{
				mz = StringTable.PluralFormOne();
			}
			else if (my % 10 >= 2 && my % 10 <= 4 && !(my % 100 >= 12 && my % 100 <= 14))
			{
				mz = StringTable.PluralFormFew();
			}
			else
			{
				mz = StringTable.PluralFormMany();
			}

			return ne + mz;
		}
	}
}
