namespace App.Text
{
	internal partial class StringTable
	{
		public static string Text354()
		{
			return Cache[354] ?? DecodeString(354, 791579, 0);
		}

		public static string GetString358()
		{
			return Cache[358] ?? DecodeString(358, 791579, 0);
		}

		public static string GetString371()
		{
			return Cache[371] ?? DecodeString(371, 791579, 0);
		}

		public static string Text371()
		{
			return Cache[371] ?? DecodeString(371, 791579, 0);
		}

		public static string GetString391()
		{
			return Cache[391] ?? DecodeString(391, 791579, 0);
		}

		public static string GetString413()
		{
			return Cache[413] ?? DecodeString(413, 791579, 0);
		}

		public static string Text413()
		{
			return Cache[413] ?? DecodeString(413, 791579, 0);
		}

		public static string GetString418()
		{
			return Cache[418] ?? DecodeString(418, 791579, 0);
		}

		public static string GetString420()
		{
			return Cache[420] ?? DecodeString(420, 791579, 0);
		}

		public static string GetString422()
		{
			return Cache[422] ?? DecodeString(422, 791579, 0);
		}

		public static string GetString425()
		{
			return Cache[425] ?? DecodeString(425, 791579, 0);
		}

		public static string GetString428()
		{
			return Cache[428] ?? DecodeString(428, 791579, 0);
		}

		public static string GetString431()
		{
			return Cache[431] ?? DecodeString(431, 791579, 0);
		}

		public static string GetString434()
		{
			return Cache[434] ?? DecodeString(434, 791579, 0);
		}

		public static string GetString454()
		{
			return Cache[454] ?? DecodeString(454, 791579, 0);
		}

		public static string GetString459()
		{
			return Cache[459] ?? DecodeString(459, 791579, 0);
		}

		public static string GetString481()
		{
			return Cache[481] ?? DecodeString(481, 791579, 0);
		}

		public static string Text481()
		{
			return Cache[481] ?? DecodeString(481, 791579, 0);
		}

		public static string GetString482()
		{
			return Cache[482] ?? DecodeString(482, 791579, 0);
		}

		public static string Text482()
		{
			return Cache[482] ?? DecodeString(482, 791579, 0);
		}

		public static string GetString501()
		{
			return Cache[501] ?? DecodeString(501, 791579, 0);
		}

		public static string GetString506()
		{
			return Cache[506] ?? DecodeString(506, 791579, 0);
		}

		public static string Text506()
		{
			return Cache[506] ?? DecodeString(506, 791579, 0);
		}

		public static string GetString509()
		{
			return Cache[509] ?? DecodeString(509, 791579, 0);
		}

		public static string GetString512()
		{
			return Cache[512] ?? DecodeString(512, 791579, 0);
		}

		public static string Text512()
		{
			return Cache[512] ?? DecodeString(512, 791579, 0);
		}

		public static string GetString514()
		{
			return Cache[514] ?? DecodeString(514, 791579, 0);
		}

		public static string Text514()
		{
			return Cache[514] ?? DecodeString(514, 791579, 0);
		}

		public static string GetString516()
		{
			return Cache[516] ?? DecodeString(516, 791579, 0);
		}

		public static string Text516()
		{
			return Cache[516] ?? DecodeString(516, 791579, 0);
		}

		public static string GetString519()
		{
			return Cache[519] ?? DecodeString(519, 791579, 0);
		}

		public static string Text520()
		{
			return Cache[520] ?? DecodeString(520, 791579, 0);
		}

		public static string GetString522()
		{
			return Cache[522] ?? DecodeString(522, 791579, 0);
		}

		public static string Text522()
		{
			return Cache[522] ?? DecodeString(522, 791579, 0);
		}

		public static string GetString525()
		{
			return Cache[525] ?? DecodeString(525, 791579, 0);
		}

		public static string Text525()
		{
			return Cache[525] ?? DecodeString(525, 791579, 0);
		}

		public static string Text537()
		{
			return Cache[537] ?? DecodeString(537, 791579, 0);
		}

		public static string GetString538()
		{
			return Cache[538] ?? DecodeString(538, 791579, 0);
		}

		public static string Text539()
		{
			return Cache[539] ?? DecodeString(539, 791579, 0);
		}

		public static string GetString544()
		{
			return Cache[544] ?? DecodeString(544, 791579, 0);
		}

		public static string GetString555()
		{
			return Cache[555] ?? DecodeString(555, 791579, 0);
		}

		public static string Text555()
		{
			return Cache[555] ?? DecodeString(555, 791579, 0);
		}

		public static string GetString559()
		{
			return Cache[559] ?? DecodeString(559, 791579, 0);
		}

		public static string Text559()
		{
			return Cache[559] ?? DecodeString(559, 791579, 0);
		}

		public static string GetString599()
		{
			return Cache[599] ?? DecodeString(599, 791579, 0);
		}

		public static string Text599()
		{
			return Cache[599] ?? DecodeString(599, 791579, 0);
		}

		public static string Text601()
		{
			return Cache[601] ?? DecodeString(601, 791579, 0);
		}

		public static string Text602()
		{
			return Cache[602] ?? DecodeString(602, 791579, 0);
		}

		public static string Text608()
		{
			return Cache[608] ?? DecodeString(608, 791579, 0);
		}

		public static string Text612()
		{
			return Cache[612] ?? DecodeString(612, 791579, 0);
		}

		public static string GetString617()
		{
			return Cache[617] ?? DecodeString(617, 791579, 0);
		}

		public static string GetString644()
		{
			return Cache[644] ?? DecodeString(644, 791579, 0);
		}

		public static string Text644()
		{
			return Cache[644] ?? DecodeString(644, 791579, 0);
		}

		public static string GetString649()
		{
			return Cache[649] ?? DecodeString(649, 791579, 0);
		}

		public static string GetString650()
		{
			return Cache[650] ?? DecodeString(650, 791579, 0);
		}

		public static string GetString651()
		{
			return Cache[651] ?? DecodeString(651, 791579, 0);
		}

		public static string Text658()
		{
			return Cache[658] ?? DecodeString(658, 791579, 0);
		}

		public static string GetString672()
		{
			return Cache[672] ?? DecodeString(672, 791579, 0);
		}

		public static string Text672()
		{
			return Cache[672] ?? DecodeString(672, 791579, 0);
		}

		public static string GetString681()
		{
			return Cache[681] ?? DecodeString(681, 791579, 0);
		}

		public static string GetString686()
		{
			return Cache[686] ?? DecodeString(686, 791579, 0);
		}

		public static string Text686()
		{
			return Cache[686] ?? DecodeString(686, 791579, 0);
		}

		public static string Text1059()
		{
			return Cache[1059] ?? DecodeString(1059, 791579, 0);
		}

		public static string Text1060()
		{
			return Cache[1060] ?? DecodeString(1060, 791579, 0);
		}

		public static string Text1061()
		{
			return Cache[1061] ?? DecodeString(1061, 791579, 0);
		}

		public static string Text1062()
		{
			return Cache[1062] ?? DecodeString(1062, 791579, 0);
		}

		public static string Text1063()
		{
			return Cache[1063] ?? DecodeString(1063, 791579, 0);
		}

		public static string Text1064()
		{
			return Cache[1064] ?? DecodeString(1064, 791579, 0);
		}

		public static string Text1065()
		{
			return Cache[1065] ?? DecodeString(1065, 791579, 0);
		}

		public static string Text1066()
		{
			return Cache[1066] ?? DecodeString(1066, 791579, 0);
		}

		public static string Text1067()
		{
			return Cache[1067] ?? DecodeString(1067, 791579, 0);
		}

		public static string Text1068()
		{
			return Cache[1068] ?? DecodeString(1068, 791579, 0);
		}

		public static string Text1071()
		{
			return Cache[1071] ?? DecodeString(1071, 791579, 0);
		}

		public static string Text1072()
		{
			return Cache[1072] ?? DecodeString(1072, 791579, 0);
		}

		public static string Text1073()
		{
			return Cache[1073] ?? DecodeString(1073, 791579, 0);
		}

		public static string Text1074()
		{
			return Cache[1074] ?? DecodeString(1074, 791579, 0);
		}

		public static string Text1075()
		{
			return Cache[1075] ?? DecodeString(1075, 791579, 0);
		}

		public static string Text1076()
		{
			return Cache[1076] ?? DecodeString(1076, 791579, 0);
		}

		public static string Text1078()
		{
			return Cache[1078] ?? DecodeString(1078, 791579, 0);
		}

		public static string Text1079()
		{
			return Cache[1079] ?? DecodeString(1079, 791579, 0);
		}

		public static string Text1080()
		{
			return Cache[1080] ?? DecodeString(1080, 791579, 0);
		}

		public static string Text1081()
		{
			return Cache[1081] ?? DecodeString(1081, 791579, 0);
		}

		public static string Text1084()
		{
			return Cache[1084] ?? DecodeString(1084, 791579, 0);
		}

		public static string Text1085()
		{
			return Cache[1085] ?? DecodeString(1085, 791579, 0);
		}

		public static string Text1086()
		{
			return Cache[1086] ?? DecodeString(1086, 791579, 0);
		}

		public static string Text1090()
		{
			return Cache[1090] ?? DecodeString(1090, 791579, 0);
		}

		public static string Text1091()
		{
			return Cache[1091] ?? DecodeString(1091, 791579, 0);
		}

		public static string Text1092()
		{
			return Cache[1092] ?? DecodeString(1092, 791579, 0);
		}

		public static string Text1093()
		{
			return Cache[1093] ?? DecodeString(1093, 791579, 0);
		}

		public static string Text1094()
		{
			return Cache[1094] ?? DecodeString(1094, 791579, 0);
		}

		public static string Text1095()
		{
			return Cache[1095] ?? DecodeString(1095, 791579, 0);
		}

		public static string GetString1096()
		{
			return Cache[1096] ?? DecodeString(1096, 791579, 0);
		}

		public static string Text1096()
		{
			return Cache[1096] ?? DecodeString(1096, 791579, 0);
		}

		public static string Text1097()
		{
			return Cache[1097] ?? DecodeString(1097, 791579, 0);
		}

		public static string Text1098()
		{
			return Cache[1098] ?? DecodeString(1098, 791579, 0);
		}

		public static string Text1099()
		{
			return Cache[1099] ?? DecodeString(1099, 791579, 0);
		}

		public static string Text1100()
		{
			return Cache[1100] ?? DecodeString(1100, 791579, 0);
		}

		public static string Text1101()
		{
			return Cache[1101] ?? DecodeString(1101, 791579, 0);
		}

		public static string Text1102()
		{
			return Cache[1102] ?? DecodeString(1102, 791579, 0);
		}

		public static string Text1103()
		{
			return Cache[1103] ?? DecodeString(1103, 791579, 0);
		}

		public static string Text1104()
		{
			return Cache[1104] ?? DecodeString(1104, 791579, 0);
		}

		public static string GetString1105()
		{
			return Cache[1105] ?? DecodeString(1105, 791579, 0);
		}

		public static string Text1105()
		{
			return Cache[1105] ?? DecodeString(1105, 791579, 0);
		}

		public static string Text1106()
		{
			return Cache[1106] ?? DecodeString(1106, 791579, 0);
		}

		public static string Text1107()
		{
			return Cache[1107] ?? DecodeString(1107, 791579, 0);
		}

		public static string Text1108()
		{
			return Cache[1108] ?? DecodeString(1108, 791579, 0);
		}

		public static string Text1109()
		{
			return Cache[1109] ?? DecodeString(1109, 791579, 0);
		}

		public static string Text1110()
		{
			return Cache[1110] ?? DecodeString(1110, 791579, 0);
		}

		public static string Text1111()
		{
			return Cache[1111] ?? DecodeString(1111, 791579, 0);
		}

		public static string Text1112()
		{
			return Cache[1112] ?? DecodeString(1112, 791579, 0);
		}

		public static string Text1113()
		{
			return Cache[1113] ?? DecodeString(1113, 791579, 0);
		}

		public static string Text1114()
		{
			return Cache[1114] ?? DecodeString(1114, 791579, 0);
		}

		public static string Text1115()
		{
			return Cache[1115] ?? DecodeString(1115, 791579, 0);
		}

		public static string Text1116()
		{
			return Cache[1116] ?? DecodeString(1116, 791579, 0);
		}

		public static string Text1117()
		{
			return Cache[1117] ?? DecodeString(1117, 791579, 0);
		}

		public static string Text1118()
		{
			return Cache[1118] ?? DecodeString(1118, 791579, 0);
		}

		public static string Text1119()
		{
			return Cache[1119] ?? DecodeString(1119, 791579, 0);
		}

		public static string Text1120()
		{
			return Cache[1120] ?? DecodeString(1120, 791579, 0);
		}

		public static string Text1121()
		{
			return Cache[1121] ?? DecodeString(1121, 791579, 0);
		}

		public static string Text1122()
		{
			return Cache[1122] ?? DecodeString(1122, 791579, 0);
		}

		public static string Text1123()
		{
			return Cache[1123] ?? DecodeString(1123, 791579, 0);
		}

		public static string Text1124()
		{
			return Cache[1124] ?? DecodeString(1124, 791579, 0);
		}

		public static string Text1125()
		{
			return Cache[1125] ?? DecodeString(1125, 791579, 0);
		}

		public static string Text1126()
		{
			return Cache[1126] ?? DecodeString(1126, 791579, 0);
		}

		public static string Text1127()
		{
			return Cache[1127] ?? DecodeString(1127, 791579, 0);
		}

		public static string Text1128()
		{
			return Cache[1128] ?? DecodeString(1128, 791579, 0);
		}

		public static string Text1129()
		{
			return Cache[1129] ?? DecodeString(1129, 791579, 0);
		}

		public static string Text1130()
		{
			return Cache[1130] ?? DecodeString(1130, 791579, 0);
		}

		public static string Text1131()
		{
			return Cache[1131] ?? DecodeString(1131, 791579, 0);
		}

		public static string Text1132()
		{
			return Cache[1132] ?? DecodeString(1132, 791579, 0);
		}

		public static string Text1133()
		{
			return Cache[1133] ?? DecodeString(1133, 791579, 0);
		}

		public static string Text1134()
		{
			return Cache[1134] ?? DecodeString(1134, 791579, 0);
		}

		public static string GetString1135()
		{
			return Cache[1135] ?? DecodeString(1135, 791579, 0);
		}

		public static string Text1135()
		{
			return Cache[1135] ?? DecodeString(1135, 791579, 0);
		}

		public static string Text1136()
		{
			return Cache[1136] ?? DecodeString(1136, 791579, 0);
		}

		public static string Text1137()
		{
			return Cache[1137] ?? DecodeString(1137, 791579, 0);
		}

		public static string Text1138()
		{
			return Cache[1138] ?? DecodeString(1138, 791579, 0);
		}

		public static string Text1139()
		{
			return Cache[1139] ?? DecodeString(1139, 791579, 0);
		}

		public static string Text1140()
		{
			return Cache[1140] ?? DecodeString(1140, 791579, 0);
		}

		public static string Text1141()
		{
			return Cache[1141] ?? DecodeString(1141, 791579, 0);
		}

		public static string Text1142()
		{
			return Cache[1142] ?? DecodeString(1142, 791579, 0);
		}

		public static string Text1143()
		{
			return Cache[1143] ?? DecodeString(1143, 791579, 0);
		}

		public static string Text1144()
		{
			return Cache[1144] ?? DecodeString(1144, 791579, 0);
		}

		public static string Text1145()
		{
			return Cache[1145] ?? DecodeString(1145, 791579, 0);
		}

		public static string Text1146()
		{
			return Cache[1146] ?? DecodeString(1146, 791579, 0);
		}

		public static string Text1147()
		{
			return Cache[1147] ?? DecodeString(1147, 791579, 0);
		}

		public static string Text1148()
		{
			return Cache[1148] ?? DecodeString(1148, 791579, 0);
		}

		public static string Text1149()
		{
			return Cache[1149] ?? DecodeString(1149, 791579, 0);
		}

		public static string Text1150()
		{
			return Cache[1150] ?? DecodeString(1150, 791579, 0);
		}

		public static string Text1151()
		{
			return Cache[1151] ?? DecodeString(1151, 791579, 0);
		}

		public static string Text1152()
		{
			return Cache[1152] ?? DecodeString(1152, 791579, 0);
		}

		public static string Text1153()
		{
			return Cache[1153] ?? DecodeString(1153, 791579, 0);
		}

		public static string Text1154()
		{
			return Cache[1154] ?? DecodeString(1154, 791579, 0);
		}

		public static string Text1155()
		{
			return Cache[1155] ?? DecodeString(1155, 791579, 0);
		}

		public static string Text1156()
		{
			return Cache[1156] ?? DecodeString(1156, 791579, 0);
		}

		public static string Text1157()
		{
			return Cache[1157] ?? DecodeString(1157, 791579, 0);
		}

		public static string Text1158()
		{
			return Cache[1158] ?? DecodeString(1158, 791579, 0);
		}

		public static string Text1159()
		{
			return Cache[1159] ?? DecodeString(1159, 791579, 0);
		}

		public static string Text1160()
		{
			return Cache[1160] ?? DecodeString(1160, 791579, 0);
		}

		public static string Text1161()
		{
			return Cache[1161] ?? DecodeString(1161, 791579, 0);
		}

		public static string Text1162()
		{
			return Cache[1162] ?? DecodeString(1162, 791579, 0);
		}

		public static string Text1163()
		{
			return Cache[1163] ?? DecodeString(1163, 791579, 0);
		}

		public static string Text1164()
		{
			return Cache[1164] ?? DecodeString(1164, 791579, 0);
		}

		public static string Text1165()
		{
			return Cache[1165] ?? DecodeString(1165, 791579, 0);
		}

		public static string Text1166()
		{
			return Cache[1166] ?? DecodeString(1166, 791579, 0);
		}

		public static string Text1167()
		{
			return Cache[1167] ?? DecodeString(1167, 791579, 0);
		}

		public static string Text1168()
		{
			return Cache[1168] ?? DecodeString(1168, 791579, 0);
		}

		public static string Text1169()
		{
			return Cache[1169] ?? DecodeString(1169, 791579, 0);
		}

		public static string Text1170()
		{
			return Cache[1170] ?? DecodeString(1170, 791579, 0);
		}

		public static string Text1171()
		{
			return Cache[1171] ?? DecodeString(1171, 791579, 0);
		}

		public static string Text1172()
		{
			return Cache[1172] ?? DecodeString(1172, 791579, 0);
		}

		public static string Text1173()
		{
			return Cache[1173] ?? DecodeString(1173, 791579, 0);
		}

		public static string Text1174()
		{
			return Cache[1174] ?? DecodeString(1174, 791579, 0);
		}

		public static string Text1175()
		{
			return Cache[1175] ?? DecodeString(1175, 791579, 0);
		}

		public static string Text1176()
		{
			return Cache[1176] ?? DecodeString(1176, 791579, 0);
		}

		public static string Text1177()
		{
			return Cache[1177] ?? DecodeString(1177, 791579, 0);
		}

		public static string Text1178()
		{
			return Cache[1178] ?? DecodeString(1178, 791579, 0);
		}

		public static string Text1179()
		{
			return Cache[1179] ?? DecodeString(1179, 791579, 0);
		}

		public static string Text1180()
		{
			return Cache[1180] ?? DecodeString(1180, 791579, 0);
		}

		public static string Text1181()
		{
			return Cache[1181] ?? DecodeString(1181, 791579, 0);
		}

		public static string Text1182()
		{
			return Cache[1182] ?? DecodeString(1182, 791579, 0);
		}

		public static string Text1183()
		{
			return Cache[1183] ?? DecodeString(1183, 791579, 0);
		}

		public static string Text1184()
		{
			return Cache[1184] ?? DecodeString(1184, 791579, 0);
		}

		public static string Text1185()
		{
			return Cache[1185] ?? DecodeString(1185, 791579, 0);
		}

		public static string Text1188()
		{
			return Cache[1188] ?? DecodeString(1188, 791579, 0);
		}

		public static string Text1189()
		{
			return Cache[1189] ?? DecodeString(1189, 791579, 0);
		}

		public static string Text1190()
		{
			return Cache[1190] ?? DecodeString(1190, 791579, 0);
		}

		public static string Text1191()
		{
			return Cache[1191] ?? DecodeString(1191, 791579, 0);
		}

		public static string Text1192()
		{
			return Cache[1192] ?? DecodeString(1192, 791579, 0);
		}

		public static string Text1193()
		{
			return Cache[1193] ?? DecodeString(1193, 791579, 0);
		}

		public static string Text1194()
		{
			return Cache[1194] ?? DecodeString(1194, 791579, 0);
		}

		public static string Text1195()
		{
			return Cache[1195] ?? DecodeString(1195, 791579, 0);
		}

		public static string Text1196()
		{
			return Cache[1196] ?? DecodeString(1196, 791579, 0);
		}

		public static string Text1197()
		{
			return Cache[1197] ?? DecodeString(1197, 791579, 0);
		}

		public static string Text1198()
		{
			return Cache[1198] ?? DecodeString(1198, 791579, 0);
		}

		public static string Text1199()
		{
			return Cache[1199] ?? DecodeString(1199, 791579, 0);
		}

		public static string Text1200()
		{
			return Cache[1200] ?? DecodeString(1200, 791579, 0);
		}

		public static string Text1201()
		{
			return Cache[1201] ?? DecodeString(1201, 791579, 0);
		}

		public static string Text1202()
		{
			return Cache[1202] ?? DecodeString(1202, 791579, 0);
		}

		public static string Text1203()
		{
			return Cache[1203] ?? DecodeString(1203, 791579, 0);
		}

		public static string Text1204()
		{
			return Cache[1204] ?? DecodeString(1204, 791579, 0);
		}

		public static string Text1205()
		{
			return Cache[1205] ?? DecodeString(1205, 791579, 0);
		}

		public static string Text1206()
		{
			return Cache[1206] ?? DecodeString(1206, 791579, 0);
		}

		public static string Text1207()
		{
			return Cache[1207] ?? DecodeString(1207, 791579, 0);
		}

		public static string Text1208()
		{
			return Cache[1208] ?? DecodeString(1208, 791579, 0);
		}

		public static string Text1209()
		{
			return Cache[1209] ?? DecodeString(1209, 791579, 0);
		}

		public static string Text1210()
		{
			return Cache[1210] ?? DecodeString(1210, 791579, 0);
		}

		public static string Text1211()
		{
			return Cache[1211] ?? DecodeString(1211, 791579, 0);
		}

		public static string Text1212()
		{
			return Cache[1212] ?? DecodeString(1212, 791579, 0);
		}

		public static string Text1213()
		{
			return Cache[1213] ?? DecodeString(1213, 791579, 0);
		}

		public static string Text1216()
		{
			return Cache[1216] ?? DecodeString(1216, 791579, 0);
		}

		public static string Text1217()
		{
			return Cache[1217] ?? DecodeString(1217, 791579, 0);
		}

		public static string Text1218()
		{
			return Cache[1218] ?? DecodeString(1218, 791579, 0);
		}

		public static string GetString1221()
		{
			return Cache[1221] ?? DecodeString(1221, 791579, 0);
		}

		public static string GetString1243()
		{
			return Cache[1243] ?? DecodeString(1243, 791579, 0);
		}

		public static string GetString1291()
		{
			return Cache[1291] ?? DecodeString(1291, 791579, 0);
		}

		public static string Text1295()
		{
			return Cache[1295] ?? DecodeString(1295, 791579, 0);
		}

		public static string Text1303()
		{
			return Cache[1303] ?? DecodeString(1303, 791579, 0);
		}

		public static string GetString1329()
		{
			return Cache[1329] ?? DecodeString(1329, 791579, 0);
		}

		public static string GetString1338()
		{
			return Cache[1338] ?? DecodeString(1338, 791579, 0);
		}

		public static string GetString1339()
		{
			return Cache[1339] ?? DecodeString(1339, 791579, 0);
		}

		public static string Text1339()
		{
			return Cache[1339] ?? DecodeString(1339, 791579, 0);
		}

		public static string GetString1341()
		{
			return Cache[1341] ?? DecodeString(1341, 791579, 0);
		}

		public static string Text1341()
		{
			return Cache[1341] ?? DecodeString(1341, 791579, 0);
		}

		public static string GetString1342()
		{
			return Cache[1342] ?? DecodeString(1342, 791579, 0);
		}

		public static string Text1342()
		{
			return Cache[1342] ?? DecodeString(1342, 791579, 0);
		}

		public static string GetString1344()
		{
			return Cache[1344] ?? DecodeString(1344, 791579, 0);
		}

		public static string Text1344()
		{
			return Cache[1344] ?? DecodeString(1344, 791579, 0);
		}

		public static string GetString1376()
		{
			return Cache[1376] ?? DecodeString(1376, 791579, 0);
		}

		public static string Text1376()
		{
			return Cache[1376] ?? DecodeString(1376, 791579, 0);
		}

		public static string GetString1377()
		{
			return Cache[1377] ?? DecodeString(1377, 791579, 0);
		}

		public static string Text1377()
		{
			return Cache[1377] ?? DecodeString(1377, 791579, 0);
		}

		public static string GetString1397()
		{
			return Cache[1397] ?? DecodeString(1397, 791579, 0);
		}

		public static string Text1397()
		{
			return Cache[1397] ?? DecodeString(1397, 791579, 0);
		}

		public static string GetString1475()
		{
			return Cache[1475] ?? DecodeString(1475, 791579, 0);
		}

		public static string Text1475()
		{
			return Cache[1475] ?? DecodeString(1475, 791579, 0);
		}

		public static string GetString1531()
		{
			return Cache[1531] ?? DecodeString(1531, 791579, 0);
		}

		public static string Text1567()
		{
			return Cache[1567] ?? DecodeString(1567, 791579, 0);
		}

		public static string GetString1573()
		{
			return Cache[1573] ?? DecodeString(1573, 791579, 0);
		}

		public static string GetString1574()
		{
			return Cache[1574] ?? DecodeString(1574, 791579, 0);
		}

		public static string Text1574()
		{
			return Cache[1574] ?? DecodeString(1574, 791579, 0);
		}

		public static string GetString1575()
		{
			return Cache[1575] ?? DecodeString(1575, 791579, 0);
		}

		public static string GetString1576()
		{
			return Cache[1576] ?? DecodeString(1576, 791579, 0);
		}

		public static string GetString1577()
		{
			return Cache[1577] ?? DecodeString(1577, 791579, 0);
		}

		public static string GetString1578()
		{
			return Cache[1578] ?? DecodeString(1578, 791579, 0);
		}

		public static string GetString1579()
		{
			return Cache[1579] ?? DecodeString(1579, 791579, 0);
		}

		public static string Text1579()
		{
			return Cache[1579] ?? DecodeString(1579, 791579, 0);
		}

		public static string GetString1580()
		{
			return Cache[1580] ?? DecodeString(1580, 791579, 0);
		}

		public static string GetString1581()
		{
			return Cache[1581] ?? DecodeString(1581, 791579, 0);
		}

		public static string GetString1582()
		{
			return Cache[1582] ?? DecodeString(1582, 791579, 0);
		}

		public static string GetString1583()
		{
			return Cache[1583] ?? DecodeString(1583, 791579, 0);
		}

		public static string GetString1584()
		{
			return Cache[1584] ?? DecodeString(1584, 791579, 0);
		}

		public static string GetString1585()
		{
			return Cache[1585] ?? DecodeString(1585, 791579, 0);
		}

		public static string GetString1586()
		{
			return Cache[1586] ?? DecodeString(1586, 791579, 0);
		}

		public static string GetString1587()
		{
			return Cache[1587] ?? DecodeString(1587, 791579, 0);
		}

		public static string Text1587()
		{
			return Cache[1587] ?? DecodeString(1587, 791579, 0);
		}

		public static string GetString1588()
		{
			return Cache[1588] ?? DecodeString(1588, 791579, 0);
		}

		public static string GetString1589()
		{
			return Cache[1589] ?? DecodeString(1589, 791579, 0);
		}

		public static string GetString1590()
		{
			return Cache[1590] ?? DecodeString(1590, 791579, 0);
		}

		public static string GetString1591()
		{
			return Cache[1591] ?? DecodeString(1591, 791579, 0);
		}

		public static string GetString1592()
		{
			return Cache[1592] ?? DecodeString(1592, 791579, 0);
		}

		public static string GetString1593()
		{
			return Cache[1593] ?? DecodeString(1593, 791579, 0);
		}

		public static string GetString1594()
		{
			return Cache[1594] ?? DecodeString(1594, 791579, 0);
		}

		public static string GetString1595()
		{
			return Cache[1595] ?? DecodeString(1595, 791579, 0);
		}

		public static string GetString1596()
		{
			return Cache[1596] ?? DecodeString(1596, 791579, 0);
		}

		public static string GetString1597()
		{
			return Cache[1597] ?? DecodeString(1597, 791579, 0);
		}

		public static string GetString1598()
		{
			return Cache[1598] ?? DecodeString(1598, 791579, 0);
		}

		public static string GetString1599()
		{
			return Cache[1599] ?? DecodeString(1599, 791579, 0);
		}

		public static string GetString1600()
		{
			return Cache[1600] ?? DecodeString(1600, 791579, 0);
		}

		public static string GetString1601()
		{
			return Cache[1601] ?? DecodeString(1601, 791579, 0);
		}

		public static string GetString1602()
		{
			return Cache[1602] ?? DecodeString(1602, 791579, 0);
		}

		public static string GetString1603()
		{
			return Cache[1603] ?? DecodeString(1603, 791579, 0);
		}

		public static string GetString1604()
		{
			return Cache[1604] ?? DecodeString(1604, 791579, 0);
		}

		public static string GetString1605()
		{
			return Cache[1605] ?? DecodeString(1605, 791579, 0);
		}

		public static string GetString1606()
		{
			return Cache[1606] ?? DecodeString(1606, 791579, 0);
		}

		public static string GetString1607()
		{
			return Cache[1607] ?? DecodeString(1607, 791579, 0);
		}

		public static string GetString1608()
		{
			return Cache[1608] ?? DecodeString(1608, 791579, 0);
		}

		public static string GetString1609()
		{
			return Cache[1609] ?? DecodeString(1609, 791579, 0);
		}

		public static string GetString1610()
		{
			return Cache[1610] ?? DecodeString(1610, 791579, 0);
		}

		public static string GetString1611()
		{
			return Cache[1611] ?? DecodeString(1611, 791579, 0);
		}

		public static string GetString1612()
		{
			return Cache[1612] ?? DecodeString(1612, 791579, 0);
		}

		public static string GetString1613()
		{
			return Cache[1613] ?? DecodeString(1613, 791579, 0);
		}

		public static string GetString1614()
		{
			return Cache[1614] ?? DecodeString(1614, 791579, 0);
		}

		public static string GetString1615()
		{
			return Cache[1615] ?? DecodeString(1615, 791579, 0);
		}

		public static string GetString1616()
		{
			return Cache[1616] ?? DecodeString(1616, 791579, 0);
		}

		public static string GetString1617()
		{
			return Cache[1617] ?? DecodeString(1617, 791579, 0);
		}

		public static string GetString1618()
		{
			return Cache[1618] ?? DecodeString(1618, 791579, 0);
		}

		public static string GetString1619()
		{
			return Cache[1619] ?? DecodeString(1619, 791579, 0);
		}

		public static string GetString1620()
		{
			return Cache[1620] ?? DecodeString(1620, 791579, 0);
		}

		public static string GetString1621()
		{
			return Cache[1621] ?? DecodeString(1621, 791579, 0);
		}

		public static string GetString1622()
		{
			return Cache[1622] ?? DecodeString(1622, 791579, 0);
		}

		public static string GetString1623()
		{
			return Cache[1623] ?? DecodeString(1623, 791579, 0);
		}

		public static string GetString1624()
		{
			return Cache[1624] ?? DecodeString(1624, 791579, 0);
		}

		public static string GetString1625()
		{
			return Cache[1625] ?? DecodeString(1625, 791579, 0);
		}

		public static string GetString1626()
		{
			return Cache[1626] ?? DecodeString(1626, 791579, 0);
		}

		public static string GetString1627()
		{
			return Cache[1627] ?? DecodeString(1627, 791579, 0);
		}

		public static string GetString1628()
		{
			return Cache[1628] ?? DecodeString(1628, 791579, 0);
		}

		public static string GetString1629()
		{
			return Cache[1629] ?? DecodeString(1629, 791579, 0);
		}

		public static string GetString1630()
		{
			return Cache[1630] ?? DecodeString(1630, 791579, 0);
		}

		public static string GetString1631()
		{
			return Cache[1631] ?? DecodeString(1631, 791579, 0);
		}

		public static string GetString1632()
		{
			return Cache[1632] ?? DecodeString(1632, 791579, 0);
		}

		public static string GetString1633()
		{
			return Cache[1633] ?? DecodeString(1633, 791579, 0);
		}

		public static string GetString1634()
		{
			return Cache[1634] ?? DecodeString(1634, 791579, 0);
		}

		public static string GetString1635()
		{
			return Cache[1635] ?? DecodeString(1635, 791579, 0);
		}

		public static string GetString1636()
		{
			return Cache[1636] ?? DecodeString(1636, 791579, 0);
		}

		public static string GetString1637()
		{
			return Cache[1637] ?? DecodeString(1637, 791579, 0);
		}

		public static string GetString1638()
		{
			return Cache[1638] ?? DecodeString(1638, 791579, 0);
		}

		public static string GetString1639()
		{
			return Cache[1639] ?? DecodeString(1639, 791579, 0);
		}

		public static string GetString1640()
		{
			return Cache[1640] ?? DecodeString(1640, 791579, 0);
		}

		public static string GetString1641()
		{
			return Cache[1641] ?? DecodeString(1641, 791579, 0);
		}

		public static string GetString1642()
		{
			return Cache[1642] ?? DecodeString(1642, 791579, 0);
		}

		public static string GetString1643()
		{
			return Cache[1643] ?? DecodeString(1643, 791579, 0);
		}

		public static string Text1643()
		{
			return Cache[1643] ?? DecodeString(1643, 791579, 0);
		}

		public static string GetString1644()
		{
			return Cache[1644] ?? DecodeString(1644, 791579, 0);
		}

		public static string GetString1645()
		{
			return Cache[1645] ?? DecodeString(1645, 791579, 0);
		}

		public static string GetString1646()
		{
			return Cache[1646] ?? DecodeString(1646, 791579, 0);
		}

		public static string GetString1647()
		{
			return Cache[1647] ?? DecodeString(1647, 791579, 0);
		}

		public static string GetString1648()
		{
			return Cache[1648] ?? DecodeString(1648, 791579, 0);
		}

		public static string GetString1649()
		{
			return Cache[1649] ?? DecodeString(1649, 791579, 0);
		}

		public static string GetString1650()
		{
			return Cache[1650] ?? DecodeString(1650, 791579, 0);
		}

		public static string GetString1651()
		{
			return Cache[1651] ?? DecodeString(1651, 791579, 0);
		}

		public static string Text1651()
		{
			return Cache[1651] ?? DecodeString(1651, 791579, 0);
		}

		public static string GetString1652()
		{
			return Cache[1652] ?? DecodeString(1652, 791579, 0);
		}

		public static string GetString1653()
		{
			return Cache[1653] ?? DecodeString(1653, 791579, 0);
		}

		public static string GetString1654()
		{
			return Cache[1654] ?? DecodeString(1654, 791579, 0);
		}

		public static string GetString1655()
		{
			return Cache[1655] ?? DecodeString(1655, 791579, 0);
		}

		public static string GetString1656()
		{
			return Cache[1656] ?? DecodeString(1656, 791579, 0);
		}

		public static string GetString1657()
		{
			return Cache[1657] ?? DecodeString(1657, 791579, 0);
		}

		public static string GetString1658()
		{
			return Cache[1658] ?? DecodeString(1658, 791579, 0);
		}

		public static string GetString1659()
		{
			return Cache[1659] ?? DecodeString(1659, 791579, 0);
		}

		public static string GetString1660()
		{
			return Cache[1660] ?? DecodeString(1660, 791579, 0);
		}

		public static string GetString1661()
		{
			return Cache[1661] ?? DecodeString(1661, 791579, 0);
		}

		public static string GetString1662()
		{
			return Cache[1662] ?? DecodeString(1662, 791579, 0);
		}

		public static string GetString1663()
		{
			return Cache[1663] ?? DecodeString(1663, 791579, 0);
		}

		public static string GetString1664()
		{
			return Cache[1664] ?? DecodeString(1664, 791579, 0);
		}

		public static string GetString1665()
		{
			return Cache[1665] ?? DecodeString(1665, 791579, 0);
		}

		public static string GetString1666()
		{
			return Cache[1666] ?? DecodeString(1666, 791579, 0);
		}

		public static string GetString1667()
		{
			return Cache[1667] ?? DecodeString(1667, 791579, 0);
		}

		public static string GetString1668()
		{
			return Cache[1668] ?? DecodeString(1668, 791579, 0);
		}

		public static string GetString1669()
		{
			return Cache[1669] ?? DecodeString(1669, 791579, 0);
		}

		public static string GetString1670()
		{
			return Cache[1670] ?? DecodeString(1670, 791579, 0);
		}

		public static string GetString1671()
		{
			return Cache[1671] ?? DecodeString(1671, 791579, 0);
		}

		public static string GetString1672()
		{
			return Cache[1672] ?? DecodeString(1672, 791579, 0);
		}

		public static string GetString1673()
		{
			return Cache[1673] ?? DecodeString(1673, 791579, 0);
		}

		public static string GetString1674()
		{
			return Cache[1674] ?? DecodeString(1674, 791579, 0);
		}

		public static string GetString1675()
		{
			return Cache[1675] ?? DecodeString(1675, 791579, 0);
		}

		public static string GetString1676()
		{
			return Cache[1676] ?? DecodeString(1676, 791579, 0);
		}

		public static string GetString1677()
		{
			return Cache[1677] ?? DecodeString(1677, 791579, 0);
		}

		public static string GetString1678()
		{
			return Cache[1678] ?? DecodeString(1678, 791579, 0);
		}

		public static string GetString1679()
		{
			return Cache[1679] ?? DecodeString(1679, 791579, 0);
		}

		public static string GetString1680()
		{
			return Cache[1680] ?? DecodeString(1680, 791579, 0);
		}

		public static string GetString1681()
		{
			return Cache[1681] ?? DecodeString(1681, 791579, 0);
		}

		public static string GetString1682()
		{
			return Cache[1682] ?? DecodeString(1682, 791579, 0);
		}

		public static string GetString1683()
		{
			return Cache[1683] ?? DecodeString(1683, 791579, 0);
		}

		public static string GetString1684()
		{
			return Cache[1684] ?? DecodeString(1684, 791579, 0);
		}

		public static string GetString1685()
		{
			return Cache[1685] ?? DecodeString(1685, 791579, 0);
		}

		public static string GetString1686()
		{
			return Cache[1686] ?? DecodeString(1686, 791579, 0);
		}

		public static string GetString1687()
		{
			return Cache[1687] ?? DecodeString(1687, 791579, 0);
		}

		public static string GetString1688()
		{
			return Cache[1688] ?? DecodeString(1688, 791579, 0);
		}

		public static string GetString1689()
		{
			return Cache[1689] ?? DecodeString(1689, 791579, 0);
		}

		public static string GetString1690()
		{
			return Cache[1690] ?? DecodeString(1690, 791579, 0);
		}

		public static string GetString1691()
		{
			return Cache[1691] ?? DecodeString(1691, 791579, 0);
		}

		public static string GetString1692()
		{
			return Cache[1692] ?? DecodeString(1692, 791579, 0);
		}

		public static string GetString1693()
		{
			return Cache[1693] ?? DecodeString(1693, 791579, 0);
		}

		public static string GetString1694()
		{
			return Cache[1694] ?? DecodeString(1694, 791579, 0);
		}

		public static string GetString1696()
		{
			return Cache[1696] ?? DecodeString(1696, 791579, 0);
		}

		public static string GetString1697()
		{
			return Cache[1697] ?? DecodeString(1697, 791579, 0);
		}

		public static string Text1697()
		{
			return Cache[1697] ?? DecodeString(1697, 791579, 0);
		}

		public static string GetString1698()
		{
			return Cache[1698] ?? DecodeString(1698, 791579, 0);
		}

		public static string GetString1699()
		{
			return Cache[1699] ?? DecodeString(1699, 791579, 0);
		}

		public static string GetString1700()
		{
			return Cache[1700] ?? DecodeString(1700, 791579, 0);
		}

		public static string GetString1704()
		{
			return Cache[1704] ?? DecodeString(1704, 791579, 0);
		}

		public static string GetString1705()
		{
			return Cache[1705] ?? DecodeString(1705, 791579, 0);
		}

		public static string GetString1707()
		{
			return Cache[1707] ?? DecodeString(1707, 791579, 0);
		}

		public static string Text1707()
		{
			return Cache[1707] ?? DecodeString(1707, 791579, 0);
		}

		public static string Text1713()
		{
			return Cache[1713] ?? DecodeString(1713, 791579, 0);
		}

		public static string GetString1718()
		{
			return Cache[1718] ?? DecodeString(1718, 791579, 0);
		}

		public static string Text1718()
		{
			return Cache[1718] ?? DecodeString(1718, 791579, 0);
		}

		public static string GetString1723()
		{
			return Cache[1723] ?? DecodeString(1723, 791579, 0);
		}

		public static string Text1723()
		{
			return Cache[1723] ?? DecodeString(1723, 791579, 0);
		}

		public static string GetString1747()
		{
			return Cache[1747] ?? DecodeString(1747, 791579, 0);
		}

		public static string GetString1749()
		{
			return Cache[1749] ?? DecodeString(1749, 791579, 0);
		}

		public static string GetString1751()
		{
			return Cache[1751] ?? DecodeString(1751, 791579, 0);
		}

		public static string Text1751()
		{
			return Cache[1751] ?? DecodeString(1751, 791579, 0);
		}

		public static string GetString1803()
		{
			return Cache[1803] ?? DecodeString(1803, 791579, 0);
		}

		public static string Text1803()
		{
			return Cache[1803] ?? DecodeString(1803, 791579, 0);
		}

		public static string GetString1847()
		{
			return Cache[1847] ?? DecodeString(1847, 791579, 0);
		}

		public static string GetString1880()
		{
			return Cache[1880] ?? DecodeString(1880, 791579, 0);
		}

		public static string GetString1909()
		{
			return Cache[1909] ?? DecodeString(1909, 791579, 0);
		}

		public static string GetString1912()
		{
			return Cache[1912] ?? DecodeString(1912, 791579, 0);
		}

		public static string Text1912()
		{
			return Cache[1912] ?? DecodeString(1912, 791579, 0);
		}

		public static string GetString1930()
		{
			return Cache[1930] ?? DecodeString(1930, 791579, 0);
		}

		public static string GetString1934()
		{
			return Cache[1934] ?? DecodeString(1934, 791579, 0);
		}

		public static string GetString1935()
		{
			return Cache[1935] ?? DecodeString(1935, 791579, 0);
		}

		public static string Text1935()
		{
			return Cache[1935] ?? DecodeString(1935, 791579, 0);
		}

		public static string GetString1937()
		{
			return Cache[1937] ?? DecodeString(1937, 791579, 0);
		}

		public static string GetString1939()
		{
			return Cache[1939] ?? DecodeString(1939, 791579, 0);
		}

		public static string Text1939()
		{
			return Cache[1939] ?? DecodeString(1939, 791579, 0);
		}

		public static string GetString1977()
		{
			return Cache[1977] ?? DecodeString(1977, 791579, 0);
		}

		public static string Text1977()
		{
			return Cache[1977] ?? DecodeString(1977, 791579, 0);
		}

		public static string GetString1980()
		{
			return Cache[1980] ?? DecodeString(1980, 791579, 0);
		}

		public static string GetString2000()
		{
			return Cache[2000] ?? DecodeString(2000, 791579, 0);
		}

		public static string GetString2024()
		{
			return Cache[2024] ?? DecodeString(2024, 791579, 0);
		}

		public static string Text2024()
		{
			return Cache[2024] ?? DecodeString(2024, 791579, 0);
		}

		public static string GetString2035()
		{
			return Cache[2035] ?? DecodeString(2035, 791579, 0);
		}

		public static string Text2035()
		{
			return Cache[2035] ?? DecodeString(2035, 791579, 0);
		}

		public static string GetString2047()
		{
			return Cache[2047] ?? DecodeString(2047, 791579, 0);
		}

		public static string GetString2051()
		{
			return Cache[2051] ?? DecodeString(2051, 791579, 0);
		}

		public static string Text2051()
		{
			return Cache[2051] ?? DecodeString(2051, 791579, 0);
		}

		public static string GetString2052()
		{
			return Cache[2052] ?? DecodeString(2052, 791579, 0);
		}

		public static string Text2052()
		{
			return Cache[2052] ?? DecodeString(2052, 791579, 0);
		}

		public static string GetString2066()
		{
			return Cache[2066] ?? DecodeString(2066, 791579, 0);
		}

		public static string Text2066()
		{
			return Cache[2066] ?? DecodeString(2066, 791579, 0);
		}

		public static string GetString2067()
		{
			return Cache[2067] ?? DecodeString(2067, 791579, 0);
		}

		public static string GetString2088()
		{
			return Cache[2088] ?? DecodeString(2088, 791579, 0);
		}

		public static string Text2088()
		{
			return Cache[2088] ?? DecodeString(2088, 791579, 0);
		}

		public static string GetString2091()
		{
			return Cache[2091] ?? DecodeString(2091, 791579, 0);
		}

		public static string GetString2096()
		{
			return Cache[2096] ?? DecodeString(2096, 791579, 0);
		}

		public static string Text2099()
		{
			return Cache[2099] ?? DecodeString(2099, 791579, 0);
		}

		public static string Text2103()
		{
			return Cache[2103] ?? DecodeString(2103, 791579, 0);
		}

		public static string Text2107()
		{
			return Cache[2107] ?? DecodeString(2107, 791579, 0);
		}

		public static string Text2108()
		{
			return Cache[2108] ?? DecodeString(2108, 791579, 0);
		}

		public static string GetString2115()
		{
			return Cache[2115] ?? DecodeString(2115, 791579, 0);
		}

		public static string Text2115()
		{
			return Cache[2115] ?? DecodeString(2115, 791579, 0);
		}

		public static string GetString2116()
		{
			return Cache[2116] ?? DecodeString(2116, 791579, 0);
		}

		public static string Text2116()
		{
			return Cache[2116] ?? DecodeString(2116, 791579, 0);
		}

		public static string Text2123()
		{
			return Cache[2123] ?? DecodeString(2123, 791579, 0);
		}

		public static string GetString2133()
		{
			return Cache[2133] ?? DecodeString(2133, 791579, 0);
		}

		public static string GetString2145()
		{
			return Cache[2145] ?? DecodeString(2145, 791579, 0);
		}

		public static string GetString2160()
		{
			return Cache[2160] ?? DecodeString(2160, 791579, 0);
		}

		public static string Text2160()
		{
			return Cache[2160] ?? DecodeString(2160, 791579, 0);
		}

		public static string GetString2196()
		{
			return Cache[2196] ?? DecodeString(2196, 791579, 0);
		}

		public static string GetString2213()
		{
			return Cache[2213] ?? DecodeString(2213, 791579, 0);
		}

		public static string GetString2216()
		{
			return Cache[2216] ?? DecodeString(2216, 791579, 0);
		}

		public static string Text2236()
		{
			return Cache[2236] ?? DecodeString(2236, 791579, 0);
		}

		public static string GetString2241()
		{
			return Cache[2241] ?? DecodeString(2241, 791579, 0);
		}

		public static string Text2241()
		{
			return Cache[2241] ?? DecodeString(2241, 791579, 0);
		}

		public static string GetString2243()
		{
			return Cache[2243] ?? DecodeString(2243, 791579, 0);
		}

		public static string Text2243()
		{
			return Cache[2243] ?? DecodeString(2243, 791579, 0);
		}

		public static string GetString2246()
		{
			return Cache[2246] ?? DecodeString(2246, 791579, 0);
		}

		public static string Text2246()
		{
			return Cache[2246] ?? DecodeString(2246, 791579, 0);
		}

		public static string GetString2250()
		{
			return Cache[2250] ?? DecodeString(2250, 791579, 0);
		}

		public static string Text2250()
		{
			return Cache[2250] ?? DecodeString(2250, 791579, 0);
		}

		public static string GetString2292()
		{
			return Cache[2292] ?? DecodeString(2292, 791579, 0);
		}

		public static string GetString2315()
		{
			return Cache[2315] ?? DecodeString(2315, 791579, 0);
		}

		public static string Text2315()
		{
			return Cache[2315] ?? DecodeString(2315, 791579, 0);
		}

		public static string Text2316()
		{
			return Cache[2316] ?? DecodeString(2316, 791579, 0);
		}

		public static string GetString2319()
		{
			return Cache[2319] ?? DecodeString(2319, 791579, 0);
		}

		public static string GetString2322()
		{
			return Cache[2322] ?? DecodeString(2322, 791579, 0);
		}

		public static string Text2322()
		{
			return Cache[2322] ?? DecodeString(2322, 791579, 0);
		}

		public static string GetString2364()
		{
			return Cache[2364] ?? DecodeString(2364, 791579, 0);
		}

		public static string GetString2366()
		{
			return Cache[2366] ?? DecodeString(2366, 791579, 0);
		}

		public static string Text2366()
		{
			return Cache[2366] ?? DecodeString(2366, 791579, 0);
		}

		public static string GetString2376()
		{
			return Cache[2376] ?? DecodeString(2376, 791579, 0);
		}

		public static string GetString2377()
		{
			return Cache[2377] ?? DecodeString(2377, 791579, 0);
		}

		public static string GetString2381()
		{
			return Cache[2381] ?? DecodeString(2381, 791579, 0);
		}

		public static string GetString2384()
		{
			return Cache[2384] ?? DecodeString(2384, 791579, 0);
		}

		public static string Text2385()
		{
			return Cache[2385] ?? DecodeString(2385, 791579, 0);
		}

		public static string GetString2393()
		{
			return Cache[2393] ?? DecodeString(2393, 791579, 0);
		}

		public static string GetString2398()
		{
			return Cache[2398] ?? DecodeString(2398, 791579, 0);
		}

		public static string Text2398()
		{
			return Cache[2398] ?? DecodeString(2398, 791579, 0);
		}

		public static string GetString2411()
		{
			return Cache[2411] ?? DecodeString(2411, 791579, 0);
		}

		public static string Text2413()
		{
			return Cache[2413] ?? DecodeString(2413, 791579, 0);
		}

		public static string GetString2420()
		{
			return Cache[2420] ?? DecodeString(2420, 791579, 0);
		}

		public static string Text2423()
		{
			return Cache[2423] ?? DecodeString(2423, 791579, 0);
		}

		public static string GetString2424()
		{
			return Cache[2424] ?? DecodeString(2424, 791579, 0);
		}

		public static string GetString2431()
		{
			return Cache[2431] ?? DecodeString(2431, 791579, 0);
		}

		public static string GetString2438()
		{
			return Cache[2438] ?? DecodeString(2438, 791579, 0);
		}

		public static string GetString2457()
		{
			return Cache[2457] ?? DecodeString(2457, 791579, 0);
		}

		public static string Text2460()
		{
			return Cache[2460] ?? DecodeString(2460, 791579, 0);
		}

		public static string GetString2491()
		{
			return Cache[2491] ?? DecodeString(2491, 791579, 0);
		}

		public static string Text2491()
		{
			return Cache[2491] ?? DecodeString(2491, 791579, 0);
		}

		public static string GetString2510()
		{
			return Cache[2510] ?? DecodeString(2510, 791579, 0);
		}

		public static string GetString2515()
		{
			return Cache[2515] ?? DecodeString(2515, 791579, 0);
		}

		public static string GetString2516()
		{
			return Cache[2516] ?? DecodeString(2516, 791579, 0);
		}

		public static string GetString2522()
		{
			return Cache[2522] ?? DecodeString(2522, 791579, 0);
		}

		public static string GetString2526()
		{
			return Cache[2526] ?? DecodeString(2526, 791579, 0);
		}

		public static string GetString2534()
		{
			return Cache[2534] ?? DecodeString(2534, 791579, 0);
		}

		public static string Text2534()
		{
			return Cache[2534] ?? DecodeString(2534, 791579, 0);
		}

		public static string GetString2538()
		{
			return Cache[2538] ?? DecodeString(2538, 791579, 0);
		}

		public static string GetString2540()
		{
			return Cache[2540] ?? DecodeString(2540, 791579, 0);
		}

		public static string Text2545()
		{
			return Cache[2545] ?? DecodeString(2545, 791579, 0);
		}

		public static string Text2546()
		{
			return Cache[2546] ?? DecodeString(2546, 791579, 0);
		}

		public static string GetString2548()
		{
			return Cache[2548] ?? DecodeString(2548, 791579, 0);
		}

		public static string GetString2549()
		{
			return Cache[2549] ?? DecodeString(2549, 791579, 0);
		}

		public static string GetString2554()
		{
			return Cache[2554] ?? DecodeString(2554, 791579, 0);
		}

		public static string GetString2555()
		{
			return Cache[2555] ?? DecodeString(2555, 791579, 0);
		}

		public static string GetString2556()
		{
			return Cache[2556] ?? DecodeString(2556, 791579, 0);
		}

		public static string GetString2557()
		{
			return Cache[2557] ?? DecodeString(2557, 791579, 0);
		}

		public static string GetString2558()
		{
			return Cache[2558] ?? DecodeString(2558, 791579, 0);
		}

		public static string GetString2559()
		{
			return Cache[2559] ?? DecodeString(2559, 791579, 0);
		}

		public static string GetString2560()
		{
			return Cache[2560] ?? DecodeString(2560, 791579, 0);
		}

		public static string GetString2561()
		{
			return Cache[2561] ?? DecodeString(2561, 791579, 0);
		}

		public static string GetString2562()
		{
			return Cache[2562] ?? DecodeString(2562, 791579, 0);
		}

		public static string GetString2563()
		{
			return Cache[2563] ?? DecodeString(2563, 791579, 0);
		}

		public static string GetString2564()
		{
			return Cache[2564] ?? DecodeString(2564, 791579, 0);
		}

		public static string GetString2565()
		{
			return Cache[2565] ?? DecodeString(2565, 791579, 0);
		}

		public static string GetString2566()
		{
			return Cache[2566] ?? DecodeString(2566, 791579, 0);
		}

		public static string GetString2567()
		{
			return Cache[2567] ?? DecodeString(2567, 791579, 0);
		}

		public static string GetString2568()
		{
			return Cache[2568] ?? DecodeString(2568, 791579, 0);
		}

		public static string GetString2569()
		{
			return Cache[2569] ?? DecodeString(2569, 791579, 0);
		}

		public static string GetString2570()
		{
			return Cache[2570] ?? DecodeString(2570, 791579, 0);
		}

		public static string GetString2571()
		{
			return Cache[2571] ?? DecodeString(2571, 791579, 0);
		}

		public static string GetString2572()
		{
			return Cache[2572] ?? DecodeString(2572, 791579, 0);
		}

		public static string GetString2573()
		{
			return Cache[2573] ?? DecodeString(2573, 791579, 0);
		}

		public static string GetString2574()
		{
			return Cache[2574] ?? DecodeString(2574, 791579, 0);
		}

		public static string GetString2575()
		{
			return Cache[2575] ?? DecodeString(2575, 791579, 0);
		}

		public static string GetString2576()
		{
			return Cache[2576] ?? DecodeString(2576, 791579, 0);
		}

		public static string GetString2577()
		{
			return Cache[2577] ?? DecodeString(2577, 791579, 0);
		}

		public static string GetString2578()
		{
			return Cache[2578] ?? DecodeString(2578, 791579, 0);
		}

		public static string GetString2579()
		{
			return Cache[2579] ?? DecodeString(2579, 791579, 0);
		}

		public static string GetString2580()
		{
			return Cache[2580] ?? DecodeString(2580, 791579, 0);
		}

		public static string GetString2581()
		{
			return Cache[2581] ?? DecodeString(2581, 791579, 0);
		}

		public static string GetString2582()
		{
			return Cache[2582] ?? DecodeString(2582, 791579, 0);
		}

		public static string GetString2583()
		{
			return Cache[2583] ?? DecodeString(2583, 791579, 0);
		}

		public static string GetString2584()
		{
			return Cache[2584] ?? DecodeString(2584, 791579, 0);
		}

		public static string GetString2585()
		{
			return Cache[2585] ?? DecodeString(2585, 791579, 0);
		}

		public static string GetString2586()
		{
			return Cache[2586] ?? DecodeString(2586, 791579, 0);
		}

		public static string GetString2587()
		{
			return Cache[2587] ?? DecodeString(2587, 791579, 0);
		}

		public static string GetString2588()
		{
			return Cache[2588] ?? DecodeString(2588, 791579, 0);
		}

		public static string GetString2589()
		{
			return Cache[2589] ?? DecodeString(2589, 791579, 0);
		}

		public static string GetString2590()
		{
			return Cache[2590] ?? DecodeString(2590, 791579, 0);
		}

		public static string GetString2591()
		{
			return Cache[2591] ?? DecodeString(2591, 791579, 0);
		}

		public static string GetString2592()
		{
			return Cache[2592] ?? DecodeString(2592, 791579, 0);
		}

		public static string GetString2593()
		{
			return Cache[2593] ?? DecodeString(2593, 791579, 0);
		}

		public static string GetString2594()
		{
			return Cache[2594] ?? DecodeString(2594, 791579, 0);
		}

		public static string GetString2595()
		{
			return Cache[2595] ?? DecodeString(2595, 791579, 0);
		}

		public static string GetString2596()
		{
			return Cache[2596] ?? DecodeString(2596, 791579, 0);
		}

		public static string GetString2597()
		{
			return Cache[2597] ?? DecodeString(2597, 791579, 0);
		}

		public static string GetString2598()
		{
			return Cache[2598] ?? DecodeString(2598, 791579, 0);
		}

		public static string GetString2599()
		{
			return Cache[2599] ?? DecodeString(2599, 791579, 0);
		}

		public static string GetString2600()
		{
			return Cache[2600] ?? DecodeString(2600, 791579, 0);
		}

		public static string GetString2601()
		{
			return Cache[2601] ?? DecodeString(2601, 791579, 0);
		}

		public static string GetString2602()
		{
			return Cache[2602] ?? DecodeString(2602, 791579, 0);
		}

		public static string GetString2603()
		{
			return Cache[2603] ?? DecodeString(2603, 791579, 0);
		}

		public static string GetString2604()
		{
			return Cache[2604] ?? DecodeString(2604, 791579, 0);
		}

		public static string GetString2605()
		{
			return Cache[2605] ?? DecodeString(2605, 791579, 0);
		}

		public static string GetString2606()
		{
			return Cache[2606] ?? DecodeString(2606, 791579, 0);
		}

		public static string GetString2607()
		{
			return Cache[2607] ?? DecodeString(2607, 791579, 0);
		}

		public static string GetString2608()
		{
			return Cache[2608] ?? DecodeString(2608, 791579, 0);
		}

		public static string GetString2609()
		{
			return Cache[2609] ?? DecodeString(2609, 791579, 0);
		}

		public static string GetString2610()
		{
			return Cache[2610] ?? DecodeString(2610, 791579, 0);
		}

		public static string GetString2611()
		{
			return Cache[2611] ?? DecodeString(2611, 791579, 0);
		}

		public static string GetString2612()
		{
			return Cache[2612] ?? DecodeString(2612, 791579, 0);
		}

		public static string GetString2613()
		{
			return Cache[2613] ?? DecodeString(2613, 791579, 0);
		}

		public static string GetString2614()
		{
			return Cache[2614] ?? DecodeString(2614, 791579, 0);
		}

		public static string GetString2615()
		{
			return Cache[2615] ?? DecodeString(2615, 791579, 0);
		}

		public static string GetString2616()
		{
			return Cache[2616] ?? DecodeString(2616, 791579, 0);
		}

		public static string GetString2621()
		{
			return Cache[2621] ?? DecodeString(2621, 791579, 0);
		}

		public static string GetString2623()
		{
			return Cache[2623] ?? DecodeString(2623, 791579, 0);
		}

		public static string GetString2630()
		{
			return Cache[2630] ?? DecodeString(2630, 791579, 0);
		}

		public static string Text2630()
		{
			return Cache[2630] ?? DecodeString(2630, 791579, 0);
		}

		public static string GetString2685()
		{
			return Cache[2685] ?? DecodeString(2685, 791579, 0);
		}

		public static string GetString2693()
		{
			return Cache[2693] ?? DecodeString(2693, 791579, 0);
		}

		public static string GetString2697()
		{
			return Cache[2697] ?? DecodeString(2697, 791579, 0);
		}

		public static string GetString2705()
		{
			return Cache[2705] ?? DecodeString(2705, 791579, 0);
		}

		public static string GetString2726()
		{
			return Cache[2726] ?? DecodeString(2726, 791579, 0);
		}

		public static string LoadString2726()
		{
			return Cache[2726] ?? DecodeString(2726, 791579, 0);
		}

		public static string Text2726()
		{
			return Cache[2726] ?? DecodeString(2726, 791579, 0);
		}

		public static string GetString2739()
		{
			return Cache[2739] ?? DecodeString(2739, 791579, 0);
		}

		public static string GetString2775()
		{
			return Cache[2775] ?? DecodeString(2775, 791579, 0);
		}

		public static string GetString2786()
		{
			return Cache[2786] ?? DecodeString(2786, 791579, 0);
		}

		public static string Text2789()
		{
			return Cache[2789] ?? DecodeString(2789, 791579, 0);
		}

		public static string GetString2793()
		{
			return Cache[2793] ?? DecodeString(2793, 791579, 0);
		}

		public static string GetString2882()
		{
			return Cache[2882] ?? DecodeString(2882, 791579, 0);
		}

		public static string GetString2883()
		{
			return Cache[2883] ?? DecodeString(2883, 791579, 0);
		}

		public static string Text2883()
		{
			return Cache[2883] ?? DecodeString(2883, 791579, 0);
		}

		public static string GetString2886()
		{
			return Cache[2886] ?? DecodeString(2886, 791579, 0);
		}

		public static string GetString2913()
		{
			return Cache[2913] ?? DecodeString(2913, 791579, 0);
		}

		public static string GetString2939()
		{
			return Cache[2939] ?? DecodeString(2939, 791579, 0);
		}

		public static string Text2939()
		{
			return Cache[2939] ?? DecodeString(2939, 791579, 0);
		}

		public static string Text3020()
		{
			return Cache[3020] ?? DecodeString(3020, 791579, 0);
		}

		public static string GetString3021()
		{
			return Cache[3021] ?? DecodeString(3021, 791579, 0);
		}

		public static string Text3021()
		{
			return Cache[3021] ?? DecodeString(3021, 791579, 0);
		}

		public static string GetString3044()
		{
			return Cache[3044] ?? DecodeString(3044, 791579, 0);
		}

		public static string GetString3049()
		{
			return Cache[3049] ?? DecodeString(3049, 791579, 0);
		}

		public static string Text3049()
		{
			return Cache[3049] ?? DecodeString(3049, 791579, 0);
		}

		public static string Text3051()
		{
			return Cache[3051] ?? DecodeString(3051, 791579, 0);
		}

		public static string GetString3107()
		{
			return Cache[3107] ?? DecodeString(3107, 791579, 0);
		}

		public static string Text3110()
		{
			return Cache[3110] ?? DecodeString(3110, 791579, 0);
		}

		public static string GetString3119()
		{
			return Cache[3119] ?? DecodeString(3119, 791579, 0);
		}

		public static string GetString3133()
		{
			return Cache[3133] ?? DecodeString(3133, 791579, 0);
		}

		public static string GetString3203()
		{
			return Cache[3203] ?? DecodeString(3203, 791579, 0);
		}

		public static string GetString3221()
		{
			return Cache[3221] ?? DecodeString(3221, 791579, 0);
		}

		public static string GetString3234()
		{
			return Cache[3234] ?? DecodeString(3234, 791579, 0);
		}

		public static string GetString3265()
		{
			return Cache[3265] ?? DecodeString(3265, 791579, 0);
		}

		public static string Text3265()
		{
			return Cache[3265] ?? DecodeString(3265, 791579, 0);
		}

		public static string GetString3296()
		{
			return Cache[3296] ?? DecodeString(3296, 791579, 0);
		}

		public static string Text3300()
		{
			return Cache[3300] ?? DecodeString(3300, 791579, 0);
		}

		public static string GetString3317()
		{
			return Cache[3317] ?? DecodeString(3317, 791579, 0);
		}

		public static string Text3317()
		{
			return Cache[3317] ?? DecodeString(3317, 791579, 0);
		}

		public static string GetString3346()
		{
			return Cache[3346] ?? DecodeString(3346, 791579, 0);
		}

		public static string Text3354()
		{
			return Cache[3354] ?? DecodeString(3354, 791579, 0);
		}

		public static string Text3381()
		{
			return Cache[3381] ?? DecodeString(3381, 791579, 0);
		}

		public static string Text3382()
		{
			return Cache[3382] ?? DecodeString(3382, 791579, 0);
		}

		public static string GetString3395()
		{
			return Cache[3395] ?? DecodeString(3395, 791579, 0);
		}

		public static string GetString3409()
		{
			return Cache[3409] ?? DecodeString(3409, 791579, 0);
		}

		public static string GetString3410()
		{
			return Cache[3410] ?? DecodeString(3410, 791579, 0);
		}

		public static string GetString3419()
		{
			return Cache[3419] ?? DecodeString(3419, 791579, 0);
		}

		public static string GetString3422()
		{
			return Cache[3422] ?? DecodeString(3422, 791579, 0);
		}

		public static string GetString3423()
		{
			return Cache[3423] ?? DecodeString(3423, 791579, 0);
		}

		public static string GetString3433()
		{
			return Cache[3433] ?? DecodeString(3433, 791579, 0);
		}

		public static string Text3465()
		{
			return Cache[3465] ?? DecodeString(3465, 791579, 0);
		}

		public static string GetString3472()
		{
			return Cache[3472] ?? DecodeString(3472, 791579, 0);
		}

		public static string GetString3477()
		{
			return Cache[3477] ?? DecodeString(3477, 791579, 0);
		}

		public static string GetString3481()
		{
			return Cache[3481] ?? DecodeString(3481, 791579, 0);
		}

		public static string GetString3483()
		{
			return Cache[3483] ?? DecodeString(3483, 791579, 0);
		}

		public static string GetString3504()
		{
			return Cache[3504] ?? DecodeString(3504, 791579, 0);
		}

		public static string LoadString3504()
		{
			return Cache[3504] ?? DecodeString(3504, 791579, 0);
		}

		public static string Text3504()
		{
			return Cache[3504] ?? DecodeString(3504, 791579, 0);
		}

		public static string GetString3533()
		{
			return Cache[3533] ?? DecodeString(3533, 791579, 0);
		}

		public static string GetString3556()
		{
			return Cache[3556] ?? DecodeString(3556, 791579, 0);
		}

		public static string GetString3560()
		{
			return Cache[3560] ?? DecodeString(3560, 791579, 0);
		}

		public static string GetString3563()
		{
			return Cache[3563] ?? DecodeString(3563, 791579, 0);
		}

		public static string GetString3572()
		{
			return Cache[3572] ?? DecodeString(3572, 791579, 0);
		}

		public static string GetString3595()
		{
			return Cache[3595] ?? DecodeString(3595, 791579, 0);
		}

		public static string GetString3598()
		{
			return Cache[3598] ?? DecodeString(3598, 791579, 0);
		}

		public static string GetString3599()
		{
			return Cache[3599] ?? DecodeString(3599, 791579, 0);
		}

		public static string GetString3625()
		{
			return Cache[3625] ?? DecodeString(3625, 791579, 0);
		}

		public static string GetString3630()
		{
			return Cache[3630] ?? DecodeString(3630, 791579, 0);
		}

		public static string GetString3637()
		{
			return Cache[3637] ?? DecodeString(3637, 791579, 0);
		}

		public static string GetString3665()
		{
			return Cache[3665] ?? DecodeString(3665, 791579, 0);
		}

		public static string Text3665()
		{
			return Cache[3665] ?? DecodeString(3665, 791579, 0);
		}

		public static string Text3670()
		{
			return Cache[3670] ?? DecodeString(3670, 791579, 0);
		}

		public static string GetString3678()
		{
			return Cache[3678] ?? DecodeString(3678, 791579, 0);
		}

		public static string GetString3703()
		{
			return Cache[3703] ?? DecodeString(3703, 791579, 0);
		}

		public static string Text3740()
		{
			return Cache[3740] ?? DecodeString(3740, 791579, 0);
		}

		public static string GetString3787()
		{
			return Cache[3787] ?? DecodeString(3787, 791579, 0);
		}

		public static string Text3787()
		{
			return Cache[3787] ?? DecodeString(3787, 791579, 0);
		}

		public static string Text3807()
		{
			return Cache[3807] ?? DecodeString(3807, 791579, 0);
		}

		public static string Text3892()
		{
			return Cache[3892] ?? DecodeString(3892, 791579, 0);
		}

		public static string GetString3908()
		{
			return Cache[3908] ?? DecodeString(3908, 791579, 0);
		}

		public static string GetString3909()
		{
			return Cache[3909] ?? DecodeString(3909, 791579, 0);
		}

		public static string Text3918()
		{
			return Cache[3918] ?? DecodeString(3918, 791579, 0);
		}

		public static string Text3953()
		{
			return Cache[3953] ?? DecodeString(3953, 791579, 0);
		}

		public static string GetString3961()
		{
			return Cache[3961] ?? DecodeString(3961, 791579, 0);
		}

		public static string Text3975()
		{
			return Cache[3975] ?? DecodeString(3975, 791579, 0);
		}

		public static string Text3976()
		{
			return Cache[3976] ?? DecodeString(3976, 791579, 0);
		}

		public static string GetString3996()
		{
			return Cache[3996] ?? DecodeString(3996, 791579, 0);
		}

		public static string Text4000()
		{
			return Cache[4000] ?? DecodeString(4000, 791579, 0);
		}

		public static string Text4017()
		{
			return Cache[4017] ?? DecodeString(4017, 791579, 0);
		}

		public static string GetString4019()
		{
			return Cache[4019] ?? DecodeString(4019, 791579, 0);
		}

		public static string Text4025()
		{
			return Cache[4025] ?? DecodeString(4025, 791579, 0);
		}

		public static string Text4096()
		{
			return Cache[4096] ?? DecodeString(4096, 791579, 0);
		}

		public static string Text4102()
		{
			return Cache[4102] ?? DecodeString(4102, 791579, 0);
		}

		public static string Text4119()
		{
			return Cache[4119] ?? DecodeString(4119, 791579, 0);
		}

		public static string Text4124()
		{
			return Cache[4124] ?? DecodeString(4124, 791579, 0);
		}

		public static string GetString4131()
		{
			return Cache[4131] ?? DecodeString(4131, 791579, 0);
		}

		public static string Text4131()
		{
			return Cache[4131] ?? DecodeString(4131, 791579, 0);
		}

		public static string GetString4132()
		{
			return Cache[4132] ?? DecodeString(4132, 791579, 0);
		}

		public static string Text4132()
		{
			return Cache[4132] ?? DecodeString(4132, 791579, 0);
		}

		public static string GetString4133()
		{
			return Cache[4133] ?? DecodeString(4133, 791579, 0);
		}

		public static string Text4133()
		{
			return Cache[4133] ?? DecodeString(4133, 791579, 0);
		}

		public static string Text4137()
		{
			return Cache[4137] ?? DecodeString(4137, 791579, 0);
		}

		public static string GetString4145()
		{
			return Cache[4145] ?? DecodeString(4145, 791579, 0);
		}

		public static string LoadString4228()
		{
			return Cache[4228] ?? DecodeString(4228, 791579, 0);
		}

		public static string LoadString4229()
		{
			return Cache[4229] ?? DecodeString(4229, 791579, 0);
		}

		public static string GetString4263()
		{
			return Cache[4263] ?? DecodeString(4263, 791579, 0);
		}

		public static string GetString4278()
		{
			return Cache[4278] ?? DecodeString(4278, 791579, 0);
		}

		public static string GetString4280()
		{
			return Cache[4280] ?? DecodeString(4280, 791579, 0);
		}

		public static string GetString4283()
		{
			return Cache[4283] ?? DecodeString(4283, 791579, 0);
		}

		public static string Text4283()
		{
			return Cache[4283] ?? DecodeString(4283, 791579, 0);
		}

		public static string Text4284()
		{
			return Cache[4284] ?? DecodeString(4284, 791579, 0);
		}

		public static string GetString4294()
		{
			return Cache[4294] ?? DecodeString(4294, 791579, 0);
		}

		public static string Text4294()
		{
			return Cache[4294] ?? DecodeString(4294, 791579, 0);
		}

		public static string Text4337()
		{
			return Cache[4337] ?? DecodeString(4337, 791579, 0);
		}

		public static string GetString4350()
		{
			return Cache[4350] ?? DecodeString(4350, 791579, 0);
		}

		public static string GetString4370()
		{
			return Cache[4370] ?? DecodeString(4370, 791579, 0);
		}

		public static string Text4530()
		{
			return Cache[4530] ?? DecodeString(4530, 791579, 0);
		}

		public static string Text4555()
		{
			return Cache[4555] ?? DecodeString(4555, 791579, 0);
		}

		public static string GetString4577()
		{
			return Cache[4577] ?? DecodeString(4577, 791579, 0);
		}

		public static string Text4577()
		{
			return Cache[4577] ?? DecodeString(4577, 791579, 0);
		}

		public static string GetString4590()
		{
			return Cache[4590] ?? DecodeString(4590, 791579, 0);
		}

		public static string GetString4623()
		{
			return Cache[4623] ?? DecodeString(4623, 791579, 0);
		}

		public static string GetString4625()
		{
			return Cache[4625] ?? DecodeString(4625, 791579, 0);
		}

		public static string GetString4628()
		{
			return Cache[4628] ?? DecodeString(4628, 791579, 0);
		}

		public static string GetString4631()
		{
			return Cache[4631] ?? DecodeString(4631, 791579, 0);
		}

		public static string GetString4660()
		{
			return Cache[4660] ?? DecodeString(4660, 791579, 0);
		}

		public static string Text4662()
		{
			return Cache[4662] ?? DecodeString(4662, 791579, 0);
		}

		public static string Text4689()
		{
			return Cache[4689] ?? DecodeString(4689, 791579, 0);
		}

		public static string GetString4717()
		{
			return Cache[4717] ?? DecodeString(4717, 791579, 0);
		}

		public static string GetString4753()
		{
			return Cache[4753] ?? DecodeString(4753, 791579, 0);
		}

		public static string GetString4877()
		{
			return Cache[4877] ?? DecodeString(4877, 791579, 0);
		}

		public static string GetString4908()
		{
			return Cache[4908] ?? DecodeString(4908, 791579, 0);
		}

		public static string Text4922()
		{
			return Cache[4922] ?? DecodeString(4922, 791579, 0);
		}

		public static string GetString5039()
		{
			return Cache[5039] ?? DecodeString(5039, 791579, 0);
		}

		public static string Text5039()
		{
			return Cache[5039] ?? DecodeString(5039, 791579, 0);
		}

		public static string GetString5047()
		{
			return Cache[5047] ?? DecodeString(5047, 791579, 0);
		}

		public static string Text5047()
		{
			return Cache[5047] ?? DecodeString(5047, 791579, 0);
		}

		public static string GetString5048()
		{
			return Cache[5048] ?? DecodeString(5048, 791579, 0);
		}

		public static string GetString5081()
		{
			return Cache[5081] ?? DecodeString(5081, 791579, 0);
		}

		public static string Text5088()
		{
			return Cache[5088] ?? DecodeString(5088, 791579, 0);
		}

		public static string GetString5131()
		{
			return Cache[5131] ?? DecodeString(5131, 791579, 0);
		}

		public static string GetString5132()
		{
			return Cache[5132] ?? DecodeString(5132, 791579, 0);
		}

		public static string GetString5135()
		{
			return Cache[5135] ?? DecodeString(5135, 791579, 0);
		}

		public static string GetString5170()
		{
			return Cache[5170] ?? DecodeString(5170, 791579, 0);
		}

		public static string GetString5172()
		{
			return Cache[5172] ?? DecodeString(5172, 791579, 0);
		}

		public static string GetString5200()
		{
			return Cache[5200] ?? DecodeString(5200, 791579, 0);
		}

		public static string Text5230()
		{
			return Cache[5230] ?? DecodeString(5230, 791579, 0);
		}

		public static string GetString5231()
		{
			return Cache[5231] ?? DecodeString(5231, 791579, 0);
		}

		public static string GetString5271()
		{
			return Cache[5271] ?? DecodeString(5271, 791579, 0);
		}

		public static string GetString5273()
		{
			return Cache[5273] ?? DecodeString(5273, 791579, 0);
		}

		public static string Text5313()
		{
			return Cache[5313] ?? DecodeString(5313, 791579, 0);
		}

		public static string GetString5316()
		{
			return Cache[5316] ?? DecodeString(5316, 791579, 0);
		}

		public static string Text5352()
		{
			return Cache[5352] ?? DecodeString(5352, 791579, 0);
		}

		public static string Text5415()
		{
			return Cache[5415] ?? DecodeString(5415, 791579, 0);
		}

		public static string GetString5429()
		{
			return Cache[5429] ?? DecodeString(5429, 791579, 0);
		}

		public static string Text5429()
		{
			return Cache[5429] ?? DecodeString(5429, 791579, 0);
		}

		public static string GetString5486()
		{
			return Cache[5486] ?? DecodeString(5486, 791579, 0);
		}

		public static string Text5492()
		{
			return Cache[5492] ?? DecodeString(5492, 791579, 0);
		}

		public static string GetString5531()
		{
			return Cache[5531] ?? DecodeString(5531, 791579, 0);
		}

		public static string GetString5537()
		{
			return Cache[5537] ?? DecodeString(5537, 791579, 0);
		}

		public static string GetString5538()
		{
			return Cache[5538] ?? DecodeString(5538, 791579, 0);
		}

		public static string Text5554()
		{
			return Cache[5554] ?? DecodeString(5554, 791579, 0);
		}

		public static string GetString5558()
		{
			return Cache[5558] ?? DecodeString(5558, 791579, 0);
		}

		public static string Text5562()
		{
			return Cache[5562] ?? DecodeString(5562, 791579, 0);
		}

		public static string Text5604()
		{
			return Cache[5604] ?? DecodeString(5604, 791579, 0);
		}

		public static string GetString5605()
		{
			return Cache[5605] ?? DecodeString(5605, 791579, 0);
		}

		public static string Text5605()
		{
			return Cache[5605] ?? DecodeString(5605, 791579, 0);
		}

		public static string Text5609()
		{
			return Cache[5609] ?? DecodeString(5609, 791579, 0);
		}

		public static string Text5610()
		{
			return Cache[5610] ?? DecodeString(5610, 791579, 0);
		}

		public static string Text5611()
		{
			return Cache[5611] ?? DecodeString(5611, 791579, 0);
		}

		public static string Text5612()
		{
			return Cache[5612] ?? DecodeString(5612, 791579, 0);
		}

		public static string Text5613()
		{
			return Cache[5613] ?? DecodeString(5613, 791579, 0);
		}

		public static string Text5614()
		{
			return Cache[5614] ?? DecodeString(5614, 791579, 0);
		}

		public static string Text5615()
		{
			return Cache[5615] ?? DecodeString(5615, 791579, 0);
		}

		public static string Text5616()
		{
			return Cache[5616] ?? DecodeString(5616, 791579, 0);
		}

		public static string Text5617()
		{
			return Cache[5617] ?? DecodeString(5617, 791579, 0);
		}

		public static string Text5618()
		{
			return Cache[5618] ?? DecodeString(5618, 791579, 0);
		}

		public static string Text5619()
		{
			return Cache[5619] ?? DecodeString(5619, 791579, 0);
		}

		public static string GetString5620()
		{
			return Cache[5620] ?? DecodeString(5620, 791579, 0);
		}

		public static string Text5620()
		{
			return Cache[5620] ?? DecodeString(5620, 791579, 0);
		}

		public static string Text5621()
		{
			return Cache[5621] ?? DecodeString(5621, 791579, 0);
		}

		public static string Text5622()
		{
			return Cache[5622] ?? DecodeString(5622, 791579, 0);
		}

		public static string Text5623()
		{
			return Cache[5623] ?? DecodeString(5623, 791579, 0);
		}

		public static string Text5624()
		{
			return Cache[5624] ?? DecodeString(5624, 791579, 0);
		}

		public static string Text5625()
		{
			return Cache[5625] ?? DecodeString(5625, 791579, 0);
		}

		public static string Text5626()
		{
			return Cache[5626] ?? DecodeString(5626, 791579, 0);
		}

		public static string Text5627()
		{
			return Cache[5627] ?? DecodeString(5627, 791579, 0);
		}

		public static string Text5628()
		{
			return Cache[5628] ?? DecodeString(5628, 791579, 0);
		}

		public static string Text5629()
		{
			return Cache[5629] ?? DecodeString(5629, 791579, 0);
		}

		public static string Text5630()
		{
			return Cache[5630] ?? DecodeString(5630, 791579, 0);
		}

		public static string Text5631()
		{
			return Cache[5631] ?? DecodeString(5631, 791579, 0);
		}

		public static string Text5632()
		{
			return Cache[5632] ?? DecodeString(5632, 791579, 0);
		}

		public static string Text5633()
		{
			return Cache[5633] ?? DecodeString(5633, 791579, 0);
		}

		public static string Text5634()
		{
			return Cache[5634] ?? DecodeString(5634, 791579, 0);
		}

		public static string Text5635()
		{
			return Cache[5635] ?? DecodeString(5635, 791579, 0);
		}

		public static string Text5636()
		{
			return Cache[5636] ?? DecodeString(5636, 791579, 0);
		}

		public static string Text5637()
		{
			return Cache[5637] ?? DecodeString(5637, 791579, 0);
		}

		public static string Text5638()
		{
			return Cache[5638] ?? DecodeString(5638, 791579, 0);
		}

		public static string Text5639()
		{
			return Cache[5639] ?? DecodeString(5639, 791579, 0);
		}

		public static string Text5640()
		{
			return Cache[5640] ?? DecodeString(5640, 791579, 0);
		}

		public static string Text5641()
		{
			return Cache[5641] ?? DecodeString(5641, 791579, 0);
		}

		public static string Text5642()
		{
			return Cache[5642] ?? DecodeString(5642, 791579, 0);
		}

		public static string Text5643()
		{
			return Cache[5643] ?? DecodeString(5643, 791579, 0);
		}

		public static string Text5644()
		{
			return Cache[5644] ?? DecodeString(5644, 791579, 0);
		}

		public static string Text5645()
		{
			return Cache[5645] ?? DecodeString(5645, 791579, 0);
		}

		public static string Text5646()
		{
			return Cache[5646] ?? DecodeString(5646, 791579, 0);
		}

		public static string Text5647()
		{
			return Cache[5647] ?? DecodeString(5647, 791579, 0);
		}

		public static string Text5751()
		{
			return Cache[5751] ?? DecodeString(5751, 791579, 0);
		}

		public static string GetString5818()
		{
			return Cache[5818] ?? DecodeString(5818, 791579, 0);
		}

		public static string LookupString5818()
		{
			return Cache[5818] ?? DecodeString(5818, 791579, 0);
		}

		public static string Text5818()
		{
			return Cache[5818] ?? DecodeString(5818, 791579, 0);
		}

		public static string GetString5821()
		{
			return Cache[5821] ?? DecodeString(5821, 791579, 0);
		}

		public static string GetString5822()
		{
			return Cache[5822] ?? DecodeString(5822, 791579, 0);
		}

		public static string GetString5834()
		{
			return Cache[5834] ?? DecodeString(5834, 791579, 0);
		}

		public static string GetString5843()
		{
			return Cache[5843] ?? DecodeString(5843, 791579, 0);
		}

		public static string Text5843()
		{
			return Cache[5843] ?? DecodeString(5843, 791579, 0);
		}

		public static string GetString5852()
		{
			return Cache[5852] ?? DecodeString(5852, 791579, 0);
		}

		public static string GetString5857()
		{
			return Cache[5857] ?? DecodeString(5857, 791579, 0);
		}

		public static string Text5899()
		{
			return Cache[5899] ?? DecodeString(5899, 791579, 0);
		}

		public static string GetString5938()
		{
			return Cache[5938] ?? DecodeString(5938, 791579, 0);
		}

		public static string GetString5939()
		{
			return Cache[5939] ?? DecodeString(5939, 791579, 0);
		}

		public static string GetString5960()
		{
			return Cache[5960] ?? DecodeString(5960, 791579, 0);
		}

		public static string GetString6016()
		{
			return Cache[6016] ?? DecodeString(6016, 791579, 0);
		}

		public static string GetString6109()
		{
			return Cache[6109] ?? DecodeString(6109, 791579, 0);
		}

		public static string GetString6110()
		{
			return Cache[6110] ?? DecodeString(6110, 791579, 0);
		}

		public static string Text6110()
		{
			return Cache[6110] ?? DecodeString(6110, 791579, 0);
		}

		public static string Text6114()
		{
			return Cache[6114] ?? DecodeString(6114, 791579, 0);
		}

		public static string GetString6134()
		{
			return Cache[6134] ?? DecodeString(6134, 791579, 0);
		}

		public static string GetString6138()
		{
			return Cache[6138] ?? DecodeString(6138, 791579, 0);
		}

		public static string GetString6171()
		{
			return Cache[6171] ?? DecodeString(6171, 791579, 0);
		}

		public static string GetString6172()
		{
			return Cache[6172] ?? DecodeString(6172, 791579, 0);
		}

		public static string GetString6173()
		{
			return Cache[6173] ?? DecodeString(6173, 791579, 0);
		}

		public static string GetString6174()
		{
			return Cache[6174] ?? DecodeString(6174, 791579, 0);
		}

		public static string GetString6175()
		{
			return Cache[6175] ?? DecodeString(6175, 791579, 0);
		}

		public static string GetString6176()
		{
			return Cache[6176] ?? DecodeString(6176, 791579, 0);
		}

		public static string GetString6177()
		{
			return Cache[6177] ?? DecodeString(6177, 791579, 0);
		}

		public static string GetString6178()
		{
			return Cache[6178] ?? DecodeString(6178, 791579, 0);
		}

		public static string GetString6179()
		{
			return Cache[6179] ?? DecodeString(6179, 791579, 0);
		}

		public static string GetString6180()
		{
			return Cache[6180] ?? DecodeString(6180, 791579, 0);
		}

		public static string GetString6181()
		{
			return Cache[6181] ?? DecodeString(6181, 791579, 0);
		}

		public static string GetString6182()
		{
			return Cache[6182] ?? DecodeString(6182, 791579, 0);
		}

		public static string GetString6183()
		{
			return Cache[6183] ?? DecodeString(6183, 791579, 0);
		}

		public static string GetString6184()
		{
			return Cache[6184] ?? DecodeString(6184, 791579, 0);
		}

		public static string GetString6185()
		{
			return Cache[6185] ?? DecodeString(6185, 791579, 0);
		}

		public static string GetString6186()
		{
			return Cache[6186] ?? DecodeString(6186, 791579, 0);
		}

		public static string GetString6187()
		{
			return Cache[6187] ?? DecodeString(6187, 791579, 0);
		}

		public static string GetString6188()
		{
			return Cache[6188] ?? DecodeString(6188, 791579, 0);
		}

		public static string GetString6189()
		{
			return Cache[6189] ?? DecodeString(6189, 791579, 0);
		}

		public static string GetString6190()
		{
			return Cache[6190] ?? DecodeString(6190, 791579, 0);
		}

		public static string GetString6191()
		{
			return Cache[6191] ?? DecodeString(6191, 791579, 0);
		}

		public static string GetString6192()
		{
			return Cache[6192] ?? DecodeString(6192, 791579, 0);
		}

		public static string GetString6193()
		{
			return Cache[6193] ?? DecodeString(6193, 791579, 0);
		}

		public static string GetString6194()
		{
			return Cache[6194] ?? DecodeString(6194, 791579, 0);
		}

		public static string GetString6195()
		{
			return Cache[6195] ?? DecodeString(6195, 791579, 0);
		}

		public static string GetString6196()
		{
			return Cache[6196] ?? DecodeString(6196, 791579, 0);
		}

		public static string GetString6197()
		{
			return Cache[6197] ?? DecodeString(6197, 791579, 0);
		}

		public static string GetString6198()
		{
			return Cache[6198] ?? DecodeString(6198, 791579, 0);
		}

		public static string GetString6199()
		{
			return Cache[6199] ?? DecodeString(6199, 791579, 0);
		}

		public static string GetString6200()
		{
			return Cache[6200] ?? DecodeString(6200, 791579, 0);
		}

		public static string GetString6201()
		{
			return Cache[6201] ?? DecodeString(6201, 791579, 0);
		}

		public static string GetString6202()
		{
			return Cache[6202] ?? DecodeString(6202, 791579, 0);
		}

		public static string GetString6203()
		{
			return Cache[6203] ?? DecodeString(6203, 791579, 0);
		}

		public static string GetString6204()
		{
			return Cache[6204] ?? DecodeString(6204, 791579, 0);
		}

		public static string GetString6205()
		{
			return Cache[6205] ?? DecodeString(6205, 791579, 0);
		}

		public static string GetString6206()
		{
			return Cache[6206] ?? DecodeString(6206, 791579, 0);
		}

		public static string GetString6207()
		{
			return Cache[6207] ?? DecodeString(6207, 791579, 0);
		}

		public static string GetString6208()
		{
			return Cache[6208] ?? DecodeString(6208, 791579, 0);
		}

		public static string GetString6209()
		{
			return Cache[6209] ?? DecodeString(6209, 791579, 0);
		}

		public static string GetString6210()
		{
			return Cache[6210] ?? DecodeString(6210, 791579, 0);
		}

		public static string GetString6211()
		{
			return Cache[6211] ?? DecodeString(6211, 791579, 0);
		}

		public static string GetString6212()
		{
			return Cache[6212] ?? DecodeString(6212, 791579, 0);
		}

		public static string GetString6213()
		{
			return Cache[6213] ?? DecodeString(6213, 791579, 0);
		}

		public static string GetString6214()
		{
			return Cache[6214] ?? DecodeString(6214, 791579, 0);
		}

		public static string GetString6215()
		{
			return Cache[6215] ?? DecodeString(6215, 791579, 0);
		}

		public static string GetString6259()
		{
			return Cache[6259] ?? DecodeString(6259, 791579, 0);
		}

		public static string GetString6274()
		{
			return Cache[6274] ?? DecodeString(6274, 791579, 0);
		}

		public static string GetString6275()
		{
			return Cache[6275] ?? DecodeString(6275, 791579, 0);
		}

		public static string GetString6276()
		{
			return Cache[6276] ?? DecodeString(6276, 791579, 0);
		}

		public static string GetString6277()
		{
			return Cache[6277] ?? DecodeString(6277, 791579, 0);
		}

		public static string GetString6278()
		{
			return Cache[6278] ?? DecodeString(6278, 791579, 0);
		}

		public static string GetString6279()
		{
			return Cache[6279] ?? DecodeString(6279, 791579, 0);
		}

		public static string GetString6280()
		{
			return Cache[6280] ?? DecodeString(6280, 791579, 0);
		}

		public static string GetString6281()
		{
			return Cache[6281] ?? DecodeString(6281, 791579, 0);
		}

		public static string GetString6282()
		{
			return Cache[6282] ?? DecodeString(6282, 791579, 0);
		}

		public static string GetString6283()
		{
			return Cache[6283] ?? DecodeString(6283, 791579, 0);
		}

		public static string GetString6284()
		{
			return Cache[6284] ?? DecodeString(6284, 791579, 0);
		}

		public static string GetString6285()
		{
			return Cache[6285] ?? DecodeString(6285, 791579, 0);
		}

		public static string GetString6286()
		{
			return Cache[6286] ?? DecodeString(6286, 791579, 0);
		}

		public static string GetString6287()
		{
			return Cache[6287] ?? DecodeString(6287, 791579, 0);
		}

		public static string GetString6288()
		{
			return Cache[6288] ?? DecodeString(6288, 791579, 0);
		}

		public static string GetString6289()
		{
			return Cache[6289] ?? DecodeString(6289, 791579, 0);
		}

		public static string GetString6290()
		{
			return Cache[6290] ?? DecodeString(6290, 791579, 0);
		}

		public static string GetString6291()
		{
			return Cache[6291] ?? DecodeString(6291, 791579, 0);
		}

		public static string GetString6292()
		{
			return Cache[6292] ?? DecodeString(6292, 791579, 0);
		}

		public static string GetString6293()
		{
			return Cache[6293] ?? DecodeString(6293, 791579, 0);
		}

		public static string GetString6294()
		{
			return Cache[6294] ?? DecodeString(6294, 791579, 0);
		}

		public static string GetString6295()
		{
			return Cache[6295] ?? DecodeString(6295, 791579, 0);
		}

		public static string GetString6296()
		{
			return Cache[6296] ?? DecodeString(6296, 791579, 0);
		}

		public static string GetString6297()
		{
			return Cache[6297] ?? DecodeString(6297, 791579, 0);
		}

		public static string GetString6298()
		{
			return Cache[6298] ?? DecodeString(6298, 791579, 0);
		}

		public static string GetString6299()
		{
			return Cache[6299] ?? DecodeString(6299, 791579, 0);
		}

		public static string GetString6300()
		{
			return Cache[6300] ?? DecodeString(6300, 791579, 0);
		}

		public static string GetString6301()
		{
			return Cache[6301] ?? DecodeString(6301, 791579, 0);
		}

		public static string GetString6302()
		{
			return Cache[6302] ?? DecodeString(6302, 791579, 0);
		}

		public static string GetString6303()
		{
			return Cache[6303] ?? DecodeString(6303, 791579, 0);
		}

		public static string GetString6304()
		{
			return Cache[6304] ?? DecodeString(6304, 791579, 0);
		}

		public static string GetString6305()
		{
			return Cache[6305] ?? DecodeString(6305, 791579, 0);
		}

		public static string LoadString6305()
		{
			return Cache[6305] ?? DecodeString(6305, 791579, 0);
		}

		public static string LookupString6305()
		{
			return Cache[6305] ?? DecodeString(6305, 791579, 0);
		}

		public static string GetString6306()
		{
			return Cache[6306] ?? DecodeString(6306, 791579, 0);
		}

		public static string GetString6307()
		{
			return Cache[6307] ?? DecodeString(6307, 791579, 0);
		}

		public static string GetString6308()
		{
			return Cache[6308] ?? DecodeString(6308, 791579, 0);
		}

		public static string GetString6309()
		{
			return Cache[6309] ?? DecodeString(6309, 791579, 0);
		}

		public static string GetString6310()
		{
			return Cache[6310] ?? DecodeString(6310, 791579, 0);
		}

		public static string GetString6311()
		{
			return Cache[6311] ?? DecodeString(6311, 791579, 0);
		}

		public static string GetString6312()
		{
			return Cache[6312] ?? DecodeString(6312, 791579, 0);
		}

		public static string GetString6313()
		{
			return Cache[6313] ?? DecodeString(6313, 791579, 0);
		}

		public static string GetString6314()
		{
			return Cache[6314] ?? DecodeString(6314, 791579, 0);
		}

		public static string GetString6315()
		{
			return Cache[6315] ?? DecodeString(6315, 791579, 0);
		}

		public static string GetString6316()
		{
			return Cache[6316] ?? DecodeString(6316, 791579, 0);
		}

		public static string GetString6317()
		{
			return Cache[6317] ?? DecodeString(6317, 791579, 0);
		}

		public static string GetString6318()
		{
			return Cache[6318] ?? DecodeString(6318, 791579, 0);
		}

		public static string GetString6319()
		{
			return Cache[6319] ?? DecodeString(6319, 791579, 0);
		}

		public static string GetString6320()
		{
			return Cache[6320] ?? DecodeString(6320, 791579, 0);
		}

		public static string GetString6321()
		{
			return Cache[6321] ?? DecodeString(6321, 791579, 0);
		}

		public static string GetString6322()
		{
			return Cache[6322] ?? DecodeString(6322, 791579, 0);
		}

		public static string GetString6323()
		{
			return Cache[6323] ?? DecodeString(6323, 791579, 0);
		}

		public static string GetString6324()
		{
			return Cache[6324] ?? DecodeString(6324, 791579, 0);
		}

		public static string GetString6325()
		{
			return Cache[6325] ?? DecodeString(6325, 791579, 0);
		}

		public static string GetString6326()
		{
			return Cache[6326] ?? DecodeString(6326, 791579, 0);
		}

		public static string GetString6327()
		{
			return Cache[6327] ?? DecodeString(6327, 791579, 0);
		}

		public static string GetString6328()
		{
			return Cache[6328] ?? DecodeString(6328, 791579, 0);
		}

		public static string GetString6329()
		{
			return Cache[6329] ?? DecodeString(6329, 791579, 0);
		}

		public static string GetString6330()
		{
			return Cache[6330] ?? DecodeString(6330, 791579, 0);
		}

		public static string GetString6331()
		{
			return Cache[6331] ?? DecodeString(6331, 791579, 0);
		}

		public static string GetString6332()
		{
			return Cache[6332] ?? DecodeString(6332, 791579, 0);
		}

		public static string GetString6333()
		{
			return Cache[6333] ?? DecodeString(6333, 791579, 0);
		}

		public static string GetString6334()
		{
			return Cache[6334] ?? DecodeString(6334, 791579, 0);
		}

		public static string GetString6335()
		{
			return Cache[6335] ?? DecodeString(6335, 791579, 0);
		}

		public static string GetString6336()
		{
			return Cache[6336] ?? DecodeString(6336, 791579, 0);
		}

		public static string GetString6337()
		{
			return Cache[6337] ?? DecodeString(6337, 791579, 0);
		}

		public static string GetString6338()
		{
			return Cache[6338] ?? DecodeString(6338, 791579, 0);
		}

		public static string GetString6339()
		{
			return Cache[6339] ?? DecodeString(6339, 791579, 0);
		}

		public static string GetString6340()
		{
			return Cache[6340] ?? DecodeString(6340, 791579, 0);
		}

		public static string GetString6341()
		{
			return Cache[6341] ?? DecodeString(6341, 791579, 0);
		}

		public static string GetString6342()
		{
			return Cache[6342] ?? DecodeString(6342, 791579, 0);
		}

		public static string GetString6343()
		{
			return Cache[6343] ?? DecodeString(6343, 791579, 0);
		}

		public static string GetString6344()
		{
			return Cache[6344] ?? DecodeString(6344, 791579, 0);
		}

		public static string GetString6345()
		{
			return Cache[6345] ?? DecodeString(6345, 791579, 0);
		}

		public static string GetString6346()
		{
			return Cache[6346] ?? DecodeString(6346, 791579, 0);
		}

		public static string GetString6347()
		{
			return Cache[6347] ?? DecodeString(6347, 791579, 0);
		}

		public static string GetString6348()
		{
			return Cache[6348] ?? DecodeString(6348, 791579, 0);
		}

		public static string GetString6349()
		{
			return Cache[6349] ?? DecodeString(6349, 791579, 0);
		}

		public static string GetString6350()
		{
			return Cache[6350] ?? DecodeString(6350, 791579, 0);
		}

		public static string GetString6351()
		{
			return Cache[6351] ?? DecodeString(6351, 791579, 0);
		}

		public static string GetString6352()
		{
			return Cache[6352] ?? DecodeString(6352, 791579, 0);
		}

		public static string GetString6353()
		{
			return Cache[6353] ?? DecodeString(6353, 791579, 0);
		}

		public static string GetString6354()
		{
			return Cache[6354] ?? DecodeString(6354, 791579, 0);
		}

		public static string GetString6355()
		{
			return Cache[6355] ?? DecodeString(6355, 791579, 0);
		}

		public static string GetString6356()
		{
			return Cache[6356] ?? DecodeString(6356, 791579, 0);
		}

		public static string GetString6357()
		{
			return Cache[6357] ?? DecodeString(6357, 791579, 0);
		}

		public static string GetString6358()
		{
			return Cache[6358] ?? DecodeString(6358, 791579, 0);
		}

		public static string GetString6359()
		{
			return Cache[6359] ?? DecodeString(6359, 791579, 0);
		}

		public static string GetString6360()
		{
			return Cache[6360] ?? DecodeString(6360, 791579, 0);
		}

		public static string GetString6361()
		{
			return Cache[6361] ?? DecodeString(6361, 791579, 0);
		}

		public static string GetString6362()
		{
			return Cache[6362] ?? DecodeString(6362, 791579, 0);
		}

		public static string GetString6363()
		{
			return Cache[6363] ?? DecodeString(6363, 791579, 0);
		}

		public static string GetString6364()
		{
			return Cache[6364] ?? DecodeString(6364, 791579, 0);
		}

		public static string GetString6365()
		{
			return Cache[6365] ?? DecodeString(6365, 791579, 0);
		}

		public static string GetString6366()
		{
			return Cache[6366] ?? DecodeString(6366, 791579, 0);
		}

		public static string GetString6367()
		{
			return Cache[6367] ?? DecodeString(6367, 791579, 0);
		}

		public static string GetString6368()
		{
			return Cache[6368] ?? DecodeString(6368, 791579, 0);
		}

		public static string GetString6369()
		{
			return Cache[6369] ?? DecodeString(6369, 791579, 0);
		}

		public static string GetString6370()
		{
			return Cache[6370] ?? DecodeString(6370, 791579, 0);
		}

		public static string GetString6371()
		{
			return Cache[6371] ?? DecodeString(6371, 791579, 0);
		}

		public static string GetString6372()
		{
			return Cache[6372] ?? DecodeString(6372, 791579, 0);
		}

		public static string GetString6373()
		{
			return Cache[6373] ?? DecodeString(6373, 791579, 0);
		}

		public static string GetString6374()
		{
			return Cache[6374] ?? DecodeString(6374, 791579, 0);
		}

		public static string GetString6375()
		{
			return Cache[6375] ?? DecodeString(6375, 791579, 0);
		}

		public static string GetString6376()
		{
			return Cache[6376] ?? DecodeString(6376, 791579, 0);
		}

		public static string GetString6377()
		{
			return Cache[6377] ?? DecodeString(6377, 791579, 0);
		}

		public static string GetString6378()
		{
			return Cache[6378] ?? DecodeString(6378, 791579, 0);
		}

		public static string GetString6379()
		{
			return Cache[6379] ?? DecodeString(6379, 791579, 0);
		}

		public static string GetString6380()
		{
			return Cache[6380] ?? DecodeString(6380, 791579, 0);
		}

		public static string GetString6381()
		{
			return Cache[6381] ?? DecodeString(6381, 791579, 0);
		}

		public static string GetString6382()
		{
			return Cache[6382] ?? DecodeString(6382, 791579, 0);
		}

		public static string GetString6383()
		{
			return Cache[6383] ?? DecodeString(6383, 791579, 0);
		}

		public static string GetString6384()
		{
			return Cache[6384] ?? DecodeString(6384, 791579, 0);
		}

		public static string GetString6385()
		{
			return Cache[6385] ?? DecodeString(6385, 791579, 0);
		}

		public static string GetString6386()
		{
			return Cache[6386] ?? DecodeString(6386, 791579, 0);
		}

		public static string Text6427()
		{
			return Cache[6427] ?? DecodeString(6427, 791579, 0);
		}

		public static string Text6431()
		{
			return Cache[6431] ?? DecodeString(6431, 791579, 0);
		}

		public static string Text6432()
		{
			return Cache[6432] ?? DecodeString(6432, 791579, 0);
		}

		public static string Text6438()
		{
			return Cache[6438] ?? DecodeString(6438, 791579, 0);
		}

		public static string Text6439()
		{
			return Cache[6439] ?? DecodeString(6439, 791579, 0);
		}

		public static string Text6440()
		{
			return Cache[6440] ?? DecodeString(6440, 791579, 0);
		}

		public static string Text6441()
		{
			return Cache[6441] ?? DecodeString(6441, 791579, 0);
		}

		public static string Text6442()
		{
			return Cache[6442] ?? DecodeString(6442, 791579, 0);
		}

		public static string Text6443()
		{
			return Cache[6443] ?? DecodeString(6443, 791579, 0);
		}

		public static string Text6444()
		{
			return Cache[6444] ?? DecodeString(6444, 791579, 0);
		}

		public static string Text6445()
		{
			return Cache[6445] ?? DecodeString(6445, 791579, 0);
		}

		public static string Text6446()
		{
			return Cache[6446] ?? DecodeString(6446, 791579, 0);
		}

		public static string Text6447()
		{
			return Cache[6447] ?? DecodeString(6447, 791579, 0);
		}

		public static string Text6448()
		{
			return Cache[6448] ?? DecodeString(6448, 791579, 0);
		}

		public static string Text6449()
		{
			return Cache[6449] ?? DecodeString(6449, 791579, 0);
		}

		public static string Text6450()
		{
			return Cache[6450] ?? DecodeString(6450, 791579, 0);
		}

		public static string Text6451()
		{
			return Cache[6451] ?? DecodeString(6451, 791579, 0);
		}

		public static string Text6452()
		{
			return Cache[6452] ?? DecodeString(6452, 791579, 0);
		}

		public static string Text6453()
		{
			return Cache[6453] ?? DecodeString(6453, 791579, 0);
		}

		public static string Text6454()
		{
			return Cache[6454] ?? DecodeString(6454, 791579, 0);
		}

		public static string Text6455()
		{
			return Cache[6455] ?? DecodeString(6455, 791579, 0);
		}

		public static string Text6456()
		{
			return Cache[6456] ?? DecodeString(6456, 791579, 0);
		}

		public static string Text6457()
		{
			return Cache[6457] ?? DecodeString(6457, 791579, 0);
		}

		public static string Text6458()
		{
			return Cache[6458] ?? DecodeString(6458, 791579, 0);
		}

		public static string Text6459()
		{
			return Cache[6459] ?? DecodeString(6459, 791579, 0);
		}

		public static string Text6460()
		{
			return Cache[6460] ?? DecodeString(6460, 791579, 0);
		}

		public static string Text6461()
		{
			return Cache[6461] ?? DecodeString(6461, 791579, 0);
		}

		public static string Text6462()
		{
			return Cache[6462] ?? DecodeString(6462, 791579, 0);
		}

		public static string Text6463()
		{
			return Cache[6463] ?? DecodeString(6463, 791579, 0);
		}

		public static string Text6464()
		{
			return Cache[6464] ?? DecodeString(6464, 791579, 0);
		}

		public static string Text6465()
		{
			return Cache[6465] ?? DecodeString(6465, 791579, 0);
		}

		public static string Text6466()
		{
			return Cache[6466] ?? DecodeString(6466, 791579, 0);
		}

		public static string Text6467()
		{
			return Cache[6467] ?? DecodeString(6467, 791579, 0);
		}

		public static string Text6468()
		{
			return Cache[6468] ?? DecodeString(6468, 791579, 0);
		}

		public static string Text6469()
		{
			return Cache[6469] ?? DecodeString(6469, 791579, 0);
		}

		public static string Text6470()
		{
			return Cache[6470] ?? DecodeString(6470, 791579, 0);
		}

		public static string Text6471()
		{
			return Cache[6471] ?? DecodeString(6471, 791579, 0);
		}

		public static string Text6472()
		{
			return Cache[6472] ?? DecodeString(6472, 791579, 0);
		}

		public static string Text6473()
		{
			return Cache[6473] ?? DecodeString(6473, 791579, 0);
		}

		public static string Text6474()
		{
			return Cache[6474] ?? DecodeString(6474, 791579, 0);
		}

		public static string Text6475()
		{
			return Cache[6475] ?? DecodeString(6475, 791579, 0);
		}

		public static string Text6476()
		{
			return Cache[6476] ?? DecodeString(6476, 791579, 0);
		}

		public static string Text6477()
		{
			return Cache[6477] ?? DecodeString(6477, 791579, 0);
		}

		public static string Text6478()
		{
			return Cache[6478] ?? DecodeString(6478, 791579, 0);
		}

		public static string Text6479()
		{
			return Cache[6479] ?? DecodeString(6479, 791579, 0);
		}

		public static string Text6480()
		{
			return Cache[6480] ?? DecodeString(6480, 791579, 0);
		}

		public static string GetString6481()
		{
			return Cache[6481] ?? DecodeString(6481, 791579, 0);
		}

		public static string Text6481()
		{
			return Cache[6481] ?? DecodeString(6481, 791579, 0);
		}

		public static string Text6482()
		{
			return Cache[6482] ?? DecodeString(6482, 791579, 0);
		}

		public static string Text6483()
		{
			return Cache[6483] ?? DecodeString(6483, 791579, 0);
		}

		public static string Text6484()
		{
			return Cache[6484] ?? DecodeString(6484, 791579, 0);
		}

		public static string Text6485()
		{
			return Cache[6485] ?? DecodeString(6485, 791579, 0);
		}

		public static string Text6486()
		{
			return Cache[6486] ?? DecodeString(6486, 791579, 0);
		}

		public static string Text6487()
		{
			return Cache[6487] ?? DecodeString(6487, 791579, 0);
		}

		public static string Text6488()
		{
			return Cache[6488] ?? DecodeString(6488, 791579, 0);
		}

		public static string Text6489()
		{
			return Cache[6489] ?? DecodeString(6489, 791579, 0);
		}

		public static string Text6490()
		{
			return Cache[6490] ?? DecodeString(6490, 791579, 0);
		}

		public static string Text6491()
		{
			return Cache[6491] ?? DecodeString(6491, 791579, 0);
		}

		public static string Text6492()
		{
			return Cache[6492] ?? DecodeString(6492, 791579, 0);
		}

		public static string Text6493()
		{
			return Cache[6493] ?? DecodeString(6493, 791579, 0);
		}

		public static string Text6494()
		{
			return Cache[6494] ?? DecodeString(6494, 791579, 0);
		}

		public static string Text6495()
		{
			return Cache[6495] ?? DecodeString(6495, 791579, 0);
		}

		public static string Text6496()
		{
			return Cache[6496] ?? DecodeString(6496, 791579, 0);
		}

		public static string Text6497()
		{
			return Cache[6497] ?? DecodeString(6497, 791579, 0);
		}

		public static string Text6498()
		{
			return Cache[6498] ?? DecodeString(6498, 791579, 0);
		}

		public static string Text6499()
		{
			return Cache[6499] ?? DecodeString(6499, 791579, 0);
		}

		public static string Text6500()
		{
			return Cache[6500] ?? DecodeString(6500, 791579, 0);
		}

		public static string Text6501()
		{
			return Cache[6501] ?? DecodeString(6501, 791579, 0);
		}

		public static string Text6502()
		{
			return Cache[6502] ?? DecodeString(6502, 791579, 0);
		}

		public static string Text6503()
		{
			return Cache[6503] ?? DecodeString(6503, 791579, 0);
		}

		public static string Text6504()
		{
			return Cache[6504] ?? DecodeString(6504, 791579, 0);
		}

		public static string Text6505()
		{
			return Cache[6505] ?? DecodeString(6505, 791579, 0);
		}

		public static string Text6506()
		{
			return Cache[6506] ?? DecodeString(6506, 791579, 0);
		}

		public static string Text6507()
		{
			return Cache[6507] ?? DecodeString(6507, 791579, 0);
		}

		public static string Text6508()
		{
			return Cache[6508] ?? DecodeString(6508, 791579, 0);
		}

		public static string Text6509()
		{
			return Cache[6509] ?? DecodeString(6509, 791579, 0);
		}

		public static string Text6510()
		{
			return Cache[6510] ?? DecodeString(6510, 791579, 0);
		}

		public static string Text6511()
		{
			return Cache[6511] ?? DecodeString(6511, 791579, 0);
		}

		public static string Text6512()
		{
			return Cache[6512] ?? DecodeString(6512, 791579, 0);
		}

		public static string Text6513()
		{
			return Cache[6513] ?? DecodeString(6513, 791579, 0);
		}

		public static string Text6514()
		{
			return Cache[6514] ?? DecodeString(6514, 791579, 0);
		}

		public static string Text6515()
		{
			return Cache[6515] ?? DecodeString(6515, 791579, 0);
		}

		public static string Text6516()
		{
			return Cache[6516] ?? DecodeString(6516, 791579, 0);
		}

		public static string Text6517()
		{
			return Cache[6517] ?? DecodeString(6517, 791579, 0);
		}

		public static string Text6518()
		{
			return Cache[6518] ?? DecodeString(6518, 791579, 0);
		}

		public static string Text6519()
		{
			return Cache[6519] ?? DecodeString(6519, 791579, 0);
		}

		public static string Text6520()
		{
			return Cache[6520] ?? DecodeString(6520, 791579, 0);
		}

		public static string Text6521()
		{
			return Cache[6521] ?? DecodeString(6521, 791579, 0);
		}

		public static string Text6522()
		{
			return Cache[6522] ?? DecodeString(6522, 791579, 0);
		}

		public static string Text6523()
		{
			return Cache[6523] ?? DecodeString(6523, 791579, 0);
		}

		public static string Text6524()
		{
			return Cache[6524] ?? DecodeString(6524, 791579, 0);
		}

		public static string Text6525()
		{
			return Cache[6525] ?? DecodeString(6525, 791579, 0);
		}

		public static string Text6526()
		{
			return Cache[6526] ?? DecodeString(6526, 791579, 0);
		}

		public static string Text6527()
		{
			return Cache[6527] ?? DecodeString(6527, 791579, 0);
		}

		public static string Text6528()
		{
			return Cache[6528] ?? DecodeString(6528, 791579, 0);
		}

		public static string Text6529()
		{
			return Cache[6529] ?? DecodeString(6529, 791579, 0);
		}

		public static string Text6530()
		{
			return Cache[6530] ?? DecodeString(6530, 791579, 0);
		}

		public static string Text6531()
		{
			return Cache[6531] ?? DecodeString(6531, 791579, 0);
		}

		public static string Text6532()
		{
			return Cache[6532] ?? DecodeString(6532, 791579, 0);
		}

		public static string Text6533()
		{
			return Cache[6533] ?? DecodeString(6533, 791579, 0);
		}

		public static string Text6534()
		{
			return Cache[6534] ?? DecodeString(6534, 791579, 0);
		}

		public static string Text6535()
		{
			return Cache[6535] ?? DecodeString(6535, 791579, 0);
		}

		public static string Text6536()
		{
			return Cache[6536] ?? DecodeString(6536, 791579, 0);
		}

		public static string Text6537()
		{
			return Cache[6537] ?? DecodeString(6537, 791579, 0);
		}

		public static string Text6538()
		{
			return Cache[6538] ?? DecodeString(6538, 791579, 0);
		}

		public static string Text6539()
		{
			return Cache[6539] ?? DecodeString(6539, 791579, 0);
		}

		public static string Text6540()
		{
			return Cache[6540] ?? DecodeString(6540, 791579, 0);
		}

		public static string Text6541()
		{
			return Cache[6541] ?? DecodeString(6541, 791579, 0);
		}

		public static string Text6542()
		{
			return Cache[6542] ?? DecodeString(6542, 791579, 0);
		}

		public static string Text6543()
		{
			return Cache[6543] ?? DecodeString(6543, 791579, 0);
		}

		public static string Text6544()
		{
			return Cache[6544] ?? DecodeString(6544, 791579, 0);
		}

		public static string Text6545()
		{
			return Cache[6545] ?? DecodeString(6545, 791579, 0);
		}

		public static string Text6546()
		{
			return Cache[6546] ?? DecodeString(6546, 791579, 0);
		}

		public static string Text6547()
		{
			return Cache[6547] ?? DecodeString(6547, 791579, 0);
		}

		public static string Text6548()
		{
			return Cache[6548] ?? DecodeString(6548, 791579, 0);
		}

		public static string GetString6549()
		{
			return Cache[6549] ?? DecodeString(6549, 791579, 0);
		}

		public static string Text6549()
		{
			return Cache[6549] ?? DecodeString(6549, 791579, 0);
		}

		public static string Text6550()
		{
			return Cache[6550] ?? DecodeString(6550, 791579, 0);
		}

		public static string Text6551()
		{
			return Cache[6551] ?? DecodeString(6551, 791579, 0);
		}

		public static string Text6552()
		{
			return Cache[6552] ?? DecodeString(6552, 791579, 0);
		}

		public static string Text6553()
		{
			return Cache[6553] ?? DecodeString(6553, 791579, 0);
		}

		public static string Text6554()
		{
			return Cache[6554] ?? DecodeString(6554, 791579, 0);
		}

		public static string Text6555()
		{
			return Cache[6555] ?? DecodeString(6555, 791579, 0);
		}

		public static string Text6556()
		{
			return Cache[6556] ?? DecodeString(6556, 791579, 0);
		}

		public static string Text6557()
		{
			return Cache[6557] ?? DecodeString(6557, 791579, 0);
		}

		public static string Text6558()
		{
			return Cache[6558] ?? DecodeString(6558, 791579, 0);
		}

		public static string Text6559()
		{
			return Cache[6559] ?? DecodeString(6559, 791579, 0);
		}

		public static string Text6560()
		{
			return Cache[6560] ?? DecodeString(6560, 791579, 0);
		}

		public static string Text6561()
		{
			return Cache[6561] ?? DecodeString(6561, 791579, 0);
		}

		public static string Text6562()
		{
			return Cache[6562] ?? DecodeString(6562, 791579, 0);
		}

		public static string Text6563()
		{
			return Cache[6563] ?? DecodeString(6563, 791579, 0);
		}

		public static string Text6564()
		{
			return Cache[6564] ?? DecodeString(6564, 791579, 0);
		}

		public static string Text6565()
		{
			return Cache[6565] ?? DecodeString(6565, 791579, 0);
		}

		public static string Text6566()
		{
			return Cache[6566] ?? DecodeString(6566, 791579, 0);
		}

		public static string Text6567()
		{
			return Cache[6567] ?? DecodeString(6567, 791579, 0);
		}

		public static string Text6568()
		{
			return Cache[6568] ?? DecodeString(6568, 791579, 0);
		}

		public static string Text6569()
		{
			return Cache[6569] ?? DecodeString(6569, 791579, 0);
		}

		public static string Text6570()
		{
			return Cache[6570] ?? DecodeString(6570, 791579, 0);
		}

		public static string Text6571()
		{
			return Cache[6571] ?? DecodeString(6571, 791579, 0);
		}

		public static string Text6572()
		{
			return Cache[6572] ?? DecodeString(6572, 791579, 0);
		}

		public static string Text6573()
		{
			return Cache[6573] ?? DecodeString(6573, 791579, 0);
		}

		public static string Text6574()
		{
			return Cache[6574] ?? DecodeString(6574, 791579, 0);
		}

		public static string Text6575()
		{
			return Cache[6575] ?? DecodeString(6575, 791579, 0);
		}

		public static string Text6576()
		{
			return Cache[6576] ?? DecodeString(6576, 791579, 0);
		}

		public static string Text6577()
		{
			return Cache[6577] ?? DecodeString(6577, 791579, 0);
		}

		public static string Text6578()
		{
			return Cache[6578] ?? DecodeString(6578, 791579, 0);
		}

		public static string Text6579()
		{
			return Cache[6579] ?? DecodeString(6579, 791579, 0);
		}

		public static string Text6580()
		{
			return Cache[6580] ?? DecodeString(6580, 791579, 0);
		}

		public static string Text6581()
		{
			return Cache[6581] ?? DecodeString(6581, 791579, 0);
		}

		public static string Text6582()
		{
			return Cache[6582] ?? DecodeString(6582, 791579, 0);
		}

		public static string Text6583()
		{
			return Cache[6583] ?? DecodeString(6583, 791579, 0);
		}

		public static string Text6584()
		{
			return Cache[6584] ?? DecodeString(6584, 791579, 0);
		}

		public static string Text6585()
		{
			return Cache[6585] ?? DecodeString(6585, 791579, 0);
		}

		public static string Text6586()
		{
			return Cache[6586] ?? DecodeString(6586, 791579, 0);
		}

		public static string Text6587()
		{
			return Cache[6587] ?? DecodeString(6587, 791579, 0);
		}

		public static string Text6588()
		{
			return Cache[6588] ?? DecodeString(6588, 791579, 0);
		}

		public static string Text6589()
		{
			return Cache[6589] ?? DecodeString(6589, 791579, 0);
		}

		public static string Text6590()
		{
			return Cache[6590] ?? DecodeString(6590, 791579, 0);
		}

		public static string Text6591()
		{
			return Cache[6591] ?? DecodeString(6591, 791579, 0);
		}

		public static string Text6592()
		{
			return Cache[6592] ?? DecodeString(6592, 791579, 0);
		}

		public static string Text6593()
		{
			return Cache[6593] ?? DecodeString(6593, 791579, 0);
		}

		public static string Text6594()
		{
			return Cache[6594] ?? DecodeString(6594, 791579, 0);
		}

		public static string Text6595()
		{
			return Cache[6595] ?? DecodeString(6595, 791579, 0);
		}

		public static string Text6596()
		{
			return Cache[6596] ?? DecodeString(6596, 791579, 0);
		}

		public static string Text6597()
		{
			return Cache[6597] ?? DecodeString(6597, 791579, 0);
		}

		public static string Text6598()
		{
			return Cache[6598] ?? DecodeString(6598, 791579, 0);
		}

		public static string Text6599()
		{
			return Cache[6599] ?? DecodeString(6599, 791579, 0);
		}

		public static string Text6600()
		{
			return Cache[6600] ?? DecodeString(6600, 791579, 0);
		}

		public static string Text6601()
		{
			return Cache[6601] ?? DecodeString(6601, 791579, 0);
		}

		public static string Text6602()
		{
			return Cache[6602] ?? DecodeString(6602, 791579, 0);
		}

		public static string Text6603()
		{
			return Cache[6603] ?? DecodeString(6603, 791579, 0);
		}

		public static string Text6604()
		{
			return Cache[6604] ?? DecodeString(6604, 791579, 0);
		}

		public static string GetString6660()
		{
			return Cache[6660] ?? DecodeString(6660, 791579, 0);
		}

		public static string Text6667()
		{
			return Cache[6667] ?? DecodeString(6667, 791579, 0);
		}

		public static string GetString6670()
		{
			return Cache[6670] ?? DecodeString(6670, 791579, 0);
		}

		public static string GetString6699()
		{
			return Cache[6699] ?? DecodeString(6699, 791579, 0);
		}

		public static string Text6743()
		{
			return Cache[6743] ?? DecodeString(6743, 791579, 0);
		}

		public static string Text6747()
		{
			return Cache[6747] ?? DecodeString(6747, 791579, 0);
		}

		public static string Text6749()
		{
			return Cache[6749] ?? DecodeString(6749, 791579, 0);
		}

		public static string Text6753()
		{
			return Cache[6753] ?? DecodeString(6753, 791579, 0);
		}

		public static string Text6758()
		{
			return Cache[6758] ?? DecodeString(6758, 791579, 0);
		}

		public static string LoadString6769()
		{
			return Cache[6769] ?? DecodeString(6769, 791579, 0);
		}

		public static string Text6865()
		{
			return Cache[6865] ?? DecodeString(6865, 791579, 0);
		}

		public static string Text6866()
		{
			return Cache[6866] ?? DecodeString(6866, 791579, 0);
		}

		public static string Text6867()
		{
			return Cache[6867] ?? DecodeString(6867, 791579, 0);
		}

		public static string Text6868()
		{
			return Cache[6868] ?? DecodeString(6868, 791579, 0);
		}

		public static string Text6869()
		{
			return Cache[6869] ?? DecodeString(6869, 791579, 0);
		}

		public static string Text6870()
		{
			return Cache[6870] ?? DecodeString(6870, 791579, 0);
		}

		public static string Text6871()
		{
			return Cache[6871] ?? DecodeString(6871, 791579, 0);
		}

		public static string Text6879()
		{
			return Cache[6879] ?? DecodeString(6879, 791579, 0);
		}

		public static string Text6880()
		{
			return Cache[6880] ?? DecodeString(6880, 791579, 0);
		}

		public static string Text6881()
		{
			return Cache[6881] ?? DecodeString(6881, 791579, 0);
		}

		public static string Text6882()
		{
			return Cache[6882] ?? DecodeString(6882, 791579, 0);
		}

		public static string Text6883()
		{
			return Cache[6883] ?? DecodeString(6883, 791579, 0);
		}

		public static string Text6884()
		{
			return Cache[6884] ?? DecodeString(6884, 791579, 0);
		}

		public static string Text6885()
		{
			return Cache[6885] ?? DecodeString(6885, 791579, 0);
		}

		public static string Text6886()
		{
			return Cache[6886] ?? DecodeString(6886, 791579, 0);
		}

		public static string Text6887()
		{
			return Cache[6887] ?? DecodeString(6887, 791579, 0);
		}

		public static string Text6888()
		{
			return Cache[6888] ?? DecodeString(6888, 791579, 0);
		}

		public static string Text6889()
		{
			return Cache[6889] ?? DecodeString(6889, 791579, 0);
		}

		public static string Text6890()
		{
			return Cache[6890] ?? DecodeString(6890, 791579, 0);
		}

		public static string Text6891()
		{
			return Cache[6891] ?? DecodeString(6891, 791579, 0);
		}

		public static string Text6892()
		{
			return Cache[6892] ?? DecodeString(6892, 791579, 0);
		}

		public static string Text6893()
		{
			return Cache[6893] ?? DecodeString(6893, 791579, 0);
		}

		public static string Text6894()
		{
			return Cache[6894] ?? DecodeString(6894, 791579, 0);
		}

		public static string Text6895()
		{
			return Cache[6895] ?? DecodeString(6895, 791579, 0);
		}

		public static string Text6896()
		{
			return Cache[6896] ?? DecodeString(6896, 791579, 0);
		}

		public static string Text6897()
		{
			return Cache[6897] ?? DecodeString(6897, 791579, 0);
		}

		public static string Text6898()
		{
			return Cache[6898] ?? DecodeString(6898, 791579, 0);
		}

		public static string Text6899()
		{
			return Cache[6899] ?? DecodeString(6899, 791579, 0);
		}

		public static string Text6900()
		{
			return Cache[6900] ?? DecodeString(6900, 791579, 0);
		}

		public static string Text6901()
		{
			return Cache[6901] ?? DecodeString(6901, 791579, 0);
		}

		public static string Text6902()
		{
			return Cache[6902] ?? DecodeString(6902, 791579, 0);
		}

		public static string Text6903()
		{
			return Cache[6903] ?? DecodeString(6903, 791579, 0);
		}

		public static string Text6904()
		{
			return Cache[6904] ?? DecodeString(6904, 791579, 0);
		}

		public static string Text6905()
		{
			return Cache[6905] ?? DecodeString(6905, 791579, 0);
		}

		public static string Text6906()
		{
			return Cache[6906] ?? DecodeString(6906, 791579, 0);
		}

		public static string Text6907()
		{
			return Cache[6907] ?? DecodeString(6907, 791579, 0);
		}

		public static string Text6908()
		{
			return Cache[6908] ?? DecodeString(6908, 791579, 0);
		}

		public static string Text6909()
		{
			return Cache[6909] ?? DecodeString(6909, 791579, 0);
		}

		public static string LookupString7025()
		{
			return Cache[7025] ?? DecodeString(7025, 791579, 0);
		}

		public static string GetString7027()
		{
			return Cache[7027] ?? DecodeString(7027, 791579, 0);
		}

		public static string Text7075()
		{
			return Cache[7075] ?? DecodeString(7075, 791579, 0);
		}

		public static string Text7076()
		{
			return Cache[7076] ?? DecodeString(7076, 791579, 0);
		}

		public static string Text7077()
		{
			return Cache[7077] ?? DecodeString(7077, 791579, 0);
		}

		public static string Text7078()
		{
			return Cache[7078] ?? DecodeString(7078, 791579, 0);
		}

		public static string Text7079()
		{
			return Cache[7079] ?? DecodeString(7079, 791579, 0);
		}

		public static string Text7080()
		{
			return Cache[7080] ?? DecodeString(7080, 791579, 0);
		}

		public static string Text7081()
		{
			return Cache[7081] ?? DecodeString(7081, 791579, 0);
		}

		public static string Text7082()
		{
			return Cache[7082] ?? DecodeString(7082, 791579, 0);
		}

		public static string Text7083()
		{
			return Cache[7083] ?? DecodeString(7083, 791579, 0);
		}

		public static string Text7084()
		{
			return Cache[7084] ?? DecodeString(7084, 791579, 0);
		}

		public static string Text7085()
		{
			return Cache[7085] ?? DecodeString(7085, 791579, 0);
		}

		public static string Text7086()
		{
			return Cache[7086] ?? DecodeString(7086, 791579, 0);
		}

		public static string Text7087()
		{
			return Cache[7087] ?? DecodeString(7087, 791579, 0);
		}

		public static string Text7088()
		{
			return Cache[7088] ?? DecodeString(7088, 791579, 0);
		}

		public static string Text7089()
		{
			return Cache[7089] ?? DecodeString(7089, 791579, 0);
		}

		public static string Text7090()
		{
			return Cache[7090] ?? DecodeString(7090, 791579, 0);
		}

		public static string Text7091()
		{
			return Cache[7091] ?? DecodeString(7091, 791579, 0);
		}

		public static string Text7092()
		{
			return Cache[7092] ?? DecodeString(7092, 791579, 0);
		}

		public static string Text7093()
		{
			return Cache[7093] ?? DecodeString(7093, 791579, 0);
		}

		public static string Text7094()
		{
			return Cache[7094] ?? DecodeString(7094, 791579, 0);
		}

		public static string Text7095()
		{
			return Cache[7095] ?? DecodeString(7095, 791579, 0);
		}

		public static string Text7096()
		{
			return Cache[7096] ?? DecodeString(7096, 791579, 0);
		}

		public static string Text7097()
		{
			return Cache[7097] ?? DecodeString(7097, 791579, 0);
		}

		public static string Text7098()
		{
			return Cache[7098] ?? DecodeString(7098, 791579, 0);
		}

		public static string Text7099()
		{
			return Cache[7099] ?? DecodeString(7099, 791579, 0);
		}

		public static string Text7100()
		{
			return Cache[7100] ?? DecodeString(7100, 791579, 0);
		}

		public static string Text7101()
		{
			return Cache[7101] ?? DecodeString(7101, 791579, 0);
		}

		public static string Text7102()
		{
			return Cache[7102] ?? DecodeString(7102, 791579, 0);
		}

		public static string Text7103()
		{
			return Cache[7103] ?? DecodeString(7103, 791579, 0);
		}

		public static string Text7104()
		{
			return Cache[7104] ?? DecodeString(7104, 791579, 0);
		}

		public static string LookupString7105()
		{
			return Cache[7105] ?? DecodeString(7105, 791579, 0);
		}

		public static string Text7105()
		{
			return Cache[7105] ?? DecodeString(7105, 791579, 0);
		}

		public static string Text7106()
		{
			return Cache[7106] ?? DecodeString(7106, 791579, 0);
		}

		public static string Text7107()
		{
			return Cache[7107] ?? DecodeString(7107, 791579, 0);
		}

		public static string Text7108()
		{
			return Cache[7108] ?? DecodeString(7108, 791579, 0);
		}

		public static string Text7109()
		{
			return Cache[7109] ?? DecodeString(7109, 791579, 0);
		}

		public static string Text7110()
		{
			return Cache[7110] ?? DecodeString(7110, 791579, 0);
		}

		public static string Text7111()
		{
			return Cache[7111] ?? DecodeString(7111, 791579, 0);
		}

		public static string Text7112()
		{
			return Cache[7112] ?? DecodeString(7112, 791579, 0);
		}

		public static string LookupString7113()
		{
			return Cache[7113] ?? DecodeString(7113, 791579, 0);
		}

		public static string Text7113()
		{
			return Cache[7113] ?? DecodeString(7113, 791579, 0);
		}

		public static string Text7114()
		{
			return Cache[7114] ?? DecodeString(7114, 791579, 0);
		}

		public static string Text7115()
		{
			return Cache[7115] ?? DecodeString(7115, 791579, 0);
		}

		public static string Text7116()
		{
			return Cache[7116] ?? DecodeString(7116, 791579, 0);
		}

		public static string Text7117()
		{
			return Cache[7117] ?? DecodeString(7117, 791579, 0);
		}

		public static string Text7118()
		{
			return Cache[7118] ?? DecodeString(7118, 791579, 0);
		}

		public static string Text7119()
		{
			return Cache[7119] ?? DecodeString(7119, 791579, 0);
		}

		public static string Text7120()
		{
			return Cache[7120] ?? DecodeString(7120, 791579, 0);
		}

		public static string Text7121()
		{
			return Cache[7121] ?? DecodeString(7121, 791579, 0);
		}

		public static string Text7122()
		{
			return Cache[7122] ?? DecodeString(7122, 791579, 0);
		}

		public static string Text7123()
		{
			return Cache[7123] ?? DecodeString(7123, 791579, 0);
		}

		public static string Text7124()
		{
			return Cache[7124] ?? DecodeString(7124, 791579, 0);
		}

		public static string Text7125()
		{
			return Cache[7125] ?? DecodeString(7125, 791579, 0);
		}

		public static string Text7126()
		{
			return Cache[7126] ?? DecodeString(7126, 791579, 0);
		}

		public static string Text7127()
		{
			return Cache[7127] ?? DecodeString(7127, 791579, 0);
		}

		public static string Text7128()
		{
			return Cache[7128] ?? DecodeString(7128, 791579, 0);
		}

		public static string Text7129()
		{
			return Cache[7129] ?? DecodeString(7129, 791579, 0);
		}

		public static string Text7130()
		{
			return Cache[7130] ?? DecodeString(7130, 791579, 0);
		}

		public static string Text7131()
		{
			return Cache[7131] ?? DecodeString(7131, 791579, 0);
		}

		public static string Text7132()
		{
			return Cache[7132] ?? DecodeString(7132, 791579, 0);
		}

		public static string Text7133()
		{
			return Cache[7133] ?? DecodeString(7133, 791579, 0);
		}

		public static string Text7134()
		{
			return Cache[7134] ?? DecodeString(7134, 791579, 0);
		}

		public static string Text7135()
		{
			return Cache[7135] ?? DecodeString(7135, 791579, 0);
		}

		public static string Text7136()
		{
			return Cache[7136] ?? DecodeString(7136, 791579, 0);
		}

		public static string Text7137()
		{
			return Cache[7137] ?? DecodeString(7137, 791579, 0);
		}

		public static string Text7201()
		{
			return Cache[7201] ?? DecodeString(7201, 791579, 0);
		}

		public static string Text7218()
		{
			return Cache[7218] ?? DecodeString(7218, 791579, 0);
		}

		public static string GetString7280()
		{
			return Cache[7280] ?? DecodeString(7280, 791579, 0);
		}

		public static string Text7280()
		{
			return Cache[7280] ?? DecodeString(7280, 791579, 0);
		}

		public static string LoadString7313()
		{
			return Cache[7313] ?? DecodeString(7313, 791579, 0);
		}

		public static string GetString7314()
		{
			return Cache[7314] ?? DecodeString(7314, 791579, 0);
		}

		public static string GetString7331()
		{
			return Cache[7331] ?? DecodeString(7331, 791579, 0);
		}

		public static string Text7333()
		{
			return Cache[7333] ?? DecodeString(7333, 791579, 0);
		}

		public static string Text7370()
		{
			return Cache[7370] ?? DecodeString(7370, 791579, 0);
		}

		public static string Text7393()
		{
			return Cache[7393] ?? DecodeString(7393, 791579, 0);
		}

		public static string GetString7463()
		{
			return Cache[7463] ?? DecodeString(7463, 791579, 0);
		}

		public static string GetString7464()
		{
			return Cache[7464] ?? DecodeString(7464, 791579, 0);
		}

		public static string GetString7465()
		{
			return Cache[7465] ?? DecodeString(7465, 791579, 0);
		}

		public static string LoadString7511()
		{
			return Cache[7511] ?? DecodeString(7511, 791579, 0);
		}

		public static string LoadString7512()
		{
			return Cache[7512] ?? DecodeString(7512, 791579, 0);
		}

		public static string GetString7671()
		{
			return Cache[7671] ?? DecodeString(7671, 791579, 0);
		}

		public static string Text7686()
		{
			return Cache[7686] ?? DecodeString(7686, 791579, 0);
		}

		public static string Text7687()
		{
			return Cache[7687] ?? DecodeString(7687, 791579, 0);
		}

		public static string Text7688()
		{
			return Cache[7688] ?? DecodeString(7688, 791579, 0);
		}

		public static string Text7689()
		{
			return Cache[7689] ?? DecodeString(7689, 791579, 0);
		}

		public static string Text7690()
		{
			return Cache[7690] ?? DecodeString(7690, 791579, 0);
		}

		public static string Text7691()
		{
			return Cache[7691] ?? DecodeString(7691, 791579, 0);
		}

		public static string Text7692()
		{
			return Cache[7692] ?? DecodeString(7692, 791579, 0);
		}

		public static string Text7693()
		{
			return Cache[7693] ?? DecodeString(7693, 791579, 0);
		}

		public static string Text7694()
		{
			return Cache[7694] ?? DecodeString(7694, 791579, 0);
		}

		public static string Text7695()
		{
			return Cache[7695] ?? DecodeString(7695, 791579, 0);
		}

		public static string Text7696()
		{
			return Cache[7696] ?? DecodeString(7696, 791579, 0);
		}

		public static string Text7697()
		{
			return Cache[7697] ?? DecodeString(7697, 791579, 0);
		}

		public static string Text7698()
		{
			return Cache[7698] ?? DecodeString(7698, 791579, 0);
		}

		public static string Text7699()
		{
			return Cache[7699] ?? DecodeString(7699, 791579, 0);
		}

		public static string Text7700()
		{
			return Cache[7700] ?? DecodeString(7700, 791579, 0);
		}

		public static string Text7701()
		{
			return Cache[7701] ?? DecodeString(7701, 791579, 0);
		}

		public static string Text7702()
		{
			return Cache[7702] ?? DecodeString(7702, 791579, 0);
		}

		public static string Text7703()
		{
			return Cache[7703] ?? DecodeString(7703, 791579, 0);
		}

		public static string Text7704()
		{
			return Cache[7704] ?? DecodeString(7704, 791579, 0);
		}

		public static string Text7705()
		{
			return Cache[7705] ?? DecodeString(7705, 791579, 0);
		}

		public static string Text7706()
		{
			return Cache[7706] ?? DecodeString(7706, 791579, 0);
		}

		public static string Text7707()
		{
			return Cache[7707] ?? DecodeString(7707, 791579, 0);
		}

		public static string Text7708()
		{
			return Cache[7708] ?? DecodeString(7708, 791579, 0);
		}

		public static string Text7709()
		{
			return Cache[7709] ?? DecodeString(7709, 791579, 0);
		}

		public static string Text7710()
		{
			return Cache[7710] ?? DecodeString(7710, 791579, 0);
		}

		public static string Text7711()
		{
			return Cache[7711] ?? DecodeString(7711, 791579, 0);
		}

		public static string Text7712()
		{
			return Cache[7712] ?? DecodeString(7712, 791579, 0);
		}

		public static string Text7713()
		{
			return Cache[7713] ?? DecodeString(7713, 791579, 0);
		}

		public static string Text7714()
		{
			return Cache[7714] ?? DecodeString(7714, 791579, 0);
		}

		public static string Text7715()
		{
			return Cache[7715] ?? DecodeString(7715, 791579, 0);
		}

		public static string Text7716()
		{
			return Cache[7716] ?? DecodeString(7716, 791579, 0);
		}

		public static string Text7717()
		{
			return Cache[7717] ?? DecodeString(7717, 791579, 0);
		}

		public static string GetString7718()
		{
			return Cache[7718] ?? DecodeString(7718, 791579, 0);
		}

		public static string Text7718()
		{
			return Cache[7718] ?? DecodeString(7718, 791579, 0);
		}

		public static string Text7719()
		{
			return Cache[7719] ?? DecodeString(7719, 791579, 0);
		}

		public static string Text7720()
		{
			return Cache[7720] ?? DecodeString(7720, 791579, 0);
		}

		public static string Text7721()
		{
			return Cache[7721] ?? DecodeString(7721, 791579, 0);
		}

		public static string Text7722()
		{
			return Cache[7722] ?? DecodeString(7722, 791579, 0);
		}

		public static string Text7723()
		{
			return Cache[7723] ?? DecodeString(7723, 791579, 0);
		}

		public static string Text7724()
		{
			return Cache[7724] ?? DecodeString(7724, 791579, 0);
		}

		public static string Text7725()
		{
			return Cache[7725] ?? DecodeString(7725, 791579, 0);
		}

		public static string Text7726()
		{
			return Cache[7726] ?? DecodeString(7726, 791579, 0);
		}

		public static string Text7727()
		{
			return Cache[7727] ?? DecodeString(7727, 791579, 0);
		}

		public static string Text7728()
		{
			return Cache[7728] ?? DecodeString(7728, 791579, 0);
		}

		public static string Text7729()
		{
			return Cache[7729] ?? DecodeString(7729, 791579, 0);
		}

		public static string Text7730()
		{
			return Cache[7730] ?? DecodeString(7730, 791579, 0);
		}

		public static string Text7731()
		{
			return Cache[7731] ?? DecodeString(7731, 791579, 0);
		}

		public static string Text7732()
		{
			return Cache[7732] ?? DecodeString(7732, 791579, 0);
		}

		public static string Text7733()
		{
			return Cache[7733] ?? DecodeString(7733, 791579, 0);
		}

		public static string Text7734()
		{
			return Cache[7734] ?? DecodeString(7734, 791579, 0);
		}

		public static string Text7735()
		{
			return Cache[7735] ?? DecodeString(7735, 791579, 0);
		}

		public static string Text7736()
		{
			return Cache[7736] ?? DecodeString(7736, 791579, 0);
		}

		public static string GetString7789()
		{
			return Cache[7789] ?? DecodeString(7789, 791579, 0);
		}

		public static string Text7878()
		{
			return Cache[7878] ?? DecodeString(7878, 791579, 0);
		}

		public static string Text7907()
		{
			return Cache[7907] ?? DecodeString(7907, 791579, 0);
		}

		public static string Text7908()
		{
			return Cache[7908] ?? DecodeString(7908, 791579, 0);
		}

		public static string GetString8004()
		{
			return Cache[8004] ?? DecodeString(8004, 791579, 0);
		}

		public static string GetString8015()
		{
			return Cache[8015] ?? DecodeString(8015, 791579, 0);
		}

		public static string GetString8018()
		{
			return Cache[8018] ?? DecodeString(8018, 791579, 0);
		}

		public static string GetString8019()
		{
			return Cache[8019] ?? DecodeString(8019, 791579, 0);
		}

		public static string GetString8020()
		{
			return Cache[8020] ?? DecodeString(8020, 791579, 0);
		}

		public static string GetString8021()
		{
			return Cache[8021] ?? DecodeString(8021, 791579, 0);
		}

		public static string GetString8022()
		{
			return Cache[8022] ?? DecodeString(8022, 791579, 0);
		}

		public static string GetString8023()
		{
			return Cache[8023] ?? DecodeString(8023, 791579, 0);
		}

		public static string GetString8024()
		{
			return Cache[8024] ?? DecodeString(8024, 791579, 0);
		}

		public static string GetString8025()
		{
			return Cache[8025] ?? DecodeString(8025, 791579, 0);
		}

		public static string GetString8026()
		{
			return Cache[8026] ?? DecodeString(8026, 791579, 0);
		}

		public static string GetString8027()
		{
			return Cache[8027] ?? DecodeString(8027, 791579, 0);
		}

		public static string GetString8028()
		{
			return Cache[8028] ?? DecodeString(8028, 791579, 0);
		}

		public static string GetString8029()
		{
			return Cache[8029] ?? DecodeString(8029, 791579, 0);
		}

		public static string GetString8030()
		{
			return Cache[8030] ?? DecodeString(8030, 791579, 0);
		}

		public static string GetString8031()
		{
			return Cache[8031] ?? DecodeString(8031, 791579, 0);
		}

		public static string GetString8032()
		{
			return Cache[8032] ?? DecodeString(8032, 791579, 0);
		}

		public static string GetString8033()
		{
			return Cache[8033] ?? DecodeString(8033, 791579, 0);
		}

		public static string GetString8034()
		{
			return Cache[8034] ?? DecodeString(8034, 791579, 0);
		}

		public static string GetString8035()
		{
			return Cache[8035] ?? DecodeString(8035, 791579, 0);
		}

		public static string GetString8036()
		{
			return Cache[8036] ?? DecodeString(8036, 791579, 0);
		}

		public static string GetString8037()
		{
			return Cache[8037] ?? DecodeString(8037, 791579, 0);
		}

		public static string GetString8038()
		{
			return Cache[8038] ?? DecodeString(8038, 791579, 0);
		}

		public static string GetString8039()
		{
			return Cache[8039] ?? DecodeString(8039, 791579, 0);
		}

		public static string GetString8040()
		{
			return Cache[8040] ?? DecodeString(8040, 791579, 0);
		}

		public static string GetString8041()
		{
			return Cache[8041] ?? DecodeString(8041, 791579, 0);
		}

		public static string GetString8042()
		{
			return Cache[8042] ?? DecodeString(8042, 791579, 0);
		}

		public static string GetString8043()
		{
			return Cache[8043] ?? DecodeString(8043, 791579, 0);
		}

		public static string GetString8044()
		{
			return Cache[8044] ?? DecodeString(8044, 791579, 0);
		}

		public static string GetString8045()
		{
			return Cache[8045] ?? DecodeString(8045, 791579, 0);
		}

		public static string GetString8046()
		{
			return Cache[8046] ?? DecodeString(8046, 791579, 0);
		}

		public static string GetString8047()
		{
			return Cache[8047] ?? DecodeString(8047, 791579, 0);
		}

		public static string GetString8048()
		{
			return Cache[8048] ?? DecodeString(8048, 791579, 0);
		}

		public static string GetString8049()
		{
			return Cache[8049] ?? DecodeString(8049, 791579, 0);
		}

		public static string GetString8050()
		{
			return Cache[8050] ?? DecodeString(8050, 791579, 0);
		}

		public static string GetString8051()
		{
			return Cache[8051] ?? DecodeString(8051, 791579, 0);
		}

		public static string GetString8052()
		{
			return Cache[8052] ?? DecodeString(8052, 791579, 0);
		}

		public static string GetString8053()
		{
			return Cache[8053] ?? DecodeString(8053, 791579, 0);
		}

		public static string GetString8054()
		{
			return Cache[8054] ?? DecodeString(8054, 791579, 0);
		}

		public static string GetString8055()
		{
			return Cache[8055] ?? DecodeString(8055, 791579, 0);
		}

		public static string GetString8056()
		{
			return Cache[8056] ?? DecodeString(8056, 791579, 0);
		}

		public static string GetString8057()
		{
			return Cache[8057] ?? DecodeString(8057, 791579, 0);
		}

		public static string GetString8058()
		{
			return Cache[8058] ?? DecodeString(8058, 791579, 0);
		}

		public static string GetString8059()
		{
			return Cache[8059] ?? DecodeString(8059, 791579, 0);
		}

		public static string GetString8060()
		{
			return Cache[8060] ?? DecodeString(8060, 791579, 0);
		}

		public static string GetString8061()
		{
			return Cache[8061] ?? DecodeString(8061, 791579, 0);
		}

		public static string GetString8062()
		{
			return Cache[8062] ?? DecodeString(8062, 791579, 0);
		}

		public static string GetString8063()
		{
			return Cache[8063] ?? DecodeString(8063, 791579, 0);
		}

		public static string GetString8064()
		{
			return Cache[8064] ?? DecodeString(8064, 791579, 0);
		}

		public static string LookupString8079()
		{
			return Cache[8079] ?? DecodeString(8079, 791579, 0);
		}

		public static string GetString8095()
		{
			return Cache[8095] ?? DecodeString(8095, 791579, 0);
		}

		public static string Text8102()
		{
			return Cache[8102] ?? DecodeString(8102, 791579, 0);
		}

		public static string GetString8109()
		{
			return Cache[8109] ?? DecodeString(8109, 791579, 0);
		}

		public static string LoadString8110()
		{
			return Cache[8110] ?? DecodeString(8110, 791579, 0);
		}

		public static string GetString8215()
		{
			return Cache[8215] ?? DecodeString(8215, 791579, 0);
		}

		public static string GetString8216()
		{
			return Cache[8216] ?? DecodeString(8216, 791579, 0);
		}

		public static string GetString8270()
		{
			return Cache[8270] ?? DecodeString(8270, 791579, 0);
		}

		public static string Text8298()
		{
			return Cache[8298] ?? DecodeString(8298, 791579, 0);
		}

		public static string Text8324()
		{
			return Cache[8324] ?? DecodeString(8324, 791579, 0);
		}

		public static string Text8330()
		{
			return Cache[8330] ?? DecodeString(8330, 791579, 0);
		}

		public static string Text8335()
		{
			return Cache[8335] ?? DecodeString(8335, 791579, 0);
		}

		public static string Text8353()
		{
			return Cache[8353] ?? DecodeString(8353, 791579, 0);
		}

		public static string GetString8368()
		{
			return Cache[8368] ?? DecodeString(8368, 791579, 0);
		}

		public static string Text8368()
		{
			return Cache[8368] ?? DecodeString(8368, 791579, 0);
		}

		public static string Text8378()
		{
			return Cache[8378] ?? DecodeString(8378, 791579, 0);
		}

		public static string Text8402()
		{
			return Cache[8402] ?? DecodeString(8402, 791579, 0);
		}

		public static string Text8427()
		{
			return Cache[8427] ?? DecodeString(8427, 791579, 0);
		}

		public static string Text8428()
		{
			return Cache[8428] ?? DecodeString(8428, 791579, 0);
		}

		public static string Text8429()
		{
			return Cache[8429] ?? DecodeString(8429, 791579, 0);
		}

		public static string Text8430()
		{
			return Cache[8430] ?? DecodeString(8430, 791579, 0);
		}

		public static string Text8431()
		{
			return Cache[8431] ?? DecodeString(8431, 791579, 0);
		}

		public static string Text8432()
		{
			return Cache[8432] ?? DecodeString(8432, 791579, 0);
		}

		public static string Text8433()
		{
			return Cache[8433] ?? DecodeString(8433, 791579, 0);
		}

		public static string Text8434()
		{
			return Cache[8434] ?? DecodeString(8434, 791579, 0);
		}

		public static string Text8435()
		{
			return Cache[8435] ?? DecodeString(8435, 791579, 0);
		}

		public static string Text8436()
		{
			return Cache[8436] ?? DecodeString(8436, 791579, 0);
		}

		public static string Text8437()
		{
			return Cache[8437] ?? DecodeString(8437, 791579, 0);
		}

		public static string Text8438()
		{
			return Cache[8438] ?? DecodeString(8438, 791579, 0);
		}

		public static string Text8439()
		{
			return Cache[8439] ?? DecodeString(8439, 791579, 0);
		}

		public static string Text8440()
		{
			return Cache[8440] ?? DecodeString(8440, 791579, 0);
		}

		public static string Text8441()
		{
			return Cache[8441] ?? DecodeString(8441, 791579, 0);
		}

		public static string Text8442()
		{
			return Cache[8442] ?? DecodeString(8442, 791579, 0);
		}

		public static string Text8443()
		{
			return Cache[8443] ?? DecodeString(8443, 791579, 0);
		}

		public static string Text8444()
		{
			return Cache[8444] ?? DecodeString(8444, 791579, 0);
		}

		public static string Text8445()
		{
			return Cache[8445] ?? DecodeString(8445, 791579, 0);
		}

		public static string Text8446()
		{
			return Cache[8446] ?? DecodeString(8446, 791579, 0);
		}

		public static string Text8447()
		{
			return Cache[8447] ?? DecodeString(8447, 791579, 0);
		}

		public static string Text8448()
		{
			return Cache[8448] ?? DecodeString(8448, 791579, 0);
		}

		public static string Text8449()
		{
			return Cache[8449] ?? DecodeString(8449, 791579, 0);
		}

		public static string Text8450()
		{
			return Cache[8450] ?? DecodeString(8450, 791579, 0);
		}

		public static string Text8451()
		{
			return Cache[8451] ?? DecodeString(8451, 791579, 0);
		}

		public static string Text8452()
		{
			return Cache[8452] ?? DecodeString(8452, 791579, 0);
		}

		public static string Text8453()
		{
			return Cache[8453] ?? DecodeString(8453, 791579, 0);
		}

		public static string Text8454()
		{
			return Cache[8454] ?? DecodeString(8454, 791579, 0);
		}

		public static string Text8455()
		{
			return Cache[8455] ?? DecodeString(8455, 791579, 0);
		}

		public static string Text8456()
		{
			return Cache[8456] ?? DecodeString(8456, 791579, 0);
		}

		public static string Text8457()
		{
			return Cache[8457] ?? DecodeString(8457, 791579, 0);
		}

		public static string Text8458()
		{
			return Cache[8458] ?? DecodeString(8458, 791579, 0);
		}

		public static string Text8459()
		{
			return Cache[8459] ?? DecodeString(8459, 791579, 0);
		}

		public static string Text8460()
		{
			return Cache[8460] ?? DecodeString(8460, 791579, 0);
		}

		public static string Text8461()
		{
			return Cache[8461] ?? DecodeString(8461, 791579, 0);
		}

		public static string Text8462()
		{
			return Cache[8462] ?? DecodeString(8462, 791579, 0);
		}

		public static string Text8463()
		{
			return Cache[8463] ?? DecodeString(8463, 791579, 0);
		}

		public static string Text8464()
		{
			return Cache[8464] ?? DecodeString(8464, 791579, 0);
		}

		public static string Text8465()
		{
			return Cache[8465] ?? DecodeString(8465, 791579, 0);
		}

		public static string Text8466()
		{
			return Cache[8466] ?? DecodeString(8466, 791579, 0);
		}

		public static string Text8467()
		{
			return Cache[8467] ?? DecodeString(8467, 791579, 0);
		}

		public static string Text8468()
		{
			return Cache[8468] ?? DecodeString(8468, 791579, 0);
		}

		public static string Text8469()
		{
			return Cache[8469] ?? DecodeString(8469, 791579, 0);
		}

		public static string Text8470()
		{
			return Cache[8470] ?? DecodeString(8470, 791579, 0);
		}

		public static string Text8471()
		{
			return Cache[8471] ?? DecodeString(8471, 791579, 0);
		}

		public static string Text8472()
		{
			return Cache[8472] ?? DecodeString(8472, 791579, 0);
		}

		public static string Text8473()
		{
			return Cache[8473] ?? DecodeString(8473, 791579, 0);
		}

		public static string Text8474()
		{
			return Cache[8474] ?? DecodeString(8474, 791579, 0);
		}

		public static string Text8475()
		{
			return Cache[8475] ?? DecodeString(8475, 791579, 0);
		}

		public static string Text8476()
		{
			return Cache[8476] ?? DecodeString(8476, 791579, 0);
		}

		public static string Text8477()
		{
			return Cache[8477] ?? DecodeString(8477, 791579, 0);
		}

		public static string Text8478()
		{
			return Cache[8478] ?? DecodeString(8478, 791579, 0);
		}

		public static string Text8479()
		{
			return Cache[8479] ?? DecodeString(8479, 791579, 0);
		}

		public static string Text8480()
		{
			return Cache[8480] ?? DecodeString(8480, 791579, 0);
		}

		public static string Text8481()
		{
			return Cache[8481] ?? DecodeString(8481, 791579, 0);
		}

		public static string Text8482()
		{
			return Cache[8482] ?? DecodeString(8482, 791579, 0);
		}

		public static string Text8483()
		{
			return Cache[8483] ?? DecodeString(8483, 791579, 0);
		}

		public static string Text8484()
		{
			return Cache[8484] ?? DecodeString(8484, 791579, 0);
		}

		public static string Text8485()
		{
			return Cache[8485] ?? DecodeString(8485, 791579, 0);
		}

		public static string Text8486()
		{
			return Cache[8486] ?? DecodeString(8486, 791579, 0);
		}

		public static string Text8487()
		{
			return Cache[8487] ?? DecodeString(8487, 791579, 0);
		}

		public static string Text8488()
		{
			return Cache[8488] ?? DecodeString(8488, 791579, 0);
		}

		public static string Text8489()
		{
			return Cache[8489] ?? DecodeString(8489, 791579, 0);
		}

		public static string Text8490()
		{
			return Cache[8490] ?? DecodeString(8490, 791579, 0);
		}

		public static string Text8491()
		{
			return Cache[8491] ?? DecodeString(8491, 791579, 0);
		}

		public static string Text8492()
		{
			return Cache[8492] ?? DecodeString(8492, 791579, 0);
		}

		public static string Text8493()
		{
			return Cache[8493] ?? DecodeString(8493, 791579, 0);
		}

		public static string Text8494()
		{
			return Cache[8494] ?? DecodeString(8494, 791579, 0);
		}

		public static string Text8495()
		{
			return Cache[8495] ?? DecodeString(8495, 791579, 0);
		}

		public static string Text8496()
		{
			return Cache[8496] ?? DecodeString(8496, 791579, 0);
		}

		public static string Text8497()
		{
			return Cache[8497] ?? DecodeString(8497, 791579, 0);
		}

		public static string Text8498()
		{
			return Cache[8498] ?? DecodeString(8498, 791579, 0);
		}

		public static string Text8499()
		{
			return Cache[8499] ?? DecodeString(8499, 791579, 0);
		}

		public static string Text8500()
		{
			return Cache[8500] ?? DecodeString(8500, 791579, 0);
		}

		public static string Text8501()
		{
			return Cache[8501] ?? DecodeString(8501, 791579, 0);
		}

		public static string Text8502()
		{
			return Cache[8502] ?? DecodeString(8502, 791579, 0);
		}

		public static string Text8503()
		{
			return Cache[8503] ?? DecodeString(8503, 791579, 0);
		}

		public static string Text8504()
		{
			return Cache[8504] ?? DecodeString(8504, 791579, 0);
		}

		public static string Text8505()
		{
			return Cache[8505] ?? DecodeString(8505, 791579, 0);
		}

		public static string Text8506()
		{
			return Cache[8506] ?? DecodeString(8506, 791579, 0);
		}

		public static string Text8507()
		{
			return Cache[8507] ?? DecodeString(8507, 791579, 0);
		}

		public static string Text8508()
		{
			return Cache[8508] ?? DecodeString(8508, 791579, 0);
		}

		public static string Text8509()
		{
			return Cache[8509] ?? DecodeString(8509, 791579, 0);
		}

		public static string Text8510()
		{
			return Cache[8510] ?? DecodeString(8510, 791579, 0);
		}

		public static string Text8511()
		{
			return Cache[8511] ?? DecodeString(8511, 791579, 0);
		}

		public static string Text8512()
		{
			return Cache[8512] ?? DecodeString(8512, 791579, 0);
		}

		public static string Text8513()
		{
			return Cache[8513] ?? DecodeString(8513, 791579, 0);
		}

		public static string Text8514()
		{
			return Cache[8514] ?? DecodeString(8514, 791579, 0);
		}

		public static string Text8515()
		{
			return Cache[8515] ?? DecodeString(8515, 791579, 0);
		}

		public static string Text8516()
		{
			return Cache[8516] ?? DecodeString(8516, 791579, 0);
		}

		public static string Text8517()
		{
			return Cache[8517] ?? DecodeString(8517, 791579, 0);
		}

		public static string Text8518()
		{
			return Cache[8518] ?? DecodeString(8518, 791579, 0);
		}

		public static string Text8519()
		{
			return Cache[8519] ?? DecodeString(8519, 791579, 0);
		}

		public static string Text8520()
		{
			return Cache[8520] ?? DecodeString(8520, 791579, 0);
		}

		public static string Text8521()
		{
			return Cache[8521] ?? DecodeString(8521, 791579, 0);
		}

		public static string Text8522()
		{
			return Cache[8522] ?? DecodeString(8522, 791579, 0);
		}

		public static string GetString8523()
		{
			return Cache[8523] ?? DecodeString(8523, 791579, 0);
		}

		public static string Text8523()
		{
			return Cache[8523] ?? DecodeString(8523, 791579, 0);
		}

		public static string Text8524()
		{
			return Cache[8524] ?? DecodeString(8524, 791579, 0);
		}

		public static string Text8525()
		{
			return Cache[8525] ?? DecodeString(8525, 791579, 0);
		}

		public static string GetString8560()
		{
			return Cache[8560] ?? DecodeString(8560, 791579, 0);
		}

		public static string GetString8575()
		{
			return Cache[8575] ?? DecodeString(8575, 791579, 0);
		}

		public static string GetString8576()
		{
			return Cache[8576] ?? DecodeString(8576, 791579, 0);
		}

		public static string GetString8577()
		{
			return Cache[8577] ?? DecodeString(8577, 791579, 0);
		}

		public static string GetString8578()
		{
			return Cache[8578] ?? DecodeString(8578, 791579, 0);
		}

		public static string GetString8579()
		{
			return Cache[8579] ?? DecodeString(8579, 791579, 0);
		}

		public static string GetString8580()
		{
			return Cache[8580] ?? DecodeString(8580, 791579, 0);
		}

		public static string GetString8581()
		{
			return Cache[8581] ?? DecodeString(8581, 791579, 0);
		}

		public static string GetString8582()
		{
			return Cache[8582] ?? DecodeString(8582, 791579, 0);
		}

		public static string GetString8583()
		{
			return Cache[8583] ?? DecodeString(8583, 791579, 0);
		}

		public static string GetString8584()
		{
			return Cache[8584] ?? DecodeString(8584, 791579, 0);
		}

		public static string GetString8585()
		{
			return Cache[8585] ?? DecodeString(8585, 791579, 0);
		}

		public static string GetString8586()
		{
			return Cache[8586] ?? DecodeString(8586, 791579, 0);
		}

		public static string GetString8587()
		{
			return Cache[8587] ?? DecodeString(8587, 791579, 0);
		}

		public static string GetString8588()
		{
			return Cache[8588] ?? DecodeString(8588, 791579, 0);
		}

		public static string GetString8589()
		{
			return Cache[8589] ?? DecodeString(8589, 791579, 0);
		}

		public static string GetString8590()
		{
			return Cache[8590] ?? DecodeString(8590, 791579, 0);
		}

		public static string GetString8591()
		{
			return Cache[8591] ?? DecodeString(8591, 791579, 0);
		}

		public static string GetString8592()
		{
			return Cache[8592] ?? DecodeString(8592, 791579, 0);
		}

		public static string GetString8593()
		{
			return Cache[8593] ?? DecodeString(8593, 791579, 0);
		}

		public static string GetString8594()
		{
			return Cache[8594] ?? DecodeString(8594, 791579, 0);
		}

		public static string GetString8595()
		{
			return Cache[8595] ?? DecodeString(8595, 791579, 0);
		}

		public static string GetString8596()
		{
			return Cache[8596] ?? DecodeString(8596, 791579, 0);
		}

		public static string GetString8597()
		{
			return Cache[8597] ?? DecodeString(8597, 791579, 0);
		}

		public static string GetString8598()
		{
			return Cache[8598] ?? DecodeString(8598, 791579, 0);
		}

		public static string GetString8599()
		{
			return Cache[8599] ?? DecodeString(8599, 791579, 0);
		}

		public static string GetString8600()
		{
			return Cache[8600] ?? DecodeString(8600, 791579, 0);
		}

		public static string GetString8601()
		{
			return Cache[8601] ?? DecodeString(8601, 791579, 0);
		}

		public static string GetString8602()
		{
			return Cache[8602] ?? DecodeString(8602, 791579, 0);
		}

		public static string GetString8603()
		{
			return Cache[8603] ?? DecodeString(8603, 791579, 0);
		}

		public static string GetString8604()
		{
			return Cache[8604] ?? DecodeString(8604, 791579, 0);
		}

		public static string GetString8605()
		{
			return Cache[8605] ?? DecodeString(8605, 791579, 0);
		}

		public static string GetString8606()
		{
			return Cache[8606] ?? DecodeString(8606, 791579, 0);
		}

		public static string GetString8607()
		{
			return Cache[8607] ?? DecodeString(8607, 791579, 0);
		}

		public static string GetString8608()
		{
			return Cache[8608] ?? DecodeString(8608, 791579, 0);
		}

		public static string GetString8609()
		{
			return Cache[8609] ?? DecodeString(8609, 791579, 0);
		}

		public static string GetString8610()
		{
			return Cache[8610] ?? DecodeString(8610, 791579, 0);
		}

		public static string GetString8611()
		{
			return Cache[8611] ?? DecodeString(8611, 791579, 0);
		}

		public static string GetString8612()
		{
			return Cache[8612] ?? DecodeString(8612, 791579, 0);
		}

		public static string GetString8613()
		{
			return Cache[8613] ?? DecodeString(8613, 791579, 0);
		}

		public static string GetString8614()
		{
			return Cache[8614] ?? DecodeString(8614, 791579, 0);
		}

		public static string GetString8615()
		{
			return Cache[8615] ?? DecodeString(8615, 791579, 0);
		}

		public static string GetString8616()
		{
			return Cache[8616] ?? DecodeString(8616, 791579, 0);
		}

		public static string GetString8617()
		{
			return Cache[8617] ?? DecodeString(8617, 791579, 0);
		}

		public static string GetString8618()
		{
			return Cache[8618] ?? DecodeString(8618, 791579, 0);
		}

		public static string GetString8619()
		{
			return Cache[8619] ?? DecodeString(8619, 791579, 0);
		}

		public static string GetString8620()
		{
			return Cache[8620] ?? DecodeString(8620, 791579, 0);
		}

		public static string GetString8635()
		{
			return Cache[8635] ?? DecodeString(8635, 791579, 0);
		}

		public static string GetString8636()
		{
			return Cache[8636] ?? DecodeString(8636, 791579, 0);
		}

		public static string GetString8722()
		{
			return Cache[8722] ?? DecodeString(8722, 791579, 0);
		}

		public static string GetString8773()
		{
			return Cache[8773] ?? DecodeString(8773, 791579, 0);
		}

		public static string GetString8829()
		{
			return Cache[8829] ?? DecodeString(8829, 791579, 0);
		}

		public static string GetString8830()
		{
			return Cache[8830] ?? DecodeString(8830, 791579, 0);
		}

		public static string GetString8873()
		{
			return Cache[8873] ?? DecodeString(8873, 791579, 0);
		}

		public static string GetString8895()
		{
			return Cache[8895] ?? DecodeString(8895, 791579, 0);
		}

		public static string GetString8919()
		{
			return Cache[8919] ?? DecodeString(8919, 791579, 0);
		}

		public static string GetString8921()
		{
			return Cache[8921] ?? DecodeString(8921, 791579, 0);
		}

		public static string GetString8923()
		{
			return Cache[8923] ?? DecodeString(8923, 791579, 0);
		}

		public static string GetString8925()
		{
			return Cache[8925] ?? DecodeString(8925, 791579, 0);
		}

		public static string GetString8933()
		{
			return Cache[8933] ?? DecodeString(8933, 791579, 0);
		}

		public static string GetString9030()
		{
			return Cache[9030] ?? DecodeString(9030, 791579, 0);
		}

		public static string GetString9031()
		{
			return Cache[9031] ?? DecodeString(9031, 791579, 0);
		}

		public static string GetString9124()
		{
			return Cache[9124] ?? DecodeString(9124, 791579, 0);
		}

		public static string Text9288()
		{
			return Cache[9288] ?? DecodeString(9288, 791579, 0);
		}

		public static string GetString9300()
		{
			return Cache[9300] ?? DecodeString(9300, 791579, 0);
		}

		public static string GetString9303()
		{
			return Cache[9303] ?? DecodeString(9303, 791579, 0);
		}

		public static string GetString9395()
		{
			return Cache[9395] ?? DecodeString(9395, 791579, 0);
		}

		public static string Text9407()
		{
			return Cache[9407] ?? DecodeString(9407, 791579, 0);
		}

		public static string GetString9446()
		{
			return Cache[9446] ?? DecodeString(9446, 791579, 0);
		}

		public static string Text9465()
		{
			return Cache[9465] ?? DecodeString(9465, 791579, 0);
		}

		public static string Text9466()
		{
			return Cache[9466] ?? DecodeString(9466, 791579, 0);
		}

		public static string Text9467()
		{
			return Cache[9467] ?? DecodeString(9467, 791579, 0);
		}

		public static string Text9468()
		{
			return Cache[9468] ?? DecodeString(9468, 791579, 0);
		}

		public static string Text9469()
		{
			return Cache[9469] ?? DecodeString(9469, 791579, 0);
		}

		public static string Text9470()
		{
			return Cache[9470] ?? DecodeString(9470, 791579, 0);
		}

		public static string Text9471()
		{
			return Cache[9471] ?? DecodeString(9471, 791579, 0);
		}

		public static string Text9472()
		{
			return Cache[9472] ?? DecodeString(9472, 791579, 0);
		}

		public static string Text9473()
		{
			return Cache[9473] ?? DecodeString(9473, 791579, 0);
		}

		public static string Text9474()
		{
			return Cache[9474] ?? DecodeString(9474, 791579, 0);
		}

		public static string Text9475()
		{
			return Cache[9475] ?? DecodeString(9475, 791579, 0);
		}

		public static string Text9476()
		{
			return Cache[9476] ?? DecodeString(9476, 791579, 0);
		}

		public static string Text9477()
		{
			return Cache[9477] ?? DecodeString(9477, 791579, 0);
		}

		public static string Text9478()
		{
			return Cache[9478] ?? DecodeString(9478, 791579, 0);
		}

		public static string Text9479()
		{
			return Cache[9479] ?? DecodeString(9479, 791579, 0);
		}

		public static string Text9480()
		{
			return Cache[9480] ?? DecodeString(9480, 791579, 0);
		}

		public static string Text9481()
		{
			return Cache[9481] ?? DecodeString(9481, 791579, 0);
		}

		public static string Text9482()
		{
			return Cache[9482] ?? DecodeString(9482, 791579, 0);
		}

		public static string Text9483()
		{
			return Cache[9483] ?? DecodeString(9483, 791579, 0);
		}

		public static string Text9484()
		{
			return Cache[9484] ?? DecodeString(9484, 791579, 0);
		}

		public static string Text9485()
		{
			return Cache[9485] ?? DecodeString(9485, 791579, 0);
		}

		public static string Text9486()
		{
			return Cache[9486] ?? DecodeString(9486, 791579, 0);
		}

		public static string Text9487()
		{
			return Cache[9487] ?? DecodeString(9487, 791579, 0);
		}

		public static string Text9488()
		{
			return Cache[9488] ?? DecodeString(9488, 791579, 0);
		}

		public static string Text9489()
		{
			return Cache[9489] ?? DecodeString(9489, 791579, 0);
		}

		public static string Text9490()
		{
			return Cache[9490] ?? DecodeString(9490, 791579, 0);
		}

		public static string Text9491()
		{
			return Cache[9491] ?? DecodeString(9491, 791579, 0);
		}

		public static string Text9492()
		{
			return Cache[9492] ?? DecodeString(9492, 791579, 0);
		}

		public static string Text9493()
		{
			return Cache[9493] ?? DecodeString(9493, 791579, 0);
		}

		public static string Text9494()
		{
			return Cache[9494] ?? DecodeString(9494, 791579, 0);
		}

		public static string Text9495()
		{
			return Cache[9495] ?? DecodeString(9495, 791579, 0);
		}

		public static string Text9496()
		{
			return Cache[9496] ?? DecodeString(9496, 791579, 0);
		}

		public static string Text9497()
		{
			return Cache[9497] ?? DecodeString(9497, 791579, 0);
		}

		public static string Text9498()
		{
			return Cache[9498] ?? DecodeString(9498, 791579, 0);
		}

		public static string Text9499()
		{
			return Cache[9499] ?? DecodeString(9499, 791579, 0);
		}

		public static string Text9500()
		{
			return Cache[9500] ?? DecodeString(9500, 791579, 0);
		}

		public static string Text9501()
		{
			return Cache[9501] ?? DecodeString(9501, 791579, 0);
		}

		public static string Text9502()
		{
			return Cache[9502] ?? DecodeString(9502, 791579, 0);
		}

		public static string Text9503()
		{
			return Cache[9503] ?? DecodeString(9503, 791579, 0);
		}

		public static string Text9504()
		{
			return Cache[9504] ?? DecodeString(9504, 791579, 0);
		}

		public static string Text9505()
		{
			return Cache[9505] ?? DecodeString(9505, 791579, 0);
		}

		public static string Text9506()
		{
			return Cache[9506] ?? DecodeString(9506, 791579, 0);
		}

		public static string Text9507()
		{
			return Cache[9507] ?? DecodeString(9507, 791579, 0);
		}

		public static string Text9508()
		{
			return Cache[9508] ?? DecodeString(9508, 791579, 0);
		}

		public static string Text9509()
		{
			return Cache[9509] ?? DecodeString(9509, 791579, 0);
		}

		public static string Text9510()
		{
			return Cache[9510] ?? DecodeString(9510, 791579, 0);
		}

		public static string Text9511()
		{
			return Cache[9511] ?? DecodeString(9511, 791579, 0);
		}

		public static string Text9512()
		{
			return Cache[9512] ?? DecodeString(9512, 791579, 0);
		}

		public static string Text9513()
		{
			return Cache[9513] ?? DecodeString(9513, 791579, 0);
		}

		public static string Text9514()
		{
			return Cache[9514] ?? DecodeString(9514, 791579, 0);
		}

		public static string Text9515()
		{
			return Cache[9515] ?? DecodeString(9515, 791579, 0);
		}

		public static string Text9516()
		{
			return Cache[9516] ?? DecodeString(9516, 791579, 0);
		}

		public static string Text9517()
		{
			return Cache[9517] ?? DecodeString(9517, 791579, 0);
		}

		public static string Text9518()
		{
			return Cache[9518] ?? DecodeString(9518, 791579, 0);
		}

		public static string Text9519()
		{
			return Cache[9519] ?? DecodeString(9519, 791579, 0);
		}

		public static string Text9520()
		{
			return Cache[9520] ?? DecodeString(9520, 791579, 0);
		}

		public static string Text9521()
		{
			return Cache[9521] ?? DecodeString(9521, 791579, 0);
		}

		public static string Text9522()
		{
			return Cache[9522] ?? DecodeString(9522, 791579, 0);
		}

		public static string Text9523()
		{
			return Cache[9523] ?? DecodeString(9523, 791579, 0);
		}

		public static string Text9524()
		{
			return Cache[9524] ?? DecodeString(9524, 791579, 0);
		}

		public static string Text9525()
		{
			return Cache[9525] ?? DecodeString(9525, 791579, 0);
		}

		public static string Text9526()
		{
			return Cache[9526] ?? DecodeString(9526, 791579, 0);
		}

		public static string Text9527()
		{
			return Cache[9527] ?? DecodeString(9527, 791579, 0);
		}

		public static string Text9528()
		{
			return Cache[9528] ?? DecodeString(9528, 791579, 0);
		}

		public static string Text9529()
		{
			return Cache[9529] ?? DecodeString(9529, 791579, 0);
		}

		public static string Text9530()
		{
			return Cache[9530] ?? DecodeString(9530, 791579, 0);
		}

		public static string Text9531()
		{
			return Cache[9531] ?? DecodeString(9531, 791579, 0);
		}

		public static string Text9532()
		{
			return Cache[9532] ?? DecodeString(9532, 791579, 0);
		}

		public static string Text9533()
		{
			return Cache[9533] ?? DecodeString(9533, 791579, 0);
		}

		public static string Text9534()
		{
			return Cache[9534] ?? DecodeString(9534, 791579, 0);
		}

		public static string Text9535()
		{
			return Cache[9535] ?? DecodeString(9535, 791579, 0);
		}

		public static string Text9536()
		{
			return Cache[9536] ?? DecodeString(9536, 791579, 0);
		}

		public static string Text9537()
		{
			return Cache[9537] ?? DecodeString(9537, 791579, 0);
		}

		public static string Text9538()
		{
			return Cache[9538] ?? DecodeString(9538, 791579, 0);
		}

		public static string Text9539()
		{
			return Cache[9539] ?? DecodeString(9539, 791579, 0);
		}

		public static string GetString9540()
		{
			return Cache[9540] ?? DecodeString(9540, 791579, 0);
		}

		public static string Text9540()
		{
			return Cache[9540] ?? DecodeString(9540, 791579, 0);
		}

		public static string Text9541()
		{
			return Cache[9541] ?? DecodeString(9541, 791579, 0);
		}

		public static string Text9542()
		{
			return Cache[9542] ?? DecodeString(9542, 791579, 0);
		}

		public static string Text9543()
		{
			return Cache[9543] ?? DecodeString(9543, 791579, 0);
		}

		public static string Text9544()
		{
			return Cache[9544] ?? DecodeString(9544, 791579, 0);
		}

		public static string Text9545()
		{
			return Cache[9545] ?? DecodeString(9545, 791579, 0);
		}

		public static string Text9546()
		{
			return Cache[9546] ?? DecodeString(9546, 791579, 0);
		}

		public static string Text9547()
		{
			return Cache[9547] ?? DecodeString(9547, 791579, 0);
		}

		public static string Text9548()
		{
			return Cache[9548] ?? DecodeString(9548, 791579, 0);
		}

		public static string Text9549()
		{
			return Cache[9549] ?? DecodeString(9549, 791579, 0);
		}

		public static string Text9550()
		{
			return Cache[9550] ?? DecodeString(9550, 791579, 0);
		}

		public static string Text9551()
		{
			return Cache[9551] ?? DecodeString(9551, 791579, 0);
		}

		public static string LoadString9552()
		{
			return Cache[9552] ?? DecodeString(9552, 791579, 0);
		}

		public static string Text9552()
		{
			return Cache[9552] ?? DecodeString(9552, 791579, 0);
		}

		public static string Text9553()
		{
			return Cache[9553] ?? DecodeString(9553, 791579, 0);
		}

		public static string Text9554()
		{
			return Cache[9554] ?? DecodeString(9554, 791579, 0);
		}

		public static string Text9555()
		{
			return Cache[9555] ?? DecodeString(9555, 791579, 0);
		}

		public static string Text9556()
		{
			return Cache[9556] ?? DecodeString(9556, 791579, 0);
		}

		public static string Text9557()
		{
			return Cache[9557] ?? DecodeString(9557, 791579, 0);
		}

		public static string Text9558()
		{
			return Cache[9558] ?? DecodeString(9558, 791579, 0);
		}

		public static string Text9559()
		{
			return Cache[9559] ?? DecodeString(9559, 791579, 0);
		}

		public static string Text9560()
		{
			return Cache[9560] ?? DecodeString(9560, 791579, 0);
		}

		public static string Text9561()
		{
			return Cache[9561] ?? DecodeString(9561, 791579, 0);
		}

		public static string Text9562()
		{
			return Cache[9562] ?? DecodeString(9562, 791579, 0);
		}

		public static string Text9563()
		{
			return Cache[9563] ?? DecodeString(9563, 791579, 0);
		}

		public static string Text9564()
		{
			return Cache[9564] ?? DecodeString(9564, 791579, 0);
		}

		public static string Text9565()
		{
			return Cache[9565] ?? DecodeString(9565, 791579, 0);
		}

		public static string Text9566()
		{
			return Cache[9566] ?? DecodeString(9566, 791579, 0);
		}

		public static string Text9567()
		{
			return Cache[9567] ?? DecodeString(9567, 791579, 0);
		}

		public static string Text9568()
		{
			return Cache[9568] ?? DecodeString(9568, 791579, 0);
		}

		public static string Text9569()
		{
			return Cache[9569] ?? DecodeString(9569, 791579, 0);
		}

		public static string Text9570()
		{
			return Cache[9570] ?? DecodeString(9570, 791579, 0);
		}

		public static string Text9571()
		{
			return Cache[9571] ?? DecodeString(9571, 791579, 0);
		}

		public static string Text9572()
		{
			return Cache[9572] ?? DecodeString(9572, 791579, 0);
		}

		public static string Text9573()
		{
			return Cache[9573] ?? DecodeString(9573, 791579, 0);
		}

		public static string Text9574()
		{
			return Cache[9574] ?? DecodeString(9574, 791579, 0);
		}

		public static string Text9575()
		{
			return Cache[9575] ?? DecodeString(9575, 791579, 0);
		}

		public static string Text9576()
		{
			return Cache[9576] ?? DecodeString(9576, 791579, 0);
		}

		public static string Text9577()
		{
			return Cache[9577] ?? DecodeString(9577, 791579, 0);
		}

		public static string Text9578()
		{
			return Cache[9578] ?? DecodeString(9578, 791579, 0);
		}

		public static string Text9579()
		{
			return Cache[9579] ?? DecodeString(9579, 791579, 0);
		}

		public static string Text9580()
		{
			return Cache[9580] ?? DecodeString(9580, 791579, 0);
		}

		public static string Text9581()
		{
			return Cache[9581] ?? DecodeString(9581, 791579, 0);
		}

		public static string Text9582()
		{
			return Cache[9582] ?? DecodeString(9582, 791579, 0);
		}

		public static string Text9583()
		{
			return Cache[9583] ?? DecodeString(9583, 791579, 0);
		}

		public static string Text9584()
		{
			return Cache[9584] ?? DecodeString(9584, 791579, 0);
		}

		public static string Text9585()
		{
			return Cache[9585] ?? DecodeString(9585, 791579, 0);
		}

		public static string Text9586()
		{
			return Cache[9586] ?? DecodeString(9586, 791579, 0);
		}

		public static string Text9587()
		{
			return Cache[9587] ?? DecodeString(9587, 791579, 0);
		}

		public static string GetString9588()
		{
			return Cache[9588] ?? DecodeString(9588, 791579, 0);
		}

		public static string Text9588()
		{
			return Cache[9588] ?? DecodeString(9588, 791579, 0);
		}

		public static string Text9589()
		{
			return Cache[9589] ?? DecodeString(9589, 791579, 0);
		}

		public static string Text9590()
		{
			return Cache[9590] ?? DecodeString(9590, 791579, 0);
		}

		public static string Text9591()
		{
			return Cache[9591] ?? DecodeString(9591, 791579, 0);
		}

		public static string Text9592()
		{
			return Cache[9592] ?? DecodeString(9592, 791579, 0);
		}

		public static string Text9593()
		{
			return Cache[9593] ?? DecodeString(9593, 791579, 0);
		}

		public static string Text9594()
		{
			return Cache[9594] ?? DecodeString(9594, 791579, 0);
		}

		public static string Text9595()
		{
			return Cache[9595] ?? DecodeString(9595, 791579, 0);
		}

		public static string Text9596()
		{
			return Cache[9596] ?? DecodeString(9596, 791579, 0);
		}

		public static string Text9597()
		{
			return Cache[9597] ?? DecodeString(9597, 791579, 0);
		}

		public static string Text9598()
		{
			return Cache[9598] ?? DecodeString(9598, 791579, 0);
		}

		public static string Text9599()
		{
			return Cache[9599] ?? DecodeString(9599, 791579, 0);
		}

		public static string GetString9600()
		{
			return Cache[9600] ?? DecodeString(9600, 791579, 0);
		}

		public static string Text9600()
		{
			return Cache[9600] ?? DecodeString(9600, 791579, 0);
		}

		public static string Text9601()
		{
			return Cache[9601] ?? DecodeString(9601, 791579, 0);
		}

		public static string Text9602()
		{
			return Cache[9602] ?? DecodeString(9602, 791579, 0);
		}

		public static string Text9603()
		{
			return Cache[9603] ?? DecodeString(9603, 791579, 0);
		}

		public static string Text9604()
		{
			return Cache[9604] ?? DecodeString(9604, 791579, 0);
		}

		public static string Text9605()
		{
			return Cache[9605] ?? DecodeString(9605, 791579, 0);
		}

		public static string Text9606()
		{
			return Cache[9606] ?? DecodeString(9606, 791579, 0);
		}

		public static string Text9607()
		{
			return Cache[9607] ?? DecodeString(9607, 791579, 0);
		}

		public static string GetString9608()
		{
			return Cache[9608] ?? DecodeString(9608, 791579, 0);
		}

		public static string Text9608()
		{
			return Cache[9608] ?? DecodeString(9608, 791579, 0);
		}

		public static string Text9609()
		{
			return Cache[9609] ?? DecodeString(9609, 791579, 0);
		}

		public static string Text9610()
		{
			return Cache[9610] ?? DecodeString(9610, 791579, 0);
		}

		public static string Text9611()
		{
			return Cache[9611] ?? DecodeString(9611, 791579, 0);
		}

		public static string Text9612()
		{
			return Cache[9612] ?? DecodeString(9612, 791579, 0);
		}

		public static string Text9613()
		{
			return Cache[9613] ?? DecodeString(9613, 791579, 0);
		}

		public static string Text9614()
		{
			return Cache[9614] ?? DecodeString(9614, 791579, 0);
		}

		public static string Text9615()
		{
			return Cache[9615] ?? DecodeString(9615, 791579, 0);
		}

		public static string Text9616()
		{
			return Cache[9616] ?? DecodeString(9616, 791579, 0);
		}

		public static string Text9617()
		{
			return Cache[9617] ?? DecodeString(9617, 791579, 0);
		}

		public static string Text9618()
		{
			return Cache[9618] ?? DecodeString(9618, 791579, 0);
		}

		public static string Text9619()
		{
			return Cache[9619] ?? DecodeString(9619, 791579, 0);
		}

		public static string Text9620()
		{
			return Cache[9620] ?? DecodeString(9620, 791579, 0);
		}

		public static string Text9621()
		{
			return Cache[9621] ?? DecodeString(9621, 791579, 0);
		}

		public static string Text9622()
		{
			return Cache[9622] ?? DecodeString(9622, 791579, 0);
		}

		public static string Text9623()
		{
			return Cache[9623] ?? DecodeString(9623, 791579, 0);
		}

		public static string Text9624()
		{
			return Cache[9624] ?? DecodeString(9624, 791579, 0);
		}

		public static string Text9625()
		{
			return Cache[9625] ?? DecodeString(9625, 791579, 0);
		}

		public static string Text9626()
		{
			return Cache[9626] ?? DecodeString(9626, 791579, 0);
		}

		public static string Text9627()
		{
			return Cache[9627] ?? DecodeString(9627, 791579, 0);
		}

		public static string GetString9628()
		{
			return Cache[9628] ?? DecodeString(9628, 791579, 0);
		}

		public static string Text9628()
		{
			return Cache[9628] ?? DecodeString(9628, 791579, 0);
		}

		public static string Text9629()
		{
			return Cache[9629] ?? DecodeString(9629, 791579, 0);
		}

		public static string Text9630()
		{
			return Cache[9630] ?? DecodeString(9630, 791579, 0);
		}

		public static string Text9631()
		{
			return Cache[9631] ?? DecodeString(9631, 791579, 0);
		}

		public static string Text9632()
		{
			return Cache[9632] ?? DecodeString(9632, 791579, 0);
		}

		public static string Text9633()
		{
			return Cache[9633] ?? DecodeString(9633, 791579, 0);
		}

		public static string Text9634()
		{
			return Cache[9634] ?? DecodeString(9634, 791579, 0);
		}

		public static string Text9635()
		{
			return Cache[9635] ?? DecodeString(9635, 791579, 0);
		}

		public static string Text9636()
		{
			return Cache[9636] ?? DecodeString(9636, 791579, 0);
		}

		public static string Text9637()
		{
			return Cache[9637] ?? DecodeString(9637, 791579, 0);
		}

		public static string Text9638()
		{
			return Cache[9638] ?? DecodeString(9638, 791579, 0);
		}

		public static string Text9639()
		{
			return Cache[9639] ?? DecodeString(9639, 791579, 0);
		}

		public static string Text9640()
		{
			return Cache[9640] ?? DecodeString(9640, 791579, 0);
		}

		public static string Text9641()
		{
			return Cache[9641] ?? DecodeString(9641, 791579, 0);
		}

		public static string Text9642()
		{
			return Cache[9642] ?? DecodeString(9642, 791579, 0);
		}

		public static string Text9643()
		{
			return Cache[9643] ?? DecodeString(9643, 791579, 0);
		}

		public static string Text9644()
		{
			return Cache[9644] ?? DecodeString(9644, 791579, 0);
		}

		public static string Text9645()
		{
			return Cache[9645] ?? DecodeString(9645, 791579, 0);
		}

		public static string Text9646()
		{
			return Cache[9646] ?? DecodeString(9646, 791579, 0);
		}

		public static string Text9647()
		{
			return Cache[9647] ?? DecodeString(9647, 791579, 0);
		}

		public static string Text9648()
		{
			return Cache[9648] ?? DecodeString(9648, 791579, 0);
		}

		public static string Text9649()
		{
			return Cache[9649] ?? DecodeString(9649, 791579, 0);
		}

		public static string Text9650()
		{
			return Cache[9650] ?? DecodeString(9650, 791579, 0);
		}

		public static string Text9651()
		{
			return Cache[9651] ?? DecodeString(9651, 791579, 0);
		}

		public static string Text9652()
		{
			return Cache[9652] ?? DecodeString(9652, 791579, 0);
		}

		public static string Text9653()
		{
			return Cache[9653] ?? DecodeString(9653, 791579, 0);
		}

		public static string Text9654()
		{
			return Cache[9654] ?? DecodeString(9654, 791579, 0);
		}

		public static string Text9655()
		{
			return Cache[9655] ?? DecodeString(9655, 791579, 0);
		}

		public static string Text9656()
		{
			return Cache[9656] ?? DecodeString(9656, 791579, 0);
		}

		public static string Text9657()
		{
			return Cache[9657] ?? DecodeString(9657, 791579, 0);
		}

		public static string Text9658()
		{
			return Cache[9658] ?? DecodeString(9658, 791579, 0);
		}

		public static string Text9659()
		{
			return Cache[9659] ?? DecodeString(9659, 791579, 0);
		}

		public static string Text9660()
		{
			return Cache[9660] ?? DecodeString(9660, 791579, 0);
		}

		public static string Text9661()
		{
			return Cache[9661] ?? DecodeString(9661, 791579, 0);
		}

		public static string Text9662()
		{
			return Cache[9662] ?? DecodeString(9662, 791579, 0);
		}

		public static string Text9663()
		{
			return Cache[9663] ?? DecodeString(9663, 791579, 0);
		}

		public static string Text9664()
		{
			return Cache[9664] ?? DecodeString(9664, 791579, 0);
		}

		public static string Text9665()
		{
			return Cache[9665] ?? DecodeString(9665, 791579, 0);
		}

		public static string Text9666()
		{
			return Cache[9666] ?? DecodeString(9666, 791579, 0);
		}

		public static string GetString9667()
		{
			return Cache[9667] ?? DecodeString(9667, 791579, 0);
		}

		public static string Text9667()
		{
			return Cache[9667] ?? DecodeString(9667, 791579, 0);
		}

		public static string Text9668()
		{
			return Cache[9668] ?? DecodeString(9668, 791579, 0);
		}

		public static string Text9669()
		{
			return Cache[9669] ?? DecodeString(9669, 791579, 0);
		}

		public static string Text9670()
		{
			return Cache[9670] ?? DecodeString(9670, 791579, 0);
		}

		public static string Text9671()
		{
			return Cache[9671] ?? DecodeString(9671, 791579, 0);
		}

		public static string Text9672()
		{
			return Cache[9672] ?? DecodeString(9672, 791579, 0);
		}

		public static string Text9673()
		{
			return Cache[9673] ?? DecodeString(9673, 791579, 0);
		}

		public static string Text9674()
		{
			return Cache[9674] ?? DecodeString(9674, 791579, 0);
		}

		public static string Text9675()
		{
			return Cache[9675] ?? DecodeString(9675, 791579, 0);
		}

		public static string Text9676()
		{
			return Cache[9676] ?? DecodeString(9676, 791579, 0);
		}

		public static string Text9677()
		{
			return Cache[9677] ?? DecodeString(9677, 791579, 0);
		}

		public static string Text9678()
		{
			return Cache[9678] ?? DecodeString(9678, 791579, 0);
		}

		public static string Text9679()
		{
			return Cache[9679] ?? DecodeString(9679, 791579, 0);
		}

		public static string Text9680()
		{
			return Cache[9680] ?? DecodeString(9680, 791579, 0);
		}

		public static string Text9681()
		{
			return Cache[9681] ?? DecodeString(9681, 791579, 0);
		}

		public static string Text9682()
		{
			return Cache[9682] ?? DecodeString(9682, 791579, 0);
		}

		public static string Text9683()
		{
			return Cache[9683] ?? DecodeString(9683, 791579, 0);
		}

		public static string Text9684()
		{
			return Cache[9684] ?? DecodeString(9684, 791579, 0);
		}

		public static string Text9685()
		{
			return Cache[9685] ?? DecodeString(9685, 791579, 0);
		}

		public static string Text9686()
		{
			return Cache[9686] ?? DecodeString(9686, 791579, 0);
		}

		public static string Text9687()
		{
			return Cache[9687] ?? DecodeString(9687, 791579, 0);
		}

		public static string Text9688()
		{
			return Cache[9688] ?? DecodeString(9688, 791579, 0);
		}

		public static string Text9689()
		{
			return Cache[9689] ?? DecodeString(9689, 791579, 0);
		}

		public static string Text9690()
		{
			return Cache[9690] ?? DecodeString(9690, 791579, 0);
		}

		public static string Text9691()
		{
			return Cache[9691] ?? DecodeString(9691, 791579, 0);
		}

		public static string Text9692()
		{
			return Cache[9692] ?? DecodeString(9692, 791579, 0);
		}

		public static string Text9693()
		{
			return Cache[9693] ?? DecodeString(9693, 791579, 0);
		}

		public static string GetString9694()
		{
			return Cache[9694] ?? DecodeString(9694, 791579, 0);
		}

		public static string Text9694()
		{
			return Cache[9694] ?? DecodeString(9694, 791579, 0);
		}

		public static string Text9695()
		{
			return Cache[9695] ?? DecodeString(9695, 791579, 0);
		}

		public static string Text9696()
		{
			return Cache[9696] ?? DecodeString(9696, 791579, 0);
		}

		public static string Text9697()
		{
			return Cache[9697] ?? DecodeString(9697, 791579, 0);
		}

		public static string Text9698()
		{
			return Cache[9698] ?? DecodeString(9698, 791579, 0);
		}

		public static string Text9699()
		{
			return Cache[9699] ?? DecodeString(9699, 791579, 0);
		}

		public static string Text9700()
		{
			return Cache[9700] ?? DecodeString(9700, 791579, 0);
		}

		public static string Text9701()
		{
			return Cache[9701] ?? DecodeString(9701, 791579, 0);
		}

		public static string Text9702()
		{
			return Cache[9702] ?? DecodeString(9702, 791579, 0);
		}

		public static string Text9703()
		{
			return Cache[9703] ?? DecodeString(9703, 791579, 0);
		}

		public static string Text9704()
		{
			return Cache[9704] ?? DecodeString(9704, 791579, 0);
		}

		public static string Text9705()
		{
			return Cache[9705] ?? DecodeString(9705, 791579, 0);
		}

		public static string Text9706()
		{
			return Cache[9706] ?? DecodeString(9706, 791579, 0);
		}

		public static string LoadString9707()
		{
			return Cache[9707] ?? DecodeString(9707, 791579, 0);
		}

		public static string Text9707()
		{
			return Cache[9707] ?? DecodeString(9707, 791579, 0);
		}

		public static string Text9708()
		{
			return Cache[9708] ?? DecodeString(9708, 791579, 0);
		}

		public static string Text9709()
		{
			return Cache[9709] ?? DecodeString(9709, 791579, 0);
		}

		public static string Text9710()
		{
			return Cache[9710] ?? DecodeString(9710, 791579, 0);
		}

		public static string Text9711()
		{
			return Cache[9711] ?? DecodeString(9711, 791579, 0);
		}

		public static string Text9712()
		{
			return Cache[9712] ?? DecodeString(9712, 791579, 0);
		}

		public static string Text9713()
		{
			return Cache[9713] ?? DecodeString(9713, 791579, 0);
		}

		public static string Text9714()
		{
			return Cache[9714] ?? DecodeString(9714, 791579, 0);
		}

		public static string Text9715()
		{
			return Cache[9715] ?? DecodeString(9715, 791579, 0);
		}

		public static string Text9716()
		{
			return Cache[9716] ?? DecodeString(9716, 791579, 0);
		}

		public static string Text9717()
		{
			return Cache[9717] ?? DecodeString(9717, 791579, 0);
		}

		public static string Text9718()
		{
			return Cache[9718] ?? DecodeString(9718, 791579, 0);
		}

		public static string Text9719()
		{
			return Cache[9719] ?? DecodeString(9719, 791579, 0);
		}

		public static string Text9720()
		{
			return Cache[9720] ?? DecodeString(9720, 791579, 0);
		}

		public static string Text9721()
		{
			return Cache[9721] ?? DecodeString(9721, 791579, 0);
		}

		public static string Text9722()
		{
			return Cache[9722] ?? DecodeString(9722, 791579, 0);
		}

		public static string Text9723()
		{
			return Cache[9723] ?? DecodeString(9723, 791579, 0);
		}

		public static string Text9724()
		{
			return Cache[9724] ?? DecodeString(9724, 791579, 0);
		}

		public static string Text9725()
		{
			return Cache[9725] ?? DecodeString(9725, 791579, 0);
		}

		public static string Text9726()
		{
			return Cache[9726] ?? DecodeString(9726, 791579, 0);
		}

		public static string Text9727()
		{
			return Cache[9727] ?? DecodeString(9727, 791579, 0);
		}

		public static string GetString9728()
		{
			return Cache[9728] ?? DecodeString(9728, 791579, 0);
		}

		public static string Text9728()
		{
			return Cache[9728] ?? DecodeString(9728, 791579, 0);
		}

		public static string Text9729()
		{
			return Cache[9729] ?? DecodeString(9729, 791579, 0);
		}

		public static string Text9730()
		{
			return Cache[9730] ?? DecodeString(9730, 791579, 0);
		}

		public static string Text9731()
		{
			return Cache[9731] ?? DecodeString(9731, 791579, 0);
		}

		public static string Text9732()
		{
			return Cache[9732] ?? DecodeString(9732, 791579, 0);
		}

		public static string Text9733()
		{
			return Cache[9733] ?? DecodeString(9733, 791579, 0);
		}

		public static string Text9734()
		{
			return Cache[9734] ?? DecodeString(9734, 791579, 0);
		}

		public static string Text9735()
		{
			return Cache[9735] ?? DecodeString(9735, 791579, 0);
		}

		public static string Text9736()
		{
			return Cache[9736] ?? DecodeString(9736, 791579, 0);
		}

		public static string Text9737()
		{
			return Cache[9737] ?? DecodeString(9737, 791579, 0);
		}

		public static string GetString9797()
		{
			return Cache[9797] ?? DecodeString(9797, 791579, 0);
		}

		public static string GetString9809()
		{
			return Cache[9809] ?? DecodeString(9809, 791579, 0);
		}

		public static string GetString9810()
		{
			return Cache[9810] ?? DecodeString(9810, 791579, 0);
		}

		public static string GetString9811()
		{
			return Cache[9811] ?? DecodeString(9811, 791579, 0);
		}

		public static string GetString9820()
		{
			return Cache[9820] ?? DecodeString(9820, 791579, 0);
		}

		public static string GetString9838()
		{
			return Cache[9838] ?? DecodeString(9838, 791579, 0);
		}

		public static string Text9901()
		{
			return Cache[9901] ?? DecodeString(9901, 791579, 0);
		}

		public static string GetString9906()
		{
			return Cache[9906] ?? DecodeString(9906, 791579, 0);
		}

		public static string GetString9909()
		{
			return Cache[9909] ?? DecodeString(9909, 791579, 0);
		}

		public static string GetString9988()
		{
			return Cache[9988] ?? DecodeString(9988, 791579, 0);
		}

		public static string GetString10012()
		{
			return Cache[10012] ?? DecodeString(10012, 791579, 0);
		}

		public static string GetString10014()
		{
			return Cache[10014] ?? DecodeString(10014, 791579, 0);
		}

		public static string Text10064()
		{
			return Cache[10064] ?? DecodeString(10064, 791579, 0);
		}

		public static string Text10065()
		{
			return Cache[10065] ?? DecodeString(10065, 791579, 0);
		}

		public static string Text10066()
		{
			return Cache[10066] ?? DecodeString(10066, 791579, 0);
		}

		public static string Text10067()
		{
			return Cache[10067] ?? DecodeString(10067, 791579, 0);
		}

		public static string Text10068()
		{
			return Cache[10068] ?? DecodeString(10068, 791579, 0);
		}

		public static string Text10069()
		{
			return Cache[10069] ?? DecodeString(10069, 791579, 0);
		}

		public static string Text10070()
		{
			return Cache[10070] ?? DecodeString(10070, 791579, 0);
		}

		public static string Text10071()
		{
			return Cache[10071] ?? DecodeString(10071, 791579, 0);
		}

		public static string Text10072()
		{
			return Cache[10072] ?? DecodeString(10072, 791579, 0);
		}

		public static string Text10073()
		{
			return Cache[10073] ?? DecodeString(10073, 791579, 0);
		}

		public static string Text10074()
		{
			return Cache[10074] ?? DecodeString(10074, 791579, 0);
		}

		public static string Text10075()
		{
			return Cache[10075] ?? DecodeString(10075, 791579, 0);
		}

		public static string Text10076()
		{
			return Cache[10076] ?? DecodeString(10076, 791579, 0);
		}

		public static string Text10077()
		{
			return Cache[10077] ?? DecodeString(10077, 791579, 0);
		}

		public static string Text10078()
		{
			return Cache[10078] ?? DecodeString(10078, 791579, 0);
		}

		public static string Text10079()
		{
			return Cache[10079] ?? DecodeString(10079, 791579, 0);
		}

		public static string Text10080()
		{
			return Cache[10080] ?? DecodeString(10080, 791579, 0);
		}

		public static string Text10081()
		{
			return Cache[10081] ?? DecodeString(10081, 791579, 0);
		}

		public static string Text10082()
		{
			return Cache[10082] ?? DecodeString(10082, 791579, 0);
		}

		public static string Text10083()
		{
			return Cache[10083] ?? DecodeString(10083, 791579, 0);
		}

		public static string Text10084()
		{
			return Cache[10084] ?? DecodeString(10084, 791579, 0);
		}

		public static string Text10085()
		{
			return Cache[10085] ?? DecodeString(10085, 791579, 0);
		}

		public static string Text10086()
		{
			return Cache[10086] ?? DecodeString(10086, 791579, 0);
		}

		public static string Text10087()
		{
			return Cache[10087] ?? DecodeString(10087, 791579, 0);
		}

		public static string Text10088()
		{
			return Cache[10088] ?? DecodeString(10088, 791579, 0);
		}

		public static string Text10089()
		{
			return Cache[10089] ?? DecodeString(10089, 791579, 0);
		}

		public static string Text10090()
		{
			return Cache[10090] ?? DecodeString(10090, 791579, 0);
		}

		public static string Text10091()
		{
			return Cache[10091] ?? DecodeString(10091, 791579, 0);
		}

		public static string Text10092()
		{
			return Cache[10092] ?? DecodeString(10092, 791579, 0);
		}

		public static string Text10093()
		{
			return Cache[10093] ?? DecodeString(10093, 791579, 0);
		}

		public static string Text10094()
		{
			return Cache[10094] ?? DecodeString(10094, 791579, 0);
		}

		public static string Text10095()
		{
			return Cache[10095] ?? DecodeString(10095, 791579, 0);
		}

		public static string Text10096()
		{
			return Cache[10096] ?? DecodeString(10096, 791579, 0);
		}

		public static string Text10097()
		{
			return Cache[10097] ?? DecodeString(10097, 791579, 0);
		}

		public static string Text10098()
		{
			return Cache[10098] ?? DecodeString(10098, 791579, 0);
		}

		public static string Text10099()
		{
			return Cache[10099] ?? DecodeString(10099, 791579, 0);
		}

		public static string Text10100()
		{
			return Cache[10100] ?? DecodeString(10100, 791579, 0);
		}

		public static string Text10101()
		{
			return Cache[10101] ?? DecodeString(10101, 791579, 0);
		}

		public static string Text10102()
		{
			return Cache[10102] ?? DecodeString(10102, 791579, 0);
		}

		public static string Text10103()
		{
			return Cache[10103] ?? DecodeString(10103, 791579, 0);
		}

		public static string Text10104()
		{
			return Cache[10104] ?? DecodeString(10104, 791579, 0);
		}

		public static string Text10105()
		{
			return Cache[10105] ?? DecodeString(10105, 791579, 0);
		}

		public static string Text10106()
		{
			return Cache[10106] ?? DecodeString(10106, 791579, 0);
		}

		public static string Text10107()
		{
			return Cache[10107] ?? DecodeString(10107, 791579, 0);
		}

		public static string Text10108()
		{
			return Cache[10108] ?? DecodeString(10108, 791579, 0);
		}

		public static string Text10109()
		{
			return Cache[10109] ?? DecodeString(10109, 791579, 0);
		}

		public static string Text10110()
		{
			return Cache[10110] ?? DecodeString(10110, 791579, 0);
		}

		public static string Text10111()
		{
			return Cache[10111] ?? DecodeString(10111, 791579, 0);
		}

		public static string Text10112()
		{
			return Cache[10112] ?? DecodeString(10112, 791579, 0);
		}

		public static string Text10113()
		{
			return Cache[10113] ?? DecodeString(10113, 791579, 0);
		}

		public static string Text10114()
		{
			return Cache[10114] ?? DecodeString(10114, 791579, 0);
		}

		public static string Text10115()
		{
			return Cache[10115] ?? DecodeString(10115, 791579, 0);
		}

		public static string Text10116()
		{
			return Cache[10116] ?? DecodeString(10116, 791579, 0);
		}

		public static string Text10117()
		{
			return Cache[10117] ?? DecodeString(10117, 791579, 0);
		}

		public static string Text10118()
		{
			return Cache[10118] ?? DecodeString(10118, 791579, 0);
		}

		public static string Text10119()
		{
			return Cache[10119] ?? DecodeString(10119, 791579, 0);
		}

		public static string Text10120()
		{
			return Cache[10120] ?? DecodeString(10120, 791579, 0);
		}

		public static string Text10121()
		{
			return Cache[10121] ?? DecodeString(10121, 791579, 0);
		}

		public static string Text10122()
		{
			return Cache[10122] ?? DecodeString(10122, 791579, 0);
		}

		public static string Text10123()
		{
			return Cache[10123] ?? DecodeString(10123, 791579, 0);
		}

		public static string Text10124()
		{
			return Cache[10124] ?? DecodeString(10124, 791579, 0);
		}

		public static string Text10125()
		{
			return Cache[10125] ?? DecodeString(10125, 791579, 0);
		}

		public static string Text10126()
		{
			return Cache[10126] ?? DecodeString(10126, 791579, 0);
		}

		public static string Text10127()
		{
			return Cache[10127] ?? DecodeString(10127, 791579, 0);
		}

		public static string Text10128()
		{
			return Cache[10128] ?? DecodeString(10128, 791579, 0);
		}

		public static string Text10129()
		{
			return Cache[10129] ?? DecodeString(10129, 791579, 0);
		}

		public static string Text10130()
		{
			return Cache[10130] ?? DecodeString(10130, 791579, 0);
		}

		public static string Text10131()
		{
			return Cache[10131] ?? DecodeString(10131, 791579, 0);
		}

		public static string Text10132()
		{
			return Cache[10132] ?? DecodeString(10132, 791579, 0);
		}

		public static string Text10133()
		{
			return Cache[10133] ?? DecodeString(10133, 791579, 0);
		}

		public static string Text10134()
		{
			return Cache[10134] ?? DecodeString(10134, 791579, 0);
		}

		public static string Text10135()
		{
			return Cache[10135] ?? DecodeString(10135, 791579, 0);
		}

		public static string Text10136()
		{
			return Cache[10136] ?? DecodeString(10136, 791579, 0);
		}

		public static string Text10137()
		{
			return Cache[10137] ?? DecodeString(10137, 791579, 0);
		}

		public static string Text10138()
		{
			return Cache[10138] ?? DecodeString(10138, 791579, 0);
		}

		public static string Text10139()
		{
			return Cache[10139] ?? DecodeString(10139, 791579, 0);
		}

		public static string Text10140()
		{
			return Cache[10140] ?? DecodeString(10140, 791579, 0);
		}

		public static string Text10141()
		{
			return Cache[10141] ?? DecodeString(10141, 791579, 0);
		}

		public static string Text10142()
		{
			return Cache[10142] ?? DecodeString(10142, 791579, 0);
		}

		public static string Text10143()
		{
			return Cache[10143] ?? DecodeString(10143, 791579, 0);
		}

		public static string Text10144()
		{
			return Cache[10144] ?? DecodeString(10144, 791579, 0);
		}

		public static string Text10145()
		{
			return Cache[10145] ?? DecodeString(10145, 791579, 0);
		}

		public static string Text10146()
		{
			return Cache[10146] ?? DecodeString(10146, 791579, 0);
		}

		public static string Text10147()
		{
			return Cache[10147] ?? DecodeString(10147, 791579, 0);
		}

		public static string Text10148()
		{
			return Cache[10148] ?? DecodeString(10148, 791579, 0);
		}

		public static string Text10149()
		{
			return Cache[10149] ?? DecodeString(10149, 791579, 0);
		}

		public static string Text10150()
		{
			return Cache[10150] ?? DecodeString(10150, 791579, 0);
		}

		public static string Text10151()
		{
			return Cache[10151] ?? DecodeString(10151, 791579, 0);
		}

		public static string Text10152()
		{
			return Cache[10152] ?? DecodeString(10152, 791579, 0);
		}

		public static string Text10153()
		{
			return Cache[10153] ?? DecodeString(10153, 791579, 0);
		}

		public static string Text10154()
		{
			return Cache[10154] ?? DecodeString(10154, 791579, 0);
		}

		public static string Text10155()
		{
			return Cache[10155] ?? DecodeString(10155, 791579, 0);
		}

		public static string Text10156()
		{
			return Cache[10156] ?? DecodeString(10156, 791579, 0);
		}

		public static string Text10157()
		{
			return Cache[10157] ?? DecodeString(10157, 791579, 0);
		}

		public static string Text10158()
		{
			return Cache[10158] ?? DecodeString(10158, 791579, 0);
		}

		public static string Text10159()
		{
			return Cache[10159] ?? DecodeString(10159, 791579, 0);
		}

		public static string Text10160()
		{
			return Cache[10160] ?? DecodeString(10160, 791579, 0);
		}

		public static string Text10161()
		{
			return Cache[10161] ?? DecodeString(10161, 791579, 0);
		}

		public static string Text10162()
		{
			return Cache[10162] ?? DecodeString(10162, 791579, 0);
		}

		public static string Text10163()
		{
			return Cache[10163] ?? DecodeString(10163, 791579, 0);
		}

		public static string Text10164()
		{
			return Cache[10164] ?? DecodeString(10164, 791579, 0);
		}

		public static string Text10165()
		{
			return Cache[10165] ?? DecodeString(10165, 791579, 0);
		}

		public static string GetString10324()
		{
			return Cache[10324] ?? DecodeString(10324, 791579, 0);
		}

		public static string Text10365()
		{
			return Cache[10365] ?? DecodeString(10365, 791579, 0);
		}

		public static string Text10384()
		{
			return Cache[10384] ?? DecodeString(10384, 791579, 0);
		}

		public static string Text10390()
		{
			return Cache[10390] ?? DecodeString(10390, 791579, 0);
		}

		public static string Text10391()
		{
			return Cache[10391] ?? DecodeString(10391, 791579, 0);
		}

		public static string Text10392()
		{
			return Cache[10392] ?? DecodeString(10392, 791579, 0);
		}

		public static string Text10393()
		{
			return Cache[10393] ?? DecodeString(10393, 791579, 0);
		}

		public static string Text10394()
		{
			return Cache[10394] ?? DecodeString(10394, 791579, 0);
		}

		public static string Text10395()
		{
			return Cache[10395] ?? DecodeString(10395, 791579, 0);
		}

		public static string Text10396()
		{
			return Cache[10396] ?? DecodeString(10396, 791579, 0);
		}

		public static string Text10397()
		{
			return Cache[10397] ?? DecodeString(10397, 791579, 0);
		}

		public static string Text10398()
		{
			return Cache[10398] ?? DecodeString(10398, 791579, 0);
		}

		public static string GetString10399()
		{
			return Cache[10399] ?? DecodeString(10399, 791579, 0);
		}

		public static string Text10399()
		{
			return Cache[10399] ?? DecodeString(10399, 791579, 0);
		}

		public static string Text10400()
		{
			return Cache[10400] ?? DecodeString(10400, 791579, 0);
		}

		public static string Text10401()
		{
			return Cache[10401] ?? DecodeString(10401, 791579, 0);
		}

		public static string Text10402()
		{
			return Cache[10402] ?? DecodeString(10402, 791579, 0);
		}

		public static string Text10403()
		{
			return Cache[10403] ?? DecodeString(10403, 791579, 0);
		}

		public static string Text10404()
		{
			return Cache[10404] ?? DecodeString(10404, 791579, 0);
		}

		public static string Text10405()
		{
			return Cache[10405] ?? DecodeString(10405, 791579, 0);
		}

		public static string Text10406()
		{
			return Cache[10406] ?? DecodeString(10406, 791579, 0);
		}

		public static string Text10407()
		{
			return Cache[10407] ?? DecodeString(10407, 791579, 0);
		}

		public static string Text10408()
		{
			return Cache[10408] ?? DecodeString(10408, 791579, 0);
		}

		public static string Text10409()
		{
			return Cache[10409] ?? DecodeString(10409, 791579, 0);
		}

		public static string Text10410()
		{
			return Cache[10410] ?? DecodeString(10410, 791579, 0);
		}

		public static string Text10411()
		{
			return Cache[10411] ?? DecodeString(10411, 791579, 0);
		}

		public static string Text10412()
		{
			return Cache[10412] ?? DecodeString(10412, 791579, 0);
		}

		public static string Text10413()
		{
			return Cache[10413] ?? DecodeString(10413, 791579, 0);
		}

		public static string Text10414()
		{
			return Cache[10414] ?? DecodeString(10414, 791579, 0);
		}

		public static string Text10415()
		{
			return Cache[10415] ?? DecodeString(10415, 791579, 0);
		}

		public static string Text10416()
		{
			return Cache[10416] ?? DecodeString(10416, 791579, 0);
		}

		public static string Text10417()
		{
			return Cache[10417] ?? DecodeString(10417, 791579, 0);
		}

		public static string Text10418()
		{
			return Cache[10418] ?? DecodeString(10418, 791579, 0);
		}

		public static string Text10419()
		{
			return Cache[10419] ?? DecodeString(10419, 791579, 0);
		}

		public static string Text10420()
		{
			return Cache[10420] ?? DecodeString(10420, 791579, 0);
		}

		public static string Text10421()
		{
			return Cache[10421] ?? DecodeString(10421, 791579, 0);
		}

		public static string GetString10422()
		{
			return Cache[10422] ?? DecodeString(10422, 791579, 0);
		}

		public static string Text10422()
		{
			return Cache[10422] ?? DecodeString(10422, 791579, 0);
		}

		public static string Text10423()
		{
			return Cache[10423] ?? DecodeString(10423, 791579, 0);
		}

		public static string Text10424()
		{
			return Cache[10424] ?? DecodeString(10424, 791579, 0);
		}

		public static string Text10425()
		{
			return Cache[10425] ?? DecodeString(10425, 791579, 0);
		}

		public static string Text10426()
		{
			return Cache[10426] ?? DecodeString(10426, 791579, 0);
		}

		public static string Text10427()
		{
			return Cache[10427] ?? DecodeString(10427, 791579, 0);
		}

		public static string Text10428()
		{
			return Cache[10428] ?? DecodeString(10428, 791579, 0);
		}

		public static string Text10429()
		{
			return Cache[10429] ?? DecodeString(10429, 791579, 0);
		}

		public static string Text10430()
		{
			return Cache[10430] ?? DecodeString(10430, 791579, 0);
		}

		public static string Text10431()
		{
			return Cache[10431] ?? DecodeString(10431, 791579, 0);
		}

		public static string Text10432()
		{
			return Cache[10432] ?? DecodeString(10432, 791579, 0);
		}

		public static string Text10433()
		{
			return Cache[10433] ?? DecodeString(10433, 791579, 0);
		}

		public static string Text10434()
		{
			return Cache[10434] ?? DecodeString(10434, 791579, 0);
		}

		public static string Text10435()
		{
			return Cache[10435] ?? DecodeString(10435, 791579, 0);
		}

		public static string Text10436()
		{
			return Cache[10436] ?? DecodeString(10436, 791579, 0);
		}

		public static string Text10437()
		{
			return Cache[10437] ?? DecodeString(10437, 791579, 0);
		}

		public static string Text10438()
		{
			return Cache[10438] ?? DecodeString(10438, 791579, 0);
		}

		public static string Text10439()
		{
			return Cache[10439] ?? DecodeString(10439, 791579, 0);
		}

		public static string Text10440()
		{
			return Cache[10440] ?? DecodeString(10440, 791579, 0);
		}

		public static string Text10441()
		{
			return Cache[10441] ?? DecodeString(10441, 791579, 0);
		}

		public static string Text10442()
		{
			return Cache[10442] ?? DecodeString(10442, 791579, 0);
		}

		public static string Text10443()
		{
			return Cache[10443] ?? DecodeString(10443, 791579, 0);
		}

		public static string Text10444()
		{
			return Cache[10444] ?? DecodeString(10444, 791579, 0);
		}

		public static string Text10445()
		{
			return Cache[10445] ?? DecodeString(10445, 791579, 0);
		}

		public static string Text10446()
		{
			return Cache[10446] ?? DecodeString(10446, 791579, 0);
		}

		public static string Text10447()
		{
			return Cache[10447] ?? DecodeString(10447, 791579, 0);
		}

		public static string Text10448()
		{
			return Cache[10448] ?? DecodeString(10448, 791579, 0);
		}

		public static string Text10449()
		{
			return Cache[10449] ?? DecodeString(10449, 791579, 0);
		}

		public static string Text10450()
		{
			return Cache[10450] ?? DecodeString(10450, 791579, 0);
		}

		public static string Text10451()
		{
			return Cache[10451] ?? DecodeString(10451, 791579, 0);
		}

		public static string GetString10509()
		{
			return Cache[10509] ?? DecodeString(10509, 791579, 0);
		}

		public static string GetString10644()
		{
			return Cache[10644] ?? DecodeString(10644, 791579, 0);
		}

		public static string GetString10647()
		{
			return Cache[10647] ?? DecodeString(10647, 791579, 0);
		}

		public static string GetString10648()
		{
			return Cache[10648] ?? DecodeString(10648, 791579, 0);
		}

		public static string GetString10649()
		{
			return Cache[10649] ?? DecodeString(10649, 791579, 0);
		}

		public static string GetString10650()
		{
			return Cache[10650] ?? DecodeString(10650, 791579, 0);
		}

		public static string GetString10651()
		{
			return Cache[10651] ?? DecodeString(10651, 791579, 0);
		}

		public static string GetString10652()
		{
			return Cache[10652] ?? DecodeString(10652, 791579, 0);
		}

		public static string GetString10653()
		{
			return Cache[10653] ?? DecodeString(10653, 791579, 0);
		}

		public static string GetString10654()
		{
			return Cache[10654] ?? DecodeString(10654, 791579, 0);
		}

		public static string GetString10655()
		{
			return Cache[10655] ?? DecodeString(10655, 791579, 0);
		}

		public static string GetString10656()
		{
			return Cache[10656] ?? DecodeString(10656, 791579, 0);
		}

		public static string GetString10657()
		{
			return Cache[10657] ?? DecodeString(10657, 791579, 0);
		}

		public static string GetString10658()
		{
			return Cache[10658] ?? DecodeString(10658, 791579, 0);
		}

		public static string GetString10659()
		{
			return Cache[10659] ?? DecodeString(10659, 791579, 0);
		}

		public static string GetString10660()
		{
			return Cache[10660] ?? DecodeString(10660, 791579, 0);
		}

		public static string GetString10661()
		{
			return Cache[10661] ?? DecodeString(10661, 791579, 0);
		}

		public static string GetString10662()
		{
			return Cache[10662] ?? DecodeString(10662, 791579, 0);
		}

		public static string GetString10663()
		{
			return Cache[10663] ?? DecodeString(10663, 791579, 0);
		}

		public static string GetString10664()
		{
			return Cache[10664] ?? DecodeString(10664, 791579, 0);
		}

		public static string GetString10665()
		{
			return Cache[10665] ?? DecodeString(10665, 791579, 0);
		}

		public static string GetString10666()
		{
			return Cache[10666] ?? DecodeString(10666, 791579, 0);
		}

		public static string GetString10667()
		{
			return Cache[10667] ?? DecodeString(10667, 791579, 0);
		}

		public static string GetString10668()
		{
			return Cache[10668] ?? DecodeString(10668, 791579, 0);
		}

		public static string GetString10669()
		{
			return Cache[10669] ?? DecodeString(10669, 791579, 0);
		}

		public static string GetString10670()
		{
			return Cache[10670] ?? DecodeString(10670, 791579, 0);
		}

		public static string GetString10671()
		{
			return Cache[10671] ?? DecodeString(10671, 791579, 0);
		}

		public static string GetString10672()
		{
			return Cache[10672] ?? DecodeString(10672, 791579, 0);
		}

		public static string GetString10673()
		{
			return Cache[10673] ?? DecodeString(10673, 791579, 0);
		}

		public static string GetString10674()
		{
			return Cache[10674] ?? DecodeString(10674, 791579, 0);
		}

		public static string GetString10675()
		{
			return Cache[10675] ?? DecodeString(10675, 791579, 0);
		}

		public static string GetString10676()
		{
			return Cache[10676] ?? DecodeString(10676, 791579, 0);
		}

		public static string GetString10677()
		{
			return Cache[10677] ?? DecodeString(10677, 791579, 0);
		}

		public static string GetString10678()
		{
			return Cache[10678] ?? DecodeString(10678, 791579, 0);
		}

		public static string GetString10679()
		{
			return Cache[10679] ?? DecodeString(10679, 791579, 0);
		}

		public static string GetString10680()
		{
			return Cache[10680] ?? DecodeString(10680, 791579, 0);
		}

		public static string GetString10681()
		{
			return Cache[10681] ?? DecodeString(10681, 791579, 0);
		}

		public static string GetString10682()
		{
			return Cache[10682] ?? DecodeString(10682, 791579, 0);
		}

		public static string GetString10683()
		{
			return Cache[10683] ?? DecodeString(10683, 791579, 0);
		}

		public static string GetString10684()
		{
			return Cache[10684] ?? DecodeString(10684, 791579, 0);
		}

		public static string GetString10685()
		{
			return Cache[10685] ?? DecodeString(10685, 791579, 0);
		}

		public static string GetString10686()
		{
			return Cache[10686] ?? DecodeString(10686, 791579, 0);
		}

		public static string GetString10687()
		{
			return Cache[10687] ?? DecodeString(10687, 791579, 0);
		}

		public static string GetString10688()
		{
			return Cache[10688] ?? DecodeString(10688, 791579, 0);
		}

		public static string GetString10689()
		{
			return Cache[10689] ?? DecodeString(10689, 791579, 0);
		}

		public static string GetString10690()
		{
			return Cache[10690] ?? DecodeString(10690, 791579, 0);
		}

		public static string GetString10691()
		{
			return Cache[10691] ?? DecodeString(10691, 791579, 0);
		}

		public static string GetString10692()
		{
			return Cache[10692] ?? DecodeString(10692, 791579, 0);
		}

		public static string GetString10693()
		{
			return Cache[10693] ?? DecodeString(10693, 791579, 0);
		}

		public static string GetString10694()
		{
			return Cache[10694] ?? DecodeString(10694, 791579, 0);
		}

		public static string GetString10695()
		{
			return Cache[10695] ?? DecodeString(10695, 791579, 0);
		}

		public static string GetString10696()
		{
			return Cache[10696] ?? DecodeString(10696, 791579, 0);
		}

		public static string GetString10697()
		{
			return Cache[10697] ?? DecodeString(10697, 791579, 0);
		}

		public static string GetString10698()
		{
			return Cache[10698] ?? DecodeString(10698, 791579, 0);
		}

		public static string GetString10699()
		{
			return Cache[10699] ?? DecodeString(10699, 791579, 0);
		}

		public static string GetString10700()
		{
			return Cache[10700] ?? DecodeString(10700, 791579, 0);
		}

		public static string GetString10701()
		{
			return Cache[10701] ?? DecodeString(10701, 791579, 0);
		}

		public static string GetString10702()
		{
			return Cache[10702] ?? DecodeString(10702, 791579, 0);
		}

		public static string GetString10703()
		{
			return Cache[10703] ?? DecodeString(10703, 791579, 0);
		}

		public static string GetString10704()
		{
			return Cache[10704] ?? DecodeString(10704, 791579, 0);
		}

		public static string GetString10705()
		{
			return Cache[10705] ?? DecodeString(10705, 791579, 0);
		}

		public static string GetString10706()
		{
			return Cache[10706] ?? DecodeString(10706, 791579, 0);
		}

		public static string GetString10707()
		{
			return Cache[10707] ?? DecodeString(10707, 791579, 0);
		}

		public static string GetString10708()
		{
			return Cache[10708] ?? DecodeString(10708, 791579, 0);
		}

		public static string GetString10709()
		{
			return Cache[10709] ?? DecodeString(10709, 791579, 0);
		}

		public static string GetString10710()
		{
			return Cache[10710] ?? DecodeString(10710, 791579, 0);
		}

		public static string GetString10711()
		{
			return Cache[10711] ?? DecodeString(10711, 791579, 0);
		}

		public static string GetString10712()
		{
			return Cache[10712] ?? DecodeString(10712, 791579, 0);
		}

		public static string GetString10713()
		{
			return Cache[10713] ?? DecodeString(10713, 791579, 0);
		}

		public static string GetString10714()
		{
			return Cache[10714] ?? DecodeString(10714, 791579, 0);
		}

		public static string GetString10715()
		{
			return Cache[10715] ?? DecodeString(10715, 791579, 0);
		}

		public static string GetString10716()
		{
			return Cache[10716] ?? DecodeString(10716, 791579, 0);
		}

		public static string GetString10717()
		{
			return Cache[10717] ?? DecodeString(10717, 791579, 0);
		}

		public static string GetString10718()
		{
			return Cache[10718] ?? DecodeString(10718, 791579, 0);
		}

		public static string GetString10719()
		{
			return Cache[10719] ?? DecodeString(10719, 791579, 0);
		}

		public static string GetString10720()
		{
			return Cache[10720] ?? DecodeString(10720, 791579, 0);
		}

		public static string GetString10721()
		{
			return Cache[10721] ?? DecodeString(10721, 791579, 0);
		}

		public static string GetString10722()
		{
			return Cache[10722] ?? DecodeString(10722, 791579, 0);
		}

		public static string GetString10723()
		{
			return Cache[10723] ?? DecodeString(10723, 791579, 0);
		}

		public static string GetString10724()
		{
			return Cache[10724] ?? DecodeString(10724, 791579, 0);
		}

		public static string GetString10725()
		{
			return Cache[10725] ?? DecodeString(10725, 791579, 0);
		}

		public static string GetString10726()
		{
			return Cache[10726] ?? DecodeString(10726, 791579, 0);
		}

		public static string GetString10727()
		{
			return Cache[10727] ?? DecodeString(10727, 791579, 0);
		}

		public static string GetString10728()
		{
			return Cache[10728] ?? DecodeString(10728, 791579, 0);
		}

		public static string GetString10729()
		{
			return Cache[10729] ?? DecodeString(10729, 791579, 0);
		}

		public static string GetString10730()
		{
			return Cache[10730] ?? DecodeString(10730, 791579, 0);
		}

		public static string GetString10731()
		{
			return Cache[10731] ?? DecodeString(10731, 791579, 0);
		}

		public static string GetString10732()
		{
			return Cache[10732] ?? DecodeString(10732, 791579, 0);
		}

		public static string GetString10733()
		{
			return Cache[10733] ?? DecodeString(10733, 791579, 0);
		}

		public static string GetString10734()
		{
			return Cache[10734] ?? DecodeString(10734, 791579, 0);
		}

		public static string GetString10735()
		{
			return Cache[10735] ?? DecodeString(10735, 791579, 0);
		}

		public static string GetString10753()
		{
			return Cache[10753] ?? DecodeString(10753, 791579, 0);
		}

		public static string GetString10762()
		{
			return Cache[10762] ?? DecodeString(10762, 791579, 0);
		}

		public static string GetString10778()
		{
			return Cache[10778] ?? DecodeString(10778, 791579, 0);
		}

		public static string GetString10786()
		{
			return Cache[10786] ?? DecodeString(10786, 791579, 0);
		}

		public static string GetString10820()
		{
			return Cache[10820] ?? DecodeString(10820, 791579, 0);
		}

		public static string GetString10837()
		{
			return Cache[10837] ?? DecodeString(10837, 791579, 0);
		}

		public static string GetString10843()
		{
			return Cache[10843] ?? DecodeString(10843, 791579, 0);
		}

		public static string GetString10848()
		{
			return Cache[10848] ?? DecodeString(10848, 791579, 0);
		}

		public static string GetString10849()
		{
			return Cache[10849] ?? DecodeString(10849, 791579, 0);
		}

		public static string GetString10850()
		{
			return Cache[10850] ?? DecodeString(10850, 791579, 0);
		}

		public static string GetString10853()
		{
			return Cache[10853] ?? DecodeString(10853, 791579, 0);
		}

		public static string GetString10856()
		{
			return Cache[10856] ?? DecodeString(10856, 791579, 0);
		}

		public static string GetString10858()
		{
			return Cache[10858] ?? DecodeString(10858, 791579, 0);
		}

		public static string GetString10863()
		{
			return Cache[10863] ?? DecodeString(10863, 791579, 0);
		}

		public static string GetString10864()
		{
			return Cache[10864] ?? DecodeString(10864, 791579, 0);
		}

		public static string GetString10878()
		{
			return Cache[10878] ?? DecodeString(10878, 791579, 0);
		}

		public static string GetString10908()
		{
			return Cache[10908] ?? DecodeString(10908, 791579, 0);
		}

		public static string GetString10912()
		{
			return Cache[10912] ?? DecodeString(10912, 791579, 0);
		}

		public static string LoadString11008()
		{
			return Cache[11008] ?? DecodeString(11008, 791579, 0);
		}

		public static string LoadString11014()
		{
			return Cache[11014] ?? DecodeString(11014, 791579, 0);
		}

		public static string LoadString11028()
		{
			return Cache[11028] ?? DecodeString(11028, 791579, 0);
		}

		public static string LoadString11119()
		{
			return Cache[11119] ?? DecodeString(11119, 791579, 0);
		}

		public static string LoadString11125()
		{
			return Cache[11125] ?? DecodeString(11125, 791579, 0);
		}

		public static string LoadString11159()
		{
			return Cache[11159] ?? DecodeString(11159, 791579, 0);
		}

		public static string LoadString11183()
		{
			return Cache[11183] ?? DecodeString(11183, 791579, 0);
		}

		public static string LoadString11186()
		{
			return Cache[11186] ?? DecodeString(11186, 791579, 0);
		}

		public static string LoadString11214()
		{
			return Cache[11214] ?? DecodeString(11214, 791579, 0);
		}

		public static string LoadString11216()
		{
			return Cache[11216] ?? DecodeString(11216, 791579, 0);
		}

		public static string LoadString11233()
		{
			return Cache[11233] ?? DecodeString(11233, 791579, 0);
		}

		public static string LoadString11240()
		{
			return Cache[11240] ?? DecodeString(11240, 791579, 0);
		}

		public static string LoadString11241()
		{
			return Cache[11241] ?? DecodeString(11241, 791579, 0);
		}

		public static string LoadString11242()
		{
			return Cache[11242] ?? DecodeString(11242, 791579, 0);
		}

		public static string LoadString11243()
		{
			return Cache[11243] ?? DecodeString(11243, 791579, 0);
		}

		public static string LoadString11244()
		{
			return Cache[11244] ?? DecodeString(11244, 791579, 0);
		}

		public static string LoadString11245()
		{
			return Cache[11245] ?? DecodeString(11245, 791579, 0);
		}

		public static string LoadString11246()
		{
			return Cache[11246] ?? DecodeString(11246, 791579, 0);
		}

		public static string LoadString11247()
		{
			return Cache[11247] ?? DecodeString(11247, 791579, 0);
		}

		public static string LoadString11248()
		{
			return Cache[11248] ?? DecodeString(11248, 791579, 0);
		}

		public static string LoadString11249()
		{
			return Cache[11249] ?? DecodeString(11249, 791579, 0);
		}

		public static string LoadString11250()
		{
			return Cache[11250] ?? DecodeString(11250, 791579, 0);
		}

		public static string LoadString11251()
		{
			return Cache[11251] ?? DecodeString(11251, 791579, 0);
		}

		public static string LoadString11252()
		{
			return Cache[11252] ?? DecodeString(11252, 791579, 0);
		}

		public static string LoadString11253()
		{
			return Cache[11253] ?? DecodeString(11253, 791579, 0);
		}

		public static string LoadString11254()
		{
			return Cache[11254] ?? DecodeString(11254, 791579, 0);
		}

		public static string LoadString11255()
		{
			return Cache[11255] ?? DecodeString(11255, 791579, 0);
		}

		public static string LoadString11256()
		{
			return Cache[11256] ?? DecodeString(11256, 791579, 0);
		}

		public static string LoadString11257()
		{
			return Cache[11257] ?? DecodeString(11257, 791579, 0);
		}

		public static string LoadString11258()
		{
			return Cache[11258] ?? DecodeString(11258, 791579, 0);
		}

		public static string LoadString11259()
		{
			return Cache[11259] ?? DecodeString(11259, 791579, 0);
		}

		public static string LoadString11260()
		{
			return Cache[11260] ?? DecodeString(11260, 791579, 0);
		}

		public static string LoadString11261()
		{
			return Cache[11261] ?? DecodeString(11261, 791579, 0);
		}

		public static string LoadString11262()
		{
			return Cache[11262] ?? DecodeString(11262, 791579, 0);
		}

		public static string LoadString11263()
		{
			return Cache[11263] ?? DecodeString(11263, 791579, 0);
		}

		public static string LoadString11264()
		{
			return Cache[11264] ?? DecodeString(11264, 791579, 0);
		}

		public static string LoadString11265()
		{
			return Cache[11265] ?? DecodeString(11265, 791579, 0);
		}

		public static string LoadString11266()
		{
			return Cache[11266] ?? DecodeString(11266, 791579, 0);
		}

		public static string LoadString11267()
		{
			return Cache[11267] ?? DecodeString(11267, 791579, 0);
		}

		public static string LoadString11268()
		{
			return Cache[11268] ?? DecodeString(11268, 791579, 0);
		}

		public static string LoadString11269()
		{
			return Cache[11269] ?? DecodeString(11269, 791579, 0);
		}

		public static string LoadString11270()
		{
			return Cache[11270] ?? DecodeString(11270, 791579, 0);
		}

		public static string LoadString11271()
		{
			return Cache[11271] ?? DecodeString(11271, 791579, 0);
		}

		public static string LoadString11272()
		{
			return Cache[11272] ?? DecodeString(11272, 791579, 0);
		}

		public static string LoadString11273()
		{
			return Cache[11273] ?? DecodeString(11273, 791579, 0);
		}

		public static string LoadString11274()
		{
			return Cache[11274] ?? DecodeString(11274, 791579, 0);
		}

		public static string LoadString11275()
		{
			return Cache[11275] ?? DecodeString(11275, 791579, 0);
		}

		public static string LoadString11276()
		{
			return Cache[11276] ?? DecodeString(11276, 791579, 0);
		}

		public static string LoadString11277()
		{
			return Cache[11277] ?? DecodeString(11277, 791579, 0);
		}

		public static string LoadString11278()
		{
			return Cache[11278] ?? DecodeString(11278, 791579, 0);
		}

		public static string LoadString11279()
		{
			return Cache[11279] ?? DecodeString(11279, 791579, 0);
		}

		public static string LoadString11280()
		{
			return Cache[11280] ?? DecodeString(11280, 791579, 0);
		}

		public static string LoadString11281()
		{
			return Cache[11281] ?? DecodeString(11281, 791579, 0);
		}

		public static string LoadString11282()
		{
			return Cache[11282] ?? DecodeString(11282, 791579, 0);
		}

		public static string LoadString11283()
		{
			return Cache[11283] ?? DecodeString(11283, 791579, 0);
		}

		public static string LoadString11284()
		{
			return Cache[11284] ?? DecodeString(11284, 791579, 0);
		}

		public static string LoadString11285()
		{
			return Cache[11285] ?? DecodeString(11285, 791579, 0);
		}

		public static string LoadString11286()
		{
			return Cache[11286] ?? DecodeString(11286, 791579, 0);
		}

		public static string LoadString11287()
		{
			return Cache[11287] ?? DecodeString(11287, 791579, 0);
		}

		public static string LoadString11288()
		{
			return Cache[11288] ?? DecodeString(11288, 791579, 0);
		}

		public static string LoadString11289()
		{
			return Cache[11289] ?? DecodeString(11289, 791579, 0);
		}

		public static string LoadString11290()
		{
			return Cache[11290] ?? DecodeString(11290, 791579, 0);
		}

		public static string LoadString11295()
		{
			return Cache[11295] ?? DecodeString(11295, 791579, 0);
		}

		public static string LoadString11297()
		{
			return Cache[11297] ?? DecodeString(11297, 791579, 0);
		}

		public static string LoadString11306()
		{
			return Cache[11306] ?? DecodeString(11306, 791579, 0);
		}

		public static string LoadString11324()
		{
			return Cache[11324] ?? DecodeString(11324, 791579, 0);
		}

		public static string LoadString11325()
		{
			return Cache[11325] ?? DecodeString(11325, 791579, 0);
		}

		public static string LoadString11326()
		{
			return Cache[11326] ?? DecodeString(11326, 791579, 0);
		}

		public static string LoadString11327()
		{
			return Cache[11327] ?? DecodeString(11327, 791579, 0);
		}

		public static string LoadString11328()
		{
			return Cache[11328] ?? DecodeString(11328, 791579, 0);
		}

		public static string LoadString11329()
		{
			return Cache[11329] ?? DecodeString(11329, 791579, 0);
		}

		public static string LoadString11330()
		{
			return Cache[11330] ?? DecodeString(11330, 791579, 0);
		}

		public static string LoadString11331()
		{
			return Cache[11331] ?? DecodeString(11331, 791579, 0);
		}

		public static string LoadString11332()
		{
			return Cache[11332] ?? DecodeString(11332, 791579, 0);
		}

		public static string LoadString11333()
		{
			return Cache[11333] ?? DecodeString(11333, 791579, 0);
		}

		public static string LoadString11334()
		{
			return Cache[11334] ?? DecodeString(11334, 791579, 0);
		}

		public static string LoadString11335()
		{
			return Cache[11335] ?? DecodeString(11335, 791579, 0);
		}

		public static string LoadString11336()
		{
			return Cache[11336] ?? DecodeString(11336, 791579, 0);
		}

		public static string LoadString11350()
		{
			return Cache[11350] ?? DecodeString(11350, 791579, 0);
		}

		public static string LoadString11351()
		{
			return Cache[11351] ?? DecodeString(11351, 791579, 0);
		}

		public static string LoadString11352()
		{
			return Cache[11352] ?? DecodeString(11352, 791579, 0);
		}

		public static string LoadString11353()
		{
			return Cache[11353] ?? DecodeString(11353, 791579, 0);
		}

		public static string LoadString11354()
		{
			return Cache[11354] ?? DecodeString(11354, 791579, 0);
		}

		public static string LoadString11355()
		{
			return Cache[11355] ?? DecodeString(11355, 791579, 0);
		}

		public static string LoadString11356()
		{
			return Cache[11356] ?? DecodeString(11356, 791579, 0);
		}

		public static string LoadString11357()
		{
			return Cache[11357] ?? DecodeString(11357, 791579, 0);
		}

		public static string LoadString11358()
		{
			return Cache[11358] ?? DecodeString(11358, 791579, 0);
		}

		public static string LoadString11359()
		{
			return Cache[11359] ?? DecodeString(11359, 791579, 0);
		}

		public static string LoadString11360()
		{
			return Cache[11360] ?? DecodeString(11360, 791579, 0);
		}

		public static string LoadString11361()
		{
			return Cache[11361] ?? DecodeString(11361, 791579, 0);
		}

		public static string LoadString11362()
		{
			return Cache[11362] ?? DecodeString(11362, 791579, 0);
		}

		public static string LoadString11363()
		{
			return Cache[11363] ?? DecodeString(11363, 791579, 0);
		}

		public static string GetString11405()
		{
			return Cache[11405] ?? DecodeString(11405, 791579, 0);
		}

		public static string GetString11406()
		{
			return Cache[11406] ?? DecodeString(11406, 791579, 0);
		}

		public static string GetString11407()
		{
			return Cache[11407] ?? DecodeString(11407, 791579, 0);
		}

		public static string GetString11408()
		{
			return Cache[11408] ?? DecodeString(11408, 791579, 0);
		}

		public static string GetString11409()
		{
			return Cache[11409] ?? DecodeString(11409, 791579, 0);
		}

		public static string GetString11410()
		{
			return Cache[11410] ?? DecodeString(11410, 791579, 0);
		}

		public static string GetString11411()
		{
			return Cache[11411] ?? DecodeString(11411, 791579, 0);
		}

		public static string GetString11412()
		{
			return Cache[11412] ?? DecodeString(11412, 791579, 0);
		}

		public static string GetString11413()
		{
			return Cache[11413] ?? DecodeString(11413, 791579, 0);
		}

		public static string GetString11414()
		{
			return Cache[11414] ?? DecodeString(11414, 791579, 0);
		}

		public static string GetString11415()
		{
			return Cache[11415] ?? DecodeString(11415, 791579, 0);
		}

		public static string GetString11416()
		{
			return Cache[11416] ?? DecodeString(11416, 791579, 0);
		}

		public static string GetString11417()
		{
			return Cache[11417] ?? DecodeString(11417, 791579, 0);
		}

		public static string GetString11418()
		{
			return Cache[11418] ?? DecodeString(11418, 791579, 0);
		}

		public static string GetString11419()
		{
			return Cache[11419] ?? DecodeString(11419, 791579, 0);
		}

		public static string GetString11420()
		{
			return Cache[11420] ?? DecodeString(11420, 791579, 0);
		}

		public static string GetString11421()
		{
			return Cache[11421] ?? DecodeString(11421, 791579, 0);
		}

		public static string GetString11465()
		{
			return Cache[11465] ?? DecodeString(11465, 791579, 0);
		}

		public static string GetString11468()
		{
			return Cache[11468] ?? DecodeString(11468, 791579, 0);
		}

		public static string GetString11470()
		{
			return Cache[11470] ?? DecodeString(11470, 791579, 0);
		}

		public static string GetString11506()
		{
			return Cache[11506] ?? DecodeString(11506, 791579, 0);
		}

		public static string GetString11512()
		{
			return Cache[11512] ?? DecodeString(11512, 791579, 0);
		}

		public static string GetString11533()
		{
			return Cache[11533] ?? DecodeString(11533, 791579, 0);
		}

		public static string LookupString11540()
		{
			return Cache[11540] ?? DecodeString(11540, 791579, 0);
		}

		public static string GetString11553()
		{
			return Cache[11553] ?? DecodeString(11553, 791579, 0);
		}

		public static string GetString11570()
		{
			return Cache[11570] ?? DecodeString(11570, 791579, 0);
		}

		public static string GetString11671()
		{
			return Cache[11671] ?? DecodeString(11671, 791579, 0);
		}

		public static string Text11755()
		{
			return Cache[11755] ?? DecodeString(11755, 791579, 0);
		}

		public static string GetString11889()
		{
			return Cache[11889] ?? DecodeString(11889, 791579, 0);
		}

		public static string Text11889()
		{
			return Cache[11889] ?? DecodeString(11889, 791579, 0);
		}

		public static string GetString11893()
		{
			return Cache[11893] ?? DecodeString(11893, 791579, 0);
		}

		public static string GetString11894()
		{
			return Cache[11894] ?? DecodeString(11894, 791579, 0);
		}

		public static string GetString11906()
		{
			return Cache[11906] ?? DecodeString(11906, 791579, 0);
		}

		public static string GetString11917()
		{
			return Cache[11917] ?? DecodeString(11917, 791579, 0);
		}

		public static string Text11940()
		{
			return Cache[11940] ?? DecodeString(11940, 791579, 0);
		}

		public static string GetString11968()
		{
			return Cache[11968] ?? DecodeString(11968, 791579, 0);
		}

		public static string GetString12041()
		{
			return Cache[12041] ?? DecodeString(12041, 791579, 0);
		}

		public static string GetString12042()
		{
			return Cache[12042] ?? DecodeString(12042, 791579, 0);
		}

		public static string Text12053()
		{
			return Cache[12053] ?? DecodeString(12053, 791579, 0);
		}

		public static string GetString12059()
		{
			return Cache[12059] ?? DecodeString(12059, 791579, 0);
		}

		public static string GetString12073()
		{
			return Cache[12073] ?? DecodeString(12073, 791579, 0);
		}

		public static string GetString12097()
		{
			return Cache[12097] ?? DecodeString(12097, 791579, 0);
		}

		public static string GetString12099()
		{
			return Cache[12099] ?? DecodeString(12099, 791579, 0);
		}

		public static string GetString12180()
		{
			return Cache[12180] ?? DecodeString(12180, 791579, 0);
		}

		public static string Text12282()
		{
			return Cache[12282] ?? DecodeString(12282, 791579, 0);
		}

		public static string GetString12319()
		{
			return Cache[12319] ?? DecodeString(12319, 791579, 0);
		}

		public static string GetString12320()
		{
			return Cache[12320] ?? DecodeString(12320, 791579, 0);
		}

		public static string GetString12423()
		{
			return Cache[12423] ?? DecodeString(12423, 791579, 0);
		}

		public static string Text12464()
		{
			return Cache[12464] ?? DecodeString(12464, 791579, 0);
		}

		public static string Text12468()
		{
			return Cache[12468] ?? DecodeString(12468, 791579, 0);
		}

		public static string Text12469()
		{
			return Cache[12469] ?? DecodeString(12469, 791579, 0);
		}

		public static string Text12470()
		{
			return Cache[12470] ?? DecodeString(12470, 791579, 0);
		}

		public static string Text12471()
		{
			return Cache[12471] ?? DecodeString(12471, 791579, 0);
		}

		public static string Text12472()
		{
			return Cache[12472] ?? DecodeString(12472, 791579, 0);
		}

		public static string Text12473()
		{
			return Cache[12473] ?? DecodeString(12473, 791579, 0);
		}

		public static string Text12474()
		{
			return Cache[12474] ?? DecodeString(12474, 791579, 0);
		}

		public static string Text12475()
		{
			return Cache[12475] ?? DecodeString(12475, 791579, 0);
		}

		public static string Text12476()
		{
			return Cache[12476] ?? DecodeString(12476, 791579, 0);
		}

		public static string Text12477()
		{
			return Cache[12477] ?? DecodeString(12477, 791579, 0);
		}

		public static string Text12478()
		{
			return Cache[12478] ?? DecodeString(12478, 791579, 0);
		}

		public static string Text12479()
		{
			return Cache[12479] ?? DecodeString(12479, 791579, 0);
		}

		public static string Text12480()
		{
			return Cache[12480] ?? DecodeString(12480, 791579, 0);
		}

		public static string Text12481()
		{
			return Cache[12481] ?? DecodeString(12481, 791579, 0);
		}

		public static string Text12482()
		{
			return Cache[12482] ?? DecodeString(12482, 791579, 0);
		}

		public static string Text12483()
		{
			return Cache[12483] ?? DecodeString(12483, 791579, 0);
		}

		public static string Text12484()
		{
			return Cache[12484] ?? DecodeString(12484, 791579, 0);
		}

		public static string Text12485()
		{
			return Cache[12485] ?? DecodeString(12485, 791579, 0);
		}

		public static string GetString12769()
		{
			return Cache[12769] ?? DecodeString(12769, 791579, 0);
		}

		public static string GetString12806()
		{
			return Cache[12806] ?? DecodeString(12806, 791579, 0);
		}

		public static string GetString13055()
		{
			return Cache[13055] ?? DecodeString(13055, 791579, 0);
		}

		public static string GetString13081()
		{
			return Cache[13081] ?? DecodeString(13081, 791579, 0);
		}

		public static string GetString13192()
		{
			return Cache[13192] ?? DecodeString(13192, 791579, 0);
		}

		public static string GetString13223()
		{
			return Cache[13223] ?? DecodeString(13223, 791579, 0);
		}

		public static string GetString13243()
		{
			return Cache[13243] ?? DecodeString(13243, 791579, 0);
		}

		public static string GetString13261()
		{
			return Cache[13261] ?? DecodeString(13261, 791579, 0);
		}

		public static string GetString13389()
		{
			return Cache[13389] ?? DecodeString(13389, 791579, 0);
		}

		public static string GetString13427()
		{
			return Cache[13427] ?? DecodeString(13427, 791579, 0);
		}

		public static string GetString13430()
		{
			return Cache[13430] ?? DecodeString(13430, 791579, 0);
		}

		public static string GetString13467()
		{
			return Cache[13467] ?? DecodeString(13467, 791579, 0);
		}

		public static string GetString13600()
		{
			return Cache[13600] ?? DecodeString(13600, 791579, 0);
		}

		public static string GetString13736()
		{
			return Cache[13736] ?? DecodeString(13736, 791579, 0);
		}

		public static string GetString13861()
		{
			return Cache[13861] ?? DecodeString(13861, 791579, 0);
		}

		public static string GetString13949()
		{
			return Cache[13949] ?? DecodeString(13949, 791579, 0);
		}

		public static string GetString13976()
		{
			return Cache[13976] ?? DecodeString(13976, 791579, 0);
		}

		public static string GetString13977()
		{
			return Cache[13977] ?? DecodeString(13977, 791579, 0);
		}

		public static string GetString14002()
		{
			return Cache[14002] ?? DecodeString(14002, 791579, 0);
		}

		public static string GetString14050()
		{
			return Cache[14050] ?? DecodeString(14050, 791579, 0);
		}

		public static string GetString14167()
		{
			return Cache[14167] ?? DecodeString(14167, 791579, 0);
		}

		public static string GetString14180()
		{
			return Cache[14180] ?? DecodeString(14180, 791579, 0);
		}

		public static string GetString14352()
		{
			return Cache[14352] ?? DecodeString(14352, 791579, 0);
		}

		public static string GetString14353()
		{
			return Cache[14353] ?? DecodeString(14353, 791579, 0);
		}

		public static string Text14416()
		{
			return Cache[14416] ?? DecodeString(14416, 791579, 0);
		}

		public static string Text14417()
		{
			return Cache[14417] ?? DecodeString(14417, 791579, 0);
		}

		public static string Text14418()
		{
			return Cache[14418] ?? DecodeString(14418, 791579, 0);
		}

		public static string Text14419()
		{
			return Cache[14419] ?? DecodeString(14419, 791579, 0);
		}

		public static string Text14420()
		{
			return Cache[14420] ?? DecodeString(14420, 791579, 0);
		}

		public static string Text14421()
		{
			return Cache[14421] ?? DecodeString(14421, 791579, 0);
		}

		public static string Text14422()
		{
			return Cache[14422] ?? DecodeString(14422, 791579, 0);
		}

		public static string Text14423()
		{
			return Cache[14423] ?? DecodeString(14423, 791579, 0);
		}

		public static string Text14424()
		{
			return Cache[14424] ?? DecodeString(14424, 791579, 0);
		}

		public static string Text14425()
		{
			return Cache[14425] ?? DecodeString(14425, 791579, 0);
		}

		public static string Text14426()
		{
			return Cache[14426] ?? DecodeString(14426, 791579, 0);
		}

		public static string Text14427()
		{
			return Cache[14427] ?? DecodeString(14427, 791579, 0);
		}

		public static string Text14428()
		{
			return Cache[14428] ?? DecodeString(14428, 791579, 0);
		}

		public static string Text14429()
		{
			return Cache[14429] ?? DecodeString(14429, 791579, 0);
		}

		public static string Text14430()
		{
			return Cache[14430] ?? DecodeString(14430, 791579, 0);
		}

		public static string Text14431()
		{
			return Cache[14431] ?? DecodeString(14431, 791579, 0);
		}

		public static string Text14432()
		{
			return Cache[14432] ?? DecodeString(14432, 791579, 0);
		}

		public static string Text14433()
		{
			return Cache[14433] ?? DecodeString(14433, 791579, 0);
		}

		public static string Text14434()
		{
			return Cache[14434] ?? DecodeString(14434, 791579, 0);
		}

		public static string Text14435()
		{
			return Cache[14435] ?? DecodeString(14435, 791579, 0);
		}

		public static string Text14436()
		{
			return Cache[14436] ?? DecodeString(14436, 791579, 0);
		}

		public static string Text14437()
		{
			return Cache[14437] ?? DecodeString(14437, 791579, 0);
		}

		public static string Text14438()
		{
			return Cache[14438] ?? DecodeString(14438, 791579, 0);
		}

		public static string Text14439()
		{
			return Cache[14439] ?? DecodeString(14439, 791579, 0);
		}

		public static string Text14440()
		{
			return Cache[14440] ?? DecodeString(14440, 791579, 0);
		}

		public static string Text14441()
		{
			return Cache[14441] ?? DecodeString(14441, 791579, 0);
		}

		public static string Text14442()
		{
			return Cache[14442] ?? DecodeString(14442, 791579, 0);
		}

		public static string Text14443()
		{
			return Cache[14443] ?? DecodeString(14443, 791579, 0);
		}

		public static string Text14444()
		{
			return Cache[14444] ?? DecodeString(14444, 791579, 0);
		}

		public static string Text14445()
		{
			return Cache[14445] ?? DecodeString(14445, 791579, 0);
		}

		public static string Text14446()
		{
			return Cache[14446] ?? DecodeString(14446, 791579, 0);
		}

		public static string Text14447()
		{
			return Cache[14447] ?? DecodeString(14447, 791579, 0);
		}

		public static string Text14448()
		{
			return Cache[14448] ?? DecodeString(14448, 791579, 0);
		}

		public static string Text14449()
		{
			return Cache[14449] ?? DecodeString(14449, 791579, 0);
		}

		public static string GetString14462()
		{
			return Cache[14462] ?? DecodeString(14462, 791579, 0);
		}

		public static string GetString14542()
		{
			return Cache[14542] ?? DecodeString(14542, 791579, 0);
		}

		public static string GetString14563()
		{
			return Cache[14563] ?? DecodeString(14563, 791579, 0);
		}

		public static string GetString14572()
		{
			return Cache[14572] ?? DecodeString(14572, 791579, 0);
		}

		public static string GetString14573()
		{
			return Cache[14573] ?? DecodeString(14573, 791579, 0);
		}

		public static string GetString14574()
		{
			return Cache[14574] ?? DecodeString(14574, 791579, 0);
		}

		public static string GetString14575()
		{
			return Cache[14575] ?? DecodeString(14575, 791579, 0);
		}

		public static string GetString14576()
		{
			return Cache[14576] ?? DecodeString(14576, 791579, 0);
		}

		public static string GetString14577()
		{
			return Cache[14577] ?? DecodeString(14577, 791579, 0);
		}

		public static string GetString14578()
		{
			return Cache[14578] ?? DecodeString(14578, 791579, 0);
		}

		public static string GetString14579()
		{
			return Cache[14579] ?? DecodeString(14579, 791579, 0);
		}

		public static string GetString14580()
		{
			return Cache[14580] ?? DecodeString(14580, 791579, 0);
		}

		public static string GetString14581()
		{
			return Cache[14581] ?? DecodeString(14581, 791579, 0);
		}

		public static string GetString14582()
		{
			return Cache[14582] ?? DecodeString(14582, 791579, 0);
		}

		public static string GetString14583()
		{
			return Cache[14583] ?? DecodeString(14583, 791579, 0);
		}

		public static string GetString14584()
		{
			return Cache[14584] ?? DecodeString(14584, 791579, 0);
		}

		public static string GetString14585()
		{
			return Cache[14585] ?? DecodeString(14585, 791579, 0);
		}

		public static string GetString14586()
		{
			return Cache[14586] ?? DecodeString(14586, 791579, 0);
		}

		public static string GetString14587()
		{
			return Cache[14587] ?? DecodeString(14587, 791579, 0);
		}

		public static string GetString14588()
		{
			return Cache[14588] ?? DecodeString(14588, 791579, 0);
		}

		public static string GetString14589()
		{
			return Cache[14589] ?? DecodeString(14589, 791579, 0);
		}

		public static string GetString14590()
		{
			return Cache[14590] ?? DecodeString(14590, 791579, 0);
		}

		public static string GetString14591()
		{
			return Cache[14591] ?? DecodeString(14591, 791579, 0);
		}

		public static string GetString14592()
		{
			return Cache[14592] ?? DecodeString(14592, 791579, 0);
		}

		public static string GetString14593()
		{
			return Cache[14593] ?? DecodeString(14593, 791579, 0);
		}

		public static string GetString14594()
		{
			return Cache[14594] ?? DecodeString(14594, 791579, 0);
		}

		public static string GetString14595()
		{
			return Cache[14595] ?? DecodeString(14595, 791579, 0);
		}

		public static string GetString14596()
		{
			return Cache[14596] ?? DecodeString(14596, 791579, 0);
		}

		public static string GetString14597()
		{
			return Cache[14597] ?? DecodeString(14597, 791579, 0);
		}

		public static string GetString14598()
		{
			return Cache[14598] ?? DecodeString(14598, 791579, 0);
		}

		public static string GetString14599()
		{
			return Cache[14599] ?? DecodeString(14599, 791579, 0);
		}

		public static string GetString14600()
		{
			return Cache[14600] ?? DecodeString(14600, 791579, 0);
		}

		public static string GetString14601()
		{
			return Cache[14601] ?? DecodeString(14601, 791579, 0);
		}

		public static string GetString14602()
		{
			return Cache[14602] ?? DecodeString(14602, 791579, 0);
		}

		public static string GetString14603()
		{
			return Cache[14603] ?? DecodeString(14603, 791579, 0);
		}

		public static string GetString14604()
		{
			return Cache[14604] ?? DecodeString(14604, 791579, 0);
		}

		public static string GetString14605()
		{
			return Cache[14605] ?? DecodeString(14605, 791579, 0);
		}

		public static string GetString14606()
		{
			return Cache[14606] ?? DecodeString(14606, 791579, 0);
		}

		public static string GetString14607()
		{
			return Cache[14607] ?? DecodeString(14607, 791579, 0);
		}

		public static string GetString14608()
		{
			return Cache[14608] ?? DecodeString(14608, 791579, 0);
		}

		public static string GetString14609()
		{
			return Cache[14609] ?? DecodeString(14609, 791579, 0);
		}

		public static string GetString14610()
		{
			return Cache[14610] ?? DecodeString(14610, 791579, 0);
		}

		public static string GetString14611()
		{
			return Cache[14611] ?? DecodeString(14611, 791579, 0);
		}

		public static string GetString14612()
		{
			return Cache[14612] ?? DecodeString(14612, 791579, 0);
		}

		public static string GetString14613()
		{
			return Cache[14613] ?? DecodeString(14613, 791579, 0);
		}

		public static string GetString14614()
		{
			return Cache[14614] ?? DecodeString(14614, 791579, 0);
		}

		public static string GetString14615()
		{
			return Cache[14615] ?? DecodeString(14615, 791579, 0);
		}

		public static string GetString14616()
		{
			return Cache[14616] ?? DecodeString(14616, 791579, 0);
		}

		public static string GetString14617()
		{
			return Cache[14617] ?? DecodeString(14617, 791579, 0);
		}

		public static string GetString14618()
		{
			return Cache[14618] ?? DecodeString(14618, 791579, 0);
		}

		public static string GetString14619()
		{
			return Cache[14619] ?? DecodeString(14619, 791579, 0);
		}

		public static string GetString14620()
		{
			return Cache[14620] ?? DecodeString(14620, 791579, 0);
		}

		public static string GetString14621()
		{
			return Cache[14621] ?? DecodeString(14621, 791579, 0);
		}

		public static string GetString14622()
		{
			return Cache[14622] ?? DecodeString(14622, 791579, 0);
		}

		public static string GetString14623()
		{
			return Cache[14623] ?? DecodeString(14623, 791579, 0);
		}

		public static string GetString14624()
		{
			return Cache[14624] ?? DecodeString(14624, 791579, 0);
		}

		public static string GetString14625()
		{
			return Cache[14625] ?? DecodeString(14625, 791579, 0);
		}

		public static string GetString14626()
		{
			return Cache[14626] ?? DecodeString(14626, 791579, 0);
		}

		public static string GetString14627()
		{
			return Cache[14627] ?? DecodeString(14627, 791579, 0);
		}

		public static string GetString14628()
		{
			return Cache[14628] ?? DecodeString(14628, 791579, 0);
		}

		public static string GetString14629()
		{
			return Cache[14629] ?? DecodeString(14629, 791579, 0);
		}

		public static string GetString14630()
		{
			return Cache[14630] ?? DecodeString(14630, 791579, 0);
		}

		public static string GetString14631()
		{
			return Cache[14631] ?? DecodeString(14631, 791579, 0);
		}

		public static string GetString14632()
		{
			return Cache[14632] ?? DecodeString(14632, 791579, 0);
		}

		public static string GetString14633()
		{
			return Cache[14633] ?? DecodeString(14633, 791579, 0);
		}

		public static string GetString14634()
		{
			return Cache[14634] ?? DecodeString(14634, 791579, 0);
		}

		public static string GetString14635()
		{
			return Cache[14635] ?? DecodeString(14635, 791579, 0);
		}

		public static string GetString14636()
		{
			return Cache[14636] ?? DecodeString(14636, 791579, 0);
		}

		public static string GetString14637()
		{
			return Cache[14637] ?? DecodeString(14637, 791579, 0);
		}

		public static string GetString14638()
		{
			return Cache[14638] ?? DecodeString(14638, 791579, 0);
		}

		public static string GetString14639()
		{
			return Cache[14639] ?? DecodeString(14639, 791579, 0);
		}

		public static string GetString14640()
		{
			return Cache[14640] ?? DecodeString(14640, 791579, 0);
		}

		public static string GetString14641()
		{
			return Cache[14641] ?? DecodeString(14641, 791579, 0);
		}

		public static string GetString14642()
		{
			return Cache[14642] ?? DecodeString(14642, 791579, 0);
		}

		public static string GetString14643()
		{
			return Cache[14643] ?? DecodeString(14643, 791579, 0);
		}

		public static string GetString14644()
		{
			return Cache[14644] ?? DecodeString(14644, 791579, 0);
		}

		public static string GetString14645()
		{
			return Cache[14645] ?? DecodeString(14645, 791579, 0);
		}

		public static string GetString14646()
		{
			return Cache[14646] ?? DecodeString(14646, 791579, 0);
		}

		public static string GetString14647()
		{
			return Cache[14647] ?? DecodeString(14647, 791579, 0);
		}

		public static string GetString14648()
		{
			return Cache[14648] ?? DecodeString(14648, 791579, 0);
		}

		public static string GetString14649()
		{
			return Cache[14649] ?? DecodeString(14649, 791579, 0);
		}

		public static string GetString14650()
		{
			return Cache[14650] ?? DecodeString(14650, 791579, 0);
		}

		public static string GetString14651()
		{
			return Cache[14651] ?? DecodeString(14651, 791579, 0);
		}

		public static string GetString14652()
		{
			return Cache[14652] ?? DecodeString(14652, 791579, 0);
		}

		public static string GetString14653()
		{
			return Cache[14653] ?? DecodeString(14653, 791579, 0);
		}

		public static string GetString14654()
		{
			return Cache[14654] ?? DecodeString(14654, 791579, 0);
		}

		public static string GetString14655()
		{
			return Cache[14655] ?? DecodeString(14655, 791579, 0);
		}

		public static string GetString14656()
		{
			return Cache[14656] ?? DecodeString(14656, 791579, 0);
		}

		public static string GetString14657()
		{
			return Cache[14657] ?? DecodeString(14657, 791579, 0);
		}

		public static string GetString14696()
		{
			return Cache[14696] ?? DecodeString(14696, 791579, 0);
		}

		public static string GetString15200()
		{
			return Cache[15200] ?? DecodeString(15200, 791579, 0);
		}

		public static string GetString15202()
		{
			return Cache[15202] ?? DecodeString(15202, 791579, 0);
		}

		public static string GetString15203()
		{
			return Cache[15203] ?? DecodeString(15203, 791579, 0);
		}

		public static string GetString15204()
		{
			return Cache[15204] ?? DecodeString(15204, 791579, 0);
		}

		public static string GetString15205()
		{
			return Cache[15205] ?? DecodeString(15205, 791579, 0);
		}

		public static string GetString15206()
		{
			return Cache[15206] ?? DecodeString(15206, 791579, 0);
		}

		public static string GetString15211()
		{
			return Cache[15211] ?? DecodeString(15211, 791579, 0);
		}

		public static string GetString15212()
		{
			return Cache[15212] ?? DecodeString(15212, 791579, 0);
		}

		public static string GetString15213()
		{
			return Cache[15213] ?? DecodeString(15213, 791579, 0);
		}

		public static string GetString15266()
		{
			return Cache[15266] ?? DecodeString(15266, 791579, 0);
		}

		public static string GetString15267()
		{
			return Cache[15267] ?? DecodeString(15267, 791579, 0);
		}

		public static string GetString15268()
		{
			return Cache[15268] ?? DecodeString(15268, 791579, 0);
		}

		public static string GetString15269()
		{
			return Cache[15269] ?? DecodeString(15269, 791579, 0);
		}

		public static string GetString15270()
		{
			return Cache[15270] ?? DecodeString(15270, 791579, 0);
		}

		public static string GetString15271()
		{
			return Cache[15271] ?? DecodeString(15271, 791579, 0);
		}

		public static string GetString15272()
		{
			return Cache[15272] ?? DecodeString(15272, 791579, 0);
		}

		public static string GetString15273()
		{
			return Cache[15273] ?? DecodeString(15273, 791579, 0);
		}

		public static string GetString15274()
		{
			return Cache[15274] ?? DecodeString(15274, 791579, 0);
		}

		public static string GetString15275()
		{
			return Cache[15275] ?? DecodeString(15275, 791579, 0);
		}

		public static string GetString15276()
		{
			return Cache[15276] ?? DecodeString(15276, 791579, 0);
		}

		public static string GetString15277()
		{
			return Cache[15277] ?? DecodeString(15277, 791579, 0);
		}

		public static string GetString15278()
		{
			return Cache[15278] ?? DecodeString(15278, 791579, 0);
		}

		public static string GetString15279()
		{
			return Cache[15279] ?? DecodeString(15279, 791579, 0);
		}

		public static string GetString15280()
		{
			return Cache[15280] ?? DecodeString(15280, 791579, 0);
		}

		public static string GetString15281()
		{
			return Cache[15281] ?? DecodeString(15281, 791579, 0);
		}

		public static string GetString15282()
		{
			return Cache[15282] ?? DecodeString(15282, 791579, 0);
		}

		public static string GetString15283()
		{
			return Cache[15283] ?? DecodeString(15283, 791579, 0);
		}

		public static string GetString15284()
		{
			return Cache[15284] ?? DecodeString(15284, 791579, 0);
		}

		public static string GetString15285()
		{
			return Cache[15285] ?? DecodeString(15285, 791579, 0);
		}

		public static string GetString15286()
		{
			return Cache[15286] ?? DecodeString(15286, 791579, 0);
		}

		public static string GetString15287()
		{
			return Cache[15287] ?? DecodeString(15287, 791579, 0);
		}

		public static string GetString15288()
		{
			return Cache[15288] ?? DecodeString(15288, 791579, 0);
		}

		public static string GetString15289()
		{
			return Cache[15289] ?? DecodeString(15289, 791579, 0);
		}

		public static string GetString15290()
		{
			return Cache[15290] ?? DecodeString(15290, 791579, 0);
		}

		public static string GetString15291()
		{
			return Cache[15291] ?? DecodeString(15291, 791579, 0);
		}

		public static string GetString15292()
		{
			return Cache[15292] ?? DecodeString(15292, 791579, 0);
		}

		public static string GetString15293()
		{
			return Cache[15293] ?? DecodeString(15293, 791579, 0);
		}

		public static string GetString15294()
		{
			return Cache[15294] ?? DecodeString(15294, 791579, 0);
		}

		public static string GetString15295()
		{
			return Cache[15295] ?? DecodeString(15295, 791579, 0);
		}

		public static string GetString15296()
		{
			return Cache[15296] ?? DecodeString(15296, 791579, 0);
		}

		public static string GetString15297()
		{
			return Cache[15297] ?? DecodeString(15297, 791579, 0);
		}

		public static string GetString15543()
		{
			return Cache[15543] ?? DecodeString(15543, 791579, 0);
		}

		public static string Text16260()
		{
			return Cache[16260] ?? DecodeString(16260, 791579, 0);
		}

		public static string Text16261()
		{
			return Cache[16261] ?? DecodeString(16261, 791579, 0);
		}

		public static string Text16262()
		{
			return Cache[16262] ?? DecodeString(16262, 791579, 0);
		}

		public static string Text16263()
		{
			return Cache[16263] ?? DecodeString(16263, 791579, 0);
		}

		public static string Text16264()
		{
			return Cache[16264] ?? DecodeString(16264, 791579, 0);
		}

		public static string Text16265()
		{
			return Cache[16265] ?? DecodeString(16265, 791579, 0);
		}

		public static string Text16266()
		{
			return Cache[16266] ?? DecodeString(16266, 791579, 0);
		}

		public static string Text16267()
		{
			return Cache[16267] ?? DecodeString(16267, 791579, 0);
		}

		public static string LookupString16304()
		{
			return Cache[16304] ?? DecodeString(16304, 791579, 0);
		}

		public static string LookupString16305()
		{
			return Cache[16305] ?? DecodeString(16305, 791579, 0);
		}

		public static string LookupString16306()
		{
			return Cache[16306] ?? DecodeString(16306, 791579, 0);
		}

		public static string LookupString16307()
		{
			return Cache[16307] ?? DecodeString(16307, 791579, 0);
		}

		public static string LookupString16308()
		{
			return Cache[16308] ?? DecodeString(16308, 791579, 0);
		}

		public static string LookupString16309()
		{
			return Cache[16309] ?? DecodeString(16309, 791579, 0);
		}

		public static string LookupString16310()
		{
			return Cache[16310] ?? DecodeString(16310, 791579, 0);
		}

		public static string LookupString16311()
		{
			return Cache[16311] ?? DecodeString(16311, 791579, 0);
		}

		public static string LookupString16312()
		{
			return Cache[16312] ?? DecodeString(16312, 791579, 0);
		}

		public static string LookupString16313()
		{
			return Cache[16313] ?? DecodeString(16313, 791579, 0);
		}

		public static string LookupString16314()
		{
			return Cache[16314] ?? DecodeString(16314, 791579, 0);
		}

		public static string LookupString16315()
		{
			return Cache[16315] ?? DecodeString(16315, 791579, 0);
		}

		public static string LookupString16316()
		{
			return Cache[16316] ?? DecodeString(16316, 791579, 0);
		}

		public static string LookupString16317()
		{
			return Cache[16317] ?? DecodeString(16317, 791579, 0);
		}

		public static string LookupString16318()
		{
			return Cache[16318] ?? DecodeString(16318, 791579, 0);
		}

		public static string LookupString16319()
		{
			return Cache[16319] ?? DecodeString(16319, 791579, 0);
		}

		public static string LookupString16320()
		{
			return Cache[16320] ?? DecodeString(16320, 791579, 0);
		}

		public static string LookupString16321()
		{
			return Cache[16321] ?? DecodeString(16321, 791579, 0);
		}

		public static string LookupString16322()
		{
			return Cache[16322] ?? DecodeString(16322, 791579, 0);
		}

		public static string LookupString16323()
		{
			return Cache[16323] ?? DecodeString(16323, 791579, 0);
		}

		public static string LookupString16324()
		{
			return Cache[16324] ?? DecodeString(16324, 791579, 0);
		}

		public static string LookupString16326()
		{
			return Cache[16326] ?? DecodeString(16326, 791579, 0);
		}

		public static string LookupString16327()
		{
			return Cache[16327] ?? DecodeString(16327, 791579, 0);
		}

		public static string LookupString16328()
		{
			return Cache[16328] ?? DecodeString(16328, 791579, 0);
		}

		public static string LookupString16329()
		{
			return Cache[16329] ?? DecodeString(16329, 791579, 0);
		}

		public static string LookupString16330()
		{
			return Cache[16330] ?? DecodeString(16330, 791579, 0);
		}

		public static string LookupString16331()
		{
			return Cache[16331] ?? DecodeString(16331, 791579, 0);
		}

		public static string LookupString16332()
		{
			return Cache[16332] ?? DecodeString(16332, 791579, 0);
		}

		public static string LookupString16333()
		{
			return Cache[16333] ?? DecodeString(16333, 791579, 0);
		}

		public static string LookupString16334()
		{
			return Cache[16334] ?? DecodeString(16334, 791579, 0);
		}

		public static string LookupString16335()
		{
			return Cache[16335] ?? DecodeString(16335, 791579, 0);
		}

		public static string LookupString16336()
		{
			return Cache[16336] ?? DecodeString(16336, 791579, 0);
		}

		public static string LookupString16337()
		{
			return Cache[16337] ?? DecodeString(16337, 791579, 0);
		}

		public static string LookupString16338()
		{
			return Cache[16338] ?? DecodeString(16338, 791579, 0);
		}

		public static string LookupString16339()
		{
			return Cache[16339] ?? DecodeString(16339, 791579, 0);
		}

		public static string LookupString16340()
		{
			return Cache[16340] ?? DecodeString(16340, 791579, 0);
		}

		public static string LookupString16341()
		{
			return Cache[16341] ?? DecodeString(16341, 791579, 0);
		}

		public static string LookupString16342()
		{
			return Cache[16342] ?? DecodeString(16342, 791579, 0);
		}

		public static string LookupString16343()
		{
			return Cache[16343] ?? DecodeString(16343, 791579, 0);
		}

		public static string LookupString16344()
		{
			return Cache[16344] ?? DecodeString(16344, 791579, 0);
		}

		public static string LookupString16345()
		{
			return Cache[16345] ?? DecodeString(16345, 791579, 0);
		}

		public static string LookupString16349()
		{
			return Cache[16349] ?? DecodeString(16349, 791579, 0);
		}

		public static string LookupString16359()
		{
			return Cache[16359] ?? DecodeString(16359, 791579, 0);
		}

		public static string LookupString16373()
		{
			return Cache[16373] ?? DecodeString(16373, 791579, 0);
		}

		public static string LookupString16374()
		{
			return Cache[16374] ?? DecodeString(16374, 791579, 0);
		}

		public static string LookupString16380()
		{
			return Cache[16380] ?? DecodeString(16380, 791579, 0);
		}

		public static string LookupString16393()
		{
			return Cache[16393] ?? DecodeString(16393, 791579, 0);
		}

		public static string LookupString16400()
		{
			return Cache[16400] ?? DecodeString(16400, 791579, 0);
		}

		public static string LookupString16401()
		{
			return Cache[16401] ?? DecodeString(16401, 791579, 0);
		}

		public static string LookupString16417()
		{
			return Cache[16417] ?? DecodeString(16417, 791579, 0);
		}

		public static string LookupString16422()
		{
			return Cache[16422] ?? DecodeString(16422, 791579, 0);
		}

		public static string LookupString16433()
		{
			return Cache[16433] ?? DecodeString(16433, 791579, 0);
		}

		public static string LookupString16437()
		{
			return Cache[16437] ?? DecodeString(16437, 791579, 0);
		}

		public static string LookupString16443()
		{
			return Cache[16443] ?? DecodeString(16443, 791579, 0);
		}

		public static string LookupString16445()
		{
			return Cache[16445] ?? DecodeString(16445, 791579, 0);
		}

		public static string LookupString16446()
		{
			return Cache[16446] ?? DecodeString(16446, 791579, 0);
		}

		public static string LookupString16447()
		{
			return Cache[16447] ?? DecodeString(16447, 791579, 0);
		}

		public static string LookupString16448()
		{
			return Cache[16448] ?? DecodeString(16448, 791579, 0);
		}

		public static string LookupString16449()
		{
			return Cache[16449] ?? DecodeString(16449, 791579, 0);
		}

		public static string LookupString16450()
		{
			return Cache[16450] ?? DecodeString(16450, 791579, 0);
		}

		public static string LookupString16451()
		{
			return Cache[16451] ?? DecodeString(16451, 791579, 0);
		}

		public static string LookupString16452()
		{
			return Cache[16452] ?? DecodeString(16452, 791579, 0);
		}

		public static string LookupString16453()
		{
			return Cache[16453] ?? DecodeString(16453, 791579, 0);
		}

		public static string LookupString16454()
		{
			return Cache[16454] ?? DecodeString(16454, 791579, 0);
		}

		public static string LookupString16455()
		{
			return Cache[16455] ?? DecodeString(16455, 791579, 0);
		}

		public static string LookupString16456()
		{
			return Cache[16456] ?? DecodeString(16456, 791579, 0);
		}

		public static string LookupString16457()
		{
			return Cache[16457] ?? DecodeString(16457, 791579, 0);
		}

		public static string LookupString16458()
		{
			return Cache[16458] ?? DecodeString(16458, 791579, 0);
		}

		public static string LookupString16459()
		{
			return Cache[16459] ?? DecodeString(16459, 791579, 0);
		}

		public static string LookupString16460()
		{
			return Cache[16460] ?? DecodeString(16460, 791579, 0);
		}

		public static string LookupString16461()
		{
			return Cache[16461] ?? DecodeString(16461, 791579, 0);
		}

		public static string LookupString16462()
		{
			return Cache[16462] ?? DecodeString(16462, 791579, 0);
		}

		public static string LookupString16463()
		{
			return Cache[16463] ?? DecodeString(16463, 791579, 0);
		}

		public static string LookupString16464()
		{
			return Cache[16464] ?? DecodeString(16464, 791579, 0);
		}

		public static string LookupString16465()
		{
			return Cache[16465] ?? DecodeString(16465, 791579, 0);
		}

		public static string LookupString16466()
		{
			return Cache[16466] ?? DecodeString(16466, 791579, 0);
		}

		public static string LookupString16467()
		{
			return Cache[16467] ?? DecodeString(16467, 791579, 0);
		}

		public static string LookupString16468()
		{
			return Cache[16468] ?? DecodeString(16468, 791579, 0);
		}

		public static string LookupString16469()
		{
			return Cache[16469] ?? DecodeString(16469, 791579, 0);
		}

		public static string LookupString16470()
		{
			return Cache[16470] ?? DecodeString(16470, 791579, 0);
		}

		public static string LookupString16471()
		{
			return Cache[16471] ?? DecodeString(16471, 791579, 0);
		}

		public static string LookupString16472()
		{
			return Cache[16472] ?? DecodeString(16472, 791579, 0);
		}

		public static string LookupString16473()
		{
			return Cache[16473] ?? DecodeString(16473, 791579, 0);
		}

		public static string LookupString16474()
		{
			return Cache[16474] ?? DecodeString(16474, 791579, 0);
		}

		public static string LookupString16475()
		{
			return Cache[16475] ?? DecodeString(16475, 791579, 0);
		}

		public static string LookupString16476()
		{
			return Cache[16476] ?? DecodeString(16476, 791579, 0);
		}

		public static string LookupString16477()
		{
			return Cache[16477] ?? DecodeString(16477, 791579, 0);
		}

		public static string LookupString16478()
		{
			return Cache[16478] ?? DecodeString(16478, 791579, 0);
		}

		public static string LookupString16479()
		{
			return Cache[16479] ?? DecodeString(16479, 791579, 0);
		}

		public static string LookupString16480()
		{
			return Cache[16480] ?? DecodeString(16480, 791579, 0);
		}

		public static string LookupString16481()
		{
			return Cache[16481] ?? DecodeString(16481, 791579, 0);
		}

		public static string LookupString16482()
		{
			return Cache[16482] ?? DecodeString(16482, 791579, 0);
		}

		public static string LookupString16483()
		{
			return Cache[16483] ?? DecodeString(16483, 791579, 0);
		}

		public static string LookupString16484()
		{
			return Cache[16484] ?? DecodeString(16484, 791579, 0);
		}

		public static string LookupString16485()
		{
			return Cache[16485] ?? DecodeString(16485, 791579, 0);
		}

		public static string LookupString16486()
		{
			return Cache[16486] ?? DecodeString(16486, 791579, 0);
		}

		public static string LookupString16487()
		{
			return Cache[16487] ?? DecodeString(16487, 791579, 0);
		}

		public static string LookupString16488()
		{
			return Cache[16488] ?? DecodeString(16488, 791579, 0);
		}

		public static string LookupString16489()
		{
			return Cache[16489] ?? DecodeString(16489, 791579, 0);
		}

		public static string LookupString16490()
		{
			return Cache[16490] ?? DecodeString(16490, 791579, 0);
		}

		public static string LookupString16491()
		{
			return Cache[16491] ?? DecodeString(16491, 791579, 0);
		}

		public static string LookupString16492()
		{
			return Cache[16492] ?? DecodeString(16492, 791579, 0);
		}

		public static string LookupString16493()
		{
			return Cache[16493] ?? DecodeString(16493, 791579, 0);
		}

		public static string LookupString16494()
		{
			return Cache[16494] ?? DecodeString(16494, 791579, 0);
		}

		public static string LookupString16495()
		{
			return Cache[16495] ?? DecodeString(16495, 791579, 0);
		}

		public static string LookupString16496()
		{
			return Cache[16496] ?? DecodeString(16496, 791579, 0);
		}

		public static string LookupString16497()
		{
			return Cache[16497] ?? DecodeString(16497, 791579, 0);
		}

		public static string LookupString16498()
		{
			return Cache[16498] ?? DecodeString(16498, 791579, 0);
		}

		public static string LookupString16499()
		{
			return Cache[16499] ?? DecodeString(16499, 791579, 0);
		}

		public static string LookupString16500()
		{
			return Cache[16500] ?? DecodeString(16500, 791579, 0);
		}

		public static string LookupString16501()
		{
			return Cache[16501] ?? DecodeString(16501, 791579, 0);
		}

		public static string LookupString16502()
		{
			return Cache[16502] ?? DecodeString(16502, 791579, 0);
		}

		public static string LookupString16503()
		{
			return Cache[16503] ?? DecodeString(16503, 791579, 0);
		}

		public static string LookupString16504()
		{
			return Cache[16504] ?? DecodeString(16504, 791579, 0);
		}

		public static string LookupString16505()
		{
			return Cache[16505] ?? DecodeString(16505, 791579, 0);
		}

		public static string LookupString16506()
		{
			return Cache[16506] ?? DecodeString(16506, 791579, 0);
		}

		public static string LookupString16507()
		{
			return Cache[16507] ?? DecodeString(16507, 791579, 0);
		}

		public static string LookupString16508()
		{
			return Cache[16508] ?? DecodeString(16508, 791579, 0);
		}

		public static string LookupString16509()
		{
			return Cache[16509] ?? DecodeString(16509, 791579, 0);
		}

		public static string LookupString16510()
		{
			return Cache[16510] ?? DecodeString(16510, 791579, 0);
		}

		public static string LookupString16511()
		{
			return Cache[16511] ?? DecodeString(16511, 791579, 0);
		}

		public static string LookupString16512()
		{
			return Cache[16512] ?? DecodeString(16512, 791579, 0);
		}

		public static string LookupString16513()
		{
			return Cache[16513] ?? DecodeString(16513, 791579, 0);
		}

		public static string LookupString16514()
		{
			return Cache[16514] ?? DecodeString(16514, 791579, 0);
		}

		public static string LookupString16515()
		{
			return Cache[16515] ?? DecodeString(16515, 791579, 0);
		}

		public static string LookupString16520()
		{
			return Cache[16520] ?? DecodeString(16520, 791579, 0);
		}

		public static string LookupString16531()
		{
			return Cache[16531] ?? DecodeString(16531, 791579, 0);
		}

		public static string LookupString16554()
		{
			return Cache[16554] ?? DecodeString(16554, 791579, 0);
		}

		public static string LookupString16565()
		{
			return Cache[16565] ?? DecodeString(16565, 791579, 0);
		}

		public static string LookupString16566()
		{
			return Cache[16566] ?? DecodeString(16566, 791579, 0);
		}

		public static string LookupString16567()
		{
			return Cache[16567] ?? DecodeString(16567, 791579, 0);
		}

		public static string LookupString16572()
		{
			return Cache[16572] ?? DecodeString(16572, 791579, 0);
		}

		public static string LookupString16573()
		{
			return Cache[16573] ?? DecodeString(16573, 791579, 0);
		}

		public static string LookupString16574()
		{
			return Cache[16574] ?? DecodeString(16574, 791579, 0);
		}

		public static string LookupString16575()
		{
			return Cache[16575] ?? DecodeString(16575, 791579, 0);
		}

		public static string LookupString16576()
		{
			return Cache[16576] ?? DecodeString(16576, 791579, 0);
		}

		public static string LookupString16577()
		{
			return Cache[16577] ?? DecodeString(16577, 791579, 0);
		}

		public static string LookupString16578()
		{
			return Cache[16578] ?? DecodeString(16578, 791579, 0);
		}

		public static string LookupString16579()
		{
			return Cache[16579] ?? DecodeString(16579, 791579, 0);
		}

		public static string LookupString16580()
		{
			return Cache[16580] ?? DecodeString(16580, 791579, 0);
		}

		public static string LookupString16585()
		{
			return Cache[16585] ?? DecodeString(16585, 791579, 0);
		}

		public static string LookupString16590()
		{
			return Cache[16590] ?? DecodeString(16590, 791579, 0);
		}

		public static string LookupString16591()
		{
			return Cache[16591] ?? DecodeString(16591, 791579, 0);
		}

		public static string LookupString16592()
		{
			return Cache[16592] ?? DecodeString(16592, 791579, 0);
		}

		public static string LookupString16593()
		{
			return Cache[16593] ?? DecodeString(16593, 791579, 0);
		}

		public static string LookupString16594()
		{
			return Cache[16594] ?? DecodeString(16594, 791579, 0);
		}

		public static string LookupString16595()
		{
			return Cache[16595] ?? DecodeString(16595, 791579, 0);
		}

		public static string GetString16596()
		{
			return Cache[16596] ?? DecodeString(16596, 791579, 0);
		}

		public static string GetString16597()
		{
			return Cache[16597] ?? DecodeString(16597, 791579, 0);
		}

		public static string GetString16598()
		{
			return Cache[16598] ?? DecodeString(16598, 791579, 0);
		}

		public static string GetString16599()
		{
			return Cache[16599] ?? DecodeString(16599, 791579, 0);
		}

		public static string GetString16600()
		{
			return Cache[16600] ?? DecodeString(16600, 791579, 0);
		}

		public static string GetString16601()
		{
			return Cache[16601] ?? DecodeString(16601, 791579, 0);
		}

		public static string GetString16602()
		{
			return Cache[16602] ?? DecodeString(16602, 791579, 0);
		}

		public static string GetString16603()
		{
			return Cache[16603] ?? DecodeString(16603, 791579, 0);
		}

		public static string GetString16604()
		{
			return Cache[16604] ?? DecodeString(16604, 791579, 0);
		}

		public static string GetString16605()
		{
			return Cache[16605] ?? DecodeString(16605, 791579, 0);
		}

		public static string GetString16606()
		{
			return Cache[16606] ?? DecodeString(16606, 791579, 0);
		}

		public static string GetString16607()
		{
			return Cache[16607] ?? DecodeString(16607, 791579, 0);
		}

		public static string GetString16608()
		{
			return Cache[16608] ?? DecodeString(16608, 791579, 0);
		}

		public static string GetString16609()
		{
			return Cache[16609] ?? DecodeString(16609, 791579, 0);
		}

		public static string GetString16610()
		{
			return Cache[16610] ?? DecodeString(16610, 791579, 0);
		}

		public static string GetString16611()
		{
			return Cache[16611] ?? DecodeString(16611, 791579, 0);
		}

		public static string GetString16612()
		{
			return Cache[16612] ?? DecodeString(16612, 791579, 0);
		}

		public static string GetString16613()
		{
			return Cache[16613] ?? DecodeString(16613, 791579, 0);
		}

		public static string GetString16614()
		{
			return Cache[16614] ?? DecodeString(16614, 791579, 0);
		}

		public static string GetString16615()
		{
			return Cache[16615] ?? DecodeString(16615, 791579, 0);
		}

		public static string GetString16616()
		{
			return Cache[16616] ?? DecodeString(16616, 791579, 0);
		}

		public static string GetString16617()
		{
			return Cache[16617] ?? DecodeString(16617, 791579, 0);
		}

		public static string GetString16618()
		{
			return Cache[16618] ?? DecodeString(16618, 791579, 0);
		}

		public static string GetString16619()
		{
			return Cache[16619] ?? DecodeString(16619, 791579, 0);
		}

		public static string GetString16620()
		{
			return Cache[16620] ?? DecodeString(16620, 791579, 0);
		}

		public static string GetString16621()
		{
			return Cache[16621] ?? DecodeString(16621, 791579, 0);
		}

		public static string GetString16622()
		{
			return Cache[16622] ?? DecodeString(16622, 791579, 0);
		}

		public static string GetString16623()
		{
			return Cache[16623] ?? DecodeString(16623, 791579, 0);
		}

		public static string GetString16624()
		{
			return Cache[16624] ?? DecodeString(16624, 791579, 0);
		}

		public static string GetString16625()
		{
			return Cache[16625] ?? DecodeString(16625, 791579, 0);
		}

		public static string GetString16626()
		{
			return Cache[16626] ?? DecodeString(16626, 791579, 0);
		}

		public static string GetString16627()
		{
			return Cache[16627] ?? DecodeString(16627, 791579, 0);
		}

		public static string GetString16628()
		{
			return Cache[16628] ?? DecodeString(16628, 791579, 0);
		}

		public static string GetString16629()
		{
			return Cache[16629] ?? DecodeString(16629, 791579, 0);
		}

		public static string GetString16632()
		{
			return Cache[16632] ?? DecodeString(16632, 791579, 0);
		}

		public static string GetString16633()
		{
			return Cache[16633] ?? DecodeString(16633, 791579, 0);
		}

		public static string GetString16643()
		{
			return Cache[16643] ?? DecodeString(16643, 791579, 0);
		}

		public static string GetString16644()
		{
			return Cache[16644] ?? DecodeString(16644, 791579, 0);
		}

		public static string GetString16645()
		{
			return Cache[16645] ?? DecodeString(16645, 791579, 0);
		}

		public static string GetString16647()
		{
			return Cache[16647] ?? DecodeString(16647, 791579, 0);
		}

		public static string GetString16648()
		{
			return Cache[16648] ?? DecodeString(16648, 791579, 0);
		}

		public static string GetString16649()
		{
			return Cache[16649] ?? DecodeString(16649, 791579, 0);
		}

		public static string GetString16652()
		{
			return Cache[16652] ?? DecodeString(16652, 791579, 0);
		}

		public static string GetString16653()
		{
			return Cache[16653] ?? DecodeString(16653, 791579, 0);
		}

		public static string GetString16654()
		{
			return Cache[16654] ?? DecodeString(16654, 791579, 0);
		}

		public static string GetString16655()
		{
			return Cache[16655] ?? DecodeString(16655, 791579, 0);
		}

		public static string GetString16656()
		{
			return Cache[16656] ?? DecodeString(16656, 791579, 0);
		}

		public static string GetString16657()
		{
			return Cache[16657] ?? DecodeString(16657, 791579, 0);
		}

		public static string GetString16658()
		{
			return Cache[16658] ?? DecodeString(16658, 791579, 0);
		}

		public static string GetString16659()
		{
			return Cache[16659] ?? DecodeString(16659, 791579, 0);
		}

		public static string GetString16660()
		{
			return Cache[16660] ?? DecodeString(16660, 791579, 0);
		}

		public static string GetString16661()
		{
			return Cache[16661] ?? DecodeString(16661, 791579, 0);
		}

		public static string GetString16662()
		{
			return Cache[16662] ?? DecodeString(16662, 791579, 0);
		}

		public static string GetString16663()
		{
			return Cache[16663] ?? DecodeString(16663, 791579, 0);
		}

		public static string GetString16664()
		{
			return Cache[16664] ?? DecodeString(16664, 791579, 0);
		}

		public static string GetString16665()
		{
			return Cache[16665] ?? DecodeString(16665, 791579, 0);
		}

		public static string GetString16666()
		{
			return Cache[16666] ?? DecodeString(16666, 791579, 0);
		}

		public static string GetString16667()
		{
			return Cache[16667] ?? DecodeString(16667, 791579, 0);
		}

		public static string GetString16668()
		{
			return Cache[16668] ?? DecodeString(16668, 791579, 0);
		}

		public static string GetString16669()
		{
			return Cache[16669] ?? DecodeString(16669, 791579, 0);
		}

		public static string GetString16670()
		{
			return Cache[16670] ?? DecodeString(16670, 791579, 0);
		}

		public static string GetString16671()
		{
			return Cache[16671] ?? DecodeString(16671, 791579, 0);
		}

		public static string GetString16672()
		{
			return Cache[16672] ?? DecodeString(16672, 791579, 0);
		}

		public static string GetString16673()
		{
			return Cache[16673] ?? DecodeString(16673, 791579, 0);
		}

		public static string GetString16674()
		{
			return Cache[16674] ?? DecodeString(16674, 791579, 0);
		}

		public static string GetString16675()
		{
			return Cache[16675] ?? DecodeString(16675, 791579, 0);
		}

		public static string GetString16676()
		{
			return Cache[16676] ?? DecodeString(16676, 791579, 0);
		}

		public static string GetString16677()
		{
			return Cache[16677] ?? DecodeString(16677, 791579, 0);
		}

		public static string GetString16678()
		{
			return Cache[16678] ?? DecodeString(16678, 791579, 0);
		}

		public static string GetString16679()
		{
			return Cache[16679] ?? DecodeString(16679, 791579, 0);
		}

		public static string GetString16680()
		{
			return Cache[16680] ?? DecodeString(16680, 791579, 0);
		}

		public static string GetString16681()
		{
			return Cache[16681] ?? DecodeString(16681, 791579, 0);
		}

		public static string GetString16682()
		{
			return Cache[16682] ?? DecodeString(16682, 791579, 0);
		}

		public static string GetString16683()
		{
			return Cache[16683] ?? DecodeString(16683, 791579, 0);
		}

		public static string GetString16684()
		{
			return Cache[16684] ?? DecodeString(16684, 791579, 0);
		}

		public static string GetString16685()
		{
			return Cache[16685] ?? DecodeString(16685, 791579, 0);
		}

		public static string GetString16686()
		{
			return Cache[16686] ?? DecodeString(16686, 791579, 0);
		}

		public static string GetString16687()
		{
			return Cache[16687] ?? DecodeString(16687, 791579, 0);
		}

		public static string GetString16688()
		{
			return Cache[16688] ?? DecodeString(16688, 791579, 0);
		}

		public static string GetString16689()
		{
			return Cache[16689] ?? DecodeString(16689, 791579, 0);
		}

		public static string GetString16690()
		{
			return Cache[16690] ?? DecodeString(16690, 791579, 0);
		}

		public static string GetString16691()
		{
			return Cache[16691] ?? DecodeString(16691, 791579, 0);
		}

		public static string GetString16692()
		{
			return Cache[16692] ?? DecodeString(16692, 791579, 0);
		}

		public static string GetString16693()
		{
			return Cache[16693] ?? DecodeString(16693, 791579, 0);
		}

		public static string GetString16694()
		{
			return Cache[16694] ?? DecodeString(16694, 791579, 0);
		}

		public static string GetString16702()
		{
			return Cache[16702] ?? DecodeString(16702, 791579, 0);
		}

		public static string GetString16703()
		{
			return Cache[16703] ?? DecodeString(16703, 791579, 0);
		}

		public static string GetString16709()
		{
			return Cache[16709] ?? DecodeString(16709, 791579, 0);
		}

		public static string GetString16718()
		{
			return Cache[16718] ?? DecodeString(16718, 791579, 0);
		}

		public static string GetString16724()
		{
			return Cache[16724] ?? DecodeString(16724, 791579, 0);
		}

		public static string GetString16728()
		{
			return Cache[16728] ?? DecodeString(16728, 791579, 0);
		}

		public static string GetString16774()
		{
			return Cache[16774] ?? DecodeString(16774, 791579, 0);
		}

		public static string GetString16775()
		{
			return Cache[16775] ?? DecodeString(16775, 791579, 0);
		}

		public static string GetString16776()
		{
			return Cache[16776] ?? DecodeString(16776, 791579, 0);
		}

		public static string GetString16777()
		{
			return Cache[16777] ?? DecodeString(16777, 791579, 0);
		}

		public static string GetString16778()
		{
			return Cache[16778] ?? DecodeString(16778, 791579, 0);
		}

		public static string GetString16779()
		{
			return Cache[16779] ?? DecodeString(16779, 791579, 0);
		}

		public static string GetString16780()
		{
			return Cache[16780] ?? DecodeString(16780, 791579, 0);
		}

		public static string GetString16781()
		{
			return Cache[16781] ?? DecodeString(16781, 791579, 0);
		}

		public static string GetString16782()
		{
			return Cache[16782] ?? DecodeString(16782, 791579, 0);
		}

		public static string GetString16783()
		{
			return Cache[16783] ?? DecodeString(16783, 791579, 0);
		}

		public static string GetString16784()
		{
			return Cache[16784] ?? DecodeString(16784, 791579, 0);
		}

		public static string GetString16785()
		{
			return Cache[16785] ?? DecodeString(16785, 791579, 0);
		}

		public static string GetString16786()
		{
			return Cache[16786] ?? DecodeString(16786, 791579, 0);
		}

		public static string GetString16787()
		{
			return Cache[16787] ?? DecodeString(16787, 791579, 0);
		}

		public static string GetString16788()
		{
			return Cache[16788] ?? DecodeString(16788, 791579, 0);
		}

		public static string GetString16789()
		{
			return Cache[16789] ?? DecodeString(16789, 791579, 0);
		}

		public static string GetString16790()
		{
			return Cache[16790] ?? DecodeString(16790, 791579, 0);
		}

		public static string GetString16791()
		{
			return Cache[16791] ?? DecodeString(16791, 791579, 0);
		}

		public static string GetString16792()
		{
			return Cache[16792] ?? DecodeString(16792, 791579, 0);
		}

		public static string GetString16793()
		{
			return Cache[16793] ?? DecodeString(16793, 791579, 0);
		}

		public static string GetString16794()
		{
			return Cache[16794] ?? DecodeString(16794, 791579, 0);
		}

		public static string GetString16795()
		{
			return Cache[16795] ?? DecodeString(16795, 791579, 0);
		}

		public static string GetString16796()
		{
			return Cache[16796] ?? DecodeString(16796, 791579, 0);
		}

		public static string GetString16797()
		{
			return Cache[16797] ?? DecodeString(16797, 791579, 0);
		}

		public static string GetString16798()
		{
			return Cache[16798] ?? DecodeString(16798, 791579, 0);
		}

		public static string GetString16799()
		{
			return Cache[16799] ?? DecodeString(16799, 791579, 0);
		}

		public static string GetString16800()
		{
			return Cache[16800] ?? DecodeString(16800, 791579, 0);
		}

		public static string GetString16801()
		{
			return Cache[16801] ?? DecodeString(16801, 791579, 0);
		}

		public static string GetString16802()
		{
			return Cache[16802] ?? DecodeString(16802, 791579, 0);
		}

		public static string GetString16803()
		{
			return Cache[16803] ?? DecodeString(16803, 791579, 0);
		}

		public static string GetString16804()
		{
			return Cache[16804] ?? DecodeString(16804, 791579, 0);
		}

		public static string GetString16805()
		{
			return Cache[16805] ?? DecodeString(16805, 791579, 0);
		}

		public static string GetString16806()
		{
			return Cache[16806] ?? DecodeString(16806, 791579, 0);
		}

		public static string GetString16807()
		{
			return Cache[16807] ?? DecodeString(16807, 791579, 0);
		}

		public static string GetString16808()
		{
			return Cache[16808] ?? DecodeString(16808, 791579, 0);
		}

		public static string GetString16809()
		{
			return Cache[16809] ?? DecodeString(16809, 791579, 0);
		}

		public static string GetString16810()
		{
			return Cache[16810] ?? DecodeString(16810, 791579, 0);
		}

		public static string GetString16811()
		{
			return Cache[16811] ?? DecodeString(16811, 791579, 0);
		}

		public static string GetString16812()
		{
			return Cache[16812] ?? DecodeString(16812, 791579, 0);
		}

		public static string GetString16813()
		{
			return Cache[16813] ?? DecodeString(16813, 791579, 0);
		}

		public static string GetString16814()
		{
			return Cache[16814] ?? DecodeString(16814, 791579, 0);
		}

		public static string GetString16815()
		{
			return Cache[16815] ?? DecodeString(16815, 791579, 0);
		}

		public static string GetString16816()
		{
			return Cache[16816] ?? DecodeString(16816, 791579, 0);
		}

		public static string GetString16840()
		{
			return Cache[16840] ?? DecodeString(16840, 791579, 0);
		}

		public static string GetString16851()
		{
			return Cache[16851] ?? DecodeString(16851, 791579, 0);
		}

		public static string GetString16852()
		{
			return Cache[16852] ?? DecodeString(16852, 791579, 0);
		}

		public static string GetString16853()
		{
			return Cache[16853] ?? DecodeString(16853, 791579, 0);
		}

		public static string GetString16854()
		{
			return Cache[16854] ?? DecodeString(16854, 791579, 0);
		}

		public static string GetString16855()
		{
			return Cache[16855] ?? DecodeString(16855, 791579, 0);
		}

		public static string GetString16856()
		{
			return Cache[16856] ?? DecodeString(16856, 791579, 0);
		}

		public static string GetString16857()
		{
			return Cache[16857] ?? DecodeString(16857, 791579, 0);
		}

		public static string GetString16858()
		{
			return Cache[16858] ?? DecodeString(16858, 791579, 0);
		}

		public static string GetString16859()
		{
			return Cache[16859] ?? DecodeString(16859, 791579, 0);
		}

		public static string GetString16860()
		{
			return Cache[16860] ?? DecodeString(16860, 791579, 0);
		}

		public static string GetString16861()
		{
			return Cache[16861] ?? DecodeString(16861, 791579, 0);
		}

		public static string GetString16862()
		{
			return Cache[16862] ?? DecodeString(16862, 791579, 0);
		}

		public static string GetString16863()
		{
			return Cache[16863] ?? DecodeString(16863, 791579, 0);
		}

		public static string GetString16864()
		{
			return Cache[16864] ?? DecodeString(16864, 791579, 0);
		}

		public static string GetString16865()
		{
			return Cache[16865] ?? DecodeString(16865, 791579, 0);
		}

		public static string GetString16866()
		{
			return Cache[16866] ?? DecodeString(16866, 791579, 0);
		}

		public static string GetString16867()
		{
			return Cache[16867] ?? DecodeString(16867, 791579, 0);
		}

		public static string GetString16868()
		{
			return Cache[16868] ?? DecodeString(16868, 791579, 0);
		}

		public static string GetString16869()
		{
			return Cache[16869] ?? DecodeString(16869, 791579, 0);
		}

		public static string GetString16870()
		{
			return Cache[16870] ?? DecodeString(16870, 791579, 0);
		}

		public static string GetString16871()
		{
			return Cache[16871] ?? DecodeString(16871, 791579, 0);
		}

		public static string GetString16872()
		{
			return Cache[16872] ?? DecodeString(16872, 791579, 0);
		}

		public static string GetString16873()
		{
			return Cache[16873] ?? DecodeString(16873, 791579, 0);
		}

		public static string GetString16874()
		{
			return Cache[16874] ?? DecodeString(16874, 791579, 0);
		}

		public static string GetString16916()
		{
			return Cache[16916] ?? DecodeString(16916, 791579, 0);
		}

		public static string GetString17252()
		{
			return Cache[17252] ?? DecodeString(17252, 791579, 0);
		}

		public static string GetString17253()
		{
			return Cache[17253] ?? DecodeString(17253, 791579, 0);
		}

		public static string GetString17254()
		{
			return Cache[17254] ?? DecodeString(17254, 791579, 0);
		}

		public static string GetString17255()
		{
			return Cache[17255] ?? DecodeString(17255, 791579, 0);
		}

		public static string GetString17256()
		{
			return Cache[17256] ?? DecodeString(17256, 791579, 0);
		}

		public static string GetString17257()
		{
			return Cache[17257] ?? DecodeString(17257, 791579, 0);
		}

		public static string GetString17258()
		{
			return Cache[17258] ?? DecodeString(17258, 791579, 0);
		}

		public static string GetString17259()
		{
			return Cache[17259] ?? DecodeString(17259, 791579, 0);
		}

		public static string GetString17260()
		{
			return Cache[17260] ?? DecodeString(17260, 791579, 0);
		}

		public static string GetString17261()
		{
			return Cache[17261] ?? DecodeString(17261, 791579, 0);
		}

		public static string GetString17262()
		{
			return Cache[17262] ?? DecodeString(17262, 791579, 0);
		}

		public static string GetString17263()
		{
			return Cache[17263] ?? DecodeString(17263, 791579, 0);
		}

		public static string GetString17264()
		{
			return Cache[17264] ?? DecodeString(17264, 791579, 0);
		}

		public static string GetString17265()
		{
			return Cache[17265] ?? DecodeString(17265, 791579, 0);
		}

		public static string GetString17266()
		{
			return Cache[17266] ?? DecodeString(17266, 791579, 0);
		}

		public static string GetString17267()
		{
			return Cache[17267] ?? DecodeString(17267, 791579, 0);
		}

		public static string GetString17268()
		{
			return Cache[17268] ?? DecodeString(17268, 791579, 0);
		}

		public static string GetString17269()
		{
			return Cache[17269] ?? DecodeString(17269, 791579, 0);
		}

		public static string GetString17270()
		{
			return Cache[17270] ?? DecodeString(17270, 791579, 0);
		}

		public static string GetString17271()
		{
			return Cache[17271] ?? DecodeString(17271, 791579, 0);
		}

		public static string GetString17272()
		{
			return Cache[17272] ?? DecodeString(17272, 791579, 0);
		}

		public static string GetString17273()
		{
			return Cache[17273] ?? DecodeString(17273, 791579, 0);
		}

		public static string GetString17274()
		{
			return Cache[17274] ?? DecodeString(17274, 791579, 0);
		}

		public static string GetString17275()
		{
			return Cache[17275] ?? DecodeString(17275, 791579, 0);
		}

		public static string GetString17276()
		{
			return Cache[17276] ?? DecodeString(17276, 791579, 0);
		}

		public static string GetString17277()
		{
			return Cache[17277] ?? DecodeString(17277, 791579, 0);
		}

		public static string GetString17278()
		{
			return Cache[17278] ?? DecodeString(17278, 791579, 0);
		}

		public static string GetString17279()
		{
			return Cache[17279] ?? DecodeString(17279, 791579, 0);
		}

		public static string GetString17346()
		{
			return Cache[17346] ?? DecodeString(17346, 791579, 0);
		}

		public static string CachedString17580()
		{
			return Cache[17580] ?? DecodeString(17580, 791579, 0);
		}

		public static string CachedString17581()
		{
			return Cache[17581] ?? DecodeString(17581, 791579, 0);
		}

		public static string CachedString17582()
		{
			return Cache[17582] ?? DecodeString(17582, 791579, 0);
		}

		public static string CachedString17583()
		{
			return Cache[17583] ?? DecodeString(17583, 791579, 0);
		}

		public static string CachedString17584()
		{
			return Cache[17584] ?? DecodeString(17584, 791579, 0);
		}

		public static string CachedString17585()
		{
			return Cache[17585] ?? DecodeString(17585, 791579, 0);
		}

		public static string CachedString17586()
		{
			return Cache[17586] ?? DecodeString(17586, 791579, 0);
		}

		public static string CachedString17587()
		{
			return Cache[17587] ?? DecodeString(17587, 791579, 0);
		}

		public static string CachedString17588()
		{
			return Cache[17588] ?? DecodeString(17588, 791579, 0);
		}

		public static string CachedString17589()
		{
			return Cache[17589] ?? DecodeString(17589, 791579, 0);
		}

		public static string CachedString17590()
		{
			return Cache[17590] ?? DecodeString(17590, 791579, 0);
		}

		public static string CachedString17591()
		{
			return Cache[17591] ?? DecodeString(17591, 791579, 0);
		}

		public static string CachedString17592()
		{
			return Cache[17592] ?? DecodeString(17592, 791579, 0);
		}

		public static string CachedString17593()
		{
			return Cache[17593] ?? DecodeString(17593, 791579, 0);
		}

		public static string CachedString17594()
		{
			return Cache[17594] ?? DecodeString(17594, 791579, 0);
		}

		public static string CachedString17595()
		{
			return Cache[17595] ?? DecodeString(17595, 791579, 0);
		}

		public static string CachedString17596()
		{
			return Cache[17596] ?? DecodeString(17596, 791579, 0);
		}

		public static string CachedString17597()
		{
			return Cache[17597] ?? DecodeString(17597, 791579, 0);
		}

		public static string CachedString17598()
		{
			return Cache[17598] ?? DecodeString(17598, 791579, 0);
		}

		public static string CachedString17599()
		{
			return Cache[17599] ?? DecodeString(17599, 791579, 0);
		}

		public static string CachedString17600()
		{
			return Cache[17600] ?? DecodeString(17600, 791579, 0);
		}

		public static string CachedString17601()
		{
			return Cache[17601] ?? DecodeString(17601, 791579, 0);
		}

		public static string CachedString17602()
		{
			return Cache[17602] ?? DecodeString(17602, 791579, 0);
		}

		public static string CachedString17603()
		{
			return Cache[17603] ?? DecodeString(17603, 791579, 0);
		}

		public static string CachedString17604()
		{
			return Cache[17604] ?? DecodeString(17604, 791579, 0);
		}

		public static string CachedString17605()
		{
			return Cache[17605] ?? DecodeString(17605, 791579, 0);
		}

		public static string CachedString17610()
		{
			return Cache[17610] ?? DecodeString(17610, 791579, 0);
		}

		public static string GetString17612()
		{
			return Cache[17612] ?? DecodeString(17612, 791579, 0);
		}

		public static string CachedString17613()
		{
			return Cache[17613] ?? DecodeString(17613, 791579, 0);
		}

		public static string CachedString17614()
		{
			return Cache[17614] ?? DecodeString(17614, 791579, 0);
		}

		public static string CachedString17615()
		{
			return Cache[17615] ?? DecodeString(17615, 791579, 0);
		}

		public static string CachedString17616()
		{
			return Cache[17616] ?? DecodeString(17616, 791579, 0);
		}

		public static string CachedString17617()
		{
			return Cache[17617] ?? DecodeString(17617, 791579, 0);
		}

		public static string CachedString17618()
		{
			return Cache[17618] ?? DecodeString(17618, 791579, 0);
		}

		public static string CachedString17619()
		{
			return Cache[17619] ?? DecodeString(17619, 791579, 0);
		}

		public static string CachedString17620()
		{
			return Cache[17620] ?? DecodeString(17620, 791579, 0);
		}

		public static string CachedString17621()
		{
			return Cache[17621] ?? DecodeString(17621, 791579, 0);
		}

		public static string CachedString17622()
		{
			return Cache[17622] ?? DecodeString(17622, 791579, 0);
		}

		public static string CachedString17623()
		{
			return Cache[17623] ?? DecodeString(17623, 791579, 0);
		}

		public static string CachedString17624()
		{
			return Cache[17624] ?? DecodeString(17624, 791579, 0);
		}

		public static string CachedString17625()
		{
			return Cache[17625] ?? DecodeString(17625, 791579, 0);
		}

		public static string CachedString17626()
		{
			return Cache[17626] ?? DecodeString(17626, 791579, 0);
		}

		public static string CachedString17627()
		{
			return Cache[17627] ?? DecodeString(17627, 791579, 0);
		}

		public static string CachedString17628()
		{
			return Cache[17628] ?? DecodeString(17628, 791579, 0);
		}

		public static string CachedString17629()
		{
			return Cache[17629] ?? DecodeString(17629, 791579, 0);
		}

		public static string CachedString17630()
		{
			return Cache[17630] ?? DecodeString(17630, 791579, 0);
		}

		public static string CachedString17631()
		{
			return Cache[17631] ?? DecodeString(17631, 791579, 0);
		}

		public static string CachedString17632()
		{
			return Cache[17632] ?? DecodeString(17632, 791579, 0);
		}

		public static string CachedString17633()
		{
			return Cache[17633] ?? DecodeString(17633, 791579, 0);
		}

		public static string CachedString17634()
		{
			return Cache[17634] ?? DecodeString(17634, 791579, 0);
		}

		public static string CachedString17635()
		{
			return Cache[17635] ?? DecodeString(17635, 791579, 0);
		}

		public static string CachedString17636()
		{
			return Cache[17636] ?? DecodeString(17636, 791579, 0);
		}

		public static string CachedString17637()
		{
			return Cache[17637] ?? DecodeString(17637, 791579, 0);
		}

		public static string CachedString17638()
		{
			return Cache[17638] ?? DecodeString(17638, 791579, 0);
		}

		public static string CachedString17639()
		{
			return Cache[17639] ?? DecodeString(17639, 791579, 0);
		}

		public static string CachedString17640()
		{
			return Cache[17640] ?? DecodeString(17640, 791579, 0);
		}

		public static string CachedString17641()
		{
			return Cache[17641] ?? DecodeString(17641, 791579, 0);
		}

		public static string CachedString17642()
		{
			return Cache[17642] ?? DecodeString(17642, 791579, 0);
		}

		public static string CachedString17643()
		{
			return Cache[17643] ?? DecodeString(17643, 791579, 0);
		}

		public static string CachedString17644()
		{
			return Cache[17644] ?? DecodeString(17644, 791579, 0);
		}

		public static string CachedString17645()
		{
			return Cache[17645] ?? DecodeString(17645, 791579, 0);
		}

		public static string CachedString17646()
		{
			return Cache[17646] ?? DecodeString(17646, 791579, 0);
		}

		public static string CachedString17647()
		{
			return Cache[17647] ?? DecodeString(17647, 791579, 0);
		}

		public static string CachedString17648()
		{
			return Cache[17648] ?? DecodeString(17648, 791579, 0);
		}

		public static string CachedString17649()
		{
			return Cache[17649] ?? DecodeString(17649, 791579, 0);
		}

		public static string CachedString17650()
		{
			return Cache[17650] ?? DecodeString(17650, 791579, 0);
		}

		public static string CachedString17651()
		{
			return Cache[17651] ?? DecodeString(17651, 791579, 0);
		}

		public static string CachedString17652()
		{
			return Cache[17652] ?? DecodeString(17652, 791579, 0);
		}

		public static string CachedString17653()
		{
			return Cache[17653] ?? DecodeString(17653, 791579, 0);
		}

		public static string CachedString17654()
		{
			return Cache[17654] ?? DecodeString(17654, 791579, 0);
		}

		public static string CachedString17655()
		{
			return Cache[17655] ?? DecodeString(17655, 791579, 0);
		}

		public static string CachedString17656()
		{
			return Cache[17656] ?? DecodeString(17656, 791579, 0);
		}

		public static string CachedString17670()
		{
			return Cache[17670] ?? DecodeString(17670, 791579, 0);
		}

		public static string CachedString17671()
		{
			return Cache[17671] ?? DecodeString(17671, 791579, 0);
		}

		public static string CachedString17672()
		{
			return Cache[17672] ?? DecodeString(17672, 791579, 0);
		}

		public static string CachedString17685()
		{
			return Cache[17685] ?? DecodeString(17685, 791579, 0);
		}

		public static string CachedString17686()
		{
			return Cache[17686] ?? DecodeString(17686, 791579, 0);
		}

		public static string CachedString17687()
		{
			return Cache[17687] ?? DecodeString(17687, 791579, 0);
		}

		public static string CachedString17688()
		{
			return Cache[17688] ?? DecodeString(17688, 791579, 0);
		}

		public static string CachedString17689()
		{
			return Cache[17689] ?? DecodeString(17689, 791579, 0);
		}

		public static string CachedString17690()
		{
			return Cache[17690] ?? DecodeString(17690, 791579, 0);
		}

		public static string CachedString17691()
		{
			return Cache[17691] ?? DecodeString(17691, 791579, 0);
		}

		public static string CachedString17692()
		{
			return Cache[17692] ?? DecodeString(17692, 791579, 0);
		}

		public static string CachedString17693()
		{
			return Cache[17693] ?? DecodeString(17693, 791579, 0);
		}

		public static string CachedString17694()
		{
			return Cache[17694] ?? DecodeString(17694, 791579, 0);
		}

		public static string CachedString17695()
		{
			return Cache[17695] ?? DecodeString(17695, 791579, 0);
		}

		public static string CachedString17696()
		{
			return Cache[17696] ?? DecodeString(17696, 791579, 0);
		}

		public static string CachedString17697()
		{
			return Cache[17697] ?? DecodeString(17697, 791579, 0);
		}

		public static string CachedString17698()
		{
			return Cache[17698] ?? DecodeString(17698, 791579, 0);
		}

		public static string CachedString17699()
		{
			return Cache[17699] ?? DecodeString(17699, 791579, 0);
		}

		public static string CachedString17700()
		{
			return Cache[17700] ?? DecodeString(17700, 791579, 0);
		}

		public static string CachedString17701()
		{
			return Cache[17701] ?? DecodeString(17701, 791579, 0);
		}

		public static string CachedString17702()
		{
			return Cache[17702] ?? DecodeString(17702, 791579, 0);
		}

		public static string CachedString17703()
		{
			return Cache[17703] ?? DecodeString(17703, 791579, 0);
		}

		public static string CachedString17705()
		{
			return Cache[17705] ?? DecodeString(17705, 791579, 0);
		}

		public static string CachedString17706()
		{
			return Cache[17706] ?? DecodeString(17706, 791579, 0);
		}

		public static string CachedString17707()
		{
			return Cache[17707] ?? DecodeString(17707, 791579, 0);
		}

		public static string CachedString17708()
		{
			return Cache[17708] ?? DecodeString(17708, 791579, 0);
		}

		public static string CachedString17709()
		{
			return Cache[17709] ?? DecodeString(17709, 791579, 0);
		}

		public static string CachedString17710()
		{
			return Cache[17710] ?? DecodeString(17710, 791579, 0);
		}

		public static string CachedString17711()
		{
			return Cache[17711] ?? DecodeString(17711, 791579, 0);
		}

		public static string CachedString17712()
		{
			return Cache[17712] ?? DecodeString(17712, 791579, 0);
		}

		public static string CachedString17713()
		{
			return Cache[17713] ?? DecodeString(17713, 791579, 0);
		}

		public static string CachedString17714()
		{
			return Cache[17714] ?? DecodeString(17714, 791579, 0);
		}

		public static string CachedString17715()
		{
			return Cache[17715] ?? DecodeString(17715, 791579, 0);
		}

		public static string CachedString17716()
		{
			return Cache[17716] ?? DecodeString(17716, 791579, 0);
		}

		public static string CachedString17717()
		{
			return Cache[17717] ?? DecodeString(17717, 791579, 0);
		}

		public static string CachedString17719()
		{
			return Cache[17719] ?? DecodeString(17719, 791579, 0);
		}

		public static string CachedString17720()
		{
			return Cache[17720] ?? DecodeString(17720, 791579, 0);
		}

		public static string CachedString17721()
		{
			return Cache[17721] ?? DecodeString(17721, 791579, 0);
		}

		public static string CachedString17722()
		{
			return Cache[17722] ?? DecodeString(17722, 791579, 0);
		}

		public static string CachedString17723()
		{
			return Cache[17723] ?? DecodeString(17723, 791579, 0);
		}

		public static string CachedString17724()
		{
			return Cache[17724] ?? DecodeString(17724, 791579, 0);
		}

		public static string CachedString17725()
		{
			return Cache[17725] ?? DecodeString(17725, 791579, 0);
		}

		public static string CachedString17726()
		{
			return Cache[17726] ?? DecodeString(17726, 791579, 0);
		}

		public static string CachedString17727()
		{
			return Cache[17727] ?? DecodeString(17727, 791579, 0);
		}

		public static string CachedString17728()
		{
			return Cache[17728] ?? DecodeString(17728, 791579, 0);
		}

		public static string CachedString17729()
		{
			return Cache[17729] ?? DecodeString(17729, 791579, 0);
		}

		public static string CachedString17730()
		{
			return Cache[17730] ?? DecodeString(17730, 791579, 0);
		}

		public static string CachedString17731()
		{
			return Cache[17731] ?? DecodeString(17731, 791579, 0);
		}

		public static string CachedString17732()
		{
			return Cache[17732] ?? DecodeString(17732, 791579, 0);
		}

		public static string CachedString17733()
		{
			return Cache[17733] ?? DecodeString(17733, 791579, 0);
		}

		public static string CachedString17734()
		{
			return Cache[17734] ?? DecodeString(17734, 791579, 0);
		}

		public static string CachedString17735()
		{
			return Cache[17735] ?? DecodeString(17735, 791579, 0);
		}

		public static string CachedString17736()
		{
			return Cache[17736] ?? DecodeString(17736, 791579, 0);
		}

		public static string CachedString17738()
		{
			return Cache[17738] ?? DecodeString(17738, 791579, 0);
		}

		public static string CachedString17739()
		{
			return Cache[17739] ?? DecodeString(17739, 791579, 0);
		}

		public static string CachedString17740()
		{
			return Cache[17740] ?? DecodeString(17740, 791579, 0);
		}

		public static string CachedString17741()
		{
			return Cache[17741] ?? DecodeString(17741, 791579, 0);
		}

		public static string CachedString17742()
		{
			return Cache[17742] ?? DecodeString(17742, 791579, 0);
		}

		public static string CachedString17743()
		{
			return Cache[17743] ?? DecodeString(17743, 791579, 0);
		}

		public static string CachedString17744()
		{
			return Cache[17744] ?? DecodeString(17744, 791579, 0);
		}

		public static string CachedString17745()
		{
			return Cache[17745] ?? DecodeString(17745, 791579, 0);
		}

		public static string CachedString17746()
		{
			return Cache[17746] ?? DecodeString(17746, 791579, 0);
		}

		public static string CachedString17747()
		{
			return Cache[17747] ?? DecodeString(17747, 791579, 0);
		}

		public static string CachedString17748()
		{
			return Cache[17748] ?? DecodeString(17748, 791579, 0);
		}

		public static string CachedString17749()
		{
			return Cache[17749] ?? DecodeString(17749, 791579, 0);
		}

		public static string CachedString17750()
		{
			return Cache[17750] ?? DecodeString(17750, 791579, 0);
		}

		public static string CachedString17751()
		{
			return Cache[17751] ?? DecodeString(17751, 791579, 0);
		}

		public static string CachedString17752()
		{
			return Cache[17752] ?? DecodeString(17752, 791579, 0);
		}

		public static string CachedString17753()
		{
			return Cache[17753] ?? DecodeString(17753, 791579, 0);
		}

		public static string CachedString17754()
		{
			return Cache[17754] ?? DecodeString(17754, 791579, 0);
		}

		public static string CachedString17755()
		{
			return Cache[17755] ?? DecodeString(17755, 791579, 0);
		}

		public static string CachedString17756()
		{
			return Cache[17756] ?? DecodeString(17756, 791579, 0);
		}

		public static string CachedString17758()
		{
			return Cache[17758] ?? DecodeString(17758, 791579, 0);
		}

		public static string CachedString17759()
		{
			return Cache[17759] ?? DecodeString(17759, 791579, 0);
		}

		public static string CachedString17760()
		{
			return Cache[17760] ?? DecodeString(17760, 791579, 0);
		}

		public static string CachedString17761()
		{
			return Cache[17761] ?? DecodeString(17761, 791579, 0);
		}

		public static string CachedString17762()
		{
			return Cache[17762] ?? DecodeString(17762, 791579, 0);
		}

		public static string CachedString17763()
		{
			return Cache[17763] ?? DecodeString(17763, 791579, 0);
		}

		public static string CachedString17764()
		{
			return Cache[17764] ?? DecodeString(17764, 791579, 0);
		}

		public static string CachedString17765()
		{
			return Cache[17765] ?? DecodeString(17765, 791579, 0);
		}

		public static string CachedString17766()
		{
			return Cache[17766] ?? DecodeString(17766, 791579, 0);
		}

		public static string CachedString17767()
		{
			return Cache[17767] ?? DecodeString(17767, 791579, 0);
		}

		public static string CachedString17768()
		{
			return Cache[17768] ?? DecodeString(17768, 791579, 0);
		}

		public static string CachedString17769()
		{
			return Cache[17769] ?? DecodeString(17769, 791579, 0);
		}

		public static string CachedString17770()
		{
			return Cache[17770] ?? DecodeString(17770, 791579, 0);
		}

		public static string CachedString17772()
		{
			return Cache[17772] ?? DecodeString(17772, 791579, 0);
		}

		public static string CachedString17773()
		{
			return Cache[17773] ?? DecodeString(17773, 791579, 0);
		}

		public static string CachedString17774()
		{
			return Cache[17774] ?? DecodeString(17774, 791579, 0);
		}

		public static string CachedString17775()
		{
			return Cache[17775] ?? DecodeString(17775, 791579, 0);
		}

		public static string CachedString17776()
		{
			return Cache[17776] ?? DecodeString(17776, 791579, 0);
		}

		public static string CachedString17777()
		{
			return Cache[17777] ?? DecodeString(17777, 791579, 0);
		}

		public static string CachedString17778()
		{
			return Cache[17778] ?? DecodeString(17778, 791579, 0);
		}

		public static string CachedString17779()
		{
			return Cache[17779] ?? DecodeString(17779, 791579, 0);
		}

		public static string CachedString17780()
		{
			return Cache[17780] ?? DecodeString(17780, 791579, 0);
		}

		public static string CachedString17781()
		{
			return Cache[17781] ?? DecodeString(17781, 791579, 0);
		}

		public static string CachedString17782()
		{
			return Cache[17782] ?? DecodeString(17782, 791579, 0);
		}

		public static string CachedString17783()
		{
			return Cache[17783] ?? DecodeString(17783, 791579, 0);
		}

		public static string CachedString17784()
		{
			return Cache[17784] ?? DecodeString(17784, 791579, 0);
		}

		public static string CachedString17785()
		{
			return Cache[17785] ?? DecodeString(17785, 791579, 0);
		}

		public static string CachedString17786()
		{
			return Cache[17786] ?? DecodeString(17786, 791579, 0);
		}

		public static string CachedString17787()
		{
			return Cache[17787] ?? DecodeString(17787, 791579, 0);
		}

		public static string CachedString17788()
		{
			return Cache[17788] ?? DecodeString(17788, 791579, 0);
		}

		public static string CachedString17789()
		{
			return Cache[17789] ?? DecodeString(17789, 791579, 0);
		}

		public static string CachedString17790()
		{
			return Cache[17790] ?? DecodeString(17790, 791579, 0);
		}

		public static string CachedString17791()
		{
			return Cache[17791] ?? DecodeString(17791, 791579, 0);
		}

		public static string CachedString17792()
		{
			return Cache[17792] ?? DecodeString(17792, 791579, 0);
		}

		public static string CachedString17793()
		{
			return Cache[17793] ?? DecodeString(17793, 791579, 0);
		}

		public static string CachedString17794()
		{
			return Cache[17794] ?? DecodeString(17794, 791579, 0);
		}

		public static string CachedString17795()
		{
			return Cache[17795] ?? DecodeString(17795, 791579, 0);
		}

		public static string CachedString17796()
		{
			return Cache[17796] ?? DecodeString(17796, 791579, 0);
		}

		public static string CachedString17797()
		{
			return Cache[17797] ?? DecodeString(17797, 791579, 0);
		}

		public static string CachedString17798()
		{
			return Cache[17798] ?? DecodeString(17798, 791579, 0);
		}

		public static string CachedString17799()
		{
			return Cache[17799] ?? DecodeString(17799, 791579, 0);
		}

		public static string CachedString17801()
		{
			return Cache[17801] ?? DecodeString(17801, 791579, 0);
		}

		public static string CachedString17802()
		{
			return Cache[17802] ?? DecodeString(17802, 791579, 0);
		}

		public static string CachedString17803()
		{
			return Cache[17803] ?? DecodeString(17803, 791579, 0);
		}

		public static string CachedString17804()
		{
			return Cache[17804] ?? DecodeString(17804, 791579, 0);
		}

		public static string CachedString17805()
		{
			return Cache[17805] ?? DecodeString(17805, 791579, 0);
		}

		public static string CachedString17806()
		{
			return Cache[17806] ?? DecodeString(17806, 791579, 0);
		}

		public static string CachedString17807()
		{
			return Cache[17807] ?? DecodeString(17807, 791579, 0);
		}

		public static string CachedString17808()
		{
			return Cache[17808] ?? DecodeString(17808, 791579, 0);
		}

		public static string CachedString17809()
		{
			return Cache[17809] ?? DecodeString(17809, 791579, 0);
		}

		public static string CachedString17810()
		{
			return Cache[17810] ?? DecodeString(17810, 791579, 0);
		}

		public static string CachedString17811()
		{
			return Cache[17811] ?? DecodeString(17811, 791579, 0);
		}

		public static string CachedString17812()
		{
			return Cache[17812] ?? DecodeString(17812, 791579, 0);
		}

		public static string CachedString17813()
		{
			return Cache[17813] ?? DecodeString(17813, 791579, 0);
		}

		public static string CachedString17814()
		{
			return Cache[17814] ?? DecodeString(17814, 791579, 0);
		}

		public static string CachedString17815()
		{
			return Cache[17815] ?? DecodeString(17815, 791579, 0);
		}

		public static string CachedString17816()
		{
			return Cache[17816] ?? DecodeString(17816, 791579, 0);
		}

		public static string CachedString17817()
		{
			return Cache[17817] ?? DecodeString(17817, 791579, 0);
		}

		public static string CachedString17818()
		{
			return Cache[17818] ?? DecodeString(17818, 791579, 0);
		}

		public static string CachedString17819()
		{
			return Cache[17819] ?? DecodeString(17819, 791579, 0);
		}

		public static string CachedString17820()
		{
			return Cache[17820] ?? DecodeString(17820, 791579, 0);
		}

		public static string CachedString17821()
		{
			return Cache[17821] ?? DecodeString(17821, 791579, 0);
		}

		public static string CachedString17822()
		{
			return Cache[17822] ?? DecodeString(17822, 791579, 0);
		}

		public static string CachedString17823()
		{
			return Cache[17823] ?? DecodeString(17823, 791579, 0);
		}

		public static string CachedString17824()
		{
			return Cache[17824] ?? DecodeString(17824, 791579, 0);
		}

		public static string CachedString17825()
		{
			return Cache[17825] ?? DecodeString(17825, 791579, 0);
		}

		public static string CachedString17826()
		{
			return Cache[17826] ?? DecodeString(17826, 791579, 0);
		}

		public static string CachedString17827()
		{
			return Cache[17827] ?? DecodeString(17827, 791579, 0);
		}

		public static string CachedString17828()
		{
			return Cache[17828] ?? DecodeString(17828, 791579, 0);
		}

		public static string CachedString17829()
		{
			return Cache[17829] ?? DecodeString(17829, 791579, 0);
		}

		public static string CachedString17830()
		{
			return Cache[17830] ?? DecodeString(17830, 791579, 0);
		}

		public static string CachedString17831()
		{
			return Cache[17831] ?? DecodeString(17831, 791579, 0);
		}

		public static string CachedString17832()
		{
			return Cache[17832] ?? DecodeString(17832, 791579, 0);
		}

		public static string CachedString17833()
		{
			return Cache[17833] ?? DecodeString(17833, 791579, 0);
		}

		public static string CachedString17834()
		{
			return Cache[17834] ?? DecodeString(17834, 791579, 0);
		}

		public static string CachedString17835()
		{
			return Cache[17835] ?? DecodeString(17835, 791579, 0);
		}

		public static string CachedString17836()
		{
			return Cache[17836] ?? DecodeString(17836, 791579, 0);
		}

		public static string CachedString17838()
		{
			return Cache[17838] ?? DecodeString(17838, 791579, 0);
		}

		public static string CachedString17847()
		{
			return Cache[17847] ?? DecodeString(17847, 791579, 0);
		}

		public static string CachedString17848()
		{
			return Cache[17848] ?? DecodeString(17848, 791579, 0);
		}

		public static string CachedString17849()
		{
			return Cache[17849] ?? DecodeString(17849, 791579, 0);
		}

		public static string CachedString17850()
		{
			return Cache[17850] ?? DecodeString(17850, 791579, 0);
		}

		public static string CachedString17851()
		{
			return Cache[17851] ?? DecodeString(17851, 791579, 0);
		}

		public static string CachedString17852()
		{
			return Cache[17852] ?? DecodeString(17852, 791579, 0);
		}

		public static string CachedString17854()
		{
			return Cache[17854] ?? DecodeString(17854, 791579, 0);
		}

		public static string CachedString17855()
		{
			return Cache[17855] ?? DecodeString(17855, 791579, 0);
		}

		public static string CachedString17856()
		{
			return Cache[17856] ?? DecodeString(17856, 791579, 0);
		}

		public static string CachedString17868()
		{
			return Cache[17868] ?? DecodeString(17868, 791579, 0);
		}

		public static string CachedString17869()
		{
			return Cache[17869] ?? DecodeString(17869, 791579, 0);
		}

		public static string CachedString17870()
		{
			return Cache[17870] ?? DecodeString(17870, 791579, 0);
		}

		public static string CachedString17871()
		{
			return Cache[17871] ?? DecodeString(17871, 791579, 0);
		}

		public static string CachedString17872()
		{
			return Cache[17872] ?? DecodeString(17872, 791579, 0);
		}

		public static string CachedString17873()
		{
			return Cache[17873] ?? DecodeString(17873, 791579, 0);
		}

		public static string CachedString17874()
		{
			return Cache[17874] ?? DecodeString(17874, 791579, 0);
		}

		public static string CachedString17875()
		{
			return Cache[17875] ?? DecodeString(17875, 791579, 0);
		}

		public static string CachedString17876()
		{
			return Cache[17876] ?? DecodeString(17876, 791579, 0);
		}

		public static string CachedString17877()
		{
			return Cache[17877] ?? DecodeString(17877, 791579, 0);
		}

		public static string CachedString17878()
		{
			return Cache[17878] ?? DecodeString(17878, 791579, 0);
		}

		public static string CachedString17879()
		{
			return Cache[17879] ?? DecodeString(17879, 791579, 0);
		}

		public static string CachedString17880()
		{
			return Cache[17880] ?? DecodeString(17880, 791579, 0);
		}

		public static string CachedString17881()
		{
			return Cache[17881] ?? DecodeString(17881, 791579, 0);
		}

		public static string CachedString17882()
		{
			return Cache[17882] ?? DecodeString(17882, 791579, 0);
		}

		public static string CachedString17883()
		{
			return Cache[17883] ?? DecodeString(17883, 791579, 0);
		}

		public static string CachedString17884()
		{
			return Cache[17884] ?? DecodeString(17884, 791579, 0);
		}

		public static string CachedString17885()
		{
			return Cache[17885] ?? DecodeString(17885, 791579, 0);
		}

		public static string CachedString17886()
		{
			return Cache[17886] ?? DecodeString(17886, 791579, 0);
		}

		public static string CachedString17887()
		{
			return Cache[17887] ?? DecodeString(17887, 791579, 0);
		}

		public static string CachedString17900()
		{
			return Cache[17900] ?? DecodeString(17900, 791579, 0);
		}

		public static string CachedString17901()
		{
			return Cache[17901] ?? DecodeString(17901, 791579, 0);
		}

		public static string CachedString17902()
		{
			return Cache[17902] ?? DecodeString(17902, 791579, 0);
		}

		public static string CachedString17903()
		{
			return Cache[17903] ?? DecodeString(17903, 791579, 0);
		}

		public static string CachedString17904()
		{
			return Cache[17904] ?? DecodeString(17904, 791579, 0);
		}

		public static string CachedString17905()
		{
			return Cache[17905] ?? DecodeString(17905, 791579, 0);
		}

		public static string CachedString17906()
		{
			return Cache[17906] ?? DecodeString(17906, 791579, 0);
		}

		public static string CachedString17907()
		{
			return Cache[17907] ?? DecodeString(17907, 791579, 0);
		}

		public static string GetString17936()
		{
			return Cache[17936] ?? DecodeString(17936, 791579, 0);
		}

		public static string GetString17937()
		{
			return Cache[17937] ?? DecodeString(17937, 791579, 0);
		}

		public static string GetString17938()
		{
			return Cache[17938] ?? DecodeString(17938, 791579, 0);
		}

		public static string Text18128()
		{
			return Cache[18128] ?? DecodeString(18128, 791579, 0);
		}

		public static string Text18129()
		{
			return Cache[18129] ?? DecodeString(18129, 791579, 0);
		}

		public static string Text18130()
		{
			return Cache[18130] ?? DecodeString(18130, 791579, 0);
		}

		public static string Text18131()
		{
			return Cache[18131] ?? DecodeString(18131, 791579, 0);
		}

		public static string Text18132()
		{
			return Cache[18132] ?? DecodeString(18132, 791579, 0);
		}

		public static string Text18133()
		{
			return Cache[18133] ?? DecodeString(18133, 791579, 0);
		}

		public static string Text18134()
		{
			return Cache[18134] ?? DecodeString(18134, 791579, 0);
		}

		public static string Text18135()
		{
			return Cache[18135] ?? DecodeString(18135, 791579, 0);
		}

		public static string Text18136()
		{
			return Cache[18136] ?? DecodeString(18136, 791579, 0);
		}

		public static string Text18137()
		{
			return Cache[18137] ?? DecodeString(18137, 791579, 0);
		}

		public static string Text18138()
		{
			return Cache[18138] ?? DecodeString(18138, 791579, 0);
		}

		public static string Text18139()
		{
			return Cache[18139] ?? DecodeString(18139, 791579, 0);
		}

		public static string Text18140()
		{
			return Cache[18140] ?? DecodeString(18140, 791579, 0);
		}

		public static string Text18141()
		{
			return Cache[18141] ?? DecodeString(18141, 791579, 0);
		}

		public static string Text18142()
		{
			return Cache[18142] ?? DecodeString(18142, 791579, 0);
		}

		public static string Text18143()
		{
			return Cache[18143] ?? DecodeString(18143, 791579, 0);
		}

		public static string Text18144()
		{
			return Cache[18144] ?? DecodeString(18144, 791579, 0);
		}

		public static string Text18145()
		{
			return Cache[18145] ?? DecodeString(18145, 791579, 0);
		}

		public static string Text18146()
		{
			return Cache[18146] ?? DecodeString(18146, 791579, 0);
		}

		public static string Text18147()
		{
			return Cache[18147] ?? DecodeString(18147, 791579, 0);
		}

		public static string Text18148()
		{
			return Cache[18148] ?? DecodeString(18148, 791579, 0);
		}

		public static string Text18149()
		{
			return Cache[18149] ?? DecodeString(18149, 791579, 0);
		}

		public static string Text18150()
		{
			return Cache[18150] ?? DecodeString(18150, 791579, 0);
		}

		public static string Text18151()
		{
			return Cache[18151] ?? DecodeString(18151, 791579, 0);
		}

		public static string GetString18222()
		{
			return Cache[18222] ?? DecodeString(18222, 791579, 0);
		}

		public static string GetString18223()
		{
			return Cache[18223] ?? DecodeString(18223, 791579, 0);
		}

		public static string GetString18224()
		{
			return Cache[18224] ?? DecodeString(18224, 791579, 0);
		}

		public static string GetString18225()
		{
			return Cache[18225] ?? DecodeString(18225, 791579, 0);
		}

		public static string GetString18226()
		{
			return Cache[18226] ?? DecodeString(18226, 791579, 0);
		}

		public static string GetString18227()
		{
			return Cache[18227] ?? DecodeString(18227, 791579, 0);
		}

		public static string GetString18228()
		{
			return Cache[18228] ?? DecodeString(18228, 791579, 0);
		}

		public static string GetString18229()
		{
			return Cache[18229] ?? DecodeString(18229, 791579, 0);
		}

		public static string GetString18230()
		{
			return Cache[18230] ?? DecodeString(18230, 791579, 0);
		}

		public static string GetString18231()
		{
			return Cache[18231] ?? DecodeString(18231, 791579, 0);
		}

		public static string GetString18232()
		{
			return Cache[18232] ?? DecodeString(18232, 791579, 0);
		}

		public static string GetString18233()
		{
			return Cache[18233] ?? DecodeString(18233, 791579, 0);
		}

		public static string GetString18234()
		{
			return Cache[18234] ?? DecodeString(18234, 791579, 0);
		}

		public static string GetString18235()
		{
			return Cache[18235] ?? DecodeString(18235, 791579, 0);
		}

		public static string GetString18236()
		{
			return Cache[18236] ?? DecodeString(18236, 791579, 0);
		}

		public static string GetString18237()
		{
			return Cache[18237] ?? DecodeString(18237, 791579, 0);
		}

		public static string GetString18238()
		{
			return Cache[18238] ?? DecodeString(18238, 791579, 0);
		}

		public static string GetString18239()
		{
			return Cache[18239] ?? DecodeString(18239, 791579, 0);
		}

		public static string GetString18240()
		{
			return Cache[18240] ?? DecodeString(18240, 791579, 0);
		}

		public static string GetString18241()
		{
			return Cache[18241] ?? DecodeString(18241, 791579, 0);
		}

		public static string GetString18333()
		{
			return Cache[18333] ?? DecodeString(18333, 791579, 0);
		}

		public static string GetString18334()
		{
			return Cache[18334] ?? DecodeString(18334, 791579, 0);
		}

		public static string GetString18335()
		{
			return Cache[18335] ?? DecodeString(18335, 791579, 0);
		}

		public static string GetString18336()
		{
			return Cache[18336] ?? DecodeString(18336, 791579, 0);
		}

		public static string GetString18337()
		{
			return Cache[18337] ?? DecodeString(18337, 791579, 0);
		}

		public static string GetString18338()
		{
			return Cache[18338] ?? DecodeString(18338, 791579, 0);
		}

		public static string GetString18339()
		{
			return Cache[18339] ?? DecodeString(18339, 791579, 0);
		}

		public static string GetString18340()
		{
			return Cache[18340] ?? DecodeString(18340, 791579, 0);
		}

		public static string Text18575()
		{
			return Cache[18575] ?? DecodeString(18575, 791579, 0);
		}

		public static string Text18576()
		{
			return Cache[18576] ?? DecodeString(18576, 791579, 0);
		}

		public static string Text18577()
		{
			return Cache[18577] ?? DecodeString(18577, 791579, 0);
		}

		public static string Text18578()
		{
			return Cache[18578] ?? DecodeString(18578, 791579, 0);
		}

		public static string Text18579()
		{
			return Cache[18579] ?? DecodeString(18579, 791579, 0);
		}
	}
}
