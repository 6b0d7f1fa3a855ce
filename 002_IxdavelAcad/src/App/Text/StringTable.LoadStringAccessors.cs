/*
 * Holds 328 static accessors of the partial StringTable class, numbered 16924 through 17251, and
 * each one follows the same two-step path. It first reads the shared static StringTable.Cache at
 * its own number. If that slot is null it calls StringTable.DecodeString with three arguments:
 * that same number, then a second and a third integer. When the slot is non-null, the stored
 * string is returned and DecodeString is not called. The second and third arguments run end to end
 * across the file: each accessor's second plus third argument equals the next accessor's second
 * argument. That chain starts at 782594 and ends at 791579.
 */
namespace App.Text
{
	internal partial class StringTable
	{
		/// <summary>
		/// LoadString16924 opens the chain. Its second argument 782594 is the lowest in the file,
		/// and 782594 + 45 = 782639 is exactly the second argument of LoadString16925. The same
		/// link holds between every adjacent pair of accessors below.
		/// </summary>
		public static string LoadString16924()
		{
			// The ?? operator calls DecodeString only when Cache[16924] is null. Any non-null
			// entry, whatever its content, is returned unchanged. All four uses of the number
			// 16924 must stay equal: the method name, the Cache index, and the first DecodeString
			// argument.
			return StringTable.Cache[16924] ?? StringTable.DecodeString(16924, 782594, 45);
		}

		/// <summary>
		/// 782639 + 11 = 782650, which is the next accessor's second argument. The third argument
		/// is therefore the gap between this accessor's second argument and the next one's.
		/// </summary>
		public static string LoadString16925()
		{
			return StringTable.Cache[16925] ?? StringTable.DecodeString(16925, 782639, 11);
		}

		/// <summary>
		/// The third argument 170 is large here, yet the chain still holds: 782650 + 170 = 782820,
		/// which LoadString16927 takes up.
		/// </summary>
		public static string LoadString16926()
		{
			return StringTable.Cache[16926] ?? StringTable.DecodeString(16926, 782650, 170);
		}

		/// <summary>
		/// 782820 + 111 = 782931, handed on to LoadString16928. If one accessor's third argument
		/// changes, the next accessor's second argument no longer equals the sum unless it changes
		/// too.
		/// </summary>
		public static string LoadString16927()
		{
			return StringTable.Cache[16927] ?? StringTable.DecodeString(16927, 782820, 111);
		}

		public static string LoadString16928()
		{
			return StringTable.Cache[16928] ?? StringTable.DecodeString(16928, 782931, 11);
		}

		public static string LoadString16929()
		{
			// 782942 + 22 = 782964. The second argument of this accessor is the sum from
			// LoadString16928, 782931 + 11.
			return StringTable.Cache[16929] ?? StringTable.DecodeString(16929, 782942, 22);
		}

		public static string LoadString16930()
		{
			return StringTable.Cache[16930] ?? StringTable.DecodeString(16930, 782964, 16);
		}

		public static string LoadString16931()
		{
			return StringTable.Cache[16931] ?? StringTable.DecodeString(16931, 782980, 14);
		}

		public static string LoadString16932()
		{
			return StringTable.Cache[16932] ?? StringTable.DecodeString(16932, 782994, 19);
		}

		public static string LoadString16933()
		{
			// 783013 + 54 = 783067, which LoadString16934 then uses as its second argument.
			return StringTable.Cache[16933] ?? StringTable.DecodeString(16933, 783013, 54);
		}

		public static string LoadString16934()
		{
			return StringTable.Cache[16934] ?? StringTable.DecodeString(16934, 783067, 19);
		}

		public static string LoadString16935()
		{
			return StringTable.Cache[16935] ?? StringTable.DecodeString(16935, 783086, 44);
		}

		public static string LoadString16936()
		{
			return StringTable.Cache[16936] ?? StringTable.DecodeString(16936, 783130, 28);
		}

		public static string LoadString16937()
		{
			return StringTable.Cache[16937] ?? StringTable.DecodeString(16937, 783158, 44);
		}

		public static string LoadString16938()
		{
			// 783202 + 71 = 783273, passed on as the second argument of LoadString16939.
			return StringTable.Cache[16938] ?? StringTable.DecodeString(16938, 783202, 71);
		}

		public static string LoadString16939()
		{
			// 783273 + 76 = 783349, continued by LoadString16940.
			return StringTable.Cache[16939] ?? StringTable.DecodeString(16939, 783273, 76);
		}

		public static string LoadString16940()
		{
			return StringTable.Cache[16940] ?? StringTable.DecodeString(16940, 783349, 55);
		}

		public static string LoadString16941()
		{
			return StringTable.Cache[16941] ?? StringTable.DecodeString(16941, 783404, 71);
		}

		public static string LoadString16942()
		{
			return StringTable.Cache[16942] ?? StringTable.DecodeString(16942, 783475, 16);
		}

		public static string LoadString16943()
		{
			return StringTable.Cache[16943] ?? StringTable.DecodeString(16943, 783491, 25);
		}

		public static string LoadString16944()
		{
			// 783516 + 19 = 783535, the start value for LoadString16945.
			return StringTable.Cache[16944] ?? StringTable.DecodeString(16944, 783516, 19);
		}

		public static string LoadString16945()
		{
			return StringTable.Cache[16945] ?? StringTable.DecodeString(16945, 783535, 61);
		}

		public static string LoadString16946()
		{
			return StringTable.Cache[16946] ?? StringTable.DecodeString(16946, 783596, 52);
		}

		public static string LoadString16947()
		{
			return StringTable.Cache[16947] ?? StringTable.DecodeString(16947, 783648, 10);
		}

		public static string LoadString16948()
		{
			return StringTable.Cache[16948] ?? StringTable.DecodeString(16948, 783658, 14);
		}

		public static string LoadString16949()
		{
			// 783672 + 108 = 783780, which LoadString16950 uses. LoadString16950 then adds only 5.
			return StringTable.Cache[16949] ?? StringTable.DecodeString(16949, 783672, 108);
		}

		public static string LoadString16950()
		{
			// 783780 + 5 = 783785. Short and long third arguments sit next to each other, so no
			// fixed stride can replace the explicit pairs.
			return StringTable.Cache[16950] ?? StringTable.DecodeString(16950, 783780, 5);
		}

		public static string LoadString16951()
		{
			return StringTable.Cache[16951] ?? StringTable.DecodeString(16951, 783785, 53);
		}

		public static string LoadString16952()
		{
			// 783838 + 149 = 783987, continued by LoadString16953.
			return StringTable.Cache[16952] ?? StringTable.DecodeString(16952, 783838, 149);
		}

		public static string LoadString16953()
		{
			return StringTable.Cache[16953] ?? StringTable.DecodeString(16953, 783987, 13);
		}

