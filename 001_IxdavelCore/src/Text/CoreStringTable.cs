/*
 * Serves a fixed list of 354 strings out of one shared UTF-8 byte buffer, decoding each entry only
 * on its first request and reusing the result after that. Each public accessor hard-codes three
 * numbers: a cache slot, a byte offset into stringBytes and a byte length. It reads its slot in
 * stringCache and, only when that slot is null, calls DecodeString, which decodes those bytes,
 * stores the string in the slot and returns it. Both static arrays are shared by every accessor,
 * and other code must assign them before the first accessor call, because nothing in this class
 * creates them.
 */
namespace Ixdavel.Core.Text {
    using System.Text;
    
    
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal partial class CoreStringTable {
        
        /// <summary>
        /// Holds every entry's UTF-8 bytes back to back, read only through DecodeString. It must be
        /// assigned before any accessor runs, or Encoding.GetString throws ArgumentNullException.
        /// It must be at least 11533 bytes long, since the last entry Du() reads 7 bytes from
        /// offset 11526.
        /// </summary>
        internal static byte[] stringBytes;
        
        /// <summary>
        /// One slot per accessor. A null slot means the entry has not been decoded yet. The array
        /// must be assigned before any accessor runs and needs at least 354 slots, indices 0 to
        /// 353. A shorter array throws IndexOutOfRangeException on the later accessors.
        /// </summary>
        internal static string[] stringCache;
        
        /// <summary>
        /// Decodes `length` bytes starting at `offset` and stores the result in slot `index`.
        /// Offset and length count bytes, not characters, so a multi-byte character makes the
        /// result shorter than `length`. If offset + length runs past the end of stringBytes,
        /// GetString throws ArgumentOutOfRangeException and nothing is cached. Invalid UTF-8
        /// sequences come back as U+FFFD rather than throwing, because Encoding.UTF8 uses
        /// replacement fallback. There is no lock. Two threads that miss the same slot at once each
        /// decode and store equal strings, and the last write wins. A reference write is atomic, so
        /// a reader sees either null or a whole string. Callers can therefore receive different but
        /// equal instances and must not compare them by reference.
        /// </summary>
        private static string DecodeString(int index, int offset, int length) {
            // GetString builds a new string from the selected bytes. A string already cached
            // therefore does not change if stringBytes is later rewritten, and only slots that are
            // still null would pick up new bytes. Offset and length must both be non-negative, and
            // every caller passes non-negative literals. If this call throws, the store below
            // never runs. The slot stays null, and the next call to the same accessor tries the
            // decode again.
            string value = Encoding.UTF8.GetString(CoreStringTable.stringBytes, offset, length);
            // Storing before returning is what makes each later call a single array read. Any
            // string, even an empty one, is non-null, so `??` never decodes the same slot twice on
            // one thread.
            CoreStringTable.stringCache[index] = value;
            // Returning the local instead of reading the slot again gives the caller exactly the
            // string this call decoded, even if another thread has stored its own equal copy in
            // the same slot in between.
            return value;
        }
        
        /// <summary>
        /// A() owns slot 0 and bytes 0 to 165. The literals 00 and 000 are plain decimal zeros
        /// because C# has no octal integer literals. The leading zeros only line the numbers up in
        /// columns and change nothing.
        /// </summary>
        public static string A() {
            // Every accessor follows this pattern: the cache index equals the accessor's position
            // in the file, and the offset equals the previous offset plus the previous length. For
            // example, a() starts at 0 + 166 = 166 and B() starts at 166 + 164 = 330. Changing one
            // entry's length means shifting the offset of every entry after it.
            return CoreStringTable.stringCache[00] ?? DecodeString(00, 000, 166);
        }
        
        public static string a() {
            // Starts exactly where A() stops, at byte 166, and ends before 330. If this offset
            // were 165, the last byte of A()'s entry would also become the first byte of this one.
            // A multi-byte character cut at either end would then decode as U+FFFD instead of
            // throwing, so a wrong offset shows up as altered text, not as an error.
            return CoreStringTable.stringCache[01] ?? DecodeString(01, 166, 164);
        }
        
        public static string B() {
            // Reads 137 bytes from 330, so the string has at most 137 UTF-16 characters.
            // Multi-byte sequences make it shorter. For example, 137 bytes holding one three-byte
            // character and 134 single-byte ones decode to 135 characters. A four-byte sequence
            // becomes a surrogate pair of two characters, which still gives fewer characters than
            // bytes.
            return CoreStringTable.stringCache[02] ?? DecodeString(02, 330, 137);
        }
        
        public static string b() {
            // Ends at 467 + 132 = 599. The next entry, C(), has length 0, so two accessors in a
            // row begin at 599. This is the only place in the table where an offset repeats.
            return CoreStringTable.stringCache[03] ?? DecodeString(03, 467, 132);
        }
        
        public static string C() {
            // Length 0 decodes to the empty string, which is still non-null and so is cached.
            // Because nothing is consumed, c() starts at the same offset, 599.
            return CoreStringTable.stringCache[04] ?? DecodeString(04, 599, 000);
        }
        
        public static string c() {
            // Shares offset 599 with C(), which takes no bytes, so this is the first entry after
            // B() that actually reads data: 467 + 132 = 599.
            return CoreStringTable.stringCache[05] ?? DecodeString(05, 599, 69);
        }
        
        public static string D() {
            // The slot read by `??` and the index passed to DecodeString must be the same number.
            // Suppose this line read slot 06 but passed 07. Slot 6 would never fill, so D() would
            // decode on every call, and it would write D()'s text into d()'s slot 7. A later d()
            // call would find slot 7 non-null and return D()'s string.
            return CoreStringTable.stringCache[06] ?? DecodeString(06, 668, 8);
        }
        
        public static string d() {
            // Covers bytes 676 to 694. It shares no byte with D() or E() because 668 + 8 = 676 and
            // 676 + 19 = 695, so each boundary between neighbours falls exactly on an end.
            return CoreStringTable.stringCache[07] ?? DecodeString(07, 676, 19);
        }
        
        public static string E() {
            // The literals 08 here and 09 in the next accessor compile as eight and nine. C# reads
            // integers with leading zeros as decimal, so these padded forms are legal and mean the
            // same as 8 and 9.
            return CoreStringTable.stringCache[08] ?? DecodeString(08, 695, 131);
        }
        
        public static string e() {
            return CoreStringTable.stringCache[09] ?? DecodeString(09, 826, 14);
        }
        
        public static string F() {
            // An accessor never returns null. The slot value is returned only when it is non-null,
            // and otherwise DecodeString returns what GetString produced, which is a string even
            // for zero bytes. Callers can skip a null check, but the call still throws if either
            // array is unassigned or too short.
            return CoreStringTable.stringCache[10] ?? DecodeString(10, 840, 19);
        }
        
        public static string f() {
            // f(), G() and g() are short neighbours of 5, 3 and 5 bytes at 859, 864 and 867,
            // filling bytes 859 to 871. h() starts at 873 rather than 872 only because H() takes
            // the single byte 872 between them.
            return CoreStringTable.stringCache[11] ?? DecodeString(11, 859, 5);
        }
        
        public static string G() {
            return CoreStringTable.stringCache[12] ?? DecodeString(12, 864, 3);
        }
        
        public static string g() {
            return CoreStringTable.stringCache[13] ?? DecodeString(13, 867, 5);
        }
        
        public static string H() {
            // A one-byte entry at 872. A byte below 0x80 decodes to one character. A lone byte of
            // 0x80 or above is never a complete UTF-8 sequence, so it decodes to U+FFFD. Either
            // way the result has length 1, not 0.
            return CoreStringTable.stringCache[14] ?? DecodeString(14, 872, 1);
        }
        
        public static string h() {
            return CoreStringTable.stringCache[15] ?? DecodeString(15, 873, 5);
        }
        
        public static string I() {
            return CoreStringTable.stringCache[16] ?? DecodeString(16, 878, 2);
        }
        
        public static string i() {
            return CoreStringTable.stringCache[17] ?? DecodeString(17, 880, 3);
        }
        
        public static string J() {
            return CoreStringTable.stringCache[18] ?? DecodeString(18, 883, 5);
        }
        
        public static string j() {
            return CoreStringTable.stringCache[19] ?? DecodeString(19, 888, 3);
        }
        
        public static string K() {
            // K() and k() read 20 and 45 bytes back to back, covering 891 to 955. A call to one
            // never touches the other's slot or bytes. Calling them in either order, or only one
            // of them, gives each the same result.
            return CoreStringTable.stringCache[20] ?? DecodeString(20, 891, 20);
        }
        
        public static string k() {
            return CoreStringTable.stringCache[21] ?? DecodeString(21, 911, 45);
        }
        
        public static string L() {
            return CoreStringTable.stringCache[22] ?? DecodeString(22, 956, 2);
        }
        
        public static string l() {
            // stringCache is an assignable internal field, so other code could set a slot back to
            // null. The next call to that accessor would then decode the same bytes again and
            // store a fresh, equal string. A replacement array that starts all null makes every
            // accessor decode again, and it still needs 354 slots.
            return CoreStringTable.stringCache[23] ?? DecodeString(23, 958, 5);
        }
        
        public static string M() {
            return CoreStringTable.stringCache[24] ?? DecodeString(24, 963, 10);
        }
        
        public static string m() {
            return CoreStringTable.stringCache[25] ?? DecodeString(25, 973, 8);
        }
        
        public static string N() {
            return CoreStringTable.stringCache[26] ?? DecodeString(26, 981, 10);
        }
        
        public static string n() {
            // n() and O() are consecutive one-byte entries at 991 and 992, with slots 27 and 28.
            // Even if the two bytes were equal, each accessor would decode and cache its own
            // instance. The results would be equal as strings but not the same object.
            return CoreStringTable.stringCache[27] ?? DecodeString(27, 991, 1);
        }
        
        public static string O() {
            return CoreStringTable.stringCache[28] ?? DecodeString(28, 992, 1);
        }
        
        public static string o() {
            return CoreStringTable.stringCache[29] ?? DecodeString(29, 993, 4);
        }
        
        public static string P() {
            return CoreStringTable.stringCache[30] ?? DecodeString(30, 997, 3);
        }
        
        public static string p() {
            // The first offset of four digits. Offsets and lengths are int, and the largest offset
            // in the table, 11526, is far below int.MaxValue. Adding an offset and a length
            // therefore cannot overflow anywhere in this table.
            return CoreStringTable.stringCache[31] ?? DecodeString(31, 1000, 8);
        }
        
        public static string Q() {
            return CoreStringTable.stringCache[32] ?? DecodeString(32, 1008, 11);
        }
        
        public static string q() {
            return CoreStringTable.stringCache[33] ?? DecodeString(33, 1019, 12);
        }
        
        public static string R() {
            return CoreStringTable.stringCache[34] ?? DecodeString(34, 1031, 4);
        }
        
        public static string r() {
            return CoreStringTable.stringCache[35] ?? DecodeString(35, 1035, 18);
        }
        
        /// <summary>
        /// S() and s() differ only by case. C# names are case-sensitive, so these are two methods
        /// with slots 36 and 37 and byte ranges 1053 to 1055 and 1056 to 1061. Renaming one to
        /// match the other would be a compile error, not a merge.
        /// </summary>
        public static string S() {
            return CoreStringTable.stringCache[36] ?? DecodeString(36, 1053, 3);
        }
        
        public static string s() {
            return CoreStringTable.stringCache[37] ?? DecodeString(37, 1056, 6);
        }
        
        public static string T() {
            return CoreStringTable.stringCache[38] ?? DecodeString(38, 1062, 1);
        }
        
        public static string t() {
            return CoreStringTable.stringCache[39] ?? DecodeString(39, 1063, 14);
        }
        
        public static string U() {
            return CoreStringTable.stringCache[40] ?? DecodeString(40, 1077, 17);
        }
        
        public static string u() {
            return CoreStringTable.stringCache[41] ?? DecodeString(41, 1094, 20);
        }
        
        public static string V() {
            return CoreStringTable.stringCache[42] ?? DecodeString(42, 1114, 14);
        }
        
        public static string v() {
            return CoreStringTable.stringCache[43] ?? DecodeString(43, 1128, 7);
        }
        
        public static string W() {
            // W() and w() are one byte each, at 1135 and 1136. A lookup for either still costs one
            // array read and a null check. The first lookup also costs one GetString call for a
            // single byte.
            return CoreStringTable.stringCache[44] ?? DecodeString(44, 1135, 1);
        }
        
        public static string w() {
            return CoreStringTable.stringCache[45] ?? DecodeString(45, 1136, 1);
        }
        
        public static string X() {
            return CoreStringTable.stringCache[46] ?? DecodeString(46, 1137, 3);
        }
        
        public static string x() {
            return CoreStringTable.stringCache[47] ?? DecodeString(47, 1140, 3);
        }
        
        public static string Y() {
            return CoreStringTable.stringCache[48] ?? DecodeString(48, 1143, 3);
        }
        
        public static string y() {
            return CoreStringTable.stringCache[49] ?? DecodeString(49, 1146, 5);
        }
        
        public static string Z() {
            return CoreStringTable.stringCache[50] ?? DecodeString(50, 1151, 5);
        }
        
        public static string z() {
            return CoreStringTable.stringCache[51] ?? DecodeString(51, 1156, 4);
        }
        
        /// <summary>
        /// After z() at slot 51 the names continue with two letters, but the slot numbering does
        /// not restart. aA() takes slot 52, and its offset continues the same chain: 1156 + 4 =
        /// 1160.
        /// </summary>
        public static string aA() {
            return CoreStringTable.stringCache[52] ?? DecodeString(52, 1160, 8);
        }
        
        public static string aa() {
            return CoreStringTable.stringCache[53] ?? DecodeString(53, 1168, 26);
        }
        
        public static string aB() {
            return CoreStringTable.stringCache[54] ?? DecodeString(54, 1194, 6);
        }
        
        public static string ab() {
            return CoreStringTable.stringCache[55] ?? DecodeString(55, 1200, 22);
        }
        
        public static string aC() {
            return CoreStringTable.stringCache[56] ?? DecodeString(56, 1222, 2);
        }
        
        public static string ac() {
            return CoreStringTable.stringCache[57] ?? DecodeString(57, 1224, 2);
        }
        
        public static string aD() {
            // One of the largest entries, 475 bytes. The next offset is 1226 + 475 = 1701.
            return CoreStringTable.stringCache[58] ?? DecodeString(58, 1226, 475);
        }
        
        public static string ad() {
            // Covers 321 bytes, 1701 to 2021, directly after aD()'s 475 bytes. Together the two
            // span 796 bytes, about 7 percent of the 11533-byte buffer. That is more than any
            // other pair of neighbouring entries. The first call to each does a large decode, and
            // later calls are a single array read.
            return CoreStringTable.stringCache[59] ?? DecodeString(59, 1701, 321);
        }
        
        public static string aE() {
            return CoreStringTable.stringCache[60] ?? DecodeString(60, 2022, 5);
        }
        
        public static string ae() {
            return CoreStringTable.stringCache[61] ?? DecodeString(61, 2027, 6);
        }
        
        public static string aF() {
            return CoreStringTable.stringCache[62] ?? DecodeString(62, 2033, 4);
        }
        
        public static string af() {
            // Slots 63 to 66, af() through aH(), hold four consecutive one-byte entries at bytes
            // 2037, 2038, 2039 and 2040. Each still has its own method and slot, so a one-byte
            // entry costs the same bookkeeping as the 475-byte one. The run ends at 2041, where
            // ah() begins.
            return CoreStringTable.stringCache[63] ?? DecodeString(63, 2037, 1);
        }
        
        public static string aG() {
            return CoreStringTable.stringCache[64] ?? DecodeString(64, 2038, 1);
        }
        
        public static string ag() {
            return CoreStringTable.stringCache[65] ?? DecodeString(65, 2039, 1);
        }
        
        public static string aH() {
            return CoreStringTable.stringCache[66] ?? DecodeString(66, 2040, 1);
        }
        
        public static string ah() {
            return CoreStringTable.stringCache[67] ?? DecodeString(67, 2041, 9);
        }
        
        public static string aI() {
            return CoreStringTable.stringCache[68] ?? DecodeString(68, 2050, 40);
        }
        
        public static string ai() {
            // Covers 93 bytes from 2090 to 2182. It comes right after aI()'s 40 bytes (2050 + 40 =
            // 2090) and is followed by aJ() at 2183.
            return CoreStringTable.stringCache[69] ?? DecodeString(69, 2090, 93);
        }
        
        public static string aJ() {
            return CoreStringTable.stringCache[70] ?? DecodeString(70, 2183, 12);
        }
        
        public static string aj() {
            return CoreStringTable.stringCache[71] ?? DecodeString(71, 2195, 9);
        }
        
        public static string aK() {
            return CoreStringTable.stringCache[72] ?? DecodeString(72, 2204, 11);
        }
        
        public static string ak() {
            return CoreStringTable.stringCache[73] ?? DecodeString(73, 2215, 10);
        }
        
        public static string aL() {
            return CoreStringTable.stringCache[74] ?? DecodeString(74, 2225, 6);
        }
        
        public static string al() {
            return CoreStringTable.stringCache[75] ?? DecodeString(75, 2231, 4);
        }
        
        public static string aM() {
            return CoreStringTable.stringCache[76] ?? DecodeString(76, 2235, 5);
        }
        
        public static string am() {
            // Opens a run of eight 11-byte entries, am() through aQ(), at 2240, 2251, 2262, 2273,
            // 2284, 2295, 2306 and 2317. The run ends at 2240 + 8 × 11 = 2328, where aq() starts.
            // Equal lengths do not make the entries interchangeable. Each reads its own bytes and
            // fills its own slot, 77 to 84, so swapping two offsets here would swap their texts.
            return CoreStringTable.stringCache[77] ?? DecodeString(77, 2240, 11);
        }
        
        public static string aN() {
            return CoreStringTable.stringCache[78] ?? DecodeString(78, 2251, 11);
        }
        
        public static string an() {
            return CoreStringTable.stringCache[79] ?? DecodeString(79, 2262, 11);
        }
        
        public static string aO() {
            return CoreStringTable.stringCache[80] ?? DecodeString(80, 2273, 11);
        }
        
        public static string ao() {
            return CoreStringTable.stringCache[81] ?? DecodeString(81, 2284, 11);
        }
        
        public static string aP() {
            return CoreStringTable.stringCache[82] ?? DecodeString(82, 2295, 11);
        }
        
        public static string ap() {
            return CoreStringTable.stringCache[83] ?? DecodeString(83, 2306, 11);
        }
        
        public static string aQ() {
            return CoreStringTable.stringCache[84] ?? DecodeString(84, 2317, 11);
        }
        
        public static string aq() {
            return CoreStringTable.stringCache[85] ?? DecodeString(85, 2328, 9);
        }
        
        public static string aR() {
            return CoreStringTable.stringCache[86] ?? DecodeString(86, 2337, 4);
        }
        
        public static string ar() {
            // Two bytes at 2341. They decode to two characters if both are below 0x80, or to one
            // if they form a single two-byte sequence. The result's Length is therefore 1 or 2,
            // never 0.
            return CoreStringTable.stringCache[87] ?? DecodeString(87, 2341, 2);
        }
        
        public static string aS() {
            // 423 bytes. The next offset is 2343 + 423 = 2766.
            return CoreStringTable.stringCache[88] ?? DecodeString(88, 2343, 423);
        }
        
        /// <summary>
        /// The `@` prefix lets the C# keyword `as` be used as a method name. Callers write
        /// CoreStringTable.@as().
        /// </summary>
        public static string @as() {
            return CoreStringTable.stringCache[89] ?? DecodeString(89, 2766, 6);
        }
        
        public static string aT() {
            return CoreStringTable.stringCache[90] ?? DecodeString(90, 2772, 10);
        }
        
        public static string at() {
            return CoreStringTable.stringCache[91] ?? DecodeString(91, 2782, 1);
        }
        
        public static string aU() {
            return CoreStringTable.stringCache[92] ?? DecodeString(92, 2783, 6);
        }
        
        public static string au() {
            return CoreStringTable.stringCache[93] ?? DecodeString(93, 2789, 10);
        }
        
        public static string aV() {
            // Covers 291 bytes from 2799 to 3089. Decoding happens inside the accessor, so the
            // cost of such a long entry falls on whichever caller asks first. Later callers only
            // read the slot.
            return CoreStringTable.stringCache[94] ?? DecodeString(94, 2799, 291);
        }
        
        public static string av() {
            return CoreStringTable.stringCache[95] ?? DecodeString(95, 3090, 4);
        }
        
        public static string aW() {
            return CoreStringTable.stringCache[96] ?? DecodeString(96, 3094, 18);
        }
        
        public static string aw() {
            return CoreStringTable.stringCache[97] ?? DecodeString(97, 3112, 18);
        }
        
        public static string aX() {
            // Covers 353 bytes, 3130 to 3482. A cached string stays in memory as long as
            // stringCache holds it, because no accessor and not DecodeString ever set a slot back
            // to null.
            return CoreStringTable.stringCache[98] ?? DecodeString(98, 3130, 353);
        }
        
        public static string ax() {
            return CoreStringTable.stringCache[99] ?? DecodeString(99, 3483, 6);
        }
        
        public static string aY() {
            return CoreStringTable.stringCache[100] ?? DecodeString(100, 3489, 6);
        }
        
        public static string ay() {
            return CoreStringTable.stringCache[101] ?? DecodeString(101, 3495, 8);
        }
        
        public static string aZ() {
            return CoreStringTable.stringCache[102] ?? DecodeString(102, 3503, 7);
        }
        
        public static string az() {
            return CoreStringTable.stringCache[103] ?? DecodeString(103, 3510, 7);
        }
        
        /// <summary>
        /// After az() at slot 103 the names move to a B prefix, and slots continue at 104. BA() and
        /// Ba() differ only by case, as S() and s() do.
        /// </summary>
        public static string BA() {
            return CoreStringTable.stringCache[104] ?? DecodeString(104, 3517, 6);
        }
        
        public static string Ba() {
            // Ba() and BB() both read 39 bytes, from 3523 and from 3523 + 39 = 3562. Their equal
            // lengths come from the table, not from shared data. Each has its own offset and slot,
            // 105 and 106.
            return CoreStringTable.stringCache[105] ?? DecodeString(105, 3523, 39);
        }
        
        public static string BB() {
            return CoreStringTable.stringCache[106] ?? DecodeString(106, 3562, 39);
        }
        
        public static string Bb() {
            return CoreStringTable.stringCache[107] ?? DecodeString(107, 3601, 17);
        }
        
        public static string BC() {
            return CoreStringTable.stringCache[108] ?? DecodeString(108, 3618, 4);
        }
        
        public static string Bc() {
            return CoreStringTable.stringCache[109] ?? DecodeString(109, 3622, 26);
        }
        
        public static string BD() {
            return CoreStringTable.stringCache[110] ?? DecodeString(110, 3648, 26);
        }
        
        public static string Bd() {
            return CoreStringTable.stringCache[111] ?? DecodeString(111, 3674, 31);
        }
        
        public static string BE() {
            // Covers 131 bytes, 3705 to 3835, the same length as E() and bA() but at a different
            // offset. The three entries are decoded and cached separately.
            return CoreStringTable.stringCache[112] ?? DecodeString(112, 3705, 131);
        }
        
        public static string Be() {
            return CoreStringTable.stringCache[113] ?? DecodeString(113, 3836, 3);
        }
        
        public static string BF() {
            return CoreStringTable.stringCache[114] ?? DecodeString(114, 3839, 3);
        }
        
        public static string Bf() {
            return CoreStringTable.stringCache[115] ?? DecodeString(115, 3842, 18);
        }
        
        public static string BG() {
            return CoreStringTable.stringCache[116] ?? DecodeString(116, 3860, 18);
        }
        
        public static string Bg() {
            return CoreStringTable.stringCache[117] ?? DecodeString(117, 3878, 40);
        }
        
        public static string BH() {
            // Covers 264 bytes from 3918 to 4181. Bh() follows at 4182.
            return CoreStringTable.stringCache[118] ?? DecodeString(118, 3918, 264);
        }
        
        public static string Bh() {
            return CoreStringTable.stringCache[119] ?? DecodeString(119, 4182, 6);
        }
        
        public static string BI() {
            return CoreStringTable.stringCache[120] ?? DecodeString(120, 4188, 6);
        }
        
        public static string Bi() {
            return CoreStringTable.stringCache[121] ?? DecodeString(121, 4194, 47);
        }
        
        public static string BJ() {
            // Covers 294 bytes from 4241 to 4534. Bj() follows at 4535.
            return CoreStringTable.stringCache[122] ?? DecodeString(122, 4241, 294);
        }
        
        public static string Bj() {
            return CoreStringTable.stringCache[123] ?? DecodeString(123, 4535, 32);
        }
        
        public static string BK() {
            return CoreStringTable.stringCache[124] ?? DecodeString(124, 4567, 109);
        }
        
        public static string Bk() {
            // One byte at 4676, immediately before BL()'s 403-byte entry at 4677.
            return CoreStringTable.stringCache[125] ?? DecodeString(125, 4676, 1);
        }
        
        public static string BL() {
            // 403 bytes, so the next entry starts at 4677 + 403 = 5080.
            return CoreStringTable.stringCache[126] ?? DecodeString(126, 4677, 403);
        }
        
        public static string Bl() {
            return CoreStringTable.stringCache[127] ?? DecodeString(127, 5080, 17);
        }
        
        public static string BM() {
            return CoreStringTable.stringCache[128] ?? DecodeString(128, 5097, 10);
        }
        
        public static string Bm() {
            return CoreStringTable.stringCache[129] ?? DecodeString(129, 5107, 7);
        }
        
        public static string BN() {
            return CoreStringTable.stringCache[130] ?? DecodeString(130, 5114, 8);
        }
        
        public static string Bn() {
            return CoreStringTable.stringCache[131] ?? DecodeString(131, 5122, 9);
        }
        
        public static string BO() {
            return CoreStringTable.stringCache[132] ?? DecodeString(132, 5131, 45);
        }
        
        public static string Bo() {
            return CoreStringTable.stringCache[133] ?? DecodeString(133, 5176, 278);
        }
        
        public static string BP() {
            // Bo(), BP() and Bp() read 278, 216 and 227 bytes in a row, covering 5176 to 5896, a
            // 721-byte stretch. BQ() starts at 5897.
            return CoreStringTable.stringCache[134] ?? DecodeString(134, 5454, 216);
        }
        
        public static string Bp() {
            return CoreStringTable.stringCache[135] ?? DecodeString(135, 5670, 227);
        }
        
        public static string BQ() {
            return CoreStringTable.stringCache[136] ?? DecodeString(136, 5897, 5);
        }
        
        public static string Bq() {
            return CoreStringTable.stringCache[137] ?? DecodeString(137, 5902, 3);
        }
        
        public static string BR() {
            return CoreStringTable.stringCache[138] ?? DecodeString(138, 5905, 3);
        }
        
        public static string Br() {
            return CoreStringTable.stringCache[139] ?? DecodeString(139, 5908, 5);
        }
        
        public static string BS() {
            return CoreStringTable.stringCache[140] ?? DecodeString(140, 5913, 7);
        }
        
        public static string Bs() {
            // Covers 61 bytes from 5920 to 5980. BT() and Bt() then take 18 bytes each, at 5981
            // and 5999.
            return CoreStringTable.stringCache[141] ?? DecodeString(141, 5920, 61);
        }
        
        public static string BT() {
            return CoreStringTable.stringCache[142] ?? DecodeString(142, 5981, 18);
        }
        
        public static string Bt() {
            return CoreStringTable.stringCache[143] ?? DecodeString(143, 5999, 18);
        }
        
        public static string BU() {
            return CoreStringTable.stringCache[144] ?? DecodeString(144, 6017, 11);
        }
        
        public static string Bu() {
            return CoreStringTable.stringCache[145] ?? DecodeString(145, 6028, 20);
        }
        
        public static string BV() {
            return CoreStringTable.stringCache[146] ?? DecodeString(146, 6048, 20);
        }
        
        public static string Bv() {
            return CoreStringTable.stringCache[147] ?? DecodeString(147, 6068, 2);
        }
        
        public static string BW() {
            // Covers 265 bytes from 6070 to 6334. Bw() follows at 6335 with 49 bytes.
            return CoreStringTable.stringCache[148] ?? DecodeString(148, 6070, 265);
        }
        
        public static string Bw() {
            return CoreStringTable.stringCache[149] ?? DecodeString(149, 6335, 49);
        }
        
        public static string BX() {
            return CoreStringTable.stringCache[150] ?? DecodeString(150, 6384, 1);
        }
        
        public static string Bx() {
            return CoreStringTable.stringCache[151] ?? DecodeString(151, 6385, 6);
        }
        
        public static string BY() {
            return CoreStringTable.stringCache[152] ?? DecodeString(152, 6391, 7);
        }
        
        public static string By() {
            return CoreStringTable.stringCache[153] ?? DecodeString(153, 6398, 51);
        }
        
        public static string BZ() {
            return CoreStringTable.stringCache[154] ?? DecodeString(154, 6449, 34);
        }
        
        public static string Bz() {
            return CoreStringTable.stringCache[155] ?? DecodeString(155, 6483, 151);
        }
        
        /// <summary>
        /// The names switch to a lowercase b prefix here. bA() at slot 156 and BA() at slot 104 are
        /// separate methods over separate bytes, 6634 to 6764 and 3517 to 3522.
        /// </summary>
        public static string bA() {
            return CoreStringTable.stringCache[156] ?? DecodeString(156, 6634, 131);
        }
        
        public static string ba() {
            return CoreStringTable.stringCache[157] ?? DecodeString(157, 6765, 63);
        }
        
        public static string bB() {
            return CoreStringTable.stringCache[158] ?? DecodeString(158, 6828, 34);
        }
        
        public static string bb() {
            return CoreStringTable.stringCache[159] ?? DecodeString(159, 6862, 103);
        }
        
        public static string bC() {
            return CoreStringTable.stringCache[160] ?? DecodeString(160, 6965, 1);
        }
        
        public static string bc() {
            return CoreStringTable.stringCache[161] ?? DecodeString(161, 6966, 9);
        }
        
        public static string bD() {
            return CoreStringTable.stringCache[162] ?? DecodeString(162, 6975, 9);
        }
        
        public static string bd() {
            return CoreStringTable.stringCache[163] ?? DecodeString(163, 6984, 11);
        }
        
        public static string bE() {
            return CoreStringTable.stringCache[164] ?? DecodeString(164, 6995, 14);
        }
        
        public static string be() {
            return CoreStringTable.stringCache[165] ?? DecodeString(165, 7009, 1);
        }
        
        public static string bF() {
            return CoreStringTable.stringCache[166] ?? DecodeString(166, 7010, 8);
        }
        
        public static string bf() {
            return CoreStringTable.stringCache[167] ?? DecodeString(167, 7018, 2);
        }
        
        public static string bG() {
            return CoreStringTable.stringCache[168] ?? DecodeString(168, 7020, 2);
        }
        
        public static string bg() {
            return CoreStringTable.stringCache[169] ?? DecodeString(169, 7022, 5);
        }
        
        public static string bH() {
            return CoreStringTable.stringCache[170] ?? DecodeString(170, 7027, 2);
        }
        
        public static string bh() {
            return CoreStringTable.stringCache[171] ?? DecodeString(171, 7029, 1);
        }
        
        public static string bI() {
            return CoreStringTable.stringCache[172] ?? DecodeString(172, 7030, 8);
        }
        
        public static string bi() {
            // Covers 24 bytes from 7038 to 7061. It sits between the short entries around it: bI()
            // has 8 bytes and bJ() has 4.
            return CoreStringTable.stringCache[173] ?? DecodeString(173, 7038, 24);
        }
        
        public static string bJ() {
            return CoreStringTable.stringCache[174] ?? DecodeString(174, 7062, 4);
        }
        
        public static string bj() {
            return CoreStringTable.stringCache[175] ?? DecodeString(175, 7066, 4);
        }
        
        public static string bK() {
            return CoreStringTable.stringCache[176] ?? DecodeString(176, 7070, 18);
        }
        
        public static string bk() {
            return CoreStringTable.stringCache[177] ?? DecodeString(177, 7088, 20);
        }
        
        public static string bL() {
            return CoreStringTable.stringCache[178] ?? DecodeString(178, 7108, 26);
        }
        
        public static string bl() {
            return CoreStringTable.stringCache[179] ?? DecodeString(179, 7134, 43);
        }
        
        public static string bM() {
            return CoreStringTable.stringCache[180] ?? DecodeString(180, 7177, 37);
        }
        
        public static string bm() {
            return CoreStringTable.stringCache[181] ?? DecodeString(181, 7214, 35);
        }
        
        public static string bN() {
            return CoreStringTable.stringCache[182] ?? DecodeString(182, 7249, 20);
        }
        
        public static string bn() {
            return CoreStringTable.stringCache[183] ?? DecodeString(183, 7269, 36);
        }
        
        public static string bO() {
            return CoreStringTable.stringCache[184] ?? DecodeString(184, 7305, 15);
        }
        
        public static string bo() {
            return CoreStringTable.stringCache[185] ?? DecodeString(185, 7320, 15);
        }
        
        public static string bP() {
            // Covers 75 bytes from 7335 to 7409. bp() follows at 7410.
            return CoreStringTable.stringCache[186] ?? DecodeString(186, 7335, 75);
        }
        
        public static string bp() {
            return CoreStringTable.stringCache[187] ?? DecodeString(187, 7410, 23);
        }
        
        public static string bQ() {
            return CoreStringTable.stringCache[188] ?? DecodeString(188, 7433, 21);
        }
        
        public static string bq() {
            return CoreStringTable.stringCache[189] ?? DecodeString(189, 7454, 50);
        }
        
        public static string bR() {
            return CoreStringTable.stringCache[190] ?? DecodeString(190, 7504, 4);
        }
        
        public static string br() {
            return CoreStringTable.stringCache[191] ?? DecodeString(191, 7508, 2);
        }
        
        public static string bS() {
            return CoreStringTable.stringCache[192] ?? DecodeString(192, 7510, 2);
        }
        
        public static string bs() {
            return CoreStringTable.stringCache[193] ?? DecodeString(193, 7512, 3);
        }
        
        public static string bT() {
            return CoreStringTable.stringCache[194] ?? DecodeString(194, 7515, 4);
        }
        
        public static string bt() {
            return CoreStringTable.stringCache[195] ?? DecodeString(195, 7519, 6);
        }
        
        public static string bU() {
            return CoreStringTable.stringCache[196] ?? DecodeString(196, 7525, 22);
        }
        
        public static string bu() {
            return CoreStringTable.stringCache[197] ?? DecodeString(197, 7547, 12);
        }
        
        public static string bV() {
            return CoreStringTable.stringCache[198] ?? DecodeString(198, 7559, 7);
        }
        
        public static string bv() {
            return CoreStringTable.stringCache[199] ?? DecodeString(199, 7566, 48);
        }
        
        public static string bW() {
            return CoreStringTable.stringCache[200] ?? DecodeString(200, 7614, 29);
        }
        
        public static string bw() {
            return CoreStringTable.stringCache[201] ?? DecodeString(201, 7643, 27);
        }
        
        public static string bX() {
            return CoreStringTable.stringCache[202] ?? DecodeString(202, 7670, 29);
        }
        
        public static string bx() {
            return CoreStringTable.stringCache[203] ?? DecodeString(203, 7699, 38);
        }
        
        public static string bY() {
            return CoreStringTable.stringCache[204] ?? DecodeString(204, 7737, 76);
        }
        
        public static string by() {
            return CoreStringTable.stringCache[205] ?? DecodeString(205, 7813, 67);
        }
        
        public static string bZ() {
            return CoreStringTable.stringCache[206] ?? DecodeString(206, 7880, 7);
        }
        
        public static string bz() {
            return CoreStringTable.stringCache[207] ?? DecodeString(207, 7887, 5);
        }
        
        /// <summary>
        /// The names switch to a C prefix at slot 208. CA() is a separate method from C() at slot
        /// 4, and it reads 18 real bytes from 7892, whereas C() reads none.
        /// </summary>
        public static string CA() {
            return CoreStringTable.stringCache[208] ?? DecodeString(208, 7892, 18);
        }
        
        public static string Ca() {
            return CoreStringTable.stringCache[209] ?? DecodeString(209, 7910, 36);
        }
        
        public static string CB() {
            return CoreStringTable.stringCache[210] ?? DecodeString(210, 7946, 64);
        }
        
        public static string Cb() {
            return CoreStringTable.stringCache[211] ?? DecodeString(211, 8010, 22);
        }
        
        public static string CC() {
            // Covers 153 bytes from 8032 to 8184, the longest entry between bP() and the end of
            // the C-prefixed names.
            return CoreStringTable.stringCache[212] ?? DecodeString(212, 8032, 153);
        }
        
        public static string Cc() {
            return CoreStringTable.stringCache[213] ?? DecodeString(213, 8185, 5);
        }
        
        public static string CD() {
            return CoreStringTable.stringCache[214] ?? DecodeString(214, 8190, 5);
        }
        
        public static string Cd() {
            return CoreStringTable.stringCache[215] ?? DecodeString(215, 8195, 61);
        }
        
        public static string CE() {
            return CoreStringTable.stringCache[216] ?? DecodeString(216, 8256, 20);
        }
        
        public static string Ce() {
            return CoreStringTable.stringCache[217] ?? DecodeString(217, 8276, 58);
        }
        
        public static string CF() {
            return CoreStringTable.stringCache[218] ?? DecodeString(218, 8334, 7);
        }
        
        public static string Cf() {
            return CoreStringTable.stringCache[219] ?? DecodeString(219, 8341, 5);
        }
        
        public static string CG() {
            return CoreStringTable.stringCache[220] ?? DecodeString(220, 8346, 12);
        }
        
        public static string Cg() {
            return CoreStringTable.stringCache[221] ?? DecodeString(221, 8358, 17);
        }
        
        public static string CH() {
            return CoreStringTable.stringCache[222] ?? DecodeString(222, 8375, 6);
        }
        
        public static string Ch() {
            return CoreStringTable.stringCache[223] ?? DecodeString(223, 8381, 4);
        }
        
        public static string CI() {
            return CoreStringTable.stringCache[224] ?? DecodeString(224, 8385, 8);
        }
        
        public static string Ci() {
            return CoreStringTable.stringCache[225] ?? DecodeString(225, 8393, 4);
        }
        
        public static string CJ() {
            return CoreStringTable.stringCache[226] ?? DecodeString(226, 8397, 9);
        }
        
        public static string Cj() {
            return CoreStringTable.stringCache[227] ?? DecodeString(227, 8406, 5);
        }
        
        public static string CK() {
            return CoreStringTable.stringCache[228] ?? DecodeString(228, 8411, 6);
        }
        
        public static string Ck() {
            return CoreStringTable.stringCache[229] ?? DecodeString(229, 8417, 12);
        }
        
        public static string CL() {
            return CoreStringTable.stringCache[230] ?? DecodeString(230, 8429, 4);
        }
        
        public static string Cl() {
            return CoreStringTable.stringCache[231] ?? DecodeString(231, 8433, 2);
        }
        
        public static string CM() {
            return CoreStringTable.stringCache[232] ?? DecodeString(232, 8435, 11);
        }
        
        public static string Cm() {
            return CoreStringTable.stringCache[233] ?? DecodeString(233, 8446, 9);
        }
        
        public static string CN() {
            return CoreStringTable.stringCache[234] ?? DecodeString(234, 8455, 11);
        }
        
        public static string Cn() {
            return CoreStringTable.stringCache[235] ?? DecodeString(235, 8466, 12);
        }
        
        public static string CO() {
            // Cn() and CO() both read 12 bytes, at 8466 and 8478 = 8466 + 12. Their slots are 235
            // and 236.
            return CoreStringTable.stringCache[236] ?? DecodeString(236, 8478, 12);
        }
        
        public static string Co() {
            return CoreStringTable.stringCache[237] ?? DecodeString(237, 8490, 16);
        }
        
        public static string CP() {
            return CoreStringTable.stringCache[238] ?? DecodeString(238, 8506, 13);
        }
        
        public static string Cp() {
            return CoreStringTable.stringCache[239] ?? DecodeString(239, 8519, 11);
        }
        
        public static string CQ() {
            return CoreStringTable.stringCache[240] ?? DecodeString(240, 8530, 6);
        }
        
        public static string Cq() {
            return CoreStringTable.stringCache[241] ?? DecodeString(241, 8536, 7);
        }
        
        public static string CR() {
            return CoreStringTable.stringCache[242] ?? DecodeString(242, 8543, 12);
        }
        
        public static string Cr() {
            return CoreStringTable.stringCache[243] ?? DecodeString(243, 8555, 12);
        }
        
        public static string CS() {
            return CoreStringTable.stringCache[244] ?? DecodeString(244, 8567, 12);
        }
        
        public static string Cs() {
            return CoreStringTable.stringCache[245] ?? DecodeString(245, 8579, 5);
        }
        
        public static string CT() {
            return CoreStringTable.stringCache[246] ?? DecodeString(246, 8584, 10);
        }
        
        public static string Ct() {
            return CoreStringTable.stringCache[247] ?? DecodeString(247, 8594, 11);
        }
        
        public static string CU() {
            return CoreStringTable.stringCache[248] ?? DecodeString(248, 8605, 8);
        }
        
        public static string Cu() {
            return CoreStringTable.stringCache[249] ?? DecodeString(249, 8613, 9);
        }
        
        public static string CV() {
            return CoreStringTable.stringCache[250] ?? DecodeString(250, 8622, 6);
        }
        
        public static string Cv() {
            return CoreStringTable.stringCache[251] ?? DecodeString(251, 8628, 4);
        }
        
        public static string CW() {
            return CoreStringTable.stringCache[252] ?? DecodeString(252, 8632, 9);
        }
        
        public static string Cw() {
            return CoreStringTable.stringCache[253] ?? DecodeString(253, 8641, 16);
        }
        
        public static string CX() {
            return CoreStringTable.stringCache[254] ?? DecodeString(254, 8657, 7);
        }
        
        public static string Cx() {
            return CoreStringTable.stringCache[255] ?? DecodeString(255, 8664, 5);
        }
        
        public static string CY() {
            return CoreStringTable.stringCache[256] ?? DecodeString(256, 8669, 16);
        }
        
        public static string Cy() {
            return CoreStringTable.stringCache[257] ?? DecodeString(257, 8685, 13);
        }
        
        public static string CZ() {
            return CoreStringTable.stringCache[258] ?? DecodeString(258, 8698, 16);
        }
        
        public static string Cz() {
            return CoreStringTable.stringCache[259] ?? DecodeString(259, 8714, 15);
        }
        
        /// <summary>
        /// The names switch to a lowercase c prefix at slot 260. cA() reads 15 bytes from 8729,
        /// matching Cz()'s length at 8714.
        /// </summary>
        public static string cA() {
            return CoreStringTable.stringCache[260] ?? DecodeString(260, 8729, 15);
        }
        
        public static string ca() {
            return CoreStringTable.stringCache[261] ?? DecodeString(261, 8744, 11);
        }
        
        public static string cB() {
            return CoreStringTable.stringCache[262] ?? DecodeString(262, 8755, 7);
        }
        
        public static string cb() {
            return CoreStringTable.stringCache[263] ?? DecodeString(263, 8762, 2);
        }
        
        public static string cC() {
            return CoreStringTable.stringCache[264] ?? DecodeString(264, 8764, 5);
        }
        
        public static string cc() {
            return CoreStringTable.stringCache[265] ?? DecodeString(265, 8769, 12);
        }
        
        public static string cD() {
            return CoreStringTable.stringCache[266] ?? DecodeString(266, 8781, 12);
        }
        
        public static string cd() {
            return CoreStringTable.stringCache[267] ?? DecodeString(267, 8793, 11);
        }
        
        public static string cE() {
            return CoreStringTable.stringCache[268] ?? DecodeString(268, 8804, 13);
        }
        
        public static string ce() {
            return CoreStringTable.stringCache[269] ?? DecodeString(269, 8817, 10);
        }
        
        public static string cF() {
            return CoreStringTable.stringCache[270] ?? DecodeString(270, 8827, 14);
        }
        
        public static string cf() {
            return CoreStringTable.stringCache[271] ?? DecodeString(271, 8841, 18);
        }
        
        public static string cG() {
            return CoreStringTable.stringCache[272] ?? DecodeString(272, 8859, 19);
        }
        
        public static string cg() {
            return CoreStringTable.stringCache[273] ?? DecodeString(273, 8878, 4);
        }
        
        public static string cH() {
            return CoreStringTable.stringCache[274] ?? DecodeString(274, 8882, 3);
        }
        
        public static string ch() {
            return CoreStringTable.stringCache[275] ?? DecodeString(275, 8885, 5);
        }
        
        public static string cI() {
            return CoreStringTable.stringCache[276] ?? DecodeString(276, 8890, 4);
        }
        
        public static string ci() {
            return CoreStringTable.stringCache[277] ?? DecodeString(277, 8894, 29);
        }
        
        public static string cJ() {
            return CoreStringTable.stringCache[278] ?? DecodeString(278, 8923, 53);
        }
        
        public static string cj() {
            return CoreStringTable.stringCache[279] ?? DecodeString(279, 8976, 17);
        }
        
        public static string cK() {
            return CoreStringTable.stringCache[280] ?? DecodeString(280, 8993, 46);
        }
        
        public static string ck() {
            return CoreStringTable.stringCache[281] ?? DecodeString(281, 9039, 27);
        }
        
        public static string cL() {
            return CoreStringTable.stringCache[282] ?? DecodeString(282, 9066, 52);
        }
        
        public static string cl() {
            return CoreStringTable.stringCache[283] ?? DecodeString(283, 9118, 18);
        }
        
        public static string cM() {
            return CoreStringTable.stringCache[284] ?? DecodeString(284, 9136, 25);
        }
        
        public static string cm() {
            return CoreStringTable.stringCache[285] ?? DecodeString(285, 9161, 31);
        }
        
        public static string cN() {
            return CoreStringTable.stringCache[286] ?? DecodeString(286, 9192, 5);
        }
        
        public static string cn() {
            return CoreStringTable.stringCache[287] ?? DecodeString(287, 9197, 34);
        }
        
        public static string cO() {
            return CoreStringTable.stringCache[288] ?? DecodeString(288, 9231, 5);
        }
        
        public static string co() {
            return CoreStringTable.stringCache[289] ?? DecodeString(289, 9236, 3);
        }
        
        public static string cP() {
            return CoreStringTable.stringCache[290] ?? DecodeString(290, 9239, 16);
        }
        
        public static string cp() {
            return CoreStringTable.stringCache[291] ?? DecodeString(291, 9255, 3);
        }
        
        public static string cQ() {
            return CoreStringTable.stringCache[292] ?? DecodeString(292, 9258, 60);
        }
        
        public static string cq() {
            return CoreStringTable.stringCache[293] ?? DecodeString(293, 9318, 65);
        }
        
        public static string cR() {
            return CoreStringTable.stringCache[294] ?? DecodeString(294, 9383, 60);
        }
        
        public static string cr() {
            return CoreStringTable.stringCache[295] ?? DecodeString(295, 9443, 71);
        }
        
        public static string cS() {
            return CoreStringTable.stringCache[296] ?? DecodeString(296, 9514, 20);
        }
        
        public static string cs() {
            return CoreStringTable.stringCache[297] ?? DecodeString(297, 9534, 45);
        }
        
        public static string cT() {
            return CoreStringTable.stringCache[298] ?? DecodeString(298, 9579, 70);
        }
        
        public static string ct() {
            return CoreStringTable.stringCache[299] ?? DecodeString(299, 9649, 17);
        }
        
        public static string cU() {
            // Exactly 100 bytes, from 9666 to 9765. cu() begins at 9766.
            return CoreStringTable.stringCache[300] ?? DecodeString(300, 9666, 100);
        }
        
        public static string cu() {
            return CoreStringTable.stringCache[301] ?? DecodeString(301, 9766, 58);
        }
        
        public static string cV() {
            return CoreStringTable.stringCache[302] ?? DecodeString(302, 9824, 25);
        }
        
        public static string cv() {
            return CoreStringTable.stringCache[303] ?? DecodeString(303, 9849, 80);
        }
        
        public static string cW() {
            return CoreStringTable.stringCache[304] ?? DecodeString(304, 9929, 8);
        }
        
        public static string cw() {
            return CoreStringTable.stringCache[305] ?? DecodeString(305, 9937, 53);
        }
        
        public static string cX() {
            return CoreStringTable.stringCache[306] ?? DecodeString(306, 9990, 16);
        }
        
        public static string cx() {
            return CoreStringTable.stringCache[307] ?? DecodeString(307, 10006, 2);
        }
        
        public static string cY() {
            return CoreStringTable.stringCache[308] ?? DecodeString(308, 10008, 34);
        }
        
        public static string cy() {
            return CoreStringTable.stringCache[309] ?? DecodeString(309, 10042, 69);
        }
        
        public static string cZ() {
            return CoreStringTable.stringCache[310] ?? DecodeString(310, 10111, 31);
        }
        
        public static string cz() {
            return CoreStringTable.stringCache[311] ?? DecodeString(311, 10142, 7);
        }
        
        /// <summary>
        /// The names switch to a D prefix at slot 312. DA() is a separate method from D() at slot
        /// 6.
        /// </summary>
        public static string DA() {
            return CoreStringTable.stringCache[312] ?? DecodeString(312, 10149, 19);
        }
        
        public static string Da() {
            return CoreStringTable.stringCache[313] ?? DecodeString(313, 10168, 17);
        }
        
        public static string DB() {
            return CoreStringTable.stringCache[314] ?? DecodeString(314, 10185, 59);
        }
        
        public static string Db() {
            return CoreStringTable.stringCache[315] ?? DecodeString(315, 10244, 4);
        }
        
        public static string DC() {
            return CoreStringTable.stringCache[316] ?? DecodeString(316, 10248, 55);
        }
        
        public static string Dc() {
            return CoreStringTable.stringCache[317] ?? DecodeString(317, 10303, 26);
        }
        
        public static string DD() {
            return CoreStringTable.stringCache[318] ?? DecodeString(318, 10329, 7);
        }
        
        public static string Dd() {
            return CoreStringTable.stringCache[319] ?? DecodeString(319, 10336, 71);
        }
        
        public static string DE() {
            return CoreStringTable.stringCache[320] ?? DecodeString(320, 10407, 8);
        }
        
        public static string De() {
            return CoreStringTable.stringCache[321] ?? DecodeString(321, 10415, 9);
        }
        
        public static string DF() {
            return CoreStringTable.stringCache[322] ?? DecodeString(322, 10424, 58);
        }
        
        public static string Df() {
            // Covers 122 bytes from 10482 to 10603, the longest entry among the D-prefixed names.
            return CoreStringTable.stringCache[323] ?? DecodeString(323, 10482, 122);
        }
        
        public static string DG() {
            return CoreStringTable.stringCache[324] ?? DecodeString(324, 10604, 88);
        }
        
        public static string Dg() {
            return CoreStringTable.stringCache[325] ?? DecodeString(325, 10692, 83);
        }
        
        public static string DH() {
            return CoreStringTable.stringCache[326] ?? DecodeString(326, 10775, 28);
        }
        
        public static string Dh() {
            return CoreStringTable.stringCache[327] ?? DecodeString(327, 10803, 7);
        }
        
        public static string DI() {
            return CoreStringTable.stringCache[328] ?? DecodeString(328, 10810, 49);
        }
        
        public static string Di() {
            return CoreStringTable.stringCache[329] ?? DecodeString(329, 10859, 57);
        }
        
        public static string DJ() {
            return CoreStringTable.stringCache[330] ?? DecodeString(330, 10916, 58);
        }
        
        public static string Dj() {
            return CoreStringTable.stringCache[331] ?? DecodeString(331, 10974, 43);
        }
        
        public static string DK() {
            return CoreStringTable.stringCache[332] ?? DecodeString(332, 11017, 8);
        }
        
        public static string Dk() {
            return CoreStringTable.stringCache[333] ?? DecodeString(333, 11025, 3);
        }
        
        public static string DL() {
            return CoreStringTable.stringCache[334] ?? DecodeString(334, 11028, 80);
        }
        
        public static string Dl() {
            return CoreStringTable.stringCache[335] ?? DecodeString(335, 11108, 45);
        }
        
        public static string DM() {
            return CoreStringTable.stringCache[336] ?? DecodeString(336, 11153, 35);
        }
        
        public static string Dm() {
            return CoreStringTable.stringCache[337] ?? DecodeString(337, 11188, 47);
        }
        
        public static string DN() {
            return CoreStringTable.stringCache[338] ?? DecodeString(338, 11235, 17);
        }
        
        public static string Dn() {
            return CoreStringTable.stringCache[339] ?? DecodeString(339, 11252, 7);
        }
        
        public static string DO() {
            return CoreStringTable.stringCache[340] ?? DecodeString(340, 11259, 35);
        }
        
        public static string Do() {
            return CoreStringTable.stringCache[341] ?? DecodeString(341, 11294, 15);
        }
        
        public static string DP() {
            return CoreStringTable.stringCache[342] ?? DecodeString(342, 11309, 6);
        }
        
        public static string Dp() {
            return CoreStringTable.stringCache[343] ?? DecodeString(343, 11315, 37);
        }
        
        public static string DQ() {
            return CoreStringTable.stringCache[344] ?? DecodeString(344, 11352, 22);
        }
        
        public static string Dq() {
            return CoreStringTable.stringCache[345] ?? DecodeString(345, 11374, 7);
        }
        
        public static string DR() {
            return CoreStringTable.stringCache[346] ?? DecodeString(346, 11381, 25);
        }
        
        public static string Dr() {
            return CoreStringTable.stringCache[347] ?? DecodeString(347, 11406, 5);
        }
        
        public static string DS() {
            return CoreStringTable.stringCache[348] ?? DecodeString(348, 11411, 43);
        }
        
        public static string Ds() {
            return CoreStringTable.stringCache[349] ?? DecodeString(349, 11454, 3);
        }
        
        public static string DT() {
            return CoreStringTable.stringCache[350] ?? DecodeString(350, 11457, 31);
        }
        
        public static string Dt() {
            return CoreStringTable.stringCache[351] ?? DecodeString(351, 11488, 12);
        }
        
        public static string DU() {
            // Ends at 11500 + 26 = 11526, where Du() begins. Across the whole table, 354 entries
            // share 11533 bytes, an average of about 32.6 bytes per entry.
            return CoreStringTable.stringCache[352] ?? DecodeString(352, 11500, 26);
        }
        
        public static string Du() {
            // Last entry. Its end, 11526 + 7 = 11533, is the minimum length stringBytes must have.
            // Adding an entry means appending a slot 354 to stringCache, starting the new entry at
            // offset 11533, and extending the buffer to match.
            return CoreStringTable.stringCache[353] ?? DecodeString(353, 11526, 7);
        }
    }
}
