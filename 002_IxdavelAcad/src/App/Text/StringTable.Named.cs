namespace App.Text
{
	internal partial class StringTable
	{
		public static string Ab()
		{
			return Cache[18580] ?? DecodeString(18580, 791579, 0);
		}

		public static string AcadExceptionTypeName()
		{
			return Cache[18581] ?? DecodeString(18581, 791579, 0);
		}

		public static string ActionButtonStyleKey()
		{
			return Cache[18582] ?? DecodeString(18582, 791579, 0);
		}

		public static string ActualValueJoin()
		{
			return Cache[18583] ?? DecodeString(18583, 791579, 0);
		}

		public static string AddLayerLinesEnd()
		{
			return Cache[18584] ?? DecodeString(18584, 791579, 0);
		}

		public static string AddLayerLinesMiddle()
		{
			return Cache[18585] ?? DecodeString(18585, 791579, 0);
		}

		public static string AddedInstallationKey()
		{
			return Cache[18586] ?? DecodeString(18586, 791579, 0);
		}

		public static string AddedInstallationNote()
		{
			return Cache[18587] ?? DecodeString(18587, 791579, 0);
		}

		public static string AddedVertexLabel()
		{
			return Cache[18588] ?? DecodeString(18588, 791579, 0);
		}

		public static string AdjustableBreaker()
		{
			return Cache[18589] ?? DecodeString(18589, 791579, 0);
		}

		public static string AfterPrepareTag()
		{
			return Cache[18590] ?? DecodeString(18590, 791579, 0);
		}

		public static string AfterSwitchoverText()
		{
			return Cache[18591] ?? DecodeString(18591, 791579, 0);
		}

		public static string AgvLayingReason()
		{
			return Cache[18592] ?? DecodeString(18592, 791579, 0);
		}

		public static string AlignToViewTitle()
		{
			return Cache[18593] ?? DecodeString(18593, 791579, 0);
		}

		public static string AllByLayerText()
		{
			return Cache[18594] ?? DecodeString(18594, 791579, 0);
		}

		public static string AllChecksPassed()
		{
			return Cache[18595] ?? DecodeString(18595, 791579, 0);
		}

		public static string AllCircuitsPrefix()
		{
			return Cache[18596] ?? DecodeString(18596, 791579, 0);
		}

		public static string AllCircuitsSuffix()
		{
			return Cache[18597] ?? DecodeString(18597, 791579, 0);
		}

		public static string AllPassed()
		{
			return Cache[18598] ?? DecodeString(18598, 791579, 0);
		}

		public static string AllPolesName()
		{
			return Cache[18599] ?? DecodeString(18599, 791579, 0);
		}

		public static string AllSectionsMessagePrefix()
		{
			return Cache[18600] ?? DecodeString(18600, 791579, 0);
		}

		public static string AllSectionsMessageSuffix()
		{
			return Cache[18601] ?? DecodeString(18601, 791579, 0);
		}

		public static string AllSectionsTitle()
		{
			return Cache[18602] ?? DecodeString(18602, 791579, 0);
		}

		public static string AllowedAtTripJoin()
		{
			return Cache[18603] ?? DecodeString(18603, 791579, 0);
		}

		public static string AllowedAtTripSuffix()
		{
			return Cache[18604] ?? DecodeString(18604, 791579, 0);
		}

		public static string AllowedTimePrefix()
		{
			return Cache[18605] ?? DecodeString(18605, 791579, 0);
		}

		public static string AllowedTimeSuffix()
		{
			return Cache[18606] ?? DecodeString(18606, 791579, 0);
		}

		public static string AlongLine()
		{
			return Cache[18607] ?? DecodeString(18607, 791579, 0);
		}

		public static string AlreadyCleared()
		{
			return Cache[18608] ?? DecodeString(18608, 791579, 0);
		}

		public static string AlreadyKerbEnd()
		{
			return Cache[18609] ?? DecodeString(18609, 791579, 0);
		}

		public static string AlreadyKerbMessage()
		{
			return Cache[18610] ?? DecodeString(18610, 791579, 0);
		}

		public static string AlreadyKerbStart()
		{
			return Cache[18611] ?? DecodeString(18611, 791579, 0);
		}

		public static string AlreadySet()
		{
			return Cache[18612] ?? DecodeString(18612, 791579, 0);
		}

		public static string AlsoOnPrefix()
		{
			return Cache[18613] ?? DecodeString(18613, 791579, 0);
		}

		public static string AltLabelDxfName()
		{
			return Cache[18614] ?? DecodeString(18614, 791579, 0);
		}

		public static string AlternateCableMark()
		{
			return Cache[18615] ?? DecodeString(18615, 791579, 0);
		}

		public static string AlternateMaterial()
		{
			return Cache[18616] ?? DecodeString(18616, 791579, 0);
		}

		public static string AlwaysApplyKey()
		{
			return Cache[18617] ?? DecodeString(18617, 791579, 0);
		}

		public static string AmpacityDocDefault()
		{
			return Cache[18618] ?? DecodeString(18618, 791579, 0);
		}

		public static string AmpacityFormat()
		{
			return Cache[18619] ?? DecodeString(18619, 791579, 0);
		}

		public static string AmpacityPrefixText()
		{
			return Cache[18620] ?? DecodeString(18620, 791579, 0);
		}

		public static string AmpacityRowLabel()
		{
			return Cache[18621] ?? DecodeString(18621, 791579, 0);
		}

		public static string AmpereUnit()
		{
			return Cache[18622] ?? DecodeString(18622, 791579, 0);
		}

		public static string AmpsFormat()
		{
			return Cache[18623] ?? DecodeString(18623, 791579, 0);
		}

		public static string AnchorColumn1()
		{
			return Cache[18624] ?? DecodeString(18624, 791579, 0);
		}

		public static string AnchorColumn2()
		{
			return Cache[18625] ?? DecodeString(18625, 791579, 0);
		}

		public static string AnchorColumn3()
		{
			return Cache[18626] ?? DecodeString(18626, 791579, 0);
		}

		public static string AnchorNeededPrefix()
		{
			return Cache[18627] ?? DecodeString(18627, 791579, 0);
		}

		public static string AnchorRow1()
		{
			return Cache[18628] ?? DecodeString(18628, 791579, 0);
		}

		public static string AnchorRow2()
		{
			return Cache[18629] ?? DecodeString(18629, 791579, 0);
		}

		public static string AnchorRow3()
		{
			return Cache[18630] ?? DecodeString(18630, 791579, 0);
		}

		public static string AnchorTypeCode()
		{
			return Cache[18631] ?? DecodeString(18631, 791579, 0);
		}

		public static string AngleFieldLabel()
		{
			return Cache[18632] ?? DecodeString(18632, 791579, 0);
		}

		public static string AngleFormat()
		{
			return Cache[18633] ?? DecodeString(18633, 791579, 0);
		}

		public static string AngleKey()
		{
			return Cache[18634] ?? DecodeString(18634, 791579, 0);
		}

		public static string AngleMarkSeparator()
		{
			return Cache[18635] ?? DecodeString(18635, 791579, 0);
		}

		public static string AngleMismatch()
		{
			return Cache[18636] ?? DecodeString(18636, 791579, 0);
		}

		public static string AngleMismatchEnd()
		{
			return Cache[18637] ?? DecodeString(18637, 791579, 0);
		}

		public static string AngleSeparator()
		{
			return Cache[18638] ?? DecodeString(18638, 791579, 0);
		}

		public static string AnyLengthText()
		{
			return Cache[18639] ?? DecodeString(18639, 791579, 0);
		}

		public static string ApartLineMissing()
		{
			return Cache[18640] ?? DecodeString(18640, 791579, 0);
		}

		public static string ApartLinesLead()
		{
			return Cache[18641] ?? DecodeString(18641, 791579, 0);
		}

		public static string ApartRule()
		{
			return Cache[18642] ?? DecodeString(18642, 791579, 0);
		}

		public static string AppVersionPrefix()
		{
			return Cache[18643] ?? DecodeString(18643, 791579, 0);
		}

		public static string ApparatusPropertyPrefix()
		{
			return Cache[18644] ?? DecodeString(18644, 791579, 0);
		}

		public static string ApparatusSymbol1()
		{
			return Cache[18645] ?? DecodeString(18645, 791579, 0);
		}

		public static string ApparatusSymbol2()
		{
			return Cache[18646] ?? DecodeString(18646, 791579, 0);
		}

		public static string ApparatusSymbol3()
		{
			return Cache[18647] ?? DecodeString(18647, 791579, 0);
		}

		public static string ApparatusSymbol4()
		{
			return Cache[18648] ?? DecodeString(18648, 791579, 0);
		}

		public static string ApparatusSymbol5()
		{
			return Cache[18649] ?? DecodeString(18649, 791579, 0);
		}

		public static string ApparatusSymbol6()
		{
			return Cache[18650] ?? DecodeString(18650, 791579, 0);
		}

		public static string ApparatusSymbol7()
		{
			return Cache[18651] ?? DecodeString(18651, 791579, 0);
		}

		public static string ApparatusValue1()
		{
			return Cache[18652] ?? DecodeString(18652, 791579, 0);
		}

		public static string ApparatusValue2()
		{
			return Cache[18653] ?? DecodeString(18653, 791579, 0);
		}

		public static string ApparatusValue3()
		{
			return Cache[18654] ?? DecodeString(18654, 791579, 0);
		}

		public static string ApparatusValue4()
		{
			return Cache[18655] ?? DecodeString(18655, 791579, 0);
		}

		public static string ApparatusValue5()
		{
			return Cache[18656] ?? DecodeString(18656, 791579, 0);
		}

		public static string ApparatusValue6()
		{
			return Cache[18657] ?? DecodeString(18657, 791579, 0);
		}

		public static string ApparatusValue7()
		{
			return Cache[18658] ?? DecodeString(18658, 791579, 0);
		}

		public static string AppendedTrace()
		{
			return Cache[18659] ?? DecodeString(18659, 791579, 0);
		}

		public static string ApplyButton()
		{
			return Cache[18660] ?? DecodeString(18660, 791579, 0);
		}

		public static string ApplyErrorContext()
		{
			return Cache[18661] ?? DecodeString(18661, 791579, 0);
		}

		public static string ApplyErrorTitle()
		{
			return Cache[18662] ?? DecodeString(18662, 791579, 0);
		}

		public static string ApplyQuestion()
		{
			return Cache[18663] ?? DecodeString(18663, 791579, 0);
		}

		public static string ApplySettingsContext()
		{
			return Cache[18664] ?? DecodeString(18664, 791579, 0);
		}

		public static string ApplySettingsErrorPrefix()
		{
			return Cache[18665] ?? DecodeString(18665, 791579, 0);
		}

		public static string ApprovedByKey()
		{
			return Cache[18666] ?? DecodeString(18666, 791579, 0);
		}

		public static string ApproxMark()
		{
			return Cache[18667] ?? DecodeString(18667, 791579, 0);
		}

		public static string ApproxMethod()
		{
			return Cache[18668] ?? DecodeString(18668, 791579, 0);
		}

		public static string ApproxText()
		{
			return Cache[18669] ?? DecodeString(18669, 791579, 0);
		}

		public static string Arrow()
		{
			return Cache[18670] ?? DecodeString(18670, 791579, 0);
		}

		public static string ArrowSeparator()
		{
			return Cache[18671] ?? DecodeString(18671, 791579, 0);
		}

		public static string AssignedText()
		{
			return Cache[18672] ?? DecodeString(18672, 791579, 0);
		}

		public static string AtDistance()
		{
			return Cache[18673] ?? DecodeString(18673, 791579, 0);
		}

		public static string AtLeastPrefix()
		{
			return Cache[18674] ?? DecodeString(18674, 791579, 0);
		}

		public static string AtPole()
		{
			return Cache[18675] ?? DecodeString(18675, 791579, 0);
		}

		public static string AttributeLabel()
		{
			return Cache[18676] ?? DecodeString(18676, 791579, 0);
		}

		public static string AttributePrefix()
		{
			return Cache[18677] ?? DecodeString(18677, 791579, 0);
		}

		public static string AttributeSeparator()
		{
			return Cache[18678] ?? DecodeString(18678, 791579, 0);
		}

		public static string AttributeValueClose()
		{
			return Cache[18679] ?? DecodeString(18679, 791579, 0);
		}

		public static string AttributeValueOpen()
		{
			return Cache[18680] ?? DecodeString(18680, 791579, 0);
		}

		public static string AutoAmpacityGround()
		{
			return Cache[18681] ?? DecodeString(18681, 791579, 0);
		}

		public static string AutoAmpacityNote()
		{
			return Cache[18682] ?? DecodeString(18682, 791579, 0);
		}

		public static string AutoAmpacityPrefix()
		{
			return Cache[18683] ?? DecodeString(18683, 791579, 0);
		}

		public static string AutoAmpacitySuffix()
		{
			return Cache[18684] ?? DecodeString(18684, 791579, 0);
		}

		public static string AutoRulesFile()
		{
			return Cache[18685] ?? DecodeString(18685, 791579, 0);
		}

		public static string AutoSplitHint()
		{
			return Cache[18686] ?? DecodeString(18686, 791579, 0);
		}

		public static string BAC()
		{
			return Cache[18687] ?? DecodeString(18687, 791579, 0);
		}

		public static string BAD()
		{
			return Cache[18688] ?? DecodeString(18688, 791579, 0);
		}

		public static string BAQ()
		{
			return Cache[18689] ?? DecodeString(18689, 791579, 0);
		}

		public static string BAR()
		{
			return Cache[18690] ?? DecodeString(18690, 791579, 0);
		}

		public static string BAc()
		{
			return Cache[18691] ?? DecodeString(18691, 791579, 0);
		}

		public static string BAd()
		{
			return Cache[18692] ?? DecodeString(18692, 791579, 0);
		}

		public static string BAk()
		{
			return Cache[18693] ?? DecodeString(18693, 791579, 0);
		}

		public static string BAq()
		{
			return Cache[18694] ?? DecodeString(18694, 791579, 0);
		}

		public static string BBa()
		{
			return Cache[18695] ?? DecodeString(18695, 791579, 0);
		}

		public static string BCQ()
		{
			return Cache[18696] ?? DecodeString(18696, 791579, 0);
		}

		public static string BCR()
		{
			return Cache[18697] ?? DecodeString(18697, 791579, 0);
		}

		public static string BCS()
		{
			return Cache[18698] ?? DecodeString(18698, 791579, 0);
		}

		public static string BCT()
		{
			return Cache[18699] ?? DecodeString(18699, 791579, 0);
		}

		public static string BCU()
		{
			return Cache[18700] ?? DecodeString(18700, 791579, 0);
		}

		public static string BCk()
		{
			return Cache[18701] ?? DecodeString(18701, 791579, 0);
		}

		public static string BCl()
		{
			return Cache[18702] ?? DecodeString(18702, 791579, 0);
		}

		public static string BCq()
		{
			return Cache[18703] ?? DecodeString(18703, 791579, 0);
		}

		public static string BCr()
		{
			return Cache[18704] ?? DecodeString(18704, 791579, 0);
		}

		public static string BCs()
		{
			return Cache[18705] ?? DecodeString(18705, 791579, 0);
		}

		public static string BCx()
		{
			return Cache[18706] ?? DecodeString(18706, 791579, 0);
		}

		public static string BDE()
		{
			return Cache[18707] ?? DecodeString(18707, 791579, 0);
		}

		public static string BDY()
		{
			return Cache[18708] ?? DecodeString(18708, 791579, 0);
		}

		public static string BDZ()
		{
			return Cache[18709] ?? DecodeString(18709, 791579, 0);
		}

		public static string BDd()
		{
			return Cache[18710] ?? DecodeString(18710, 791579, 0);
		}

		public static string BDw()
		{
			return Cache[18711] ?? DecodeString(18711, 791579, 0);
		}

		public static string BDy()
		{
			return Cache[18712] ?? DecodeString(18712, 791579, 0);
		}

		public static string BEA()
		{
			return Cache[18713] ?? DecodeString(18713, 791579, 0);
		}

		public static string BEB()
		{
			return Cache[18714] ?? DecodeString(18714, 791579, 0);
		}

		public static string BEC()
		{
			return Cache[18715] ?? DecodeString(18715, 791579, 0);
		}

		public static string BED()
		{
			return Cache[18716] ?? DecodeString(18716, 791579, 0);
		}

		public static string BEE()
		{
			return Cache[18717] ?? DecodeString(18717, 791579, 0);
		}

		public static string BEF()
		{
			return Cache[18718] ?? DecodeString(18718, 791579, 0);
		}

		public static string BEG()
		{
			return Cache[18719] ?? DecodeString(18719, 791579, 0);
		}

		public static string BEH()
		{
			return Cache[18720] ?? DecodeString(18720, 791579, 0);
		}

		public static string BEI()
		{
			return Cache[18721] ?? DecodeString(18721, 791579, 0);
		}

		public static string BEJ()
		{
			return Cache[18722] ?? DecodeString(18722, 791579, 0);
		}

		public static string BEK()
		{
			return Cache[18723] ?? DecodeString(18723, 791579, 0);
		}

		public static string BEL()
		{
			return Cache[18724] ?? DecodeString(18724, 791579, 0);
		}

		public static string BEM()
		{
			return Cache[18725] ?? DecodeString(18725, 791579, 0);
		}

		public static string BEN()
		{
			return Cache[18726] ?? DecodeString(18726, 791579, 0);
		}

		public static string BEO()
		{
			return Cache[18727] ?? DecodeString(18727, 791579, 0);
		}

		public static string BEP()
		{
			return Cache[18728] ?? DecodeString(18728, 791579, 0);
		}

		public static string BEQ()
		{
			return Cache[18729] ?? DecodeString(18729, 791579, 0);
		}

		public static string BER()
		{
			return Cache[18730] ?? DecodeString(18730, 791579, 0);
		}

		public static string BES()
		{
			return Cache[18731] ?? DecodeString(18731, 791579, 0);
		}

		public static string BET()
		{
			return Cache[18732] ?? DecodeString(18732, 791579, 0);
		}

		public static string BEU()
		{
			return Cache[18733] ?? DecodeString(18733, 791579, 0);
		}

		public static string BEV()
		{
			return Cache[18734] ?? DecodeString(18734, 791579, 0);
		}

		public static string BEW()
		{
			return Cache[18735] ?? DecodeString(18735, 791579, 0);
		}

		public static string BEX()
		{
			return Cache[18736] ?? DecodeString(18736, 791579, 0);
		}

		public static string BEY()
		{
			return Cache[18737] ?? DecodeString(18737, 791579, 0);
		}

		public static string BEZ()
		{
			return Cache[18738] ?? DecodeString(18738, 791579, 0);
		}

		public static string BEa()
		{
			return Cache[18739] ?? DecodeString(18739, 791579, 0);
		}

		public static string BEb()
		{
			return Cache[18740] ?? DecodeString(18740, 791579, 0);
		}

		public static string BEc()
		{
			return Cache[18741] ?? DecodeString(18741, 791579, 0);
		}

		public static string BEd()
		{
			return Cache[18742] ?? DecodeString(18742, 791579, 0);
		}

		public static string BEe()
		{
			return Cache[18743] ?? DecodeString(18743, 791579, 0);
		}

		public static string BEf()
		{
			return Cache[18744] ?? DecodeString(18744, 791579, 0);
		}

		public static string BEg()
		{
			return Cache[18745] ?? DecodeString(18745, 791579, 0);
		}

		public static string BEh()
		{
			return Cache[18746] ?? DecodeString(18746, 791579, 0);
		}

		public static string BEi()
		{
			return Cache[18747] ?? DecodeString(18747, 791579, 0);
		}

		public static string BEj()
		{
			return Cache[18748] ?? DecodeString(18748, 791579, 0);
		}

		public static string BEk()
		{
			return Cache[18749] ?? DecodeString(18749, 791579, 0);
		}

		public static string BEl()
		{
			return Cache[18750] ?? DecodeString(18750, 791579, 0);
		}

		public static string BEm()
		{
			return Cache[18751] ?? DecodeString(18751, 791579, 0);
		}

		public static string BEn()
		{
			return Cache[18752] ?? DecodeString(18752, 791579, 0);
		}

		public static string BEo()
		{
			return Cache[18753] ?? DecodeString(18753, 791579, 0);
		}

		public static string BEp()
		{
			return Cache[18754] ?? DecodeString(18754, 791579, 0);
		}

		public static string BEq()
		{
			return Cache[18755] ?? DecodeString(18755, 791579, 0);
		}

		public static string BEr()
		{
			return Cache[18756] ?? DecodeString(18756, 791579, 0);
		}

		public static string BEs()
		{
			return Cache[18757] ?? DecodeString(18757, 791579, 0);
		}

		public static string BEt()
		{
			return Cache[18758] ?? DecodeString(18758, 791579, 0);
		}

		public static string BEu()
		{
			return Cache[18759] ?? DecodeString(18759, 791579, 0);
		}

		public static string BEv()
		{
			return Cache[18760] ?? DecodeString(18760, 791579, 0);
		}

		public static string BEw()
		{
			return Cache[18761] ?? DecodeString(18761, 791579, 0);
		}

		public static string BEx()
		{
			return Cache[18762] ?? DecodeString(18762, 791579, 0);
		}

		public static string BEy()
		{
			return Cache[18763] ?? DecodeString(18763, 791579, 0);
		}

		public static string BEz()
		{
			return Cache[18764] ?? DecodeString(18764, 791579, 0);
		}

		public static string BFR()
		{
			return Cache[18765] ?? DecodeString(18765, 791579, 0);
		}

		public static string BFf()
		{
			return Cache[18766] ?? DecodeString(18766, 791579, 0);
		}

		public static string BFh()
		{
			return Cache[18767] ?? DecodeString(18767, 791579, 0);
		}

		public static string BFp()
		{
			return Cache[18768] ?? DecodeString(18768, 791579, 0);
		}

		public static string BGQ()
		{
			return Cache[18769] ?? DecodeString(18769, 791579, 0);
		}

		public static string BGT()
		{
			return Cache[18770] ?? DecodeString(18770, 791579, 0);
		}

		public static string BGj()
		{
			return Cache[18771] ?? DecodeString(18771, 791579, 0);
		}

		public static string BHE()
		{
			return Cache[18772] ?? DecodeString(18772, 791579, 0);
		}

		public static string BHR()
		{
			return Cache[18773] ?? DecodeString(18773, 791579, 0);
		}

		public static string BHU()
		{
			return Cache[18774] ?? DecodeString(18774, 791579, 0);
		}

		public static string BHv()
		{
			return Cache[18775] ?? DecodeString(18775, 791579, 0);
		}

		public static string BIE()
		{
			return Cache[18776] ?? DecodeString(18776, 791579, 0);
		}

		public static string BIW()
		{
			return Cache[18777] ?? DecodeString(18777, 791579, 0);
		}

		public static string BIg()
		{
			return Cache[18778] ?? DecodeString(18778, 791579, 0);
		}

		public static string BIo()
		{
			return Cache[18779] ?? DecodeString(18779, 791579, 0);
		}

		public static string BJM()
		{
			return Cache[18780] ?? DecodeString(18780, 791579, 0);
		}

		public static string BJf()
		{
			return Cache[18781] ?? DecodeString(18781, 791579, 0);
		}

		public static string BJy()
		{
			return Cache[18782] ?? DecodeString(18782, 791579, 0);
		}

		public static string BKD()
		{
			return Cache[18783] ?? DecodeString(18783, 791579, 0);
		}

		public static string BKG()
		{
			return Cache[18784] ?? DecodeString(18784, 791579, 0);
		}

		public static string BKL()
		{
			return Cache[18785] ?? DecodeString(18785, 791579, 0);
		}

		public static string BKM()
		{
			return Cache[18786] ?? DecodeString(18786, 791579, 0);
		}

		public static string BKS()
		{
			return Cache[18787] ?? DecodeString(18787, 791579, 0);
		}

		public static string BKc()
		{
			return Cache[18788] ?? DecodeString(18788, 791579, 0);
		}

		public static string BKe()
		{
			return Cache[18789] ?? DecodeString(18789, 791579, 0);
		}

		public static string BKm()
		{
			return Cache[18790] ?? DecodeString(18790, 791579, 0);
		}

		public static string BKs()
		{
			return Cache[18791] ?? DecodeString(18791, 791579, 0);
		}

		public static string BLB()
		{
			return Cache[18792] ?? DecodeString(18792, 791579, 0);
		}

		public static string BLC()
		{
			return Cache[18793] ?? DecodeString(18793, 791579, 0);
		}

		public static string BLb()
		{
			return Cache[18794] ?? DecodeString(18794, 791579, 0);
		}

		public static string BMA()
		{
			return Cache[18795] ?? DecodeString(18795, 791579, 0);
		}

		public static string BMB()
		{
			return Cache[18796] ?? DecodeString(18796, 791579, 0);
		}

		public static string BMC()
		{
			return Cache[18797] ?? DecodeString(18797, 791579, 0);
		}

		public static string BMD()
		{
			return Cache[18798] ?? DecodeString(18798, 791579, 0);
		}

		public static string BME()
		{
			return Cache[18799] ?? DecodeString(18799, 791579, 0);
		}

		public static string BMF()
		{
			return Cache[18800] ?? DecodeString(18800, 791579, 0);
		}

		public static string BMG()
		{
			return Cache[18801] ?? DecodeString(18801, 791579, 0);
		}

		public static string BMH()
		{
			return Cache[18802] ?? DecodeString(18802, 791579, 0);
		}

		public static string BMI()
		{
			return Cache[18803] ?? DecodeString(18803, 791579, 0);
		}

		public static string BMJ()
		{
			return Cache[18804] ?? DecodeString(18804, 791579, 0);
		}

		public static string BMK()
		{
			return Cache[18805] ?? DecodeString(18805, 791579, 0);
		}

		public static string BML()
		{
			return Cache[18806] ?? DecodeString(18806, 791579, 0);
		}

		public static string BMM()
		{
			return Cache[18807] ?? DecodeString(18807, 791579, 0);
		}

		public static string BMN()
		{
			return Cache[18808] ?? DecodeString(18808, 791579, 0);
		}

		public static string BMO()
		{
			return Cache[18809] ?? DecodeString(18809, 791579, 0);
		}

		public static string BMP()
		{
			return Cache[18810] ?? DecodeString(18810, 791579, 0);
		}

		public static string BMQ()
		{
			return Cache[18811] ?? DecodeString(18811, 791579, 0);
		}

		public static string BMR()
		{
			return Cache[18812] ?? DecodeString(18812, 791579, 0);
		}

		public static string BMS()
		{
			return Cache[18813] ?? DecodeString(18813, 791579, 0);
		}

		public static string BMT()
		{
			return Cache[18814] ?? DecodeString(18814, 791579, 0);
		}

		public static string BMU()
		{
			return Cache[18815] ?? DecodeString(18815, 791579, 0);
		}

		public static string BMV()
		{
			return Cache[18816] ?? DecodeString(18816, 791579, 0);
		}

		public static string BMW()
		{
			return Cache[18817] ?? DecodeString(18817, 791579, 0);
		}

		public static string BMX()
		{
			return Cache[18818] ?? DecodeString(18818, 791579, 0);
		}

		public static string BMY()
		{
			return Cache[18819] ?? DecodeString(18819, 791579, 0);
		}

		public static string BMZ()
		{
			return Cache[18820] ?? DecodeString(18820, 791579, 0);
		}

		public static string BMa()
		{
			return Cache[18821] ?? DecodeString(18821, 791579, 0);
		}

		public static string BMb()
		{
			return Cache[18822] ?? DecodeString(18822, 791579, 0);
		}

		public static string BMc()
		{
			return Cache[18823] ?? DecodeString(18823, 791579, 0);
		}

		public static string BMd()
		{
			return Cache[18824] ?? DecodeString(18824, 791579, 0);
		}

		public static string BMe()
		{
			return Cache[18825] ?? DecodeString(18825, 791579, 0);
		}

		public static string BMf()
		{
			return Cache[18826] ?? DecodeString(18826, 791579, 0);
		}

		public static string BMg()
		{
			return Cache[18827] ?? DecodeString(18827, 791579, 0);
		}

		public static string BMh()
		{
			return Cache[18828] ?? DecodeString(18828, 791579, 0);
		}

		public static string BMi()
		{
			return Cache[18829] ?? DecodeString(18829, 791579, 0);
		}

		public static string BMj()
		{
			return Cache[18830] ?? DecodeString(18830, 791579, 0);
		}

		public static string BMk()
		{
			return Cache[18831] ?? DecodeString(18831, 791579, 0);
		}

		public static string BMl()
		{
			return Cache[18832] ?? DecodeString(18832, 791579, 0);
		}

		public static string BMm()
		{
			return Cache[18833] ?? DecodeString(18833, 791579, 0);
		}

		public static string BMn()
		{
			return Cache[18834] ?? DecodeString(18834, 791579, 0);
		}

		public static string BMo()
		{
			return Cache[18835] ?? DecodeString(18835, 791579, 0);
		}

		public static string BMp()
		{
			return Cache[18836] ?? DecodeString(18836, 791579, 0);
		}

		public static string BMq()
		{
			return Cache[18837] ?? DecodeString(18837, 791579, 0);
		}

		public static string BMr()
		{
			return Cache[18838] ?? DecodeString(18838, 791579, 0);
		}

		public static string BMs()
		{
			return Cache[18839] ?? DecodeString(18839, 791579, 0);
		}

		public static string BMt()
		{
			return Cache[18840] ?? DecodeString(18840, 791579, 0);
		}

		public static string BMu()
		{
			return Cache[18841] ?? DecodeString(18841, 791579, 0);
		}

		public static string BMv()
		{
			return Cache[18842] ?? DecodeString(18842, 791579, 0);
		}

		public static string BMw()
		{
			return Cache[18843] ?? DecodeString(18843, 791579, 0);
		}

		public static string BMx()
		{
			return Cache[18844] ?? DecodeString(18844, 791579, 0);
		}

		public static string BMy()
		{
			return Cache[18845] ?? DecodeString(18845, 791579, 0);
		}

		public static string BMz()
		{
			return Cache[18846] ?? DecodeString(18846, 791579, 0);
		}

		public static string BNA()
		{
			return Cache[18847] ?? DecodeString(18847, 791579, 0);
		}

		public static string BNB()
		{
			return Cache[18848] ?? DecodeString(18848, 791579, 0);
		}

		public static string BNC()
		{
			return Cache[18849] ?? DecodeString(18849, 791579, 0);
		}

		public static string BND()
		{
			return Cache[18850] ?? DecodeString(18850, 791579, 0);
		}

		public static string BNE()
		{
			return Cache[18851] ?? DecodeString(18851, 791579, 0);
		}

		public static string BNF()
		{
			return Cache[18852] ?? DecodeString(18852, 791579, 0);
		}

		public static string BNG()
		{
			return Cache[18853] ?? DecodeString(18853, 791579, 0);
		}

		public static string BNH()
		{
			return Cache[18854] ?? DecodeString(18854, 791579, 0);
		}

		public static string BNI()
		{
			return Cache[18855] ?? DecodeString(18855, 791579, 0);
		}

		public static string BNJ()
		{
			return Cache[18856] ?? DecodeString(18856, 791579, 0);
		}

		public static string BNK()
		{
			return Cache[18857] ?? DecodeString(18857, 791579, 0);
		}

		public static string BNL()
		{
			return Cache[18858] ?? DecodeString(18858, 791579, 0);
		}

		public static string BNM()
		{
			return Cache[18859] ?? DecodeString(18859, 791579, 0);
		}

		public static string BNN()
		{
			return Cache[18860] ?? DecodeString(18860, 791579, 0);
		}

		public static string BNO()
		{
			return Cache[18861] ?? DecodeString(18861, 791579, 0);
		}

		public static string BNP()
		{
			return Cache[18862] ?? DecodeString(18862, 791579, 0);
		}

		public static string BNQ()
		{
			return Cache[18863] ?? DecodeString(18863, 791579, 0);
		}

		public static string BNa()
		{
			return Cache[18864] ?? DecodeString(18864, 791579, 0);
		}

		public static string BNb()
		{
			return Cache[18865] ?? DecodeString(18865, 791579, 0);
		}

		public static string BNc()
		{
			return Cache[18866] ?? DecodeString(18866, 791579, 0);
		}

		public static string BNd()
		{
			return Cache[18867] ?? DecodeString(18867, 791579, 0);
		}

		public static string BNe()
		{
			return Cache[18868] ?? DecodeString(18868, 791579, 0);
		}

		public static string BNf()
		{
			return Cache[18869] ?? DecodeString(18869, 791579, 0);
		}

		public static string BNg()
		{
			return Cache[18870] ?? DecodeString(18870, 791579, 0);
		}

		public static string BNh()
		{
			return Cache[18871] ?? DecodeString(18871, 791579, 0);
		}

		public static string BNi()
		{
			return Cache[18872] ?? DecodeString(18872, 791579, 0);
		}

		public static string BNj()
		{
			return Cache[18873] ?? DecodeString(18873, 791579, 0);
		}

		public static string BNk()
		{
			return Cache[18874] ?? DecodeString(18874, 791579, 0);
		}

		public static string BNl()
		{
			return Cache[18875] ?? DecodeString(18875, 791579, 0);
		}

		public static string BNm()
		{
			return Cache[18876] ?? DecodeString(18876, 791579, 0);
		}

		public static string BNn()
		{
			return Cache[18877] ?? DecodeString(18877, 791579, 0);
		}

		public static string BNo()
		{
			return Cache[18878] ?? DecodeString(18878, 791579, 0);
		}

		public static string BNp()
		{
			return Cache[18879] ?? DecodeString(18879, 791579, 0);
		}

		public static string BNs()
		{
			return Cache[18880] ?? DecodeString(18880, 791579, 0);
		}

		public static string BNw()
		{
			return Cache[18881] ?? DecodeString(18881, 791579, 0);
		}

		public static string BOE()
		{
			return Cache[18882] ?? DecodeString(18882, 791579, 0);
		}

		public static string BOZ()
		{
			return Cache[18883] ?? DecodeString(18883, 791579, 0);
		}

		public static string BOw()
		{
			return Cache[18884] ?? DecodeString(18884, 791579, 0);
		}

		public static string BPz()
		{
			return Cache[18885] ?? DecodeString(18885, 791579, 0);
		}

		public static string BQb()
		{
			return Cache[18886] ?? DecodeString(18886, 791579, 0);
		}

		public static string BQr()
		{
			return Cache[18887] ?? DecodeString(18887, 791579, 0);
		}

		public static string BQu()
		{
			return Cache[18888] ?? DecodeString(18888, 791579, 0);
		}

		public static string BRN()
		{
			return Cache[18889] ?? DecodeString(18889, 791579, 0);
		}

		public static string BRS()
		{
			return Cache[18890] ?? DecodeString(18890, 791579, 0);
		}

		public static string BRU()
		{
			return Cache[18891] ?? DecodeString(18891, 791579, 0);
		}

		public static string BRV()
		{
			return Cache[18892] ?? DecodeString(18892, 791579, 0);
		}

		public static string BRn()
		{
			return Cache[18893] ?? DecodeString(18893, 791579, 0);
		}

		public static string BRo()
		{
			return Cache[18894] ?? DecodeString(18894, 791579, 0);
		}

		public static string BRr()
		{
			return Cache[18895] ?? DecodeString(18895, 791579, 0);
		}

		public static string BRu()
		{
			return Cache[18896] ?? DecodeString(18896, 791579, 0);
		}

		public static string BRw()
		{
			return Cache[18897] ?? DecodeString(18897, 791579, 0);
		}

		public static string BSA()
		{
			return Cache[18898] ?? DecodeString(18898, 791579, 0);
		}

		public static string BSQ()
		{
			return Cache[18899] ?? DecodeString(18899, 791579, 0);
		}

		public static string BSR()
		{
			return Cache[18900] ?? DecodeString(18900, 791579, 0);
		}

		public static string BSS()
		{
			return Cache[18901] ?? DecodeString(18901, 791579, 0);
		}

		public static string BSY()
		{
			return Cache[18902] ?? DecodeString(18902, 791579, 0);
		}

		public static string BSZ()
		{
			return Cache[18903] ?? DecodeString(18903, 791579, 0);
		}

		public static string BSp()
		{
			return Cache[18904] ?? DecodeString(18904, 791579, 0);
		}

		public static string BSq()
		{
			return Cache[18905] ?? DecodeString(18905, 791579, 0);
		}

		public static string BSy()
		{
			return Cache[18906] ?? DecodeString(18906, 791579, 0);
		}

		public static string BSz()
		{
			return Cache[18907] ?? DecodeString(18907, 791579, 0);
		}

		public static string BTN()
		{
			return Cache[18908] ?? DecodeString(18908, 791579, 0);
		}

		public static string BTO()
		{
			return Cache[18909] ?? DecodeString(18909, 791579, 0);
		}

		public static string BTX()
		{
			return Cache[18910] ?? DecodeString(18910, 791579, 0);
		}

		public static string BTZ()
		{
			return Cache[18911] ?? DecodeString(18911, 791579, 0);
		}

		public static string BTe()
		{
			return Cache[18912] ?? DecodeString(18912, 791579, 0);
		}

		public static string BTm()
		{
			return Cache[18913] ?? DecodeString(18913, 791579, 0);
		}

		public static string BTn()
		{
			return Cache[18914] ?? DecodeString(18914, 791579, 0);
		}

		public static string BTo()
		{
			return Cache[18915] ?? DecodeString(18915, 791579, 0);
		}

		public static string BTv()
		{
			return Cache[18916] ?? DecodeString(18916, 791579, 0);
		}

		public static string BTw()
		{
			return Cache[18917] ?? DecodeString(18917, 791579, 0);
		}

		public static string BUX()
		{
			return Cache[18918] ?? DecodeString(18918, 791579, 0);
		}

		public static string BVO()
		{
			return Cache[18919] ?? DecodeString(18919, 791579, 0);
		}

		public static string BVq()
		{
			return Cache[18920] ?? DecodeString(18920, 791579, 0);
		}

		public static string BWH()
		{
			return Cache[18921] ?? DecodeString(18921, 791579, 0);
		}

		public static string BWL()
		{
			return Cache[18922] ?? DecodeString(18922, 791579, 0);
		}

		public static string BXf()
		{
			return Cache[18923] ?? DecodeString(18923, 791579, 0);
		}

		public static string BXh()
		{
			return Cache[18924] ?? DecodeString(18924, 791579, 0);
		}

		public static string BYA()
		{
			return Cache[18925] ?? DecodeString(18925, 791579, 0);
		}

		public static string BYB()
		{
			return Cache[18926] ?? DecodeString(18926, 791579, 0);
		}

		public static string BYC()
		{
			return Cache[18927] ?? DecodeString(18927, 791579, 0);
		}

		public static string BYD()
		{
			return Cache[18928] ?? DecodeString(18928, 791579, 0);
		}

		public static string BYE()
		{
			return Cache[18929] ?? DecodeString(18929, 791579, 0);
		}

		public static string BYF()
		{
			return Cache[18930] ?? DecodeString(18930, 791579, 0);
		}

		public static string BYG()
		{
			return Cache[18931] ?? DecodeString(18931, 791579, 0);
		}

		public static string BYH()
		{
			return Cache[18932] ?? DecodeString(18932, 791579, 0);
		}

		public static string BYI()
		{
			return Cache[18933] ?? DecodeString(18933, 791579, 0);
		}

		public static string BYJ()
		{
			return Cache[18934] ?? DecodeString(18934, 791579, 0);
		}

		public static string BYK()
		{
			return Cache[18935] ?? DecodeString(18935, 791579, 0);
		}

		public static string BYL()
		{
			return Cache[18936] ?? DecodeString(18936, 791579, 0);
		}

		public static string BYM()
		{
			return Cache[18937] ?? DecodeString(18937, 791579, 0);
		}

		public static string BYN()
		{
			return Cache[18938] ?? DecodeString(18938, 791579, 0);
		}

		public static string BYa()
		{
			return Cache[18939] ?? DecodeString(18939, 791579, 0);
		}

		public static string BYb()
		{
			return Cache[18940] ?? DecodeString(18940, 791579, 0);
		}

		public static string BYc()
		{
			return Cache[18941] ?? DecodeString(18941, 791579, 0);
		}

		public static string BYd()
		{
			return Cache[18942] ?? DecodeString(18942, 791579, 0);
		}

		public static string BYe()
		{
			return Cache[18943] ?? DecodeString(18943, 791579, 0);
		}

		public static string BYf()
		{
			return Cache[18944] ?? DecodeString(18944, 791579, 0);
		}

		public static string BYg()
		{
			return Cache[18945] ?? DecodeString(18945, 791579, 0);
		}

		public static string BYh()
		{
			return Cache[18946] ?? DecodeString(18946, 791579, 0);
		}

		public static string BYi()
		{
			return Cache[18947] ?? DecodeString(18947, 791579, 0);
		}

		public static string BYj()
		{
			return Cache[18948] ?? DecodeString(18948, 791579, 0);
		}

		public static string BYk()
		{
			return Cache[18949] ?? DecodeString(18949, 791579, 0);
		}

		public static string BYl()
		{
			return Cache[18950] ?? DecodeString(18950, 791579, 0);
		}

		public static string BYm()
		{
			return Cache[18951] ?? DecodeString(18951, 791579, 0);
		}

		public static string BYs()
		{
			return Cache[18952] ?? DecodeString(18952, 791579, 0);
		}

		public static string BZA()
		{
			return Cache[18953] ?? DecodeString(18953, 791579, 0);
		}

		public static string BZB()
		{
			return Cache[18954] ?? DecodeString(18954, 791579, 0);
		}

		public static string BZC()
		{
			return Cache[18955] ?? DecodeString(18955, 791579, 0);
		}

		public static string BZD()
		{
			return Cache[18956] ?? DecodeString(18956, 791579, 0);
		}

		public static string BZF()
		{
			return Cache[18957] ?? DecodeString(18957, 791579, 0);
		}

		public static string BZG()
		{
			return Cache[18958] ?? DecodeString(18958, 791579, 0);
		}

		public static string BZH()
		{
			return Cache[18959] ?? DecodeString(18959, 791579, 0);
		}

		public static string BZI()
		{
			return Cache[18960] ?? DecodeString(18960, 791579, 0);
		}

		public static string BZR()
		{
			return Cache[18961] ?? DecodeString(18961, 791579, 0);
		}

		public static string BZf()
		{
			return Cache[18962] ?? DecodeString(18962, 791579, 0);
		}

		public static string BZg()
		{
			return Cache[18963] ?? DecodeString(18963, 791579, 0);
		}

		public static string BZh()
		{
			return Cache[18964] ?? DecodeString(18964, 791579, 0);
		}

		public static string BZl()
		{
			return Cache[18965] ?? DecodeString(18965, 791579, 0);
		}

		public static string Ba()
		{
			return Cache[18966] ?? DecodeString(18966, 791579, 0);
		}

		public static string BaD()
		{
			return Cache[18967] ?? DecodeString(18967, 791579, 0);
		}

		public static string BaF()
		{
			return Cache[18968] ?? DecodeString(18968, 791579, 0);
		}

		public static string BaI()
		{
			return Cache[18969] ?? DecodeString(18969, 791579, 0);
		}

		public static string BaJ()
		{
			return Cache[18970] ?? DecodeString(18970, 791579, 0);
		}

		public static string BaL()
		{
			return Cache[18971] ?? DecodeString(18971, 791579, 0);
		}

		public static string BaM()
		{
			return Cache[18972] ?? DecodeString(18972, 791579, 0);
		}

		public static string BaN()
		{
			return Cache[18973] ?? DecodeString(18973, 791579, 0);
		}

		public static string BaO()
		{
			return Cache[18974] ?? DecodeString(18974, 791579, 0);
		}

		public static string BaQ()
		{
			return Cache[18975] ?? DecodeString(18975, 791579, 0);
		}

		public static string BaR()
		{
			return Cache[18976] ?? DecodeString(18976, 791579, 0);
		}

		public static string BaX()
		{
			return Cache[18977] ?? DecodeString(18977, 791579, 0);
		}

		public static string BaY()
		{
			return Cache[18978] ?? DecodeString(18978, 791579, 0);
		}

		public static string BalancerError()
		{
			return Cache[18979] ?? DecodeString(18979, 791579, 0);
		}

		public static string BalancerHint()
		{
			return Cache[18980] ?? DecodeString(18980, 791579, 0);
		}

		public static string Ban()
		{
			return Cache[18981] ?? DecodeString(18981, 791579, 0);
		}

		public static string BandMode()
		{
			return Cache[18982] ?? DecodeString(18982, 791579, 0);
		}

		public static string Bao()
		{
			return Cache[18983] ?? DecodeString(18983, 791579, 0);
		}

		public static string Bap()
		{
			return Cache[18984] ?? DecodeString(18984, 791579, 0);
		}

		public static string Baq()
		{
			return Cache[18985] ?? DecodeString(18985, 791579, 0);
		}

		public static string BarText()
		{
			return Cache[18986] ?? DecodeString(18986, 791579, 0);
		}

		public static string BaseLinkKey()
		{
			return Cache[18987] ?? DecodeString(18987, 791579, 0);
		}

		public static string Bax()
		{
			return Cache[18988] ?? DecodeString(18988, 791579, 0);
		}

		public static string BbD()
		{
			return Cache[18989] ?? DecodeString(18989, 791579, 0);
		}

		public static string BbI()
		{
			return Cache[18990] ?? DecodeString(18990, 791579, 0);
		}

		public static string BbO()
		{
			return Cache[18991] ?? DecodeString(18991, 791579, 0);
		}

		public static string Bbb()
		{
			return Cache[18992] ?? DecodeString(18992, 791579, 0);
		}

		public static string Bbo()
		{
			return Cache[18993] ?? DecodeString(18993, 791579, 0);
		}

		public static string Bbs()
		{
			return Cache[18994] ?? DecodeString(18994, 791579, 0);
		}

		public static string Bcg()
		{
			return Cache[18995] ?? DecodeString(18995, 791579, 0);
		}

		public static string BdX()
		{
			return Cache[18996] ?? DecodeString(18996, 791579, 0);
		}

		public static string BdY()
		{
			return Cache[18997] ?? DecodeString(18997, 791579, 0);
		}

		public static string BdZ()
		{
			return Cache[18998] ?? DecodeString(18998, 791579, 0);
		}

		public static string Bdy()
		{
			return Cache[18999] ?? DecodeString(18999, 791579, 0);
		}

		public static string Bdz()
		{
			return Cache[19000] ?? DecodeString(19000, 791579, 0);
		}

		public static string BeA()
		{
			return Cache[19001] ?? DecodeString(19001, 791579, 0);
		}

		public static string BeB()
		{
			return Cache[19002] ?? DecodeString(19002, 791579, 0);
		}

		public static string BeP()
		{
			return Cache[19003] ?? DecodeString(19003, 791579, 0);
		}

		public static string BeY()
		{
			return Cache[19004] ?? DecodeString(19004, 791579, 0);
		}

		public static string BeZ()
		{
			return Cache[19005] ?? DecodeString(19005, 791579, 0);
		}

		public static string Bea()
		{
			return Cache[19006] ?? DecodeString(19006, 791579, 0);
		}

		public static string BedType()
		{
			return Cache[19007] ?? DecodeString(19007, 791579, 0);
		}

		public static string BeforeInfix()
		{
			return Cache[19008] ?? DecodeString(19008, 791579, 0);
		}

		public static string BeforePrepareTag()
		{
			return Cache[19009] ?? DecodeString(19009, 791579, 0);
		}

		public static string Ben()
		{
			return Cache[19010] ?? DecodeString(19010, 791579, 0);
		}

		public static string BfE()
		{
			return Cache[19011] ?? DecodeString(19011, 791579, 0);
		}

		public static string BfQ()
		{
			return Cache[19012] ?? DecodeString(19012, 791579, 0);
		}

		public static string BfR()
		{
			return Cache[19013] ?? DecodeString(19013, 791579, 0);
		}

		public static string BfS()
		{
			return Cache[19014] ?? DecodeString(19014, 791579, 0);
		}

		public static string BfY()
		{
			return Cache[19015] ?? DecodeString(19015, 791579, 0);
		}

		public static string Bfq()
		{
			return Cache[19016] ?? DecodeString(19016, 791579, 0);
		}

		public static string BgA()
		{
			return Cache[19017] ?? DecodeString(19017, 791579, 0);
		}

		public static string BgC()
		{
			return Cache[19018] ?? DecodeString(19018, 791579, 0);
		}

		public static string BgJ()
		{
			return Cache[19019] ?? DecodeString(19019, 791579, 0);
		}

		public static string BgM()
		{
			return Cache[19020] ?? DecodeString(19020, 791579, 0);
		}

		public static string BgN()
		{
			return Cache[19021] ?? DecodeString(19021, 791579, 0);
		}

		public static string BgY()
		{
			return Cache[19022] ?? DecodeString(19022, 791579, 0);
		}

		public static string BgZ()
		{
			return Cache[19023] ?? DecodeString(19023, 791579, 0);
		}

		public static string Bgo()
		{
			return Cache[19024] ?? DecodeString(19024, 791579, 0);
		}

		public static string Bgt()
		{
			return Cache[19025] ?? DecodeString(19025, 791579, 0);
		}

		public static string Bgz()
		{
			return Cache[19026] ?? DecodeString(19026, 791579, 0);
		}

		public static string Bh()
		{
			return Cache[19027] ?? DecodeString(19027, 791579, 0);
		}

		public static string BhD()
		{
			return Cache[19028] ?? DecodeString(19028, 791579, 0);
		}

		public static string BhK()
		{
			return Cache[19029] ?? DecodeString(19029, 791579, 0);
		}

		public static string BhP()
		{
			return Cache[19030] ?? DecodeString(19030, 791579, 0);
		}

		public static string Bhn()
		{
			return Cache[19031] ?? DecodeString(19031, 791579, 0);
		}

		public static string Bhu()
		{
			return Cache[19032] ?? DecodeString(19032, 791579, 0);
		}

		public static string BiI()
		{
			return Cache[19033] ?? DecodeString(19033, 791579, 0);
		}

		public static string BiJ()
		{
			return Cache[19034] ?? DecodeString(19034, 791579, 0);
		}

		public static string Big()
		{
			return Cache[19035] ?? DecodeString(19035, 791579, 0);
		}

		public static string Bis()
		{
			return Cache[19036] ?? DecodeString(19036, 791579, 0);
		}

		public static string BjS()
		{
			return Cache[19037] ?? DecodeString(19037, 791579, 0);
		}

		public static string BjY()
		{
			return Cache[19038] ?? DecodeString(19038, 791579, 0);
		}

		public static string BjZ()
		{
			return Cache[19039] ?? DecodeString(19039, 791579, 0);
		}

		public static string Bjp()
		{
			return Cache[19040] ?? DecodeString(19040, 791579, 0);
		}

		public static string BkQ()
		{
			return Cache[19041] ?? DecodeString(19041, 791579, 0);
		}

		public static string Bkp()
		{
			return Cache[19042] ?? DecodeString(19042, 791579, 0);
		}

		public static string Bkr()
		{
			return Cache[19043] ?? DecodeString(19043, 791579, 0);
		}

		public static string Bks()
		{
			return Cache[19044] ?? DecodeString(19044, 791579, 0);
		}

		public static string Bkt()
		{
			return Cache[19045] ?? DecodeString(19045, 791579, 0);
		}

		public static string Bku()
		{
			return Cache[19046] ?? DecodeString(19046, 791579, 0);
		}

		public static string Bkv()
		{
			return Cache[19047] ?? DecodeString(19047, 791579, 0);
		}

		public static string Bkw()
		{
			return Cache[19048] ?? DecodeString(19048, 791579, 0);
		}

		public static string Bkx()
		{
			return Cache[19049] ?? DecodeString(19049, 791579, 0);
		}

		public static string BlB()
		{
			return Cache[19050] ?? DecodeString(19050, 791579, 0);
		}

		public static string BlC()
		{
			return Cache[19051] ?? DecodeString(19051, 791579, 0);
		}

		public static string BlD()
		{
			return Cache[19052] ?? DecodeString(19052, 791579, 0);
		}

		public static string BlE()
		{
			return Cache[19053] ?? DecodeString(19053, 791579, 0);
		}

		public static string BlF()
		{
			return Cache[19054] ?? DecodeString(19054, 791579, 0);
		}

		public static string BlG()
		{
			return Cache[19055] ?? DecodeString(19055, 791579, 0);
		}

		public static string BlH()
		{
			return Cache[19056] ?? DecodeString(19056, 791579, 0);
		}

		public static string BlI()
		{
			return Cache[19057] ?? DecodeString(19057, 791579, 0);
		}

		public static string BlJ()
		{
			return Cache[19058] ?? DecodeString(19058, 791579, 0);
		}

		public static string BlK()
		{
			return Cache[19059] ?? DecodeString(19059, 791579, 0);
		}

		public static string BlL()
		{
			return Cache[19060] ?? DecodeString(19060, 791579, 0);
		}

		public static string BlM()
		{
			return Cache[19061] ?? DecodeString(19061, 791579, 0);
		}

		public static string BlN()
		{
			return Cache[19062] ?? DecodeString(19062, 791579, 0);
		}

		public static string BlO()
		{
			return Cache[19063] ?? DecodeString(19063, 791579, 0);
		}

		public static string BlP()
		{
			return Cache[19064] ?? DecodeString(19064, 791579, 0);
		}

		public static string BlQ()
		{
			return Cache[19065] ?? DecodeString(19065, 791579, 0);
		}

		public static string BlR()
		{
			return Cache[19066] ?? DecodeString(19066, 791579, 0);
		}

		public static string BlS()
		{
			return Cache[19067] ?? DecodeString(19067, 791579, 0);
		}

		public static string BlT()
		{
			return Cache[19068] ?? DecodeString(19068, 791579, 0);
		}

		public static string BlU()
		{
			return Cache[19069] ?? DecodeString(19069, 791579, 0);
		}

		public static string BlV()
		{
			return Cache[19070] ?? DecodeString(19070, 791579, 0);
		}

		public static string BlW()
		{
			return Cache[19071] ?? DecodeString(19071, 791579, 0);
		}

		public static string BlX()
		{
			return Cache[19072] ?? DecodeString(19072, 791579, 0);
		}

		public static string BlY()
		{
			return Cache[19073] ?? DecodeString(19073, 791579, 0);
		}

		public static string BlZ()
		{
			return Cache[19074] ?? DecodeString(19074, 791579, 0);
		}

		public static string Bla()
		{
			return Cache[19075] ?? DecodeString(19075, 791579, 0);
		}

		public static string Blb()
		{
			return Cache[19076] ?? DecodeString(19076, 791579, 0);
		}

		public static string Blc()
		{
			return Cache[19077] ?? DecodeString(19077, 791579, 0);
		}

		public static string Bld()
		{
			return Cache[19078] ?? DecodeString(19078, 791579, 0);
		}

		public static string Ble()
		{
			return Cache[19079] ?? DecodeString(19079, 791579, 0);
		}

		public static string Blf()
		{
			return Cache[19080] ?? DecodeString(19080, 791579, 0);
		}

		public static string Blg()
		{
			return Cache[19081] ?? DecodeString(19081, 791579, 0);
		}

		public static string Blh()
		{
			return Cache[19082] ?? DecodeString(19082, 791579, 0);
		}

		public static string Bli()
		{
			return Cache[19083] ?? DecodeString(19083, 791579, 0);
		}

		public static string Blj()
		{
			return Cache[19084] ?? DecodeString(19084, 791579, 0);
		}

		public static string Blk()
		{
			return Cache[19085] ?? DecodeString(19085, 791579, 0);
		}

		public static string Bll()
		{
			return Cache[19086] ?? DecodeString(19086, 791579, 0);
		}

		public static string Blm()
		{
			return Cache[19087] ?? DecodeString(19087, 791579, 0);
		}

		public static string Bln()
		{
			return Cache[19088] ?? DecodeString(19088, 791579, 0);
		}

		public static string Blo()
		{
			return Cache[19089] ?? DecodeString(19089, 791579, 0);
		}

		public static string BlockCountLabel()
		{
			return Cache[19090] ?? DecodeString(19090, 791579, 0);
		}

		public static string BlockLinePrefix()
		{
			return Cache[19091] ?? DecodeString(19091, 791579, 0);
		}

		public static string BlockLinetypeKey()
		{
			return Cache[19092] ?? DecodeString(19092, 791579, 0);
		}

		public static string BlockPropertyPrefix()
		{
			return Cache[19093] ?? DecodeString(19093, 791579, 0);
		}

		public static string BlockReferenceDxfName()
		{
			return Cache[19094] ?? DecodeString(19094, 791579, 0);
		}

		public static string BlockXKey()
		{
			return Cache[19095] ?? DecodeString(19095, 791579, 0);
		}

		public static string BlockYKey()
		{
			return Cache[19096] ?? DecodeString(19096, 791579, 0);
		}

		public static string BlocksCommand()
		{
			return Cache[19097] ?? DecodeString(19097, 791579, 0);
		}

		public static string BlocksFolder()
		{
			return Cache[19098] ?? DecodeString(19098, 791579, 0);
		}

		public static string BlocksLabel()
		{
			return Cache[19099] ?? DecodeString(19099, 791579, 0);
		}

		public static string BlocksServiceGroup()
		{
			return Cache[19100] ?? DecodeString(19100, 791579, 0);
		}

		public static string BlocksServiceKey()
		{
			return Cache[19101] ?? DecodeString(19101, 791579, 0);
		}

		public static string BlocksServiceSuffix()
		{
			return Cache[19102] ?? DecodeString(19102, 791579, 0);
		}

		public static string BlocksServiceTitle()
		{
			return Cache[19103] ?? DecodeString(19103, 791579, 0);
		}

		public static string Blp()
		{
			return Cache[19104] ?? DecodeString(19104, 791579, 0);
		}

		public static string Blq()
		{
			return Cache[19105] ?? DecodeString(19105, 791579, 0);
		}

		public static string Blr()
		{
			return Cache[19106] ?? DecodeString(19106, 791579, 0);
		}

		public static string Bls()
		{
			return Cache[19107] ?? DecodeString(19107, 791579, 0);
		}

		public static string Blt()
		{
			return Cache[19108] ?? DecodeString(19108, 791579, 0);
		}

		public static string Blu()
		{
			return Cache[19109] ?? DecodeString(19109, 791579, 0);
		}

		public static string Blv()
		{
			return Cache[19110] ?? DecodeString(19110, 791579, 0);
		}

		public static string Blw()
		{
			return Cache[19111] ?? DecodeString(19111, 791579, 0);
		}

		public static string Blx()
		{
			return Cache[19112] ?? DecodeString(19112, 791579, 0);
		}

		public static string Bly()
		{
			return Cache[19113] ?? DecodeString(19113, 791579, 0);
		}

		public static string Blz()
		{
			return Cache[19114] ?? DecodeString(19114, 791579, 0);
		}

		public static string BmA()
		{
			return Cache[19115] ?? DecodeString(19115, 791579, 0);
		}

		public static string BmB()
		{
			return Cache[19116] ?? DecodeString(19116, 791579, 0);
		}

		public static string BmC()
		{
			return Cache[19117] ?? DecodeString(19117, 791579, 0);
		}

		public static string BmD()
		{
			return Cache[19118] ?? DecodeString(19118, 791579, 0);
		}

		public static string BmE()
		{
			return Cache[19119] ?? DecodeString(19119, 791579, 0);
		}

		public static string BmF()
		{
			return Cache[19120] ?? DecodeString(19120, 791579, 0);
		}

		public static string BmG()
		{
			return Cache[19121] ?? DecodeString(19121, 791579, 0);
		}

		public static string BmH()
		{
			return Cache[19122] ?? DecodeString(19122, 791579, 0);
		}

		public static string BmI()
		{
			return Cache[19123] ?? DecodeString(19123, 791579, 0);
		}

		public static string BmJ()
		{
			return Cache[19124] ?? DecodeString(19124, 791579, 0);
		}

		public static string BmK()
		{
			return Cache[19125] ?? DecodeString(19125, 791579, 0);
		}

		public static string BmL()
		{
			return Cache[19126] ?? DecodeString(19126, 791579, 0);
		}

		public static string BmM()
		{
			return Cache[19127] ?? DecodeString(19127, 791579, 0);
		}

		public static string BmN()
		{
			return Cache[19128] ?? DecodeString(19128, 791579, 0);
		}

		public static string BmO()
		{
			return Cache[19129] ?? DecodeString(19129, 791579, 0);
		}

		public static string BmP()
		{
			return Cache[19130] ?? DecodeString(19130, 791579, 0);
		}

		public static string BmQ()
		{
			return Cache[19131] ?? DecodeString(19131, 791579, 0);
		}

		public static string BmR()
		{
			return Cache[19132] ?? DecodeString(19132, 791579, 0);
		}

		public static string BmS()
		{
			return Cache[19133] ?? DecodeString(19133, 791579, 0);
		}

		public static string BmT()
		{
			return Cache[19134] ?? DecodeString(19134, 791579, 0);
		}

		public static string BmU()
		{
			return Cache[19135] ?? DecodeString(19135, 791579, 0);
		}

		public static string BmV()
		{
			return Cache[19136] ?? DecodeString(19136, 791579, 0);
		}

		public static string BmW()
		{
			return Cache[19137] ?? DecodeString(19137, 791579, 0);
		}

		public static string BmX()
		{
			return Cache[19138] ?? DecodeString(19138, 791579, 0);
		}

		public static string BmY()
		{
			return Cache[19139] ?? DecodeString(19139, 791579, 0);
		}

		public static string BmZ()
		{
			return Cache[19140] ?? DecodeString(19140, 791579, 0);
		}

		public static string Bma()
		{
			return Cache[19141] ?? DecodeString(19141, 791579, 0);
		}

		public static string Bmb()
		{
			return Cache[19142] ?? DecodeString(19142, 791579, 0);
		}

		public static string Bmc()
		{
			return Cache[19143] ?? DecodeString(19143, 791579, 0);
		}

		public static string Bmd()
		{
			return Cache[19144] ?? DecodeString(19144, 791579, 0);
		}

		public static string Bme()
		{
			return Cache[19145] ?? DecodeString(19145, 791579, 0);
		}

		public static string Bmf()
		{
			return Cache[19146] ?? DecodeString(19146, 791579, 0);
		}

		public static string Bmg()
		{
			return Cache[19147] ?? DecodeString(19147, 791579, 0);
		}

		public static string Bmh()
		{
			return Cache[19148] ?? DecodeString(19148, 791579, 0);
		}

		public static string Bmi()
		{
			return Cache[19149] ?? DecodeString(19149, 791579, 0);
		}

		public static string Bmj()
		{
			return Cache[19150] ?? DecodeString(19150, 791579, 0);
		}

		public static string Bmk()
		{
			return Cache[19151] ?? DecodeString(19151, 791579, 0);
		}

		public static string Bml()
		{
			return Cache[19152] ?? DecodeString(19152, 791579, 0);
		}

		public static string Bmm()
		{
			return Cache[19153] ?? DecodeString(19153, 791579, 0);
		}

		public static string Bmn()
		{
			return Cache[19154] ?? DecodeString(19154, 791579, 0);
		}

		public static string Bmo()
		{
			return Cache[19155] ?? DecodeString(19155, 791579, 0);
		}

		public static string Bmp()
		{
			return Cache[19156] ?? DecodeString(19156, 791579, 0);
		}

		public static string Bmq()
		{
			return Cache[19157] ?? DecodeString(19157, 791579, 0);
		}

		public static string Bmr()
		{
			return Cache[19158] ?? DecodeString(19158, 791579, 0);
		}

		public static string Bms()
		{
			return Cache[19159] ?? DecodeString(19159, 791579, 0);
		}

		public static string Bmt()
		{
			return Cache[19160] ?? DecodeString(19160, 791579, 0);
		}

		public static string Bmu()
		{
			return Cache[19161] ?? DecodeString(19161, 791579, 0);
		}

		public static string Bmv()
		{
			return Cache[19162] ?? DecodeString(19162, 791579, 0);
		}

		public static string Bmw()
		{
			return Cache[19163] ?? DecodeString(19163, 791579, 0);
		}

		public static string Bmx()
		{
			return Cache[19164] ?? DecodeString(19164, 791579, 0);
		}

		public static string Bmy()
		{
			return Cache[19165] ?? DecodeString(19165, 791579, 0);
		}

		public static string Bmz()
		{
			return Cache[19166] ?? DecodeString(19166, 791579, 0);
		}

		public static string BnX()
		{
			return Cache[19167] ?? DecodeString(19167, 791579, 0);
		}

		public static string BnY()
		{
			return Cache[19168] ?? DecodeString(19168, 791579, 0);
		}

		public static string BnZ()
		{
			return Cache[19169] ?? DecodeString(19169, 791579, 0);
		}

		public static string BoN()
		{
			return Cache[19170] ?? DecodeString(19170, 791579, 0);
		}

		public static string BoV()
		{
			return Cache[19171] ?? DecodeString(19171, 791579, 0);
		}

		public static string Boi()
		{
			return Cache[19172] ?? DecodeString(19172, 791579, 0);
		}

		public static string BomAt()
		{
			return Cache[19173] ?? DecodeString(19173, 791579, 0);
		}

		public static string BomFailPrefix()
		{
			return Cache[19174] ?? DecodeString(19174, 791579, 0);
		}

		public static string BomGroupGap()
		{
			return Cache[19175] ?? DecodeString(19175, 791579, 0);
		}

		public static string BomGroupIndent()
		{
			return Cache[19176] ?? DecodeString(19176, 791579, 0);
		}

		public static string BomGroupName()
		{
			return Cache[19177] ?? DecodeString(19177, 791579, 0);
		}

		public static string BomHeight()
		{
			return Cache[19178] ?? DecodeString(19178, 791579, 0);
		}

		public static string BomMissing()
		{
			return Cache[19179] ?? DecodeString(19179, 791579, 0);
		}

		public static string BomPlaced()
		{
			return Cache[19180] ?? DecodeString(19180, 791579, 0);
		}

		public static string BomPlacedMissing()
		{
			return Cache[19181] ?? DecodeString(19181, 791579, 0);
		}

		public static string BomPlacedMode()
		{
			return Cache[19182] ?? DecodeString(19182, 791579, 0);
		}

		public static string BomPlacedSheets()
		{
			return Cache[19183] ?? DecodeString(19183, 791579, 0);
		}

		public static string BomPlacedTables()
		{
			return Cache[19184] ?? DecodeString(19184, 791579, 0);
		}

		public static string BomReportCount()
		{
			return Cache[19185] ?? DecodeString(19185, 791579, 0);
		}

		public static string BomReportOther()
		{
			return Cache[19186] ?? DecodeString(19186, 791579, 0);
		}

		public static string BomReportPrefix()
		{
			return Cache[19187] ?? DecodeString(19187, 791579, 0);
		}

		public static string BomRootPrefix()
		{
			return Cache[19188] ?? DecodeString(19188, 791579, 0);
		}

		public static string BomRowIndent()
		{
			return Cache[19189] ?? DecodeString(19189, 791579, 0);
		}

		public static string BomWatchedNote()
		{
			return Cache[19190] ?? DecodeString(19190, 791579, 0);
		}

		public static string BomWatchedPrefix()
		{
			return Cache[19191] ?? DecodeString(19191, 791579, 0);
		}

		public static string BomWidth()
		{
			return Cache[19192] ?? DecodeString(19192, 791579, 0);
		}

		public static string BoreProfileTitle()
		{
			return Cache[19193] ?? DecodeString(19193, 791579, 0);
		}

		public static string BothArrowText()
		{
			return Cache[19194] ?? DecodeString(19194, 791579, 0);
		}

		public static string BoundsFormat()
		{
			return Cache[19195] ?? DecodeString(19195, 791579, 0);
		}

		public static string BoundsPrefix()
		{
			return Cache[19196] ?? DecodeString(19196, 791579, 0);
		}

		public static string BoxPrefix()
		{
			return Cache[19197] ?? DecodeString(19197, 791579, 0);
		}

		public static string BoxRowFormat()
		{
			return Cache[19198] ?? DecodeString(19198, 791579, 0);
		}

		public static string BpH()
		{
			return Cache[19199] ?? DecodeString(19199, 791579, 0);
		}

		public static string BpX()
		{
			return Cache[19200] ?? DecodeString(19200, 791579, 0);
		}

		public static string Bpd()
		{
			return Cache[19201] ?? DecodeString(19201, 791579, 0);
		}

		public static string BqP()
		{
			return Cache[19202] ?? DecodeString(19202, 791579, 0);
		}

		public static string BqQ()
		{
			return Cache[19203] ?? DecodeString(19203, 791579, 0);
		}

		public static string BqT()
		{
			return Cache[19204] ?? DecodeString(19204, 791579, 0);
		}

		public static string Bqk()
		{
			return Cache[19205] ?? DecodeString(19205, 791579, 0);
		}

		public static string Bqm()
		{
			return Cache[19206] ?? DecodeString(19206, 791579, 0);
		}

		public static string Bqo()
		{
			return Cache[19207] ?? DecodeString(19207, 791579, 0);
		}

		public static string BrM()
		{
			return Cache[19208] ?? DecodeString(19208, 791579, 0);
		}

		public static string BrP()
		{
			return Cache[19209] ?? DecodeString(19209, 791579, 0);
		}

		public static string BracketSeparator()
		{
			return Cache[19210] ?? DecodeString(19210, 791579, 0);
		}

		public static string BranchEndCheck()
		{
			return Cache[19211] ?? DecodeString(19211, 791579, 0);
		}

		public static string BranchEndExpected()
		{
			return Cache[19212] ?? DecodeString(19212, 791579, 0);
		}

		public static string BranchFromTpPrefix()
		{
			return Cache[19213] ?? DecodeString(19213, 791579, 0);
		}

		public static string BranchFromTpSuffix()
		{
			return Cache[19214] ?? DecodeString(19214, 791579, 0);
		}

		public static string BranchLabelsCheck()
		{
			return Cache[19215] ?? DecodeString(19215, 791579, 0);
		}

		public static string BranchLabelsExpected()
		{
			return Cache[19216] ?? DecodeString(19216, 791579, 0);
		}

		public static string BranchLimitPrefix()
		{
			return Cache[19217] ?? DecodeString(19217, 791579, 0);
		}

		public static string BranchLimitSuffix()
		{
			return Cache[19218] ?? DecodeString(19218, 791579, 0);
		}

		public static string BranchMessageEnd()
		{
			return Cache[19219] ?? DecodeString(19219, 791579, 0);
		}

		public static string BranchMessageFeeder()
		{
			return Cache[19220] ?? DecodeString(19220, 791579, 0);
		}

		public static string BranchMessageLine()
		{
			return Cache[19221] ?? DecodeString(19221, 791579, 0);
		}

		public static string BranchMessageStart()
		{
			return Cache[19222] ?? DecodeString(19222, 791579, 0);
		}

		public static string BranchPolePrefix()
		{
			return Cache[19223] ?? DecodeString(19223, 791579, 0);
		}

		public static string BranchSpanCores()
		{
			return Cache[19224] ?? DecodeString(19224, 791579, 0);
		}

		public static string BranchSpanPrefix()
		{
			return Cache[19225] ?? DecodeString(19225, 791579, 0);
		}

		public static string BranchSpanRegion()
		{
			return Cache[19226] ?? DecodeString(19226, 791579, 0);
		}

		public static string BranchSpanSuffix()
		{
			return Cache[19227] ?? DecodeString(19227, 791579, 0);
		}

		public static string BranchSpanWhere()
		{
			return Cache[19228] ?? DecodeString(19228, 791579, 0);
		}

		public static string BranchStartSuffix()
		{
			return Cache[19229] ?? DecodeString(19229, 791579, 0);
		}

		public static string BranchTitlePrefix()
		{
			return Cache[19230] ?? DecodeString(19230, 791579, 0);
		}

		public static string Brc()
		{
			return Cache[19231] ?? DecodeString(19231, 791579, 0);
		}

		public static string BreakOffLabels()
		{
			return Cache[19232] ?? DecodeString(19232, 791579, 0);
		}

		public static string BreakOffLock()
		{
			return Cache[19233] ?? DecodeString(19233, 791579, 0);
		}

		public static string BreakVruCont()
		{
			return Cache[19234] ?? DecodeString(19234, 791579, 0);
		}

		public static string BreakVruQuestion()
		{
			return Cache[19235] ?? DecodeString(19235, 791579, 0);
		}

		public static string BreakVruWond()
		{
			return Cache[19236] ?? DecodeString(19236, 791579, 0);
		}

		public static string BreakerSourcePrefix()
		{
			return Cache[19237] ?? DecodeString(19237, 791579, 0);
		}

		public static string BreakingCapacityPrefix()
		{
			return Cache[19238] ?? DecodeString(19238, 791579, 0);
		}

		public static string BreakingCheckJoin()
		{
			return Cache[19239] ?? DecodeString(19239, 791579, 0);
		}

		public static string BreakingLimitText()
		{
			return Cache[19240] ?? DecodeString(19240, 791579, 0);
		}

		public static string BreakingValueJoin()
		{
			return Cache[19241] ?? DecodeString(19241, 791579, 0);
		}

		public static string BreakingValueSuffix()
		{
			return Cache[19242] ?? DecodeString(19242, 791579, 0);
		}

		public static string BsA()
		{
			return Cache[19243] ?? DecodeString(19243, 791579, 0);
		}

		public static string BsC()
		{
			return Cache[19244] ?? DecodeString(19244, 791579, 0);
		}

		public static string BsQ()
		{
			return Cache[19245] ?? DecodeString(19245, 791579, 0);
		}

		public static string Bsa()
		{
			return Cache[19246] ?? DecodeString(19246, 791579, 0);
		}

		public static string Bsb()
		{
			return Cache[19247] ?? DecodeString(19247, 791579, 0);
		}

		public static string Bsc()
		{
			return Cache[19248] ?? DecodeString(19248, 791579, 0);
		}

		public static string Bsd()
		{
			return Cache[19249] ?? DecodeString(19249, 791579, 0);
		}

		public static string Bse()
		{
			return Cache[19250] ?? DecodeString(19250, 791579, 0);
		}

		public static string Bsm()
		{
			return Cache[19251] ?? DecodeString(19251, 791579, 0);
		}

		public static string BtD()
		{
			return Cache[19252] ?? DecodeString(19252, 791579, 0);
		}

		public static string BtI()
		{
			return Cache[19253] ?? DecodeString(19253, 791579, 0);
		}

		public static string BtM()
		{
			return Cache[19254] ?? DecodeString(19254, 791579, 0);
		}

		public static string BtO()
		{
			return Cache[19255] ?? DecodeString(19255, 791579, 0);
		}

		public static string Btn()
		{
			return Cache[19256] ?? DecodeString(19256, 791579, 0);
		}

		public static string Bto()
		{
			return Cache[19257] ?? DecodeString(19257, 791579, 0);
		}

		public static string Btq()
		{
			return Cache[19258] ?? DecodeString(19258, 791579, 0);
		}

		public static string Bty()
		{
			return Cache[19259] ?? DecodeString(19259, 791579, 0);
		}

		public static string BuZ()
		{
			return Cache[19260] ?? DecodeString(19260, 791579, 0);
		}

		public static string BuildPrefix()
		{
			return Cache[19261] ?? DecodeString(19261, 791579, 0);
		}

		public static string BuildPrefixWithVersion()
		{
			return Cache[19262] ?? DecodeString(19262, 791579, 0);
		}

		public static string BuildSeparator()
		{
			return Cache[19263] ?? DecodeString(19263, 791579, 0);
		}

		public static string BuiltUpArea()
		{
			return Cache[19264] ?? DecodeString(19264, 791579, 0);
		}

		public static string BuiltUpText()
		{
			return Cache[19265] ?? DecodeString(19265, 791579, 0);
		}

		public static string BulgeHint()
		{
			return Cache[19266] ?? DecodeString(19266, 791579, 0);
		}

		public static string BundleCountLead()
		{
			return Cache[19267] ?? DecodeString(19267, 791579, 0);
		}

		public static string BundleKindKey()
		{
			return Cache[19268] ?? DecodeString(19268, 791579, 0);
		}

		public static string BusArrow()
		{
			return Cache[19269] ?? DecodeString(19269, 791579, 0);
		}

		public static string BusCaption()
		{
			return Cache[19270] ?? DecodeString(19270, 791579, 0);
		}

		public static string BusChangeMarker()
		{
			return Cache[19271] ?? DecodeString(19271, 791579, 0);
		}

		public static string BusChangeSuffix()
		{
			return Cache[19272] ?? DecodeString(19272, 791579, 0);
		}

		public static string BusLinesMiddle()
		{
			return Cache[19273] ?? DecodeString(19273, 791579, 0);
		}

		public static string BusLinesOk()
		{
			return Cache[19274] ?? DecodeString(19274, 791579, 0);
		}

		public static string BusLinesPrefix()
		{
			return Cache[19275] ?? DecodeString(19275, 791579, 0);
		}

		public static string BusOneCaption()
		{
			return Cache[19276] ?? DecodeString(19276, 791579, 0);
		}

		public static string BusSplitCheck()
		{
			return Cache[19277] ?? DecodeString(19277, 791579, 0);
		}

		public static string BusSplitExpected()
		{
			return Cache[19278] ?? DecodeString(19278, 791579, 0);
		}

		public static string BusSplitMiddle()
		{
			return Cache[19279] ?? DecodeString(19279, 791579, 0);
		}

		public static string BusTwoCaption()
		{
			return Cache[19280] ?? DecodeString(19280, 791579, 0);
		}

		public static string ButtonKey1()
		{
			return Cache[19281] ?? DecodeString(19281, 791579, 0);
		}

		public static string ButtonKey2()
		{
			return Cache[19282] ?? DecodeString(19282, 791579, 0);
		}

		public static string ButtonKey3()
		{
			return Cache[19283] ?? DecodeString(19283, 791579, 0);
		}

		public static string ButtonKey4()
		{
			return Cache[19284] ?? DecodeString(19284, 791579, 0);
		}

		public static string ButtonKey5()
		{
			return Cache[19285] ?? DecodeString(19285, 791579, 0);
		}

		public static string ButtonKey6()
		{
			return Cache[19286] ?? DecodeString(19286, 791579, 0);
		}

		public static string ButtonTitle1()
		{
			return Cache[19287] ?? DecodeString(19287, 791579, 0);
		}

		public static string ButtonTitle2()
		{
			return Cache[19288] ?? DecodeString(19288, 791579, 0);
		}

		public static string ButtonTitle3()
		{
			return Cache[19289] ?? DecodeString(19289, 791579, 0);
		}

		public static string ButtonTitle4()
		{
			return Cache[19290] ?? DecodeString(19290, 791579, 0);
		}

		public static string ButtonTitle5()
		{
			return Cache[19291] ?? DecodeString(19291, 791579, 0);
		}

		public static string ButtonTitle6()
		{
			return Cache[19292] ?? DecodeString(19292, 791579, 0);
		}

		public static string BvJ()
		{
			return Cache[19293] ?? DecodeString(19293, 791579, 0);
		}

		public static string Bvl()
		{
			return Cache[19294] ?? DecodeString(19294, 791579, 0);
		}

		public static string Bvn()
		{
			return Cache[19295] ?? DecodeString(19295, 791579, 0);
		}

		public static string BwT()
		{
			return Cache[19296] ?? DecodeString(19296, 791579, 0);
		}

		public static string BwW()
		{
			return Cache[19297] ?? DecodeString(19297, 791579, 0);
		}

		public static string BxL()
		{
			return Cache[19298] ?? DecodeString(19298, 791579, 0);
		}

		public static string BxP()
		{
			return Cache[19299] ?? DecodeString(19299, 791579, 0);
		}

		public static string BxQ()
		{
			return Cache[19300] ?? DecodeString(19300, 791579, 0);
		}

		public static string BxR()
		{
			return Cache[19301] ?? DecodeString(19301, 791579, 0);
		}

		public static string BxS()
		{
			return Cache[19302] ?? DecodeString(19302, 791579, 0);
		}

		public static string BxT()
		{
			return Cache[19303] ?? DecodeString(19303, 791579, 0);
		}

		public static string BxU()
		{
			return Cache[19304] ?? DecodeString(19304, 791579, 0);
		}

		public static string BxV()
		{
			return Cache[19305] ?? DecodeString(19305, 791579, 0);
		}

		public static string BxW()
		{
			return Cache[19306] ?? DecodeString(19306, 791579, 0);
		}

		public static string BxX()
		{
			return Cache[19307] ?? DecodeString(19307, 791579, 0);
		}

		public static string BxY()
		{
			return Cache[19308] ?? DecodeString(19308, 791579, 0);
		}

		public static string BxZ()
		{
			return Cache[19309] ?? DecodeString(19309, 791579, 0);
		}

		public static string Bxn()
		{
			return Cache[19310] ?? DecodeString(19310, 791579, 0);
		}

		public static string Bxo()
		{
			return Cache[19311] ?? DecodeString(19311, 791579, 0);
		}

		public static string Bxp()
		{
			return Cache[19312] ?? DecodeString(19312, 791579, 0);
		}

		public static string Bxq()
		{
			return Cache[19313] ?? DecodeString(19313, 791579, 0);
		}

		public static string Bxr()
		{
			return Cache[19314] ?? DecodeString(19314, 791579, 0);
		}

		public static string Bxs()
		{
			return Cache[19315] ?? DecodeString(19315, 791579, 0);
		}

		public static string Bxt()
		{
			return Cache[19316] ?? DecodeString(19316, 791579, 0);
		}

		public static string Bxu()
		{
			return Cache[19317] ?? DecodeString(19317, 791579, 0);
		}

		public static string Bxv()
		{
			return Cache[19318] ?? DecodeString(19318, 791579, 0);
		}

		public static string Bxw()
		{
			return Cache[19319] ?? DecodeString(19319, 791579, 0);
		}

		public static string Bxx()
		{
			return Cache[19320] ?? DecodeString(19320, 791579, 0);
		}

		public static string Bxy()
		{
			return Cache[19321] ?? DecodeString(19321, 791579, 0);
		}

		public static string Bxz()
		{
			return Cache[19322] ?? DecodeString(19322, 791579, 0);
		}

		public static string ByK()
		{
			return Cache[19323] ?? DecodeString(19323, 791579, 0);
		}

		public static string ByL()
		{
			return Cache[19324] ?? DecodeString(19324, 791579, 0);
		}

		public static string ByM()
		{
			return Cache[19325] ?? DecodeString(19325, 791579, 0);
		}

		public static string ByN()
		{
			return Cache[19326] ?? DecodeString(19326, 791579, 0);
		}

		public static string ByO()
		{
			return Cache[19327] ?? DecodeString(19327, 791579, 0);
		}

		public static string ByP()
		{
			return Cache[19328] ?? DecodeString(19328, 791579, 0);
		}

		public static string ByQ()
		{
			return Cache[19329] ?? DecodeString(19329, 791579, 0);
		}

		public static string ByY()
		{
			return Cache[19330] ?? DecodeString(19330, 791579, 0);
		}

		public static string Byb()
		{
			return Cache[19331] ?? DecodeString(19331, 791579, 0);
		}

		public static string Byk()
		{
			return Cache[19332] ?? DecodeString(19332, 791579, 0);
		}

		public static string Byl()
		{
			return Cache[19333] ?? DecodeString(19333, 791579, 0);
		}

		public static string Bym()
		{
			return Cache[19334] ?? DecodeString(19334, 791579, 0);
		}

		public static string Byn()
		{
			return Cache[19335] ?? DecodeString(19335, 791579, 0);
		}

		public static string Byo()
		{
			return Cache[19336] ?? DecodeString(19336, 791579, 0);
		}

		public static string Byp()
		{
			return Cache[19337] ?? DecodeString(19337, 791579, 0);
		}

		public static string Byx()
		{
			return Cache[19338] ?? DecodeString(19338, 791579, 0);
		}

		public static string BzD()
		{
			return Cache[19339] ?? DecodeString(19339, 791579, 0);
		}

		public static string BzE()
		{
			return Cache[19340] ?? DecodeString(19340, 791579, 0);
		}

		public static string BzF()
		{
			return Cache[19341] ?? DecodeString(19341, 791579, 0);
		}

		public static string BzG()
		{
			return Cache[19342] ?? DecodeString(19342, 791579, 0);
		}

		public static string BzH()
		{
			return Cache[19343] ?? DecodeString(19343, 791579, 0);
		}

		public static string BzI()
		{
			return Cache[19344] ?? DecodeString(19344, 791579, 0);
		}

		public static string BzJ()
		{
			return Cache[19345] ?? DecodeString(19345, 791579, 0);
		}

		public static string BzK()
		{
			return Cache[19346] ?? DecodeString(19346, 791579, 0);
		}

		public static string BzL()
		{
			return Cache[19347] ?? DecodeString(19347, 791579, 0);
		}

		public static string BzM()
		{
			return Cache[19348] ?? DecodeString(19348, 791579, 0);
		}

		public static string BzN()
		{
			return Cache[19349] ?? DecodeString(19349, 791579, 0);
		}

		public static string BzO()
		{
			return Cache[19350] ?? DecodeString(19350, 791579, 0);
		}

		public static string BzP()
		{
			return Cache[19351] ?? DecodeString(19351, 791579, 0);
		}

		public static string BzQ()
		{
			return Cache[19352] ?? DecodeString(19352, 791579, 0);
		}

		public static string BzR()
		{
			return Cache[19353] ?? DecodeString(19353, 791579, 0);
		}

		public static string BzS()
		{
			return Cache[19354] ?? DecodeString(19354, 791579, 0);
		}

		public static string BzT()
		{
			return Cache[19355] ?? DecodeString(19355, 791579, 0);
		}

		public static string BzU()
		{
			return Cache[19356] ?? DecodeString(19356, 791579, 0);
		}

		public static string BzV()
		{
			return Cache[19357] ?? DecodeString(19357, 791579, 0);
		}

		public static string BzW()
		{
			return Cache[19358] ?? DecodeString(19358, 791579, 0);
		}

		public static string BzX()
		{
			return Cache[19359] ?? DecodeString(19359, 791579, 0);
		}

		public static string BzY()
		{
			return Cache[19360] ?? DecodeString(19360, 791579, 0);
		}

		public static string BzZ()
		{
			return Cache[19361] ?? DecodeString(19361, 791579, 0);
		}

		public static string Bzc()
		{
			return Cache[19362] ?? DecodeString(19362, 791579, 0);
		}

		public static string Bzd()
		{
			return Cache[19363] ?? DecodeString(19363, 791579, 0);
		}

		public static string Bze()
		{
			return Cache[19364] ?? DecodeString(19364, 791579, 0);
		}

		public static string Bzf()
		{
			return Cache[19365] ?? DecodeString(19365, 791579, 0);
		}

		public static string Bzg()
		{
			return Cache[19366] ?? DecodeString(19366, 791579, 0);
		}

		public static string Bzh()
		{
			return Cache[19367] ?? DecodeString(19367, 791579, 0);
		}

		public static string Bzi()
		{
			return Cache[19368] ?? DecodeString(19368, 791579, 0);
		}

		public static string Bzj()
		{
			return Cache[19369] ?? DecodeString(19369, 791579, 0);
		}

		public static string Bzk()
		{
			return Cache[19370] ?? DecodeString(19370, 791579, 0);
		}

		public static string Bzl()
		{
			return Cache[19371] ?? DecodeString(19371, 791579, 0);
		}

		public static string Bzm()
		{
			return Cache[19372] ?? DecodeString(19372, 791579, 0);
		}

		public static string Bzn()
		{
			return Cache[19373] ?? DecodeString(19373, 791579, 0);
		}

		public static string Bzo()
		{
			return Cache[19374] ?? DecodeString(19374, 791579, 0);
		}

		public static string Bzp()
		{
			return Cache[19375] ?? DecodeString(19375, 791579, 0);
		}

		public static string Bzq()
		{
			return Cache[19376] ?? DecodeString(19376, 791579, 0);
		}

		public static string Bzr()
		{
			return Cache[19377] ?? DecodeString(19377, 791579, 0);
		}

		public static string Bzs()
		{
			return Cache[19378] ?? DecodeString(19378, 791579, 0);
		}

		public static string Bzt()
		{
			return Cache[19379] ?? DecodeString(19379, 791579, 0);
		}

		public static string Bzu()
		{
			return Cache[19380] ?? DecodeString(19380, 791579, 0);
		}

		public static string Bzv()
		{
			return Cache[19381] ?? DecodeString(19381, 791579, 0);
		}

		public static string Bzw()
		{
			return Cache[19382] ?? DecodeString(19382, 791579, 0);
		}

		public static string Bzx()
		{
			return Cache[19383] ?? DecodeString(19383, 791579, 0);
		}

		public static string Bzy()
		{
			return Cache[19384] ?? DecodeString(19384, 791579, 0);
		}

		public static string Bzz()
		{
			return Cache[19385] ?? DecodeString(19385, 791579, 0);
		}

		public static string CGE()
		{
			return Cache[19386] ?? DecodeString(19386, 791579, 0);
		}

		public static string CGJ()
		{
			return Cache[19387] ?? DecodeString(19387, 791579, 0);
		}

		public static string CGP()
		{
			return Cache[19388] ?? DecodeString(19388, 791579, 0);
		}

		public static string CGR()
		{
			return Cache[19389] ?? DecodeString(19389, 791579, 0);
		}

		public static string CGS()
		{
			return Cache[19390] ?? DecodeString(19390, 791579, 0);
		}

		public static string CGT()
		{
			return Cache[19391] ?? DecodeString(19391, 791579, 0);
		}

		public static string CGU()
		{
			return Cache[19392] ?? DecodeString(19392, 791579, 0);
		}

		public static string CGV()
		{
			return Cache[19393] ?? DecodeString(19393, 791579, 0);
		}

		public static string CGW()
		{
			return Cache[19394] ?? DecodeString(19394, 791579, 0);
		}

		public static string CGX()
		{
			return Cache[19395] ?? DecodeString(19395, 791579, 0);
		}

		public static string CGd()
		{
			return Cache[19396] ?? DecodeString(19396, 791579, 0);
		}

		public static string CGh()
		{
			return Cache[19397] ?? DecodeString(19397, 791579, 0);
		}

		public static string CGm()
		{
			return Cache[19398] ?? DecodeString(19398, 791579, 0);
		}

		public static string CGr()
		{
			return Cache[19399] ?? DecodeString(19399, 791579, 0);
		}

		public static string CGs()
		{
			return Cache[19400] ?? DecodeString(19400, 791579, 0);
		}

		public static string CGt()
		{
			return Cache[19401] ?? DecodeString(19401, 791579, 0);
		}

		public static string CGu()
		{
			return Cache[19402] ?? DecodeString(19402, 791579, 0);
		}

		public static string CGv()
		{
			return Cache[19403] ?? DecodeString(19403, 791579, 0);
		}

		public static string CGw()
		{
			return Cache[19404] ?? DecodeString(19404, 791579, 0);
		}

		public static string CHA()
		{
			return Cache[19405] ?? DecodeString(19405, 791579, 0);
		}

		public static string CHE()
		{
			return Cache[19406] ?? DecodeString(19406, 791579, 0);
		}

		public static string CHR()
		{
			return Cache[19407] ?? DecodeString(19407, 791579, 0);
		}

		public static string CHS()
		{
			return Cache[19408] ?? DecodeString(19408, 791579, 0);
		}

		public static string CHT()
		{
			return Cache[19409] ?? DecodeString(19409, 791579, 0);
		}

		public static string CHU()
		{
			return Cache[19410] ?? DecodeString(19410, 791579, 0);
		}

		public static string CHV()
		{
			return Cache[19411] ?? DecodeString(19411, 791579, 0);
		}

		public static string CHW()
		{
			return Cache[19412] ?? DecodeString(19412, 791579, 0);
		}

		public static string CHX()
		{
			return Cache[19413] ?? DecodeString(19413, 791579, 0);
		}

		public static string CHY()
		{
			return Cache[19414] ?? DecodeString(19414, 791579, 0);
		}

		public static string CHd()
		{
			return Cache[19415] ?? DecodeString(19415, 791579, 0);
		}

		public static string CHe()
		{
			return Cache[19416] ?? DecodeString(19416, 791579, 0);
		}

		public static string CHq()
		{
			return Cache[19417] ?? DecodeString(19417, 791579, 0);
		}

		public static string CHr()
		{
			return Cache[19418] ?? DecodeString(19418, 791579, 0);
		}

		public static string CHs()
		{
			return Cache[19419] ?? DecodeString(19419, 791579, 0);
		}

		public static string CHt()
		{
			return Cache[19420] ?? DecodeString(19420, 791579, 0);
		}

		public static string CHu()
		{
			return Cache[19421] ?? DecodeString(19421, 791579, 0);
		}

		public static string CHv()
		{
			return Cache[19422] ?? DecodeString(19422, 791579, 0);
		}

		public static string CHw()
		{
			return Cache[19423] ?? DecodeString(19423, 791579, 0);
		}

		public static string CHx()
		{
			return Cache[19424] ?? DecodeString(19424, 791579, 0);
		}

		public static string CIS()
		{
			return Cache[19425] ?? DecodeString(19425, 791579, 0);
		}

		public static string CIg()
		{
			return Cache[19426] ?? DecodeString(19426, 791579, 0);
		}

		public static string CIh()
		{
			return Cache[19427] ?? DecodeString(19427, 791579, 0);
		}

		public static string CIl()
		{
			return Cache[19428] ?? DecodeString(19428, 791579, 0);
		}

		public static string CIu()
		{
			return Cache[19429] ?? DecodeString(19429, 791579, 0);
		}

		public static string CIy()
		{
			return Cache[19430] ?? DecodeString(19430, 791579, 0);
		}

		public static string CJE()
		{
			return Cache[19431] ?? DecodeString(19431, 791579, 0);
		}

		public static string CJF()
		{
			return Cache[19432] ?? DecodeString(19432, 791579, 0);
		}

		public static string CJG()
		{
			return Cache[19433] ?? DecodeString(19433, 791579, 0);
		}

		public static string CJH()
		{
			return Cache[19434] ?? DecodeString(19434, 791579, 0);
		}

		public static string CJI()
		{
			return Cache[19435] ?? DecodeString(19435, 791579, 0);
		}

		public static string CJJ()
		{
			return Cache[19436] ?? DecodeString(19436, 791579, 0);
		}

		public static string CJK()
		{
			return Cache[19437] ?? DecodeString(19437, 791579, 0);
		}

		public static string CJL()
		{
			return Cache[19438] ?? DecodeString(19438, 791579, 0);
		}

		public static string CJM()
		{
			return Cache[19439] ?? DecodeString(19439, 791579, 0);
		}

		public static string CJN()
		{
			return Cache[19440] ?? DecodeString(19440, 791579, 0);
		}

		public static string CJO()
		{
			return Cache[19441] ?? DecodeString(19441, 791579, 0);
		}

		public static string CJP()
		{
			return Cache[19442] ?? DecodeString(19442, 791579, 0);
		}

		public static string CJQ()
		{
			return Cache[19443] ?? DecodeString(19443, 791579, 0);
		}

		public static string CJR()
		{
			return Cache[19444] ?? DecodeString(19444, 791579, 0);
		}

		public static string CJS()
		{
			return Cache[19445] ?? DecodeString(19445, 791579, 0);
		}

		public static string CJT()
		{
			return Cache[19446] ?? DecodeString(19446, 791579, 0);
		}

		public static string CJU()
		{
			return Cache[19447] ?? DecodeString(19447, 791579, 0);
		}

		public static string CJV()
		{
			return Cache[19448] ?? DecodeString(19448, 791579, 0);
		}

		public static string CJW()
		{
			return Cache[19449] ?? DecodeString(19449, 791579, 0);
		}

		public static string CJX()
		{
			return Cache[19450] ?? DecodeString(19450, 791579, 0);
		}

		public static string CJY()
		{
			return Cache[19451] ?? DecodeString(19451, 791579, 0);
		}

		public static string CJZ()
		{
			return Cache[19452] ?? DecodeString(19452, 791579, 0);
		}

		public static string CJb()
		{
			return Cache[19453] ?? DecodeString(19453, 791579, 0);
		}

		public static string CJc()
		{
			return Cache[19454] ?? DecodeString(19454, 791579, 0);
		}

		public static string CJd()
		{
			return Cache[19455] ?? DecodeString(19455, 791579, 0);
		}

		public static string CJe()
		{
			return Cache[19456] ?? DecodeString(19456, 791579, 0);
		}

		public static string CJf()
		{
			return Cache[19457] ?? DecodeString(19457, 791579, 0);
		}

		public static string CJg()
		{
			return Cache[19458] ?? DecodeString(19458, 791579, 0);
		}

		public static string CJh()
		{
			return Cache[19459] ?? DecodeString(19459, 791579, 0);
		}

		public static string CJi()
		{
			return Cache[19460] ?? DecodeString(19460, 791579, 0);
		}

		public static string CJj()
		{
			return Cache[19461] ?? DecodeString(19461, 791579, 0);
		}

		public static string CJk()
		{
			return Cache[19462] ?? DecodeString(19462, 791579, 0);
		}

		public static string CJl()
		{
			return Cache[19463] ?? DecodeString(19463, 791579, 0);
		}

		public static string CJm()
		{
			return Cache[19464] ?? DecodeString(19464, 791579, 0);
		}

		public static string CJn()
		{
			return Cache[19465] ?? DecodeString(19465, 791579, 0);
		}

		public static string CJo()
		{
			return Cache[19466] ?? DecodeString(19466, 791579, 0);
		}

		public static string CJp()
		{
			return Cache[19467] ?? DecodeString(19467, 791579, 0);
		}

		public static string CJq()
		{
			return Cache[19468] ?? DecodeString(19468, 791579, 0);
		}

		public static string CJr()
		{
			return Cache[19469] ?? DecodeString(19469, 791579, 0);
		}

		public static string CJs()
		{
			return Cache[19470] ?? DecodeString(19470, 791579, 0);
		}

		public static string CJt()
		{
			return Cache[19471] ?? DecodeString(19471, 791579, 0);
		}

		public static string CJu()
		{
			return Cache[19472] ?? DecodeString(19472, 791579, 0);
		}

		public static string CJv()
		{
			return Cache[19473] ?? DecodeString(19473, 791579, 0);
		}

		public static string CJw()
		{
			return Cache[19474] ?? DecodeString(19474, 791579, 0);
		}

		public static string CJx()
		{
			return Cache[19475] ?? DecodeString(19475, 791579, 0);
		}

		public static string CJy()
		{
			return Cache[19476] ?? DecodeString(19476, 791579, 0);
		}

		public static string CJz()
		{
			return Cache[19477] ?? DecodeString(19477, 791579, 0);
		}

		public static string CKC()
		{
			return Cache[19478] ?? DecodeString(19478, 791579, 0);
		}

		public static string CKD()
		{
			return Cache[19479] ?? DecodeString(19479, 791579, 0);
		}

		public static string CKE()
		{
			return Cache[19480] ?? DecodeString(19480, 791579, 0);
		}

		public static string CKF()
		{
			return Cache[19481] ?? DecodeString(19481, 791579, 0);
		}

		public static string CKG()
		{
			return Cache[19482] ?? DecodeString(19482, 791579, 0);
		}

		public static string CKH()
		{
			return Cache[19483] ?? DecodeString(19483, 791579, 0);
		}

		public static string CKI()
		{
			return Cache[19484] ?? DecodeString(19484, 791579, 0);
		}

		public static string CKM()
		{
			return Cache[19485] ?? DecodeString(19485, 791579, 0);
		}

		public static string CKQ()
		{
			return Cache[19486] ?? DecodeString(19486, 791579, 0);
		}

		public static string CKR()
		{
			return Cache[19487] ?? DecodeString(19487, 791579, 0);
		}

		public static string CKT()
		{
			return Cache[19488] ?? DecodeString(19488, 791579, 0);
		}

		public static string CKU()
		{
			return Cache[19489] ?? DecodeString(19489, 791579, 0);
		}

		public static string CKZ()
		{
			return Cache[19490] ?? DecodeString(19490, 791579, 0);
		}

		public static string CKa()
		{
			return Cache[19491] ?? DecodeString(19491, 791579, 0);
		}

		public static string CKc()
		{
			return Cache[19492] ?? DecodeString(19492, 791579, 0);
		}

		public static string CKd()
		{
			return Cache[19493] ?? DecodeString(19493, 791579, 0);
		}

		public static string CKe()
		{
			return Cache[19494] ?? DecodeString(19494, 791579, 0);
		}

		public static string CKf()
		{
			return Cache[19495] ?? DecodeString(19495, 791579, 0);
		}

		public static string CKg()
		{
			return Cache[19496] ?? DecodeString(19496, 791579, 0);
		}

		public static string CKh()
		{
			return Cache[19497] ?? DecodeString(19497, 791579, 0);
		}

		public static string CKi()
		{
			return Cache[19498] ?? DecodeString(19498, 791579, 0);
		}

		public static string CKp()
		{
			return Cache[19499] ?? DecodeString(19499, 791579, 0);
		}

		public static string CKq()
		{
			return Cache[19500] ?? DecodeString(19500, 791579, 0);
		}

		public static string CKs()
		{
			return Cache[19501] ?? DecodeString(19501, 791579, 0);
		}

		public static string CKt()
		{
			return Cache[19502] ?? DecodeString(19502, 791579, 0);
		}

		public static string CLD()
		{
			return Cache[19503] ?? DecodeString(19503, 791579, 0);
		}

		public static string CLE()
		{
			return Cache[19504] ?? DecodeString(19504, 791579, 0);
		}

		public static string CLK()
		{
			return Cache[19505] ?? DecodeString(19505, 791579, 0);
		}

		public static string CLL()
		{
			return Cache[19506] ?? DecodeString(19506, 791579, 0);
		}

		public static string CLM()
		{
			return Cache[19507] ?? DecodeString(19507, 791579, 0);
		}

		public static string CLN()
		{
			return Cache[19508] ?? DecodeString(19508, 791579, 0);
		}

		public static string CLR()
		{
			return Cache[19509] ?? DecodeString(19509, 791579, 0);
		}

		public static string CLS()
		{
			return Cache[19510] ?? DecodeString(19510, 791579, 0);
		}

		public static string CLT()
		{
			return Cache[19511] ?? DecodeString(19511, 791579, 0);
		}

		public static string CLU()
		{
			return Cache[19512] ?? DecodeString(19512, 791579, 0);
		}

		public static string CLV()
		{
			return Cache[19513] ?? DecodeString(19513, 791579, 0);
		}

		public static string CLW()
		{
			return Cache[19514] ?? DecodeString(19514, 791579, 0);
		}

		public static string CLX()
		{
			return Cache[19515] ?? DecodeString(19515, 791579, 0);
		}

		public static string CLY()
		{
			return Cache[19516] ?? DecodeString(19516, 791579, 0);
		}

		public static string CLZ()
		{
			return Cache[19517] ?? DecodeString(19517, 791579, 0);
		}

		public static string CLc()
		{
			return Cache[19518] ?? DecodeString(19518, 791579, 0);
		}

		public static string CLd()
		{
			return Cache[19519] ?? DecodeString(19519, 791579, 0);
		}

		public static string CLe()
		{
			return Cache[19520] ?? DecodeString(19520, 791579, 0);
		}

		public static string CLk()
		{
			return Cache[19521] ?? DecodeString(19521, 791579, 0);
		}

		public static string CLl()
		{
			return Cache[19522] ?? DecodeString(19522, 791579, 0);
		}

		public static string CLm()
		{
			return Cache[19523] ?? DecodeString(19523, 791579, 0);
		}

		public static string CLn()
		{
			return Cache[19524] ?? DecodeString(19524, 791579, 0);
		}

		public static string CLq()
		{
			return Cache[19525] ?? DecodeString(19525, 791579, 0);
		}

		public static string CLr()
		{
			return Cache[19526] ?? DecodeString(19526, 791579, 0);
		}

		public static string CLs()
		{
			return Cache[19527] ?? DecodeString(19527, 791579, 0);
		}

		public static string CLt()
		{
			return Cache[19528] ?? DecodeString(19528, 791579, 0);
		}

		public static string CLu()
		{
			return Cache[19529] ?? DecodeString(19529, 791579, 0);
		}

		public static string CLv()
		{
			return Cache[19530] ?? DecodeString(19530, 791579, 0);
		}

		public static string CLw()
		{
			return Cache[19531] ?? DecodeString(19531, 791579, 0);
		}

		public static string CLx()
		{
			return Cache[19532] ?? DecodeString(19532, 791579, 0);
		}

		public static string CLy()
		{
			return Cache[19533] ?? DecodeString(19533, 791579, 0);
		}

		public static string CLz()
		{
			return Cache[19534] ?? DecodeString(19534, 791579, 0);
		}

		public static string CMA()
		{
			return Cache[19535] ?? DecodeString(19535, 791579, 0);
		}

		public static string CMB()
		{
			return Cache[19536] ?? DecodeString(19536, 791579, 0);
		}

		public static string CMC()
		{
			return Cache[19537] ?? DecodeString(19537, 791579, 0);
		}

		public static string CMD()
		{
			return Cache[19538] ?? DecodeString(19538, 791579, 0);
		}

		public static string CME()
		{
			return Cache[19539] ?? DecodeString(19539, 791579, 0);
		}

		public static string CMF()
		{
			return Cache[19540] ?? DecodeString(19540, 791579, 0);
		}

		public static string CMG()
		{
			return Cache[19541] ?? DecodeString(19541, 791579, 0);
		}

		public static string CMH()
		{
			return Cache[19542] ?? DecodeString(19542, 791579, 0);
		}

		public static string CMI()
		{
			return Cache[19543] ?? DecodeString(19543, 791579, 0);
		}

		public static string CMJ()
		{
			return Cache[19544] ?? DecodeString(19544, 791579, 0);
		}

		public static string CMK()
		{
			return Cache[19545] ?? DecodeString(19545, 791579, 0);
		}

		public static string CMM()
		{
			return Cache[19546] ?? DecodeString(19546, 791579, 0);
		}

		public static string CMP()
		{
			return Cache[19547] ?? DecodeString(19547, 791579, 0);
		}

		public static string CMQ()
		{
			return Cache[19548] ?? DecodeString(19548, 791579, 0);
		}

		public static string CMV()
		{
			return Cache[19549] ?? DecodeString(19549, 791579, 0);
		}

		public static string CMW()
		{
			return Cache[19550] ?? DecodeString(19550, 791579, 0);
		}

		public static string CMY()
		{
			return Cache[19551] ?? DecodeString(19551, 791579, 0);
		}

		public static string CMZ()
		{
			return Cache[19552] ?? DecodeString(19552, 791579, 0);
		}

		public static string CMa()
		{
			return Cache[19553] ?? DecodeString(19553, 791579, 0);
		}

		public static string CMb()
		{
			return Cache[19554] ?? DecodeString(19554, 791579, 0);
		}

		public static string CMc()
		{
			return Cache[19555] ?? DecodeString(19555, 791579, 0);
		}

		public static string CMd()
		{
			return Cache[19556] ?? DecodeString(19556, 791579, 0);
		}

		public static string CMe()
		{
			return Cache[19557] ?? DecodeString(19557, 791579, 0);
		}

		public static string CMg()
		{
			return Cache[19558] ?? DecodeString(19558, 791579, 0);
		}

		public static string CMh()
		{
			return Cache[19559] ?? DecodeString(19559, 791579, 0);
		}

		public static string CMi()
		{
			return Cache[19560] ?? DecodeString(19560, 791579, 0);
		}

		public static string CMj()
		{
			return Cache[19561] ?? DecodeString(19561, 791579, 0);
		}

		public static string CMp()
		{
			return Cache[19562] ?? DecodeString(19562, 791579, 0);
		}

		public static string CMq()
		{
			return Cache[19563] ?? DecodeString(19563, 791579, 0);
		}

		public static string CMv()
		{
			return Cache[19564] ?? DecodeString(19564, 791579, 0);
		}

		public static string CMx()
		{
			return Cache[19565] ?? DecodeString(19565, 791579, 0);
		}

		public static string CMz()
		{
			return Cache[19566] ?? DecodeString(19566, 791579, 0);
		}

		public static string CNw()
		{
			return Cache[19567] ?? DecodeString(19567, 791579, 0);
		}

		public static string COA()
		{
			return Cache[19568] ?? DecodeString(19568, 791579, 0);
		}

		public static string COB()
		{
			return Cache[19569] ?? DecodeString(19569, 791579, 0);
		}

		public static string COC()
		{
			return Cache[19570] ?? DecodeString(19570, 791579, 0);
		}

		public static string COD()
		{
			return Cache[19571] ?? DecodeString(19571, 791579, 0);
		}

		public static string COE()
		{
			return Cache[19572] ?? DecodeString(19572, 791579, 0);
		}

		public static string COF()
		{
			return Cache[19573] ?? DecodeString(19573, 791579, 0);
		}

		public static string COG()
		{
			return Cache[19574] ?? DecodeString(19574, 791579, 0);
		}

		public static string COH()
		{
			return Cache[19575] ?? DecodeString(19575, 791579, 0);
		}

		public static string COI()
		{
			return Cache[19576] ?? DecodeString(19576, 791579, 0);
		}

		public static string COJ()
		{
			return Cache[19577] ?? DecodeString(19577, 791579, 0);
		}

		public static string COK()
		{
			return Cache[19578] ?? DecodeString(19578, 791579, 0);
		}

		public static string COL()
		{
			return Cache[19579] ?? DecodeString(19579, 791579, 0);
		}

		public static string COM()
		{
			return Cache[19580] ?? DecodeString(19580, 791579, 0);
		}

		public static string CON()
		{
			return Cache[19581] ?? DecodeString(19581, 791579, 0);
		}

		public static string COO()
		{
			return Cache[19582] ?? DecodeString(19582, 791579, 0);
		}

		public static string COP()
		{
			return Cache[19583] ?? DecodeString(19583, 791579, 0);
		}

		public static string COQ()
		{
			return Cache[19584] ?? DecodeString(19584, 791579, 0);
		}

		public static string COR()
		{
			return Cache[19585] ?? DecodeString(19585, 791579, 0);
		}

		public static string COS()
		{
			return Cache[19586] ?? DecodeString(19586, 791579, 0);
		}

		public static string COT()
		{
			return Cache[19587] ?? DecodeString(19587, 791579, 0);
		}

		public static string COU()
		{
			return Cache[19588] ?? DecodeString(19588, 791579, 0);
		}

		public static string COV()
		{
			return Cache[19589] ?? DecodeString(19589, 791579, 0);
		}

		public static string COW()
		{
			return Cache[19590] ?? DecodeString(19590, 791579, 0);
		}

		public static string COX()
		{
			return Cache[19591] ?? DecodeString(19591, 791579, 0);
		}

		public static string COY()
		{
			return Cache[19592] ?? DecodeString(19592, 791579, 0);
		}

		public static string COZ()
		{
			return Cache[19593] ?? DecodeString(19593, 791579, 0);
		}

		public static string COa()
		{
			return Cache[19594] ?? DecodeString(19594, 791579, 0);
		}

		public static string COb()
		{
			return Cache[19595] ?? DecodeString(19595, 791579, 0);
		}

		public static string COc()
		{
			return Cache[19596] ?? DecodeString(19596, 791579, 0);
		}

		public static string COd()
		{
			return Cache[19597] ?? DecodeString(19597, 791579, 0);
		}

		public static string COe()
		{
			return Cache[19598] ?? DecodeString(19598, 791579, 0);
		}

		public static string COf()
		{
			return Cache[19599] ?? DecodeString(19599, 791579, 0);
		}

		public static string COg()
		{
			return Cache[19600] ?? DecodeString(19600, 791579, 0);
		}

		public static string COh()
		{
			return Cache[19601] ?? DecodeString(19601, 791579, 0);
		}

		public static string COi()
		{
			return Cache[19602] ?? DecodeString(19602, 791579, 0);
		}

		public static string COj()
		{
			return Cache[19603] ?? DecodeString(19603, 791579, 0);
		}

		public static string COk()
		{
			return Cache[19604] ?? DecodeString(19604, 791579, 0);
		}

		public static string COl()
		{
			return Cache[19605] ?? DecodeString(19605, 791579, 0);
		}

		public static string COm()
		{
			return Cache[19606] ?? DecodeString(19606, 791579, 0);
		}

		public static string COn()
		{
			return Cache[19607] ?? DecodeString(19607, 791579, 0);
		}

		public static string COo()
		{
			return Cache[19608] ?? DecodeString(19608, 791579, 0);
		}

		public static string COp()
		{
			return Cache[19609] ?? DecodeString(19609, 791579, 0);
		}

		public static string COq()
		{
			return Cache[19610] ?? DecodeString(19610, 791579, 0);
		}

		public static string COr()
		{
			return Cache[19611] ?? DecodeString(19611, 791579, 0);
		}

		public static string COs()
		{
			return Cache[19612] ?? DecodeString(19612, 791579, 0);
		}

		public static string COt()
		{
			return Cache[19613] ?? DecodeString(19613, 791579, 0);
		}

		public static string COu()
		{
			return Cache[19614] ?? DecodeString(19614, 791579, 0);
		}

		public static string COv()
		{
			return Cache[19615] ?? DecodeString(19615, 791579, 0);
		}

		public static string COw()
		{
			return Cache[19616] ?? DecodeString(19616, 791579, 0);
		}

		public static string COx()
		{
			return Cache[19617] ?? DecodeString(19617, 791579, 0);
		}

		public static string COy()
		{
			return Cache[19618] ?? DecodeString(19618, 791579, 0);
		}

		public static string COz()
		{
			return Cache[19619] ?? DecodeString(19619, 791579, 0);
		}

		public static string CPA()
		{
			return Cache[19620] ?? DecodeString(19620, 791579, 0);
		}

		public static string CPB()
		{
			return Cache[19621] ?? DecodeString(19621, 791579, 0);
		}

		public static string CPC()
		{
			return Cache[19622] ?? DecodeString(19622, 791579, 0);
		}

		public static string CPD()
		{
			return Cache[19623] ?? DecodeString(19623, 791579, 0);
		}

		public static string CPE()
		{
			return Cache[19624] ?? DecodeString(19624, 791579, 0);
		}

		public static string CPF()
		{
			return Cache[19625] ?? DecodeString(19625, 791579, 0);
		}

		public static string CPG()
		{
			return Cache[19626] ?? DecodeString(19626, 791579, 0);
		}

		public static string CPH()
		{
			return Cache[19627] ?? DecodeString(19627, 791579, 0);
		}

		public static string CPI()
		{
			return Cache[19628] ?? DecodeString(19628, 791579, 0);
		}

		public static string CPJ()
		{
			return Cache[19629] ?? DecodeString(19629, 791579, 0);
		}

		public static string CPK()
		{
			return Cache[19630] ?? DecodeString(19630, 791579, 0);
		}

		public static string CPL()
		{
			return Cache[19631] ?? DecodeString(19631, 791579, 0);
		}

		public static string CPM()
		{
			return Cache[19632] ?? DecodeString(19632, 791579, 0);
		}

		public static string CPN()
		{
			return Cache[19633] ?? DecodeString(19633, 791579, 0);
		}

		public static string CPO()
		{
			return Cache[19634] ?? DecodeString(19634, 791579, 0);
		}

		public static string CPP()
		{
			return Cache[19635] ?? DecodeString(19635, 791579, 0);
		}

		public static string CPR()
		{
			return Cache[19636] ?? DecodeString(19636, 791579, 0);
		}

		public static string CPS()
		{
			return Cache[19637] ?? DecodeString(19637, 791579, 0);
		}

		public static string CPX()
		{
			return Cache[19638] ?? DecodeString(19638, 791579, 0);
		}

		public static string CPa()
		{
			return Cache[19639] ?? DecodeString(19639, 791579, 0);
		}

		public static string CPb()
		{
			return Cache[19640] ?? DecodeString(19640, 791579, 0);
		}

		public static string CPc()
		{
			return Cache[19641] ?? DecodeString(19641, 791579, 0);
		}

		public static string CPd()
		{
			return Cache[19642] ?? DecodeString(19642, 791579, 0);
		}

		public static string CPe()
		{
			return Cache[19643] ?? DecodeString(19643, 791579, 0);
		}

		public static string CPf()
		{
			return Cache[19644] ?? DecodeString(19644, 791579, 0);
		}

		public static string CPg()
		{
			return Cache[19645] ?? DecodeString(19645, 791579, 0);
		}

		public static string CPh()
		{
			return Cache[19646] ?? DecodeString(19646, 791579, 0);
		}

		public static string CPi()
		{
			return Cache[19647] ?? DecodeString(19647, 791579, 0);
		}

		public static string CPj()
		{
			return Cache[19648] ?? DecodeString(19648, 791579, 0);
		}

		public static string CPk()
		{
			return Cache[19649] ?? DecodeString(19649, 791579, 0);
		}

		public static string CPl()
		{
			return Cache[19650] ?? DecodeString(19650, 791579, 0);
		}

		public static string CPm()
		{
			return Cache[19651] ?? DecodeString(19651, 791579, 0);
		}

		public static string CPn()
		{
			return Cache[19652] ?? DecodeString(19652, 791579, 0);
		}

		public static string CPo()
		{
			return Cache[19653] ?? DecodeString(19653, 791579, 0);
		}

		public static string CPp()
		{
			return Cache[19654] ?? DecodeString(19654, 791579, 0);
		}

		public static string CPq()
		{
			return Cache[19655] ?? DecodeString(19655, 791579, 0);
		}

		public static string CQu()
		{
			return Cache[19656] ?? DecodeString(19656, 791579, 0);
		}

		public static string CRF()
		{
			return Cache[19657] ?? DecodeString(19657, 791579, 0);
		}

		public static string CRG()
		{
			return Cache[19658] ?? DecodeString(19658, 791579, 0);
		}

		public static string CRH()
		{
			return Cache[19659] ?? DecodeString(19659, 791579, 0);
		}

		public static string CRI()
		{
			return Cache[19660] ?? DecodeString(19660, 791579, 0);
		}

		public static string CRJ()
		{
			return Cache[19661] ?? DecodeString(19661, 791579, 0);
		}

		public static string CRK()
		{
			return Cache[19662] ?? DecodeString(19662, 791579, 0);
		}

		public static string CRL()
		{
			return Cache[19663] ?? DecodeString(19663, 791579, 0);
		}

		public static string CRM()
		{
			return Cache[19664] ?? DecodeString(19664, 791579, 0);
		}

		public static string CRN()
		{
			return Cache[19665] ?? DecodeString(19665, 791579, 0);
		}

		public static string CRO()
		{
			return Cache[19666] ?? DecodeString(19666, 791579, 0);
		}

		public static string CRP()
		{
			return Cache[19667] ?? DecodeString(19667, 791579, 0);
		}

		public static string CRQ()
		{
			return Cache[19668] ?? DecodeString(19668, 791579, 0);
		}

		public static string CRR()
		{
			return Cache[19669] ?? DecodeString(19669, 791579, 0);
		}

		public static string CRS()
		{
			return Cache[19670] ?? DecodeString(19670, 791579, 0);
		}

		public static string CRT()
		{
			return Cache[19671] ?? DecodeString(19671, 791579, 0);
		}

		public static string CRe()
		{
			return Cache[19672] ?? DecodeString(19672, 791579, 0);
		}

		public static string CRf()
		{
			return Cache[19673] ?? DecodeString(19673, 791579, 0);
		}

		public static string CRg()
		{
			return Cache[19674] ?? DecodeString(19674, 791579, 0);
		}

		public static string CRh()
		{
			return Cache[19675] ?? DecodeString(19675, 791579, 0);
		}

		public static string CRi()
		{
			return Cache[19676] ?? DecodeString(19676, 791579, 0);
		}

		public static string CRj()
		{
			return Cache[19677] ?? DecodeString(19677, 791579, 0);
		}

		public static string CRk()
		{
			return Cache[19678] ?? DecodeString(19678, 791579, 0);
		}

		public static string CRl()
		{
			return Cache[19679] ?? DecodeString(19679, 791579, 0);
		}

		public static string CRm()
		{
			return Cache[19680] ?? DecodeString(19680, 791579, 0);
		}

		public static string CRn()
		{
			return Cache[19681] ?? DecodeString(19681, 791579, 0);
		}

		public static string CRo()
		{
			return Cache[19682] ?? DecodeString(19682, 791579, 0);
		}

		public static string CRp()
		{
			return Cache[19683] ?? DecodeString(19683, 791579, 0);
		}

		public static string CRq()
		{
			return Cache[19684] ?? DecodeString(19684, 791579, 0);
		}

		public static string CRr()
		{
			return Cache[19685] ?? DecodeString(19685, 791579, 0);
		}

		public static string CRs()
		{
			return Cache[19686] ?? DecodeString(19686, 791579, 0);
		}

		public static string CRt()
		{
			return Cache[19687] ?? DecodeString(19687, 791579, 0);
		}

		public static string CRx()
		{
			return Cache[19688] ?? DecodeString(19688, 791579, 0);
		}

		public static string CRz()
		{
			return Cache[19689] ?? DecodeString(19689, 791579, 0);
		}

		public static string CSF()
		{
			return Cache[19690] ?? DecodeString(19690, 791579, 0);
		}

		public static string CSG()
		{
			return Cache[19691] ?? DecodeString(19691, 791579, 0);
		}

		public static string CSH()
		{
			return Cache[19692] ?? DecodeString(19692, 791579, 0);
		}

		public static string CSI()
		{
			return Cache[19693] ?? DecodeString(19693, 791579, 0);
		}

		public static string CSJ()
		{
			return Cache[19694] ?? DecodeString(19694, 791579, 0);
		}

		public static string CSK()
		{
			return Cache[19695] ?? DecodeString(19695, 791579, 0);
		}

		public static string CSL()
		{
			return Cache[19696] ?? DecodeString(19696, 791579, 0);
		}

		public static string CSM()
		{
			return Cache[19697] ?? DecodeString(19697, 791579, 0);
		}

		public static string CSN()
		{
			return Cache[19698] ?? DecodeString(19698, 791579, 0);
		}

		public static string CSO()
		{
			return Cache[19699] ?? DecodeString(19699, 791579, 0);
		}

		public static string CSP()
		{
			return Cache[19700] ?? DecodeString(19700, 791579, 0);
		}

		public static string CSQ()
		{
			return Cache[19701] ?? DecodeString(19701, 791579, 0);
		}

		public static string CSR()
		{
			return Cache[19702] ?? DecodeString(19702, 791579, 0);
		}

		public static string CSS()
		{
			return Cache[19703] ?? DecodeString(19703, 791579, 0);
		}

		public static string CST()
		{
			return Cache[19704] ?? DecodeString(19704, 791579, 0);
		}

		public static string CSU()
		{
			return Cache[19705] ?? DecodeString(19705, 791579, 0);
		}

		public static string CSf()
		{
			return Cache[19706] ?? DecodeString(19706, 791579, 0);
		}

		public static string CSg()
		{
			return Cache[19707] ?? DecodeString(19707, 791579, 0);
		}

		public static string CSh()
		{
			return Cache[19708] ?? DecodeString(19708, 791579, 0);
		}

		public static string CSi()
		{
			return Cache[19709] ?? DecodeString(19709, 791579, 0);
		}

		public static string CSj()
		{
			return Cache[19710] ?? DecodeString(19710, 791579, 0);
		}

		public static string CSk()
		{
			return Cache[19711] ?? DecodeString(19711, 791579, 0);
		}

		public static string CSl()
		{
			return Cache[19712] ?? DecodeString(19712, 791579, 0);
		}

		public static string CSm()
		{
			return Cache[19713] ?? DecodeString(19713, 791579, 0);
		}

		public static string CSn()
		{
			return Cache[19714] ?? DecodeString(19714, 791579, 0);
		}

		public static string CSo()
		{
			return Cache[19715] ?? DecodeString(19715, 791579, 0);
		}

		public static string CSp()
		{
			return Cache[19716] ?? DecodeString(19716, 791579, 0);
		}

		public static string CSq()
		{
			return Cache[19717] ?? DecodeString(19717, 791579, 0);
		}

		public static string CSr()
		{
			return Cache[19718] ?? DecodeString(19718, 791579, 0);
		}

		public static string CSs()
		{
			return Cache[19719] ?? DecodeString(19719, 791579, 0);
		}

		public static string CSu()
		{
			return Cache[19720] ?? DecodeString(19720, 791579, 0);
		}

		public static string CTC()
		{
			return Cache[19721] ?? DecodeString(19721, 791579, 0);
		}

		public static string CTH()
		{
			return Cache[19722] ?? DecodeString(19722, 791579, 0);
		}

		public static string CTL()
		{
			return Cache[19723] ?? DecodeString(19723, 791579, 0);
		}

		public static string CTM()
		{
			return Cache[19724] ?? DecodeString(19724, 791579, 0);
		}

		public static string CTN()
		{
			return Cache[19725] ?? DecodeString(19725, 791579, 0);
		}

		public static string CTO()
		{
			return Cache[19726] ?? DecodeString(19726, 791579, 0);
		}

		public static string CTP()
		{
			return Cache[19727] ?? DecodeString(19727, 791579, 0);
		}

		public static string CTQ()
		{
			return Cache[19728] ?? DecodeString(19728, 791579, 0);
		}

		public static string CTR()
		{
			return Cache[19729] ?? DecodeString(19729, 791579, 0);
		}

		public static string CTS()
		{
			return Cache[19730] ?? DecodeString(19730, 791579, 0);
		}

		public static string CTT()
		{
			return Cache[19731] ?? DecodeString(19731, 791579, 0);
		}

		public static string CTU()
		{
			return Cache[19732] ?? DecodeString(19732, 791579, 0);
		}

		public static string CTV()
		{
			return Cache[19733] ?? DecodeString(19733, 791579, 0);
		}

		public static string CTW()
		{
			return Cache[19734] ?? DecodeString(19734, 791579, 0);
		}

		public static string CTX()
		{
			return Cache[19735] ?? DecodeString(19735, 791579, 0);
		}

		public static string CTY()
		{
			return Cache[19736] ?? DecodeString(19736, 791579, 0);
		}

		public static string CTZ()
		{
			return Cache[19737] ?? DecodeString(19737, 791579, 0);
		}

		public static string CTa()
		{
			return Cache[19738] ?? DecodeString(19738, 791579, 0);
		}

		public static string CTe()
		{
			return Cache[19739] ?? DecodeString(19739, 791579, 0);
		}

		public static string CTg()
		{
			return Cache[19740] ?? DecodeString(19740, 791579, 0);
		}

		public static string CTl()
		{
			return Cache[19741] ?? DecodeString(19741, 791579, 0);
		}

		public static string CTm()
		{
			return Cache[19742] ?? DecodeString(19742, 791579, 0);
		}

		public static string CTn()
		{
			return Cache[19743] ?? DecodeString(19743, 791579, 0);
		}

		public static string CTo()
		{
			return Cache[19744] ?? DecodeString(19744, 791579, 0);
		}

		public static string CTp()
		{
			return Cache[19745] ?? DecodeString(19745, 791579, 0);
		}

		public static string CTq()
		{
			return Cache[19746] ?? DecodeString(19746, 791579, 0);
		}

		public static string CTr()
		{
			return Cache[19747] ?? DecodeString(19747, 791579, 0);
		}

		public static string CTs()
		{
			return Cache[19748] ?? DecodeString(19748, 791579, 0);
		}

		public static string CTt()
		{
			return Cache[19749] ?? DecodeString(19749, 791579, 0);
		}

		public static string CTu()
		{
			return Cache[19750] ?? DecodeString(19750, 791579, 0);
		}

		public static string CTv()
		{
			return Cache[19751] ?? DecodeString(19751, 791579, 0);
		}

		public static string CTw()
		{
			return Cache[19752] ?? DecodeString(19752, 791579, 0);
		}

		public static string CTx()
		{
			return Cache[19753] ?? DecodeString(19753, 791579, 0);
		}

		public static string CTy()
		{
			return Cache[19754] ?? DecodeString(19754, 791579, 0);
		}

		public static string CTz()
		{
			return Cache[19755] ?? DecodeString(19755, 791579, 0);
		}

		public static string CUA()
		{
			return Cache[19756] ?? DecodeString(19756, 791579, 0);
		}

		public static string CUB()
		{
			return Cache[19757] ?? DecodeString(19757, 791579, 0);
		}

		public static string CUC()
		{
			return Cache[19758] ?? DecodeString(19758, 791579, 0);
		}

		public static string CUD()
		{
			return Cache[19759] ?? DecodeString(19759, 791579, 0);
		}

		public static string CUE()
		{
			return Cache[19760] ?? DecodeString(19760, 791579, 0);
		}

		public static string CUF()
		{
			return Cache[19761] ?? DecodeString(19761, 791579, 0);
		}

		public static string CUG()
		{
			return Cache[19762] ?? DecodeString(19762, 791579, 0);
		}

		public static string CUH()
		{
			return Cache[19763] ?? DecodeString(19763, 791579, 0);
		}

		public static string CUI()
		{
			return Cache[19764] ?? DecodeString(19764, 791579, 0);
		}

		public static string CUJ()
		{
			return Cache[19765] ?? DecodeString(19765, 791579, 0);
		}

		public static string CUK()
		{
			return Cache[19766] ?? DecodeString(19766, 791579, 0);
		}

		public static string CUL()
		{
			return Cache[19767] ?? DecodeString(19767, 791579, 0);
		}

		public static string CUM()
		{
			return Cache[19768] ?? DecodeString(19768, 791579, 0);
		}

		public static string CUN()
		{
			return Cache[19769] ?? DecodeString(19769, 791579, 0);
		}

		public static string CUO()
		{
			return Cache[19770] ?? DecodeString(19770, 791579, 0);
		}

		public static string CUP()
		{
			return Cache[19771] ?? DecodeString(19771, 791579, 0);
		}

		public static string CUQ()
		{
			return Cache[19772] ?? DecodeString(19772, 791579, 0);
		}

		public static string CUR()
		{
			return Cache[19773] ?? DecodeString(19773, 791579, 0);
		}

		public static string CUS()
		{
			return Cache[19774] ?? DecodeString(19774, 791579, 0);
		}

		public static string CUT()
		{
			return Cache[19775] ?? DecodeString(19775, 791579, 0);
		}

		public static string CUU()
		{
			return Cache[19776] ?? DecodeString(19776, 791579, 0);
		}

		public static string CUV()
		{
			return Cache[19777] ?? DecodeString(19777, 791579, 0);
		}

		public static string CUW()
		{
			return Cache[19778] ?? DecodeString(19778, 791579, 0);
		}

		public static string CUX()
		{
			return Cache[19779] ?? DecodeString(19779, 791579, 0);
		}

		public static string CUY()
		{
			return Cache[19780] ?? DecodeString(19780, 791579, 0);
		}

		public static string CUZ()
		{
			return Cache[19781] ?? DecodeString(19781, 791579, 0);
		}

		public static string CUa()
		{
			return Cache[19782] ?? DecodeString(19782, 791579, 0);
		}

		public static string CUb()
		{
			return Cache[19783] ?? DecodeString(19783, 791579, 0);
		}

		public static string CUc()
		{
			return Cache[19784] ?? DecodeString(19784, 791579, 0);
		}

		public static string CUd()
		{
			return Cache[19785] ?? DecodeString(19785, 791579, 0);
		}

		public static string CUe()
		{
			return Cache[19786] ?? DecodeString(19786, 791579, 0);
		}

		public static string CUf()
		{
			return Cache[19787] ?? DecodeString(19787, 791579, 0);
		}

		public static string CUg()
		{
			return Cache[19788] ?? DecodeString(19788, 791579, 0);
		}

		public static string CUh()
		{
			return Cache[19789] ?? DecodeString(19789, 791579, 0);
		}

		public static string CUi()
		{
			return Cache[19790] ?? DecodeString(19790, 791579, 0);
		}

		public static string CUj()
		{
			return Cache[19791] ?? DecodeString(19791, 791579, 0);
		}

		public static string CUk()
		{
			return Cache[19792] ?? DecodeString(19792, 791579, 0);
		}

		public static string CUl()
		{
			return Cache[19793] ?? DecodeString(19793, 791579, 0);
		}

		public static string CUm()
		{
			return Cache[19794] ?? DecodeString(19794, 791579, 0);
		}

		public static string CUn()
		{
			return Cache[19795] ?? DecodeString(19795, 791579, 0);
		}

		public static string CUo()
		{
			return Cache[19796] ?? DecodeString(19796, 791579, 0);
		}

		public static string CUp()
		{
			return Cache[19797] ?? DecodeString(19797, 791579, 0);
		}

		public static string CUq()
		{
			return Cache[19798] ?? DecodeString(19798, 791579, 0);
		}

		public static string CUr()
		{
			return Cache[19799] ?? DecodeString(19799, 791579, 0);
		}

		public static string CUs()
		{
			return Cache[19800] ?? DecodeString(19800, 791579, 0);
		}

		public static string CUt()
		{
			return Cache[19801] ?? DecodeString(19801, 791579, 0);
		}

		public static string CUu()
		{
			return Cache[19802] ?? DecodeString(19802, 791579, 0);
		}

		public static string CUv()
		{
			return Cache[19803] ?? DecodeString(19803, 791579, 0);
		}

		public static string CUw()
		{
			return Cache[19804] ?? DecodeString(19804, 791579, 0);
		}

		public static string CUx()
		{
			return Cache[19805] ?? DecodeString(19805, 791579, 0);
		}

		public static string CUy()
		{
			return Cache[19806] ?? DecodeString(19806, 791579, 0);
		}

		public static string CUz()
		{
			return Cache[19807] ?? DecodeString(19807, 791579, 0);
		}

		public static string CVA()
		{
			return Cache[19808] ?? DecodeString(19808, 791579, 0);
		}

		public static string CVB()
		{
			return Cache[19809] ?? DecodeString(19809, 791579, 0);
		}

		public static string CVC()
		{
			return Cache[19810] ?? DecodeString(19810, 791579, 0);
		}

		public static string CVD()
		{
			return Cache[19811] ?? DecodeString(19811, 791579, 0);
		}

		public static string CVE()
		{
			return Cache[19812] ?? DecodeString(19812, 791579, 0);
		}

		public static string CVF()
		{
			return Cache[19813] ?? DecodeString(19813, 791579, 0);
		}

		public static string CVG()
		{
			return Cache[19814] ?? DecodeString(19814, 791579, 0);
		}

		public static string CVH()
		{
			return Cache[19815] ?? DecodeString(19815, 791579, 0);
		}

		public static string CVI()
		{
			return Cache[19816] ?? DecodeString(19816, 791579, 0);
		}

		public static string CVJ()
		{
			return Cache[19817] ?? DecodeString(19817, 791579, 0);
		}

		public static string CVK()
		{
			return Cache[19818] ?? DecodeString(19818, 791579, 0);
		}

		public static string CVL()
		{
			return Cache[19819] ?? DecodeString(19819, 791579, 0);
		}

		public static string CVM()
		{
			return Cache[19820] ?? DecodeString(19820, 791579, 0);
		}

		public static string CVN()
		{
			return Cache[19821] ?? DecodeString(19821, 791579, 0);
		}

		public static string CVO()
		{
			return Cache[19822] ?? DecodeString(19822, 791579, 0);
		}

		public static string CVP()
		{
			return Cache[19823] ?? DecodeString(19823, 791579, 0);
		}

		public static string CVQ()
		{
			return Cache[19824] ?? DecodeString(19824, 791579, 0);
		}

		public static string CVR()
		{
			return Cache[19825] ?? DecodeString(19825, 791579, 0);
		}

		public static string CVS()
		{
			return Cache[19826] ?? DecodeString(19826, 791579, 0);
		}

		public static string CVT()
		{
			return Cache[19827] ?? DecodeString(19827, 791579, 0);
		}

		public static string CVa()
		{
			return Cache[19828] ?? DecodeString(19828, 791579, 0);
		}

		public static string CVb()
		{
			return Cache[19829] ?? DecodeString(19829, 791579, 0);
		}

		public static string CVc()
		{
			return Cache[19830] ?? DecodeString(19830, 791579, 0);
		}

		public static string CVd()
		{
			return Cache[19831] ?? DecodeString(19831, 791579, 0);
		}

		public static string CVe()
		{
			return Cache[19832] ?? DecodeString(19832, 791579, 0);
		}

		public static string CVf()
		{
			return Cache[19833] ?? DecodeString(19833, 791579, 0);
		}

		public static string CVg()
		{
			return Cache[19834] ?? DecodeString(19834, 791579, 0);
		}

		public static string CVh()
		{
			return Cache[19835] ?? DecodeString(19835, 791579, 0);
		}

		public static string CVi()
		{
			return Cache[19836] ?? DecodeString(19836, 791579, 0);
		}

		public static string CVj()
		{
			return Cache[19837] ?? DecodeString(19837, 791579, 0);
		}

		public static string CVk()
		{
			return Cache[19838] ?? DecodeString(19838, 791579, 0);
		}

		public static string CVl()
		{
			return Cache[19839] ?? DecodeString(19839, 791579, 0);
		}

		public static string CVm()
		{
			return Cache[19840] ?? DecodeString(19840, 791579, 0);
		}

		public static string CVn()
		{
			return Cache[19841] ?? DecodeString(19841, 791579, 0);
		}

		public static string CVo()
		{
			return Cache[19842] ?? DecodeString(19842, 791579, 0);
		}

		public static string CVp()
		{
			return Cache[19843] ?? DecodeString(19843, 791579, 0);
		}

		public static string CVq()
		{
			return Cache[19844] ?? DecodeString(19844, 791579, 0);
		}

		public static string CVr()
		{
			return Cache[19845] ?? DecodeString(19845, 791579, 0);
		}

		public static string CVs()
		{
			return Cache[19846] ?? DecodeString(19846, 791579, 0);
		}

		public static string CVt()
		{
			return Cache[19847] ?? DecodeString(19847, 791579, 0);
		}

		public static string CWA()
		{
			return Cache[19848] ?? DecodeString(19848, 791579, 0);
		}

		public static string CWB()
		{
			return Cache[19849] ?? DecodeString(19849, 791579, 0);
		}

		public static string CWC()
		{
			return Cache[19850] ?? DecodeString(19850, 791579, 0);
		}

		public static string CWD()
		{
			return Cache[19851] ?? DecodeString(19851, 791579, 0);
		}

		public static string CWE()
		{
			return Cache[19852] ?? DecodeString(19852, 791579, 0);
		}

		public static string CWF()
		{
			return Cache[19853] ?? DecodeString(19853, 791579, 0);
		}

		public static string CWG()
		{
			return Cache[19854] ?? DecodeString(19854, 791579, 0);
		}

		public static string CWH()
		{
			return Cache[19855] ?? DecodeString(19855, 791579, 0);
		}

		public static string CWI()
		{
			return Cache[19856] ?? DecodeString(19856, 791579, 0);
		}

		public static string CWJ()
		{
			return Cache[19857] ?? DecodeString(19857, 791579, 0);
		}

		public static string CWK()
		{
			return Cache[19858] ?? DecodeString(19858, 791579, 0);
		}

		public static string CWL()
		{
			return Cache[19859] ?? DecodeString(19859, 791579, 0);
		}

		public static string CWM()
		{
			return Cache[19860] ?? DecodeString(19860, 791579, 0);
		}

		public static string CWN()
		{
			return Cache[19861] ?? DecodeString(19861, 791579, 0);
		}

		public static string CWO()
		{
			return Cache[19862] ?? DecodeString(19862, 791579, 0);
		}

		public static string CWW()
		{
			return Cache[19863] ?? DecodeString(19863, 791579, 0);
		}

		public static string CWX()
		{
			return Cache[19864] ?? DecodeString(19864, 791579, 0);
		}

		public static string CWY()
		{
			return Cache[19865] ?? DecodeString(19865, 791579, 0);
		}

		public static string CWZ()
		{
			return Cache[19866] ?? DecodeString(19866, 791579, 0);
		}

		public static string CWb()
		{
			return Cache[19867] ?? DecodeString(19867, 791579, 0);
		}

		public static string CWc()
		{
			return Cache[19868] ?? DecodeString(19868, 791579, 0);
		}

		public static string CWd()
		{
			return Cache[19869] ?? DecodeString(19869, 791579, 0);
		}

		public static string CWe()
		{
			return Cache[19870] ?? DecodeString(19870, 791579, 0);
		}

		public static string CWg()
		{
			return Cache[19871] ?? DecodeString(19871, 791579, 0);
		}

		public static string CWh()
		{
			return Cache[19872] ?? DecodeString(19872, 791579, 0);
		}

		public static string CWi()
		{
			return Cache[19873] ?? DecodeString(19873, 791579, 0);
		}

		public static string CWj()
		{
			return Cache[19874] ?? DecodeString(19874, 791579, 0);
		}

		public static string CWk()
		{
			return Cache[19875] ?? DecodeString(19875, 791579, 0);
		}

		public static string CWl()
		{
			return Cache[19876] ?? DecodeString(19876, 791579, 0);
		}

		public static string CWm()
		{
			return Cache[19877] ?? DecodeString(19877, 791579, 0);
		}

		public static string CWn()
		{
			return Cache[19878] ?? DecodeString(19878, 791579, 0);
		}

		public static string CWo()
		{
			return Cache[19879] ?? DecodeString(19879, 791579, 0);
		}

		public static string CWw()
		{
			return Cache[19880] ?? DecodeString(19880, 791579, 0);
		}

		public static string CWx()
		{
			return Cache[19881] ?? DecodeString(19881, 791579, 0);
		}

		public static string CWy()
		{
			return Cache[19882] ?? DecodeString(19882, 791579, 0);
		}

		public static string CWz()
		{
			return Cache[19883] ?? DecodeString(19883, 791579, 0);
		}

		public static string CXM()
		{
			return Cache[19884] ?? DecodeString(19884, 791579, 0);
		}

		public static string CXU()
		{
			return Cache[19885] ?? DecodeString(19885, 791579, 0);
		}

		public static string CXV()
		{
			return Cache[19886] ?? DecodeString(19886, 791579, 0);
		}

		public static string CXr()
		{
			return Cache[19887] ?? DecodeString(19887, 791579, 0);
		}

		public static string CXu()
		{
			return Cache[19888] ?? DecodeString(19888, 791579, 0);
		}

		public static string CXv()
		{
			return Cache[19889] ?? DecodeString(19889, 791579, 0);
		}

		public static string CYS()
		{
			return Cache[19890] ?? DecodeString(19890, 791579, 0);
		}

		public static string CYT()
		{
			return Cache[19891] ?? DecodeString(19891, 791579, 0);
		}

		public static string CYz()
		{
			return Cache[19892] ?? DecodeString(19892, 791579, 0);
		}

		public static string CZA()
		{
			return Cache[19893] ?? DecodeString(19893, 791579, 0);
		}

		public static string CZB()
		{
			return Cache[19894] ?? DecodeString(19894, 791579, 0);
		}

		public static string CZC()
		{
			return Cache[19895] ?? DecodeString(19895, 791579, 0);
		}

		public static string CZZ()
		{
			return Cache[19896] ?? DecodeString(19896, 791579, 0);
		}

		public static string CZa()
		{
			return Cache[19897] ?? DecodeString(19897, 791579, 0);
		}

		public static string CZb()
		{
			return Cache[19898] ?? DecodeString(19898, 791579, 0);
		}

		public static string CZc()
		{
			return Cache[19899] ?? DecodeString(19899, 791579, 0);
		}

		public static string CZz()
		{
			return Cache[19900] ?? DecodeString(19900, 791579, 0);
		}

		public static string CabinetPlace()
		{
			return Cache[19901] ?? DecodeString(19901, 791579, 0);
		}

		public static string CableDepthKey()
		{
			return Cache[19902] ?? DecodeString(19902, 791579, 0);
		}

		public static string CableKind1()
		{
			return Cache[19903] ?? DecodeString(19903, 791579, 0);
		}

		public static string CableKind10()
		{
			return Cache[19904] ?? DecodeString(19904, 791579, 0);
		}

		public static string CableKind2()
		{
			return Cache[19905] ?? DecodeString(19905, 791579, 0);
		}

		public static string CableKind3()
		{
			return Cache[19906] ?? DecodeString(19906, 791579, 0);
		}

		public static string CableKind4()
		{
			return Cache[19907] ?? DecodeString(19907, 791579, 0);
		}

		public static string CableKind5()
		{
			return Cache[19908] ?? DecodeString(19908, 791579, 0);
		}

		public static string CableKind6()
		{
			return Cache[19909] ?? DecodeString(19909, 791579, 0);
		}

		public static string CableKind7()
		{
			return Cache[19910] ?? DecodeString(19910, 791579, 0);
		}

		public static string CableKind8()
		{
			return Cache[19911] ?? DecodeString(19911, 791579, 0);
		}

		public static string CableKind9()
		{
			return Cache[19912] ?? DecodeString(19912, 791579, 0);
		}

		public static string CableLayerName()
		{
			return Cache[19913] ?? DecodeString(19913, 791579, 0);
		}

		public static string CableLine()
		{
			return Cache[19914] ?? DecodeString(19914, 791579, 0);
		}

		public static string CableNamePrefix()
		{
			return Cache[19915] ?? DecodeString(19915, 791579, 0);
		}

		public static string CableNameSeparator()
		{
			return Cache[19916] ?? DecodeString(19916, 791579, 0);
		}

		public static string CableNotFromRoute()
		{
			return Cache[19917] ?? DecodeString(19917, 791579, 0);
		}

		public static string CableOuter()
		{
			return Cache[19918] ?? DecodeString(19918, 791579, 0);
		}

		public static string CableRowsPrefixText()
		{
			return Cache[19919] ?? DecodeString(19919, 791579, 0);
		}

		public static string CableTableName()
		{
			return Cache[19920] ?? DecodeString(19920, 791579, 0);
		}

		public static string CableTerminationGround()
		{
			return Cache[19921] ?? DecodeString(19921, 791579, 0);
		}

		public static string CableTerminationPole()
		{
			return Cache[19922] ?? DecodeString(19922, 791579, 0);
		}

		public static string CableWorkName()
		{
			return Cache[19923] ?? DecodeString(19923, 791579, 0);
		}

		public static string CablesPluralFew()
		{
			return Cache[19924] ?? DecodeString(19924, 791579, 0);
		}

		public static string CablesPluralMany()
		{
			return Cache[19925] ?? DecodeString(19925, 791579, 0);
		}

		public static string CalcFailedText()
		{
			return Cache[19926] ?? DecodeString(19926, 791579, 0);
		}

		public static string CalcHintText()
		{
			return Cache[19927] ?? DecodeString(19927, 791579, 0);
		}

		public static string CalcKindsAll()
		{
			return Cache[19928] ?? DecodeString(19928, 791579, 0);
		}

		public static string CalcKindsLocal()
		{
			return Cache[19929] ?? DecodeString(19929, 791579, 0);
		}

		public static string CalcNoteGrowth()
		{
			return Cache[19930] ?? DecodeString(19930, 791579, 0);
		}

		public static string CalcNoteGrowthPrefix()
		{
			return Cache[19931] ?? DecodeString(19931, 791579, 0);
		}

		public static string CalcNoteNoGrowth()
		{
			return Cache[19932] ?? DecodeString(19932, 791579, 0);
		}

		public static string CalcNotePrefix()
		{
			return Cache[19933] ?? DecodeString(19933, 791579, 0);
		}

		public static string CalcNoteSuffix()
		{
			return Cache[19934] ?? DecodeString(19934, 791579, 0);
		}

		public static string CalcOperation()
		{
			return Cache[19935] ?? DecodeString(19935, 791579, 0);
		}

		public static string CancelLabel()
		{
			return Cache[19936] ?? DecodeString(19936, 791579, 0);
		}

		public static string CancelOption()
		{
			return Cache[19937] ?? DecodeString(19937, 791579, 0);
		}

		public static string CancelText()
		{
			return Cache[19938] ?? DecodeString(19938, 791579, 0);
		}

		public static string CancelledSuffix()
		{
			return Cache[19939] ?? DecodeString(19939, 791579, 0);
		}

		public static string CapitalPrefix()
		{
			return Cache[19940] ?? DecodeString(19940, 791579, 0);
		}

		public static string CaptionKeyA()
		{
			return Cache[19941] ?? DecodeString(19941, 791579, 0);
		}

		public static string CaptionKeyB()
		{
			return Cache[19942] ?? DecodeString(19942, 791579, 0);
		}

		public static string CaptionKeyC()
		{
			return Cache[19943] ?? DecodeString(19943, 791579, 0);
		}

		public static string CaptionLinesSeparator()
		{
			return Cache[19944] ?? DecodeString(19944, 791579, 0);
		}

		public static string CaptionLinesSuffix()
		{
			return Cache[19945] ?? DecodeString(19945, 791579, 0);
		}

		public static string CaptionSeparator()
		{
			return Cache[19946] ?? DecodeString(19946, 791579, 0);
		}

		public static string CardDumpPrefix()
		{
			return Cache[19947] ?? DecodeString(19947, 791579, 0);
		}

		public static string CardFieldSeparator()
		{
			return Cache[19948] ?? DecodeString(19948, 791579, 0);
		}

		public static string CardKey1()
		{
			return Cache[19949] ?? DecodeString(19949, 791579, 0);
		}

		public static string CardKey10()
		{
			return Cache[19950] ?? DecodeString(19950, 791579, 0);
		}

		public static string CardKey2()
		{
			return Cache[19951] ?? DecodeString(19951, 791579, 0);
		}

		public static string CardKey3()
		{
			return Cache[19952] ?? DecodeString(19952, 791579, 0);
		}

		public static string CardKey5()
		{
			return Cache[19953] ?? DecodeString(19953, 791579, 0);
		}

		public static string CardKey6()
		{
			return Cache[19954] ?? DecodeString(19954, 791579, 0);
		}

		public static string CardKey7()
		{
			return Cache[19955] ?? DecodeString(19955, 791579, 0);
		}

		public static string CardKey8()
		{
			return Cache[19956] ?? DecodeString(19956, 791579, 0);
		}

		public static string CardKey9()
		{
			return Cache[19957] ?? DecodeString(19957, 791579, 0);
		}

		public static string CardMismatch()
		{
			return Cache[19958] ?? DecodeString(19958, 791579, 0);
		}

		public static string CardMismatchPrefix()
		{
			return Cache[19959] ?? DecodeString(19959, 791579, 0);
		}

		public static string CardMismatchRead()
		{
			return Cache[19960] ?? DecodeString(19960, 791579, 0);
		}

		public static string CardMismatchValue()
		{
			return Cache[19961] ?? DecodeString(19961, 791579, 0);
		}

		public static string CardReadBack()
		{
			return Cache[19962] ?? DecodeString(19962, 791579, 0);
		}

		public static string CardSummary()
		{
			return Cache[19963] ?? DecodeString(19963, 791579, 0);
		}

		public static string CardValue1()
		{
			return Cache[19964] ?? DecodeString(19964, 791579, 0);
		}

		public static string CardValue10()
		{
			return Cache[19965] ?? DecodeString(19965, 791579, 0);
		}

		public static string CardValue2()
		{
			return Cache[19966] ?? DecodeString(19966, 791579, 0);
		}

		public static string CardValue3()
		{
			return Cache[19967] ?? DecodeString(19967, 791579, 0);
		}

		public static string CardValue5()
		{
			return Cache[19968] ?? DecodeString(19968, 791579, 0);
		}

		public static string CardValue6()
		{
			return Cache[19969] ?? DecodeString(19969, 791579, 0);
		}

		public static string CardValue7()
		{
			return Cache[19970] ?? DecodeString(19970, 791579, 0);
		}

		public static string CardValue8()
		{
			return Cache[19971] ?? DecodeString(19971, 791579, 0);
		}

		public static string CardValue9()
		{
			return Cache[19972] ?? DecodeString(19972, 791579, 0);
		}

		public static string CatalogCountCaption()
		{
			return Cache[19973] ?? DecodeString(19973, 791579, 0);
		}

		public static string CatalogGroupTitle()
		{
			return Cache[19974] ?? DecodeString(19974, 791579, 0);
		}

		public static string CategoryMark()
		{
			return Cache[19975] ?? DecodeString(19975, 791579, 0);
		}

		public static string CategoryOneNote()
		{
			return Cache[19976] ?? DecodeString(19976, 791579, 0);
		}

		public static string CellNumberPattern()
		{
			return Cache[19977] ?? DecodeString(19977, 791579, 0);
		}

		public static string CellPickHint()
		{
			return Cache[19978] ?? DecodeString(19978, 791579, 0);
		}

		public static string CellSeparator()
		{
			return Cache[19979] ?? DecodeString(19979, 791579, 0);
		}

		public static string CellTextExample()
		{
			return Cache[19980] ?? DecodeString(19980, 791579, 0);
		}

		public static string CellTextMissing()
		{
			return Cache[19981] ?? DecodeString(19981, 791579, 0);
		}

		public static string CelsiusText()
		{
			return Cache[19982] ?? DecodeString(19982, 791579, 0);
		}

		public static string CenterAlign()
		{
			return Cache[19983] ?? DecodeString(19983, 791579, 0);
		}

		public static string CenterLeft()
		{
			return Cache[19984] ?? DecodeString(19984, 791579, 0);
		}

		public static string CenterRight()
		{
			return Cache[19985] ?? DecodeString(19985, 791579, 0);
		}

		public static string CfG()
		{
			return Cache[19986] ?? DecodeString(19986, 791579, 0);
		}

		public static string CfH()
		{
			return Cache[19987] ?? DecodeString(19987, 791579, 0);
		}

		public static string CfZ()
		{
			return Cache[19988] ?? DecodeString(19988, 791579, 0);
		}

		public static string Cfd()
		{
			return Cache[19989] ?? DecodeString(19989, 791579, 0);
		}

		public static string Cfi()
		{
			return Cache[19990] ?? DecodeString(19990, 791579, 0);
		}

		public static string Cft()
		{
			return Cache[19991] ?? DecodeString(19991, 791579, 0);
		}

		public static string CgH()
		{
			return Cache[19992] ?? DecodeString(19992, 791579, 0);
		}

		public static string CgP()
		{
			return Cache[19993] ?? DecodeString(19993, 791579, 0);
		}

		public static string CgQ()
		{
			return Cache[19994] ?? DecodeString(19994, 791579, 0);
		}

		public static string CgV()
		{
			return Cache[19995] ?? DecodeString(19995, 791579, 0);
		}

		public static string CgW()
		{
			return Cache[19996] ?? DecodeString(19996, 791579, 0);
		}

		public static string CgX()
		{
			return Cache[19997] ?? DecodeString(19997, 791579, 0);
		}

		public static string CgY()
		{
			return Cache[19998] ?? DecodeString(19998, 791579, 0);
		}

		public static string CgZ()
		{
			return Cache[19999] ?? DecodeString(19999, 791579, 0);
		}

		public static string Cgo()
		{
			return Cache[20000] ?? DecodeString(20000, 791579, 0);
		}

		public static string Cgp()
		{
			return Cache[20001] ?? DecodeString(20001, 791579, 0);
		}

		public static string Cgq()
		{
			return Cache[20002] ?? DecodeString(20002, 791579, 0);
		}

		public static string Cgu()
		{
			return Cache[20003] ?? DecodeString(20003, 791579, 0);
		}

		public static string Cgv()
		{
			return Cache[20004] ?? DecodeString(20004, 791579, 0);
		}

		public static string Cgw()
		{
			return Cache[20005] ?? DecodeString(20005, 791579, 0);
		}

		public static string Cgx()
		{
			return Cache[20006] ?? DecodeString(20006, 791579, 0);
		}

		public static string Cgy()
		{
			return Cache[20007] ?? DecodeString(20007, 791579, 0);
		}

		public static string Cgz()
		{
			return Cache[20008] ?? DecodeString(20008, 791579, 0);
		}

		public static string ChO()
		{
			return Cache[20009] ?? DecodeString(20009, 791579, 0);
		}

		public static string ChangeArrow()
		{
			return Cache[20010] ?? DecodeString(20010, 791579, 0);
		}

		public static string ChangedKeysPrefix()
		{
			return Cache[20011] ?? DecodeString(20011, 791579, 0);
		}

		public static string ChangesHeader()
		{
			return Cache[20012] ?? DecodeString(20012, 791579, 0);
		}

		public static string CheaperPrefix()
		{
			return Cache[20013] ?? DecodeString(20013, 791579, 0);
		}

		public static string CheaperSuffix()
		{
			return Cache[20014] ?? DecodeString(20014, 791579, 0);
		}

		public static string CheckAddressFormat()
		{
			return Cache[20015] ?? DecodeString(20015, 791579, 0);
		}

		public static string CheckGapPart()
		{
			return Cache[20016] ?? DecodeString(20016, 791579, 0);
		}

		public static string CheckHouseCaption()
		{
			return Cache[20017] ?? DecodeString(20017, 791579, 0);
		}

		public static string CheckJoinAddress()
		{
			return Cache[20018] ?? DecodeString(20018, 791579, 0);
		}

		public static string CheckKindsSaved()
		{
			return Cache[20019] ?? DecodeString(20019, 791579, 0);
		}

		public static string CheckLocalKinds()
		{
			return Cache[20020] ?? DecodeString(20020, 791579, 0);
		}

		public static string CheckMovedKept()
		{
			return Cache[20021] ?? DecodeString(20021, 791579, 0);
		}

		public static string CheckPlanCaption()
		{
			return Cache[20022] ?? DecodeString(20022, 791579, 0);
		}

		public static string CheckPowerCaption()
		{
			return Cache[20023] ?? DecodeString(20023, 791579, 0);
		}

		public static string CheckPrefix()
		{
			return Cache[20024] ?? DecodeString(20024, 791579, 0);
		}

		public static string CheckPrefixText()
		{
			return Cache[20025] ?? DecodeString(20025, 791579, 0);
		}

		public static string CheckRepeatPlacement()
		{
			return Cache[20026] ?? DecodeString(20026, 791579, 0);
		}

		public static string CheckReservePart()
		{
			return Cache[20027] ?? DecodeString(20027, 791579, 0);
		}

		public static string CheckRowPrefix()
		{
			return Cache[20028] ?? DecodeString(20028, 791579, 0);
		}

		public static string CheckSeparator()
		{
			return Cache[20029] ?? DecodeString(20029, 791579, 0);
		}

		public static string CheckSpansError()
		{
			return Cache[20030] ?? DecodeString(20030, 791579, 0);
		}

		public static string CheckStaleEntry()
		{
			return Cache[20031] ?? DecodeString(20031, 791579, 0);
		}

		public static string CheckedMark()
		{
			return Cache[20032] ?? DecodeString(20032, 791579, 0);
		}

		public static string ChoiceBetween()
		{
			return Cache[20033] ?? DecodeString(20033, 791579, 0);
		}

		public static string ChoiceEnd()
		{
			return Cache[20034] ?? DecodeString(20034, 791579, 0);
		}

		public static string ChoiceLine()
		{
			return Cache[20035] ?? DecodeString(20035, 791579, 0);
		}

		public static string ChoicePrefix()
		{
			return Cache[20036] ?? DecodeString(20036, 791579, 0);
		}

		public static string ChooseLinesPrompt()
		{
			return Cache[20037] ?? DecodeString(20037, 791579, 0);
		}

		public static string ChooseLinesTitle()
		{
			return Cache[20038] ?? DecodeString(20038, 791579, 0);
		}

		public static string ChooseSupportHeader()
		{
			return Cache[20039] ?? DecodeString(20039, 791579, 0);
		}

		public static string ChooseSupportPrompt()
		{
			return Cache[20040] ?? DecodeString(20040, 791579, 0);
		}

		public static string ChooseSupportTitle()
		{
			return Cache[20041] ?? DecodeString(20041, 791579, 0);
		}

		public static string ChosenMetalPrefix()
		{
			return Cache[20042] ?? DecodeString(20042, 791579, 0);
		}

		public static string ChosenPolesName()
		{
			return Cache[20043] ?? DecodeString(20043, 791579, 0);
		}

		public static string ChosenPrefix()
		{
			return Cache[20044] ?? DecodeString(20044, 791579, 0);
		}

		public static string ChosenSuffix()
		{
			return Cache[20045] ?? DecodeString(20045, 791579, 0);
		}

		public static string CiC()
		{
			return Cache[20046] ?? DecodeString(20046, 791579, 0);
		}

		public static string CiE()
		{
			return Cache[20047] ?? DecodeString(20047, 791579, 0);
		}

		public static string CiL()
		{
			return Cache[20048] ?? DecodeString(20048, 791579, 0);
		}

		public static string CiM()
		{
			return Cache[20049] ?? DecodeString(20049, 791579, 0);
		}

		public static string CiN()
		{
			return Cache[20050] ?? DecodeString(20050, 791579, 0);
		}

		public static string CiP()
		{
			return Cache[20051] ?? DecodeString(20051, 791579, 0);
		}

		public static string CiQ()
		{
			return Cache[20052] ?? DecodeString(20052, 791579, 0);
		}

		public static string CiX()
		{
			return Cache[20053] ?? DecodeString(20053, 791579, 0);
		}

		public static string CiY()
		{
			return Cache[20054] ?? DecodeString(20054, 791579, 0);
		}

		public static string Cie()
		{
			return Cache[20055] ?? DecodeString(20055, 791579, 0);
		}

		public static string Cig()
		{
			return Cache[20056] ?? DecodeString(20056, 791579, 0);
		}

		public static string Cil()
		{
			return Cache[20057] ?? DecodeString(20057, 791579, 0);
		}

		public static string Cim()
		{
			return Cache[20058] ?? DecodeString(20058, 791579, 0);
		}

		public static string Cip()
		{
			return Cache[20059] ?? DecodeString(20059, 791579, 0);
		}

		public static string Ciq()
		{
			return Cache[20060] ?? DecodeString(20060, 791579, 0);
		}

		public static string CircuitFallbackPrefix()
		{
			return Cache[20061] ?? DecodeString(20061, 791579, 0);
		}

		public static string CircuitOfLine()
		{
			return Cache[20062] ?? DecodeString(20062, 791579, 0);
		}

		public static string CircuitPolesPrefix()
		{
			return Cache[20063] ?? DecodeString(20063, 791579, 0);
		}

		public static string CircuitSeparator()
		{
			return Cache[20064] ?? DecodeString(20064, 791579, 0);
		}

		public static string CircuitsOfLines()
		{
			return Cache[20065] ?? DecodeString(20065, 791579, 0);
		}

		public static string CircuitsPrefix()
		{
			return Cache[20066] ?? DecodeString(20066, 791579, 0);
		}

		public static string Cit()
		{
			return Cache[20067] ?? DecodeString(20067, 791579, 0);
		}

		public static string CjA()
		{
			return Cache[20068] ?? DecodeString(20068, 791579, 0);
		}

		public static string CjB()
		{
			return Cache[20069] ?? DecodeString(20069, 791579, 0);
		}

		public static string CjC()
		{
			return Cache[20070] ?? DecodeString(20070, 791579, 0);
		}

		public static string CjD()
		{
			return Cache[20071] ?? DecodeString(20071, 791579, 0);
		}

		public static string CjE()
		{
			return Cache[20072] ?? DecodeString(20072, 791579, 0);
		}

		public static string CjF()
		{
			return Cache[20073] ?? DecodeString(20073, 791579, 0);
		}

		public static string CjG()
		{
			return Cache[20074] ?? DecodeString(20074, 791579, 0);
		}

		public static string CjH()
		{
			return Cache[20075] ?? DecodeString(20075, 791579, 0);
		}

		public static string CjI()
		{
			return Cache[20076] ?? DecodeString(20076, 791579, 0);
		}

		public static string CjJ()
		{
			return Cache[20077] ?? DecodeString(20077, 791579, 0);
		}

		public static string CjK()
		{
			return Cache[20078] ?? DecodeString(20078, 791579, 0);
		}

		public static string CjM()
		{
			return Cache[20079] ?? DecodeString(20079, 791579, 0);
		}

		public static string CjN()
		{
			return Cache[20080] ?? DecodeString(20080, 791579, 0);
		}

		public static string CjO()
		{
			return Cache[20081] ?? DecodeString(20081, 791579, 0);
		}

		public static string CjP()
		{
			return Cache[20082] ?? DecodeString(20082, 791579, 0);
		}

		public static string CjQ()
		{
			return Cache[20083] ?? DecodeString(20083, 791579, 0);
		}

		public static string CjR()
		{
			return Cache[20084] ?? DecodeString(20084, 791579, 0);
		}

		public static string CjS()
		{
			return Cache[20085] ?? DecodeString(20085, 791579, 0);
		}

		public static string CjT()
		{
			return Cache[20086] ?? DecodeString(20086, 791579, 0);
		}

		public static string CjU()
		{
			return Cache[20087] ?? DecodeString(20087, 791579, 0);
		}

		public static string CjV()
		{
			return Cache[20088] ?? DecodeString(20088, 791579, 0);
		}

		public static string CjW()
		{
			return Cache[20089] ?? DecodeString(20089, 791579, 0);
		}

		public static string CjX()
		{
			return Cache[20090] ?? DecodeString(20090, 791579, 0);
		}

		public static string CjY()
		{
			return Cache[20091] ?? DecodeString(20091, 791579, 0);
		}

		public static string Cja()
		{
			return Cache[20092] ?? DecodeString(20092, 791579, 0);
		}

		public static string Cjb()
		{
			return Cache[20093] ?? DecodeString(20093, 791579, 0);
		}

		public static string Cjc()
		{
			return Cache[20094] ?? DecodeString(20094, 791579, 0);
		}

		public static string Cjd()
		{
			return Cache[20095] ?? DecodeString(20095, 791579, 0);
		}

		public static string Cje()
		{
			return Cache[20096] ?? DecodeString(20096, 791579, 0);
		}

		public static string Cjf()
		{
			return Cache[20097] ?? DecodeString(20097, 791579, 0);
		}

		public static string Cjg()
		{
			return Cache[20098] ?? DecodeString(20098, 791579, 0);
		}

		public static string Cjh()
		{
			return Cache[20099] ?? DecodeString(20099, 791579, 0);
		}

		public static string Cji()
		{
			return Cache[20100] ?? DecodeString(20100, 791579, 0);
		}

		public static string Cjj()
		{
			return Cache[20101] ?? DecodeString(20101, 791579, 0);
		}

		public static string Cjk()
		{
			return Cache[20102] ?? DecodeString(20102, 791579, 0);
		}

		public static string Cjm()
		{
			return Cache[20103] ?? DecodeString(20103, 791579, 0);
		}

		public static string Cjn()
		{
			return Cache[20104] ?? DecodeString(20104, 791579, 0);
		}

		public static string Cjo()
		{
			return Cache[20105] ?? DecodeString(20105, 791579, 0);
		}

		public static string Cjp()
		{
			return Cache[20106] ?? DecodeString(20106, 791579, 0);
		}

		public static string Cjr()
		{
			return Cache[20107] ?? DecodeString(20107, 791579, 0);
		}

		public static string Cjs()
		{
			return Cache[20108] ?? DecodeString(20108, 791579, 0);
		}

		public static string Cjt()
		{
			return Cache[20109] ?? DecodeString(20109, 791579, 0);
		}

		public static string Cju()
		{
			return Cache[20110] ?? DecodeString(20110, 791579, 0);
		}

		public static string Cjv()
		{
			return Cache[20111] ?? DecodeString(20111, 791579, 0);
		}

		public static string Cjw()
		{
			return Cache[20112] ?? DecodeString(20112, 791579, 0);
		}

		public static string Cjx()
		{
			return Cache[20113] ?? DecodeString(20113, 791579, 0);
		}

		public static string Cjy()
		{
			return Cache[20114] ?? DecodeString(20114, 791579, 0);
		}

		public static string CkI()
		{
			return Cache[20115] ?? DecodeString(20115, 791579, 0);
		}

		public static string CkJ()
		{
			return Cache[20116] ?? DecodeString(20116, 791579, 0);
		}

		public static string CkK()
		{
			return Cache[20117] ?? DecodeString(20117, 791579, 0);
		}

		public static string CkL()
		{
			return Cache[20118] ?? DecodeString(20118, 791579, 0);
		}

		public static string CkM()
		{
			return Cache[20119] ?? DecodeString(20119, 791579, 0);
		}

		public static string CkN()
		{
			return Cache[20120] ?? DecodeString(20120, 791579, 0);
		}

		public static string CkO()
		{
			return Cache[20121] ?? DecodeString(20121, 791579, 0);
		}

		public static string CkP()
		{
			return Cache[20122] ?? DecodeString(20122, 791579, 0);
		}

		public static string CkQ()
		{
			return Cache[20123] ?? DecodeString(20123, 791579, 0);
		}

		public static string CkR()
		{
			return Cache[20124] ?? DecodeString(20124, 791579, 0);
		}

		public static string Ckb()
		{
			return Cache[20125] ?? DecodeString(20125, 791579, 0);
		}

		public static string Ckd()
		{
			return Cache[20126] ?? DecodeString(20126, 791579, 0);
		}

		public static string Ckh()
		{
			return Cache[20127] ?? DecodeString(20127, 791579, 0);
		}

		public static string Cki()
		{
			return Cache[20128] ?? DecodeString(20128, 791579, 0);
		}

		public static string Ckj()
		{
			return Cache[20129] ?? DecodeString(20129, 791579, 0);
		}

		public static string Ckk()
		{
			return Cache[20130] ?? DecodeString(20130, 791579, 0);
		}

		public static string Ckl()
		{
			return Cache[20131] ?? DecodeString(20131, 791579, 0);
		}

		public static string Ckm()
		{
			return Cache[20132] ?? DecodeString(20132, 791579, 0);
		}

		public static string Ckn()
		{
			return Cache[20133] ?? DecodeString(20133, 791579, 0);
		}

		public static string Cko()
		{
			return Cache[20134] ?? DecodeString(20134, 791579, 0);
		}

		public static string Ckp()
		{
			return Cache[20135] ?? DecodeString(20135, 791579, 0);
		}

		public static string Ckq()
		{
			return Cache[20136] ?? DecodeString(20136, 791579, 0);
		}

		public static string Ckv()
		{
			return Cache[20137] ?? DecodeString(20137, 791579, 0);
		}

		public static string Ckw()
		{
			return Cache[20138] ?? DecodeString(20138, 791579, 0);
		}

		public static string ClA()
		{
			return Cache[20139] ?? DecodeString(20139, 791579, 0);
		}

		public static string ClB()
		{
			return Cache[20140] ?? DecodeString(20140, 791579, 0);
		}

		public static string ClC()
		{
			return Cache[20141] ?? DecodeString(20141, 791579, 0);
		}

		public static string ClD()
		{
			return Cache[20142] ?? DecodeString(20142, 791579, 0);
		}

		public static string ClE()
		{
			return Cache[20143] ?? DecodeString(20143, 791579, 0);
		}

		public static string ClF()
		{
			return Cache[20144] ?? DecodeString(20144, 791579, 0);
		}

		public static string ClG()
		{
			return Cache[20145] ?? DecodeString(20145, 791579, 0);
		}

		public static string ClH()
		{
			return Cache[20146] ?? DecodeString(20146, 791579, 0);
		}

		public static string ClI()
		{
			return Cache[20147] ?? DecodeString(20147, 791579, 0);
		}

		public static string ClJ()
		{
			return Cache[20148] ?? DecodeString(20148, 791579, 0);
		}

		public static string ClK()
		{
			return Cache[20149] ?? DecodeString(20149, 791579, 0);
		}

		public static string ClL()
		{
			return Cache[20150] ?? DecodeString(20150, 791579, 0);
		}

		public static string ClM()
		{
			return Cache[20151] ?? DecodeString(20151, 791579, 0);
		}

		public static string ClN()
		{
			return Cache[20152] ?? DecodeString(20152, 791579, 0);
		}

		public static string ClO()
		{
			return Cache[20153] ?? DecodeString(20153, 791579, 0);
		}

		public static string ClP()
		{
			return Cache[20154] ?? DecodeString(20154, 791579, 0);
		}

		public static string ClQ()
		{
			return Cache[20155] ?? DecodeString(20155, 791579, 0);
		}

		public static string ClR()
		{
			return Cache[20156] ?? DecodeString(20156, 791579, 0);
		}

		public static string ClS()
		{
			return Cache[20157] ?? DecodeString(20157, 791579, 0);
		}

		public static string ClT()
		{
			return Cache[20158] ?? DecodeString(20158, 791579, 0);
		}

		public static string ClU()
		{
			return Cache[20159] ?? DecodeString(20159, 791579, 0);
		}

		public static string ClV()
		{
			return Cache[20160] ?? DecodeString(20160, 791579, 0);
		}

		public static string ClW()
		{
			return Cache[20161] ?? DecodeString(20161, 791579, 0);
		}

		public static string ClY()
		{
			return Cache[20162] ?? DecodeString(20162, 791579, 0);
		}

		public static string ClZ()
		{
			return Cache[20163] ?? DecodeString(20163, 791579, 0);
		}

		public static string Cla()
		{
			return Cache[20164] ?? DecodeString(20164, 791579, 0);
		}

		public static string ClauseSeparator()
		{
			return Cache[20165] ?? DecodeString(20165, 791579, 0);
		}

		public static string Clb()
		{
			return Cache[20166] ?? DecodeString(20166, 791579, 0);
		}

		public static string Clc()
		{
			return Cache[20167] ?? DecodeString(20167, 791579, 0);
		}

		public static string Cld()
		{
			return Cache[20168] ?? DecodeString(20168, 791579, 0);
		}

		public static string Cle()
		{
			return Cache[20169] ?? DecodeString(20169, 791579, 0);
		}

		public static string ClearKey()
		{
			return Cache[20170] ?? DecodeString(20170, 791579, 0);
		}

		public static string ClearanceRowLabel()
		{
			return Cache[20171] ?? DecodeString(20171, 791579, 0);
		}

		public static string Clf()
		{
			return Cache[20172] ?? DecodeString(20172, 791579, 0);
		}

		public static string Clg()
		{
			return Cache[20173] ?? DecodeString(20173, 791579, 0);
		}

		public static string Clh()
		{
			return Cache[20174] ?? DecodeString(20174, 791579, 0);
		}

		public static string Cli()
		{
			return Cache[20175] ?? DecodeString(20175, 791579, 0);
		}

		public static string ClimatePrefix()
		{
			return Cache[20176] ?? DecodeString(20176, 791579, 0);
		}

		public static string ClimateSeparator()
		{
			return Cache[20177] ?? DecodeString(20177, 791579, 0);
		}

		public static string Clj()
		{
			return Cache[20178] ?? DecodeString(20178, 791579, 0);
		}

		public static string Clk()
		{
			return Cache[20179] ?? DecodeString(20179, 791579, 0);
		}

		public static string Cll()
		{
			return Cache[20180] ?? DecodeString(20180, 791579, 0);
		}

		public static string Clm()
		{
			return Cache[20181] ?? DecodeString(20181, 791579, 0);
		}

		public static string Cln()
		{
			return Cache[20182] ?? DecodeString(20182, 791579, 0);
		}

		public static string Clo()
		{
			return Cache[20183] ?? DecodeString(20183, 791579, 0);
		}

		public static string CloseBracket()
		{
			return Cache[20184] ?? DecodeString(20184, 791579, 0);
		}

		public static string CloseGroupKeyPrefix()
		{
			return Cache[20185] ?? DecodeString(20185, 791579, 0);
		}

		public static string CloseParen()
		{
			return Cache[20186] ?? DecodeString(20186, 791579, 0);
		}

		public static string CloseSuffix()
		{
			return Cache[20187] ?? DecodeString(20187, 791579, 0);
		}

		public static string ClosedCountLabel()
		{
			return Cache[20188] ?? DecodeString(20188, 791579, 0);
		}

		public static string ClosedReportCables()
		{
			return Cache[20189] ?? DecodeString(20189, 791579, 0);
		}

		public static string ClosedReportLength()
		{
			return Cache[20190] ?? DecodeString(20190, 791579, 0);
		}

		public static string ClosedReportLines()
		{
			return Cache[20191] ?? DecodeString(20191, 791579, 0);
		}

		public static string ClosedReportPrefix()
		{
			return Cache[20192] ?? DecodeString(20192, 791579, 0);
		}

		public static string ClosedReportReserve()
		{
			return Cache[20193] ?? DecodeString(20193, 791579, 0);
		}

		public static string ClosedReportSuffix()
		{
			return Cache[20194] ?? DecodeString(20194, 791579, 0);
		}

		public static string Closing()
		{
			return Cache[20195] ?? DecodeString(20195, 791579, 0);
		}

		public static string ClosingBracket()
		{
			return Cache[20196] ?? DecodeString(20196, 791579, 0);
		}

		public static string ClosingMark()
		{
			return Cache[20197] ?? DecodeString(20197, 791579, 0);
		}

		public static string ClosingParen()
		{
			return Cache[20198] ?? DecodeString(20198, 791579, 0);
		}

		public static string ClosingPart()
		{
			return Cache[20199] ?? DecodeString(20199, 791579, 0);
		}

		public static string ClosingSuffix()
		{
			return Cache[20200] ?? DecodeString(20200, 791579, 0);
		}

		public static string Clp()
		{
			return Cache[20201] ?? DecodeString(20201, 791579, 0);
		}

		public static string Clq()
		{
			return Cache[20202] ?? DecodeString(20202, 791579, 0);
		}

		public static string Clr()
		{
			return Cache[20203] ?? DecodeString(20203, 791579, 0);
		}

		public static string Cls()
		{
			return Cache[20204] ?? DecodeString(20204, 791579, 0);
		}

		public static string Clt()
		{
			return Cache[20205] ?? DecodeString(20205, 791579, 0);
		}

		public static string Clu()
		{
			return Cache[20206] ?? DecodeString(20206, 791579, 0);
		}

		public static string Clv()
		{
			return Cache[20207] ?? DecodeString(20207, 791579, 0);
		}

		public static string Clw()
		{
			return Cache[20208] ?? DecodeString(20208, 791579, 0);
		}

		public static string Clx()
		{
			return Cache[20209] ?? DecodeString(20209, 791579, 0);
		}

		public static string Cly()
		{
			return Cache[20210] ?? DecodeString(20210, 791579, 0);
		}

		public static string Clz()
		{
			return Cache[20211] ?? DecodeString(20211, 791579, 0);
		}

		public static string CmA()
		{
			return Cache[20212] ?? DecodeString(20212, 791579, 0);
		}

		public static string CmB()
		{
			return Cache[20213] ?? DecodeString(20213, 791579, 0);
		}

		public static string CmE()
		{
			return Cache[20214] ?? DecodeString(20214, 791579, 0);
		}

		public static string CmF()
		{
			return Cache[20215] ?? DecodeString(20215, 791579, 0);
		}

		public static string CmG()
		{
			return Cache[20216] ?? DecodeString(20216, 791579, 0);
		}

		public static string CmS()
		{
			return Cache[20217] ?? DecodeString(20217, 791579, 0);
		}

		public static string CmX()
		{
			return Cache[20218] ?? DecodeString(20218, 791579, 0);
		}

		public static string Cma()
		{
			return Cache[20219] ?? DecodeString(20219, 791579, 0);
		}

		public static string Cmd()
		{
			return Cache[20220] ?? DecodeString(20220, 791579, 0);
		}

		public static string Cme()
		{
			return Cache[20221] ?? DecodeString(20221, 791579, 0);
		}

		public static string Cmf()
		{
			return Cache[20222] ?? DecodeString(20222, 791579, 0);
		}

		public static string Cml()
		{
			return Cache[20223] ?? DecodeString(20223, 791579, 0);
		}

		public static string Cms()
		{
			return Cache[20224] ?? DecodeString(20224, 791579, 0);
		}

		public static string CnI()
		{
			return Cache[20225] ?? DecodeString(20225, 791579, 0);
		}

		public static string CnJ()
		{
			return Cache[20226] ?? DecodeString(20226, 791579, 0);
		}

		public static string CnK()
		{
			return Cache[20227] ?? DecodeString(20227, 791579, 0);
		}

		public static string CnL()
		{
			return Cache[20228] ?? DecodeString(20228, 791579, 0);
		}

		public static string CnM()
		{
			return Cache[20229] ?? DecodeString(20229, 791579, 0);
		}

		public static string CnN()
		{
			return Cache[20230] ?? DecodeString(20230, 791579, 0);
		}

		public static string CnO()
		{
			return Cache[20231] ?? DecodeString(20231, 791579, 0);
		}

		public static string CnP()
		{
			return Cache[20232] ?? DecodeString(20232, 791579, 0);
		}

		public static string CnQ()
		{
			return Cache[20233] ?? DecodeString(20233, 791579, 0);
		}

		public static string CnR()
		{
			return Cache[20234] ?? DecodeString(20234, 791579, 0);
		}

		public static string CnS()
		{
			return Cache[20235] ?? DecodeString(20235, 791579, 0);
		}

		public static string CnT()
		{
			return Cache[20236] ?? DecodeString(20236, 791579, 0);
		}

		public static string CnU()
		{
			return Cache[20237] ?? DecodeString(20237, 791579, 0);
		}

		public static string CnV()
		{
			return Cache[20238] ?? DecodeString(20238, 791579, 0);
		}

		public static string CnW()
		{
			return Cache[20239] ?? DecodeString(20239, 791579, 0);
		}

		public static string CnX()
		{
			return Cache[20240] ?? DecodeString(20240, 791579, 0);
		}

		public static string CnY()
		{
			return Cache[20241] ?? DecodeString(20241, 791579, 0);
		}

		public static string CnZ()
		{
			return Cache[20242] ?? DecodeString(20242, 791579, 0);
		}

		public static string Cni()
		{
			return Cache[20243] ?? DecodeString(20243, 791579, 0);
		}

		public static string Cnj()
		{
			return Cache[20244] ?? DecodeString(20244, 791579, 0);
		}

		public static string Cnk()
		{
			return Cache[20245] ?? DecodeString(20245, 791579, 0);
		}

		public static string Cnl()
		{
			return Cache[20246] ?? DecodeString(20246, 791579, 0);
		}

		public static string Cnm()
		{
			return Cache[20247] ?? DecodeString(20247, 791579, 0);
		}

		public static string Cnn()
		{
			return Cache[20248] ?? DecodeString(20248, 791579, 0);
		}

		public static string Cno()
		{
			return Cache[20249] ?? DecodeString(20249, 791579, 0);
		}

		public static string Cnp()
		{
			return Cache[20250] ?? DecodeString(20250, 791579, 0);
		}

		public static string Cnq()
		{
			return Cache[20251] ?? DecodeString(20251, 791579, 0);
		}

		public static string Cnr()
		{
			return Cache[20252] ?? DecodeString(20252, 791579, 0);
		}

		public static string Cns()
		{
			return Cache[20253] ?? DecodeString(20253, 791579, 0);
		}

		public static string Cnt()
		{
			return Cache[20254] ?? DecodeString(20254, 791579, 0);
		}

		public static string Cnu()
		{
			return Cache[20255] ?? DecodeString(20255, 791579, 0);
		}

		public static string Cnv()
		{
			return Cache[20256] ?? DecodeString(20256, 791579, 0);
		}

		public static string Cnw()
		{
			return Cache[20257] ?? DecodeString(20257, 791579, 0);
		}

		public static string Cnx()
		{
			return Cache[20258] ?? DecodeString(20258, 791579, 0);
		}

		public static string Cny()
		{
			return Cache[20259] ?? DecodeString(20259, 791579, 0);
		}

		public static string Cnz()
		{
			return Cache[20260] ?? DecodeString(20260, 791579, 0);
		}

		public static string CoA()
		{
			return Cache[20261] ?? DecodeString(20261, 791579, 0);
		}

		public static string CoB()
		{
			return Cache[20262] ?? DecodeString(20262, 791579, 0);
		}

		public static string CoC()
		{
			return Cache[20263] ?? DecodeString(20263, 791579, 0);
		}

		public static string CoK()
		{
			return Cache[20264] ?? DecodeString(20264, 791579, 0);
		}

		public static string CoS()
		{
			return Cache[20265] ?? DecodeString(20265, 791579, 0);
		}

		public static string Coa()
		{
			return Cache[20266] ?? DecodeString(20266, 791579, 0);
		}

		public static string Cob()
		{
			return Cache[20267] ?? DecodeString(20267, 791579, 0);
		}

		public static string ColonSeparator()
		{
			return Cache[20268] ?? DecodeString(20268, 791579, 0);
		}

		public static string ColumnGap()
		{
			return Cache[20269] ?? DecodeString(20269, 791579, 0);
		}

		public static string Comma()
		{
			return Cache[20270] ?? DecodeString(20270, 791579, 0);
		}

		public static string CommaSeparator()
		{
			return Cache[20271] ?? DecodeString(20271, 791579, 0);
		}

		public static string CommandCancelledTrace()
		{
			return Cache[20272] ?? DecodeString(20272, 791579, 0);
		}

		public static string CommandEndedReason()
		{
			return Cache[20273] ?? DecodeString(20273, 791579, 0);
		}

		public static string CommandEndedTrace()
		{
			return Cache[20274] ?? DecodeString(20274, 791579, 0);
		}

		public static string CommandErrorPrefix()
		{
			return Cache[20275] ?? DecodeString(20275, 791579, 0);
		}

		public static string CommandFailedTrace()
		{
			return Cache[20276] ?? DecodeString(20276, 791579, 0);
		}

		public static string CommandLogContext()
		{
			return Cache[20277] ?? DecodeString(20277, 791579, 0);
		}

		public static string CommandPrefix()
		{
			return Cache[20278] ?? DecodeString(20278, 791579, 0);
		}

		public static string CommandStartTrace()
		{
			return Cache[20279] ?? DecodeString(20279, 791579, 0);
		}

		public static string CommonGroundLabel()
		{
			return Cache[20280] ?? DecodeString(20280, 791579, 0);
		}

		public static string CommonVariantKey()
		{
			return Cache[20281] ?? DecodeString(20281, 791579, 0);
		}

		public static string CommonVariantTitle()
		{
			return Cache[20282] ?? DecodeString(20282, 791579, 0);
		}

		public static string CompactMode()
		{
			return Cache[20283] ?? DecodeString(20283, 791579, 0);
		}

		public static string CompactSuffix()
		{
			return Cache[20284] ?? DecodeString(20284, 791579, 0);
		}

		public static string ConcretingNote()
		{
			return Cache[20285] ?? DecodeString(20285, 791579, 0);
		}

		public static string ConcretingPrefix()
		{
			return Cache[20286] ?? DecodeString(20286, 791579, 0);
		}

		public static string ConditionsSuffix()
		{
			return Cache[20287] ?? DecodeString(20287, 791579, 0);
		}

		public static string ConductorLabel()
		{
			return Cache[20288] ?? DecodeString(20288, 791579, 0);
		}

		public static string ConfirmCorridorChanges()
		{
			return Cache[20289] ?? DecodeString(20289, 791579, 0);
		}

		public static string ConfirmCorridorChangesEnd()
		{
			return Cache[20290] ?? DecodeString(20290, 791579, 0);
		}

		public static string ConfirmCorridorLines()
		{
			return Cache[20291] ?? DecodeString(20291, 791579, 0);
		}

		public static string ConfirmCorridorPrefix()
		{
			return Cache[20292] ?? DecodeString(20292, 791579, 0);
		}

		public static string ConfirmCountSuffix()
		{
			return Cache[20293] ?? DecodeString(20293, 791579, 0);
		}

		public static string ConfirmJoin()
		{
			return Cache[20294] ?? DecodeString(20294, 791579, 0);
		}

		public static string ConfirmListSeparator()
		{
			return Cache[20295] ?? DecodeString(20295, 791579, 0);
		}

		public static string ConfirmMorePrefix()
		{
			return Cache[20296] ?? DecodeString(20296, 791579, 0);
		}

		public static string ConfirmPrefix()
		{
			return Cache[20297] ?? DecodeString(20297, 791579, 0);
		}

		public static string ConfirmProceed()
		{
			return Cache[20298] ?? DecodeString(20298, 791579, 0);
		}

		public static string ConfirmQuestion()
		{
			return Cache[20299] ?? DecodeString(20299, 791579, 0);
		}

		public static string ConflictsPrefix()
		{
			return Cache[20300] ?? DecodeString(20300, 791579, 0);
		}

		public static string ConflictsSuffix()
		{
			return Cache[20301] ?? DecodeString(20301, 791579, 0);
		}

		public static string ConsoleFlagVariable()
		{
			return Cache[20302] ?? DecodeString(20302, 791579, 0);
		}

		public static string ConsoleLicensePrefix()
		{
			return Cache[20303] ?? DecodeString(20303, 791579, 0);
		}

		public static string ConsoleLicenseSuffix()
		{
			return Cache[20304] ?? DecodeString(20304, 791579, 0);
		}

		public static string ConsolePrefix()
		{
			return Cache[20305] ?? DecodeString(20305, 791579, 0);
		}

		public static string ConsoleWarningPrefix()
		{
			return Cache[20306] ?? DecodeString(20306, 791579, 0);
		}

		public static string ConsumersMovedTo()
		{
			return Cache[20307] ?? DecodeString(20307, 791579, 0);
		}

		public static string ConsumersMovedToCont()
		{
			return Cache[20308] ?? DecodeString(20308, 791579, 0);
		}

		public static string Contains()
		{
			return Cache[20309] ?? DecodeString(20309, 791579, 0);
		}

		public static string CoordFormat()
		{
			return Cache[20310] ?? DecodeString(20310, 791579, 0);
		}

		public static string CoordinateFormat()
		{
			return Cache[20311] ?? DecodeString(20311, 791579, 0);
		}

		public static string CoordinateSeparator()
		{
			return Cache[20312] ?? DecodeString(20312, 791579, 0);
		}

		public static string CopiedCableLabel()
		{
			return Cache[20313] ?? DecodeString(20313, 791579, 0);
		}

		public static string CopiedFromText()
		{
			return Cache[20314] ?? DecodeString(20314, 791579, 0);
		}

		public static string CopiedLineLabel()
		{
			return Cache[20315] ?? DecodeString(20315, 791579, 0);
		}

		public static string CopiedSuffix()
		{
			return Cache[20316] ?? DecodeString(20316, 791579, 0);
		}

		public static string CopyFirstPoleNumber()
		{
			return Cache[20317] ?? DecodeString(20317, 791579, 0);
		}

		public static string CopyItem1()
		{
			return Cache[20318] ?? DecodeString(20318, 791579, 0);
		}

		public static string CopyItem2()
		{
			return Cache[20319] ?? DecodeString(20319, 791579, 0);
		}

		public static string CopyItem3()
		{
			return Cache[20320] ?? DecodeString(20320, 791579, 0);
		}

		public static string CopyItem4()
		{
			return Cache[20321] ?? DecodeString(20321, 791579, 0);
		}

		public static string CopyItem5()
		{
			return Cache[20322] ?? DecodeString(20322, 791579, 0);
		}

		public static string CopyItem6()
		{
			return Cache[20323] ?? DecodeString(20323, 791579, 0);
		}

		public static string CopyItem7()
		{
			return Cache[20324] ?? DecodeString(20324, 791579, 0);
		}

		public static string CopyReportFirst()
		{
			return Cache[20325] ?? DecodeString(20325, 791579, 0);
		}

		public static string CopyReportMarksKept()
		{
			return Cache[20326] ?? DecodeString(20326, 791579, 0);
		}

		public static string CopyReportRotation()
		{
			return Cache[20327] ?? DecodeString(20327, 791579, 0);
		}

		public static string CopyReportSecond()
		{
			return Cache[20328] ?? DecodeString(20328, 791579, 0);
		}

		public static string CopyReportSide()
		{
			return Cache[20329] ?? DecodeString(20329, 791579, 0);
		}

		public static string CopyReportStandard()
		{
			return Cache[20330] ?? DecodeString(20330, 791579, 0);
		}

		public static string CopySecondPoleNumber()
		{
			return Cache[20331] ?? DecodeString(20331, 791579, 0);
		}

		public static string CopySourcePoleNumber()
		{
			return Cache[20332] ?? DecodeString(20332, 791579, 0);
		}

		public static string CoresSectionSeparator()
		{
			return Cache[20333] ?? DecodeString(20333, 791579, 0);
		}

		public static string CoresSeparator()
		{
			return Cache[20334] ?? DecodeString(20334, 791579, 0);
		}

		public static string CorridorDonePrefix()
		{
			return Cache[20335] ?? DecodeString(20335, 791579, 0);
		}

		public static string CorridorDoneSuffix()
		{
			return Cache[20336] ?? DecodeString(20336, 791579, 0);
		}

		public static string CosCaption()
		{
			return Cache[20337] ?? DecodeString(20337, 791579, 0);
		}

		public static string CosPhiLabel()
		{
			return Cache[20338] ?? DecodeString(20338, 791579, 0);
		}

		public static string Cou()
		{
			return Cache[20339] ?? DecodeString(20339, 791579, 0);
		}

		public static string CountFormat()
		{
			return Cache[20340] ?? DecodeString(20340, 791579, 0);
		}

		public static string CountOfText()
		{
			return Cache[20341] ?? DecodeString(20341, 791579, 0);
		}

		public static string CountPrefix()
		{
			return Cache[20342] ?? DecodeString(20342, 791579, 0);
		}

		public static string CountSeparator()
		{
			return Cache[20343] ?? DecodeString(20343, 791579, 0);
		}

		public static string CountSuffix()
		{
			return Cache[20344] ?? DecodeString(20344, 791579, 0);
		}

		public static string CountedPrefix()
		{
			return Cache[20345] ?? DecodeString(20345, 791579, 0);
		}

		public static string CountedRowsPrefix()
		{
			return Cache[20346] ?? DecodeString(20346, 791579, 0);
		}

		public static string CountedSuffix()
		{
			return Cache[20347] ?? DecodeString(20347, 791579, 0);
		}

		public static string Coz()
		{
			return Cache[20348] ?? DecodeString(20348, 791579, 0);
		}

		public static string CpO()
		{
			return Cache[20349] ?? DecodeString(20349, 791579, 0);
		}

		public static string CpS()
		{
			return Cache[20350] ?? DecodeString(20350, 791579, 0);
		}

		public static string CpT()
		{
			return Cache[20351] ?? DecodeString(20351, 791579, 0);
		}

		public static string CpV()
		{
			return Cache[20352] ?? DecodeString(20352, 791579, 0);
		}

		public static string Cpf()
		{
			return Cache[20353] ?? DecodeString(20353, 791579, 0);
		}

		public static string Cpi()
		{
			return Cache[20354] ?? DecodeString(20354, 791579, 0);
		}

		public static string Cpp()
		{
			return Cache[20355] ?? DecodeString(20355, 791579, 0);
		}

		public static string Cps()
		{
			return Cache[20356] ?? DecodeString(20356, 791579, 0);
		}

		public static string Cpt()
		{
			return Cache[20357] ?? DecodeString(20357, 791579, 0);
		}

		public static string CqO()
		{
			return Cache[20358] ?? DecodeString(20358, 791579, 0);
		}

		public static string CqV()
		{
			return Cache[20359] ?? DecodeString(20359, 791579, 0);
		}

		public static string Cqn()
		{
			return Cache[20360] ?? DecodeString(20360, 791579, 0);
		}

		public static string Cqo()
		{
			return Cache[20361] ?? DecodeString(20361, 791579, 0);
		}

		public static string Cqv()
		{
			return Cache[20362] ?? DecodeString(20362, 791579, 0);
		}

		public static string CrB()
		{
			return Cache[20363] ?? DecodeString(20363, 791579, 0);
		}

		public static string CrC()
		{
			return Cache[20364] ?? DecodeString(20364, 791579, 0);
		}

		public static string CrD()
		{
			return Cache[20365] ?? DecodeString(20365, 791579, 0);
		}

		public static string CrE()
		{
			return Cache[20366] ?? DecodeString(20366, 791579, 0);
		}

		public static string CrF()
		{
			return Cache[20367] ?? DecodeString(20367, 791579, 0);
		}

		public static string CrG()
		{
			return Cache[20368] ?? DecodeString(20368, 791579, 0);
		}

		public static string CrH()
		{
			return Cache[20369] ?? DecodeString(20369, 791579, 0);
		}

		public static string CrI()
		{
			return Cache[20370] ?? DecodeString(20370, 791579, 0);
		}

		public static string CrJ()
		{
			return Cache[20371] ?? DecodeString(20371, 791579, 0);
		}

		public static string CrK()
		{
			return Cache[20372] ?? DecodeString(20372, 791579, 0);
		}

		public static string CrX()
		{
			return Cache[20373] ?? DecodeString(20373, 791579, 0);
		}

		public static string Cra()
		{
			return Cache[20374] ?? DecodeString(20374, 791579, 0);
		}

		public static string CrampedPrefix()
		{
			return Cache[20375] ?? DecodeString(20375, 791579, 0);
		}

		public static string CrampedSuffix()
		{
			return Cache[20376] ?? DecodeString(20376, 791579, 0);
		}

		public static string Crb()
		{
			return Cache[20377] ?? DecodeString(20377, 791579, 0);
		}

		public static string Crc()
		{
			return Cache[20378] ?? DecodeString(20378, 791579, 0);
		}

		public static string Crd()
		{
			return Cache[20379] ?? DecodeString(20379, 791579, 0);
		}

		public static string Cre()
		{
			return Cache[20380] ?? DecodeString(20380, 791579, 0);
		}

		public static string CreatedLabelsEnd()
		{
			return Cache[20381] ?? DecodeString(20381, 791579, 0);
		}

		public static string CreatedLabelsStart()
		{
			return Cache[20382] ?? DecodeString(20382, 791579, 0);
		}

		public static string Crf()
		{
			return Cache[20383] ?? DecodeString(20383, 791579, 0);
		}

		public static string Crg()
		{
			return Cache[20384] ?? DecodeString(20384, 791579, 0);
		}

		public static string Crh()
		{
			return Cache[20385] ?? DecodeString(20385, 791579, 0);
		}

		public static string Cri()
		{
			return Cache[20386] ?? DecodeString(20386, 791579, 0);
		}

		public static string Crl()
		{
			return Cache[20387] ?? DecodeString(20387, 791579, 0);
		}

		public static string Cro()
		{
			return Cache[20388] ?? DecodeString(20388, 791579, 0);
		}

		public static string CrossText()
		{
			return Cache[20389] ?? DecodeString(20389, 791579, 0);
		}

		public static string CrossingLinesText()
		{
			return Cache[20390] ?? DecodeString(20390, 791579, 0);
		}

		public static string CrossingNumberPrefix()
		{
			return Cache[20391] ?? DecodeString(20391, 791579, 0);
		}

		public static string CrossingPrefix()
		{
			return Cache[20392] ?? DecodeString(20392, 791579, 0);
		}

		public static string CrossingSuffix()
		{
			return Cache[20393] ?? DecodeString(20393, 791579, 0);
		}

		public static string CrossingTableName()
		{
			return Cache[20394] ?? DecodeString(20394, 791579, 0);
		}

		public static string Csi()
		{
			return Cache[20395] ?? DecodeString(20395, 791579, 0);
		}

		public static string CtA()
		{
			return Cache[20396] ?? DecodeString(20396, 791579, 0);
		}

		public static string CtB()
		{
			return Cache[20397] ?? DecodeString(20397, 791579, 0);
		}

		public static string CtC()
		{
			return Cache[20398] ?? DecodeString(20398, 791579, 0);
		}

		public static string CtCalcBookTitle()
		{
			return Cache[20399] ?? DecodeString(20399, 791579, 0);
		}

		public static string CtCalcErrorPrefix()
		{
			return Cache[20400] ?? DecodeString(20400, 791579, 0);
		}

		public static string CtCalcErrorWhat()
		{
			return Cache[20401] ?? DecodeString(20401, 791579, 0);
		}

		public static string CtCalcErrorWhere()
		{
			return Cache[20402] ?? DecodeString(20402, 791579, 0);
		}

		public static string CtCalcFileSuffix()
		{
			return Cache[20403] ?? DecodeString(20403, 791579, 0);
		}

		public static string CtCalcTitle()
		{
			return Cache[20404] ?? DecodeString(20404, 791579, 0);
		}

		public static string CtD()
		{
			return Cache[20405] ?? DecodeString(20405, 791579, 0);
		}

		public static string CtE()
		{
			return Cache[20406] ?? DecodeString(20406, 791579, 0);
		}

		public static string CtF()
		{
			return Cache[20407] ?? DecodeString(20407, 791579, 0);
		}

		public static string CtG()
		{
			return Cache[20408] ?? DecodeString(20408, 791579, 0);
		}

		public static string CtH()
		{
			return Cache[20409] ?? DecodeString(20409, 791579, 0);
		}

		public static string CtI()
		{
			return Cache[20410] ?? DecodeString(20410, 791579, 0);
		}

		public static string CtJ()
		{
			return Cache[20411] ?? DecodeString(20411, 791579, 0);
		}

		public static string CtK()
		{
			return Cache[20412] ?? DecodeString(20412, 791579, 0);
		}

		public static string CtL()
		{
			return Cache[20413] ?? DecodeString(20413, 791579, 0);
		}

		public static string CtM()
		{
			return Cache[20414] ?? DecodeString(20414, 791579, 0);
		}

		public static string CtN()
		{
			return Cache[20415] ?? DecodeString(20415, 791579, 0);
		}

		public static string CtO()
		{
			return Cache[20416] ?? DecodeString(20416, 791579, 0);
		}

		public static string CtP()
		{
			return Cache[20417] ?? DecodeString(20417, 791579, 0);
		}

		public static string CtQ()
		{
			return Cache[20418] ?? DecodeString(20418, 791579, 0);
		}

		public static string CtR()
		{
			return Cache[20419] ?? DecodeString(20419, 791579, 0);
		}

		public static string CtS()
		{
			return Cache[20420] ?? DecodeString(20420, 791579, 0);
		}

		public static string CtSuffix()
		{
			return Cache[20421] ?? DecodeString(20421, 791579, 0);
		}

		public static string CtT()
		{
			return Cache[20422] ?? DecodeString(20422, 791579, 0);
		}

		public static string CtU()
		{
			return Cache[20423] ?? DecodeString(20423, 791579, 0);
		}

		public static string CtV()
		{
			return Cache[20424] ?? DecodeString(20424, 791579, 0);
		}

		public static string CtW()
		{
			return Cache[20425] ?? DecodeString(20425, 791579, 0);
		}

		public static string CtX()
		{
			return Cache[20426] ?? DecodeString(20426, 791579, 0);
		}

		public static string CtY()
		{
			return Cache[20427] ?? DecodeString(20427, 791579, 0);
		}

		public static string CtZ()
		{
			return Cache[20428] ?? DecodeString(20428, 791579, 0);
		}

		public static string Cta()
		{
			return Cache[20429] ?? DecodeString(20429, 791579, 0);
		}

		public static string Ctb()
		{
			return Cache[20430] ?? DecodeString(20430, 791579, 0);
		}

		public static string Ctc()
		{
			return Cache[20431] ?? DecodeString(20431, 791579, 0);
		}

		public static string Ctd()
		{
			return Cache[20432] ?? DecodeString(20432, 791579, 0);
		}

		public static string Cte()
		{
			return Cache[20433] ?? DecodeString(20433, 791579, 0);
		}

		public static string Ctf()
		{
			return Cache[20434] ?? DecodeString(20434, 791579, 0);
		}

		public static string Ctg()
		{
			return Cache[20435] ?? DecodeString(20435, 791579, 0);
		}

		public static string Cth()
		{
			return Cache[20436] ?? DecodeString(20436, 791579, 0);
		}

		public static string Cti()
		{
			return Cache[20437] ?? DecodeString(20437, 791579, 0);
		}

		public static string Ctj()
		{
			return Cache[20438] ?? DecodeString(20438, 791579, 0);
		}

		public static string Ctk()
		{
			return Cache[20439] ?? DecodeString(20439, 791579, 0);
		}

		public static string Ctl()
		{
			return Cache[20440] ?? DecodeString(20440, 791579, 0);
		}

		public static string Ctm()
		{
			return Cache[20441] ?? DecodeString(20441, 791579, 0);
		}

		public static string Ctn()
		{
			return Cache[20442] ?? DecodeString(20442, 791579, 0);
		}

		public static string Cto()
		{
			return Cache[20443] ?? DecodeString(20443, 791579, 0);
		}

		public static string Ctp()
		{
			return Cache[20444] ?? DecodeString(20444, 791579, 0);
		}

		public static string Ctq()
		{
			return Cache[20445] ?? DecodeString(20445, 791579, 0);
		}

		public static string Ctr()
		{
			return Cache[20446] ?? DecodeString(20446, 791579, 0);
		}

		public static string Cts()
		{
			return Cache[20447] ?? DecodeString(20447, 791579, 0);
		}

		public static string Ctt()
		{
			return Cache[20448] ?? DecodeString(20448, 791579, 0);
		}

		public static string Ctu()
		{
			return Cache[20449] ?? DecodeString(20449, 791579, 0);
		}

		public static string Ctv()
		{
			return Cache[20450] ?? DecodeString(20450, 791579, 0);
		}

		public static string Ctw()
		{
			return Cache[20451] ?? DecodeString(20451, 791579, 0);
		}

		public static string Ctx()
		{
			return Cache[20452] ?? DecodeString(20452, 791579, 0);
		}

		public static string Cty()
		{
			return Cache[20453] ?? DecodeString(20453, 791579, 0);
		}

		public static string Ctz()
		{
			return Cache[20454] ?? DecodeString(20454, 791579, 0);
		}

		public static string CuA()
		{
			return Cache[20455] ?? DecodeString(20455, 791579, 0);
		}

		public static string CuB()
		{
			return Cache[20456] ?? DecodeString(20456, 791579, 0);
		}

		public static string CuC()
		{
			return Cache[20457] ?? DecodeString(20457, 791579, 0);
		}

		public static string CuD()
		{
			return Cache[20458] ?? DecodeString(20458, 791579, 0);
		}

		public static string CuE()
		{
			return Cache[20459] ?? DecodeString(20459, 791579, 0);
		}

		public static string CuF()
		{
			return Cache[20460] ?? DecodeString(20460, 791579, 0);
		}

		public static string CuG()
		{
			return Cache[20461] ?? DecodeString(20461, 791579, 0);
		}

		public static string CuH()
		{
			return Cache[20462] ?? DecodeString(20462, 791579, 0);
		}

		public static string CuI()
		{
			return Cache[20463] ?? DecodeString(20463, 791579, 0);
		}

		public static string CuJ()
		{
			return Cache[20464] ?? DecodeString(20464, 791579, 0);
		}

		public static string CuK()
		{
			return Cache[20465] ?? DecodeString(20465, 791579, 0);
		}

		public static string CuL()
		{
			return Cache[20466] ?? DecodeString(20466, 791579, 0);
		}

		public static string CuM()
		{
			return Cache[20467] ?? DecodeString(20467, 791579, 0);
		}

		public static string CuN()
		{
			return Cache[20468] ?? DecodeString(20468, 791579, 0);
		}

		public static string CuO()
		{
			return Cache[20469] ?? DecodeString(20469, 791579, 0);
		}

		public static string CuP()
		{
			return Cache[20470] ?? DecodeString(20470, 791579, 0);
		}

		public static string CuQ()
		{
			return Cache[20471] ?? DecodeString(20471, 791579, 0);
		}

		public static string CuR()
		{
			return Cache[20472] ?? DecodeString(20472, 791579, 0);
		}

		public static string CuS()
		{
			return Cache[20473] ?? DecodeString(20473, 791579, 0);
		}

		public static string CuT()
		{
			return Cache[20474] ?? DecodeString(20474, 791579, 0);
		}

		public static string CuU()
		{
			return Cache[20475] ?? DecodeString(20475, 791579, 0);
		}

		public static string CuV()
		{
			return Cache[20476] ?? DecodeString(20476, 791579, 0);
		}

		public static string CuW()
		{
			return Cache[20477] ?? DecodeString(20477, 791579, 0);
		}

		public static string CuX()
		{
			return Cache[20478] ?? DecodeString(20478, 791579, 0);
		}

		public static string CuY()
		{
			return Cache[20479] ?? DecodeString(20479, 791579, 0);
		}

		public static string CuZ()
		{
			return Cache[20480] ?? DecodeString(20480, 791579, 0);
		}

		public static string Cua()
		{
			return Cache[20481] ?? DecodeString(20481, 791579, 0);
		}

		public static string Cub()
		{
			return Cache[20482] ?? DecodeString(20482, 791579, 0);
		}

		public static string Cuc()
		{
			return Cache[20483] ?? DecodeString(20483, 791579, 0);
		}

		public static string Cud()
		{
			return Cache[20484] ?? DecodeString(20484, 791579, 0);
		}

		public static string Cue()
		{
			return Cache[20485] ?? DecodeString(20485, 791579, 0);
		}

		public static string Cuf()
		{
			return Cache[20486] ?? DecodeString(20486, 791579, 0);
		}

		public static string Cug()
		{
			return Cache[20487] ?? DecodeString(20487, 791579, 0);
		}

		public static string Cuh()
		{
			return Cache[20488] ?? DecodeString(20488, 791579, 0);
		}

		public static string Cui()
		{
			return Cache[20489] ?? DecodeString(20489, 791579, 0);
		}

		public static string Cuj()
		{
			return Cache[20490] ?? DecodeString(20490, 791579, 0);
		}

		public static string Cuk()
		{
			return Cache[20491] ?? DecodeString(20491, 791579, 0);
		}

		public static string Cul()
		{
			return Cache[20492] ?? DecodeString(20492, 791579, 0);
		}

		public static string Cum()
		{
			return Cache[20493] ?? DecodeString(20493, 791579, 0);
		}

		public static string Cun()
		{
			return Cache[20494] ?? DecodeString(20494, 791579, 0);
		}

		public static string Cuo()
		{
			return Cache[20495] ?? DecodeString(20495, 791579, 0);
		}

		public static string Cup()
		{
			return Cache[20496] ?? DecodeString(20496, 791579, 0);
		}

		public static string Cuq()
		{
			return Cache[20497] ?? DecodeString(20497, 791579, 0);
		}

		public static string Cur()
		{
			return Cache[20498] ?? DecodeString(20498, 791579, 0);
		}

		public static string CurbKey()
		{
			return Cache[20499] ?? DecodeString(20499, 791579, 0);
		}

		public static string CurrentPrefix()
		{
			return Cache[20500] ?? DecodeString(20500, 791579, 0);
		}

		public static string CurrentSectionPrefix()
		{
			return Cache[20501] ?? DecodeString(20501, 791579, 0);
		}

		public static string CurrentSplitHint()
		{
			return Cache[20502] ?? DecodeString(20502, 791579, 0);
		}

		public static string CurveKindFilter()
		{
			return Cache[20503] ?? DecodeString(20503, 791579, 0);
		}

		public static string CurveMultipleRule()
		{
			return Cache[20504] ?? DecodeString(20504, 791579, 0);
		}

		public static string CurveMultipleWhere()
		{
			return Cache[20505] ?? DecodeString(20505, 791579, 0);
		}

		public static string CurveOnlyReject()
		{
			return Cache[20506] ?? DecodeString(20506, 791579, 0);
		}

		public static string CurvePrefix()
		{
			return Cache[20507] ?? DecodeString(20507, 791579, 0);
		}

		public static string Cus()
		{
			return Cache[20508] ?? DecodeString(20508, 791579, 0);
		}

		public static string CustomDepthKey()
		{
			return Cache[20509] ?? DecodeString(20509, 791579, 0);
		}

		public static string CustomTrenchPrefix()
		{
			return Cache[20510] ?? DecodeString(20510, 791579, 0);
		}

		public static string CustomTrenchReason()
		{
			return Cache[20511] ?? DecodeString(20511, 791579, 0);
		}

		public static string CustomTrenchReasonEnd()
		{
			return Cache[20512] ?? DecodeString(20512, 791579, 0);
		}

		public static string CustomTrenchSuffix()
		{
			return Cache[20513] ?? DecodeString(20513, 791579, 0);
		}

		public static string CustomWidthKey()
		{
			return Cache[20514] ?? DecodeString(20514, 791579, 0);
		}

		public static string Cut()
		{
			return Cache[20515] ?? DecodeString(20515, 791579, 0);
		}

		public static string CutModeBetweenPoints()
		{
			return Cache[20516] ?? DecodeString(20516, 791579, 0);
		}

		public static string CutModeHeader()
		{
			return Cache[20517] ?? DecodeString(20517, 791579, 0);
		}

		public static string CutModeText()
		{
			return Cache[20518] ?? DecodeString(20518, 791579, 0);
		}

		public static string CutModeTitle()
		{
			return Cache[20519] ?? DecodeString(20519, 791579, 0);
		}

		public static string CutModeWholeSegment()
		{
			return Cache[20520] ?? DecodeString(20520, 791579, 0);
		}

		public static string CutNearEnd()
		{
			return Cache[20521] ?? DecodeString(20521, 791579, 0);
		}

		public static string CutReachesEnd()
		{
			return Cache[20522] ?? DecodeString(20522, 791579, 0);
		}

		public static string Cuu()
		{
			return Cache[20523] ?? DecodeString(20523, 791579, 0);
		}

		public static string Cuv()
		{
			return Cache[20524] ?? DecodeString(20524, 791579, 0);
		}

		public static string Cuw()
		{
			return Cache[20525] ?? DecodeString(20525, 791579, 0);
		}

		public static string Cux()
		{
			return Cache[20526] ?? DecodeString(20526, 791579, 0);
		}

		public static string Cuy()
		{
			return Cache[20527] ?? DecodeString(20527, 791579, 0);
		}

		public static string Cuz()
		{
			return Cache[20528] ?? DecodeString(20528, 791579, 0);
		}

		public static string CvW()
		{
			return Cache[20529] ?? DecodeString(20529, 791579, 0);
		}

		public static string CvX()
		{
			return Cache[20530] ?? DecodeString(20530, 791579, 0);
		}

		public static string CvY()
		{
			return Cache[20531] ?? DecodeString(20531, 791579, 0);
		}

		public static string Cvb()
		{
			return Cache[20532] ?? DecodeString(20532, 791579, 0);
		}

		public static string Cvw()
		{
			return Cache[20533] ?? DecodeString(20533, 791579, 0);
		}

		public static string Cvx()
		{
			return Cache[20534] ?? DecodeString(20534, 791579, 0);
		}

		public static string CwA()
		{
			return Cache[20535] ?? DecodeString(20535, 791579, 0);
		}

		public static string CwB()
		{
			return Cache[20536] ?? DecodeString(20536, 791579, 0);
		}

		public static string CwL()
		{
			return Cache[20537] ?? DecodeString(20537, 791579, 0);
		}

		public static string CwY()
		{
			return Cache[20538] ?? DecodeString(20538, 791579, 0);
		}

		public static string CwZ()
		{
			return Cache[20539] ?? DecodeString(20539, 791579, 0);
		}

		public static string Cwa()
		{
			return Cache[20540] ?? DecodeString(20540, 791579, 0);
		}

		public static string Cwk()
		{
			return Cache[20541] ?? DecodeString(20541, 791579, 0);
		}

		public static string Cwy()
		{
			return Cache[20542] ?? DecodeString(20542, 791579, 0);
		}

		public static string Cwz()
		{
			return Cache[20543] ?? DecodeString(20543, 791579, 0);
		}

		public static string Cxa()
		{
			return Cache[20544] ?? DecodeString(20544, 791579, 0);
		}

		public static string CyA()
		{
			return Cache[20545] ?? DecodeString(20545, 791579, 0);
		}

		public static string CyB()
		{
			return Cache[20546] ?? DecodeString(20546, 791579, 0);
		}

		public static string CyC()
		{
			return Cache[20547] ?? DecodeString(20547, 791579, 0);
		}

		public static string CyD()
		{
			return Cache[20548] ?? DecodeString(20548, 791579, 0);
		}

		public static string CyE()
		{
			return Cache[20549] ?? DecodeString(20549, 791579, 0);
		}

		public static string CyF()
		{
			return Cache[20550] ?? DecodeString(20550, 791579, 0);
		}

		public static string CyG()
		{
			return Cache[20551] ?? DecodeString(20551, 791579, 0);
		}

		public static string CyH()
		{
			return Cache[20552] ?? DecodeString(20552, 791579, 0);
		}

		public static string CyI()
		{
			return Cache[20553] ?? DecodeString(20553, 791579, 0);
		}

		public static string CyJ()
		{
			return Cache[20554] ?? DecodeString(20554, 791579, 0);
		}

		public static string CyK()
		{
			return Cache[20555] ?? DecodeString(20555, 791579, 0);
		}

		public static string CyL()
		{
			return Cache[20556] ?? DecodeString(20556, 791579, 0);
		}

		public static string CyM()
		{
			return Cache[20557] ?? DecodeString(20557, 791579, 0);
		}

		public static string CyN()
		{
			return Cache[20558] ?? DecodeString(20558, 791579, 0);
		}

		public static string CyO()
		{
			return Cache[20559] ?? DecodeString(20559, 791579, 0);
		}

		public static string CyP()
		{
			return Cache[20560] ?? DecodeString(20560, 791579, 0);
		}

		public static string CyQ()
		{
			return Cache[20561] ?? DecodeString(20561, 791579, 0);
		}

		public static string CyR()
		{
			return Cache[20562] ?? DecodeString(20562, 791579, 0);
		}

		public static string CyS()
		{
			return Cache[20563] ?? DecodeString(20563, 791579, 0);
		}

		public static string CyT()
		{
			return Cache[20564] ?? DecodeString(20564, 791579, 0);
		}

		public static string CyU()
		{
			return Cache[20565] ?? DecodeString(20565, 791579, 0);
		}

		public static string CyV()
		{
			return Cache[20566] ?? DecodeString(20566, 791579, 0);
		}

		public static string CyW()
		{
			return Cache[20567] ?? DecodeString(20567, 791579, 0);
		}

		public static string CyX()
		{
			return Cache[20568] ?? DecodeString(20568, 791579, 0);
		}

		public static string CyY()
		{
			return Cache[20569] ?? DecodeString(20569, 791579, 0);
		}

		public static string CyZ()
		{
			return Cache[20570] ?? DecodeString(20570, 791579, 0);
		}

		public static string Cya()
		{
			return Cache[20571] ?? DecodeString(20571, 791579, 0);
		}

		public static string Cyb()
		{
			return Cache[20572] ?? DecodeString(20572, 791579, 0);
		}

		public static string Cyc()
		{
			return Cache[20573] ?? DecodeString(20573, 791579, 0);
		}

		public static string Cyd()
		{
			return Cache[20574] ?? DecodeString(20574, 791579, 0);
		}

		public static string Cye()
		{
			return Cache[20575] ?? DecodeString(20575, 791579, 0);
		}

		public static string Cyf()
		{
			return Cache[20576] ?? DecodeString(20576, 791579, 0);
		}

		public static string Cyg()
		{
			return Cache[20577] ?? DecodeString(20577, 791579, 0);
		}

		public static string Cyh()
		{
			return Cache[20578] ?? DecodeString(20578, 791579, 0);
		}

		public static string Cyi()
		{
			return Cache[20579] ?? DecodeString(20579, 791579, 0);
		}

		public static string Cyj()
		{
			return Cache[20580] ?? DecodeString(20580, 791579, 0);
		}

		public static string Cyk()
		{
			return Cache[20581] ?? DecodeString(20581, 791579, 0);
		}

		public static string Cyl()
		{
			return Cache[20582] ?? DecodeString(20582, 791579, 0);
		}

		public static string Cym()
		{
			return Cache[20583] ?? DecodeString(20583, 791579, 0);
		}

		public static string Cyn()
		{
			return Cache[20584] ?? DecodeString(20584, 791579, 0);
		}

		public static string Cyo()
		{
			return Cache[20585] ?? DecodeString(20585, 791579, 0);
		}

		public static string Cyp()
		{
			return Cache[20586] ?? DecodeString(20586, 791579, 0);
		}

		public static string Cyq()
		{
			return Cache[20587] ?? DecodeString(20587, 791579, 0);
		}

		public static string Cyr()
		{
			return Cache[20588] ?? DecodeString(20588, 791579, 0);
		}

		public static string Cys()
		{
			return Cache[20589] ?? DecodeString(20589, 791579, 0);
		}

		public static string Cyt()
		{
			return Cache[20590] ?? DecodeString(20590, 791579, 0);
		}

		public static string Cyu()
		{
			return Cache[20591] ?? DecodeString(20591, 791579, 0);
		}

		public static string Cyv()
		{
			return Cache[20592] ?? DecodeString(20592, 791579, 0);
		}

		public static string Cyw()
		{
			return Cache[20593] ?? DecodeString(20593, 791579, 0);
		}

		public static string Cyx()
		{
			return Cache[20594] ?? DecodeString(20594, 791579, 0);
		}

		public static string Cyy()
		{
			return Cache[20595] ?? DecodeString(20595, 791579, 0);
		}

		public static string Cyz()
		{
			return Cache[20596] ?? DecodeString(20596, 791579, 0);
		}

		public static string CzA()
		{
			return Cache[20597] ?? DecodeString(20597, 791579, 0);
		}

		public static string CzB()
		{
			return Cache[20598] ?? DecodeString(20598, 791579, 0);
		}

		public static string CzC()
		{
			return Cache[20599] ?? DecodeString(20599, 791579, 0);
		}

		public static string CzD()
		{
			return Cache[20600] ?? DecodeString(20600, 791579, 0);
		}

		public static string CzE()
		{
			return Cache[20601] ?? DecodeString(20601, 791579, 0);
		}

		public static string CzF()
		{
			return Cache[20602] ?? DecodeString(20602, 791579, 0);
		}

		public static string CzG()
		{
			return Cache[20603] ?? DecodeString(20603, 791579, 0);
		}

		public static string CzH()
		{
			return Cache[20604] ?? DecodeString(20604, 791579, 0);
		}

		public static string CzI()
		{
			return Cache[20605] ?? DecodeString(20605, 791579, 0);
		}

		public static string CzJ()
		{
			return Cache[20606] ?? DecodeString(20606, 791579, 0);
		}

		public static string CzK()
		{
			return Cache[20607] ?? DecodeString(20607, 791579, 0);
		}

		public static string CzL()
		{
			return Cache[20608] ?? DecodeString(20608, 791579, 0);
		}

		public static string CzM()
		{
			return Cache[20609] ?? DecodeString(20609, 791579, 0);
		}

		public static string CzN()
		{
			return Cache[20610] ?? DecodeString(20610, 791579, 0);
		}

		public static string CzO()
		{
			return Cache[20611] ?? DecodeString(20611, 791579, 0);
		}

		public static string CzP()
		{
			return Cache[20612] ?? DecodeString(20612, 791579, 0);
		}

		public static string CzQ()
		{
			return Cache[20613] ?? DecodeString(20613, 791579, 0);
		}

		public static string CzR()
		{
			return Cache[20614] ?? DecodeString(20614, 791579, 0);
		}

		public static string CzS()
		{
			return Cache[20615] ?? DecodeString(20615, 791579, 0);
		}

		public static string CzT()
		{
			return Cache[20616] ?? DecodeString(20616, 791579, 0);
		}

		public static string CzU()
		{
			return Cache[20617] ?? DecodeString(20617, 791579, 0);
		}

		public static string CzV()
		{
			return Cache[20618] ?? DecodeString(20618, 791579, 0);
		}

		public static string CzW()
		{
			return Cache[20619] ?? DecodeString(20619, 791579, 0);
		}

		public static string CzX()
		{
			return Cache[20620] ?? DecodeString(20620, 791579, 0);
		}

		public static string CzY()
		{
			return Cache[20621] ?? DecodeString(20621, 791579, 0);
		}

		public static string Cza()
		{
			return Cache[20622] ?? DecodeString(20622, 791579, 0);
		}

		public static string Czb()
		{
			return Cache[20623] ?? DecodeString(20623, 791579, 0);
		}

		public static string Czc()
		{
			return Cache[20624] ?? DecodeString(20624, 791579, 0);
		}

		public static string Czd()
		{
			return Cache[20625] ?? DecodeString(20625, 791579, 0);
		}

		public static string Cze()
		{
			return Cache[20626] ?? DecodeString(20626, 791579, 0);
		}

		public static string Czf()
		{
			return Cache[20627] ?? DecodeString(20627, 791579, 0);
		}

		public static string Czg()
		{
			return Cache[20628] ?? DecodeString(20628, 791579, 0);
		}

		public static string Czh()
		{
			return Cache[20629] ?? DecodeString(20629, 791579, 0);
		}

		public static string Czi()
		{
			return Cache[20630] ?? DecodeString(20630, 791579, 0);
		}

		public static string Czj()
		{
			return Cache[20631] ?? DecodeString(20631, 791579, 0);
		}

		public static string Czk()
		{
			return Cache[20632] ?? DecodeString(20632, 791579, 0);
		}

		public static string Czl()
		{
			return Cache[20633] ?? DecodeString(20633, 791579, 0);
		}

		public static string Czm()
		{
			return Cache[20634] ?? DecodeString(20634, 791579, 0);
		}

		public static string Czn()
		{
			return Cache[20635] ?? DecodeString(20635, 791579, 0);
		}

		public static string Czo()
		{
			return Cache[20636] ?? DecodeString(20636, 791579, 0);
		}

		public static string Czp()
		{
			return Cache[20637] ?? DecodeString(20637, 791579, 0);
		}

		public static string Czq()
		{
			return Cache[20638] ?? DecodeString(20638, 791579, 0);
		}

		public static string Czr()
		{
			return Cache[20639] ?? DecodeString(20639, 791579, 0);
		}

		public static string Czs()
		{
			return Cache[20640] ?? DecodeString(20640, 791579, 0);
		}

		public static string Czt()
		{
			return Cache[20641] ?? DecodeString(20641, 791579, 0);
		}

		public static string Czu()
		{
			return Cache[20642] ?? DecodeString(20642, 791579, 0);
		}

		public static string Czv()
		{
			return Cache[20643] ?? DecodeString(20643, 791579, 0);
		}

		public static string Czw()
		{
			return Cache[20644] ?? DecodeString(20644, 791579, 0);
		}

		public static string Czx()
		{
			return Cache[20645] ?? DecodeString(20645, 791579, 0);
		}

		public static string Czy()
		{
			return Cache[20646] ?? DecodeString(20646, 791579, 0);
		}

		public static string DAR()
		{
			return Cache[20647] ?? DecodeString(20647, 791579, 0);
		}

		public static string DAp()
		{
			return Cache[20648] ?? DecodeString(20648, 791579, 0);
		}

		public static string DAq()
		{
			return Cache[20649] ?? DecodeString(20649, 791579, 0);
		}

		public static string DAs()
		{
			return Cache[20650] ?? DecodeString(20650, 791579, 0);
		}

		public static string DEL()
		{
			return Cache[20651] ?? DecodeString(20651, 791579, 0);
		}

		public static string DFc()
		{
			return Cache[20652] ?? DecodeString(20652, 791579, 0);
		}

		public static string DKI()
		{
			return Cache[20653] ?? DecodeString(20653, 791579, 0);
		}

		public static string DKJ()
		{
			return Cache[20654] ?? DecodeString(20654, 791579, 0);
		}

		public static string DKK()
		{
			return Cache[20655] ?? DecodeString(20655, 791579, 0);
		}

		public static string DKL()
		{
			return Cache[20656] ?? DecodeString(20656, 791579, 0);
		}

		public static string DKM()
		{
			return Cache[20657] ?? DecodeString(20657, 791579, 0);
		}

		public static string DKN()
		{
			return Cache[20658] ?? DecodeString(20658, 791579, 0);
		}

		public static string DKO()
		{
			return Cache[20659] ?? DecodeString(20659, 791579, 0);
		}

		public static string DKP()
		{
			return Cache[20660] ?? DecodeString(20660, 791579, 0);
		}

		public static string DKQ()
		{
			return Cache[20661] ?? DecodeString(20661, 791579, 0);
		}

		public static string DKR()
		{
			return Cache[20662] ?? DecodeString(20662, 791579, 0);
		}

		public static string DKS()
		{
			return Cache[20663] ?? DecodeString(20663, 791579, 0);
		}

		public static string DKT()
		{
			return Cache[20664] ?? DecodeString(20664, 791579, 0);
		}

		public static string DKU()
		{
			return Cache[20665] ?? DecodeString(20665, 791579, 0);
		}

		public static string DKV()
		{
			return Cache[20666] ?? DecodeString(20666, 791579, 0);
		}

		public static string DKW()
		{
			return Cache[20667] ?? DecodeString(20667, 791579, 0);
		}

		public static string DKX()
		{
			return Cache[20668] ?? DecodeString(20668, 791579, 0);
		}

		public static string DKY()
		{
			return Cache[20669] ?? DecodeString(20669, 791579, 0);
		}

		public static string DKZ()
		{
			return Cache[20670] ?? DecodeString(20670, 791579, 0);
		}

		public static string DKi()
		{
			return Cache[20671] ?? DecodeString(20671, 791579, 0);
		}

		public static string DKj()
		{
			return Cache[20672] ?? DecodeString(20672, 791579, 0);
		}

		public static string DKk()
		{
			return Cache[20673] ?? DecodeString(20673, 791579, 0);
		}

		public static string DKl()
		{
			return Cache[20674] ?? DecodeString(20674, 791579, 0);
		}

		public static string DKm()
		{
			return Cache[20675] ?? DecodeString(20675, 791579, 0);
		}

		public static string DKn()
		{
			return Cache[20676] ?? DecodeString(20676, 791579, 0);
		}

		public static string DKo()
		{
			return Cache[20677] ?? DecodeString(20677, 791579, 0);
		}

		public static string DKp()
		{
			return Cache[20678] ?? DecodeString(20678, 791579, 0);
		}

		public static string DKq()
		{
			return Cache[20679] ?? DecodeString(20679, 791579, 0);
		}

		public static string DKr()
		{
			return Cache[20680] ?? DecodeString(20680, 791579, 0);
		}

		public static string DKs()
		{
			return Cache[20681] ?? DecodeString(20681, 791579, 0);
		}

		public static string DKt()
		{
			return Cache[20682] ?? DecodeString(20682, 791579, 0);
		}

		public static string DKu()
		{
			return Cache[20683] ?? DecodeString(20683, 791579, 0);
		}

		public static string DKv()
		{
			return Cache[20684] ?? DecodeString(20684, 791579, 0);
		}

		public static string DKw()
		{
			return Cache[20685] ?? DecodeString(20685, 791579, 0);
		}

		public static string DKx()
		{
			return Cache[20686] ?? DecodeString(20686, 791579, 0);
		}

		public static string DKy()
		{
			return Cache[20687] ?? DecodeString(20687, 791579, 0);
		}

		public static string DKz()
		{
			return Cache[20688] ?? DecodeString(20688, 791579, 0);
		}

		public static string DNA()
		{
			return Cache[20689] ?? DecodeString(20689, 791579, 0);
		}

		public static string DNB()
		{
			return Cache[20690] ?? DecodeString(20690, 791579, 0);
		}

		public static string DNa()
		{
			return Cache[20691] ?? DecodeString(20691, 791579, 0);
		}

		public static string DNb()
		{
			return Cache[20692] ?? DecodeString(20692, 791579, 0);
		}

		public static string DOM()
		{
			return Cache[20693] ?? DecodeString(20693, 791579, 0);
		}

		public static string DOT()
		{
			return Cache[20694] ?? DecodeString(20694, 791579, 0);
		}

		public static string DPI()
		{
			return Cache[20695] ?? DecodeString(20695, 791579, 0);
		}

		public static string DQz()
		{
			return Cache[20696] ?? DecodeString(20696, 791579, 0);
		}

		public static string DRQ()
		{
			return Cache[20697] ?? DecodeString(20697, 791579, 0);
		}

		public static string DRR()
		{
			return Cache[20698] ?? DecodeString(20698, 791579, 0);
		}

		public static string DRS()
		{
			return Cache[20699] ?? DecodeString(20699, 791579, 0);
		}

		public static string DRT()
		{
			return Cache[20700] ?? DecodeString(20700, 791579, 0);
		}

		public static string DRU()
		{
			return Cache[20701] ?? DecodeString(20701, 791579, 0);
		}

		public static string DRq()
		{
			return Cache[20702] ?? DecodeString(20702, 791579, 0);
		}

		public static string DRr()
		{
			return Cache[20703] ?? DecodeString(20703, 791579, 0);
		}

		public static string DRs()
		{
			return Cache[20704] ?? DecodeString(20704, 791579, 0);
		}

		public static string DRt()
		{
			return Cache[20705] ?? DecodeString(20705, 791579, 0);
		}

		public static string DSA()
		{
			return Cache[20706] ?? DecodeString(20706, 791579, 0);
		}

		public static string DSB()
		{
			return Cache[20707] ?? DecodeString(20707, 791579, 0);
		}

		public static string DSC()
		{
			return Cache[20708] ?? DecodeString(20708, 791579, 0);
		}

		public static string DSD()
		{
			return Cache[20709] ?? DecodeString(20709, 791579, 0);
		}

		public static string DSE()
		{
			return Cache[20710] ?? DecodeString(20710, 791579, 0);
		}

		public static string DSF()
		{
			return Cache[20711] ?? DecodeString(20711, 791579, 0);
		}

		public static string DSG()
		{
			return Cache[20712] ?? DecodeString(20712, 791579, 0);
		}

		public static string DSH()
		{
			return Cache[20713] ?? DecodeString(20713, 791579, 0);
		}

		public static string DSI()
		{
			return Cache[20714] ?? DecodeString(20714, 791579, 0);
		}

		public static string DSJ()
		{
			return Cache[20715] ?? DecodeString(20715, 791579, 0);
		}

		public static string DSK()
		{
			return Cache[20716] ?? DecodeString(20716, 791579, 0);
		}

		public static string DSL()
		{
			return Cache[20717] ?? DecodeString(20717, 791579, 0);
		}

		public static string DSM()
		{
			return Cache[20718] ?? DecodeString(20718, 791579, 0);
		}

		public static string DSN()
		{
			return Cache[20719] ?? DecodeString(20719, 791579, 0);
		}

		public static string DSO()
		{
			return Cache[20720] ?? DecodeString(20720, 791579, 0);
		}

		public static string DSP()
		{
			return Cache[20721] ?? DecodeString(20721, 791579, 0);
		}

		public static string DSQ()
		{
			return Cache[20722] ?? DecodeString(20722, 791579, 0);
		}

		public static string DSa()
		{
			return Cache[20723] ?? DecodeString(20723, 791579, 0);
		}

		public static string DSb()
		{
			return Cache[20724] ?? DecodeString(20724, 791579, 0);
		}

		public static string DSc()
		{
			return Cache[20725] ?? DecodeString(20725, 791579, 0);
		}

		public static string DSd()
		{
			return Cache[20726] ?? DecodeString(20726, 791579, 0);
		}

		public static string DSe()
		{
			return Cache[20727] ?? DecodeString(20727, 791579, 0);
		}

		public static string DSf()
		{
			return Cache[20728] ?? DecodeString(20728, 791579, 0);
		}

		public static string DSg()
		{
			return Cache[20729] ?? DecodeString(20729, 791579, 0);
		}

		public static string DSh()
		{
			return Cache[20730] ?? DecodeString(20730, 791579, 0);
		}

		public static string DSi()
		{
			return Cache[20731] ?? DecodeString(20731, 791579, 0);
		}

		public static string DSj()
		{
			return Cache[20732] ?? DecodeString(20732, 791579, 0);
		}

		public static string DSk()
		{
			return Cache[20733] ?? DecodeString(20733, 791579, 0);
		}

		public static string DSl()
		{
			return Cache[20734] ?? DecodeString(20734, 791579, 0);
		}

		public static string DSm()
		{
			return Cache[20735] ?? DecodeString(20735, 791579, 0);
		}

		public static string DSn()
		{
			return Cache[20736] ?? DecodeString(20736, 791579, 0);
		}

		public static string DSo()
		{
			return Cache[20737] ?? DecodeString(20737, 791579, 0);
		}

		public static string DSp()
		{
			return Cache[20738] ?? DecodeString(20738, 791579, 0);
		}

		public static string DTA()
		{
			return Cache[20739] ?? DecodeString(20739, 791579, 0);
		}

		public static string DTB()
		{
			return Cache[20740] ?? DecodeString(20740, 791579, 0);
		}

		public static string DTC()
		{
			return Cache[20741] ?? DecodeString(20741, 791579, 0);
		}

		public static string DTD()
		{
			return Cache[20742] ?? DecodeString(20742, 791579, 0);
		}

		public static string DTE()
		{
			return Cache[20743] ?? DecodeString(20743, 791579, 0);
		}

		public static string DTF()
		{
			return Cache[20744] ?? DecodeString(20744, 791579, 0);
		}

		public static string DTG()
		{
			return Cache[20745] ?? DecodeString(20745, 791579, 0);
		}

		public static string DTH()
		{
			return Cache[20746] ?? DecodeString(20746, 791579, 0);
		}

		public static string DTI()
		{
			return Cache[20747] ?? DecodeString(20747, 791579, 0);
		}

		public static string DTJ()
		{
			return Cache[20748] ?? DecodeString(20748, 791579, 0);
		}

		public static string DTK()
		{
			return Cache[20749] ?? DecodeString(20749, 791579, 0);
		}

		public static string DTY()
		{
			return Cache[20750] ?? DecodeString(20750, 791579, 0);
		}

		public static string DTZ()
		{
			return Cache[20751] ?? DecodeString(20751, 791579, 0);
		}

		public static string DTa()
		{
			return Cache[20752] ?? DecodeString(20752, 791579, 0);
		}

		public static string DTb()
		{
			return Cache[20753] ?? DecodeString(20753, 791579, 0);
		}

		public static string DTc()
		{
			return Cache[20754] ?? DecodeString(20754, 791579, 0);
		}

		public static string DTd()
		{
			return Cache[20755] ?? DecodeString(20755, 791579, 0);
		}

		public static string DTe()
		{
			return Cache[20756] ?? DecodeString(20756, 791579, 0);
		}

		public static string DTf()
		{
			return Cache[20757] ?? DecodeString(20757, 791579, 0);
		}

		public static string DTg()
		{
			return Cache[20758] ?? DecodeString(20758, 791579, 0);
		}

		public static string DTh()
		{
			return Cache[20759] ?? DecodeString(20759, 791579, 0);
		}

		public static string DTi()
		{
			return Cache[20760] ?? DecodeString(20760, 791579, 0);
		}

		public static string DTj()
		{
			return Cache[20761] ?? DecodeString(20761, 791579, 0);
		}

		public static string DTk()
		{
			return Cache[20762] ?? DecodeString(20762, 791579, 0);
		}

		public static string DTy()
		{
			return Cache[20763] ?? DecodeString(20763, 791579, 0);
		}

		public static string DTz()
		{
			return Cache[20764] ?? DecodeString(20764, 791579, 0);
		}

		public static string DUA()
		{
			return Cache[20765] ?? DecodeString(20765, 791579, 0);
		}

		public static string DUB()
		{
			return Cache[20766] ?? DecodeString(20766, 791579, 0);
		}

		public static string DUC()
		{
			return Cache[20767] ?? DecodeString(20767, 791579, 0);
		}

		public static string DUD()
		{
			return Cache[20768] ?? DecodeString(20768, 791579, 0);
		}

		public static string DUE()
		{
			return Cache[20769] ?? DecodeString(20769, 791579, 0);
		}

		public static string DUF()
		{
			return Cache[20770] ?? DecodeString(20770, 791579, 0);
		}

		public static string DUG()
		{
			return Cache[20771] ?? DecodeString(20771, 791579, 0);
		}

		public static string DUH()
		{
			return Cache[20772] ?? DecodeString(20772, 791579, 0);
		}

		public static string DUI()
		{
			return Cache[20773] ?? DecodeString(20773, 791579, 0);
		}

		public static string DUJ()
		{
			return Cache[20774] ?? DecodeString(20774, 791579, 0);
		}

		public static string DUK()
		{
			return Cache[20775] ?? DecodeString(20775, 791579, 0);
		}

		public static string DUL()
		{
			return Cache[20776] ?? DecodeString(20776, 791579, 0);
		}

		public static string DUM()
		{
			return Cache[20777] ?? DecodeString(20777, 791579, 0);
		}

		public static string DUN()
		{
			return Cache[20778] ?? DecodeString(20778, 791579, 0);
		}

		public static string DUO()
		{
			return Cache[20779] ?? DecodeString(20779, 791579, 0);
		}

		public static string DUa()
		{
			return Cache[20780] ?? DecodeString(20780, 791579, 0);
		}

		public static string DUb()
		{
			return Cache[20781] ?? DecodeString(20781, 791579, 0);
		}

		public static string DUc()
		{
			return Cache[20782] ?? DecodeString(20782, 791579, 0);
		}

		public static string DUd()
		{
			return Cache[20783] ?? DecodeString(20783, 791579, 0);
		}

		public static string DUe()
		{
			return Cache[20784] ?? DecodeString(20784, 791579, 0);
		}

		public static string DUf()
		{
			return Cache[20785] ?? DecodeString(20785, 791579, 0);
		}

		public static string DUg()
		{
			return Cache[20786] ?? DecodeString(20786, 791579, 0);
		}

		public static string DUh()
		{
			return Cache[20787] ?? DecodeString(20787, 791579, 0);
		}

		public static string DUi()
		{
			return Cache[20788] ?? DecodeString(20788, 791579, 0);
		}

		public static string DUj()
		{
			return Cache[20789] ?? DecodeString(20789, 791579, 0);
		}

		public static string DUk()
		{
			return Cache[20790] ?? DecodeString(20790, 791579, 0);
		}

		public static string DUl()
		{
			return Cache[20791] ?? DecodeString(20791, 791579, 0);
		}

		public static string DUm()
		{
			return Cache[20792] ?? DecodeString(20792, 791579, 0);
		}

		public static string DUn()
		{
			return Cache[20793] ?? DecodeString(20793, 791579, 0);
		}

		public static string DVE()
		{
			return Cache[20794] ?? DecodeString(20794, 791579, 0);
		}

		public static string DVF()
		{
			return Cache[20795] ?? DecodeString(20795, 791579, 0);
		}

		public static string DVG()
		{
			return Cache[20796] ?? DecodeString(20796, 791579, 0);
		}

		public static string DVH()
		{
			return Cache[20797] ?? DecodeString(20797, 791579, 0);
		}

		public static string DVI()
		{
			return Cache[20798] ?? DecodeString(20798, 791579, 0);
		}

		public static string DVJ()
		{
			return Cache[20799] ?? DecodeString(20799, 791579, 0);
		}

		public static string DVK()
		{
			return Cache[20800] ?? DecodeString(20800, 791579, 0);
		}

		public static string DVL()
		{
			return Cache[20801] ?? DecodeString(20801, 791579, 0);
		}

		public static string DVM()
		{
			return Cache[20802] ?? DecodeString(20802, 791579, 0);
		}

		public static string DVV()
		{
			return Cache[20803] ?? DecodeString(20803, 791579, 0);
		}

		public static string DVY()
		{
			return Cache[20804] ?? DecodeString(20804, 791579, 0);
		}

		public static string DVZ()
		{
			return Cache[20805] ?? DecodeString(20805, 791579, 0);
		}

		public static string DVd()
		{
			return Cache[20806] ?? DecodeString(20806, 791579, 0);
		}

		public static string DVe()
		{
			return Cache[20807] ?? DecodeString(20807, 791579, 0);
		}

		public static string DVf()
		{
			return Cache[20808] ?? DecodeString(20808, 791579, 0);
		}

		public static string DVg()
		{
			return Cache[20809] ?? DecodeString(20809, 791579, 0);
		}

		public static string DVh()
		{
			return Cache[20810] ?? DecodeString(20810, 791579, 0);
		}

		public static string DVi()
		{
			return Cache[20811] ?? DecodeString(20811, 791579, 0);
		}

		public static string DVj()
		{
			return Cache[20812] ?? DecodeString(20812, 791579, 0);
		}

		public static string DVk()
		{
			return Cache[20813] ?? DecodeString(20813, 791579, 0);
		}

		public static string DVl()
		{
			return Cache[20814] ?? DecodeString(20814, 791579, 0);
		}

		public static string DVn()
		{
			return Cache[20815] ?? DecodeString(20815, 791579, 0);
		}

		public static string DVx()
		{
			return Cache[20816] ?? DecodeString(20816, 791579, 0);
		}

		public static string DVy()
		{
			return Cache[20817] ?? DecodeString(20817, 791579, 0);
		}

		public static string DVz()
		{
			return Cache[20818] ?? DecodeString(20818, 791579, 0);
		}

		public static string DWF()
		{
			return Cache[20819] ?? DecodeString(20819, 791579, 0);
		}

		public static string DWG()
		{
			return Cache[20820] ?? DecodeString(20820, 791579, 0);
		}

		public static string DWH()
		{
			return Cache[20821] ?? DecodeString(20821, 791579, 0);
		}

		public static string DWI()
		{
			return Cache[20822] ?? DecodeString(20822, 791579, 0);
		}

		public static string DWJ()
		{
			return Cache[20823] ?? DecodeString(20823, 791579, 0);
		}

		public static string DWK()
		{
			return Cache[20824] ?? DecodeString(20824, 791579, 0);
		}

		public static string DWL()
		{
			return Cache[20825] ?? DecodeString(20825, 791579, 0);
		}

		public static string DWM()
		{
			return Cache[20826] ?? DecodeString(20826, 791579, 0);
		}

		public static string DWN()
		{
			return Cache[20827] ?? DecodeString(20827, 791579, 0);
		}

		public static string DWO()
		{
			return Cache[20828] ?? DecodeString(20828, 791579, 0);
		}

		public static string DWP()
		{
			return Cache[20829] ?? DecodeString(20829, 791579, 0);
		}

		public static string DWQ()
		{
			return Cache[20830] ?? DecodeString(20830, 791579, 0);
		}

		public static string DWR()
		{
			return Cache[20831] ?? DecodeString(20831, 791579, 0);
		}

		public static string DWS()
		{
			return Cache[20832] ?? DecodeString(20832, 791579, 0);
		}

		public static string DWT()
		{
			return Cache[20833] ?? DecodeString(20833, 791579, 0);
		}

		public static string DWU()
		{
			return Cache[20834] ?? DecodeString(20834, 791579, 0);
		}

		public static string DWe()
		{
			return Cache[20835] ?? DecodeString(20835, 791579, 0);
		}

		public static string DWf()
		{
			return Cache[20836] ?? DecodeString(20836, 791579, 0);
		}

		public static string DWg()
		{
			return Cache[20837] ?? DecodeString(20837, 791579, 0);
		}

		public static string DWh()
		{
			return Cache[20838] ?? DecodeString(20838, 791579, 0);
		}

		public static string DWj()
		{
			return Cache[20839] ?? DecodeString(20839, 791579, 0);
		}

		public static string DWk()
		{
			return Cache[20840] ?? DecodeString(20840, 791579, 0);
		}

		public static string DWl()
		{
			return Cache[20841] ?? DecodeString(20841, 791579, 0);
		}

		public static string DWm()
		{
			return Cache[20842] ?? DecodeString(20842, 791579, 0);
		}

		public static string DWn()
		{
			return Cache[20843] ?? DecodeString(20843, 791579, 0);
		}

		public static string DWo()
		{
			return Cache[20844] ?? DecodeString(20844, 791579, 0);
		}

		public static string DWp()
		{
			return Cache[20845] ?? DecodeString(20845, 791579, 0);
		}

		public static string DWq()
		{
			return Cache[20846] ?? DecodeString(20846, 791579, 0);
		}

		public static string DWr()
		{
			return Cache[20847] ?? DecodeString(20847, 791579, 0);
		}

		public static string DWs()
		{
			return Cache[20848] ?? DecodeString(20848, 791579, 0);
		}

		public static string DWt()
		{
			return Cache[20849] ?? DecodeString(20849, 791579, 0);
		}

		public static string DX()
		{
			return Cache[20850] ?? DecodeString(20850, 791579, 0);
		}

		public static string DYC()
		{
			return Cache[20851] ?? DecodeString(20851, 791579, 0);
		}

		public static string DYF()
		{
			return Cache[20852] ?? DecodeString(20852, 791579, 0);
		}

		public static string DYG()
		{
			return Cache[20853] ?? DecodeString(20853, 791579, 0);
		}

		public static string DYH()
		{
			return Cache[20854] ?? DecodeString(20854, 791579, 0);
		}

		public static string DYI()
		{
			return Cache[20855] ?? DecodeString(20855, 791579, 0);
		}

		public static string DYJ()
		{
			return Cache[20856] ?? DecodeString(20856, 791579, 0);
		}

		public static string DYK()
		{
			return Cache[20857] ?? DecodeString(20857, 791579, 0);
		}

		public static string DYL()
		{
			return Cache[20858] ?? DecodeString(20858, 791579, 0);
		}

		public static string DYM()
		{
			return Cache[20859] ?? DecodeString(20859, 791579, 0);
		}

		public static string DYN()
		{
			return Cache[20860] ?? DecodeString(20860, 791579, 0);
		}

		public static string DYO()
		{
			return Cache[20861] ?? DecodeString(20861, 791579, 0);
		}

		public static string DYP()
		{
			return Cache[20862] ?? DecodeString(20862, 791579, 0);
		}

		public static string DYQ()
		{
			return Cache[20863] ?? DecodeString(20863, 791579, 0);
		}

		public static string DYR()
		{
			return Cache[20864] ?? DecodeString(20864, 791579, 0);
		}

		public static string DYb()
		{
			return Cache[20865] ?? DecodeString(20865, 791579, 0);
		}

		public static string DYe()
		{
			return Cache[20866] ?? DecodeString(20866, 791579, 0);
		}

		public static string DYf()
		{
			return Cache[20867] ?? DecodeString(20867, 791579, 0);
		}

		public static string DYg()
		{
			return Cache[20868] ?? DecodeString(20868, 791579, 0);
		}

		public static string DYh()
		{
			return Cache[20869] ?? DecodeString(20869, 791579, 0);
		}

		public static string DYi()
		{
			return Cache[20870] ?? DecodeString(20870, 791579, 0);
		}

		public static string DYj()
		{
			return Cache[20871] ?? DecodeString(20871, 791579, 0);
		}

		public static string DYk()
		{
			return Cache[20872] ?? DecodeString(20872, 791579, 0);
		}

		public static string DYl()
		{
			return Cache[20873] ?? DecodeString(20873, 791579, 0);
		}

		public static string DYm()
		{
			return Cache[20874] ?? DecodeString(20874, 791579, 0);
		}

		public static string DYn()
		{
			return Cache[20875] ?? DecodeString(20875, 791579, 0);
		}

		public static string DYo()
		{
			return Cache[20876] ?? DecodeString(20876, 791579, 0);
		}

		public static string DYp()
		{
			return Cache[20877] ?? DecodeString(20877, 791579, 0);
		}

		public static string DYq()
		{
			return Cache[20878] ?? DecodeString(20878, 791579, 0);
		}

		public static string Dash()
		{
			return Cache[20879] ?? DecodeString(20879, 791579, 0);
		}

		public static string DashSeparator()
		{
			return Cache[20880] ?? DecodeString(20880, 791579, 0);
		}

		public static string Day()
		{
			return Cache[20881] ?? DecodeString(20881, 791579, 0);
		}

		public static string DbSameLabel()
		{
			return Cache[20882] ?? DecodeString(20882, 791579, 0);
		}

		public static string Dead()
		{
			return Cache[20883] ?? DecodeString(20883, 791579, 0);
		}

		public static string DeadendGroupCaption()
		{
			return Cache[20884] ?? DecodeString(20884, 791579, 0);
		}

		public static string DebugDirVariable()
		{
			return Cache[20885] ?? DecodeString(20885, 791579, 0);
		}

		public static string DefaultBuild()
		{
			return Cache[20886] ?? DecodeString(20886, 791579, 0);
		}

		public static string DefaultCableMark()
		{
			return Cache[20887] ?? DecodeString(20887, 791579, 0);
		}

		public static string DefaultConductors()
		{
			return Cache[20888] ?? DecodeString(20888, 791579, 0);
		}

		public static string DefaultCurb()
		{
			return Cache[20889] ?? DecodeString(20889, 791579, 0);
		}

		public static string DefaultDecisionId()
		{
			return Cache[20890] ?? DecodeString(20890, 791579, 0);
		}

		public static string DefaultIce()
		{
			return Cache[20891] ?? DecodeString(20891, 791579, 0);
		}

		public static string DefaultLayingKind()
		{
			return Cache[20892] ?? DecodeString(20892, 791579, 0);
		}

		public static string DefaultLinetype()
		{
			return Cache[20893] ?? DecodeString(20893, 791579, 0);
		}

		public static string DefaultLoadMethod()
		{
			return Cache[20894] ?? DecodeString(20894, 791579, 0);
		}

		public static string DefaultMeter()
		{
			return Cache[20895] ?? DecodeString(20895, 791579, 0);
		}

		public static string DefaultPlace()
		{
			return Cache[20896] ?? DecodeString(20896, 791579, 0);
		}

		public static string DefaultShape()
		{
			return Cache[20897] ?? DecodeString(20897, 791579, 0);
		}

		public static string DefaultStpRow()
		{
			return Cache[20898] ?? DecodeString(20898, 791579, 0);
		}

		public static string DefaultTargetLine()
		{
			return Cache[20899] ?? DecodeString(20899, 791579, 0);
		}

		public static string DefaultTpName()
		{
			return Cache[20900] ?? DecodeString(20900, 791579, 0);
		}

		public static string DefaultTransport()
		{
			return Cache[20901] ?? DecodeString(20901, 791579, 0);
		}

		public static string DefaultWind()
		{
			return Cache[20902] ?? DecodeString(20902, 791579, 0);
		}

		public static string DegreeSeparator()
		{
			return Cache[20903] ?? DecodeString(20903, 791579, 0);
		}

		public static string DegreeSign()
		{
			return Cache[20904] ?? DecodeString(20904, 791579, 0);
		}

		public static string DegreeSuffix()
		{
			return Cache[20905] ?? DecodeString(20905, 791579, 0);
		}

		public static string DegreesFormat()
		{
			return Cache[20906] ?? DecodeString(20906, 791579, 0);
		}

		public static string DegreesSuffix()
		{
			return Cache[20907] ?? DecodeString(20907, 791579, 0);
		}

		public static string DeltaPrefix()
		{
			return Cache[20908] ?? DecodeString(20908, 791579, 0);
		}

		public static string DemoEnTitle()
		{
			return Cache[20909] ?? DecodeString(20909, 791579, 0);
		}

		public static string DemoEvTitle()
		{
			return Cache[20910] ?? DecodeString(20910, 791579, 0);
		}

		public static string DemoLampFolder()
		{
			return Cache[20911] ?? DecodeString(20911, 791579, 0);
		}

		public static string DemoLampName()
		{
			return Cache[20912] ?? DecodeString(20912, 791579, 0);
		}

		public static string DemoRootFolder()
		{
			return Cache[20913] ?? DecodeString(20913, 791579, 0);
		}

		public static string DepthFormat()
		{
			return Cache[20914] ?? DecodeString(20914, 791579, 0);
		}

		public static string DepthLeftPrefix()
		{
			return Cache[20915] ?? DecodeString(20915, 791579, 0);
		}

		public static string DepthLeftSuffix()
		{
			return Cache[20916] ?? DecodeString(20916, 791579, 0);
		}

		public static string DepthLineCount()
		{
			return Cache[20917] ?? DecodeString(20917, 791579, 0);
		}

		public static string DepthLineIndex()
		{
			return Cache[20918] ?? DecodeString(20918, 791579, 0);
		}

		public static string DepthLinePrefix()
		{
			return Cache[20919] ?? DecodeString(20919, 791579, 0);
		}

		public static string DepthQuestionMiddle()
		{
			return Cache[20920] ?? DecodeString(20920, 791579, 0);
		}

		public static string DepthQuestionPrefix()
		{
			return Cache[20921] ?? DecodeString(20921, 791579, 0);
		}

		public static string DepthQuestionSuffix()
		{
			return Cache[20922] ?? DecodeString(20922, 791579, 0);
		}

		public static string DepthSeparator()
		{
			return Cache[20923] ?? DecodeString(20923, 791579, 0);
		}

		public static string DepthUsedPrefix()
		{
			return Cache[20924] ?? DecodeString(20924, 791579, 0);
		}

		public static string DepthUsedSuffix()
		{
			return Cache[20925] ?? DecodeString(20925, 791579, 0);
		}

		public static string DesignationMarkerShown()
		{
			return Cache[20926] ?? DecodeString(20926, 791579, 0);
		}

		public static string DesignationNotLoaded()
		{
			return Cache[20927] ?? DecodeString(20927, 791579, 0);
		}

		public static string DesignationValue()
		{
			return Cache[20928] ?? DecodeString(20928, 791579, 0);
		}

		public static string DetailClose()
		{
			return Cache[20929] ?? DecodeString(20929, 791579, 0);
		}

		public static string DetailOpen()
		{
			return Cache[20930] ?? DecodeString(20930, 791579, 0);
		}

		public static string DeviceKind1()
		{
			return Cache[20931] ?? DecodeString(20931, 791579, 0);
		}

		public static string DeviceKind2()
		{
			return Cache[20932] ?? DecodeString(20932, 791579, 0);
		}

		public static string DeviceKind3()
		{
			return Cache[20933] ?? DecodeString(20933, 791579, 0);
		}

		public static string DeviceKind4()
		{
			return Cache[20934] ?? DecodeString(20934, 791579, 0);
		}

		public static string DeviceLinkedToItself()
		{
			return Cache[20935] ?? DecodeString(20935, 791579, 0);
		}

		public static string DeviceTagPrefix()
		{
			return Cache[20936] ?? DecodeString(20936, 791579, 0);
		}

		public static string Diag242Branches()
		{
			return Cache[20937] ?? DecodeString(20937, 791579, 0);
		}

		public static string Diag242BusHead()
		{
			return Cache[20938] ?? DecodeString(20938, 791579, 0);
		}

		public static string Diag242BusSecond()
		{
			return Cache[20939] ?? DecodeString(20939, 791579, 0);
		}

		public static string Diag242BusTail()
		{
			return Cache[20940] ?? DecodeString(20940, 791579, 0);
		}

		public static string Diag242CategoryFailed()
		{
			return Cache[20941] ?? DecodeString(20941, 791579, 0);
		}

		public static string Diag242CategoryHead()
		{
			return Cache[20942] ?? DecodeString(20942, 791579, 0);
		}

		public static string Diag242EmFailed()
		{
			return Cache[20943] ?? DecodeString(20943, 791579, 0);
		}

		public static string Diag242EmHead()
		{
			return Cache[20944] ?? DecodeString(20944, 791579, 0);
		}

		public static string Diag242GapFailed()
		{
			return Cache[20945] ?? DecodeString(20945, 791579, 0);
		}

		public static string Diag242GapHead()
		{
			return Cache[20946] ?? DecodeString(20946, 791579, 0);
		}

		public static string Diag242Head()
		{
			return Cache[20947] ?? DecodeString(20947, 791579, 0);
		}

		public static string Diag242ModuleConst()
		{
			return Cache[20948] ?? DecodeString(20948, 791579, 0);
		}

		public static string Diag242OrderLabel()
		{
			return Cache[20949] ?? DecodeString(20949, 791579, 0);
		}

		public static string Diag242ReserveFailed()
		{
			return Cache[20950] ?? DecodeString(20950, 791579, 0);
		}

		public static string Diag242ReserveHead()
		{
			return Cache[20951] ?? DecodeString(20951, 791579, 0);
		}

		public static string Diag242RightLabel()
		{
			return Cache[20952] ?? DecodeString(20952, 791579, 0);
		}

		public static string Diag242SchemeFailed()
		{
			return Cache[20953] ?? DecodeString(20953, 791579, 0);
		}

		public static string Diag242SchemeHead()
		{
			return Cache[20954] ?? DecodeString(20954, 791579, 0);
		}

		public static string Diag242SpecialLabel()
		{
			return Cache[20955] ?? DecodeString(20955, 791579, 0);
		}

		public static string Diag242TwoVectors()
		{
			return Cache[20956] ?? DecodeString(20956, 791579, 0);
		}

		public static string Diag265pMenuEntity()
		{
			return Cache[20957] ?? DecodeString(20957, 791579, 0);
		}

		public static string Diag265pNoPoleHover()
		{
			return Cache[20958] ?? DecodeString(20958, 791579, 0);
		}

		public static string Diag265pReport()
		{
			return Cache[20959] ?? DecodeString(20959, 791579, 0);
		}

		public static string Diag265pSelLeft()
		{
			return Cache[20960] ?? DecodeString(20960, 791579, 0);
		}

		public static string Diag265pSelectOf()
		{
			return Cache[20961] ?? DecodeString(20961, 791579, 0);
		}

		public static string DiagFileName()
		{
			return Cache[20962] ?? DecodeString(20962, 791579, 0);
		}

		public static string DiagFolderVariable()
		{
			return Cache[20963] ?? DecodeString(20963, 791579, 0);
		}

		public static string DiagFrameName()
		{
			return Cache[20964] ?? DecodeString(20964, 791579, 0);
		}

		public static string DiagGroupsLabel()
		{
			return Cache[20965] ?? DecodeString(20965, 791579, 0);
		}

		public static string DiagHashPrefix()
		{
			return Cache[20966] ?? DecodeString(20966, 791579, 0);
		}

		public static string DiagP200Done()
		{
			return Cache[20967] ?? DecodeString(20967, 791579, 0);
		}

		public static string DiagP200ErrorPrefix()
		{
			return Cache[20968] ?? DecodeString(20968, 791579, 0);
		}

		public static string DiagP200FileName()
		{
			return Cache[20969] ?? DecodeString(20969, 791579, 0);
		}

		public static string DiagP201Done()
		{
			return Cache[20970] ?? DecodeString(20970, 791579, 0);
		}

		public static string DiagP201FileName()
		{
			return Cache[20971] ?? DecodeString(20971, 791579, 0);
		}

		public static string DiagP223Title()
		{
			return Cache[20972] ?? DecodeString(20972, 791579, 0);
		}

		public static string DiagPointsLabel()
		{
			return Cache[20973] ?? DecodeString(20973, 791579, 0);
		}

		public static string DiagnosticsSentText()
		{
			return Cache[20974] ?? DecodeString(20974, 791579, 0);
		}

		public static string DiameterFormat()
		{
			return Cache[20975] ?? DecodeString(20975, 791579, 0);
		}

		public static string DiameterText()
		{
			return Cache[20976] ?? DecodeString(20976, 791579, 0);
		}

		public static string DifferentTrenchesEnd()
		{
			return Cache[20977] ?? DecodeString(20977, 791579, 0);
		}

		public static string DifferentTrenchesStart()
		{
			return Cache[20978] ?? DecodeString(20978, 791579, 0);
		}

		public static string DimRowLabel()
		{
			return Cache[20979] ?? DecodeString(20979, 791579, 0);
		}

		public static string DimensionDxfName()
		{
			return Cache[20980] ?? DecodeString(20980, 791579, 0);
		}

		public static string DirXKey()
		{
			return Cache[20981] ?? DecodeString(20981, 791579, 0);
		}

		public static string DirYKey()
		{
			return Cache[20982] ?? DecodeString(20982, 791579, 0);
		}

		public static string DisconnectionTimeRule()
		{
			return Cache[20983] ?? DecodeString(20983, 791579, 0);
		}

		public static string DisconnectionTimeWhere()
		{
			return Cache[20984] ?? DecodeString(20984, 791579, 0);
		}

		public static string DismantleInstallationPrefix()
		{
			return Cache[20985] ?? DecodeString(20985, 791579, 0);
		}

		public static string DismantleLampRow()
		{
			return Cache[20986] ?? DecodeString(20986, 791579, 0);
		}

		public static string DismantleSupportPrefix()
		{
			return Cache[20987] ?? DecodeString(20987, 791579, 0);
		}

		public static string DismantleTitlePrefix()
		{
			return Cache[20988] ?? DecodeString(20988, 791579, 0);
		}

		public static string DismantleWireNote()
		{
			return Cache[20989] ?? DecodeString(20989, 791579, 0);
		}

		public static string DismantleWireRow()
		{
			return Cache[20990] ?? DecodeString(20990, 791579, 0);
		}

		public static string DistanceBetween()
		{
			return Cache[20991] ?? DecodeString(20991, 791579, 0);
		}

		public static string DistanceFormat()
		{
			return Cache[20992] ?? DecodeString(20992, 791579, 0);
		}

		public static string DistanceGroup1KindA()
		{
			return Cache[20993] ?? DecodeString(20993, 791579, 0);
		}

		public static string DistanceGroup1KindB()
		{
			return Cache[20994] ?? DecodeString(20994, 791579, 0);
		}

		public static string DistanceGroup1Title()
		{
			return Cache[20995] ?? DecodeString(20995, 791579, 0);
		}

		public static string DistanceGroup2Kind()
		{
			return Cache[20996] ?? DecodeString(20996, 791579, 0);
		}

		public static string DistanceGroup2Title()
		{
			return Cache[20997] ?? DecodeString(20997, 791579, 0);
		}

		public static string DistancePrefix()
		{
			return Cache[20998] ?? DecodeString(20998, 791579, 0);
		}

		public static string DistanceRule()
		{
			return Cache[20999] ?? DecodeString(20999, 791579, 0);
		}

		public static string DistanceSuffix()
		{
			return Cache[21000] ?? DecodeString(21000, 791579, 0);
		}

		public static string DistanceWhere()
		{
			return Cache[21001] ?? DecodeString(21001, 791579, 0);
		}

		public static string Distribution()
		{
			return Cache[21002] ?? DecodeString(21002, 791579, 0);
		}

		public static string DkA()
		{
			return Cache[21003] ?? DecodeString(21003, 791579, 0);
		}

		public static string DkB()
		{
			return Cache[21004] ?? DecodeString(21004, 791579, 0);
		}

		public static string DkH()
		{
			return Cache[21005] ?? DecodeString(21005, 791579, 0);
		}

		public static string DkQ()
		{
			return Cache[21006] ?? DecodeString(21006, 791579, 0);
		}

		public static string DkR()
		{
			return Cache[21007] ?? DecodeString(21007, 791579, 0);
		}

		public static string DkS()
		{
			return Cache[21008] ?? DecodeString(21008, 791579, 0);
		}

		public static string DkT()
		{
			return Cache[21009] ?? DecodeString(21009, 791579, 0);
		}

		public static string DkU()
		{
			return Cache[21010] ?? DecodeString(21010, 791579, 0);
		}

		public static string DkV()
		{
			return Cache[21011] ?? DecodeString(21011, 791579, 0);
		}

		public static string DkW()
		{
			return Cache[21012] ?? DecodeString(21012, 791579, 0);
		}

		public static string DkX()
		{
			return Cache[21013] ?? DecodeString(21013, 791579, 0);
		}

		public static string DkY()
		{
			return Cache[21014] ?? DecodeString(21014, 791579, 0);
		}

		public static string DkZ()
		{
			return Cache[21015] ?? DecodeString(21015, 791579, 0);
		}

		public static string Dka()
		{
			return Cache[21016] ?? DecodeString(21016, 791579, 0);
		}

		public static string Dkh()
		{
			return Cache[21017] ?? DecodeString(21017, 791579, 0);
		}

		public static string Dkq()
		{
			return Cache[21018] ?? DecodeString(21018, 791579, 0);
		}

		public static string Dkr()
		{
			return Cache[21019] ?? DecodeString(21019, 791579, 0);
		}

		public static string Dks()
		{
			return Cache[21020] ?? DecodeString(21020, 791579, 0);
		}

		public static string Dkt()
		{
			return Cache[21021] ?? DecodeString(21021, 791579, 0);
		}

		public static string Dku()
		{
			return Cache[21022] ?? DecodeString(21022, 791579, 0);
		}

		public static string Dkv()
		{
			return Cache[21023] ?? DecodeString(21023, 791579, 0);
		}

		public static string Dkw()
		{
			return Cache[21024] ?? DecodeString(21024, 791579, 0);
		}

		public static string Dkx()
		{
			return Cache[21025] ?? DecodeString(21025, 791579, 0);
		}

		public static string Dky()
		{
			return Cache[21026] ?? DecodeString(21026, 791579, 0);
		}

		public static string Dkz()
		{
			return Cache[21027] ?? DecodeString(21027, 791579, 0);
		}

		public static string Dla()
		{
			return Cache[21028] ?? DecodeString(21028, 791579, 0);
		}

		public static string Dlm()
		{
			return Cache[21029] ?? DecodeString(21029, 791579, 0);
		}

		public static string DmZ()
		{
			return Cache[21030] ?? DecodeString(21030, 791579, 0);
		}

		public static string Dmz()
		{
			return Cache[21031] ?? DecodeString(21031, 791579, 0);
		}

		public static string Doc()
		{
			return Cache[21032] ?? DecodeString(21032, 791579, 0);
		}

		public static string DocTableName()
		{
			return Cache[21033] ?? DecodeString(21033, 791579, 0);
		}

		public static string DocWidthLabel()
		{
			return Cache[21034] ?? DecodeString(21034, 791579, 0);
		}

		public static string DocsKey()
		{
			return Cache[21035] ?? DecodeString(21035, 791579, 0);
		}

		public static string DocsStart()
		{
			return Cache[21036] ?? DecodeString(21036, 791579, 0);
		}

		public static string DocsWhere()
		{
			return Cache[21037] ?? DecodeString(21037, 791579, 0);
		}

		public static string DocumentActivatedReason()
		{
			return Cache[21038] ?? DecodeString(21038, 791579, 0);
		}

		public static string DocumentDestroyedReason()
		{
			return Cache[21039] ?? DecodeString(21039, 791579, 0);
		}

		public static string Dom()
		{
			return Cache[21040] ?? DecodeString(21040, 791579, 0);
		}

		public static string DomainErrorContext()
		{
			return Cache[21041] ?? DecodeString(21041, 791579, 0);
		}

		public static string DoneRowsPrefix()
		{
			return Cache[21042] ?? DecodeString(21042, 791579, 0);
		}

		public static string DotCountMismatch()
		{
			return Cache[21043] ?? DecodeString(21043, 791579, 0);
		}

		public static string DotCountMismatchEnd()
		{
			return Cache[21044] ?? DecodeString(21044, 791579, 0);
		}

		public static string DotNotLinked()
		{
			return Cache[21045] ?? DecodeString(21045, 791579, 0);
		}

		public static string DotText()
		{
			return Cache[21046] ?? DecodeString(21046, 791579, 0);
		}

		public static string DotsAfterTrim()
		{
			return Cache[21047] ?? DecodeString(21047, 791579, 0);
		}

		public static string DotsLabel()
		{
			return Cache[21048] ?? DecodeString(21048, 791579, 0);
		}

		public static string DoubleCircuit()
		{
			return Cache[21049] ?? DecodeString(21049, 791579, 0);
		}

		public static string DoublePrimeText()
		{
			return Cache[21050] ?? DecodeString(21050, 791579, 0);
		}

		public static string DoubledMark()
		{
			return Cache[21051] ?? DecodeString(21051, 791579, 0);
		}

		public static string DqA()
		{
			return Cache[21052] ?? DecodeString(21052, 791579, 0);
		}

		public static string DqQ()
		{
			return Cache[21053] ?? DecodeString(21053, 791579, 0);
		}

		public static string DqR()
		{
			return Cache[21054] ?? DecodeString(21054, 791579, 0);
		}

		public static string DqS()
		{
			return Cache[21055] ?? DecodeString(21055, 791579, 0);
		}

		public static string DqT()
		{
			return Cache[21056] ?? DecodeString(21056, 791579, 0);
		}

		public static string DqU()
		{
			return Cache[21057] ?? DecodeString(21057, 791579, 0);
		}

		public static string DqV()
		{
			return Cache[21058] ?? DecodeString(21058, 791579, 0);
		}

		public static string DqW()
		{
			return Cache[21059] ?? DecodeString(21059, 791579, 0);
		}

		public static string Dqa()
		{
			return Cache[21060] ?? DecodeString(21060, 791579, 0);
		}

		public static string Dql()
		{
			return Cache[21061] ?? DecodeString(21061, 791579, 0);
		}

		public static string Dqp()
		{
			return Cache[21062] ?? DecodeString(21062, 791579, 0);
		}

		public static string Dqq()
		{
			return Cache[21063] ?? DecodeString(21063, 791579, 0);
		}

		public static string Dqr()
		{
			return Cache[21064] ?? DecodeString(21064, 791579, 0);
		}

		public static string Dqs()
		{
			return Cache[21065] ?? DecodeString(21065, 791579, 0);
		}

		public static string Dqt()
		{
			return Cache[21066] ?? DecodeString(21066, 791579, 0);
		}

		public static string Dqu()
		{
			return Cache[21067] ?? DecodeString(21067, 791579, 0);
		}

		public static string Dqv()
		{
			return Cache[21068] ?? DecodeString(21068, 791579, 0);
		}

		public static string DrD()
		{
			return Cache[21069] ?? DecodeString(21069, 791579, 0);
		}

		public static string DrE()
		{
			return Cache[21070] ?? DecodeString(21070, 791579, 0);
		}

		public static string DrF()
		{
			return Cache[21071] ?? DecodeString(21071, 791579, 0);
		}

		public static string DrG()
		{
			return Cache[21072] ?? DecodeString(21072, 791579, 0);
		}

		public static string DrH()
		{
			return Cache[21073] ?? DecodeString(21073, 791579, 0);
		}

		public static string DrI()
		{
			return Cache[21074] ?? DecodeString(21074, 791579, 0);
		}

		public static string DrJ()
		{
			return Cache[21075] ?? DecodeString(21075, 791579, 0);
		}

		public static string DrK()
		{
			return Cache[21076] ?? DecodeString(21076, 791579, 0);
		}

		public static string DrL()
		{
			return Cache[21077] ?? DecodeString(21077, 791579, 0);
		}

		public static string DrM()
		{
			return Cache[21078] ?? DecodeString(21078, 791579, 0);
		}

		public static string DrN()
		{
			return Cache[21079] ?? DecodeString(21079, 791579, 0);
		}

		public static string DrU()
		{
			return Cache[21080] ?? DecodeString(21080, 791579, 0);
		}

		public static string DrV()
		{
			return Cache[21081] ?? DecodeString(21081, 791579, 0);
		}

		public static string DrW()
		{
			return Cache[21082] ?? DecodeString(21082, 791579, 0);
		}

		public static string DrX()
		{
			return Cache[21083] ?? DecodeString(21083, 791579, 0);
		}

		public static string DrY()
		{
			return Cache[21084] ?? DecodeString(21084, 791579, 0);
		}

		public static string DrZ()
		{
			return Cache[21085] ?? DecodeString(21085, 791579, 0);
		}

		public static string DrawPrefix()
		{
			return Cache[21086] ?? DecodeString(21086, 791579, 0);
		}

		public static string DrawRoutePrefix()
		{
			return Cache[21087] ?? DecodeString(21087, 791579, 0);
		}

		public static string DrawingCommand()
		{
			return Cache[21088] ?? DecodeString(21088, 791579, 0);
		}

		public static string DrawingSymbols()
		{
			return Cache[21089] ?? DecodeString(21089, 791579, 0);
		}

		public static string DrawnAfterGroupLength()
		{
			return Cache[21090] ?? DecodeString(21090, 791579, 0);
		}

		public static string DrawnAfterLength()
		{
			return Cache[21091] ?? DecodeString(21091, 791579, 0);
		}

		public static string DrawnAfterScaleH()
		{
			return Cache[21092] ?? DecodeString(21092, 791579, 0);
		}

		public static string DrawnAfterScaleV()
		{
			return Cache[21093] ?? DecodeString(21093, 791579, 0);
		}

		public static string DrawnAfterTitle()
		{
			return Cache[21094] ?? DecodeString(21094, 791579, 0);
		}

		public static string DrawnEnd()
		{
			return Cache[21095] ?? DecodeString(21095, 791579, 0);
		}

		public static string DrawnKey()
		{
			return Cache[21096] ?? DecodeString(21096, 791579, 0);
		}

		public static string DrawnKind()
		{
			return Cache[21097] ?? DecodeString(21097, 791579, 0);
		}

		public static string DrawnTrenchEnd()
		{
			return Cache[21098] ?? DecodeString(21098, 791579, 0);
		}

		public static string Drc()
		{
			return Cache[21099] ?? DecodeString(21099, 791579, 0);
		}

		public static string Drd()
		{
			return Cache[21100] ?? DecodeString(21100, 791579, 0);
		}

		public static string Dre()
		{
			return Cache[21101] ?? DecodeString(21101, 791579, 0);
		}

		public static string Drf()
		{
			return Cache[21102] ?? DecodeString(21102, 791579, 0);
		}

		public static string Drg()
		{
			return Cache[21103] ?? DecodeString(21103, 791579, 0);
		}

		public static string Drh()
		{
			return Cache[21104] ?? DecodeString(21104, 791579, 0);
		}

		public static string Dri()
		{
			return Cache[21105] ?? DecodeString(21105, 791579, 0);
		}

		public static string DrillingMethod()
		{
			return Cache[21106] ?? DecodeString(21106, 791579, 0);
		}

		public static string Drj()
		{
			return Cache[21107] ?? DecodeString(21107, 791579, 0);
		}

		public static string Drk()
		{
			return Cache[21108] ?? DecodeString(21108, 791579, 0);
		}

		public static string Drl()
		{
			return Cache[21109] ?? DecodeString(21109, 791579, 0);
		}

		public static string Drm()
		{
			return Cache[21110] ?? DecodeString(21110, 791579, 0);
		}

		public static string DropCable()
		{
			return Cache[21111] ?? DecodeString(21111, 791579, 0);
		}

		public static string DropDesignation()
		{
			return Cache[21112] ?? DecodeString(21112, 791579, 0);
		}

		public static string DropR6Occupied()
		{
			return Cache[21113] ?? DecodeString(21113, 791579, 0);
		}

		public static string DropRowPrefix()
		{
			return Cache[21114] ?? DecodeString(21114, 791579, 0);
		}

		public static string DropRowSuffix()
		{
			return Cache[21115] ?? DecodeString(21115, 791579, 0);
		}

		public static string DropSinglePhase()
		{
			return Cache[21116] ?? DecodeString(21116, 791579, 0);
		}

		public static string DropThreePhase()
		{
			return Cache[21117] ?? DecodeString(21117, 791579, 0);
		}

		public static string DropWire()
		{
			return Cache[21118] ?? DecodeString(21118, 791579, 0);
		}

		public static string Dru()
		{
			return Cache[21119] ?? DecodeString(21119, 791579, 0);
		}

		public static string Drv()
		{
			return Cache[21120] ?? DecodeString(21120, 791579, 0);
		}

		public static string Drw()
		{
			return Cache[21121] ?? DecodeString(21121, 791579, 0);
		}

		public static string Drx()
		{
			return Cache[21122] ?? DecodeString(21122, 791579, 0);
		}

		public static string Dry()
		{
			return Cache[21123] ?? DecodeString(21123, 791579, 0);
		}

		public static string Drz()
		{
			return Cache[21124] ?? DecodeString(21124, 791579, 0);
		}

		public static string DsC()
		{
			return Cache[21125] ?? DecodeString(21125, 791579, 0);
		}

		public static string DsD()
		{
			return Cache[21126] ?? DecodeString(21126, 791579, 0);
		}

		public static string DsE()
		{
			return Cache[21127] ?? DecodeString(21127, 791579, 0);
		}

		public static string DsF()
		{
			return Cache[21128] ?? DecodeString(21128, 791579, 0);
		}

		public static string DsG()
		{
			return Cache[21129] ?? DecodeString(21129, 791579, 0);
		}

		public static string DsH()
		{
			return Cache[21130] ?? DecodeString(21130, 791579, 0);
		}

		public static string DsI()
		{
			return Cache[21131] ?? DecodeString(21131, 791579, 0);
		}

		public static string DsJ()
		{
			return Cache[21132] ?? DecodeString(21132, 791579, 0);
		}

		public static string DsK()
		{
			return Cache[21133] ?? DecodeString(21133, 791579, 0);
		}

		public static string DsL()
		{
			return Cache[21134] ?? DecodeString(21134, 791579, 0);
		}

		public static string DsM()
		{
			return Cache[21135] ?? DecodeString(21135, 791579, 0);
		}

		public static string DsN()
		{
			return Cache[21136] ?? DecodeString(21136, 791579, 0);
		}

		public static string DsO()
		{
			return Cache[21137] ?? DecodeString(21137, 791579, 0);
		}

		public static string DsP()
		{
			return Cache[21138] ?? DecodeString(21138, 791579, 0);
		}

		public static string DsQ()
		{
			return Cache[21139] ?? DecodeString(21139, 791579, 0);
		}

		public static string DsR()
		{
			return Cache[21140] ?? DecodeString(21140, 791579, 0);
		}

		public static string DsS()
		{
			return Cache[21141] ?? DecodeString(21141, 791579, 0);
		}

		public static string DsT()
		{
			return Cache[21142] ?? DecodeString(21142, 791579, 0);
		}

		public static string DsU()
		{
			return Cache[21143] ?? DecodeString(21143, 791579, 0);
		}

		public static string DsV()
		{
			return Cache[21144] ?? DecodeString(21144, 791579, 0);
		}

		public static string DsW()
		{
			return Cache[21145] ?? DecodeString(21145, 791579, 0);
		}

		public static string DsX()
		{
			return Cache[21146] ?? DecodeString(21146, 791579, 0);
		}

		public static string DsY()
		{
			return Cache[21147] ?? DecodeString(21147, 791579, 0);
		}

		public static string DsZ()
		{
			return Cache[21148] ?? DecodeString(21148, 791579, 0);
		}

		public static string Dsc()
		{
			return Cache[21149] ?? DecodeString(21149, 791579, 0);
		}

		public static string Dsd()
		{
			return Cache[21150] ?? DecodeString(21150, 791579, 0);
		}

		public static string Dse()
		{
			return Cache[21151] ?? DecodeString(21151, 791579, 0);
		}

		public static string Dsf()
		{
			return Cache[21152] ?? DecodeString(21152, 791579, 0);
		}

		public static string Dsg()
		{
			return Cache[21153] ?? DecodeString(21153, 791579, 0);
		}

		public static string Dsh()
		{
			return Cache[21154] ?? DecodeString(21154, 791579, 0);
		}

		public static string Dsi()
		{
			return Cache[21155] ?? DecodeString(21155, 791579, 0);
		}

		public static string Dsj()
		{
			return Cache[21156] ?? DecodeString(21156, 791579, 0);
		}

		public static string Dsk()
		{
			return Cache[21157] ?? DecodeString(21157, 791579, 0);
		}

		public static string Dsl()
		{
			return Cache[21158] ?? DecodeString(21158, 791579, 0);
		}

		public static string Dsm()
		{
			return Cache[21159] ?? DecodeString(21159, 791579, 0);
		}

		public static string Dsn()
		{
			return Cache[21160] ?? DecodeString(21160, 791579, 0);
		}

		public static string Dso()
		{
			return Cache[21161] ?? DecodeString(21161, 791579, 0);
		}

		public static string Dsp()
		{
			return Cache[21162] ?? DecodeString(21162, 791579, 0);
		}

		public static string Dsq()
		{
			return Cache[21163] ?? DecodeString(21163, 791579, 0);
		}

		public static string Dsr()
		{
			return Cache[21164] ?? DecodeString(21164, 791579, 0);
		}

		public static string Dss()
		{
			return Cache[21165] ?? DecodeString(21165, 791579, 0);
		}

		public static string Dst()
		{
			return Cache[21166] ?? DecodeString(21166, 791579, 0);
		}

		public static string Dsu()
		{
			return Cache[21167] ?? DecodeString(21167, 791579, 0);
		}

		public static string Dsv()
		{
			return Cache[21168] ?? DecodeString(21168, 791579, 0);
		}

		public static string Dsw()
		{
			return Cache[21169] ?? DecodeString(21169, 791579, 0);
		}

		public static string Dsx()
		{
			return Cache[21170] ?? DecodeString(21170, 791579, 0);
		}

		public static string Dsy()
		{
			return Cache[21171] ?? DecodeString(21171, 791579, 0);
		}

		public static string Dsz()
		{
			return Cache[21172] ?? DecodeString(21172, 791579, 0);
		}

		public static string DtA()
		{
			return Cache[21173] ?? DecodeString(21173, 791579, 0);
		}

		public static string DtE()
		{
			return Cache[21174] ?? DecodeString(21174, 791579, 0);
		}

		public static string DtF()
		{
			return Cache[21175] ?? DecodeString(21175, 791579, 0);
		}

		public static string DtG()
		{
			return Cache[21176] ?? DecodeString(21176, 791579, 0);
		}

		public static string DtH()
		{
			return Cache[21177] ?? DecodeString(21177, 791579, 0);
		}

		public static string DtI()
		{
			return Cache[21178] ?? DecodeString(21178, 791579, 0);
		}

		public static string DtJ()
		{
			return Cache[21179] ?? DecodeString(21179, 791579, 0);
		}

		public static string DtK()
		{
			return Cache[21180] ?? DecodeString(21180, 791579, 0);
		}

		public static string DtL()
		{
			return Cache[21181] ?? DecodeString(21181, 791579, 0);
		}

		public static string DtQ()
		{
			return Cache[21182] ?? DecodeString(21182, 791579, 0);
		}

		public static string DtR()
		{
			return Cache[21183] ?? DecodeString(21183, 791579, 0);
		}

		public static string DtS()
		{
			return Cache[21184] ?? DecodeString(21184, 791579, 0);
		}

		public static string DtT()
		{
			return Cache[21185] ?? DecodeString(21185, 791579, 0);
		}

		public static string DtU()
		{
			return Cache[21186] ?? DecodeString(21186, 791579, 0);
		}

		public static string DtV()
		{
			return Cache[21187] ?? DecodeString(21187, 791579, 0);
		}

		public static string DtW()
		{
			return Cache[21188] ?? DecodeString(21188, 791579, 0);
		}

		public static string DtX()
		{
			return Cache[21189] ?? DecodeString(21189, 791579, 0);
		}

		public static string DtY()
		{
			return Cache[21190] ?? DecodeString(21190, 791579, 0);
		}

		public static string DtZ()
		{
			return Cache[21191] ?? DecodeString(21191, 791579, 0);
		}

		public static string Dtb()
		{
			return Cache[21192] ?? DecodeString(21192, 791579, 0);
		}

		public static string Dtd()
		{
			return Cache[21193] ?? DecodeString(21193, 791579, 0);
		}

		public static string Dte()
		{
			return Cache[21194] ?? DecodeString(21194, 791579, 0);
		}

		public static string Dtf()
		{
			return Cache[21195] ?? DecodeString(21195, 791579, 0);
		}

		public static string Dtg()
		{
			return Cache[21196] ?? DecodeString(21196, 791579, 0);
		}

		public static string Dth()
		{
			return Cache[21197] ?? DecodeString(21197, 791579, 0);
		}

		public static string Dti()
		{
			return Cache[21198] ?? DecodeString(21198, 791579, 0);
		}

		public static string Dtj()
		{
			return Cache[21199] ?? DecodeString(21199, 791579, 0);
		}

		public static string Dtk()
		{
			return Cache[21200] ?? DecodeString(21200, 791579, 0);
		}

		public static string Dtp()
		{
			return Cache[21201] ?? DecodeString(21201, 791579, 0);
		}

		public static string Dtq()
		{
			return Cache[21202] ?? DecodeString(21202, 791579, 0);
		}

		public static string Dtr()
		{
			return Cache[21203] ?? DecodeString(21203, 791579, 0);
		}

		public static string Dts()
		{
			return Cache[21204] ?? DecodeString(21204, 791579, 0);
		}

		public static string Dtt()
		{
			return Cache[21205] ?? DecodeString(21205, 791579, 0);
		}

		public static string Dtu()
		{
			return Cache[21206] ?? DecodeString(21206, 791579, 0);
		}

		public static string Dtv()
		{
			return Cache[21207] ?? DecodeString(21207, 791579, 0);
		}

		public static string Dtw()
		{
			return Cache[21208] ?? DecodeString(21208, 791579, 0);
		}

		public static string Dtx()
		{
			return Cache[21209] ?? DecodeString(21209, 791579, 0);
		}

		public static string Dty()
		{
			return Cache[21210] ?? DecodeString(21210, 791579, 0);
		}

		public static string Dtz()
		{
			return Cache[21211] ?? DecodeString(21211, 791579, 0);
		}

		public static string DuC()
		{
			return Cache[21212] ?? DecodeString(21212, 791579, 0);
		}

		public static string DuL()
		{
			return Cache[21213] ?? DecodeString(21213, 791579, 0);
		}

		public static string DuM()
		{
			return Cache[21214] ?? DecodeString(21214, 791579, 0);
		}

		public static string DuN()
		{
			return Cache[21215] ?? DecodeString(21215, 791579, 0);
		}

		public static string DuO()
		{
			return Cache[21216] ?? DecodeString(21216, 791579, 0);
		}

		public static string DuP()
		{
			return Cache[21217] ?? DecodeString(21217, 791579, 0);
		}

		public static string DuQ()
		{
			return Cache[21218] ?? DecodeString(21218, 791579, 0);
		}

		public static string DuR()
		{
			return Cache[21219] ?? DecodeString(21219, 791579, 0);
		}

		public static string DuS()
		{
			return Cache[21220] ?? DecodeString(21220, 791579, 0);
		}

		public static string DuT()
		{
			return Cache[21221] ?? DecodeString(21221, 791579, 0);
		}

		public static string DuU()
		{
			return Cache[21222] ?? DecodeString(21222, 791579, 0);
		}

		public static string DuV()
		{
			return Cache[21223] ?? DecodeString(21223, 791579, 0);
		}

		public static string DuW()
		{
			return Cache[21224] ?? DecodeString(21224, 791579, 0);
		}

		public static string DuX()
		{
			return Cache[21225] ?? DecodeString(21225, 791579, 0);
		}

		public static string Dul()
		{
			return Cache[21226] ?? DecodeString(21226, 791579, 0);
		}

		public static string Dum()
		{
			return Cache[21227] ?? DecodeString(21227, 791579, 0);
		}

		public static string DumpFileName()
		{
			return Cache[21228] ?? DecodeString(21228, 791579, 0);
		}

		public static string DumpFolderVariable()
		{
			return Cache[21229] ?? DecodeString(21229, 791579, 0);
		}

		public static string Dun()
		{
			return Cache[21230] ?? DecodeString(21230, 791579, 0);
		}

		public static string Duo()
		{
			return Cache[21231] ?? DecodeString(21231, 791579, 0);
		}

		public static string Dup()
		{
			return Cache[21232] ?? DecodeString(21232, 791579, 0);
		}

		public static string Dupl()
		{
			return Cache[21233] ?? DecodeString(21233, 791579, 0);
		}

		public static string DuplicateCheckTail()
		{
			return Cache[21234] ?? DecodeString(21234, 791579, 0);
		}

		public static string DuplicateCountLabel()
		{
			return Cache[21235] ?? DecodeString(21235, 791579, 0);
		}

		public static string DuplicateLampKey()
		{
			return Cache[21236] ?? DecodeString(21236, 791579, 0);
		}

		public static string DuplicateLampMark()
		{
			return Cache[21237] ?? DecodeString(21237, 791579, 0);
		}

		public static string DuplicateListLabel()
		{
			return Cache[21238] ?? DecodeString(21238, 791579, 0);
		}

		public static string DuplicateNodeLabel()
		{
			return Cache[21239] ?? DecodeString(21239, 791579, 0);
		}

		public static string DuplicatePole()
		{
			return Cache[21240] ?? DecodeString(21240, 791579, 0);
		}

		public static string DuplicateTrenchesFooter()
		{
			return Cache[21241] ?? DecodeString(21241, 791579, 0);
		}

		public static string DuplicateTrenchesHeader()
		{
			return Cache[21242] ?? DecodeString(21242, 791579, 0);
		}

		public static string Duq()
		{
			return Cache[21243] ?? DecodeString(21243, 791579, 0);
		}

		public static string Dur()
		{
			return Cache[21244] ?? DecodeString(21244, 791579, 0);
		}

		public static string Dus()
		{
			return Cache[21245] ?? DecodeString(21245, 791579, 0);
		}

		public static string Dut()
		{
			return Cache[21246] ?? DecodeString(21246, 791579, 0);
		}

		public static string Duu()
		{
			return Cache[21247] ?? DecodeString(21247, 791579, 0);
		}

		public static string Duv()
		{
			return Cache[21248] ?? DecodeString(21248, 791579, 0);
		}

		public static string Duw()
		{
			return Cache[21249] ?? DecodeString(21249, 791579, 0);
		}

		public static string DvM()
		{
			return Cache[21250] ?? DecodeString(21250, 791579, 0);
		}

		public static string DvN()
		{
			return Cache[21251] ?? DecodeString(21251, 791579, 0);
		}

		public static string DvO()
		{
			return Cache[21252] ?? DecodeString(21252, 791579, 0);
		}

		public static string DvP()
		{
			return Cache[21253] ?? DecodeString(21253, 791579, 0);
		}

		public static string DvU()
		{
			return Cache[21254] ?? DecodeString(21254, 791579, 0);
		}

		public static string DvV()
		{
			return Cache[21255] ?? DecodeString(21255, 791579, 0);
		}

		public static string DvX()
		{
			return Cache[21256] ?? DecodeString(21256, 791579, 0);
		}

		public static string DvY()
		{
			return Cache[21257] ?? DecodeString(21257, 791579, 0);
		}

		public static string Dvl()
		{
			return Cache[21258] ?? DecodeString(21258, 791579, 0);
		}

		public static string Dvm()
		{
			return Cache[21259] ?? DecodeString(21259, 791579, 0);
		}

		public static string Dvn()
		{
			return Cache[21260] ?? DecodeString(21260, 791579, 0);
		}

		public static string Dvo()
		{
			return Cache[21261] ?? DecodeString(21261, 791579, 0);
		}

		public static string Dvp()
		{
			return Cache[21262] ?? DecodeString(21262, 791579, 0);
		}

		public static string Dvt()
		{
			return Cache[21263] ?? DecodeString(21263, 791579, 0);
		}

		public static string Dvu()
		{
			return Cache[21264] ?? DecodeString(21264, 791579, 0);
		}

		public static string Dvx()
		{
			return Cache[21265] ?? DecodeString(21265, 791579, 0);
		}

		public static string Dvy()
		{
			return Cache[21266] ?? DecodeString(21266, 791579, 0);
		}

		public static string DwB()
		{
			return Cache[21267] ?? DecodeString(21267, 791579, 0);
		}

		public static string DwC()
		{
			return Cache[21268] ?? DecodeString(21268, 791579, 0);
		}

		public static string DwD()
		{
			return Cache[21269] ?? DecodeString(21269, 791579, 0);
		}

		public static string Dwb()
		{
			return Cache[21270] ?? DecodeString(21270, 791579, 0);
		}

		public static string Dwc()
		{
			return Cache[21271] ?? DecodeString(21271, 791579, 0);
		}

		public static string DxL()
		{
			return Cache[21272] ?? DecodeString(21272, 791579, 0);
		}

		public static string DxM()
		{
			return Cache[21273] ?? DecodeString(21273, 791579, 0);
		}

		public static string DxN()
		{
			return Cache[21274] ?? DecodeString(21274, 791579, 0);
		}

		public static string DxO()
		{
			return Cache[21275] ?? DecodeString(21275, 791579, 0);
		}

		public static string DxP()
		{
			return Cache[21276] ?? DecodeString(21276, 791579, 0);
		}

		public static string DxQ()
		{
			return Cache[21277] ?? DecodeString(21277, 791579, 0);
		}

		public static string DxR()
		{
			return Cache[21278] ?? DecodeString(21278, 791579, 0);
		}

		public static string DxZ()
		{
			return Cache[21279] ?? DecodeString(21279, 791579, 0);
		}

		public static string DxfArc()
		{
			return Cache[21280] ?? DecodeString(21280, 791579, 0);
		}

		public static string DxfLine()
		{
			return Cache[21281] ?? DecodeString(21281, 791579, 0);
		}

		public static string DxfLwPolyline()
		{
			return Cache[21282] ?? DecodeString(21282, 791579, 0);
		}

		public static string DxfNameA()
		{
			return Cache[21283] ?? DecodeString(21283, 791579, 0);
		}

		public static string DxfNameB()
		{
			return Cache[21284] ?? DecodeString(21284, 791579, 0);
		}

		public static string DxfPolyline()
		{
			return Cache[21285] ?? DecodeString(21285, 791579, 0);
		}

		public static string DxfSpline()
		{
			return Cache[21286] ?? DecodeString(21286, 791579, 0);
		}

		public static string Dxk()
		{
			return Cache[21287] ?? DecodeString(21287, 791579, 0);
		}

		public static string Dxl()
		{
			return Cache[21288] ?? DecodeString(21288, 791579, 0);
		}

		public static string Dxm()
		{
			return Cache[21289] ?? DecodeString(21289, 791579, 0);
		}

		public static string Dxn()
		{
			return Cache[21290] ?? DecodeString(21290, 791579, 0);
		}

		public static string Dxo()
		{
			return Cache[21291] ?? DecodeString(21291, 791579, 0);
		}

		public static string Dxp()
		{
			return Cache[21292] ?? DecodeString(21292, 791579, 0);
		}

		public static string Dxq()
		{
			return Cache[21293] ?? DecodeString(21293, 791579, 0);
		}

		public static string Dxu()
		{
			return Cache[21294] ?? DecodeString(21294, 791579, 0);
		}

		public static string DyM()
		{
			return Cache[21295] ?? DecodeString(21295, 791579, 0);
		}

		public static string DyN()
		{
			return Cache[21296] ?? DecodeString(21296, 791579, 0);
		}

		public static string DyO()
		{
			return Cache[21297] ?? DecodeString(21297, 791579, 0);
		}

		public static string DyP()
		{
			return Cache[21298] ?? DecodeString(21298, 791579, 0);
		}

		public static string DyQ()
		{
			return Cache[21299] ?? DecodeString(21299, 791579, 0);
		}

		public static string DyR()
		{
			return Cache[21300] ?? DecodeString(21300, 791579, 0);
		}

		public static string DyS()
		{
			return Cache[21301] ?? DecodeString(21301, 791579, 0);
		}

		public static string DyT()
		{
			return Cache[21302] ?? DecodeString(21302, 791579, 0);
		}

		public static string DyU()
		{
			return Cache[21303] ?? DecodeString(21303, 791579, 0);
		}

		public static string DyV()
		{
			return Cache[21304] ?? DecodeString(21304, 791579, 0);
		}

		public static string DyW()
		{
			return Cache[21305] ?? DecodeString(21305, 791579, 0);
		}

		public static string DyX()
		{
			return Cache[21306] ?? DecodeString(21306, 791579, 0);
		}

		public static string DyY()
		{
			return Cache[21307] ?? DecodeString(21307, 791579, 0);
		}

		public static string Dym()
		{
			return Cache[21308] ?? DecodeString(21308, 791579, 0);
		}

		public static string Dyn()
		{
			return Cache[21309] ?? DecodeString(21309, 791579, 0);
		}

		public static string Dyo()
		{
			return Cache[21310] ?? DecodeString(21310, 791579, 0);
		}

		public static string Dyp()
		{
			return Cache[21311] ?? DecodeString(21311, 791579, 0);
		}

		public static string Dyq()
		{
			return Cache[21312] ?? DecodeString(21312, 791579, 0);
		}

		public static string Dyr()
		{
			return Cache[21313] ?? DecodeString(21313, 791579, 0);
		}

		public static string Dys()
		{
			return Cache[21314] ?? DecodeString(21314, 791579, 0);
		}

		public static string Dyt()
		{
			return Cache[21315] ?? DecodeString(21315, 791579, 0);
		}

		public static string Dyu()
		{
			return Cache[21316] ?? DecodeString(21316, 791579, 0);
		}

		public static string Dyv()
		{
			return Cache[21317] ?? DecodeString(21317, 791579, 0);
		}

		public static string Dyw()
		{
			return Cache[21318] ?? DecodeString(21318, 791579, 0);
		}

		public static string Dyx()
		{
			return Cache[21319] ?? DecodeString(21319, 791579, 0);
		}

		public static string Dyy()
		{
			return Cache[21320] ?? DecodeString(21320, 791579, 0);
		}

		public static string Dzg()
		{
			return Cache[21321] ?? DecodeString(21321, 791579, 0);
		}

		public static string EG()
		{
			return Cache[21322] ?? DecodeString(21322, 791579, 0);
		}

		public static string EJ()
		{
			return Cache[21323] ?? DecodeString(21323, 791579, 0);
		}

		public static string ET()
		{
			return Cache[21324] ?? DecodeString(21324, 791579, 0);
		}

		public static string EachSectionEnd()
		{
			return Cache[21325] ?? DecodeString(21325, 791579, 0);
		}

		public static string EachSectionStart()
		{
			return Cache[21326] ?? DecodeString(21326, 791579, 0);
		}

		public static string EditNotePrefix()
		{
			return Cache[21327] ?? DecodeString(21327, 791579, 0);
		}

		public static string EditorMessagePrefix()
		{
			return Cache[21328] ?? DecodeString(21328, 791579, 0);
		}

		public static string ElectrodesLabel()
		{
			return Cache[21329] ?? DecodeString(21329, 791579, 0);
		}

		public static string EllipsisText()
		{
			return Cache[21330] ?? DecodeString(21330, 791579, 0);
		}

		public static string Em()
		{
			return Cache[21331] ?? DecodeString(21331, 791579, 0);
		}

		public static string EmCheckForbidden()
		{
			return Cache[21332] ?? DecodeString(21332, 791579, 0);
		}

		public static string EmCheckLabel()
		{
			return Cache[21333] ?? DecodeString(21333, 791579, 0);
		}

		public static string EmGapForbidden()
		{
			return Cache[21334] ?? DecodeString(21334, 791579, 0);
		}

		public static string EmGapLabel()
		{
			return Cache[21335] ?? DecodeString(21335, 791579, 0);
		}

		public static string EmGapMark()
		{
			return Cache[21336] ?? DecodeString(21336, 791579, 0);
		}

		public static string EmNoGap()
		{
			return Cache[21337] ?? DecodeString(21337, 791579, 0);
		}

		public static string EmNoProblem()
		{
			return Cache[21338] ?? DecodeString(21338, 791579, 0);
		}

		public static string EmProblemLabel()
		{
			return Cache[21339] ?? DecodeString(21339, 791579, 0);
		}

		public static string EmProblemSecondLabel()
		{
			return Cache[21340] ?? DecodeString(21340, 791579, 0);
		}

		public static string EmbeddedFoundation()
		{
			return Cache[21341] ?? DecodeString(21341, 791579, 0);
		}

		public static string EmptyDrawingMessage()
		{
			return Cache[21342] ?? DecodeString(21342, 791579, 0);
		}

		public static string EmptyKeyText()
		{
			return Cache[21343] ?? DecodeString(21343, 791579, 0);
		}

		public static string EmptyMark()
		{
			return Cache[21344] ?? DecodeString(21344, 791579, 0);
		}

		public static string EmptyNotesText()
		{
			return Cache[21345] ?? DecodeString(21345, 791579, 0);
		}

		public static string EmptyPartMarker()
		{
			return Cache[21346] ?? DecodeString(21346, 791579, 0);
		}

		public static string EmptyRowText()
		{
			return Cache[21347] ?? DecodeString(21347, 791579, 0);
		}

		public static string EmptySegmentMessage()
		{
			return Cache[21348] ?? DecodeString(21348, 791579, 0);
		}

		public static string EmptyTrenchKeyPrefix()
		{
			return Cache[21349] ?? DecodeString(21349, 791579, 0);
		}

		public static string EmptyTrenchWhatEnd()
		{
			return Cache[21350] ?? DecodeString(21350, 791579, 0);
		}

		public static string EmptyValue()
		{
			return Cache[21351] ?? DecodeString(21351, 791579, 0);
		}

		public static string EmptyValueMarker()
		{
			return Cache[21352] ?? DecodeString(21352, 791579, 0);
		}

		public static string EnAluminium()
		{
			return Cache[21353] ?? DecodeString(21353, 791579, 0);
		}

		public static string EnCable()
		{
			return Cache[21354] ?? DecodeString(21354, 791579, 0);
		}

		public static string EnCableName()
		{
			return Cache[21355] ?? DecodeString(21355, 791579, 0);
		}

		public static string EnCableSeparator()
		{
			return Cache[21356] ?? DecodeString(21356, 791579, 0);
		}

		public static string EnCategory1()
		{
			return Cache[21357] ?? DecodeString(21357, 791579, 0);
		}

		public static string EnCategory2()
		{
			return Cache[21358] ?? DecodeString(21358, 791579, 0);
		}

		public static string EnCategory3()
		{
			return Cache[21359] ?? DecodeString(21359, 791579, 0);
		}

		public static string EnCategory4()
		{
			return Cache[21360] ?? DecodeString(21360, 791579, 0);
		}

		public static string EnConductors()
		{
			return Cache[21361] ?? DecodeString(21361, 791579, 0);
		}

		public static string EnCopper()
		{
			return Cache[21362] ?? DecodeString(21362, 791579, 0);
		}

		public static string EnCopperMaterial()
		{
			return Cache[21363] ?? DecodeString(21363, 791579, 0);
		}

		public static string EnDropSourcePrefix()
		{
			return Cache[21364] ?? DecodeString(21364, 791579, 0);
		}

		public static string EnDropSourceSuffix()
		{
			return Cache[21365] ?? DecodeString(21365, 791579, 0);
		}

		public static string EnEnterThedrop()
		{
			return Cache[21366] ?? DecodeString(21366, 791579, 0);
		}

		public static string EnEnterbetween()
		{
			return Cache[21367] ?? DecodeString(21367, 791579, 0);
		}

		public static string EnEnterconductor()
		{
			return Cache[21368] ?? DecodeString(21368, 791579, 0);
		}

		public static string EnFromTo()
		{
			return Cache[21369] ?? DecodeString(21369, 791579, 0);
		}

		public static string EnHintEnd()
		{
			return Cache[21370] ?? DecodeString(21370, 791579, 0);
		}

		public static string EnInputPage()
		{
			return Cache[21371] ?? DecodeString(21371, 791579, 0);
		}

		public static string EnL1()
		{
			return Cache[21372] ?? DecodeString(21372, 791579, 0);
		}

		public static string EnLengthPrefix()
		{
			return Cache[21373] ?? DecodeString(21373, 791579, 0);
		}

		public static string EnLineTitle()
		{
			return Cache[21374] ?? DecodeString(21374, 791579, 0);
		}

		public static string EnM()
		{
			return Cache[21375] ?? DecodeString(21375, 791579, 0);
		}

		public static string EnMaxDrop()
		{
			return Cache[21376] ?? DecodeString(21376, 791579, 0);
		}

		public static string EnMm2()
		{
			return Cache[21377] ?? DecodeString(21377, 791579, 0);
		}

		public static string EnMm2Unit()
		{
			return Cache[21378] ?? DecodeString(21378, 791579, 0);
		}

		public static string EnNewsegment()
		{
			return Cache[21379] ?? DecodeString(21379, 791579, 0);
		}

		public static string EnPen()
		{
			return Cache[21380] ?? DecodeString(21380, 791579, 0);
		}

		public static string EnPenSuffix()
		{
			return Cache[21381] ?? DecodeString(21381, 791579, 0);
		}

		public static string EnPenTooSmall()
		{
			return Cache[21382] ?? DecodeString(21382, 791579, 0);
		}

		public static string EnPhase()
		{
			return Cache[21383] ?? DecodeString(21383, 791579, 0);
		}

		public static string EnPhase1()
		{
			return Cache[21384] ?? DecodeString(21384, 791579, 0);
		}

		public static string EnPhase3()
		{
			return Cache[21385] ?? DecodeString(21385, 791579, 0);
		}

		public static string EnPhasesSuffix()
		{
			return Cache[21386] ?? DecodeString(21386, 791579, 0);
		}

		public static string EnRcdPrefix()
		{
			return Cache[21387] ?? DecodeString(21387, 791579, 0);
		}

		public static string EnRcdSeparator()
		{
			return Cache[21388] ?? DecodeString(21388, 791579, 0);
		}

		public static string EnRiseAtStart()
		{
			return Cache[21389] ?? DecodeString(21389, 791579, 0);
		}

		public static string EnRiseHint()
		{
			return Cache[21390] ?? DecodeString(21390, 791579, 0);
		}

		public static string EnSection()
		{
			return Cache[21391] ?? DecodeString(21391, 791579, 0);
		}

		public static string EnSelectcable()
		{
			return Cache[21392] ?? DecodeString(21392, 791579, 0);
		}

		public static string EnSensitively()
		{
			return Cache[21393] ?? DecodeString(21393, 791579, 0);
		}

		public static string EnSpecifyname()
		{
			return Cache[21394] ?? DecodeString(21394, 791579, 0);
		}

		public static string EnTypical()
		{
			return Cache[21395] ?? DecodeString(21395, 791579, 0);
		}

		public static string EnWhichphase()
		{
			return Cache[21396] ?? DecodeString(21396, 791579, 0);
		}

		public static string EnWires()
		{
			return Cache[21397] ?? DecodeString(21397, 791579, 0);
		}

		public static string EndBoundPrefix()
		{
			return Cache[21398] ?? DecodeString(21398, 791579, 0);
		}

		public static string EndGapPrefix()
		{
			return Cache[21399] ?? DecodeString(21399, 791579, 0);
		}

		public static string EndJointPlaceExpected()
		{
			return Cache[21400] ?? DecodeString(21400, 791579, 0);
		}

		public static string EndKindHouse()
		{
			return Cache[21401] ?? DecodeString(21401, 791579, 0);
		}

		public static string EndLabelsCheck()
		{
			return Cache[21402] ?? DecodeString(21402, 791579, 0);
		}

		public static string EndLabelsExpected()
		{
			return Cache[21403] ?? DecodeString(21403, 791579, 0);
		}

		public static string EndP184()
		{
			return Cache[21404] ?? DecodeString(21404, 791579, 0);
		}

		public static string EndPoleLabel()
		{
			return Cache[21405] ?? DecodeString(21405, 791579, 0);
		}

		public static string EndUnbound()
		{
			return Cache[21406] ?? DecodeString(21406, 791579, 0);
		}

		public static string Endpoint()
		{
			return Cache[21407] ?? DecodeString(21407, 791579, 0);
		}

		public static string EntityDxfName()
		{
			return Cache[21408] ?? DecodeString(21408, 791579, 0);
		}

		public static string EntrySeparator()
		{
			return Cache[21409] ?? DecodeString(21409, 791579, 0);
		}

		public static string EnvOutRoot()
		{
			return Cache[21410] ?? DecodeString(21410, 791579, 0);
		}

		public static string EnvironmentSeparator()
		{
			return Cache[21411] ?? DecodeString(21411, 791579, 0);
		}

		public static string EqualsSign()
		{
			return Cache[21412] ?? DecodeString(21412, 791579, 0);
		}

		public static string ErasedTrace()
		{
			return Cache[21413] ?? DecodeString(21413, 791579, 0);
		}

		public static string ErrorContext()
		{
			return Cache[21414] ?? DecodeString(21414, 791579, 0);
		}

		public static string ErrorDetail()
		{
			return Cache[21415] ?? DecodeString(21415, 791579, 0);
		}

		public static string ErrorLabel()
		{
			return Cache[21416] ?? DecodeString(21416, 791579, 0);
		}

		public static string ErrorLogArea()
		{
			return Cache[21417] ?? DecodeString(21417, 791579, 0);
		}

		public static string ErrorMessage()
		{
			return Cache[21418] ?? DecodeString(21418, 791579, 0);
		}

		public static string ErrorPrefix()
		{
			return Cache[21419] ?? DecodeString(21419, 791579, 0);
		}

		public static string ErrorSeparator()
		{
			return Cache[21420] ?? DecodeString(21420, 791579, 0);
		}

		public static string EstateRule()
		{
			return Cache[21421] ?? DecodeString(21421, 791579, 0);
		}

		public static string EstateValue()
		{
			return Cache[21422] ?? DecodeString(21422, 791579, 0);
		}

		public static string EstateWhere()
		{
			return Cache[21423] ?? DecodeString(21423, 791579, 0);
		}

		public static string EstimatedTransformerNote()
		{
			return Cache[21424] ?? DecodeString(21424, 791579, 0);
		}

		public static string Ev()
		{
			return Cache[21425] ?? DecodeString(21425, 791579, 0);
		}

		public static string EvenSpansDonePrefix()
		{
			return Cache[21426] ?? DecodeString(21426, 791579, 0);
		}

		public static string EvenSpansDoneSuffix()
		{
			return Cache[21427] ?? DecodeString(21427, 791579, 0);
		}

		public static string EvenSpansRangePrefix()
		{
			return Cache[21428] ?? DecodeString(21428, 791579, 0);
		}

		public static string EvenSpansScopePrefix()
		{
			return Cache[21429] ?? DecodeString(21429, 791579, 0);
		}

		public static string EvenSpansTitle()
		{
			return Cache[21430] ?? DecodeString(21430, 791579, 0);
		}

		public static string EveningPrefix()
		{
			return Cache[21431] ?? DecodeString(21431, 791579, 0);
		}

		public static string ExcludedPropertyName()
		{
			return Cache[21432] ?? DecodeString(21432, 791579, 0);
		}

		public static string ExcludedTableKind()
		{
			return Cache[21433] ?? DecodeString(21433, 791579, 0);
		}

		public static string ExcludedTag()
		{
			return Cache[21434] ?? DecodeString(21434, 791579, 0);
		}

		public static string ExistingLineCountMiddle()
		{
			return Cache[21435] ?? DecodeString(21435, 791579, 0);
		}

		public static string ExistingLineCountSuffix()
		{
			return Cache[21436] ?? DecodeString(21436, 791579, 0);
		}

		public static string ExistingLinePrefix()
		{
			return Cache[21437] ?? DecodeString(21437, 791579, 0);
		}

		public static string ExistingPolesPrefix()
		{
			return Cache[21438] ?? DecodeString(21438, 791579, 0);
		}

		public static string ExistingStage()
		{
			return Cache[21439] ?? DecodeString(21439, 791579, 0);
		}

		public static string ExitSuffix()
		{
			return Cache[21440] ?? DecodeString(21440, 791579, 0);
		}

		public static string ExpectedAddresses()
		{
			return Cache[21441] ?? DecodeString(21441, 791579, 0);
		}

		public static string ExpectedCaption()
		{
			return Cache[21442] ?? DecodeString(21442, 791579, 0);
		}

		public static string ExpectedFormat()
		{
			return Cache[21443] ?? DecodeString(21443, 791579, 0);
		}

		public static string ExpectedHouseCaption()
		{
			return Cache[21444] ?? DecodeString(21444, 791579, 0);
		}

		public static string ExpectedLabel()
		{
			return Cache[21445] ?? DecodeString(21445, 791579, 0);
		}

		public static string ExpectedPlanCaption()
		{
			return Cache[21446] ?? DecodeString(21446, 791579, 0);
		}

		public static string ExpectedPowerCaption()
		{
			return Cache[21447] ?? DecodeString(21447, 791579, 0);
		}

		public static string ExpectedRemarkMiddle()
		{
			return Cache[21448] ?? DecodeString(21448, 791579, 0);
		}

		public static string ExpectedRemarkPrefix()
		{
			return Cache[21449] ?? DecodeString(21449, 791579, 0);
		}

		public static string ExportCaption()
		{
			return Cache[21450] ?? DecodeString(21450, 791579, 0);
		}

		public static string ExportDirVariable()
		{
			return Cache[21451] ?? DecodeString(21451, 791579, 0);
		}

		public static string ExportFailedPrefix()
		{
			return Cache[21452] ?? DecodeString(21452, 791579, 0);
		}

		public static string ExportFailedSuffix()
		{
			return Cache[21453] ?? DecodeString(21453, 791579, 0);
		}

		public static string ExportFileVariable()
		{
			return Cache[21454] ?? DecodeString(21454, 791579, 0);
		}

		public static string ExportOpenQuestion()
		{
			return Cache[21455] ?? DecodeString(21455, 791579, 0);
		}

		public static string ExportSavedPrefix()
		{
			return Cache[21456] ?? DecodeString(21456, 791579, 0);
		}

		public static string ExtentsFieldLabel()
		{
			return Cache[21457] ?? DecodeString(21457, 791579, 0);
		}

		public static string ExtentsRangeSeparator()
		{
			return Cache[21458] ?? DecodeString(21458, 791579, 0);
		}

		public static string ExtentsUnknown()
		{
			return Cache[21459] ?? DecodeString(21459, 791579, 0);
		}

		public static string ExtraConsumerMarker()
		{
			return Cache[21460] ?? DecodeString(21460, 791579, 0);
		}

		public static string ExtraConsumerName()
		{
			return Cache[21461] ?? DecodeString(21461, 791579, 0);
		}

		public static string ExtraConsumerNote()
		{
			return Cache[21462] ?? DecodeString(21462, 791579, 0);
		}

		public static string ExtraConsumerTitle()
		{
			return Cache[21463] ?? DecodeString(21463, 791579, 0);
		}

		public static string ExtraWorksKey()
		{
			return Cache[21464] ?? DecodeString(21464, 791579, 0);
		}

		public static string FA()
		{
			return Cache[21465] ?? DecodeString(21465, 791579, 0);
		}

		public static string FB()
		{
			return Cache[21466] ?? DecodeString(21466, 791579, 0);
		}

		public static string FM()
		{
			return Cache[21467] ?? DecodeString(21467, 791579, 0);
		}

		public static string FactorFormat()
		{
			return Cache[21468] ?? DecodeString(21468, 791579, 0);
		}

		public static string FactoryTablesNote()
		{
			return Cache[21469] ?? DecodeString(21469, 791579, 0);
		}

		public static string FailMark()
		{
			return Cache[21470] ?? DecodeString(21470, 791579, 0);
		}

		public static string FailPrefix()
		{
			return Cache[21471] ?? DecodeString(21471, 791579, 0);
		}

		public static string Failed()
		{
			return Cache[21472] ?? DecodeString(21472, 791579, 0);
		}

		public static string FailedInfix()
		{
			return Cache[21473] ?? DecodeString(21473, 791579, 0);
		}

		public static string FailedPrefix()
		{
			return Cache[21474] ?? DecodeString(21474, 791579, 0);
		}

		public static string FailedText()
		{
			return Cache[21475] ?? DecodeString(21475, 791579, 0);
		}

		public static string FailedWord()
		{
			return Cache[21476] ?? DecodeString(21476, 791579, 0);
		}

		public static string FarLampRemarksPrefix()
		{
			return Cache[21477] ?? DecodeString(21477, 791579, 0);
		}

		public static string FarLampReportPrefix()
		{
			return Cache[21478] ?? DecodeString(21478, 791579, 0);
		}

		public static string FarLampSummary()
		{
			return Cache[21479] ?? DecodeString(21479, 791579, 0);
		}

		public static string Fc()
		{
			return Cache[21480] ?? DecodeString(21480, 791579, 0);
		}

		public static string FeedbackConfigDir()
		{
			return Cache[21481] ?? DecodeString(21481, 791579, 0);
		}

		public static string FeedbackConfigFile()
		{
			return Cache[21482] ?? DecodeString(21482, 791579, 0);
		}

		public static string FeederLabelSeparator()
		{
			return Cache[21483] ?? DecodeString(21483, 791579, 0);
		}

		public static string FeedersPart()
		{
			return Cache[21484] ?? DecodeString(21484, 791579, 0);
		}

		public static string FieldCloser()
		{
			return Cache[21485] ?? DecodeString(21485, 791579, 0);
		}

		public static string FieldSeparator()
		{
			return Cache[21486] ?? DecodeString(21486, 791579, 0);
		}

		public static string FieldSeparatorText()
		{
			return Cache[21487] ?? DecodeString(21487, 791579, 0);
		}

		public static string FieldTypeA()
		{
			return Cache[21488] ?? DecodeString(21488, 791579, 0);
		}

		public static string FieldTypeB()
		{
			return Cache[21489] ?? DecodeString(21489, 791579, 0);
		}

		public static string FieldTypeC()
		{
			return Cache[21490] ?? DecodeString(21490, 791579, 0);
		}

		public static string FieldTypeD()
		{
			return Cache[21491] ?? DecodeString(21491, 791579, 0);
		}

		public static string FieldTypeE()
		{
			return Cache[21492] ?? DecodeString(21492, 791579, 0);
		}

		public static string FieldTypeF()
		{
			return Cache[21493] ?? DecodeString(21493, 791579, 0);
		}

		public static string FieldTypeG()
		{
			return Cache[21494] ?? DecodeString(21494, 791579, 0);
		}

		public static string FieldTypeH()
		{
			return Cache[21495] ?? DecodeString(21495, 791579, 0);
		}

		public static string FigureDashText()
		{
			return Cache[21496] ?? DecodeString(21496, 791579, 0);
		}

		public static string FileConfigSource()
		{
			return Cache[21497] ?? DecodeString(21497, 791579, 0);
		}

		public static string FileNameSeparator()
		{
			return Cache[21498] ?? DecodeString(21498, 791579, 0);
		}

		public static string FillName()
		{
			return Cache[21499] ?? DecodeString(21499, 791579, 0);
		}

		public static string FillRef()
		{
			return Cache[21500] ?? DecodeString(21500, 791579, 0);
		}

		public static string FilledBulletText()
		{
			return Cache[21501] ?? DecodeString(21501, 791579, 0);
		}

		public static string FilledRowText()
		{
			return Cache[21502] ?? DecodeString(21502, 791579, 0);
		}

		public static string FineTimeFormat()
		{
			return Cache[21503] ?? DecodeString(21503, 791579, 0);
		}

		public static string FirstAngleTypeCode()
		{
			return Cache[21504] ?? DecodeString(21504, 791579, 0);
		}

		public static string FirstLabelCheck()
		{
			return Cache[21505] ?? DecodeString(21505, 791579, 0);
		}

		public static string FirstLabelExpected()
		{
			return Cache[21506] ?? DecodeString(21506, 791579, 0);
		}

		public static string FirstNotUnderNote()
		{
			return Cache[21507] ?? DecodeString(21507, 791579, 0);
		}

		public static string FirstOrderPrefix()
		{
			return Cache[21508] ?? DecodeString(21508, 791579, 0);
		}

		public static string FirstPickPrompt()
		{
			return Cache[21509] ?? DecodeString(21509, 791579, 0);
		}

		public static string FirstPointPrompt()
		{
			return Cache[21510] ?? DecodeString(21510, 791579, 0);
		}

		public static string FirstPoleAfter()
		{
			return Cache[21511] ?? DecodeString(21511, 791579, 0);
		}

		public static string FirstRowMarker()
		{
			return Cache[21512] ?? DecodeString(21512, 791579, 0);
		}

		public static string FixLabelsFirst()
		{
			return Cache[21513] ?? DecodeString(21513, 791579, 0);
		}

		public static string FixLockFirst()
		{
			return Cache[21514] ?? DecodeString(21514, 791579, 0);
		}

		public static string FixedBreaker()
		{
			return Cache[21515] ?? DecodeString(21515, 791579, 0);
		}

		public static string Fj()
		{
			return Cache[21516] ?? DecodeString(21516, 791579, 0);
		}

		public static string Fl()
		{
			return Cache[21517] ?? DecodeString(21517, 791579, 0);
		}

		public static string FloorBasisText()
		{
			return Cache[21518] ?? DecodeString(21518, 791579, 0);
		}

		public static string FloorFormat()
		{
			return Cache[21519] ?? DecodeString(21519, 791579, 0);
		}

		public static string FocusContext()
		{
			return Cache[21520] ?? DecodeString(21520, 791579, 0);
		}

		public static string FollowErrorPrefix()
		{
			return Cache[21521] ?? DecodeString(21521, 791579, 0);
		}

		public static string Format1()
		{
			return Cache[21522] ?? DecodeString(21522, 791579, 0);
		}

		public static string Format2()
		{
			return Cache[21523] ?? DecodeString(21523, 791579, 0);
		}

		public static string Format3()
		{
			return Cache[21524] ?? DecodeString(21524, 791579, 0);
		}

		public static string FormatCodePattern()
		{
			return Cache[21525] ?? DecodeString(21525, 791579, 0);
		}

		public static string FormatPart()
		{
			return Cache[21526] ?? DecodeString(21526, 791579, 0);
		}

		public static string FormatterKey()
		{
			return Cache[21527] ?? DecodeString(21527, 791579, 0);
		}

		public static string FoundationPrefix()
		{
			return Cache[21528] ?? DecodeString(21528, 791579, 0);
		}

		public static string Fr()
		{
			return Cache[21529] ?? DecodeString(21529, 791579, 0);
		}

		public static string FrameBlockName()
		{
			return Cache[21530] ?? DecodeString(21530, 791579, 0);
		}

		public static string FrameLabel()
		{
			return Cache[21531] ?? DecodeString(21531, 791579, 0);
		}

		public static string FrameLinePrefix()
		{
			return Cache[21532] ?? DecodeString(21532, 791579, 0);
		}

		public static string FrameNotPlaced()
		{
			return Cache[21533] ?? DecodeString(21533, 791579, 0);
		}

		public static string FramePlaceName()
		{
			return Cache[21534] ?? DecodeString(21534, 791579, 0);
		}

		public static string FreeMode()
		{
			return Cache[21535] ?? DecodeString(21535, 791579, 0);
		}

		public static string FreePrefix()
		{
			return Cache[21536] ?? DecodeString(21536, 791579, 0);
		}

		public static string FreshDistribute()
		{
			return Cache[21537] ?? DecodeString(21537, 791579, 0);
		}

		public static string FromSourceLabel()
		{
			return Cache[21538] ?? DecodeString(21538, 791579, 0);
		}

		public static string FromSubstation()
		{
			return Cache[21539] ?? DecodeString(21539, 791579, 0);
		}

		public static string Ft()
		{
			return Cache[21540] ?? DecodeString(21540, 791579, 0);
		}

		public static string FullVariantKey()
		{
			return Cache[21541] ?? DecodeString(21541, 791579, 0);
		}

		public static string FullVariantTitle()
		{
			return Cache[21542] ?? DecodeString(21542, 791579, 0);
		}

		public static string FuseDevice()
		{
			return Cache[21543] ?? DecodeString(21543, 791579, 0);
		}

		public static string GK()
		{
			return Cache[21544] ?? DecodeString(21544, 791579, 0);
		}

		public static string GN()
		{
			return Cache[21545] ?? DecodeString(21545, 791579, 0);
		}

		public static string GQ()
		{
			return Cache[21546] ?? DecodeString(21546, 791579, 0);
		}

		public static string GR()
		{
			return Cache[21547] ?? DecodeString(21547, 791579, 0);
		}

		public static string GV()
		{
			return Cache[21548] ?? DecodeString(21548, 791579, 0);
		}

		public static string GY()
		{
			return Cache[21549] ?? DecodeString(21549, 791579, 0);
		}

		public static string GapUnit()
		{
			return Cache[21550] ?? DecodeString(21550, 791579, 0);
		}

		public static string GeneratorType()
		{
			return Cache[21551] ?? DecodeString(21551, 791579, 0);
		}

		public static string GenericLabel()
		{
			return Cache[21552] ?? DecodeString(21552, 791579, 0);
		}

		public static string GeoLock()
		{
			return Cache[21553] ?? DecodeString(21553, 791579, 0);
		}

		public static string GeoMadePrefix()
		{
			return Cache[21554] ?? DecodeString(21554, 791579, 0);
		}

		public static string GeoMadeSuffix()
		{
			return Cache[21555] ?? DecodeString(21555, 791579, 0);
		}

		public static string GeoNone()
		{
			return Cache[21556] ?? DecodeString(21556, 791579, 0);
		}

		public static string GeoSummaryPrefix()
		{
			return Cache[21557] ?? DecodeString(21557, 791579, 0);
		}

		public static string GetAlternateStatus()
		{
			return Cache[21558] ?? DecodeString(21558, 791579, 0);
		}

		public static string GetReportDirectoryVariable()
		{
			return Cache[21559] ?? DecodeString(21559, 791579, 0);
		}

		public static string GetReportExtension()
		{
			return Cache[21560] ?? DecodeString(21560, 791579, 0);
		}

		public static string GetSelfTest2Title()
		{
			return Cache[21561] ?? DecodeString(21561, 791579, 0);
		}

		public static string GetStatusMarker()
		{
			return Cache[21562] ?? DecodeString(21562, 791579, 0);
		}

		public static string GetStatusSeparator()
		{
			return Cache[21563] ?? DecodeString(21563, 791579, 0);
		}

		public static string GlyphFontFile()
		{
			return Cache[21564] ?? DecodeString(21564, 791579, 0);
		}

		public static string Gm()
		{
			return Cache[21565] ?? DecodeString(21565, 791579, 0);
		}

		public static string Gn()
		{
			return Cache[21566] ?? DecodeString(21566, 791579, 0);
		}

		public static string GraphicsFile()
		{
			return Cache[21567] ?? DecodeString(21567, 791579, 0);
		}

		public static string GraphicsFolder()
		{
			return Cache[21568] ?? DecodeString(21568, 791579, 0);
		}

		public static string GreaterEqualText()
		{
			return Cache[21569] ?? DecodeString(21569, 791579, 0);
		}

		public static string GridSep()
		{
			return Cache[21570] ?? DecodeString(21570, 791579, 0);
		}

		public static string GripCountLabel()
		{
			return Cache[21571] ?? DecodeString(21571, 791579, 0);
		}

		public static string GripMismatch()
		{
			return Cache[21572] ?? DecodeString(21572, 791579, 0);
		}

		public static string GripMismatchEnd()
		{
			return Cache[21573] ?? DecodeString(21573, 791579, 0);
		}

		public static string GripMismatchGeneric()
		{
			return Cache[21574] ?? DecodeString(21574, 791579, 0);
		}

		public static string GripMismatchRotate()
		{
			return Cache[21575] ?? DecodeString(21575, 791579, 0);
		}

		public static string GripOverruleSource()
		{
			return Cache[21576] ?? DecodeString(21576, 791579, 0);
		}

		public static string GripsAfterTrim()
		{
			return Cache[21577] ?? DecodeString(21577, 791579, 0);
		}

		public static string GroundDotKind()
		{
			return Cache[21578] ?? DecodeString(21578, 791579, 0);
		}

		public static string GroundLineKind()
		{
			return Cache[21579] ?? DecodeString(21579, 791579, 0);
		}

		public static string GroundMarker()
		{
			return Cache[21580] ?? DecodeString(21580, 791579, 0);
		}

		public static string GroundNothingHere()
		{
			return Cache[21581] ?? DecodeString(21581, 791579, 0);
		}

		public static string GroundPickPrompt()
		{
			return Cache[21582] ?? DecodeString(21582, 791579, 0);
		}

		public static string GroundTerminalSuffix()
		{
			return Cache[21583] ?? DecodeString(21583, 791579, 0);
		}

		public static string GroundTextPrompt()
		{
			return Cache[21584] ?? DecodeString(21584, 791579, 0);
		}

		public static string GroundedCountLabel()
		{
			return Cache[21585] ?? DecodeString(21585, 791579, 0);
		}

		public static string GroundingBranchKey()
		{
			return Cache[21586] ?? DecodeString(21586, 791579, 0);
		}

		public static string GroundingBranchRule()
		{
			return Cache[21587] ?? DecodeString(21587, 791579, 0);
		}

		public static string GroundingBranchWhere()
		{
			return Cache[21588] ?? DecodeString(21588, 791579, 0);
		}

		public static string GroundingComplex()
		{
			return Cache[21589] ?? DecodeString(21589, 791579, 0);
		}

		public static string GroundingComplexRow()
		{
			return Cache[21590] ?? DecodeString(21590, 791579, 0);
		}

		public static string GroundingDesignation()
		{
			return Cache[21591] ?? DecodeString(21591, 791579, 0);
		}

		public static string GroundingEndKey()
		{
			return Cache[21592] ?? DecodeString(21592, 791579, 0);
		}

		public static string GroundingEndRule()
		{
			return Cache[21593] ?? DecodeString(21593, 791579, 0);
		}

		public static string GroundingEndWhere()
		{
			return Cache[21594] ?? DecodeString(21594, 791579, 0);
		}

		public static string GroundingGroupTitle()
		{
			return Cache[21595] ?? DecodeString(21595, 791579, 0);
		}

		public static string GroundingIntervalKey()
		{
			return Cache[21596] ?? DecodeString(21596, 791579, 0);
		}

		public static string GroundingIntervalRule()
		{
			return Cache[21597] ?? DecodeString(21597, 791579, 0);
		}

		public static string GroundingIntervalUnit()
		{
			return Cache[21598] ?? DecodeString(21598, 791579, 0);
		}

		public static string GroundingIntervalWhere()
		{
			return Cache[21599] ?? DecodeString(21599, 791579, 0);
		}

		public static string GroundingPrefix()
		{
			return Cache[21600] ?? DecodeString(21600, 791579, 0);
		}

		public static string GroundingResistanceEachKey()
		{
			return Cache[21601] ?? DecodeString(21601, 791579, 0);
		}

		public static string GroundingResistanceMiddle()
		{
			return Cache[21602] ?? DecodeString(21602, 791579, 0);
		}

		public static string GroundingResistancePrefix()
		{
			return Cache[21603] ?? DecodeString(21603, 791579, 0);
		}

		public static string GroundingResistanceRule()
		{
			return Cache[21604] ?? DecodeString(21604, 791579, 0);
		}

		public static string GroundingResistanceSuffix()
		{
			return Cache[21605] ?? DecodeString(21605, 791579, 0);
		}

		public static string GroundingResistanceTotalKey()
		{
			return Cache[21606] ?? DecodeString(21606, 791579, 0);
		}

		public static string GroundingResistanceWhere()
		{
			return Cache[21607] ?? DecodeString(21607, 791579, 0);
		}

		public static string GroundingServicePoleKey()
		{
			return Cache[21608] ?? DecodeString(21608, 791579, 0);
		}

		public static string GroundingServicePoleRule()
		{
			return Cache[21609] ?? DecodeString(21609, 791579, 0);
		}

		public static string GroundingServicePoleWhere()
		{
			return Cache[21610] ?? DecodeString(21610, 791579, 0);
		}

		public static string GroundingSimple()
		{
			return Cache[21611] ?? DecodeString(21611, 791579, 0);
		}

		public static string GroundingSimpleRow()
		{
			return Cache[21612] ?? DecodeString(21612, 791579, 0);
		}

		public static string GroundingWarningPrefix()
		{
			return Cache[21613] ?? DecodeString(21613, 791579, 0);
		}

		public static string GroundingWarningSuffix()
		{
			return Cache[21614] ?? DecodeString(21614, 791579, 0);
		}

		public static string GroupAddresses()
		{
			return Cache[21615] ?? DecodeString(21615, 791579, 0);
		}

		public static string GroupAllClear()
		{
			return Cache[21616] ?? DecodeString(21616, 791579, 0);
		}

		public static string GroupCaptions()
		{
			return Cache[21617] ?? DecodeString(21617, 791579, 0);
		}

		public static string GroupDeleted()
		{
			return Cache[21618] ?? DecodeString(21618, 791579, 0);
		}

		public static string GroupHeaderStyleKey()
		{
			return Cache[21619] ?? DecodeString(21619, 791579, 0);
		}

		public static string GroupLabelStyle()
		{
			return Cache[21620] ?? DecodeString(21620, 791579, 0);
		}

		public static string GroupLockedReason()
		{
			return Cache[21621] ?? DecodeString(21621, 791579, 0);
		}

		public static string GroupMovedTables()
		{
			return Cache[21622] ?? DecodeString(21622, 791579, 0);
		}

		public static string GroupShortRunEnd()
		{
			return Cache[21623] ?? DecodeString(21623, 791579, 0);
		}

		public static string GroupShortRunStart()
		{
			return Cache[21624] ?? DecodeString(21624, 791579, 0);
		}

		public static string GroupTables()
		{
			return Cache[21625] ?? DecodeString(21625, 791579, 0);
		}

		public static string GroupWhereUnit()
		{
			return Cache[21626] ?? DecodeString(21626, 791579, 0);
		}

		public static string GrowthHeatingLink()
		{
			return Cache[21627] ?? DecodeString(21627, 791579, 0);
		}

		public static string GrowthRule()
		{
			return Cache[21628] ?? DecodeString(21628, 791579, 0);
		}

		public static string GrowthWhere()
		{
			return Cache[21629] ?? DecodeString(21629, 791579, 0);
		}

		public static string GuideErrorContext()
		{
			return Cache[21630] ?? DecodeString(21630, 791579, 0);
		}

		public static string GuideErrorMessage()
		{
			return Cache[21631] ?? DecodeString(21631, 791579, 0);
		}

		public static string HV()
		{
			return Cache[21632] ?? DecodeString(21632, 791579, 0);
		}

		public static string HandlePrefix()
		{
			return Cache[21633] ?? DecodeString(21633, 791579, 0);
		}

		public static string HatchCenterMode()
		{
			return Cache[21634] ?? DecodeString(21634, 791579, 0);
		}

		public static string HatchCountLabel()
		{
			return Cache[21635] ?? DecodeString(21635, 791579, 0);
		}

		public static string HatchFillMode()
		{
			return Cache[21636] ?? DecodeString(21636, 791579, 0);
		}

		public static string HeadBlocksFile()
		{
			return Cache[21637] ?? DecodeString(21637, 791579, 0);
		}

		public static string HeadCableSuffix()
		{
			return Cache[21638] ?? DecodeString(21638, 791579, 0);
		}

		public static string HeadDesignation()
		{
			return Cache[21639] ?? DecodeString(21639, 791579, 0);
		}

		public static string HeadLabel()
		{
			return Cache[21640] ?? DecodeString(21640, 791579, 0);
		}

		public static string HeadNumber()
		{
			return Cache[21641] ?? DecodeString(21641, 791579, 0);
		}

		public static string HeadQuantity()
		{
			return Cache[21642] ?? DecodeString(21642, 791579, 0);
		}

		public static string HeadSeparator()
		{
			return Cache[21643] ?? DecodeString(21643, 791579, 0);
		}

		public static string HeadUnit()
		{
			return Cache[21644] ?? DecodeString(21644, 791579, 0);
		}

		public static string HeadWork()
		{
			return Cache[21645] ?? DecodeString(21645, 791579, 0);
		}

		public static string HeaderAfterLength()
		{
			return Cache[21646] ?? DecodeString(21646, 791579, 0);
		}

		public static string HeaderAfterLine()
		{
			return Cache[21647] ?? DecodeString(21647, 791579, 0);
		}

		public static string HeaderAfterLines()
		{
			return Cache[21648] ?? DecodeString(21648, 791579, 0);
		}

		public static string HeaderAfterPipeText()
		{
			return Cache[21649] ?? DecodeString(21649, 791579, 0);
		}

		public static string HeaderAfterPipes()
		{
			return Cache[21650] ?? DecodeString(21650, 791579, 0);
		}

		public static string HeaderAfterTitle()
		{
			return Cache[21651] ?? DecodeString(21651, 791579, 0);
		}

		public static string HeaderEnd()
		{
			return Cache[21652] ?? DecodeString(21652, 791579, 0);
		}

		public static string HiddenGroundCheck()
		{
			return Cache[21653] ?? DecodeString(21653, 791579, 0);
		}

		public static string HiddenGroundExpected()
		{
			return Cache[21654] ?? DecodeString(21654, 791579, 0);
		}

		public static string HiddenGroundFailed()
		{
			return Cache[21655] ?? DecodeString(21655, 791579, 0);
		}

		public static string HiddenGroundKey()
		{
			return Cache[21656] ?? DecodeString(21656, 791579, 0);
		}

		public static string HiddenLabelsOff()
		{
			return Cache[21657] ?? DecodeString(21657, 791579, 0);
		}

		public static string HighVoltagePrefix()
		{
			return Cache[21658] ?? DecodeString(21658, 791579, 0);
		}

		public static string HighVoltageSuffix()
		{
			return Cache[21659] ?? DecodeString(21659, 791579, 0);
		}

		public static string HighlightErrorDetail()
		{
			return Cache[21660] ?? DecodeString(21660, 791579, 0);
		}

		public static string HighlightErrorTitle()
		{
			return Cache[21661] ?? DecodeString(21661, 791579, 0);
		}

		public static string HollowBulletText()
		{
			return Cache[21662] ?? DecodeString(21662, 791579, 0);
		}

		public static string HookErrorDetail()
		{
			return Cache[21663] ?? DecodeString(21663, 791579, 0);
		}

		public static string HookErrorTitle()
		{
			return Cache[21664] ?? DecodeString(21664, 791579, 0);
		}

		public static string HookEventsContext()
		{
			return Cache[21665] ?? DecodeString(21665, 791579, 0);
		}

		public static string HorizontalEnd()
		{
			return Cache[21666] ?? DecodeString(21666, 791579, 0);
		}

		public static string HorizontalLabel()
		{
			return Cache[21667] ?? DecodeString(21667, 791579, 0);
		}

		public static string HorizontalMarginLabel()
		{
			return Cache[21668] ?? DecodeString(21668, 791579, 0);
		}

		public static string HorizontalMismatch()
		{
			return Cache[21669] ?? DecodeString(21669, 791579, 0);
		}

		public static string HorizontalStart()
		{
			return Cache[21670] ?? DecodeString(21670, 791579, 0);
		}

		public static string HostCardMissing()
		{
			return Cache[21671] ?? DecodeString(21671, 791579, 0);
		}

		public static string HouseEm1Field()
		{
			return Cache[21672] ?? DecodeString(21672, 791579, 0);
		}

		public static string HouseEm2Field()
		{
			return Cache[21673] ?? DecodeString(21673, 791579, 0);
		}

		public static string HouseEmCosField()
		{
			return Cache[21674] ?? DecodeString(21674, 791579, 0);
		}

		public static string HouseEmTotalField()
		{
			return Cache[21675] ?? DecodeString(21675, 791579, 0);
		}

		public static string HouseFieldNotFoundTail()
		{
			return Cache[21676] ?? DecodeString(21676, 791579, 0);
		}

		public static string HouseGroupTitle()
		{
			return Cache[21677] ?? DecodeString(21677, 791579, 0);
		}

		public static string HouseKindEm()
		{
			return Cache[21678] ?? DecodeString(21678, 791579, 0);
		}

		public static string HouseKindField()
		{
			return Cache[21679] ?? DecodeString(21679, 791579, 0);
		}

		public static string HouseKindKey()
		{
			return Cache[21680] ?? DecodeString(21680, 791579, 0);
		}

		public static string HouseKindMeter()
		{
			return Cache[21681] ?? DecodeString(21681, 791579, 0);
		}

		public static string HouseKindNote()
		{
			return Cache[21682] ?? DecodeString(21682, 791579, 0);
		}

		public static string HouseKindTitle()
		{
			return Cache[21683] ?? DecodeString(21683, 791579, 0);
		}

		public static string HouseLabelStyleDefault()
		{
			return Cache[21684] ?? DecodeString(21684, 791579, 0);
		}

		public static string HouseNamePrefix()
		{
			return Cache[21685] ?? DecodeString(21685, 791579, 0);
		}

		public static string HouseNoteField()
		{
			return Cache[21686] ?? DecodeString(21686, 791579, 0);
		}

		public static string HouseNoteFirst()
		{
			return Cache[21687] ?? DecodeString(21687, 791579, 0);
		}

		public static string HouseNoteSecond()
		{
			return Cache[21688] ?? DecodeString(21688, 791579, 0);
		}

		public static string HouseRowDefaultCaption()
		{
			return Cache[21689] ?? DecodeString(21689, 791579, 0);
		}

		public static string HouseSetterKey()
		{
			return Cache[21690] ?? DecodeString(21690, 791579, 0);
		}

		public static string HoverBackground()
		{
			return Cache[21691] ?? DecodeString(21691, 791579, 0);
		}

		public static string HoverTipPrefix()
		{
			return Cache[21692] ?? DecodeString(21692, 791579, 0);
		}

		public static string HoverTipSeparator()
		{
			return Cache[21693] ?? DecodeString(21693, 791579, 0);
		}

		public static string HowToAdd()
		{
			return Cache[21694] ?? DecodeString(21694, 791579, 0);
		}

		public static string Hx()
		{
			return Cache[21695] ?? DecodeString(21695, 791579, 0);
		}

		public static string IcePrefix()
		{
			return Cache[21696] ?? DecodeString(21696, 791579, 0);
		}

		public static string IceSectionMiddle()
		{
			return Cache[21697] ?? DecodeString(21697, 791579, 0);
		}

		public static string IceSectionPrefix()
		{
			return Cache[21698] ?? DecodeString(21698, 791579, 0);
		}

		public static string IceSectionRule()
		{
			return Cache[21699] ?? DecodeString(21699, 791579, 0);
		}

		public static string IceSectionWhere()
		{
			return Cache[21700] ?? DecodeString(21700, 791579, 0);
		}

		public static string IconKey01()
		{
			return Cache[21701] ?? DecodeString(21701, 791579, 0);
		}

		public static string IconKey02()
		{
			return Cache[21702] ?? DecodeString(21702, 791579, 0);
		}

		public static string IconKey03()
		{
			return Cache[21703] ?? DecodeString(21703, 791579, 0);
		}

		public static string IconKey04()
		{
			return Cache[21704] ?? DecodeString(21704, 791579, 0);
		}

		public static string IconKey05()
		{
			return Cache[21705] ?? DecodeString(21705, 791579, 0);
		}

		public static string IconKey06()
		{
			return Cache[21706] ?? DecodeString(21706, 791579, 0);
		}

		public static string IconKey07()
		{
			return Cache[21707] ?? DecodeString(21707, 791579, 0);
		}

		public static string IconKey08()
		{
			return Cache[21708] ?? DecodeString(21708, 791579, 0);
		}

		public static string IconKey09()
		{
			return Cache[21709] ?? DecodeString(21709, 791579, 0);
		}

		public static string IconKey10()
		{
			return Cache[21710] ?? DecodeString(21710, 791579, 0);
		}

		public static string IconKey11()
		{
			return Cache[21711] ?? DecodeString(21711, 791579, 0);
		}

		public static string IconKey12()
		{
			return Cache[21712] ?? DecodeString(21712, 791579, 0);
		}

		public static string IconKey13()
		{
			return Cache[21713] ?? DecodeString(21713, 791579, 0);
		}

		public static string IconKey14()
		{
			return Cache[21714] ?? DecodeString(21714, 791579, 0);
		}

		public static string IconKey15()
		{
			return Cache[21715] ?? DecodeString(21715, 791579, 0);
		}

		public static string IconKey16()
		{
			return Cache[21716] ?? DecodeString(21716, 791579, 0);
		}

		public static string IconKey17()
		{
			return Cache[21717] ?? DecodeString(21717, 791579, 0);
		}

		public static string IconKey18()
		{
			return Cache[21718] ?? DecodeString(21718, 791579, 0);
		}

		public static string IconKey19()
		{
			return Cache[21719] ?? DecodeString(21719, 791579, 0);
		}

		public static string IconKey20()
		{
			return Cache[21720] ?? DecodeString(21720, 791579, 0);
		}

		public static string IconKey21()
		{
			return Cache[21721] ?? DecodeString(21721, 791579, 0);
		}

		public static string IconKey22()
		{
			return Cache[21722] ?? DecodeString(21722, 791579, 0);
		}

		public static string IconKey23()
		{
			return Cache[21723] ?? DecodeString(21723, 791579, 0);
		}

		public static string IconKey24()
		{
			return Cache[21724] ?? DecodeString(21724, 791579, 0);
		}

		public static string IconKey25()
		{
			return Cache[21725] ?? DecodeString(21725, 791579, 0);
		}

		public static string IconKey26()
		{
			return Cache[21726] ?? DecodeString(21726, 791579, 0);
		}

		public static string IconKey27()
		{
			return Cache[21727] ?? DecodeString(21727, 791579, 0);
		}

		public static string IconKey28()
		{
			return Cache[21728] ?? DecodeString(21728, 791579, 0);
		}

		public static string IconKey29()
		{
			return Cache[21729] ?? DecodeString(21729, 791579, 0);
		}

		public static string IconKey30()
		{
			return Cache[21730] ?? DecodeString(21730, 791579, 0);
		}

		public static string IconKey31()
		{
			return Cache[21731] ?? DecodeString(21731, 791579, 0);
		}

		public static string IconKey32()
		{
			return Cache[21732] ?? DecodeString(21732, 791579, 0);
		}

		public static string IconKey33()
		{
			return Cache[21733] ?? DecodeString(21733, 791579, 0);
		}

		public static string IconKey34()
		{
			return Cache[21734] ?? DecodeString(21734, 791579, 0);
		}

		public static string IconKey35()
		{
			return Cache[21735] ?? DecodeString(21735, 791579, 0);
		}

		public static string IconKey36()
		{
			return Cache[21736] ?? DecodeString(21736, 791579, 0);
		}

		public static string IconKey37()
		{
			return Cache[21737] ?? DecodeString(21737, 791579, 0);
		}

		public static string IconKey38()
		{
			return Cache[21738] ?? DecodeString(21738, 791579, 0);
		}

		public static string IconKey39()
		{
			return Cache[21739] ?? DecodeString(21739, 791579, 0);
		}

		public static string IconKey40()
		{
			return Cache[21740] ?? DecodeString(21740, 791579, 0);
		}

		public static string IconKey41()
		{
			return Cache[21741] ?? DecodeString(21741, 791579, 0);
		}

		public static string IconKey42()
		{
			return Cache[21742] ?? DecodeString(21742, 791579, 0);
		}

		public static string IconKey43()
		{
			return Cache[21743] ?? DecodeString(21743, 791579, 0);
		}

		public static string IconKey44()
		{
			return Cache[21744] ?? DecodeString(21744, 791579, 0);
		}

		public static string IconKey45()
		{
			return Cache[21745] ?? DecodeString(21745, 791579, 0);
		}

		public static string IconKey46()
		{
			return Cache[21746] ?? DecodeString(21746, 791579, 0);
		}

		public static string IconKey47()
		{
			return Cache[21747] ?? DecodeString(21747, 791579, 0);
		}

		public static string IconKey48()
		{
			return Cache[21748] ?? DecodeString(21748, 791579, 0);
		}

		public static string IconKey49()
		{
			return Cache[21749] ?? DecodeString(21749, 791579, 0);
		}

		public static string IconKey50()
		{
			return Cache[21750] ?? DecodeString(21750, 791579, 0);
		}

		public static string IconKey51()
		{
			return Cache[21751] ?? DecodeString(21751, 791579, 0);
		}

		public static string IconKey52()
		{
			return Cache[21752] ?? DecodeString(21752, 791579, 0);
		}

		public static string IconKey53()
		{
			return Cache[21753] ?? DecodeString(21753, 791579, 0);
		}

		public static string IconKey54()
		{
			return Cache[21754] ?? DecodeString(21754, 791579, 0);
		}

		public static string IconKey55()
		{
			return Cache[21755] ?? DecodeString(21755, 791579, 0);
		}

		public static string IconKey56()
		{
			return Cache[21756] ?? DecodeString(21756, 791579, 0);
		}

		public static string IconKey57()
		{
			return Cache[21757] ?? DecodeString(21757, 791579, 0);
		}

		public static string IconKey58()
		{
			return Cache[21758] ?? DecodeString(21758, 791579, 0);
		}

		public static string IconKey59()
		{
			return Cache[21759] ?? DecodeString(21759, 791579, 0);
		}

		public static string IconKey60()
		{
			return Cache[21760] ?? DecodeString(21760, 791579, 0);
		}

		public static string IconKey61()
		{
			return Cache[21761] ?? DecodeString(21761, 791579, 0);
		}

		public static string IconKey62()
		{
			return Cache[21762] ?? DecodeString(21762, 791579, 0);
		}

		public static string IconKey63()
		{
			return Cache[21763] ?? DecodeString(21763, 791579, 0);
		}

		public static string IconKey64()
		{
			return Cache[21764] ?? DecodeString(21764, 791579, 0);
		}

		public static string IconKey65()
		{
			return Cache[21765] ?? DecodeString(21765, 791579, 0);
		}

		public static string IconKey66()
		{
			return Cache[21766] ?? DecodeString(21766, 791579, 0);
		}

		public static string IconKey67()
		{
			return Cache[21767] ?? DecodeString(21767, 791579, 0);
		}

		public static string IconKey68()
		{
			return Cache[21768] ?? DecodeString(21768, 791579, 0);
		}

		public static string IconKey69()
		{
			return Cache[21769] ?? DecodeString(21769, 791579, 0);
		}

		public static string IconKey70()
		{
			return Cache[21770] ?? DecodeString(21770, 791579, 0);
		}

		public static string IconKey71()
		{
			return Cache[21771] ?? DecodeString(21771, 791579, 0);
		}

		public static string IconKey72()
		{
			return Cache[21772] ?? DecodeString(21772, 791579, 0);
		}

		public static string IconKey73()
		{
			return Cache[21773] ?? DecodeString(21773, 791579, 0);
		}

		public static string IconKey74()
		{
			return Cache[21774] ?? DecodeString(21774, 791579, 0);
		}

		public static string IconKey75()
		{
			return Cache[21775] ?? DecodeString(21775, 791579, 0);
		}

		public static string IconKey76()
		{
			return Cache[21776] ?? DecodeString(21776, 791579, 0);
		}

		public static string IconKey77()
		{
			return Cache[21777] ?? DecodeString(21777, 791579, 0);
		}

		public static string IconKey78()
		{
			return Cache[21778] ?? DecodeString(21778, 791579, 0);
		}

		public static string IconKey79()
		{
			return Cache[21779] ?? DecodeString(21779, 791579, 0);
		}

		public static string IconKey80()
		{
			return Cache[21780] ?? DecodeString(21780, 791579, 0);
		}

		public static string IconKey81()
		{
			return Cache[21781] ?? DecodeString(21781, 791579, 0);
		}

		public static string IconKey82()
		{
			return Cache[21782] ?? DecodeString(21782, 791579, 0);
		}

		public static string IconKey83()
		{
			return Cache[21783] ?? DecodeString(21783, 791579, 0);
		}

		public static string IconKey84()
		{
			return Cache[21784] ?? DecodeString(21784, 791579, 0);
		}

		public static string IconKey85()
		{
			return Cache[21785] ?? DecodeString(21785, 791579, 0);
		}

		public static string IconKey86()
		{
			return Cache[21786] ?? DecodeString(21786, 791579, 0);
		}

		public static string IconKey87()
		{
			return Cache[21787] ?? DecodeString(21787, 791579, 0);
		}

		public static string IconKey88()
		{
			return Cache[21788] ?? DecodeString(21788, 791579, 0);
		}

		public static string IconText()
		{
			return Cache[21789] ?? DecodeString(21789, 791579, 0);
		}

		public static string IdentLabel()
		{
			return Cache[21790] ?? DecodeString(21790, 791579, 0);
		}

		public static string IdleCountSuffix()
		{
			return Cache[21791] ?? DecodeString(21791, 791579, 0);
		}

		public static string IdleOnlyPrefix()
		{
			return Cache[21792] ?? DecodeString(21792, 791579, 0);
		}

		public static string IdleRowsPrefix()
		{
			return Cache[21793] ?? DecodeString(21793, 791579, 0);
		}

		public static string Ignore()
		{
			return Cache[21794] ?? DecodeString(21794, 791579, 0);
		}

		public static string IgnoredRemarkWord1()
		{
			return Cache[21795] ?? DecodeString(21795, 791579, 0);
		}

		public static string IgnoredRemarkWord2()
		{
			return Cache[21796] ?? DecodeString(21796, 791579, 0);
		}

		public static string IgnoredRemarkWord3()
		{
			return Cache[21797] ?? DecodeString(21797, 791579, 0);
		}

		public static string IgnoredRowWord1()
		{
			return Cache[21798] ?? DecodeString(21798, 791579, 0);
		}

		public static string IgnoredRowWord2()
		{
			return Cache[21799] ?? DecodeString(21799, 791579, 0);
		}

		public static string Ik1Prefix()
		{
			return Cache[21800] ?? DecodeString(21800, 791579, 0);
		}

		public static string ImportHeadBlocksContext()
		{
			return Cache[21801] ?? DecodeString(21801, 791579, 0);
		}

		public static string ImportHeadBlocksDetail()
		{
			return Cache[21802] ?? DecodeString(21802, 791579, 0);
		}

		public static string ImportHeadBlocksFailed()
		{
			return Cache[21803] ?? DecodeString(21803, 791579, 0);
		}

		public static string InPipeNote()
		{
			return Cache[21804] ?? DecodeString(21804, 791579, 0);
		}

		public static string InTrenchText()
		{
			return Cache[21805] ?? DecodeString(21805, 791579, 0);
		}

		public static string IndexFormat()
		{
			return Cache[21806] ?? DecodeString(21806, 791579, 0);
		}

		public static string InputBlockName()
		{
			return Cache[21807] ?? DecodeString(21807, 791579, 0);
		}

		public static string InputNote()
		{
			return Cache[21808] ?? DecodeString(21808, 791579, 0);
		}

		public static string InputPageSuffix()
		{
			return Cache[21809] ?? DecodeString(21809, 791579, 0);
		}

		public static string InputPageTitle()
		{
			return Cache[21810] ?? DecodeString(21810, 791579, 0);
		}

		public static string InputSymbol1()
		{
			return Cache[21811] ?? DecodeString(21811, 791579, 0);
		}

		public static string InputSymbol2()
		{
			return Cache[21812] ?? DecodeString(21812, 791579, 0);
		}

		public static string InputSymbol3()
		{
			return Cache[21813] ?? DecodeString(21813, 791579, 0);
		}

		public static string InputSymbol4()
		{
			return Cache[21814] ?? DecodeString(21814, 791579, 0);
		}

		public static string InputSymbol5()
		{
			return Cache[21815] ?? DecodeString(21815, 791579, 0);
		}

		public static string InputSymbol6()
		{
			return Cache[21816] ?? DecodeString(21816, 791579, 0);
		}

		public static string InsertDocKey()
		{
			return Cache[21817] ?? DecodeString(21817, 791579, 0);
		}

		public static string InsertDxfName()
		{
			return Cache[21818] ?? DecodeString(21818, 791579, 0);
		}

		public static string InstallGroup2()
		{
			return Cache[21819] ?? DecodeString(21819, 791579, 0);
		}

		public static string InstallGroup2Caption()
		{
			return Cache[21820] ?? DecodeString(21820, 791579, 0);
		}

		public static string InstallGroup3()
		{
			return Cache[21821] ?? DecodeString(21821, 791579, 0);
		}

		public static string InstallGroup4()
		{
			return Cache[21822] ?? DecodeString(21822, 791579, 0);
		}

		public static string InstallGroup4Caption()
		{
			return Cache[21823] ?? DecodeString(21823, 791579, 0);
		}

		public static string InstallGroup6()
		{
			return Cache[21824] ?? DecodeString(21824, 791579, 0);
		}

		public static string InstallGroup6Caption()
		{
			return Cache[21825] ?? DecodeString(21825, 791579, 0);
		}

		public static string InstallGroup7Caption()
		{
			return Cache[21826] ?? DecodeString(21826, 791579, 0);
		}

		public static string InstallationKind()
		{
			return Cache[21827] ?? DecodeString(21827, 791579, 0);
		}

		public static string InstallationLabelCheck()
		{
			return Cache[21828] ?? DecodeString(21828, 791579, 0);
		}

		public static string InstallationLabelExpected()
		{
			return Cache[21829] ?? DecodeString(21829, 791579, 0);
		}

		public static string InstallationLabelMarker()
		{
			return Cache[21830] ?? DecodeString(21830, 791579, 0);
		}

		public static string InstallationSource()
		{
			return Cache[21831] ?? DecodeString(21831, 791579, 0);
		}

		public static string InstallationTitle()
		{
			return Cache[21832] ?? DecodeString(21832, 791579, 0);
		}

		public static string InstallationTitlePattern()
		{
			return Cache[21833] ?? DecodeString(21833, 791579, 0);
		}

		public static string InstallationTitlePrefix()
		{
			return Cache[21834] ?? DecodeString(21834, 791579, 0);
		}

		public static string InstallationsRule()
		{
			return Cache[21835] ?? DecodeString(21835, 791579, 0);
		}

		public static string InstallationsSource()
		{
			return Cache[21836] ?? DecodeString(21836, 791579, 0);
		}

		public static string InstallationsUnit()
		{
			return Cache[21837] ?? DecodeString(21837, 791579, 0);
		}

		public static string InstallationsWhere()
		{
			return Cache[21838] ?? DecodeString(21838, 791579, 0);
		}

		public static string InstantMarginMiddle()
		{
			return Cache[21839] ?? DecodeString(21839, 791579, 0);
		}

		public static string InstantMarginRule()
		{
			return Cache[21840] ?? DecodeString(21840, 791579, 0);
		}

		public static string InstantMarginWhere()
		{
			return Cache[21841] ?? DecodeString(21841, 791579, 0);
		}

		public static string InstantPrefix()
		{
			return Cache[21842] ?? DecodeString(21842, 791579, 0);
		}

		public static string InstantSpreadOver100Text()
		{
			return Cache[21843] ?? DecodeString(21843, 791579, 0);
		}

		public static string InstantSpreadRule()
		{
			return Cache[21844] ?? DecodeString(21844, 791579, 0);
		}

		public static string InstantSpreadUpTo100Text()
		{
			return Cache[21845] ?? DecodeString(21845, 791579, 0);
		}

		public static string InstantSpreadWhere()
		{
			return Cache[21846] ?? DecodeString(21846, 791579, 0);
		}

		public static string InsulationSeparator()
		{
			return Cache[21847] ?? DecodeString(21847, 791579, 0);
		}

		public static string IntegerFormat()
		{
			return Cache[21848] ?? DecodeString(21848, 791579, 0);
		}

		public static string IssuesLabel()
		{
			return Cache[21849] ?? DecodeString(21849, 791579, 0);
		}

		public static string ItemFourthPoleNumber()
		{
			return Cache[21850] ?? DecodeString(21850, 791579, 0);
		}

		public static string ItemMarker()
		{
			return Cache[21851] ?? DecodeString(21851, 791579, 0);
		}

		public static string ItemReportPrefix()
		{
			return Cache[21852] ?? DecodeString(21852, 791579, 0);
		}

		public static string ItemSeparator()
		{
			return Cache[21853] ?? DecodeString(21853, 791579, 0);
		}

		public static string ItemThirdPoleNumber()
		{
			return Cache[21854] ?? DecodeString(21854, 791579, 0);
		}

		public static string ItogSepComma()
		{
			return Cache[21855] ?? DecodeString(21855, 791579, 0);
		}

		public static string JN()
		{
			return Cache[21856] ?? DecodeString(21856, 791579, 0);
		}

		public static string JigScalePrefix()
		{
			return Cache[21857] ?? DecodeString(21857, 791579, 0);
		}

		public static string JigTitleSuffix()
		{
			return Cache[21858] ?? DecodeString(21858, 791579, 0);
		}

		public static string JoinedAddress()
		{
			return Cache[21859] ?? DecodeString(21859, 791579, 0);
		}

		public static string JointFailSep()
		{
			return Cache[21860] ?? DecodeString(21860, 791579, 0);
		}

		public static string JointKey()
		{
			return Cache[21861] ?? DecodeString(21861, 791579, 0);
		}

		public static string JointMakerDefault()
		{
			return Cache[21862] ?? DecodeString(21862, 791579, 0);
		}

		public static string JointMakerEnvVar()
		{
			return Cache[21863] ?? DecodeString(21863, 791579, 0);
		}

		public static string JointMakerSet()
		{
			return Cache[21864] ?? DecodeString(21864, 791579, 0);
		}

		public static string JointNamePrefix()
		{
			return Cache[21865] ?? DecodeString(21865, 791579, 0);
		}

		public static string JointNoteRarePrefix()
		{
			return Cache[21866] ?? DecodeString(21866, 791579, 0);
		}

		public static string JointSectionName()
		{
			return Cache[21867] ?? DecodeString(21867, 791579, 0);
		}

		public static string JointVariantSuffix()
		{
			return Cache[21868] ?? DecodeString(21868, 791579, 0);
		}

		public static string JointWorksCode()
		{
			return Cache[21869] ?? DecodeString(21869, 791579, 0);
		}

		public static string JournalCommandName()
		{
			return Cache[21870] ?? DecodeString(21870, 791579, 0);
		}

		public static string JournalName()
		{
			return Cache[21871] ?? DecodeString(21871, 791579, 0);
		}

		public static string JournalPrefixText()
		{
			return Cache[21872] ?? DecodeString(21872, 791579, 0);
		}

		public static string KU()
		{
			return Cache[21873] ?? DecodeString(21873, 791579, 0);
		}

		public static string KY()
		{
			return Cache[21874] ?? DecodeString(21874, 791579, 0);
		}

		public static string KeepReserveOption()
		{
			return Cache[21875] ?? DecodeString(21875, 791579, 0);
		}

		public static string KeepTogetherBetween()
		{
			return Cache[21876] ?? DecodeString(21876, 791579, 0);
		}

		public static string KeepTogetherPrefix()
		{
			return Cache[21877] ?? DecodeString(21877, 791579, 0);
		}

		public static string KeepTogetherSuffix()
		{
			return Cache[21878] ?? DecodeString(21878, 791579, 0);
		}

		public static string KerbCaseCommand()
		{
			return Cache[21879] ?? DecodeString(21879, 791579, 0);
		}

		public static string KerbCaseUpdatedStart()
		{
			return Cache[21880] ?? DecodeString(21880, 791579, 0);
		}

		public static string KerbKind()
		{
			return Cache[21881] ?? DecodeString(21881, 791579, 0);
		}

		public static string KerbLayerName()
		{
			return Cache[21882] ?? DecodeString(21882, 791579, 0);
		}

		public static string KerbLineDxfName()
		{
			return Cache[21883] ?? DecodeString(21883, 791579, 0);
		}

		public static string KerbLinesLabel()
		{
			return Cache[21884] ?? DecodeString(21884, 791579, 0);
		}

		public static string KerbRemoveCommand()
		{
			return Cache[21885] ?? DecodeString(21885, 791579, 0);
		}

		public static string KerbsRemovedEnd()
		{
			return Cache[21886] ?? DecodeString(21886, 791579, 0);
		}

		public static string KerbsRemovedStart()
		{
			return Cache[21887] ?? DecodeString(21887, 791579, 0);
		}

		public static string KeyDrawn()
		{
			return Cache[21888] ?? DecodeString(21888, 791579, 0);
		}

		public static string KeyMemberVerticesPrefix()
		{
			return Cache[21889] ?? DecodeString(21889, 791579, 0);
		}

		public static string KeyMembers()
		{
			return Cache[21890] ?? DecodeString(21890, 791579, 0);
		}

		public static string KeyName()
		{
			return Cache[21891] ?? DecodeString(21891, 791579, 0);
		}

		public static string KeyOneTrench()
		{
			return Cache[21892] ?? DecodeString(21892, 791579, 0);
		}

		public static string KeyPins()
		{
			return Cache[21893] ?? DecodeString(21893, 791579, 0);
		}

		public static string KeyPlaceholder()
		{
			return Cache[21894] ?? DecodeString(21894, 791579, 0);
		}

		public static string KeyPlacement()
		{
			return Cache[21895] ?? DecodeString(21895, 791579, 0);
		}

		public static string KeyPosition()
		{
			return Cache[21896] ?? DecodeString(21896, 791579, 0);
		}

		public static string KeyPrefix()
		{
			return Cache[21897] ?? DecodeString(21897, 791579, 0);
		}

		public static string KeyPrefixText()
		{
			return Cache[21898] ?? DecodeString(21898, 791579, 0);
		}

		public static string KeySeparator()
		{
			return Cache[21899] ?? DecodeString(21899, 791579, 0);
		}

		public static string KeySeparatorReplacement()
		{
			return Cache[21900] ?? DecodeString(21900, 791579, 0);
		}

		public static string KeyTailMarker()
		{
			return Cache[21901] ?? DecodeString(21901, 791579, 0);
		}

		public static string KeyValueSeparator()
		{
			return Cache[21902] ?? DecodeString(21902, 791579, 0);
		}

		public static string KeyVertices()
		{
			return Cache[21903] ?? DecodeString(21903, 791579, 0);
		}

		public static string KeyWork()
		{
			return Cache[21904] ?? DecodeString(21904, 791579, 0);
		}

		public static string KeysPrefix()
		{
			return Cache[21905] ?? DecodeString(21905, 791579, 0);
		}

		public static string KeysSuffix()
		{
			return Cache[21906] ?? DecodeString(21906, 791579, 0);
		}

		public static string KiloAmpereFormat()
		{
			return Cache[21907] ?? DecodeString(21907, 791579, 0);
		}

		public static string KiloAmpereText()
		{
			return Cache[21908] ?? DecodeString(21908, 791579, 0);
		}

		public static string KiloAmpereUnit()
		{
			return Cache[21909] ?? DecodeString(21909, 791579, 0);
		}

		public static string Kind()
		{
			return Cache[21910] ?? DecodeString(21910, 791579, 0);
		}

		public static string KindDifferentTrenches()
		{
			return Cache[21911] ?? DecodeString(21911, 791579, 0);
		}

		public static string KindKey()
		{
			return Cache[21912] ?? DecodeString(21912, 791579, 0);
		}

		public static string KindReserveTrench()
		{
			return Cache[21913] ?? DecodeString(21913, 791579, 0);
		}

		public static string Kj()
		{
			return Cache[21914] ?? DecodeString(21914, 791579, 0);
		}

		public static string KlAutoTag()
		{
			return Cache[21915] ?? DecodeString(21915, 791579, 0);
		}

		public static string KlCardTitle()
		{
			return Cache[21916] ?? DecodeString(21916, 791579, 0);
		}

		public static string KlCategory1()
		{
			return Cache[21917] ?? DecodeString(21917, 791579, 0);
		}

		public static string KlCategory2()
		{
			return Cache[21918] ?? DecodeString(21918, 791579, 0);
		}

		public static string KlClosedCrossingTitle()
		{
			return Cache[21919] ?? DecodeString(21919, 791579, 0);
		}

		public static string KlInputKey()
		{
			return Cache[21920] ?? DecodeString(21920, 791579, 0);
		}

		public static string KlInputPage()
		{
			return Cache[21921] ?? DecodeString(21921, 791579, 0);
		}

		public static string KlLayingTitle()
		{
			return Cache[21922] ?? DecodeString(21922, 791579, 0);
		}

		public static string KlProfileJig_0()
		{
			return Cache[21923] ?? DecodeString(21923, 791579, 0);
		}

		public static string KlProfileJig_1()
		{
			return Cache[21924] ?? DecodeString(21924, 791579, 0);
		}

		public static string KlProfileJig_2()
		{
			return Cache[21925] ?? DecodeString(21925, 791579, 0);
		}

		public static string KlProfileJig_4()
		{
			return Cache[21926] ?? DecodeString(21926, 791579, 0);
		}

		public static string KtpBlockPrefix()
		{
			return Cache[21927] ?? DecodeString(21927, 791579, 0);
		}

		public static string KtpColumn1()
		{
			return Cache[21928] ?? DecodeString(21928, 791579, 0);
		}

		public static string KtpColumn2()
		{
			return Cache[21929] ?? DecodeString(21929, 791579, 0);
		}

		public static string KtpColumn3()
		{
			return Cache[21930] ?? DecodeString(21930, 791579, 0);
		}

		public static string KtpColumn4()
		{
			return Cache[21931] ?? DecodeString(21931, 791579, 0);
		}

		public static string KtpInputHead()
		{
			return Cache[21932] ?? DecodeString(21932, 791579, 0);
		}

		public static string KtpInputTail()
		{
			return Cache[21933] ?? DecodeString(21933, 791579, 0);
		}

		public static string KtpLineHead()
		{
			return Cache[21934] ?? DecodeString(21934, 791579, 0);
		}

		public static string KtpLineTail()
		{
			return Cache[21935] ?? DecodeString(21935, 791579, 0);
		}

		public static string KtpTypePrefix()
		{
			return Cache[21936] ?? DecodeString(21936, 791579, 0);
		}

		public static string KvaFormat()
		{
			return Cache[21937] ?? DecodeString(21937, 791579, 0);
		}

		public static string KwSuffix()
		{
			return Cache[21938] ?? DecodeString(21938, 791579, 0);
		}

		public static string KwUnit()
		{
			return Cache[21939] ?? DecodeString(21939, 791579, 0);
		}

		public static string LN()
		{
			return Cache[21940] ?? DecodeString(21940, 791579, 0);
		}

		public static string LT()
		{
			return Cache[21941] ?? DecodeString(21941, 791579, 0);
		}

		public static string LabelBlockMissing()
		{
			return Cache[21942] ?? DecodeString(21942, 791579, 0);
		}

		public static string LabelBlockName()
		{
			return Cache[21943] ?? DecodeString(21943, 791579, 0);
		}

		public static string LabelCountPrefix()
		{
			return Cache[21944] ?? DecodeString(21944, 791579, 0);
		}

		public static string LabelDxfName()
		{
			return Cache[21945] ?? DecodeString(21945, 791579, 0);
		}

		public static string LabelFieldKey1()
		{
			return Cache[21946] ?? DecodeString(21946, 791579, 0);
		}

		public static string LabelFieldKey2()
		{
			return Cache[21947] ?? DecodeString(21947, 791579, 0);
		}

		public static string LabelFieldKey3()
		{
			return Cache[21948] ?? DecodeString(21948, 791579, 0);
		}

		public static string LabelFieldKey4()
		{
			return Cache[21949] ?? DecodeString(21949, 791579, 0);
		}

		public static string LabelFieldKey5()
		{
			return Cache[21950] ?? DecodeString(21950, 791579, 0);
		}

		public static string LabelKeyName()
		{
			return Cache[21951] ?? DecodeString(21951, 791579, 0);
		}

		public static string LabelKind()
		{
			return Cache[21952] ?? DecodeString(21952, 791579, 0);
		}

		public static string LabelKind1()
		{
			return Cache[21953] ?? DecodeString(21953, 791579, 0);
		}

		public static string LabelKind2()
		{
			return Cache[21954] ?? DecodeString(21954, 791579, 0);
		}

		public static string LabelKind3()
		{
			return Cache[21955] ?? DecodeString(21955, 791579, 0);
		}

		public static string LabelKind4()
		{
			return Cache[21956] ?? DecodeString(21956, 791579, 0);
		}

		public static string LabelKindA()
		{
			return Cache[21957] ?? DecodeString(21957, 791579, 0);
		}

		public static string LabelKindB()
		{
			return Cache[21958] ?? DecodeString(21958, 791579, 0);
		}

		public static string LabelKindValue()
		{
			return Cache[21959] ?? DecodeString(21959, 791579, 0);
		}

		public static string LabelLayerName()
		{
			return Cache[21960] ?? DecodeString(21960, 791579, 0);
		}

		public static string LabelOverlapCheck()
		{
			return Cache[21961] ?? DecodeString(21961, 791579, 0);
		}

		public static string LabelOverlapExpected()
		{
			return Cache[21962] ?? DecodeString(21962, 791579, 0);
		}

		public static string LabelOverlapPrefix()
		{
			return Cache[21963] ?? DecodeString(21963, 791579, 0);
		}

		public static string LabelPrefix()
		{
			return Cache[21964] ?? DecodeString(21964, 791579, 0);
		}

		public static string LabelReadContext()
		{
			return Cache[21965] ?? DecodeString(21965, 791579, 0);
		}

		public static string LabelReadFail()
		{
			return Cache[21966] ?? DecodeString(21966, 791579, 0);
		}

		public static string LabelSectionHeader()
		{
			return Cache[21967] ?? DecodeString(21967, 791579, 0);
		}

		public static string LabelSeparator()
		{
			return Cache[21968] ?? DecodeString(21968, 791579, 0);
		}

		public static string LabelStyle()
		{
			return Cache[21969] ?? DecodeString(21969, 791579, 0);
		}

		public static string LabelSymbol1()
		{
			return Cache[21970] ?? DecodeString(21970, 791579, 0);
		}

		public static string LabelSymbol2()
		{
			return Cache[21971] ?? DecodeString(21971, 791579, 0);
		}

		public static string LabelSymbol3()
		{
			return Cache[21972] ?? DecodeString(21972, 791579, 0);
		}

		public static string LabelSymbol4()
		{
			return Cache[21973] ?? DecodeString(21973, 791579, 0);
		}

		public static string LabelTag()
		{
			return Cache[21974] ?? DecodeString(21974, 791579, 0);
		}

		public static string LabelTextKey()
		{
			return Cache[21975] ?? DecodeString(21975, 791579, 0);
		}

		public static string LabelToggleCheck()
		{
			return Cache[21976] ?? DecodeString(21976, 791579, 0);
		}

		public static string LabelTogglePrefix()
		{
			return Cache[21977] ?? DecodeString(21977, 791579, 0);
		}

		public static string LabelXKey()
		{
			return Cache[21978] ?? DecodeString(21978, 791579, 0);
		}

		public static string LabelYKey()
		{
			return Cache[21979] ?? DecodeString(21979, 791579, 0);
		}

		public static string LabelsDisabled()
		{
			return Cache[21980] ?? DecodeString(21980, 791579, 0);
		}

		public static string LabelsKey()
		{
			return Cache[21981] ?? DecodeString(21981, 791579, 0);
		}

		public static string LabelsMiddle()
		{
			return Cache[21982] ?? DecodeString(21982, 791579, 0);
		}

		public static string LabelsStart()
		{
			return Cache[21983] ?? DecodeString(21983, 791579, 0);
		}

		public static string LabelsWhere()
		{
			return Cache[21984] ?? DecodeString(21984, 791579, 0);
		}

		public static string LaidCountLead()
		{
			return Cache[21985] ?? DecodeString(21985, 791579, 0);
		}

		public static string LaidInto()
		{
			return Cache[21986] ?? DecodeString(21986, 791579, 0);
		}

		public static string LaidLinesLead()
		{
			return Cache[21987] ?? DecodeString(21987, 791579, 0);
		}

		public static string LampCheckTail()
		{
			return Cache[21988] ?? DecodeString(21988, 791579, 0);
		}

		public static string LampCountCaption()
		{
			return Cache[21989] ?? DecodeString(21989, 791579, 0);
		}

		public static string LampInstallationKey()
		{
			return Cache[21990] ?? DecodeString(21990, 791579, 0);
		}

		public static string LampLabelCheck()
		{
			return Cache[21991] ?? DecodeString(21991, 791579, 0);
		}

		public static string LampLabelExpected()
		{
			return Cache[21992] ?? DecodeString(21992, 791579, 0);
		}

		public static string LampLabelMarker()
		{
			return Cache[21993] ?? DecodeString(21993, 791579, 0);
		}

		public static string LampLabelsOff()
		{
			return Cache[21994] ?? DecodeString(21994, 791579, 0);
		}

		public static string LampLinesCaption()
		{
			return Cache[21995] ?? DecodeString(21995, 791579, 0);
		}

		public static string LampPowerFormat()
		{
			return Cache[21996] ?? DecodeString(21996, 791579, 0);
		}

		public static string LampPowerPrefix()
		{
			return Cache[21997] ?? DecodeString(21997, 791579, 0);
		}

		public static string LampRow()
		{
			return Cache[21998] ?? DecodeString(21998, 791579, 0);
		}

		public static string LampRowMiddle()
		{
			return Cache[21999] ?? DecodeString(21999, 791579, 0);
		}

		public static string LampRowPrefix()
		{
			return Cache[22000] ?? DecodeString(22000, 791579, 0);
		}

		public static string LampTableCheck()
		{
			return Cache[22001] ?? DecodeString(22001, 791579, 0);
		}

		public static string LampTableExpected()
		{
			return Cache[22002] ?? DecodeString(22002, 791579, 0);
		}

		public static string LampTableFile()
		{
			return Cache[22003] ?? DecodeString(22003, 791579, 0);
		}

		public static string LampTableMissing()
		{
			return Cache[22004] ?? DecodeString(22004, 791579, 0);
		}

		public static string LampTablePattern()
		{
			return Cache[22005] ?? DecodeString(22005, 791579, 0);
		}

		public static string LampTableReplacement()
		{
			return Cache[22006] ?? DecodeString(22006, 791579, 0);
		}

		public static string LampWarningPrefix()
		{
			return Cache[22007] ?? DecodeString(22007, 791579, 0);
		}

		public static string LampWarningSuffix()
		{
			return Cache[22008] ?? DecodeString(22008, 791579, 0);
		}

		public static string LampsCountPrefix()
		{
			return Cache[22009] ?? DecodeString(22009, 791579, 0);
		}

		public static string LampsPrefix()
		{
			return Cache[22010] ?? DecodeString(22010, 791579, 0);
		}

		public static string LampsSeparator()
		{
			return Cache[22011] ?? DecodeString(22011, 791579, 0);
		}

		public static string LastLabelCheck()
		{
			return Cache[22012] ?? DecodeString(22012, 791579, 0);
		}

		public static string LastLabelExpected()
		{
			return Cache[22013] ?? DecodeString(22013, 791579, 0);
		}

		public static string LastLabelSuffix()
		{
			return Cache[22014] ?? DecodeString(22014, 791579, 0);
		}

		public static string LastLightingKey()
		{
			return Cache[22015] ?? DecodeString(22015, 791579, 0);
		}

		public static string LastPoleAfter()
		{
			return Cache[22016] ?? DecodeString(22016, 791579, 0);
		}

		public static string LayerAddedMiddle()
		{
			return Cache[22017] ?? DecodeString(22017, 791579, 0);
		}

		public static string LayerAddedWithIssues()
		{
			return Cache[22018] ?? DecodeString(22018, 791579, 0);
		}

		public static string LayerConfirmEnd()
		{
			return Cache[22019] ?? DecodeString(22019, 791579, 0);
		}

		public static string LayerConfirmMiddle()
		{
			return Cache[22020] ?? DecodeString(22020, 791579, 0);
		}

		public static string LayerIssuesMiddle()
		{
			return Cache[22021] ?? DecodeString(22021, 791579, 0);
		}

		public static string LayerLabels()
		{
			return Cache[22022] ?? DecodeString(22022, 791579, 0);
		}

		public static string LayerLinetypeKey()
		{
			return Cache[22023] ?? DecodeString(22023, 791579, 0);
		}

		public static string LayerMessageStart()
		{
			return Cache[22024] ?? DecodeString(22024, 791579, 0);
		}

		public static string LayerNameStart()
		{
			return Cache[22025] ?? DecodeString(22025, 791579, 0);
		}

		public static string LayerWalls()
		{
			return Cache[22026] ?? DecodeString(22026, 791579, 0);
		}

		public static string LayerWires()
		{
			return Cache[22027] ?? DecodeString(22027, 791579, 0);
		}

		public static string LayingCancelledNote()
		{
			return Cache[22028] ?? DecodeString(22028, 791579, 0);
		}

		public static string LayingKindBundle()
		{
			return Cache[22029] ?? DecodeString(22029, 791579, 0);
		}

		public static string LayingKindClosed()
		{
			return Cache[22030] ?? DecodeString(22030, 791579, 0);
		}

		public static string LayingKindGround()
		{
			return Cache[22031] ?? DecodeString(22031, 791579, 0);
		}

		public static string LayingKindTail()
		{
			return Cache[22032] ?? DecodeString(22032, 791579, 0);
		}

		public static string LayingOrderNote()
		{
			return Cache[22033] ?? DecodeString(22033, 791579, 0);
		}

		public static string LayingReportAmpacity()
		{
			return Cache[22034] ?? DecodeString(22034, 791579, 0);
		}

		public static string LayingReportBundle()
		{
			return Cache[22035] ?? DecodeString(22035, 791579, 0);
		}

		public static string LayingReportFrom()
		{
			return Cache[22036] ?? DecodeString(22036, 791579, 0);
		}

		public static string LayingReportHead()
		{
			return Cache[22037] ?? DecodeString(22037, 791579, 0);
		}

		public static string LayingReportKind()
		{
			return Cache[22038] ?? DecodeString(22038, 791579, 0);
		}

		public static string LayingReportPrefix()
		{
			return Cache[22039] ?? DecodeString(22039, 791579, 0);
		}

		public static string LayingReportStreetPrefix()
		{
			return Cache[22040] ?? DecodeString(22040, 791579, 0);
		}

		public static string LayingReportStreetSuffix()
		{
			return Cache[22041] ?? DecodeString(22041, 791579, 0);
		}

		public static string LayingReportSuffix()
		{
			return Cache[22042] ?? DecodeString(22042, 791579, 0);
		}

		public static string LayingReportTo()
		{
			return Cache[22043] ?? DecodeString(22043, 791579, 0);
		}

		public static string LayoutCountText()
		{
			return Cache[22044] ?? DecodeString(22044, 791579, 0);
		}

		public static string Le()
		{
			return Cache[22045] ?? DecodeString(22045, 791579, 0);
		}

		public static string LeaderFlipped()
		{
			return Cache[22046] ?? DecodeString(22046, 791579, 0);
		}

		public static string LeaderKept()
		{
			return Cache[22047] ?? DecodeString(22047, 791579, 0);
		}

		public static string LeaderKindTag()
		{
			return Cache[22048] ?? DecodeString(22048, 791579, 0);
		}

		public static string LeaderMoveCheck()
		{
			return Cache[22049] ?? DecodeString(22049, 791579, 0);
		}

		public static string LeaderMoveExpected()
		{
			return Cache[22050] ?? DecodeString(22050, 791579, 0);
		}

		public static string LeftAngleText()
		{
			return Cache[22051] ?? DecodeString(22051, 791579, 0);
		}

		public static string LeftArrowText()
		{
			return Cache[22052] ?? DecodeString(22052, 791579, 0);
		}

		public static string LeftTrenchId()
		{
			return Cache[22053] ?? DecodeString(22053, 791579, 0);
		}

		public static string LengthFormat()
		{
			return Cache[22054] ?? DecodeString(22054, 791579, 0);
		}

		public static string LengthMeasure1()
		{
			return Cache[22055] ?? DecodeString(22055, 791579, 0);
		}

		public static string LengthMeasure2()
		{
			return Cache[22056] ?? DecodeString(22056, 791579, 0);
		}

		public static string LengthMeasure3()
		{
			return Cache[22057] ?? DecodeString(22057, 791579, 0);
		}

		public static string LengthMeasure4()
		{
			return Cache[22058] ?? DecodeString(22058, 791579, 0);
		}

		public static string LengthPlainFormat()
		{
			return Cache[22059] ?? DecodeString(22059, 791579, 0);
		}

		public static string LengthPrefix()
		{
			return Cache[22060] ?? DecodeString(22060, 791579, 0);
		}

		public static string LengthSeparator()
		{
			return Cache[22061] ?? DecodeString(22061, 791579, 0);
		}

		public static string LengthSuffix()
		{
			return Cache[22062] ?? DecodeString(22062, 791579, 0);
		}

		public static string LengthSuffixText()
		{
			return Cache[22063] ?? DecodeString(22063, 791579, 0);
		}

		public static string LessEqualText()
		{
			return Cache[22064] ?? DecodeString(22064, 791579, 0);
		}

		public static string Li()
		{
			return Cache[22065] ?? DecodeString(22065, 791579, 0);
		}

		public static string LibraryPageSuffix()
		{
			return Cache[22066] ?? DecodeString(22066, 791579, 0);
		}

		public static string LicenseCommandName()
		{
			return Cache[22067] ?? DecodeString(22067, 791579, 0);
		}

		public static string LicenseConfigSource()
		{
			return Cache[22068] ?? DecodeString(22068, 791579, 0);
		}

		public static string LicenseErrorContext()
		{
			return Cache[22069] ?? DecodeString(22069, 791579, 0);
		}

		public static string LicenseErrorPrefix()
		{
			return Cache[22070] ?? DecodeString(22070, 791579, 0);
		}

		public static string LicenseKeyVariable()
		{
			return Cache[22071] ?? DecodeString(22071, 791579, 0);
		}

		public static string LicensedSuffix()
		{
			return Cache[22072] ?? DecodeString(22072, 791579, 0);
		}

		public static string LightingCalcFailed()
		{
			return Cache[22073] ?? DecodeString(22073, 791579, 0);
		}

		public static string LightingDiffers()
		{
			return Cache[22074] ?? DecodeString(22074, 791579, 0);
		}

		public static string LightingMarkMissing()
		{
			return Cache[22075] ?? DecodeString(22075, 791579, 0);
		}

		public static string LightingVariantKey()
		{
			return Cache[22076] ?? DecodeString(22076, 791579, 0);
		}

		public static string LightingVariantTitle()
		{
			return Cache[22077] ?? DecodeString(22077, 791579, 0);
		}

		public static string LineBlockName()
		{
			return Cache[22078] ?? DecodeString(22078, 791579, 0);
		}

		public static string LineBreak()
		{
			return Cache[22079] ?? DecodeString(22079, 791579, 0);
		}

		public static string LineBreakMarker()
		{
			return Cache[22080] ?? DecodeString(22080, 791579, 0);
		}

		public static string LineCableSeparator()
		{
			return Cache[22081] ?? DecodeString(22081, 791579, 0);
		}

		public static string LineCaption()
		{
			return Cache[22082] ?? DecodeString(22082, 791579, 0);
		}

		public static string LineCaptionHead()
		{
			return Cache[22083] ?? DecodeString(22083, 791579, 0);
		}

		public static string LineCaptionOff()
		{
			return Cache[22084] ?? DecodeString(22084, 791579, 0);
		}

		public static string LineCaptionOn()
		{
			return Cache[22085] ?? DecodeString(22085, 791579, 0);
		}

		public static string LineCaptionTail()
		{
			return Cache[22086] ?? DecodeString(22086, 791579, 0);
		}

		public static string LineCountUnit()
		{
			return Cache[22087] ?? DecodeString(22087, 791579, 0);
		}

		public static string LineDxfName()
		{
			return Cache[22088] ?? DecodeString(22088, 791579, 0);
		}

		public static string LineEditSeparator()
		{
			return Cache[22089] ?? DecodeString(22089, 791579, 0);
		}

		public static string LineFilterPrefix()
		{
			return Cache[22090] ?? DecodeString(22090, 791579, 0);
		}

		public static string LineKind()
		{
			return Cache[22091] ?? DecodeString(22091, 791579, 0);
		}

		public static string LineKindValue()
		{
			return Cache[22092] ?? DecodeString(22092, 791579, 0);
		}

		public static string LineMarker()
		{
			return Cache[22093] ?? DecodeString(22093, 791579, 0);
		}

		public static string LineMismatchExpected()
		{
			return Cache[22094] ?? DecodeString(22094, 791579, 0);
		}

		public static string LineMismatchNote()
		{
			return Cache[22095] ?? DecodeString(22095, 791579, 0);
		}

		public static string LineNameHiddenKey()
		{
			return Cache[22096] ?? DecodeString(22096, 791579, 0);
		}

		public static string LineNamePrefix()
		{
			return Cache[22097] ?? DecodeString(22097, 791579, 0);
		}

		public static string LineNameSpansDefault()
		{
			return Cache[22098] ?? DecodeString(22098, 791579, 0);
		}

		public static string LineNameSpansOff()
		{
			return Cache[22099] ?? DecodeString(22099, 791579, 0);
		}

		public static string LinePrefix()
		{
			return Cache[22100] ?? DecodeString(22100, 791579, 0);
		}

		public static string LinePrefixText()
		{
			return Cache[22101] ?? DecodeString(22101, 791579, 0);
		}

		public static string LineProbeLead()
		{
			return Cache[22102] ?? DecodeString(22102, 791579, 0);
		}

		public static string LineProbeOn()
		{
			return Cache[22103] ?? DecodeString(22103, 791579, 0);
		}

		public static string LineReportBuilt()
		{
			return Cache[22104] ?? DecodeString(22104, 791579, 0);
		}

		public static string LineReportCable()
		{
			return Cache[22105] ?? DecodeString(22105, 791579, 0);
		}

		public static string LineReportEnds()
		{
			return Cache[22106] ?? DecodeString(22106, 791579, 0);
		}

		public static string LineReportJoints()
		{
			return Cache[22107] ?? DecodeString(22107, 791579, 0);
		}

		public static string LineReportPoles()
		{
			return Cache[22108] ?? DecodeString(22108, 791579, 0);
		}

		public static string LineReportSegments()
		{
			return Cache[22109] ?? DecodeString(22109, 791579, 0);
		}

		public static string LineRowPrefix()
		{
			return Cache[22110] ?? DecodeString(22110, 791579, 0);
		}

		public static string LineSeparator()
		{
			return Cache[22111] ?? DecodeString(22111, 791579, 0);
		}

		public static string LineSuffix()
		{
			return Cache[22112] ?? DecodeString(22112, 791579, 0);
		}

		public static string LineSummaryEnds()
		{
			return Cache[22113] ?? DecodeString(22113, 791579, 0);
		}

		public static string LineSummarySegments()
		{
			return Cache[22114] ?? DecodeString(22114, 791579, 0);
		}

		public static string LineSymbol1()
		{
			return Cache[22115] ?? DecodeString(22115, 791579, 0);
		}

		public static string LineSymbol10()
		{
			return Cache[22116] ?? DecodeString(22116, 791579, 0);
		}

		public static string LineSymbol2()
		{
			return Cache[22117] ?? DecodeString(22117, 791579, 0);
		}

		public static string LineSymbol3()
		{
			return Cache[22118] ?? DecodeString(22118, 791579, 0);
		}

		public static string LineSymbol4()
		{
			return Cache[22119] ?? DecodeString(22119, 791579, 0);
		}

		public static string LineSymbol5()
		{
			return Cache[22120] ?? DecodeString(22120, 791579, 0);
		}

		public static string LineSymbol6()
		{
			return Cache[22121] ?? DecodeString(22121, 791579, 0);
		}

		public static string LineSymbol7()
		{
			return Cache[22122] ?? DecodeString(22122, 791579, 0);
		}

		public static string LineSymbol8()
		{
			return Cache[22123] ?? DecodeString(22123, 791579, 0);
		}

		public static string LineSymbol9()
		{
			return Cache[22124] ?? DecodeString(22124, 791579, 0);
		}

		public static string LineTagPrefix()
		{
			return Cache[22125] ?? DecodeString(22125, 791579, 0);
		}

		public static string LineTail()
		{
			return Cache[22126] ?? DecodeString(22126, 791579, 0);
		}

		public static string LineTitle()
		{
			return Cache[22127] ?? DecodeString(22127, 791579, 0);
		}

		public static string LineTpSeparator()
		{
			return Cache[22128] ?? DecodeString(22128, 791579, 0);
		}

		public static string LineVariantPrefix()
		{
			return Cache[22129] ?? DecodeString(22129, 791579, 0);
		}

		public static string LineVariantTitle()
		{
			return Cache[22130] ?? DecodeString(22130, 791579, 0);
		}

		public static string LineWord()
		{
			return Cache[22131] ?? DecodeString(22131, 791579, 0);
		}

		public static string LinesLengthSeparator()
		{
			return Cache[22132] ?? DecodeString(22132, 791579, 0);
		}

		public static string LinesPrefix()
		{
			return Cache[22133] ?? DecodeString(22133, 791579, 0);
		}

		public static string LinesSuffix()
		{
			return Cache[22134] ?? DecodeString(22134, 791579, 0);
		}

		public static string LinkKey()
		{
			return Cache[22135] ?? DecodeString(22135, 791579, 0);
		}

		public static string LinkKind()
		{
			return Cache[22136] ?? DecodeString(22136, 791579, 0);
		}

		public static string LinkKindKey()
		{
			return Cache[22137] ?? DecodeString(22137, 791579, 0);
		}

		public static string LinkParamKey()
		{
			return Cache[22138] ?? DecodeString(22138, 791579, 0);
		}

		public static string LinkPointKey()
		{
			return Cache[22139] ?? DecodeString(22139, 791579, 0);
		}

		public static string LinkedByTail()
		{
			return Cache[22140] ?? DecodeString(22140, 791579, 0);
		}

		public static string LinkedHandlesKey()
		{
			return Cache[22141] ?? DecodeString(22141, 791579, 0);
		}

		public static string ListIntro()
		{
			return Cache[22142] ?? DecodeString(22142, 791579, 0);
		}

		public static string ListSeparator()
		{
			return Cache[22143] ?? DecodeString(22143, 791579, 0);
		}

		public static string LiveAngleMismatch()
		{
			return Cache[22144] ?? DecodeString(22144, 791579, 0);
		}

		public static string LiveAngleMismatchEnd()
		{
			return Cache[22145] ?? DecodeString(22145, 791579, 0);
		}

		public static string LiveLogPrefix()
		{
			return Cache[22146] ?? DecodeString(22146, 791579, 0);
		}

		public static string LiveSyncLogCategory()
		{
			return Cache[22147] ?? DecodeString(22147, 791579, 0);
		}

		public static string LoadFormat()
		{
			return Cache[22148] ?? DecodeString(22148, 791579, 0);
		}

		public static string LoadFromDocumentContext()
		{
			return Cache[22149] ?? DecodeString(22149, 791579, 0);
		}

		public static string LoadHead()
		{
			return Cache[22150] ?? DecodeString(22150, 791579, 0);
		}

		public static string LoadMethodNotSet()
		{
			return Cache[22151] ?? DecodeString(22151, 791579, 0);
		}

		public static string LoadMethodPrefix()
		{
			return Cache[22152] ?? DecodeString(22152, 791579, 0);
		}

		public static string LoadMethodRule()
		{
			return Cache[22153] ?? DecodeString(22153, 791579, 0);
		}

		public static string LoadMethodSource()
		{
			return Cache[22154] ?? DecodeString(22154, 791579, 0);
		}

		public static string LoadMethodSp()
		{
			return Cache[22155] ?? DecodeString(22155, 791579, 0);
		}

		public static string LoadMethodValue()
		{
			return Cache[22156] ?? DecodeString(22156, 791579, 0);
		}

		public static string LoadMethodWhere()
		{
			return Cache[22157] ?? DecodeString(22157, 791579, 0);
		}

		public static string LoadNotConsidered()
		{
			return Cache[22158] ?? DecodeString(22158, 791579, 0);
		}

		public static string LoadNotShown()
		{
			return Cache[22159] ?? DecodeString(22159, 791579, 0);
		}

		public static string LoadRulesTag()
		{
			return Cache[22160] ?? DecodeString(22160, 791579, 0);
		}

		public static string LoadingRule()
		{
			return Cache[22161] ?? DecodeString(22161, 791579, 0);
		}

		public static string LoadingWhere()
		{
			return Cache[22162] ?? DecodeString(22162, 791579, 0);
		}

		public static string LockBlockName()
		{
			return Cache[22163] ?? DecodeString(22163, 791579, 0);
		}

		public static string LockLayerName()
		{
			return Cache[22164] ?? DecodeString(22164, 791579, 0);
		}

		public static string LockMarkCommand()
		{
			return Cache[22165] ?? DecodeString(22165, 791579, 0);
		}

		public static string LockMarkKind()
		{
			return Cache[22166] ?? DecodeString(22166, 791579, 0);
		}

		public static string LockPlaceCommand()
		{
			return Cache[22167] ?? DecodeString(22167, 791579, 0);
		}

		public static string LockRemovedNote()
		{
			return Cache[22168] ?? DecodeString(22168, 791579, 0);
		}

		public static string LockRemovedSuffix()
		{
			return Cache[22169] ?? DecodeString(22169, 791579, 0);
		}

		public static string LockedConsoleText()
		{
			return Cache[22170] ?? DecodeString(22170, 791579, 0);
		}

		public static string LockedCountPrefix()
		{
			return Cache[22171] ?? DecodeString(22171, 791579, 0);
		}

		public static string LockedCountSuffix()
		{
			return Cache[22172] ?? DecodeString(22172, 791579, 0);
		}

		public static string LockedDialogText()
		{
			return Cache[22173] ?? DecodeString(22173, 791579, 0);
		}

		public static string LockedNoteText()
		{
			return Cache[22174] ?? DecodeString(22174, 791579, 0);
		}

		public static string LockedUiFind1()
		{
			return Cache[22175] ?? DecodeString(22175, 791579, 0);
		}

		public static string LockedUiFind2()
		{
			return Cache[22176] ?? DecodeString(22176, 791579, 0);
		}

		public static string LockedUiReplace1()
		{
			return Cache[22177] ?? DecodeString(22177, 791579, 0);
		}

		public static string LockedUiReplace2()
		{
			return Cache[22178] ?? DecodeString(22178, 791579, 0);
		}

		public static string LocksClearedMiddle()
		{
			return Cache[22179] ?? DecodeString(22179, 791579, 0);
		}

		public static string LocksClearedPrefix()
		{
			return Cache[22180] ?? DecodeString(22180, 791579, 0);
		}

		public static string LogAngleFrom()
		{
			return Cache[22181] ?? DecodeString(22181, 791579, 0);
		}

		public static string LogAngleSuffix()
		{
			return Cache[22182] ?? DecodeString(22182, 791579, 0);
		}

		public static string LogAngleTo()
		{
			return Cache[22183] ?? DecodeString(22183, 791579, 0);
		}

		public static string LogArrow()
		{
			return Cache[22184] ?? DecodeString(22184, 791579, 0);
		}

		public static string LogCategory()
		{
			return Cache[22185] ?? DecodeString(22185, 791579, 0);
		}

		public static string LogDetailSeparator()
		{
			return Cache[22186] ?? DecodeString(22186, 791579, 0);
		}

		public static string LogDrawOrderContext()
		{
			return Cache[22187] ?? DecodeString(22187, 791579, 0);
		}

		public static string LogDrawOrderStep()
		{
			return Cache[22188] ?? DecodeString(22188, 791579, 0);
		}

		public static string LogDuplicateErased()
		{
			return Cache[22189] ?? DecodeString(22189, 791579, 0);
		}

		public static string LogFolderVariable()
		{
			return Cache[22190] ?? DecodeString(22190, 791579, 0);
		}

		public static string LogFrom()
		{
			return Cache[22191] ?? DecodeString(22191, 791579, 0);
		}

		public static string LogKeptLabel()
		{
			return Cache[22192] ?? DecodeString(22192, 791579, 0);
		}

		public static string LogKeyPrefix()
		{
			return Cache[22193] ?? DecodeString(22193, 791579, 0);
		}

		public static string LogMoved()
		{
			return Cache[22194] ?? DecodeString(22194, 791579, 0);
		}

		public static string LogNewLabel()
		{
			return Cache[22195] ?? DecodeString(22195, 791579, 0);
		}

		public static string LogOrphanErased()
		{
			return Cache[22196] ?? DecodeString(22196, 791579, 0);
		}

		public static string LogPathPrefix()
		{
			return Cache[22197] ?? DecodeString(22197, 791579, 0);
		}

		public static string LogRebound()
		{
			return Cache[22198] ?? DecodeString(22198, 791579, 0);
		}

		public static string LogSuffix()
		{
			return Cache[22199] ?? DecodeString(22199, 791579, 0);
		}

		public static string LogTextUpdated()
		{
			return Cache[22200] ?? DecodeString(22200, 791579, 0);
		}

		public static string LogTrench()
		{
			return Cache[22201] ?? DecodeString(22201, 791579, 0);
		}

		public static string LogWantedKeys()
		{
			return Cache[22202] ?? DecodeString(22202, 791579, 0);
		}

		public static string LoneDeletionSuffix()
		{
			return Cache[22203] ?? DecodeString(22203, 791579, 0);
		}

		public static string LoneDeletionSwitch()
		{
			return Cache[22204] ?? DecodeString(22204, 791579, 0);
		}

		public static string LoneEditMany()
		{
			return Cache[22205] ?? DecodeString(22205, 791579, 0);
		}

		public static string LoneEditNotePart1()
		{
			return Cache[22206] ?? DecodeString(22206, 791579, 0);
		}

		public static string LoneEditNotePart2()
		{
			return Cache[22207] ?? DecodeString(22207, 791579, 0);
		}

		public static string LoneEditOne()
		{
			return Cache[22208] ?? DecodeString(22208, 791579, 0);
		}

		public static string LoneEditPart1()
		{
			return Cache[22209] ?? DecodeString(22209, 791579, 0);
		}

		public static string LoneEditPart2()
		{
			return Cache[22210] ?? DecodeString(22210, 791579, 0);
		}

		public static string LoneEditPart3()
		{
			return Cache[22211] ?? DecodeString(22211, 791579, 0);
		}

		public static string LoneEditPart4()
		{
			return Cache[22212] ?? DecodeString(22212, 791579, 0);
		}

		public static string LoneLineNote()
		{
			return Cache[22213] ?? DecodeString(22213, 791579, 0);
		}

		public static string LongestSpanPrefix()
		{
			return Cache[22214] ?? DecodeString(22214, 791579, 0);
		}

		public static string LooseLinesBlockName()
		{
			return Cache[22215] ?? DecodeString(22215, 791579, 0);
		}

		public static string LooseLinesLabel()
		{
			return Cache[22216] ?? DecodeString(22216, 791579, 0);
		}

		public static string LowVoltageSection()
		{
			return Cache[22217] ?? DecodeString(22217, 791579, 0);
		}

		public static string LowestTableLabel()
		{
			return Cache[22218] ?? DecodeString(22218, 791579, 0);
		}

		public static string MM()
		{
			return Cache[22219] ?? DecodeString(22219, 791579, 0);
		}

		public static string MTextDxfName()
		{
			return Cache[22220] ?? DecodeString(22220, 791579, 0);
		}

		public static string MZ()
		{
			return Cache[22221] ?? DecodeString(22221, 791579, 0);
		}

		public static string MadeCountPrefix()
		{
			return Cache[22222] ?? DecodeString(22222, 791579, 0);
		}

		public static string MainLampKey()
		{
			return Cache[22223] ?? DecodeString(22223, 791579, 0);
		}

		public static string MakeLibraryTitle()
		{
			return Cache[22224] ?? DecodeString(22224, 791579, 0);
		}

		public static string Manual()
		{
			return Cache[22225] ?? DecodeString(22225, 791579, 0);
		}

		public static string ManualAmpacityFormat()
		{
			return Cache[22226] ?? DecodeString(22226, 791579, 0);
		}

		public static string ManualAmpacityPrefix()
		{
			return Cache[22227] ?? DecodeString(22227, 791579, 0);
		}

		public static string ManualAmpacitySuffix()
		{
			return Cache[22228] ?? DecodeString(22228, 791579, 0);
		}

		public static string ManualCaption()
		{
			return Cache[22229] ?? DecodeString(22229, 791579, 0);
		}

		public static string ManualKey()
		{
			return Cache[22230] ?? DecodeString(22230, 791579, 0);
		}

		public static string ManualKeyPrefix()
		{
			return Cache[22231] ?? DecodeString(22231, 791579, 0);
		}

		public static string ManualLabelsInChart()
		{
			return Cache[22232] ?? DecodeString(22232, 791579, 0);
		}

		public static string ManualOptionTitle()
		{
			return Cache[22233] ?? DecodeString(22233, 791579, 0);
		}

		public static string ManualReasonSeparator()
		{
			return Cache[22234] ?? DecodeString(22234, 791579, 0);
		}

		public static string ManualSeparator()
		{
			return Cache[22235] ?? DecodeString(22235, 791579, 0);
		}

		public static string ManualWhatSeparator()
		{
			return Cache[22236] ?? DecodeString(22236, 791579, 0);
		}

		public static string ManualWhereUnit()
		{
			return Cache[22237] ?? DecodeString(22237, 791579, 0);
		}

		public static string MarginFormat()
		{
			return Cache[22238] ?? DecodeString(22238, 791579, 0);
		}

		public static string MarkArrow()
		{
			return Cache[22239] ?? DecodeString(22239, 791579, 0);
		}

		public static string MarkCaption()
		{
			return Cache[22240] ?? DecodeString(22240, 791579, 0);
		}

		public static string MarkChangeArrow()
		{
			return Cache[22241] ?? DecodeString(22241, 791579, 0);
		}

		public static string MarkChangeMid()
		{
			return Cache[22242] ?? DecodeString(22242, 791579, 0);
		}

		public static string MarkChangeSuffix()
		{
			return Cache[22243] ?? DecodeString(22243, 791579, 0);
		}

		public static string MarkKey()
		{
			return Cache[22244] ?? DecodeString(22244, 791579, 0);
		}

		public static string MarkLock()
		{
			return Cache[22245] ?? DecodeString(22245, 791579, 0);
		}

		public static string MarkLockFlag()
		{
			return Cache[22246] ?? DecodeString(22246, 791579, 0);
		}

		public static string MarkLockName()
		{
			return Cache[22247] ?? DecodeString(22247, 791579, 0);
		}

		public static string MarkLockNote()
		{
			return Cache[22248] ?? DecodeString(22248, 791579, 0);
		}

		public static string MarkLockedPrefix()
		{
			return Cache[22249] ?? DecodeString(22249, 791579, 0);
		}

		public static string MarkLockedSuffix()
		{
			return Cache[22250] ?? DecodeString(22250, 791579, 0);
		}

		public static string MarkNotFitMiddle()
		{
			return Cache[22251] ?? DecodeString(22251, 791579, 0);
		}

		public static string MarkNotFitPrefix()
		{
			return Cache[22252] ?? DecodeString(22252, 791579, 0);
		}

		public static string MarkNotFitSuffix()
		{
			return Cache[22253] ?? DecodeString(22253, 791579, 0);
		}

		public static string MarkReplacedSuffix()
		{
			return Cache[22254] ?? DecodeString(22254, 791579, 0);
		}

		public static string MarkSeparator()
		{
			return Cache[22255] ?? DecodeString(22255, 791579, 0);
		}

		public static string MarkText()
		{
			return Cache[22256] ?? DecodeString(22256, 791579, 0);
		}

		public static string MarkedPoleNumber()
		{
			return Cache[22257] ?? DecodeString(22257, 791579, 0);
		}

		public static string MarkedWithKey()
		{
			return Cache[22258] ?? DecodeString(22258, 791579, 0);
		}

		public static string MarkerPrefix()
		{
			return Cache[22259] ?? DecodeString(22259, 791579, 0);
		}

		public static string MarkerRef()
		{
			return Cache[22260] ?? DecodeString(22260, 791579, 0);
		}

		public static string MarkerSuffix()
		{
			return Cache[22261] ?? DecodeString(22261, 791579, 0);
		}

		public static string MarkerToken()
		{
			return Cache[22262] ?? DecodeString(22262, 791579, 0);
		}

		public static string MassFormat()
		{
			return Cache[22263] ?? DecodeString(22263, 791579, 0);
		}

		public static string MassPickCommand()
		{
			return Cache[22264] ?? DecodeString(22264, 791579, 0);
		}

		public static string MassSuffix()
		{
			return Cache[22265] ?? DecodeString(22265, 791579, 0);
		}

		public static string MatchLayingKind()
		{
			return Cache[22266] ?? DecodeString(22266, 791579, 0);
		}

		public static string MaterialJoin()
		{
			return Cache[22267] ?? DecodeString(22267, 791579, 0);
		}

		public static string MaxAngleSuffix()
		{
			return Cache[22268] ?? DecodeString(22268, 791579, 0);
		}

		public static string MaxAngleText()
		{
			return Cache[22269] ?? DecodeString(22269, 791579, 0);
		}

		public static string MaxCablesEnd()
		{
			return Cache[22270] ?? DecodeString(22270, 791579, 0);
		}

		public static string MaxCablesStart()
		{
			return Cache[22271] ?? DecodeString(22271, 791579, 0);
		}

		public static string MaxPagesLabel()
		{
			return Cache[22272] ?? DecodeString(22272, 791579, 0);
		}

		public static string MaxSectionText()
		{
			return Cache[22273] ?? DecodeString(22273, 791579, 0);
		}

		public static string MaxSectionsPrefix()
		{
			return Cache[22274] ?? DecodeString(22274, 791579, 0);
		}

		public static string MaxSectionsRule()
		{
			return Cache[22275] ?? DecodeString(22275, 791579, 0);
		}

		public static string MaxSectionsWhere()
		{
			return Cache[22276] ?? DecodeString(22276, 791579, 0);
		}

		public static string MaxSpanFormat()
		{
			return Cache[22277] ?? DecodeString(22277, 791579, 0);
		}

		public static string MaxTimePrefix()
		{
			return Cache[22278] ?? DecodeString(22278, 791579, 0);
		}

		public static string MaxTimeSuffix()
		{
			return Cache[22279] ?? DecodeString(22279, 791579, 0);
		}

		public static string Measure3()
		{
			return Cache[22280] ?? DecodeString(22280, 791579, 0);
		}

		public static string MeasureCableSync()
		{
			return Cache[22281] ?? DecodeString(22281, 791579, 0);
		}

		public static string MeasureEnsureBlock()
		{
			return Cache[22282] ?? DecodeString(22282, 791579, 0);
		}

		public static string MeasureLabelSync()
		{
			return Cache[22283] ?? DecodeString(22283, 791579, 0);
		}

		public static string MeasureMaskSync()
		{
			return Cache[22284] ?? DecodeString(22284, 791579, 0);
		}

		public static string MeasurePoleSync()
		{
			return Cache[22285] ?? DecodeString(22285, 791579, 0);
		}

		public static string MeasureSignFix()
		{
			return Cache[22286] ?? DecodeString(22286, 791579, 0);
		}

		public static string MeasureTopologySync()
		{
			return Cache[22287] ?? DecodeString(22287, 791579, 0);
		}

		public static string MemberLinksKey()
		{
			return Cache[22288] ?? DecodeString(22288, 791579, 0);
		}

		public static string MembersKey()
		{
			return Cache[22289] ?? DecodeString(22289, 791579, 0);
		}

		public static string MembersLabel()
		{
			return Cache[22290] ?? DecodeString(22290, 791579, 0);
		}

		public static string MergeDialogHint()
		{
			return Cache[22291] ?? DecodeString(22291, 791579, 0);
		}

		public static string MergeDialogTitle()
		{
			return Cache[22292] ?? DecodeString(22292, 791579, 0);
		}

		public static string MergeInto()
		{
			return Cache[22293] ?? DecodeString(22293, 791579, 0);
		}

		public static string MergeMutualLabels()
		{
			return Cache[22294] ?? DecodeString(22294, 791579, 0);
		}

		public static string MergeQuestionAnd()
		{
			return Cache[22295] ?? DecodeString(22295, 791579, 0);
		}

		public static string MergeQuestionCables()
		{
			return Cache[22296] ?? DecodeString(22296, 791579, 0);
		}

		public static string MergeQuestionLinesEnd()
		{
			return Cache[22297] ?? DecodeString(22297, 791579, 0);
		}

		public static string MergeQuestionPrefix()
		{
			return Cache[22298] ?? DecodeString(22298, 791579, 0);
		}

		public static string MergeR6()
		{
			return Cache[22299] ?? DecodeString(22299, 791579, 0);
		}

		public static string MergeR6Cont()
		{
			return Cache[22300] ?? DecodeString(22300, 791579, 0);
		}

		public static string MergedCables()
		{
			return Cache[22301] ?? DecodeString(22301, 791579, 0);
		}

		public static string MergedIntoLabel()
		{
			return Cache[22302] ?? DecodeString(22302, 791579, 0);
		}

		public static string MergedKeptLabel()
		{
			return Cache[22303] ?? DecodeString(22303, 791579, 0);
		}

		public static string MergedMembersLabel()
		{
			return Cache[22304] ?? DecodeString(22304, 791579, 0);
		}

		public static string MergedPrefix()
		{
			return Cache[22305] ?? DecodeString(22305, 791579, 0);
		}

		public static string MergedProfileNote()
		{
			return Cache[22306] ?? DecodeString(22306, 791579, 0);
		}

		public static string MergedReserve()
		{
			return Cache[22307] ?? DecodeString(22307, 791579, 0);
		}

		public static string MergedRunsPrefix()
		{
			return Cache[22308] ?? DecodeString(22308, 791579, 0);
		}

		public static string MessageEnd()
		{
			return Cache[22309] ?? DecodeString(22309, 791579, 0);
		}

		public static string MessageLineNotFound()
		{
			return Cache[22310] ?? DecodeString(22310, 791579, 0);
		}

		public static string MessagePrefix()
		{
			return Cache[22311] ?? DecodeString(22311, 791579, 0);
		}

		public static string MessageSeparator()
		{
			return Cache[22312] ?? DecodeString(22312, 791579, 0);
		}

		public static string MessageSpanTooShort()
		{
			return Cache[22313] ?? DecodeString(22313, 791579, 0);
		}

		public static string MessageTail()
		{
			return Cache[22314] ?? DecodeString(22314, 791579, 0);
		}

		public static string MeterBlockName()
		{
			return Cache[22315] ?? DecodeString(22315, 791579, 0);
		}

		public static string MeterCabinet()
		{
			return Cache[22316] ?? DecodeString(22316, 791579, 0);
		}

		public static string MeterDefaultRow()
		{
			return Cache[22317] ?? DecodeString(22317, 791579, 0);
		}

		public static string MeterDefaultSinglePhase()
		{
			return Cache[22318] ?? DecodeString(22318, 791579, 0);
		}

		public static string MeterDefaultThreePhase()
		{
			return Cache[22319] ?? DecodeString(22319, 791579, 0);
		}

		public static string MeterFormat()
		{
			return Cache[22320] ?? DecodeString(22320, 791579, 0);
		}

		public static string MeterKind1()
		{
			return Cache[22321] ?? DecodeString(22321, 791579, 0);
		}

		public static string MeterKind2()
		{
			return Cache[22322] ?? DecodeString(22322, 791579, 0);
		}

		public static string MeterKindDefault()
		{
			return Cache[22323] ?? DecodeString(22323, 791579, 0);
		}

		public static string MeterKindNone()
		{
			return Cache[22324] ?? DecodeString(22324, 791579, 0);
		}

		public static string MeterMode()
		{
			return Cache[22325] ?? DecodeString(22325, 791579, 0);
		}

		public static string MeterRowPrefix()
		{
			return Cache[22326] ?? DecodeString(22326, 791579, 0);
		}

		public static string MeterRowSeparator()
		{
			return Cache[22327] ?? DecodeString(22327, 791579, 0);
		}

		public static string MeterRowSuffix()
		{
			return Cache[22328] ?? DecodeString(22328, 791579, 0);
		}

		public static string MeterSinglePhase()
		{
			return Cache[22329] ?? DecodeString(22329, 791579, 0);
		}

		public static string MeterState1()
		{
			return Cache[22330] ?? DecodeString(22330, 791579, 0);
		}

		public static string MeterState2()
		{
			return Cache[22331] ?? DecodeString(22331, 791579, 0);
		}

		public static string MeterSymbol1()
		{
			return Cache[22332] ?? DecodeString(22332, 791579, 0);
		}

		public static string MeterSymbol2()
		{
			return Cache[22333] ?? DecodeString(22333, 791579, 0);
		}

		public static string MeterSymbol3()
		{
			return Cache[22334] ?? DecodeString(22334, 791579, 0);
		}

		public static string MeterThreePhase()
		{
			return Cache[22335] ?? DecodeString(22335, 791579, 0);
		}

		public static string MeteringSource()
		{
			return Cache[22336] ?? DecodeString(22336, 791579, 0);
		}

		public static string Meters()
		{
			return Cache[22337] ?? DecodeString(22337, 791579, 0);
		}

		public static string MetersFormat()
		{
			return Cache[22338] ?? DecodeString(22338, 791579, 0);
		}

		public static string MetersPerUnitLabel()
		{
			return Cache[22339] ?? DecodeString(22339, 791579, 0);
		}

		public static string MetersSuffix()
		{
			return Cache[22340] ?? DecodeString(22340, 791579, 0);
		}

		public static string MetersUnit()
		{
			return Cache[22341] ?? DecodeString(22341, 791579, 0);
		}

		public static string MetreUnit()
		{
			return Cache[22342] ?? DecodeString(22342, 791579, 0);
		}

		public static string MidXKey()
		{
			return Cache[22343] ?? DecodeString(22343, 791579, 0);
		}

		public static string MidYKey()
		{
			return Cache[22344] ?? DecodeString(22344, 791579, 0);
		}

		public static string MillimetersSuffix()
		{
			return Cache[22345] ?? DecodeString(22345, 791579, 0);
		}

		public static string MillimetreSuffix()
		{
			return Cache[22346] ?? DecodeString(22346, 791579, 0);
		}

		public static string MillisecondsSuffix()
		{
			return Cache[22347] ?? DecodeString(22347, 791579, 0);
		}

		public static string MinHouseLoadRule()
		{
			return Cache[22348] ?? DecodeString(22348, 791579, 0);
		}

		public static string MinHouseLoadWhere()
		{
			return Cache[22349] ?? DecodeString(22349, 791579, 0);
		}

		public static string MinRatioPrefix()
		{
			return Cache[22350] ?? DecodeString(22350, 791579, 0);
		}

		public static string MinRatioSuffix()
		{
			return Cache[22351] ?? DecodeString(22351, 791579, 0);
		}

		public static string MinSectionRule()
		{
			return Cache[22352] ?? DecodeString(22352, 791579, 0);
		}

		public static string MinSectionWhere()
		{
			return Cache[22353] ?? DecodeString(22353, 791579, 0);
		}

		public static string MismatchPrefix()
		{
			return Cache[22354] ?? DecodeString(22354, 791579, 0);
		}

		public static string MissedLabel()
		{
			return Cache[22355] ?? DecodeString(22355, 791579, 0);
		}

		public static string MissedLabelRetry()
		{
			return Cache[22356] ?? DecodeString(22356, 791579, 0);
		}

		public static string MissingContext()
		{
			return Cache[22357] ?? DecodeString(22357, 791579, 0);
		}

		public static string MissingPrefix()
		{
			return Cache[22358] ?? DecodeString(22358, 791579, 0);
		}

		public static string MissingSheetsPrefix()
		{
			return Cache[22359] ?? DecodeString(22359, 791579, 0);
		}

		public static string MissingSuffix()
		{
			return Cache[22360] ?? DecodeString(22360, 791579, 0);
		}

		public static string MissingText()
		{
			return Cache[22361] ?? DecodeString(22361, 791579, 0);
		}

		public static string MissingValue()
		{
			return Cache[22362] ?? DecodeString(22362, 791579, 0);
		}

		public static string MissingValuePrefix()
		{
			return Cache[22363] ?? DecodeString(22363, 791579, 0);
		}

		public static string Mm2Unit()
		{
			return Cache[22364] ?? DecodeString(22364, 791579, 0);
		}

		public static string Mn()
		{
			return Cache[22365] ?? DecodeString(22365, 791579, 0);
		}

		public static string ModalSource()
		{
			return Cache[22366] ?? DecodeString(22366, 791579, 0);
		}

		public static string ModifiedTrace()
		{
			return Cache[22367] ?? DecodeString(22367, 791579, 0);
		}

		public static string MoreSuffix()
		{
			return Cache[22368] ?? DecodeString(22368, 791579, 0);
		}

		public static string MoveAlongRoutePrompt()
		{
			return Cache[22369] ?? DecodeString(22369, 791579, 0);
		}

		public static string MoveApartBy()
		{
			return Cache[22370] ?? DecodeString(22370, 791579, 0);
		}

		public static string MoveDidNotFollow()
		{
			return Cache[22371] ?? DecodeString(22371, 791579, 0);
		}

		public static string MoveOptionPrefix()
		{
			return Cache[22372] ?? DecodeString(22372, 791579, 0);
		}

		public static string MoveR6Gap()
		{
			return Cache[22373] ?? DecodeString(22373, 791579, 0);
		}

		public static string MoveR6GapCont()
		{
			return Cache[22374] ?? DecodeString(22374, 791579, 0);
		}

		public static string MoveR6Occupied()
		{
			return Cache[22375] ?? DecodeString(22375, 791579, 0);
		}

		public static string MoveToCable()
		{
			return Cache[22376] ?? DecodeString(22376, 791579, 0);
		}

		public static string MoveVertexPrompt()
		{
			return Cache[22377] ?? DecodeString(22377, 791579, 0);
		}

		public static string MovedBy()
		{
			return Cache[22378] ?? DecodeString(22378, 791579, 0);
		}

		public static string MovedCaption()
		{
			return Cache[22379] ?? DecodeString(22379, 791579, 0);
		}

		public static string MovedFrom()
		{
			return Cache[22380] ?? DecodeString(22380, 791579, 0);
		}

		public static string MovedKeySuffix()
		{
			return Cache[22381] ?? DecodeString(22381, 791579, 0);
		}

		public static string MovedLinesInto()
		{
			return Cache[22382] ?? DecodeString(22382, 791579, 0);
		}

		public static string MovedLinesPrefix()
		{
			return Cache[22383] ?? DecodeString(22383, 791579, 0);
		}

		public static string MovedPrefix()
		{
			return Cache[22384] ?? DecodeString(22384, 791579, 0);
		}

		public static string MovedSide()
		{
			return Cache[22385] ?? DecodeString(22385, 791579, 0);
		}

		public static string MovedSuffix()
		{
			return Cache[22386] ?? DecodeString(22386, 791579, 0);
		}

		public static string MultiCircuitRouteWord()
		{
			return Cache[22387] ?? DecodeString(22387, 791579, 0);
		}

		public static string MultiPageLabel()
		{
			return Cache[22388] ?? DecodeString(22388, 791579, 0);
		}

		public static string MultiRouteWord()
		{
			return Cache[22389] ?? DecodeString(22389, 791579, 0);
		}

		public static string MultilineDxfName()
		{
			return Cache[22390] ?? DecodeString(22390, 791579, 0);
		}

		public static string MultiplePrefix()
		{
			return Cache[22391] ?? DecodeString(22391, 791579, 0);
		}

		public static string MultipleSuffix()
		{
			return Cache[22392] ?? DecodeString(22392, 791579, 0);
		}

		public static string MultiplicationSign()
		{
			return Cache[22393] ?? DecodeString(22393, 791579, 0);
		}

		public static string MutualLabels()
		{
			return Cache[22394] ?? DecodeString(22394, 791579, 0);
		}

		public static string NA()
		{
			return Cache[22395] ?? DecodeString(22395, 791579, 0);
		}

		public static string NM()
		{
			return Cache[22396] ?? DecodeString(22396, 791579, 0);
		}

		public static string NameJoiner()
		{
			return Cache[22397] ?? DecodeString(22397, 791579, 0);
		}

		public static string NameKey()
		{
			return Cache[22398] ?? DecodeString(22398, 791579, 0);
		}

		public static string NameSeparator()
		{
			return Cache[22399] ?? DecodeString(22399, 791579, 0);
		}

		public static string NameSeparatorText()
		{
			return Cache[22400] ?? DecodeString(22400, 791579, 0);
		}

		public static string NameValueSeparator()
		{
			return Cache[22401] ?? DecodeString(22401, 791579, 0);
		}

		public static string NamedPropertyName()
		{
			return Cache[22402] ?? DecodeString(22402, 791579, 0);
		}

		public static string NarInputPage()
		{
			return Cache[22403] ?? DecodeString(22403, 791579, 0);
		}

		public static string NarrowEnd()
		{
			return Cache[22404] ?? DecodeString(22404, 791579, 0);
		}

		public static string NearCableBetween()
		{
			return Cache[22405] ?? DecodeString(22405, 791579, 0);
		}

		public static string NearbyListEnd()
		{
			return Cache[22406] ?? DecodeString(22406, 791579, 0);
		}

		public static string NearbyListStart()
		{
			return Cache[22407] ?? DecodeString(22407, 791579, 0);
		}

		public static string NearestPrimaryPrefix()
		{
			return Cache[22408] ?? DecodeString(22408, 791579, 0);
		}

		public static string NearestSeparator()
		{
			return Cache[22409] ?? DecodeString(22409, 791579, 0);
		}

		public static string NeighbourLabelsCheck()
		{
			return Cache[22410] ?? DecodeString(22410, 791579, 0);
		}

		public static string NeighbourLabelsExpected()
		{
			return Cache[22411] ?? DecodeString(22411, 791579, 0);
		}

		public static string NetworkBoundsFileName()
		{
			return Cache[22412] ?? DecodeString(22412, 791579, 0);
		}

		public static string NeutralSeparator()
		{
			return Cache[22413] ?? DecodeString(22413, 791579, 0);
		}

		public static string NewRowsPrefix()
		{
			return Cache[22414] ?? DecodeString(22414, 791579, 0);
		}

		public static string NewTrenchRangePrefix()
		{
			return Cache[22415] ?? DecodeString(22415, 791579, 0);
		}

		public static string NextPickPrompt()
		{
			return Cache[22416] ?? DecodeString(22416, 791579, 0);
		}

		public static string Nh()
		{
			return Cache[22417] ?? DecodeString(22417, 791579, 0);
		}

		public static string Nm()
		{
			return Cache[22418] ?? DecodeString(22418, 791579, 0);
		}

		public static string NoAmpacityPrefix()
		{
			return Cache[22419] ?? DecodeString(22419, 791579, 0);
		}

		public static string NoAmpacitySuffix()
		{
			return Cache[22420] ?? DecodeString(22420, 791579, 0);
		}

		public static string NoApartLineIssue()
		{
			return Cache[22421] ?? DecodeString(22421, 791579, 0);
		}

		public static string NoApparatusType()
		{
			return Cache[22422] ?? DecodeString(22422, 791579, 0);
		}

		public static string NoBoardText()
		{
			return Cache[22423] ?? DecodeString(22423, 791579, 0);
		}

		public static string NoCalcPrefix()
		{
			return Cache[22424] ?? DecodeString(22424, 791579, 0);
		}

		public static string NoCalcSuffix()
		{
			return Cache[22425] ?? DecodeString(22425, 791579, 0);
		}

		public static string NoCircuitClass()
		{
			return Cache[22426] ?? DecodeString(22426, 791579, 0);
		}

		public static string NoClimateRule()
		{
			return Cache[22427] ?? DecodeString(22427, 791579, 0);
		}

		public static string NoClimateWhere()
		{
			return Cache[22428] ?? DecodeString(22428, 791579, 0);
		}

		public static string NoConfigSource()
		{
			return Cache[22429] ?? DecodeString(22429, 791579, 0);
		}

		public static string NoConsumersText()
		{
			return Cache[22430] ?? DecodeString(22430, 791579, 0);
		}

		public static string NoCtRatio()
		{
			return Cache[22431] ?? DecodeString(22431, 791579, 0);
		}

		public static string NoDataPrefixText()
		{
			return Cache[22432] ?? DecodeString(22432, 791579, 0);
		}

		public static string NoDocumentName()
		{
			return Cache[22433] ?? DecodeString(22433, 791579, 0);
		}

		public static string NoDocumentTitle()
		{
			return Cache[22434] ?? DecodeString(22434, 791579, 0);
		}

		public static string NoEndText()
		{
			return Cache[22435] ?? DecodeString(22435, 791579, 0);
		}

		public static string NoFeederBreakerText()
		{
			return Cache[22436] ?? DecodeString(22436, 791579, 0);
		}

		public static string NoFeederSetting()
		{
			return Cache[22437] ?? DecodeString(22437, 791579, 0);
		}

		public static string NoGainSuffix()
		{
			return Cache[22438] ?? DecodeString(22438, 791579, 0);
		}

		public static string NoGapsNote()
		{
			return Cache[22439] ?? DecodeString(22439, 791579, 0);
		}

		public static string NoGrowthText()
		{
			return Cache[22440] ?? DecodeString(22440, 791579, 0);
		}

		public static string NoKerbsSelected()
		{
			return Cache[22441] ?? DecodeString(22441, 791579, 0);
		}

		public static string NoLabel()
		{
			return Cache[22442] ?? DecodeString(22442, 791579, 0);
		}

		public static string NoLabelsCaption()
		{
			return Cache[22443] ?? DecodeString(22443, 791579, 0);
		}

		public static string NoLabelsText()
		{
			return Cache[22444] ?? DecodeString(22444, 791579, 0);
		}

		public static string NoLabelsTitle()
		{
			return Cache[22445] ?? DecodeString(22445, 791579, 0);
		}

		public static string NoLampPower()
		{
			return Cache[22446] ?? DecodeString(22446, 791579, 0);
		}

		public static string NoLayerLinesEnd()
		{
			return Cache[22447] ?? DecodeString(22447, 791579, 0);
		}

		public static string NoLineText()
		{
			return Cache[22448] ?? DecodeString(22448, 791579, 0);
		}

		public static string NoLinesNotePrefix()
		{
			return Cache[22449] ?? DecodeString(22449, 791579, 0);
		}

		public static string NoLinesNoteSuffix()
		{
			return Cache[22450] ?? DecodeString(22450, 791579, 0);
		}

		public static string NoLinesPrefix()
		{
			return Cache[22451] ?? DecodeString(22451, 791579, 0);
		}

		public static string NoLinesSuffix()
		{
			return Cache[22452] ?? DecodeString(22452, 791579, 0);
		}

		public static string NoLinkedEntitiesText()
		{
			return Cache[22453] ?? DecodeString(22453, 791579, 0);
		}

		public static string NoMastOnJunction()
		{
			return Cache[22454] ?? DecodeString(22454, 791579, 0);
		}

		public static string NoMultiCircuitRoutes()
		{
			return Cache[22455] ?? DecodeString(22455, 791579, 0);
		}

		public static string NoMultiCircuitToRemove()
		{
			return Cache[22456] ?? DecodeString(22456, 791579, 0);
		}

		public static string NoNumber()
		{
			return Cache[22457] ?? DecodeString(22457, 791579, 0);
		}

		public static string NoOneSecondPrefix()
		{
			return Cache[22458] ?? DecodeString(22458, 791579, 0);
		}

		public static string NoOneSecondSuffix()
		{
			return Cache[22459] ?? DecodeString(22459, 791579, 0);
		}

		public static string NoOption()
		{
			return Cache[22460] ?? DecodeString(22460, 791579, 0);
		}

		public static string NoOwnPolesQuestion()
		{
			return Cache[22461] ?? DecodeString(22461, 791579, 0);
		}

		public static string NoPairText()
		{
			return Cache[22462] ?? DecodeString(22462, 791579, 0);
		}

		public static string NoPhase()
		{
			return Cache[22463] ?? DecodeString(22463, 791579, 0);
		}

		public static string NoPicksText()
		{
			return Cache[22464] ?? DecodeString(22464, 791579, 0);
		}

		public static string NoPipeSuffix()
		{
			return Cache[22465] ?? DecodeString(22465, 791579, 0);
		}

		public static string NoPlainSupportMid()
		{
			return Cache[22466] ?? DecodeString(22466, 791579, 0);
		}

		public static string NoPlainSupportSuffix()
		{
			return Cache[22467] ?? DecodeString(22467, 791579, 0);
		}

		public static string NoPlanBody()
		{
			return Cache[22468] ?? DecodeString(22468, 791579, 0);
		}

		public static string NoPlanTitle()
		{
			return Cache[22469] ?? DecodeString(22469, 791579, 0);
		}

		public static string NoPole()
		{
			return Cache[22470] ?? DecodeString(22470, 791579, 0);
		}

		public static string NoPrimaryLimit()
		{
			return Cache[22471] ?? DecodeString(22471, 791579, 0);
		}

		public static string NoProtectionLimit()
		{
			return Cache[22472] ?? DecodeString(22472, 791579, 0);
		}

		public static string NoQuestionText()
		{
			return Cache[22473] ?? DecodeString(22473, 791579, 0);
		}

		public static string NoRiseText()
		{
			return Cache[22474] ?? DecodeString(22474, 791579, 0);
		}

		public static string NoRoutesCommand()
		{
			return Cache[22475] ?? DecodeString(22475, 791579, 0);
		}

		public static string NoRoutesMessage()
		{
			return Cache[22476] ?? DecodeString(22476, 791579, 0);
		}

		public static string NoRoutesTitle()
		{
			return Cache[22477] ?? DecodeString(22477, 791579, 0);
		}

		public static string NoRow()
		{
			return Cache[22478] ?? DecodeString(22478, 791579, 0);
		}

		public static string NoRowsText()
		{
			return Cache[22479] ?? DecodeString(22479, 791579, 0);
		}

		public static string NoScaleMessage()
		{
			return Cache[22480] ?? DecodeString(22480, 791579, 0);
		}

		public static string NoSecondPole()
		{
			return Cache[22481] ?? DecodeString(22481, 791579, 0);
		}

		public static string NoSegmentPrefix()
		{
			return Cache[22482] ?? DecodeString(22482, 791579, 0);
		}

		public static string NoSegmentsText()
		{
			return Cache[22483] ?? DecodeString(22483, 791579, 0);
		}

		public static string NoSelectionKind()
		{
			return Cache[22484] ?? DecodeString(22484, 791579, 0);
		}

		public static string NoSharedVru()
		{
			return Cache[22485] ?? DecodeString(22485, 791579, 0);
		}

		public static string NoSingleLineIssue()
		{
			return Cache[22486] ?? DecodeString(22486, 791579, 0);
		}

		public static string NoSlopeText()
		{
			return Cache[22487] ?? DecodeString(22487, 791579, 0);
		}

		public static string NoSourceMark()
		{
			return Cache[22488] ?? DecodeString(22488, 791579, 0);
		}

		public static string NoStartGrip()
		{
			return Cache[22489] ?? DecodeString(22489, 791579, 0);
		}

		public static string NoSupportHead()
		{
			return Cache[22490] ?? DecodeString(22490, 791579, 0);
		}

		public static string NoSupportMark()
		{
			return Cache[22491] ?? DecodeString(22491, 791579, 0);
		}

		public static string NoSupportTail()
		{
			return Cache[22492] ?? DecodeString(22492, 791579, 0);
		}

		public static string NoText()
		{
			return Cache[22493] ?? DecodeString(22493, 791579, 0);
		}

		public static string NoTransformerText()
		{
			return Cache[22494] ?? DecodeString(22494, 791579, 0);
		}

		public static string NoTrenchLog()
		{
			return Cache[22495] ?? DecodeString(22495, 791579, 0);
		}

		public static string NoTrenchSelected()
		{
			return Cache[22496] ?? DecodeString(22496, 791579, 0);
		}

		public static string NoTrenchText()
		{
			return Cache[22497] ?? DecodeString(22497, 791579, 0);
		}

		public static string NoTrenchesText()
		{
			return Cache[22498] ?? DecodeString(22498, 791579, 0);
		}

		public static string NoValue()
		{
			return Cache[22499] ?? DecodeString(22499, 791579, 0);
		}

		public static string NoValueText()
		{
			return Cache[22500] ?? DecodeString(22500, 791579, 0);
		}

		public static string NoVruFound()
		{
			return Cache[22501] ?? DecodeString(22501, 791579, 0);
		}

		public static string NodeListHeader()
		{
			return Cache[22502] ?? DecodeString(22502, 791579, 0);
		}

		public static string NodeListIndent()
		{
			return Cache[22503] ?? DecodeString(22503, 791579, 0);
		}

		public static string NodeOverflowEnd()
		{
			return Cache[22504] ?? DecodeString(22504, 791579, 0);
		}

		public static string NodeOverflowOf()
		{
			return Cache[22505] ?? DecodeString(22505, 791579, 0);
		}

		public static string NodeOverflowStart()
		{
			return Cache[22506] ?? DecodeString(22506, 791579, 0);
		}

		public static string NodeTagPrefix()
		{
			return Cache[22507] ?? DecodeString(22507, 791579, 0);
		}

		public static string NominalSettingSuffix()
		{
			return Cache[22508] ?? DecodeString(22508, 791579, 0);
		}

		public static string NonUserCommand1()
		{
			return Cache[22509] ?? DecodeString(22509, 791579, 0);
		}

		public static string NonUserCommand2()
		{
			return Cache[22510] ?? DecodeString(22510, 791579, 0);
		}

		public static string NonUserCommand3()
		{
			return Cache[22511] ?? DecodeString(22511, 791579, 0);
		}

		public static string NonUserCommand4()
		{
			return Cache[22512] ?? DecodeString(22512, 791579, 0);
		}

		public static string NonUserCommand5()
		{
			return Cache[22513] ?? DecodeString(22513, 791579, 0);
		}

		public static string None()
		{
			return Cache[22514] ?? DecodeString(22514, 791579, 0);
		}

		public static string NoneRef()
		{
			return Cache[22515] ?? DecodeString(22515, 791579, 0);
		}

		public static string NoneText()
		{
			return Cache[22516] ?? DecodeString(22516, 791579, 0);
		}

		public static string NoneValue()
		{
			return Cache[22517] ?? DecodeString(22517, 791579, 0);
		}

		public static string NormDal()
		{
			return Cache[22518] ?? DecodeString(22518, 791579, 0);
		}

		public static string NormDalClose()
		{
			return Cache[22519] ?? DecodeString(22519, 791579, 0);
		}

		public static string NormDalSeparate()
		{
			return Cache[22520] ?? DecodeString(22520, 791579, 0);
		}

		public static string NormNoDal()
		{
			return Cache[22521] ?? DecodeString(22521, 791579, 0);
		}

		public static string NormRef()
		{
			return Cache[22522] ?? DecodeString(22522, 791579, 0);
		}

		public static string NormalizeFrom1()
		{
			return Cache[22523] ?? DecodeString(22523, 791579, 0);
		}

		public static string NormalizeFrom2()
		{
			return Cache[22524] ?? DecodeString(22524, 791579, 0);
		}

		public static string NormalizeFrom3()
		{
			return Cache[22525] ?? DecodeString(22525, 791579, 0);
		}

		public static string NormalizeTo2()
		{
			return Cache[22526] ?? DecodeString(22526, 791579, 0);
		}

		public static string NormalizeTo3()
		{
			return Cache[22527] ?? DecodeString(22527, 791579, 0);
		}

		public static string Norms385Key()
		{
			return Cache[22528] ?? DecodeString(22528, 791579, 0);
		}

		public static string NormsCommand()
		{
			return Cache[22529] ?? DecodeString(22529, 791579, 0);
		}

		public static string NormsGroupTitle()
		{
			return Cache[22530] ?? DecodeString(22530, 791579, 0);
		}

		public static string NormsKlCommand()
		{
			return Cache[22531] ?? DecodeString(22531, 791579, 0);
		}

		public static string NotAKerbMessage()
		{
			return Cache[22532] ?? DecodeString(22532, 791579, 0);
		}

		public static string NotAbovePrefix()
		{
			return Cache[22533] ?? DecodeString(22533, 791579, 0);
		}

		public static string NotFirstRemark()
		{
			return Cache[22534] ?? DecodeString(22534, 791579, 0);
		}

		public static string NotFoundSuffix()
		{
			return Cache[22535] ?? DecodeString(22535, 791579, 0);
		}

		public static string NotInsertedSuffix()
		{
			return Cache[22536] ?? DecodeString(22536, 791579, 0);
		}

		public static string NotMovedPrefix()
		{
			return Cache[22537] ?? DecodeString(22537, 791579, 0);
		}

		public static string NotMovedSuffix()
		{
			return Cache[22538] ?? DecodeString(22538, 791579, 0);
		}

		public static string NotOnClosedGroup()
		{
			return Cache[22539] ?? DecodeString(22539, 791579, 0);
		}

		public static string NotOnRouteSuffix()
		{
			return Cache[22540] ?? DecodeString(22540, 791579, 0);
		}

		public static string NotOnVertexSuffix()
		{
			return Cache[22541] ?? DecodeString(22541, 791579, 0);
		}

		public static string NotPassing()
		{
			return Cache[22542] ?? DecodeString(22542, 791579, 0);
		}

		public static string NotRequiredMessage()
		{
			return Cache[22543] ?? DecodeString(22543, 791579, 0);
		}

		public static string NotSetText()
		{
			return Cache[22544] ?? DecodeString(22544, 791579, 0);
		}

		public static string NoteCaption()
		{
			return Cache[22545] ?? DecodeString(22545, 791579, 0);
		}

		public static string NoteClose()
		{
			return Cache[22546] ?? DecodeString(22546, 791579, 0);
		}

		public static string NoteFirst()
		{
			return Cache[22547] ?? DecodeString(22547, 791579, 0);
		}

		public static string NoteSecond()
		{
			return Cache[22548] ?? DecodeString(22548, 791579, 0);
		}

		public static string NoteSeparator()
		{
			return Cache[22549] ?? DecodeString(22549, 791579, 0);
		}

		public static string NoteSkip()
		{
			return Cache[22550] ?? DecodeString(22550, 791579, 0);
		}

		public static string NoteSuffix()
		{
			return Cache[22551] ?? DecodeString(22551, 791579, 0);
		}

		public static string NoteUnknownStatus()
		{
			return Cache[22552] ?? DecodeString(22552, 791579, 0);
		}

		public static string NotesHeader()
		{
			return Cache[22553] ?? DecodeString(22553, 791579, 0);
		}

		public static string NothingApplied()
		{
			return Cache[22554] ?? DecodeString(22554, 791579, 0);
		}

		public static string NothingMadeText()
		{
			return Cache[22555] ?? DecodeString(22555, 791579, 0);
		}

		public static string NothingToMergeLead()
		{
			return Cache[22556] ?? DecodeString(22556, 791579, 0);
		}

		public static string NothingToMergePrefix()
		{
			return Cache[22557] ?? DecodeString(22557, 791579, 0);
		}

		public static string NothingToMergeSuffix()
		{
			return Cache[22558] ?? DecodeString(22558, 791579, 0);
		}

		public static string NothingToRestore()
		{
			return Cache[22559] ?? DecodeString(22559, 791579, 0);
		}

		public static string NullValueText()
		{
			return Cache[22560] ?? DecodeString(22560, 791579, 0);
		}

		public static string NumberFormat()
		{
			return Cache[22561] ?? DecodeString(22561, 791579, 0);
		}

		public static string NumberFormat1()
		{
			return Cache[22562] ?? DecodeString(22562, 791579, 0);
		}

		public static string NumberFormat2()
		{
			return Cache[22563] ?? DecodeString(22563, 791579, 0);
		}

		public static string NumberFormat3()
		{
			return Cache[22564] ?? DecodeString(22564, 791579, 0);
		}

		public static string NumberFormat5()
		{
			return Cache[22565] ?? DecodeString(22565, 791579, 0);
		}

		public static string NumberFormatFine()
		{
			return Cache[22566] ?? DecodeString(22566, 791579, 0);
		}

		public static string NumberFormatPlain()
		{
			return Cache[22567] ?? DecodeString(22567, 791579, 0);
		}

		public static string NumberFormatScale()
		{
			return Cache[22568] ?? DecodeString(22568, 791579, 0);
		}

		public static string NumberFormatShort()
		{
			return Cache[22569] ?? DecodeString(22569, 791579, 0);
		}

		public static string NumberKey()
		{
			return Cache[22570] ?? DecodeString(22570, 791579, 0);
		}

		public static string NumberPrefix()
		{
			return Cache[22571] ?? DecodeString(22571, 791579, 0);
		}

		public static string NumberSeparator()
		{
			return Cache[22572] ?? DecodeString(22572, 791579, 0);
		}

		public static string NumberSign()
		{
			return Cache[22573] ?? DecodeString(22573, 791579, 0);
		}

		public static string NumbersSeparator()
		{
			return Cache[22574] ?? DecodeString(22574, 791579, 0);
		}

		public static string NumbersStoreKey()
		{
			return Cache[22575] ?? DecodeString(22575, 791579, 0);
		}

		public static string NumeroText()
		{
			return Cache[22576] ?? DecodeString(22576, 791579, 0);
		}

		public static string Nw()
		{
			return Cache[22577] ?? DecodeString(22577, 791579, 0);
		}

		public static string OH()
		{
			return Cache[22578] ?? DecodeString(22578, 791579, 0);
		}

		public static string ObjectsSummaryPrefix()
		{
			return Cache[22579] ?? DecodeString(22579, 791579, 0);
		}

		public static string ObstacleNothingHere()
		{
			return Cache[22580] ?? DecodeString(22580, 791579, 0);
		}

		public static string ObstaclePickPrompt()
		{
			return Cache[22581] ?? DecodeString(22581, 791579, 0);
		}

		public static string ObstacleTextPrompt()
		{
			return Cache[22582] ?? DecodeString(22582, 791579, 0);
		}

		public static string ObstaclesNote()
		{
			return Cache[22583] ?? DecodeString(22583, 791579, 0);
		}

		public static string OfSeparator()
		{
			return Cache[22584] ?? DecodeString(22584, 791579, 0);
		}

		public static string OfTotalLabel()
		{
			return Cache[22585] ?? DecodeString(22585, 791579, 0);
		}

		public static string OffAxisEnd()
		{
			return Cache[22586] ?? DecodeString(22586, 791579, 0);
		}

		public static string OffAxisKeyPrefix()
		{
			return Cache[22587] ?? DecodeString(22587, 791579, 0);
		}

		public static string OffAxisLinesSeparator()
		{
			return Cache[22588] ?? DecodeString(22588, 791579, 0);
		}

		public static string OffAxisNeed()
		{
			return Cache[22589] ?? DecodeString(22589, 791579, 0);
		}

		public static string OffAxisStart()
		{
			return Cache[22590] ?? DecodeString(22590, 791579, 0);
		}

		public static string OhmFormat()
		{
			return Cache[22591] ?? DecodeString(22591, 791579, 0);
		}

		public static string Oj()
		{
			return Cache[22592] ?? DecodeString(22592, 791579, 0);
		}

		public static string Ok()
		{
			return Cache[22593] ?? DecodeString(22593, 791579, 0);
		}

		public static string OkText()
		{
			return Cache[22594] ?? DecodeString(22594, 791579, 0);
		}

		public static string OnRoutesPrefix()
		{
			return Cache[22595] ?? DecodeString(22595, 791579, 0);
		}

		public static string OneDecimalFormat()
		{
			return Cache[22596] ?? DecodeString(22596, 791579, 0);
		}

		public static string OneSecondPrefix()
		{
			return Cache[22597] ?? DecodeString(22597, 791579, 0);
		}

		public static string OneTrenchKey()
		{
			return Cache[22598] ?? DecodeString(22598, 791579, 0);
		}

		public static string OpCutOffEnd()
		{
			return Cache[22599] ?? DecodeString(22599, 791579, 0);
		}

		public static string OpMoveR6()
		{
			return Cache[22600] ?? DecodeString(22600, 791579, 0);
		}

		public static string OpRouteLabels()
		{
			return Cache[22601] ?? DecodeString(22601, 791579, 0);
		}

		public static string OpenArea()
		{
			return Cache[22602] ?? DecodeString(22602, 791579, 0);
		}

		public static string OpenAreaText()
		{
			return Cache[22603] ?? DecodeString(22603, 791579, 0);
		}

		public static string OpenCheckMarker()
		{
			return Cache[22604] ?? DecodeString(22604, 791579, 0);
		}

		public static string OpenCheckNote()
		{
			return Cache[22605] ?? DecodeString(22605, 791579, 0);
		}

		public static string OpenCheckSeparator()
		{
			return Cache[22606] ?? DecodeString(22606, 791579, 0);
		}

		public static string OpenSpanStatus()
		{
			return Cache[22607] ?? DecodeString(22607, 791579, 0);
		}

		public static string OpenSpanSuffix()
		{
			return Cache[22608] ?? DecodeString(22608, 791579, 0);
		}

		public static string OptionPrefix()
		{
			return Cache[22609] ?? DecodeString(22609, 791579, 0);
		}

		public static string OrSeparator()
		{
			return Cache[22610] ?? DecodeString(22610, 791579, 0);
		}

		public static string OrderReportCovered()
		{
			return Cache[22611] ?? DecodeString(22611, 791579, 0);
		}

		public static string OrderReportCoveredTexts()
		{
			return Cache[22612] ?? DecodeString(22612, 791579, 0);
		}

		public static string OrderReportLabels()
		{
			return Cache[22613] ?? DecodeString(22613, 791579, 0);
		}

		public static string OrderReportProgram()
		{
			return Cache[22614] ?? DecodeString(22614, 791579, 0);
		}

		public static string OrderReportTextCount()
		{
			return Cache[22615] ?? DecodeString(22615, 791579, 0);
		}

		public static string OrderReportTitle()
		{
			return Cache[22616] ?? DecodeString(22616, 791579, 0);
		}

		public static string OrderReportTotal()
		{
			return Cache[22617] ?? DecodeString(22617, 791579, 0);
		}

		public static string OrderReportTrenchesAbove()
		{
			return Cache[22618] ?? DecodeString(22618, 791579, 0);
		}

		public static string OrderReportTrenchesBelow()
		{
			return Cache[22619] ?? DecodeString(22619, 791579, 0);
		}

		public static string OrphanKeyPrefix()
		{
			return Cache[22620] ?? DecodeString(22620, 791579, 0);
		}

		public static string OsSeparator()
		{
			return Cache[22621] ?? DecodeString(22621, 791579, 0);
		}

		public static string OtherCircuitsPrefix()
		{
			return Cache[22622] ?? DecodeString(22622, 791579, 0);
		}

		public static string OtherLineName()
		{
			return Cache[22623] ?? DecodeString(22623, 791579, 0);
		}

		public static string OutputDirEnvVar()
		{
			return Cache[22624] ?? DecodeString(22624, 791579, 0);
		}

		public static string OutputDirVar()
		{
			return Cache[22625] ?? DecodeString(22625, 791579, 0);
		}

		public static string OverMaxSpanPrefix()
		{
			return Cache[22626] ?? DecodeString(22626, 791579, 0);
		}

		public static string OverMaxSpanSuffix()
		{
			return Cache[22627] ?? DecodeString(22627, 791579, 0);
		}

		public static string OverlapCountPrefix()
		{
			return Cache[22628] ?? DecodeString(22628, 791579, 0);
		}

		public static string OverlapEnd()
		{
			return Cache[22629] ?? DecodeString(22629, 791579, 0);
		}

		public static string OverlapFrom()
		{
			return Cache[22630] ?? DecodeString(22630, 791579, 0);
		}

		public static string OverlapKeyPrefix()
		{
			return Cache[22631] ?? DecodeString(22631, 791579, 0);
		}

		public static string OverlapMiddle()
		{
			return Cache[22632] ?? DecodeString(22632, 791579, 0);
		}

		public static string OverlapNotDuplicate()
		{
			return Cache[22633] ?? DecodeString(22633, 791579, 0);
		}

		public static string OverlapStart()
		{
			return Cache[22634] ?? DecodeString(22634, 791579, 0);
		}

		public static string OverlapTo()
		{
			return Cache[22635] ?? DecodeString(22635, 791579, 0);
		}

		public static string OverlapUnit()
		{
			return Cache[22636] ?? DecodeString(22636, 791579, 0);
		}

		public static string OverlapsLead()
		{
			return Cache[22637] ?? DecodeString(22637, 791579, 0);
		}

		public static string OverloadCheckSuffix()
		{
			return Cache[22638] ?? DecodeString(22638, 791579, 0);
		}

		public static string OverloadNoNormMiddle()
		{
			return Cache[22639] ?? DecodeString(22639, 791579, 0);
		}

		public static string OverloadNoNormPrefix()
		{
			return Cache[22640] ?? DecodeString(22640, 791579, 0);
		}

		public static string OverloadNoNormSuffix()
		{
			return Cache[22641] ?? DecodeString(22641, 791579, 0);
		}

		public static string OwnFramesCount()
		{
			return Cache[22642] ?? DecodeString(22642, 791579, 0);
		}

		public static string OwnLengthMiddle()
		{
			return Cache[22643] ?? DecodeString(22643, 791579, 0);
		}

		public static string OwnLengthPrefix()
		{
			return Cache[22644] ?? DecodeString(22644, 791579, 0);
		}

		public static string OwnLengthSuffix()
		{
			return Cache[22645] ?? DecodeString(22645, 791579, 0);
		}

		public static string OwnPolesQuestion()
		{
			return Cache[22646] ?? DecodeString(22646, 791579, 0);
		}

		public static string OwnSectionOptionPrefix()
		{
			return Cache[22647] ?? DecodeString(22647, 791579, 0);
		}

		public static string OwnSectionOptionSuffix()
		{
			return Cache[22648] ?? DecodeString(22648, 791579, 0);
		}

		public static string OwnTrenchPrefix()
		{
			return Cache[22649] ?? DecodeString(22649, 791579, 0);
		}

		public static string P()
		{
			return Cache[22650] ?? DecodeString(22650, 791579, 0);
		}

		public static string P184HeaderTail()
		{
			return Cache[22651] ?? DecodeString(22651, 791579, 0);
		}

		public static string P194AfterCopiesTitle()
		{
			return Cache[22652] ?? DecodeString(22652, 791579, 0);
		}

		public static string P194AfterEraseTitle()
		{
			return Cache[22653] ?? DecodeString(22653, 791579, 0);
		}

		public static string P194CableKind()
		{
			return Cache[22654] ?? DecodeString(22654, 791579, 0);
		}

		public static string P194CopiesEnvVar()
		{
			return Cache[22655] ?? DecodeString(22655, 791579, 0);
		}

		public static string P194CopiesErased()
		{
			return Cache[22656] ?? DecodeString(22656, 791579, 0);
		}

		public static string P194CopiesOn()
		{
			return Cache[22657] ?? DecodeString(22657, 791579, 0);
		}

		public static string P194CopiesUpdated()
		{
			return Cache[22658] ?? DecodeString(22658, 791579, 0);
		}

		public static string P194CopyName()
		{
			return Cache[22659] ?? DecodeString(22659, 791579, 0);
		}

		public static string P194DefaultJoint()
		{
			return Cache[22660] ?? DecodeString(22660, 791579, 0);
		}

		public static string P194Done()
		{
			return Cache[22661] ?? DecodeString(22661, 791579, 0);
		}

		public static string P194JointEnvVar()
		{
			return Cache[22662] ?? DecodeString(22662, 791579, 0);
		}

		public static string P194PoleKind()
		{
			return Cache[22663] ?? DecodeString(22663, 791579, 0);
		}

		public static string P194RenumberTitle()
		{
			return Cache[22664] ?? DecodeString(22664, 791579, 0);
		}

		public static string P194ReportFile()
		{
			return Cache[22665] ?? DecodeString(22665, 791579, 0);
		}

		public static string P194SeedCategory()
		{
			return Cache[22666] ?? DecodeString(22666, 791579, 0);
		}

		public static string P194SeedCreated()
		{
			return Cache[22667] ?? DecodeString(22667, 791579, 0);
		}

		public static string P194Unnumbered()
		{
			return Cache[22668] ?? DecodeString(22668, 791579, 0);
		}

		public static string P194UnnumberedJoint()
		{
			return Cache[22669] ?? DecodeString(22669, 791579, 0);
		}

		public static string P194UnnumberedUpdated()
		{
			return Cache[22670] ?? DecodeString(22670, 791579, 0);
		}

		public static string P195Done()
		{
			return Cache[22671] ?? DecodeString(22671, 791579, 0);
		}

		public static string P195ReportFile()
		{
			return Cache[22672] ?? DecodeString(22672, 791579, 0);
		}

		public static string P196Done()
		{
			return Cache[22673] ?? DecodeString(22673, 791579, 0);
		}

		public static string P196ReportFile()
		{
			return Cache[22674] ?? DecodeString(22674, 791579, 0);
		}

		public static string P242Report()
		{
			return Cache[22675] ?? DecodeString(22675, 791579, 0);
		}

		public static string PD()
		{
			return Cache[22676] ?? DecodeString(22676, 791579, 0);
		}

		public static string PE()
		{
			return Cache[22677] ?? DecodeString(22677, 791579, 0);
		}

		public static string PH()
		{
			return Cache[22678] ?? DecodeString(22678, 791579, 0);
		}

		public static string PJ()
		{
			return Cache[22679] ?? DecodeString(22679, 791579, 0);
		}

		public static string PK()
		{
			return Cache[22680] ?? DecodeString(22680, 791579, 0);
		}

		public static string PM()
		{
			return Cache[22681] ?? DecodeString(22681, 791579, 0);
		}

		public static string PT()
		{
			return Cache[22682] ?? DecodeString(22682, 791579, 0);
		}

		public static string Page1Label()
		{
			return Cache[22683] ?? DecodeString(22683, 791579, 0);
		}

		public static string Page1Title()
		{
			return Cache[22684] ?? DecodeString(22684, 791579, 0);
		}

		public static string Page2Label()
		{
			return Cache[22685] ?? DecodeString(22685, 791579, 0);
		}

		public static string Page2Title()
		{
			return Cache[22686] ?? DecodeString(22686, 791579, 0);
		}

		public static string Page3Label()
		{
			return Cache[22687] ?? DecodeString(22687, 791579, 0);
		}

		public static string Page3Title()
		{
			return Cache[22688] ?? DecodeString(22688, 791579, 0);
		}

		public static string PageListSeparator()
		{
			return Cache[22689] ?? DecodeString(22689, 791579, 0);
		}

		public static string PageRowNamePrefix()
		{
			return Cache[22690] ?? DecodeString(22690, 791579, 0);
		}

		public static string PageTestTitle()
		{
			return Cache[22691] ?? DecodeString(22691, 791579, 0);
		}

		public static string PagesTestedLabel()
		{
			return Cache[22692] ?? DecodeString(22692, 791579, 0);
		}

		public static string PairArrow()
		{
			return Cache[22693] ?? DecodeString(22693, 791579, 0);
		}

		public static string PairCategoryHint()
		{
			return Cache[22694] ?? DecodeString(22694, 791579, 0);
		}

		public static string PairCategoryNote()
		{
			return Cache[22695] ?? DecodeString(22695, 791579, 0);
		}

		public static string PairClose()
		{
			return Cache[22696] ?? DecodeString(22696, 791579, 0);
		}

		public static string PairFallbackSuffix()
		{
			return Cache[22697] ?? DecodeString(22697, 791579, 0);
		}

		public static string PairInfoPrefix()
		{
			return Cache[22698] ?? DecodeString(22698, 791579, 0);
		}

		public static string PairNormOpen()
		{
			return Cache[22699] ?? DecodeString(22699, 791579, 0);
		}

		public static string PairNotePrefix()
		{
			return Cache[22700] ?? DecodeString(22700, 791579, 0);
		}

		public static string PairPrefix()
		{
			return Cache[22701] ?? DecodeString(22701, 791579, 0);
		}

		public static string PairSeparator()
		{
			return Cache[22702] ?? DecodeString(22702, 791579, 0);
		}

		public static string PairTraceCount()
		{
			return Cache[22703] ?? DecodeString(22703, 791579, 0);
		}

		public static string PairTraceSelection()
		{
			return Cache[22704] ?? DecodeString(22704, 791579, 0);
		}

		public static string PairTraySeparator()
		{
			return Cache[22705] ?? DecodeString(22705, 791579, 0);
		}

		public static string PairTrenchSeparator()
		{
			return Cache[22706] ?? DecodeString(22706, 791579, 0);
		}

		public static string PairingFailed()
		{
			return Cache[22707] ?? DecodeString(22707, 791579, 0);
		}

		public static string PairsApartText()
		{
			return Cache[22708] ?? DecodeString(22708, 791579, 0);
		}

		public static string PairsTogetherText()
		{
			return Cache[22709] ?? DecodeString(22709, 791579, 0);
		}

		public static string PaletteHiddenLog()
		{
			return Cache[22710] ?? DecodeString(22710, 791579, 0);
		}

		public static string PaletteHostSource()
		{
			return Cache[22711] ?? DecodeString(22711, 791579, 0);
		}

		public static string PaletteLogTag()
		{
			return Cache[22712] ?? DecodeString(22712, 791579, 0);
		}

		public static string PanelAllowedPrefix()
		{
			return Cache[22713] ?? DecodeString(22713, 791579, 0);
		}

		public static string PanelAllowedSuffix()
		{
			return Cache[22714] ?? DecodeString(22714, 791579, 0);
		}

		public static string PanelBlockName()
		{
			return Cache[22715] ?? DecodeString(22715, 791579, 0);
		}

		public static string PanelFitsText()
		{
			return Cache[22716] ?? DecodeString(22716, 791579, 0);
		}

		public static string PanelNoChoiceText()
		{
			return Cache[22717] ?? DecodeString(22717, 791579, 0);
		}

		public static string PanelNone()
		{
			return Cache[22718] ?? DecodeString(22718, 791579, 0);
		}

		public static string PanelNoneAllowed()
		{
			return Cache[22719] ?? DecodeString(22719, 791579, 0);
		}

		public static string PanelNotFitsPrefix()
		{
			return Cache[22720] ?? DecodeString(22720, 791579, 0);
		}

		public static string PanelPrefix()
		{
			return Cache[22721] ?? DecodeString(22721, 791579, 0);
		}

		public static string PanelRejectedKept()
		{
			return Cache[22722] ?? DecodeString(22722, 791579, 0);
		}

		public static string PanelRejectedLine()
		{
			return Cache[22723] ?? DecodeString(22723, 791579, 0);
		}

		public static string PanelRejectedMarker()
		{
			return Cache[22724] ?? DecodeString(22724, 791579, 0);
		}

		public static string PanelRejectedPanel()
		{
			return Cache[22725] ?? DecodeString(22725, 791579, 0);
		}

		public static string PanelRejectedPole()
		{
			return Cache[22726] ?? DecodeString(22726, 791579, 0);
		}

		public static string PanelReportMessage()
		{
			return Cache[22727] ?? DecodeString(22727, 791579, 0);
		}

		public static string PanelReportPanel()
		{
			return Cache[22728] ?? DecodeString(22728, 791579, 0);
		}

		public static string PanelReportPrefix()
		{
			return Cache[22729] ?? DecodeString(22729, 791579, 0);
		}

		public static string PanelState()
		{
			return Cache[22730] ?? DecodeString(22730, 791579, 0);
		}

		public static string PanelSymbol()
		{
			return Cache[22731] ?? DecodeString(22731, 791579, 0);
		}

		public static string PanelTestPoleNumber()
		{
			return Cache[22732] ?? DecodeString(22732, 791579, 0);
		}

		public static string PanelsPart()
		{
			return Cache[22733] ?? DecodeString(22733, 791579, 0);
		}

		public static string PaperInsulation()
		{
			return Cache[22734] ?? DecodeString(22734, 791579, 0);
		}

		public static string PaperSpaceMark()
		{
			return Cache[22735] ?? DecodeString(22735, 791579, 0);
		}

		public static string PaperTablesNote()
		{
			return Cache[22736] ?? DecodeString(22736, 791579, 0);
		}

		public static string ParallelCountSeparator()
		{
			return Cache[22737] ?? DecodeString(22737, 791579, 0);
		}

		public static string ParallelFromPointHint()
		{
			return Cache[22738] ?? DecodeString(22738, 791579, 0);
		}

		public static string ParallelFromPointPromptEnd()
		{
			return Cache[22739] ?? DecodeString(22739, 791579, 0);
		}

		public static string ParallelFromPointPromptStart()
		{
			return Cache[22740] ?? DecodeString(22740, 791579, 0);
		}

		public static string ParallelJigNotReady()
		{
			return Cache[22741] ?? DecodeString(22741, 791579, 0);
		}

		public static string ParallelLineNotFound()
		{
			return Cache[22742] ?? DecodeString(22742, 791579, 0);
		}

		public static string ParallelNotePrefix()
		{
			return Cache[22743] ?? DecodeString(22743, 791579, 0);
		}

		public static string ParallelNoteSuffix()
		{
			return Cache[22744] ?? DecodeString(22744, 791579, 0);
		}

		public static string ParallelPickLineHint()
		{
			return Cache[22745] ?? DecodeString(22745, 791579, 0);
		}

		public static string ParallelPickLinePrompt()
		{
			return Cache[22746] ?? DecodeString(22746, 791579, 0);
		}

		public static string ParallelPickLineTitle()
		{
			return Cache[22747] ?? DecodeString(22747, 791579, 0);
		}

		public static string ParallelReportEnd()
		{
			return Cache[22748] ?? DecodeString(22748, 791579, 0);
		}

		public static string ParallelReportLength()
		{
			return Cache[22749] ?? DecodeString(22749, 791579, 0);
		}

		public static string ParallelReportNewLines()
		{
			return Cache[22750] ?? DecodeString(22750, 791579, 0);
		}

		public static string ParallelReportStart()
		{
			return Cache[22751] ?? DecodeString(22751, 791579, 0);
		}

		public static string ParallelReportStep()
		{
			return Cache[22752] ?? DecodeString(22752, 791579, 0);
		}

		public static string ParallelSelectPrompt()
		{
			return Cache[22753] ?? DecodeString(22753, 791579, 0);
		}

		public static string ParallelSeparator()
		{
			return Cache[22754] ?? DecodeString(22754, 791579, 0);
		}

		public static string ParallelShiftPrefix()
		{
			return Cache[22755] ?? DecodeString(22755, 791579, 0);
		}

		public static string ParallelShiftSuffix()
		{
			return Cache[22756] ?? DecodeString(22756, 791579, 0);
		}

		public static string ParallelToPointPrompt()
		{
			return Cache[22757] ?? DecodeString(22757, 791579, 0);
		}

		public static string ParallelTooShortEnd()
		{
			return Cache[22758] ?? DecodeString(22758, 791579, 0);
		}

		public static string ParallelTooShortStart()
		{
			return Cache[22759] ?? DecodeString(22759, 791579, 0);
		}

		public static string ParamCommand()
		{
			return Cache[22760] ?? DecodeString(22760, 791579, 0);
		}

		public static string ParamServiceGroup()
		{
			return Cache[22761] ?? DecodeString(22761, 791579, 0);
		}

		public static string ParamServiceKey()
		{
			return Cache[22762] ?? DecodeString(22762, 791579, 0);
		}

		public static string ParamServiceSuffix()
		{
			return Cache[22763] ?? DecodeString(22763, 791579, 0);
		}

		public static string ParamServiceTitle()
		{
			return Cache[22764] ?? DecodeString(22764, 791579, 0);
		}

		public static string ParentKey()
		{
			return Cache[22765] ?? DecodeString(22765, 791579, 0);
		}

		public static string ParentSeparator()
		{
			return Cache[22766] ?? DecodeString(22766, 791579, 0);
		}

		public static string PartHeightLabel()
		{
			return Cache[22767] ?? DecodeString(22767, 791579, 0);
		}

		public static string PartKey()
		{
			return Cache[22768] ?? DecodeString(22768, 791579, 0);
		}

		public static string PartSeparator()
		{
			return Cache[22769] ?? DecodeString(22769, 791579, 0);
		}

		public static string PartWidthLabel()
		{
			return Cache[22770] ?? DecodeString(22770, 791579, 0);
		}

		public static string PassiveCommand1()
		{
			return Cache[22771] ?? DecodeString(22771, 791579, 0);
		}

		public static string PassiveCommand2()
		{
			return Cache[22772] ?? DecodeString(22772, 791579, 0);
		}

		public static string PassiveCommand3()
		{
			return Cache[22773] ?? DecodeString(22773, 791579, 0);
		}

		public static string PassiveCommand4()
		{
			return Cache[22774] ?? DecodeString(22774, 791579, 0);
		}

		public static string PassiveCommand5()
		{
			return Cache[22775] ?? DecodeString(22775, 791579, 0);
		}

		public static string PassiveCommand6()
		{
			return Cache[22776] ?? DecodeString(22776, 791579, 0);
		}

		public static string PassiveCommand7()
		{
			return Cache[22777] ?? DecodeString(22777, 791579, 0);
		}

		public static string PassiveCommand8()
		{
			return Cache[22778] ?? DecodeString(22778, 791579, 0);
		}

		public static string Pc()
		{
			return Cache[22779] ?? DecodeString(22779, 791579, 0);
		}

		public static string Pcs()
		{
			return Cache[22780] ?? DecodeString(22780, 791579, 0);
		}

		public static string Pd()
		{
			return Cache[22781] ?? DecodeString(22781, 791579, 0);
		}

		public static string Pe()
		{
			return Cache[22782] ?? DecodeString(22782, 791579, 0);
		}

		public static string PeekPrompt()
		{
			return Cache[22783] ?? DecodeString(22783, 791579, 0);
		}

		public static string PenLinkKind()
		{
			return Cache[22784] ?? DecodeString(22784, 791579, 0);
		}

		public static string PendingTrenchRemoved()
		{
			return Cache[22785] ?? DecodeString(22785, 791579, 0);
		}

		public static string PercentClose()
		{
			return Cache[22786] ?? DecodeString(22786, 791579, 0);
		}

		public static string PercentFormat()
		{
			return Cache[22787] ?? DecodeString(22787, 791579, 0);
		}

		public static string PercentSeparator()
		{
			return Cache[22788] ?? DecodeString(22788, 791579, 0);
		}

		public static string PercentTail()
		{
			return Cache[22789] ?? DecodeString(22789, 791579, 0);
		}

		public static string Pf()
		{
			return Cache[22790] ?? DecodeString(22790, 791579, 0);
		}

		public static string Pg()
		{
			return Cache[22791] ?? DecodeString(22791, 791579, 0);
		}

		public static string PhaseBSeparator()
		{
			return Cache[22792] ?? DecodeString(22792, 791579, 0);
		}

		public static string PhaseCSeparator()
		{
			return Cache[22793] ?? DecodeString(22793, 791579, 0);
		}

		public static string PhaseLoadsPrefix()
		{
			return Cache[22794] ?? DecodeString(22794, 791579, 0);
		}

		public static string PhaseLockedMark()
		{
			return Cache[22795] ?? DecodeString(22795, 791579, 0);
		}

		public static string PhasePrefix()
		{
			return Cache[22796] ?? DecodeString(22796, 791579, 0);
		}

		public static string PhasesMovedCount()
		{
			return Cache[22797] ?? DecodeString(22797, 791579, 0);
		}

		public static string PhasesMovedPrefix()
		{
			return Cache[22798] ?? DecodeString(22798, 791579, 0);
		}

		public static string PhotometryCaption()
		{
			return Cache[22799] ?? DecodeString(22799, 791579, 0);
		}

		public static string PickCurvePrompt()
		{
			return Cache[22800] ?? DecodeString(22800, 791579, 0);
		}

		public static string PickCutPrompt()
		{
			return Cache[22801] ?? DecodeString(22801, 791579, 0);
		}

		public static string PickFirstPolePrompt()
		{
			return Cache[22802] ?? DecodeString(22802, 791579, 0);
		}

		public static string PickKerbLinePrompt()
		{
			return Cache[22803] ?? DecodeString(22803, 791579, 0);
		}

		public static string PickKerbPrompt()
		{
			return Cache[22804] ?? DecodeString(22804, 791579, 0);
		}

		public static string PickMoveR6LazyPrompt()
		{
			return Cache[22805] ?? DecodeString(22805, 791579, 0);
		}

		public static string PickMoveR6TakeOver()
		{
			return Cache[22806] ?? DecodeString(22806, 791579, 0);
		}

		public static string PickMultiMessage()
		{
			return Cache[22807] ?? DecodeString(22807, 791579, 0);
		}

		public static string PickMultiTitle()
		{
			return Cache[22808] ?? DecodeString(22808, 791579, 0);
		}

		public static string PickNextRowPromptEnd()
		{
			return Cache[22809] ?? DecodeString(22809, 791579, 0);
		}

		public static string PickNextRowPromptStart()
		{
			return Cache[22810] ?? DecodeString(22810, 791579, 0);
		}

		public static string PickPolePrompt()
		{
			return Cache[22811] ?? DecodeString(22811, 791579, 0);
		}

		public static string PickPolylinePrefix()
		{
			return Cache[22812] ?? DecodeString(22812, 791579, 0);
		}

		public static string PickRedPrompt()
		{
			return Cache[22813] ?? DecodeString(22813, 791579, 0);
		}

		public static string PickRemoveMessage()
		{
			return Cache[22814] ?? DecodeString(22814, 791579, 0);
		}

		public static string PickRemoveTitle()
		{
			return Cache[22815] ?? DecodeString(22815, 791579, 0);
		}

		public static string PickRouteMessage()
		{
			return Cache[22816] ?? DecodeString(22816, 791579, 0);
		}

		public static string PickRouteTitle()
		{
			return Cache[22817] ?? DecodeString(22817, 791579, 0);
		}

		public static string PickRowPrompt()
		{
			return Cache[22818] ?? DecodeString(22818, 791579, 0);
		}

		public static string PickSecondPolePrompt()
		{
			return Cache[22819] ?? DecodeString(22819, 791579, 0);
		}

		public static string PickSegmentPrompt()
		{
			return Cache[22820] ?? DecodeString(22820, 791579, 0);
		}

		public static string PickTpPrompt()
		{
			return Cache[22821] ?? DecodeString(22821, 791579, 0);
		}

		public static string PickTurnPolePrompt()
		{
			return Cache[22822] ?? DecodeString(22822, 791579, 0);
		}

		public static string PickedLineMark()
		{
			return Cache[22823] ?? DecodeString(22823, 791579, 0);
		}

		public static string PickedPromptEnd()
		{
			return Cache[22824] ?? DecodeString(22824, 791579, 0);
		}

		public static string PickedPromptStart()
		{
			return Cache[22825] ?? DecodeString(22825, 791579, 0);
		}

		public static string PinnedTrenchNote()
		{
			return Cache[22826] ?? DecodeString(22826, 791579, 0);
		}

		public static string PinsKey()
		{
			return Cache[22827] ?? DecodeString(22827, 791579, 0);
		}

		public static string PipeCurrentPrefix()
		{
			return Cache[22828] ?? DecodeString(22828, 791579, 0);
		}

		public static string PipeCurrentSuffix()
		{
			return Cache[22829] ?? DecodeString(22829, 791579, 0);
		}

		public static string PipeField()
		{
			return Cache[22830] ?? DecodeString(22830, 791579, 0);
		}

		public static string PipeFreeNotePrefix()
		{
			return Cache[22831] ?? DecodeString(22831, 791579, 0);
		}

		public static string PipeLayer()
		{
			return Cache[22832] ?? DecodeString(22832, 791579, 0);
		}

		public static string PipeLayingKind()
		{
			return Cache[22833] ?? DecodeString(22833, 791579, 0);
		}

		public static string PipeLengthPrefix()
		{
			return Cache[22834] ?? DecodeString(22834, 791579, 0);
		}

		public static string PipeLengthRule()
		{
			return Cache[22835] ?? DecodeString(22835, 791579, 0);
		}

		public static string PipeLengthWhere()
		{
			return Cache[22836] ?? DecodeString(22836, 791579, 0);
		}

		public static string PipeMFormat()
		{
			return Cache[22837] ?? DecodeString(22837, 791579, 0);
		}

		public static string PipeNamePrefix()
		{
			return Cache[22838] ?? DecodeString(22838, 791579, 0);
		}

		public static string PipeNotePrefix()
		{
			return Cache[22839] ?? DecodeString(22839, 791579, 0);
		}

		public static string PipeNoteSuffix()
		{
			return Cache[22840] ?? DecodeString(22840, 791579, 0);
		}

		public static string PipeOuterMark()
		{
			return Cache[22841] ?? DecodeString(22841, 791579, 0);
		}

		public static string PipeRequirementRule()
		{
			return Cache[22842] ?? DecodeString(22842, 791579, 0);
		}

		public static string PipeRequirementValue()
		{
			return Cache[22843] ?? DecodeString(22843, 791579, 0);
		}

		public static string PipeRequirementWhere()
		{
			return Cache[22844] ?? DecodeString(22844, 791579, 0);
		}

		public static string PipeReserveNotePrefix()
		{
			return Cache[22845] ?? DecodeString(22845, 791579, 0);
		}

		public static string PipeReserveRule()
		{
			return Cache[22846] ?? DecodeString(22846, 791579, 0);
		}

		public static string PipeReserveValue()
		{
			return Cache[22847] ?? DecodeString(22847, 791579, 0);
		}

		public static string PipeReserveWhere()
		{
			return Cache[22848] ?? DecodeString(22848, 791579, 0);
		}

		public static string PipeSuffix()
		{
			return Cache[22849] ?? DecodeString(22849, 791579, 0);
		}

		public static string PipeSymbolKind()
		{
			return Cache[22850] ?? DecodeString(22850, 791579, 0);
		}

		public static string PipeType()
		{
			return Cache[22851] ?? DecodeString(22851, 791579, 0);
		}

		public static string PipesGroupTitle()
		{
			return Cache[22852] ?? DecodeString(22852, 791579, 0);
		}

		public static string PipesName()
		{
			return Cache[22853] ?? DecodeString(22853, 791579, 0);
		}

		public static string PipesPrefixText()
		{
			return Cache[22854] ?? DecodeString(22854, 791579, 0);
		}

		public static string PitFlagVariable()
		{
			return Cache[22855] ?? DecodeString(22855, 791579, 0);
		}

		public static string Pk()
		{
			return Cache[22856] ?? DecodeString(22856, 791579, 0);
		}

		public static string Pl()
		{
			return Cache[22857] ?? DecodeString(22857, 791579, 0);
		}

		public static string PlaceBranch()
		{
			return Cache[22858] ?? DecodeString(22858, 791579, 0);
		}

		public static string PlaceEnd()
		{
			return Cache[22859] ?? DecodeString(22859, 791579, 0);
		}

		public static string PlaceKey()
		{
			return Cache[22860] ?? DecodeString(22860, 791579, 0);
		}

		public static string PlaceLockFlag()
		{
			return Cache[22861] ?? DecodeString(22861, 791579, 0);
		}

		public static string PlaceLockName()
		{
			return Cache[22862] ?? DecodeString(22862, 791579, 0);
		}

		public static string PlaceLockNote()
		{
			return Cache[22863] ?? DecodeString(22863, 791579, 0);
		}

		public static string PlaceLockedPrefix()
		{
			return Cache[22864] ?? DecodeString(22864, 791579, 0);
		}

		public static string PlaceLockedSuffix()
		{
			return Cache[22865] ?? DecodeString(22865, 791579, 0);
		}

		public static string PlacePoleError()
		{
			return Cache[22866] ?? DecodeString(22866, 791579, 0);
		}

		public static string PlacePolesError()
		{
			return Cache[22867] ?? DecodeString(22867, 791579, 0);
		}

		public static string PlacePrefix()
		{
			return Cache[22868] ?? DecodeString(22868, 791579, 0);
		}

		public static string PlaceReleasedFlag()
		{
			return Cache[22869] ?? DecodeString(22869, 791579, 0);
		}

		public static string PlaceStraight()
		{
			return Cache[22870] ?? DecodeString(22870, 791579, 0);
		}

		public static string PlaceTablesPrompt()
		{
			return Cache[22871] ?? DecodeString(22871, 791579, 0);
		}

		public static string PlaceTurnPrefix()
		{
			return Cache[22872] ?? DecodeString(22872, 791579, 0);
		}

		public static string PlacedCountPrefix()
		{
			return Cache[22873] ?? DecodeString(22873, 791579, 0);
		}

		public static string PlacedCountSuffix()
		{
			return Cache[22874] ?? DecodeString(22874, 791579, 0);
		}

		public static string PlacedKey()
		{
			return Cache[22875] ?? DecodeString(22875, 791579, 0);
		}

		public static string PlacedLabelsStart()
		{
			return Cache[22876] ?? DecodeString(22876, 791579, 0);
		}

		public static string PlacedPolesPrefix()
		{
			return Cache[22877] ?? DecodeString(22877, 791579, 0);
		}

		public static string PlacedTotalPrefix()
		{
			return Cache[22878] ?? DecodeString(22878, 791579, 0);
		}

		public static string PlacementSettingsCommand()
		{
			return Cache[22879] ?? DecodeString(22879, 791579, 0);
		}

		public static string PlainSupportKind()
		{
			return Cache[22880] ?? DecodeString(22880, 791579, 0);
		}

		public static string PlasticInsulation()
		{
			return Cache[22881] ?? DecodeString(22881, 791579, 0);
		}

		public static string PlasticPipeKey()
		{
			return Cache[22882] ?? DecodeString(22882, 791579, 0);
		}

		public static string PlasticTubeKey()
		{
			return Cache[22883] ?? DecodeString(22883, 791579, 0);
		}

		public static string PlasticTubeRus()
		{
			return Cache[22884] ?? DecodeString(22884, 791579, 0);
		}

		public static string PluralFormFew()
		{
			return Cache[22885] ?? DecodeString(22885, 791579, 0);
		}

		public static string PluralFormMany()
		{
			return Cache[22886] ?? DecodeString(22886, 791579, 0);
		}

		public static string PluralFormOne()
		{
			return Cache[22887] ?? DecodeString(22887, 791579, 0);
		}

		public static string Pm()
		{
			return Cache[22888] ?? DecodeString(22888, 791579, 0);
		}

		public static string PointerText()
		{
			return Cache[22889] ?? DecodeString(22889, 791579, 0);
		}

		public static string Pole()
		{
			return Cache[22890] ?? DecodeString(22890, 791579, 0);
		}

		public static string PoleAttributesCheck()
		{
			return Cache[22891] ?? DecodeString(22891, 791579, 0);
		}

		public static string PoleAttributesPrefix()
		{
			return Cache[22892] ?? DecodeString(22892, 791579, 0);
		}

		public static string PoleBlocksCheck()
		{
			return Cache[22893] ?? DecodeString(22893, 791579, 0);
		}

		public static string PoleBlocksExpected()
		{
			return Cache[22894] ?? DecodeString(22894, 791579, 0);
		}

		public static string PoleBoundsFileName()
		{
			return Cache[22895] ?? DecodeString(22895, 791579, 0);
		}

		public static string PoleCheckTail()
		{
			return Cache[22896] ?? DecodeString(22896, 791579, 0);
		}

		public static string PoleGroupKind()
		{
			return Cache[22897] ?? DecodeString(22897, 791579, 0);
		}

		public static string PoleGroupTitle()
		{
			return Cache[22898] ?? DecodeString(22898, 791579, 0);
		}

		public static string PoleKind()
		{
			return Cache[22899] ?? DecodeString(22899, 791579, 0);
		}

		public static string PoleKindsPrefix()
		{
			return Cache[22900] ?? DecodeString(22900, 791579, 0);
		}

		public static string PoleLCantShorten()
		{
			return Cache[22901] ?? DecodeString(22901, 791579, 0);
		}

		public static string PoleLKeepRevise2()
		{
			return Cache[22902] ?? DecodeString(22902, 791579, 0);
		}

		public static string PoleLabel()
		{
			return Cache[22903] ?? DecodeString(22903, 791579, 0);
		}

		public static string PoleLabelPrefix()
		{
			return Cache[22904] ?? DecodeString(22904, 791579, 0);
		}

		public static string PoleLabelSeparator()
		{
			return Cache[22905] ?? DecodeString(22905, 791579, 0);
		}

		public static string PoleLabelsCheck()
		{
			return Cache[22906] ?? DecodeString(22906, 791579, 0);
		}

		public static string PoleLabelsExpected()
		{
			return Cache[22907] ?? DecodeString(22907, 791579, 0);
		}

		public static string PoleLampCaption()
		{
			return Cache[22908] ?? DecodeString(22908, 791579, 0);
		}

		public static string PoleListMore()
		{
			return Cache[22909] ?? DecodeString(22909, 791579, 0);
		}

		public static string PoleListPrefix()
		{
			return Cache[22910] ?? DecodeString(22910, 791579, 0);
		}

		public static string PoleListTitle()
		{
			return Cache[22911] ?? DecodeString(22911, 791579, 0);
		}

		public static string PoleMarkSeparator()
		{
			return Cache[22912] ?? DecodeString(22912, 791579, 0);
		}

		public static string PoleModeAll()
		{
			return Cache[22913] ?? DecodeString(22913, 791579, 0);
		}

		public static string PoleModeChosen()
		{
			return Cache[22914] ?? DecodeString(22914, 791579, 0);
		}

		public static string PoleModeKey()
		{
			return Cache[22915] ?? DecodeString(22915, 791579, 0);
		}

		public static string PoleNotRead()
		{
			return Cache[22916] ?? DecodeString(22916, 791579, 0);
		}

		public static string PoleNumberPrefix()
		{
			return Cache[22917] ?? DecodeString(22917, 791579, 0);
		}

		public static string PoleNumberSuffix()
		{
			return Cache[22918] ?? DecodeString(22918, 791579, 0);
		}

		public static string PolePageKey()
		{
			return Cache[22919] ?? DecodeString(22919, 791579, 0);
		}

		public static string PolePrefix()
		{
			return Cache[22920] ?? DecodeString(22920, 791579, 0);
		}

		public static string PoleQuotePrefix()
		{
			return Cache[22921] ?? DecodeString(22921, 791579, 0);
		}

		public static string PoleQuoteSuffix()
		{
			return Cache[22922] ?? DecodeString(22922, 791579, 0);
		}

		public static string PoleRangeSeparator()
		{
			return Cache[22923] ?? DecodeString(22923, 791579, 0);
		}

		public static string PoleRemovedAsDup()
		{
			return Cache[22924] ?? DecodeString(22924, 791579, 0);
		}

		public static string PoleRisesArrayKey()
		{
			return Cache[22925] ?? DecodeString(22925, 791579, 0);
		}

		public static string PoleRisesFileName()
		{
			return Cache[22926] ?? DecodeString(22926, 791579, 0);
		}

		public static string PoleSpecLabel()
		{
			return Cache[22927] ?? DecodeString(22927, 791579, 0);
		}

		public static string PoleSym()
		{
			return Cache[22928] ?? DecodeString(22928, 791579, 0);
		}

		public static string PoleTableName()
		{
			return Cache[22929] ?? DecodeString(22929, 791579, 0);
		}

		public static string PoleTitle()
		{
			return Cache[22930] ?? DecodeString(22930, 791579, 0);
		}

		public static string PolesCountPrefix()
		{
			return Cache[22931] ?? DecodeString(22931, 791579, 0);
		}

		public static string PolesOnDifferentRoutes()
		{
			return Cache[22932] ?? DecodeString(22932, 791579, 0);
		}

		public static string PolesPrefix()
		{
			return Cache[22933] ?? DecodeString(22933, 791579, 0);
		}

		public static string PolylineDxfName()
		{
			return Cache[22934] ?? DecodeString(22934, 791579, 0);
		}

		public static string PositionKey()
		{
			return Cache[22935] ?? DecodeString(22935, 791579, 0);
		}

		public static string PositionPattern()
		{
			return Cache[22936] ?? DecodeString(22936, 791579, 0);
		}

		public static string PositionSuffix()
		{
			return Cache[22937] ?? DecodeString(22937, 791579, 0);
		}

		public static string PostCountSuffix()
		{
			return Cache[22938] ?? DecodeString(22938, 791579, 0);
		}

		public static string PostItemPrefix()
		{
			return Cache[22939] ?? DecodeString(22939, 791579, 0);
		}

		public static string PostSummaryPrefix()
		{
			return Cache[22940] ?? DecodeString(22940, 791579, 0);
		}

		public static string PowerCaption()
		{
			return Cache[22941] ?? DecodeString(22941, 791579, 0);
		}

		public static string PowerConsumerName()
		{
			return Cache[22942] ?? DecodeString(22942, 791579, 0);
		}

		public static string PowerKwFormat()
		{
			return Cache[22943] ?? DecodeString(22943, 791579, 0);
		}

		public static string PowerLabel()
		{
			return Cache[22944] ?? DecodeString(22944, 791579, 0);
		}

		public static string PowerPrefix()
		{
			return Cache[22945] ?? DecodeString(22945, 791579, 0);
		}

		public static string PowerSeparator()
		{
			return Cache[22946] ?? DecodeString(22946, 791579, 0);
		}

		public static string PowerSource()
		{
			return Cache[22947] ?? DecodeString(22947, 791579, 0);
		}

		public static string PowerVruName()
		{
			return Cache[22948] ?? DecodeString(22948, 791579, 0);
		}

		public static string PowerWattsClose()
		{
			return Cache[22949] ?? DecodeString(22949, 791579, 0);
		}

		public static string PreferredCurveFirst()
		{
			return Cache[22950] ?? DecodeString(22950, 791579, 0);
		}

		public static string PreferredCurveSecond()
		{
			return Cache[22951] ?? DecodeString(22951, 791579, 0);
		}

		public static string PrefixAllSuffix()
		{
			return Cache[22952] ?? DecodeString(22952, 791579, 0);
		}

		public static string PrimaryBelowCurrent()
		{
			return Cache[22953] ?? DecodeString(22953, 791579, 0);
		}

		public static string PrimaryCountLabel()
		{
			return Cache[22954] ?? DecodeString(22954, 791579, 0);
		}

		public static string PrimaryCurrentSeparator()
		{
			return Cache[22955] ?? DecodeString(22955, 791579, 0);
		}

		public static string PrimaryKind()
		{
			return Cache[22956] ?? DecodeString(22956, 791579, 0);
		}

		public static string PrimaryLinkKindA()
		{
			return Cache[22957] ?? DecodeString(22957, 791579, 0);
		}

		public static string PrimaryLinkKindB()
		{
			return Cache[22958] ?? DecodeString(22958, 791579, 0);
		}

		public static string PrimaryLinkKindC()
		{
			return Cache[22959] ?? DecodeString(22959, 791579, 0);
		}

		public static string PrimaryLinkKindD()
		{
			return Cache[22960] ?? DecodeString(22960, 791579, 0);
		}

		public static string PrimaryMatches()
		{
			return Cache[22961] ?? DecodeString(22961, 791579, 0);
		}

		public static string PrimaryOversized()
		{
			return Cache[22962] ?? DecodeString(22962, 791579, 0);
		}

		public static string PrimaryPrefix()
		{
			return Cache[22963] ?? DecodeString(22963, 791579, 0);
		}

		public static string PrimeText()
		{
			return Cache[22964] ?? DecodeString(22964, 791579, 0);
		}

		public static string ProblemSeparator()
		{
			return Cache[22965] ?? DecodeString(22965, 791579, 0);
		}

		public static string ProfileBlockMissing()
		{
			return Cache[22966] ?? DecodeString(22966, 791579, 0);
		}

		public static string ProfileExistsBody()
		{
			return Cache[22967] ?? DecodeString(22967, 791579, 0);
		}

		public static string ProfileFailPrefix()
		{
			return Cache[22968] ?? DecodeString(22968, 791579, 0);
		}

		public static string ProfileLayerName()
		{
			return Cache[22969] ?? DecodeString(22969, 791579, 0);
		}

		public static string ProfileLengthNote()
		{
			return Cache[22970] ?? DecodeString(22970, 791579, 0);
		}

		public static string ProfileNothingFound()
		{
			return Cache[22971] ?? DecodeString(22971, 791579, 0);
		}

		public static string ProfilePickPrompt()
		{
			return Cache[22972] ?? DecodeString(22972, 791579, 0);
		}

		public static string ProfileSavedPrefix()
		{
			return Cache[22973] ?? DecodeString(22973, 791579, 0);
		}

		public static string ProfileSavedSuffix()
		{
			return Cache[22974] ?? DecodeString(22974, 791579, 0);
		}

		public static string ProfileTitlePrefix()
		{
			return Cache[22975] ?? DecodeString(22975, 791579, 0);
		}

		public static string ProgramNamePrefix()
		{
			return Cache[22976] ?? DecodeString(22976, 791579, 0);
		}

		public static string ProgressFileName()
		{
			return Cache[22977] ?? DecodeString(22977, 791579, 0);
		}

		public static string PromptHint()
		{
			return Cache[22978] ?? DecodeString(22978, 791579, 0);
		}

		public static string PromptLayingEnd()
		{
			return Cache[22979] ?? DecodeString(22979, 791579, 0);
		}

		public static string PromptLayingEndPrefix()
		{
			return Cache[22980] ?? DecodeString(22980, 791579, 0);
		}

		public static string PromptLayingEndSuffix()
		{
			return Cache[22981] ?? DecodeString(22981, 791579, 0);
		}

		public static string PromptLayingStart()
		{
			return Cache[22982] ?? DecodeString(22982, 791579, 0);
		}

		public static string PromptLayingStartHint()
		{
			return Cache[22983] ?? DecodeString(22983, 791579, 0);
		}

		public static string ProposedKeyPrefix()
		{
			return Cache[22984] ?? DecodeString(22984, 791579, 0);
		}

		public static string ProposedOverflowEnd()
		{
			return Cache[22985] ?? DecodeString(22985, 791579, 0);
		}

		public static string ProposedOverflowMove()
		{
			return Cache[22986] ?? DecodeString(22986, 791579, 0);
		}

		public static string ProposedOverflowStart()
		{
			return Cache[22987] ?? DecodeString(22987, 791579, 0);
		}

		public static string ProtectionGroupTitle()
		{
			return Cache[22988] ?? DecodeString(22988, 791579, 0);
		}

		public static string ProtectionKey()
		{
			return Cache[22989] ?? DecodeString(22989, 791579, 0);
		}

		public static string ProtectionMultipleRule()
		{
			return Cache[22990] ?? DecodeString(22990, 791579, 0);
		}

		public static string ProtectionMultipleWhere()
		{
			return Cache[22991] ?? DecodeString(22991, 791579, 0);
		}

		public static string ProtectionRatioSuffix()
		{
			return Cache[22992] ?? DecodeString(22992, 791579, 0);
		}

		public static string ProtectionSeparator()
		{
			return Cache[22993] ?? DecodeString(22993, 791579, 0);
		}

		public static string ProtectionSourceSuffix()
		{
			return Cache[22994] ?? DecodeString(22994, 791579, 0);
		}

		public static string Pu()
		{
			return Cache[22995] ?? DecodeString(22995, 791579, 0);
		}

		public static string PunchPairNote()
		{
			return Cache[22996] ?? DecodeString(22996, 791579, 0);
		}

		public static string PunchPairPinnedNote()
		{
			return Cache[22997] ?? DecodeString(22997, 791579, 0);
		}

		public static string PvcInsulation()
		{
			return Cache[22998] ?? DecodeString(22998, 791579, 0);
		}

		public static string PvcInsulationShort()
		{
			return Cache[22999] ?? DecodeString(22999, 791579, 0);
		}

		public static string QG()
		{
			return Cache[23000] ?? DecodeString(23000, 791579, 0);
		}

		public static string QJ()
		{
			return Cache[23001] ?? DecodeString(23001, 791579, 0);
		}

		public static string QN()
		{
			return Cache[23002] ?? DecodeString(23002, 791579, 0);
		}

		public static string QP()
		{
			return Cache[23003] ?? DecodeString(23003, 791579, 0);
		}

		public static string QU()
		{
			return Cache[23004] ?? DecodeString(23004, 791579, 0);
		}

		public static string QZ()
		{
			return Cache[23005] ?? DecodeString(23005, 791579, 0);
		}

		public static string Qm()
		{
			return Cache[23006] ?? DecodeString(23006, 791579, 0);
		}

		public static string Qo()
		{
			return Cache[23007] ?? DecodeString(23007, 791579, 0);
		}

		public static string Qq()
		{
			return Cache[23008] ?? DecodeString(23008, 791579, 0);
		}

		public static string Qr()
		{
			return Cache[23009] ?? DecodeString(23009, 791579, 0);
		}

		public static string Qs()
		{
			return Cache[23010] ?? DecodeString(23010, 791579, 0);
		}

		public static string QtyFormat()
		{
			return Cache[23011] ?? DecodeString(23011, 791579, 0);
		}

		public static string QtySeparator()
		{
			return Cache[23012] ?? DecodeString(23012, 791579, 0);
		}

		public static string Qu()
		{
			return Cache[23013] ?? DecodeString(23013, 791579, 0);
		}

		public static string QuantityHorizontalLabel()
		{
			return Cache[23014] ?? DecodeString(23014, 791579, 0);
		}

		public static string QuantityMismatch()
		{
			return Cache[23015] ?? DecodeString(23015, 791579, 0);
		}

		public static string QuestionHint()
		{
			return Cache[23016] ?? DecodeString(23016, 791579, 0);
		}

		public static string QuestionIntro()
		{
			return Cache[23017] ?? DecodeString(23017, 791579, 0);
		}

		public static string Qv()
		{
			return Cache[23018] ?? DecodeString(23018, 791579, 0);
		}

		public static string Qy()
		{
			return Cache[23019] ?? DecodeString(23019, 791579, 0);
		}

		public static string R6LineMayBeT()
		{
			return Cache[23020] ?? DecodeString(23020, 791579, 0);
		}

		public static string R6Missing()
		{
			return Cache[23021] ?? DecodeString(23021, 791579, 0);
		}

		public static string RI()
		{
			return Cache[23022] ?? DecodeString(23022, 791579, 0);
		}

		public static string RJ()
		{
			return Cache[23023] ?? DecodeString(23023, 791579, 0);
		}

		public static string RL()
		{
			return Cache[23024] ?? DecodeString(23024, 791579, 0);
		}

		public static string RM()
		{
			return Cache[23025] ?? DecodeString(23025, 791579, 0);
		}

		public static string RN()
		{
			return Cache[23026] ?? DecodeString(23026, 791579, 0);
		}

		public static string RO()
		{
			return Cache[23027] ?? DecodeString(23027, 791579, 0);
		}

		public static string RP()
		{
			return Cache[23028] ?? DecodeString(23028, 791579, 0);
		}

		public static string RQ()
		{
			return Cache[23029] ?? DecodeString(23029, 791579, 0);
		}

		public static string RR()
		{
			return Cache[23030] ?? DecodeString(23030, 791579, 0);
		}

		public static string RS()
		{
			return Cache[23031] ?? DecodeString(23031, 791579, 0);
		}

		public static string RT()
		{
			return Cache[23032] ?? DecodeString(23032, 791579, 0);
		}

		public static string RU()
		{
			return Cache[23033] ?? DecodeString(23033, 791579, 0);
		}

		public static string RV()
		{
			return Cache[23034] ?? DecodeString(23034, 791579, 0);
		}

		public static string RW()
		{
			return Cache[23035] ?? DecodeString(23035, 791579, 0);
		}

		public static string RX()
		{
			return Cache[23036] ?? DecodeString(23036, 791579, 0);
		}

		public static string RY()
		{
			return Cache[23037] ?? DecodeString(23037, 791579, 0);
		}

		public static string RZ()
		{
			return Cache[23038] ?? DecodeString(23038, 791579, 0);
		}

		public static string RangeDash()
		{
			return Cache[23039] ?? DecodeString(23039, 791579, 0);
		}

		public static string RangeFromLabel()
		{
			return Cache[23040] ?? DecodeString(23040, 791579, 0);
		}

		public static string RangePrefix()
		{
			return Cache[23041] ?? DecodeString(23041, 791579, 0);
		}

		public static string RangeSeparator()
		{
			return Cache[23042] ?? DecodeString(23042, 791579, 0);
		}

		public static string RangeSeparatorText()
		{
			return Cache[23043] ?? DecodeString(23043, 791579, 0);
		}

		public static string RangeStart()
		{
			return Cache[23044] ?? DecodeString(23044, 791579, 0);
		}

		public static string RangeStartText()
		{
			return Cache[23045] ?? DecodeString(23045, 791579, 0);
		}

		public static string RangeToLabel()
		{
			return Cache[23046] ?? DecodeString(23046, 791579, 0);
		}

		public static string RatioDivider()
		{
			return Cache[23047] ?? DecodeString(23047, 791579, 0);
		}

		public static string RatioFormat()
		{
			return Cache[23048] ?? DecodeString(23048, 791579, 0);
		}

		public static string ReachCasePrefix()
		{
			return Cache[23049] ?? DecodeString(23049, 791579, 0);
		}

		public static string ReachCaseSuffix()
		{
			return Cache[23050] ?? DecodeString(23050, 791579, 0);
		}

		public static string ReactanceFormat()
		{
			return Cache[23051] ?? DecodeString(23051, 791579, 0);
		}

		public static string ReasonPrefix()
		{
			return Cache[23052] ?? DecodeString(23052, 791579, 0);
		}

		public static string ReasonReservedLayer()
		{
			return Cache[23053] ?? DecodeString(23053, 791579, 0);
		}

		public static string ReasonSeparator()
		{
			return Cache[23054] ?? DecodeString(23054, 791579, 0);
		}

		public static string ReasonServiceLayer()
		{
			return Cache[23055] ?? DecodeString(23055, 791579, 0);
		}

		public static string ReasonSuffix()
		{
			return Cache[23056] ?? DecodeString(23056, 791579, 0);
		}

		public static string RebindAfterName()
		{
			return Cache[23057] ?? DecodeString(23057, 791579, 0);
		}

		public static string RebindPrefix()
		{
			return Cache[23058] ?? DecodeString(23058, 791579, 0);
		}

		public static string ReducedConditionSeparator()
		{
			return Cache[23059] ?? DecodeString(23059, 791579, 0);
		}

		public static string ReferencePageSuffix()
		{
			return Cache[23060] ?? DecodeString(23060, 791579, 0);
		}

		public static string RefreshSettingsContext()
		{
			return Cache[23061] ?? DecodeString(23061, 791579, 0);
		}

		public static string RefsPrefix()
		{
			return Cache[23062] ?? DecodeString(23062, 791579, 0);
		}

		public static string RegenCommand()
		{
			return Cache[23063] ?? DecodeString(23063, 791579, 0);
		}

		public static string RegenerationErrorPrefix()
		{
			return Cache[23064] ?? DecodeString(23064, 791579, 0);
		}

		public static string RegenerationFailed()
		{
			return Cache[23065] ?? DecodeString(23065, 791579, 0);
		}

		public static string RejectPolylineMessage()
		{
			return Cache[23066] ?? DecodeString(23066, 791579, 0);
		}

		public static string RejectedMid()
		{
			return Cache[23067] ?? DecodeString(23067, 791579, 0);
		}

		public static string ReleaseCheckTail()
		{
			return Cache[23068] ?? DecodeString(23068, 791579, 0);
		}

		public static string ReleasedCaption()
		{
			return Cache[23069] ?? DecodeString(23069, 791579, 0);
		}

		public static string ReleasedCountCaption()
		{
			return Cache[23070] ?? DecodeString(23070, 791579, 0);
		}

		public static string ReleasedPoleCaption()
		{
			return Cache[23071] ?? DecodeString(23071, 791579, 0);
		}

		public static string ReloadDeferKey()
		{
			return Cache[23072] ?? DecodeString(23072, 791579, 0);
		}

		public static string ReloadEndLog()
		{
			return Cache[23073] ?? DecodeString(23073, 791579, 0);
		}

		public static string ReloadLogPrefix()
		{
			return Cache[23074] ?? DecodeString(23074, 791579, 0);
		}

		public static string ReloadStartLog()
		{
			return Cache[23075] ?? DecodeString(23075, 791579, 0);
		}

		public static string Remark()
		{
			return Cache[23076] ?? DecodeString(23076, 791579, 0);
		}

		public static string RemarkLabel()
		{
			return Cache[23077] ?? DecodeString(23077, 791579, 0);
		}

		public static string RemarkMarker()
		{
			return Cache[23078] ?? DecodeString(23078, 791579, 0);
		}

		public static string RemarkPrefix()
		{
			return Cache[23079] ?? DecodeString(23079, 791579, 0);
		}

		public static string Remarks()
		{
			return Cache[23080] ?? DecodeString(23080, 791579, 0);
		}

		public static string RemarksPrefix()
		{
			return Cache[23081] ?? DecodeString(23081, 791579, 0);
		}

		public static string RemoveActionWord()
		{
			return Cache[23082] ?? DecodeString(23082, 791579, 0);
		}

		public static string RemoveTurnCaption()
		{
			return Cache[23083] ?? DecodeString(23083, 791579, 0);
		}

		public static string RemoveTurnTitle()
		{
			return Cache[23084] ?? DecodeString(23084, 791579, 0);
		}

		public static string RemovedInstallationKey()
		{
			return Cache[23085] ?? DecodeString(23085, 791579, 0);
		}

		public static string RepeatCaption()
		{
			return Cache[23086] ?? DecodeString(23086, 791579, 0);
		}

		public static string RepeatEmpty()
		{
			return Cache[23087] ?? DecodeString(23087, 791579, 0);
		}

		public static string ReplaceFactorySuffix()
		{
			return Cache[23088] ?? DecodeString(23088, 791579, 0);
		}

		public static string ReplaceMarkCommand()
		{
			return Cache[23089] ?? DecodeString(23089, 791579, 0);
		}

		public static string ReplaceOption()
		{
			return Cache[23090] ?? DecodeString(23090, 791579, 0);
		}

		public static string ReplacePaperSuffix()
		{
			return Cache[23091] ?? DecodeString(23091, 791579, 0);
		}

		public static string ReplacePrefix()
		{
			return Cache[23092] ?? DecodeString(23092, 791579, 0);
		}

		public static string ReplacementText()
		{
			return Cache[23093] ?? DecodeString(23093, 791579, 0);
		}

		public static string ReplicationNote()
		{
			return Cache[23094] ?? DecodeString(23094, 791579, 0);
		}

		public static string ReportDirVariable()
		{
			return Cache[23095] ?? DecodeString(23095, 791579, 0);
		}

		public static string ReportEnd()
		{
			return Cache[23096] ?? DecodeString(23096, 791579, 0);
		}

		public static string ReportFileName()
		{
			return Cache[23097] ?? DecodeString(23097, 791579, 0);
		}

		public static string ReportFolderVariable()
		{
			return Cache[23098] ?? DecodeString(23098, 791579, 0);
		}

		public static string ReportForbiddenFirst()
		{
			return Cache[23099] ?? DecodeString(23099, 791579, 0);
		}

		public static string ReportForbiddenSecond()
		{
			return Cache[23100] ?? DecodeString(23100, 791579, 0);
		}

		public static string ReportForbiddenThird()
		{
			return Cache[23101] ?? DecodeString(23101, 791579, 0);
		}

		public static string ReportHead()
		{
			return Cache[23102] ?? DecodeString(23102, 791579, 0);
		}

		public static string ReportHeaderText()
		{
			return Cache[23103] ?? DecodeString(23103, 791579, 0);
		}

		public static string ReportLineBreak()
		{
			return Cache[23104] ?? DecodeString(23104, 791579, 0);
		}

		public static string ReportLinesHead()
		{
			return Cache[23105] ?? DecodeString(23105, 791579, 0);
		}

		public static string ReportRequired()
		{
			return Cache[23106] ?? DecodeString(23106, 791579, 0);
		}

		public static string ReportSavedPrefix()
		{
			return Cache[23107] ?? DecodeString(23107, 791579, 0);
		}

		public static string ReportSuffix()
		{
			return Cache[23108] ?? DecodeString(23108, 791579, 0);
		}

		public static string ReportTail()
		{
			return Cache[23109] ?? DecodeString(23109, 791579, 0);
		}

		public static string ReserveAnswerAdd()
		{
			return Cache[23110] ?? DecodeString(23110, 791579, 0);
		}

		public static string ReserveAnswerSkip()
		{
			return Cache[23111] ?? DecodeString(23111, 791579, 0);
		}

		public static string ReserveBasisCatI()
		{
			return Cache[23112] ?? DecodeString(23112, 791579, 0);
		}

		public static string ReserveBasisCatIAlt()
		{
			return Cache[23113] ?? DecodeString(23113, 791579, 0);
		}

		public static string ReserveBasisNorm()
		{
			return Cache[23114] ?? DecodeString(23114, 791579, 0);
		}

		public static string ReserveBasisNormAlt()
		{
			return Cache[23115] ?? DecodeString(23115, 791579, 0);
		}

		public static string ReserveFullyCoveredNote()
		{
			return Cache[23116] ?? DecodeString(23116, 791579, 0);
		}

		public static string ReserveInTrenchLog()
		{
			return Cache[23117] ?? DecodeString(23117, 791579, 0);
		}

		public static string ReserveMarkFirst()
		{
			return Cache[23118] ?? DecodeString(23118, 791579, 0);
		}

		public static string ReserveMarkSecond()
		{
			return Cache[23119] ?? DecodeString(23119, 791579, 0);
		}

		public static string ReserveMessagePrefix()
		{
			return Cache[23120] ?? DecodeString(23120, 791579, 0);
		}

		public static string ReserveNormAll()
		{
			return Cache[23121] ?? DecodeString(23121, 791579, 0);
		}

		public static string ReserveNormAny()
		{
			return Cache[23122] ?? DecodeString(23122, 791579, 0);
		}

		public static string ReserveNormDefault()
		{
			return Cache[23123] ?? DecodeString(23123, 791579, 0);
		}

		public static string ReserveOfLog()
		{
			return Cache[23124] ?? DecodeString(23124, 791579, 0);
		}

		public static string ReservePairCatIEnd()
		{
			return Cache[23125] ?? DecodeString(23125, 791579, 0);
		}

		public static string ReservePairEnd()
		{
			return Cache[23126] ?? DecodeString(23126, 791579, 0);
		}

		public static string ReservePrefix()
		{
			return Cache[23127] ?? DecodeString(23127, 791579, 0);
		}

		public static string ReserveQuestionEnd()
		{
			return Cache[23128] ?? DecodeString(23128, 791579, 0);
		}

		public static string ReserveQuestionLead()
		{
			return Cache[23129] ?? DecodeString(23129, 791579, 0);
		}

		public static string ReserveQuestionMiddle()
		{
			return Cache[23130] ?? DecodeString(23130, 791579, 0);
		}

		public static string ReserveQuestionTail()
		{
			return Cache[23131] ?? DecodeString(23131, 791579, 0);
		}

		public static string ReserveQuestionTitle()
		{
			return Cache[23132] ?? DecodeString(23132, 791579, 0);
		}

		public static string ReserveResultPrefix()
		{
			return Cache[23133] ?? DecodeString(23133, 791579, 0);
		}

		public static string ReserveRuleSuffix()
		{
			return Cache[23134] ?? DecodeString(23134, 791579, 0);
		}

		public static string ReserveSectionOptionPrefix()
		{
			return Cache[23135] ?? DecodeString(23135, 791579, 0);
		}

		public static string ReserveTightKeyPrefix()
		{
			return Cache[23136] ?? DecodeString(23136, 791579, 0);
		}

		public static string ReserveTitle()
		{
			return Cache[23137] ?? DecodeString(23137, 791579, 0);
		}

		public static string ReserveTrenchTextEnd()
		{
			return Cache[23138] ?? DecodeString(23138, 791579, 0);
		}

		public static string ReserveTrenchTextStart()
		{
			return Cache[23139] ?? DecodeString(23139, 791579, 0);
		}

		public static string ReserveTrenchesEnd()
		{
			return Cache[23140] ?? DecodeString(23140, 791579, 0);
		}

		public static string ReserveWarningMarker()
		{
			return Cache[23141] ?? DecodeString(23141, 791579, 0);
		}

		public static string ReserveWhatMiddle()
		{
			return Cache[23142] ?? DecodeString(23142, 791579, 0);
		}

		public static string ReserveWhatStart()
		{
			return Cache[23143] ?? DecodeString(23143, 791579, 0);
		}

		public static string ReservedKeyOne()
		{
			return Cache[23144] ?? DecodeString(23144, 791579, 0);
		}

		public static string ReservedKeyTwo()
		{
			return Cache[23145] ?? DecodeString(23145, 791579, 0);
		}

		public static string ResistanceFormat()
		{
			return Cache[23146] ?? DecodeString(23146, 791579, 0);
		}

		public static string RestoreDesignTitle()
		{
			return Cache[23147] ?? DecodeString(23147, 791579, 0);
		}

		public static string RestoredMiddle()
		{
			return Cache[23148] ?? DecodeString(23148, 791579, 0);
		}

		public static string RestoredPrefix()
		{
			return Cache[23149] ?? DecodeString(23149, 791579, 0);
		}

		public static string RestoredSuffix()
		{
			return Cache[23150] ?? DecodeString(23150, 791579, 0);
		}

		public static string ResultSeparator()
		{
			return Cache[23151] ?? DecodeString(23151, 791579, 0);
		}

		public static string ReverseRefused()
		{
			return Cache[23152] ?? DecodeString(23152, 791579, 0);
		}

		public static string ReversedFromText()
		{
			return Cache[23153] ?? DecodeString(23153, 791579, 0);
		}

		public static string ReversedLinePrefix()
		{
			return Cache[23154] ?? DecodeString(23154, 791579, 0);
		}

		public static string ReversedSuffix()
		{
			return Cache[23155] ?? DecodeString(23155, 791579, 0);
		}

		public static string ReversedToText()
		{
			return Cache[23156] ?? DecodeString(23156, 791579, 0);
		}

		public static string Rh()
		{
			return Cache[23157] ?? DecodeString(23157, 791579, 0);
		}

		public static string Ri()
		{
			return Cache[23158] ?? DecodeString(23158, 791579, 0);
		}

		public static string RightArrowText()
		{
			return Cache[23159] ?? DecodeString(23159, 791579, 0);
		}

		public static string RightTrenchId()
		{
			return Cache[23160] ?? DecodeString(23160, 791579, 0);
		}

		public static string RiseCountPrefix()
		{
			return Cache[23161] ?? DecodeString(23161, 791579, 0);
		}

		public static string RiseHead()
		{
			return Cache[23162] ?? DecodeString(23162, 791579, 0);
		}

		public static string RiseKey()
		{
			return Cache[23163] ?? DecodeString(23163, 791579, 0);
		}

		public static string RiseMiddle()
		{
			return Cache[23164] ?? DecodeString(23164, 791579, 0);
		}

		public static string RisePrefix()
		{
			return Cache[23165] ?? DecodeString(23165, 791579, 0);
		}

		public static string RiseSuffix()
		{
			return Cache[23166] ?? DecodeString(23166, 791579, 0);
		}

		public static string RiseTail()
		{
			return Cache[23167] ?? DecodeString(23167, 791579, 0);
		}

		public static string Rj()
		{
			return Cache[23168] ?? DecodeString(23168, 791579, 0);
		}

		public static string Rk()
		{
			return Cache[23169] ?? DecodeString(23169, 791579, 0);
		}

		public static string Rl()
		{
			return Cache[23170] ?? DecodeString(23170, 791579, 0);
		}

		public static string Rm()
		{
			return Cache[23171] ?? DecodeString(23171, 791579, 0);
		}

		public static string Rn()
		{
			return Cache[23172] ?? DecodeString(23172, 791579, 0);
		}

		public static string Ro()
		{
			return Cache[23173] ?? DecodeString(23173, 791579, 0);
		}

		public static string RockRejectionName()
		{
			return Cache[23174] ?? DecodeString(23174, 791579, 0);
		}

		public static string RockRejectionRef()
		{
			return Cache[23175] ?? DecodeString(23175, 791579, 0);
		}

		public static string RootRowName()
		{
			return Cache[23176] ?? DecodeString(23176, 791579, 0);
		}

		public static string RotateChangedLength()
		{
			return Cache[23177] ?? DecodeString(23177, 791579, 0);
		}

		public static string RotateLabel()
		{
			return Cache[23178] ?? DecodeString(23178, 791579, 0);
		}

		public static string RotationResultLabel()
		{
			return Cache[23179] ?? DecodeString(23179, 791579, 0);
		}

		public static string RoundTripFormat()
		{
			return Cache[23180] ?? DecodeString(23180, 791579, 0);
		}

		public static string RoundedDepthFormat()
		{
			return Cache[23181] ?? DecodeString(23181, 791579, 0);
		}

		public static string RouteAlong()
		{
			return Cache[23182] ?? DecodeString(23182, 791579, 0);
		}

		public static string RouteCountLabel()
		{
			return Cache[23183] ?? DecodeString(23183, 791579, 0);
		}

		public static string RouteCountMismatchError()
		{
			return Cache[23184] ?? DecodeString(23184, 791579, 0);
		}

		public static string RouteEndSuffix()
		{
			return Cache[23185] ?? DecodeString(23185, 791579, 0);
		}

		public static string RouteFooter()
		{
			return Cache[23186] ?? DecodeString(23186, 791579, 0);
		}

		public static string RouteFromTpToPole()
		{
			return Cache[23187] ?? DecodeString(23187, 791579, 0);
		}

		public static string RouteHandleKind()
		{
			return Cache[23188] ?? DecodeString(23188, 791579, 0);
		}

		public static string RouteKeywordPrefix()
		{
			return Cache[23189] ?? DecodeString(23189, 791579, 0);
		}

		public static string RouteLayer()
		{
			return Cache[23190] ?? DecodeString(23190, 791579, 0);
		}

		public static string RouteLayerName()
		{
			return Cache[23191] ?? DecodeString(23191, 791579, 0);
		}

		public static string RouteLengthHead()
		{
			return Cache[23192] ?? DecodeString(23192, 791579, 0);
		}

		public static string RouteLengthTail()
		{
			return Cache[23193] ?? DecodeString(23193, 791579, 0);
		}

		public static string RouteLinePrefix()
		{
			return Cache[23194] ?? DecodeString(23194, 791579, 0);
		}

		public static string RouteLinkKind()
		{
			return Cache[23195] ?? DecodeString(23195, 791579, 0);
		}

		public static string RouteLtDismantleDefault()
		{
			return Cache[23196] ?? DecodeString(23196, 791579, 0);
		}

		public static string RouteLtExistingDefault()
		{
			return Cache[23197] ?? DecodeString(23197, 791579, 0);
		}

		public static string RouteLtNewDefault()
		{
			return Cache[23198] ?? DecodeString(23198, 791579, 0);
		}

		public static string RouteMinKey()
		{
			return Cache[23199] ?? DecodeString(23199, 791579, 0);
		}

		public static string RouteMinValue()
		{
			return Cache[23200] ?? DecodeString(23200, 791579, 0);
		}

		public static string RouteNextPointToPole()
		{
			return Cache[23201] ?? DecodeString(23201, 791579, 0);
		}

		public static string RouteNotAnalyzed()
		{
			return Cache[23202] ?? DecodeString(23202, 791579, 0);
		}

		public static string RouteReadyAfter()
		{
			return Cache[23203] ?? DecodeString(23203, 791579, 0);
		}

		public static string RouteStartPrompt()
		{
			return Cache[23204] ?? DecodeString(23204, 791579, 0);
		}

		public static string RouteSyncedNote()
		{
			return Cache[23205] ?? DecodeString(23205, 791579, 0);
		}

		public static string RouteToPoleHint()
		{
			return Cache[23206] ?? DecodeString(23206, 791579, 0);
		}

		public static string RouteTooShortError()
		{
			return Cache[23207] ?? DecodeString(23207, 791579, 0);
		}

		public static string RouteTray()
		{
			return Cache[23208] ?? DecodeString(23208, 791579, 0);
		}

		public static string RouteUnnamed()
		{
			return Cache[23209] ?? DecodeString(23209, 791579, 0);
		}

		public static string RouteWord()
		{
			return Cache[23210] ?? DecodeString(23210, 791579, 0);
		}

		public static string RoutesPrompt()
		{
			return Cache[23211] ?? DecodeString(23211, 791579, 0);
		}

		public static string RowDesignation()
		{
			return Cache[23212] ?? DecodeString(23212, 791579, 0);
		}

		public static string RowJoiner()
		{
			return Cache[23213] ?? DecodeString(23213, 791579, 0);
		}

		public static string RowNamePrefix()
		{
			return Cache[23214] ?? DecodeString(23214, 791579, 0);
		}

		public static string RowNotFound()
		{
			return Cache[23215] ?? DecodeString(23215, 791579, 0);
		}

		public static string RowNumberPrefix()
		{
			return Cache[23216] ?? DecodeString(23216, 791579, 0);
		}

		public static string RowPrefix()
		{
			return Cache[23217] ?? DecodeString(23217, 791579, 0);
		}

		public static string RowSeparator()
		{
			return Cache[23218] ?? DecodeString(23218, 791579, 0);
		}

		public static string RowSuffix()
		{
			return Cache[23219] ?? DecodeString(23219, 791579, 0);
		}

		public static string RowTextMiddle()
		{
			return Cache[23220] ?? DecodeString(23220, 791579, 0);
		}

		public static string RowUnit()
		{
			return Cache[23221] ?? DecodeString(23221, 791579, 0);
		}

		public static string RowsCaptionA()
		{
			return Cache[23222] ?? DecodeString(23222, 791579, 0);
		}

		public static string RowsCaptionB()
		{
			return Cache[23223] ?? DecodeString(23223, 791579, 0);
		}

		public static string RowsColumnA()
		{
			return Cache[23224] ?? DecodeString(23224, 791579, 0);
		}

		public static string RowsColumnB()
		{
			return Cache[23225] ?? DecodeString(23225, 791579, 0);
		}

		public static string RowsColumnC()
		{
			return Cache[23226] ?? DecodeString(23226, 791579, 0);
		}

		public static string RowsColumnD()
		{
			return Cache[23227] ?? DecodeString(23227, 791579, 0);
		}

		public static string RowsHeaderSuffix()
		{
			return Cache[23228] ?? DecodeString(23228, 791579, 0);
		}

		public static string RowsInfix()
		{
			return Cache[23229] ?? DecodeString(23229, 791579, 0);
		}

		public static string RowsLabel()
		{
			return Cache[23230] ?? DecodeString(23230, 791579, 0);
		}

		public static string RowsMarker()
		{
			return Cache[23231] ?? DecodeString(23231, 791579, 0);
		}

		public static string RowsTitle()
		{
			return Cache[23232] ?? DecodeString(23232, 791579, 0);
		}

		public static string Rp()
		{
			return Cache[23233] ?? DecodeString(23233, 791579, 0);
		}

		public static string Rq()
		{
			return Cache[23234] ?? DecodeString(23234, 791579, 0);
		}

		public static string Rr()
		{
			return Cache[23235] ?? DecodeString(23235, 791579, 0);
		}

		public static string Rs()
		{
			return Cache[23236] ?? DecodeString(23236, 791579, 0);
		}

		public static string Rt()
		{
			return Cache[23237] ?? DecodeString(23237, 791579, 0);
		}

		public static string Ru()
		{
			return Cache[23238] ?? DecodeString(23238, 791579, 0);
		}

		public static string Ru04Key1()
		{
			return Cache[23239] ?? DecodeString(23239, 791579, 0);
		}

		public static string Ru04Key2()
		{
			return Cache[23240] ?? DecodeString(23240, 791579, 0);
		}

		public static string Ru04Key3()
		{
			return Cache[23241] ?? DecodeString(23241, 791579, 0);
		}

		public static string Ru04Key4()
		{
			return Cache[23242] ?? DecodeString(23242, 791579, 0);
		}

		public static string Ru04Key5()
		{
			return Cache[23243] ?? DecodeString(23243, 791579, 0);
		}

		public static string Ru04Key6()
		{
			return Cache[23244] ?? DecodeString(23244, 791579, 0);
		}

		public static string Ru04Key7()
		{
			return Cache[23245] ?? DecodeString(23245, 791579, 0);
		}

		public static string Ru04Name1()
		{
			return Cache[23246] ?? DecodeString(23246, 791579, 0);
		}

		public static string Ru04Name2()
		{
			return Cache[23247] ?? DecodeString(23247, 791579, 0);
		}

		public static string Ru04Name3()
		{
			return Cache[23248] ?? DecodeString(23248, 791579, 0);
		}

		public static string Ru04Name4()
		{
			return Cache[23249] ?? DecodeString(23249, 791579, 0);
		}

		public static string Ru04Name5()
		{
			return Cache[23250] ?? DecodeString(23250, 791579, 0);
		}

		public static string Ru04Name6()
		{
			return Cache[23251] ?? DecodeString(23251, 791579, 0);
		}

		public static string Ru04Name7()
		{
			return Cache[23252] ?? DecodeString(23252, 791579, 0);
		}

		public static string RuleEnd()
		{
			return Cache[23253] ?? DecodeString(23253, 791579, 0);
		}

		public static string RuleSeparatorText()
		{
			return Cache[23254] ?? DecodeString(23254, 791579, 0);
		}

		public static string Rules()
		{
			return Cache[23255] ?? DecodeString(23255, 791579, 0);
		}

		public static string RunCheckSummaryAccepted()
		{
			return Cache[23256] ?? DecodeString(23256, 791579, 0);
		}

		public static string RunCheckSummaryItem()
		{
			return Cache[23257] ?? DecodeString(23257, 791579, 0);
		}

		public static string RunCheckSummaryPrefix()
		{
			return Cache[23258] ?? DecodeString(23258, 791579, 0);
		}

		public static string RunCheckSummaryRejected()
		{
			return Cache[23259] ?? DecodeString(23259, 791579, 0);
		}

		public static string RunWherePrefix()
		{
			return Cache[23260] ?? DecodeString(23260, 791579, 0);
		}

		public static string RuntimeLabel()
		{
			return Cache[23261] ?? DecodeString(23261, 791579, 0);
		}

		public static string Rv()
		{
			return Cache[23262] ?? DecodeString(23262, 791579, 0);
		}

		public static string Rw()
		{
			return Cache[23263] ?? DecodeString(23263, 791579, 0);
		}

		public static string Rx()
		{
			return Cache[23264] ?? DecodeString(23264, 791579, 0);
		}

		public static string Ry()
		{
			return Cache[23265] ?? DecodeString(23265, 791579, 0);
		}

		public static string Rz()
		{
			return Cache[23266] ?? DecodeString(23266, 791579, 0);
		}

		public static string SE()
		{
			return Cache[23267] ?? DecodeString(23267, 791579, 0);
		}

		public static string SI()
		{
			return Cache[23268] ?? DecodeString(23268, 791579, 0);
		}

		public static string SL()
		{
			return Cache[23269] ?? DecodeString(23269, 791579, 0);
		}

		public static string SS()
		{
			return Cache[23270] ?? DecodeString(23270, 791579, 0);
		}

		public static string ST()
		{
			return Cache[23271] ?? DecodeString(23271, 791579, 0);
		}

		public static string SU()
		{
			return Cache[23272] ?? DecodeString(23272, 791579, 0);
		}

		public static string SafeRunContext()
		{
			return Cache[23273] ?? DecodeString(23273, 791579, 0);
		}

		public static string SafeRunTitle()
		{
			return Cache[23274] ?? DecodeString(23274, 791579, 0);
		}

		public static string SameKeys()
		{
			return Cache[23275] ?? DecodeString(23275, 791579, 0);
		}

		public static string SameLines()
		{
			return Cache[23276] ?? DecodeString(23276, 791579, 0);
		}

		public static string SampleAddress1()
		{
			return Cache[23277] ?? DecodeString(23277, 791579, 0);
		}

		public static string SampleAddress2()
		{
			return Cache[23278] ?? DecodeString(23278, 791579, 0);
		}

		public static string SampleAddress3()
		{
			return Cache[23279] ?? DecodeString(23279, 791579, 0);
		}

		public static string SampleAddress4()
		{
			return Cache[23280] ?? DecodeString(23280, 791579, 0);
		}

		public static string SampleApparatusType()
		{
			return Cache[23281] ?? DecodeString(23281, 791579, 0);
		}

		public static string SampleFeederName()
		{
			return Cache[23282] ?? DecodeString(23282, 791579, 0);
		}

		public static string SampleHouse()
		{
			return Cache[23283] ?? DecodeString(23283, 791579, 0);
		}

		public static string SampleIceRegion()
		{
			return Cache[23284] ?? DecodeString(23284, 791579, 0);
		}

		public static string SampleInstallationKey()
		{
			return Cache[23285] ?? DecodeString(23285, 791579, 0);
		}

		public static string SampleLoadMethod()
		{
			return Cache[23286] ?? DecodeString(23286, 791579, 0);
		}

		public static string SampleRowSuffix()
		{
			return Cache[23287] ?? DecodeString(23287, 791579, 0);
		}

		public static string SampleRowsPrefix()
		{
			return Cache[23288] ?? DecodeString(23288, 791579, 0);
		}

		public static string SampleRowsSuffix()
		{
			return Cache[23289] ?? DecodeString(23289, 791579, 0);
		}

		public static string SampleStreet()
		{
			return Cache[23290] ?? DecodeString(23290, 791579, 0);
		}

		public static string SampleTpName()
		{
			return Cache[23291] ?? DecodeString(23291, 791579, 0);
		}

		public static string SampleTransformerKey()
		{
			return Cache[23292] ?? DecodeString(23292, 791579, 0);
		}

		public static string SampleTripCurve()
		{
			return Cache[23293] ?? DecodeString(23293, 791579, 0);
		}

		public static string SampleVruAddress()
		{
			return Cache[23294] ?? DecodeString(23294, 791579, 0);
		}

		public static string SampleWindRegion()
		{
			return Cache[23295] ?? DecodeString(23295, 791579, 0);
		}

		public static string SavedValuesNote()
		{
			return Cache[23296] ?? DecodeString(23296, 791579, 0);
		}

		public static string ScaleFormat()
		{
			return Cache[23297] ?? DecodeString(23297, 791579, 0);
		}

		public static string ScaleLabel()
		{
			return Cache[23298] ?? DecodeString(23298, 791579, 0);
		}

		public static string SchemeBoxesFileName()
		{
			return Cache[23299] ?? DecodeString(23299, 791579, 0);
		}

		public static string SchemeKeyPrefix()
		{
			return Cache[23300] ?? DecodeString(23300, 791579, 0);
		}

		public static string SchemeMarkForbidden()
		{
			return Cache[23301] ?? DecodeString(23301, 791579, 0);
		}

		public static string SchemeMarkSecond()
		{
			return Cache[23302] ?? DecodeString(23302, 791579, 0);
		}

		public static string SchemeNamePrefix()
		{
			return Cache[23303] ?? DecodeString(23303, 791579, 0);
		}

		public static string SchemeReportFileName()
		{
			return Cache[23304] ?? DecodeString(23304, 791579, 0);
		}

		public static string SchemeReportHeader()
		{
			return Cache[23305] ?? DecodeString(23305, 791579, 0);
		}

		public static string SchemeReportHeaderEnd()
		{
			return Cache[23306] ?? DecodeString(23306, 791579, 0);
		}

		public static string SchemeReportHeightLabel()
		{
			return Cache[23307] ?? DecodeString(23307, 791579, 0);
		}

		public static string SchemeRowFormat()
		{
			return Cache[23308] ?? DecodeString(23308, 791579, 0);
		}

		public static string SchemeSeparator()
		{
			return Cache[23309] ?? DecodeString(23309, 791579, 0);
		}

		public static string SchemeTagPrefix()
		{
			return Cache[23310] ?? DecodeString(23310, 791579, 0);
		}

		public static string SchemeTitle()
		{
			return Cache[23311] ?? DecodeString(23311, 791579, 0);
		}

		public static string ScriptedCommandPrefix()
		{
			return Cache[23312] ?? DecodeString(23312, 791579, 0);
		}

		public static string Sd()
		{
			return Cache[23313] ?? DecodeString(23313, 791579, 0);
		}

		public static string SecondAngleTypeCode()
		{
			return Cache[23314] ?? DecodeString(23314, 791579, 0);
		}

		public static string SecondConsumerName()
		{
			return Cache[23315] ?? DecodeString(23315, 791579, 0);
		}

		public static string SecondManualCaption()
		{
			return Cache[23316] ?? DecodeString(23316, 791579, 0);
		}

		public static string SecondPointPrompt()
		{
			return Cache[23317] ?? DecodeString(23317, 791579, 0);
		}

		public static string SecondPoleCaption()
		{
			return Cache[23318] ?? DecodeString(23318, 791579, 0);
		}

		public static string SecondPoleWattCaption()
		{
			return Cache[23319] ?? DecodeString(23319, 791579, 0);
		}

		public static string SecondRowMarker()
		{
			return Cache[23320] ?? DecodeString(23320, 791579, 0);
		}

		public static string SecondSourceId()
		{
			return Cache[23321] ?? DecodeString(23321, 791579, 0);
		}

		public static string SecondaryCountLabel()
		{
			return Cache[23322] ?? DecodeString(23322, 791579, 0);
		}

		public static string SecondaryKind()
		{
			return Cache[23323] ?? DecodeString(23323, 791579, 0);
		}

		public static string SecondaryLinkKindA()
		{
			return Cache[23324] ?? DecodeString(23324, 791579, 0);
		}

		public static string SecondsUnit()
		{
			return Cache[23325] ?? DecodeString(23325, 791579, 0);
		}

		public static string SectionChangeArrow()
		{
			return Cache[23326] ?? DecodeString(23326, 791579, 0);
		}

		public static string SectionChangePrefix()
		{
			return Cache[23327] ?? DecodeString(23327, 791579, 0);
		}

		public static string SectionChangedSuffix()
		{
			return Cache[23328] ?? DecodeString(23328, 791579, 0);
		}

		public static string SectionChanges()
		{
			return Cache[23329] ?? DecodeString(23329, 791579, 0);
		}

		public static string SectionCountText()
		{
			return Cache[23330] ?? DecodeString(23330, 791579, 0);
		}

		public static string SectionDoneCables()
		{
			return Cache[23331] ?? DecodeString(23331, 791579, 0);
		}

		public static string SectionDoneCablesSuffix()
		{
			return Cache[23332] ?? DecodeString(23332, 791579, 0);
		}

		public static string SectionDoneEnd()
		{
			return Cache[23333] ?? DecodeString(23333, 791579, 0);
		}

		public static string SectionDonePairPrefix()
		{
			return Cache[23334] ?? DecodeString(23334, 791579, 0);
		}

		public static string SectionDonePlanScale()
		{
			return Cache[23335] ?? DecodeString(23335, 791579, 0);
		}

		public static string SectionDoneScale()
		{
			return Cache[23336] ?? DecodeString(23336, 791579, 0);
		}

		public static string SectionDoneSiblingsPrefix()
		{
			return Cache[23337] ?? DecodeString(23337, 791579, 0);
		}

		public static string SectionDoneWarningsPrefix()
		{
			return Cache[23338] ?? DecodeString(23338, 791579, 0);
		}

		public static string SectionKeyA()
		{
			return Cache[23339] ?? DecodeString(23339, 791579, 0);
		}

		public static string SectionKeyB()
		{
			return Cache[23340] ?? DecodeString(23340, 791579, 0);
		}

		public static string SectionKeyC()
		{
			return Cache[23341] ?? DecodeString(23341, 791579, 0);
		}

		public static string SectionKeyD()
		{
			return Cache[23342] ?? DecodeString(23342, 791579, 0);
		}

		public static string SectionNoLines()
		{
			return Cache[23343] ?? DecodeString(23343, 791579, 0);
		}

		public static string SectionNoSegmentPrefix()
		{
			return Cache[23344] ?? DecodeString(23344, 791579, 0);
		}

		public static string SectionNotSet()
		{
			return Cache[23345] ?? DecodeString(23345, 791579, 0);
		}

		public static string SectionPickLineHint()
		{
			return Cache[23346] ?? DecodeString(23346, 791579, 0);
		}

		public static string SectionPickLinePrompt()
		{
			return Cache[23347] ?? DecodeString(23347, 791579, 0);
		}

		public static string SectionPole()
		{
			return Cache[23348] ?? DecodeString(23348, 791579, 0);
		}

		public static string SectionPrefix()
		{
			return Cache[23349] ?? DecodeString(23349, 791579, 0);
		}

		public static string SectionSeparator()
		{
			return Cache[23350] ?? DecodeString(23350, 791579, 0);
		}

		public static string SectionSpanSeparator()
		{
			return Cache[23351] ?? DecodeString(23351, 791579, 0);
		}

		public static string SectionSwitchError()
		{
			return Cache[23352] ?? DecodeString(23352, 791579, 0);
		}

		public static string SectionTag()
		{
			return Cache[23353] ?? DecodeString(23353, 791579, 0);
		}

		public static string SectionTitlePrefix()
		{
			return Cache[23354] ?? DecodeString(23354, 791579, 0);
		}

		public static string SectionTo()
		{
			return Cache[23355] ?? DecodeString(23355, 791579, 0);
		}

		public static string SectionWord()
		{
			return Cache[23356] ?? DecodeString(23356, 791579, 0);
		}

		public static string SectionsChangedPrefix()
		{
			return Cache[23357] ?? DecodeString(23357, 791579, 0);
		}

		public static string SectionsGroupTitle()
		{
			return Cache[23358] ?? DecodeString(23358, 791579, 0);
		}

		public static string SectionsPrefix()
		{
			return Cache[23359] ?? DecodeString(23359, 791579, 0);
		}

		public static string SectionsSeparator()
		{
			return Cache[23360] ?? DecodeString(23360, 791579, 0);
		}

		public static string SeenProbesLead()
		{
			return Cache[23361] ?? DecodeString(23361, 791579, 0);
		}

		public static string SegmentCountText()
		{
			return Cache[23362] ?? DecodeString(23362, 791579, 0);
		}

		public static string SegmentEnd()
		{
			return Cache[23363] ?? DecodeString(23363, 791579, 0);
		}

		public static string SegmentEndToken()
		{
			return Cache[23364] ?? DecodeString(23364, 791579, 0);
		}

		public static string SegmentLabel()
		{
			return Cache[23365] ?? DecodeString(23365, 791579, 0);
		}

		public static string SegmentStartToken()
		{
			return Cache[23366] ?? DecodeString(23366, 791579, 0);
		}

		public static string SegmentsLength()
		{
			return Cache[23367] ?? DecodeString(23367, 791579, 0);
		}

		public static string SegmentsPrefix()
		{
			return Cache[23368] ?? DecodeString(23368, 791579, 0);
		}

		public static string SegmentsSuffix()
		{
			return Cache[23369] ?? DecodeString(23369, 791579, 0);
		}

		public static string SegmentsTightest()
		{
			return Cache[23370] ?? DecodeString(23370, 791579, 0);
		}

		public static string SelectKerbLinesPrompt()
		{
			return Cache[23371] ?? DecodeString(23371, 791579, 0);
		}

		public static string SelectKerbsToRemovePrompt()
		{
			return Cache[23372] ?? DecodeString(23372, 791579, 0);
		}

		public static string SelectObjectPrompt()
		{
			return Cache[23373] ?? DecodeString(23373, 791579, 0);
		}

		public static string SelectionCommandTrace()
		{
			return Cache[23374] ?? DecodeString(23374, 791579, 0);
		}

		public static string SelectionDeferKey()
		{
			return Cache[23375] ?? DecodeString(23375, 791579, 0);
		}

		public static string SelectionErrorSource()
		{
			return Cache[23376] ?? DecodeString(23376, 791579, 0);
		}

		public static string SelectionSyncSwitch()
		{
			return Cache[23377] ?? DecodeString(23377, 791579, 0);
		}

		public static string SelectionTrace()
		{
			return Cache[23378] ?? DecodeString(23378, 791579, 0);
		}

		public static string SelectionTraceEnd()
		{
			return Cache[23379] ?? DecodeString(23379, 791579, 0);
		}

		public static string SelectionTraceKey()
		{
			return Cache[23380] ?? DecodeString(23380, 791579, 0);
		}

		public static string SelfTestCaption()
		{
			return Cache[23381] ?? DecodeString(23381, 791579, 0);
		}

		public static string SelfTestTitle()
		{
			return Cache[23382] ?? DecodeString(23382, 791579, 0);
		}

		public static string SentenceEnd()
		{
			return Cache[23383] ?? DecodeString(23383, 791579, 0);
		}

		public static string SeparateHeadMiddle()
		{
			return Cache[23384] ?? DecodeString(23384, 791579, 0);
		}

		public static string SeparateHeadTail()
		{
			return Cache[23385] ?? DecodeString(23385, 791579, 0);
		}

		public static string Separator()
		{
			return Cache[23386] ?? DecodeString(23386, 791579, 0);
		}

		public static string Separator2()
		{
			return Cache[23387] ?? DecodeString(23387, 791579, 0);
		}

		public static string SeparatorAnd()
		{
			return Cache[23388] ?? DecodeString(23388, 791579, 0);
		}

		public static string SeparatorStrength()
		{
			return Cache[23389] ?? DecodeString(23389, 791579, 0);
		}

		public static string ServerProperty()
		{
			return Cache[23390] ?? DecodeString(23390, 791579, 0);
		}

		public static string ServiceBranchPrefix()
		{
			return Cache[23391] ?? DecodeString(23391, 791579, 0);
		}

		public static string ServiceDropSectionRule()
		{
			return Cache[23392] ?? DecodeString(23392, 791579, 0);
		}

		public static string ServiceDropSectionWhere()
		{
			return Cache[23393] ?? DecodeString(23393, 791579, 0);
		}

		public static string ServiceDropSpanRule()
		{
			return Cache[23394] ?? DecodeString(23394, 791579, 0);
		}

		public static string ServiceDropSpanWhere()
		{
			return Cache[23395] ?? DecodeString(23395, 791579, 0);
		}

		public static string ServiceLayerEnd()
		{
			return Cache[23396] ?? DecodeString(23396, 791579, 0);
		}

		public static string ServiceLayerMiddle()
		{
			return Cache[23397] ?? DecodeString(23397, 791579, 0);
		}

		public static string ServiceLayerPrefix()
		{
			return Cache[23398] ?? DecodeString(23398, 791579, 0);
		}

		public static string ServiceLayerStart()
		{
			return Cache[23399] ?? DecodeString(23399, 791579, 0);
		}

		public static string ServiceSpanSeparator()
		{
			return Cache[23400] ?? DecodeString(23400, 791579, 0);
		}

		public static string SetsCountLead()
		{
			return Cache[23401] ?? DecodeString(23401, 791579, 0);
		}

		public static string SettingsPageSuffix()
		{
			return Cache[23402] ?? DecodeString(23402, 791579, 0);
		}

		public static string SettingsPageTitle()
		{
			return Cache[23403] ?? DecodeString(23403, 791579, 0);
		}

		public static string SettleDeferKey()
		{
			return Cache[23404] ?? DecodeString(23404, 791579, 0);
		}

		public static string SettleTrace()
		{
			return Cache[23405] ?? DecodeString(23405, 791579, 0);
		}

		public static string SetupFlagVar()
		{
			return Cache[23406] ?? DecodeString(23406, 791579, 0);
		}

		public static string SetupStyleName()
		{
			return Cache[23407] ?? DecodeString(23407, 791579, 0);
		}

		public static string SharedLabelPrefix()
		{
			return Cache[23408] ?? DecodeString(23408, 791579, 0);
		}

		public static string Sheet2Number()
		{
			return Cache[23409] ?? DecodeString(23409, 791579, 0);
		}

		public static string Sheet2Title()
		{
			return Cache[23410] ?? DecodeString(23410, 791579, 0);
		}

		public static string Sheet3Number()
		{
			return Cache[23411] ?? DecodeString(23411, 791579, 0);
		}

		public static string Sheet3Title()
		{
			return Cache[23412] ?? DecodeString(23412, 791579, 0);
		}

		public static string SheetCommandTitle()
		{
			return Cache[23413] ?? DecodeString(23413, 791579, 0);
		}

		public static string SheetDocumentCode()
		{
			return Cache[23414] ?? DecodeString(23414, 791579, 0);
		}

		public static string SheetKeyPrefix()
		{
			return Cache[23415] ?? DecodeString(23415, 791579, 0);
		}

		public static string SheetLabel()
		{
			return Cache[23416] ?? DecodeString(23416, 791579, 0);
		}

		public static string SheetNotPlaced()
		{
			return Cache[23417] ?? DecodeString(23417, 791579, 0);
		}

		public static string SheetNumberText()
		{
			return Cache[23418] ?? DecodeString(23418, 791579, 0);
		}

		public static string SheetPrefix()
		{
			return Cache[23419] ?? DecodeString(23419, 791579, 0);
		}

		public static string SheetRef()
		{
			return Cache[23420] ?? DecodeString(23420, 791579, 0);
		}

		public static string SheetStageValue()
		{
			return Cache[23421] ?? DecodeString(23421, 791579, 0);
		}

		public static string ShiftFormat()
		{
			return Cache[23422] ?? DecodeString(23422, 791579, 0);
		}

		public static string ShiftPrefix()
		{
			return Cache[23423] ?? DecodeString(23423, 791579, 0);
		}

		public static string ShiftSuffix()
		{
			return Cache[23424] ?? DecodeString(23424, 791579, 0);
		}

		public static string ShortCircuitCheckSuffix()
		{
			return Cache[23425] ?? DecodeString(23425, 791579, 0);
		}

		public static string ShortCircuitPrefix()
		{
			return Cache[23426] ?? DecodeString(23426, 791579, 0);
		}

		public static string ShortDocLabel()
		{
			return Cache[23427] ?? DecodeString(23427, 791579, 0);
		}

		public static string ShortDocTitle()
		{
			return Cache[23428] ?? DecodeString(23428, 791579, 0);
		}

		public static string ShortLayingLead()
		{
			return Cache[23429] ?? DecodeString(23429, 791579, 0);
		}

		public static string ShortLayingOf()
		{
			return Cache[23430] ?? DecodeString(23430, 791579, 0);
		}

		public static string ShortLayingTail()
		{
			return Cache[23431] ?? DecodeString(23431, 791579, 0);
		}

		public static string ShortRunEnd()
		{
			return Cache[23432] ?? DecodeString(23432, 791579, 0);
		}

		public static string ShortRunMiddle()
		{
			return Cache[23433] ?? DecodeString(23433, 791579, 0);
		}

		public static string ShortenCancel()
		{
			return Cache[23434] ?? DecodeString(23434, 791579, 0);
		}

		public static string ShortenResult()
		{
			return Cache[23435] ?? DecodeString(23435, 791579, 0);
		}

		public static string ShortenResultCont()
		{
			return Cache[23436] ?? DecodeString(23436, 791579, 0);
		}

		public static string ShowLinePrefix()
		{
			return Cache[23437] ?? DecodeString(23437, 791579, 0);
		}

		public static string ShowLineSuffix()
		{
			return Cache[23438] ?? DecodeString(23438, 791579, 0);
		}

		public static string ShowSelectionContext()
		{
			return Cache[23439] ?? DecodeString(23439, 791579, 0);
		}

		public static string SideKey()
		{
			return Cache[23440] ?? DecodeString(23440, 791579, 0);
		}

		public static string SideVertexField()
		{
			return Cache[23441] ?? DecodeString(23441, 791579, 0);
		}

		public static string SignedOffsetKey()
		{
			return Cache[23442] ?? DecodeString(23442, 791579, 0);
		}

		public static string SingleCableNote()
		{
			return Cache[23443] ?? DecodeString(23443, 791579, 0);
		}

		public static string SingleCircuit()
		{
			return Cache[23444] ?? DecodeString(23444, 791579, 0);
		}

		public static string SingleCircuitNote()
		{
			return Cache[23445] ?? DecodeString(23445, 791579, 0);
		}

		public static string SingleCountLead()
		{
			return Cache[23446] ?? DecodeString(23446, 791579, 0);
		}

		public static string SingleMark()
		{
			return Cache[23447] ?? DecodeString(23447, 791579, 0);
		}

		public static string SinglePhase()
		{
			return Cache[23448] ?? DecodeString(23448, 791579, 0);
		}

		public static string SinglePhasePrefix()
		{
			return Cache[23449] ?? DecodeString(23449, 791579, 0);
		}

		public static string SinglePhaseRule()
		{
			return Cache[23450] ?? DecodeString(23450, 791579, 0);
		}

		public static string SinglePhaseWhere()
		{
			return Cache[23451] ?? DecodeString(23451, 791579, 0);
		}

		public static string SingleSourceSeparator()
		{
			return Cache[23452] ?? DecodeString(23452, 791579, 0);
		}

		public static string SingleSpanPrefix()
		{
			return Cache[23453] ?? DecodeString(23453, 791579, 0);
		}

		public static string SipMarksAuxLabel()
		{
			return Cache[23454] ?? DecodeString(23454, 791579, 0);
		}

		public static string SipMarksPlainLabel()
		{
			return Cache[23455] ?? DecodeString(23455, 791579, 0);
		}

		public static string SipMarksRule()
		{
			return Cache[23456] ?? DecodeString(23456, 791579, 0);
		}

		public static string SipMarksSource()
		{
			return Cache[23457] ?? DecodeString(23457, 791579, 0);
		}

		public static string SipMarksWhere()
		{
			return Cache[23458] ?? DecodeString(23458, 791579, 0);
		}

		public static string Sj()
		{
			return Cache[23459] ?? DecodeString(23459, 791579, 0);
		}

		public static string SkipMergeOption()
		{
			return Cache[23460] ?? DecodeString(23460, 791579, 0);
		}

		public static string SkippedCableSync()
		{
			return Cache[23461] ?? DecodeString(23461, 791579, 0);
		}

		public static string SkippedCountPrefix()
		{
			return Cache[23462] ?? DecodeString(23462, 791579, 0);
		}

		public static string SkippedFooter()
		{
			return Cache[23463] ?? DecodeString(23463, 791579, 0);
		}

		public static string SkippedHeader()
		{
			return Cache[23464] ?? DecodeString(23464, 791579, 0);
		}

		public static string SkippedLabelSync()
		{
			return Cache[23465] ?? DecodeString(23465, 791579, 0);
		}

		public static string SkippedMorePrefix()
		{
			return Cache[23466] ?? DecodeString(23466, 791579, 0);
		}

		public static string SkippedPoleSync()
		{
			return Cache[23467] ?? DecodeString(23467, 791579, 0);
		}

		public static string SkippedTopologySync()
		{
			return Cache[23468] ?? DecodeString(23468, 791579, 0);
		}

		public static string SlabKey()
		{
			return Cache[23469] ?? DecodeString(23469, 791579, 0);
		}

		public static string SlackDesignation()
		{
			return Cache[23470] ?? DecodeString(23470, 791579, 0);
		}

		public static string SlackLimitPrefix()
		{
			return Cache[23471] ?? DecodeString(23471, 791579, 0);
		}

		public static string SlackLimitSuffix()
		{
			return Cache[23472] ?? DecodeString(23472, 791579, 0);
		}

		public static string SlackPrefix()
		{
			return Cache[23473] ?? DecodeString(23473, 791579, 0);
		}

		public static string SlackRemovedPrefix()
		{
			return Cache[23474] ?? DecodeString(23474, 791579, 0);
		}

		public static string SlackRow()
		{
			return Cache[23475] ?? DecodeString(23475, 791579, 0);
		}

		public static string SlackSeparator()
		{
			return Cache[23476] ?? DecodeString(23476, 791579, 0);
		}

		public static string SlackStatusPrefix()
		{
			return Cache[23477] ?? DecodeString(23477, 791579, 0);
		}

		public static string SlackSuffix()
		{
			return Cache[23478] ?? DecodeString(23478, 791579, 0);
		}

		public static string SlackTooLongText()
		{
			return Cache[23479] ?? DecodeString(23479, 791579, 0);
		}

		public static string SlopeKey()
		{
			return Cache[23480] ?? DecodeString(23480, 791579, 0);
		}

		public static string SlopeNoneText()
		{
			return Cache[23481] ?? DecodeString(23481, 791579, 0);
		}

		public static string SlopePrefix()
		{
			return Cache[23482] ?? DecodeString(23482, 791579, 0);
		}

		public static string SlopeTopWidthPrefix()
		{
			return Cache[23483] ?? DecodeString(23483, 791579, 0);
		}

		public static string SlotNotePrefix()
		{
			return Cache[23484] ?? DecodeString(23484, 791579, 0);
		}

		public static string SoilGroupKey()
		{
			return Cache[23485] ?? DecodeString(23485, 791579, 0);
		}

		public static string SoilKey()
		{
			return Cache[23486] ?? DecodeString(23486, 791579, 0);
		}

		public static string SoilMark()
		{
			return Cache[23487] ?? DecodeString(23487, 791579, 0);
		}

		public static string SomeFailed()
		{
			return Cache[23488] ?? DecodeString(23488, 791579, 0);
		}

		public static string SourceKey()
		{
			return Cache[23489] ?? DecodeString(23489, 791579, 0);
		}

		public static string SourceNotFound()
		{
			return Cache[23490] ?? DecodeString(23490, 791579, 0);
		}

		public static string SourceOpen()
		{
			return Cache[23491] ?? DecodeString(23491, 791579, 0);
		}

		public static string SourcePrefix()
		{
			return Cache[23492] ?? DecodeString(23492, 791579, 0);
		}

		public static string SourceRequiredSeparator()
		{
			return Cache[23493] ?? DecodeString(23493, 791579, 0);
		}

		public static string SourceSpanSuffix()
		{
			return Cache[23494] ?? DecodeString(23494, 791579, 0);
		}

		public static string SpRowsKey()
		{
			return Cache[23495] ?? DecodeString(23495, 791579, 0);
		}

		public static string SpaceId()
		{
			return Cache[23496] ?? DecodeString(23496, 791579, 0);
		}

		public static string SpaceSeparator()
		{
			return Cache[23497] ?? DecodeString(23497, 791579, 0);
		}

		public static string SpacingNoteCable()
		{
			return Cache[23498] ?? DecodeString(23498, 791579, 0);
		}

		public static string SpacingNoteClearance()
		{
			return Cache[23499] ?? DecodeString(23499, 791579, 0);
		}

		public static string SpacingNoteEnd()
		{
			return Cache[23500] ?? DecodeString(23500, 791579, 0);
		}

		public static string SpacingNoteNoSize()
		{
			return Cache[23501] ?? DecodeString(23501, 791579, 0);
		}

		public static string SpacingNoteNoSizeEnd()
		{
			return Cache[23502] ?? DecodeString(23502, 791579, 0);
		}

		public static string SpacingNoteStart()
		{
			return Cache[23503] ?? DecodeString(23503, 791579, 0);
		}

		public static string SpanFormat()
		{
			return Cache[23504] ?? DecodeString(23504, 791579, 0);
		}

		public static string SpanKey()
		{
			return Cache[23505] ?? DecodeString(23505, 791579, 0);
		}

		public static string SpanLayerName()
		{
			return Cache[23506] ?? DecodeString(23506, 791579, 0);
		}

		public static string SpanLengthFormat()
		{
			return Cache[23507] ?? DecodeString(23507, 791579, 0);
		}

		public static string SpanLengthKey()
		{
			return Cache[23508] ?? DecodeString(23508, 791579, 0);
		}

		public static string SpanMarkType()
		{
			return Cache[23509] ?? DecodeString(23509, 791579, 0);
		}

		public static string SpanNotePrefix()
		{
			return Cache[23510] ?? DecodeString(23510, 791579, 0);
		}

		public static string SpanNoteSeparator()
		{
			return Cache[23511] ?? DecodeString(23511, 791579, 0);
		}

		public static string SpanNoteSuffix()
		{
			return Cache[23512] ?? DecodeString(23512, 791579, 0);
		}

		public static string SpanPrefix()
		{
			return Cache[23513] ?? DecodeString(23513, 791579, 0);
		}

		public static string SpanRuleIce()
		{
			return Cache[23514] ?? DecodeString(23514, 791579, 0);
		}

		public static string SpanRulePrefix()
		{
			return Cache[23515] ?? DecodeString(23515, 791579, 0);
		}

		public static string SpanRuleSuffix()
		{
			return Cache[23516] ?? DecodeString(23516, 791579, 0);
		}

		public static string SpanRuleWind()
		{
			return Cache[23517] ?? DecodeString(23517, 791579, 0);
		}

		public static string SpanSeparator()
		{
			return Cache[23518] ?? DecodeString(23518, 791579, 0);
		}

		public static string SpanSourcePrefix()
		{
			return Cache[23519] ?? DecodeString(23519, 791579, 0);
		}

		public static string SpanSourceSeparator()
		{
			return Cache[23520] ?? DecodeString(23520, 791579, 0);
		}

		public static string SpanSourceSuffix()
		{
			return Cache[23521] ?? DecodeString(23521, 791579, 0);
		}

		public static string SpanTablesPrefix()
		{
			return Cache[23522] ?? DecodeString(23522, 791579, 0);
		}

		public static string SpanWhere()
		{
			return Cache[23523] ?? DecodeString(23523, 791579, 0);
		}

		public static string SpansGroupTitle()
		{
			return Cache[23524] ?? DecodeString(23524, 791579, 0);
		}

		public static string SpansLabel()
		{
			return Cache[23525] ?? DecodeString(23525, 791579, 0);
		}

		public static string SpecCoatedTubeTerminalCode()
		{
			return Cache[23526] ?? DecodeString(23526, 791579, 0);
		}

		public static string SpecFirstState()
		{
			return Cache[23527] ?? DecodeString(23527, 791579, 0);
		}

		public static string SpecHermeticPipes()
		{
			return Cache[23528] ?? DecodeString(23528, 791579, 0);
		}

		public static string SpecKind()
		{
			return Cache[23529] ?? DecodeString(23529, 791579, 0);
		}

		public static string SpecReportJoints()
		{
			return Cache[23530] ?? DecodeString(23530, 791579, 0);
		}

		public static string SpecReportNotes()
		{
			return Cache[23531] ?? DecodeString(23531, 791579, 0);
		}

		public static string SpecReportOther()
		{
			return Cache[23532] ?? DecodeString(23532, 791579, 0);
		}

		public static string SpecReportPlace()
		{
			return Cache[23533] ?? DecodeString(23533, 791579, 0);
		}

		public static string SpecReportSegments()
		{
			return Cache[23534] ?? DecodeString(23534, 791579, 0);
		}

		public static string SpecRowSeparator()
		{
			return Cache[23535] ?? DecodeString(23535, 791579, 0);
		}

		public static string SpecRulesKey()
		{
			return Cache[23536] ?? DecodeString(23536, 791579, 0);
		}

		public static string SpecSecondState()
		{
			return Cache[23537] ?? DecodeString(23537, 791579, 0);
		}

		public static string SpecSummaryPrefix()
		{
			return Cache[23538] ?? DecodeString(23538, 791579, 0);
		}

		public static string SpecTextCheck()
		{
			return Cache[23539] ?? DecodeString(23539, 791579, 0);
		}

		public static string SpecTextExpected()
		{
			return Cache[23540] ?? DecodeString(23540, 791579, 0);
		}

		public static string SpecialLineName()
		{
			return Cache[23541] ?? DecodeString(23541, 791579, 0);
		}

		public static string SpecialPoleNumber()
		{
			return Cache[23542] ?? DecodeString(23542, 791579, 0);
		}

		public static string SplitCircuitsMessagePrefix()
		{
			return Cache[23543] ?? DecodeString(23543, 791579, 0);
		}

		public static string SplitCircuitsMessageSuffix()
		{
			return Cache[23544] ?? DecodeString(23544, 791579, 0);
		}

		public static string SplitCircuitsTitle()
		{
			return Cache[23545] ?? DecodeString(23545, 791579, 0);
		}

		public static string SplitR6First()
		{
			return Cache[23546] ?? DecodeString(23546, 791579, 0);
		}

		public static string Sr()
		{
			return Cache[23547] ?? DecodeString(23547, 791579, 0);
		}

		public static string Ss()
		{
			return Cache[23548] ?? DecodeString(23548, 791579, 0);
		}

		public static string StackBetween()
		{
			return Cache[23549] ?? DecodeString(23549, 791579, 0);
		}

		public static string StackSuffix()
		{
			return Cache[23550] ?? DecodeString(23550, 791579, 0);
		}

		public static string StackUnderOption()
		{
			return Cache[23551] ?? DecodeString(23551, 791579, 0);
		}

		public static string StageExpected()
		{
			return Cache[23552] ?? DecodeString(23552, 791579, 0);
		}

		public static string StageKey()
		{
			return Cache[23553] ?? DecodeString(23553, 791579, 0);
		}

		public static string StageMismatch()
		{
			return Cache[23554] ?? DecodeString(23554, 791579, 0);
		}

		public static string StageValue()
		{
			return Cache[23555] ?? DecodeString(23555, 791579, 0);
		}

		public static string StakeLockSuffix()
		{
			return Cache[23556] ?? DecodeString(23556, 791579, 0);
		}

		public static string StaleKey()
		{
			return Cache[23557] ?? DecodeString(23557, 791579, 0);
		}

		public static string StaleKey1()
		{
			return Cache[23558] ?? DecodeString(23558, 791579, 0);
		}

		public static string StaleKey2()
		{
			return Cache[23559] ?? DecodeString(23559, 791579, 0);
		}

		public static string StaleLabelArrow()
		{
			return Cache[23560] ?? DecodeString(23560, 791579, 0);
		}

		public static string StaleLabelEnd()
		{
			return Cache[23561] ?? DecodeString(23561, 791579, 0);
		}

		public static string StaleLabelMiddle()
		{
			return Cache[23562] ?? DecodeString(23562, 791579, 0);
		}

		public static string StampChief()
		{
			return Cache[23563] ?? DecodeString(23563, 791579, 0);
		}

		public static string StampDesigner()
		{
			return Cache[23564] ?? DecodeString(23564, 791579, 0);
		}

		public static string StampKey1()
		{
			return Cache[23565] ?? DecodeString(23565, 791579, 0);
		}

		public static string StampKey2()
		{
			return Cache[23566] ?? DecodeString(23566, 791579, 0);
		}

		public static string StampKey3()
		{
			return Cache[23567] ?? DecodeString(23567, 791579, 0);
		}

		public static string StampKey4()
		{
			return Cache[23568] ?? DecodeString(23568, 791579, 0);
		}

		public static string StampKey5()
		{
			return Cache[23569] ?? DecodeString(23569, 791579, 0);
		}

		public static string StampStage()
		{
			return Cache[23570] ?? DecodeString(23570, 791579, 0);
		}

		public static string StampSummary()
		{
			return Cache[23571] ?? DecodeString(23571, 791579, 0);
		}

		public static string StampValue1()
		{
			return Cache[23572] ?? DecodeString(23572, 791579, 0);
		}

		public static string StampValue2()
		{
			return Cache[23573] ?? DecodeString(23573, 791579, 0);
		}

		public static string StampValue3()
		{
			return Cache[23574] ?? DecodeString(23574, 791579, 0);
		}

		public static string StampValue4()
		{
			return Cache[23575] ?? DecodeString(23575, 791579, 0);
		}

		public static string StampValue5()
		{
			return Cache[23576] ?? DecodeString(23576, 791579, 0);
		}

		public static string StandardPattern()
		{
			return Cache[23577] ?? DecodeString(23577, 791579, 0);
		}

		public static string StartBoundPrefix()
		{
			return Cache[23578] ?? DecodeString(23578, 791579, 0);
		}

		public static string StartFailedText()
		{
			return Cache[23579] ?? DecodeString(23579, 791579, 0);
		}

		public static string StartGapPrefix()
		{
			return Cache[23580] ?? DecodeString(23580, 791579, 0);
		}

		public static string StartPrefix()
		{
			return Cache[23581] ?? DecodeString(23581, 791579, 0);
		}

		public static string StartUnbound()
		{
			return Cache[23582] ?? DecodeString(23582, 791579, 0);
		}

		public static string StartingNotesPrefix()
		{
			return Cache[23583] ?? DecodeString(23583, 791579, 0);
		}

		public static string StartupPrefix()
		{
			return Cache[23584] ?? DecodeString(23584, 791579, 0);
		}

		public static string StartupSeparator()
		{
			return Cache[23585] ?? DecodeString(23585, 791579, 0);
		}

		public static string StateSuffix1()
		{
			return Cache[23586] ?? DecodeString(23586, 791579, 0);
		}

		public static string StateSuffix2()
		{
			return Cache[23587] ?? DecodeString(23587, 791579, 0);
		}

		public static string StateSuffix3()
		{
			return Cache[23588] ?? DecodeString(23588, 791579, 0);
		}

		public static string StateSuffix4()
		{
			return Cache[23589] ?? DecodeString(23589, 791579, 0);
		}

		public static string StateSuffix5()
		{
			return Cache[23590] ?? DecodeString(23590, 791579, 0);
		}

		public static string StateSuffix6()
		{
			return Cache[23591] ?? DecodeString(23591, 791579, 0);
		}

		public static string StateSuffix7()
		{
			return Cache[23592] ?? DecodeString(23592, 791579, 0);
		}

		public static string StateSuffix8()
		{
			return Cache[23593] ?? DecodeString(23593, 791579, 0);
		}

		public static string StateSuffix9()
		{
			return Cache[23594] ?? DecodeString(23594, 791579, 0);
		}

		public static string StationFormat()
		{
			return Cache[23595] ?? DecodeString(23595, 791579, 0);
		}

		public static string StationOutsidePrefix()
		{
			return Cache[23596] ?? DecodeString(23596, 791579, 0);
		}

		public static string StationOutsideSuffix()
		{
			return Cache[23597] ?? DecodeString(23597, 791579, 0);
		}

		public static string StatusAllowedLabel()
		{
			return Cache[23598] ?? DecodeString(23598, 791579, 0);
		}

		public static string StatusBranching()
		{
			return Cache[23599] ?? DecodeString(23599, 791579, 0);
		}

		public static string StatusDesigned()
		{
			return Cache[23600] ?? DecodeString(23600, 791579, 0);
		}

		public static string StatusDismantle()
		{
			return Cache[23601] ?? DecodeString(23601, 791579, 0);
		}

		public static string StatusHasConsumers()
		{
			return Cache[23602] ?? DecodeString(23602, 791579, 0);
		}

		public static string StatusHasServices()
		{
			return Cache[23603] ?? DecodeString(23603, 791579, 0);
		}

		public static string StatusModuleLabel()
		{
			return Cache[23604] ?? DecodeString(23604, 791579, 0);
		}

		public static string StatusNoChildren()
		{
			return Cache[23605] ?? DecodeString(23605, 791579, 0);
		}

		public static string StatusOk()
		{
			return Cache[23606] ?? DecodeString(23606, 791579, 0);
		}

		public static string StatusPhaseChange()
		{
			return Cache[23607] ?? DecodeString(23607, 791579, 0);
		}

		public static string StatusPoleChange()
		{
			return Cache[23608] ?? DecodeString(23608, 791579, 0);
		}

		public static string StatusRefreshKey()
		{
			return Cache[23609] ?? DecodeString(23609, 791579, 0);
		}

		public static string StatusRequiredLabel()
		{
			return Cache[23610] ?? DecodeString(23610, 791579, 0);
		}

		public static string StatusRoot()
		{
			return Cache[23611] ?? DecodeString(23611, 791579, 0);
		}

		public static string StatusSectionChange()
		{
			return Cache[23612] ?? DecodeString(23612, 791579, 0);
		}

		public static string StatusStateLabel()
		{
			return Cache[23613] ?? DecodeString(23613, 791579, 0);
		}

		public static string StatusTextError()
		{
			return Cache[23614] ?? DecodeString(23614, 791579, 0);
		}

		public static string StatusVersionLabel()
		{
			return Cache[23615] ?? DecodeString(23615, 791579, 0);
		}

		public static string StatusWarning()
		{
			return Cache[23616] ?? DecodeString(23616, 791579, 0);
		}

		public static string StatusWireChange()
		{
			return Cache[23617] ?? DecodeString(23617, 791579, 0);
		}

		public static string SteelMarker()
		{
			return Cache[23618] ?? DecodeString(23618, 791579, 0);
		}

		public static string SteelPipeRus()
		{
			return Cache[23619] ?? DecodeString(23619, 791579, 0);
		}

		public static string StepElevenText()
		{
			return Cache[23620] ?? DecodeString(23620, 791579, 0);
		}

		public static string StepHouseAtPole()
		{
			return Cache[23621] ?? DecodeString(23621, 791579, 0);
		}

		public static string StepLampReport()
		{
			return Cache[23622] ?? DecodeString(23622, 791579, 0);
		}

		public static string StepNetwork()
		{
			return Cache[23623] ?? DecodeString(23623, 791579, 0);
		}

		public static string StepPlacement()
		{
			return Cache[23624] ?? DecodeString(23624, 791579, 0);
		}

		public static string StepPoleHouses()
		{
			return Cache[23625] ?? DecodeString(23625, 791579, 0);
		}

		public static string StepPoleLabels()
		{
			return Cache[23626] ?? DecodeString(23626, 791579, 0);
		}

		public static string StepPoleLayout()
		{
			return Cache[23627] ?? DecodeString(23627, 791579, 0);
		}

		public static string StepPoleReport()
		{
			return Cache[23628] ?? DecodeString(23628, 791579, 0);
		}

		public static string StepSubstation()
		{
			return Cache[23629] ?? DecodeString(23629, 791579, 0);
		}

		public static string StepTables()
		{
			return Cache[23630] ?? DecodeString(23630, 791579, 0);
		}

		public static string StepVruOnPole()
		{
			return Cache[23631] ?? DecodeString(23631, 791579, 0);
		}

		public static string StoreAppName()
		{
			return Cache[23632] ?? DecodeString(23632, 791579, 0);
		}

		public static string StoredCaption()
		{
			return Cache[23633] ?? DecodeString(23633, 791579, 0);
		}

		public static string StoredCountCaption()
		{
			return Cache[23634] ?? DecodeString(23634, 791579, 0);
		}

		public static string StoredLinesCaption()
		{
			return Cache[23635] ?? DecodeString(23635, 791579, 0);
		}

		public static string StraightTypeCode()
		{
			return Cache[23636] ?? DecodeString(23636, 791579, 0);
		}

		public static string StrainGroupCaption()
		{
			return Cache[23637] ?? DecodeString(23637, 791579, 0);
		}

		public static string StreetDepthLead()
		{
			return Cache[23638] ?? DecodeString(23638, 791579, 0);
		}

		public static string StreetDepthTail()
		{
			return Cache[23639] ?? DecodeString(23639, 791579, 0);
		}

		public static string StreetFlagVariable()
		{
			return Cache[23640] ?? DecodeString(23640, 791579, 0);
		}

		public static string StreetLayingReason()
		{
			return Cache[23641] ?? DecodeString(23641, 791579, 0);
		}

		public static string StreetMarkSuffix()
		{
			return Cache[23642] ?? DecodeString(23642, 791579, 0);
		}

		public static string StretchLabel()
		{
			return Cache[23643] ?? DecodeString(23643, 791579, 0);
		}

		public static string StretchMovedAnchor()
		{
			return Cache[23644] ?? DecodeString(23644, 791579, 0);
		}

		public static string StyleLabel()
		{
			return Cache[23645] ?? DecodeString(23645, 791579, 0);
		}

		public static string StyleOverridesPrefix()
		{
			return Cache[23646] ?? DecodeString(23646, 791579, 0);
		}

		public static string SubstationNotFound()
		{
			return Cache[23647] ?? DecodeString(23647, 791579, 0);
		}

		public static string SubstationReportTitle()
		{
			return Cache[23648] ?? DecodeString(23648, 791579, 0);
		}

		public static string SuggestedReserveOption()
		{
			return Cache[23649] ?? DecodeString(23649, 791579, 0);
		}

		public static string SumFormat()
		{
			return Cache[23650] ?? DecodeString(23650, 791579, 0);
		}

		public static string SumText()
		{
			return Cache[23651] ?? DecodeString(23651, 791579, 0);
		}

		public static string SummaryEnd()
		{
			return Cache[23652] ?? DecodeString(23652, 791579, 0);
		}

		public static string SummaryErrorPrefix()
		{
			return Cache[23653] ?? DecodeString(23653, 791579, 0);
		}

		public static string SummaryErrorSource()
		{
			return Cache[23654] ?? DecodeString(23654, 791579, 0);
		}

		public static string SummaryHeading()
		{
			return Cache[23655] ?? DecodeString(23655, 791579, 0);
		}

		public static string SummaryJoints()
		{
			return Cache[23656] ?? DecodeString(23656, 791579, 0);
		}

		public static string SummaryOther()
		{
			return Cache[23657] ?? DecodeString(23657, 791579, 0);
		}

		public static string SummaryPrefix()
		{
			return Cache[23658] ?? DecodeString(23658, 791579, 0);
		}

		public static string SummarySegments()
		{
			return Cache[23659] ?? DecodeString(23659, 791579, 0);
		}

		public static string SummarySeparator()
		{
			return Cache[23660] ?? DecodeString(23660, 791579, 0);
		}

		public static string SummaryTail()
		{
			return Cache[23661] ?? DecodeString(23661, 791579, 0);
		}

		public static string SummaryWorks()
		{
			return Cache[23662] ?? DecodeString(23662, 791579, 0);
		}

		public static string SupportHead()
		{
			return Cache[23663] ?? DecodeString(23663, 791579, 0);
		}

		public static string SupportKindKey()
		{
			return Cache[23664] ?? DecodeString(23664, 791579, 0);
		}

		public static string SupportNoSheet()
		{
			return Cache[23665] ?? DecodeString(23665, 791579, 0);
		}

		public static string SupportNoteHead()
		{
			return Cache[23666] ?? DecodeString(23666, 791579, 0);
		}

		public static string SupportPostSeparator()
		{
			return Cache[23667] ?? DecodeString(23667, 791579, 0);
		}

		public static string SupportPrefix()
		{
			return Cache[23668] ?? DecodeString(23668, 791579, 0);
		}

		public static string SupportReplaced()
		{
			return Cache[23669] ?? DecodeString(23669, 791579, 0);
		}

		public static string SupportReplacedCont()
		{
			return Cache[23670] ?? DecodeString(23670, 791579, 0);
		}

		public static string SupportRiseHead()
		{
			return Cache[23671] ?? DecodeString(23671, 791579, 0);
		}

		public static string SupportTypeA()
		{
			return Cache[23672] ?? DecodeString(23672, 791579, 0);
		}

		public static string SupportTypeB()
		{
			return Cache[23673] ?? DecodeString(23673, 791579, 0);
		}

		public static string SupportTypeC()
		{
			return Cache[23674] ?? DecodeString(23674, 791579, 0);
		}

		public static string SupportsRule()
		{
			return Cache[23675] ?? DecodeString(23675, 791579, 0);
		}

		public static string SupportsSource()
		{
			return Cache[23676] ?? DecodeString(23676, 791579, 0);
		}

		public static string SupportsUnit()
		{
			return Cache[23677] ?? DecodeString(23677, 791579, 0);
		}

		public static string SupportsWhere()
		{
			return Cache[23678] ?? DecodeString(23678, 791579, 0);
		}

		public static string Sw()
		{
			return Cache[23679] ?? DecodeString(23679, 791579, 0);
		}

		public static string SymbolBlockPrefix()
		{
			return Cache[23680] ?? DecodeString(23680, 791579, 0);
		}

		public static string SyncEndLog()
		{
			return Cache[23681] ?? DecodeString(23681, 791579, 0);
		}

		public static string SyncErrorStep()
		{
			return Cache[23682] ?? DecodeString(23682, 791579, 0);
		}

		public static string SyncErrorTitle()
		{
			return Cache[23683] ?? DecodeString(23683, 791579, 0);
		}

		public static string SyncLockedMessage()
		{
			return Cache[23684] ?? DecodeString(23684, 791579, 0);
		}

		public static string SyncStartLog()
		{
			return Cache[23685] ?? DecodeString(23685, 791579, 0);
		}

		public static string SyncStepFailed()
		{
			return Cache[23686] ?? DecodeString(23686, 791579, 0);
		}

		public static string SyncingMark()
		{
			return Cache[23687] ?? DecodeString(23687, 791579, 0);
		}

		public static string Sz()
		{
			return Cache[23688] ?? DecodeString(23688, 791579, 0);
		}

		public static string TC()
		{
			return Cache[23689] ?? DecodeString(23689, 791579, 0);
		}

		public static string TG()
		{
			return Cache[23690] ?? DecodeString(23690, 791579, 0);
		}

		public static string TM()
		{
			return Cache[23691] ?? DecodeString(23691, 791579, 0);
		}

		public static string TQ()
		{
			return Cache[23692] ?? DecodeString(23692, 791579, 0);
		}

		public static string TY()
		{
			return Cache[23693] ?? DecodeString(23693, 791579, 0);
		}

		public static string Ta()
		{
			return Cache[23694] ?? DecodeString(23694, 791579, 0);
		}

		public static string TableBoxRowFormat()
		{
			return Cache[23695] ?? DecodeString(23695, 791579, 0);
		}

		public static string TableDataKind()
		{
			return Cache[23696] ?? DecodeString(23696, 791579, 0);
		}

		public static string TableDxfName()
		{
			return Cache[23697] ?? DecodeString(23697, 791579, 0);
		}

		public static string TableKind()
		{
			return Cache[23698] ?? DecodeString(23698, 791579, 0);
		}

		public static string TableNotePrefix()
		{
			return Cache[23699] ?? DecodeString(23699, 791579, 0);
		}

		public static string TablePrefixText()
		{
			return Cache[23700] ?? DecodeString(23700, 791579, 0);
		}

		public static string TableRowsMissing()
		{
			return Cache[23701] ?? DecodeString(23701, 791579, 0);
		}

		public static string TableRowsPresent()
		{
			return Cache[23702] ?? DecodeString(23702, 791579, 0);
		}

		public static string TablesLabel()
		{
			return Cache[23703] ?? DecodeString(23703, 791579, 0);
		}

		public static string TablesPlacedMessage()
		{
			return Cache[23704] ?? DecodeString(23704, 791579, 0);
		}

		public static string TablesPrefix()
		{
			return Cache[23705] ?? DecodeString(23705, 791579, 0);
		}

		public static string TagFirstPart()
		{
			return Cache[23706] ?? DecodeString(23706, 791579, 0);
		}

		public static string TagLabel()
		{
			return Cache[23707] ?? DecodeString(23707, 791579, 0);
		}

		public static string TagLengthPrefix()
		{
			return Cache[23708] ?? DecodeString(23708, 791579, 0);
		}

		public static string TagMismatch()
		{
			return Cache[23709] ?? DecodeString(23709, 791579, 0);
		}

		public static string TagSecondPart()
		{
			return Cache[23710] ?? DecodeString(23710, 791579, 0);
		}

		public static string TailAmpacitySeparator()
		{
			return Cache[23711] ?? DecodeString(23711, 791579, 0);
		}

		public static string TailReasonSeparator()
		{
			return Cache[23712] ?? DecodeString(23712, 791579, 0);
		}

		public static string TailSeparator()
		{
			return Cache[23713] ?? DecodeString(23713, 791579, 0);
		}

		public static string TakenEnd()
		{
			return Cache[23714] ?? DecodeString(23714, 791579, 0);
		}

		public static string TakenStart()
		{
			return Cache[23715] ?? DecodeString(23715, 791579, 0);
		}

		public static string TapeWidthKey()
		{
			return Cache[23716] ?? DecodeString(23716, 791579, 0);
		}

		public static string TapeWorkSuffix()
		{
			return Cache[23717] ?? DecodeString(23717, 791579, 0);
		}

		public static string TargetKey()
		{
			return Cache[23718] ?? DecodeString(23718, 791579, 0);
		}

		public static string TargetLineEnvVar()
		{
			return Cache[23719] ?? DecodeString(23719, 791579, 0);
		}

		public static string TargetSeparatorText()
		{
			return Cache[23720] ?? DecodeString(23720, 791579, 0);
		}

		public static string Tc()
		{
			return Cache[23721] ?? DecodeString(23721, 791579, 0);
		}

		public static string TempEnvVar()
		{
			return Cache[23722] ?? DecodeString(23722, 791579, 0);
		}

		public static string TempVariable()
		{
			return Cache[23723] ?? DecodeString(23723, 791579, 0);
		}

		public static string TerminalEnclosureName()
		{
			return Cache[23724] ?? DecodeString(23724, 791579, 0);
		}

		public static string TerminalKitName()
		{
			return Cache[23725] ?? DecodeString(23725, 791579, 0);
		}

		public static string TerminalPoleNumber()
		{
			return Cache[23726] ?? DecodeString(23726, 791579, 0);
		}

		public static string TerminationKitCode()
		{
			return Cache[23727] ?? DecodeString(23727, 791579, 0);
		}

		public static string TestEntryGround()
		{
			return Cache[23728] ?? DecodeString(23728, 791579, 0);
		}

		public static string TestFailed()
		{
			return Cache[23729] ?? DecodeString(23729, 791579, 0);
		}

		public static string TestGroup()
		{
			return Cache[23730] ?? DecodeString(23730, 791579, 0);
		}

		public static string TestKerbKind()
		{
			return Cache[23731] ?? DecodeString(23731, 791579, 0);
		}

		public static string TestKerbName()
		{
			return Cache[23732] ?? DecodeString(23732, 791579, 0);
		}

		public static string TestKerbNote()
		{
			return Cache[23733] ?? DecodeString(23733, 791579, 0);
		}

		public static string TestLineFirst()
		{
			return Cache[23734] ?? DecodeString(23734, 791579, 0);
		}

		public static string TestLineName()
		{
			return Cache[23735] ?? DecodeString(23735, 791579, 0);
		}

		public static string TestLineSecond()
		{
			return Cache[23736] ?? DecodeString(23736, 791579, 0);
		}

		public static string TestPassed()
		{
			return Cache[23737] ?? DecodeString(23737, 791579, 0);
		}

		public static string TestPoleBracket()
		{
			return Cache[23738] ?? DecodeString(23738, 791579, 0);
		}

		public static string TestPoleSeries()
		{
			return Cache[23739] ?? DecodeString(23739, 791579, 0);
		}

		public static string TestSubstationName()
		{
			return Cache[23740] ?? DecodeString(23740, 791579, 0);
		}

		public static string TestTpName()
		{
			return Cache[23741] ?? DecodeString(23741, 791579, 0);
		}

		public static string Text()
		{
			return Cache[23742] ?? DecodeString(23742, 791579, 0);
		}

		public static string TextBlockLabelPrefix()
		{
			return Cache[23743] ?? DecodeString(23743, 791579, 0);
		}

		public static string TextBoundsMode()
		{
			return Cache[23744] ?? DecodeString(23744, 791579, 0);
		}

		public static string TextCountLabel()
		{
			return Cache[23745] ?? DecodeString(23745, 791579, 0);
		}

		public static string TextHeightLabel()
		{
			return Cache[23746] ?? DecodeString(23746, 791579, 0);
		}

		public static string TextHeightLabel2()
		{
			return Cache[23747] ?? DecodeString(23747, 791579, 0);
		}

		public static string TextKindTag()
		{
			return Cache[23748] ?? DecodeString(23748, 791579, 0);
		}

		public static string TextLabel()
		{
			return Cache[23749] ?? DecodeString(23749, 791579, 0);
		}

		public static string TextLabelKind()
		{
			return Cache[23750] ?? DecodeString(23750, 791579, 0);
		}

		public static string TextListLabel()
		{
			return Cache[23751] ?? DecodeString(23751, 791579, 0);
		}

		public static string TextListSeparator()
		{
			return Cache[23752] ?? DecodeString(23752, 791579, 0);
		}

		public static string ThermalNameJoin()
		{
			return Cache[23753] ?? DecodeString(23753, 791579, 0);
		}

		public static string ThermalNameSuffix()
		{
			return Cache[23754] ?? DecodeString(23754, 791579, 0);
		}

		public static string ThermalSourceSuffix()
		{
			return Cache[23755] ?? DecodeString(23755, 791579, 0);
		}

		public static string ThirdLabelSuffix()
		{
			return Cache[23756] ?? DecodeString(23756, 791579, 0);
		}

		public static string ThreePhase()
		{
			return Cache[23757] ?? DecodeString(23757, 791579, 0);
		}

		public static string ThreePhaseRule()
		{
			return Cache[23758] ?? DecodeString(23758, 791579, 0);
		}

		public static string ThreePhaseSourceNote()
		{
			return Cache[23759] ?? DecodeString(23759, 791579, 0);
		}

		public static string ThreePhaseText()
		{
			return Cache[23760] ?? DecodeString(23760, 791579, 0);
		}

		public static string ThreePhaseWhere()
		{
			return Cache[23761] ?? DecodeString(23761, 791579, 0);
		}

		public static string ThroughInputDone()
		{
			return Cache[23762] ?? DecodeString(23762, 791579, 0);
		}

		public static string ThroughInputPrefix()
		{
			return Cache[23763] ?? DecodeString(23763, 791579, 0);
		}

		public static string ThroughInputSuffix()
		{
			return Cache[23764] ?? DecodeString(23764, 791579, 0);
		}

		public static string TidyCommandTitle()
		{
			return Cache[23765] ?? DecodeString(23765, 791579, 0);
		}

		public static string TidyInfo()
		{
			return Cache[23766] ?? DecodeString(23766, 791579, 0);
		}

		public static string TidyIntro()
		{
			return Cache[23767] ?? DecodeString(23767, 791579, 0);
		}

		public static string TidyMovedPart()
		{
			return Cache[23768] ?? DecodeString(23768, 791579, 0);
		}

		public static string TidyNamePart()
		{
			return Cache[23769] ?? DecodeString(23769, 791579, 0);
		}

		public static string TidyShiftPart()
		{
			return Cache[23770] ?? DecodeString(23770, 791579, 0);
		}

		public static string TidyTitle()
		{
			return Cache[23771] ?? DecodeString(23771, 791579, 0);
		}

		public static string TightGapLog()
		{
			return Cache[23772] ?? DecodeString(23772, 791579, 0);
		}

		public static string TightGroupEnd()
		{
			return Cache[23773] ?? DecodeString(23773, 791579, 0);
		}

		public static string TightGroupKeyPrefix()
		{
			return Cache[23774] ?? DecodeString(23774, 791579, 0);
		}

		public static string TightGroupNeed()
		{
			return Cache[23775] ?? DecodeString(23775, 791579, 0);
		}

		public static string TightGroupSource()
		{
			return Cache[23776] ?? DecodeString(23776, 791579, 0);
		}

		public static string TightGroupStart()
		{
			return Cache[23777] ?? DecodeString(23777, 791579, 0);
		}

		public static string TightUnit()
		{
			return Cache[23778] ?? DecodeString(23778, 791579, 0);
		}

		public static string TipFieldLabel()
		{
			return Cache[23779] ?? DecodeString(23779, 791579, 0);
		}

		public static string TipXKey()
		{
			return Cache[23780] ?? DecodeString(23780, 791579, 0);
		}

		public static string TipYKey()
		{
			return Cache[23781] ?? DecodeString(23781, 791579, 0);
		}

		public static string Title()
		{
			return Cache[23782] ?? DecodeString(23782, 791579, 0);
		}

		public static string TitleKey()
		{
			return Cache[23783] ?? DecodeString(23783, 791579, 0);
		}

		public static string TitleMismatchPrefix()
		{
			return Cache[23784] ?? DecodeString(23784, 791579, 0);
		}

		public static string TitleMismatchSeparator()
		{
			return Cache[23785] ?? DecodeString(23785, 791579, 0);
		}

		public static string TitlePrefix()
		{
			return Cache[23786] ?? DecodeString(23786, 791579, 0);
		}

		public static string TitleSeparator()
		{
			return Cache[23787] ?? DecodeString(23787, 791579, 0);
		}

		public static string Tj()
		{
			return Cache[23788] ?? DecodeString(23788, 791579, 0);
		}

		public static string TkLabelAppName()
		{
			return Cache[23789] ?? DecodeString(23789, 791579, 0);
		}

		public static string TkLabelKind()
		{
			return Cache[23790] ?? DecodeString(23790, 791579, 0);
		}

		public static string TkLabelLayer()
		{
			return Cache[23791] ?? DecodeString(23791, 791579, 0);
		}

		public static string TkNumberCommandName()
		{
			return Cache[23792] ?? DecodeString(23792, 791579, 0);
		}

		public static string Tn()
		{
			return Cache[23793] ?? DecodeString(23793, 791579, 0);
		}

		public static string ToFeederMeasured()
		{
			return Cache[23794] ?? DecodeString(23794, 791579, 0);
		}

		public static string ToNewSectionType()
		{
			return Cache[23795] ?? DecodeString(23795, 791579, 0);
		}

		public static string ToPlanError()
		{
			return Cache[23796] ?? DecodeString(23796, 791579, 0);
		}

		public static string ToPointHint()
		{
			return Cache[23797] ?? DecodeString(23797, 791579, 0);
		}

		public static string ToPoleSeparator()
		{
			return Cache[23798] ?? DecodeString(23798, 791579, 0);
		}

		public static string TogetherDialogTitle()
		{
			return Cache[23799] ?? DecodeString(23799, 791579, 0);
		}

		public static string TogetherHeadCells()
		{
			return Cache[23800] ?? DecodeString(23800, 791579, 0);
		}

		public static string TogetherHeadMiddle()
		{
			return Cache[23801] ?? DecodeString(23801, 791579, 0);
		}

		public static string TogetherHeadReasons()
		{
			return Cache[23802] ?? DecodeString(23802, 791579, 0);
		}

		public static string TogetherHeadTail()
		{
			return Cache[23803] ?? DecodeString(23803, 791579, 0);
		}

		public static string TogetherNoteEnd()
		{
			return Cache[23804] ?? DecodeString(23804, 791579, 0);
		}

		public static string TogetherNoteOptionsPrefix()
		{
			return Cache[23805] ?? DecodeString(23805, 791579, 0);
		}

		public static string TogetherOption1()
		{
			return Cache[23806] ?? DecodeString(23806, 791579, 0);
		}

		public static string TogetherOption2()
		{
			return Cache[23807] ?? DecodeString(23807, 791579, 0);
		}

		public static string TogetherOption3()
		{
			return Cache[23808] ?? DecodeString(23808, 791579, 0);
		}

		public static string TogetherRule()
		{
			return Cache[23809] ?? DecodeString(23809, 791579, 0);
		}

		public static string TooFewLinesPrefix()
		{
			return Cache[23810] ?? DecodeString(23810, 791579, 0);
		}

		public static string TooFewSetsIssue()
		{
			return Cache[23811] ?? DecodeString(23811, 791579, 0);
		}

		public static string TooFewTrenchKeysLead()
		{
			return Cache[23812] ?? DecodeString(23812, 791579, 0);
		}

		public static string TooFewTrenchKeysTail()
		{
			return Cache[23813] ?? DecodeString(23813, 791579, 0);
		}

		public static string TooLongMark()
		{
			return Cache[23814] ?? DecodeString(23814, 791579, 0);
		}

		public static string TooManyCablesMiddle()
		{
			return Cache[23815] ?? DecodeString(23815, 791579, 0);
		}

		public static string TooManyCablesPrefix()
		{
			return Cache[23816] ?? DecodeString(23816, 791579, 0);
		}

		public static string TooManyCablesSuffix()
		{
			return Cache[23817] ?? DecodeString(23817, 791579, 0);
		}

		public static string TooManyPolesPicked()
		{
			return Cache[23818] ?? DecodeString(23818, 791579, 0);
		}

		public static string TopWidthSuffix()
		{
			return Cache[23819] ?? DecodeString(23819, 791579, 0);
		}

		public static string TotalPrefix()
		{
			return Cache[23820] ?? DecodeString(23820, 791579, 0);
		}

		public static string TotalRowsEnd()
		{
			return Cache[23821] ?? DecodeString(23821, 791579, 0);
		}

		public static string TotalRowsMiddle()
		{
			return Cache[23822] ?? DecodeString(23822, 791579, 0);
		}

		public static string TouchBetween()
		{
			return Cache[23823] ?? DecodeString(23823, 791579, 0);
		}

		public static string TouchLength()
		{
			return Cache[23824] ?? DecodeString(23824, 791579, 0);
		}

		public static string TouchPrefix()
		{
			return Cache[23825] ?? DecodeString(23825, 791579, 0);
		}

		public static string TpKind()
		{
			return Cache[23826] ?? DecodeString(23826, 791579, 0);
		}

		public static string TpPickPrompt()
		{
			return Cache[23827] ?? DecodeString(23827, 791579, 0);
		}

		public static string TpSeparator()
		{
			return Cache[23828] ?? DecodeString(23828, 791579, 0);
		}

		public static string TpSummaryEnd()
		{
			return Cache[23829] ?? DecodeString(23829, 791579, 0);
		}

		public static string TpSummaryGapList()
		{
			return Cache[23830] ?? DecodeString(23830, 791579, 0);
		}

		public static string TpSummaryGaps()
		{
			return Cache[23831] ?? DecodeString(23831, 791579, 0);
		}

		public static string TpSummaryRebuild()
		{
			return Cache[23832] ?? DecodeString(23832, 791579, 0);
		}

		public static string TpSummaryRebuilt()
		{
			return Cache[23833] ?? DecodeString(23833, 791579, 0);
		}

		public static string TpSummaryStart()
		{
			return Cache[23834] ?? DecodeString(23834, 791579, 0);
		}

		public static string Tq()
		{
			return Cache[23835] ?? DecodeString(23835, 791579, 0);
		}

		public static string TransformerFailPart()
		{
			return Cache[23836] ?? DecodeString(23836, 791579, 0);
		}

		public static string TransformerFailPrefix()
		{
			return Cache[23837] ?? DecodeString(23837, 791579, 0);
		}

		public static string TransformerLoadPart()
		{
			return Cache[23838] ?? DecodeString(23838, 791579, 0);
		}

		public static string TransformerOverloadPart()
		{
			return Cache[23839] ?? DecodeString(23839, 791579, 0);
		}

		public static string TransformerPercentPart()
		{
			return Cache[23840] ?? DecodeString(23840, 791579, 0);
		}

		public static string TransformerPrefix()
		{
			return Cache[23841] ?? DecodeString(23841, 791579, 0);
		}

		public static string TransformerSectionPart()
		{
			return Cache[23842] ?? DecodeString(23842, 791579, 0);
		}

		public static string TransformerType()
		{
			return Cache[23843] ?? DecodeString(23843, 791579, 0);
		}

		public static string TrenchAlong()
		{
			return Cache[23844] ?? DecodeString(23844, 791579, 0);
		}

		public static string TrenchCaptionClose()
		{
			return Cache[23845] ?? DecodeString(23845, 791579, 0);
		}

		public static string TrenchCaptionCloseShort()
		{
			return Cache[23846] ?? DecodeString(23846, 791579, 0);
		}

		public static string TrenchCaptionCount()
		{
			return Cache[23847] ?? DecodeString(23847, 791579, 0);
		}

		public static string TrenchCaptionOpen()
		{
			return Cache[23848] ?? DecodeString(23848, 791579, 0);
		}

		public static string TrenchCountSeparator()
		{
			return Cache[23849] ?? DecodeString(23849, 791579, 0);
		}

		public static string TrenchEmptySuffix()
		{
			return Cache[23850] ?? DecodeString(23850, 791579, 0);
		}

		public static string TrenchErasedSuffix()
		{
			return Cache[23851] ?? DecodeString(23851, 791579, 0);
		}

		public static string TrenchIdLabel()
		{
			return Cache[23852] ?? DecodeString(23852, 791579, 0);
		}

		public static string TrenchIdPrefix()
		{
			return Cache[23853] ?? DecodeString(23853, 791579, 0);
		}

		public static string TrenchKeyPrefix()
		{
			return Cache[23854] ?? DecodeString(23854, 791579, 0);
		}

		public static string TrenchKeysCountLead()
		{
			return Cache[23855] ?? DecodeString(23855, 791579, 0);
		}

		public static string TrenchKind()
		{
			return Cache[23856] ?? DecodeString(23856, 791579, 0);
		}

		public static string TrenchLabelSeparator()
		{
			return Cache[23857] ?? DecodeString(23857, 791579, 0);
		}

		public static string TrenchLengthLead()
		{
			return Cache[23858] ?? DecodeString(23858, 791579, 0);
		}

		public static string TrenchLengthSuffix()
		{
			return Cache[23859] ?? DecodeString(23859, 791579, 0);
		}

		public static string TrenchLengthTail()
		{
			return Cache[23860] ?? DecodeString(23860, 791579, 0);
		}

		public static string TrenchLinkKey()
		{
			return Cache[23861] ?? DecodeString(23861, 791579, 0);
		}

		public static string TrenchListEnd()
		{
			return Cache[23862] ?? DecodeString(23862, 791579, 0);
		}

		public static string TrenchListStart()
		{
			return Cache[23863] ?? DecodeString(23863, 791579, 0);
		}

		public static string TrenchLogPrefix()
		{
			return Cache[23864] ?? DecodeString(23864, 791579, 0);
		}

		public static string TrenchMembersSeparator()
		{
			return Cache[23865] ?? DecodeString(23865, 791579, 0);
		}

		public static string TrenchMembersText()
		{
			return Cache[23866] ?? DecodeString(23866, 791579, 0);
		}

		public static string TrenchNameLabel()
		{
			return Cache[23867] ?? DecodeString(23867, 791579, 0);
		}

		public static string TrenchNamePrefix()
		{
			return Cache[23868] ?? DecodeString(23868, 791579, 0);
		}

		public static string TrenchNamedPrefix()
		{
			return Cache[23869] ?? DecodeString(23869, 791579, 0);
		}

		public static string TrenchPeerText()
		{
			return Cache[23870] ?? DecodeString(23870, 791579, 0);
		}

		public static string TrenchPrefix()
		{
			return Cache[23871] ?? DecodeString(23871, 791579, 0);
		}

		public static string TrenchPrefixText()
		{
			return Cache[23872] ?? DecodeString(23872, 791579, 0);
		}

		public static string TrenchProbeLead()
		{
			return Cache[23873] ?? DecodeString(23873, 791579, 0);
		}

		public static string TrenchRemovedEnd()
		{
			return Cache[23874] ?? DecodeString(23874, 791579, 0);
		}

		public static string TrenchRemovedPart()
		{
			return Cache[23875] ?? DecodeString(23875, 791579, 0);
		}

		public static string TrenchRemovedSuffix()
		{
			return Cache[23876] ?? DecodeString(23876, 791579, 0);
		}

		public static string TrenchRemovedWithEnd()
		{
			return Cache[23877] ?? DecodeString(23877, 791579, 0);
		}

		public static string TrenchRemovedWithPart()
		{
			return Cache[23878] ?? DecodeString(23878, 791579, 0);
		}

		public static string TrenchReportHeader()
		{
			return Cache[23879] ?? DecodeString(23879, 791579, 0);
		}

		public static string TrenchRowAtStation()
		{
			return Cache[23880] ?? DecodeString(23880, 791579, 0);
		}

		public static string TrenchRowCountNote()
		{
			return Cache[23881] ?? DecodeString(23881, 791579, 0);
		}

		public static string TrenchRowExpected()
		{
			return Cache[23882] ?? DecodeString(23882, 791579, 0);
		}

		public static string TrenchRowLabel()
		{
			return Cache[23883] ?? DecodeString(23883, 791579, 0);
		}

		public static string TrenchRowMismatchNote()
		{
			return Cache[23884] ?? DecodeString(23884, 791579, 0);
		}

		public static string TrenchRowMissingNote()
		{
			return Cache[23885] ?? DecodeString(23885, 791579, 0);
		}

		public static string TrenchSeparator()
		{
			return Cache[23886] ?? DecodeString(23886, 791579, 0);
		}

		public static string TrenchShownLabel()
		{
			return Cache[23887] ?? DecodeString(23887, 791579, 0);
		}

		public static string TrenchSplitEnd()
		{
			return Cache[23888] ?? DecodeString(23888, 791579, 0);
		}

		public static string TrenchSplitNewPart()
		{
			return Cache[23889] ?? DecodeString(23889, 791579, 0);
		}

		public static string TrenchSplitPart()
		{
			return Cache[23890] ?? DecodeString(23890, 791579, 0);
		}

		public static string TrenchStoreName()
		{
			return Cache[23891] ?? DecodeString(23891, 791579, 0);
		}

		public static string TrenchTrimEnd()
		{
			return Cache[23892] ?? DecodeString(23892, 791579, 0);
		}

		public static string TrenchTrimPart()
		{
			return Cache[23893] ?? DecodeString(23893, 791579, 0);
		}

		public static string TrenchTypeFallback()
		{
			return Cache[23894] ?? DecodeString(23894, 791579, 0);
		}

		public static string TrenchWithMembersSuffix()
		{
			return Cache[23895] ?? DecodeString(23895, 791579, 0);
		}

		public static string TrenchesName()
		{
			return Cache[23896] ?? DecodeString(23896, 791579, 0);
		}

		public static string TrenchesPrefixText()
		{
			return Cache[23897] ?? DecodeString(23897, 791579, 0);
		}

		public static string TripCheckSuffix()
		{
			return Cache[23898] ?? DecodeString(23898, 791579, 0);
		}

		public static string TripPrefix()
		{
			return Cache[23899] ?? DecodeString(23899, 791579, 0);
		}

		public static string TripSettingSuffix()
		{
			return Cache[23900] ?? DecodeString(23900, 791579, 0);
		}

		public static string TripTimeFormat()
		{
			return Cache[23901] ?? DecodeString(23901, 791579, 0);
		}

		public static string TripTimePrefix()
		{
			return Cache[23902] ?? DecodeString(23902, 791579, 0);
		}

		public static string TripleCircuit()
		{
			return Cache[23903] ?? DecodeString(23903, 791579, 0);
		}

		public static string TroublePoles()
		{
			return Cache[23904] ?? DecodeString(23904, 791579, 0);
		}

		public static string TurnAngleLabel()
		{
			return Cache[23905] ?? DecodeString(23905, 791579, 0);
		}

		public static string TurnAngleMid()
		{
			return Cache[23906] ?? DecodeString(23906, 791579, 0);
		}

		public static string TurnAngleSuffix()
		{
			return Cache[23907] ?? DecodeString(23907, 791579, 0);
		}

		public static string TurnFormat()
		{
			return Cache[23908] ?? DecodeString(23908, 791579, 0);
		}

		public static string TurnLockName()
		{
			return Cache[23909] ?? DecodeString(23909, 791579, 0);
		}

		public static string TurnPolePrefix()
		{
			return Cache[23910] ?? DecodeString(23910, 791579, 0);
		}

		public static string TurnRemovedShift()
		{
			return Cache[23911] ?? DecodeString(23911, 791579, 0);
		}

		public static string TwinLabel()
		{
			return Cache[23912] ?? DecodeString(23912, 791579, 0);
		}

		public static string TwinPartnerLabel()
		{
			return Cache[23913] ?? DecodeString(23913, 791579, 0);
		}

		public static string TwistCheckVariable()
		{
			return Cache[23914] ?? DecodeString(23914, 791579, 0);
		}

		public static string TxtDiagPicked()
		{
			return Cache[23915] ?? DecodeString(23915, 791579, 0);
		}

		public static string TxtP242()
		{
			return Cache[23916] ?? DecodeString(23916, 791579, 0);
		}

		public static string TypeKey()
		{
			return Cache[23917] ?? DecodeString(23917, 791579, 0);
		}

		public static string TypeNameKey()
		{
			return Cache[23918] ?? DecodeString(23918, 791579, 0);
		}

		public static string UC()
		{
			return Cache[23919] ?? DecodeString(23919, 791579, 0);
		}

		public static string UE()
		{
			return Cache[23920] ?? DecodeString(23920, 791579, 0);
		}

		public static string UG()
		{
			return Cache[23921] ?? DecodeString(23921, 791579, 0);
		}

		public static string UH()
		{
			return Cache[23922] ?? DecodeString(23922, 791579, 0);
		}

		public static string UL()
		{
			return Cache[23923] ?? DecodeString(23923, 791579, 0);
		}

		public static string UM()
		{
			return Cache[23924] ?? DecodeString(23924, 791579, 0);
		}

		public static string UO()
		{
			return Cache[23925] ?? DecodeString(23925, 791579, 0);
		}

		public static string US()
		{
			return Cache[23926] ?? DecodeString(23926, 791579, 0);
		}

		public static string UcsAngleLabel()
		{
			return Cache[23927] ?? DecodeString(23927, 791579, 0);
		}

		public static string UcsAngleReadError()
		{
			return Cache[23928] ?? DecodeString(23928, 791579, 0);
		}

		public static string Ud()
		{
			return Cache[23929] ?? DecodeString(23929, 791579, 0);
		}

		public static string Uh()
		{
			return Cache[23930] ?? DecodeString(23930, 791579, 0);
		}

		public static string UiErrorContext()
		{
			return Cache[23931] ?? DecodeString(23931, 791579, 0);
		}

		public static string UiErrorPrefix()
		{
			return Cache[23932] ?? DecodeString(23932, 791579, 0);
		}

		public static string UiHolesPoint()
		{
			return Cache[23933] ?? DecodeString(23933, 791579, 0);
		}

		public static string UnerasedTrace()
		{
			return Cache[23934] ?? DecodeString(23934, 791579, 0);
		}

		public static string UnexpectedVertexCount()
		{
			return Cache[23935] ?? DecodeString(23935, 791579, 0);
		}

		public static string UnfinishedMarkText()
		{
			return Cache[23936] ?? DecodeString(23936, 791579, 0);
		}

		public static string UnhiddenLabel()
		{
			return Cache[23937] ?? DecodeString(23937, 791579, 0);
		}

		public static string Unit()
		{
			return Cache[23938] ?? DecodeString(23938, 791579, 0);
		}

		public static string UnitLength()
		{
			return Cache[23939] ?? DecodeString(23939, 791579, 0);
		}

		public static string UnitM()
		{
			return Cache[23940] ?? DecodeString(23940, 791579, 0);
		}

		public static string UnitM3()
		{
			return Cache[23941] ?? DecodeString(23941, 791579, 0);
		}

		public static string UnitPiece()
		{
			return Cache[23942] ?? DecodeString(23942, 791579, 0);
		}

		public static string UnitSuffix()
		{
			return Cache[23943] ?? DecodeString(23943, 791579, 0);
		}

		public static string UnitSuffixText()
		{
			return Cache[23944] ?? DecodeString(23944, 791579, 0);
		}

		public static string UnitSupport()
		{
			return Cache[23945] ?? DecodeString(23945, 791579, 0);
		}

		public static string UnitsLabel()
		{
			return Cache[23946] ?? DecodeString(23946, 791579, 0);
		}

		public static string UnitsMeters()
		{
			return Cache[23947] ?? DecodeString(23947, 791579, 0);
		}

		public static string UnitsNotSet()
		{
			return Cache[23948] ?? DecodeString(23948, 791579, 0);
		}

		public static string UnitsOther()
		{
			return Cache[23949] ?? DecodeString(23949, 791579, 0);
		}

		public static string UnitsOverrideVar()
		{
			return Cache[23950] ?? DecodeString(23950, 791579, 0);
		}

		public static string UnitsPerMmLabel()
		{
			return Cache[23951] ?? DecodeString(23951, 791579, 0);
		}

		public static string UnknownCharText()
		{
			return Cache[23952] ?? DecodeString(23952, 791579, 0);
		}

		public static string UnknownCommand()
		{
			return Cache[23953] ?? DecodeString(23953, 791579, 0);
		}

		public static string UnknownInsulation()
		{
			return Cache[23954] ?? DecodeString(23954, 791579, 0);
		}

		public static string UnknownMarkMid()
		{
			return Cache[23955] ?? DecodeString(23955, 791579, 0);
		}

		public static string UnknownMarkPrefix()
		{
			return Cache[23956] ?? DecodeString(23956, 791579, 0);
		}

		public static string UnknownMarkSuffix()
		{
			return Cache[23957] ?? DecodeString(23957, 791579, 0);
		}

		public static string UnknownName()
		{
			return Cache[23958] ?? DecodeString(23958, 791579, 0);
		}

		public static string UnknownTypeCode()
		{
			return Cache[23959] ?? DecodeString(23959, 791579, 0);
		}

		public static string UnlicensedSuffix()
		{
			return Cache[23960] ?? DecodeString(23960, 791579, 0);
		}

		public static string UnlinkedPolesPrefix()
		{
			return Cache[23961] ?? DecodeString(23961, 791579, 0);
		}

		public static string UnlinkedPolesSuffix()
		{
			return Cache[23962] ?? DecodeString(23962, 791579, 0);
		}

		public static string UnlockAllCommand()
		{
			return Cache[23963] ?? DecodeString(23963, 791579, 0);
		}

		public static string UnlockAllDonePrefix()
		{
			return Cache[23964] ?? DecodeString(23964, 791579, 0);
		}

		public static string UnlockAllDoneSuffix()
		{
			return Cache[23965] ?? DecodeString(23965, 791579, 0);
		}

		public static string UnlockAllNone()
		{
			return Cache[23966] ?? DecodeString(23966, 791579, 0);
		}

		public static string UnlockMarkCommand()
		{
			return Cache[23967] ?? DecodeString(23967, 791579, 0);
		}

		public static string UnlockPlaceCommand()
		{
			return Cache[23968] ?? DecodeString(23968, 791579, 0);
		}

		public static string UnmanagedSameLabel()
		{
			return Cache[23969] ?? DecodeString(23969, 791579, 0);
		}

		public static string UnnamedLine()
		{
			return Cache[23970] ?? DecodeString(23970, 791579, 0);
		}

		public static string UnnamedText()
		{
			return Cache[23971] ?? DecodeString(23971, 791579, 0);
		}

		public static string UnnamedVru()
		{
			return Cache[23972] ?? DecodeString(23972, 791579, 0);
		}

		public static string UnpairedNote()
		{
			return Cache[23973] ?? DecodeString(23973, 791579, 0);
		}

		public static string UnsupportedEnd()
		{
			return Cache[23974] ?? DecodeString(23974, 791579, 0);
		}

		public static string UnsupportedStart()
		{
			return Cache[23975] ?? DecodeString(23975, 791579, 0);
		}

		public static string UnusedKeyPrefix()
		{
			return Cache[23976] ?? DecodeString(23976, 791579, 0);
		}

		public static string UnzCheckClose()
		{
			return Cache[23977] ?? DecodeString(23977, 791579, 0);
		}

		public static string UnzCheckSuffix()
		{
			return Cache[23978] ?? DecodeString(23978, 791579, 0);
		}

		public static string UnzName()
		{
			return Cache[23979] ?? DecodeString(23979, 791579, 0);
		}

		public static string UnzPrefix()
		{
			return Cache[23980] ?? DecodeString(23980, 791579, 0);
		}

		public static string UnzRatingClose()
		{
			return Cache[23981] ?? DecodeString(23981, 791579, 0);
		}

		public static string UnzRatingOpen()
		{
			return Cache[23982] ?? DecodeString(23982, 791579, 0);
		}

		public static string Up()
		{
			return Cache[23983] ?? DecodeString(23983, 791579, 0);
		}

		public static string UpdateErrorContext()
		{
			return Cache[23984] ?? DecodeString(23984, 791579, 0);
		}

		public static string UpdateErrorPrefix()
		{
			return Cache[23985] ?? DecodeString(23985, 791579, 0);
		}

		public static string UpdateKeyPrefix()
		{
			return Cache[23986] ?? DecodeString(23986, 791579, 0);
		}

		public static string UpdatedPrefix()
		{
			return Cache[23987] ?? DecodeString(23987, 791579, 0);
		}

		public static string UpdatedRowsMiddle()
		{
			return Cache[23988] ?? DecodeString(23988, 791579, 0);
		}

		public static string UpdatedRowsPrefix()
		{
			return Cache[23989] ?? DecodeString(23989, 791579, 0);
		}

		public static string UpdatedSuffix()
		{
			return Cache[23990] ?? DecodeString(23990, 791579, 0);
		}

		public static string UpperMode()
		{
			return Cache[23991] ?? DecodeString(23991, 791579, 0);
		}

		public static string Ur()
		{
			return Cache[23992] ?? DecodeString(23992, 791579, 0);
		}

		public static string UsageCaption()
		{
			return Cache[23993] ?? DecodeString(23993, 791579, 0);
		}

		public static string UsageTail()
		{
			return Cache[23994] ?? DecodeString(23994, 791579, 0);
		}

		public static string UsedSupplies()
		{
			return Cache[23995] ?? DecodeString(23995, 791579, 0);
		}

		public static string UserVariableName()
		{
			return Cache[23996] ?? DecodeString(23996, 791579, 0);
		}

		public static string Uu()
		{
			return Cache[23997] ?? DecodeString(23997, 791579, 0);
		}

		public static string Uv()
		{
			return Cache[23998] ?? DecodeString(23998, 791579, 0);
		}

		public static string Uw()
		{
			return Cache[23999] ?? DecodeString(23999, 791579, 0);
		}

		public static string VA()
		{
			return Cache[24000] ?? DecodeString(24000, 791579, 0);
		}

		public static string VB()
		{
			return Cache[24001] ?? DecodeString(24001, 791579, 0);
		}

		public static string VC()
		{
			return Cache[24002] ?? DecodeString(24002, 791579, 0);
		}

		public static string VD()
		{
			return Cache[24003] ?? DecodeString(24003, 791579, 0);
		}

		public static string VE()
		{
			return Cache[24004] ?? DecodeString(24004, 791579, 0);
		}

		public static string VF()
		{
			return Cache[24005] ?? DecodeString(24005, 791579, 0);
		}

		public static string VG()
		{
			return Cache[24006] ?? DecodeString(24006, 791579, 0);
		}

		public static string VH()
		{
			return Cache[24007] ?? DecodeString(24007, 791579, 0);
		}

		public static string VI()
		{
			return Cache[24008] ?? DecodeString(24008, 791579, 0);
		}

		public static string VJ()
		{
			return Cache[24009] ?? DecodeString(24009, 791579, 0);
		}

		public static string VK()
		{
			return Cache[24010] ?? DecodeString(24010, 791579, 0);
		}

		public static string VL()
		{
			return Cache[24011] ?? DecodeString(24011, 791579, 0);
		}

		public static string VM()
		{
			return Cache[24012] ?? DecodeString(24012, 791579, 0);
		}

		public static string VN()
		{
			return Cache[24013] ?? DecodeString(24013, 791579, 0);
		}

		public static string VO()
		{
			return Cache[24014] ?? DecodeString(24014, 791579, 0);
		}

		public static string VP()
		{
			return Cache[24015] ?? DecodeString(24015, 791579, 0);
		}

		public static string VQ()
		{
			return Cache[24016] ?? DecodeString(24016, 791579, 0);
		}

		public static string VR()
		{
			return Cache[24017] ?? DecodeString(24017, 791579, 0);
		}

		public static string VS()
		{
			return Cache[24018] ?? DecodeString(24018, 791579, 0);
		}

		public static string VT()
		{
			return Cache[24019] ?? DecodeString(24019, 791579, 0);
		}

		public static string VU()
		{
			return Cache[24020] ?? DecodeString(24020, 791579, 0);
		}

		public static string VV()
		{
			return Cache[24021] ?? DecodeString(24021, 791579, 0);
		}

		public static string VW()
		{
			return Cache[24022] ?? DecodeString(24022, 791579, 0);
		}

		public static string VX()
		{
			return Cache[24023] ?? DecodeString(24023, 791579, 0);
		}

		public static string VY()
		{
			return Cache[24024] ?? DecodeString(24024, 791579, 0);
		}

		public static string VZ()
		{
			return Cache[24025] ?? DecodeString(24025, 791579, 0);
		}

		public static string Va()
		{
			return Cache[24026] ?? DecodeString(24026, 791579, 0);
		}

		public static string ValidationFailedLead()
		{
			return Cache[24027] ?? DecodeString(24027, 791579, 0);
		}

		public static string ValidationSummaryLead()
		{
			return Cache[24028] ?? DecodeString(24028, 791579, 0);
		}

		public static string ValueArrow()
		{
			return Cache[24029] ?? DecodeString(24029, 791579, 0);
		}

		public static string ValueFormat()
		{
			return Cache[24030] ?? DecodeString(24030, 791579, 0);
		}

		public static string ValueNone()
		{
			return Cache[24031] ?? DecodeString(24031, 791579, 0);
		}

		public static string ValueSeparator()
		{
			return Cache[24032] ?? DecodeString(24032, 791579, 0);
		}

		public static string Vb()
		{
			return Cache[24033] ?? DecodeString(24033, 791579, 0);
		}

		public static string Vc()
		{
			return Cache[24034] ?? DecodeString(24034, 791579, 0);
		}

		public static string VcPrefix()
		{
			return Cache[24035] ?? DecodeString(24035, 791579, 0);
		}

		public static string Vd()
		{
			return Cache[24036] ?? DecodeString(24036, 791579, 0);
		}

		public static string Ve()
		{
			return Cache[24037] ?? DecodeString(24037, 791579, 0);
		}

		public static string VertexHashKey()
		{
			return Cache[24038] ?? DecodeString(24038, 791579, 0);
		}

		public static string VerticalMarginLabel()
		{
			return Cache[24039] ?? DecodeString(24039, 791579, 0);
		}

		public static string Vf()
		{
			return Cache[24040] ?? DecodeString(24040, 791579, 0);
		}

		public static string Vg()
		{
			return Cache[24041] ?? DecodeString(24041, 791579, 0);
		}

		public static string Vh()
		{
			return Cache[24042] ?? DecodeString(24042, 791579, 0);
		}

		public static string Vi()
		{
			return Cache[24043] ?? DecodeString(24043, 791579, 0);
		}

		public static string ViaPole()
		{
			return Cache[24044] ?? DecodeString(24044, 791579, 0);
		}

		public static string ViewAngleReadError()
		{
			return Cache[24045] ?? DecodeString(24045, 791579, 0);
		}

		public static string ViewAngleVariable()
		{
			return Cache[24046] ?? DecodeString(24046, 791579, 0);
		}

		public static string ViewKey()
		{
			return Cache[24047] ?? DecodeString(24047, 791579, 0);
		}

		public static string ViewportClassDxf()
		{
			return Cache[24048] ?? DecodeString(24048, 791579, 0);
		}

		public static string Vj()
		{
			return Cache[24049] ?? DecodeString(24049, 791579, 0);
		}

		public static string Vk()
		{
			return Cache[24050] ?? DecodeString(24050, 791579, 0);
		}

		public static string Vl()
		{
			return Cache[24051] ?? DecodeString(24051, 791579, 0);
		}

		public static string VliSectionTitle()
		{
			return Cache[24052] ?? DecodeString(24052, 791579, 0);
		}

		public static string Vm()
		{
			return Cache[24053] ?? DecodeString(24053, 791579, 0);
		}

		public static string Vn()
		{
			return Cache[24054] ?? DecodeString(24054, 791579, 0);
		}

		public static string Vo()
		{
			return Cache[24055] ?? DecodeString(24055, 791579, 0);
		}

		public static string VoltageDropPrefix()
		{
			return Cache[24056] ?? DecodeString(24056, 791579, 0);
		}

		public static string VoltageFormat()
		{
			return Cache[24057] ?? DecodeString(24057, 791579, 0);
		}

		public static string VoltageLossRule()
		{
			return Cache[24058] ?? DecodeString(24058, 791579, 0);
		}

		public static string VoltageLossWhere()
		{
			return Cache[24059] ?? DecodeString(24059, 791579, 0);
		}

		public static string VoltageRule()
		{
			return Cache[24060] ?? DecodeString(24060, 791579, 0);
		}

		public static string VoltageSuffix()
		{
			return Cache[24061] ?? DecodeString(24061, 791579, 0);
		}

		public static string VoltageWhere()
		{
			return Cache[24062] ?? DecodeString(24062, 791579, 0);
		}

		public static string VolumeAfter()
		{
			return Cache[24063] ?? DecodeString(24063, 791579, 0);
		}

		public static string VolumeArrow()
		{
			return Cache[24064] ?? DecodeString(24064, 791579, 0);
		}

		public static string VolumeBefore()
		{
			return Cache[24065] ?? DecodeString(24065, 791579, 0);
		}

		public static string VolumeFormat()
		{
			return Cache[24066] ?? DecodeString(24066, 791579, 0);
		}

		public static string VolumesTitle()
		{
			return Cache[24067] ?? DecodeString(24067, 791579, 0);
		}

		public static string Vp()
		{
			return Cache[24068] ?? DecodeString(24068, 791579, 0);
		}

		public static string Vq()
		{
			return Cache[24069] ?? DecodeString(24069, 791579, 0);
		}

		public static string Vr()
		{
			return Cache[24070] ?? DecodeString(24070, 791579, 0);
		}

		public static string VruFromAlt()
		{
			return Cache[24071] ?? DecodeString(24071, 791579, 0);
		}

		public static string VruFromThird()
		{
			return Cache[24072] ?? DecodeString(24072, 791579, 0);
		}

		public static string VruFromYes()
		{
			return Cache[24073] ?? DecodeString(24073, 791579, 0);
		}

		public static string VruRecordSavedText()
		{
			return Cache[24074] ?? DecodeString(24074, 791579, 0);
		}

		public static string Vs()
		{
			return Cache[24075] ?? DecodeString(24075, 791579, 0);
		}

		public static string Vt()
		{
			return Cache[24076] ?? DecodeString(24076, 791579, 0);
		}

		public static string Vu()
		{
			return Cache[24077] ?? DecodeString(24077, 791579, 0);
		}

		public static string Vv()
		{
			return Cache[24078] ?? DecodeString(24078, 791579, 0);
		}

		public static string Vw()
		{
			return Cache[24079] ?? DecodeString(24079, 791579, 0);
		}

		public static string Vx()
		{
			return Cache[24080] ?? DecodeString(24080, 791579, 0);
		}

		public static string Vy()
		{
			return Cache[24081] ?? DecodeString(24081, 791579, 0);
		}

		public static string Vz()
		{
			return Cache[24082] ?? DecodeString(24082, 791579, 0);
		}

		public static string WA()
		{
			return Cache[24083] ?? DecodeString(24083, 791579, 0);
		}

		public static string WB()
		{
			return Cache[24084] ?? DecodeString(24084, 791579, 0);
		}

		public static string WC()
		{
			return Cache[24085] ?? DecodeString(24085, 791579, 0);
		}

		public static string WD()
		{
			return Cache[24086] ?? DecodeString(24086, 791579, 0);
		}

		public static string WE()
		{
			return Cache[24087] ?? DecodeString(24087, 791579, 0);
		}

		public static string WF()
		{
			return Cache[24088] ?? DecodeString(24088, 791579, 0);
		}

		public static string WO()
		{
			return Cache[24089] ?? DecodeString(24089, 791579, 0);
		}

		public static string WP()
		{
			return Cache[24090] ?? DecodeString(24090, 791579, 0);
		}

		public static string WQ()
		{
			return Cache[24091] ?? DecodeString(24091, 791579, 0);
		}

		public static string WR()
		{
			return Cache[24092] ?? DecodeString(24092, 791579, 0);
		}

		public static string WT()
		{
			return Cache[24093] ?? DecodeString(24093, 791579, 0);
		}

		public static string WZ()
		{
			return Cache[24094] ?? DecodeString(24094, 791579, 0);
		}

		public static string Wa()
		{
			return Cache[24095] ?? DecodeString(24095, 791579, 0);
		}

		public static string WalkBalDrawEmpty()
		{
			return Cache[24096] ?? DecodeString(24096, 791579, 0);
		}

		public static string WalkLine2()
		{
			return Cache[24097] ?? DecodeString(24097, 791579, 0);
		}

		public static string WalkLine3()
		{
			return Cache[24098] ?? DecodeString(24098, 791579, 0);
		}

		public static string WalkLine4()
		{
			return Cache[24099] ?? DecodeString(24099, 791579, 0);
		}

		public static string WalkLine5()
		{
			return Cache[24100] ?? DecodeString(24100, 791579, 0);
		}

		public static string WalkLine6()
		{
			return Cache[24101] ?? DecodeString(24101, 791579, 0);
		}

		public static string WalkLine7()
		{
			return Cache[24102] ?? DecodeString(24102, 791579, 0);
		}

		public static string WalkLine8()
		{
			return Cache[24103] ?? DecodeString(24103, 791579, 0);
		}

		public static string WarningKind()
		{
			return Cache[24104] ?? DecodeString(24104, 791579, 0);
		}

		public static string WarningPrefix()
		{
			return Cache[24105] ?? DecodeString(24105, 791579, 0);
		}

		public static string WarningRowLabel()
		{
			return Cache[24106] ?? DecodeString(24106, 791579, 0);
		}

		public static string WarningsHeader()
		{
			return Cache[24107] ?? DecodeString(24107, 791579, 0);
		}

		public static string WarningsPrefix()
		{
			return Cache[24108] ?? DecodeString(24108, 791579, 0);
		}

		public static string WarningsSeparator()
		{
			return Cache[24109] ?? DecodeString(24109, 791579, 0);
		}

		public static string WarningsSuffix()
		{
			return Cache[24110] ?? DecodeString(24110, 791579, 0);
		}

		public static string WatchedVariable1()
		{
			return Cache[24111] ?? DecodeString(24111, 791579, 0);
		}

		public static string WatchedVariable2()
		{
			return Cache[24112] ?? DecodeString(24112, 791579, 0);
		}

		public static string WatchedVariable3()
		{
			return Cache[24113] ?? DecodeString(24113, 791579, 0);
		}

		public static string WatchedVariable4()
		{
			return Cache[24114] ?? DecodeString(24114, 791579, 0);
		}

		public static string WatchedVariable5()
		{
			return Cache[24115] ?? DecodeString(24115, 791579, 0);
		}

		public static string WaterPipeKey()
		{
			return Cache[24116] ?? DecodeString(24116, 791579, 0);
		}

		public static string WattsSuffix()
		{
			return Cache[24117] ?? DecodeString(24117, 791579, 0);
		}

		public static string Wb()
		{
			return Cache[24118] ?? DecodeString(24118, 791579, 0);
		}

		public static string Wc()
		{
			return Cache[24119] ?? DecodeString(24119, 791579, 0);
		}

		public static string Wd()
		{
			return Cache[24120] ?? DecodeString(24120, 791579, 0);
		}

		public static string We()
		{
			return Cache[24121] ?? DecodeString(24121, 791579, 0);
		}

		public static string WeightsCaption()
		{
			return Cache[24122] ?? DecodeString(24122, 791579, 0);
		}

		public static string Wf()
		{
			return Cache[24123] ?? DecodeString(24123, 791579, 0);
		}

		public static string WholeFormat()
		{
			return Cache[24124] ?? DecodeString(24124, 791579, 0);
		}

		public static string WholeLineNote()
		{
			return Cache[24125] ?? DecodeString(24125, 791579, 0);
		}

		public static string Why()
		{
			return Cache[24126] ?? DecodeString(24126, 791579, 0);
		}

		public static string Wi()
		{
			return Cache[24127] ?? DecodeString(24127, 791579, 0);
		}

		public static string WideGapLog()
		{
			return Cache[24128] ?? DecodeString(24128, 791579, 0);
		}

		public static string WideMode()
		{
			return Cache[24129] ?? DecodeString(24129, 791579, 0);
		}

		public static string WideSuffix()
		{
			return Cache[24130] ?? DecodeString(24130, 791579, 0);
		}

		public static string WidenedByLabel()
		{
			return Cache[24131] ?? DecodeString(24131, 791579, 0);
		}

		public static string WidenedClose()
		{
			return Cache[24132] ?? DecodeString(24132, 791579, 0);
		}

		public static string WidenedEnd()
		{
			return Cache[24133] ?? DecodeString(24133, 791579, 0);
		}

		public static string WidenedMembersLabel()
		{
			return Cache[24134] ?? DecodeString(24134, 791579, 0);
		}

		public static string WidthFormat()
		{
			return Cache[24135] ?? DecodeString(24135, 791579, 0);
		}

		public static string WidthLabel()
		{
			return Cache[24136] ?? DecodeString(24136, 791579, 0);
		}

		public static string WidthPrefix()
		{
			return Cache[24137] ?? DecodeString(24137, 791579, 0);
		}

		public static string WidthRowLabel()
		{
			return Cache[24138] ?? DecodeString(24138, 791579, 0);
		}

		public static string WidthSeparator()
		{
			return Cache[24139] ?? DecodeString(24139, 791579, 0);
		}

		public static string WidthSuffix()
		{
			return Cache[24140] ?? DecodeString(24140, 791579, 0);
		}

		public static string WindPrefix()
		{
			return Cache[24141] ?? DecodeString(24141, 791579, 0);
		}

		public static string WindowPlacementContext()
		{
			return Cache[24142] ?? DecodeString(24142, 791579, 0);
		}

		public static string WireAfterUnmeasured()
		{
			return Cache[24143] ?? DecodeString(24143, 791579, 0);
		}

		public static string WireAllowableLabel()
		{
			return Cache[24144] ?? DecodeString(24144, 791579, 0);
		}

		public static string WirePrefix()
		{
			return Cache[24145] ?? DecodeString(24145, 791579, 0);
		}

		public static string WireR20Prefix()
		{
			return Cache[24146] ?? DecodeString(24146, 791579, 0);
		}

		public static string WireR90Label()
		{
			return Cache[24147] ?? DecodeString(24147, 791579, 0);
		}

		public static string WireR90Prefix()
		{
			return Cache[24148] ?? DecodeString(24148, 791579, 0);
		}

		public static string WireRow()
		{
			return Cache[24149] ?? DecodeString(24149, 791579, 0);
		}

		public static string WireRulePrefix()
		{
			return Cache[24150] ?? DecodeString(24150, 791579, 0);
		}

		public static string WireSectionPrefix()
		{
			return Cache[24151] ?? DecodeString(24151, 791579, 0);
		}

		public static string WireSectionRow()
		{
			return Cache[24152] ?? DecodeString(24152, 791579, 0);
		}

		public static string WireSeparator()
		{
			return Cache[24153] ?? DecodeString(24153, 791579, 0);
		}

		public static string WireTubeReferenceWorksCode()
		{
			return Cache[24154] ?? DecodeString(24154, 791579, 0);
		}

		public static string WireWhere()
		{
			return Cache[24155] ?? DecodeString(24155, 791579, 0);
		}

		public static string WireX0FourLabel()
		{
			return Cache[24156] ?? DecodeString(24156, 791579, 0);
		}

		public static string WireX0TwoLabel()
		{
			return Cache[24157] ?? DecodeString(24157, 791579, 0);
		}

		public static string WiresGroupTitle()
		{
			return Cache[24158] ?? DecodeString(24158, 791579, 0);
		}

		public static string WithinReach()
		{
			return Cache[24159] ?? DecodeString(24159, 791579, 0);
		}

		public static string Wn()
		{
			return Cache[24160] ?? DecodeString(24160, 791579, 0);
		}

		public static string WordSeparator()
		{
			return Cache[24161] ?? DecodeString(24161, 791579, 0);
		}

		public static string WorkCategory1()
		{
			return Cache[24162] ?? DecodeString(24162, 791579, 0);
		}

		public static string WorkCategory2()
		{
			return Cache[24163] ?? DecodeString(24163, 791579, 0);
		}

		public static string WorkCategory3()
		{
			return Cache[24164] ?? DecodeString(24164, 791579, 0);
		}

		public static string WorkKey()
		{
			return Cache[24165] ?? DecodeString(24165, 791579, 0);
		}

		public static string WorksAt()
		{
			return Cache[24166] ?? DecodeString(24166, 791579, 0);
		}

		public static string WorksHeight()
		{
			return Cache[24167] ?? DecodeString(24167, 791579, 0);
		}

		public static string WorksMode()
		{
			return Cache[24168] ?? DecodeString(24168, 791579, 0);
		}

		public static string WorksName()
		{
			return Cache[24169] ?? DecodeString(24169, 791579, 0);
		}

		public static string WorksPlaced()
		{
			return Cache[24170] ?? DecodeString(24170, 791579, 0);
		}

		public static string WorksPrefixText()
		{
			return Cache[24171] ?? DecodeString(24171, 791579, 0);
		}

		public static string WorksReportPrefix()
		{
			return Cache[24172] ?? DecodeString(24172, 791579, 0);
		}

		public static string WorksReportSuffix()
		{
			return Cache[24173] ?? DecodeString(24173, 791579, 0);
		}

		public static string WorksRowPrefix()
		{
			return Cache[24174] ?? DecodeString(24174, 791579, 0);
		}

		public static string WorksRows()
		{
			return Cache[24175] ?? DecodeString(24175, 791579, 0);
		}

		public static string WorksSheets()
		{
			return Cache[24176] ?? DecodeString(24176, 791579, 0);
		}

		public static string WorstAtText()
		{
			return Cache[24177] ?? DecodeString(24177, 791579, 0);
		}

		public static string Wp()
		{
			return Cache[24178] ?? DecodeString(24178, 791579, 0);
		}

		public static string Wq()
		{
			return Cache[24179] ?? DecodeString(24179, 791579, 0);
		}

		public static string Ws()
		{
			return Cache[24180] ?? DecodeString(24180, 791579, 0);
		}

		public static string XA()
		{
			return Cache[24181] ?? DecodeString(24181, 791579, 0);
		}

		public static string XB()
		{
			return Cache[24182] ?? DecodeString(24182, 791579, 0);
		}

		public static string XD()
		{
			return Cache[24183] ?? DecodeString(24183, 791579, 0);
		}

		public static string XI()
		{
			return Cache[24184] ?? DecodeString(24184, 791579, 0);
		}

		public static string XX()
		{
			return Cache[24185] ?? DecodeString(24185, 791579, 0);
		}

		public static string XZ()
		{
			return Cache[24186] ?? DecodeString(24186, 791579, 0);
		}

		public static string Xa()
		{
			return Cache[24187] ?? DecodeString(24187, 791579, 0);
		}

		public static string Xi()
		{
			return Cache[24188] ?? DecodeString(24188, 791579, 0);
		}

		public static string Xj()
		{
			return Cache[24189] ?? DecodeString(24189, 791579, 0);
		}

		public static string Xk()
		{
			return Cache[24190] ?? DecodeString(24190, 791579, 0);
		}

		public static string XoMarker()
		{
			return Cache[24191] ?? DecodeString(24191, 791579, 0);
		}

		public static string Xp()
		{
			return Cache[24192] ?? DecodeString(24192, 791579, 0);
		}

		public static string Xs()
		{
			return Cache[24193] ?? DecodeString(24193, 791579, 0);
		}

		public static string Xx()
		{
			return Cache[24194] ?? DecodeString(24194, 791579, 0);
		}

		public static string YB()
		{
			return Cache[24195] ?? DecodeString(24195, 791579, 0);
		}

		public static string YC()
		{
			return Cache[24196] ?? DecodeString(24196, 791579, 0);
		}

		public static string YG()
		{
			return Cache[24197] ?? DecodeString(24197, 791579, 0);
		}

		public static string YH()
		{
			return Cache[24198] ?? DecodeString(24198, 791579, 0);
		}

		public static string YI()
		{
			return Cache[24199] ?? DecodeString(24199, 791579, 0);
		}

		public static string YK()
		{
			return Cache[24200] ?? DecodeString(24200, 791579, 0);
		}

		public static string YL()
		{
			return Cache[24201] ?? DecodeString(24201, 791579, 0);
		}

		public static string YM()
		{
			return Cache[24202] ?? DecodeString(24202, 791579, 0);
		}

		public static string YN()
		{
			return Cache[24203] ?? DecodeString(24203, 791579, 0);
		}

		public static string YR()
		{
			return Cache[24204] ?? DecodeString(24204, 791579, 0);
		}

		public static string YRangeLabel()
		{
			return Cache[24205] ?? DecodeString(24205, 791579, 0);
		}

		public static string YT()
		{
			return Cache[24206] ?? DecodeString(24206, 791579, 0);
		}

		public static string YV()
		{
			return Cache[24207] ?? DecodeString(24207, 791579, 0);
		}

		public static string YW()
		{
			return Cache[24208] ?? DecodeString(24208, 791579, 0);
		}

		public static string YX()
		{
			return Cache[24209] ?? DecodeString(24209, 791579, 0);
		}

		public static string YZ()
		{
			return Cache[24210] ?? DecodeString(24210, 791579, 0);
		}

		public static string Ya()
		{
			return Cache[24211] ?? DecodeString(24211, 791579, 0);
		}

		public static string Yc()
		{
			return Cache[24212] ?? DecodeString(24212, 791579, 0);
		}

		public static string Yes()
		{
			return Cache[24213] ?? DecodeString(24213, 791579, 0);
		}

		public static string YesOption()
		{
			return Cache[24214] ?? DecodeString(24214, 791579, 0);
		}

		public static string YesText()
		{
			return Cache[24215] ?? DecodeString(24215, 791579, 0);
		}

		public static string Yg()
		{
			return Cache[24216] ?? DecodeString(24216, 791579, 0);
		}

		public static string Yi()
		{
			return Cache[24217] ?? DecodeString(24217, 791579, 0);
		}

		public static string Yj()
		{
			return Cache[24218] ?? DecodeString(24218, 791579, 0);
		}

		public static string Yk()
		{
			return Cache[24219] ?? DecodeString(24219, 791579, 0);
		}

		public static string Yl()
		{
			return Cache[24220] ?? DecodeString(24220, 791579, 0);
		}

		public static string Ym()
		{
			return Cache[24221] ?? DecodeString(24221, 791579, 0);
		}

		public static string Yw()
		{
			return Cache[24222] ?? DecodeString(24222, 791579, 0);
		}

		public static string ZF()
		{
			return Cache[24223] ?? DecodeString(24223, 791579, 0);
		}

		public static string ZJ()
		{
			return Cache[24224] ?? DecodeString(24224, 791579, 0);
		}

		public static string ZK()
		{
			return Cache[24225] ?? DecodeString(24225, 791579, 0);
		}

		public static string ZL()
		{
			return Cache[24226] ?? DecodeString(24226, 791579, 0);
		}

		public static string ZM()
		{
			return Cache[24227] ?? DecodeString(24227, 791579, 0);
		}

		public static string ZN()
		{
			return Cache[24228] ?? DecodeString(24228, 791579, 0);
		}

		public static string ZO()
		{
			return Cache[24229] ?? DecodeString(24229, 791579, 0);
		}

		public static string ZP()
		{
			return Cache[24230] ?? DecodeString(24230, 791579, 0);
		}

		public static string ZQ()
		{
			return Cache[24231] ?? DecodeString(24231, 791579, 0);
		}

		public static string ZR()
		{
			return Cache[24232] ?? DecodeString(24232, 791579, 0);
		}

		public static string ZS()
		{
			return Cache[24233] ?? DecodeString(24233, 791579, 0);
		}

		public static string ZT()
		{
			return Cache[24234] ?? DecodeString(24234, 791579, 0);
		}

		public static string ZU()
		{
			return Cache[24235] ?? DecodeString(24235, 791579, 0);
		}

		public static string ZV()
		{
			return Cache[24236] ?? DecodeString(24236, 791579, 0);
		}

		public static string ZW()
		{
			return Cache[24237] ?? DecodeString(24237, 791579, 0);
		}

		public static string ZX()
		{
			return Cache[24238] ?? DecodeString(24238, 791579, 0);
		}

		public static string ZY()
		{
			return Cache[24239] ?? DecodeString(24239, 791579, 0);
		}

		public static string ZZ()
		{
			return Cache[24240] ?? DecodeString(24240, 791579, 0);
		}

		public static string Ze()
		{
			return Cache[24241] ?? DecodeString(24241, 791579, 0);
		}

		public static string ZeroLengthLead()
		{
			return Cache[24242] ?? DecodeString(24242, 791579, 0);
		}

		public static string ZeroLengthTail()
		{
			return Cache[24243] ?? DecodeString(24243, 791579, 0);
		}

		public static string ZeroLevelSymbol()
		{
			return Cache[24244] ?? DecodeString(24244, 791579, 0);
		}

		public static string Zh()
		{
			return Cache[24245] ?? DecodeString(24245, 791579, 0);
		}

		public static string Zi()
		{
			return Cache[24246] ?? DecodeString(24246, 791579, 0);
		}

		public static string Zj()
		{
			return Cache[24247] ?? DecodeString(24247, 791579, 0);
		}

		public static string Zk()
		{
			return Cache[24248] ?? DecodeString(24248, 791579, 0);
		}

		public static string Zl()
		{
			return Cache[24249] ?? DecodeString(24249, 791579, 0);
		}

		public static string Zm()
		{
			return Cache[24250] ?? DecodeString(24250, 791579, 0);
		}

		public static string Zn()
		{
			return Cache[24251] ?? DecodeString(24251, 791579, 0);
		}

		public static string Zo()
		{
			return Cache[24252] ?? DecodeString(24252, 791579, 0);
		}

		public static string Zp()
		{
			return Cache[24253] ?? DecodeString(24253, 791579, 0);
		}

		public static string Zq()
		{
			return Cache[24254] ?? DecodeString(24254, 791579, 0);
		}

		public static string Zr()
		{
			return Cache[24255] ?? DecodeString(24255, 791579, 0);
		}

		public static string Zs()
		{
			return Cache[24256] ?? DecodeString(24256, 791579, 0);
		}

		public static string Zt()
		{
			return Cache[24257] ?? DecodeString(24257, 791579, 0);
		}

		public static string Zu()
		{
			return Cache[24258] ?? DecodeString(24258, 791579, 0);
		}

		public static string Zv()
		{
			return Cache[24259] ?? DecodeString(24259, 791579, 0);
		}

		public static string Zw()
		{
			return Cache[24260] ?? DecodeString(24260, 791579, 0);
		}

		public static string Zx()
		{
			return Cache[24261] ?? DecodeString(24261, 791579, 0);
		}

		public static string Zy()
		{
			return Cache[24262] ?? DecodeString(24262, 791579, 0);
		}

		public static string Zz()
		{
			return Cache[24263] ?? DecodeString(24263, 791579, 0);
		}

		public static string aAA()
		{
			return Cache[24264] ?? DecodeString(24264, 791579, 0);
		}

		public static string aAB()
		{
			return Cache[24265] ?? DecodeString(24265, 791579, 0);
		}

		public static string aAC()
		{
			return Cache[24266] ?? DecodeString(24266, 791579, 0);
		}

		public static string aAD()
		{
			return Cache[24267] ?? DecodeString(24267, 791579, 0);
		}

		public static string aAE()
		{
			return Cache[24268] ?? DecodeString(24268, 791579, 0);
		}

		public static string aAF()
		{
			return Cache[24269] ?? DecodeString(24269, 791579, 0);
		}

		public static string aAG()
		{
			return Cache[24270] ?? DecodeString(24270, 791579, 0);
		}

		public static string aAH()
		{
			return Cache[24271] ?? DecodeString(24271, 791579, 0);
		}

		public static string aAI()
		{
			return Cache[24272] ?? DecodeString(24272, 791579, 0);
		}

		public static string aAJ()
		{
			return Cache[24273] ?? DecodeString(24273, 791579, 0);
		}

		public static string aAK()
		{
			return Cache[24274] ?? DecodeString(24274, 791579, 0);
		}

		public static string aAL()
		{
			return Cache[24275] ?? DecodeString(24275, 791579, 0);
		}

		public static string aAM()
		{
			return Cache[24276] ?? DecodeString(24276, 791579, 0);
		}

		public static string aAN()
		{
			return Cache[24277] ?? DecodeString(24277, 791579, 0);
		}

		public static string aAO()
		{
			return Cache[24278] ?? DecodeString(24278, 791579, 0);
		}

		public static string aAP()
		{
			return Cache[24279] ?? DecodeString(24279, 791579, 0);
		}

		public static string aAQ()
		{
			return Cache[24280] ?? DecodeString(24280, 791579, 0);
		}

		public static string aAR()
		{
			return Cache[24281] ?? DecodeString(24281, 791579, 0);
		}

		public static string aAS()
		{
			return Cache[24282] ?? DecodeString(24282, 791579, 0);
		}

		public static string aAT()
		{
			return Cache[24283] ?? DecodeString(24283, 791579, 0);
		}

		public static string aAU()
		{
			return Cache[24284] ?? DecodeString(24284, 791579, 0);
		}

		public static string aAV()
		{
			return Cache[24285] ?? DecodeString(24285, 791579, 0);
		}

		public static string aAW()
		{
			return Cache[24286] ?? DecodeString(24286, 791579, 0);
		}

		public static string aAX()
		{
			return Cache[24287] ?? DecodeString(24287, 791579, 0);
		}

		public static string aAY()
		{
			return Cache[24288] ?? DecodeString(24288, 791579, 0);
		}

		public static string aAZ()
		{
			return Cache[24289] ?? DecodeString(24289, 791579, 0);
		}

		public static string aAa()
		{
			return Cache[24290] ?? DecodeString(24290, 791579, 0);
		}

		public static string aAb()
		{
			return Cache[24291] ?? DecodeString(24291, 791579, 0);
		}

		public static string aAc()
		{
			return Cache[24292] ?? DecodeString(24292, 791579, 0);
		}

		public static string aAd()
		{
			return Cache[24293] ?? DecodeString(24293, 791579, 0);
		}

		public static string aAe()
		{
			return Cache[24294] ?? DecodeString(24294, 791579, 0);
		}

		public static string aAf()
		{
			return Cache[24295] ?? DecodeString(24295, 791579, 0);
		}

		public static string aAg()
		{
			return Cache[24296] ?? DecodeString(24296, 791579, 0);
		}

		public static string aAh()
		{
			return Cache[24297] ?? DecodeString(24297, 791579, 0);
		}

		public static string aAi()
		{
			return Cache[24298] ?? DecodeString(24298, 791579, 0);
		}

		public static string aAj()
		{
			return Cache[24299] ?? DecodeString(24299, 791579, 0);
		}

		public static string aAk()
		{
			return Cache[24300] ?? DecodeString(24300, 791579, 0);
		}

		public static string aAl()
		{
			return Cache[24301] ?? DecodeString(24301, 791579, 0);
		}

		public static string aAm()
		{
			return Cache[24302] ?? DecodeString(24302, 791579, 0);
		}

		public static string aAn()
		{
			return Cache[24303] ?? DecodeString(24303, 791579, 0);
		}

		public static string aAo()
		{
			return Cache[24304] ?? DecodeString(24304, 791579, 0);
		}

		public static string aAp()
		{
			return Cache[24305] ?? DecodeString(24305, 791579, 0);
		}

		public static string aAq()
		{
			return Cache[24306] ?? DecodeString(24306, 791579, 0);
		}

		public static string aAr()
		{
			return Cache[24307] ?? DecodeString(24307, 791579, 0);
		}

		public static string aAs()
		{
			return Cache[24308] ?? DecodeString(24308, 791579, 0);
		}

		public static string aAt()
		{
			return Cache[24309] ?? DecodeString(24309, 791579, 0);
		}

		public static string aAu()
		{
			return Cache[24310] ?? DecodeString(24310, 791579, 0);
		}

		public static string aAv()
		{
			return Cache[24311] ?? DecodeString(24311, 791579, 0);
		}

		public static string aAw()
		{
			return Cache[24312] ?? DecodeString(24312, 791579, 0);
		}

		public static string aAx()
		{
			return Cache[24313] ?? DecodeString(24313, 791579, 0);
		}

		public static string aAy()
		{
			return Cache[24314] ?? DecodeString(24314, 791579, 0);
		}

		public static string aAz()
		{
			return Cache[24315] ?? DecodeString(24315, 791579, 0);
		}

		public static string aBN()
		{
			return Cache[24316] ?? DecodeString(24316, 791579, 0);
		}

		public static string aBq()
		{
			return Cache[24317] ?? DecodeString(24317, 791579, 0);
		}

		public static string aCD()
		{
			return Cache[24318] ?? DecodeString(24318, 791579, 0);
		}

		public static string aCa()
		{
			return Cache[24319] ?? DecodeString(24319, 791579, 0);
		}

		public static string aCi()
		{
			return Cache[24320] ?? DecodeString(24320, 791579, 0);
		}

		public static string aCn()
		{
			return Cache[24321] ?? DecodeString(24321, 791579, 0);
		}

		public static string aDQ()
		{
			return Cache[24322] ?? DecodeString(24322, 791579, 0);
		}

		public static string aDR()
		{
			return Cache[24323] ?? DecodeString(24323, 791579, 0);
		}

		public static string aDp()
		{
			return Cache[24324] ?? DecodeString(24324, 791579, 0);
		}

		public static string aDq()
		{
			return Cache[24325] ?? DecodeString(24325, 791579, 0);
		}

		public static string aDr()
		{
			return Cache[24326] ?? DecodeString(24326, 791579, 0);
		}

		public static string aEg()
		{
			return Cache[24327] ?? DecodeString(24327, 791579, 0);
		}

		public static string aFF()
		{
			return Cache[24328] ?? DecodeString(24328, 791579, 0);
		}

		public static string aFu()
		{
			return Cache[24329] ?? DecodeString(24329, 791579, 0);
		}

		public static string aGN()
		{
			return Cache[24330] ?? DecodeString(24330, 791579, 0);
		}

		public static string aGt()
		{
			return Cache[24331] ?? DecodeString(24331, 791579, 0);
		}

		public static string aHG()
		{
			return Cache[24332] ?? DecodeString(24332, 791579, 0);
		}

		public static string aHY()
		{
			return Cache[24333] ?? DecodeString(24333, 791579, 0);
		}

		public static string aHa()
		{
			return Cache[24334] ?? DecodeString(24334, 791579, 0);
		}

		public static string aHg()
		{
			return Cache[24335] ?? DecodeString(24335, 791579, 0);
		}

		public static string aHq()
		{
			return Cache[24336] ?? DecodeString(24336, 791579, 0);
		}

		public static string aHz()
		{
			return Cache[24337] ?? DecodeString(24337, 791579, 0);
		}

		public static string aI()
		{
			return Cache[24338] ?? DecodeString(24338, 791579, 0);
		}

		public static string aIH()
		{
			return Cache[24339] ?? DecodeString(24339, 791579, 0);
		}

		public static string aIK()
		{
			return Cache[24340] ?? DecodeString(24340, 791579, 0);
		}

		public static string aIL()
		{
			return Cache[24341] ?? DecodeString(24341, 791579, 0);
		}

		public static string aIQ()
		{
			return Cache[24342] ?? DecodeString(24342, 791579, 0);
		}

		public static string aIS()
		{
			return Cache[24343] ?? DecodeString(24343, 791579, 0);
		}

		public static string aIY()
		{
			return Cache[24344] ?? DecodeString(24344, 791579, 0);
		}

		public static string aId()
		{
			return Cache[24345] ?? DecodeString(24345, 791579, 0);
		}

		public static string aIn()
		{
			return Cache[24346] ?? DecodeString(24346, 791579, 0);
		}

		public static string aJB()
		{
			return Cache[24347] ?? DecodeString(24347, 791579, 0);
		}

		public static string aJC()
		{
			return Cache[24348] ?? DecodeString(24348, 791579, 0);
		}

		public static string aJP()
		{
			return Cache[24349] ?? DecodeString(24349, 791579, 0);
		}

		public static string aJQ()
		{
			return Cache[24350] ?? DecodeString(24350, 791579, 0);
		}

		public static string aJT()
		{
			return Cache[24351] ?? DecodeString(24351, 791579, 0);
		}

		public static string aJb()
		{
			return Cache[24352] ?? DecodeString(24352, 791579, 0);
		}

		public static string aJd()
		{
			return Cache[24353] ?? DecodeString(24353, 791579, 0);
		}

		public static string aJm()
		{
			return Cache[24354] ?? DecodeString(24354, 791579, 0);
		}

		public static string aJp()
		{
			return Cache[24355] ?? DecodeString(24355, 791579, 0);
		}

		public static string aJq()
		{
			return Cache[24356] ?? DecodeString(24356, 791579, 0);
		}

		public static string aJs()
		{
			return Cache[24357] ?? DecodeString(24357, 791579, 0);
		}

		public static string aKj()
		{
			return Cache[24358] ?? DecodeString(24358, 791579, 0);
		}

		public static string aKv()
		{
			return Cache[24359] ?? DecodeString(24359, 791579, 0);
		}

		public static string aMW()
		{
			return Cache[24360] ?? DecodeString(24360, 791579, 0);
		}

		public static string aMY()
		{
			return Cache[24361] ?? DecodeString(24361, 791579, 0);
		}

		public static string aMa()
		{
			return Cache[24362] ?? DecodeString(24362, 791579, 0);
		}

		public static string aMb()
		{
			return Cache[24363] ?? DecodeString(24363, 791579, 0);
		}

		public static string aMd()
		{
			return Cache[24364] ?? DecodeString(24364, 791579, 0);
		}

		public static string aMh()
		{
			return Cache[24365] ?? DecodeString(24365, 791579, 0);
		}

		public static string aMl()
		{
			return Cache[24366] ?? DecodeString(24366, 791579, 0);
		}

		public static string aMt()
		{
			return Cache[24367] ?? DecodeString(24367, 791579, 0);
		}

		public static string aMz()
		{
			return Cache[24368] ?? DecodeString(24368, 791579, 0);
		}

		public static string aNC()
		{
			return Cache[24369] ?? DecodeString(24369, 791579, 0);
		}

		public static string aNK()
		{
			return Cache[24370] ?? DecodeString(24370, 791579, 0);
		}

		public static string aNX()
		{
			return Cache[24371] ?? DecodeString(24371, 791579, 0);
		}

		public static string aOi()
		{
			return Cache[24372] ?? DecodeString(24372, 791579, 0);
		}

		public static string aPA()
		{
			return Cache[24373] ?? DecodeString(24373, 791579, 0);
		}

		public static string aPB()
		{
			return Cache[24374] ?? DecodeString(24374, 791579, 0);
		}

		public static string aPC()
		{
			return Cache[24375] ?? DecodeString(24375, 791579, 0);
		}

		public static string aPG()
		{
			return Cache[24376] ?? DecodeString(24376, 791579, 0);
		}

		public static string aPH()
		{
			return Cache[24377] ?? DecodeString(24377, 791579, 0);
		}

		public static string aPI()
		{
			return Cache[24378] ?? DecodeString(24378, 791579, 0);
		}

		public static string aPJ()
		{
			return Cache[24379] ?? DecodeString(24379, 791579, 0);
		}

		public static string aPK()
		{
			return Cache[24380] ?? DecodeString(24380, 791579, 0);
		}

		public static string aPL()
		{
			return Cache[24381] ?? DecodeString(24381, 791579, 0);
		}

		public static string aPM()
		{
			return Cache[24382] ?? DecodeString(24382, 791579, 0);
		}

		public static string aPN()
		{
			return Cache[24383] ?? DecodeString(24383, 791579, 0);
		}

		public static string aPO()
		{
			return Cache[24384] ?? DecodeString(24384, 791579, 0);
		}

		public static string aPP()
		{
			return Cache[24385] ?? DecodeString(24385, 791579, 0);
		}

		public static string aPQ()
		{
			return Cache[24386] ?? DecodeString(24386, 791579, 0);
		}

		public static string aPR()
		{
			return Cache[24387] ?? DecodeString(24387, 791579, 0);
		}

		public static string aPS()
		{
			return Cache[24388] ?? DecodeString(24388, 791579, 0);
		}

		public static string aPT()
		{
			return Cache[24389] ?? DecodeString(24389, 791579, 0);
		}

		public static string aPU()
		{
			return Cache[24390] ?? DecodeString(24390, 791579, 0);
		}

		public static string aPV()
		{
			return Cache[24391] ?? DecodeString(24391, 791579, 0);
		}

		public static string aPW()
		{
			return Cache[24392] ?? DecodeString(24392, 791579, 0);
		}

		public static string aPX()
		{
			return Cache[24393] ?? DecodeString(24393, 791579, 0);
		}

		public static string aPY()
		{
			return Cache[24394] ?? DecodeString(24394, 791579, 0);
		}

		public static string aPZ()
		{
			return Cache[24395] ?? DecodeString(24395, 791579, 0);
		}

		public static string aPa()
		{
			return Cache[24396] ?? DecodeString(24396, 791579, 0);
		}

		public static string aPg()
		{
			return Cache[24397] ?? DecodeString(24397, 791579, 0);
		}

		public static string aPh()
		{
			return Cache[24398] ?? DecodeString(24398, 791579, 0);
		}

		public static string aPi()
		{
			return Cache[24399] ?? DecodeString(24399, 791579, 0);
		}

		public static string aPj()
		{
			return Cache[24400] ?? DecodeString(24400, 791579, 0);
		}

		public static string aPk()
		{
			return Cache[24401] ?? DecodeString(24401, 791579, 0);
		}

		public static string aPl()
		{
			return Cache[24402] ?? DecodeString(24402, 791579, 0);
		}

		public static string aPm()
		{
			return Cache[24403] ?? DecodeString(24403, 791579, 0);
		}

		public static string aPn()
		{
			return Cache[24404] ?? DecodeString(24404, 791579, 0);
		}

		public static string aPo()
		{
			return Cache[24405] ?? DecodeString(24405, 791579, 0);
		}

		public static string aPp()
		{
			return Cache[24406] ?? DecodeString(24406, 791579, 0);
		}

		public static string aPq()
		{
			return Cache[24407] ?? DecodeString(24407, 791579, 0);
		}

		public static string aPr()
		{
			return Cache[24408] ?? DecodeString(24408, 791579, 0);
		}

		public static string aPs()
		{
			return Cache[24409] ?? DecodeString(24409, 791579, 0);
		}

		public static string aPt()
		{
			return Cache[24410] ?? DecodeString(24410, 791579, 0);
		}

		public static string aPu()
		{
			return Cache[24411] ?? DecodeString(24411, 791579, 0);
		}

		public static string aPv()
		{
			return Cache[24412] ?? DecodeString(24412, 791579, 0);
		}

		public static string aPw()
		{
			return Cache[24413] ?? DecodeString(24413, 791579, 0);
		}

		public static string aPx()
		{
			return Cache[24414] ?? DecodeString(24414, 791579, 0);
		}

		public static string aPy()
		{
			return Cache[24415] ?? DecodeString(24415, 791579, 0);
		}

		public static string aPz()
		{
			return Cache[24416] ?? DecodeString(24416, 791579, 0);
		}

		public static string aQB()
		{
			return Cache[24417] ?? DecodeString(24417, 791579, 0);
		}

		public static string aQF()
		{
			return Cache[24418] ?? DecodeString(24418, 791579, 0);
		}

		public static string aQJ()
		{
			return Cache[24419] ?? DecodeString(24419, 791579, 0);
		}

		public static string aQV()
		{
			return Cache[24420] ?? DecodeString(24420, 791579, 0);
		}

		public static string aQl()
		{
			return Cache[24421] ?? DecodeString(24421, 791579, 0);
		}

		public static string aQn()
		{
			return Cache[24422] ?? DecodeString(24422, 791579, 0);
		}

		public static string aQz()
		{
			return Cache[24423] ?? DecodeString(24423, 791579, 0);
		}

		public static string aRD()
		{
			return Cache[24424] ?? DecodeString(24424, 791579, 0);
		}

		public static string aRO()
		{
			return Cache[24425] ?? DecodeString(24425, 791579, 0);
		}

		public static string aRU()
		{
			return Cache[24426] ?? DecodeString(24426, 791579, 0);
		}

		public static string aRV()
		{
			return Cache[24427] ?? DecodeString(24427, 791579, 0);
		}

		public static string aRW()
		{
			return Cache[24428] ?? DecodeString(24428, 791579, 0);
		}

		public static string aRX()
		{
			return Cache[24429] ?? DecodeString(24429, 791579, 0);
		}

		public static string aRY()
		{
			return Cache[24430] ?? DecodeString(24430, 791579, 0);
		}

		public static string aRZ()
		{
			return Cache[24431] ?? DecodeString(24431, 791579, 0);
		}

		public static string aRa()
		{
			return Cache[24432] ?? DecodeString(24432, 791579, 0);
		}

		public static string aRc()
		{
			return Cache[24433] ?? DecodeString(24433, 791579, 0);
		}

		public static string aRk()
		{
			return Cache[24434] ?? DecodeString(24434, 791579, 0);
		}

		public static string aRr()
		{
			return Cache[24435] ?? DecodeString(24435, 791579, 0);
		}

		public static string aRt()
		{
			return Cache[24436] ?? DecodeString(24436, 791579, 0);
		}

		public static string aRu()
		{
			return Cache[24437] ?? DecodeString(24437, 791579, 0);
		}

		public static string aRv()
		{
			return Cache[24438] ?? DecodeString(24438, 791579, 0);
		}

		public static string aRw()
		{
			return Cache[24439] ?? DecodeString(24439, 791579, 0);
		}

		public static string aRx()
		{
			return Cache[24440] ?? DecodeString(24440, 791579, 0);
		}

		public static string aRy()
		{
			return Cache[24441] ?? DecodeString(24441, 791579, 0);
		}

		public static string aRz()
		{
			return Cache[24442] ?? DecodeString(24442, 791579, 0);
		}

		public static string aSF()
		{
			return Cache[24443] ?? DecodeString(24443, 791579, 0);
		}

		public static string aSG()
		{
			return Cache[24444] ?? DecodeString(24444, 791579, 0);
		}

		public static string aSH()
		{
			return Cache[24445] ?? DecodeString(24445, 791579, 0);
		}

		public static string aSJ()
		{
			return Cache[24446] ?? DecodeString(24446, 791579, 0);
		}

		public static string aSK()
		{
			return Cache[24447] ?? DecodeString(24447, 791579, 0);
		}

		public static string aSN()
		{
			return Cache[24448] ?? DecodeString(24448, 791579, 0);
		}

		public static string aSO()
		{
			return Cache[24449] ?? DecodeString(24449, 791579, 0);
		}

		public static string aSP()
		{
			return Cache[24450] ?? DecodeString(24450, 791579, 0);
		}

		public static string aSQ()
		{
			return Cache[24451] ?? DecodeString(24451, 791579, 0);
		}

		public static string aSR()
		{
			return Cache[24452] ?? DecodeString(24452, 791579, 0);
		}

		public static string aSY()
		{
			return Cache[24453] ?? DecodeString(24453, 791579, 0);
		}

		public static string aSZ()
		{
			return Cache[24454] ?? DecodeString(24454, 791579, 0);
		}

		public static string aSa()
		{
			return Cache[24455] ?? DecodeString(24455, 791579, 0);
		}

		public static string aSf()
		{
			return Cache[24456] ?? DecodeString(24456, 791579, 0);
		}

		public static string aSg()
		{
			return Cache[24457] ?? DecodeString(24457, 791579, 0);
		}

		public static string aSm()
		{
			return Cache[24458] ?? DecodeString(24458, 791579, 0);
		}

		public static string aSo()
		{
			return Cache[24459] ?? DecodeString(24459, 791579, 0);
		}

		public static string aSp()
		{
			return Cache[24460] ?? DecodeString(24460, 791579, 0);
		}

		public static string aSq()
		{
			return Cache[24461] ?? DecodeString(24461, 791579, 0);
		}

		public static string aSr()
		{
			return Cache[24462] ?? DecodeString(24462, 791579, 0);
		}

		public static string aSu()
		{
			return Cache[24463] ?? DecodeString(24463, 791579, 0);
		}

		public static string aSv()
		{
			return Cache[24464] ?? DecodeString(24464, 791579, 0);
		}

		public static string aSz()
		{
			return Cache[24465] ?? DecodeString(24465, 791579, 0);
		}

		public static string aTM()
		{
			return Cache[24466] ?? DecodeString(24466, 791579, 0);
		}

		public static string aTW()
		{
			return Cache[24467] ?? DecodeString(24467, 791579, 0);
		}

		public static string aTe()
		{
			return Cache[24468] ?? DecodeString(24468, 791579, 0);
		}

		public static string aUT()
		{
			return Cache[24469] ?? DecodeString(24469, 791579, 0);
		}

		public static string aUs()
		{
			return Cache[24470] ?? DecodeString(24470, 791579, 0);
		}

		public static string aUy()
		{
			return Cache[24471] ?? DecodeString(24471, 791579, 0);
		}

		public static string aUz()
		{
			return Cache[24472] ?? DecodeString(24472, 791579, 0);
		}

		public static string aVL()
		{
			return Cache[24473] ?? DecodeString(24473, 791579, 0);
		}

		public static string aVZ()
		{
			return Cache[24474] ?? DecodeString(24474, 791579, 0);
		}

		public static string aWg()
		{
			return Cache[24475] ?? DecodeString(24475, 791579, 0);
		}

		public static string aXQ()
		{
			return Cache[24476] ?? DecodeString(24476, 791579, 0);
		}

		public static string aXS()
		{
			return Cache[24477] ?? DecodeString(24477, 791579, 0);
		}

		public static string aXp()
		{
			return Cache[24478] ?? DecodeString(24478, 791579, 0);
		}

		public static string aXr()
		{
			return Cache[24479] ?? DecodeString(24479, 791579, 0);
		}

		public static string aXv()
		{
			return Cache[24480] ?? DecodeString(24480, 791579, 0);
		}

		public static string aYA()
		{
			return Cache[24481] ?? DecodeString(24481, 791579, 0);
		}

		public static string aYM()
		{
			return Cache[24482] ?? DecodeString(24482, 791579, 0);
		}

		public static string aYP()
		{
			return Cache[24483] ?? DecodeString(24483, 791579, 0);
		}

		public static string aYc()
		{
			return Cache[24484] ?? DecodeString(24484, 791579, 0);
		}

		public static string aYp()
		{
			return Cache[24485] ?? DecodeString(24485, 791579, 0);
		}

		public static string aYv()
		{
			return Cache[24486] ?? DecodeString(24486, 791579, 0);
		}

		public static string aZG()
		{
			return Cache[24487] ?? DecodeString(24487, 791579, 0);
		}

		public static string aZe()
		{
			return Cache[24488] ?? DecodeString(24488, 791579, 0);
		}

		public static string aZj()
		{
			return Cache[24489] ?? DecodeString(24489, 791579, 0);
		}

		public static string aZy()
		{
			return Cache[24490] ?? DecodeString(24490, 791579, 0);
		}

		public static string aa()
		{
			return Cache[24491] ?? DecodeString(24491, 791579, 0);
		}

		public static string aaA()
		{
			return Cache[24492] ?? DecodeString(24492, 791579, 0);
		}

		public static string aaB()
		{
			return Cache[24493] ?? DecodeString(24493, 791579, 0);
		}

		public static string aaC()
		{
			return Cache[24494] ?? DecodeString(24494, 791579, 0);
		}

		public static string aaD()
		{
			return Cache[24495] ?? DecodeString(24495, 791579, 0);
		}

		public static string aaE()
		{
			return Cache[24496] ?? DecodeString(24496, 791579, 0);
		}

		public static string aaF()
		{
			return Cache[24497] ?? DecodeString(24497, 791579, 0);
		}

		public static string aaG()
		{
			return Cache[24498] ?? DecodeString(24498, 791579, 0);
		}

		public static string aaH()
		{
			return Cache[24499] ?? DecodeString(24499, 791579, 0);
		}

		public static string aaI()
		{
			return Cache[24500] ?? DecodeString(24500, 791579, 0);
		}

		public static string aaJ()
		{
			return Cache[24501] ?? DecodeString(24501, 791579, 0);
		}

		public static string aaP()
		{
			return Cache[24502] ?? DecodeString(24502, 791579, 0);
		}

		public static string aaa()
		{
			return Cache[24503] ?? DecodeString(24503, 791579, 0);
		}

		public static string aab()
		{
			return Cache[24504] ?? DecodeString(24504, 791579, 0);
		}

		public static string aac()
		{
			return Cache[24505] ?? DecodeString(24505, 791579, 0);
		}

		public static string aad()
		{
			return Cache[24506] ?? DecodeString(24506, 791579, 0);
		}

		public static string aae()
		{
			return Cache[24507] ?? DecodeString(24507, 791579, 0);
		}

		public static string aaf()
		{
			return Cache[24508] ?? DecodeString(24508, 791579, 0);
		}

		public static string aag()
		{
			return Cache[24509] ?? DecodeString(24509, 791579, 0);
		}

		public static string aah()
		{
			return Cache[24510] ?? DecodeString(24510, 791579, 0);
		}

		public static string aai()
		{
			return Cache[24511] ?? DecodeString(24511, 791579, 0);
		}

		public static string aaj()
		{
			return Cache[24512] ?? DecodeString(24512, 791579, 0);
		}

		public static string aas()
		{
			return Cache[24513] ?? DecodeString(24513, 791579, 0);
		}

		public static string abL()
		{
			return Cache[24514] ?? DecodeString(24514, 791579, 0);
		}

		public static string abU()
		{
			return Cache[24515] ?? DecodeString(24515, 791579, 0);
		}

		public static string abl()
		{
			return Cache[24516] ?? DecodeString(24516, 791579, 0);
		}

		public static string abo()
		{
			return Cache[24517] ?? DecodeString(24517, 791579, 0);
		}

		public static string abq()
		{
			return Cache[24518] ?? DecodeString(24518, 791579, 0);
		}

		public static string abr()
		{
			return Cache[24519] ?? DecodeString(24519, 791579, 0);
		}

		public static string aby()
		{
			return Cache[24520] ?? DecodeString(24520, 791579, 0);
		}

		public static string acF()
		{
			return Cache[24521] ?? DecodeString(24521, 791579, 0);
		}

		public static string acx()
		{
			return Cache[24522] ?? DecodeString(24522, 791579, 0);
		}

		public static string adV()
		{
			return Cache[24523] ?? DecodeString(24523, 791579, 0);
		}

		public static string ada()
		{
			return Cache[24524] ?? DecodeString(24524, 791579, 0);
		}

		public static string adt()
		{
			return Cache[24525] ?? DecodeString(24525, 791579, 0);
		}

		public static string aeQ()
		{
			return Cache[24526] ?? DecodeString(24526, 791579, 0);
		}

		public static string aeZ()
		{
			return Cache[24527] ?? DecodeString(24527, 791579, 0);
		}

		public static string aep()
		{
			return Cache[24528] ?? DecodeString(24528, 791579, 0);
		}

		public static string aeq()
		{
			return Cache[24529] ?? DecodeString(24529, 791579, 0);
		}

		public static string aey()
		{
			return Cache[24530] ?? DecodeString(24530, 791579, 0);
		}

		public static string af()
		{
			return Cache[24531] ?? DecodeString(24531, 791579, 0);
		}

		public static string afD()
		{
			return Cache[24532] ?? DecodeString(24532, 791579, 0);
		}

		public static string afE()
		{
			return Cache[24533] ?? DecodeString(24533, 791579, 0);
		}

		public static string afK()
		{
			return Cache[24534] ?? DecodeString(24534, 791579, 0);
		}

		public static string afM()
		{
			return Cache[24535] ?? DecodeString(24535, 791579, 0);
		}

		public static string afW()
		{
			return Cache[24536] ?? DecodeString(24536, 791579, 0);
		}

		public static string afc()
		{
			return Cache[24537] ?? DecodeString(24537, 791579, 0);
		}

		public static string afd()
		{
			return Cache[24538] ?? DecodeString(24538, 791579, 0);
		}

		public static string afg()
		{
			return Cache[24539] ?? DecodeString(24539, 791579, 0);
		}

		public static string aft()
		{
			return Cache[24540] ?? DecodeString(24540, 791579, 0);
		}

		public static string afu()
		{
			return Cache[24541] ?? DecodeString(24541, 791579, 0);
		}

		public static string afx()
		{
			return Cache[24542] ?? DecodeString(24542, 791579, 0);
		}

		public static string agB()
		{
			return Cache[24543] ?? DecodeString(24543, 791579, 0);
		}

		public static string agI()
		{
			return Cache[24544] ?? DecodeString(24544, 791579, 0);
		}

		public static string agO()
		{
			return Cache[24545] ?? DecodeString(24545, 791579, 0);
		}

		public static string agR()
		{
			return Cache[24546] ?? DecodeString(24546, 791579, 0);
		}

		public static string agV()
		{
			return Cache[24547] ?? DecodeString(24547, 791579, 0);
		}

		public static string aga()
		{
			return Cache[24548] ?? DecodeString(24548, 791579, 0);
		}

		public static string agh()
		{
			return Cache[24549] ?? DecodeString(24549, 791579, 0);
		}

		public static string agj()
		{
			return Cache[24550] ?? DecodeString(24550, 791579, 0);
		}

		public static string ago()
		{
			return Cache[24551] ?? DecodeString(24551, 791579, 0);
		}

		public static string agv()
		{
			return Cache[24552] ?? DecodeString(24552, 791579, 0);
		}

		public static string ahA()
		{
			return Cache[24553] ?? DecodeString(24553, 791579, 0);
		}

		public static string ahK()
		{
			return Cache[24554] ?? DecodeString(24554, 791579, 0);
		}

		public static string aha()
		{
			return Cache[24555] ?? DecodeString(24555, 791579, 0);
		}

		public static string ahf()
		{
			return Cache[24556] ?? DecodeString(24556, 791579, 0);
		}

		public static string ahm()
		{
			return Cache[24557] ?? DecodeString(24557, 791579, 0);
		}

		public static string ahy()
		{
			return Cache[24558] ?? DecodeString(24558, 791579, 0);
		}

		public static string aiF()
		{
			return Cache[24559] ?? DecodeString(24559, 791579, 0);
		}

		public static string aiV()
		{
			return Cache[24560] ?? DecodeString(24560, 791579, 0);
		}

		public static string aiY()
		{
			return Cache[24561] ?? DecodeString(24561, 791579, 0);
		}

		public static string aiZ()
		{
			return Cache[24562] ?? DecodeString(24562, 791579, 0);
		}

		public static string aie()
		{
			return Cache[24563] ?? DecodeString(24563, 791579, 0);
		}

		public static string aif()
		{
			return Cache[24564] ?? DecodeString(24564, 791579, 0);
		}

		public static string aiy()
		{
			return Cache[24565] ?? DecodeString(24565, 791579, 0);
		}

		public static string aiz()
		{
			return Cache[24566] ?? DecodeString(24566, 791579, 0);
		}

		public static string ajD()
		{
			return Cache[24567] ?? DecodeString(24567, 791579, 0);
		}

		public static string ajS()
		{
			return Cache[24568] ?? DecodeString(24568, 791579, 0);
		}

		public static string ajY()
		{
			return Cache[24569] ?? DecodeString(24569, 791579, 0);
		}

		public static string ajz()
		{
			return Cache[24570] ?? DecodeString(24570, 791579, 0);
		}

		public static string akR()
		{
			return Cache[24571] ?? DecodeString(24571, 791579, 0);
		}

		public static string akU()
		{
			return Cache[24572] ?? DecodeString(24572, 791579, 0);
		}

		public static string alE()
		{
			return Cache[24573] ?? DecodeString(24573, 791579, 0);
		}

		public static string alJ()
		{
			return Cache[24574] ?? DecodeString(24574, 791579, 0);
		}

		public static string alO()
		{
			return Cache[24575] ?? DecodeString(24575, 791579, 0);
		}

		public static string alZ()
		{
			return Cache[24576] ?? DecodeString(24576, 791579, 0);
		}

		public static string ale()
		{
			return Cache[24577] ?? DecodeString(24577, 791579, 0);
		}

		public static string amV()
		{
			return Cache[24578] ?? DecodeString(24578, 791579, 0);
		}

		public static string amb()
		{
			return Cache[24579] ?? DecodeString(24579, 791579, 0);
		}

		public static string amd()
		{
			return Cache[24580] ?? DecodeString(24580, 791579, 0);
		}

		public static string amg()
		{
			return Cache[24581] ?? DecodeString(24581, 791579, 0);
		}

		public static string amh()
		{
			return Cache[24582] ?? DecodeString(24582, 791579, 0);
		}

		public static string ami()
		{
			return Cache[24583] ?? DecodeString(24583, 791579, 0);
		}

		public static string amk()
		{
			return Cache[24584] ?? DecodeString(24584, 791579, 0);
		}

		public static string anM()
		{
			return Cache[24585] ?? DecodeString(24585, 791579, 0);
		}

		public static string anR()
		{
			return Cache[24586] ?? DecodeString(24586, 791579, 0);
		}

		public static string anl()
		{
			return Cache[24587] ?? DecodeString(24587, 791579, 0);
		}

		public static string anm()
		{
			return Cache[24588] ?? DecodeString(24588, 791579, 0);
		}

		public static string ano()
		{
			return Cache[24589] ?? DecodeString(24589, 791579, 0);
		}

		public static string ans()
		{
			return Cache[24590] ?? DecodeString(24590, 791579, 0);
		}

		public static string aoC()
		{
			return Cache[24591] ?? DecodeString(24591, 791579, 0);
		}

		public static string aoH()
		{
			return Cache[24592] ?? DecodeString(24592, 791579, 0);
		}

		public static string aoV()
		{
			return Cache[24593] ?? DecodeString(24593, 791579, 0);
		}

		public static string aoX()
		{
			return Cache[24594] ?? DecodeString(24594, 791579, 0);
		}

		public static string aoZ()
		{
			return Cache[24595] ?? DecodeString(24595, 791579, 0);
		}

		public static string aor()
		{
			return Cache[24596] ?? DecodeString(24596, 791579, 0);
		}

		public static string aoy()
		{
			return Cache[24597] ?? DecodeString(24597, 791579, 0);
		}

		public static string aoz()
		{
			return Cache[24598] ?? DecodeString(24598, 791579, 0);
		}

		public static string apA()
		{
			return Cache[24599] ?? DecodeString(24599, 791579, 0);
		}

		public static string apB()
		{
			return Cache[24600] ?? DecodeString(24600, 791579, 0);
		}

		public static string apC()
		{
			return Cache[24601] ?? DecodeString(24601, 791579, 0);
		}

		public static string apD()
		{
			return Cache[24602] ?? DecodeString(24602, 791579, 0);
		}

		public static string apE()
		{
			return Cache[24603] ?? DecodeString(24603, 791579, 0);
		}

		public static string apF()
		{
			return Cache[24604] ?? DecodeString(24604, 791579, 0);
		}

		public static string apG()
		{
			return Cache[24605] ?? DecodeString(24605, 791579, 0);
		}

		public static string apH()
		{
			return Cache[24606] ?? DecodeString(24606, 791579, 0);
		}

		public static string apI()
		{
			return Cache[24607] ?? DecodeString(24607, 791579, 0);
		}

		public static string apJ()
		{
			return Cache[24608] ?? DecodeString(24608, 791579, 0);
		}

		public static string apK()
		{
			return Cache[24609] ?? DecodeString(24609, 791579, 0);
		}

		public static string apL()
		{
			return Cache[24610] ?? DecodeString(24610, 791579, 0);
		}

		public static string apM()
		{
			return Cache[24611] ?? DecodeString(24611, 791579, 0);
		}

		public static string apN()
		{
			return Cache[24612] ?? DecodeString(24612, 791579, 0);
		}

		public static string apO()
		{
			return Cache[24613] ?? DecodeString(24613, 791579, 0);
		}

		public static string apR()
		{
			return Cache[24614] ?? DecodeString(24614, 791579, 0);
		}

		public static string apV()
		{
			return Cache[24615] ?? DecodeString(24615, 791579, 0);
		}

		public static string apa()
		{
			return Cache[24616] ?? DecodeString(24616, 791579, 0);
		}

		public static string apb()
		{
			return Cache[24617] ?? DecodeString(24617, 791579, 0);
		}

		public static string apc()
		{
			return Cache[24618] ?? DecodeString(24618, 791579, 0);
		}

		public static string apd()
		{
			return Cache[24619] ?? DecodeString(24619, 791579, 0);
		}

		public static string ape()
		{
			return Cache[24620] ?? DecodeString(24620, 791579, 0);
		}

		public static string apf()
		{
			return Cache[24621] ?? DecodeString(24621, 791579, 0);
		}

		public static string apg()
		{
			return Cache[24622] ?? DecodeString(24622, 791579, 0);
		}

		public static string aph()
		{
			return Cache[24623] ?? DecodeString(24623, 791579, 0);
		}

		public static string api()
		{
			return Cache[24624] ?? DecodeString(24624, 791579, 0);
		}

		public static string apj()
		{
			return Cache[24625] ?? DecodeString(24625, 791579, 0);
		}

		public static string apk()
		{
			return Cache[24626] ?? DecodeString(24626, 791579, 0);
		}

		public static string apl()
		{
			return Cache[24627] ?? DecodeString(24627, 791579, 0);
		}

		public static string apm()
		{
			return Cache[24628] ?? DecodeString(24628, 791579, 0);
		}

		public static string apn()
		{
			return Cache[24629] ?? DecodeString(24629, 791579, 0);
		}

		public static string apo()
		{
			return Cache[24630] ?? DecodeString(24630, 791579, 0);
		}

		public static string aps()
		{
			return Cache[24631] ?? DecodeString(24631, 791579, 0);
		}

		public static string apu()
		{
			return Cache[24632] ?? DecodeString(24632, 791579, 0);
		}

		public static string aqA()
		{
			return Cache[24633] ?? DecodeString(24633, 791579, 0);
		}

		public static string aqM()
		{
			return Cache[24634] ?? DecodeString(24634, 791579, 0);
		}

		public static string aqP()
		{
			return Cache[24635] ?? DecodeString(24635, 791579, 0);
		}

		public static string aqW()
		{
			return Cache[24636] ?? DecodeString(24636, 791579, 0);
		}

		public static string aql()
		{
			return Cache[24637] ?? DecodeString(24637, 791579, 0);
		}

		public static string aqp()
		{
			return Cache[24638] ?? DecodeString(24638, 791579, 0);
		}

		public static string aqs()
		{
			return Cache[24639] ?? DecodeString(24639, 791579, 0);
		}

		public static string aqz()
		{
			return Cache[24640] ?? DecodeString(24640, 791579, 0);
		}

		public static string arA()
		{
			return Cache[24641] ?? DecodeString(24641, 791579, 0);
		}

		public static string arB()
		{
			return Cache[24642] ?? DecodeString(24642, 791579, 0);
		}

		public static string arC()
		{
			return Cache[24643] ?? DecodeString(24643, 791579, 0);
		}

		public static string arD()
		{
			return Cache[24644] ?? DecodeString(24644, 791579, 0);
		}

		public static string arE()
		{
			return Cache[24645] ?? DecodeString(24645, 791579, 0);
		}

		public static string arF()
		{
			return Cache[24646] ?? DecodeString(24646, 791579, 0);
		}

		public static string arG()
		{
			return Cache[24647] ?? DecodeString(24647, 791579, 0);
		}

		public static string arH()
		{
			return Cache[24648] ?? DecodeString(24648, 791579, 0);
		}

		public static string arI()
		{
			return Cache[24649] ?? DecodeString(24649, 791579, 0);
		}

		public static string arJ()
		{
			return Cache[24650] ?? DecodeString(24650, 791579, 0);
		}

		public static string arK()
		{
			return Cache[24651] ?? DecodeString(24651, 791579, 0);
		}

		public static string arL()
		{
			return Cache[24652] ?? DecodeString(24652, 791579, 0);
		}

		public static string arM()
		{
			return Cache[24653] ?? DecodeString(24653, 791579, 0);
		}

		public static string arN()
		{
			return Cache[24654] ?? DecodeString(24654, 791579, 0);
		}

		public static string arO()
		{
			return Cache[24655] ?? DecodeString(24655, 791579, 0);
		}

		public static string arP()
		{
			return Cache[24656] ?? DecodeString(24656, 791579, 0);
		}

		public static string arQ()
		{
			return Cache[24657] ?? DecodeString(24657, 791579, 0);
		}

		public static string arR()
		{
			return Cache[24658] ?? DecodeString(24658, 791579, 0);
		}

		public static string arS()
		{
			return Cache[24659] ?? DecodeString(24659, 791579, 0);
		}

		public static string arT()
		{
			return Cache[24660] ?? DecodeString(24660, 791579, 0);
		}

		public static string arU()
		{
			return Cache[24661] ?? DecodeString(24661, 791579, 0);
		}

		public static string arV()
		{
			return Cache[24662] ?? DecodeString(24662, 791579, 0);
		}

		public static string arW()
		{
			return Cache[24663] ?? DecodeString(24663, 791579, 0);
		}

		public static string arX()
		{
			return Cache[24664] ?? DecodeString(24664, 791579, 0);
		}

		public static string arY()
		{
			return Cache[24665] ?? DecodeString(24665, 791579, 0);
		}

		public static string ara()
		{
			return Cache[24666] ?? DecodeString(24666, 791579, 0);
		}

		public static string arb()
		{
			return Cache[24667] ?? DecodeString(24667, 791579, 0);
		}

		public static string arc()
		{
			return Cache[24668] ?? DecodeString(24668, 791579, 0);
		}

		public static string ard()
		{
			return Cache[24669] ?? DecodeString(24669, 791579, 0);
		}

		public static string are()
		{
			return Cache[24670] ?? DecodeString(24670, 791579, 0);
		}

		public static string arf()
		{
			return Cache[24671] ?? DecodeString(24671, 791579, 0);
		}

		public static string arg()
		{
			return Cache[24672] ?? DecodeString(24672, 791579, 0);
		}

		public static string arh()
		{
			return Cache[24673] ?? DecodeString(24673, 791579, 0);
		}

		public static string ari()
		{
			return Cache[24674] ?? DecodeString(24674, 791579, 0);
		}

		public static string arj()
		{
			return Cache[24675] ?? DecodeString(24675, 791579, 0);
		}

		public static string ark()
		{
			return Cache[24676] ?? DecodeString(24676, 791579, 0);
		}

		public static string arl()
		{
			return Cache[24677] ?? DecodeString(24677, 791579, 0);
		}

		public static string arm()
		{
			return Cache[24678] ?? DecodeString(24678, 791579, 0);
		}

		public static string arn()
		{
			return Cache[24679] ?? DecodeString(24679, 791579, 0);
		}

		public static string aro()
		{
			return Cache[24680] ?? DecodeString(24680, 791579, 0);
		}

		public static string arp()
		{
			return Cache[24681] ?? DecodeString(24681, 791579, 0);
		}

		public static string arq()
		{
			return Cache[24682] ?? DecodeString(24682, 791579, 0);
		}

		public static string arr()
		{
			return Cache[24683] ?? DecodeString(24683, 791579, 0);
		}

		public static string ars()
		{
			return Cache[24684] ?? DecodeString(24684, 791579, 0);
		}

		public static string art()
		{
			return Cache[24685] ?? DecodeString(24685, 791579, 0);
		}

		public static string aru()
		{
			return Cache[24686] ?? DecodeString(24686, 791579, 0);
		}

		public static string arv()
		{
			return Cache[24687] ?? DecodeString(24687, 791579, 0);
		}

		public static string arw()
		{
			return Cache[24688] ?? DecodeString(24688, 791579, 0);
		}

		public static string ary()
		{
			return Cache[24689] ?? DecodeString(24689, 791579, 0);
		}

		public static string asA()
		{
			return Cache[24690] ?? DecodeString(24690, 791579, 0);
		}

		public static string asJ()
		{
			return Cache[24691] ?? DecodeString(24691, 791579, 0);
		}

		public static string asQ()
		{
			return Cache[24692] ?? DecodeString(24692, 791579, 0);
		}

		public static string asX()
		{
			return Cache[24693] ?? DecodeString(24693, 791579, 0);
		}

		public static string asa()
		{
			return Cache[24694] ?? DecodeString(24694, 791579, 0);
		}

		public static string asb()
		{
			return Cache[24695] ?? DecodeString(24695, 791579, 0);
		}

		public static string asw()
		{
			return Cache[24696] ?? DecodeString(24696, 791579, 0);
		}

		public static string asy()
		{
			return Cache[24697] ?? DecodeString(24697, 791579, 0);
		}

		public static string auJ()
		{
			return Cache[24698] ?? DecodeString(24698, 791579, 0);
		}

		public static string auu()
		{
			return Cache[24699] ?? DecodeString(24699, 791579, 0);
		}

		public static string avP()
		{
			return Cache[24700] ?? DecodeString(24700, 791579, 0);
		}

		public static string awO()
		{
			return Cache[24701] ?? DecodeString(24701, 791579, 0);
		}

		public static string awT()
		{
			return Cache[24702] ?? DecodeString(24702, 791579, 0);
		}

		public static string awb()
		{
			return Cache[24703] ?? DecodeString(24703, 791579, 0);
		}

		public static string aws()
		{
			return Cache[24704] ?? DecodeString(24704, 791579, 0);
		}

		public static string axM()
		{
			return Cache[24705] ?? DecodeString(24705, 791579, 0);
		}

		public static string axk()
		{
			return Cache[24706] ?? DecodeString(24706, 791579, 0);
		}

		public static string ayK()
		{
			return Cache[24707] ?? DecodeString(24707, 791579, 0);
		}

		public static string ayL()
		{
			return Cache[24708] ?? DecodeString(24708, 791579, 0);
		}

		public static string ayi()
		{
			return Cache[24709] ?? DecodeString(24709, 791579, 0);
		}

		public static string ayj()
		{
			return Cache[24710] ?? DecodeString(24710, 791579, 0);
		}

		public static string ayk()
		{
			return Cache[24711] ?? DecodeString(24711, 791579, 0);
		}

		public static string azA()
		{
			return Cache[24712] ?? DecodeString(24712, 791579, 0);
		}

		public static string azP()
		{
			return Cache[24713] ?? DecodeString(24713, 791579, 0);
		}

		public static string azW()
		{
			return Cache[24714] ?? DecodeString(24714, 791579, 0);
		}

		public static string azi()
		{
			return Cache[24715] ?? DecodeString(24715, 791579, 0);
		}

		public static string azt()
		{
			return Cache[24716] ?? DecodeString(24716, 791579, 0);
		}

		public static string azy()
		{
			return Cache[24717] ?? DecodeString(24717, 791579, 0);
		}

		public static string bAA()
		{
			return Cache[24718] ?? DecodeString(24718, 791579, 0);
		}

		public static string bAB()
		{
			return Cache[24719] ?? DecodeString(24719, 791579, 0);
		}

		public static string bAC()
		{
			return Cache[24720] ?? DecodeString(24720, 791579, 0);
		}

		public static string bAD()
		{
			return Cache[24721] ?? DecodeString(24721, 791579, 0);
		}

		public static string bAE()
		{
			return Cache[24722] ?? DecodeString(24722, 791579, 0);
		}

		public static string bAF()
		{
			return Cache[24723] ?? DecodeString(24723, 791579, 0);
		}

		public static string bAG()
		{
			return Cache[24724] ?? DecodeString(24724, 791579, 0);
		}

		public static string bAH()
		{
			return Cache[24725] ?? DecodeString(24725, 791579, 0);
		}

		public static string bAI()
		{
			return Cache[24726] ?? DecodeString(24726, 791579, 0);
		}

		public static string bAN()
		{
			return Cache[24727] ?? DecodeString(24727, 791579, 0);
		}

		public static string bAa()
		{
			return Cache[24728] ?? DecodeString(24728, 791579, 0);
		}

		public static string bAb()
		{
			return Cache[24729] ?? DecodeString(24729, 791579, 0);
		}

		public static string bAc()
		{
			return Cache[24730] ?? DecodeString(24730, 791579, 0);
		}

		public static string bAd()
		{
			return Cache[24731] ?? DecodeString(24731, 791579, 0);
		}

		public static string bAe()
		{
			return Cache[24732] ?? DecodeString(24732, 791579, 0);
		}

		public static string bAf()
		{
			return Cache[24733] ?? DecodeString(24733, 791579, 0);
		}

		public static string bAg()
		{
			return Cache[24734] ?? DecodeString(24734, 791579, 0);
		}

		public static string bAh()
		{
			return Cache[24735] ?? DecodeString(24735, 791579, 0);
		}

		public static string bAy()
		{
			return Cache[24736] ?? DecodeString(24736, 791579, 0);
		}

		public static string bBJ()
		{
			return Cache[24737] ?? DecodeString(24737, 791579, 0);
		}

		public static string bCF()
		{
			return Cache[24738] ?? DecodeString(24738, 791579, 0);
		}

		public static string bCG()
		{
			return Cache[24739] ?? DecodeString(24739, 791579, 0);
		}

		public static string bCH()
		{
			return Cache[24740] ?? DecodeString(24740, 791579, 0);
		}

		public static string bCI()
		{
			return Cache[24741] ?? DecodeString(24741, 791579, 0);
		}

		public static string bCJ()
		{
			return Cache[24742] ?? DecodeString(24742, 791579, 0);
		}

		public static string bCK()
		{
			return Cache[24743] ?? DecodeString(24743, 791579, 0);
		}

		public static string bCL()
		{
			return Cache[24744] ?? DecodeString(24744, 791579, 0);
		}

		public static string bCM()
		{
			return Cache[24745] ?? DecodeString(24745, 791579, 0);
		}

		public static string bCN()
		{
			return Cache[24746] ?? DecodeString(24746, 791579, 0);
		}

		public static string bCO()
		{
			return Cache[24747] ?? DecodeString(24747, 791579, 0);
		}

		public static string bCP()
		{
			return Cache[24748] ?? DecodeString(24748, 791579, 0);
		}

		public static string bCQ()
		{
			return Cache[24749] ?? DecodeString(24749, 791579, 0);
		}

		public static string bCR()
		{
			return Cache[24750] ?? DecodeString(24750, 791579, 0);
		}

		public static string bCS()
		{
			return Cache[24751] ?? DecodeString(24751, 791579, 0);
		}

		public static string bCT()
		{
			return Cache[24752] ?? DecodeString(24752, 791579, 0);
		}

		public static string bCU()
		{
			return Cache[24753] ?? DecodeString(24753, 791579, 0);
		}

		public static string bCV()
		{
			return Cache[24754] ?? DecodeString(24754, 791579, 0);
		}

		public static string bCW()
		{
			return Cache[24755] ?? DecodeString(24755, 791579, 0);
		}

		public static string bCX()
		{
			return Cache[24756] ?? DecodeString(24756, 791579, 0);
		}

		public static string bCY()
		{
			return Cache[24757] ?? DecodeString(24757, 791579, 0);
		}

		public static string bCZ()
		{
			return Cache[24758] ?? DecodeString(24758, 791579, 0);
		}

		public static string bCe()
		{
			return Cache[24759] ?? DecodeString(24759, 791579, 0);
		}

		public static string bCf()
		{
			return Cache[24760] ?? DecodeString(24760, 791579, 0);
		}

		public static string bCg()
		{
			return Cache[24761] ?? DecodeString(24761, 791579, 0);
		}

		public static string bCh()
		{
			return Cache[24762] ?? DecodeString(24762, 791579, 0);
		}

		public static string bCi()
		{
			return Cache[24763] ?? DecodeString(24763, 791579, 0);
		}

		public static string bCj()
		{
			return Cache[24764] ?? DecodeString(24764, 791579, 0);
		}

		public static string bCk()
		{
			return Cache[24765] ?? DecodeString(24765, 791579, 0);
		}

		public static string bCl()
		{
			return Cache[24766] ?? DecodeString(24766, 791579, 0);
		}

		public static string bCm()
		{
			return Cache[24767] ?? DecodeString(24767, 791579, 0);
		}

		public static string bCn()
		{
			return Cache[24768] ?? DecodeString(24768, 791579, 0);
		}

		public static string bCo()
		{
			return Cache[24769] ?? DecodeString(24769, 791579, 0);
		}

		public static string bCp()
		{
			return Cache[24770] ?? DecodeString(24770, 791579, 0);
		}

		public static string bCq()
		{
			return Cache[24771] ?? DecodeString(24771, 791579, 0);
		}

		public static string bCr()
		{
			return Cache[24772] ?? DecodeString(24772, 791579, 0);
		}

		public static string bCs()
		{
			return Cache[24773] ?? DecodeString(24773, 791579, 0);
		}

		public static string bCt()
		{
			return Cache[24774] ?? DecodeString(24774, 791579, 0);
		}

		public static string bCu()
		{
			return Cache[24775] ?? DecodeString(24775, 791579, 0);
		}

		public static string bCv()
		{
			return Cache[24776] ?? DecodeString(24776, 791579, 0);
		}

		public static string bCw()
		{
			return Cache[24777] ?? DecodeString(24777, 791579, 0);
		}

		public static string bCx()
		{
			return Cache[24778] ?? DecodeString(24778, 791579, 0);
		}

		public static string bCy()
		{
			return Cache[24779] ?? DecodeString(24779, 791579, 0);
		}

		public static string bCz()
		{
			return Cache[24780] ?? DecodeString(24780, 791579, 0);
		}

		public static string bDK()
		{
			return Cache[24781] ?? DecodeString(24781, 791579, 0);
		}

		public static string bEC()
		{
			return Cache[24782] ?? DecodeString(24782, 791579, 0);
		}

		public static string bEU()
		{
			return Cache[24783] ?? DecodeString(24783, 791579, 0);
		}

		public static string bEi()
		{
			return Cache[24784] ?? DecodeString(24784, 791579, 0);
		}

		public static string bEl()
		{
			return Cache[24785] ?? DecodeString(24785, 791579, 0);
		}

		public static string bEm()
		{
			return Cache[24786] ?? DecodeString(24786, 791579, 0);
		}

		public static string bEt()
		{
			return Cache[24787] ?? DecodeString(24787, 791579, 0);
		}

		public static string bFA()
		{
			return Cache[24788] ?? DecodeString(24788, 791579, 0);
		}

		public static string bFb()
		{
			return Cache[24789] ?? DecodeString(24789, 791579, 0);
		}

		public static string bGA()
		{
			return Cache[24790] ?? DecodeString(24790, 791579, 0);
		}

		public static string bGB()
		{
			return Cache[24791] ?? DecodeString(24791, 791579, 0);
		}

		public static string bGC()
		{
			return Cache[24792] ?? DecodeString(24792, 791579, 0);
		}

		public static string bGD()
		{
			return Cache[24793] ?? DecodeString(24793, 791579, 0);
		}

		public static string bGE()
		{
			return Cache[24794] ?? DecodeString(24794, 791579, 0);
		}

		public static string bGF()
		{
			return Cache[24795] ?? DecodeString(24795, 791579, 0);
		}

		public static string bGG()
		{
			return Cache[24796] ?? DecodeString(24796, 791579, 0);
		}

		public static string bGH()
		{
			return Cache[24797] ?? DecodeString(24797, 791579, 0);
		}

		public static string bGI()
		{
			return Cache[24798] ?? DecodeString(24798, 791579, 0);
		}

		public static string bGJ()
		{
			return Cache[24799] ?? DecodeString(24799, 791579, 0);
		}

		public static string bGK()
		{
			return Cache[24800] ?? DecodeString(24800, 791579, 0);
		}

		public static string bGO()
		{
			return Cache[24801] ?? DecodeString(24801, 791579, 0);
		}

		public static string bGQ()
		{
			return Cache[24802] ?? DecodeString(24802, 791579, 0);
		}

		public static string bGV()
		{
			return Cache[24803] ?? DecodeString(24803, 791579, 0);
		}

		public static string bGX()
		{
			return Cache[24804] ?? DecodeString(24804, 791579, 0);
		}

		public static string bGY()
		{
			return Cache[24805] ?? DecodeString(24805, 791579, 0);
		}

		public static string bGZ()
		{
			return Cache[24806] ?? DecodeString(24806, 791579, 0);
		}

		public static string bGa()
		{
			return Cache[24807] ?? DecodeString(24807, 791579, 0);
		}

		public static string bGb()
		{
			return Cache[24808] ?? DecodeString(24808, 791579, 0);
		}

		public static string bGc()
		{
			return Cache[24809] ?? DecodeString(24809, 791579, 0);
		}

		public static string bGd()
		{
			return Cache[24810] ?? DecodeString(24810, 791579, 0);
		}

		public static string bGe()
		{
			return Cache[24811] ?? DecodeString(24811, 791579, 0);
		}

		public static string bGf()
		{
			return Cache[24812] ?? DecodeString(24812, 791579, 0);
		}

		public static string bGg()
		{
			return Cache[24813] ?? DecodeString(24813, 791579, 0);
		}

		public static string bGh()
		{
			return Cache[24814] ?? DecodeString(24814, 791579, 0);
		}

		public static string bGi()
		{
			return Cache[24815] ?? DecodeString(24815, 791579, 0);
		}

		public static string bGj()
		{
			return Cache[24816] ?? DecodeString(24816, 791579, 0);
		}

		public static string bGk()
		{
			return Cache[24817] ?? DecodeString(24817, 791579, 0);
		}

		public static string bGp()
		{
			return Cache[24818] ?? DecodeString(24818, 791579, 0);
		}

		public static string bGq()
		{
			return Cache[24819] ?? DecodeString(24819, 791579, 0);
		}

		public static string bGs()
		{
			return Cache[24820] ?? DecodeString(24820, 791579, 0);
		}

		public static string bGv()
		{
			return Cache[24821] ?? DecodeString(24821, 791579, 0);
		}

		public static string bGx()
		{
			return Cache[24822] ?? DecodeString(24822, 791579, 0);
		}

		public static string bGy()
		{
			return Cache[24823] ?? DecodeString(24823, 791579, 0);
		}

		public static string bGz()
		{
			return Cache[24824] ?? DecodeString(24824, 791579, 0);
		}

		public static string bHA()
		{
			return Cache[24825] ?? DecodeString(24825, 791579, 0);
		}

		public static string bHB()
		{
			return Cache[24826] ?? DecodeString(24826, 791579, 0);
		}

		public static string bHC()
		{
			return Cache[24827] ?? DecodeString(24827, 791579, 0);
		}

		public static string bHD()
		{
			return Cache[24828] ?? DecodeString(24828, 791579, 0);
		}

		public static string bHE()
		{
			return Cache[24829] ?? DecodeString(24829, 791579, 0);
		}

		public static string bHF()
		{
			return Cache[24830] ?? DecodeString(24830, 791579, 0);
		}

		public static string bHG()
		{
			return Cache[24831] ?? DecodeString(24831, 791579, 0);
		}

		public static string bHH()
		{
			return Cache[24832] ?? DecodeString(24832, 791579, 0);
		}

		public static string bHI()
		{
			return Cache[24833] ?? DecodeString(24833, 791579, 0);
		}

		public static string bHK()
		{
			return Cache[24834] ?? DecodeString(24834, 791579, 0);
		}

		public static string bHa()
		{
			return Cache[24835] ?? DecodeString(24835, 791579, 0);
		}

		public static string bHb()
		{
			return Cache[24836] ?? DecodeString(24836, 791579, 0);
		}

		public static string bHc()
		{
			return Cache[24837] ?? DecodeString(24837, 791579, 0);
		}

		public static string bHd()
		{
			return Cache[24838] ?? DecodeString(24838, 791579, 0);
		}

		public static string bHe()
		{
			return Cache[24839] ?? DecodeString(24839, 791579, 0);
		}

		public static string bHf()
		{
			return Cache[24840] ?? DecodeString(24840, 791579, 0);
		}

		public static string bHg()
		{
			return Cache[24841] ?? DecodeString(24841, 791579, 0);
		}

		public static string bHh()
		{
			return Cache[24842] ?? DecodeString(24842, 791579, 0);
		}

		public static string bHu()
		{
			return Cache[24843] ?? DecodeString(24843, 791579, 0);
		}

		public static string bHz()
		{
			return Cache[24844] ?? DecodeString(24844, 791579, 0);
		}

		public static string bIE()
		{
			return Cache[24845] ?? DecodeString(24845, 791579, 0);
		}

		public static string bIH()
		{
			return Cache[24846] ?? DecodeString(24846, 791579, 0);
		}

		public static string bII()
		{
			return Cache[24847] ?? DecodeString(24847, 791579, 0);
		}

		public static string bIJ()
		{
			return Cache[24848] ?? DecodeString(24848, 791579, 0);
		}

		public static string bIK()
		{
			return Cache[24849] ?? DecodeString(24849, 791579, 0);
		}

		public static string bIL()
		{
			return Cache[24850] ?? DecodeString(24850, 791579, 0);
		}

		public static string bIM()
		{
			return Cache[24851] ?? DecodeString(24851, 791579, 0);
		}

		public static string bIN()
		{
			return Cache[24852] ?? DecodeString(24852, 791579, 0);
		}

		public static string bIO()
		{
			return Cache[24853] ?? DecodeString(24853, 791579, 0);
		}

		public static string bIP()
		{
			return Cache[24854] ?? DecodeString(24854, 791579, 0);
		}

		public static string bIQ()
		{
			return Cache[24855] ?? DecodeString(24855, 791579, 0);
		}

		public static string bIR()
		{
			return Cache[24856] ?? DecodeString(24856, 791579, 0);
		}

		public static string bIS()
		{
			return Cache[24857] ?? DecodeString(24857, 791579, 0);
		}

		public static string bIT()
		{
			return Cache[24858] ?? DecodeString(24858, 791579, 0);
		}

		public static string bIU()
		{
			return Cache[24859] ?? DecodeString(24859, 791579, 0);
		}

		public static string bIV()
		{
			return Cache[24860] ?? DecodeString(24860, 791579, 0);
		}

		public static string bIW()
		{
			return Cache[24861] ?? DecodeString(24861, 791579, 0);
		}

		public static string bIX()
		{
			return Cache[24862] ?? DecodeString(24862, 791579, 0);
		}

		public static string bIY()
		{
			return Cache[24863] ?? DecodeString(24863, 791579, 0);
		}

		public static string bIZ()
		{
			return Cache[24864] ?? DecodeString(24864, 791579, 0);
		}

		public static string bIg()
		{
			return Cache[24865] ?? DecodeString(24865, 791579, 0);
		}

		public static string bIh()
		{
			return Cache[24866] ?? DecodeString(24866, 791579, 0);
		}

		public static string bIi()
		{
			return Cache[24867] ?? DecodeString(24867, 791579, 0);
		}

		public static string bIj()
		{
			return Cache[24868] ?? DecodeString(24868, 791579, 0);
		}

		public static string bIk()
		{
			return Cache[24869] ?? DecodeString(24869, 791579, 0);
		}

		public static string bIl()
		{
			return Cache[24870] ?? DecodeString(24870, 791579, 0);
		}

		public static string bIm()
		{
			return Cache[24871] ?? DecodeString(24871, 791579, 0);
		}

		public static string bIn()
		{
			return Cache[24872] ?? DecodeString(24872, 791579, 0);
		}

		public static string bIo()
		{
			return Cache[24873] ?? DecodeString(24873, 791579, 0);
		}

		public static string bIp()
		{
			return Cache[24874] ?? DecodeString(24874, 791579, 0);
		}

		public static string bIq()
		{
			return Cache[24875] ?? DecodeString(24875, 791579, 0);
		}

		public static string bIr()
		{
			return Cache[24876] ?? DecodeString(24876, 791579, 0);
		}

		public static string bIs()
		{
			return Cache[24877] ?? DecodeString(24877, 791579, 0);
		}

		public static string bIt()
		{
			return Cache[24878] ?? DecodeString(24878, 791579, 0);
		}

		public static string bIu()
		{
			return Cache[24879] ?? DecodeString(24879, 791579, 0);
		}

		public static string bIv()
		{
			return Cache[24880] ?? DecodeString(24880, 791579, 0);
		}

		public static string bIw()
		{
			return Cache[24881] ?? DecodeString(24881, 791579, 0);
		}

		public static string bIx()
		{
			return Cache[24882] ?? DecodeString(24882, 791579, 0);
		}

		public static string bIy()
		{
			return Cache[24883] ?? DecodeString(24883, 791579, 0);
		}

		public static string bIz()
		{
			return Cache[24884] ?? DecodeString(24884, 791579, 0);
		}

		public static string bJB()
		{
			return Cache[24885] ?? DecodeString(24885, 791579, 0);
		}

		public static string bJC()
		{
			return Cache[24886] ?? DecodeString(24886, 791579, 0);
		}

		public static string bKN()
		{
			return Cache[24887] ?? DecodeString(24887, 791579, 0);
		}

		public static string bKP()
		{
			return Cache[24888] ?? DecodeString(24888, 791579, 0);
		}

		public static string bKQ()
		{
			return Cache[24889] ?? DecodeString(24889, 791579, 0);
		}

		public static string bKR()
		{
			return Cache[24890] ?? DecodeString(24890, 791579, 0);
		}

		public static string bKn()
		{
			return Cache[24891] ?? DecodeString(24891, 791579, 0);
		}

		public static string bKo()
		{
			return Cache[24892] ?? DecodeString(24892, 791579, 0);
		}

		public static string bKr()
		{
			return Cache[24893] ?? DecodeString(24893, 791579, 0);
		}

		public static string bKw()
		{
			return Cache[24894] ?? DecodeString(24894, 791579, 0);
		}

		public static string bLB()
		{
			return Cache[24895] ?? DecodeString(24895, 791579, 0);
		}

		public static string bLG()
		{
			return Cache[24896] ?? DecodeString(24896, 791579, 0);
		}

		public static string bLJ()
		{
			return Cache[24897] ?? DecodeString(24897, 791579, 0);
		}

		public static string bLW()
		{
			return Cache[24898] ?? DecodeString(24898, 791579, 0);
		}

		public static string bLf()
		{
			return Cache[24899] ?? DecodeString(24899, 791579, 0);
		}

		public static string bLg()
		{
			return Cache[24900] ?? DecodeString(24900, 791579, 0);
		}

		public static string bMC()
		{
			return Cache[24901] ?? DecodeString(24901, 791579, 0);
		}

		public static string bMM()
		{
			return Cache[24902] ?? DecodeString(24902, 791579, 0);
		}

		public static string bMP()
		{
			return Cache[24903] ?? DecodeString(24903, 791579, 0);
		}

		public static string bMU()
		{
			return Cache[24904] ?? DecodeString(24904, 791579, 0);
		}

		public static string bMV()
		{
			return Cache[24905] ?? DecodeString(24905, 791579, 0);
		}

		public static string bMW()
		{
			return Cache[24906] ?? DecodeString(24906, 791579, 0);
		}

		public static string bMX()
		{
			return Cache[24907] ?? DecodeString(24907, 791579, 0);
		}

		public static string bMn()
		{
			return Cache[24908] ?? DecodeString(24908, 791579, 0);
		}

		public static string bMr()
		{
			return Cache[24909] ?? DecodeString(24909, 791579, 0);
		}

		public static string bMu()
		{
			return Cache[24910] ?? DecodeString(24910, 791579, 0);
		}

		public static string bMx()
		{
			return Cache[24911] ?? DecodeString(24911, 791579, 0);
		}

		public static string bNA()
		{
			return Cache[24912] ?? DecodeString(24912, 791579, 0);
		}

		public static string bNK()
		{
			return Cache[24913] ?? DecodeString(24913, 791579, 0);
		}

		public static string bNc()
		{
			return Cache[24914] ?? DecodeString(24914, 791579, 0);
		}

		public static string bNq()
		{
			return Cache[24915] ?? DecodeString(24915, 791579, 0);
		}

		public static string bOX()
		{
			return Cache[24916] ?? DecodeString(24916, 791579, 0);
		}

		public static string bOY()
		{
			return Cache[24917] ?? DecodeString(24917, 791579, 0);
		}

		public static string bOk()
		{
			return Cache[24918] ?? DecodeString(24918, 791579, 0);
		}

		public static string bOv()
		{
			return Cache[24919] ?? DecodeString(24919, 791579, 0);
		}

		public static string bPH()
		{
			return Cache[24920] ?? DecodeString(24920, 791579, 0);
		}

		public static string bQA()
		{
			return Cache[24921] ?? DecodeString(24921, 791579, 0);
		}

		public static string bQB()
		{
			return Cache[24922] ?? DecodeString(24922, 791579, 0);
		}

		public static string bQC()
		{
			return Cache[24923] ?? DecodeString(24923, 791579, 0);
		}

		public static string bQD()
		{
			return Cache[24924] ?? DecodeString(24924, 791579, 0);
		}

		public static string bQE()
		{
			return Cache[24925] ?? DecodeString(24925, 791579, 0);
		}

		public static string bQF()
		{
			return Cache[24926] ?? DecodeString(24926, 791579, 0);
		}

		public static string bQR()
		{
			return Cache[24927] ?? DecodeString(24927, 791579, 0);
		}

		public static string bQW()
		{
			return Cache[24928] ?? DecodeString(24928, 791579, 0);
		}

		public static string bQa()
		{
			return Cache[24929] ?? DecodeString(24929, 791579, 0);
		}

		public static string bQb()
		{
			return Cache[24930] ?? DecodeString(24930, 791579, 0);
		}

		public static string bQc()
		{
			return Cache[24931] ?? DecodeString(24931, 791579, 0);
		}

		public static string bQd()
		{
			return Cache[24932] ?? DecodeString(24932, 791579, 0);
		}

		public static string bQe()
		{
			return Cache[24933] ?? DecodeString(24933, 791579, 0);
		}

		public static string bQf()
		{
			return Cache[24934] ?? DecodeString(24934, 791579, 0);
		}

		public static string bQk()
		{
			return Cache[24935] ?? DecodeString(24935, 791579, 0);
		}

		public static string bQq()
		{
			return Cache[24936] ?? DecodeString(24936, 791579, 0);
		}

		public static string bQv()
		{
			return Cache[24937] ?? DecodeString(24937, 791579, 0);
		}

		public static string bRJ()
		{
			return Cache[24938] ?? DecodeString(24938, 791579, 0);
		}

		public static string bRN()
		{
			return Cache[24939] ?? DecodeString(24939, 791579, 0);
		}

		public static string bRU()
		{
			return Cache[24940] ?? DecodeString(24940, 791579, 0);
		}

		public static string bRV()
		{
			return Cache[24941] ?? DecodeString(24941, 791579, 0);
		}

		public static string bRW()
		{
			return Cache[24942] ?? DecodeString(24942, 791579, 0);
		}

		public static string bRX()
		{
			return Cache[24943] ?? DecodeString(24943, 791579, 0);
		}

		public static string bRY()
		{
			return Cache[24944] ?? DecodeString(24944, 791579, 0);
		}

		public static string bRZ()
		{
			return Cache[24945] ?? DecodeString(24945, 791579, 0);
		}

		public static string bRk()
		{
			return Cache[24946] ?? DecodeString(24946, 791579, 0);
		}

		public static string bRo()
		{
			return Cache[24947] ?? DecodeString(24947, 791579, 0);
		}

		public static string bRs()
		{
			return Cache[24948] ?? DecodeString(24948, 791579, 0);
		}

		public static string bRu()
		{
			return Cache[24949] ?? DecodeString(24949, 791579, 0);
		}

		public static string bRv()
		{
			return Cache[24950] ?? DecodeString(24950, 791579, 0);
		}

		public static string bRw()
		{
			return Cache[24951] ?? DecodeString(24951, 791579, 0);
		}

		public static string bRx()
		{
			return Cache[24952] ?? DecodeString(24952, 791579, 0);
		}

		public static string bRy()
		{
			return Cache[24953] ?? DecodeString(24953, 791579, 0);
		}

		public static string bRz()
		{
			return Cache[24954] ?? DecodeString(24954, 791579, 0);
		}

		public static string bSC()
		{
			return Cache[24955] ?? DecodeString(24955, 791579, 0);
		}

		public static string bSI()
		{
			return Cache[24956] ?? DecodeString(24956, 791579, 0);
		}

		public static string bSN()
		{
			return Cache[24957] ?? DecodeString(24957, 791579, 0);
		}

		public static string bSO()
		{
			return Cache[24958] ?? DecodeString(24958, 791579, 0);
		}

		public static string bSP()
		{
			return Cache[24959] ?? DecodeString(24959, 791579, 0);
		}

		public static string bSQ()
		{
			return Cache[24960] ?? DecodeString(24960, 791579, 0);
		}

		public static string bSR()
		{
			return Cache[24961] ?? DecodeString(24961, 791579, 0);
		}

		public static string bSS()
		{
			return Cache[24962] ?? DecodeString(24962, 791579, 0);
		}

		public static string bST()
		{
			return Cache[24963] ?? DecodeString(24963, 791579, 0);
		}

		public static string bSU()
		{
			return Cache[24964] ?? DecodeString(24964, 791579, 0);
		}

		public static string bSV()
		{
			return Cache[24965] ?? DecodeString(24965, 791579, 0);
		}

		public static string bSW()
		{
			return Cache[24966] ?? DecodeString(24966, 791579, 0);
		}

		public static string bSX()
		{
			return Cache[24967] ?? DecodeString(24967, 791579, 0);
		}

		public static string bSY()
		{
			return Cache[24968] ?? DecodeString(24968, 791579, 0);
		}

		public static string bSZ()
		{
			return Cache[24969] ?? DecodeString(24969, 791579, 0);
		}

		public static string bSh()
		{
			return Cache[24970] ?? DecodeString(24970, 791579, 0);
		}

		public static string bSm()
		{
			return Cache[24971] ?? DecodeString(24971, 791579, 0);
		}

		public static string bSn()
		{
			return Cache[24972] ?? DecodeString(24972, 791579, 0);
		}

		public static string bSo()
		{
			return Cache[24973] ?? DecodeString(24973, 791579, 0);
		}

		public static string bSp()
		{
			return Cache[24974] ?? DecodeString(24974, 791579, 0);
		}

		public static string bSq()
		{
			return Cache[24975] ?? DecodeString(24975, 791579, 0);
		}

		public static string bSr()
		{
			return Cache[24976] ?? DecodeString(24976, 791579, 0);
		}

		public static string bSs()
		{
			return Cache[24977] ?? DecodeString(24977, 791579, 0);
		}

		public static string bSt()
		{
			return Cache[24978] ?? DecodeString(24978, 791579, 0);
		}

		public static string bSu()
		{
			return Cache[24979] ?? DecodeString(24979, 791579, 0);
		}

		public static string bSv()
		{
			return Cache[24980] ?? DecodeString(24980, 791579, 0);
		}

		public static string bSw()
		{
			return Cache[24981] ?? DecodeString(24981, 791579, 0);
		}

		public static string bSx()
		{
			return Cache[24982] ?? DecodeString(24982, 791579, 0);
		}

		public static string bSy()
		{
			return Cache[24983] ?? DecodeString(24983, 791579, 0);
		}

		public static string bSz()
		{
			return Cache[24984] ?? DecodeString(24984, 791579, 0);
		}

		public static string bTb()
		{
			return Cache[24985] ?? DecodeString(24985, 791579, 0);
		}

		public static string bTq()
		{
			return Cache[24986] ?? DecodeString(24986, 791579, 0);
		}

		public static string bUA()
		{
			return Cache[24987] ?? DecodeString(24987, 791579, 0);
		}

		public static string bUB()
		{
			return Cache[24988] ?? DecodeString(24988, 791579, 0);
		}

		public static string bUC()
		{
			return Cache[24989] ?? DecodeString(24989, 791579, 0);
		}

		public static string bUD()
		{
			return Cache[24990] ?? DecodeString(24990, 791579, 0);
		}

		public static string bUE()
		{
			return Cache[24991] ?? DecodeString(24991, 791579, 0);
		}

		public static string bUF()
		{
			return Cache[24992] ?? DecodeString(24992, 791579, 0);
		}

		public static string bUG()
		{
			return Cache[24993] ?? DecodeString(24993, 791579, 0);
		}

		public static string bUH()
		{
			return Cache[24994] ?? DecodeString(24994, 791579, 0);
		}

		public static string bUI()
		{
			return Cache[24995] ?? DecodeString(24995, 791579, 0);
		}

		public static string bUJ()
		{
			return Cache[24996] ?? DecodeString(24996, 791579, 0);
		}

		public static string bUK()
		{
			return Cache[24997] ?? DecodeString(24997, 791579, 0);
		}

		public static string bUL()
		{
			return Cache[24998] ?? DecodeString(24998, 791579, 0);
		}

		public static string bUM()
		{
			return Cache[24999] ?? DecodeString(24999, 791579, 0);
		}

		public static string bUN()
		{
			return Cache[25000] ?? DecodeString(25000, 791579, 0);
		}

		public static string bUO()
		{
			return Cache[25001] ?? DecodeString(25001, 791579, 0);
		}

		public static string bUP()
		{
			return Cache[25002] ?? DecodeString(25002, 791579, 0);
		}

		public static string bUQ()
		{
			return Cache[25003] ?? DecodeString(25003, 791579, 0);
		}

		public static string bUR()
		{
			return Cache[25004] ?? DecodeString(25004, 791579, 0);
		}

		public static string bUS()
		{
			return Cache[25005] ?? DecodeString(25005, 791579, 0);
		}

		public static string bUT()
		{
			return Cache[25006] ?? DecodeString(25006, 791579, 0);
		}

		public static string bUU()
		{
			return Cache[25007] ?? DecodeString(25007, 791579, 0);
		}

		public static string bUV()
		{
			return Cache[25008] ?? DecodeString(25008, 791579, 0);
		}

		public static string bUW()
		{
			return Cache[25009] ?? DecodeString(25009, 791579, 0);
		}

		public static string bUX()
		{
			return Cache[25010] ?? DecodeString(25010, 791579, 0);
		}

		public static string bUY()
		{
			return Cache[25011] ?? DecodeString(25011, 791579, 0);
		}

		public static string bUZ()
		{
			return Cache[25012] ?? DecodeString(25012, 791579, 0);
		}

		public static string bUa()
		{
			return Cache[25013] ?? DecodeString(25013, 791579, 0);
		}

		public static string bUb()
		{
			return Cache[25014] ?? DecodeString(25014, 791579, 0);
		}

		public static string bUc()
		{
			return Cache[25015] ?? DecodeString(25015, 791579, 0);
		}

		public static string bUd()
		{
			return Cache[25016] ?? DecodeString(25016, 791579, 0);
		}

		public static string bUe()
		{
			return Cache[25017] ?? DecodeString(25017, 791579, 0);
		}

		public static string bUf()
		{
			return Cache[25018] ?? DecodeString(25018, 791579, 0);
		}

		public static string bUg()
		{
			return Cache[25019] ?? DecodeString(25019, 791579, 0);
		}

		public static string bUh()
		{
			return Cache[25020] ?? DecodeString(25020, 791579, 0);
		}

		public static string bUi()
		{
			return Cache[25021] ?? DecodeString(25021, 791579, 0);
		}

		public static string bUj()
		{
			return Cache[25022] ?? DecodeString(25022, 791579, 0);
		}

		public static string bUk()
		{
			return Cache[25023] ?? DecodeString(25023, 791579, 0);
		}

		public static string bUl()
		{
			return Cache[25024] ?? DecodeString(25024, 791579, 0);
		}

		public static string bUm()
		{
			return Cache[25025] ?? DecodeString(25025, 791579, 0);
		}

		public static string bUn()
		{
			return Cache[25026] ?? DecodeString(25026, 791579, 0);
		}

		public static string bUo()
		{
			return Cache[25027] ?? DecodeString(25027, 791579, 0);
		}

		public static string bUp()
		{
			return Cache[25028] ?? DecodeString(25028, 791579, 0);
		}

		public static string bUq()
		{
			return Cache[25029] ?? DecodeString(25029, 791579, 0);
		}

		public static string bUr()
		{
			return Cache[25030] ?? DecodeString(25030, 791579, 0);
		}

		public static string bUs()
		{
			return Cache[25031] ?? DecodeString(25031, 791579, 0);
		}

		public static string bUt()
		{
			return Cache[25032] ?? DecodeString(25032, 791579, 0);
		}

		public static string bUu()
		{
			return Cache[25033] ?? DecodeString(25033, 791579, 0);
		}

		public static string bUv()
		{
			return Cache[25034] ?? DecodeString(25034, 791579, 0);
		}

		public static string bUw()
		{
			return Cache[25035] ?? DecodeString(25035, 791579, 0);
		}

		public static string bUx()
		{
			return Cache[25036] ?? DecodeString(25036, 791579, 0);
		}

		public static string bUy()
		{
			return Cache[25037] ?? DecodeString(25037, 791579, 0);
		}

		public static string bUz()
		{
			return Cache[25038] ?? DecodeString(25038, 791579, 0);
		}

		public static string bVA()
		{
			return Cache[25039] ?? DecodeString(25039, 791579, 0);
		}

		public static string bVB()
		{
			return Cache[25040] ?? DecodeString(25040, 791579, 0);
		}

		public static string bVC()
		{
			return Cache[25041] ?? DecodeString(25041, 791579, 0);
		}

		public static string bVD()
		{
			return Cache[25042] ?? DecodeString(25042, 791579, 0);
		}

		public static string bVE()
		{
			return Cache[25043] ?? DecodeString(25043, 791579, 0);
		}

		public static string bVF()
		{
			return Cache[25044] ?? DecodeString(25044, 791579, 0);
		}

		public static string bVG()
		{
			return Cache[25045] ?? DecodeString(25045, 791579, 0);
		}

		public static string bVH()
		{
			return Cache[25046] ?? DecodeString(25046, 791579, 0);
		}

		public static string bVI()
		{
			return Cache[25047] ?? DecodeString(25047, 791579, 0);
		}

		public static string bVJ()
		{
			return Cache[25048] ?? DecodeString(25048, 791579, 0);
		}

		public static string bVK()
		{
			return Cache[25049] ?? DecodeString(25049, 791579, 0);
		}

		public static string bVL()
		{
			return Cache[25050] ?? DecodeString(25050, 791579, 0);
		}

		public static string bVM()
		{
			return Cache[25051] ?? DecodeString(25051, 791579, 0);
		}

		public static string bVN()
		{
			return Cache[25052] ?? DecodeString(25052, 791579, 0);
		}

		public static string bVO()
		{
			return Cache[25053] ?? DecodeString(25053, 791579, 0);
		}

		public static string bVP()
		{
			return Cache[25054] ?? DecodeString(25054, 791579, 0);
		}

		public static string bVQ()
		{
			return Cache[25055] ?? DecodeString(25055, 791579, 0);
		}

		public static string bVR()
		{
			return Cache[25056] ?? DecodeString(25056, 791579, 0);
		}

		public static string bVS()
		{
			return Cache[25057] ?? DecodeString(25057, 791579, 0);
		}

		public static string bVT()
		{
			return Cache[25058] ?? DecodeString(25058, 791579, 0);
		}

		public static string bVU()
		{
			return Cache[25059] ?? DecodeString(25059, 791579, 0);
		}

		public static string bVV()
		{
			return Cache[25060] ?? DecodeString(25060, 791579, 0);
		}

		public static string bVW()
		{
			return Cache[25061] ?? DecodeString(25061, 791579, 0);
		}

		public static string bVX()
		{
			return Cache[25062] ?? DecodeString(25062, 791579, 0);
		}

		public static string bVY()
		{
			return Cache[25063] ?? DecodeString(25063, 791579, 0);
		}

		public static string bVZ()
		{
			return Cache[25064] ?? DecodeString(25064, 791579, 0);
		}

		public static string bVa()
		{
			return Cache[25065] ?? DecodeString(25065, 791579, 0);
		}

		public static string bVb()
		{
			return Cache[25066] ?? DecodeString(25066, 791579, 0);
		}

		public static string bVc()
		{
			return Cache[25067] ?? DecodeString(25067, 791579, 0);
		}

		public static string bVd()
		{
			return Cache[25068] ?? DecodeString(25068, 791579, 0);
		}

		public static string bVe()
		{
			return Cache[25069] ?? DecodeString(25069, 791579, 0);
		}

		public static string bVf()
		{
			return Cache[25070] ?? DecodeString(25070, 791579, 0);
		}

		public static string bVg()
		{
			return Cache[25071] ?? DecodeString(25071, 791579, 0);
		}

		public static string bVh()
		{
			return Cache[25072] ?? DecodeString(25072, 791579, 0);
		}

		public static string bVi()
		{
			return Cache[25073] ?? DecodeString(25073, 791579, 0);
		}

		public static string bVj()
		{
			return Cache[25074] ?? DecodeString(25074, 791579, 0);
		}

		public static string bVk()
		{
			return Cache[25075] ?? DecodeString(25075, 791579, 0);
		}

		public static string bVl()
		{
			return Cache[25076] ?? DecodeString(25076, 791579, 0);
		}

		public static string bVm()
		{
			return Cache[25077] ?? DecodeString(25077, 791579, 0);
		}

		public static string bVn()
		{
			return Cache[25078] ?? DecodeString(25078, 791579, 0);
		}

		public static string bVo()
		{
			return Cache[25079] ?? DecodeString(25079, 791579, 0);
		}

		public static string bVp()
		{
			return Cache[25080] ?? DecodeString(25080, 791579, 0);
		}

		public static string bVq()
		{
			return Cache[25081] ?? DecodeString(25081, 791579, 0);
		}

		public static string bVr()
		{
			return Cache[25082] ?? DecodeString(25082, 791579, 0);
		}

		public static string bVs()
		{
			return Cache[25083] ?? DecodeString(25083, 791579, 0);
		}

		public static string bVt()
		{
			return Cache[25084] ?? DecodeString(25084, 791579, 0);
		}

		public static string bVu()
		{
			return Cache[25085] ?? DecodeString(25085, 791579, 0);
		}

		public static string bVv()
		{
			return Cache[25086] ?? DecodeString(25086, 791579, 0);
		}

		public static string bVw()
		{
			return Cache[25087] ?? DecodeString(25087, 791579, 0);
		}

		public static string bVx()
		{
			return Cache[25088] ?? DecodeString(25088, 791579, 0);
		}

		public static string bVy()
		{
			return Cache[25089] ?? DecodeString(25089, 791579, 0);
		}

		public static string bVz()
		{
			return Cache[25090] ?? DecodeString(25090, 791579, 0);
		}

		public static string bWC()
		{
			return Cache[25091] ?? DecodeString(25091, 791579, 0);
		}

		public static string bWL()
		{
			return Cache[25092] ?? DecodeString(25092, 791579, 0);
		}

		public static string bXB()
		{
			return Cache[25093] ?? DecodeString(25093, 791579, 0);
		}

		public static string bXC()
		{
			return Cache[25094] ?? DecodeString(25094, 791579, 0);
		}

		public static string bXE()
		{
			return Cache[25095] ?? DecodeString(25095, 791579, 0);
		}

		public static string bXK()
		{
			return Cache[25096] ?? DecodeString(25096, 791579, 0);
		}

		public static string bXL()
		{
			return Cache[25097] ?? DecodeString(25097, 791579, 0);
		}

		public static string bXZ()
		{
			return Cache[25098] ?? DecodeString(25098, 791579, 0);
		}

		public static string bXc()
		{
			return Cache[25099] ?? DecodeString(25099, 791579, 0);
		}

		public static string bXe()
		{
			return Cache[25100] ?? DecodeString(25100, 791579, 0);
		}

		public static string bXf()
		{
			return Cache[25101] ?? DecodeString(25101, 791579, 0);
		}

		public static string bXh()
		{
			return Cache[25102] ?? DecodeString(25102, 791579, 0);
		}

		public static string bXk()
		{
			return Cache[25103] ?? DecodeString(25103, 791579, 0);
		}

		public static string bXu()
		{
			return Cache[25104] ?? DecodeString(25104, 791579, 0);
		}

		public static string bXx()
		{
			return Cache[25105] ?? DecodeString(25105, 791579, 0);
		}

		public static string bYA()
		{
			return Cache[25106] ?? DecodeString(25106, 791579, 0);
		}

		public static string bYJ()
		{
			return Cache[25107] ?? DecodeString(25107, 791579, 0);
		}

		public static string bYS()
		{
			return Cache[25108] ?? DecodeString(25108, 791579, 0);
		}

		public static string bYU()
		{
			return Cache[25109] ?? DecodeString(25109, 791579, 0);
		}

		public static string bYV()
		{
			return Cache[25110] ?? DecodeString(25110, 791579, 0);
		}

		public static string bYX()
		{
			return Cache[25111] ?? DecodeString(25111, 791579, 0);
		}

		public static string bYd()
		{
			return Cache[25112] ?? DecodeString(25112, 791579, 0);
		}

		public static string baC()
		{
			return Cache[25113] ?? DecodeString(25113, 791579, 0);
		}

		public static string baD()
		{
			return Cache[25114] ?? DecodeString(25114, 791579, 0);
		}

		public static string baE()
		{
			return Cache[25115] ?? DecodeString(25115, 791579, 0);
		}

		public static string baF()
		{
			return Cache[25116] ?? DecodeString(25116, 791579, 0);
		}

		public static string baG()
		{
			return Cache[25117] ?? DecodeString(25117, 791579, 0);
		}

		public static string baH()
		{
			return Cache[25118] ?? DecodeString(25118, 791579, 0);
		}

		public static string baI()
		{
			return Cache[25119] ?? DecodeString(25119, 791579, 0);
		}

		public static string baJ()
		{
			return Cache[25120] ?? DecodeString(25120, 791579, 0);
		}

		public static string baK()
		{
			return Cache[25121] ?? DecodeString(25121, 791579, 0);
		}

		public static string baL()
		{
			return Cache[25122] ?? DecodeString(25122, 791579, 0);
		}

		public static string baM()
		{
			return Cache[25123] ?? DecodeString(25123, 791579, 0);
		}

		public static string baN()
		{
			return Cache[25124] ?? DecodeString(25124, 791579, 0);
		}

		public static string baO()
		{
			return Cache[25125] ?? DecodeString(25125, 791579, 0);
		}

		public static string baP()
		{
			return Cache[25126] ?? DecodeString(25126, 791579, 0);
		}

		public static string baQ()
		{
			return Cache[25127] ?? DecodeString(25127, 791579, 0);
		}

		public static string baR()
		{
			return Cache[25128] ?? DecodeString(25128, 791579, 0);
		}

		public static string baS()
		{
			return Cache[25129] ?? DecodeString(25129, 791579, 0);
		}

		public static string baT()
		{
			return Cache[25130] ?? DecodeString(25130, 791579, 0);
		}

		public static string baU()
		{
			return Cache[25131] ?? DecodeString(25131, 791579, 0);
		}

		public static string baV()
		{
			return Cache[25132] ?? DecodeString(25132, 791579, 0);
		}

		public static string baW()
		{
			return Cache[25133] ?? DecodeString(25133, 791579, 0);
		}

		public static string baZ()
		{
			return Cache[25134] ?? DecodeString(25134, 791579, 0);
		}

		public static string bac()
		{
			return Cache[25135] ?? DecodeString(25135, 791579, 0);
		}

		public static string bad()
		{
			return Cache[25136] ?? DecodeString(25136, 791579, 0);
		}

		public static string bae()
		{
			return Cache[25137] ?? DecodeString(25137, 791579, 0);
		}

		public static string baf()
		{
			return Cache[25138] ?? DecodeString(25138, 791579, 0);
		}

		public static string bag()
		{
			return Cache[25139] ?? DecodeString(25139, 791579, 0);
		}

		public static string bah()
		{
			return Cache[25140] ?? DecodeString(25140, 791579, 0);
		}

		public static string bai()
		{
			return Cache[25141] ?? DecodeString(25141, 791579, 0);
		}

		public static string baj()
		{
			return Cache[25142] ?? DecodeString(25142, 791579, 0);
		}

		public static string bak()
		{
			return Cache[25143] ?? DecodeString(25143, 791579, 0);
		}

		public static string bal()
		{
			return Cache[25144] ?? DecodeString(25144, 791579, 0);
		}

		public static string bam()
		{
			return Cache[25145] ?? DecodeString(25145, 791579, 0);
		}

		public static string ban()
		{
			return Cache[25146] ?? DecodeString(25146, 791579, 0);
		}

		public static string bao()
		{
			return Cache[25147] ?? DecodeString(25147, 791579, 0);
		}

		public static string bap()
		{
			return Cache[25148] ?? DecodeString(25148, 791579, 0);
		}

		public static string baq()
		{
			return Cache[25149] ?? DecodeString(25149, 791579, 0);
		}

		public static string bar()
		{
			return Cache[25150] ?? DecodeString(25150, 791579, 0);
		}

		public static string bas()
		{
			return Cache[25151] ?? DecodeString(25151, 791579, 0);
		}

		public static string bat()
		{
			return Cache[25152] ?? DecodeString(25152, 791579, 0);
		}

		public static string bau()
		{
			return Cache[25153] ?? DecodeString(25153, 791579, 0);
		}

		public static string bav()
		{
			return Cache[25154] ?? DecodeString(25154, 791579, 0);
		}

		public static string bbI()
		{
			return Cache[25155] ?? DecodeString(25155, 791579, 0);
		}

		public static string bbf()
		{
			return Cache[25156] ?? DecodeString(25156, 791579, 0);
		}

		public static string bcO()
		{
			return Cache[25157] ?? DecodeString(25157, 791579, 0);
		}

		public static string bcb()
		{
			return Cache[25158] ?? DecodeString(25158, 791579, 0);
		}

		public static string bdD()
		{
			return Cache[25159] ?? DecodeString(25159, 791579, 0);
		}

		public static string bdx()
		{
			return Cache[25160] ?? DecodeString(25160, 791579, 0);
		}

		public static string beE()
		{
			return Cache[25161] ?? DecodeString(25161, 791579, 0);
		}

		public static string beF()
		{
			return Cache[25162] ?? DecodeString(25162, 791579, 0);
		}

		public static string bea()
		{
			return Cache[25163] ?? DecodeString(25163, 791579, 0);
		}

		public static string bee()
		{
			return Cache[25164] ?? DecodeString(25164, 791579, 0);
		}

		public static string bej()
		{
			return Cache[25165] ?? DecodeString(25165, 791579, 0);
		}

		public static string bek()
		{
			return Cache[25166] ?? DecodeString(25166, 791579, 0);
		}

		public static string bey()
		{
			return Cache[25167] ?? DecodeString(25167, 791579, 0);
		}

		public static string bfJ()
		{
			return Cache[25168] ?? DecodeString(25168, 791579, 0);
		}

		public static string bfZ()
		{
			return Cache[25169] ?? DecodeString(25169, 791579, 0);
		}

		public static string bfa()
		{
			return Cache[25170] ?? DecodeString(25170, 791579, 0);
		}

		public static string bfz()
		{
			return Cache[25171] ?? DecodeString(25171, 791579, 0);
		}

		public static string bgV()
		{
			return Cache[25172] ?? DecodeString(25172, 791579, 0);
		}

		public static string bgW()
		{
			return Cache[25173] ?? DecodeString(25173, 791579, 0);
		}

		public static string bgX()
		{
			return Cache[25174] ?? DecodeString(25174, 791579, 0);
		}

		public static string bgY()
		{
			return Cache[25175] ?? DecodeString(25175, 791579, 0);
		}

		public static string bgZ()
		{
			return Cache[25176] ?? DecodeString(25176, 791579, 0);
		}

		public static string bgn()
		{
			return Cache[25177] ?? DecodeString(25177, 791579, 0);
		}

		public static string bgu()
		{
			return Cache[25178] ?? DecodeString(25178, 791579, 0);
		}

		public static string bgv()
		{
			return Cache[25179] ?? DecodeString(25179, 791579, 0);
		}

		public static string bgw()
		{
			return Cache[25180] ?? DecodeString(25180, 791579, 0);
		}

		public static string bgx()
		{
			return Cache[25181] ?? DecodeString(25181, 791579, 0);
		}

		public static string bgy()
		{
			return Cache[25182] ?? DecodeString(25182, 791579, 0);
		}

		public static string bgz()
		{
			return Cache[25183] ?? DecodeString(25183, 791579, 0);
		}

		public static string bhb()
		{
			return Cache[25184] ?? DecodeString(25184, 791579, 0);
		}

		public static string bhr()
		{
			return Cache[25185] ?? DecodeString(25185, 791579, 0);
		}

		public static string bhu()
		{
			return Cache[25186] ?? DecodeString(25186, 791579, 0);
		}

		public static string biA()
		{
			return Cache[25187] ?? DecodeString(25187, 791579, 0);
		}

		public static string biB()
		{
			return Cache[25188] ?? DecodeString(25188, 791579, 0);
		}

		public static string biC()
		{
			return Cache[25189] ?? DecodeString(25189, 791579, 0);
		}

		public static string biR()
		{
			return Cache[25190] ?? DecodeString(25190, 791579, 0);
		}

		public static string bia()
		{
			return Cache[25191] ?? DecodeString(25191, 791579, 0);
		}

		public static string bib()
		{
			return Cache[25192] ?? DecodeString(25192, 791579, 0);
		}

		public static string bis()
		{
			return Cache[25193] ?? DecodeString(25193, 791579, 0);
		}

		public static string bjB()
		{
			return Cache[25194] ?? DecodeString(25194, 791579, 0);
		}

		public static string bjM()
		{
			return Cache[25195] ?? DecodeString(25195, 791579, 0);
		}

		public static string bjT()
		{
			return Cache[25196] ?? DecodeString(25196, 791579, 0);
		}

		public static string bjb()
		{
			return Cache[25197] ?? DecodeString(25197, 791579, 0);
		}

		public static string bjg()
		{
			return Cache[25198] ?? DecodeString(25198, 791579, 0);
		}

		public static string bjn()
		{
			return Cache[25199] ?? DecodeString(25199, 791579, 0);
		}

		public static string blI()
		{
			return Cache[25200] ?? DecodeString(25200, 791579, 0);
		}

		public static string blL()
		{
			return Cache[25201] ?? DecodeString(25201, 791579, 0);
		}

		public static string blk()
		{
			return Cache[25202] ?? DecodeString(25202, 791579, 0);
		}

		public static string blm()
		{
			return Cache[25203] ?? DecodeString(25203, 791579, 0);
		}

		public static string bln()
		{
			return Cache[25204] ?? DecodeString(25204, 791579, 0);
		}

		public static string blr()
		{
			return Cache[25205] ?? DecodeString(25205, 791579, 0);
		}

		public static string bmD()
		{
			return Cache[25206] ?? DecodeString(25206, 791579, 0);
		}

		public static string bmE()
		{
			return Cache[25207] ?? DecodeString(25207, 791579, 0);
		}

		public static string bmF()
		{
			return Cache[25208] ?? DecodeString(25208, 791579, 0);
		}

		public static string bmG()
		{
			return Cache[25209] ?? DecodeString(25209, 791579, 0);
		}

		public static string bmH()
		{
			return Cache[25210] ?? DecodeString(25210, 791579, 0);
		}

		public static string bmI()
		{
			return Cache[25211] ?? DecodeString(25211, 791579, 0);
		}

		public static string bmJ()
		{
			return Cache[25212] ?? DecodeString(25212, 791579, 0);
		}

		public static string bmK()
		{
			return Cache[25213] ?? DecodeString(25213, 791579, 0);
		}

		public static string bmL()
		{
			return Cache[25214] ?? DecodeString(25214, 791579, 0);
		}

		public static string bmM()
		{
			return Cache[25215] ?? DecodeString(25215, 791579, 0);
		}

		public static string bmN()
		{
			return Cache[25216] ?? DecodeString(25216, 791579, 0);
		}

		public static string bmO()
		{
			return Cache[25217] ?? DecodeString(25217, 791579, 0);
		}

		public static string bmP()
		{
			return Cache[25218] ?? DecodeString(25218, 791579, 0);
		}

		public static string bmQ()
		{
			return Cache[25219] ?? DecodeString(25219, 791579, 0);
		}

		public static string bmR()
		{
			return Cache[25220] ?? DecodeString(25220, 791579, 0);
		}

		public static string bmS()
		{
			return Cache[25221] ?? DecodeString(25221, 791579, 0);
		}

		public static string bmT()
		{
			return Cache[25222] ?? DecodeString(25222, 791579, 0);
		}

		public static string bmU()
		{
			return Cache[25223] ?? DecodeString(25223, 791579, 0);
		}

		public static string bmV()
		{
			return Cache[25224] ?? DecodeString(25224, 791579, 0);
		}

		public static string bmW()
		{
			return Cache[25225] ?? DecodeString(25225, 791579, 0);
		}

		public static string bmX()
		{
			return Cache[25226] ?? DecodeString(25226, 791579, 0);
		}

		public static string bme()
		{
			return Cache[25227] ?? DecodeString(25227, 791579, 0);
		}

		public static string bmf()
		{
			return Cache[25228] ?? DecodeString(25228, 791579, 0);
		}

		public static string bmg()
		{
			return Cache[25229] ?? DecodeString(25229, 791579, 0);
		}

		public static string bmh()
		{
			return Cache[25230] ?? DecodeString(25230, 791579, 0);
		}

		public static string bmi()
		{
			return Cache[25231] ?? DecodeString(25231, 791579, 0);
		}

		public static string bmj()
		{
			return Cache[25232] ?? DecodeString(25232, 791579, 0);
		}

		public static string bmk()
		{
			return Cache[25233] ?? DecodeString(25233, 791579, 0);
		}

		public static string bml()
		{
			return Cache[25234] ?? DecodeString(25234, 791579, 0);
		}

		public static string bmm()
		{
			return Cache[25235] ?? DecodeString(25235, 791579, 0);
		}

		public static string bmn()
		{
			return Cache[25236] ?? DecodeString(25236, 791579, 0);
		}

		public static string bmo()
		{
			return Cache[25237] ?? DecodeString(25237, 791579, 0);
		}

		public static string bmp()
		{
			return Cache[25238] ?? DecodeString(25238, 791579, 0);
		}

		public static string bmq()
		{
			return Cache[25239] ?? DecodeString(25239, 791579, 0);
		}

		public static string bmr()
		{
			return Cache[25240] ?? DecodeString(25240, 791579, 0);
		}

		public static string bms()
		{
			return Cache[25241] ?? DecodeString(25241, 791579, 0);
		}

		public static string bmt()
		{
			return Cache[25242] ?? DecodeString(25242, 791579, 0);
		}

		public static string bmu()
		{
			return Cache[25243] ?? DecodeString(25243, 791579, 0);
		}

		public static string bmv()
		{
			return Cache[25244] ?? DecodeString(25244, 791579, 0);
		}

		public static string bmw()
		{
			return Cache[25245] ?? DecodeString(25245, 791579, 0);
		}

		public static string bmz()
		{
			return Cache[25246] ?? DecodeString(25246, 791579, 0);
		}

		public static string bnM()
		{
			return Cache[25247] ?? DecodeString(25247, 791579, 0);
		}

		public static string boA()
		{
			return Cache[25248] ?? DecodeString(25248, 791579, 0);
		}

		public static string boE()
		{
			return Cache[25249] ?? DecodeString(25249, 791579, 0);
		}

		public static string boc()
		{
			return Cache[25250] ?? DecodeString(25250, 791579, 0);
		}

		public static string bon()
		{
			return Cache[25251] ?? DecodeString(25251, 791579, 0);
		}

		public static string boq()
		{
			return Cache[25252] ?? DecodeString(25252, 791579, 0);
		}

		public static string box()
		{
			return Cache[25253] ?? DecodeString(25253, 791579, 0);
		}

		public static string bpH()
		{
			return Cache[25254] ?? DecodeString(25254, 791579, 0);
		}

		public static string bpI()
		{
			return Cache[25255] ?? DecodeString(25255, 791579, 0);
		}

		public static string bpJ()
		{
			return Cache[25256] ?? DecodeString(25256, 791579, 0);
		}

		public static string bpK()
		{
			return Cache[25257] ?? DecodeString(25257, 791579, 0);
		}

		public static string bpL()
		{
			return Cache[25258] ?? DecodeString(25258, 791579, 0);
		}

		public static string bpM()
		{
			return Cache[25259] ?? DecodeString(25259, 791579, 0);
		}

		public static string bpN()
		{
			return Cache[25260] ?? DecodeString(25260, 791579, 0);
		}

		public static string bpO()
		{
			return Cache[25261] ?? DecodeString(25261, 791579, 0);
		}

		public static string bpP()
		{
			return Cache[25262] ?? DecodeString(25262, 791579, 0);
		}

		public static string bpQ()
		{
			return Cache[25263] ?? DecodeString(25263, 791579, 0);
		}

		public static string bpR()
		{
			return Cache[25264] ?? DecodeString(25264, 791579, 0);
		}

		public static string bpS()
		{
			return Cache[25265] ?? DecodeString(25265, 791579, 0);
		}

		public static string bpT()
		{
			return Cache[25266] ?? DecodeString(25266, 791579, 0);
		}

		public static string bpU()
		{
			return Cache[25267] ?? DecodeString(25267, 791579, 0);
		}

		public static string bpV()
		{
			return Cache[25268] ?? DecodeString(25268, 791579, 0);
		}

		public static string bpW()
		{
			return Cache[25269] ?? DecodeString(25269, 791579, 0);
		}

		public static string bpX()
		{
			return Cache[25270] ?? DecodeString(25270, 791579, 0);
		}

		public static string bpY()
		{
			return Cache[25271] ?? DecodeString(25271, 791579, 0);
		}

		public static string bpZ()
		{
			return Cache[25272] ?? DecodeString(25272, 791579, 0);
		}

		public static string bph()
		{
			return Cache[25273] ?? DecodeString(25273, 791579, 0);
		}

		public static string bpi()
		{
			return Cache[25274] ?? DecodeString(25274, 791579, 0);
		}

		public static string bpj()
		{
			return Cache[25275] ?? DecodeString(25275, 791579, 0);
		}

		public static string bpk()
		{
			return Cache[25276] ?? DecodeString(25276, 791579, 0);
		}

		public static string bpl()
		{
			return Cache[25277] ?? DecodeString(25277, 791579, 0);
		}

		public static string bpm()
		{
			return Cache[25278] ?? DecodeString(25278, 791579, 0);
		}

		public static string bpn()
		{
			return Cache[25279] ?? DecodeString(25279, 791579, 0);
		}

		public static string bpo()
		{
			return Cache[25280] ?? DecodeString(25280, 791579, 0);
		}

		public static string bpp()
		{
			return Cache[25281] ?? DecodeString(25281, 791579, 0);
		}

		public static string bpq()
		{
			return Cache[25282] ?? DecodeString(25282, 791579, 0);
		}

		public static string bpr()
		{
			return Cache[25283] ?? DecodeString(25283, 791579, 0);
		}

		public static string bps()
		{
			return Cache[25284] ?? DecodeString(25284, 791579, 0);
		}

		public static string bpt()
		{
			return Cache[25285] ?? DecodeString(25285, 791579, 0);
		}

		public static string bpu()
		{
			return Cache[25286] ?? DecodeString(25286, 791579, 0);
		}

		public static string bpv()
		{
			return Cache[25287] ?? DecodeString(25287, 791579, 0);
		}

		public static string bpw()
		{
			return Cache[25288] ?? DecodeString(25288, 791579, 0);
		}

		public static string bpx()
		{
			return Cache[25289] ?? DecodeString(25289, 791579, 0);
		}

		public static string bpy()
		{
			return Cache[25290] ?? DecodeString(25290, 791579, 0);
		}

		public static string bpz()
		{
			return Cache[25291] ?? DecodeString(25291, 791579, 0);
		}

		public static string bqC()
		{
			return Cache[25292] ?? DecodeString(25292, 791579, 0);
		}

		public static string bqF()
		{
			return Cache[25293] ?? DecodeString(25293, 791579, 0);
		}

		public static string bql()
		{
			return Cache[25294] ?? DecodeString(25294, 791579, 0);
		}

		public static string brA()
		{
			return Cache[25295] ?? DecodeString(25295, 791579, 0);
		}

		public static string brB()
		{
			return Cache[25296] ?? DecodeString(25296, 791579, 0);
		}

		public static string brC()
		{
			return Cache[25297] ?? DecodeString(25297, 791579, 0);
		}

		public static string brD()
		{
			return Cache[25298] ?? DecodeString(25298, 791579, 0);
		}

		public static string brE()
		{
			return Cache[25299] ?? DecodeString(25299, 791579, 0);
		}

		public static string brF()
		{
			return Cache[25300] ?? DecodeString(25300, 791579, 0);
		}

		public static string brG()
		{
			return Cache[25301] ?? DecodeString(25301, 791579, 0);
		}

		public static string brH()
		{
			return Cache[25302] ?? DecodeString(25302, 791579, 0);
		}

		public static string brI()
		{
			return Cache[25303] ?? DecodeString(25303, 791579, 0);
		}

		public static string brJ()
		{
			return Cache[25304] ?? DecodeString(25304, 791579, 0);
		}

		public static string brK()
		{
			return Cache[25305] ?? DecodeString(25305, 791579, 0);
		}

		public static string brL()
		{
			return Cache[25306] ?? DecodeString(25306, 791579, 0);
		}

		public static string brM()
		{
			return Cache[25307] ?? DecodeString(25307, 791579, 0);
		}

		public static string brN()
		{
			return Cache[25308] ?? DecodeString(25308, 791579, 0);
		}

		public static string brO()
		{
			return Cache[25309] ?? DecodeString(25309, 791579, 0);
		}

		public static string brP()
		{
			return Cache[25310] ?? DecodeString(25310, 791579, 0);
		}

		public static string brQ()
		{
			return Cache[25311] ?? DecodeString(25311, 791579, 0);
		}

		public static string brR()
		{
			return Cache[25312] ?? DecodeString(25312, 791579, 0);
		}

		public static string brS()
		{
			return Cache[25313] ?? DecodeString(25313, 791579, 0);
		}

		public static string brT()
		{
			return Cache[25314] ?? DecodeString(25314, 791579, 0);
		}

		public static string brU()
		{
			return Cache[25315] ?? DecodeString(25315, 791579, 0);
		}

		public static string brV()
		{
			return Cache[25316] ?? DecodeString(25316, 791579, 0);
		}

		public static string brW()
		{
			return Cache[25317] ?? DecodeString(25317, 791579, 0);
		}

		public static string brX()
		{
			return Cache[25318] ?? DecodeString(25318, 791579, 0);
		}

		public static string brY()
		{
			return Cache[25319] ?? DecodeString(25319, 791579, 0);
		}

		public static string bra()
		{
			return Cache[25320] ?? DecodeString(25320, 791579, 0);
		}

		public static string brb()
		{
			return Cache[25321] ?? DecodeString(25321, 791579, 0);
		}

		public static string brc()
		{
			return Cache[25322] ?? DecodeString(25322, 791579, 0);
		}

		public static string brd()
		{
			return Cache[25323] ?? DecodeString(25323, 791579, 0);
		}

		public static string bre()
		{
			return Cache[25324] ?? DecodeString(25324, 791579, 0);
		}

		public static string brf()
		{
			return Cache[25325] ?? DecodeString(25325, 791579, 0);
		}

		public static string brg()
		{
			return Cache[25326] ?? DecodeString(25326, 791579, 0);
		}

		public static string brh()
		{
			return Cache[25327] ?? DecodeString(25327, 791579, 0);
		}

		public static string bri()
		{
			return Cache[25328] ?? DecodeString(25328, 791579, 0);
		}

		public static string brj()
		{
			return Cache[25329] ?? DecodeString(25329, 791579, 0);
		}

		public static string brk()
		{
			return Cache[25330] ?? DecodeString(25330, 791579, 0);
		}

		public static string brl()
		{
			return Cache[25331] ?? DecodeString(25331, 791579, 0);
		}

		public static string brm()
		{
			return Cache[25332] ?? DecodeString(25332, 791579, 0);
		}

		public static string brn()
		{
			return Cache[25333] ?? DecodeString(25333, 791579, 0);
		}

		public static string bro()
		{
			return Cache[25334] ?? DecodeString(25334, 791579, 0);
		}

		public static string brp()
		{
			return Cache[25335] ?? DecodeString(25335, 791579, 0);
		}

		public static string brq()
		{
			return Cache[25336] ?? DecodeString(25336, 791579, 0);
		}

		public static string brr()
		{
			return Cache[25337] ?? DecodeString(25337, 791579, 0);
		}

		public static string brs()
		{
			return Cache[25338] ?? DecodeString(25338, 791579, 0);
		}

		public static string brt()
		{
			return Cache[25339] ?? DecodeString(25339, 791579, 0);
		}

		public static string bru()
		{
			return Cache[25340] ?? DecodeString(25340, 791579, 0);
		}

		public static string brv()
		{
			return Cache[25341] ?? DecodeString(25341, 791579, 0);
		}

		public static string brw()
		{
			return Cache[25342] ?? DecodeString(25342, 791579, 0);
		}

		public static string brx()
		{
			return Cache[25343] ?? DecodeString(25343, 791579, 0);
		}

		public static string bry()
		{
			return Cache[25344] ?? DecodeString(25344, 791579, 0);
		}

		public static string bsA()
		{
			return Cache[25345] ?? DecodeString(25345, 791579, 0);
		}

		public static string bsB()
		{
			return Cache[25346] ?? DecodeString(25346, 791579, 0);
		}

		public static string bsC()
		{
			return Cache[25347] ?? DecodeString(25347, 791579, 0);
		}

		public static string bsD()
		{
			return Cache[25348] ?? DecodeString(25348, 791579, 0);
		}

		public static string bsE()
		{
			return Cache[25349] ?? DecodeString(25349, 791579, 0);
		}

		public static string bsF()
		{
			return Cache[25350] ?? DecodeString(25350, 791579, 0);
		}

		public static string bsG()
		{
			return Cache[25351] ?? DecodeString(25351, 791579, 0);
		}

		public static string bsH()
		{
			return Cache[25352] ?? DecodeString(25352, 791579, 0);
		}

		public static string bsI()
		{
			return Cache[25353] ?? DecodeString(25353, 791579, 0);
		}

		public static string bsJ()
		{
			return Cache[25354] ?? DecodeString(25354, 791579, 0);
		}

		public static string bsK()
		{
			return Cache[25355] ?? DecodeString(25355, 791579, 0);
		}

		public static string bsL()
		{
			return Cache[25356] ?? DecodeString(25356, 791579, 0);
		}

		public static string bsM()
		{
			return Cache[25357] ?? DecodeString(25357, 791579, 0);
		}

		public static string bsN()
		{
			return Cache[25358] ?? DecodeString(25358, 791579, 0);
		}

		public static string bsa()
		{
			return Cache[25359] ?? DecodeString(25359, 791579, 0);
		}

		public static string bsb()
		{
			return Cache[25360] ?? DecodeString(25360, 791579, 0);
		}

		public static string bsc()
		{
			return Cache[25361] ?? DecodeString(25361, 791579, 0);
		}

		public static string bsd()
		{
			return Cache[25362] ?? DecodeString(25362, 791579, 0);
		}

		public static string bse()
		{
			return Cache[25363] ?? DecodeString(25363, 791579, 0);
		}

		public static string bsf()
		{
			return Cache[25364] ?? DecodeString(25364, 791579, 0);
		}

		public static string bsg()
		{
			return Cache[25365] ?? DecodeString(25365, 791579, 0);
		}

		public static string bsh()
		{
			return Cache[25366] ?? DecodeString(25366, 791579, 0);
		}

		public static string bsi()
		{
			return Cache[25367] ?? DecodeString(25367, 791579, 0);
		}

		public static string bsj()
		{
			return Cache[25368] ?? DecodeString(25368, 791579, 0);
		}

		public static string bsk()
		{
			return Cache[25369] ?? DecodeString(25369, 791579, 0);
		}

		public static string bsl()
		{
			return Cache[25370] ?? DecodeString(25370, 791579, 0);
		}

		public static string bsm()
		{
			return Cache[25371] ?? DecodeString(25371, 791579, 0);
		}

		public static string bsn()
		{
			return Cache[25372] ?? DecodeString(25372, 791579, 0);
		}

		public static string bsr()
		{
			return Cache[25373] ?? DecodeString(25373, 791579, 0);
		}

		public static string btN()
		{
			return Cache[25374] ?? DecodeString(25374, 791579, 0);
		}

		public static string btO()
		{
			return Cache[25375] ?? DecodeString(25375, 791579, 0);
		}

		public static string btP()
		{
			return Cache[25376] ?? DecodeString(25376, 791579, 0);
		}

		public static string btQ()
		{
			return Cache[25377] ?? DecodeString(25377, 791579, 0);
		}

		public static string btR()
		{
			return Cache[25378] ?? DecodeString(25378, 791579, 0);
		}

		public static string btS()
		{
			return Cache[25379] ?? DecodeString(25379, 791579, 0);
		}

		public static string btT()
		{
			return Cache[25380] ?? DecodeString(25380, 791579, 0);
		}

		public static string btU()
		{
			return Cache[25381] ?? DecodeString(25381, 791579, 0);
		}

		public static string btV()
		{
			return Cache[25382] ?? DecodeString(25382, 791579, 0);
		}

		public static string btW()
		{
			return Cache[25383] ?? DecodeString(25383, 791579, 0);
		}

		public static string btX()
		{
			return Cache[25384] ?? DecodeString(25384, 791579, 0);
		}

		public static string btY()
		{
			return Cache[25385] ?? DecodeString(25385, 791579, 0);
		}

		public static string btZ()
		{
			return Cache[25386] ?? DecodeString(25386, 791579, 0);
		}

		public static string btk()
		{
			return Cache[25387] ?? DecodeString(25387, 791579, 0);
		}

		public static string btn()
		{
			return Cache[25388] ?? DecodeString(25388, 791579, 0);
		}

		public static string bto()
		{
			return Cache[25389] ?? DecodeString(25389, 791579, 0);
		}

		public static string btp()
		{
			return Cache[25390] ?? DecodeString(25390, 791579, 0);
		}

		public static string btq()
		{
			return Cache[25391] ?? DecodeString(25391, 791579, 0);
		}

		public static string btr()
		{
			return Cache[25392] ?? DecodeString(25392, 791579, 0);
		}

		public static string bts()
		{
			return Cache[25393] ?? DecodeString(25393, 791579, 0);
		}

		public static string btt()
		{
			return Cache[25394] ?? DecodeString(25394, 791579, 0);
		}

		public static string btu()
		{
			return Cache[25395] ?? DecodeString(25395, 791579, 0);
		}

		public static string btv()
		{
			return Cache[25396] ?? DecodeString(25396, 791579, 0);
		}

		public static string btw()
		{
			return Cache[25397] ?? DecodeString(25397, 791579, 0);
		}

		public static string btx()
		{
			return Cache[25398] ?? DecodeString(25398, 791579, 0);
		}

		public static string bty()
		{
			return Cache[25399] ?? DecodeString(25399, 791579, 0);
		}

		public static string btz()
		{
			return Cache[25400] ?? DecodeString(25400, 791579, 0);
		}

		public static string buA()
		{
			return Cache[25401] ?? DecodeString(25401, 791579, 0);
		}

		public static string buB()
		{
			return Cache[25402] ?? DecodeString(25402, 791579, 0);
		}

		public static string buC()
		{
			return Cache[25403] ?? DecodeString(25403, 791579, 0);
		}

		public static string buD()
		{
			return Cache[25404] ?? DecodeString(25404, 791579, 0);
		}

		public static string buE()
		{
			return Cache[25405] ?? DecodeString(25405, 791579, 0);
		}

		public static string buF()
		{
			return Cache[25406] ?? DecodeString(25406, 791579, 0);
		}

		public static string buG()
		{
			return Cache[25407] ?? DecodeString(25407, 791579, 0);
		}

		public static string buH()
		{
			return Cache[25408] ?? DecodeString(25408, 791579, 0);
		}

		public static string buI()
		{
			return Cache[25409] ?? DecodeString(25409, 791579, 0);
		}

		public static string buJ()
		{
			return Cache[25410] ?? DecodeString(25410, 791579, 0);
		}

		public static string buK()
		{
			return Cache[25411] ?? DecodeString(25411, 791579, 0);
		}

		public static string buL()
		{
			return Cache[25412] ?? DecodeString(25412, 791579, 0);
		}

		public static string buM()
		{
			return Cache[25413] ?? DecodeString(25413, 791579, 0);
		}

		public static string buN()
		{
			return Cache[25414] ?? DecodeString(25414, 791579, 0);
		}

		public static string buO()
		{
			return Cache[25415] ?? DecodeString(25415, 791579, 0);
		}

		public static string buP()
		{
			return Cache[25416] ?? DecodeString(25416, 791579, 0);
		}

		public static string buQ()
		{
			return Cache[25417] ?? DecodeString(25417, 791579, 0);
		}

		public static string buR()
		{
			return Cache[25418] ?? DecodeString(25418, 791579, 0);
		}

		public static string buS()
		{
			return Cache[25419] ?? DecodeString(25419, 791579, 0);
		}

		public static string buT()
		{
			return Cache[25420] ?? DecodeString(25420, 791579, 0);
		}

		public static string buU()
		{
			return Cache[25421] ?? DecodeString(25421, 791579, 0);
		}

		public static string buV()
		{
			return Cache[25422] ?? DecodeString(25422, 791579, 0);
		}

		public static string buW()
		{
			return Cache[25423] ?? DecodeString(25423, 791579, 0);
		}

		public static string buX()
		{
			return Cache[25424] ?? DecodeString(25424, 791579, 0);
		}

		public static string buY()
		{
			return Cache[25425] ?? DecodeString(25425, 791579, 0);
		}

		public static string buZ()
		{
			return Cache[25426] ?? DecodeString(25426, 791579, 0);
		}

		public static string bua()
		{
			return Cache[25427] ?? DecodeString(25427, 791579, 0);
		}

		public static string bub()
		{
			return Cache[25428] ?? DecodeString(25428, 791579, 0);
		}

		public static string buc()
		{
			return Cache[25429] ?? DecodeString(25429, 791579, 0);
		}

		public static string bud()
		{
			return Cache[25430] ?? DecodeString(25430, 791579, 0);
		}

		public static string bue()
		{
			return Cache[25431] ?? DecodeString(25431, 791579, 0);
		}

		public static string buf()
		{
			return Cache[25432] ?? DecodeString(25432, 791579, 0);
		}

		public static string bug()
		{
			return Cache[25433] ?? DecodeString(25433, 791579, 0);
		}

		public static string buh()
		{
			return Cache[25434] ?? DecodeString(25434, 791579, 0);
		}

		public static string bui()
		{
			return Cache[25435] ?? DecodeString(25435, 791579, 0);
		}

		public static string buj()
		{
			return Cache[25436] ?? DecodeString(25436, 791579, 0);
		}

		public static string buk()
		{
			return Cache[25437] ?? DecodeString(25437, 791579, 0);
		}

		public static string bul()
		{
			return Cache[25438] ?? DecodeString(25438, 791579, 0);
		}

		public static string bum()
		{
			return Cache[25439] ?? DecodeString(25439, 791579, 0);
		}

		public static string bun()
		{
			return Cache[25440] ?? DecodeString(25440, 791579, 0);
		}

		public static string buo()
		{
			return Cache[25441] ?? DecodeString(25441, 791579, 0);
		}

		public static string bup()
		{
			return Cache[25442] ?? DecodeString(25442, 791579, 0);
		}

		public static string buq()
		{
			return Cache[25443] ?? DecodeString(25443, 791579, 0);
		}

		public static string bur()
		{
			return Cache[25444] ?? DecodeString(25444, 791579, 0);
		}

		public static string bus()
		{
			return Cache[25445] ?? DecodeString(25445, 791579, 0);
		}

		public static string but()
		{
			return Cache[25446] ?? DecodeString(25446, 791579, 0);
		}

		public static string buu()
		{
			return Cache[25447] ?? DecodeString(25447, 791579, 0);
		}

		public static string buv()
		{
			return Cache[25448] ?? DecodeString(25448, 791579, 0);
		}

		public static string buw()
		{
			return Cache[25449] ?? DecodeString(25449, 791579, 0);
		}

		public static string bux()
		{
			return Cache[25450] ?? DecodeString(25450, 791579, 0);
		}

		public static string buy()
		{
			return Cache[25451] ?? DecodeString(25451, 791579, 0);
		}

		public static string buz()
		{
			return Cache[25452] ?? DecodeString(25452, 791579, 0);
		}

		public static string bvA()
		{
			return Cache[25453] ?? DecodeString(25453, 791579, 0);
		}

		public static string bvB()
		{
			return Cache[25454] ?? DecodeString(25454, 791579, 0);
		}

		public static string bvC()
		{
			return Cache[25455] ?? DecodeString(25455, 791579, 0);
		}

		public static string bvD()
		{
			return Cache[25456] ?? DecodeString(25456, 791579, 0);
		}

		public static string bvE()
		{
			return Cache[25457] ?? DecodeString(25457, 791579, 0);
		}

		public static string bvF()
		{
			return Cache[25458] ?? DecodeString(25458, 791579, 0);
		}

		public static string bvG()
		{
			return Cache[25459] ?? DecodeString(25459, 791579, 0);
		}

		public static string bvH()
		{
			return Cache[25460] ?? DecodeString(25460, 791579, 0);
		}

		public static string bvI()
		{
			return Cache[25461] ?? DecodeString(25461, 791579, 0);
		}

		public static string bvJ()
		{
			return Cache[25462] ?? DecodeString(25462, 791579, 0);
		}

		public static string bvK()
		{
			return Cache[25463] ?? DecodeString(25463, 791579, 0);
		}

		public static string bvL()
		{
			return Cache[25464] ?? DecodeString(25464, 791579, 0);
		}

		public static string bvM()
		{
			return Cache[25465] ?? DecodeString(25465, 791579, 0);
		}

		public static string bvN()
		{
			return Cache[25466] ?? DecodeString(25466, 791579, 0);
		}

		public static string bvO()
		{
			return Cache[25467] ?? DecodeString(25467, 791579, 0);
		}

		public static string bvP()
		{
			return Cache[25468] ?? DecodeString(25468, 791579, 0);
		}

		public static string bvQ()
		{
			return Cache[25469] ?? DecodeString(25469, 791579, 0);
		}

		public static string bvR()
		{
			return Cache[25470] ?? DecodeString(25470, 791579, 0);
		}

		public static string bvS()
		{
			return Cache[25471] ?? DecodeString(25471, 791579, 0);
		}

		public static string bvT()
		{
			return Cache[25472] ?? DecodeString(25472, 791579, 0);
		}

		public static string bvU()
		{
			return Cache[25473] ?? DecodeString(25473, 791579, 0);
		}

		public static string bva()
		{
			return Cache[25474] ?? DecodeString(25474, 791579, 0);
		}

		public static string bvb()
		{
			return Cache[25475] ?? DecodeString(25475, 791579, 0);
		}

		public static string bvc()
		{
			return Cache[25476] ?? DecodeString(25476, 791579, 0);
		}

		public static string bvd()
		{
			return Cache[25477] ?? DecodeString(25477, 791579, 0);
		}

		public static string bve()
		{
			return Cache[25478] ?? DecodeString(25478, 791579, 0);
		}

		public static string bvf()
		{
			return Cache[25479] ?? DecodeString(25479, 791579, 0);
		}

		public static string bvg()
		{
			return Cache[25480] ?? DecodeString(25480, 791579, 0);
		}

		public static string bvh()
		{
			return Cache[25481] ?? DecodeString(25481, 791579, 0);
		}

		public static string bvi()
		{
			return Cache[25482] ?? DecodeString(25482, 791579, 0);
		}

		public static string bvj()
		{
			return Cache[25483] ?? DecodeString(25483, 791579, 0);
		}

		public static string bvk()
		{
			return Cache[25484] ?? DecodeString(25484, 791579, 0);
		}

		public static string bvl()
		{
			return Cache[25485] ?? DecodeString(25485, 791579, 0);
		}

		public static string bvm()
		{
			return Cache[25486] ?? DecodeString(25486, 791579, 0);
		}

		public static string bvn()
		{
			return Cache[25487] ?? DecodeString(25487, 791579, 0);
		}

		public static string bvo()
		{
			return Cache[25488] ?? DecodeString(25488, 791579, 0);
		}

		public static string bvp()
		{
			return Cache[25489] ?? DecodeString(25489, 791579, 0);
		}

		public static string bvq()
		{
			return Cache[25490] ?? DecodeString(25490, 791579, 0);
		}

		public static string bvr()
		{
			return Cache[25491] ?? DecodeString(25491, 791579, 0);
		}

		public static string bvs()
		{
			return Cache[25492] ?? DecodeString(25492, 791579, 0);
		}

		public static string bvt()
		{
			return Cache[25493] ?? DecodeString(25493, 791579, 0);
		}

		public static string bvu()
		{
			return Cache[25494] ?? DecodeString(25494, 791579, 0);
		}

		public static string bwK()
		{
			return Cache[25495] ?? DecodeString(25495, 791579, 0);
		}

		public static string bwL()
		{
			return Cache[25496] ?? DecodeString(25496, 791579, 0);
		}

		public static string bwM()
		{
			return Cache[25497] ?? DecodeString(25497, 791579, 0);
		}

		public static string bwN()
		{
			return Cache[25498] ?? DecodeString(25498, 791579, 0);
		}

		public static string bwO()
		{
			return Cache[25499] ?? DecodeString(25499, 791579, 0);
		}

		public static string bwP()
		{
			return Cache[25500] ?? DecodeString(25500, 791579, 0);
		}

		public static string bwQ()
		{
			return Cache[25501] ?? DecodeString(25501, 791579, 0);
		}

		public static string bwS()
		{
			return Cache[25502] ?? DecodeString(25502, 791579, 0);
		}

		public static string bwT()
		{
			return Cache[25503] ?? DecodeString(25503, 791579, 0);
		}

		public static string bwU()
		{
			return Cache[25504] ?? DecodeString(25504, 791579, 0);
		}

		public static string bwV()
		{
			return Cache[25505] ?? DecodeString(25505, 791579, 0);
		}

		public static string bwk()
		{
			return Cache[25506] ?? DecodeString(25506, 791579, 0);
		}

		public static string bwl()
		{
			return Cache[25507] ?? DecodeString(25507, 791579, 0);
		}

		public static string bwm()
		{
			return Cache[25508] ?? DecodeString(25508, 791579, 0);
		}

		public static string bwn()
		{
			return Cache[25509] ?? DecodeString(25509, 791579, 0);
		}

		public static string bwo()
		{
			return Cache[25510] ?? DecodeString(25510, 791579, 0);
		}

		public static string bwp()
		{
			return Cache[25511] ?? DecodeString(25511, 791579, 0);
		}

		public static string bwq()
		{
			return Cache[25512] ?? DecodeString(25512, 791579, 0);
		}

		public static string bwr()
		{
			return Cache[25513] ?? DecodeString(25513, 791579, 0);
		}

		public static string bws()
		{
			return Cache[25514] ?? DecodeString(25514, 791579, 0);
		}

		public static string bwt()
		{
			return Cache[25515] ?? DecodeString(25515, 791579, 0);
		}

		public static string bwu()
		{
			return Cache[25516] ?? DecodeString(25516, 791579, 0);
		}

		public static string bxb()
		{
			return Cache[25517] ?? DecodeString(25517, 791579, 0);
		}

		public static string bxu()
		{
			return Cache[25518] ?? DecodeString(25518, 791579, 0);
		}

		public static string bxx()
		{
			return Cache[25519] ?? DecodeString(25519, 791579, 0);
		}

		public static string cAH()
		{
			return Cache[25520] ?? DecodeString(25520, 791579, 0);
		}

		public static string cAI()
		{
			return Cache[25521] ?? DecodeString(25521, 791579, 0);
		}

		public static string cAJ()
		{
			return Cache[25522] ?? DecodeString(25522, 791579, 0);
		}

		public static string cAK()
		{
			return Cache[25523] ?? DecodeString(25523, 791579, 0);
		}

		public static string cAL()
		{
			return Cache[25524] ?? DecodeString(25524, 791579, 0);
		}

		public static string cAM()
		{
			return Cache[25525] ?? DecodeString(25525, 791579, 0);
		}

		public static string cAN()
		{
			return Cache[25526] ?? DecodeString(25526, 791579, 0);
		}

		public static string cAO()
		{
			return Cache[25527] ?? DecodeString(25527, 791579, 0);
		}

		public static string cAP()
		{
			return Cache[25528] ?? DecodeString(25528, 791579, 0);
		}

		public static string cAQ()
		{
			return Cache[25529] ?? DecodeString(25529, 791579, 0);
		}

		public static string cAR()
		{
			return Cache[25530] ?? DecodeString(25530, 791579, 0);
		}

		public static string cAT()
		{
			return Cache[25531] ?? DecodeString(25531, 791579, 0);
		}

		public static string cAg()
		{
			return Cache[25532] ?? DecodeString(25532, 791579, 0);
		}

		public static string cAh()
		{
			return Cache[25533] ?? DecodeString(25533, 791579, 0);
		}

		public static string cAi()
		{
			return Cache[25534] ?? DecodeString(25534, 791579, 0);
		}

		public static string cAj()
		{
			return Cache[25535] ?? DecodeString(25535, 791579, 0);
		}

		public static string cAk()
		{
			return Cache[25536] ?? DecodeString(25536, 791579, 0);
		}

		public static string cAl()
		{
			return Cache[25537] ?? DecodeString(25537, 791579, 0);
		}

		public static string cAm()
		{
			return Cache[25538] ?? DecodeString(25538, 791579, 0);
		}

		public static string cAn()
		{
			return Cache[25539] ?? DecodeString(25539, 791579, 0);
		}

		public static string cAo()
		{
			return Cache[25540] ?? DecodeString(25540, 791579, 0);
		}

		public static string cAp()
		{
			return Cache[25541] ?? DecodeString(25541, 791579, 0);
		}

		public static string cAq()
		{
			return Cache[25542] ?? DecodeString(25542, 791579, 0);
		}

		public static string cAr()
		{
			return Cache[25543] ?? DecodeString(25543, 791579, 0);
		}

		public static string cBB()
		{
			return Cache[25544] ?? DecodeString(25544, 791579, 0);
		}

		public static string cBC()
		{
			return Cache[25545] ?? DecodeString(25545, 791579, 0);
		}

		public static string cBD()
		{
			return Cache[25546] ?? DecodeString(25546, 791579, 0);
		}

		public static string cBE()
		{
			return Cache[25547] ?? DecodeString(25547, 791579, 0);
		}

		public static string cBF()
		{
			return Cache[25548] ?? DecodeString(25548, 791579, 0);
		}

		public static string cBG()
		{
			return Cache[25549] ?? DecodeString(25549, 791579, 0);
		}

		public static string cBH()
		{
			return Cache[25550] ?? DecodeString(25550, 791579, 0);
		}

		public static string cBI()
		{
			return Cache[25551] ?? DecodeString(25551, 791579, 0);
		}

		public static string cBJ()
		{
			return Cache[25552] ?? DecodeString(25552, 791579, 0);
		}

		public static string cBK()
		{
			return Cache[25553] ?? DecodeString(25553, 791579, 0);
		}

		public static string cBL()
		{
			return Cache[25554] ?? DecodeString(25554, 791579, 0);
		}

		public static string cBM()
		{
			return Cache[25555] ?? DecodeString(25555, 791579, 0);
		}

		public static string cBN()
		{
			return Cache[25556] ?? DecodeString(25556, 791579, 0);
		}

		public static string cBO()
		{
			return Cache[25557] ?? DecodeString(25557, 791579, 0);
		}

		public static string cBP()
		{
			return Cache[25558] ?? DecodeString(25558, 791579, 0);
		}

		public static string cBQ()
		{
			return Cache[25559] ?? DecodeString(25559, 791579, 0);
		}

		public static string cBR()
		{
			return Cache[25560] ?? DecodeString(25560, 791579, 0);
		}

		public static string cBS()
		{
			return Cache[25561] ?? DecodeString(25561, 791579, 0);
		}

		public static string cBT()
		{
			return Cache[25562] ?? DecodeString(25562, 791579, 0);
		}

		public static string cBU()
		{
			return Cache[25563] ?? DecodeString(25563, 791579, 0);
		}

		public static string cBb()
		{
			return Cache[25564] ?? DecodeString(25564, 791579, 0);
		}

		public static string cBc()
		{
			return Cache[25565] ?? DecodeString(25565, 791579, 0);
		}

		public static string cBd()
		{
			return Cache[25566] ?? DecodeString(25566, 791579, 0);
		}

		public static string cBe()
		{
			return Cache[25567] ?? DecodeString(25567, 791579, 0);
		}

		public static string cBf()
		{
			return Cache[25568] ?? DecodeString(25568, 791579, 0);
		}

		public static string cBg()
		{
			return Cache[25569] ?? DecodeString(25569, 791579, 0);
		}

		public static string cBh()
		{
			return Cache[25570] ?? DecodeString(25570, 791579, 0);
		}

		public static string cBi()
		{
			return Cache[25571] ?? DecodeString(25571, 791579, 0);
		}

		public static string cBj()
		{
			return Cache[25572] ?? DecodeString(25572, 791579, 0);
		}

		public static string cBk()
		{
			return Cache[25573] ?? DecodeString(25573, 791579, 0);
		}

		public static string cBl()
		{
			return Cache[25574] ?? DecodeString(25574, 791579, 0);
		}

		public static string cBm()
		{
			return Cache[25575] ?? DecodeString(25575, 791579, 0);
		}

		public static string cBn()
		{
			return Cache[25576] ?? DecodeString(25576, 791579, 0);
		}

		public static string cBo()
		{
			return Cache[25577] ?? DecodeString(25577, 791579, 0);
		}

		public static string cBp()
		{
			return Cache[25578] ?? DecodeString(25578, 791579, 0);
		}

		public static string cBq()
		{
			return Cache[25579] ?? DecodeString(25579, 791579, 0);
		}

		public static string cBr()
		{
			return Cache[25580] ?? DecodeString(25580, 791579, 0);
		}

		public static string cBs()
		{
			return Cache[25581] ?? DecodeString(25581, 791579, 0);
		}

		public static string cBt()
		{
			return Cache[25582] ?? DecodeString(25582, 791579, 0);
		}

		public static string cCB()
		{
			return Cache[25583] ?? DecodeString(25583, 791579, 0);
		}

		public static string cCL()
		{
			return Cache[25584] ?? DecodeString(25584, 791579, 0);
		}

		public static string cCM()
		{
			return Cache[25585] ?? DecodeString(25585, 791579, 0);
		}

		public static string cCN()
		{
			return Cache[25586] ?? DecodeString(25586, 791579, 0);
		}

		public static string cCO()
		{
			return Cache[25587] ?? DecodeString(25587, 791579, 0);
		}

		public static string cCP()
		{
			return Cache[25588] ?? DecodeString(25588, 791579, 0);
		}

		public static string cCQ()
		{
			return Cache[25589] ?? DecodeString(25589, 791579, 0);
		}

		public static string cCR()
		{
			return Cache[25590] ?? DecodeString(25590, 791579, 0);
		}

		public static string cCS()
		{
			return Cache[25591] ?? DecodeString(25591, 791579, 0);
		}

		public static string cCT()
		{
			return Cache[25592] ?? DecodeString(25592, 791579, 0);
		}

		public static string cCU()
		{
			return Cache[25593] ?? DecodeString(25593, 791579, 0);
		}

		public static string cCV()
		{
			return Cache[25594] ?? DecodeString(25594, 791579, 0);
		}

		public static string cCW()
		{
			return Cache[25595] ?? DecodeString(25595, 791579, 0);
		}

		public static string cCX()
		{
			return Cache[25596] ?? DecodeString(25596, 791579, 0);
		}

		public static string cCY()
		{
			return Cache[25597] ?? DecodeString(25597, 791579, 0);
		}

		public static string cCZ()
		{
			return Cache[25598] ?? DecodeString(25598, 791579, 0);
		}

		public static string cCl()
		{
			return Cache[25599] ?? DecodeString(25599, 791579, 0);
		}

		public static string cCm()
		{
			return Cache[25600] ?? DecodeString(25600, 791579, 0);
		}

		public static string cCn()
		{
			return Cache[25601] ?? DecodeString(25601, 791579, 0);
		}

		public static string cCo()
		{
			return Cache[25602] ?? DecodeString(25602, 791579, 0);
		}

		public static string cCp()
		{
			return Cache[25603] ?? DecodeString(25603, 791579, 0);
		}

		public static string cCq()
		{
			return Cache[25604] ?? DecodeString(25604, 791579, 0);
		}

		public static string cCr()
		{
			return Cache[25605] ?? DecodeString(25605, 791579, 0);
		}

		public static string cCs()
		{
			return Cache[25606] ?? DecodeString(25606, 791579, 0);
		}

		public static string cCt()
		{
			return Cache[25607] ?? DecodeString(25607, 791579, 0);
		}

		public static string cCu()
		{
			return Cache[25608] ?? DecodeString(25608, 791579, 0);
		}

		public static string cCv()
		{
			return Cache[25609] ?? DecodeString(25609, 791579, 0);
		}

		public static string cCw()
		{
			return Cache[25610] ?? DecodeString(25610, 791579, 0);
		}

		public static string cCx()
		{
			return Cache[25611] ?? DecodeString(25611, 791579, 0);
		}

		public static string cCy()
		{
			return Cache[25612] ?? DecodeString(25612, 791579, 0);
		}

		public static string cCz()
		{
			return Cache[25613] ?? DecodeString(25613, 791579, 0);
		}

		public static string cDA()
		{
			return Cache[25614] ?? DecodeString(25614, 791579, 0);
		}

		public static string cDB()
		{
			return Cache[25615] ?? DecodeString(25615, 791579, 0);
		}

		public static string cDC()
		{
			return Cache[25616] ?? DecodeString(25616, 791579, 0);
		}

		public static string cDD()
		{
			return Cache[25617] ?? DecodeString(25617, 791579, 0);
		}

		public static string cDE()
		{
			return Cache[25618] ?? DecodeString(25618, 791579, 0);
		}

		public static string cDF()
		{
			return Cache[25619] ?? DecodeString(25619, 791579, 0);
		}

		public static string cDG()
		{
			return Cache[25620] ?? DecodeString(25620, 791579, 0);
		}

		public static string cDH()
		{
			return Cache[25621] ?? DecodeString(25621, 791579, 0);
		}

		public static string cDI()
		{
			return Cache[25622] ?? DecodeString(25622, 791579, 0);
		}

		public static string cDJ()
		{
			return Cache[25623] ?? DecodeString(25623, 791579, 0);
		}

		public static string cDK()
		{
			return Cache[25624] ?? DecodeString(25624, 791579, 0);
		}

		public static string cDL()
		{
			return Cache[25625] ?? DecodeString(25625, 791579, 0);
		}

		public static string cDM()
		{
			return Cache[25626] ?? DecodeString(25626, 791579, 0);
		}

		public static string cDN()
		{
			return Cache[25627] ?? DecodeString(25627, 791579, 0);
		}

		public static string cDO()
		{
			return Cache[25628] ?? DecodeString(25628, 791579, 0);
		}

		public static string cDP()
		{
			return Cache[25629] ?? DecodeString(25629, 791579, 0);
		}

		public static string cDQ()
		{
			return Cache[25630] ?? DecodeString(25630, 791579, 0);
		}

		public static string cDR()
		{
			return Cache[25631] ?? DecodeString(25631, 791579, 0);
		}

		public static string cDS()
		{
			return Cache[25632] ?? DecodeString(25632, 791579, 0);
		}

		public static string cDT()
		{
			return Cache[25633] ?? DecodeString(25633, 791579, 0);
		}

		public static string cDU()
		{
			return Cache[25634] ?? DecodeString(25634, 791579, 0);
		}

		public static string cDV()
		{
			return Cache[25635] ?? DecodeString(25635, 791579, 0);
		}

		public static string cDW()
		{
			return Cache[25636] ?? DecodeString(25636, 791579, 0);
		}

		public static string cDX()
		{
			return Cache[25637] ?? DecodeString(25637, 791579, 0);
		}

		public static string cDY()
		{
			return Cache[25638] ?? DecodeString(25638, 791579, 0);
		}

		public static string cDZ()
		{
			return Cache[25639] ?? DecodeString(25639, 791579, 0);
		}

		public static string cDa()
		{
			return Cache[25640] ?? DecodeString(25640, 791579, 0);
		}

		public static string cDb()
		{
			return Cache[25641] ?? DecodeString(25641, 791579, 0);
		}

		public static string cDc()
		{
			return Cache[25642] ?? DecodeString(25642, 791579, 0);
		}

		public static string cDd()
		{
			return Cache[25643] ?? DecodeString(25643, 791579, 0);
		}

		public static string cDe()
		{
			return Cache[25644] ?? DecodeString(25644, 791579, 0);
		}

		public static string cDf()
		{
			return Cache[25645] ?? DecodeString(25645, 791579, 0);
		}

		public static string cDg()
		{
			return Cache[25646] ?? DecodeString(25646, 791579, 0);
		}

		public static string cDh()
		{
			return Cache[25647] ?? DecodeString(25647, 791579, 0);
		}

		public static string cDi()
		{
			return Cache[25648] ?? DecodeString(25648, 791579, 0);
		}

		public static string cDj()
		{
			return Cache[25649] ?? DecodeString(25649, 791579, 0);
		}

		public static string cDk()
		{
			return Cache[25650] ?? DecodeString(25650, 791579, 0);
		}

		public static string cDl()
		{
			return Cache[25651] ?? DecodeString(25651, 791579, 0);
		}

		public static string cDm()
		{
			return Cache[25652] ?? DecodeString(25652, 791579, 0);
		}

		public static string cDn()
		{
			return Cache[25653] ?? DecodeString(25653, 791579, 0);
		}

		public static string cDo()
		{
			return Cache[25654] ?? DecodeString(25654, 791579, 0);
		}

		public static string cDp()
		{
			return Cache[25655] ?? DecodeString(25655, 791579, 0);
		}

		public static string cDq()
		{
			return Cache[25656] ?? DecodeString(25656, 791579, 0);
		}

		public static string cDr()
		{
			return Cache[25657] ?? DecodeString(25657, 791579, 0);
		}

		public static string cDs()
		{
			return Cache[25658] ?? DecodeString(25658, 791579, 0);
		}

		public static string cDt()
		{
			return Cache[25659] ?? DecodeString(25659, 791579, 0);
		}

		public static string cDu()
		{
			return Cache[25660] ?? DecodeString(25660, 791579, 0);
		}

		public static string cDv()
		{
			return Cache[25661] ?? DecodeString(25661, 791579, 0);
		}

		public static string cDw()
		{
			return Cache[25662] ?? DecodeString(25662, 791579, 0);
		}

		public static string cDx()
		{
			return Cache[25663] ?? DecodeString(25663, 791579, 0);
		}

		public static string cDy()
		{
			return Cache[25664] ?? DecodeString(25664, 791579, 0);
		}

		public static string cDz()
		{
			return Cache[25665] ?? DecodeString(25665, 791579, 0);
		}

		public static string cEA()
		{
			return Cache[25666] ?? DecodeString(25666, 791579, 0);
		}

		public static string cEB()
		{
			return Cache[25667] ?? DecodeString(25667, 791579, 0);
		}

		public static string cEC()
		{
			return Cache[25668] ?? DecodeString(25668, 791579, 0);
		}

		public static string cED()
		{
			return Cache[25669] ?? DecodeString(25669, 791579, 0);
		}

		public static string cEE()
		{
			return Cache[25670] ?? DecodeString(25670, 791579, 0);
		}

		public static string cEF()
		{
			return Cache[25671] ?? DecodeString(25671, 791579, 0);
		}

		public static string cEG()
		{
			return Cache[25672] ?? DecodeString(25672, 791579, 0);
		}

		public static string cEH()
		{
			return Cache[25673] ?? DecodeString(25673, 791579, 0);
		}

		public static string cEI()
		{
			return Cache[25674] ?? DecodeString(25674, 791579, 0);
		}

		public static string cEJ()
		{
			return Cache[25675] ?? DecodeString(25675, 791579, 0);
		}

		public static string cEK()
		{
			return Cache[25676] ?? DecodeString(25676, 791579, 0);
		}

		public static string cEL()
		{
			return Cache[25677] ?? DecodeString(25677, 791579, 0);
		}

		public static string cEM()
		{
			return Cache[25678] ?? DecodeString(25678, 791579, 0);
		}

		public static string cEN()
		{
			return Cache[25679] ?? DecodeString(25679, 791579, 0);
		}

		public static string cEO()
		{
			return Cache[25680] ?? DecodeString(25680, 791579, 0);
		}

		public static string cEP()
		{
			return Cache[25681] ?? DecodeString(25681, 791579, 0);
		}

		public static string cEQ()
		{
			return Cache[25682] ?? DecodeString(25682, 791579, 0);
		}

		public static string cER()
		{
			return Cache[25683] ?? DecodeString(25683, 791579, 0);
		}

		public static string cES()
		{
			return Cache[25684] ?? DecodeString(25684, 791579, 0);
		}

		public static string cET()
		{
			return Cache[25685] ?? DecodeString(25685, 791579, 0);
		}

		public static string cEU()
		{
			return Cache[25686] ?? DecodeString(25686, 791579, 0);
		}

		public static string cEV()
		{
			return Cache[25687] ?? DecodeString(25687, 791579, 0);
		}

		public static string cEW()
		{
			return Cache[25688] ?? DecodeString(25688, 791579, 0);
		}

		public static string cEX()
		{
			return Cache[25689] ?? DecodeString(25689, 791579, 0);
		}

		public static string cEY()
		{
			return Cache[25690] ?? DecodeString(25690, 791579, 0);
		}

		public static string cEZ()
		{
			return Cache[25691] ?? DecodeString(25691, 791579, 0);
		}

		public static string cEa()
		{
			return Cache[25692] ?? DecodeString(25692, 791579, 0);
		}

		public static string cEb()
		{
			return Cache[25693] ?? DecodeString(25693, 791579, 0);
		}

		public static string cEc()
		{
			return Cache[25694] ?? DecodeString(25694, 791579, 0);
		}

		public static string cEd()
		{
			return Cache[25695] ?? DecodeString(25695, 791579, 0);
		}

		public static string cEe()
		{
			return Cache[25696] ?? DecodeString(25696, 791579, 0);
		}

		public static string cEf()
		{
			return Cache[25697] ?? DecodeString(25697, 791579, 0);
		}

		public static string cEg()
		{
			return Cache[25698] ?? DecodeString(25698, 791579, 0);
		}

		public static string cEh()
		{
			return Cache[25699] ?? DecodeString(25699, 791579, 0);
		}

		public static string cEi()
		{
			return Cache[25700] ?? DecodeString(25700, 791579, 0);
		}

		public static string cEj()
		{
			return Cache[25701] ?? DecodeString(25701, 791579, 0);
		}

		public static string cEk()
		{
			return Cache[25702] ?? DecodeString(25702, 791579, 0);
		}

		public static string cEl()
		{
			return Cache[25703] ?? DecodeString(25703, 791579, 0);
		}

		public static string cEm()
		{
			return Cache[25704] ?? DecodeString(25704, 791579, 0);
		}

		public static string cEn()
		{
			return Cache[25705] ?? DecodeString(25705, 791579, 0);
		}

		public static string cEo()
		{
			return Cache[25706] ?? DecodeString(25706, 791579, 0);
		}

		public static string cEp()
		{
			return Cache[25707] ?? DecodeString(25707, 791579, 0);
		}

		public static string cEq()
		{
			return Cache[25708] ?? DecodeString(25708, 791579, 0);
		}

		public static string cEr()
		{
			return Cache[25709] ?? DecodeString(25709, 791579, 0);
		}

		public static string cEs()
		{
			return Cache[25710] ?? DecodeString(25710, 791579, 0);
		}

		public static string cEt()
		{
			return Cache[25711] ?? DecodeString(25711, 791579, 0);
		}

		public static string cEu()
		{
			return Cache[25712] ?? DecodeString(25712, 791579, 0);
		}

		public static string cEv()
		{
			return Cache[25713] ?? DecodeString(25713, 791579, 0);
		}

		public static string cEw()
		{
			return Cache[25714] ?? DecodeString(25714, 791579, 0);
		}

		public static string cEx()
		{
			return Cache[25715] ?? DecodeString(25715, 791579, 0);
		}

		public static string cEy()
		{
			return Cache[25716] ?? DecodeString(25716, 791579, 0);
		}

		public static string cEz()
		{
			return Cache[25717] ?? DecodeString(25717, 791579, 0);
		}

		public static string cFA()
		{
			return Cache[25718] ?? DecodeString(25718, 791579, 0);
		}

		public static string cFB()
		{
			return Cache[25719] ?? DecodeString(25719, 791579, 0);
		}

		public static string cFC()
		{
			return Cache[25720] ?? DecodeString(25720, 791579, 0);
		}

		public static string cFD()
		{
			return Cache[25721] ?? DecodeString(25721, 791579, 0);
		}

		public static string cFE()
		{
			return Cache[25722] ?? DecodeString(25722, 791579, 0);
		}

		public static string cFF()
		{
			return Cache[25723] ?? DecodeString(25723, 791579, 0);
		}

		public static string cFG()
		{
			return Cache[25724] ?? DecodeString(25724, 791579, 0);
		}

		public static string cFH()
		{
			return Cache[25725] ?? DecodeString(25725, 791579, 0);
		}

		public static string cFI()
		{
			return Cache[25726] ?? DecodeString(25726, 791579, 0);
		}

		public static string cFJ()
		{
			return Cache[25727] ?? DecodeString(25727, 791579, 0);
		}

		public static string cFK()
		{
			return Cache[25728] ?? DecodeString(25728, 791579, 0);
		}

		public static string cFL()
		{
			return Cache[25729] ?? DecodeString(25729, 791579, 0);
		}

		public static string cFM()
		{
			return Cache[25730] ?? DecodeString(25730, 791579, 0);
		}

		public static string cFN()
		{
			return Cache[25731] ?? DecodeString(25731, 791579, 0);
		}

		public static string cFO()
		{
			return Cache[25732] ?? DecodeString(25732, 791579, 0);
		}

		public static string cFQ()
		{
			return Cache[25733] ?? DecodeString(25733, 791579, 0);
		}

		public static string cFR()
		{
			return Cache[25734] ?? DecodeString(25734, 791579, 0);
		}

		public static string cFS()
		{
			return Cache[25735] ?? DecodeString(25735, 791579, 0);
		}

		public static string cFa()
		{
			return Cache[25736] ?? DecodeString(25736, 791579, 0);
		}

		public static string cFb()
		{
			return Cache[25737] ?? DecodeString(25737, 791579, 0);
		}

		public static string cFc()
		{
			return Cache[25738] ?? DecodeString(25738, 791579, 0);
		}

		public static string cFd()
		{
			return Cache[25739] ?? DecodeString(25739, 791579, 0);
		}

		public static string cFe()
		{
			return Cache[25740] ?? DecodeString(25740, 791579, 0);
		}

		public static string cFf()
		{
			return Cache[25741] ?? DecodeString(25741, 791579, 0);
		}

		public static string cFg()
		{
			return Cache[25742] ?? DecodeString(25742, 791579, 0);
		}

		public static string cFh()
		{
			return Cache[25743] ?? DecodeString(25743, 791579, 0);
		}

		public static string cFi()
		{
			return Cache[25744] ?? DecodeString(25744, 791579, 0);
		}

		public static string cFj()
		{
			return Cache[25745] ?? DecodeString(25745, 791579, 0);
		}

		public static string cFk()
		{
			return Cache[25746] ?? DecodeString(25746, 791579, 0);
		}

		public static string cFl()
		{
			return Cache[25747] ?? DecodeString(25747, 791579, 0);
		}

		public static string cFm()
		{
			return Cache[25748] ?? DecodeString(25748, 791579, 0);
		}

		public static string cFn()
		{
			return Cache[25749] ?? DecodeString(25749, 791579, 0);
		}

		public static string cFo()
		{
			return Cache[25750] ?? DecodeString(25750, 791579, 0);
		}

		public static string cFp()
		{
			return Cache[25751] ?? DecodeString(25751, 791579, 0);
		}

		public static string cFq()
		{
			return Cache[25752] ?? DecodeString(25752, 791579, 0);
		}

		public static string cFr()
		{
			return Cache[25753] ?? DecodeString(25753, 791579, 0);
		}

		public static string cGA()
		{
			return Cache[25754] ?? DecodeString(25754, 791579, 0);
		}

		public static string cGB()
		{
			return Cache[25755] ?? DecodeString(25755, 791579, 0);
		}

		public static string cGC()
		{
			return Cache[25756] ?? DecodeString(25756, 791579, 0);
		}

		public static string cGD()
		{
			return Cache[25757] ?? DecodeString(25757, 791579, 0);
		}

		public static string cGE()
		{
			return Cache[25758] ?? DecodeString(25758, 791579, 0);
		}

		public static string cGF()
		{
			return Cache[25759] ?? DecodeString(25759, 791579, 0);
		}

		public static string cGG()
		{
			return Cache[25760] ?? DecodeString(25760, 791579, 0);
		}

		public static string cGH()
		{
			return Cache[25761] ?? DecodeString(25761, 791579, 0);
		}

		public static string cGI()
		{
			return Cache[25762] ?? DecodeString(25762, 791579, 0);
		}

		public static string cGJ()
		{
			return Cache[25763] ?? DecodeString(25763, 791579, 0);
		}

		public static string cGK()
		{
			return Cache[25764] ?? DecodeString(25764, 791579, 0);
		}

		public static string cGL()
		{
			return Cache[25765] ?? DecodeString(25765, 791579, 0);
		}

		public static string cGM()
		{
			return Cache[25766] ?? DecodeString(25766, 791579, 0);
		}

		public static string cGN()
		{
			return Cache[25767] ?? DecodeString(25767, 791579, 0);
		}

		public static string cGO()
		{
			return Cache[25768] ?? DecodeString(25768, 791579, 0);
		}

		public static string cGP()
		{
			return Cache[25769] ?? DecodeString(25769, 791579, 0);
		}

		public static string cGQ()
		{
			return Cache[25770] ?? DecodeString(25770, 791579, 0);
		}

		public static string cGR()
		{
			return Cache[25771] ?? DecodeString(25771, 791579, 0);
		}

		public static string cGS()
		{
			return Cache[25772] ?? DecodeString(25772, 791579, 0);
		}

		public static string cGa()
		{
			return Cache[25773] ?? DecodeString(25773, 791579, 0);
		}

		public static string cGb()
		{
			return Cache[25774] ?? DecodeString(25774, 791579, 0);
		}

		public static string cGc()
		{
			return Cache[25775] ?? DecodeString(25775, 791579, 0);
		}

		public static string cGd()
		{
			return Cache[25776] ?? DecodeString(25776, 791579, 0);
		}

		public static string cGe()
		{
			return Cache[25777] ?? DecodeString(25777, 791579, 0);
		}

		public static string cGf()
		{
			return Cache[25778] ?? DecodeString(25778, 791579, 0);
		}

		public static string cGg()
		{
			return Cache[25779] ?? DecodeString(25779, 791579, 0);
		}

		public static string cGh()
		{
			return Cache[25780] ?? DecodeString(25780, 791579, 0);
		}

		public static string cGi()
		{
			return Cache[25781] ?? DecodeString(25781, 791579, 0);
		}

		public static string cGj()
		{
			return Cache[25782] ?? DecodeString(25782, 791579, 0);
		}

		public static string cGk()
		{
			return Cache[25783] ?? DecodeString(25783, 791579, 0);
		}

		public static string cGl()
		{
			return Cache[25784] ?? DecodeString(25784, 791579, 0);
		}

		public static string cGm()
		{
			return Cache[25785] ?? DecodeString(25785, 791579, 0);
		}

		public static string cGn()
		{
			return Cache[25786] ?? DecodeString(25786, 791579, 0);
		}

		public static string cGo()
		{
			return Cache[25787] ?? DecodeString(25787, 791579, 0);
		}

		public static string cGp()
		{
			return Cache[25788] ?? DecodeString(25788, 791579, 0);
		}

		public static string cGq()
		{
			return Cache[25789] ?? DecodeString(25789, 791579, 0);
		}

		public static string cGr()
		{
			return Cache[25790] ?? DecodeString(25790, 791579, 0);
		}

		public static string cGs()
		{
			return Cache[25791] ?? DecodeString(25791, 791579, 0);
		}

		public static string cHN()
		{
			return Cache[25792] ?? DecodeString(25792, 791579, 0);
		}

		public static string cHO()
		{
			return Cache[25793] ?? DecodeString(25793, 791579, 0);
		}

		public static string cHP()
		{
			return Cache[25794] ?? DecodeString(25794, 791579, 0);
		}

		public static string cHQ()
		{
			return Cache[25795] ?? DecodeString(25795, 791579, 0);
		}

		public static string cHR()
		{
			return Cache[25796] ?? DecodeString(25796, 791579, 0);
		}

		public static string cHS()
		{
			return Cache[25797] ?? DecodeString(25797, 791579, 0);
		}

		public static string cHT()
		{
			return Cache[25798] ?? DecodeString(25798, 791579, 0);
		}

		public static string cHU()
		{
			return Cache[25799] ?? DecodeString(25799, 791579, 0);
		}

		public static string cHV()
		{
			return Cache[25800] ?? DecodeString(25800, 791579, 0);
		}

		public static string cHW()
		{
			return Cache[25801] ?? DecodeString(25801, 791579, 0);
		}

		public static string cHX()
		{
			return Cache[25802] ?? DecodeString(25802, 791579, 0);
		}

		public static string cHm()
		{
			return Cache[25803] ?? DecodeString(25803, 791579, 0);
		}

		public static string cHn()
		{
			return Cache[25804] ?? DecodeString(25804, 791579, 0);
		}

		public static string cHo()
		{
			return Cache[25805] ?? DecodeString(25805, 791579, 0);
		}

		public static string cHp()
		{
			return Cache[25806] ?? DecodeString(25806, 791579, 0);
		}

		public static string cHq()
		{
			return Cache[25807] ?? DecodeString(25807, 791579, 0);
		}

		public static string cHr()
		{
			return Cache[25808] ?? DecodeString(25808, 791579, 0);
		}

		public static string cHs()
		{
			return Cache[25809] ?? DecodeString(25809, 791579, 0);
		}

		public static string cHt()
		{
			return Cache[25810] ?? DecodeString(25810, 791579, 0);
		}

		public static string cHu()
		{
			return Cache[25811] ?? DecodeString(25811, 791579, 0);
		}

		public static string cHv()
		{
			return Cache[25812] ?? DecodeString(25812, 791579, 0);
		}

		public static string cHw()
		{
			return Cache[25813] ?? DecodeString(25813, 791579, 0);
		}

		public static string cIA()
		{
			return Cache[25814] ?? DecodeString(25814, 791579, 0);
		}

		public static string cIB()
		{
			return Cache[25815] ?? DecodeString(25815, 791579, 0);
		}

		public static string cIJ()
		{
			return Cache[25816] ?? DecodeString(25816, 791579, 0);
		}

		public static string cIK()
		{
			return Cache[25817] ?? DecodeString(25817, 791579, 0);
		}

		public static string cIL()
		{
			return Cache[25818] ?? DecodeString(25818, 791579, 0);
		}

		public static string cIM()
		{
			return Cache[25819] ?? DecodeString(25819, 791579, 0);
		}

		public static string cIN()
		{
			return Cache[25820] ?? DecodeString(25820, 791579, 0);
		}

		public static string cIO()
		{
			return Cache[25821] ?? DecodeString(25821, 791579, 0);
		}

		public static string cIP()
		{
			return Cache[25822] ?? DecodeString(25822, 791579, 0);
		}

		public static string cIa()
		{
			return Cache[25823] ?? DecodeString(25823, 791579, 0);
		}

		public static string cIi()
		{
			return Cache[25824] ?? DecodeString(25824, 791579, 0);
		}

		public static string cIj()
		{
			return Cache[25825] ?? DecodeString(25825, 791579, 0);
		}

		public static string cIk()
		{
			return Cache[25826] ?? DecodeString(25826, 791579, 0);
		}

		public static string cIl()
		{
			return Cache[25827] ?? DecodeString(25827, 791579, 0);
		}

		public static string cIm()
		{
			return Cache[25828] ?? DecodeString(25828, 791579, 0);
		}

		public static string cIn()
		{
			return Cache[25829] ?? DecodeString(25829, 791579, 0);
		}

		public static string cIo()
		{
			return Cache[25830] ?? DecodeString(25830, 791579, 0);
		}

		public static string cIp()
		{
			return Cache[25831] ?? DecodeString(25831, 791579, 0);
		}

		public static string cIq()
		{
			return Cache[25832] ?? DecodeString(25832, 791579, 0);
		}

		public static string cLb()
		{
			return Cache[25833] ?? DecodeString(25833, 791579, 0);
		}

		public static string cLc()
		{
			return Cache[25834] ?? DecodeString(25834, 791579, 0);
		}

		public static string cMA()
		{
			return Cache[25835] ?? DecodeString(25835, 791579, 0);
		}

		public static string cMB()
		{
			return Cache[25836] ?? DecodeString(25836, 791579, 0);
		}

		public static string cMC()
		{
			return Cache[25837] ?? DecodeString(25837, 791579, 0);
		}

		public static string cMD()
		{
			return Cache[25838] ?? DecodeString(25838, 791579, 0);
		}

		public static string cME()
		{
			return Cache[25839] ?? DecodeString(25839, 791579, 0);
		}

		public static string cMF()
		{
			return Cache[25840] ?? DecodeString(25840, 791579, 0);
		}

		public static string cMG()
		{
			return Cache[25841] ?? DecodeString(25841, 791579, 0);
		}

		public static string cMH()
		{
			return Cache[25842] ?? DecodeString(25842, 791579, 0);
		}

		public static string cMI()
		{
			return Cache[25843] ?? DecodeString(25843, 791579, 0);
		}

		public static string cMJ()
		{
			return Cache[25844] ?? DecodeString(25844, 791579, 0);
		}

		public static string cMK()
		{
			return Cache[25845] ?? DecodeString(25845, 791579, 0);
		}

		public static string cML()
		{
			return Cache[25846] ?? DecodeString(25846, 791579, 0);
		}

		public static string cMM()
		{
			return Cache[25847] ?? DecodeString(25847, 791579, 0);
		}

		public static string cMN()
		{
			return Cache[25848] ?? DecodeString(25848, 791579, 0);
		}

		public static string cMO()
		{
			return Cache[25849] ?? DecodeString(25849, 791579, 0);
		}

		public static string cMP()
		{
			return Cache[25850] ?? DecodeString(25850, 791579, 0);
		}

		public static string cMQ()
		{
			return Cache[25851] ?? DecodeString(25851, 791579, 0);
		}

		public static string cMR()
		{
			return Cache[25852] ?? DecodeString(25852, 791579, 0);
		}

		public static string cMS()
		{
			return Cache[25853] ?? DecodeString(25853, 791579, 0);
		}

		public static string cMT()
		{
			return Cache[25854] ?? DecodeString(25854, 791579, 0);
		}

		public static string cMU()
		{
			return Cache[25855] ?? DecodeString(25855, 791579, 0);
		}

		public static string cMV()
		{
			return Cache[25856] ?? DecodeString(25856, 791579, 0);
		}

		public static string cMW()
		{
			return Cache[25857] ?? DecodeString(25857, 791579, 0);
		}

		public static string cMX()
		{
			return Cache[25858] ?? DecodeString(25858, 791579, 0);
		}

		public static string cMY()
		{
			return Cache[25859] ?? DecodeString(25859, 791579, 0);
		}

		public static string cMZ()
		{
			return Cache[25860] ?? DecodeString(25860, 791579, 0);
		}

		public static string cMa()
		{
			return Cache[25861] ?? DecodeString(25861, 791579, 0);
		}

		public static string cMb()
		{
			return Cache[25862] ?? DecodeString(25862, 791579, 0);
		}

		public static string cMc()
		{
			return Cache[25863] ?? DecodeString(25863, 791579, 0);
		}

		public static string cMd()
		{
			return Cache[25864] ?? DecodeString(25864, 791579, 0);
		}

		public static string cMe()
		{
			return Cache[25865] ?? DecodeString(25865, 791579, 0);
		}

		public static string cMf()
		{
			return Cache[25866] ?? DecodeString(25866, 791579, 0);
		}

		public static string cMg()
		{
			return Cache[25867] ?? DecodeString(25867, 791579, 0);
		}

		public static string cMh()
		{
			return Cache[25868] ?? DecodeString(25868, 791579, 0);
		}

		public static string cMi()
		{
			return Cache[25869] ?? DecodeString(25869, 791579, 0);
		}

		public static string cMj()
		{
			return Cache[25870] ?? DecodeString(25870, 791579, 0);
		}

		public static string cMk()
		{
			return Cache[25871] ?? DecodeString(25871, 791579, 0);
		}

		public static string cMl()
		{
			return Cache[25872] ?? DecodeString(25872, 791579, 0);
		}

		public static string cMm()
		{
			return Cache[25873] ?? DecodeString(25873, 791579, 0);
		}

		public static string cMn()
		{
			return Cache[25874] ?? DecodeString(25874, 791579, 0);
		}

		public static string cMo()
		{
			return Cache[25875] ?? DecodeString(25875, 791579, 0);
		}

		public static string cMp()
		{
			return Cache[25876] ?? DecodeString(25876, 791579, 0);
		}

		public static string cMq()
		{
			return Cache[25877] ?? DecodeString(25877, 791579, 0);
		}

		public static string cMr()
		{
			return Cache[25878] ?? DecodeString(25878, 791579, 0);
		}

		public static string cMs()
		{
			return Cache[25879] ?? DecodeString(25879, 791579, 0);
		}

		public static string cMt()
		{
			return Cache[25880] ?? DecodeString(25880, 791579, 0);
		}

		public static string cMu()
		{
			return Cache[25881] ?? DecodeString(25881, 791579, 0);
		}

		public static string cMv()
		{
			return Cache[25882] ?? DecodeString(25882, 791579, 0);
		}

		public static string cMw()
		{
			return Cache[25883] ?? DecodeString(25883, 791579, 0);
		}

		public static string cMx()
		{
			return Cache[25884] ?? DecodeString(25884, 791579, 0);
		}

		public static string cMy()
		{
			return Cache[25885] ?? DecodeString(25885, 791579, 0);
		}

		public static string cMz()
		{
			return Cache[25886] ?? DecodeString(25886, 791579, 0);
		}

		public static string cNA()
		{
			return Cache[25887] ?? DecodeString(25887, 791579, 0);
		}

		public static string cNB()
		{
			return Cache[25888] ?? DecodeString(25888, 791579, 0);
		}

		public static string cNC()
		{
			return Cache[25889] ?? DecodeString(25889, 791579, 0);
		}

		public static string cND()
		{
			return Cache[25890] ?? DecodeString(25890, 791579, 0);
		}

		public static string cNE()
		{
			return Cache[25891] ?? DecodeString(25891, 791579, 0);
		}

		public static string cNF()
		{
			return Cache[25892] ?? DecodeString(25892, 791579, 0);
		}

		public static string cNG()
		{
			return Cache[25893] ?? DecodeString(25893, 791579, 0);
		}

		public static string cNH()
		{
			return Cache[25894] ?? DecodeString(25894, 791579, 0);
		}

		public static string cNI()
		{
			return Cache[25895] ?? DecodeString(25895, 791579, 0);
		}

		public static string cNJ()
		{
			return Cache[25896] ?? DecodeString(25896, 791579, 0);
		}

		public static string cNK()
		{
			return Cache[25897] ?? DecodeString(25897, 791579, 0);
		}

		public static string cNL()
		{
			return Cache[25898] ?? DecodeString(25898, 791579, 0);
		}

		public static string cNM()
		{
			return Cache[25899] ?? DecodeString(25899, 791579, 0);
		}

		public static string cNN()
		{
			return Cache[25900] ?? DecodeString(25900, 791579, 0);
		}

		public static string cNO()
		{
			return Cache[25901] ?? DecodeString(25901, 791579, 0);
		}

		public static string cNP()
		{
			return Cache[25902] ?? DecodeString(25902, 791579, 0);
		}

		public static string cNQ()
		{
			return Cache[25903] ?? DecodeString(25903, 791579, 0);
		}

		public static string cNR()
		{
			return Cache[25904] ?? DecodeString(25904, 791579, 0);
		}

		public static string cNS()
		{
			return Cache[25905] ?? DecodeString(25905, 791579, 0);
		}

		public static string cNT()
		{
			return Cache[25906] ?? DecodeString(25906, 791579, 0);
		}

		public static string cNU()
		{
			return Cache[25907] ?? DecodeString(25907, 791579, 0);
		}

		public static string cNV()
		{
			return Cache[25908] ?? DecodeString(25908, 791579, 0);
		}

		public static string cNW()
		{
			return Cache[25909] ?? DecodeString(25909, 791579, 0);
		}

		public static string cNX()
		{
			return Cache[25910] ?? DecodeString(25910, 791579, 0);
		}

		public static string cNY()
		{
			return Cache[25911] ?? DecodeString(25911, 791579, 0);
		}

		public static string cNZ()
		{
			return Cache[25912] ?? DecodeString(25912, 791579, 0);
		}

		public static string cNa()
		{
			return Cache[25913] ?? DecodeString(25913, 791579, 0);
		}

		public static string cNb()
		{
			return Cache[25914] ?? DecodeString(25914, 791579, 0);
		}

		public static string cNc()
		{
			return Cache[25915] ?? DecodeString(25915, 791579, 0);
		}

		public static string cNd()
		{
			return Cache[25916] ?? DecodeString(25916, 791579, 0);
		}

		public static string cNe()
		{
			return Cache[25917] ?? DecodeString(25917, 791579, 0);
		}

		public static string cNf()
		{
			return Cache[25918] ?? DecodeString(25918, 791579, 0);
		}

		public static string cNg()
		{
			return Cache[25919] ?? DecodeString(25919, 791579, 0);
		}

		public static string cNh()
		{
			return Cache[25920] ?? DecodeString(25920, 791579, 0);
		}

		public static string cNi()
		{
			return Cache[25921] ?? DecodeString(25921, 791579, 0);
		}

		public static string cNj()
		{
			return Cache[25922] ?? DecodeString(25922, 791579, 0);
		}

		public static string cNk()
		{
			return Cache[25923] ?? DecodeString(25923, 791579, 0);
		}

		public static string cNl()
		{
			return Cache[25924] ?? DecodeString(25924, 791579, 0);
		}

		public static string cNn()
		{
			return Cache[25925] ?? DecodeString(25925, 791579, 0);
		}

		public static string cNo()
		{
			return Cache[25926] ?? DecodeString(25926, 791579, 0);
		}

		public static string cNp()
		{
			return Cache[25927] ?? DecodeString(25927, 791579, 0);
		}

		public static string cNq()
		{
			return Cache[25928] ?? DecodeString(25928, 791579, 0);
		}

		public static string cNr()
		{
			return Cache[25929] ?? DecodeString(25929, 791579, 0);
		}

		public static string cNs()
		{
			return Cache[25930] ?? DecodeString(25930, 791579, 0);
		}

		public static string cNt()
		{
			return Cache[25931] ?? DecodeString(25931, 791579, 0);
		}

		public static string cNu()
		{
			return Cache[25932] ?? DecodeString(25932, 791579, 0);
		}

		public static string cNv()
		{
			return Cache[25933] ?? DecodeString(25933, 791579, 0);
		}

		public static string cNw()
		{
			return Cache[25934] ?? DecodeString(25934, 791579, 0);
		}

		public static string cNx()
		{
			return Cache[25935] ?? DecodeString(25935, 791579, 0);
		}

		public static string cNy()
		{
			return Cache[25936] ?? DecodeString(25936, 791579, 0);
		}

		public static string cNz()
		{
			return Cache[25937] ?? DecodeString(25937, 791579, 0);
		}

		public static string cOA()
		{
			return Cache[25938] ?? DecodeString(25938, 791579, 0);
		}

		public static string cOB()
		{
			return Cache[25939] ?? DecodeString(25939, 791579, 0);
		}

		public static string cOC()
		{
			return Cache[25940] ?? DecodeString(25940, 791579, 0);
		}

		public static string cOD()
		{
			return Cache[25941] ?? DecodeString(25941, 791579, 0);
		}

		public static string cOE()
		{
			return Cache[25942] ?? DecodeString(25942, 791579, 0);
		}

		public static string cOF()
		{
			return Cache[25943] ?? DecodeString(25943, 791579, 0);
		}

		public static string cOG()
		{
			return Cache[25944] ?? DecodeString(25944, 791579, 0);
		}

		public static string cOH()
		{
			return Cache[25945] ?? DecodeString(25945, 791579, 0);
		}

		public static string cOI()
		{
			return Cache[25946] ?? DecodeString(25946, 791579, 0);
		}

		public static string cOJ()
		{
			return Cache[25947] ?? DecodeString(25947, 791579, 0);
		}

		public static string cOK()
		{
			return Cache[25948] ?? DecodeString(25948, 791579, 0);
		}

		public static string cOL()
		{
			return Cache[25949] ?? DecodeString(25949, 791579, 0);
		}

		public static string cOM()
		{
			return Cache[25950] ?? DecodeString(25950, 791579, 0);
		}

		public static string cON()
		{
			return Cache[25951] ?? DecodeString(25951, 791579, 0);
		}

		public static string cOO()
		{
			return Cache[25952] ?? DecodeString(25952, 791579, 0);
		}

		public static string cOP()
		{
			return Cache[25953] ?? DecodeString(25953, 791579, 0);
		}

		public static string cOQ()
		{
			return Cache[25954] ?? DecodeString(25954, 791579, 0);
		}

		public static string cOR()
		{
			return Cache[25955] ?? DecodeString(25955, 791579, 0);
		}

		public static string cOS()
		{
			return Cache[25956] ?? DecodeString(25956, 791579, 0);
		}

		public static string cOT()
		{
			return Cache[25957] ?? DecodeString(25957, 791579, 0);
		}

		public static string cOU()
		{
			return Cache[25958] ?? DecodeString(25958, 791579, 0);
		}

		public static string cOV()
		{
			return Cache[25959] ?? DecodeString(25959, 791579, 0);
		}

		public static string cOW()
		{
			return Cache[25960] ?? DecodeString(25960, 791579, 0);
		}

		public static string cOX()
		{
			return Cache[25961] ?? DecodeString(25961, 791579, 0);
		}

		public static string cOY()
		{
			return Cache[25962] ?? DecodeString(25962, 791579, 0);
		}

		public static string cOZ()
		{
			return Cache[25963] ?? DecodeString(25963, 791579, 0);
		}

		public static string cOa()
		{
			return Cache[25964] ?? DecodeString(25964, 791579, 0);
		}

		public static string cOb()
		{
			return Cache[25965] ?? DecodeString(25965, 791579, 0);
		}

		public static string cOc()
		{
			return Cache[25966] ?? DecodeString(25966, 791579, 0);
		}

		public static string cOd()
		{
			return Cache[25967] ?? DecodeString(25967, 791579, 0);
		}

		public static string cOe()
		{
			return Cache[25968] ?? DecodeString(25968, 791579, 0);
		}

		public static string cOf()
		{
			return Cache[25969] ?? DecodeString(25969, 791579, 0);
		}

		public static string cOg()
		{
			return Cache[25970] ?? DecodeString(25970, 791579, 0);
		}

		public static string cOh()
		{
			return Cache[25971] ?? DecodeString(25971, 791579, 0);
		}

		public static string cOi()
		{
			return Cache[25972] ?? DecodeString(25972, 791579, 0);
		}

		public static string cOj()
		{
			return Cache[25973] ?? DecodeString(25973, 791579, 0);
		}

		public static string cOk()
		{
			return Cache[25974] ?? DecodeString(25974, 791579, 0);
		}

		public static string cOl()
		{
			return Cache[25975] ?? DecodeString(25975, 791579, 0);
		}

		public static string cOm()
		{
			return Cache[25976] ?? DecodeString(25976, 791579, 0);
		}

		public static string cOn()
		{
			return Cache[25977] ?? DecodeString(25977, 791579, 0);
		}

		public static string cOo()
		{
			return Cache[25978] ?? DecodeString(25978, 791579, 0);
		}

		public static string cOp()
		{
			return Cache[25979] ?? DecodeString(25979, 791579, 0);
		}

		public static string cOq()
		{
			return Cache[25980] ?? DecodeString(25980, 791579, 0);
		}

		public static string cOr()
		{
			return Cache[25981] ?? DecodeString(25981, 791579, 0);
		}

		public static string cOs()
		{
			return Cache[25982] ?? DecodeString(25982, 791579, 0);
		}

		public static string cOt()
		{
			return Cache[25983] ?? DecodeString(25983, 791579, 0);
		}

		public static string cOu()
		{
			return Cache[25984] ?? DecodeString(25984, 791579, 0);
		}

		public static string cOv()
		{
			return Cache[25985] ?? DecodeString(25985, 791579, 0);
		}

		public static string cOw()
		{
			return Cache[25986] ?? DecodeString(25986, 791579, 0);
		}

		public static string cOx()
		{
			return Cache[25987] ?? DecodeString(25987, 791579, 0);
		}

		public static string cOy()
		{
			return Cache[25988] ?? DecodeString(25988, 791579, 0);
		}

		public static string cOz()
		{
			return Cache[25989] ?? DecodeString(25989, 791579, 0);
		}

		public static string cPA()
		{
			return Cache[25990] ?? DecodeString(25990, 791579, 0);
		}

		public static string cPB()
		{
			return Cache[25991] ?? DecodeString(25991, 791579, 0);
		}

		public static string cPC()
		{
			return Cache[25992] ?? DecodeString(25992, 791579, 0);
		}

		public static string cPD()
		{
			return Cache[25993] ?? DecodeString(25993, 791579, 0);
		}

		public static string cPE()
		{
			return Cache[25994] ?? DecodeString(25994, 791579, 0);
		}

		public static string cPF()
		{
			return Cache[25995] ?? DecodeString(25995, 791579, 0);
		}

		public static string cPG()
		{
			return Cache[25996] ?? DecodeString(25996, 791579, 0);
		}

		public static string cPH()
		{
			return Cache[25997] ?? DecodeString(25997, 791579, 0);
		}

		public static string cPI()
		{
			return Cache[25998] ?? DecodeString(25998, 791579, 0);
		}

		public static string cPJ()
		{
			return Cache[25999] ?? DecodeString(25999, 791579, 0);
		}

		public static string cPK()
		{
			return Cache[26000] ?? DecodeString(26000, 791579, 0);
		}

		public static string cPL()
		{
			return Cache[26001] ?? DecodeString(26001, 791579, 0);
		}

		public static string cPM()
		{
			return Cache[26002] ?? DecodeString(26002, 791579, 0);
		}

		public static string cPN()
		{
			return Cache[26003] ?? DecodeString(26003, 791579, 0);
		}

		public static string cPO()
		{
			return Cache[26004] ?? DecodeString(26004, 791579, 0);
		}

		public static string cPP()
		{
			return Cache[26005] ?? DecodeString(26005, 791579, 0);
		}

		public static string cPQ()
		{
			return Cache[26006] ?? DecodeString(26006, 791579, 0);
		}

		public static string cPR()
		{
			return Cache[26007] ?? DecodeString(26007, 791579, 0);
		}

		public static string cPS()
		{
			return Cache[26008] ?? DecodeString(26008, 791579, 0);
		}

		public static string cPT()
		{
			return Cache[26009] ?? DecodeString(26009, 791579, 0);
		}

		public static string cPU()
		{
			return Cache[26010] ?? DecodeString(26010, 791579, 0);
		}

		public static string cPV()
		{
			return Cache[26011] ?? DecodeString(26011, 791579, 0);
		}

		public static string cPW()
		{
			return Cache[26012] ?? DecodeString(26012, 791579, 0);
		}

		public static string cPX()
		{
			return Cache[26013] ?? DecodeString(26013, 791579, 0);
		}

		public static string cPY()
		{
			return Cache[26014] ?? DecodeString(26014, 791579, 0);
		}

		public static string cPZ()
		{
			return Cache[26015] ?? DecodeString(26015, 791579, 0);
		}

		public static string cPa()
		{
			return Cache[26016] ?? DecodeString(26016, 791579, 0);
		}

		public static string cPb()
		{
			return Cache[26017] ?? DecodeString(26017, 791579, 0);
		}

		public static string cPc()
		{
			return Cache[26018] ?? DecodeString(26018, 791579, 0);
		}

		public static string cPd()
		{
			return Cache[26019] ?? DecodeString(26019, 791579, 0);
		}

		public static string cPe()
		{
			return Cache[26020] ?? DecodeString(26020, 791579, 0);
		}

		public static string cPf()
		{
			return Cache[26021] ?? DecodeString(26021, 791579, 0);
		}

		public static string cPg()
		{
			return Cache[26022] ?? DecodeString(26022, 791579, 0);
		}

		public static string cPh()
		{
			return Cache[26023] ?? DecodeString(26023, 791579, 0);
		}

		public static string cPi()
		{
			return Cache[26024] ?? DecodeString(26024, 791579, 0);
		}

		public static string cPj()
		{
			return Cache[26025] ?? DecodeString(26025, 791579, 0);
		}

		public static string cPk()
		{
			return Cache[26026] ?? DecodeString(26026, 791579, 0);
		}

		public static string cPl()
		{
			return Cache[26027] ?? DecodeString(26027, 791579, 0);
		}

		public static string cPm()
		{
			return Cache[26028] ?? DecodeString(26028, 791579, 0);
		}

		public static string cPn()
		{
			return Cache[26029] ?? DecodeString(26029, 791579, 0);
		}

		public static string cPo()
		{
			return Cache[26030] ?? DecodeString(26030, 791579, 0);
		}

		public static string cPp()
		{
			return Cache[26031] ?? DecodeString(26031, 791579, 0);
		}

		public static string cPq()
		{
			return Cache[26032] ?? DecodeString(26032, 791579, 0);
		}

		public static string cPr()
		{
			return Cache[26033] ?? DecodeString(26033, 791579, 0);
		}

		public static string cPs()
		{
			return Cache[26034] ?? DecodeString(26034, 791579, 0);
		}

		public static string cPt()
		{
			return Cache[26035] ?? DecodeString(26035, 791579, 0);
		}

		public static string cPu()
		{
			return Cache[26036] ?? DecodeString(26036, 791579, 0);
		}

		public static string cPv()
		{
			return Cache[26037] ?? DecodeString(26037, 791579, 0);
		}

		public static string cPw()
		{
			return Cache[26038] ?? DecodeString(26038, 791579, 0);
		}

		public static string cPx()
		{
			return Cache[26039] ?? DecodeString(26039, 791579, 0);
		}

		public static string cPy()
		{
			return Cache[26040] ?? DecodeString(26040, 791579, 0);
		}

		public static string cPz()
		{
			return Cache[26041] ?? DecodeString(26041, 791579, 0);
		}

		public static string cQA()
		{
			return Cache[26042] ?? DecodeString(26042, 791579, 0);
		}

		public static string cQB()
		{
			return Cache[26043] ?? DecodeString(26043, 791579, 0);
		}

		public static string cQC()
		{
			return Cache[26044] ?? DecodeString(26044, 791579, 0);
		}

		public static string cQD()
		{
			return Cache[26045] ?? DecodeString(26045, 791579, 0);
		}

		public static string cQE()
		{
			return Cache[26046] ?? DecodeString(26046, 791579, 0);
		}

		public static string cQF()
		{
			return Cache[26047] ?? DecodeString(26047, 791579, 0);
		}

		public static string cQG()
		{
			return Cache[26048] ?? DecodeString(26048, 791579, 0);
		}

		public static string cQH()
		{
			return Cache[26049] ?? DecodeString(26049, 791579, 0);
		}

		public static string cQI()
		{
			return Cache[26050] ?? DecodeString(26050, 791579, 0);
		}

		public static string cQa()
		{
			return Cache[26051] ?? DecodeString(26051, 791579, 0);
		}

		public static string cQb()
		{
			return Cache[26052] ?? DecodeString(26052, 791579, 0);
		}

		public static string cQc()
		{
			return Cache[26053] ?? DecodeString(26053, 791579, 0);
		}

		public static string cQd()
		{
			return Cache[26054] ?? DecodeString(26054, 791579, 0);
		}

		public static string cQe()
		{
			return Cache[26055] ?? DecodeString(26055, 791579, 0);
		}

		public static string cQf()
		{
			return Cache[26056] ?? DecodeString(26056, 791579, 0);
		}

		public static string cQg()
		{
			return Cache[26057] ?? DecodeString(26057, 791579, 0);
		}

		public static string cQh()
		{
			return Cache[26058] ?? DecodeString(26058, 791579, 0);
		}

		public static string cRO()
		{
			return Cache[26059] ?? DecodeString(26059, 791579, 0);
		}

		public static string cRf()
		{
			return Cache[26060] ?? DecodeString(26060, 791579, 0);
		}

		public static string cSV()
		{
			return Cache[26061] ?? DecodeString(26061, 791579, 0);
		}

		public static string cTv()
		{
			return Cache[26062] ?? DecodeString(26062, 791579, 0);
		}

		public static string cUM()
		{
			return Cache[26063] ?? DecodeString(26063, 791579, 0);
		}

		public static string cUN()
		{
			return Cache[26064] ?? DecodeString(26064, 791579, 0);
		}

		public static string cUO()
		{
			return Cache[26065] ?? DecodeString(26065, 791579, 0);
		}

		public static string cUP()
		{
			return Cache[26066] ?? DecodeString(26066, 791579, 0);
		}

		public static string cUQ()
		{
			return Cache[26067] ?? DecodeString(26067, 791579, 0);
		}

		public static string cUR()
		{
			return Cache[26068] ?? DecodeString(26068, 791579, 0);
		}

		public static string cUS()
		{
			return Cache[26069] ?? DecodeString(26069, 791579, 0);
		}

		public static string cUT()
		{
			return Cache[26070] ?? DecodeString(26070, 791579, 0);
		}

		public static string cUW()
		{
			return Cache[26071] ?? DecodeString(26071, 791579, 0);
		}

		public static string cUX()
		{
			return Cache[26072] ?? DecodeString(26072, 791579, 0);
		}

		public static string cUY()
		{
			return Cache[26073] ?? DecodeString(26073, 791579, 0);
		}

		public static string cUZ()
		{
			return Cache[26074] ?? DecodeString(26074, 791579, 0);
		}

		public static string cUm()
		{
			return Cache[26075] ?? DecodeString(26075, 791579, 0);
		}

		public static string cUn()
		{
			return Cache[26076] ?? DecodeString(26076, 791579, 0);
		}

		public static string cUo()
		{
			return Cache[26077] ?? DecodeString(26077, 791579, 0);
		}

		public static string cUp()
		{
			return Cache[26078] ?? DecodeString(26078, 791579, 0);
		}

		public static string cUq()
		{
			return Cache[26079] ?? DecodeString(26079, 791579, 0);
		}

		public static string cUr()
		{
			return Cache[26080] ?? DecodeString(26080, 791579, 0);
		}

		public static string cUs()
		{
			return Cache[26081] ?? DecodeString(26081, 791579, 0);
		}

		public static string cUw()
		{
			return Cache[26082] ?? DecodeString(26082, 791579, 0);
		}

		public static string cUx()
		{
			return Cache[26083] ?? DecodeString(26083, 791579, 0);
		}

		public static string cUy()
		{
			return Cache[26084] ?? DecodeString(26084, 791579, 0);
		}

		public static string cUz()
		{
			return Cache[26085] ?? DecodeString(26085, 791579, 0);
		}

		public static string cVA()
		{
			return Cache[26086] ?? DecodeString(26086, 791579, 0);
		}

		public static string cVB()
		{
			return Cache[26087] ?? DecodeString(26087, 791579, 0);
		}

		public static string cVC()
		{
			return Cache[26088] ?? DecodeString(26088, 791579, 0);
		}

		public static string cVF()
		{
			return Cache[26089] ?? DecodeString(26089, 791579, 0);
		}

		public static string cVS()
		{
			return Cache[26090] ?? DecodeString(26090, 791579, 0);
		}

		public static string cVT()
		{
			return Cache[26091] ?? DecodeString(26091, 791579, 0);
		}

		public static string cVU()
		{
			return Cache[26092] ?? DecodeString(26092, 791579, 0);
		}

		public static string cVV()
		{
			return Cache[26093] ?? DecodeString(26093, 791579, 0);
		}

		public static string cVa()
		{
			return Cache[26094] ?? DecodeString(26094, 791579, 0);
		}

		public static string cVs()
		{
			return Cache[26095] ?? DecodeString(26095, 791579, 0);
		}

		public static string cVt()
		{
			return Cache[26096] ?? DecodeString(26096, 791579, 0);
		}

		public static string cVu()
		{
			return Cache[26097] ?? DecodeString(26097, 791579, 0);
		}

		public static string cVv()
		{
			return Cache[26098] ?? DecodeString(26098, 791579, 0);
		}

		public static string cZA()
		{
			return Cache[26099] ?? DecodeString(26099, 791579, 0);
		}

		public static string cZC()
		{
			return Cache[26100] ?? DecodeString(26100, 791579, 0);
		}

		public static string cZD()
		{
			return Cache[26101] ?? DecodeString(26101, 791579, 0);
		}

		public static string cZb()
		{
			return Cache[26102] ?? DecodeString(26102, 791579, 0);
		}

		public static string caA()
		{
			return Cache[26103] ?? DecodeString(26103, 791579, 0);
		}

		public static string cbC()
		{
			return Cache[26104] ?? DecodeString(26104, 791579, 0);
		}

		public static string cbD()
		{
			return Cache[26105] ?? DecodeString(26105, 791579, 0);
		}

		public static string cbq()
		{
			return Cache[26106] ?? DecodeString(26106, 791579, 0);
		}

		public static string ccA()
		{
			return Cache[26107] ?? DecodeString(26107, 791579, 0);
		}

		public static string ccB()
		{
			return Cache[26108] ?? DecodeString(26108, 791579, 0);
		}

		public static string ccC()
		{
			return Cache[26109] ?? DecodeString(26109, 791579, 0);
		}

		public static string ccD()
		{
			return Cache[26110] ?? DecodeString(26110, 791579, 0);
		}

		public static string ccE()
		{
			return Cache[26111] ?? DecodeString(26111, 791579, 0);
		}

		public static string ccF()
		{
			return Cache[26112] ?? DecodeString(26112, 791579, 0);
		}

		public static string ccG()
		{
			return Cache[26113] ?? DecodeString(26113, 791579, 0);
		}

		public static string ccH()
		{
			return Cache[26114] ?? DecodeString(26114, 791579, 0);
		}

		public static string ccI()
		{
			return Cache[26115] ?? DecodeString(26115, 791579, 0);
		}

		public static string ccJ()
		{
			return Cache[26116] ?? DecodeString(26116, 791579, 0);
		}

		public static string ccK()
		{
			return Cache[26117] ?? DecodeString(26117, 791579, 0);
		}

		public static string ccL()
		{
			return Cache[26118] ?? DecodeString(26118, 791579, 0);
		}

		public static string ccM()
		{
			return Cache[26119] ?? DecodeString(26119, 791579, 0);
		}

		public static string ccN()
		{
			return Cache[26120] ?? DecodeString(26120, 791579, 0);
		}

		public static string ccO()
		{
			return Cache[26121] ?? DecodeString(26121, 791579, 0);
		}

		public static string ccP()
		{
			return Cache[26122] ?? DecodeString(26122, 791579, 0);
		}

		public static string ccQ()
		{
			return Cache[26123] ?? DecodeString(26123, 791579, 0);
		}

		public static string ccR()
		{
			return Cache[26124] ?? DecodeString(26124, 791579, 0);
		}

		public static string ccS()
		{
			return Cache[26125] ?? DecodeString(26125, 791579, 0);
		}

		public static string ccT()
		{
			return Cache[26126] ?? DecodeString(26126, 791579, 0);
		}

		public static string ccU()
		{
			return Cache[26127] ?? DecodeString(26127, 791579, 0);
		}

		public static string ccV()
		{
			return Cache[26128] ?? DecodeString(26128, 791579, 0);
		}

		public static string ccW()
		{
			return Cache[26129] ?? DecodeString(26129, 791579, 0);
		}

		public static string ccX()
		{
			return Cache[26130] ?? DecodeString(26130, 791579, 0);
		}

		public static string ccY()
		{
			return Cache[26131] ?? DecodeString(26131, 791579, 0);
		}

		public static string ccZ()
		{
			return Cache[26132] ?? DecodeString(26132, 791579, 0);
		}

		public static string cca()
		{
			return Cache[26133] ?? DecodeString(26133, 791579, 0);
		}

		public static string ccb()
		{
			return Cache[26134] ?? DecodeString(26134, 791579, 0);
		}

		public static string ccc()
		{
			return Cache[26135] ?? DecodeString(26135, 791579, 0);
		}

		public static string ccd()
		{
			return Cache[26136] ?? DecodeString(26136, 791579, 0);
		}

		public static string cce()
		{
			return Cache[26137] ?? DecodeString(26137, 791579, 0);
		}

		public static string ccf()
		{
			return Cache[26138] ?? DecodeString(26138, 791579, 0);
		}

		public static string ccg()
		{
			return Cache[26139] ?? DecodeString(26139, 791579, 0);
		}

		public static string cch()
		{
			return Cache[26140] ?? DecodeString(26140, 791579, 0);
		}

		public static string cci()
		{
			return Cache[26141] ?? DecodeString(26141, 791579, 0);
		}

		public static string ccj()
		{
			return Cache[26142] ?? DecodeString(26142, 791579, 0);
		}

		public static string cck()
		{
			return Cache[26143] ?? DecodeString(26143, 791579, 0);
		}

		public static string ccl()
		{
			return Cache[26144] ?? DecodeString(26144, 791579, 0);
		}

		public static string ccm()
		{
			return Cache[26145] ?? DecodeString(26145, 791579, 0);
		}

		public static string ccn()
		{
			return Cache[26146] ?? DecodeString(26146, 791579, 0);
		}

		public static string cco()
		{
			return Cache[26147] ?? DecodeString(26147, 791579, 0);
		}

		public static string ccp()
		{
			return Cache[26148] ?? DecodeString(26148, 791579, 0);
		}

		public static string ccq()
		{
			return Cache[26149] ?? DecodeString(26149, 791579, 0);
		}

		public static string ccr()
		{
			return Cache[26150] ?? DecodeString(26150, 791579, 0);
		}

		public static string ccs()
		{
			return Cache[26151] ?? DecodeString(26151, 791579, 0);
		}

		public static string cct()
		{
			return Cache[26152] ?? DecodeString(26152, 791579, 0);
		}

		public static string ccu()
		{
			return Cache[26153] ?? DecodeString(26153, 791579, 0);
		}

		public static string ccv()
		{
			return Cache[26154] ?? DecodeString(26154, 791579, 0);
		}

		public static string ccw()
		{
			return Cache[26155] ?? DecodeString(26155, 791579, 0);
		}

		public static string ccx()
		{
			return Cache[26156] ?? DecodeString(26156, 791579, 0);
		}

		public static string ccy()
		{
			return Cache[26157] ?? DecodeString(26157, 791579, 0);
		}

		public static string ccz()
		{
			return Cache[26158] ?? DecodeString(26158, 791579, 0);
		}

		public static string cdA()
		{
			return Cache[26159] ?? DecodeString(26159, 791579, 0);
		}

		public static string cdB()
		{
			return Cache[26160] ?? DecodeString(26160, 791579, 0);
		}

		public static string cdC()
		{
			return Cache[26161] ?? DecodeString(26161, 791579, 0);
		}

		public static string cdD()
		{
			return Cache[26162] ?? DecodeString(26162, 791579, 0);
		}

		public static string cdE()
		{
			return Cache[26163] ?? DecodeString(26163, 791579, 0);
		}

		public static string cdF()
		{
			return Cache[26164] ?? DecodeString(26164, 791579, 0);
		}

		public static string cdG()
		{
			return Cache[26165] ?? DecodeString(26165, 791579, 0);
		}

		public static string cdH()
		{
			return Cache[26166] ?? DecodeString(26166, 791579, 0);
		}

		public static string cdI()
		{
			return Cache[26167] ?? DecodeString(26167, 791579, 0);
		}

		public static string cdJ()
		{
			return Cache[26168] ?? DecodeString(26168, 791579, 0);
		}

		public static string cdK()
		{
			return Cache[26169] ?? DecodeString(26169, 791579, 0);
		}

		public static string cdL()
		{
			return Cache[26170] ?? DecodeString(26170, 791579, 0);
		}

		public static string cdM()
		{
			return Cache[26171] ?? DecodeString(26171, 791579, 0);
		}

		public static string cdN()
		{
			return Cache[26172] ?? DecodeString(26172, 791579, 0);
		}

		public static string cdO()
		{
			return Cache[26173] ?? DecodeString(26173, 791579, 0);
		}

		public static string cdP()
		{
			return Cache[26174] ?? DecodeString(26174, 791579, 0);
		}

		public static string cdQ()
		{
			return Cache[26175] ?? DecodeString(26175, 791579, 0);
		}

		public static string cdR()
		{
			return Cache[26176] ?? DecodeString(26176, 791579, 0);
		}

		public static string cdS()
		{
			return Cache[26177] ?? DecodeString(26177, 791579, 0);
		}

		public static string cdT()
		{
			return Cache[26178] ?? DecodeString(26178, 791579, 0);
		}

		public static string cdU()
		{
			return Cache[26179] ?? DecodeString(26179, 791579, 0);
		}

		public static string cdV()
		{
			return Cache[26180] ?? DecodeString(26180, 791579, 0);
		}

		public static string cdW()
		{
			return Cache[26181] ?? DecodeString(26181, 791579, 0);
		}

		public static string cdX()
		{
			return Cache[26182] ?? DecodeString(26182, 791579, 0);
		}

		public static string cdY()
		{
			return Cache[26183] ?? DecodeString(26183, 791579, 0);
		}

		public static string cdZ()
		{
			return Cache[26184] ?? DecodeString(26184, 791579, 0);
		}

		public static string cda()
		{
			return Cache[26185] ?? DecodeString(26185, 791579, 0);
		}

		public static string cdb()
		{
			return Cache[26186] ?? DecodeString(26186, 791579, 0);
		}

		public static string cdc()
		{
			return Cache[26187] ?? DecodeString(26187, 791579, 0);
		}

		public static string cdd()
		{
			return Cache[26188] ?? DecodeString(26188, 791579, 0);
		}

		public static string cde()
		{
			return Cache[26189] ?? DecodeString(26189, 791579, 0);
		}

		public static string cdf()
		{
			return Cache[26190] ?? DecodeString(26190, 791579, 0);
		}

		public static string cdg()
		{
			return Cache[26191] ?? DecodeString(26191, 791579, 0);
		}

		public static string cdh()
		{
			return Cache[26192] ?? DecodeString(26192, 791579, 0);
		}

		public static string cdi()
		{
			return Cache[26193] ?? DecodeString(26193, 791579, 0);
		}

		public static string cdj()
		{
			return Cache[26194] ?? DecodeString(26194, 791579, 0);
		}

		public static string cdk()
		{
			return Cache[26195] ?? DecodeString(26195, 791579, 0);
		}

		public static string cdl()
		{
			return Cache[26196] ?? DecodeString(26196, 791579, 0);
		}

		public static string cdm()
		{
			return Cache[26197] ?? DecodeString(26197, 791579, 0);
		}

		public static string cdn()
		{
			return Cache[26198] ?? DecodeString(26198, 791579, 0);
		}

		public static string cdo()
		{
			return Cache[26199] ?? DecodeString(26199, 791579, 0);
		}

		public static string cdp()
		{
			return Cache[26200] ?? DecodeString(26200, 791579, 0);
		}

		public static string cdq()
		{
			return Cache[26201] ?? DecodeString(26201, 791579, 0);
		}

		public static string cdr()
		{
			return Cache[26202] ?? DecodeString(26202, 791579, 0);
		}

		public static string cds()
		{
			return Cache[26203] ?? DecodeString(26203, 791579, 0);
		}

		public static string cdt()
		{
			return Cache[26204] ?? DecodeString(26204, 791579, 0);
		}

		public static string cdu()
		{
			return Cache[26205] ?? DecodeString(26205, 791579, 0);
		}

		public static string cdv()
		{
			return Cache[26206] ?? DecodeString(26206, 791579, 0);
		}

		public static string cdw()
		{
			return Cache[26207] ?? DecodeString(26207, 791579, 0);
		}

		public static string cdx()
		{
			return Cache[26208] ?? DecodeString(26208, 791579, 0);
		}

		public static string cdy()
		{
			return Cache[26209] ?? DecodeString(26209, 791579, 0);
		}

		public static string cdz()
		{
			return Cache[26210] ?? DecodeString(26210, 791579, 0);
		}

		public static string ceA()
		{
			return Cache[26211] ?? DecodeString(26211, 791579, 0);
		}

		public static string ceB()
		{
			return Cache[26212] ?? DecodeString(26212, 791579, 0);
		}

		public static string ceC()
		{
			return Cache[26213] ?? DecodeString(26213, 791579, 0);
		}

		public static string ceD()
		{
			return Cache[26214] ?? DecodeString(26214, 791579, 0);
		}

		public static string ceE()
		{
			return Cache[26215] ?? DecodeString(26215, 791579, 0);
		}

		public static string ceF()
		{
			return Cache[26216] ?? DecodeString(26216, 791579, 0);
		}

		public static string ceG()
		{
			return Cache[26217] ?? DecodeString(26217, 791579, 0);
		}

		public static string ceH()
		{
			return Cache[26218] ?? DecodeString(26218, 791579, 0);
		}

		public static string ceI()
		{
			return Cache[26219] ?? DecodeString(26219, 791579, 0);
		}

		public static string ceJ()
		{
			return Cache[26220] ?? DecodeString(26220, 791579, 0);
		}

		public static string ceK()
		{
			return Cache[26221] ?? DecodeString(26221, 791579, 0);
		}

		public static string ceL()
		{
			return Cache[26222] ?? DecodeString(26222, 791579, 0);
		}

		public static string ceM()
		{
			return Cache[26223] ?? DecodeString(26223, 791579, 0);
		}

		public static string ceN()
		{
			return Cache[26224] ?? DecodeString(26224, 791579, 0);
		}

		public static string ceO()
		{
			return Cache[26225] ?? DecodeString(26225, 791579, 0);
		}

		public static string ceP()
		{
			return Cache[26226] ?? DecodeString(26226, 791579, 0);
		}

		public static string ceQ()
		{
			return Cache[26227] ?? DecodeString(26227, 791579, 0);
		}

		public static string ceR()
		{
			return Cache[26228] ?? DecodeString(26228, 791579, 0);
		}

		public static string ceS()
		{
			return Cache[26229] ?? DecodeString(26229, 791579, 0);
		}

		public static string ceT()
		{
			return Cache[26230] ?? DecodeString(26230, 791579, 0);
		}

		public static string ceU()
		{
			return Cache[26231] ?? DecodeString(26231, 791579, 0);
		}

		public static string ceV()
		{
			return Cache[26232] ?? DecodeString(26232, 791579, 0);
		}

		public static string ceW()
		{
			return Cache[26233] ?? DecodeString(26233, 791579, 0);
		}

		public static string ceX()
		{
			return Cache[26234] ?? DecodeString(26234, 791579, 0);
		}

		public static string ceY()
		{
			return Cache[26235] ?? DecodeString(26235, 791579, 0);
		}

		public static string ceZ()
		{
			return Cache[26236] ?? DecodeString(26236, 791579, 0);
		}

		public static string cea()
		{
			return Cache[26237] ?? DecodeString(26237, 791579, 0);
		}

		public static string ceb()
		{
			return Cache[26238] ?? DecodeString(26238, 791579, 0);
		}

		public static string cec()
		{
			return Cache[26239] ?? DecodeString(26239, 791579, 0);
		}

		public static string ced()
		{
			return Cache[26240] ?? DecodeString(26240, 791579, 0);
		}

		public static string cee()
		{
			return Cache[26241] ?? DecodeString(26241, 791579, 0);
		}

		public static string cef()
		{
			return Cache[26242] ?? DecodeString(26242, 791579, 0);
		}

		public static string ceg()
		{
			return Cache[26243] ?? DecodeString(26243, 791579, 0);
		}

		public static string ceh()
		{
			return Cache[26244] ?? DecodeString(26244, 791579, 0);
		}

		public static string cei()
		{
			return Cache[26245] ?? DecodeString(26245, 791579, 0);
		}

		public static string cej()
		{
			return Cache[26246] ?? DecodeString(26246, 791579, 0);
		}

		public static string cek()
		{
			return Cache[26247] ?? DecodeString(26247, 791579, 0);
		}

		public static string cel()
		{
			return Cache[26248] ?? DecodeString(26248, 791579, 0);
		}

		public static string cem()
		{
			return Cache[26249] ?? DecodeString(26249, 791579, 0);
		}

		public static string cen()
		{
			return Cache[26250] ?? DecodeString(26250, 791579, 0);
		}

		public static string ceo()
		{
			return Cache[26251] ?? DecodeString(26251, 791579, 0);
		}

		public static string cep()
		{
			return Cache[26252] ?? DecodeString(26252, 791579, 0);
		}

		public static string ceq()
		{
			return Cache[26253] ?? DecodeString(26253, 791579, 0);
		}

		public static string cer()
		{
			return Cache[26254] ?? DecodeString(26254, 791579, 0);
		}

		public static string ces()
		{
			return Cache[26255] ?? DecodeString(26255, 791579, 0);
		}

		public static string cet()
		{
			return Cache[26256] ?? DecodeString(26256, 791579, 0);
		}

		public static string ceu()
		{
			return Cache[26257] ?? DecodeString(26257, 791579, 0);
		}

		public static string cev()
		{
			return Cache[26258] ?? DecodeString(26258, 791579, 0);
		}

		public static string cew()
		{
			return Cache[26259] ?? DecodeString(26259, 791579, 0);
		}

		public static string cex()
		{
			return Cache[26260] ?? DecodeString(26260, 791579, 0);
		}

		public static string cey()
		{
			return Cache[26261] ?? DecodeString(26261, 791579, 0);
		}

		public static string cez()
		{
			return Cache[26262] ?? DecodeString(26262, 791579, 0);
		}

		public static string cfW()
		{
			return Cache[26263] ?? DecodeString(26263, 791579, 0);
		}

		public static string cfX()
		{
			return Cache[26264] ?? DecodeString(26264, 791579, 0);
		}

		public static string cfY()
		{
			return Cache[26265] ?? DecodeString(26265, 791579, 0);
		}

		public static string cfZ()
		{
			return Cache[26266] ?? DecodeString(26266, 791579, 0);
		}

		public static string cfd()
		{
			return Cache[26267] ?? DecodeString(26267, 791579, 0);
		}

		public static string cfr()
		{
			return Cache[26268] ?? DecodeString(26268, 791579, 0);
		}

		public static string cfw()
		{
			return Cache[26269] ?? DecodeString(26269, 791579, 0);
		}

		public static string cfx()
		{
			return Cache[26270] ?? DecodeString(26270, 791579, 0);
		}

		public static string cfy()
		{
			return Cache[26271] ?? DecodeString(26271, 791579, 0);
		}

		public static string cfz()
		{
			return Cache[26272] ?? DecodeString(26272, 791579, 0);
		}

		public static string chT()
		{
			return Cache[26273] ?? DecodeString(26273, 791579, 0);
		}

		public static string chU()
		{
			return Cache[26274] ?? DecodeString(26274, 791579, 0);
		}

		public static string chV()
		{
			return Cache[26275] ?? DecodeString(26275, 791579, 0);
		}

		public static string chW()
		{
			return Cache[26276] ?? DecodeString(26276, 791579, 0);
		}

		public static string chX()
		{
			return Cache[26277] ?? DecodeString(26277, 791579, 0);
		}

		public static string chY()
		{
			return Cache[26278] ?? DecodeString(26278, 791579, 0);
		}

		public static string cht()
		{
			return Cache[26279] ?? DecodeString(26279, 791579, 0);
		}

		public static string chu()
		{
			return Cache[26280] ?? DecodeString(26280, 791579, 0);
		}

		public static string chv()
		{
			return Cache[26281] ?? DecodeString(26281, 791579, 0);
		}

		public static string chw()
		{
			return Cache[26282] ?? DecodeString(26282, 791579, 0);
		}

		public static string chx()
		{
			return Cache[26283] ?? DecodeString(26283, 791579, 0);
		}

		public static string clQ()
		{
			return Cache[26284] ?? DecodeString(26284, 791579, 0);
		}

		public static string clR()
		{
			return Cache[26285] ?? DecodeString(26285, 791579, 0);
		}

		public static string clS()
		{
			return Cache[26286] ?? DecodeString(26286, 791579, 0);
		}

		public static string clT()
		{
			return Cache[26287] ?? DecodeString(26287, 791579, 0);
		}

		public static string clU()
		{
			return Cache[26288] ?? DecodeString(26288, 791579, 0);
		}

		public static string clV()
		{
			return Cache[26289] ?? DecodeString(26289, 791579, 0);
		}

		public static string clW()
		{
			return Cache[26290] ?? DecodeString(26290, 791579, 0);
		}

		public static string clX()
		{
			return Cache[26291] ?? DecodeString(26291, 791579, 0);
		}

		public static string clY()
		{
			return Cache[26292] ?? DecodeString(26292, 791579, 0);
		}

		public static string clZ()
		{
			return Cache[26293] ?? DecodeString(26293, 791579, 0);
		}

		public static string clh()
		{
			return Cache[26294] ?? DecodeString(26294, 791579, 0);
		}

		public static string clq()
		{
			return Cache[26295] ?? DecodeString(26295, 791579, 0);
		}

		public static string clr()
		{
			return Cache[26296] ?? DecodeString(26296, 791579, 0);
		}

		public static string cls()
		{
			return Cache[26297] ?? DecodeString(26297, 791579, 0);
		}

		public static string clt()
		{
			return Cache[26298] ?? DecodeString(26298, 791579, 0);
		}

		public static string clu()
		{
			return Cache[26299] ?? DecodeString(26299, 791579, 0);
		}

		public static string clv()
		{
			return Cache[26300] ?? DecodeString(26300, 791579, 0);
		}

		public static string clw()
		{
			return Cache[26301] ?? DecodeString(26301, 791579, 0);
		}

		public static string clx()
		{
			return Cache[26302] ?? DecodeString(26302, 791579, 0);
		}

		public static string cly()
		{
			return Cache[26303] ?? DecodeString(26303, 791579, 0);
		}

		public static string clz()
		{
			return Cache[26304] ?? DecodeString(26304, 791579, 0);
		}

		public static string cmA()
		{
			return Cache[26305] ?? DecodeString(26305, 791579, 0);
		}

		public static string cmB()
		{
			return Cache[26306] ?? DecodeString(26306, 791579, 0);
		}

		public static string cmC()
		{
			return Cache[26307] ?? DecodeString(26307, 791579, 0);
		}

		public static string cmD()
		{
			return Cache[26308] ?? DecodeString(26308, 791579, 0);
		}

		public static string cmE()
		{
			return Cache[26309] ?? DecodeString(26309, 791579, 0);
		}

		public static string cmF()
		{
			return Cache[26310] ?? DecodeString(26310, 791579, 0);
		}

		public static string cmG()
		{
			return Cache[26311] ?? DecodeString(26311, 791579, 0);
		}

		public static string cmH()
		{
			return Cache[26312] ?? DecodeString(26312, 791579, 0);
		}

		public static string cmI()
		{
			return Cache[26313] ?? DecodeString(26313, 791579, 0);
		}

		public static string cmJ()
		{
			return Cache[26314] ?? DecodeString(26314, 791579, 0);
		}

		public static string cmK()
		{
			return Cache[26315] ?? DecodeString(26315, 791579, 0);
		}

		public static string cmL()
		{
			return Cache[26316] ?? DecodeString(26316, 791579, 0);
		}

		public static string cmM()
		{
			return Cache[26317] ?? DecodeString(26317, 791579, 0);
		}

		public static string cmN()
		{
			return Cache[26318] ?? DecodeString(26318, 791579, 0);
		}

		public static string cmO()
		{
			return Cache[26319] ?? DecodeString(26319, 791579, 0);
		}

		public static string cmP()
		{
			return Cache[26320] ?? DecodeString(26320, 791579, 0);
		}

		public static string cmQ()
		{
			return Cache[26321] ?? DecodeString(26321, 791579, 0);
		}

		public static string cmR()
		{
			return Cache[26322] ?? DecodeString(26322, 791579, 0);
		}

		public static string cmS()
		{
			return Cache[26323] ?? DecodeString(26323, 791579, 0);
		}

		public static string cmT()
		{
			return Cache[26324] ?? DecodeString(26324, 791579, 0);
		}

		public static string cmU()
		{
			return Cache[26325] ?? DecodeString(26325, 791579, 0);
		}

		public static string cmV()
		{
			return Cache[26326] ?? DecodeString(26326, 791579, 0);
		}

		public static string cmW()
		{
			return Cache[26327] ?? DecodeString(26327, 791579, 0);
		}

		public static string cmX()
		{
			return Cache[26328] ?? DecodeString(26328, 791579, 0);
		}

		public static string cmY()
		{
			return Cache[26329] ?? DecodeString(26329, 791579, 0);
		}

		public static string cmZ()
		{
			return Cache[26330] ?? DecodeString(26330, 791579, 0);
		}

		public static string cma()
		{
			return Cache[26331] ?? DecodeString(26331, 791579, 0);
		}

		public static string cmb()
		{
			return Cache[26332] ?? DecodeString(26332, 791579, 0);
		}

		public static string cmc()
		{
			return Cache[26333] ?? DecodeString(26333, 791579, 0);
		}

		public static string cmd()
		{
			return Cache[26334] ?? DecodeString(26334, 791579, 0);
		}

		public static string cme()
		{
			return Cache[26335] ?? DecodeString(26335, 791579, 0);
		}

		public static string cmf()
		{
			return Cache[26336] ?? DecodeString(26336, 791579, 0);
		}

		public static string cmg()
		{
			return Cache[26337] ?? DecodeString(26337, 791579, 0);
		}

		public static string cmh()
		{
			return Cache[26338] ?? DecodeString(26338, 791579, 0);
		}

		public static string cmi()
		{
			return Cache[26339] ?? DecodeString(26339, 791579, 0);
		}

		public static string cmj()
		{
			return Cache[26340] ?? DecodeString(26340, 791579, 0);
		}

		public static string cmk()
		{
			return Cache[26341] ?? DecodeString(26341, 791579, 0);
		}

		public static string cml()
		{
			return Cache[26342] ?? DecodeString(26342, 791579, 0);
		}

		public static string cmm()
		{
			return Cache[26343] ?? DecodeString(26343, 791579, 0);
		}

		public static string cmn()
		{
			return Cache[26344] ?? DecodeString(26344, 791579, 0);
		}

		public static string cmo()
		{
			return Cache[26345] ?? DecodeString(26345, 791579, 0);
		}

		public static string cmp()
		{
			return Cache[26346] ?? DecodeString(26346, 791579, 0);
		}

		public static string cmq()
		{
			return Cache[26347] ?? DecodeString(26347, 791579, 0);
		}

		public static string cmr()
		{
			return Cache[26348] ?? DecodeString(26348, 791579, 0);
		}

		public static string cms()
		{
			return Cache[26349] ?? DecodeString(26349, 791579, 0);
		}

		public static string cmt()
		{
			return Cache[26350] ?? DecodeString(26350, 791579, 0);
		}

		public static string cmu()
		{
			return Cache[26351] ?? DecodeString(26351, 791579, 0);
		}

		public static string cmv()
		{
			return Cache[26352] ?? DecodeString(26352, 791579, 0);
		}

		public static string cmw()
		{
			return Cache[26353] ?? DecodeString(26353, 791579, 0);
		}

		public static string cmx()
		{
			return Cache[26354] ?? DecodeString(26354, 791579, 0);
		}

		public static string cmy()
		{
			return Cache[26355] ?? DecodeString(26355, 791579, 0);
		}

		public static string cmz()
		{
			return Cache[26356] ?? DecodeString(26356, 791579, 0);
		}

		public static string cnA()
		{
			return Cache[26357] ?? DecodeString(26357, 791579, 0);
		}

		public static string cnB()
		{
			return Cache[26358] ?? DecodeString(26358, 791579, 0);
		}

		public static string cnC()
		{
			return Cache[26359] ?? DecodeString(26359, 791579, 0);
		}

		public static string cnD()
		{
			return Cache[26360] ?? DecodeString(26360, 791579, 0);
		}

		public static string cnE()
		{
			return Cache[26361] ?? DecodeString(26361, 791579, 0);
		}

		public static string cnF()
		{
			return Cache[26362] ?? DecodeString(26362, 791579, 0);
		}

		public static string cnG()
		{
			return Cache[26363] ?? DecodeString(26363, 791579, 0);
		}

		public static string cnH()
		{
			return Cache[26364] ?? DecodeString(26364, 791579, 0);
		}

		public static string cnI()
		{
			return Cache[26365] ?? DecodeString(26365, 791579, 0);
		}

		public static string cnJ()
		{
			return Cache[26366] ?? DecodeString(26366, 791579, 0);
		}

		public static string cnK()
		{
			return Cache[26367] ?? DecodeString(26367, 791579, 0);
		}

		public static string cnL()
		{
			return Cache[26368] ?? DecodeString(26368, 791579, 0);
		}

		public static string cnM()
		{
			return Cache[26369] ?? DecodeString(26369, 791579, 0);
		}

		public static string cnN()
		{
			return Cache[26370] ?? DecodeString(26370, 791579, 0);
		}

		public static string cnO()
		{
			return Cache[26371] ?? DecodeString(26371, 791579, 0);
		}

		public static string cnP()
		{
			return Cache[26372] ?? DecodeString(26372, 791579, 0);
		}

		public static string cnQ()
		{
			return Cache[26373] ?? DecodeString(26373, 791579, 0);
		}

		public static string cnR()
		{
			return Cache[26374] ?? DecodeString(26374, 791579, 0);
		}

		public static string cnS()
		{
			return Cache[26375] ?? DecodeString(26375, 791579, 0);
		}

		public static string cnT()
		{
			return Cache[26376] ?? DecodeString(26376, 791579, 0);
		}

		public static string cnU()
		{
			return Cache[26377] ?? DecodeString(26377, 791579, 0);
		}

		public static string cnV()
		{
			return Cache[26378] ?? DecodeString(26378, 791579, 0);
		}

		public static string cnW()
		{
			return Cache[26379] ?? DecodeString(26379, 791579, 0);
		}

		public static string cnX()
		{
			return Cache[26380] ?? DecodeString(26380, 791579, 0);
		}

		public static string cnY()
		{
			return Cache[26381] ?? DecodeString(26381, 791579, 0);
		}

		public static string cnZ()
		{
			return Cache[26382] ?? DecodeString(26382, 791579, 0);
		}

		public static string cna()
		{
			return Cache[26383] ?? DecodeString(26383, 791579, 0);
		}

		public static string cnb()
		{
			return Cache[26384] ?? DecodeString(26384, 791579, 0);
		}

		public static string cnc()
		{
			return Cache[26385] ?? DecodeString(26385, 791579, 0);
		}

		public static string cnd()
		{
			return Cache[26386] ?? DecodeString(26386, 791579, 0);
		}

		public static string cne()
		{
			return Cache[26387] ?? DecodeString(26387, 791579, 0);
		}

		public static string cnf()
		{
			return Cache[26388] ?? DecodeString(26388, 791579, 0);
		}

		public static string cng()
		{
			return Cache[26389] ?? DecodeString(26389, 791579, 0);
		}

		public static string cnh()
		{
			return Cache[26390] ?? DecodeString(26390, 791579, 0);
		}

		public static string cni()
		{
			return Cache[26391] ?? DecodeString(26391, 791579, 0);
		}

		public static string cnj()
		{
			return Cache[26392] ?? DecodeString(26392, 791579, 0);
		}

		public static string cnk()
		{
			return Cache[26393] ?? DecodeString(26393, 791579, 0);
		}

		public static string cnl()
		{
			return Cache[26394] ?? DecodeString(26394, 791579, 0);
		}

		public static string cnm()
		{
			return Cache[26395] ?? DecodeString(26395, 791579, 0);
		}

		public static string cnn()
		{
			return Cache[26396] ?? DecodeString(26396, 791579, 0);
		}

		public static string cno()
		{
			return Cache[26397] ?? DecodeString(26397, 791579, 0);
		}

		public static string cnp()
		{
			return Cache[26398] ?? DecodeString(26398, 791579, 0);
		}

		public static string cnq()
		{
			return Cache[26399] ?? DecodeString(26399, 791579, 0);
		}

		public static string cnr()
		{
			return Cache[26400] ?? DecodeString(26400, 791579, 0);
		}

		public static string cns()
		{
			return Cache[26401] ?? DecodeString(26401, 791579, 0);
		}

		public static string cnt()
		{
			return Cache[26402] ?? DecodeString(26402, 791579, 0);
		}

		public static string cnu()
		{
			return Cache[26403] ?? DecodeString(26403, 791579, 0);
		}

		public static string cnv()
		{
			return Cache[26404] ?? DecodeString(26404, 791579, 0);
		}

		public static string cnw()
		{
			return Cache[26405] ?? DecodeString(26405, 791579, 0);
		}

		public static string cnx()
		{
			return Cache[26406] ?? DecodeString(26406, 791579, 0);
		}

		public static string cny()
		{
			return Cache[26407] ?? DecodeString(26407, 791579, 0);
		}

		public static string cnz()
		{
			return Cache[26408] ?? DecodeString(26408, 791579, 0);
		}

		public static string coA()
		{
			return Cache[26409] ?? DecodeString(26409, 791579, 0);
		}

		public static string coB()
		{
			return Cache[26410] ?? DecodeString(26410, 791579, 0);
		}

		public static string coC()
		{
			return Cache[26411] ?? DecodeString(26411, 791579, 0);
		}

		public static string coD()
		{
			return Cache[26412] ?? DecodeString(26412, 791579, 0);
		}

		public static string coE()
		{
			return Cache[26413] ?? DecodeString(26413, 791579, 0);
		}

		public static string coF()
		{
			return Cache[26414] ?? DecodeString(26414, 791579, 0);
		}

		public static string coG()
		{
			return Cache[26415] ?? DecodeString(26415, 791579, 0);
		}

		public static string coH()
		{
			return Cache[26416] ?? DecodeString(26416, 791579, 0);
		}

		public static string coI()
		{
			return Cache[26417] ?? DecodeString(26417, 791579, 0);
		}

		public static string coJ()
		{
			return Cache[26418] ?? DecodeString(26418, 791579, 0);
		}

		public static string coK()
		{
			return Cache[26419] ?? DecodeString(26419, 791579, 0);
		}

		public static string coL()
		{
			return Cache[26420] ?? DecodeString(26420, 791579, 0);
		}

		public static string coM()
		{
			return Cache[26421] ?? DecodeString(26421, 791579, 0);
		}

		public static string coN()
		{
			return Cache[26422] ?? DecodeString(26422, 791579, 0);
		}

		public static string coO()
		{
			return Cache[26423] ?? DecodeString(26423, 791579, 0);
		}

		public static string coP()
		{
			return Cache[26424] ?? DecodeString(26424, 791579, 0);
		}

		public static string coQ()
		{
			return Cache[26425] ?? DecodeString(26425, 791579, 0);
		}

		public static string coR()
		{
			return Cache[26426] ?? DecodeString(26426, 791579, 0);
		}

		public static string coS()
		{
			return Cache[26427] ?? DecodeString(26427, 791579, 0);
		}

		public static string coT()
		{
			return Cache[26428] ?? DecodeString(26428, 791579, 0);
		}

		public static string coU()
		{
			return Cache[26429] ?? DecodeString(26429, 791579, 0);
		}

		public static string coV()
		{
			return Cache[26430] ?? DecodeString(26430, 791579, 0);
		}

		public static string coW()
		{
			return Cache[26431] ?? DecodeString(26431, 791579, 0);
		}

		public static string coX()
		{
			return Cache[26432] ?? DecodeString(26432, 791579, 0);
		}

		public static string coY()
		{
			return Cache[26433] ?? DecodeString(26433, 791579, 0);
		}

		public static string coZ()
		{
			return Cache[26434] ?? DecodeString(26434, 791579, 0);
		}

		public static string coa()
		{
			return Cache[26435] ?? DecodeString(26435, 791579, 0);
		}

		public static string cob()
		{
			return Cache[26436] ?? DecodeString(26436, 791579, 0);
		}

		public static string coc()
		{
			return Cache[26437] ?? DecodeString(26437, 791579, 0);
		}

		public static string cod()
		{
			return Cache[26438] ?? DecodeString(26438, 791579, 0);
		}

		public static string coe()
		{
			return Cache[26439] ?? DecodeString(26439, 791579, 0);
		}

		public static string cof()
		{
			return Cache[26440] ?? DecodeString(26440, 791579, 0);
		}

		public static string cog()
		{
			return Cache[26441] ?? DecodeString(26441, 791579, 0);
		}

		public static string coh()
		{
			return Cache[26442] ?? DecodeString(26442, 791579, 0);
		}

		public static string coi()
		{
			return Cache[26443] ?? DecodeString(26443, 791579, 0);
		}

		public static string coj()
		{
			return Cache[26444] ?? DecodeString(26444, 791579, 0);
		}

		public static string cok()
		{
			return Cache[26445] ?? DecodeString(26445, 791579, 0);
		}

		public static string col()
		{
			return Cache[26446] ?? DecodeString(26446, 791579, 0);
		}

		public static string com()
		{
			return Cache[26447] ?? DecodeString(26447, 791579, 0);
		}

		public static string con()
		{
			return Cache[26448] ?? DecodeString(26448, 791579, 0);
		}

		public static string coo()
		{
			return Cache[26449] ?? DecodeString(26449, 791579, 0);
		}

		public static string cop()
		{
			return Cache[26450] ?? DecodeString(26450, 791579, 0);
		}

		public static string coq()
		{
			return Cache[26451] ?? DecodeString(26451, 791579, 0);
		}

		public static string cor()
		{
			return Cache[26452] ?? DecodeString(26452, 791579, 0);
		}

		public static string cos()
		{
			return Cache[26453] ?? DecodeString(26453, 791579, 0);
		}

		public static string cot()
		{
			return Cache[26454] ?? DecodeString(26454, 791579, 0);
		}

		public static string cou()
		{
			return Cache[26455] ?? DecodeString(26455, 791579, 0);
		}

		public static string cov()
		{
			return Cache[26456] ?? DecodeString(26456, 791579, 0);
		}

		public static string cow()
		{
			return Cache[26457] ?? DecodeString(26457, 791579, 0);
		}

		public static string cox()
		{
			return Cache[26458] ?? DecodeString(26458, 791579, 0);
		}

		public static string coy()
		{
			return Cache[26459] ?? DecodeString(26459, 791579, 0);
		}

		public static string coz()
		{
			return Cache[26460] ?? DecodeString(26460, 791579, 0);
		}

		public static string cpA()
		{
			return Cache[26461] ?? DecodeString(26461, 791579, 0);
		}

		public static string cpB()
		{
			return Cache[26462] ?? DecodeString(26462, 791579, 0);
		}

		public static string cpC()
		{
			return Cache[26463] ?? DecodeString(26463, 791579, 0);
		}

		public static string cpD()
		{
			return Cache[26464] ?? DecodeString(26464, 791579, 0);
		}

		public static string cpE()
		{
			return Cache[26465] ?? DecodeString(26465, 791579, 0);
		}

		public static string cpF()
		{
			return Cache[26466] ?? DecodeString(26466, 791579, 0);
		}

		public static string cpG()
		{
			return Cache[26467] ?? DecodeString(26467, 791579, 0);
		}

		public static string cpH()
		{
			return Cache[26468] ?? DecodeString(26468, 791579, 0);
		}

		public static string cpI()
		{
			return Cache[26469] ?? DecodeString(26469, 791579, 0);
		}

		public static string cpJ()
		{
			return Cache[26470] ?? DecodeString(26470, 791579, 0);
		}

		public static string cpK()
		{
			return Cache[26471] ?? DecodeString(26471, 791579, 0);
		}

		public static string cpL()
		{
			return Cache[26472] ?? DecodeString(26472, 791579, 0);
		}

		public static string cpM()
		{
			return Cache[26473] ?? DecodeString(26473, 791579, 0);
		}

		public static string cpN()
		{
			return Cache[26474] ?? DecodeString(26474, 791579, 0);
		}

		public static string cpO()
		{
			return Cache[26475] ?? DecodeString(26475, 791579, 0);
		}

		public static string cpP()
		{
			return Cache[26476] ?? DecodeString(26476, 791579, 0);
		}

		public static string cpQ()
		{
			return Cache[26477] ?? DecodeString(26477, 791579, 0);
		}

		public static string cpR()
		{
			return Cache[26478] ?? DecodeString(26478, 791579, 0);
		}

		public static string cpS()
		{
			return Cache[26479] ?? DecodeString(26479, 791579, 0);
		}

		public static string cpT()
		{
			return Cache[26480] ?? DecodeString(26480, 791579, 0);
		}

		public static string cpU()
		{
			return Cache[26481] ?? DecodeString(26481, 791579, 0);
		}

		public static string cpV()
		{
			return Cache[26482] ?? DecodeString(26482, 791579, 0);
		}

		public static string cpW()
		{
			return Cache[26483] ?? DecodeString(26483, 791579, 0);
		}

		public static string cpX()
		{
			return Cache[26484] ?? DecodeString(26484, 791579, 0);
		}

		public static string cpY()
		{
			return Cache[26485] ?? DecodeString(26485, 791579, 0);
		}

		public static string cpZ()
		{
			return Cache[26486] ?? DecodeString(26486, 791579, 0);
		}

		public static string cpa()
		{
			return Cache[26487] ?? DecodeString(26487, 791579, 0);
		}

		public static string cpb()
		{
			return Cache[26488] ?? DecodeString(26488, 791579, 0);
		}

		public static string cpc()
		{
			return Cache[26489] ?? DecodeString(26489, 791579, 0);
		}

		public static string cpd()
		{
			return Cache[26490] ?? DecodeString(26490, 791579, 0);
		}

		public static string cpe()
		{
			return Cache[26491] ?? DecodeString(26491, 791579, 0);
		}

		public static string cpf()
		{
			return Cache[26492] ?? DecodeString(26492, 791579, 0);
		}

		public static string cpg()
		{
			return Cache[26493] ?? DecodeString(26493, 791579, 0);
		}

		public static string cph()
		{
			return Cache[26494] ?? DecodeString(26494, 791579, 0);
		}

		public static string cpi()
		{
			return Cache[26495] ?? DecodeString(26495, 791579, 0);
		}

		public static string cpj()
		{
			return Cache[26496] ?? DecodeString(26496, 791579, 0);
		}

		public static string cpk()
		{
			return Cache[26497] ?? DecodeString(26497, 791579, 0);
		}

		public static string cpl()
		{
			return Cache[26498] ?? DecodeString(26498, 791579, 0);
		}

		public static string cpm()
		{
			return Cache[26499] ?? DecodeString(26499, 791579, 0);
		}

		public static string cpn()
		{
			return Cache[26500] ?? DecodeString(26500, 791579, 0);
		}

		public static string cpo()
		{
			return Cache[26501] ?? DecodeString(26501, 791579, 0);
		}

		public static string cpp()
		{
			return Cache[26502] ?? DecodeString(26502, 791579, 0);
		}

		public static string cpq()
		{
			return Cache[26503] ?? DecodeString(26503, 791579, 0);
		}

		public static string cpr()
		{
			return Cache[26504] ?? DecodeString(26504, 791579, 0);
		}

		public static string cps()
		{
			return Cache[26505] ?? DecodeString(26505, 791579, 0);
		}

		public static string cpt()
		{
			return Cache[26506] ?? DecodeString(26506, 791579, 0);
		}

		public static string cpu()
		{
			return Cache[26507] ?? DecodeString(26507, 791579, 0);
		}

		public static string cpv()
		{
			return Cache[26508] ?? DecodeString(26508, 791579, 0);
		}

		public static string cpw()
		{
			return Cache[26509] ?? DecodeString(26509, 791579, 0);
		}

		public static string cpx()
		{
			return Cache[26510] ?? DecodeString(26510, 791579, 0);
		}

		public static string cpy()
		{
			return Cache[26511] ?? DecodeString(26511, 791579, 0);
		}

		public static string cpz()
		{
			return Cache[26512] ?? DecodeString(26512, 791579, 0);
		}

		public static string csO()
		{
			return Cache[26513] ?? DecodeString(26513, 791579, 0);
		}

		public static string csW()
		{
			return Cache[26514] ?? DecodeString(26514, 791579, 0);
		}

		public static string csl()
		{
			return Cache[26515] ?? DecodeString(26515, 791579, 0);
		}

		public static string csm()
		{
			return Cache[26516] ?? DecodeString(26516, 791579, 0);
		}

		public static string ctN()
		{
			return Cache[26517] ?? DecodeString(26517, 791579, 0);
		}

		public static string ctO()
		{
			return Cache[26518] ?? DecodeString(26518, 791579, 0);
		}

		public static string ctP()
		{
			return Cache[26519] ?? DecodeString(26519, 791579, 0);
		}

		public static string ctQ()
		{
			return Cache[26520] ?? DecodeString(26520, 791579, 0);
		}

		public static string ctR()
		{
			return Cache[26521] ?? DecodeString(26521, 791579, 0);
		}

		public static string ctS()
		{
			return Cache[26522] ?? DecodeString(26522, 791579, 0);
		}

		public static string ctT()
		{
			return Cache[26523] ?? DecodeString(26523, 791579, 0);
		}

		public static string ctU()
		{
			return Cache[26524] ?? DecodeString(26524, 791579, 0);
		}

		public static string ctV()
		{
			return Cache[26525] ?? DecodeString(26525, 791579, 0);
		}

		public static string ctW()
		{
			return Cache[26526] ?? DecodeString(26526, 791579, 0);
		}

		public static string ctX()
		{
			return Cache[26527] ?? DecodeString(26527, 791579, 0);
		}

		public static string ctm()
		{
			return Cache[26528] ?? DecodeString(26528, 791579, 0);
		}

		public static string ctn()
		{
			return Cache[26529] ?? DecodeString(26529, 791579, 0);
		}

		public static string cto()
		{
			return Cache[26530] ?? DecodeString(26530, 791579, 0);
		}

		public static string ctp()
		{
			return Cache[26531] ?? DecodeString(26531, 791579, 0);
		}

		public static string ctq()
		{
			return Cache[26532] ?? DecodeString(26532, 791579, 0);
		}

		public static string ctr()
		{
			return Cache[26533] ?? DecodeString(26533, 791579, 0);
		}

		public static string cts()
		{
			return Cache[26534] ?? DecodeString(26534, 791579, 0);
		}

		public static string ctt()
		{
			return Cache[26535] ?? DecodeString(26535, 791579, 0);
		}

		public static string ctu()
		{
			return Cache[26536] ?? DecodeString(26536, 791579, 0);
		}

		public static string ctv()
		{
			return Cache[26537] ?? DecodeString(26537, 791579, 0);
		}

		public static string ctw()
		{
			return Cache[26538] ?? DecodeString(26538, 791579, 0);
		}

		public static string ctz()
		{
			return Cache[26539] ?? DecodeString(26539, 791579, 0);
		}

		public static string cuA()
		{
			return Cache[26540] ?? DecodeString(26540, 791579, 0);
		}

		public static string cuD()
		{
			return Cache[26541] ?? DecodeString(26541, 791579, 0);
		}

		public static string cuE()
		{
			return Cache[26542] ?? DecodeString(26542, 791579, 0);
		}

		public static string cua()
		{
			return Cache[26543] ?? DecodeString(26543, 791579, 0);
		}

		public static string cud()
		{
			return Cache[26544] ?? DecodeString(26544, 791579, 0);
		}

		public static string cue()
		{
			return Cache[26545] ?? DecodeString(26545, 791579, 0);
		}

		public static string cwE()
		{
			return Cache[26546] ?? DecodeString(26546, 791579, 0);
		}

		public static string cwF()
		{
			return Cache[26547] ?? DecodeString(26547, 791579, 0);
		}

		public static string cwG()
		{
			return Cache[26548] ?? DecodeString(26548, 791579, 0);
		}

		public static string cwH()
		{
			return Cache[26549] ?? DecodeString(26549, 791579, 0);
		}

		public static string cwI()
		{
			return Cache[26550] ?? DecodeString(26550, 791579, 0);
		}

		public static string cwJ()
		{
			return Cache[26551] ?? DecodeString(26551, 791579, 0);
		}

		public static string cwK()
		{
			return Cache[26552] ?? DecodeString(26552, 791579, 0);
		}

		public static string cwL()
		{
			return Cache[26553] ?? DecodeString(26553, 791579, 0);
		}

		public static string cwM()
		{
			return Cache[26554] ?? DecodeString(26554, 791579, 0);
		}

		public static string cwN()
		{
			return Cache[26555] ?? DecodeString(26555, 791579, 0);
		}

		public static string cwO()
		{
			return Cache[26556] ?? DecodeString(26556, 791579, 0);
		}

		public static string cwP()
		{
			return Cache[26557] ?? DecodeString(26557, 791579, 0);
		}

		public static string cwQ()
		{
			return Cache[26558] ?? DecodeString(26558, 791579, 0);
		}

		public static string cwd()
		{
			return Cache[26559] ?? DecodeString(26559, 791579, 0);
		}

		public static string cwe()
		{
			return Cache[26560] ?? DecodeString(26560, 791579, 0);
		}

		public static string cwf()
		{
			return Cache[26561] ?? DecodeString(26561, 791579, 0);
		}

		public static string cwg()
		{
			return Cache[26562] ?? DecodeString(26562, 791579, 0);
		}

		public static string cwh()
		{
			return Cache[26563] ?? DecodeString(26563, 791579, 0);
		}

		public static string cwi()
		{
			return Cache[26564] ?? DecodeString(26564, 791579, 0);
		}

		public static string cwj()
		{
			return Cache[26565] ?? DecodeString(26565, 791579, 0);
		}

		public static string cwk()
		{
			return Cache[26566] ?? DecodeString(26566, 791579, 0);
		}

		public static string cwl()
		{
			return Cache[26567] ?? DecodeString(26567, 791579, 0);
		}

		public static string cwm()
		{
			return Cache[26568] ?? DecodeString(26568, 791579, 0);
		}

		public static string cwn()
		{
			return Cache[26569] ?? DecodeString(26569, 791579, 0);
		}

		public static string cwo()
		{
			return Cache[26570] ?? DecodeString(26570, 791579, 0);
		}

		public static string cwp()
		{
			return Cache[26571] ?? DecodeString(26571, 791579, 0);
		}

		public static string cwq()
		{
			return Cache[26572] ?? DecodeString(26572, 791579, 0);
		}

		public static string cyY()
		{
			return Cache[26573] ?? DecodeString(26573, 791579, 0);
		}

		public static string cyZ()
		{
			return Cache[26574] ?? DecodeString(26574, 791579, 0);
		}

		public static string cyx()
		{
			return Cache[26575] ?? DecodeString(26575, 791579, 0);
		}

		public static string cyz()
		{
			return Cache[26576] ?? DecodeString(26576, 791579, 0);
		}

		public static string czU()
		{
			return Cache[26577] ?? DecodeString(26577, 791579, 0);
		}

		public static string czV()
		{
			return Cache[26578] ?? DecodeString(26578, 791579, 0);
		}

		public static string czW()
		{
			return Cache[26579] ?? DecodeString(26579, 791579, 0);
		}

		public static string czX()
		{
			return Cache[26580] ?? DecodeString(26580, 791579, 0);
		}

		public static string czu()
		{
			return Cache[26581] ?? DecodeString(26581, 791579, 0);
		}

		public static string czv()
		{
			return Cache[26582] ?? DecodeString(26582, 791579, 0);
		}

		public static string czw()
		{
			return Cache[26583] ?? DecodeString(26583, 791579, 0);
		}

		public static string dAA()
		{
			return Cache[26584] ?? DecodeString(26584, 791579, 0);
		}

		public static string dAG()
		{
			return Cache[26585] ?? DecodeString(26585, 791579, 0);
		}

		public static string dAH()
		{
			return Cache[26586] ?? DecodeString(26586, 791579, 0);
		}

		public static string dAP()
		{
			return Cache[26587] ?? DecodeString(26587, 791579, 0);
		}

		public static string dAQ()
		{
			return Cache[26588] ?? DecodeString(26588, 791579, 0);
		}

		public static string dAR()
		{
			return Cache[26589] ?? DecodeString(26589, 791579, 0);
		}

		public static string dAg()
		{
			return Cache[26590] ?? DecodeString(26590, 791579, 0);
		}

		public static string dAh()
		{
			return Cache[26591] ?? DecodeString(26591, 791579, 0);
		}

		public static string dAp()
		{
			return Cache[26592] ?? DecodeString(26592, 791579, 0);
		}

		public static string dAq()
		{
			return Cache[26593] ?? DecodeString(26593, 791579, 0);
		}

		public static string dBW()
		{
			return Cache[26594] ?? DecodeString(26594, 791579, 0);
		}

		public static string dBX()
		{
			return Cache[26595] ?? DecodeString(26595, 791579, 0);
		}

		public static string dBY()
		{
			return Cache[26596] ?? DecodeString(26596, 791579, 0);
		}

		public static string dBZ()
		{
			return Cache[26597] ?? DecodeString(26597, 791579, 0);
		}

		public static string dBv()
		{
			return Cache[26598] ?? DecodeString(26598, 791579, 0);
		}

		public static string dBw()
		{
			return Cache[26599] ?? DecodeString(26599, 791579, 0);
		}

		public static string dBx()
		{
			return Cache[26600] ?? DecodeString(26600, 791579, 0);
		}

		public static string dBy()
		{
			return Cache[26601] ?? DecodeString(26601, 791579, 0);
		}

		public static string dBz()
		{
			return Cache[26602] ?? DecodeString(26602, 791579, 0);
		}

		public static string dCM()
		{
			return Cache[26603] ?? DecodeString(26603, 791579, 0);
		}

		public static string dDA()
		{
			return Cache[26604] ?? DecodeString(26604, 791579, 0);
		}

		public static string dDG()
		{
			return Cache[26605] ?? DecodeString(26605, 791579, 0);
		}

		public static string dDR()
		{
			return Cache[26606] ?? DecodeString(26606, 791579, 0);
		}

		public static string dDS()
		{
			return Cache[26607] ?? DecodeString(26607, 791579, 0);
		}

		public static string dDT()
		{
			return Cache[26608] ?? DecodeString(26608, 791579, 0);
		}

		public static string dDU()
		{
			return Cache[26609] ?? DecodeString(26609, 791579, 0);
		}

		public static string dDV()
		{
			return Cache[26610] ?? DecodeString(26610, 791579, 0);
		}

		public static string dDW()
		{
			return Cache[26611] ?? DecodeString(26611, 791579, 0);
		}

		public static string dDX()
		{
			return Cache[26612] ?? DecodeString(26612, 791579, 0);
		}

		public static string dDY()
		{
			return Cache[26613] ?? DecodeString(26613, 791579, 0);
		}

		public static string dDa()
		{
			return Cache[26614] ?? DecodeString(26614, 791579, 0);
		}

		public static string dDg()
		{
			return Cache[26615] ?? DecodeString(26615, 791579, 0);
		}

		public static string dDq()
		{
			return Cache[26616] ?? DecodeString(26616, 791579, 0);
		}

		public static string dDr()
		{
			return Cache[26617] ?? DecodeString(26617, 791579, 0);
		}

		public static string dDs()
		{
			return Cache[26618] ?? DecodeString(26618, 791579, 0);
		}

		public static string dDt()
		{
			return Cache[26619] ?? DecodeString(26619, 791579, 0);
		}

		public static string dDu()
		{
			return Cache[26620] ?? DecodeString(26620, 791579, 0);
		}

		public static string dDv()
		{
			return Cache[26621] ?? DecodeString(26621, 791579, 0);
		}

		public static string dDw()
		{
			return Cache[26622] ?? DecodeString(26622, 791579, 0);
		}

		public static string dDx()
		{
			return Cache[26623] ?? DecodeString(26623, 791579, 0);
		}

		public static string dDy()
		{
			return Cache[26624] ?? DecodeString(26624, 791579, 0);
		}

		public static string dER()
		{
			return Cache[26625] ?? DecodeString(26625, 791579, 0);
		}

		public static string dES()
		{
			return Cache[26626] ?? DecodeString(26626, 791579, 0);
		}

		public static string dET()
		{
			return Cache[26627] ?? DecodeString(26627, 791579, 0);
		}

		public static string dEU()
		{
			return Cache[26628] ?? DecodeString(26628, 791579, 0);
		}

		public static string dEV()
		{
			return Cache[26629] ?? DecodeString(26629, 791579, 0);
		}

		public static string dEW()
		{
			return Cache[26630] ?? DecodeString(26630, 791579, 0);
		}

		public static string dEX()
		{
			return Cache[26631] ?? DecodeString(26631, 791579, 0);
		}

		public static string dEr()
		{
			return Cache[26632] ?? DecodeString(26632, 791579, 0);
		}

		public static string dEs()
		{
			return Cache[26633] ?? DecodeString(26633, 791579, 0);
		}

		public static string dEt()
		{
			return Cache[26634] ?? DecodeString(26634, 791579, 0);
		}

		public static string dEu()
		{
			return Cache[26635] ?? DecodeString(26635, 791579, 0);
		}

		public static string dEv()
		{
			return Cache[26636] ?? DecodeString(26636, 791579, 0);
		}

		public static string dEw()
		{
			return Cache[26637] ?? DecodeString(26637, 791579, 0);
		}

		public static string dFN()
		{
			return Cache[26638] ?? DecodeString(26638, 791579, 0);
		}

		public static string dHA()
		{
			return Cache[26639] ?? DecodeString(26639, 791579, 0);
		}

		public static string dHB()
		{
			return Cache[26640] ?? DecodeString(26640, 791579, 0);
		}

		public static string dHC()
		{
			return Cache[26641] ?? DecodeString(26641, 791579, 0);
		}

		public static string dHD()
		{
			return Cache[26642] ?? DecodeString(26642, 791579, 0);
		}

		public static string dHE()
		{
			return Cache[26643] ?? DecodeString(26643, 791579, 0);
		}

		public static string dHF()
		{
			return Cache[26644] ?? DecodeString(26644, 791579, 0);
		}

		public static string dHG()
		{
			return Cache[26645] ?? DecodeString(26645, 791579, 0);
		}

		public static string dHa()
		{
			return Cache[26646] ?? DecodeString(26646, 791579, 0);
		}

		public static string dHb()
		{
			return Cache[26647] ?? DecodeString(26647, 791579, 0);
		}

		public static string dHc()
		{
			return Cache[26648] ?? DecodeString(26648, 791579, 0);
		}

		public static string dHd()
		{
			return Cache[26649] ?? DecodeString(26649, 791579, 0);
		}

		public static string dHe()
		{
			return Cache[26650] ?? DecodeString(26650, 791579, 0);
		}

		public static string dHf()
		{
			return Cache[26651] ?? DecodeString(26651, 791579, 0);
		}

		public static string dIA()
		{
			return Cache[26652] ?? DecodeString(26652, 791579, 0);
		}

		public static string dIB()
		{
			return Cache[26653] ?? DecodeString(26653, 791579, 0);
		}

		public static string dIC()
		{
			return Cache[26654] ?? DecodeString(26654, 791579, 0);
		}

		public static string dID()
		{
			return Cache[26655] ?? DecodeString(26655, 791579, 0);
		}

		public static string dIa()
		{
			return Cache[26656] ?? DecodeString(26656, 791579, 0);
		}

		public static string dIb()
		{
			return Cache[26657] ?? DecodeString(26657, 791579, 0);
		}

		public static string dIc()
		{
			return Cache[26658] ?? DecodeString(26658, 791579, 0);
		}

		public static string dId()
		{
			return Cache[26659] ?? DecodeString(26659, 791579, 0);
		}

		public static string dLa()
		{
			return Cache[26660] ?? DecodeString(26660, 791579, 0);
		}

		public static string dLz()
		{
			return Cache[26661] ?? DecodeString(26661, 791579, 0);
		}

		public static string dQ()
		{
			return Cache[26662] ?? DecodeString(26662, 791579, 0);
		}

		public static string dS()
		{
			return Cache[26663] ?? DecodeString(26663, 791579, 0);
		}

		public static string daB()
		{
			return Cache[26664] ?? DecodeString(26664, 791579, 0);
		}

		public static string daC()
		{
			return Cache[26665] ?? DecodeString(26665, 791579, 0);
		}

		public static string daD()
		{
			return Cache[26666] ?? DecodeString(26666, 791579, 0);
		}

		public static string daE()
		{
			return Cache[26667] ?? DecodeString(26667, 791579, 0);
		}

		public static string daF()
		{
			return Cache[26668] ?? DecodeString(26668, 791579, 0);
		}

		public static string daG()
		{
			return Cache[26669] ?? DecodeString(26669, 791579, 0);
		}

		public static string daH()
		{
			return Cache[26670] ?? DecodeString(26670, 791579, 0);
		}

		public static string daI()
		{
			return Cache[26671] ?? DecodeString(26671, 791579, 0);
		}

		public static string daJ()
		{
			return Cache[26672] ?? DecodeString(26672, 791579, 0);
		}

		public static string daK()
		{
			return Cache[26673] ?? DecodeString(26673, 791579, 0);
		}

		public static string daL()
		{
			return Cache[26674] ?? DecodeString(26674, 791579, 0);
		}

		public static string daM()
		{
			return Cache[26675] ?? DecodeString(26675, 791579, 0);
		}

		public static string daN()
		{
			return Cache[26676] ?? DecodeString(26676, 791579, 0);
		}

		public static string daO()
		{
			return Cache[26677] ?? DecodeString(26677, 791579, 0);
		}

		public static string daP()
		{
			return Cache[26678] ?? DecodeString(26678, 791579, 0);
		}

		public static string daQ()
		{
			return Cache[26679] ?? DecodeString(26679, 791579, 0);
		}

		public static string daR()
		{
			return Cache[26680] ?? DecodeString(26680, 791579, 0);
		}

		public static string daS()
		{
			return Cache[26681] ?? DecodeString(26681, 791579, 0);
		}

		public static string daT()
		{
			return Cache[26682] ?? DecodeString(26682, 791579, 0);
		}

		public static string daU()
		{
			return Cache[26683] ?? DecodeString(26683, 791579, 0);
		}

		public static string daV()
		{
			return Cache[26684] ?? DecodeString(26684, 791579, 0);
		}

		public static string daW()
		{
			return Cache[26685] ?? DecodeString(26685, 791579, 0);
		}

		public static string dab()
		{
			return Cache[26686] ?? DecodeString(26686, 791579, 0);
		}

		public static string dac()
		{
			return Cache[26687] ?? DecodeString(26687, 791579, 0);
		}

		public static string dad()
		{
			return Cache[26688] ?? DecodeString(26688, 791579, 0);
		}

		public static string dae()
		{
			return Cache[26689] ?? DecodeString(26689, 791579, 0);
		}

		public static string daf()
		{
			return Cache[26690] ?? DecodeString(26690, 791579, 0);
		}

		public static string dag()
		{
			return Cache[26691] ?? DecodeString(26691, 791579, 0);
		}

		public static string dah()
		{
			return Cache[26692] ?? DecodeString(26692, 791579, 0);
		}

		public static string dai()
		{
			return Cache[26693] ?? DecodeString(26693, 791579, 0);
		}

		public static string daj()
		{
			return Cache[26694] ?? DecodeString(26694, 791579, 0);
		}

		public static string dak()
		{
			return Cache[26695] ?? DecodeString(26695, 791579, 0);
		}

		public static string dal()
		{
			return Cache[26696] ?? DecodeString(26696, 791579, 0);
		}

		public static string dam()
		{
			return Cache[26697] ?? DecodeString(26697, 791579, 0);
		}

		public static string dan()
		{
			return Cache[26698] ?? DecodeString(26698, 791579, 0);
		}

		public static string dao()
		{
			return Cache[26699] ?? DecodeString(26699, 791579, 0);
		}

		public static string dap()
		{
			return Cache[26700] ?? DecodeString(26700, 791579, 0);
		}

		public static string daq()
		{
			return Cache[26701] ?? DecodeString(26701, 791579, 0);
		}

		public static string dar()
		{
			return Cache[26702] ?? DecodeString(26702, 791579, 0);
		}

		public static string das()
		{
			return Cache[26703] ?? DecodeString(26703, 791579, 0);
		}

		public static string dat()
		{
			return Cache[26704] ?? DecodeString(26704, 791579, 0);
		}

		public static string dau()
		{
			return Cache[26705] ?? DecodeString(26705, 791579, 0);
		}

		public static string dav()
		{
			return Cache[26706] ?? DecodeString(26706, 791579, 0);
		}

		public static string daw()
		{
			return Cache[26707] ?? DecodeString(26707, 791579, 0);
		}

		public static string dbA()
		{
			return Cache[26708] ?? DecodeString(26708, 791579, 0);
		}

		public static string dbB()
		{
			return Cache[26709] ?? DecodeString(26709, 791579, 0);
		}

		public static string dbC()
		{
			return Cache[26710] ?? DecodeString(26710, 791579, 0);
		}

		public static string dbD()
		{
			return Cache[26711] ?? DecodeString(26711, 791579, 0);
		}

		public static string dbE()
		{
			return Cache[26712] ?? DecodeString(26712, 791579, 0);
		}

		public static string dbF()
		{
			return Cache[26713] ?? DecodeString(26713, 791579, 0);
		}

		public static string dbG()
		{
			return Cache[26714] ?? DecodeString(26714, 791579, 0);
		}

		public static string dba()
		{
			return Cache[26715] ?? DecodeString(26715, 791579, 0);
		}

		public static string dbb()
		{
			return Cache[26716] ?? DecodeString(26716, 791579, 0);
		}

		public static string dbc()
		{
			return Cache[26717] ?? DecodeString(26717, 791579, 0);
		}

		public static string dbd()
		{
			return Cache[26718] ?? DecodeString(26718, 791579, 0);
		}

		public static string dbe()
		{
			return Cache[26719] ?? DecodeString(26719, 791579, 0);
		}

		public static string dbf()
		{
			return Cache[26720] ?? DecodeString(26720, 791579, 0);
		}

		public static string dbg()
		{
			return Cache[26721] ?? DecodeString(26721, 791579, 0);
		}

		public static string dcW()
		{
			return Cache[26722] ?? DecodeString(26722, 791579, 0);
		}

		public static string dcX()
		{
			return Cache[26723] ?? DecodeString(26723, 791579, 0);
		}

		public static string dcY()
		{
			return Cache[26724] ?? DecodeString(26724, 791579, 0);
		}

		public static string dcZ()
		{
			return Cache[26725] ?? DecodeString(26725, 791579, 0);
		}

		public static string dcw()
		{
			return Cache[26726] ?? DecodeString(26726, 791579, 0);
		}

		public static string dcx()
		{
			return Cache[26727] ?? DecodeString(26727, 791579, 0);
		}

		public static string dcy()
		{
			return Cache[26728] ?? DecodeString(26728, 791579, 0);
		}

		public static string dcz()
		{
			return Cache[26729] ?? DecodeString(26729, 791579, 0);
		}

		public static string dd()
		{
			return Cache[26730] ?? DecodeString(26730, 791579, 0);
		}

		public static string dhT()
		{
			return Cache[26731] ?? DecodeString(26731, 791579, 0);
		}

		public static string dhU()
		{
			return Cache[26732] ?? DecodeString(26732, 791579, 0);
		}

		public static string dhV()
		{
			return Cache[26733] ?? DecodeString(26733, 791579, 0);
		}

		public static string dhW()
		{
			return Cache[26734] ?? DecodeString(26734, 791579, 0);
		}

		public static string dhX()
		{
			return Cache[26735] ?? DecodeString(26735, 791579, 0);
		}

		public static string dhY()
		{
			return Cache[26736] ?? DecodeString(26736, 791579, 0);
		}

		public static string dhZ()
		{
			return Cache[26737] ?? DecodeString(26737, 791579, 0);
		}

		public static string dht()
		{
			return Cache[26738] ?? DecodeString(26738, 791579, 0);
		}

		public static string dhu()
		{
			return Cache[26739] ?? DecodeString(26739, 791579, 0);
		}

		public static string dhv()
		{
			return Cache[26740] ?? DecodeString(26740, 791579, 0);
		}

		public static string dhw()
		{
			return Cache[26741] ?? DecodeString(26741, 791579, 0);
		}

		public static string dhx()
		{
			return Cache[26742] ?? DecodeString(26742, 791579, 0);
		}

		public static string dhy()
		{
			return Cache[26743] ?? DecodeString(26743, 791579, 0);
		}

		public static string dhz()
		{
			return Cache[26744] ?? DecodeString(26744, 791579, 0);
		}

		public static string dkB()
		{
			return Cache[26745] ?? DecodeString(26745, 791579, 0);
		}

		public static string dkC()
		{
			return Cache[26746] ?? DecodeString(26746, 791579, 0);
		}

		public static string dkF()
		{
			return Cache[26747] ?? DecodeString(26747, 791579, 0);
		}

		public static string dkG()
		{
			return Cache[26748] ?? DecodeString(26748, 791579, 0);
		}

		public static string dkH()
		{
			return Cache[26749] ?? DecodeString(26749, 791579, 0);
		}

		public static string dkI()
		{
			return Cache[26750] ?? DecodeString(26750, 791579, 0);
		}

		public static string dkJ()
		{
			return Cache[26751] ?? DecodeString(26751, 791579, 0);
		}

		public static string dkK()
		{
			return Cache[26752] ?? DecodeString(26752, 791579, 0);
		}

		public static string dkL()
		{
			return Cache[26753] ?? DecodeString(26753, 791579, 0);
		}

		public static string dkM()
		{
			return Cache[26754] ?? DecodeString(26754, 791579, 0);
		}

		public static string dkN()
		{
			return Cache[26755] ?? DecodeString(26755, 791579, 0);
		}

		public static string dkO()
		{
			return Cache[26756] ?? DecodeString(26756, 791579, 0);
		}

		public static string dkP()
		{
			return Cache[26757] ?? DecodeString(26757, 791579, 0);
		}

		public static string dkQ()
		{
			return Cache[26758] ?? DecodeString(26758, 791579, 0);
		}

		public static string dkR()
		{
			return Cache[26759] ?? DecodeString(26759, 791579, 0);
		}

		public static string dkS()
		{
			return Cache[26760] ?? DecodeString(26760, 791579, 0);
		}

		public static string dkT()
		{
			return Cache[26761] ?? DecodeString(26761, 791579, 0);
		}

		public static string dkU()
		{
			return Cache[26762] ?? DecodeString(26762, 791579, 0);
		}

		public static string dkV()
		{
			return Cache[26763] ?? DecodeString(26763, 791579, 0);
		}

		public static string dkW()
		{
			return Cache[26764] ?? DecodeString(26764, 791579, 0);
		}

		public static string dkX()
		{
			return Cache[26765] ?? DecodeString(26765, 791579, 0);
		}

		public static string dkY()
		{
			return Cache[26766] ?? DecodeString(26766, 791579, 0);
		}

		public static string dkZ()
		{
			return Cache[26767] ?? DecodeString(26767, 791579, 0);
		}

		public static string dkb()
		{
			return Cache[26768] ?? DecodeString(26768, 791579, 0);
		}

		public static string dkc()
		{
			return Cache[26769] ?? DecodeString(26769, 791579, 0);
		}

		public static string dkf()
		{
			return Cache[26770] ?? DecodeString(26770, 791579, 0);
		}

		public static string dki()
		{
			return Cache[26771] ?? DecodeString(26771, 791579, 0);
		}

		public static string dkj()
		{
			return Cache[26772] ?? DecodeString(26772, 791579, 0);
		}

		public static string dkk()
		{
			return Cache[26773] ?? DecodeString(26773, 791579, 0);
		}

		public static string dkl()
		{
			return Cache[26774] ?? DecodeString(26774, 791579, 0);
		}

		public static string dkm()
		{
			return Cache[26775] ?? DecodeString(26775, 791579, 0);
		}

		public static string dkn()
		{
			return Cache[26776] ?? DecodeString(26776, 791579, 0);
		}

		public static string dko()
		{
			return Cache[26777] ?? DecodeString(26777, 791579, 0);
		}

		public static string dkp()
		{
			return Cache[26778] ?? DecodeString(26778, 791579, 0);
		}

		public static string dkq()
		{
			return Cache[26779] ?? DecodeString(26779, 791579, 0);
		}

		public static string dkr()
		{
			return Cache[26780] ?? DecodeString(26780, 791579, 0);
		}

		public static string dks()
		{
			return Cache[26781] ?? DecodeString(26781, 791579, 0);
		}

		public static string dkt()
		{
			return Cache[26782] ?? DecodeString(26782, 791579, 0);
		}

		public static string dku()
		{
			return Cache[26783] ?? DecodeString(26783, 791579, 0);
		}

		public static string dkx()
		{
			return Cache[26784] ?? DecodeString(26784, 791579, 0);
		}

		public static string dl()
		{
			return Cache[26785] ?? DecodeString(26785, 791579, 0);
		}

		public static string eB()
		{
			return Cache[26786] ?? DecodeString(26786, 791579, 0);
		}

		public static string eF()
		{
			return Cache[26787] ?? DecodeString(26787, 791579, 0);
		}

		public static string eH()
		{
			return Cache[26788] ?? DecodeString(26788, 791579, 0);
		}

		public static string eK()
		{
			return Cache[26789] ?? DecodeString(26789, 791579, 0);
		}

		public static string eW()
		{
			return Cache[26790] ?? DecodeString(26790, 791579, 0);
		}

		public static string eX()
		{
			return Cache[26791] ?? DecodeString(26791, 791579, 0);
		}

		public static string eY()
		{
			return Cache[26792] ?? DecodeString(26792, 791579, 0);
		}

		public static string eg()
		{
			return Cache[26793] ?? DecodeString(26793, 791579, 0);
		}

		public static string eq()
		{
			return Cache[26794] ?? DecodeString(26794, 791579, 0);
		}

		public static string er()
		{
			return Cache[26795] ?? DecodeString(26795, 791579, 0);
		}

		public static string eu()
		{
			return Cache[26796] ?? DecodeString(26796, 791579, 0);
		}

		public static string ez()
		{
			return Cache[26797] ?? DecodeString(26797, 791579, 0);
		}

		public static string fH()
		{
			return Cache[26798] ?? DecodeString(26798, 791579, 0);
		}

		public static string fg()
		{
			return Cache[26799] ?? DecodeString(26799, 791579, 0);
		}

		public static string fh()
		{
			return Cache[26800] ?? DecodeString(26800, 791579, 0);
		}

		public static string fn()
		{
			return Cache[26801] ?? DecodeString(26801, 791579, 0);
		}

		public static string g()
		{
			return Cache[26802] ?? DecodeString(26802, 791579, 0);
		}

		public static string gC()
		{
			return Cache[26803] ?? DecodeString(26803, 791579, 0);
		}

		public static string gN()
		{
			return Cache[26804] ?? DecodeString(26804, 791579, 0);
		}

		public static string kC()
		{
			return Cache[26805] ?? DecodeString(26805, 791579, 0);
		}

		public static string kS()
		{
			return Cache[26806] ?? DecodeString(26806, 791579, 0);
		}

		public static string kg()
		{
			return Cache[26807] ?? DecodeString(26807, 791579, 0);
		}

		public static string kk()
		{
			return Cache[26808] ?? DecodeString(26808, 791579, 0);
		}

		public static string kv()
		{
			return Cache[26809] ?? DecodeString(26809, 791579, 0);
		}

		public static string lB()
		{
			return Cache[26810] ?? DecodeString(26810, 791579, 0);
		}

		public static string lD()
		{
			return Cache[26811] ?? DecodeString(26811, 791579, 0);
		}

		public static string lI()
		{
			return Cache[26812] ?? DecodeString(26812, 791579, 0);
		}

		public static string lm()
		{
			return Cache[26813] ?? DecodeString(26813, 791579, 0);
		}

		public static string lq()
		{
			return Cache[26814] ?? DecodeString(26814, 791579, 0);
		}

		public static string lx()
		{
			return Cache[26815] ?? DecodeString(26815, 791579, 0);
		}

		public static string mE()
		{
			return Cache[26816] ?? DecodeString(26816, 791579, 0);
		}

		public static string mO()
		{
			return Cache[26817] ?? DecodeString(26817, 791579, 0);
		}

		public static string mP()
		{
			return Cache[26818] ?? DecodeString(26818, 791579, 0);
		}

		public static string mQ()
		{
			return Cache[26819] ?? DecodeString(26819, 791579, 0);
		}

		public static string mR()
		{
			return Cache[26820] ?? DecodeString(26820, 791579, 0);
		}

		public static string mS()
		{
			return Cache[26821] ?? DecodeString(26821, 791579, 0);
		}

		public static string mT()
		{
			return Cache[26822] ?? DecodeString(26822, 791579, 0);
		}

		public static string mV()
		{
			return Cache[26823] ?? DecodeString(26823, 791579, 0);
		}

		public static string mW()
		{
			return Cache[26824] ?? DecodeString(26824, 791579, 0);
		}

		public static string mn()
		{
			return Cache[26825] ?? DecodeString(26825, 791579, 0);
		}

		public static string mo()
		{
			return Cache[26826] ?? DecodeString(26826, 791579, 0);
		}

		public static string mp()
		{
			return Cache[26827] ?? DecodeString(26827, 791579, 0);
		}

		public static string mq()
		{
			return Cache[26828] ?? DecodeString(26828, 791579, 0);
		}

		public static string mr()
		{
			return Cache[26829] ?? DecodeString(26829, 791579, 0);
		}

		public static string ms()
		{
			return Cache[26830] ?? DecodeString(26830, 791579, 0);
		}

		public static string mt()
		{
			return Cache[26831] ?? DecodeString(26831, 791579, 0);
		}

		public static string mu()
		{
			return Cache[26832] ?? DecodeString(26832, 791579, 0);
		}

		public static string nA()
		{
			return Cache[26833] ?? DecodeString(26833, 791579, 0);
		}

		public static string nL()
		{
			return Cache[26834] ?? DecodeString(26834, 791579, 0);
		}

		public static string nR()
		{
			return Cache[26835] ?? DecodeString(26835, 791579, 0);
		}

		public static string nZ()
		{
			return Cache[26836] ?? DecodeString(26836, 791579, 0);
		}

		public static string pQ()
		{
			return Cache[26837] ?? DecodeString(26837, 791579, 0);
		}

		public static string ph()
		{
			return Cache[26838] ?? DecodeString(26838, 791579, 0);
		}

		public static string pp()
		{
			return Cache[26839] ?? DecodeString(26839, 791579, 0);
		}

		public static string pq()
		{
			return Cache[26840] ?? DecodeString(26840, 791579, 0);
		}

		public static string qB()
		{
			return Cache[26841] ?? DecodeString(26841, 791579, 0);
		}

		public static string qC()
		{
			return Cache[26842] ?? DecodeString(26842, 791579, 0);
		}

		public static string qJ()
		{
			return Cache[26843] ?? DecodeString(26843, 791579, 0);
		}

		public static string qK()
		{
			return Cache[26844] ?? DecodeString(26844, 791579, 0);
		}

		public static string qO()
		{
			return Cache[26845] ?? DecodeString(26845, 791579, 0);
		}

		public static string qa()
		{
			return Cache[26846] ?? DecodeString(26846, 791579, 0);
		}

		public static string qd()
		{
			return Cache[26847] ?? DecodeString(26847, 791579, 0);
		}

		public static string qg()
		{
			return Cache[26848] ?? DecodeString(26848, 791579, 0);
		}

		public static string qh()
		{
			return Cache[26849] ?? DecodeString(26849, 791579, 0);
		}

		public static string qp()
		{
			return Cache[26850] ?? DecodeString(26850, 791579, 0);
		}

		public static string qq()
		{
			return Cache[26851] ?? DecodeString(26851, 791579, 0);
		}

		public static string qr()
		{
			return Cache[26852] ?? DecodeString(26852, 791579, 0);
		}

		public static string qw()
		{
			return Cache[26853] ?? DecodeString(26853, 791579, 0);
		}

		public static string rA()
		{
			return Cache[26854] ?? DecodeString(26854, 791579, 0);
		}

		public static string rY()
		{
			return Cache[26855] ?? DecodeString(26855, 791579, 0);
		}

		public static string rb()
		{
			return Cache[26856] ?? DecodeString(26856, 791579, 0);
		}

		public static string rj()
		{
			return Cache[26857] ?? DecodeString(26857, 791579, 0);
		}

		public static string rn()
		{
			return Cache[26858] ?? DecodeString(26858, 791579, 0);
		}

		public static string rq()
		{
			return Cache[26859] ?? DecodeString(26859, 791579, 0);
		}

		public static string sA()
		{
			return Cache[26860] ?? DecodeString(26860, 791579, 0);
		}

		public static string sF()
		{
			return Cache[26861] ?? DecodeString(26861, 791579, 0);
		}

		public static string sL()
		{
			return Cache[26862] ?? DecodeString(26862, 791579, 0);
		}

		public static string sW()
		{
			return Cache[26863] ?? DecodeString(26863, 791579, 0);
		}

		public static string sX()
		{
			return Cache[26864] ?? DecodeString(26864, 791579, 0);
		}

		public static string sY()
		{
			return Cache[26865] ?? DecodeString(26865, 791579, 0);
		}

		public static string sf()
		{
			return Cache[26866] ?? DecodeString(26866, 791579, 0);
		}

		public static string sg()
		{
			return Cache[26867] ?? DecodeString(26867, 791579, 0);
		}

		public static string sh()
		{
			return Cache[26868] ?? DecodeString(26868, 791579, 0);
		}

		public static string sv()
		{
			return Cache[26869] ?? DecodeString(26869, 791579, 0);
		}

		public static string sw()
		{
			return Cache[26870] ?? DecodeString(26870, 791579, 0);
		}

		public static string tD()
		{
			return Cache[26871] ?? DecodeString(26871, 791579, 0);
		}

		public static string tM()
		{
			return Cache[26872] ?? DecodeString(26872, 791579, 0);
		}

		public static string tT()
		{
			return Cache[26873] ?? DecodeString(26873, 791579, 0);
		}

		public static string tW()
		{
			return Cache[26874] ?? DecodeString(26874, 791579, 0);
		}

		public static string td()
		{
			return Cache[26875] ?? DecodeString(26875, 791579, 0);
		}

		public static string tj()
		{
			return Cache[26876] ?? DecodeString(26876, 791579, 0);
		}

		public static string tl()
		{
			return Cache[26877] ?? DecodeString(26877, 791579, 0);
		}

		public static string tq()
		{
			return Cache[26878] ?? DecodeString(26878, 791579, 0);
		}

		public static string tt()
		{
			return Cache[26879] ?? DecodeString(26879, 791579, 0);
		}

		public static string uE()
		{
			return Cache[26880] ?? DecodeString(26880, 791579, 0);
		}

		public static string uG()
		{
			return Cache[26881] ?? DecodeString(26881, 791579, 0);
		}

		public static string uO()
		{
			return Cache[26882] ?? DecodeString(26882, 791579, 0);
		}

		public static string uQ()
		{
			return Cache[26883] ?? DecodeString(26883, 791579, 0);
		}

		public static string uR()
		{
			return Cache[26884] ?? DecodeString(26884, 791579, 0);
		}

		public static string uV()
		{
			return Cache[26885] ?? DecodeString(26885, 791579, 0);
		}

		public static string uW()
		{
			return Cache[26886] ?? DecodeString(26886, 791579, 0);
		}

		public static string uX()
		{
			return Cache[26887] ?? DecodeString(26887, 791579, 0);
		}

		public static string uY()
		{
			return Cache[26888] ?? DecodeString(26888, 791579, 0);
		}

		public static string uZ()
		{
			return Cache[26889] ?? DecodeString(26889, 791579, 0);
		}

		public static string ua()
		{
			return Cache[26890] ?? DecodeString(26890, 791579, 0);
		}

		public static string ud()
		{
			return Cache[26891] ?? DecodeString(26891, 791579, 0);
		}

		public static string uf()
		{
			return Cache[26892] ?? DecodeString(26892, 791579, 0);
		}

		public static string ug()
		{
			return Cache[26893] ?? DecodeString(26893, 791579, 0);
		}

		public static string ul()
		{
			return Cache[26894] ?? DecodeString(26894, 791579, 0);
		}

		public static string up()
		{
			return Cache[26895] ?? DecodeString(26895, 791579, 0);
		}

		public static string uu()
		{
			return Cache[26896] ?? DecodeString(26896, 791579, 0);
		}

		public static string uv()
		{
			return Cache[26897] ?? DecodeString(26897, 791579, 0);
		}

		public static string uw()
		{
			return Cache[26898] ?? DecodeString(26898, 791579, 0);
		}

		public static string ux()
		{
			return Cache[26899] ?? DecodeString(26899, 791579, 0);
		}

		public static string uy()
		{
			return Cache[26900] ?? DecodeString(26900, 791579, 0);
		}

		public static string uz()
		{
			return Cache[26901] ?? DecodeString(26901, 791579, 0);
		}

		public static string vA()
		{
			return Cache[26902] ?? DecodeString(26902, 791579, 0);
		}

		public static string vB()
		{
			return Cache[26903] ?? DecodeString(26903, 791579, 0);
		}

		public static string vC()
		{
			return Cache[26904] ?? DecodeString(26904, 791579, 0);
		}

		public static string vD()
		{
			return Cache[26905] ?? DecodeString(26905, 791579, 0);
		}

		public static string vE()
		{
			return Cache[26906] ?? DecodeString(26906, 791579, 0);
		}

		public static string vF()
		{
			return Cache[26907] ?? DecodeString(26907, 791579, 0);
		}

		public static string vG()
		{
			return Cache[26908] ?? DecodeString(26908, 791579, 0);
		}

		public static string vH()
		{
			return Cache[26909] ?? DecodeString(26909, 791579, 0);
		}

		public static string vI()
		{
			return Cache[26910] ?? DecodeString(26910, 791579, 0);
		}

		public static string vJ()
		{
			return Cache[26911] ?? DecodeString(26911, 791579, 0);
		}

		public static string vK()
		{
			return Cache[26912] ?? DecodeString(26912, 791579, 0);
		}

		public static string vL()
		{
			return Cache[26913] ?? DecodeString(26913, 791579, 0);
		}

		public static string vM()
		{
			return Cache[26914] ?? DecodeString(26914, 791579, 0);
		}

		public static string vN()
		{
			return Cache[26915] ?? DecodeString(26915, 791579, 0);
		}

		public static string vO()
		{
			return Cache[26916] ?? DecodeString(26916, 791579, 0);
		}

		public static string vP()
		{
			return Cache[26917] ?? DecodeString(26917, 791579, 0);
		}

		public static string vQ()
		{
			return Cache[26918] ?? DecodeString(26918, 791579, 0);
		}

		public static string vR()
		{
			return Cache[26919] ?? DecodeString(26919, 791579, 0);
		}

		public static string vS()
		{
			return Cache[26920] ?? DecodeString(26920, 791579, 0);
		}

		public static string vT()
		{
			return Cache[26921] ?? DecodeString(26921, 791579, 0);
		}

		public static string vU()
		{
			return Cache[26922] ?? DecodeString(26922, 791579, 0);
		}

		public static string vV()
		{
			return Cache[26923] ?? DecodeString(26923, 791579, 0);
		}

		public static string vW()
		{
			return Cache[26924] ?? DecodeString(26924, 791579, 0);
		}

		public static string vX()
		{
			return Cache[26925] ?? DecodeString(26925, 791579, 0);
		}

		public static string vY()
		{
			return Cache[26926] ?? DecodeString(26926, 791579, 0);
		}

		public static string vZ()
		{
			return Cache[26927] ?? DecodeString(26927, 791579, 0);
		}

		public static string va()
		{
			return Cache[26928] ?? DecodeString(26928, 791579, 0);
		}

		public static string vb()
		{
			return Cache[26929] ?? DecodeString(26929, 791579, 0);
		}

		public static string vc()
		{
			return Cache[26930] ?? DecodeString(26930, 791579, 0);
		}

		public static string vd()
		{
			return Cache[26931] ?? DecodeString(26931, 791579, 0);
		}

		public static string ve()
		{
			return Cache[26932] ?? DecodeString(26932, 791579, 0);
		}

		public static string vf()
		{
			return Cache[26933] ?? DecodeString(26933, 791579, 0);
		}

		public static string vg()
		{
			return Cache[26934] ?? DecodeString(26934, 791579, 0);
		}

		public static string vh()
		{
			return Cache[26935] ?? DecodeString(26935, 791579, 0);
		}

		public static string vi()
		{
			return Cache[26936] ?? DecodeString(26936, 791579, 0);
		}

		public static string vj()
		{
			return Cache[26937] ?? DecodeString(26937, 791579, 0);
		}

		public static string vk()
		{
			return Cache[26938] ?? DecodeString(26938, 791579, 0);
		}

		public static string vl()
		{
			return Cache[26939] ?? DecodeString(26939, 791579, 0);
		}

		public static string vm()
		{
			return Cache[26940] ?? DecodeString(26940, 791579, 0);
		}

		public static string vn()
		{
			return Cache[26941] ?? DecodeString(26941, 791579, 0);
		}

		public static string vo()
		{
			return Cache[26942] ?? DecodeString(26942, 791579, 0);
		}

		public static string vp()
		{
			return Cache[26943] ?? DecodeString(26943, 791579, 0);
		}

		public static string vq()
		{
			return Cache[26944] ?? DecodeString(26944, 791579, 0);
		}

		public static string vr()
		{
			return Cache[26945] ?? DecodeString(26945, 791579, 0);
		}

		public static string vs()
		{
			return Cache[26946] ?? DecodeString(26946, 791579, 0);
		}

		public static string vt()
		{
			return Cache[26947] ?? DecodeString(26947, 791579, 0);
		}

		public static string vu()
		{
			return Cache[26948] ?? DecodeString(26948, 791579, 0);
		}

		public static string vv()
		{
			return Cache[26949] ?? DecodeString(26949, 791579, 0);
		}

		public static string vw()
		{
			return Cache[26950] ?? DecodeString(26950, 791579, 0);
		}

		public static string vx()
		{
			return Cache[26951] ?? DecodeString(26951, 791579, 0);
		}

		public static string vy()
		{
			return Cache[26952] ?? DecodeString(26952, 791579, 0);
		}

		public static string vz()
		{
			return Cache[26953] ?? DecodeString(26953, 791579, 0);
		}

		public static string wG()
		{
			return Cache[26954] ?? DecodeString(26954, 791579, 0);
		}

		public static string wJ()
		{
			return Cache[26955] ?? DecodeString(26955, 791579, 0);
		}

		public static string wK()
		{
			return Cache[26956] ?? DecodeString(26956, 791579, 0);
		}

		public static string wN()
		{
			return Cache[26957] ?? DecodeString(26957, 791579, 0);
		}

		public static string wR()
		{
			return Cache[26958] ?? DecodeString(26958, 791579, 0);
		}

		public static string wS()
		{
			return Cache[26959] ?? DecodeString(26959, 791579, 0);
		}

		public static string wV()
		{
			return Cache[26960] ?? DecodeString(26960, 791579, 0);
		}

		public static string wW()
		{
			return Cache[26961] ?? DecodeString(26961, 791579, 0);
		}

		public static string we()
		{
			return Cache[26962] ?? DecodeString(26962, 791579, 0);
		}

		public static string wl()
		{
			return Cache[26963] ?? DecodeString(26963, 791579, 0);
		}

		public static string wn()
		{
			return Cache[26964] ?? DecodeString(26964, 791579, 0);
		}

		public static string wo()
		{
			return Cache[26965] ?? DecodeString(26965, 791579, 0);
		}

		public static string wp()
		{
			return Cache[26966] ?? DecodeString(26966, 791579, 0);
		}

		public static string wu()
		{
			return Cache[26967] ?? DecodeString(26967, 791579, 0);
		}

		public static string wy()
		{
			return Cache[26968] ?? DecodeString(26968, 791579, 0);
		}

		public static string xA()
		{
			return Cache[26969] ?? DecodeString(26969, 791579, 0);
		}

		public static string xE()
		{
			return Cache[26970] ?? DecodeString(26970, 791579, 0);
		}

		public static string xH()
		{
			return Cache[26971] ?? DecodeString(26971, 791579, 0);
		}

		public static string xI()
		{
			return Cache[26972] ?? DecodeString(26972, 791579, 0);
		}

		public static string xJ()
		{
			return Cache[26973] ?? DecodeString(26973, 791579, 0);
		}

		public static string xK()
		{
			return Cache[26974] ?? DecodeString(26974, 791579, 0);
		}

		public static string xT()
		{
			return Cache[26975] ?? DecodeString(26975, 791579, 0);
		}

		public static string xU()
		{
			return Cache[26976] ?? DecodeString(26976, 791579, 0);
		}

		public static string xV()
		{
			return Cache[26977] ?? DecodeString(26977, 791579, 0);
		}

		public static string xX()
		{
			return Cache[26978] ?? DecodeString(26978, 791579, 0);
		}

		public static string xd()
		{
			return Cache[26979] ?? DecodeString(26979, 791579, 0);
		}

		public static string xg()
		{
			return Cache[26980] ?? DecodeString(26980, 791579, 0);
		}

		public static string xh()
		{
			return Cache[26981] ?? DecodeString(26981, 791579, 0);
		}

		public static string xi()
		{
			return Cache[26982] ?? DecodeString(26982, 791579, 0);
		}

		public static string xj()
		{
			return Cache[26983] ?? DecodeString(26983, 791579, 0);
		}

		public static string xs()
		{
			return Cache[26984] ?? DecodeString(26984, 791579, 0);
		}

		public static string xu()
		{
			return Cache[26985] ?? DecodeString(26985, 791579, 0);
		}

		public static string xx()
		{
			return Cache[26986] ?? DecodeString(26986, 791579, 0);
		}

		public static string xz()
		{
			return Cache[26987] ?? DecodeString(26987, 791579, 0);
		}

		public static string yA()
		{
			return Cache[26988] ?? DecodeString(26988, 791579, 0);
		}

		public static string yD()
		{
			return Cache[26989] ?? DecodeString(26989, 791579, 0);
		}

		public static string yQ()
		{
			return Cache[26990] ?? DecodeString(26990, 791579, 0);
		}

		public static string ya()
		{
			return Cache[26991] ?? DecodeString(26991, 791579, 0);
		}

		public static string yd()
		{
			return Cache[26992] ?? DecodeString(26992, 791579, 0);
		}

		public static string yw()
		{
			return Cache[26993] ?? DecodeString(26993, 791579, 0);
		}

		public static string yy()
		{
			return Cache[26994] ?? DecodeString(26994, 791579, 0);
		}

		public static string zA()
		{
			return Cache[26995] ?? DecodeString(26995, 791579, 0);
		}

		public static string zB()
		{
			return Cache[26996] ?? DecodeString(26996, 791579, 0);
		}

		public static string zC()
		{
			return Cache[26997] ?? DecodeString(26997, 791579, 0);
		}

		public static string zD()
		{
			return Cache[26998] ?? DecodeString(26998, 791579, 0);
		}

		public static string zE()
		{
			return Cache[26999] ?? DecodeString(26999, 791579, 0);
		}

		public static string zF()
		{
			return Cache[27000] ?? DecodeString(27000, 791579, 0);
		}

		public static string zG()
		{
			return Cache[27001] ?? DecodeString(27001, 791579, 0);
		}

		public static string zH()
		{
			return Cache[27002] ?? DecodeString(27002, 791579, 0);
		}

		public static string zI()
		{
			return Cache[27003] ?? DecodeString(27003, 791579, 0);
		}

		public static string zJ()
		{
			return Cache[27004] ?? DecodeString(27004, 791579, 0);
		}

		public static string zK()
		{
			return Cache[27005] ?? DecodeString(27005, 791579, 0);
		}

		public static string zL()
		{
			return Cache[27006] ?? DecodeString(27006, 791579, 0);
		}

		public static string zM()
		{
			return Cache[27007] ?? DecodeString(27007, 791579, 0);
		}

		public static string zN()
		{
			return Cache[27008] ?? DecodeString(27008, 791579, 0);
		}

		public static string zO()
		{
			return Cache[27009] ?? DecodeString(27009, 791579, 0);
		}

		public static string zP()
		{
			return Cache[27010] ?? DecodeString(27010, 791579, 0);
		}

		public static string zQ()
		{
			return Cache[27011] ?? DecodeString(27011, 791579, 0);
		}

		public static string zR()
		{
			return Cache[27012] ?? DecodeString(27012, 791579, 0);
		}

		public static string zS()
		{
			return Cache[27013] ?? DecodeString(27013, 791579, 0);
		}

		public static string zT()
		{
			return Cache[27014] ?? DecodeString(27014, 791579, 0);
		}

		public static string zU()
		{
			return Cache[27015] ?? DecodeString(27015, 791579, 0);
		}

		public static string zV()
		{
			return Cache[27016] ?? DecodeString(27016, 791579, 0);
		}

		public static string zW()
		{
			return Cache[27017] ?? DecodeString(27017, 791579, 0);
		}

		public static string zX()
		{
			return Cache[27018] ?? DecodeString(27018, 791579, 0);
		}

		public static string zY()
		{
			return Cache[27019] ?? DecodeString(27019, 791579, 0);
		}

		public static string zZ()
		{
			return Cache[27020] ?? DecodeString(27020, 791579, 0);
		}

		public static string za()
		{
			return Cache[27021] ?? DecodeString(27021, 791579, 0);
		}

		public static string zb()
		{
			return Cache[27022] ?? DecodeString(27022, 791579, 0);
		}

		public static string zc()
		{
			return Cache[27023] ?? DecodeString(27023, 791579, 0);
		}

		public static string zd()
		{
			return Cache[27024] ?? DecodeString(27024, 791579, 0);
		}

		public static string ze()
		{
			return Cache[27025] ?? DecodeString(27025, 791579, 0);
		}

		public static string zf()
		{
			return Cache[27026] ?? DecodeString(27026, 791579, 0);
		}

		public static string zg()
		{
			return Cache[27027] ?? DecodeString(27027, 791579, 0);
		}

		public static string zh()
		{
			return Cache[27028] ?? DecodeString(27028, 791579, 0);
		}

		public static string zi()
		{
			return Cache[27029] ?? DecodeString(27029, 791579, 0);
		}

		public static string zj()
		{
			return Cache[27030] ?? DecodeString(27030, 791579, 0);
		}

		public static string zk()
		{
			return Cache[27031] ?? DecodeString(27031, 791579, 0);
		}

		public static string zl()
		{
			return Cache[27032] ?? DecodeString(27032, 791579, 0);
		}

		public static string zm()
		{
			return Cache[27033] ?? DecodeString(27033, 791579, 0);
		}

		public static string zn()
		{
			return Cache[27034] ?? DecodeString(27034, 791579, 0);
		}

		public static string zo()
		{
			return Cache[27035] ?? DecodeString(27035, 791579, 0);
		}

		public static string zp()
		{
			return Cache[27036] ?? DecodeString(27036, 791579, 0);
		}

		public static string zq()
		{
			return Cache[27037] ?? DecodeString(27037, 791579, 0);
		}

		public static string zr()
		{
			return Cache[27038] ?? DecodeString(27038, 791579, 0);
		}

		public static string zs()
		{
			return Cache[27039] ?? DecodeString(27039, 791579, 0);
		}

		public static string zt()
		{
			return Cache[27040] ?? DecodeString(27040, 791579, 0);
		}

		public static string zu()
		{
			return Cache[27041] ?? DecodeString(27041, 791579, 0);
		}

		public static string zv()
		{
			return Cache[27042] ?? DecodeString(27042, 791579, 0);
		}

		public static string zw()
		{
			return Cache[27043] ?? DecodeString(27043, 791579, 0);
		}

		public static string zx()
		{
			return Cache[27044] ?? DecodeString(27044, 791579, 0);
		}

		public static string zy()
		{
			return Cache[27045] ?? DecodeString(27045, 791579, 0);
		}

		public static string zz()
		{
			return Cache[27046] ?? DecodeString(27046, 791579, 0);
		}

		public static string Cke()
		{
			return Cache[27047] ?? DecodeString(27047, 791579, 0);
		}

		public static string GetString16749()
		{
			return Cache[16749] ?? DecodeString(16749, 791579, 0);
		}

		public static string GetString16750()
		{
			return Cache[16750] ?? DecodeString(16750, 791579, 0);
		}

		public static string GetString16751()
		{
			return Cache[16751] ?? DecodeString(16751, 791579, 0);
		}

		public static string GetString16752()
		{
			return Cache[16752] ?? DecodeString(16752, 791579, 0);
		}

		public static string GetString16753()
		{
			return Cache[16753] ?? DecodeString(16753, 791579, 0);
		}

		public static string GetString16754()
		{
			return Cache[16754] ?? DecodeString(16754, 791579, 0);
		}

		public static string GetString16755()
		{
			return Cache[16755] ?? DecodeString(16755, 791579, 0);
		}

		public static string GetString16756()
		{
			return Cache[16756] ?? DecodeString(16756, 791579, 0);
		}

		public static string GetString16757()
		{
			return Cache[16757] ?? DecodeString(16757, 791579, 0);
		}

		public static string GetString16758()
		{
			return Cache[16758] ?? DecodeString(16758, 791579, 0);
		}

		public static string GetString16759()
		{
			return Cache[16759] ?? DecodeString(16759, 791579, 0);
		}

		public static string GetString16760()
		{
			return Cache[16760] ?? DecodeString(16760, 791579, 0);
		}

		public static string GetString16761()
		{
			return Cache[16761] ?? DecodeString(16761, 791579, 0);
		}

		public static string GetString16762()
		{
			return Cache[16762] ?? DecodeString(16762, 791579, 0);
		}

		public static string GetString16763()
		{
			return Cache[16763] ?? DecodeString(16763, 791579, 0);
		}

		public static string GetString16764()
		{
			return Cache[16764] ?? DecodeString(16764, 791579, 0);
		}

		public static string GetString16765()
		{
			return Cache[16765] ?? DecodeString(16765, 791579, 0);
		}

		public static string GetString16766()
		{
			return Cache[16766] ?? DecodeString(16766, 791579, 0);
		}

		public static string GetString16767()
		{
			return Cache[16767] ?? DecodeString(16767, 791579, 0);
		}

		public static string GetString16768()
		{
			return Cache[16768] ?? DecodeString(16768, 791579, 0);
		}

		public static string GetString16769()
		{
			return Cache[16769] ?? DecodeString(16769, 791579, 0);
		}

		public static string GetString16770()
		{
			return Cache[16770] ?? DecodeString(16770, 791579, 0);
		}

		public static string GetString16771()
		{
			return Cache[16771] ?? DecodeString(16771, 791579, 0);
		}

		public static string GetString16772()
		{
			return Cache[16772] ?? DecodeString(16772, 791579, 0);
		}

		public static string GetString16773()
		{
			return Cache[16773] ?? DecodeString(16773, 791579, 0);
		}

		public static string BracketDesignationPrefix()
		{
			return Cache[27048] ?? DecodeString(27048, 791579, 0);
		}

		public static string HouseCheckMarker()
		{
			return Cache[27049] ?? DecodeString(27049, 791579, 0);
		}

		public static string HouseRouteRowName()
		{
			return Cache[27050] ?? DecodeString(27050, 791579, 0);
		}

		public static string HouseTestLineName()
		{
			return Cache[27051] ?? DecodeString(27051, 791579, 0);
		}

		public static string InstallDesignationA()
		{
			return Cache[27052] ?? DecodeString(27052, 791579, 0);
		}

		public static string InstallDesignationB()
		{
			return Cache[27053] ?? DecodeString(27053, 791579, 0);
		}

		public static string InstallDesignationC()
		{
			return Cache[27054] ?? DecodeString(27054, 791579, 0);
		}

		public static string KcDocKeyPrefix()
		{
			return Cache[27055] ?? DecodeString(27055, 791579, 0);
		}

		public static string SeamEntryPrefix()
		{
			return Cache[27056] ?? DecodeString(27056, 791579, 0);
		}

		public static string SpigotRemarkMarkerA()
		{
			return Cache[27057] ?? DecodeString(27057, 791579, 0);
		}

		public static string SpigotRemarkMarkerB()
		{
			return Cache[27058] ?? DecodeString(27058, 791579, 0);
		}

		public static string StandardBracketMark()
		{
			return Cache[27059] ?? DecodeString(27059, 791579, 0);
		}

		public static string StandardPoleSeries()
		{
			return Cache[27060] ?? DecodeString(27060, 791579, 0);
		}

		public static string WorksCheckMarker()
		{
			return Cache[27061] ?? DecodeString(27061, 791579, 0);
		}

		public static string BrU()
		{
			return Cache[27062] ?? DecodeString(27062, 791579, 0);
		}

		public static string KtpBandCheck()
		{
			return Cache[27063] ?? DecodeString(27063, 791579, 0);
		}

		public static string KtpBandRelease()
		{
			return Cache[27064] ?? DecodeString(27064, 791579, 0);
		}

		public static string KtpBandTableRole()
		{
			return Cache[27065] ?? DecodeString(27065, 791579, 0);
		}

		public static string KtpBandTransformer()
		{
			return Cache[27066] ?? DecodeString(27066, 791579, 0);
		}

		public static string KtpBandUnz()
		{
			return Cache[27067] ?? DecodeString(27067, 791579, 0);
		}

		public static string KtpColumnTablePrefix()
		{
			return Cache[27068] ?? DecodeString(27068, 791579, 0);
		}

		public static string KtpCountedTextRole()
		{
			return Cache[27069] ?? DecodeString(27069, 791579, 0);
		}

		public static string KtpFitWarningPrefix()
		{
			return Cache[27070] ?? DecodeString(27070, 791579, 0);
		}

		public static string KtpFrameDeviceType()
		{
			return Cache[27071] ?? DecodeString(27071, 791579, 0);
		}

		public static string KtpInputBlockRole()
		{
			return Cache[27072] ?? DecodeString(27072, 791579, 0);
		}

		public static string KtpMultiSymbolPrefix()
		{
			return Cache[27073] ?? DecodeString(27073, 791579, 0);
		}

		public static string KtpNoteMarker()
		{
			return Cache[27074] ?? DecodeString(27074, 791579, 0);
		}

		public static string KtpNotePrefix()
		{
			return Cache[27075] ?? DecodeString(27075, 791579, 0);
		}

		public static string KtpOverrideMarker()
		{
			return Cache[27076] ?? DecodeString(27076, 791579, 0);
		}

		public static string KtpReleaseTablePrefix()
		{
			return Cache[27077] ?? DecodeString(27077, 791579, 0);
		}

		public static string KtpServiceRowType()
		{
			return Cache[27078] ?? DecodeString(27078, 791579, 0);
		}

		public static string KtpServiceTablePrefix()
		{
			return Cache[27079] ?? DecodeString(27079, 791579, 0);
		}

		public static string KtpTableRolePrefix()
		{
			return Cache[27080] ?? DecodeString(27080, 791579, 0);
		}

		public static string KtpUncheckedRolePrefix()
		{
			return Cache[27081] ?? DecodeString(27081, 791579, 0);
		}

		public static string KtpUncheckedTag()
		{
			return Cache[27082] ?? DecodeString(27082, 791579, 0);
		}

		public static string KtpUnfilledMarker()
		{
			return Cache[27083] ?? DecodeString(27083, 791579, 0);
		}

		public static string ShallowLinePrefix()
		{
			return Cache[27084] ?? DecodeString(27084, 791579, 0);
		}

		public static string VRq()
		{
			return Cache[27085] ?? DecodeString(27085, 791579, 0);
		}

		public static string AmBranchCablePrefix()
		{
			return Cache[27086] ?? DecodeString(27086, 791579, 0);
		}

		public static string AmBranchType()
		{
			return Cache[27087] ?? DecodeString(27087, 791579, 0);
		}

		public static string NA2()
		{
			return Cache[2] ?? DecodeString(2, 226, 41);
		}

		public static string NAddCoef()
		{
			return Cache[27088] ?? DecodeString(27088, 791579, 0);
		}

		public static string NAddResistance()
		{
			return Cache[27089] ?? DecodeString(27089, 791579, 0);
		}

		public static string NAmOverriddenNote()
		{
			return Cache[27090] ?? DecodeString(27090, 791579, 0);
		}

		public static string NAmpersand()
		{
			return Cache[27091] ?? DecodeString(27091, 791579, 0);
		}

		public static string NAssumptions()
		{
			return Cache[27092] ?? DecodeString(27092, 791579, 0);
		}

		public static string NBefore()
		{
			return Cache[27093] ?? DecodeString(27093, 791579, 0);
		}

		public static string NBranch()
		{
			return Cache[27094] ?? DecodeString(27094, 791579, 0);
		}

		public static string NBranchRow()
		{
			return Cache[27095] ?? DecodeString(27095, 791579, 0);
		}

		public static string NCalcSuffix()
		{
			return Cache[27096] ?? DecodeString(27096, 791579, 0);
		}

		public static string NCheckMethod()
		{
			return Cache[27097] ?? DecodeString(27097, 791579, 0);
		}

		public static string NCircuitFall()
		{
			return Cache[27098] ?? DecodeString(27098, 791579, 0);
		}

		public static string NCoefM()
		{
			return Cache[27099] ?? DecodeString(27099, 791579, 0);
		}

		public static string NConsidered3()
		{
			return Cache[3] ?? DecodeString(3, 267, 66);
		}

		public static string NConsumers()
		{
			return Cache[27100] ?? DecodeString(27100, 791579, 0);
		}

		public static string NCosKva()
		{
			return Cache[27101] ?? DecodeString(27101, 791579, 0);
		}

		public static string NCosPhi()
		{
			return Cache[27102] ?? DecodeString(27102, 791579, 0);
		}

		public static string NCosPhiEq()
		{
			return Cache[27103] ?? DecodeString(27103, 791579, 0);
		}

		public static string NCountPrefix()
		{
			return Cache[27104] ?? DecodeString(27104, 791579, 0);
		}

		public static string NCriterion()
		{
			return Cache[27105] ?? DecodeString(27105, 791579, 0);
		}

		public static string NDash()
		{
			return Cache[27106] ?? DecodeString(27106, 791579, 0);
		}

		public static string NDay()
		{
			return Cache[27107] ?? DecodeString(27107, 791579, 0);
		}

		public static string NDayOut()
		{
			return Cache[27108] ?? DecodeString(27108, 791579, 0);
		}

		public static string NDayTail()
		{
			return Cache[27109] ?? DecodeString(27109, 791579, 0);
		}

		public static string NEvening()
		{
			return Cache[27110] ?? DecodeString(27110, 791579, 0);
		}

		public static string NFewer()
		{
			return Cache[27111] ?? DecodeString(27111, 791579, 0);
		}

		public static string NFromSource()
		{
			return Cache[27112] ?? DecodeString(27112, 791579, 0);
		}

		public static string NGabarit()
		{
			return Cache[27113] ?? DecodeString(27113, 791579, 0);
		}

		public static string NIk1()
		{
			return Cache[1] ?? DecodeString(1, 791579, 0);
		}

		public static string NIkMinColumn()
		{
			return Cache[27114] ?? DecodeString(27114, 791579, 0);
		}

		public static string NImpedance()
		{
			return Cache[27115] ?? DecodeString(27115, 791579, 0);
		}

		public static string NIncluded()
		{
			return Cache[27116] ?? DecodeString(27116, 791579, 0);
		}

		public static string NInductReact()
		{
			return Cache[27117] ?? DecodeString(27117, 791579, 0);
		}

		public static string NKl()
		{
			return Cache[27118] ?? DecodeString(27118, 791579, 0);
		}

		public static string NKl2()
		{
			return Cache[2] ?? DecodeString(2, 226, 41);
		}

		public static string NKvaCurrent()
		{
			return Cache[27119] ?? DecodeString(27119, 791579, 0);
		}

		public static string NKvaTail()
		{
			return Cache[27120] ?? DecodeString(27120, 791579, 0);
		}

		public static string NKvzh()
		{
			return Cache[27121] ?? DecodeString(27121, 791579, 0);
		}

		public static string NKwCos()
		{
			return Cache[27122] ?? DecodeString(27122, 791579, 0);
		}

		public static string NKwm()
		{
			return Cache[27123] ?? DecodeString(27123, 791579, 0);
		}

		public static string NLegend1()
		{
			return Cache[1] ?? DecodeString(1, 791579, 0);
		}

		public static string NLegend3()
		{
			return Cache[3] ?? DecodeString(3, 267, 66);
		}

		public static string NLegend5HtMax()
		{
			return Cache[27124] ?? DecodeString(27124, 791579, 0);
		}

		public static string NLineType()
		{
			return Cache[27125] ?? DecodeString(27125, 791579, 0);
		}

		public static string NLoadLead()
		{
			return Cache[27126] ?? DecodeString(27126, 791579, 0);
		}

		public static string NLotsLead()
		{
			return Cache[27127] ?? DecodeString(27127, 791579, 0);
		}

		public static string NLotsTail()
		{
			return Cache[27128] ?? DecodeString(27128, 791579, 0);
		}

		public static string NMS0()
		{
			return Cache[0] ?? DecodeString(0, 791579, 0);
		}

		public static string NMissingTail()
		{
			return Cache[27129] ?? DecodeString(27129, 791579, 0);
		}

		public static string NNet2()
		{
			return Cache[2] ?? DecodeString(2, 226, 41);
		}

		public static string NNo()
		{
			return Cache[27130] ?? DecodeString(27130, 791579, 0);
		}

		public static string NNoData()
		{
			return Cache[27131] ?? DecodeString(27131, 791579, 0);
		}

		public static string NNoProject()
		{
			return Cache[27132] ?? DecodeString(27132, 791579, 0);
		}

		public static string NNoServices()
		{
			return Cache[27133] ?? DecodeString(27133, 791579, 0);
		}

		public static string NNormKw()
		{
			return Cache[27134] ?? DecodeString(27134, 791579, 0);
		}

		public static string NNotCountedLights()
		{
			return Cache[27135] ?? DecodeString(27135, 791579, 0);
		}

		public static string NNotStep()
		{
			return Cache[27136] ?? DecodeString(27136, 791579, 0);
		}

		public static string NNumValue()
		{
			return Cache[27137] ?? DecodeString(27137, 791579, 0);
		}

		public static string NOutdoorLightPrefix()
		{
			return Cache[27138] ?? DecodeString(27138, 791579, 0);
		}

		public static string NPhuDu20()
		{
			return Cache[20] ?? DecodeString(20, 1421, 27);
		}

		public static string NPoleType()
		{
			return Cache[27139] ?? DecodeString(27139, 791579, 0);
		}

		public static string NPowAssigned()
		{
			return Cache[27140] ?? DecodeString(27140, 791579, 0);
		}

		public static string NPower()
		{
			return Cache[27141] ?? DecodeString(27141, 791579, 0);
		}

		public static string NProtection()
		{
			return Cache[27142] ?? DecodeString(27142, 791579, 0);
		}

		public static string NRangeDash()
		{
			return Cache[27143] ?? DecodeString(27143, 791579, 0);
		}

		public static string NResActive()
		{
			return Cache[27144] ?? DecodeString(27144, 791579, 0);
		}

		public static string NResCoefK()
		{
			return Cache[27145] ?? DecodeString(27145, 791579, 0);
		}

		public static string NRs()
		{
			return Cache[27146] ?? DecodeString(27146, 791579, 0);
		}

		public static string NSameLots()
		{
			return Cache[27147] ?? DecodeString(27147, 791579, 0);
		}

		public static string NSavePoles()
		{
			return Cache[27148] ?? DecodeString(27148, 791579, 0);
		}

		public static string NSection3()
		{
			return Cache[3] ?? DecodeString(3, 267, 66);
		}

		public static string NSegment()
		{
			return Cache[27149] ?? DecodeString(27149, 791579, 0);
		}

		public static string NSegmentTp()
		{
			return Cache[27150] ?? DecodeString(27150, 791579, 0);
		}

		public static string NSegsLegend()
		{
			return Cache[27151] ?? DecodeString(27151, 791579, 0);
		}

		public static string NSep()
		{
			return Cache[27152] ?? DecodeString(27152, 791579, 0);
		}

		public static string NSepProj()
		{
			return Cache[27153] ?? DecodeString(27153, 791579, 0);
		}

		public static string NServicesForLast()
		{
			return Cache[27154] ?? DecodeString(27154, 791579, 0);
		}

		public static string NShortCircuit()
		{
			return Cache[27155] ?? DecodeString(27155, 791579, 0);
		}

		public static string NSop()
		{
			return Cache[27156] ?? DecodeString(27156, 791579, 0);
		}

		public static string NSource()
		{
			return Cache[27157] ?? DecodeString(27157, 791579, 0);
		}

		public static string NSp()
		{
			return Cache[27158] ?? DecodeString(27158, 791579, 0);
		}

		public static string NSpLegend()
		{
			return Cache[27159] ?? DecodeString(27159, 791579, 0);
		}

		public static string NSpMarker()
		{
			return Cache[27160] ?? DecodeString(27160, 791579, 0);
		}

		public static string NStepsSigma()
		{
			return Cache[27161] ?? DecodeString(27161, 791579, 0);
		}

		public static string NStpLine()
		{
			return Cache[27162] ?? DecodeString(27162, 791579, 0);
		}

		public static string NSubBalance()
		{
			return Cache[27163] ?? DecodeString(27163, 791579, 0);
		}

		public static string NSubBranch()
		{
			return Cache[27164] ?? DecodeString(27164, 791579, 0);
		}

		public static string NSubsidiaryLine()
		{
			return Cache[27165] ?? DecodeString(27165, 791579, 0);
		}

		public static string NSumS0()
		{
			return Cache[0] ?? DecodeString(0, 791579, 0);
		}

		public static string NSumm0()
		{
			return Cache[0] ?? DecodeString(0, 791579, 0);
		}

		public static string NSupportKva()
		{
			return Cache[27166] ?? DecodeString(27166, 791579, 0);
		}

		public static string NSvcCable()
		{
			return Cache[27167] ?? DecodeString(27167, 791579, 0);
		}

		public static string NSvcIkColumn()
		{
			return Cache[27168] ?? DecodeString(27168, 791579, 0);
		}

		public static string NSvcLegend()
		{
			return Cache[27169] ?? DecodeString(27169, 791579, 0);
		}

		public static string NSvcTable()
		{
			return Cache[27170] ?? DecodeString(27170, 791579, 0);
		}

		public static string NSvcTableNote()
		{
			return Cache[27171] ?? DecodeString(27171, 791579, 0);
		}

		public static string NTable2()
		{
			return Cache[2] ?? DecodeString(2, 226, 41);
		}

		public static string NThroughTable()
		{
			return Cache[27172] ?? DecodeString(27172, 791579, 0);
		}

		public static string NTrafo()
		{
			return Cache[27173] ?? DecodeString(27173, 791579, 0);
		}

		public static string NTransitPrefix()
		{
			return Cache[27174] ?? DecodeString(27174, 791579, 0);
		}

		public static string NUk()
		{
			return Cache[27175] ?? DecodeString(27175, 791579, 0);
		}

		public static string NUkKv()
		{
			return Cache[27176] ?? DecodeString(27176, 791579, 0);
		}

		public static string NVoltageFall()
		{
			return Cache[27177] ?? DecodeString(27177, 791579, 0);
		}

		public static string NXsr()
		{
			return Cache[27178] ?? DecodeString(27178, 791579, 0);
		}

		public static string NYes()
		{
			return Cache[27179] ?? DecodeString(27179, 791579, 0);
		}

		public static string NZph()
		{
			return Cache[27180] ?? DecodeString(27180, 791579, 0);
		}

		public static string NZphK()
		{
			return Cache[27181] ?? DecodeString(27181, 791579, 0);
		}
	}
}