		public static string LoadString16954()
		{
			// 784000 + 10 = 784010. A lookup that finds a non-null slot goes no further than the
			// Cache read.
			return StringTable.Cache[16954] ?? StringTable.DecodeString(16954, 784000, 10);
		}

		public static string LoadString16955()
		{
			return StringTable.Cache[16955] ?? StringTable.DecodeString(16955, 784010, 17);
		}

		public static string LoadString16956()
		{
			return StringTable.Cache[16956] ?? StringTable.DecodeString(16956, 784027, 5);
		}

		public static string LoadString16957()
		{
			return StringTable.Cache[16957] ?? StringTable.DecodeString(16957, 784032, 31);
		}

		public static string LoadString16958()
		{
			return StringTable.Cache[16958] ?? StringTable.DecodeString(16958, 784063, 41);
		}

		public static string LoadString16959()
		{
			return StringTable.Cache[16959] ?? StringTable.DecodeString(16959, 784104, 56);
		}

		public static string LoadString16960()
		{
			return StringTable.Cache[16960] ?? StringTable.DecodeString(16960, 784160, 21);
		}

		/// <summary>
		/// LoadString16961 and LoadString16962 both pass a third argument of 5. The chain steps
		/// 784181 → 784186 → 784191.
		/// </summary>
		public static string LoadString16961()
		{
			return StringTable.Cache[16961] ?? StringTable.DecodeString(16961, 784181, 5);
		}

		public static string LoadString16962()
		{
			return StringTable.Cache[16962] ?? StringTable.DecodeString(16962, 784186, 5);
		}

		public static string LoadString16963()
		{
			return StringTable.Cache[16963] ?? StringTable.DecodeString(16963, 784191, 18);
		}

		public static string LoadString16964()
		{
			return StringTable.Cache[16964] ?? StringTable.DecodeString(16964, 784209, 14);
		}

		public static string LoadString16965()
		{
			// 784223 + 46 = 784269, the second argument of LoadString16966.
			return StringTable.Cache[16965] ?? StringTable.DecodeString(16965, 784223, 46);
		}

		public static string LoadString16966()
		{
			return StringTable.Cache[16966] ?? StringTable.DecodeString(16966, 784269, 20);
		}

		public static string LoadString16967()
		{
			// LoadString16967 and LoadString16968 again pair two third arguments of 5: 784289 →
			// 784294 → 784299.
			return StringTable.Cache[16967] ?? StringTable.DecodeString(16967, 784289, 5);
		}

		public static string LoadString16968()
		{
			return StringTable.Cache[16968] ?? StringTable.DecodeString(16968, 784294, 5);
		}

		public static string LoadString16969()
		{
			return StringTable.Cache[16969] ?? StringTable.DecodeString(16969, 784299, 13);
		}

		public static string LoadString16970()
		{
			return StringTable.Cache[16970] ?? StringTable.DecodeString(16970, 784312, 29);
		}

		public static string LoadString16971()
		{
			// Two more third arguments of 5 follow here: 784341 → 784346 → 784351 across
			// LoadString16971 and LoadString16972.
			return StringTable.Cache[16971] ?? StringTable.DecodeString(16971, 784341, 5);
		}

		public static string LoadString16972()
		{
			return StringTable.Cache[16972] ?? StringTable.DecodeString(16972, 784346, 5);
		}

		public static string LoadString16973()
		{
			return StringTable.Cache[16973] ?? StringTable.DecodeString(16973, 784351, 10);
		}

		public static string LoadString16974()
		{
			return StringTable.Cache[16974] ?? StringTable.DecodeString(16974, 784361, 6);
		}

		public static string LoadString16975()
		{
			return StringTable.Cache[16975] ?? StringTable.DecodeString(16975, 784367, 32);
		}

		public static string LoadString16976()
		{
			return StringTable.Cache[16976] ?? StringTable.DecodeString(16976, 784399, 6);
		}

		public static string LoadString16977()
		{
			return StringTable.Cache[16977] ?? StringTable.DecodeString(16977, 784405, 43);
		}

		public static string LoadString16978()
		{
			return StringTable.Cache[16978] ?? StringTable.DecodeString(16978, 784448, 52);
		}

		public static string LoadString16979()
		{
			// 784500 + 73 = 784573, which LoadString16980 takes as its second argument.
			return StringTable.Cache[16979] ?? StringTable.DecodeString(16979, 784500, 73);
		}

		public static string LoadString16980()
		{
			return StringTable.Cache[16980] ?? StringTable.DecodeString(16980, 784573, 6);
		}

		public static string LoadString16981()
		{
			return StringTable.Cache[16981] ?? StringTable.DecodeString(16981, 784579, 45);
		}

		public static string LoadString16982()
		{
			return StringTable.Cache[16982] ?? StringTable.DecodeString(16982, 784624, 27);
		}

		public static string LoadString16983()
		{
			return StringTable.Cache[16983] ?? StringTable.DecodeString(16983, 784651, 13);
		}

		public static string LoadString16984()
		{
			// The third argument 4 gives 784664 + 4 = 784668, the next second argument.
			return StringTable.Cache[16984] ?? StringTable.DecodeString(16984, 784664, 4);
		}

		public static string LoadString16985()
		{
			return StringTable.Cache[16985] ?? StringTable.DecodeString(16985, 784668, 52);
		}

		public static string LoadString16986()
		{
			return StringTable.Cache[16986] ?? StringTable.DecodeString(16986, 784720, 7);
		}

		public static string LoadString16987()
		{
			return StringTable.Cache[16987] ?? StringTable.DecodeString(16987, 784727, 60);
		}

		public static string LoadString16988()
		{
			return StringTable.Cache[16988] ?? StringTable.DecodeString(16988, 784787, 18);
		}

		public static string LoadString16989()
		{
			return StringTable.Cache[16989] ?? StringTable.DecodeString(16989, 784805, 33);
		}

		public static string LoadString16990()
		{
			// 202 is the largest third argument in the file. 784838 + 202 = 785040 is still
			// exactly LoadString16991's second argument.
			return StringTable.Cache[16990] ?? StringTable.DecodeString(16990, 784838, 202);
		}

		public static string LoadString16991()
		{
			// 785040 + 122 = 785162. LoadString16992 then passes a third argument of only 3.
			return StringTable.Cache[16991] ?? StringTable.DecodeString(16991, 785040, 122);
		}

		public static string LoadString16992()
		{
			// 785162 + 3 = 785165, continued by LoadString16993.
			return StringTable.Cache[16992] ?? StringTable.DecodeString(16992, 785162, 3);
		}

		public static string LoadString16993()
		{
			return StringTable.Cache[16993] ?? StringTable.DecodeString(16993, 785165, 22);
		}

		public static string LoadString16994()
		{
			return StringTable.Cache[16994] ?? StringTable.DecodeString(16994, 785187, 9);
		}

