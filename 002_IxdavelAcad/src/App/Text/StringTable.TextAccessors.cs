/*
 * Gives each text slot from 708 to 1058 its own static accessor. Each one returns the string held
 * in Cache at that slot, or calls DecodeString when the slot is null. Every call passes the same
 * three arguments: the slot index (matching the number in the method name), a start offset and a
 * length. The offsets are laid end to end: each equals the previous accessor's offset plus that
 * accessor's length. So the 351 segments run from offset 28081 up to, but not including, 41411,
 * with no gap and no overlap.
 */
namespace App.Text
{
    internal partial class StringTable
    {
        /// <summary>
        /// First slot of this range. Its offset 28081 is where the covered region begins, and
        /// length 16 carries it to 28097, exactly where Text709 starts. Cache is read before
        /// anything else, and ?? stops there when the slot is non-null, so a filled slot never
        /// reaches DecodeString through this method.
        /// </summary>
        public static string Text708()
        {
            // The arguments are always in the order slot index, start offset, length. If one
            // accessor's length changes without every later offset moving by the same amount, its
            // segment would overlap the next one or leave a gap before it.
            return Cache[708] ?? DecodeString(708, 28081, 16);
        }

        /// <summary>
        /// Length 3 from 28097 ends at 28100, which is Text710's offset. This is the chaining rule
        /// in its smallest form: start plus length gives the next start.
        /// </summary>
        public static string Text709()
        {
            return Cache[709] ?? DecodeString(709, 28097, 3);
        }

        /// <summary>
        /// Only two units long: 28100 plus 2 lands on 28102, the start Text711 passes.
        /// </summary>
        public static string Text710()
        {
            return Cache[710] ?? DecodeString(710, 28100, 2);
        }

        public static string Text711()
        {
            return Cache[711] ?? DecodeString(711, 28102, 10);
        }

        /// <summary>
        /// 28112 plus 47 gives 28159, the offset Text713 uses. Lengths vary freely from slot to
        /// slot, and only the running sum fixes where each segment begins.
        /// </summary>
        public static string Text712()
        {
            return Cache[712] ?? DecodeString(712, 28112, 47);
        }

        public static string Text713()
        {
            return Cache[713] ?? DecodeString(713, 28159, 14);
        }

        public static string Text714()
        {
            return Cache[714] ?? DecodeString(714, 28173, 40);
        }

        public static string Text715()
        {
            return Cache[715] ?? DecodeString(715, 28213, 10);
        }

        public static string Text716()
        {
            return Cache[716] ?? DecodeString(716, 28223, 40);
        }

        public static string Text717()
        {
            return Cache[717] ?? DecodeString(717, 28263, 43);
        }

        public static string Text718()
        {
            return Cache[718] ?? DecodeString(718, 28306, 56);
        }

        public static string Text719()
        {
            return Cache[719] ?? DecodeString(719, 28362, 4);
        }

        public static string Text720()
        {
            return Cache[720] ?? DecodeString(720, 28366, 17);
        }

        public static string Text721()
        {
            return Cache[721] ?? DecodeString(721, 28383, 12);
        }

        /// <summary>
        /// First segment here longer than 100: it starts at 28395, and adding 120 reaches 28515,
        /// where Text723 begins.
        /// </summary>
        public static string Text722()
        {
            // Whatever DecodeString returns is passed straight back, including null. Nothing in
            // this method substitutes a default or checks the result against the requested length
            // of 120.
            return Cache[722] ?? DecodeString(722, 28395, 120);
        }

        public static string Text723()
        {
            return Cache[723] ?? DecodeString(723, 28515, 18);
        }

        public static string Text724()
        {
            return Cache[724] ?? DecodeString(724, 28533, 17);
        }

        public static string Text725()
        {
            return Cache[725] ?? DecodeString(725, 28550, 8);
        }

        public static string Text726()
        {
            return Cache[726] ?? DecodeString(726, 28558, 14);
        }

        public static string Text727()
        {
            return Cache[727] ?? DecodeString(727, 28572, 38);
        }

        public static string Text728()
        {
            return Cache[728] ?? DecodeString(728, 28610, 49);
        }

        public static string Text729()
        {
            return Cache[729] ?? DecodeString(729, 28659, 5);
        }

        public static string Text730()
        {
            return Cache[730] ?? DecodeString(730, 28664, 17);
        }

        public static string Text731()
        {
            return Cache[731] ?? DecodeString(731, 28681, 2);
        }

        public static string Text732()
        {
            return Cache[732] ?? DecodeString(732, 28683, 29);
        }

        public static string Text733()
        {
            return Cache[733] ?? DecodeString(733, 28712, 73);
        }

        /// <summary>
        /// Runs from 28785 for 88 units to 28873, the offset handed over by Text735.
        /// </summary>
        public static string Text734()
        {
            return Cache[734] ?? DecodeString(734, 28785, 88);
        }

        public static string Text735()
        {
            return Cache[735] ?? DecodeString(735, 28873, 24);
        }

        public static string Text736()
        {
            return Cache[736] ?? DecodeString(736, 28897, 20);
        }

        public static string Text737()
        {
            return Cache[737] ?? DecodeString(737, 28917, 41);
        }

        public static string Text738()
        {
            return Cache[738] ?? DecodeString(738, 28958, 45);
        }

        public static string Text739()
        {
            return Cache[739] ?? DecodeString(739, 29003, 84);
        }

        public static string Text740()
        {
            return Cache[740] ?? DecodeString(740, 29087, 22);
        }

        public static string Text741()
        {
            return Cache[741] ?? DecodeString(741, 29109, 42);
        }

