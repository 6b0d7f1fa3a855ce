/*
 * Maps icon keys to WPF path-markup strings and hands out parsed Geometry objects for them. The
 * path strings are built from circle, rectangle and ellipse helpers plus literal or table-provided
 * fragments. Src is filled once during static initialisation and never changed after that. Get
 * parses a path the first time its key is asked for, freezes the result and keeps it in Cache, so
 * later calls for that key return the same instance. The coordinates written here lie inside a
 * 24×24 box, which LockedIcon relies on when it scales the "lock" glyph by size/24.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using App.Text;

namespace Obvovio.Ui.Controls
{
    /// <summary>Векторные иконки 24×24: пути WPF-геометрии по ключу, с кэшем.</summary>
    public static class IconSet
    {
        /// <summary>
        /// Builds a closed circle of radius e centred on (x, y) from two half-circle arcs. It moves
        /// to the leftmost point, arcs 2e to the right, then arcs back. For example, M(12, 12, 8)
        /// gives "M4,12 a8,8 0 1,0 16,0 a8,8 0 1,0 -16,0". A single arc cannot end where it starts,
        /// which is why two are used. Invariant formatting keeps the decimal point a dot, because a
        /// comma would be read as a coordinate separator.
        /// </summary>
        private static string M(double x, double y, double e)
            => FormattableString.Invariant($"M{x - e},{y} a{e},{e} 0 1,0 {2 * e},0 a{e},{e} 0 1,0 -{2 * e},0");

        /// <summary>
        /// Builds an axis-aligned rectangle with its top-left corner at (x, y), using relative h
        /// and v moves and closing with z. For example, M(5, 3, 14, 18) covers x 5–19 and y 3–21.
        /// This overload shares its name with the circle helper, so the argument count picks the
        /// shape.
        /// </summary>
        private static string M(double x, double y, double w, double h)
            => FormattableString.Invariant($"M{x},{y} h{w} v{h} h-{w} z");

        /// <summary>
        /// Ellipse with radii rx and ry around (x, y), built the same way as the circle. No string
        /// overload of R exists, so the interpolated string binds to the FormattableString overload
        /// and is formatted with the invariant culture.
        /// </summary>
        private static string R(double x, double y, double rx, double ry)
            => R($"M{x - rx},{y} a{rx},{ry} 0 1,0 {2 * rx},0 a{rx},{ry} 0 1,0 -{2 * rx},0");

        /// <summary>
        /// Formats with InvariantCulture so fractional values such as 2.5 keep a dot even under
        /// cultures that use a decimal comma.
        /// </summary>
        private static string R(System.FormattableString s)
            => s.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Parsed geometries by key. Get fills it lazily, and it is also the lock object that
        /// guards both the lookup and the insert.
        /// </summary>
        private static readonly Dictionary<string, Geometry> Cache = new();
        /// <summary>
        /// Maps each key to its path source. The initialiser uses indexer assignment, so a key
        /// produced twice keeps the later value instead of throwing. Fragments are joined into one
        /// string, and each literal written here starts with its own M command, so it opens a new
        /// figure rather than continuing the previous one.
        /// </summary>
        private static readonly Dictionary<string, string> Src = new()
        {
            ["home"] = M(12, 12, 8) + "M9,12 l2.2,2.2 4.2,-4.6",
            ["folder"] = M(5, 3, 14, 18) + "M5,7 h15",
            ["browse"] = M(3, 4, 18, 16) + "M12,9.6 v4.8 M9.6,12 h4.8",
            ["move"] = M(5, 18, 2) + M(19, 6, 2) + "M7,18 L17,6 M12.6,6 H17 V10.4",
            ["work"] = "M12,3 l2.6,6.3 6.8,0.9 -5,4.7 1.5,6.7 -5.9,-3.5 -5.9,3.5 1.5,-6.7 -5,-4.7 6.8,-0.9 z",
            ["zoomprev"] = "M6,12 A6,6 0 1,0 8.3,7.3 M6,7 h5 v5",
            [StringTable.Text1038()] = StringTable.Text1039(),
            [StringTable.Text1040()] = R(12, 6, 7, 3) + StringTable.Text1041(),
            [StringTable.GetString279()] = M(12, 12, 3) + StringTable.Text1042(),
            [StringTable.Text1043()] = StringTable.Text1044(),
            [StringTable.Text1045()] = M(5, 5, 14, 14) + StringTable.Text1046(),
            [StringTable.Text1047()] = StringTable.Text1048() + M(9, 14, 2) + M(15, 14, 2),
            [StringTable.Text1049()] = StringTable.Text1050(),
            [StringTable.Text1051()] = StringTable.Text1052(),
            [StringTable.Text1053()] = StringTable.Text1054(),
            [StringTable.Text1055()] = StringTable.Text1056(),
            [StringTable.Text1057()] = StringTable.Text1058(),
            [StringTable.Text1059()] = StringTable.Text1060(),
            [StringTable.Text1061()] = StringTable.Text1062(),
            [StringTable.Text1063()] = StringTable.Text1064(),
            [StringTable.Text1065()] = StringTable.Text1066(),
            [StringTable.Text1067()] = StringTable.Text1068(),
            ["normalize"] = M(11, 11, 6) + "M11,7.8 v3.7 l2.6,1.5 M17,4.5 v3.5 M17,4.5 h3.5",
            [StringTable.Text1071()] = StringTable.Text1072(),
            [StringTable.Text1073()] = StringTable.Text1074() + M(12, 12, 2.5),
            [StringTable.Text1075()] = StringTable.Text1076(),
            ["anno"] = M(6, 12, 1.1) + M(12, 12, 1.1) + M(18, 12, 1.1),
            [StringTable.Text1078()] = StringTable.Text1079(),
            [StringTable.Text1080()] = StringTable.Text1081(),
            ["mirror"] = M(6, 17, 3) + M(18, 17, 3) + "M9,16 H4 V8 H20 V16 H15",
            [StringTable.Text1084()] = StringTable.Text1085() + M(7.5, 8.5, 1.3),
            [StringTable.GetString117()] = StringTable.Text1086(),
            ["lock"] = M(5, 11, 14, 10) + "M8,11 V9 a4,4 0 0,1 8,0 v2",
            ["locked"] = M(5, 11, 14, 10) + "M7.8,11 V8.5 a4.2,4.2 0 0,1 8.4,0 v2.5",
            [StringTable.GetString191()] = M(8, 16, 4) + StringTable.Text1090(),
            [StringTable.GetString253()] = M(3, 5, 18, 14) + StringTable.Text1091(),
            [StringTable.Text1092()] = M(4, 4, 16, 16) + StringTable.Text1093(),
            [StringTable.Text1094()] = StringTable.Text1095() + M(12, 16, 1.2),
            [StringTable.Text1096()] = M(5, 3, 14, 18) + StringTable.Text1097(),
            [StringTable.GetString231()] = M(3, 4, 18, 16) + StringTable.Text1098(),
            [StringTable.Text1099()] = StringTable.Text1100(),
            [StringTable.Text1101()] = StringTable.Text1102(),
            [StringTable.Text1103()] = StringTable.Text1104(),
            [StringTable.Text1105()] = StringTable.Text1106(),
            [StringTable.GetString240()] = M(12, 12, 9) + StringTable.Text1107(),
            [StringTable.GetString261()] = StringTable.Text1108(),
            [StringTable.Text1109()] = StringTable.Text1110(),
            [StringTable.Text1111()] = StringTable.Text1112(),
            [StringTable.Text1113()] = M(8, 8, 12, 12) + StringTable.Text1114(),
            ["check"] = M(3, 5, 7, 5) + M(14, 5, 7, 5) + M(3, 14, 7, 5) + M(14, 14, 7, 5),
            [StringTable.Text1115()] = StringTable.Text1116(),
            [StringTable.Text1117()] = M(12, 12, 8) + M(12, 12, 3),
            [StringTable.Text1118()] = StringTable.Text1119(),
            [StringTable.Text1120()] = StringTable.Text1121(),
            [StringTable.Text1122()] = M(4, 4, 16, 16) + StringTable.Text1093(),
            [StringTable.GetString237()] = StringTable.Text1123(),
            [StringTable.GetString195()] = StringTable.Text1124(),
            [StringTable.GetString269()] = M(12, 12, 9) + StringTable.Text1125(),
            [StringTable.Text1126()] = StringTable.Text1127(),
            [StringTable.Text1128()] = StringTable.Text1129(),
            [StringTable.Text1130()] = StringTable.Text1131(),
            [StringTable.Text1132()] = StringTable.Text1133(),
            [StringTable.GetString234()] = M(3, 5, 18, 14) + StringTable.Text1134(),
            [StringTable.Text1135()] = M(4, 4, 16, 16) + StringTable.Text1136(),
            [StringTable.Text1137()] = StringTable.Text1138(),
            [StringTable.Text1139()] = StringTable.Text1140(),
            [StringTable.Text1141()] = M(7, 7, 3.5) + StringTable.Text1142(),
            [StringTable.Text1143()] = StringTable.Text1144(),
            [StringTable.GetString428()] = StringTable.Text1145(),
            [StringTable.GetString434()] = StringTable.Text1146(),
            [StringTable.GetString413()] = M(3, 4, 18, 16) + StringTable.Text1147(),
            [StringTable.GetString420()] = M(8, 3, 13, 14) + StringTable.Text1148(),
            [StringTable.GetString422()] = M(5, 3, 14, 18) + StringTable.Text1149(),
            [StringTable.GetString418()] = M(3, 4, 18, 16) + StringTable.Text1150(),
            [StringTable.GetString431()] = StringTable.Text1151(),
            [StringTable.GetString425()] = StringTable.Text1152(),
            [StringTable.Text1153()] = StringTable.Text1154(),
            [StringTable.Text1155()] = M(3, 6, 7, 12) + M(14, 6, 7, 12) + StringTable.Text1156(),
            [StringTable.Text1157()] = StringTable.Text1158(),
            [StringTable.Text1159()] = StringTable.Text1160(),
            [StringTable.Text1161()] = StringTable.Text1162(),
            [StringTable.Text1163()] = M(3, 13, 7, 7) + StringTable.Text1164(),
            [StringTable.Text1165()] = StringTable.Text1166(),
            [StringTable.GetString42()] = StringTable.Text1167(),
            [StringTable.Text1168()] = StringTable.Text1169(),
            [StringTable.Text1170()] = StringTable.Text1171(),
            [StringTable.Text1172()] = M(3, 4, 8, 8) + M(13, 12, 8, 8) + StringTable.Text1173(),
            [StringTable.Text1174()] = StringTable.Text1175(),
            [StringTable.Text1176()] = StringTable.Text1177(),
            [StringTable.Text1178()] = StringTable.Text1179(),
            [StringTable.Text1180()] = M(5, 17, 2) + M(19, 7, 2) + StringTable.Text1181(),
            [StringTable.Text1182()] = StringTable.Text1183() + M(8, 9.5, 2.8),
            [StringTable.Text1184()] = StringTable.Text1185(),
            ["modern"] = M(3, 3, 7, 7) + M(14, 14, 7, 7) + "M7.3,13.7 H10.3 M16.7,7 v3 M8.7,10.7 h3.4 M16.7,15.4 v3",
            [StringTable.Text1188()] = StringTable.Text1189(),
            [StringTable.Text1190()] = StringTable.Text1191(),
            [StringTable.Text1192()] = StringTable.Text1193(),
            [StringTable.Text1194()] = StringTable.Text1195(),
            [StringTable.Text1196()] = M(5, 4, 14, 16) + StringTable.Text1197(),
            [StringTable.Text1198()] = M(7, 7, 3) + M(17, 7, 3) + StringTable.Text1199(),
            [StringTable.Text1200()] = M(12, 12, 9) + StringTable.Text1201(),
            [StringTable.Text1202()] = M(7, 17, 3) + StringTable.Text1203(),
            [StringTable.Text1204()] = M(6, 7.5, 2.5) + M(18, 7.5, 2.5) + StringTable.Text1205(),
            [StringTable.Text1206()] = StringTable.Text1207(),
            [StringTable.Text1208()] = M(3, 3, 8, 8) + StringTable.Text1209(),
            [StringTable.Text1210()] = StringTable.Text1211() + M(10, 5, 10, 5) + M(10, 12.5, 10, 5),
            [StringTable.Text1212()] = StringTable.Text1213(),
            ["about"] = M(12, 12, 8.5) + M(12, 12, 2.5) + "M12,9 V15.4",
            [StringTable.Text1216()] = StringTable.Text1217(),
            [StringTable.GetString264()] = M(3, 4, 18, 16) + StringTable.Text1218(),
        };
        /// <summary>
        /// Exposes the keys of Src directly, including keys whose geometry has not been parsed yet.
        /// </summary>
        public static IEnumerable<string> Names => Src.Keys;
        /// <summary>
        /// Returns the frozen geometry for a key, or null when the key is null, empty or absent
        /// from Src.
        /// </summary>
        public static Geometry? Get(string kind)
        {
            if (string.IsNullOrEmpty(kind)) return null;
            // Holding the lock makes check, parse and insert one step, so two threads asking for
            // the same key do not both parse it or write Cache at the same time.
            lock (Cache)
            {
                if (Cache.TryGetValue(kind, out var g)) return g;
                // Unknown keys are never cached, so every call with such a key repeats both
                // lookups and returns null again.
                if (!Src.TryGetValue(kind, out var path)) return null;
                // If the path text is malformed, the exception from Geometry.Parse leaves the lock
                // and nothing is stored, so the next call for that key tries again.
                g = Geometry.Parse(path);
                // Freezing makes the geometry immutable and usable from any thread, which matters
                // because one instance goes to every caller.
                g.Freeze();
                Cache[kind] = g;
                return g;
            }
        }
    }
}