		public static string LoadString16995()
		{
			return StringTable.Cache[16995] ?? StringTable.DecodeString(16995, 785196, 6);
		}

		public static string LoadString16996()
		{
			return StringTable.Cache[16996] ?? StringTable.DecodeString(16996, 785202, 49);
		}

		public static string LoadString16997()
		{
			return StringTable.Cache[16997] ?? StringTable.DecodeString(16997, 785251, 36);
		}

		public static string LoadString16998()
		{
			// 785287 + 79 = 785366, used by LoadString16999.
			return StringTable.Cache[16998] ?? StringTable.DecodeString(16998, 785287, 79);
		}

		public static string LoadString16999()
		{
			return StringTable.Cache[16999] ?? StringTable.DecodeString(16999, 785366, 22);
		}

		public static string LoadString17000()
		{
			// LoadString17000 gives 785388 + 15 = 785403, the start value for LoadString17001.
			return StringTable.Cache[17000] ?? StringTable.DecodeString(17000, 785388, 15);
		}

		public static string LoadString17001()
		{
			return StringTable.Cache[17001] ?? StringTable.DecodeString(17001, 785403, 19);
		}

		public static string LoadString17002()
		{
			return StringTable.Cache[17002] ?? StringTable.DecodeString(17002, 785422, 39);
		}

		public static string LoadString17003()
		{
			return StringTable.Cache[17003] ?? StringTable.DecodeString(17003, 785461, 10);
		}

		public static string LoadString17004()
		{
			return StringTable.Cache[17004] ?? StringTable.DecodeString(17004, 785471, 6);
		}

		public static string LoadString17005()
		{
			return StringTable.Cache[17005] ?? StringTable.DecodeString(17005, 785477, 32);
		}

		public static string LoadString17006()
		{
			return StringTable.Cache[17006] ?? StringTable.DecodeString(17006, 785509, 37);
		}

		public static string LoadString17007()
		{
			return StringTable.Cache[17007] ?? StringTable.DecodeString(17007, 785546, 55);
		}

		public static string LoadString17008()
		{
			// 785601 + 85 = 785686, handed on to LoadString17009.
			return StringTable.Cache[17008] ?? StringTable.DecodeString(17008, 785601, 85);
		}

		public static string LoadString17009()
		{
			return StringTable.Cache[17009] ?? StringTable.DecodeString(17009, 785686, 16);
		}

		public static string LoadString17010()
		{
			return StringTable.Cache[17010] ?? StringTable.DecodeString(17010, 785702, 5);
		}

		public static string LoadString17011()
		{
			// LoadString17011 and LoadString17012 both pass 15: 785707 → 785722 → 785737.
			return StringTable.Cache[17011] ?? StringTable.DecodeString(17011, 785707, 15);
		}

		public static string LoadString17012()
		{
			return StringTable.Cache[17012] ?? StringTable.DecodeString(17012, 785722, 15);
		}

		public static string LoadString17013()
		{
			return StringTable.Cache[17013] ?? StringTable.DecodeString(17013, 785737, 13);
		}

		public static string LoadString17014()
		{
			return StringTable.Cache[17014] ?? StringTable.DecodeString(17014, 785750, 9);
		}

		public static string LoadString17015()
		{
			return StringTable.Cache[17015] ?? StringTable.DecodeString(17015, 785759, 15);
		}

		public static string LoadString17016()
		{
			return StringTable.Cache[17016] ?? StringTable.DecodeString(17016, 785774, 16);
		}

		public static string LoadString17017()
		{
			return StringTable.Cache[17017] ?? StringTable.DecodeString(17017, 785790, 15);
		}

		public static string LoadString17018()
		{
			return StringTable.Cache[17018] ?? StringTable.DecodeString(17018, 785805, 20);
		}

		public static string LoadString17019()
		{
			return StringTable.Cache[17019] ?? StringTable.DecodeString(17019, 785825, 32);
		}

		public static string LoadString17020()
		{
			// 785857 + 12 = 785869, the second argument of LoadString17021.
			return StringTable.Cache[17020] ?? StringTable.DecodeString(17020, 785857, 12);
		}

		public static string LoadString17021()
		{
			return StringTable.Cache[17021] ?? StringTable.DecodeString(17021, 785869, 15);
		}

		public static string LoadString17022()
		{
			return StringTable.Cache[17022] ?? StringTable.DecodeString(17022, 785884, 13);
		}

		public static string LoadString17023()
		{
			return StringTable.Cache[17023] ?? StringTable.DecodeString(17023, 785897, 14);
		}

		public static string LoadString17024()
		{
			return StringTable.Cache[17024] ?? StringTable.DecodeString(17024, 785911, 29);
		}

		public static string LoadString17025()
		{
			return StringTable.Cache[17025] ?? StringTable.DecodeString(17025, 785940, 18);
		}

		public static string LoadString17026()
		{
			return StringTable.Cache[17026] ?? StringTable.DecodeString(17026, 785958, 16);
		}

		public static string LoadString17027()
		{
			return StringTable.Cache[17027] ?? StringTable.DecodeString(17027, 785974, 13);
		}

		public static string LoadString17028()
		{
			return StringTable.Cache[17028] ?? StringTable.DecodeString(17028, 785987, 14);
		}

		public static string LoadString17029()
		{
			return StringTable.Cache[17029] ?? StringTable.DecodeString(17029, 786001, 17);
		}

		public static string LoadString17030()
		{
			// 786018 + 19 = 786037, continued by LoadString17031.
			return StringTable.Cache[17030] ?? StringTable.DecodeString(17030, 786018, 19);
		}

		public static string LoadString17031()
		{
			return StringTable.Cache[17031] ?? StringTable.DecodeString(17031, 786037, 27);
		}

		public static string LoadString17032()
		{
			return StringTable.Cache[17032] ?? StringTable.DecodeString(17032, 786064, 23);
		}

		public static string LoadString17033()
		{
			return StringTable.Cache[17033] ?? StringTable.DecodeString(17033, 786087, 11);
		}

		public static string LoadString17034()
		{
			return StringTable.Cache[17034] ?? StringTable.DecodeString(17034, 786098, 33);
		}

		public static string LoadString17035()
		{
			return StringTable.Cache[17035] ?? StringTable.DecodeString(17035, 786131, 31);
		}

		public static string LoadString17036()
		{
			return StringTable.Cache[17036] ?? StringTable.DecodeString(17036, 786162, 20);
		}

		public static string LoadString17037()
		{
			// 786182 + 39 = 786221, used by LoadString17038.
			return StringTable.Cache[17037] ?? StringTable.DecodeString(17037, 786182, 39);
		}

		public static string LoadString17038()
		{
			return StringTable.Cache[17038] ?? StringTable.DecodeString(17038, 786221, 15);
		}

		public static string LoadString17039()
		{
			return StringTable.Cache[17039] ?? StringTable.DecodeString(17039, 786236, 17);
		}

