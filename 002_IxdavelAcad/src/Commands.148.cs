using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        private sealed partial class DelegateCache
        {
            /// <summary>
            /// These delegates are static and created lazily from Instance on first use. Later
            /// calls reuse them.
            /// </summary>
            public static Func<Table, Extents3d> TableExtents;
            public static Func<Extents3d, double> ExtentsMinY;
            public static Func<string, bool> NameFilter;
            public static Action<string> OnProgress;
            public static Action<string> OnWarning;
            public static Func<VruRecord, ObjectId> RecordId;


            internal Extents3d GetTableExtents(Table table)
            {
                return table.GeometricExtents;
            }

            internal double GetMinY(Extents3d extents)
            {
                return extents.MinPoint.Y;
            }


            internal string GetHandle(ObjectId id)
            {
                return id.Handle.ToString();
            }

            internal string FormatHandle(ObjectId id)
            {
                return id.Handle.ToString();
            }

            internal string HandleToText(ObjectId id)
            {
                return id.Handle.ToString();
            }


            internal string ToHandleText(ObjectId id)
            {
                return id.Handle.ToString();
            }


            internal bool IsNotErased(ObjectId id)
            {
                return !id.IsErased;
            }

            internal string HandleKey(ObjectId id)
            {
                return id.Handle.ToString();
            }

            internal string DescribeChar(char c)
            {
                return string.Concat(
                    StringTable.LookupString16373(),
                    ((int)c).ToString(StringTable.LookupString16374()),
                    StringTable.SpaceSeparator(),
                    c.ToString(),
                    StringTable.ClosingBracket());
            }


            internal bool AcceptAll2(string text)
            {
                return true;
            }

            internal void OnProgressReported(string text)
            {
            }

            internal void OnWarningReported(string text)
            {
            }

            internal ObjectId GetRecordId(VruRecord record)
            {
                return record.Id;
            }
        }
    }
}