        public static string Text742()
        {
            return Cache[742] ?? DecodeString(742, 29151, 49);
        }

        public static string Text743()
        {
            return Cache[743] ?? DecodeString(743, 29200, 10);
        }

        /// <summary>
        /// One of four accessors in this range with length 1, covering only offset 29210. The next
        /// segment, Text745, therefore starts at 29211. A one-unit segment follows the same lookup
        /// as any other.
        /// </summary>
        public static string Text744()
        {
            return Cache[744] ?? DecodeString(744, 29210, 1);
        }

        /// <summary>
        /// Begins right after the one-unit Text744 and spans 107 units, from 29211 up to 29318.
        /// </summary>
        public static string Text745()
        {
            return Cache[745] ?? DecodeString(745, 29211, 107);
        }

        public static string Text746()
        {
            return Cache[746] ?? DecodeString(746, 29318, 14);
        }

        public static string Text747()
        {
            return Cache[747] ?? DecodeString(747, 29332, 42);
        }

        public static string Text748()
        {
            return Cache[748] ?? DecodeString(748, 29374, 17);
        }

        public static string Text749()
        {
            return Cache[749] ?? DecodeString(749, 29391, 29);
        }

        public static string Text750()
        {
            return Cache[750] ?? DecodeString(750, 29420, 8);
        }

        public static string Text751()
        {
            // Slot 751 covers 29428 through 29494. Its end of 29495 is the start offset Text752
            // passes.
            return Cache[751] ?? DecodeString(751, 29428, 67);
        }

        public static string Text752()
        {
            return Cache[752] ?? DecodeString(752, 29495, 3);
        }

        public static string Text753()
        {
            return Cache[753] ?? DecodeString(753, 29498, 30);
        }

        public static string Text754()
        {
            return Cache[754] ?? DecodeString(754, 29528, 32);
        }

        public static string Text755()
        {
            return Cache[755] ?? DecodeString(755, 29560, 34);
        }

        public static string Text756()
        {
            return Cache[756] ?? DecodeString(756, 29594, 5);
        }

        public static string Text757()
        {
            return Cache[757] ?? DecodeString(757, 29599, 35);
        }

        public static string Text758()
        {
            return Cache[758] ?? DecodeString(758, 29634, 43);
        }

        public static string Text759()
        {
            return Cache[759] ?? DecodeString(759, 29677, 4);
        }

        public static string Text760()
        {
            return Cache[760] ?? DecodeString(760, 29681, 10);
        }

        /// <summary>
        /// 29691 plus 83 gives 29774, which Text762 uses as its start.
        /// </summary>
        public static string Text761()
        {
            return Cache[761] ?? DecodeString(761, 29691, 83);
        }

        public static string Text762()
        {
            return Cache[762] ?? DecodeString(762, 29774, 29);
        }

        public static string Text763()
        {
            return Cache[763] ?? DecodeString(763, 29803, 34);
        }

        public static string Text764()
        {
            return Cache[764] ?? DecodeString(764, 29837, 43);
        }

        public static string Text765()
        {
            return Cache[765] ?? DecodeString(765, 29880, 43);
        }

        public static string Text766()
        {
            return Cache[766] ?? DecodeString(766, 29923, 10);
        }

        public static string Text767()
        {
            return Cache[767] ?? DecodeString(767, 29933, 4);
        }

        public static string Text768()
        {
            return Cache[768] ?? DecodeString(768, 29937, 6);
        }

        public static string Text769()
        {
            return Cache[769] ?? DecodeString(769, 29943, 8);
        }

        /// <summary>
        /// Three units from 29951 end at 29954. Short segments like this sit in a long run of small
        /// lengths from Text766 to Text775.
        /// </summary>
        public static string Text770()
        {
            return Cache[770] ?? DecodeString(770, 29951, 3);
        }

        public static string Text771()
        {
            return Cache[771] ?? DecodeString(771, 29954, 4);
        }

        public static string Text772()
        {
            return Cache[772] ?? DecodeString(772, 29958, 7);
        }

        public static string Text773()
        {
            return Cache[773] ?? DecodeString(773, 29965, 8);
        }

        public static string Text774()
        {
            return Cache[774] ?? DecodeString(774, 29973, 7);
        }

        /// <summary>
        /// Second one-unit segment, at offset 29980 alone. Text776 continues at 29981.
        /// </summary>
        public static string Text775()
        {
            return Cache[775] ?? DecodeString(775, 29980, 1);
        }

        /// <summary>
        /// Spans 36 units starting right after the single unit of Text775: 29981 plus 36 is 30017,
        /// Text777's offset.
        /// </summary>
        public static string Text776()
        {
            return Cache[776] ?? DecodeString(776, 29981, 36);
        }

        public static string Text777()
        {
            return Cache[777] ?? DecodeString(777, 30017, 12);
        }

        public static string Text778()
        {
            return Cache[778] ?? DecodeString(778, 30029, 10);
        }

        public static string Text779()
        {
            return Cache[779] ?? DecodeString(779, 30039, 14);
        }

        public static string Text780()
        {
            return Cache[780] ?? DecodeString(780, 30053, 5);
        }

        public static string Text781()
        {
            return Cache[781] ?? DecodeString(781, 30058, 8);
        }

        public static string Text782()
        {
            return Cache[782] ?? DecodeString(782, 30066, 14);
        }

        public static string Text783()
        {
            return Cache[783] ?? DecodeString(783, 30080, 20);
        }

        public static string Text784()
        {
            return Cache[784] ?? DecodeString(784, 30100, 34);
        }

