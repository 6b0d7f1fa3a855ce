/*
 * Serves a fixed set of text values by decoding slices of one shared UTF-8 byte array on demand
 * and keeping each result in a parallel string array. Each numbered getter pairs a cache slot with
 * a hard-coded byte offset and byte length. It returns the cached string when that slot is filled,
 * and otherwise calls DecodeString, which decodes the slice, stores it in the slot and returns it.
 * Both static arrays are shared by every getter and must be assigned before the first getter runs:
 * Cache with at least 354 slots, and Utf8Data with at least 13168 bytes, the end of the last
 * slice. After the first call for a slot, later calls do no decoding.
 */
using System.Runtime.InteropServices;

namespace App.Text
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal partial class StringTable
	{
		/// <summary>
		/// Holds the encoded text of all entries back to back, and the getters only read it,
		/// through DecodeString. It is addressed purely by byte position, so any change to its
		/// contents must keep each getter's offset and length pointing at the same bytes, or the
		/// affected entries decode to different text. If it is null when a slot is first requested,
		/// Encoding.GetString throws ArgumentNullException and that slot stays empty.
		/// </summary>
		internal static byte[] Utf8Data;

		/// <summary>
		/// One slot per getter, indexed by the number in the getter's name; a null slot means not
		/// yet decoded. Slots are written only by DecodeString and never cleared in this class, so
		/// a decoded string lasts as long as the array does. Assigning a fresh array makes every
		/// getter decode again on its next call.
		/// </summary>
		internal static string[] Cache;

		/// <summary>
		/// Decodes length bytes starting at offset as UTF-8, stores the result in Cache[index] and
		/// returns that same string. The caller's ?? expression yields it on this call and finds it
		/// cached on the next. offset and length count bytes, not characters, so a slice holding
		/// multi-byte characters yields fewer chars than its length. When offset plus length runs
		/// past Utf8Data, GetString throws ArgumentOutOfRangeException before the store, and an
		/// index outside Cache throws IndexOutOfRangeException at the store; in both cases nothing
		/// is cached.
		/// </summary>
		private static string DecodeString(int index, int offset, int length)
		{
			// Encoding.UTF8 replaces malformed bytes with U+FFFD rather than throwing. A slice
			// that starts or ends inside a multi-byte character therefore still decodes, but with
			// replacement characters, so slice boundaries must fall between characters.
			string value = System.Text.Encoding.UTF8.GetString(Utf8Data, offset, length);
			// The store comes before the return so that later calls to the same getter skip
			// decoding. Two threads making a first call for the same slot may both decode and both
			// store; each decodes the same bytes, and the later write replaces the earlier one.
			Cache[index] = value;
			return value;
		}

		public static string GetString0()
		{
			// Reads bytes 0 through 194 (offset 0, length 195); the next slice, in GetString1,
			// starts at 195 = 0 + 195. The ?? returns Cache[0] when it is set and falls back to
			// decoding only while the slot is null.
			return Cache[0] ?? DecodeString(0, 0, 195);
		}

		public static string GetString1()
		{
			// Covers bytes 195..225, and 195 + 31 = 226 is where GetString2 begins. Changing
			// either number without moving the neighbouring offsets would shift or overlap the
			// text these getters return.
			return Cache[1] ?? DecodeString(1, 195, 31);
		}

		public static string GetString2()
		{
			// Bytes 226..266; 226 + 41 = 267 is the start of the slice in GetString3.
			return Cache[2] ?? DecodeString(2, 226, 41);
		}

		public static string GetString3()
		{
			return Cache[3] ?? DecodeString(3, 267, 66);
		}

		public static string GetString4()
		{
			// Offset 333 with length 111 covers bytes 333..443, and 333 + 111 = 444 starts
			// GetString5, so these two getters share no bytes.
			return Cache[4] ?? DecodeString(4, 333, 111);
		}

		public static string GetString5()
		{
			return Cache[5] ?? DecodeString(5, 444, 50);
		}

		public static string GetString6()
		{
			return Cache[6] ?? DecodeString(6, 494, 105);
		}

		public static string GetString7()
		{
			return Cache[7] ?? DecodeString(7, 599, 37);
		}

		public static string GetString8()
		{
			return Cache[8] ?? DecodeString(8, 636, 35);
		}

		public static string GetString9()
		{
			return Cache[9] ?? DecodeString(9, 671, 41);
		}

		public static string GetString10()
		{
			// A 5-byte slice at 712 yields at most five characters, and fewer if any character
			// takes more than one byte; the length is never a character count.
			return Cache[10] ?? DecodeString(10, 712, 5);
		}

		public static string GetString11()
		{
			return Cache[11] ?? DecodeString(11, 717, 6);
		}

		public static string GetString12()
		{
			return Cache[12] ?? DecodeString(12, 723, 26);
		}

		public static string GetString13()
		{
			// A one-byte slice at 749 ends at 750, where GetString14 begins. It decodes to a
			// single character when that byte is below 0x80, and to U+FFFD if it is a lone part of
			// a multi-byte sequence.
			return Cache[13] ?? DecodeString(13, 749, 1);
		}

		public static string GetString14()
		{
			return Cache[14] ?? DecodeString(14, 750, 119);
		}

		public static string GetString15()
		{
			return Cache[15] ?? DecodeString(15, 869, 84);
		}

		public static string GetString16()
		{
			return Cache[16] ?? DecodeString(16, 953, 23);
		}

		public static string GetString17()
		{
			return Cache[17] ?? DecodeString(17, 976, 13);
		}

		public static string GetString18()
		{
			return Cache[18] ?? DecodeString(18, 989, 40);
		}

		public static string GetString19()
		{
			// 392 bytes at 1029 end just before 1421, where GetString20 starts. The decoding cost
			// for this large slice is paid only on the first call; later calls return the cached
			// slot.
			return Cache[19] ?? DecodeString(19, 1029, 392);
		}

		public static string GetString20()
		{
			return Cache[20] ?? DecodeString(20, 1421, 27);
		}

		public static string GetString21()
		{
			return Cache[21] ?? DecodeString(21, 1448, 25);
		}

		public static string GetString22()
		{
			return Cache[22] ?? DecodeString(22, 1473, 45);
		}

		public static string GetString23()
		{
			return Cache[23] ?? DecodeString(23, 1518, 65);
		}

		public static string GetString24()
		{
			return Cache[24] ?? DecodeString(24, 1583, 38);
		}

		public static string GetString25()
		{
			return Cache[25] ?? DecodeString(25, 1621, 16);
		}

		public static string GetString26()
		{
			return Cache[26] ?? DecodeString(26, 1637, 22);
		}

		public static string GetString27()
		{
			return Cache[27] ?? DecodeString(27, 1659, 9);
		}

		public static string GetString28()
		{
			return Cache[28] ?? DecodeString(28, 1668, 56);
		}

		public static string GetString29()
		{
			return Cache[29] ?? DecodeString(29, 1724, 13);
		}

		public static string GetString30()
		{
			// A length of 0 makes GetString return an empty string without reading any byte. That
			// string is not null, so it is stored, and later calls return it through ?? without
			// calling DecodeString again. Offset 1737 is shared with GetString31, but the two
			// still cover no common bytes, because this slice is empty.
			return Cache[30] ?? DecodeString(30, 1737, 0);
		}

		public static string GetString31()
		{
			// Starts at 1737, like GetString30, because the empty slice before it advanced the
			// position by 0. It covers bytes 1737..1747, and 1737 + 11 = 1748 starts GetString32.
			return Cache[31] ?? DecodeString(31, 1737, 11);
		}

		public static string GetString32()
		{
			return Cache[32] ?? DecodeString(32, 1748, 13);
		}

		public static string GetString33()
		{
			return Cache[33] ?? DecodeString(33, 1761, 10);
		}

		public static string GetString34()
		{
			return Cache[34] ?? DecodeString(34, 1771, 13);
		}

		public static string GetString35()
		{
			return Cache[35] ?? DecodeString(35, 1784, 22);
		}

		public static string GetString36()
		{
			return Cache[36] ?? DecodeString(36, 1806, 5);
		}

		public static string GetString37()
		{
			return Cache[37] ?? DecodeString(37, 1811, 7);
		}

		public static string GetString38()
		{
			return Cache[38] ?? DecodeString(38, 1818, 5);
		}

		public static string GetString39()
		{
			return Cache[39] ?? DecodeString(39, 1823, 9);
		}

		public static string GetString40()
		{
			return Cache[40] ?? DecodeString(40, 1832, 5);
		}

		public static string GetString41()
		{
			return Cache[41] ?? DecodeString(41, 1837, 5);
		}

		public static string GetString42()
		{
			return Cache[42] ?? DecodeString(42, 1842, 4);
		}

		public static string GetString43()
		{
			return Cache[43] ?? DecodeString(43, 1846, 7);
		}

		public static string GetString44()
		{
			return Cache[44] ?? DecodeString(44, 1853, 4);
		}

		public static string GetString45()
		{
			return Cache[45] ?? DecodeString(45, 1857, 4);
		}

		public static string GetString46()
		{
			return Cache[46] ?? DecodeString(46, 1861, 3);
		}

		public static string GetString47()
		{
			return Cache[47] ?? DecodeString(47, 1864, 4);
		}

		public static string GetString48()
		{
			// Bytes 1868..1898; 1868 + 31 = 1899, the offset used by GetString49.
			return Cache[48] ?? DecodeString(48, 1868, 31);
		}

		public static string GetString49()
		{
			return Cache[49] ?? DecodeString(49, 1899, 53);
		}

		public static string GetString50()
		{
			return Cache[50] ?? DecodeString(50, 1952, 5);
		}

		public static string GetString51()
		{
			return Cache[51] ?? DecodeString(51, 1957, 20);
		}

		public static string GetString52()
		{
			return Cache[52] ?? DecodeString(52, 1977, 2);
		}

		public static string GetString53()
		{
			// One byte at 1979, directly after the 2-byte slice at 1977 in GetString52 (1977 + 2 =
			// 1979), and directly before 1980 in GetString54.
			return Cache[53] ?? DecodeString(53, 1979, 1);
		}

		public static string GetString54()
		{
			return Cache[54] ?? DecodeString(54, 1980, 8);
		}

		public static string GetString55()
		{
			return Cache[55] ?? DecodeString(55, 1988, 10);
		}

		public static string GetString56()
		{
			return Cache[56] ?? DecodeString(56, 1998, 7);
		}

		public static string GetString57()
		{
			return Cache[57] ?? DecodeString(57, 2005, 16);
		}

		public static string GetString58()
		{
			return Cache[58] ?? DecodeString(58, 2021, 38);
		}

		public static string GetString59()
		{
			return Cache[59] ?? DecodeString(59, 2059, 32);
		}

		public static string GetString60()
		{
			return Cache[60] ?? DecodeString(60, 2091, 36);
		}

		public static string GetString61()
		{
			return Cache[61] ?? DecodeString(61, 2127, 20);
		}

		public static string GetString62()
		{
			return Cache[62] ?? DecodeString(62, 2147, 31);
		}

		public static string GetString63()
		{
			// A one-byte slice at 2178, between 2147 + 31 = 2178 from GetString62 and 2179 in
			// GetString64.
			return Cache[63] ?? DecodeString(63, 2178, 1);
		}

		public static string GetString64()
		{
			return Cache[64] ?? DecodeString(64, 2179, 29);
		}

		public static string GetString65()
		{
			return Cache[65] ?? DecodeString(65, 2208, 6);
		}

		public static string GetString66()
		{
			return Cache[66] ?? DecodeString(66, 2214, 1);
		}

		public static string GetString67()
		{
			return Cache[67] ?? DecodeString(67, 2215, 5);
		}

		public static string GetString68()
		{
			return Cache[68] ?? DecodeString(68, 2220, 5);
		}

		public static string GetString69()
		{
			return Cache[69] ?? DecodeString(69, 2225, 5);
		}

		public static string GetString70()
		{
			return Cache[70] ?? DecodeString(70, 2230, 28);
		}

		public static string GetString71()
		{
			return Cache[71] ?? DecodeString(71, 2258, 30);
		}

		public static string GetString72()
		{
			return Cache[72] ?? DecodeString(72, 2288, 10);
		}

		public static string GetString73()
		{
			return Cache[73] ?? DecodeString(73, 2298, 11);
		}

		public static string GetString74()
		{
			return Cache[74] ?? DecodeString(74, 2309, 13);
		}

		public static string GetString75()
		{
			return Cache[75] ?? DecodeString(75, 2322, 43);
		}

		public static string GetString76()
		{
			return Cache[76] ?? DecodeString(76, 2365, 14);
		}

		public static string GetString77()
		{
			return Cache[77] ?? DecodeString(77, 2379, 47);
		}

		public static string GetString78()
		{
			return Cache[78] ?? DecodeString(78, 2426, 24);
		}

		public static string GetString79()
		{
			return Cache[79] ?? DecodeString(79, 2450, 47);
		}

		public static string GetString80()
		{
			return Cache[80] ?? DecodeString(80, 2497, 16);
		}

		public static string GetString81()
		{
			return Cache[81] ?? DecodeString(81, 2513, 43);
		}

		public static string GetString82()
		{
			return Cache[82] ?? DecodeString(82, 2556, 21);
		}

		public static string GetString83()
		{
			return Cache[83] ?? DecodeString(83, 2577, 22);
		}

		public static string GetString84()
		{
			return Cache[84] ?? DecodeString(84, 2599, 16);
		}

		public static string GetString85()
		{
			return Cache[85] ?? DecodeString(85, 2615, 36);
		}

		public static string GetString86()
		{
			return Cache[86] ?? DecodeString(86, 2651, 38);
		}

		public static string GetString87()
		{
			return Cache[87] ?? DecodeString(87, 2689, 62);
		}

		public static string GetString88()
		{
			return Cache[88] ?? DecodeString(88, 2751, 23);
		}

		public static string GetString89()
		{
			return Cache[89] ?? DecodeString(89, 2774, 28);
		}

		public static string GetString90()
		{
			return Cache[90] ?? DecodeString(90, 2802, 36);
		}

		public static string GetString91()
		{
			return Cache[91] ?? DecodeString(91, 2838, 25);
		}

		public static string GetString92()
		{
			return Cache[92] ?? DecodeString(92, 2863, 12);
		}

		public static string GetString93()
		{
			return Cache[93] ?? DecodeString(93, 2875, 5);
		}

		public static string GetString94()
		{
			return Cache[94] ?? DecodeString(94, 2880, 6);
		}

		public static string GetString95()
		{
			return Cache[95] ?? DecodeString(95, 2886, 27);
		}

		public static string GetString96()
		{
			return Cache[96] ?? DecodeString(96, 2913, 15);
		}

		public static string GetString97()
		{
			return Cache[97] ?? DecodeString(97, 2928, 45);
		}

		public static string GetString98()
		{
			return Cache[98] ?? DecodeString(98, 2973, 45);
		}

		public static string GetString99()
		{
			return Cache[99] ?? DecodeString(99, 3018, 32);
		}

		public static string GetString100()
		{
			return Cache[100] ?? DecodeString(100, 3050, 11);
		}

		public static string GetString101()
		{
			return Cache[101] ?? DecodeString(101, 3061, 39);
		}

		public static string GetString102()
		{
			return Cache[102] ?? DecodeString(102, 3100, 12);
		}

		public static string GetString103()
		{
			// 452 bytes at 3112, the widest slice below 12832, ending before 3564 where
			// GetString104 starts (3112 + 452 = 3564).
			return Cache[103] ?? DecodeString(103, 3112, 452);
		}

		public static string GetString104()
		{
			return Cache[104] ?? DecodeString(104, 3564, 14);
		}

		public static string GetString105()
		{
			// Two bytes at 3578 decode to one character if they form one 2-byte UTF-8 sequence, or
			// two characters if both bytes are below 0x80. Either way the slot holds the result
			// after the first call.
			return Cache[105] ?? DecodeString(105, 3578, 2);
		}

		public static string GetString106()
		{
			// Three bytes at 3580, following 3578 + 2; the next slice begins at 3583.
			return Cache[106] ?? DecodeString(106, 3580, 3);
		}

		public static string GetString107()
		{
			return Cache[107] ?? DecodeString(107, 3583, 2);
		}

		public static string GetString108()
		{
			return Cache[108] ?? DecodeString(108, 3585, 2);
		}

		public static string GetString109()
		{
			return Cache[109] ?? DecodeString(109, 3587, 6);
		}

		public static string GetString110()
		{
			return Cache[110] ?? DecodeString(110, 3593, 4);
		}

		public static string GetString111()
		{
			return Cache[111] ?? DecodeString(111, 3597, 4);
		}

		public static string GetString112()
		{
			return Cache[112] ?? DecodeString(112, 3601, 4);
		}

		public static string GetString113()
		{
			return Cache[113] ?? DecodeString(113, 3605, 44);
		}

		public static string GetString114()
		{
			return Cache[114] ?? DecodeString(114, 3649, 22);
		}

		public static string GetString115()
		{
			// 243 bytes from 3671 up to 3913; GetString116 picks up at 3671 + 243 = 3914.
			return Cache[115] ?? DecodeString(115, 3671, 243);
		}

		public static string GetString116()
		{
			return Cache[116] ?? DecodeString(116, 3914, 12);
		}

		public static string GetString117()
		{
			return Cache[117] ?? DecodeString(117, 3926, 6);
		}

		public static string GetString118()
		{
			return Cache[118] ?? DecodeString(118, 3932, 23);
		}

		public static string GetString119()
		{
			// 3955 + 136 = 4091, which is exactly the offset in GetString120, so the byte ranges
			// stay contiguous across this pair.
			return Cache[119] ?? DecodeString(119, 3955, 136);
		}

		public static string GetString120()
		{
			return Cache[120] ?? DecodeString(120, 4091, 15);
		}

		public static string GetString121()
		{
			return Cache[121] ?? DecodeString(121, 4106, 99);
		}

		public static string GetString122()
		{
			return Cache[122] ?? DecodeString(122, 4205, 12);
		}

		public static string GetString123()
		{
			return Cache[123] ?? DecodeString(123, 4217, 182);
		}

		public static string GetString124()
		{
			return Cache[124] ?? DecodeString(124, 4399, 33);
		}

		public static string GetString125()
		{
			return Cache[125] ?? DecodeString(125, 4432, 82);
		}

		public static string GetString126()
		{
			return Cache[126] ?? DecodeString(126, 4514, 20);
		}

		public static string GetString127()
		{
			return Cache[127] ?? DecodeString(127, 4534, 66);
		}

		public static string GetString128()
		{
			return Cache[128] ?? DecodeString(128, 4600, 20);
		}

		public static string GetString129()
		{
			return Cache[129] ?? DecodeString(129, 4620, 60);
		}

		public static string GetString130()
		{
			return Cache[130] ?? DecodeString(130, 4680, 88);
		}

		public static string GetString131()
		{
			return Cache[131] ?? DecodeString(131, 4768, 10);
		}

		public static string GetString132()
		{
			return Cache[132] ?? DecodeString(132, 4778, 94);
		}

		public static string GetString133()
		{
			return Cache[133] ?? DecodeString(133, 4872, 28);
		}

		public static string GetString134()
		{
			return Cache[134] ?? DecodeString(134, 4900, 26);
		}

		public static string GetString135()
		{
			return Cache[135] ?? DecodeString(135, 4926, 82);
		}

		public static string GetString136()
		{
			return Cache[136] ?? DecodeString(136, 5008, 39);
		}

		public static string GetString137()
		{
			return Cache[137] ?? DecodeString(137, 5047, 65);
		}

		public static string GetString138()
		{
			return Cache[138] ?? DecodeString(138, 5112, 32);
		}

		public static string GetString139()
		{
			return Cache[139] ?? DecodeString(139, 5144, 84);
		}

		public static string GetString140()
		{
			return Cache[140] ?? DecodeString(140, 5228, 51);
		}

		public static string GetString141()
		{
			// 144 bytes at 5279 run to 5422, and the next getter starts at 5423.
			return Cache[141] ?? DecodeString(141, 5279, 144);
		}

		public static string GetString142()
		{
			return Cache[142] ?? DecodeString(142, 5423, 21);
		}

		public static string GetString143()
		{
			return Cache[143] ?? DecodeString(143, 5444, 68);
		}

		public static string GetString144()
		{
			return Cache[144] ?? DecodeString(144, 5512, 107);
		}

		public static string GetString145()
		{
			return Cache[145] ?? DecodeString(145, 5619, 65);
		}

		public static string GetString146()
		{
			return Cache[146] ?? DecodeString(146, 5684, 98);
		}

		public static string GetString147()
		{
			return Cache[147] ?? DecodeString(147, 5782, 77);
		}

		public static string GetString148()
		{
			return Cache[148] ?? DecodeString(148, 5859, 82);
		}

		public static string GetString149()
		{
			// This getter and GetString150 each take one byte, at 5941 and 5942, so neighbouring
			// single-byte entries sit in adjacent positions.
			return Cache[149] ?? DecodeString(149, 5941, 1);
		}

		public static string GetString150()
		{
			return Cache[150] ?? DecodeString(150, 5942, 1);
		}

		public static string GetString151()
		{
			// Four bytes at 5943 yield between one and four characters, depending on how the bytes
			// group into UTF-8 sequences.
			return Cache[151] ?? DecodeString(151, 5943, 4);
		}

		public static string GetString152()
		{
			return Cache[152] ?? DecodeString(152, 5947, 4);
		}

		public static string GetString153()
		{
			return Cache[153] ?? DecodeString(153, 5951, 86);
		}

		public static string GetString154()
		{
			return Cache[154] ?? DecodeString(154, 6037, 18);
		}

		public static string GetString155()
		{
			return Cache[155] ?? DecodeString(155, 6055, 95);
		}

		public static string GetString156()
		{
			return Cache[156] ?? DecodeString(156, 6150, 62);
		}

		public static string GetString157()
		{
			return Cache[157] ?? DecodeString(157, 6212, 29);
		}

		public static string GetString158()
		{
			return Cache[158] ?? DecodeString(158, 6241, 46);
		}

		public static string GetString159()
		{
			return Cache[159] ?? DecodeString(159, 6287, 1);
		}

		public static string GetString160()
		{
			return Cache[160] ?? DecodeString(160, 6288, 8);
		}

		public static string GetString161()
		{
			return Cache[161] ?? DecodeString(161, 6296, 24);
		}

		public static string GetString162()
		{
			// Two bytes at 6320 end at 6322, which is the one-byte slice read by GetString163.
			return Cache[162] ?? DecodeString(162, 6320, 2);
		}

		public static string GetString163()
		{
			return Cache[163] ?? DecodeString(163, 6322, 1);
		}

		public static string GetString164()
		{
			return Cache[164] ?? DecodeString(164, 6323, 10);
		}

		public static string GetString165()
		{
			return Cache[165] ?? DecodeString(165, 6333, 49);
		}

		public static string GetString166()
		{
			return Cache[166] ?? DecodeString(166, 6382, 14);
		}

		public static string GetString167()
		{
			return Cache[167] ?? DecodeString(167, 6396, 37);
		}

		public static string GetString168()
		{
			return Cache[168] ?? DecodeString(168, 6433, 50);
		}

		public static string GetString169()
		{
			return Cache[169] ?? DecodeString(169, 6483, 26);
		}

		public static string GetString170()
		{
			return Cache[170] ?? DecodeString(170, 6509, 2);
		}

		public static string GetString171()
		{
			return Cache[171] ?? DecodeString(171, 6511, 11);
		}

		public static string GetString172()
		{
			return Cache[172] ?? DecodeString(172, 6522, 10);
		}

		public static string GetString173()
		{
			return Cache[173] ?? DecodeString(173, 6532, 4);
		}

		public static string GetString174()
		{
			return Cache[174] ?? DecodeString(174, 6536, 5);
		}

		public static string GetString175()
		{
			return Cache[175] ?? DecodeString(175, 6541, 3);
		}

		public static string GetString176()
		{
			return Cache[176] ?? DecodeString(176, 6544, 5);
		}

		public static string GetString177()
		{
			return Cache[177] ?? DecodeString(177, 6549, 6);
		}

		public static string GetString178()
		{
			return Cache[178] ?? DecodeString(178, 6555, 9);
		}

		public static string GetString179()
		{
			return Cache[179] ?? DecodeString(179, 6564, 15);
		}

		public static string GetString180()
		{
			return Cache[180] ?? DecodeString(180, 6579, 7);
		}

		public static string GetString181()
		{
			return Cache[181] ?? DecodeString(181, 6586, 12);
		}

		public static string GetString182()
		{
			return Cache[182] ?? DecodeString(182, 6598, 10);
		}

		public static string GetString183()
		{
			return Cache[183] ?? DecodeString(183, 6608, 11);
		}

		public static string GetString184()
		{
			return Cache[184] ?? DecodeString(184, 6619, 10);
		}

		public static string GetString185()
		{
			return Cache[185] ?? DecodeString(185, 6629, 14);
		}

		public static string GetString186()
		{
			// 72 bytes at 6643; 6643 + 72 = 6715 starts GetString187.
			return Cache[186] ?? DecodeString(186, 6643, 72);
		}

		public static string GetString187()
		{
			return Cache[187] ?? DecodeString(187, 6715, 19);
		}

		public static string GetString188()
		{
			return Cache[188] ?? DecodeString(188, 6734, 6);
		}

		public static string GetString189()
		{
			return Cache[189] ?? DecodeString(189, 6740, 7);
		}

		public static string GetString190()
		{
			return Cache[190] ?? DecodeString(190, 6747, 9);
		}

		public static string GetString191()
		{
			return Cache[191] ?? DecodeString(191, 6756, 3);
		}

		public static string GetString192()
		{
			return Cache[192] ?? DecodeString(192, 6759, 8);
		}

		public static string GetString193()
		{
			return Cache[193] ?? DecodeString(193, 6767, 6);
		}

		public static string GetString194()
		{
			return Cache[194] ?? DecodeString(194, 6773, 5);
		}

		public static string GetString195()
		{
			return Cache[195] ?? DecodeString(195, 6778, 4);
		}

		public static string GetString196()
		{
			return Cache[196] ?? DecodeString(196, 6782, 5);
		}

		public static string GetString197()
		{
			return Cache[197] ?? DecodeString(197, 6787, 8);
		}

		public static string GetString198()
		{
			return Cache[198] ?? DecodeString(198, 6795, 16);
		}

		public static string GetString199()
		{
			return Cache[199] ?? DecodeString(199, 6811, 5);
		}

		public static string GetString200()
		{
			return Cache[200] ?? DecodeString(200, 6816, 28);
		}

		public static string GetString201()
		{
			return Cache[201] ?? DecodeString(201, 6844, 17);
		}

		public static string GetString202()
		{
			return Cache[202] ?? DecodeString(202, 6861, 66);
		}

		public static string GetString203()
		{
			// One byte at 6927, between 6861 + 66 = 6927 from GetString202 and 6928 in
			// GetString204.
			return Cache[203] ?? DecodeString(203, 6927, 1);
		}

		public static string GetString204()
		{
			return Cache[204] ?? DecodeString(204, 6928, 20);
		}

		public static string GetString205()
		{
			return Cache[205] ?? DecodeString(205, 6948, 2);
		}

		public static string GetString206()
		{
			return Cache[206] ?? DecodeString(206, 6950, 23);
		}

		public static string GetString207()
		{
			return Cache[207] ?? DecodeString(207, 6973, 10);
		}

		public static string GetString208()
		{
			return Cache[208] ?? DecodeString(208, 6983, 16);
		}

		public static string GetString209()
		{
			return Cache[209] ?? DecodeString(209, 6999, 32);
		}

		public static string GetString210()
		{
			return Cache[210] ?? DecodeString(210, 7031, 40);
		}

		public static string GetString211()
		{
			return Cache[211] ?? DecodeString(211, 7071, 31);
		}

		public static string GetString212()
		{
			return Cache[212] ?? DecodeString(212, 7102, 21);
		}

		public static string GetString213()
		{
			return Cache[213] ?? DecodeString(213, 7123, 59);
		}

		public static string GetString214()
		{
			return Cache[214] ?? DecodeString(214, 7182, 33);
		}

		public static string GetString215()
		{
			return Cache[215] ?? DecodeString(215, 7215, 10);
		}

		public static string GetString216()
		{
			return Cache[216] ?? DecodeString(216, 7225, 23);
		}

		public static string GetString217()
		{
			return Cache[217] ?? DecodeString(217, 7248, 20);
		}

		public static string GetString218()
		{
			return Cache[218] ?? DecodeString(218, 7268, 6);
		}

		public static string GetString219()
		{
			return Cache[219] ?? DecodeString(219, 7274, 19);
		}

		public static string GetString220()
		{
			return Cache[220] ?? DecodeString(220, 7293, 32);
		}

		public static string GetString221()
		{
			return Cache[221] ?? DecodeString(221, 7325, 97);
		}

		public static string GetString222()
		{
			return Cache[222] ?? DecodeString(222, 7422, 45);
		}

		public static string GetString223()
		{
			return Cache[223] ?? DecodeString(223, 7467, 2);
		}

		public static string GetString224()
		{
			return Cache[224] ?? DecodeString(224, 7469, 21);
		}

		public static string GetString225()
		{
			// 121 bytes from 7490 to 7610; the next getter starts at 7611.
			return Cache[225] ?? DecodeString(225, 7490, 121);
		}

		public static string GetString226()
		{
			return Cache[226] ?? DecodeString(226, 7611, 18);
		}

		public static string GetString227()
		{
			return Cache[227] ?? DecodeString(227, 7629, 47);
		}

		public static string GetString228()
		{
			return Cache[228] ?? DecodeString(228, 7676, 12);
		}

		public static string GetString229()
		{
			return Cache[229] ?? DecodeString(229, 7688, 18);
		}

		public static string GetString230()
		{
			return Cache[230] ?? DecodeString(230, 7706, 20);
		}

		public static string GetString231()
		{
			return Cache[231] ?? DecodeString(231, 7726, 7);
		}

		public static string GetString232()
		{
			return Cache[232] ?? DecodeString(232, 7733, 13);
		}

		public static string GetString233()
		{
			// 7746 + 152 = 7898, the offset of the 4-byte slice in GetString234.
			return Cache[233] ?? DecodeString(233, 7746, 152);
		}

		public static string GetString234()
		{
			return Cache[234] ?? DecodeString(234, 7898, 4);
		}

		public static string GetString235()
		{
			return Cache[235] ?? DecodeString(235, 7902, 12);
		}

		public static string GetString236()
		{
			return Cache[236] ?? DecodeString(236, 7914, 124);
		}

		public static string GetString237()
		{
			return Cache[237] ?? DecodeString(237, 8038, 4);
		}

		public static string GetString238()
		{
			return Cache[238] ?? DecodeString(238, 8042, 13);
		}

		public static string GetString239()
		{
			return Cache[239] ?? DecodeString(239, 8055, 98);
		}

		public static string GetString240()
		{
			return Cache[240] ?? DecodeString(240, 8153, 4);
		}

		public static string GetString241()
		{
			return Cache[241] ?? DecodeString(241, 8157, 15);
		}

		public static string GetString242()
		{
			return Cache[242] ?? DecodeString(242, 8172, 115);
		}

		public static string GetString243()
		{
			// 299 bytes at 8287, among the largest slices, ending before 8586 where GetString244
			// starts.
			return Cache[243] ?? DecodeString(243, 8287, 299);
		}

		public static string GetString244()
		{
			return Cache[244] ?? DecodeString(244, 8586, 3);
		}

		public static string GetString245()
		{
			return Cache[245] ?? DecodeString(245, 8589, 13);
		}

		public static string GetString246()
		{
			// 183 bytes at 8602 end at 8784; 8602 + 183 = 8785 starts GetString247.
			return Cache[246] ?? DecodeString(246, 8602, 183);
		}

		public static string GetString247()
		{
			return Cache[247] ?? DecodeString(247, 8785, 14);
		}

		public static string GetString248()
		{
			return Cache[248] ?? DecodeString(248, 8799, 145);
		}

		public static string GetString249()
		{
			return Cache[249] ?? DecodeString(249, 8944, 89);
		}

		public static string GetString250()
		{
			return Cache[250] ?? DecodeString(250, 9033, 16);
		}

		public static string GetString251()
		{
			return Cache[251] ?? DecodeString(251, 9049, 11);
		}

		public static string GetString252()
		{
			return Cache[252] ?? DecodeString(252, 9060, 138);
		}

		public static string GetString253()
		{
			return Cache[253] ?? DecodeString(253, 9198, 3);
		}

		public static string GetString254()
		{
			return Cache[254] ?? DecodeString(254, 9201, 14);
		}

		public static string GetString255()
		{
			return Cache[255] ?? DecodeString(255, 9215, 141);
		}

		public static string GetString256()
		{
			return Cache[256] ?? DecodeString(256, 9356, 39);
		}

		public static string GetString257()
		{
			return Cache[257] ?? DecodeString(257, 9395, 18);
		}

		public static string GetString258()
		{
			return Cache[258] ?? DecodeString(258, 9413, 141);
		}

		public static string GetString259()
		{
			return Cache[259] ?? DecodeString(259, 9554, 9);
		}

		public static string GetString260()
		{
			// 156 bytes from 9563; the next slice, at 9719, follows with no gap.
			return Cache[260] ?? DecodeString(260, 9563, 156);
		}

		public static string GetString261()
		{
			return Cache[261] ?? DecodeString(261, 9719, 7);
		}

		public static string GetString262()
		{
			return Cache[262] ?? DecodeString(262, 9726, 12);
		}

		public static string GetString263()
		{
			return Cache[263] ?? DecodeString(263, 9738, 85);
		}

		public static string GetString264()
		{
			return Cache[264] ?? DecodeString(264, 9823, 7);
		}

		public static string GetString265()
		{
			return Cache[265] ?? DecodeString(265, 9830, 13);
		}

		public static string GetString266()
		{
			return Cache[266] ?? DecodeString(266, 9843, 67);
		}

		public static string GetString267()
		{
			return Cache[267] ?? DecodeString(267, 9910, 10);
		}

		public static string GetString268()
		{
			return Cache[268] ?? DecodeString(268, 9920, 96);
		}

		public static string GetString269()
		{
			// Four bytes at 10016; offsets above 9999 still fit easily in an int, so the
			// arithmetic in GetString does not come near overflow.
			return Cache[269] ?? DecodeString(269, 10016, 4);
		}

		public static string GetString270()
		{
			return Cache[270] ?? DecodeString(270, 10020, 11);
		}

		public static string GetString271()
		{
			return Cache[271] ?? DecodeString(271, 10031, 63);
		}

		public static string GetString272()
		{
			return Cache[272] ?? DecodeString(272, 10094, 29);
		}

		public static string GetString273()
		{
			return Cache[273] ?? DecodeString(273, 10123, 14);
		}

		public static string GetString274()
		{
			// 10137 + 151 = 10288, the start of GetString275.
			return Cache[274] ?? DecodeString(274, 10137, 151);
		}

		public static string GetString275()
		{
			return Cache[275] ?? DecodeString(275, 10288, 32);
		}

		public static string GetString276()
		{
			return Cache[276] ?? DecodeString(276, 10320, 16);
		}

		public static string GetString277()
		{
			return Cache[277] ?? DecodeString(277, 10336, 14);
		}

		public static string GetString278()
		{
			return Cache[278] ?? DecodeString(278, 10350, 12);
		}

		public static string GetString279()
		{
			return Cache[279] ?? DecodeString(279, 10362, 4);
		}

		public static string GetString280()
		{
			return Cache[280] ?? DecodeString(280, 10366, 5);
		}

		public static string GetString281()
		{
			return Cache[281] ?? DecodeString(281, 10371, 44);
		}

		public static string GetString282()
		{
			// 155 bytes from 10415 to 10569, followed by GetString283 at 10570.
			return Cache[282] ?? DecodeString(282, 10415, 155);
		}

		public static string GetString283()
		{
			return Cache[283] ?? DecodeString(283, 10570, 10);
		}

		public static string GetString284()
		{
			return Cache[284] ?? DecodeString(284, 10580, 32);
		}

		public static string GetString285()
		{
			return Cache[285] ?? DecodeString(285, 10612, 122);
		}

		public static string GetString286()
		{
			return Cache[286] ?? DecodeString(286, 10734, 6);
		}

		public static string GetString287()
		{
			return Cache[287] ?? DecodeString(287, 10740, 95);
		}

		public static string GetString288()
		{
			return Cache[288] ?? DecodeString(288, 10835, 8);
		}

		public static string GetString289()
		{
			return Cache[289] ?? DecodeString(289, 10843, 84);
		}

		public static string GetString290()
		{
			return Cache[290] ?? DecodeString(290, 10927, 10);
		}

		public static string GetString291()
		{
			return Cache[291] ?? DecodeString(291, 10937, 30);
		}

		public static string GetString292()
		{
			// 133 bytes at 10967; 10967 + 133 = 11100 starts GetString293.
			return Cache[292] ?? DecodeString(292, 10967, 133);
		}

		public static string GetString293()
		{
			return Cache[293] ?? DecodeString(293, 11100, 9);
		}

		public static string GetString294()
		{
			return Cache[294] ?? DecodeString(294, 11109, 66);
		}

		public static string GetString295()
		{
			return Cache[295] ?? DecodeString(295, 11175, 7);
		}

		public static string GetString296()
		{
			return Cache[296] ?? DecodeString(296, 11182, 62);
		}

		public static string GetString297()
		{
			return Cache[297] ?? DecodeString(297, 11244, 20);
		}

		public static string GetString298()
		{
			return Cache[298] ?? DecodeString(298, 11264, 5);
		}

		public static string GetString299()
		{
			// Two bytes at 11269, between 11264 + 5 = 11269 and the 8-byte slice at 11271.
			return Cache[299] ?? DecodeString(299, 11269, 2);
		}

		public static string GetString300()
		{
			return Cache[300] ?? DecodeString(300, 11271, 8);
		}

		public static string GetString301()
		{
			return Cache[301] ?? DecodeString(301, 11279, 5);
		}

		public static string GetString302()
		{
			return Cache[302] ?? DecodeString(302, 11284, 5);
		}

		public static string GetString303()
		{
			return Cache[303] ?? DecodeString(303, 11289, 5);
		}

		public static string GetString304()
		{
			return Cache[304] ?? DecodeString(304, 11294, 41);
		}

		public static string GetString305()
		{
			return Cache[305] ?? DecodeString(305, 11335, 4);
		}

		public static string GetString306()
		{
			return Cache[306] ?? DecodeString(306, 11339, 10);
		}

		public static string GetString307()
		{
			return Cache[307] ?? DecodeString(307, 11349, 11);
		}

		public static string GetString308()
		{
			return Cache[308] ?? DecodeString(308, 11360, 9);
		}

		public static string GetString309()
		{
			return Cache[309] ?? DecodeString(309, 11369, 15);
		}

		public static string GetString310()
		{
			return Cache[310] ?? DecodeString(310, 11384, 15);
		}

		public static string GetString311()
		{
			return Cache[311] ?? DecodeString(311, 11399, 8);
		}

		public static string GetString312()
		{
			return Cache[312] ?? DecodeString(312, 11407, 18);
		}

		public static string GetString313()
		{
			return Cache[313] ?? DecodeString(313, 11425, 4);
		}

		public static string GetString314()
		{
			// Two bytes at 11429 followed by three at 11431, so short entries in this range sit
			// back to back like the long ones.
			return Cache[314] ?? DecodeString(314, 11429, 2);
		}

		public static string GetString315()
		{
			return Cache[315] ?? DecodeString(315, 11431, 3);
		}

		public static string GetString316()
		{
			return Cache[316] ?? DecodeString(316, 11434, 9);
		}

		public static string GetString317()
		{
			return Cache[317] ?? DecodeString(317, 11443, 8);
		}

		public static string GetString318()
		{
			return Cache[318] ?? DecodeString(318, 11451, 31);
		}

		public static string GetString319()
		{
			return Cache[319] ?? DecodeString(319, 11482, 45);
		}

		public static string GetString320()
		{
			return Cache[320] ?? DecodeString(320, 11527, 24);
		}

		public static string GetString321()
		{
			return Cache[321] ?? DecodeString(321, 11551, 17);
		}

		public static string GetString322()
		{
			return Cache[322] ?? DecodeString(322, 11568, 18);
		}

		public static string GetString323()
		{
			return Cache[323] ?? DecodeString(323, 11586, 12);
		}

		public static string GetString324()
		{
			return Cache[324] ?? DecodeString(324, 11598, 16);
		}

		public static string GetString325()
		{
			return Cache[325] ?? DecodeString(325, 11614, 16);
		}

		public static string GetString326()
		{
			return Cache[326] ?? DecodeString(326, 11630, 19);
		}

		public static string GetString327()
		{
			return Cache[327] ?? DecodeString(327, 11649, 18);
		}

		public static string GetString328()
		{
			return Cache[328] ?? DecodeString(328, 11667, 11);
		}

		public static string GetString329()
		{
			return Cache[329] ?? DecodeString(329, 11678, 9);
		}

		public static string GetString330()
		{
			return Cache[330] ?? DecodeString(330, 11687, 17);
		}

		public static string GetString331()
		{
			return Cache[331] ?? DecodeString(331, 11704, 30);
		}

		public static string GetString332()
		{
			return Cache[332] ?? DecodeString(332, 11734, 8);
		}

		public static string GetString333()
		{
			return Cache[333] ?? DecodeString(333, 11742, 21);
		}

		public static string GetString334()
		{
			// 189 bytes at 11763 end at 11951, with GetString335 starting at 11952.
			return Cache[334] ?? DecodeString(334, 11763, 189);
		}

		public static string GetString335()
		{
			return Cache[335] ?? DecodeString(335, 11952, 33);
		}

		public static string GetString336()
		{
			// 11985 + 176 = 12161, the start of the 2-byte slice in GetString337.
			return Cache[336] ?? DecodeString(336, 11985, 176);
		}

		public static string GetString337()
		{
			// Two bytes at 12161, between a 176-byte and a 151-byte slice; the cache slot index
			// 337 and the byte offset are unrelated numbers.
			return Cache[337] ?? DecodeString(337, 12161, 2);
		}

		public static string GetString338()
		{
			// 151 bytes at 12163 run to 12313, followed by GetString339 at 12314.
			return Cache[338] ?? DecodeString(338, 12163, 151);
		}

		public static string GetString339()
		{
			return Cache[339] ?? DecodeString(339, 12314, 57);
		}

		public static string GetString340()
		{
			return Cache[340] ?? DecodeString(340, 12371, 5);
		}

		public static string GetString341()
		{
			return Cache[341] ?? DecodeString(341, 12376, 15);
		}

		public static string GetString342()
		{
			// One byte at 12391 and then two bytes at 12392 in GetString343, which end at 12394
			// where GetString344 begins.
			return Cache[342] ?? DecodeString(342, 12391, 1);
		}

		public static string GetString343()
		{
			return Cache[343] ?? DecodeString(343, 12392, 2);
		}

		public static string GetString344()
		{
			return Cache[344] ?? DecodeString(344, 12394, 39);
		}

		public static string GetString345()
		{
			return Cache[345] ?? DecodeString(345, 12433, 39);
		}

		public static string GetString346()
		{
			return Cache[346] ?? DecodeString(346, 12472, 3);
		}

		public static string GetString347()
		{
			return Cache[347] ?? DecodeString(347, 12475, 40);
		}

		public static string GetString348()
		{
			return Cache[348] ?? DecodeString(348, 12515, 26);
		}

		public static string GetString349()
		{
			// 101 bytes at 12541; 12541 + 101 = 12642 starts GetString350.
			return Cache[349] ?? DecodeString(349, 12541, 101);
		}

		public static string GetString350()
		{
			// 125 bytes from 12642 through 12766; GetString351 resumes at 12767.
			return Cache[350] ?? DecodeString(350, 12642, 125);
		}

		public static string GetString351()
		{
			return Cache[351] ?? DecodeString(351, 12767, 39);
		}

		public static string GetString352()
		{
			return Cache[352] ?? DecodeString(352, 12806, 26);
		}

		public static string GetString353()
		{
			// The last and widest slice: 336 bytes from 12832, so its end, 12832 + 336 = 13168, is
			// the minimum length Utf8Data must have. Index 353 is the highest slot, which is why
			// Cache needs at least 354 entries. A shorter byte array makes this call throw
			// ArgumentOutOfRangeException and leaves the slot null.
			return Cache[353] ?? DecodeString(353, 12832, 336);
		}
	}
}
