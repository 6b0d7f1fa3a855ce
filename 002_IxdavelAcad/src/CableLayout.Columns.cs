/*
 * Holds fixed column positions for the cable layout as constants, so all code reading or writing a
 * row uses the same indexes.
 */
namespace Ixdavel.Acad
{
    public static partial class CableLayout
    {
        /// <summary>
        /// Sixteen consecutive zero-based indexes from 0 to 15 with no gaps, so a full row has
        /// sixteen cells; inserting a column means shifting every later constant.
        /// </summary>
        internal static class Columns
        {
            public const int Name = 0;
            public const int From = 1;
            public const int To = 2;
            public const int Ground = 3;
            public const int PipeMark = 4;
            public const int PipeDiameter = 5;
            public const int PipeLength = 6;
            public const int Structures = 7;
            public const int Mark = 8;
            public const int Size = 9;
            public const int Length = 10;
            public const int LaidMark = 11;
            public const int LaidSize = 12;
            public const int LaidLength = 13;
            public const int Total = 14;
            public const int Phase = 15;
        }
    }
}