        public static string Text785()
        {
            return Cache[785] ?? DecodeString(785, 30134, 8);
        }

        public static string Text786()
        {
            return Cache[786] ?? DecodeString(786, 30142, 4);
        }

        public static string Text787()
        {
            return Cache[787] ?? DecodeString(787, 30146, 6);
        }

        public static string Text788()
        {
            return Cache[788] ?? DecodeString(788, 30152, 6);
        }

        public static string Text789()
        {
            return Cache[789] ?? DecodeString(789, 30158, 4);
        }

        public static string Text790()
        {
            return Cache[790] ?? DecodeString(790, 30162, 5);
        }

        public static string Text791()
        {
            return Cache[791] ?? DecodeString(791, 30167, 17);
        }

        public static string Text792()
        {
            return Cache[792] ?? DecodeString(792, 30184, 33);
        }

        public static string Text793()
        {
            return Cache[793] ?? DecodeString(793, 30217, 20);
        }

        public static string Text794()
        {
            return Cache[794] ?? DecodeString(794, 30237, 14);
        }

        public static string Text795()
        {
            return Cache[795] ?? DecodeString(795, 30251, 2);
        }

        public static string Text796()
        {
            return Cache[796] ?? DecodeString(796, 30253, 20);
        }

        public static string Text797()
        {
            return Cache[797] ?? DecodeString(797, 30273, 27);
        }

        public static string Text798()
        {
            return Cache[798] ?? DecodeString(798, 30300, 42);
        }

        public static string Text799()
        {
            return Cache[799] ?? DecodeString(799, 30342, 48);
        }

        /// <summary>
        /// Crossing into slot 800 changes nothing in the pattern. Offset 30390 plus 19 gives 30409,
        /// Text801's start.
        /// </summary>
        public static string Text800()
        {
            return Cache[800] ?? DecodeString(800, 30390, 19);
        }

        public static string Text801()
        {
            return Cache[801] ?? DecodeString(801, 30409, 14);
        }

        public static string Text802()
        {
            return Cache[802] ?? DecodeString(802, 30423, 18);
        }

        public static string Text803()
        {
            return Cache[803] ?? DecodeString(803, 30441, 12);
        }

        public static string Text804()
        {
            return Cache[804] ?? DecodeString(804, 30453, 26);
        }

        public static string Text805()
        {
            return Cache[805] ?? DecodeString(805, 30479, 6);
        }

        public static string Text806()
        {
            return Cache[806] ?? DecodeString(806, 30485, 12);
        }

        public static string Text807()
        {
            return Cache[807] ?? DecodeString(807, 30497, 8);
        }

        public static string Text808()
        {
            return Cache[808] ?? DecodeString(808, 30505, 12);
        }

        public static string Text809()
        {
            return Cache[809] ?? DecodeString(809, 30517, 50);
        }

        public static string Text810()
        {
            return Cache[810] ?? DecodeString(810, 30567, 14);
        }

        public static string Text811()
        {
            return Cache[811] ?? DecodeString(811, 30581, 31);
        }

        public static string Text812()
        {
            return Cache[812] ?? DecodeString(812, 30612, 18);
        }

        public static string Text813()
        {
            return Cache[813] ?? DecodeString(813, 30630, 12);
        }

        public static string Text814()
        {
            return Cache[814] ?? DecodeString(814, 30642, 4);
        }

        public static string Text815()
        {
            return Cache[815] ?? DecodeString(815, 30646, 4);
        }

        public static string Text816()
        {
            return Cache[816] ?? DecodeString(816, 30650, 18);
        }

        public static string Text817()
        {
            return Cache[817] ?? DecodeString(817, 30668, 15);
        }

        public static string Text818()
        {
            return Cache[818] ?? DecodeString(818, 30683, 13);
        }

        public static string Text819()
        {
            return Cache[819] ?? DecodeString(819, 30696, 16);
        }

        public static string Text820()
        {
            return Cache[820] ?? DecodeString(820, 30712, 17);
        }

        public static string Text821()
        {
            return Cache[821] ?? DecodeString(821, 30729, 12);
        }

        public static string Text822()
        {
            return Cache[822] ?? DecodeString(822, 30741, 2);
        }

        /// <summary>
        /// 70 units from 30743 end at 30813. The following run of short lengths (4, 6, 13, 26)
        /// starts there.
        /// </summary>
        public static string Text823()
        {
            return Cache[823] ?? DecodeString(823, 30743, 70);
        }

        public static string Text824()
        {
            return Cache[824] ?? DecodeString(824, 30813, 4);
        }

        public static string Text825()
        {
            return Cache[825] ?? DecodeString(825, 30817, 6);
        }

        public static string Text826()
        {
            return Cache[826] ?? DecodeString(826, 30823, 13);
        }

        public static string Text827()
        {
            return Cache[827] ?? DecodeString(827, 30836, 26);
        }

        /// <summary>
        /// Opens a run of three long segments. This one covers 139 units, from 30862 to 31001.
        /// </summary>
        public static string Text828()
        {
            return Cache[828] ?? DecodeString(828, 30862, 139);
        }

        /// <summary>
        /// 280 units starting at 31001, the end of Text828, stop at 31281.
        /// </summary>
        public static string Text829()
        {
            return Cache[829] ?? DecodeString(829, 31001, 280);
        }

        /// <summary>
        /// 305 units from 31281 end at 31586. Together with Text828 and Text829 this run covers 139
        /// + 280 + 305 = 724 units, from 30862 to 31586.
        /// </summary>
        public static string Text830()
        {
            return Cache[830] ?? DecodeString(830, 31281, 305);
        }