		public static string LoadString17040()
		{
			return StringTable.Cache[17040] ?? StringTable.DecodeString(17040, 786253, 18);
		}

		public static string LoadString17041()
		{
			return StringTable.Cache[17041] ?? StringTable.DecodeString(17041, 786271, 16);
		}

		public static string LoadString17042()
		{
			return StringTable.Cache[17042] ?? StringTable.DecodeString(17042, 786287, 10);
		}

		public static string LoadString17043()
		{
			// The third argument 5 gives 786297 + 5 = 786302 for LoadString17044.
			return StringTable.Cache[17043] ?? StringTable.DecodeString(17043, 786297, 5);
		}

		public static string LoadString17044()
		{
			return StringTable.Cache[17044] ?? StringTable.DecodeString(17044, 786302, 17);
		}

		public static string LoadString17045()
		{
			return StringTable.Cache[17045] ?? StringTable.DecodeString(17045, 786319, 39);
		}

		public static string LoadString17046()
		{
			return StringTable.Cache[17046] ?? StringTable.DecodeString(17046, 786358, 26);
		}

		public static string LoadString17047()
		{
			return StringTable.Cache[17047] ?? StringTable.DecodeString(17047, 786384, 46);
		}

		public static string LoadString17048()
		{
			return StringTable.Cache[17048] ?? StringTable.DecodeString(17048, 786430, 18);
		}

		public static string LoadString17049()
		{
			return StringTable.Cache[17049] ?? StringTable.DecodeString(17049, 786448, 42);
		}

		public static string LoadString17050()
		{
			// The third argument 4 gives 786490 + 4 = 786494, the next second argument.
			return StringTable.Cache[17050] ?? StringTable.DecodeString(17050, 786490, 4);
		}

		public static string LoadString17051()
		{
			return StringTable.Cache[17051] ?? StringTable.DecodeString(17051, 786494, 14);
		}

		public static string LoadString17052()
		{
			return StringTable.Cache[17052] ?? StringTable.DecodeString(17052, 786508, 11);
		}

		public static string LoadString17053()
		{
			return StringTable.Cache[17053] ?? StringTable.DecodeString(17053, 786519, 27);
		}

		public static string LoadString17054()
		{
			return StringTable.Cache[17054] ?? StringTable.DecodeString(17054, 786546, 14);
		}

		public static string LoadString17055()
		{
			return StringTable.Cache[17055] ?? StringTable.DecodeString(17055, 786560, 37);
		}

		public static string LoadString17056()
		{
			return StringTable.Cache[17056] ?? StringTable.DecodeString(17056, 786597, 12);
		}

		public static string LoadString17057()
		{
			// 786609 + 61 = 786670, continued by LoadString17058.
			return StringTable.Cache[17057] ?? StringTable.DecodeString(17057, 786609, 61);
		}

		public static string LoadString17058()
		{
			return StringTable.Cache[17058] ?? StringTable.DecodeString(17058, 786670, 19);
		}

		public static string LoadString17059()
		{
			return StringTable.Cache[17059] ?? StringTable.DecodeString(17059, 786689, 18);
		}

		public static string LoadString17060()
		{
			return StringTable.Cache[17060] ?? StringTable.DecodeString(17060, 786707, 35);
		}

		public static string LoadString17061()
		{
			return StringTable.Cache[17061] ?? StringTable.DecodeString(17061, 786742, 24);
		}

		public static string LoadString17062()
		{
			// 786766 + 38 = 786804, handed on to LoadString17063.
			return StringTable.Cache[17062] ?? StringTable.DecodeString(17062, 786766, 38);
		}

		public static string LoadString17063()
		{
			return StringTable.Cache[17063] ?? StringTable.DecodeString(17063, 786804, 9);
		}

		public static string LoadString17064()
		{
			return StringTable.Cache[17064] ?? StringTable.DecodeString(17064, 786813, 25);
		}

		public static string LoadString17065()
		{
			return StringTable.Cache[17065] ?? StringTable.DecodeString(17065, 786838, 26);
		}

		public static string LoadString17066()
		{
			return StringTable.Cache[17066] ?? StringTable.DecodeString(17066, 786864, 22);
		}

		public static string LoadString17067()
		{
			// LoadString17067 and LoadString17068 both pass 26: 786886 → 786912 → 786938.
			return StringTable.Cache[17067] ?? StringTable.DecodeString(17067, 786886, 26);
		}

		public static string LoadString17068()
		{
			return StringTable.Cache[17068] ?? StringTable.DecodeString(17068, 786912, 26);
		}

		public static string LoadString17069()
		{
			return StringTable.Cache[17069] ?? StringTable.DecodeString(17069, 786938, 28);
		}

		public static string LoadString17070()
		{
			return StringTable.Cache[17070] ?? StringTable.DecodeString(17070, 786966, 23);
		}

		public static string LoadString17071()
		{
			return StringTable.Cache[17071] ?? StringTable.DecodeString(17071, 786989, 21);
		}

		public static string LoadString17072()
		{
			return StringTable.Cache[17072] ?? StringTable.DecodeString(17072, 787010, 28);
		}

		public static string LoadString17073()
		{
			// 787038 + 46 = 787084, the start value for LoadString17074.
			return StringTable.Cache[17073] ?? StringTable.DecodeString(17073, 787038, 46);
		}

		public static string LoadString17074()
		{
			return StringTable.Cache[17074] ?? StringTable.DecodeString(17074, 787084, 19);
		}

		public static string LoadString17075()
		{
			return StringTable.Cache[17075] ?? StringTable.DecodeString(17075, 787103, 17);
		}

		public static string LoadString17076()
		{
			return StringTable.Cache[17076] ?? StringTable.DecodeString(17076, 787120, 29);
		}

		public static string LoadString17077()
		{
			return StringTable.Cache[17077] ?? StringTable.DecodeString(17077, 787149, 11);
		}

		public static string LoadString17078()
		{
			// Equal third arguments of 9 in LoadString17078 and LoadString17079 give 787160 →
			// 787169 → 787178.
			return StringTable.Cache[17078] ?? StringTable.DecodeString(17078, 787160, 9);
		}

		public static string LoadString17079()
		{
			return StringTable.Cache[17079] ?? StringTable.DecodeString(17079, 787169, 9);
		}

		public static string LoadString17080()
		{
			return StringTable.Cache[17080] ?? StringTable.DecodeString(17080, 787178, 13);
		}

		public static string LoadString17081()
		{
			return StringTable.Cache[17081] ?? StringTable.DecodeString(17081, 787191, 28);
		}

		public static string LoadString17082()
		{
			return StringTable.Cache[17082] ?? StringTable.DecodeString(17082, 787219, 41);
		}

		public static string LoadString17083()
		{
			// 787260 + 57 = 787317, continued by LoadString17084.
			return StringTable.Cache[17083] ?? StringTable.DecodeString(17083, 787260, 57);
		}

