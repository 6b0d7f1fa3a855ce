namespace aea {
    
    
    internal partial class ahu {
        
        /// <summary>
        /// The text block itself is not part of the source: a blank block as long as the known
        /// entries need, so known entries read as zero characters of their own length, and a
        /// cache with one slot per ID (highest ID + 1).
        /// </summary>
        static ahu() {
            ahu.stringBytes = new byte[11533];
            ahu.stringCache = new string[899];
        }
        
        public static string DV() {
            return ahu.stringCache[354] ?? DecodeString(354, 11533, 0);
        }
        
        public static string DW() {
            return ahu.stringCache[355] ?? DecodeString(355, 11533, 0);
        }
        
        public static string DX() {
            return ahu.stringCache[356] ?? DecodeString(356, 11533, 0);
        }
        
        public static string DY() {
            return ahu.stringCache[357] ?? DecodeString(357, 11533, 0);
        }
        
        public static string DZ() {
            return ahu.stringCache[358] ?? DecodeString(358, 11533, 0);
        }
        
        public static string Dv() {
            return ahu.stringCache[359] ?? DecodeString(359, 11533, 0);
        }
        
        public static string Dw() {
            return ahu.stringCache[360] ?? DecodeString(360, 11533, 0);
        }
        
        public static string Dx() {
            return ahu.stringCache[361] ?? DecodeString(361, 11533, 0);
        }
        
        public static string Dy() {
            return ahu.stringCache[362] ?? DecodeString(362, 11533, 0);
        }
        
        public static string Dz() {
            return ahu.stringCache[363] ?? DecodeString(363, 11533, 0);
        }
        
        public static string EA() {
            return ahu.stringCache[364] ?? DecodeString(364, 11533, 0);
        }
        
        public static string FL() {
            return ahu.stringCache[365] ?? DecodeString(365, 11533, 0);
        }
        
        public static string FS() {
            return ahu.stringCache[366] ?? DecodeString(366, 11533, 0);
        }
        
        public static string HJ() {
            return ahu.stringCache[367] ?? DecodeString(367, 11533, 0);
        }
        
        public static string HN() {
            return ahu.stringCache[368] ?? DecodeString(368, 11533, 0);
        }
        
        public static string Hw() {
            return ahu.stringCache[369] ?? DecodeString(369, 11533, 0);
        }
        
        public static string Ic() {
            return ahu.stringCache[370] ?? DecodeString(370, 11533, 0);
        }
        
        public static string If() {
            return ahu.stringCache[371] ?? DecodeString(371, 11533, 0);
        }
        
        public static string It() {
            return ahu.stringCache[372] ?? DecodeString(372, 11533, 0);
        }
        
        public static string Ji() {
            return ahu.stringCache[373] ?? DecodeString(373, 11533, 0);
        }
        
        public static string KL() {
            return ahu.stringCache[374] ?? DecodeString(374, 11533, 0);
        }
        
        public static string KR() {
            return ahu.stringCache[375] ?? DecodeString(375, 11533, 0);
        }
        
        public static string Kp() {
            return ahu.stringCache[376] ?? DecodeString(376, 11533, 0);
        }
        
        public static string Kt() {
            return ahu.stringCache[377] ?? DecodeString(377, 11533, 0);
        }
        
        public static string LE() {
            return ahu.stringCache[378] ?? DecodeString(378, 11533, 0);
        }
        
        public static string LJ() {
            return ahu.stringCache[379] ?? DecodeString(379, 11533, 0);
        }
        
        public static string Lb() {
            return ahu.stringCache[380] ?? DecodeString(380, 11533, 0);
        }
        
        public static string Mo() {
            return ahu.stringCache[381] ?? DecodeString(381, 11533, 0);
        }
        
        public static string NQ() {
            return ahu.stringCache[382] ?? DecodeString(382, 11533, 0);
        }
        
        public static string NX() {
            return ahu.stringCache[383] ?? DecodeString(383, 11533, 0);
        }
        
        public static string NY() {
            return ahu.stringCache[384] ?? DecodeString(384, 11533, 0);
        }
        
        public static string NZ() {
            return ahu.stringCache[385] ?? DecodeString(385, 11533, 0);
        }
        
        public static string Nd() {
            return ahu.stringCache[386] ?? DecodeString(386, 11533, 0);
        }
        
        public static string Nw() {
            return ahu.stringCache[387] ?? DecodeString(387, 11533, 0);
        }
        
        public static string Nx() {
            return ahu.stringCache[388] ?? DecodeString(388, 11533, 0);
        }
        
        public static string Ny() {
            return ahu.stringCache[389] ?? DecodeString(389, 11533, 0);
        }
        
        public static string Nz() {
            return ahu.stringCache[390] ?? DecodeString(390, 11533, 0);
        }
        
        public static string OA() {
            return ahu.stringCache[391] ?? DecodeString(391, 11533, 0);
        }
        
        public static string OB() {
            return ahu.stringCache[392] ?? DecodeString(392, 11533, 0);
        }
        
        public static string OC() {
            return ahu.stringCache[393] ?? DecodeString(393, 11533, 0);
        }
        
        public static string OD() {
            return ahu.stringCache[394] ?? DecodeString(394, 11533, 0);
        }
        
        public static string OE() {
            return ahu.stringCache[395] ?? DecodeString(395, 11533, 0);
        }
        
        public static string OF() {
            return ahu.stringCache[396] ?? DecodeString(396, 11533, 0);
        }
        
        public static string OG() {
            return ahu.stringCache[397] ?? DecodeString(397, 11533, 0);
        }
        
        public static string OH() {
            return ahu.stringCache[398] ?? DecodeString(398, 11533, 0);
        }
        
        public static string OI() {
            return ahu.stringCache[399] ?? DecodeString(399, 11533, 0);
        }
        
        public static string OJ() {
            return ahu.stringCache[400] ?? DecodeString(400, 11533, 0);
        }
        
        public static string OQ() {
            return ahu.stringCache[401] ?? DecodeString(401, 11533, 0);
        }
        
        public static string Oa() {
            return ahu.stringCache[402] ?? DecodeString(402, 11533, 0);
        }
        
        public static string Ob() {
            return ahu.stringCache[403] ?? DecodeString(403, 11533, 0);
        }
        
        public static string Oc() {
            return ahu.stringCache[404] ?? DecodeString(404, 11533, 0);
        }
        
        public static string Od() {
            return ahu.stringCache[405] ?? DecodeString(405, 11533, 0);
        }
        
        public static string Oe() {
            return ahu.stringCache[406] ?? DecodeString(406, 11533, 0);
        }
        
        public static string Of() {
            return ahu.stringCache[407] ?? DecodeString(407, 11533, 0);
        }
        
        public static string Og() {
            return ahu.stringCache[408] ?? DecodeString(408, 11533, 0);
        }
        
        public static string Oh() {
            return ahu.stringCache[409] ?? DecodeString(409, 11533, 0);
        }
        
        public static string Oi() {
            return ahu.stringCache[410] ?? DecodeString(410, 11533, 0);
        }
        
        public static string PA() {
            return ahu.stringCache[411] ?? DecodeString(411, 11533, 0);
        }
        
        public static string PB() {
            return ahu.stringCache[412] ?? DecodeString(412, 11533, 0);
        }
        
        public static string PC() {
            return ahu.stringCache[413] ?? DecodeString(413, 11533, 0);
        }
        
        public static string PD() {
            return ahu.stringCache[414] ?? DecodeString(414, 11533, 0);
        }
        
        public static string PE() {
            return ahu.stringCache[415] ?? DecodeString(415, 11533, 0);
        }
        
        public static string PF() {
            return ahu.stringCache[416] ?? DecodeString(416, 11533, 0);
        }
        
        public static string PG() {
            return ahu.stringCache[417] ?? DecodeString(417, 11533, 0);
        }
        
        public static string PH() {
            return ahu.stringCache[418] ?? DecodeString(418, 11533, 0);
        }
        
        public static string PI() {
            return ahu.stringCache[419] ?? DecodeString(419, 11533, 0);
        }
        
        public static string PJ() {
            return ahu.stringCache[420] ?? DecodeString(420, 11533, 0);
        }
        
        public static string PK() {
            return ahu.stringCache[421] ?? DecodeString(421, 11533, 0);
        }
        
        public static string PN() {
            return ahu.stringCache[422] ?? DecodeString(422, 11533, 0);
        }
        
        public static string PO() {
            return ahu.stringCache[423] ?? DecodeString(423, 11533, 0);
        }
        
        public static string PP() {
            return ahu.stringCache[424] ?? DecodeString(424, 11533, 0);
        }
        
        public static string PQ() {
            return ahu.stringCache[425] ?? DecodeString(425, 11533, 0);
        }
        
        public static string PR() {
            return ahu.stringCache[426] ?? DecodeString(426, 11533, 0);
        }
        
        public static string PS() {
            return ahu.stringCache[427] ?? DecodeString(427, 11533, 0);
        }
        
        public static string PT() {
            return ahu.stringCache[428] ?? DecodeString(428, 11533, 0);
        }
        
        public static string PU() {
            return ahu.stringCache[429] ?? DecodeString(429, 11533, 0);
        }
        
        public static string PV() {
            return ahu.stringCache[430] ?? DecodeString(430, 11533, 0);
        }
        
        public static string PW() {
            return ahu.stringCache[431] ?? DecodeString(431, 11533, 0);
        }
        
        public static string PX() {
            return ahu.stringCache[432] ?? DecodeString(432, 11533, 0);
        }
        
        public static string PY() {
            return ahu.stringCache[433] ?? DecodeString(433, 11533, 0);
        }
        
        public static string Pa() {
            return ahu.stringCache[434] ?? DecodeString(434, 11533, 0);
        }
        
        public static string Pb() {
            return ahu.stringCache[435] ?? DecodeString(435, 11533, 0);
        }
        
        public static string Pc() {
            return ahu.stringCache[436] ?? DecodeString(436, 11533, 0);
        }
        
        public static string Pd() {
            return ahu.stringCache[437] ?? DecodeString(437, 11533, 0);
        }
        
        public static string Pe() {
            return ahu.stringCache[438] ?? DecodeString(438, 11533, 0);
        }
        
        public static string Pf() {
            return ahu.stringCache[439] ?? DecodeString(439, 11533, 0);
        }
        
        public static string Pg() {
            return ahu.stringCache[440] ?? DecodeString(440, 11533, 0);
        }
        
        public static string Ph() {
            return ahu.stringCache[441] ?? DecodeString(441, 11533, 0);
        }
        
        public static string Pi() {
            return ahu.stringCache[442] ?? DecodeString(442, 11533, 0);
        }
        
        public static string Pm() {
            return ahu.stringCache[443] ?? DecodeString(443, 11533, 0);
        }
        
        public static string Pn() {
            return ahu.stringCache[444] ?? DecodeString(444, 11533, 0);
        }
        
        public static string Po() {
            return ahu.stringCache[445] ?? DecodeString(445, 11533, 0);
        }
        
        public static string Pp() {
            return ahu.stringCache[446] ?? DecodeString(446, 11533, 0);
        }
        
        public static string Pq() {
            return ahu.stringCache[447] ?? DecodeString(447, 11533, 0);
        }
        
        public static string Pr() {
            return ahu.stringCache[448] ?? DecodeString(448, 11533, 0);
        }
        
        public static string Ps() {
            return ahu.stringCache[449] ?? DecodeString(449, 11533, 0);
        }
        
        public static string Pt() {
            return ahu.stringCache[450] ?? DecodeString(450, 11533, 0);
        }
        
        public static string Pu() {
            return ahu.stringCache[451] ?? DecodeString(451, 11533, 0);
        }
        
        public static string Pv() {
            return ahu.stringCache[452] ?? DecodeString(452, 11533, 0);
        }
        
        public static string Pw() {
            return ahu.stringCache[453] ?? DecodeString(453, 11533, 0);
        }
        
        public static string Px() {
            return ahu.stringCache[454] ?? DecodeString(454, 11533, 0);
        }
        
        public static string QR() {
            return ahu.stringCache[455] ?? DecodeString(455, 11533, 0);
        }
        
        public static string Qe() {
            return ahu.stringCache[456] ?? DecodeString(456, 11533, 0);
        }
        
        public static string SI() {
            return ahu.stringCache[457] ?? DecodeString(457, 11533, 0);
        }
        
        public static string SR() {
            return ahu.stringCache[458] ?? DecodeString(458, 11533, 0);
        }
        
        public static string TB() {
            return ahu.stringCache[459] ?? DecodeString(459, 11533, 0);
        }
        
        public static string TW() {
            return ahu.stringCache[460] ?? DecodeString(460, 11533, 0);
        }
        
        public static string TX() {
            return ahu.stringCache[461] ?? DecodeString(461, 11533, 0);
        }
        
        public static string TY() {
            return ahu.stringCache[462] ?? DecodeString(462, 11533, 0);
        }
        
        public static string TZ() {
            return ahu.stringCache[463] ?? DecodeString(463, 11533, 0);
        }
        
        public static string Tv() {
            return ahu.stringCache[464] ?? DecodeString(464, 11533, 0);
        }
        
        public static string Tw() {
            return ahu.stringCache[465] ?? DecodeString(465, 11533, 0);
        }
        
        public static string Tx() {
            return ahu.stringCache[466] ?? DecodeString(466, 11533, 0);
        }
        
        public static string Ty() {
            return ahu.stringCache[467] ?? DecodeString(467, 11533, 0);
        }
        
        public static string Tz() {
            return ahu.stringCache[468] ?? DecodeString(468, 11533, 0);
        }
        
        public static string VA() {
            return ahu.stringCache[469] ?? DecodeString(469, 11533, 0);
        }
        
        public static string VB() {
            return ahu.stringCache[470] ?? DecodeString(470, 11533, 0);
        }
        
        public static string VC() {
            return ahu.stringCache[471] ?? DecodeString(471, 11533, 0);
        }
        
        public static string VD() {
            return ahu.stringCache[472] ?? DecodeString(472, 11533, 0);
        }
        
        public static string Va() {
            return ahu.stringCache[473] ?? DecodeString(473, 11533, 0);
        }
        
        public static string Vb() {
            return ahu.stringCache[474] ?? DecodeString(474, 11533, 0);
        }
        
        public static string Vc() {
            return ahu.stringCache[475] ?? DecodeString(475, 11533, 0);
        }
        
        public static string WC() {
            return ahu.stringCache[476] ?? DecodeString(476, 11533, 0);
        }
        
        public static string WD() {
            return ahu.stringCache[477] ?? DecodeString(477, 11533, 0);
        }
        
        public static string WE() {
            return ahu.stringCache[478] ?? DecodeString(478, 11533, 0);
        }
        
        public static string WF() {
            return ahu.stringCache[479] ?? DecodeString(479, 11533, 0);
        }
        
        public static string WG() {
            return ahu.stringCache[480] ?? DecodeString(480, 11533, 0);
        }
        
        public static string WH() {
            return ahu.stringCache[481] ?? DecodeString(481, 11533, 0);
        }
        
        public static string WI() {
            return ahu.stringCache[482] ?? DecodeString(482, 11533, 0);
        }
        
        public static string WJ() {
            return ahu.stringCache[483] ?? DecodeString(483, 11533, 0);
        }
        
        public static string WK() {
            return ahu.stringCache[484] ?? DecodeString(484, 11533, 0);
        }
        
        public static string WL() {
            return ahu.stringCache[485] ?? DecodeString(485, 11533, 0);
        }
        
        public static string WM() {
            return ahu.stringCache[486] ?? DecodeString(486, 11533, 0);
        }
        
        public static string WN() {
            return ahu.stringCache[487] ?? DecodeString(487, 11533, 0);
        }
        
        public static string WO() {
            return ahu.stringCache[488] ?? DecodeString(488, 11533, 0);
        }
        
        public static string WP() {
            return ahu.stringCache[489] ?? DecodeString(489, 11533, 0);
        }
        
        public static string WQ() {
            return ahu.stringCache[490] ?? DecodeString(490, 11533, 0);
        }
        
        public static string WR() {
            return ahu.stringCache[491] ?? DecodeString(491, 11533, 0);
        }
        
        public static string WS() {
            return ahu.stringCache[492] ?? DecodeString(492, 11533, 0);
        }
        
        public static string WT() {
            return ahu.stringCache[493] ?? DecodeString(493, 11533, 0);
        }
        
        public static string WU() {
            return ahu.stringCache[494] ?? DecodeString(494, 11533, 0);
        }
        
        public static string WV() {
            return ahu.stringCache[495] ?? DecodeString(495, 11533, 0);
        }
        
        public static string WW() {
            return ahu.stringCache[496] ?? DecodeString(496, 11533, 0);
        }
        
        public static string WX() {
            return ahu.stringCache[497] ?? DecodeString(497, 11533, 0);
        }
        
        public static string WY() {
            return ahu.stringCache[498] ?? DecodeString(498, 11533, 0);
        }
        
        public static string WZ() {
            return ahu.stringCache[499] ?? DecodeString(499, 11533, 0);
        }
        
        public static string Wb() {
            return ahu.stringCache[500] ?? DecodeString(500, 11533, 0);
        }
        
        public static string Wc() {
            return ahu.stringCache[501] ?? DecodeString(501, 11533, 0);
        }
        
        public static string Wd() {
            return ahu.stringCache[502] ?? DecodeString(502, 11533, 0);
        }
        
        public static string We() {
            return ahu.stringCache[503] ?? DecodeString(503, 11533, 0);
        }
        
        public static string Wf() {
            return ahu.stringCache[504] ?? DecodeString(504, 11533, 0);
        }
        
        public static string Wg() {
            return ahu.stringCache[505] ?? DecodeString(505, 11533, 0);
        }
        
        public static string Wh() {
            return ahu.stringCache[506] ?? DecodeString(506, 11533, 0);
        }
        
        public static string Wi() {
            return ahu.stringCache[507] ?? DecodeString(507, 11533, 0);
        }
        
        public static string Wj() {
            return ahu.stringCache[508] ?? DecodeString(508, 11533, 0);
        }
        
        public static string Wk() {
            return ahu.stringCache[509] ?? DecodeString(509, 11533, 0);
        }
        
        public static string Wl() {
            return ahu.stringCache[510] ?? DecodeString(510, 11533, 0);
        }
        
        public static string Wm() {
            return ahu.stringCache[511] ?? DecodeString(511, 11533, 0);
        }
        
        public static string Wn() {
            return ahu.stringCache[512] ?? DecodeString(512, 11533, 0);
        }
        
        public static string Wo() {
            return ahu.stringCache[513] ?? DecodeString(513, 11533, 0);
        }
        
        public static string Wp() {
            return ahu.stringCache[514] ?? DecodeString(514, 11533, 0);
        }
        
        public static string Wq() {
            return ahu.stringCache[515] ?? DecodeString(515, 11533, 0);
        }
        
        public static string Wr() {
            return ahu.stringCache[516] ?? DecodeString(516, 11533, 0);
        }
        
        public static string Ws() {
            return ahu.stringCache[517] ?? DecodeString(517, 11533, 0);
        }
        
        public static string Wt() {
            return ahu.stringCache[518] ?? DecodeString(518, 11533, 0);
        }
        
        public static string Wu() {
            return ahu.stringCache[519] ?? DecodeString(519, 11533, 0);
        }
        
        public static string Wv() {
            return ahu.stringCache[520] ?? DecodeString(520, 11533, 0);
        }
        
        public static string Ww() {
            return ahu.stringCache[521] ?? DecodeString(521, 11533, 0);
        }
        
        public static string Wx() {
            return ahu.stringCache[522] ?? DecodeString(522, 11533, 0);
        }
        
        public static string Wy() {
            return ahu.stringCache[523] ?? DecodeString(523, 11533, 0);
        }
        
        public static string Wz() {
            return ahu.stringCache[524] ?? DecodeString(524, 11533, 0);
        }
        
        public static string XD() {
            return ahu.stringCache[525] ?? DecodeString(525, 11533, 0);
        }
        
        public static string XE() {
            return ahu.stringCache[526] ?? DecodeString(526, 11533, 0);
        }
        
        public static string Xe() {
            return ahu.stringCache[527] ?? DecodeString(527, 11533, 0);
        }
        
        public static string Ye() {
            return ahu.stringCache[528] ?? DecodeString(528, 11533, 0);
        }
        
        public static string ZX() {
            return ahu.stringCache[529] ?? DecodeString(529, 11533, 0);
        }
        
        public static string ZY() {
            return ahu.stringCache[530] ?? DecodeString(530, 11533, 0);
        }
        
        public static string ZZ() {
            return ahu.stringCache[531] ?? DecodeString(531, 11533, 0);
        }
        
        public static string Zd() {
            return ahu.stringCache[532] ?? DecodeString(532, 11533, 0);
        }
        
        public static string Zl() {
            return ahu.stringCache[533] ?? DecodeString(533, 11533, 0);
        }
        
        public static string Zw() {
            return ahu.stringCache[534] ?? DecodeString(534, 11533, 0);
        }
        
        public static string Zx() {
            return ahu.stringCache[535] ?? DecodeString(535, 11533, 0);
        }
        
        public static string Zy() {
            return ahu.stringCache[536] ?? DecodeString(536, 11533, 0);
        }
        
        public static string Zz() {
            return ahu.stringCache[537] ?? DecodeString(537, 11533, 0);
        }
        
        public static string aCS() {
            return ahu.stringCache[538] ?? DecodeString(538, 11533, 0);
        }
        
        public static string aCY() {
            return ahu.stringCache[539] ?? DecodeString(539, 11533, 0);
        }
        
        public static string aCZ() {
            return ahu.stringCache[540] ?? DecodeString(540, 11533, 0);
        }
        
        public static string aCy() {
            return ahu.stringCache[541] ?? DecodeString(541, 11533, 0);
        }
        
        public static string aCz() {
            return ahu.stringCache[542] ?? DecodeString(542, 11533, 0);
        }
        
        public static string aDA() {
            return ahu.stringCache[543] ?? DecodeString(543, 11533, 0);
        }
        
        public static string aDB() {
            return ahu.stringCache[544] ?? DecodeString(544, 11533, 0);
        }
        
        public static string aDD() {
            return ahu.stringCache[545] ?? DecodeString(545, 11533, 0);
        }
        
        public static string aDa() {
            return ahu.stringCache[546] ?? DecodeString(546, 11533, 0);
        }
        
        public static string aDb() {
            return ahu.stringCache[547] ?? DecodeString(547, 11533, 0);
        }
        
        public static string aEV() {
            return ahu.stringCache[548] ?? DecodeString(548, 11533, 0);
        }
        
        public static string aEW() {
            return ahu.stringCache[549] ?? DecodeString(549, 11533, 0);
        }
        
        public static string aEu() {
            return ahu.stringCache[550] ?? DecodeString(550, 11533, 0);
        }
        
        public static string aEv() {
            return ahu.stringCache[551] ?? DecodeString(551, 11533, 0);
        }
        
        public static string acA() {
            return ahu.stringCache[552] ?? DecodeString(552, 11533, 0);
        }
        
        public static string acB() {
            return ahu.stringCache[553] ?? DecodeString(553, 11533, 0);
        }
        
        public static string acC() {
            return ahu.stringCache[554] ?? DecodeString(554, 11533, 0);
        }
        
        public static string acD() {
            return ahu.stringCache[555] ?? DecodeString(555, 11533, 0);
        }
        
        public static string acE() {
            return ahu.stringCache[556] ?? DecodeString(556, 11533, 0);
        }
        
        public static string acF() {
            return ahu.stringCache[557] ?? DecodeString(557, 11533, 0);
        }
        
        public static string acG() {
            return ahu.stringCache[558] ?? DecodeString(558, 11533, 0);
        }
        
        public static string acH() {
            return ahu.stringCache[559] ?? DecodeString(559, 11533, 0);
        }
        
        public static string acI() {
            return ahu.stringCache[560] ?? DecodeString(560, 11533, 0);
        }
        
        public static string acJ() {
            return ahu.stringCache[561] ?? DecodeString(561, 11533, 0);
        }
        
        public static string acK() {
            return ahu.stringCache[562] ?? DecodeString(562, 11533, 0);
        }
        
        public static string acL() {
            return ahu.stringCache[563] ?? DecodeString(563, 11533, 0);
        }
        
        public static string acM() {
            return ahu.stringCache[564] ?? DecodeString(564, 11533, 0);
        }
        
        public static string acN() {
            return ahu.stringCache[565] ?? DecodeString(565, 11533, 0);
        }
        
        public static string acO() {
            return ahu.stringCache[566] ?? DecodeString(566, 11533, 0);
        }
        
        public static string acP() {
            return ahu.stringCache[567] ?? DecodeString(567, 11533, 0);
        }
        
        public static string acQ() {
            return ahu.stringCache[568] ?? DecodeString(568, 11533, 0);
        }
        
        public static string acR() {
            return ahu.stringCache[569] ?? DecodeString(569, 11533, 0);
        }
        
        public static string acS() {
            return ahu.stringCache[570] ?? DecodeString(570, 11533, 0);
        }
        
        public static string acT() {
            return ahu.stringCache[571] ?? DecodeString(571, 11533, 0);
        }
        
        public static string acU() {
            return ahu.stringCache[572] ?? DecodeString(572, 11533, 0);
        }
        
        public static string acV() {
            return ahu.stringCache[573] ?? DecodeString(573, 11533, 0);
        }
        
        public static string acW() {
            return ahu.stringCache[574] ?? DecodeString(574, 11533, 0);
        }
        
        public static string acX() {
            return ahu.stringCache[575] ?? DecodeString(575, 11533, 0);
        }
        
        public static string acY() {
            return ahu.stringCache[576] ?? DecodeString(576, 11533, 0);
        }
        
        public static string acZ() {
            return ahu.stringCache[577] ?? DecodeString(577, 11533, 0);
        }
        
        public static string aca() {
            return ahu.stringCache[578] ?? DecodeString(578, 11533, 0);
        }
        
        public static string acb() {
            return ahu.stringCache[579] ?? DecodeString(579, 11533, 0);
        }
        
        public static string acc() {
            return ahu.stringCache[580] ?? DecodeString(580, 11533, 0);
        }
        
        public static string acd() {
            return ahu.stringCache[581] ?? DecodeString(581, 11533, 0);
        }
        
        public static string ace() {
            return ahu.stringCache[582] ?? DecodeString(582, 11533, 0);
        }
        
        public static string acf() {
            return ahu.stringCache[583] ?? DecodeString(583, 11533, 0);
        }
        
        public static string acg() {
            return ahu.stringCache[584] ?? DecodeString(584, 11533, 0);
        }
        
        public static string ach() {
            return ahu.stringCache[585] ?? DecodeString(585, 11533, 0);
        }
        
        public static string aci() {
            return ahu.stringCache[586] ?? DecodeString(586, 11533, 0);
        }
        
        public static string acj() {
            return ahu.stringCache[587] ?? DecodeString(587, 11533, 0);
        }
        
        public static string ack() {
            return ahu.stringCache[588] ?? DecodeString(588, 11533, 0);
        }
        
        public static string acl() {
            return ahu.stringCache[589] ?? DecodeString(589, 11533, 0);
        }
        
        public static string acm() {
            return ahu.stringCache[590] ?? DecodeString(590, 11533, 0);
        }
        
        public static string acn() {
            return ahu.stringCache[591] ?? DecodeString(591, 11533, 0);
        }
        
        public static string aco() {
            return ahu.stringCache[592] ?? DecodeString(592, 11533, 0);
        }
        
        public static string acp() {
            return ahu.stringCache[593] ?? DecodeString(593, 11533, 0);
        }
        
        public static string acq() {
            return ahu.stringCache[594] ?? DecodeString(594, 11533, 0);
        }
        
        public static string acr() {
            return ahu.stringCache[595] ?? DecodeString(595, 11533, 0);
        }
        
        public static string acs() {
            return ahu.stringCache[596] ?? DecodeString(596, 11533, 0);
        }
        
        public static string act() {
            return ahu.stringCache[597] ?? DecodeString(597, 11533, 0);
        }
        
        public static string acu() {
            return ahu.stringCache[598] ?? DecodeString(598, 11533, 0);
        }
        
        public static string acv() {
            return ahu.stringCache[599] ?? DecodeString(599, 11533, 0);
        }
        
        public static string acw() {
            return ahu.stringCache[600] ?? DecodeString(600, 11533, 0);
        }
        
        public static string acx() {
            return ahu.stringCache[601] ?? DecodeString(601, 11533, 0);
        }
        
        public static string acy() {
            return ahu.stringCache[602] ?? DecodeString(602, 11533, 0);
        }
        
        public static string acz() {
            return ahu.stringCache[603] ?? DecodeString(603, 11533, 0);
        }
        
        public static string adG() {
            return ahu.stringCache[604] ?? DecodeString(604, 11533, 0);
        }
        
        public static string adH() {
            return ahu.stringCache[605] ?? DecodeString(605, 11533, 0);
        }
        
        public static string adI() {
            return ahu.stringCache[606] ?? DecodeString(606, 11533, 0);
        }
        
        public static string adJ() {
            return ahu.stringCache[607] ?? DecodeString(607, 11533, 0);
        }
        
        public static string adK() {
            return ahu.stringCache[608] ?? DecodeString(608, 11533, 0);
        }
        
        public static string adL() {
            return ahu.stringCache[609] ?? DecodeString(609, 11533, 0);
        }
        
        public static string adg() {
            return ahu.stringCache[610] ?? DecodeString(610, 11533, 0);
        }
        
        public static string adh() {
            return ahu.stringCache[611] ?? DecodeString(611, 11533, 0);
        }
        
        public static string adi() {
            return ahu.stringCache[612] ?? DecodeString(612, 11533, 0);
        }
        
        public static string adj() {
            return ahu.stringCache[613] ?? DecodeString(613, 11533, 0);
        }
        
        public static string adk() {
            return ahu.stringCache[614] ?? DecodeString(614, 11533, 0);
        }
        
        public static string adl() {
            return ahu.stringCache[615] ?? DecodeString(615, 11533, 0);
        }
        
        public static string dA() {
            return ahu.stringCache[616] ?? DecodeString(616, 11533, 0);
        }
        
        public static string dB() {
            return ahu.stringCache[617] ?? DecodeString(617, 11533, 0);
        }
        
        public static string dC() {
            return ahu.stringCache[618] ?? DecodeString(618, 11533, 0);
        }
        
        public static string dD() {
            return ahu.stringCache[619] ?? DecodeString(619, 11533, 0);
        }
        
        public static string dE() {
            return ahu.stringCache[620] ?? DecodeString(620, 11533, 0);
        }
        
        public static string dF() {
            return ahu.stringCache[621] ?? DecodeString(621, 11533, 0);
        }
        
        public static string dG() {
            return ahu.stringCache[622] ?? DecodeString(622, 11533, 0);
        }
        
        public static string dH() {
            return ahu.stringCache[623] ?? DecodeString(623, 11533, 0);
        }
        
        public static string dI() {
            return ahu.stringCache[624] ?? DecodeString(624, 11533, 0);
        }
        
        public static string dJ() {
            return ahu.stringCache[625] ?? DecodeString(625, 11533, 0);
        }
        
        public static string dK() {
            return ahu.stringCache[626] ?? DecodeString(626, 11533, 0);
        }
        
        public static string dL() {
            return ahu.stringCache[627] ?? DecodeString(627, 11533, 0);
        }
        
        public static string da() {
            return ahu.stringCache[628] ?? DecodeString(628, 11533, 0);
        }
        
        public static string db() {
            return ahu.stringCache[629] ?? DecodeString(629, 11533, 0);
        }
        
        public static string dc() {
            return ahu.stringCache[630] ?? DecodeString(630, 11533, 0);
        }
        
        public static string dd() {
            return ahu.stringCache[631] ?? DecodeString(631, 11533, 0);
        }
        
        public static string de() {
            return ahu.stringCache[632] ?? DecodeString(632, 11533, 0);
        }
        
        public static string df() {
            return ahu.stringCache[633] ?? DecodeString(633, 11533, 0);
        }
        
        public static string dg() {
            return ahu.stringCache[634] ?? DecodeString(634, 11533, 0);
        }
        
        public static string dh() {
            return ahu.stringCache[635] ?? DecodeString(635, 11533, 0);
        }
        
        public static string di() {
            return ahu.stringCache[636] ?? DecodeString(636, 11533, 0);
        }
        
        public static string dj() {
            return ahu.stringCache[637] ?? DecodeString(637, 11533, 0);
        }
        
        public static string dk() {
            return ahu.stringCache[638] ?? DecodeString(638, 11533, 0);
        }
        
        public static string dp() {
            return ahu.stringCache[639] ?? DecodeString(639, 11533, 0);
        }
        
        public static string eN() {
            return ahu.stringCache[640] ?? DecodeString(640, 11533, 0);
        }
        
        public static string eo() {
            return ahu.stringCache[641] ?? DecodeString(641, 11533, 0);
        }
        
        public static string ep() {
            return ahu.stringCache[642] ?? DecodeString(642, 11533, 0);
        }
        
        public static string eu() {
            return ahu.stringCache[643] ?? DecodeString(643, 11533, 0);
        }
        
        public static string gT() {
            return ahu.stringCache[644] ?? DecodeString(644, 11533, 0);
        }
        
        public static string gV() {
            return ahu.stringCache[645] ?? DecodeString(645, 11533, 0);
        }
        
        public static string iI() {
            return ahu.stringCache[646] ?? DecodeString(646, 11533, 0);
        }
        
        public static string ie() {
            return ahu.stringCache[647] ?? DecodeString(647, 11533, 0);
        }
        
        public static string iw() {
            return ahu.stringCache[648] ?? DecodeString(648, 11533, 0);
        }
        
        public static string ix() {
            return ahu.stringCache[649] ?? DecodeString(649, 11533, 0);
        }
        
        public static string jF() {
            return ahu.stringCache[650] ?? DecodeString(650, 11533, 0);
        }
        
        public static string jN() {
            return ahu.stringCache[651] ?? DecodeString(651, 11533, 0);
        }
        
        public static string jS() {
            return ahu.stringCache[652] ?? DecodeString(652, 11533, 0);
        }
        
        public static string jX() {
            return ahu.stringCache[653] ?? DecodeString(653, 11533, 0);
        }
        
        public static string jY() {
            return ahu.stringCache[654] ?? DecodeString(654, 11533, 0);
        }
        
        public static string jq() {
            return ahu.stringCache[655] ?? DecodeString(655, 11533, 0);
        }
        
        public static string jx() {
            return ahu.stringCache[656] ?? DecodeString(656, 11533, 0);
        }
        
        public static string kN() {
            return ahu.stringCache[657] ?? DecodeString(657, 11533, 0);
        }
        
        public static string kk() {
            return ahu.stringCache[658] ?? DecodeString(658, 11533, 0);
        }
        
        public static string km() {
            return ahu.stringCache[659] ?? DecodeString(659, 11533, 0);
        }
        
        public static string kn() {
            return ahu.stringCache[660] ?? DecodeString(660, 11533, 0);
        }
        
        public static string ks() {
            return ahu.stringCache[661] ?? DecodeString(661, 11533, 0);
        }
        
        public static string kx() {
            return ahu.stringCache[662] ?? DecodeString(662, 11533, 0);
        }
        
        public static string lK() {
            return ahu.stringCache[663] ?? DecodeString(663, 11533, 0);
        }
        
        public static string lp() {
            return ahu.stringCache[664] ?? DecodeString(664, 11533, 0);
        }
        
        public static string nA() {
            return ahu.stringCache[665] ?? DecodeString(665, 11533, 0);
        }
        
        public static string nB() {
            return ahu.stringCache[666] ?? DecodeString(666, 11533, 0);
        }
        
        public static string nC() {
            return ahu.stringCache[667] ?? DecodeString(667, 11533, 0);
        }
        
        public static string nD() {
            return ahu.stringCache[668] ?? DecodeString(668, 11533, 0);
        }
        
        public static string nE() {
            return ahu.stringCache[669] ?? DecodeString(669, 11533, 0);
        }
        
        public static string nF() {
            return ahu.stringCache[670] ?? DecodeString(670, 11533, 0);
        }
        
        public static string nG() {
            return ahu.stringCache[671] ?? DecodeString(671, 11533, 0);
        }
        
        public static string nH() {
            return ahu.stringCache[672] ?? DecodeString(672, 11533, 0);
        }
        
        public static string nI() {
            return ahu.stringCache[673] ?? DecodeString(673, 11533, 0);
        }
        
        public static string nJ() {
            return ahu.stringCache[674] ?? DecodeString(674, 11533, 0);
        }
        
        public static string nK() {
            return ahu.stringCache[675] ?? DecodeString(675, 11533, 0);
        }
        
        public static string nL() {
            return ahu.stringCache[676] ?? DecodeString(676, 11533, 0);
        }
        
        public static string nM() {
            return ahu.stringCache[677] ?? DecodeString(677, 11533, 0);
        }
        
        public static string nN() {
            return ahu.stringCache[678] ?? DecodeString(678, 11533, 0);
        }
        
        public static string nO() {
            return ahu.stringCache[679] ?? DecodeString(679, 11533, 0);
        }
        
        public static string nP() {
            return ahu.stringCache[680] ?? DecodeString(680, 11533, 0);
        }
        
        public static string nQ() {
            return ahu.stringCache[681] ?? DecodeString(681, 11533, 0);
        }
        
        public static string nR() {
            return ahu.stringCache[682] ?? DecodeString(682, 11533, 0);
        }
        
        public static string nS() {
            return ahu.stringCache[683] ?? DecodeString(683, 11533, 0);
        }
        
        public static string nU() {
            return ahu.stringCache[684] ?? DecodeString(684, 11533, 0);
        }
        
        public static string nV() {
            return ahu.stringCache[685] ?? DecodeString(685, 11533, 0);
        }
        
        public static string nW() {
            return ahu.stringCache[686] ?? DecodeString(686, 11533, 0);
        }
        
        public static string nX() {
            return ahu.stringCache[687] ?? DecodeString(687, 11533, 0);
        }
        
        public static string nY() {
            return ahu.stringCache[688] ?? DecodeString(688, 11533, 0);
        }
        
        public static string nZ() {
            return ahu.stringCache[689] ?? DecodeString(689, 11533, 0);
        }
        
        public static string na() {
            return ahu.stringCache[690] ?? DecodeString(690, 11533, 0);
        }
        
        public static string nb() {
            return ahu.stringCache[691] ?? DecodeString(691, 11533, 0);
        }
        
        public static string nc() {
            return ahu.stringCache[692] ?? DecodeString(692, 11533, 0);
        }
        
        public static string nd() {
            return ahu.stringCache[693] ?? DecodeString(693, 11533, 0);
        }
        
        public static string ne() {
            return ahu.stringCache[694] ?? DecodeString(694, 11533, 0);
        }
        
        public static string nf() {
            return ahu.stringCache[695] ?? DecodeString(695, 11533, 0);
        }
        
        public static string ng() {
            return ahu.stringCache[696] ?? DecodeString(696, 11533, 0);
        }
        
        public static string nh() {
            return ahu.stringCache[697] ?? DecodeString(697, 11533, 0);
        }
        
        public static string ni() {
            return ahu.stringCache[698] ?? DecodeString(698, 11533, 0);
        }
        
        public static string nj() {
            return ahu.stringCache[699] ?? DecodeString(699, 11533, 0);
        }
        
        public static string nk() {
            return ahu.stringCache[700] ?? DecodeString(700, 11533, 0);
        }
        
        public static string nl() {
            return ahu.stringCache[701] ?? DecodeString(701, 11533, 0);
        }
        
        public static string nm() {
            return ahu.stringCache[702] ?? DecodeString(702, 11533, 0);
        }
        
        public static string nn() {
            return ahu.stringCache[703] ?? DecodeString(703, 11533, 0);
        }
        
        public static string no() {
            return ahu.stringCache[704] ?? DecodeString(704, 11533, 0);
        }
        
        public static string np() {
            return ahu.stringCache[705] ?? DecodeString(705, 11533, 0);
        }
        
        public static string nq() {
            return ahu.stringCache[706] ?? DecodeString(706, 11533, 0);
        }
        
        public static string nr() {
            return ahu.stringCache[707] ?? DecodeString(707, 11533, 0);
        }
        
        public static string ns() {
            return ahu.stringCache[708] ?? DecodeString(708, 11533, 0);
        }
        
        public static string nt() {
            return ahu.stringCache[709] ?? DecodeString(709, 11533, 0);
        }
        
        public static string nu() {
            return ahu.stringCache[710] ?? DecodeString(710, 11533, 0);
        }
        
        public static string nv() {
            return ahu.stringCache[711] ?? DecodeString(711, 11533, 0);
        }
        
        public static string nw() {
            return ahu.stringCache[712] ?? DecodeString(712, 11533, 0);
        }
        
        public static string nx() {
            return ahu.stringCache[713] ?? DecodeString(713, 11533, 0);
        }
        
        public static string ny() {
            return ahu.stringCache[714] ?? DecodeString(714, 11533, 0);
        }
        
        public static string nz() {
            return ahu.stringCache[715] ?? DecodeString(715, 11533, 0);
        }
        
        public static string oG() {
            return ahu.stringCache[716] ?? DecodeString(716, 11533, 0);
        }
        
        public static string oH() {
            return ahu.stringCache[717] ?? DecodeString(717, 11533, 0);
        }
        
        public static string oJ() {
            return ahu.stringCache[718] ?? DecodeString(718, 11533, 0);
        }
        
        public static string oK() {
            return ahu.stringCache[719] ?? DecodeString(719, 11533, 0);
        }
        
        public static string oL() {
            return ahu.stringCache[720] ?? DecodeString(720, 11533, 0);
        }
        
        public static string oM() {
            return ahu.stringCache[721] ?? DecodeString(721, 11533, 0);
        }
        
        public static string oN() {
            return ahu.stringCache[722] ?? DecodeString(722, 11533, 0);
        }
        
        public static string oO() {
            return ahu.stringCache[723] ?? DecodeString(723, 11533, 0);
        }
        
        public static string oP() {
            return ahu.stringCache[724] ?? DecodeString(724, 11533, 0);
        }
        
        public static string oQ() {
            return ahu.stringCache[725] ?? DecodeString(725, 11533, 0);
        }
        
        public static string oR() {
            return ahu.stringCache[726] ?? DecodeString(726, 11533, 0);
        }
        
        public static string oS() {
            return ahu.stringCache[727] ?? DecodeString(727, 11533, 0);
        }
        
        public static string oT() {
            return ahu.stringCache[728] ?? DecodeString(728, 11533, 0);
        }
        
        public static string oU() {
            return ahu.stringCache[729] ?? DecodeString(729, 11533, 0);
        }
        
        public static string oV() {
            return ahu.stringCache[730] ?? DecodeString(730, 11533, 0);
        }
        
        public static string oW() {
            return ahu.stringCache[731] ?? DecodeString(731, 11533, 0);
        }
        
        public static string oX() {
            return ahu.stringCache[732] ?? DecodeString(732, 11533, 0);
        }
        
        public static string oY() {
            return ahu.stringCache[733] ?? DecodeString(733, 11533, 0);
        }
        
        public static string oZ() {
            return ahu.stringCache[734] ?? DecodeString(734, 11533, 0);
        }
        
        public static string og() {
            return ahu.stringCache[735] ?? DecodeString(735, 11533, 0);
        }
        
        public static string ok() {
            return ahu.stringCache[736] ?? DecodeString(736, 11533, 0);
        }
        
        public static string ol() {
            return ahu.stringCache[737] ?? DecodeString(737, 11533, 0);
        }
        
        public static string om() {
            return ahu.stringCache[738] ?? DecodeString(738, 11533, 0);
        }
        
        public static string on() {
            return ahu.stringCache[739] ?? DecodeString(739, 11533, 0);
        }
        
        public static string oo() {
            return ahu.stringCache[740] ?? DecodeString(740, 11533, 0);
        }
        
        public static string op() {
            return ahu.stringCache[741] ?? DecodeString(741, 11533, 0);
        }
        
        public static string oq() {
            return ahu.stringCache[742] ?? DecodeString(742, 11533, 0);
        }
        
        public static string @or() {
            return ahu.stringCache[743] ?? DecodeString(743, 11533, 0);
        }
        
        public static string os() {
            return ahu.stringCache[744] ?? DecodeString(744, 11533, 0);
        }
        
        public static string ot() {
            return ahu.stringCache[745] ?? DecodeString(745, 11533, 0);
        }
        
        public static string ou() {
            return ahu.stringCache[746] ?? DecodeString(746, 11533, 0);
        }
        
        public static string ov() {
            return ahu.stringCache[747] ?? DecodeString(747, 11533, 0);
        }
        
        public static string ow() {
            return ahu.stringCache[748] ?? DecodeString(748, 11533, 0);
        }
        
        public static string ox() {
            return ahu.stringCache[749] ?? DecodeString(749, 11533, 0);
        }
        
        public static string oy() {
            return ahu.stringCache[750] ?? DecodeString(750, 11533, 0);
        }
        
        public static string oz() {
            return ahu.stringCache[751] ?? DecodeString(751, 11533, 0);
        }
        
        public static string py() {
            return ahu.stringCache[752] ?? DecodeString(752, 11533, 0);
        }
        
        public static string rL() {
            return ahu.stringCache[753] ?? DecodeString(753, 11533, 0);
        }
        
        public static string rm() {
            return ahu.stringCache[754] ?? DecodeString(754, 11533, 0);
        }
        
        public static string rt() {
            return ahu.stringCache[755] ?? DecodeString(755, 11533, 0);
        }
        
        public static string sA() {
            return ahu.stringCache[756] ?? DecodeString(756, 11533, 0);
        }
        
        public static string tA() {
            return ahu.stringCache[757] ?? DecodeString(757, 11533, 0);
        }
        
        public static string tB() {
            return ahu.stringCache[758] ?? DecodeString(758, 11533, 0);
        }
        
        public static string tC() {
            return ahu.stringCache[759] ?? DecodeString(759, 11533, 0);
        }
        
        public static string tD() {
            return ahu.stringCache[760] ?? DecodeString(760, 11533, 0);
        }
        
        public static string tE() {
            return ahu.stringCache[761] ?? DecodeString(761, 11533, 0);
        }
        
        public static string tF() {
            return ahu.stringCache[762] ?? DecodeString(762, 11533, 0);
        }
        
        public static string tG() {
            return ahu.stringCache[763] ?? DecodeString(763, 11533, 0);
        }
        
        public static string tH() {
            return ahu.stringCache[764] ?? DecodeString(764, 11533, 0);
        }
        
        public static string tI() {
            return ahu.stringCache[765] ?? DecodeString(765, 11533, 0);
        }
        
        public static string tJ() {
            return ahu.stringCache[766] ?? DecodeString(766, 11533, 0);
        }
        
        public static string tK() {
            return ahu.stringCache[767] ?? DecodeString(767, 11533, 0);
        }
        
        public static string tL() {
            return ahu.stringCache[768] ?? DecodeString(768, 11533, 0);
        }
        
        public static string tM() {
            return ahu.stringCache[769] ?? DecodeString(769, 11533, 0);
        }
        
        public static string tP() {
            return ahu.stringCache[770] ?? DecodeString(770, 11533, 0);
        }
        
        public static string tS() {
            return ahu.stringCache[771] ?? DecodeString(771, 11533, 0);
        }
        
        public static string tT() {
            return ahu.stringCache[772] ?? DecodeString(772, 11533, 0);
        }
        
        public static string tU() {
            return ahu.stringCache[773] ?? DecodeString(773, 11533, 0);
        }
        
        public static string ta() {
            return ahu.stringCache[774] ?? DecodeString(774, 11533, 0);
        }
        
        public static string tb() {
            return ahu.stringCache[775] ?? DecodeString(775, 11533, 0);
        }
        
        public static string tc() {
            return ahu.stringCache[776] ?? DecodeString(776, 11533, 0);
        }
        
        public static string td() {
            return ahu.stringCache[777] ?? DecodeString(777, 11533, 0);
        }
        
        public static string te() {
            return ahu.stringCache[778] ?? DecodeString(778, 11533, 0);
        }
        
        public static string tf() {
            return ahu.stringCache[779] ?? DecodeString(779, 11533, 0);
        }
        
        public static string tg() {
            return ahu.stringCache[780] ?? DecodeString(780, 11533, 0);
        }
        
        public static string th() {
            return ahu.stringCache[781] ?? DecodeString(781, 11533, 0);
        }
        
        public static string ti() {
            return ahu.stringCache[782] ?? DecodeString(782, 11533, 0);
        }
        
        public static string tj() {
            return ahu.stringCache[783] ?? DecodeString(783, 11533, 0);
        }
        
        public static string tk() {
            return ahu.stringCache[784] ?? DecodeString(784, 11533, 0);
        }
        
        public static string tl() {
            return ahu.stringCache[785] ?? DecodeString(785, 11533, 0);
        }
        
        public static string tm() {
            return ahu.stringCache[786] ?? DecodeString(786, 11533, 0);
        }
        
        public static string ts() {
            return ahu.stringCache[787] ?? DecodeString(787, 11533, 0);
        }
        
        public static string tt() {
            return ahu.stringCache[788] ?? DecodeString(788, 11533, 0);
        }
        
        public static string uH() {
            return ahu.stringCache[789] ?? DecodeString(789, 11533, 0);
        }
        
        public static string uM() {
            return ahu.stringCache[790] ?? DecodeString(790, 11533, 0);
        }
        
        public static string uN() {
            return ahu.stringCache[791] ?? DecodeString(791, 11533, 0);
        }
        
        public static string uO() {
            return ahu.stringCache[792] ?? DecodeString(792, 11533, 0);
        }
        
        public static string uP() {
            return ahu.stringCache[793] ?? DecodeString(793, 11533, 0);
        }
        
        public static string uQ() {
            return ahu.stringCache[794] ?? DecodeString(794, 11533, 0);
        }
        
        public static string uR() {
            return ahu.stringCache[795] ?? DecodeString(795, 11533, 0);
        }
        
        public static string uS() {
            return ahu.stringCache[796] ?? DecodeString(796, 11533, 0);
        }
        
        public static string uT() {
            return ahu.stringCache[797] ?? DecodeString(797, 11533, 0);
        }
        
        public static string uU() {
            return ahu.stringCache[798] ?? DecodeString(798, 11533, 0);
        }
        
        public static string uV() {
            return ahu.stringCache[799] ?? DecodeString(799, 11533, 0);
        }
        
        public static string uW() {
            return ahu.stringCache[800] ?? DecodeString(800, 11533, 0);
        }
        
        public static string uX() {
            return ahu.stringCache[801] ?? DecodeString(801, 11533, 0);
        }
        
        public static string uY() {
            return ahu.stringCache[802] ?? DecodeString(802, 11533, 0);
        }
        
        public static string uZ() {
            return ahu.stringCache[803] ?? DecodeString(803, 11533, 0);
        }
        
        public static string um() {
            return ahu.stringCache[804] ?? DecodeString(804, 11533, 0);
        }
        
        public static string un() {
            return ahu.stringCache[805] ?? DecodeString(805, 11533, 0);
        }
        
        public static string uo() {
            return ahu.stringCache[806] ?? DecodeString(806, 11533, 0);
        }
        
        public static string up() {
            return ahu.stringCache[807] ?? DecodeString(807, 11533, 0);
        }
        
        public static string uq() {
            return ahu.stringCache[808] ?? DecodeString(808, 11533, 0);
        }
        
        public static string ur() {
            return ahu.stringCache[809] ?? DecodeString(809, 11533, 0);
        }
        
        public static string us() {
            return ahu.stringCache[810] ?? DecodeString(810, 11533, 0);
        }
        
        public static string ut() {
            return ahu.stringCache[811] ?? DecodeString(811, 11533, 0);
        }
        
        public static string uu() {
            return ahu.stringCache[812] ?? DecodeString(812, 11533, 0);
        }
        
        public static string uv() {
            return ahu.stringCache[813] ?? DecodeString(813, 11533, 0);
        }
        
        public static string uw() {
            return ahu.stringCache[814] ?? DecodeString(814, 11533, 0);
        }
        
        public static string ux() {
            return ahu.stringCache[815] ?? DecodeString(815, 11533, 0);
        }
        
        public static string uy() {
            return ahu.stringCache[816] ?? DecodeString(816, 11533, 0);
        }
        
        public static string uz() {
            return ahu.stringCache[817] ?? DecodeString(817, 11533, 0);
        }
        
        public static string wA() {
            return ahu.stringCache[818] ?? DecodeString(818, 11533, 0);
        }
        
        public static string wB() {
            return ahu.stringCache[819] ?? DecodeString(819, 11533, 0);
        }
        
        public static string wC() {
            return ahu.stringCache[820] ?? DecodeString(820, 11533, 0);
        }
        
        public static string wD() {
            return ahu.stringCache[821] ?? DecodeString(821, 11533, 0);
        }
        
        public static string wE() {
            return ahu.stringCache[822] ?? DecodeString(822, 11533, 0);
        }
        
        public static string wF() {
            return ahu.stringCache[823] ?? DecodeString(823, 11533, 0);
        }
        
        public static string wG() {
            return ahu.stringCache[824] ?? DecodeString(824, 11533, 0);
        }
        
        public static string wH() {
            return ahu.stringCache[825] ?? DecodeString(825, 11533, 0);
        }
        
        public static string wI() {
            return ahu.stringCache[826] ?? DecodeString(826, 11533, 0);
        }
        
        public static string wJ() {
            return ahu.stringCache[827] ?? DecodeString(827, 11533, 0);
        }
        
        public static string wK() {
            return ahu.stringCache[828] ?? DecodeString(828, 11533, 0);
        }
        
        public static string wL() {
            return ahu.stringCache[829] ?? DecodeString(829, 11533, 0);
        }
        
        public static string wM() {
            return ahu.stringCache[830] ?? DecodeString(830, 11533, 0);
        }
        
        public static string wN() {
            return ahu.stringCache[831] ?? DecodeString(831, 11533, 0);
        }
        
        public static string wO() {
            return ahu.stringCache[832] ?? DecodeString(832, 11533, 0);
        }
        
        public static string wP() {
            return ahu.stringCache[833] ?? DecodeString(833, 11533, 0);
        }
        
        public static string wQ() {
            return ahu.stringCache[834] ?? DecodeString(834, 11533, 0);
        }
        
        public static string wR() {
            return ahu.stringCache[835] ?? DecodeString(835, 11533, 0);
        }
        
        public static string wS() {
            return ahu.stringCache[836] ?? DecodeString(836, 11533, 0);
        }
        
        public static string wT() {
            return ahu.stringCache[837] ?? DecodeString(837, 11533, 0);
        }
        
        public static string wU() {
            return ahu.stringCache[838] ?? DecodeString(838, 11533, 0);
        }
        
        public static string wV() {
            return ahu.stringCache[839] ?? DecodeString(839, 11533, 0);
        }
        
        public static string wW() {
            return ahu.stringCache[840] ?? DecodeString(840, 11533, 0);
        }
        
        public static string wa() {
            return ahu.stringCache[841] ?? DecodeString(841, 11533, 0);
        }
        
        public static string wb() {
            return ahu.stringCache[842] ?? DecodeString(842, 11533, 0);
        }
        
        public static string wc() {
            return ahu.stringCache[843] ?? DecodeString(843, 11533, 0);
        }
        
        public static string wd() {
            return ahu.stringCache[844] ?? DecodeString(844, 11533, 0);
        }
        
        public static string we() {
            return ahu.stringCache[845] ?? DecodeString(845, 11533, 0);
        }
        
        public static string wf() {
            return ahu.stringCache[846] ?? DecodeString(846, 11533, 0);
        }
        
        public static string wg() {
            return ahu.stringCache[847] ?? DecodeString(847, 11533, 0);
        }
        
        public static string wh() {
            return ahu.stringCache[848] ?? DecodeString(848, 11533, 0);
        }
        
        public static string wi() {
            return ahu.stringCache[849] ?? DecodeString(849, 11533, 0);
        }
        
        public static string wj() {
            return ahu.stringCache[850] ?? DecodeString(850, 11533, 0);
        }
        
        public static string wk() {
            return ahu.stringCache[851] ?? DecodeString(851, 11533, 0);
        }
        
        public static string wl() {
            return ahu.stringCache[852] ?? DecodeString(852, 11533, 0);
        }
        
        public static string wm() {
            return ahu.stringCache[853] ?? DecodeString(853, 11533, 0);
        }
        
        public static string wn() {
            return ahu.stringCache[854] ?? DecodeString(854, 11533, 0);
        }
        
        public static string wo() {
            return ahu.stringCache[855] ?? DecodeString(855, 11533, 0);
        }
        
        public static string wp() {
            return ahu.stringCache[856] ?? DecodeString(856, 11533, 0);
        }
        
        public static string wq() {
            return ahu.stringCache[857] ?? DecodeString(857, 11533, 0);
        }
        
        public static string wr() {
            return ahu.stringCache[858] ?? DecodeString(858, 11533, 0);
        }
        
        public static string ws() {
            return ahu.stringCache[859] ?? DecodeString(859, 11533, 0);
        }
        
        public static string wt() {
            return ahu.stringCache[860] ?? DecodeString(860, 11533, 0);
        }
        
        public static string wu() {
            return ahu.stringCache[861] ?? DecodeString(861, 11533, 0);
        }
        
        public static string wv() {
            return ahu.stringCache[862] ?? DecodeString(862, 11533, 0);
        }
        
        public static string ww() {
            return ahu.stringCache[863] ?? DecodeString(863, 11533, 0);
        }
        
        public static string zA() {
            return ahu.stringCache[864] ?? DecodeString(864, 11533, 0);
        }
        
        public static string zB() {
            return ahu.stringCache[865] ?? DecodeString(865, 11533, 0);
        }
        
        public static string zC() {
            return ahu.stringCache[866] ?? DecodeString(866, 11533, 0);
        }
        
        public static string zD() {
            return ahu.stringCache[867] ?? DecodeString(867, 11533, 0);
        }
        
        public static string zE() {
            return ahu.stringCache[868] ?? DecodeString(868, 11533, 0);
        }
        
        public static string zF() {
            return ahu.stringCache[869] ?? DecodeString(869, 11533, 0);
        }
        
        public static string zG() {
            return ahu.stringCache[870] ?? DecodeString(870, 11533, 0);
        }
        
        public static string zH() {
            return ahu.stringCache[871] ?? DecodeString(871, 11533, 0);
        }
        
        public static string zI() {
            return ahu.stringCache[872] ?? DecodeString(872, 11533, 0);
        }
        
        public static string zJ() {
            return ahu.stringCache[873] ?? DecodeString(873, 11533, 0);
        }
        
        public static string zK() {
            return ahu.stringCache[874] ?? DecodeString(874, 11533, 0);
        }
        
        public static string zL() {
            return ahu.stringCache[875] ?? DecodeString(875, 11533, 0);
        }
        
        public static string zM() {
            return ahu.stringCache[876] ?? DecodeString(876, 11533, 0);
        }
        
        public static string zN() {
            return ahu.stringCache[877] ?? DecodeString(877, 11533, 0);
        }
        
        public static string zO() {
            return ahu.stringCache[878] ?? DecodeString(878, 11533, 0);
        }
        
        public static string zP() {
            return ahu.stringCache[879] ?? DecodeString(879, 11533, 0);
        }
        
        public static string zQ() {
            return ahu.stringCache[880] ?? DecodeString(880, 11533, 0);
        }
        
        public static string zR() {
            return ahu.stringCache[881] ?? DecodeString(881, 11533, 0);
        }
        
        public static string za() {
            return ahu.stringCache[882] ?? DecodeString(882, 11533, 0);
        }
        
        public static string zb() {
            return ahu.stringCache[883] ?? DecodeString(883, 11533, 0);
        }
        
        public static string zc() {
            return ahu.stringCache[884] ?? DecodeString(884, 11533, 0);
        }
        
        public static string zd() {
            return ahu.stringCache[885] ?? DecodeString(885, 11533, 0);
        }
        
        public static string ze() {
            return ahu.stringCache[886] ?? DecodeString(886, 11533, 0);
        }
        
        public static string zf() {
            return ahu.stringCache[887] ?? DecodeString(887, 11533, 0);
        }
        
        public static string zg() {
            return ahu.stringCache[888] ?? DecodeString(888, 11533, 0);
        }
        
        public static string zh() {
            return ahu.stringCache[889] ?? DecodeString(889, 11533, 0);
        }
        
        public static string zi() {
            return ahu.stringCache[890] ?? DecodeString(890, 11533, 0);
        }
        
        public static string zj() {
            return ahu.stringCache[891] ?? DecodeString(891, 11533, 0);
        }
        
        public static string zk() {
            return ahu.stringCache[892] ?? DecodeString(892, 11533, 0);
        }
        
        public static string zl() {
            return ahu.stringCache[893] ?? DecodeString(893, 11533, 0);
        }
        
        public static string zm() {
            return ahu.stringCache[894] ?? DecodeString(894, 11533, 0);
        }
        
        public static string zn() {
            return ahu.stringCache[895] ?? DecodeString(895, 11533, 0);
        }
        
        public static string zo() {
            return ahu.stringCache[896] ?? DecodeString(896, 11533, 0);
        }
        
        public static string zp() {
            return ahu.stringCache[897] ?? DecodeString(897, 11533, 0);
        }
        
        public static string zq() {
            return ahu.stringCache[898] ?? DecodeString(898, 11533, 0);
        }
    }
}