        public static string Text831()
        {
            return Cache[831] ?? DecodeString(831, 31586, 118);
        }

        public static string Text832()
        {
            return Cache[832] ?? DecodeString(832, 31704, 31);
        }

        public static string Text833()
        {
            return Cache[833] ?? DecodeString(833, 31735, 103);
        }

        public static string Text834()
        {
            return Cache[834] ?? DecodeString(834, 31838, 7);
        }

        public static string Text835()
        {
            return Cache[835] ?? DecodeString(835, 31845, 176);
        }

        /// <summary>
        /// 32021 plus 235 gives 32256, where the five-unit Text837 begins.
        /// </summary>
        public static string Text836()
        {
            return Cache[836] ?? DecodeString(836, 32021, 235);
        }

        public static string Text837()
        {
            return Cache[837] ?? DecodeString(837, 32256, 5);
        }

        public static string Text838()
        {
            return Cache[838] ?? DecodeString(838, 32261, 8);
        }

        public static string Text839()
        {
            return Cache[839] ?? DecodeString(839, 32269, 43);
        }

        public static string Text840()
        {
            return Cache[840] ?? DecodeString(840, 32312, 38);
        }

        public static string Text841()
        {
            return Cache[841] ?? DecodeString(841, 32350, 57);
        }

        public static string Text842()
        {
            return Cache[842] ?? DecodeString(842, 32407, 72);
        }

        public static string Text843()
        {
            return Cache[843] ?? DecodeString(843, 32479, 12);
        }

        public static string Text844()
        {
            return Cache[844] ?? DecodeString(844, 32491, 8);
        }

        public static string Text845()
        {
            return Cache[845] ?? DecodeString(845, 32499, 41);
        }

        public static string Text846()
        {
            return Cache[846] ?? DecodeString(846, 32540, 21);
        }

        public static string Text847()
        {
            return Cache[847] ?? DecodeString(847, 32561, 4);
        }

        public static string Text848()
        {
            return Cache[848] ?? DecodeString(848, 32565, 8);
        }

        public static string Text849()
        {
            return Cache[849] ?? DecodeString(849, 32573, 7);
        }

        public static string Text850()
        {
            return Cache[850] ?? DecodeString(850, 32580, 7);
        }

        public static string Text851()
        {
            return Cache[851] ?? DecodeString(851, 32587, 4);
        }

        public static string Text852()
        {
            return Cache[852] ?? DecodeString(852, 32591, 8);
        }

        public static string Text853()
        {
            return Cache[853] ?? DecodeString(853, 32599, 8);
        }

        public static string Text854()
        {
            return Cache[854] ?? DecodeString(854, 32607, 27);
        }

        public static string Text855()
        {
            return Cache[855] ?? DecodeString(855, 32634, 27);
        }

        public static string Text856()
        {
            return Cache[856] ?? DecodeString(856, 32661, 6);
        }

        public static string Text857()
        {
            return Cache[857] ?? DecodeString(857, 32667, 5);
        }

        public static string Text858()
        {
            return Cache[858] ?? DecodeString(858, 32672, 3);
        }

        public static string Text859()
        {
            return Cache[859] ?? DecodeString(859, 32675, 4);
        }

        public static string Text860()
        {
            return Cache[860] ?? DecodeString(860, 32679, 7);
        }

        public static string Text861()
        {
            return Cache[861] ?? DecodeString(861, 32686, 36);
        }

        public static string Text862()
        {
            return Cache[862] ?? DecodeString(862, 32722, 42);
        }

        /// <summary>
        /// 155 units from 32764 end at 32919, the offset Text864 starts from.
        /// </summary>
        public static string Text863()
        {
            return Cache[863] ?? DecodeString(863, 32764, 155);
        }

        public static string Text864()
        {
            return Cache[864] ?? DecodeString(864, 32919, 28);
        }

        /// <summary>
        /// Third one-unit segment: offset 32947 only, with Text866 picking up at 32948.
        /// </summary>
        public static string Text865()
        {
            return Cache[865] ?? DecodeString(865, 32947, 1);
        }

        public static string Text866()
        {
            return Cache[866] ?? DecodeString(866, 32948, 35);
        }

        public static string Text867()
        {
            return Cache[867] ?? DecodeString(867, 32983, 14);
        }

        /// <summary>
        /// 32997 plus 212 reaches 33209, which is exactly where Text869 starts.
        /// </summary>
        public static string Text868()
        {
            return Cache[868] ?? DecodeString(868, 32997, 212);
        }

        /// <summary>
        /// At 324 units, from 33209 to 33533, this is the second-longest segment in this range,
        /// after Text959.
        /// </summary>
        public static string Text869()
        {
            return Cache[869] ?? DecodeString(869, 33209, 324);
        }

        public static string Text870()
        {
            return Cache[870] ?? DecodeString(870, 33533, 23);
        }

        public static string Text871()
        {
            return Cache[871] ?? DecodeString(871, 33556, 9);
        }

        public static string Text872()
        {
            return Cache[872] ?? DecodeString(872, 33565, 18);
        }

        public static string Text873()
        {
            return Cache[873] ?? DecodeString(873, 33583, 4);
        }

        public static string Text874()
        {
            return Cache[874] ?? DecodeString(874, 33587, 7);
        }

        public static string Text875()
        {
            return Cache[875] ?? DecodeString(875, 33594, 2);
        }

        public static string Text876()
        {
            return Cache[876] ?? DecodeString(876, 33596, 25);
        }

        public static string Text877()
        {
            return Cache[877] ?? DecodeString(877, 33621, 9);
        }