		public static string LoadString17084()
		{
			return StringTable.Cache[17084] ?? StringTable.DecodeString(17084, 787317, 41);
		}

		public static string LoadString17085()
		{
			return StringTable.Cache[17085] ?? StringTable.DecodeString(17085, 787358, 13);
		}

		public static string LoadString17086()
		{
			return StringTable.Cache[17086] ?? StringTable.DecodeString(17086, 787371, 15);
		}

		public static string LoadString17087()
		{
			// LoadString17087 and LoadString17088 both pass 8: 787386 → 787394 → 787402.
			return StringTable.Cache[17087] ?? StringTable.DecodeString(17087, 787386, 8);
		}

		public static string LoadString17088()
		{
			return StringTable.Cache[17088] ?? StringTable.DecodeString(17088, 787394, 8);
		}

		public static string LoadString17089()
		{
			return StringTable.Cache[17089] ?? StringTable.DecodeString(17089, 787402, 27);
		}

		public static string LoadString17090()
		{
			// 787429 + 55 = 787484, used by LoadString17091.
			return StringTable.Cache[17090] ?? StringTable.DecodeString(17090, 787429, 55);
		}

		public static string LoadString17091()
		{
			return StringTable.Cache[17091] ?? StringTable.DecodeString(17091, 787484, 20);
		}

		public static string LoadString17092()
		{
			return StringTable.Cache[17092] ?? StringTable.DecodeString(17092, 787504, 33);
		}

		public static string LoadString17093()
		{
			return StringTable.Cache[17093] ?? StringTable.DecodeString(17093, 787537, 39);
		}

		public static string LoadString17094()
		{
			return StringTable.Cache[17094] ?? StringTable.DecodeString(17094, 787576, 14);
		}

		public static string LoadString17095()
		{
			return StringTable.Cache[17095] ?? StringTable.DecodeString(17095, 787590, 37);
		}

		public static string LoadString17096()
		{
			return StringTable.Cache[17096] ?? StringTable.DecodeString(17096, 787627, 20);
		}

		public static string LoadString17097()
		{
			return StringTable.Cache[17097] ?? StringTable.DecodeString(17097, 787647, 16);
		}

		public static string LoadString17098()
		{
			// 787663 + 40 = 787703, the second argument of LoadString17099.
			return StringTable.Cache[17098] ?? StringTable.DecodeString(17098, 787663, 40);
		}

		public static string LoadString17099()
		{
			return StringTable.Cache[17099] ?? StringTable.DecodeString(17099, 787703, 25);
		}

		public static string LoadString17100()
		{
			// LoadString17100 gives 787728 + 21 = 787749, the start value for LoadString17101.
			return StringTable.Cache[17100] ?? StringTable.DecodeString(17100, 787728, 21);
		}

		public static string LoadString17101()
		{
			return StringTable.Cache[17101] ?? StringTable.DecodeString(17101, 787749, 9);
		}

		public static string LoadString17102()
		{
			return StringTable.Cache[17102] ?? StringTable.DecodeString(17102, 787758, 16);
		}

		public static string LoadString17103()
		{
			return StringTable.Cache[17103] ?? StringTable.DecodeString(17103, 787774, 14);
		}

		public static string LoadString17104()
		{
			return StringTable.Cache[17104] ?? StringTable.DecodeString(17104, 787788, 43);
		}

		public static string LoadString17105()
		{
			// 787831 + 46 = 787877, continued by LoadString17106.
			return StringTable.Cache[17105] ?? StringTable.DecodeString(17105, 787831, 46);
		}

		public static string LoadString17106()
		{
			return StringTable.Cache[17106] ?? StringTable.DecodeString(17106, 787877, 20);
		}

		public static string LoadString17107()
		{
			return StringTable.Cache[17107] ?? StringTable.DecodeString(17107, 787897, 25);
		}

		public static string LoadString17108()
		{
			return StringTable.Cache[17108] ?? StringTable.DecodeString(17108, 787922, 33);
		}

		public static string LoadString17109()
		{
			return StringTable.Cache[17109] ?? StringTable.DecodeString(17109, 787955, 29);
		}

		public static string LoadString17110()
		{
			return StringTable.Cache[17110] ?? StringTable.DecodeString(17110, 787984, 26);
		}

		public static string LoadString17111()
		{
			return StringTable.Cache[17111] ?? StringTable.DecodeString(17111, 788010, 11);
		}

		public static string LoadString17112()
		{
			return StringTable.Cache[17112] ?? StringTable.DecodeString(17112, 788021, 8);
		}

		public static string LoadString17113()
		{
			// The third argument 5 gives 788029 + 5 = 788034, handed on to LoadString17114.
			return StringTable.Cache[17113] ?? StringTable.DecodeString(17113, 788029, 5);
		}

		public static string LoadString17114()
		{
			return StringTable.Cache[17114] ?? StringTable.DecodeString(17114, 788034, 7);
		}

		public static string LoadString17115()
		{
			return StringTable.Cache[17115] ?? StringTable.DecodeString(17115, 788041, 16);
		}

		public static string LoadString17116()
		{
			return StringTable.Cache[17116] ?? StringTable.DecodeString(17116, 788057, 12);
		}

		public static string LoadString17117()
		{
			return StringTable.Cache[17117] ?? StringTable.DecodeString(17117, 788069, 6);
		}

		public static string LoadString17118()
		{
			return StringTable.Cache[17118] ?? StringTable.DecodeString(17118, 788075, 8);
		}

		public static string LoadString17119()
		{
			// 788083 + 105 = 788188. LoadString17120 then adds 108 and reaches 788296.
			return StringTable.Cache[17119] ?? StringTable.DecodeString(17119, 788083, 105);
		}

		public static string LoadString17120()
		{
			// 788188 + 108 = 788296, the second argument of LoadString17121.
			return StringTable.Cache[17120] ?? StringTable.DecodeString(17120, 788188, 108);
		}

		public static string LoadString17121()
		{
			return StringTable.Cache[17121] ?? StringTable.DecodeString(17121, 788296, 20);
		}

		public static string LoadString17122()
		{
			return StringTable.Cache[17122] ?? StringTable.DecodeString(17122, 788316, 34);
		}

		public static string LoadString17123()
		{
			return StringTable.Cache[17123] ?? StringTable.DecodeString(17123, 788350, 25);
		}

		public static string LoadString17124()
		{
			return StringTable.Cache[17124] ?? StringTable.DecodeString(17124, 788375, 9);
		}

		public static string LoadString17125()
		{
			return StringTable.Cache[17125] ?? StringTable.DecodeString(17125, 788384, 6);
		}

		public static string LoadString17126()
		{
			return StringTable.Cache[17126] ?? StringTable.DecodeString(17126, 788390, 27);
		}