        public static string Text878()
        {
            return Cache[878] ?? DecodeString(878, 33630, 19);
        }

        public static string Text879()
        {
            return Cache[879] ?? DecodeString(879, 33649, 8);
        }

        /// <summary>
        /// Same length as Text881, 143, but starting at 33657. It ends at 33800, where Text881
        /// begins.
        /// </summary>
        public static string Text880()
        {
            return Cache[880] ?? DecodeString(880, 33657, 143);
        }

        /// <summary>
        /// Equal length to Text880 does not mean shared data: this segment is its own 143 units,
        /// from 33800 to 33943, directly after Text880's.
        /// </summary>
        public static string Text881()
        {
            return Cache[881] ?? DecodeString(881, 33800, 143);
        }

        public static string Text882()
        {
            return Cache[882] ?? DecodeString(882, 33943, 62);
        }

        public static string Text883()
        {
            return Cache[883] ?? DecodeString(883, 34005, 127);
        }

        /// <summary>
        /// 198 units starting at 34132 end at 34330, the offset Text885 passes.
        /// </summary>
        public static string Text884()
        {
            return Cache[884] ?? DecodeString(884, 34132, 198);
        }

        public static string Text885()
        {
            return Cache[885] ?? DecodeString(885, 34330, 36);
        }

        public static string Text886()
        {
            return Cache[886] ?? DecodeString(886, 34366, 162);
        }

        public static string Text887()
        {
            return Cache[887] ?? DecodeString(887, 34528, 166);
        }

        public static string Text888()
        {
            return Cache[888] ?? DecodeString(888, 34694, 13);
        }

        public static string Text889()
        {
            return Cache[889] ?? DecodeString(889, 34707, 120);
        }

        public static string Text890()
        {
            return Cache[890] ?? DecodeString(890, 34827, 127);
        }

        public static string Text891()
        {
            return Cache[891] ?? DecodeString(891, 34954, 36);
        }

        public static string Text892()
        {
            return Cache[892] ?? DecodeString(892, 34990, 60);
        }

        public static string Text893()
        {
            return Cache[893] ?? DecodeString(893, 35050, 5);
        }

        public static string Text894()
        {
            return Cache[894] ?? DecodeString(894, 35055, 96);
        }

        public static string Text895()
        {
            return Cache[895] ?? DecodeString(895, 35151, 4);
        }

        public static string Text896()
        {
            return Cache[896] ?? DecodeString(896, 35155, 33);
        }

        public static string Text897()
        {
            return Cache[897] ?? DecodeString(897, 35188, 4);
        }

        public static string Text898()
        {
            return Cache[898] ?? DecodeString(898, 35192, 21);
        }

        public static string Text899()
        {
            return Cache[899] ?? DecodeString(899, 35213, 22);
        }

        public static string Text900()
        {
            return Cache[900] ?? DecodeString(900, 35235, 47);
        }

        public static string Text901()
        {
            return Cache[901] ?? DecodeString(901, 35282, 63);
        }

        /// <summary>
        /// 35345 plus 175 gives 35520, which Text903 uses.
        /// </summary>
        public static string Text902()
        {
            return Cache[902] ?? DecodeString(902, 35345, 175);
        }

        public static string Text903()
        {
            return Cache[903] ?? DecodeString(903, 35520, 61);
        }

        public static string Text904()
        {
            return Cache[904] ?? DecodeString(904, 35581, 159);
        }

        public static string Text905()
        {
            return Cache[905] ?? DecodeString(905, 35740, 49);
        }

        public static string Text906()
        {
            return Cache[906] ?? DecodeString(906, 35789, 121);
        }

        public static string Text907()
        {
            return Cache[907] ?? DecodeString(907, 35910, 12);
        }

        public static string Text908()
        {
            return Cache[908] ?? DecodeString(908, 35922, 2);
        }

        /// <summary>
        /// 148 units from 35924 end at 36072, right where Text910 starts. The two together span 361
        /// units.
        /// </summary>
        public static string Text909()
        {
            return Cache[909] ?? DecodeString(909, 35924, 148);
        }

        /// <summary>
        /// Continues at 36072 for 213 units, reaching 36285 for Text911.
        /// </summary>
        public static string Text910()
        {
            return Cache[910] ?? DecodeString(910, 36072, 213);
        }

        public static string Text911()
        {
            return Cache[911] ?? DecodeString(911, 36285, 30);
        }

        public static string Text912()
        {
            return Cache[912] ?? DecodeString(912, 36315, 206);
        }

        public static string Text913()
        {
            return Cache[913] ?? DecodeString(913, 36521, 18);
        }

        public static string Text914()
        {
            return Cache[914] ?? DecodeString(914, 36539, 27);
        }

        public static string Text915()
        {
            return Cache[915] ?? DecodeString(915, 36566, 162);
        }

        public static string Text916()
        {
            return Cache[916] ?? DecodeString(916, 36728, 11);
        }

        public static string Text917()
        {
            return Cache[917] ?? DecodeString(917, 36739, 15);
        }

        public static string Text918()
        {
            return Cache[918] ?? DecodeString(918, 36754, 15);
        }

        /// <summary>
        /// 36769 plus 217 gives 36986, the start of Text920.
        /// </summary>
        public static string Text919()
        {
            return Cache[919] ?? DecodeString(919, 36769, 217);
        }

        public static string Text920()
        {
            return Cache[920] ?? DecodeString(920, 36986, 32);
        }

        public static string Text921()
        {
            return Cache[921] ?? DecodeString(921, 37018, 8);
        }

        public static string Text922()
        {
            return Cache[922] ?? DecodeString(922, 37026, 87);
        }

        public static string Text923()
        {
            return Cache[923] ?? DecodeString(923, 37113, 8);
        }

        public static string Text924()
        {
            return Cache[924] ?? DecodeString(924, 37121, 85);
        }

        public static string Text925()
        {
            return Cache[925] ?? DecodeString(925, 37206, 13);
        }

        public static string Text926()
        {
            return Cache[926] ?? DecodeString(926, 37219, 16);
        }

        public static string Text927()
        {
            return Cache[927] ?? DecodeString(927, 37235, 8);
        }

        public static string Text928()
        {
            return Cache[928] ?? DecodeString(928, 37243, 6);
        }

        public static string Text929()
        {
            return Cache[929] ?? DecodeString(929, 37249, 5);
        }

        public static string Text930()
        {
            return Cache[930] ?? DecodeString(930, 37254, 6);
        }

        public static string Text931()
        {
            return Cache[931] ?? DecodeString(931, 37260, 5);
        }

        public static string Text932()
        {
            return Cache[932] ?? DecodeString(932, 37265, 12);
        }

        public static string Text933()
        {
            return Cache[933] ?? DecodeString(933, 37277, 6);
        }

        public static string Text934()
        {
            return Cache[934] ?? DecodeString(934, 37283, 45);
        }

        /// <summary>
        /// 37328 plus 205 ends at 37533. A cluster of lengths of 8 or less follows, from Text936 to
        /// Text946.
        /// </summary>
        public static string Text935()
        {
            return Cache[935] ?? DecodeString(935, 37328, 205);
        }

        public static string Text936()
        {
            return Cache[936] ?? DecodeString(936, 37533, 6);
        }

        public static string Text937()
        {
            return Cache[937] ?? DecodeString(937, 37539, 39);
        }

        public static string Text938()
        {
            return Cache[938] ?? DecodeString(938, 37578, 8);
        }

        public static string Text939()
        {
            return Cache[939] ?? DecodeString(939, 37586, 3);
        }

        public static string Text940()
        {
            return Cache[940] ?? DecodeString(940, 37589, 4);
        }

        public static string Text941()
        {
            return Cache[941] ?? DecodeString(941, 37593, 4);
        }

        public static string Text942()
        {
            return Cache[942] ?? DecodeString(942, 37597, 5);
        }

        public static string Text943()
        {
            return Cache[943] ?? DecodeString(943, 37602, 8);
        }

        public static string Text944()
        {
            return Cache[944] ?? DecodeString(944, 37610, 7);
        }

        public static string Text945()
        {
            return Cache[945] ?? DecodeString(945, 37617, 4);
        }

        public static string Text946()
        {
            return Cache[946] ?? DecodeString(946, 37621, 8);
        }

        public static string Text947()
        {
            return Cache[947] ?? DecodeString(947, 37629, 41);
        }

        public static string Text948()
        {
            return Cache[948] ?? DecodeString(948, 37670, 35);
        }

        public static string Text949()
        {
            return Cache[949] ?? DecodeString(949, 37705, 22);
        }

        public static string Text950()
        {
            return Cache[950] ?? DecodeString(950, 37727, 41);
        }

        /// <summary>
        /// Covers 37768 up to 37922, a length of 154.
        /// </summary>
        public static string Text951()
        {
            return Cache[951] ?? DecodeString(951, 37768, 154);
        }

        public static string Text952()
        {
            return Cache[952] ?? DecodeString(952, 37922, 20);
        }

        public static string Text953()
        {
            return Cache[953] ?? DecodeString(953, 37942, 26);
        }

        public static string Text954()
        {
            return Cache[954] ?? DecodeString(954, 37968, 12);
        }

        public static string Text955()
        {
            return Cache[955] ?? DecodeString(955, 37980, 25);
        }

        public static string Text956()
        {
            return Cache[956] ?? DecodeString(956, 38005, 65);
        }

        public static string Text957()
        {
            return Cache[957] ?? DecodeString(957, 38070, 16);
        }

        public static string Text958()
        {
            return Cache[958] ?? DecodeString(958, 38086, 16);
        }

        /// <summary>
        /// Longest segment in this range: 451 units, from 38102 to 38553. That is the offset
        /// Text960 begins at.
        /// </summary>
        public static string Text959()
        {
            // DecodeString is called again on every access for as long as Cache holds null for
            // index 959. Whether later calls skip the work depends on that slot being filled.
            return Cache[959] ?? DecodeString(959, 38102, 451);
        }

        public static string Text960()
        {
            return Cache[960] ?? DecodeString(960, 38553, 34);
        }

        public static string Text961()
        {
            return Cache[961] ?? DecodeString(961, 38587, 142);
        }

        public static string Text962()
        {
            return Cache[962] ?? DecodeString(962, 38729, 18);
        }

        public static string Text963()
        {
            return Cache[963] ?? DecodeString(963, 38747, 20);
        }

        public static string Text964()
        {
            return Cache[964] ?? DecodeString(964, 38767, 43);
        }

        public static string Text965()
        {
            return Cache[965] ?? DecodeString(965, 38810, 26);
        }

        public static string Text966()
        {
            return Cache[966] ?? DecodeString(966, 38836, 9);
        }

        public static string Text967()
        {
            return Cache[967] ?? DecodeString(967, 38845, 35);
        }

        public static string Text968()
        {
            return Cache[968] ?? DecodeString(968, 38880, 5);
        }

        public static string Text969()
        {
            return Cache[969] ?? DecodeString(969, 38885, 5);
        }