		public static string LoadString17127()
		{
			// The third argument 3 gives 788417 + 3 = 788420, used by LoadString17128.
			return StringTable.Cache[17127] ?? StringTable.DecodeString(17127, 788417, 3);
		}

		public static string LoadString17128()
		{
			return StringTable.Cache[17128] ?? StringTable.DecodeString(17128, 788420, 5);
		}

		public static string LoadString17129()
		{
			return StringTable.Cache[17129] ?? StringTable.DecodeString(17129, 788425, 71);
		}

		public static string LoadString17130()
		{
			return StringTable.Cache[17130] ?? StringTable.DecodeString(17130, 788496, 8);
		}

		public static string LoadString17131()
		{
			// 788504 + 102 = 788606, continued by LoadString17132.
			return StringTable.Cache[17131] ?? StringTable.DecodeString(17131, 788504, 102);
		}

		public static string LoadString17132()
		{
			// LoadString17132 and LoadString17133 both pass 12: 788606 → 788618 → 788630.
			return StringTable.Cache[17132] ?? StringTable.DecodeString(17132, 788606, 12);
		}

		public static string LoadString17133()
		{
			return StringTable.Cache[17133] ?? StringTable.DecodeString(17133, 788618, 12);
		}

		public static string LoadString17134()
		{
			return StringTable.Cache[17134] ?? StringTable.DecodeString(17134, 788630, 14);
		}

		public static string LoadString17135()
		{
			return StringTable.Cache[17135] ?? StringTable.DecodeString(17135, 788644, 35);
		}

		public static string LoadString17136()
		{
			return StringTable.Cache[17136] ?? StringTable.DecodeString(17136, 788679, 12);
		}

		public static string LoadString17137()
		{
			return StringTable.Cache[17137] ?? StringTable.DecodeString(17137, 788691, 29);
		}

		public static string LoadString17138()
		{
			// The third argument 3 gives 788720 + 3 = 788723. LoadString17139 and LoadString17140
			// then both add 6.
			return StringTable.Cache[17138] ?? StringTable.DecodeString(17138, 788720, 3);
		}

		public static string LoadString17139()
		{
			return StringTable.Cache[17139] ?? StringTable.DecodeString(17139, 788723, 6);
		}

		public static string LoadString17140()
		{
			return StringTable.Cache[17140] ?? StringTable.DecodeString(17140, 788729, 6);
		}

		public static string LoadString17141()
		{
			return StringTable.Cache[17141] ?? StringTable.DecodeString(17141, 788735, 16);
		}

		public static string LoadString17142()
		{
			return StringTable.Cache[17142] ?? StringTable.DecodeString(17142, 788751, 23);
		}

		public static string LoadString17143()
		{
			return StringTable.Cache[17143] ?? StringTable.DecodeString(17143, 788774, 12);
		}

		public static string LoadString17144()
		{
			// 788786 + 70 = 788856, handed on to LoadString17145.
			return StringTable.Cache[17144] ?? StringTable.DecodeString(17144, 788786, 70);
		}

		public static string LoadString17145()
		{
			return StringTable.Cache[17145] ?? StringTable.DecodeString(17145, 788856, 45);
		}

		public static string LoadString17146()
		{
			return StringTable.Cache[17146] ?? StringTable.DecodeString(17146, 788901, 16);
		}

		public static string LoadString17147()
		{
			return StringTable.Cache[17147] ?? StringTable.DecodeString(17147, 788917, 41);
		}

		public static string LoadString17148()
		{
			return StringTable.Cache[17148] ?? StringTable.DecodeString(17148, 788958, 6);
		}

		public static string LoadString17149()
		{
			return StringTable.Cache[17149] ?? StringTable.DecodeString(17149, 788964, 11);
		}

		public static string LoadString17150()
		{
			return StringTable.Cache[17150] ?? StringTable.DecodeString(17150, 788975, 25);
		}

		public static string LoadString17151()
		{
			// 789000 + 42 = 789042, the start value for LoadString17152.
			return StringTable.Cache[17151] ?? StringTable.DecodeString(17151, 789000, 42);
		}

		public static string LoadString17152()
		{
			return StringTable.Cache[17152] ?? StringTable.DecodeString(17152, 789042, 24);
		}

		public static string LoadString17153()
		{
			return StringTable.Cache[17153] ?? StringTable.DecodeString(17153, 789066, 23);
		}

		public static string LoadString17154()
		{
			// 789089 + 48 = 789137, continued by LoadString17155.
			return StringTable.Cache[17154] ?? StringTable.DecodeString(17154, 789089, 48);
		}

		public static string LoadString17155()
		{
			return StringTable.Cache[17155] ?? StringTable.DecodeString(17155, 789137, 34);
		}

		public static string LoadString17156()
		{
			return StringTable.Cache[17156] ?? StringTable.DecodeString(17156, 789171, 24);
		}

		public static string LoadString17157()
		{
			return StringTable.Cache[17157] ?? StringTable.DecodeString(17157, 789195, 33);
		}

		public static string LoadString17158()
		{
			return StringTable.Cache[17158] ?? StringTable.DecodeString(17158, 789228, 6);
		}

		public static string LoadString17159()
		{
			return StringTable.Cache[17159] ?? StringTable.DecodeString(17159, 789234, 14);
		}

		public static string LoadString17160()
		{
			// LoadString17160 and LoadString17161 both pass 3: 789248 → 789251 → 789254.
			return StringTable.Cache[17160] ?? StringTable.DecodeString(17160, 789248, 3);
		}

		public static string LoadString17161()
		{
			return StringTable.Cache[17161] ?? StringTable.DecodeString(17161, 789251, 3);
		}

		public static string LoadString17162()
		{
			return StringTable.Cache[17162] ?? StringTable.DecodeString(17162, 789254, 14);
		}

		public static string LoadString17163()
		{
			return StringTable.Cache[17163] ?? StringTable.DecodeString(17163, 789268, 8);
		}

		public static string LoadString17164()
		{
			return StringTable.Cache[17164] ?? StringTable.DecodeString(17164, 789276, 21);
		}

		public static string LoadString17165()
		{
			return StringTable.Cache[17165] ?? StringTable.DecodeString(17165, 789297, 14);
		}

		public static string LoadString17166()
		{
			return StringTable.Cache[17166] ?? StringTable.DecodeString(17166, 789311, 26);
		}

		public static string LoadString17167()
		{
			return StringTable.Cache[17167] ?? StringTable.DecodeString(17167, 789337, 8);
		}

		public static string LoadString17168()
		{
			return StringTable.Cache[17168] ?? StringTable.DecodeString(17168, 789345, 25);
		}

		public static string LoadString17169()
		{
			return StringTable.Cache[17169] ?? StringTable.DecodeString(17169, 789370, 29);
		}