        public static string Text970()
        {
            return Cache[970] ?? DecodeString(970, 38890, 14);
        }

        public static string Text971()
        {
            return Cache[971] ?? DecodeString(971, 38904, 18);
        }

        public static string Text972()
        {
            return Cache[972] ?? DecodeString(972, 38922, 12);
        }

        public static string Text973()
        {
            return Cache[973] ?? DecodeString(973, 38934, 14);
        }

        public static string Text974()
        {
            return Cache[974] ?? DecodeString(974, 38948, 14);
        }

        public static string Text975()
        {
            return Cache[975] ?? DecodeString(975, 38962, 10);
        }

        public static string Text976()
        {
            return Cache[976] ?? DecodeString(976, 38972, 20);
        }

        public static string Text977()
        {
            return Cache[977] ?? DecodeString(977, 38992, 43);
        }

        public static string Text978()
        {
            return Cache[978] ?? DecodeString(978, 39035, 21);
        }

        public static string Text979()
        {
            return Cache[979] ?? DecodeString(979, 39056, 10);
        }

        public static string Text980()
        {
            return Cache[980] ?? DecodeString(980, 39066, 25);
        }

        public static string Text981()
        {
            return Cache[981] ?? DecodeString(981, 39091, 23);
        }

        /// <summary>
        /// Starts ten consecutive accessors, Text982 through Text991, that all pass length 9. Their
        /// offsets therefore climb in steps of 9: 39114, 39123, 39132 and so on.
        /// </summary>
        public static string Text982()
        {
            return Cache[982] ?? DecodeString(982, 39114, 9);
        }

        public static string Text983()
        {
            return Cache[983] ?? DecodeString(983, 39123, 9);
        }

        public static string Text984()
        {
            return Cache[984] ?? DecodeString(984, 39132, 9);
        }

        public static string Text985()
        {
            return Cache[985] ?? DecodeString(985, 39141, 9);
        }

        public static string Text986()
        {
            return Cache[986] ?? DecodeString(986, 39150, 9);
        }

        public static string Text987()
        {
            return Cache[987] ?? DecodeString(987, 39159, 9);
        }

        public static string Text988()
        {
            return Cache[988] ?? DecodeString(988, 39168, 9);
        }

        public static string Text989()
        {
            return Cache[989] ?? DecodeString(989, 39177, 9);
        }

        public static string Text990()
        {
            return Cache[990] ?? DecodeString(990, 39186, 9);
        }

        /// <summary>
        /// Last of the length-9 run. It starts at 39195, which is 39114 plus 9 steps of 9 (81), and
        /// ends at 39204, where Text992 begins with length 25.
        /// </summary>
        public static string Text991()
        {
            return Cache[991] ?? DecodeString(991, 39195, 9);
        }

        public static string Text992()
        {
            return Cache[992] ?? DecodeString(992, 39204, 25);
        }

        public static string Text993()
        {
            return Cache[993] ?? DecodeString(993, 39229, 32);
        }

        public static string Text994()
        {
            return Cache[994] ?? DecodeString(994, 39261, 40);
        }

        public static string Text995()
        {
            return Cache[995] ?? DecodeString(995, 39301, 4);
        }

        public static string Text996()
        {
            return Cache[996] ?? DecodeString(996, 39305, 41);
        }

        public static string Text997()
        {
            return Cache[997] ?? DecodeString(997, 39346, 36);
        }

        public static string Text998()
        {
            return Cache[998] ?? DecodeString(998, 39382, 21);
        }

        public static string Text999()
        {
            return Cache[999] ?? DecodeString(999, 39403, 40);
        }

        /// <summary>
        /// The move to four-digit slots keeps the same agreement between the name, the Cache index
        /// and the first argument: all three are 1000 here.
        /// </summary>
        public static string Text1000()
        {
            return Cache[1000] ?? DecodeString(1000, 39443, 8);
        }

        public static string Text1001()
        {
            return Cache[1001] ?? DecodeString(1001, 39451, 18);
        }

        public static string Text1002()
        {
            return Cache[1002] ?? DecodeString(1002, 39469, 57);
        }

        public static string Text1003()
        {
            return Cache[1003] ?? DecodeString(1003, 39526, 101);
        }

        public static string Text1004()
        {
            return Cache[1004] ?? DecodeString(1004, 39627, 35);
        }

        public static string Text1005()
        {
            return Cache[1005] ?? DecodeString(1005, 39662, 129);
        }

        public static string Text1006()
        {
            return Cache[1006] ?? DecodeString(1006, 39791, 46);
        }

        public static string Text1007()
        {
            return Cache[1007] ?? DecodeString(1007, 39837, 92);
        }

        public static string Text1008()
        {
            return Cache[1008] ?? DecodeString(1008, 39929, 28);
        }

        public static string Text1009()
        {
            return Cache[1009] ?? DecodeString(1009, 39957, 35);
        }

        public static string Text1010()
        {
            return Cache[1010] ?? DecodeString(1010, 39992, 3);
        }

        public static string Text1011()
        {
            return Cache[1011] ?? DecodeString(1011, 39995, 12);
        }

        /// <summary>
        /// Fourth and last one-unit segment, at offset 40007, followed by Text1013 at 40008.
        /// </summary>
        public static string Text1012()
        {
            return Cache[1012] ?? DecodeString(1012, 40007, 1);
        }

        public static string Text1013()
        {
            return Cache[1013] ?? DecodeString(1013, 40008, 45);
        }

        public static string Text1014()
        {
            return Cache[1014] ?? DecodeString(1014, 40053, 17);
        }

        public static string Text1015()
        {
            return Cache[1015] ?? DecodeString(1015, 40070, 42);
        }

        public static string Text1016()
        {
            return Cache[1016] ?? DecodeString(1016, 40112, 15);
        }

        public static string Text1017()
        {
            return Cache[1017] ?? DecodeString(1017, 40127, 66);
        }

        public static string Text1018()
        {
            return Cache[1018] ?? DecodeString(1018, 40193, 35);
        }

        /// <summary>
        /// 40228 plus 142 gives 40370, the offset of the 12-unit Text1020.
        /// </summary>
        public static string Text1019()
        {
            return Cache[1019] ?? DecodeString(1019, 40228, 142);
        }

        public static string Text1020()
        {
            return Cache[1020] ?? DecodeString(1020, 40370, 12);
        }

        public static string Text1021()
        {
            return Cache[1021] ?? DecodeString(1021, 40382, 51);
        }

        public static string Text1022()
        {
            return Cache[1022] ?? DecodeString(1022, 40433, 91);
        }

        public static string Text1023()
        {
            return Cache[1023] ?? DecodeString(1023, 40524, 10);
        }

        public static string Text1024()
        {
            return Cache[1024] ?? DecodeString(1024, 40534, 2);
        }

        public static string Text1025()
        {
            return Cache[1025] ?? DecodeString(1025, 40536, 4);
        }

        public static string Text1026()
        {
            return Cache[1026] ?? DecodeString(1026, 40540, 51);
        }

        public static string Text1027()
        {
            return Cache[1027] ?? DecodeString(1027, 40591, 26);
        }

        public static string Text1028()
        {
            return Cache[1028] ?? DecodeString(1028, 40617, 2);
        }

        public static string Text1029()
        {
            return Cache[1029] ?? DecodeString(1029, 40619, 20);
        }

        public static string Text1030()
        {
            return Cache[1030] ?? DecodeString(1030, 40639, 5);
        }

        public static string Text1031()
        {
            return Cache[1031] ?? DecodeString(1031, 40644, 28);
        }

        public static string Text1032()
        {
            return Cache[1032] ?? DecodeString(1032, 40672, 31);
        }

        public static string Text1033()
        {
            return Cache[1033] ?? DecodeString(1033, 40703, 5);
        }

        public static string Text1034()
        {
            return Cache[1034] ?? DecodeString(1034, 40708, 14);
        }

        public static string Text1035()
        {
            return Cache[1035] ?? DecodeString(1035, 40722, 4);
        }

        public static string Text1036()
        {
            return Cache[1036] ?? DecodeString(1036, 40726, 61);
        }

        public static string Text1037()
        {
            return Cache[1037] ?? DecodeString(1037, 40787, 51);
        }

        public static string Text1038()
        {
            return Cache[1038] ?? DecodeString(1038, 40838, 5);
        }

        public static string Text1039()
        {
            return Cache[1039] ?? DecodeString(1039, 40843, 77);
        }

        public static string Text1040()
        {
            return Cache[1040] ?? DecodeString(1040, 40920, 2);
        }

        public static string Text1041()
        {
            return Cache[1041] ?? DecodeString(1041, 40922, 77);
        }

        /// <summary>
        /// 123 units starting at 40999 end at 41122, after the two-unit Text1040 and the 77-unit
        /// Text1041.
        /// </summary>
        public static string Text1042()
        {
            return Cache[1042] ?? DecodeString(1042, 40999, 123);
        }

        public static string Text1043()
        {
            return Cache[1043] ?? DecodeString(1043, 41122, 4);
        }

        /// <summary>
        /// From 41126 for 117 units up to 41243, the offset of the three-unit Text1045.
        /// </summary>
        public static string Text1044()
        {
            return Cache[1044] ?? DecodeString(1044, 41126, 117);
        }

        public static string Text1045()
        {
            return Cache[1045] ?? DecodeString(1045, 41243, 3);
        }

        public static string Text1046()
        {
            return Cache[1046] ?? DecodeString(1046, 41246, 11);
        }

        public static string Text1047()
        {
            return Cache[1047] ?? DecodeString(1047, 41257, 4);
        }

        public static string Text1048()
        {
            return Cache[1048] ?? DecodeString(1048, 41261, 32);
        }

        public static string Text1049()
        {
            return Cache[1049] ?? DecodeString(1049, 41293, 5);
        }

        public static string Text1050()
        {
            return Cache[1050] ?? DecodeString(1050, 41298, 31);
        }

        public static string Text1051()
        {
            return Cache[1051] ?? DecodeString(1051, 41329, 4);
        }

        public static string Text1052()
        {
            return Cache[1052] ?? DecodeString(1052, 41333, 19);
        }

        public static string Text1053()
        {
            return Cache[1053] ?? DecodeString(1053, 41352, 4);
        }

        public static string Text1054()
        {
            return Cache[1054] ?? DecodeString(1054, 41356, 16);
        }

        public static string Text1055()
        {
            return Cache[1055] ?? DecodeString(1055, 41372, 2);
        }

        public static string Text1056()
        {
            return Cache[1056] ?? DecodeString(1056, 41374, 16);
        }

        public static string Text1057()
        {
            return Cache[1057] ?? DecodeString(1057, 41390, 5);
        }

        /// <summary>
        /// Final slot of this range, starting at 41395 with length 16.
        /// </summary>
        public static string Text1058()
        {
            // 41395 plus 16 gives 41411, the exclusive end of the whole covered region. That is
            // 13330 units after the first offset, 28081.
            return Cache[1058] ?? DecodeString(1058, 41395, 16);
        }
    }
}