		public static string LoadString17170()
		{
			// 789399 + 43 = 789442, used by LoadString17171.
			return StringTable.Cache[17170] ?? StringTable.DecodeString(17170, 789399, 43);
		}

		public static string LoadString17171()
		{
			return StringTable.Cache[17171] ?? StringTable.DecodeString(17171, 789442, 19);
		}

		public static string LoadString17172()
		{
			return StringTable.Cache[17172] ?? StringTable.DecodeString(17172, 789461, 38);
		}

		public static string LoadString17173()
		{
			return StringTable.Cache[17173] ?? StringTable.DecodeString(17173, 789499, 26);
		}

		public static string LoadString17174()
		{
			return StringTable.Cache[17174] ?? StringTable.DecodeString(17174, 789525, 21);
		}

		public static string LoadString17175()
		{
			return StringTable.Cache[17175] ?? StringTable.DecodeString(17175, 789546, 26);
		}

		public static string LoadString17176()
		{
			return StringTable.Cache[17176] ?? StringTable.DecodeString(17176, 789572, 35);
		}

		public static string LoadString17177()
		{
			// 789607 + 72 = 789679. LoadString17178 then adds 67 and reaches 789746.
			return StringTable.Cache[17177] ?? StringTable.DecodeString(17177, 789607, 72);
		}

		public static string LoadString17178()
		{
			return StringTable.Cache[17178] ?? StringTable.DecodeString(17178, 789679, 67);
		}

		public static string LoadString17179()
		{
			return StringTable.Cache[17179] ?? StringTable.DecodeString(17179, 789746, 43);
		}

		public static string LoadString17180()
		{
			// 789789 + 74 = 789863, the second argument of LoadString17181.
			return StringTable.Cache[17180] ?? StringTable.DecodeString(17180, 789789, 74);
		}

		public static string LoadString17181()
		{
			return StringTable.Cache[17181] ?? StringTable.DecodeString(17181, 789863, 9);
		}

		public static string LoadString17182()
		{
			return StringTable.Cache[17182] ?? StringTable.DecodeString(17182, 789872, 10);
		}

		public static string LoadString17183()
		{
			return StringTable.Cache[17183] ?? StringTable.DecodeString(17183, 789882, 25);
		}

		public static string LoadString17184()
		{
			// The third argument 4 gives 789907 + 4 = 789911. A few lines later LoadString17186
			// also passes 4: 789934 → 789938.
			return StringTable.Cache[17184] ?? StringTable.DecodeString(17184, 789907, 4);
		}

		public static string LoadString17185()
		{
			return StringTable.Cache[17185] ?? StringTable.DecodeString(17185, 789911, 23);
		}

		public static string LoadString17186()
		{
			return StringTable.Cache[17186] ?? StringTable.DecodeString(17186, 789934, 4);
		}

		public static string LoadString17187()
		{
			return StringTable.Cache[17187] ?? StringTable.DecodeString(17187, 789938, 19);
		}

		public static string LoadString17188()
		{
			return StringTable.Cache[17188] ?? StringTable.DecodeString(17188, 789957, 15);
		}

		public static string LoadString17189()
		{
			return StringTable.Cache[17189] ?? StringTable.DecodeString(17189, 789972, 18);
		}

		public static string LoadString17190()
		{
			// The third argument 3 gives 789990 + 3 = 789993, continued by LoadString17191.
			return StringTable.Cache[17190] ?? StringTable.DecodeString(17190, 789990, 3);
		}

		public static string LoadString17191()
		{
			return StringTable.Cache[17191] ?? StringTable.DecodeString(17191, 789993, 21);
		}

		public static string LoadString17192()
		{
			return StringTable.Cache[17192] ?? StringTable.DecodeString(17192, 790014, 17);
		}

		public static string LoadString17193()
		{
			// Three large third arguments follow in a row: 137, 165 and 152. They take the chain
			// from 790031 to 790168, then 790333, then 790485.
			return StringTable.Cache[17193] ?? StringTable.DecodeString(17193, 790031, 137);
		}

		public static string LoadString17194()
		{
			return StringTable.Cache[17194] ?? StringTable.DecodeString(17194, 790168, 165);
		}

		public static string LoadString17195()
		{
			// 790333 + 152 = 790485, which LoadString17196 takes up with a third argument of 10.
			return StringTable.Cache[17195] ?? StringTable.DecodeString(17195, 790333, 152);
		}

		public static string LoadString17196()
		{
			return StringTable.Cache[17196] ?? StringTable.DecodeString(17196, 790485, 10);
		}

		public static string LoadString17197()
		{
			return StringTable.Cache[17197] ?? StringTable.DecodeString(17197, 790495, 26);
		}

		public static string LoadString17198()
		{
			return StringTable.Cache[17198] ?? StringTable.DecodeString(17198, 790521, 23);
		}

		public static string LoadString17199()
		{
			return StringTable.Cache[17199] ?? StringTable.DecodeString(17199, 790544, 7);
		}

		public static string LoadString17200()
		{
			return StringTable.Cache[17200] ?? StringTable.DecodeString(17200, 790551, 11);
		}

		public static string LoadString17201()
		{
			return StringTable.Cache[17201] ?? StringTable.DecodeString(17201, 790562, 23);
		}

		public static string LoadString17202()
		{
			return StringTable.Cache[17202] ?? StringTable.DecodeString(17202, 790585, 25);
		}

		public static string LoadString17203()
		{
			// LoadString17203 and LoadString17204 both pass 3: 790610 → 790613 → 790616.
			return StringTable.Cache[17203] ?? StringTable.DecodeString(17203, 790610, 3);
		}

		public static string LoadString17204()
		{
			return StringTable.Cache[17204] ?? StringTable.DecodeString(17204, 790613, 3);
		}

		public static string LoadString17205()
		{
			return StringTable.Cache[17205] ?? StringTable.DecodeString(17205, 790616, 8);
		}

		public static string LoadString17206()
		{
			return StringTable.Cache[17206] ?? StringTable.DecodeString(17206, 790624, 22);
		}

		public static string LoadString17207()
		{
			return StringTable.Cache[17207] ?? StringTable.DecodeString(17207, 790646, 30);
		}

		public static string LoadString17208()
		{
			return StringTable.Cache[17208] ?? StringTable.DecodeString(17208, 790676, 34);
		}

		public static string LoadString17209()
		{
			return StringTable.Cache[17209] ?? StringTable.DecodeString(17209, 790710, 17);
		}

		public static string LoadString17210()
		{
			// The third argument 4 gives 790727 + 4 = 790731, used by LoadString17211.
			return StringTable.Cache[17210] ?? StringTable.DecodeString(17210, 790727, 4);
		}

		public static string LoadString17211()
		{
			return StringTable.Cache[17211] ?? StringTable.DecodeString(17211, 790731, 40);
		}

		public static string LoadString17212()
		{
			return StringTable.Cache[17212] ?? StringTable.DecodeString(17212, 790771, 42);
		}

		public static string LoadString17213()
		{
			return StringTable.Cache[17213] ?? StringTable.DecodeString(17213, 790813, 13);
		}

		public static string LoadString17214()
		{
			return StringTable.Cache[17214] ?? StringTable.DecodeString(17214, 790826, 40);
		}

		public static string LoadString17215()
		{
			// The third argument 3 gives 790866 + 3 = 790869, handed on to LoadString17216.
			return StringTable.Cache[17215] ?? StringTable.DecodeString(17215, 790866, 3);
		}

		public static string LoadString17216()
		{
			return StringTable.Cache[17216] ?? StringTable.DecodeString(17216, 790869, 14);
		}

		public static string LoadString17217()
		{
			return StringTable.Cache[17217] ?? StringTable.DecodeString(17217, 790883, 29);
		}

		public static string LoadString17218()
		{
			return StringTable.Cache[17218] ?? StringTable.DecodeString(17218, 790912, 25);
		}

		public static string LoadString17219()
		{
			return StringTable.Cache[17219] ?? StringTable.DecodeString(17219, 790937, 21);
		}

		public static string LoadString17220()
		{
			return StringTable.Cache[17220] ?? StringTable.DecodeString(17220, 790958, 19);
		}

		public static string LoadString17221()
		{
			// LoadString17221 and LoadString17222 both pass 8: 790977 → 790985 → 790993.
			return StringTable.Cache[17221] ?? StringTable.DecodeString(17221, 790977, 8);
		}

		public static string LoadString17222()
		{
			return StringTable.Cache[17222] ?? StringTable.DecodeString(17222, 790985, 8);
		}

		public static string LoadString17223()
		{
			return StringTable.Cache[17223] ?? StringTable.DecodeString(17223, 790993, 5);
		}

		public static string LoadString17224()
		{
			return StringTable.Cache[17224] ?? StringTable.DecodeString(17224, 790998, 23);
		}

		public static string LoadString17225()
		{
			return StringTable.Cache[17225] ?? StringTable.DecodeString(17225, 791021, 4);
		}

		public static string LoadString17226()
		{
			// 2 is the smallest third argument in the file. 791025 + 2 = 791027 still links to
			// LoadString17227.
			return StringTable.Cache[17226] ?? StringTable.DecodeString(17226, 791025, 2);
		}

		public static string LoadString17227()
		{
			return StringTable.Cache[17227] ?? StringTable.DecodeString(17227, 791027, 8);
		}

		public static string LoadString17228()
		{
			return StringTable.Cache[17228] ?? StringTable.DecodeString(17228, 791035, 13);
		}

		public static string LoadString17229()
		{
			// 791048 + 47 = 791095, continued by LoadString17230.
			return StringTable.Cache[17229] ?? StringTable.DecodeString(17229, 791048, 47);
		}

		public static string LoadString17230()
		{
			return StringTable.Cache[17230] ?? StringTable.DecodeString(17230, 791095, 9);
		}

		public static string LoadString17231()
		{
			// 791104 + 69 = 791173, the second argument of LoadString17232.
			return StringTable.Cache[17231] ?? StringTable.DecodeString(17231, 791104, 69);
		}

		public static string LoadString17232()
		{
			return StringTable.Cache[17232] ?? StringTable.DecodeString(17232, 791173, 4);
		}

		public static string LoadString17233()
		{
			return StringTable.Cache[17233] ?? StringTable.DecodeString(17233, 791177, 7);
		}

		public static string LoadString17234()
		{
			// LoadString17234 and LoadString17235 both pass 2: 791184 → 791186 → 791188.
			return StringTable.Cache[17234] ?? StringTable.DecodeString(17234, 791184, 2);
		}

		public static string LoadString17235()
		{
			return StringTable.Cache[17235] ?? StringTable.DecodeString(17235, 791186, 2);
		}

		public static string LoadString17236()
		{
			return StringTable.Cache[17236] ?? StringTable.DecodeString(17236, 791188, 8);
		}

		public static string LoadString17237()
		{
			return StringTable.Cache[17237] ?? StringTable.DecodeString(17237, 791196, 6);
		}

		public static string LoadString17238()
		{
			// LoadString17238 and LoadString17239 both pass 4: 791202 → 791206 → 791210.
			return StringTable.Cache[17238] ?? StringTable.DecodeString(17238, 791202, 4);
		}

		public static string LoadString17239()
		{
			return StringTable.Cache[17239] ?? StringTable.DecodeString(17239, 791206, 4);
		}

		public static string LoadString17240()
		{
			// 791210 + 58 = 791268, used by LoadString17241.
			return StringTable.Cache[17240] ?? StringTable.DecodeString(17240, 791210, 58);
		}

		public static string LoadString17241()
		{
			return StringTable.Cache[17241] ?? StringTable.DecodeString(17241, 791268, 40);
		}

		public static string LoadString17242()
		{
			// LoadString17242 and LoadString17243 both pass 3: 791308 → 791311 → 791314.
			return StringTable.Cache[17242] ?? StringTable.DecodeString(17242, 791308, 3);
		}

		public static string LoadString17243()
		{
			return StringTable.Cache[17243] ?? StringTable.DecodeString(17243, 791311, 3);
		}

		public static string LoadString17244()
		{
			return StringTable.Cache[17244] ?? StringTable.DecodeString(17244, 791314, 49);
		}

		public static string LoadString17245()
		{
			return StringTable.Cache[17245] ?? StringTable.DecodeString(17245, 791363, 37);
		}

		public static string LoadString17246()
		{
			// 791400 + 66 = 791466, continued by LoadString17247.
			return StringTable.Cache[17246] ?? StringTable.DecodeString(17246, 791400, 66);
		}

		public static string LoadString17247()
		{
			return StringTable.Cache[17247] ?? StringTable.DecodeString(17247, 791466, 38);
		}

		public static string LoadString17248()
		{
			return StringTable.Cache[17248] ?? StringTable.DecodeString(17248, 791504, 27);
		}

		public static string LoadString17249()
		{
			// 791531 + 11 = 791542. LoadString17250 then adds 10 and reaches 791552.
			return StringTable.Cache[17249] ?? StringTable.DecodeString(17249, 791531, 11);
		}

		public static string LoadString17250()
		{
			return StringTable.Cache[17250] ?? StringTable.DecodeString(17250, 791542, 10);
		}

		/// <summary>
		/// LoadString17251 closes the chain: 791552 + 27 = 791579. Across all 328 accessors, the
		/// third arguments sum to 791579 − 782594 = 8985.
		/// </summary>
		public static string LoadString17251()
		{
			// This return uses the same null-only check as every accessor above. All three uses of
			// 17251 must match, or it reads one slot and decodes for another.
			return StringTable.Cache[17251] ?? StringTable.DecodeString(17251, 791552, 27);
		}
	}
}
