/*
 * Gives each string ID from 354 through 898 its own parameterless static accessor, one ID per
 * method, with IDs rising by one in file order. An accessor returns the entry in the shared
 * stringCache slot for its ID when that slot is not null; otherwise it returns DecodeString(id,
 * 11533, 0). The static constructor sizes both shared arrays, and C# runs it before any accessor
 * first reads them, so callers need no setup call. Only the ID argument varies: the block length
 * 11533 and the final 0 are the same in all 545 calls.
 */
namespace Ixdavel.Core.Text {
    
    
    internal partial class CoreStringTable {
        
        /// <summary>
        /// The text block itself is not part of the source: a blank block as long as the known
        /// entries need, so known entries read as zero characters of their own length, and a
        /// cache with one slot per ID (highest ID + 1).
        /// </summary>
        static CoreStringTable() {
            // 11533 must stay equal to the second argument that every accessor below passes to
            // DecodeString. The accessors repeat the number as a literal rather than reading
            // stringBytes.Length, so changing it here needs the same change in all 545 calls.
            CoreStringTable.stringBytes = new byte[11533];
            // Valid indices run from 0 to 898, and zq reads 898, the last one. An accessor with ID
            // 899 or higher would throw IndexOutOfRangeException on its cache read unless this
            // length grows with it.
            CoreStringTable.stringCache = new string[899];
        }
        
        /// <summary>
        /// The ?? operator lets the cached entry win: a non-null string in slot 354 is returned at
        /// once, and only a null slot leads to DecodeString(354, 11533, 0), whose result is
        /// returned as is. The same ID appears in both places, so editing one literal without the
        /// other would read one slot yet decode another ID.
        /// </summary>
        public static string DV() {
            return CoreStringTable.stringCache[354] ?? DecodeString(354, 11533, 0);
        }
        
        /// <summary>
        /// ID 355, one above DV. The IDs stay consecutive down the class, which is how each of the
        /// 545 methods maps to its own slot.
        /// </summary>
        public static string DW() {
            return CoreStringTable.stringCache[355] ?? DecodeString(355, 11533, 0);
        }
        
        /// <summary>
        /// No lock is taken, so two threads that both find slot 356 null will each call
        /// DecodeString(356, 11533, 0).
        /// </summary>
        public static string DX() {
            return CoreStringTable.stringCache[356] ?? DecodeString(356, 11533, 0);
        }
        
        /// <summary>
        /// Reads slot 357. By the time this line runs the static constructor has finished, so
        /// stringCache is already the 899-slot array.
        /// </summary>
        public static string DY() {
            return CoreStringTable.stringCache[357] ?? DecodeString(357, 11533, 0);
        }
        
        /// <summary>
        /// ID 358. DZ differs from Dz (363) only in letter case, and C# keeps them as separate
        /// methods with separate slots.
        /// </summary>
        public static string DZ() {
            return CoreStringTable.stringCache[358] ?? DecodeString(358, 11533, 0);
        }
        
        /// <summary>
        /// Slot 359, five above DV's 354. Names here follow ordinal character order, where every
        /// upper-case letter sorts before every lower-case one, so Dv comes after DZ.
        /// </summary>
        public static string Dv() {
            return CoreStringTable.stringCache[359] ?? DecodeString(359, 11533, 0);
        }
        
        public static string Dw() {
            return CoreStringTable.stringCache[360] ?? DecodeString(360, 11533, 0);
        }
        
        /// <summary>
        /// The trailing 0 is the same literal in every accessor; only the first argument, here 361,
        /// tells the DecodeString calls apart.
        /// </summary>
        public static string Dx() {
            return CoreStringTable.stringCache[361] ?? DecodeString(361, 11533, 0);
        }
        
        public static string Dy() {
            return CoreStringTable.stringCache[362] ?? DecodeString(362, 11533, 0);
        }
        
        /// <summary>
        /// Slot 363 closes the D group, and EA below continues at 364, so no ID between the two
        /// groups is skipped.
        /// </summary>
        public static string Dz() {
            return CoreStringTable.stringCache[363] ?? DecodeString(363, 11533, 0);
        }
        
        /// <summary>
        /// This EA is a method returning slot 364. The constant Semantics.Core.EA is a separate
        /// member of another class and shares only the name.
        /// </summary>
        public static string EA() {
            return CoreStringTable.stringCache[364] ?? DecodeString(364, 11533, 0);
        }
        
        /// <summary>
        /// The index is a literal, so moving or renaming this method keeps it bound to ID 365.
        /// </summary>
        public static string FL() {
            return CoreStringTable.stringCache[365] ?? DecodeString(365, 11533, 0);
        }
        
        public static string FS() {
            return CoreStringTable.stringCache[366] ?? DecodeString(366, 11533, 0);
        }
        
        /// <summary>
        /// 367 − 354 = 13, so HJ is the fourteenth accessor counted from DV; its position follows
        /// the ID, not the other way round.
        /// </summary>
        public static string HJ() {
            return CoreStringTable.stringCache[367] ?? DecodeString(367, 11533, 0);
        }
        
        public static string HN() {
            return CoreStringTable.stringCache[368] ?? DecodeString(368, 11533, 0);
        }
        
        /// <summary>
        /// Whatever DecodeString returns for ID 369 when the slot is null goes back to the caller
        /// unchanged; this method adds no check of its own.
        /// </summary>
        public static string Hw() {
            return CoreStringTable.stringCache[369] ?? DecodeString(369, 11533, 0);
        }
        
        public static string Ic() {
            return CoreStringTable.stringCache[370] ?? DecodeString(370, 11533, 0);
        }
        
        /// <summary>
        /// If is a legal method name because C# keywords are case-sensitive and only lower-case if
        /// is reserved; it reads slot 371.
        /// </summary>
        public static string If() {
            return CoreStringTable.stringCache[371] ?? DecodeString(371, 11533, 0);
        }
        
        public static string It() {
            return CoreStringTable.stringCache[372] ?? DecodeString(372, 11533, 0);
        }
        
        /// <summary>
        /// Slot 373. The method takes no arguments, so every call for this ID goes through the same
        /// cache slot and the same DecodeString arguments.
        /// </summary>
        public static string Ji() {
            return CoreStringTable.stringCache[373] ?? DecodeString(373, 11533, 0);
        }
        
        public static string KL() {
            return CoreStringTable.stringCache[374] ?? DecodeString(374, 11533, 0);
        }
        
        /// <summary>
        /// Reads slot 375. Being public inside an internal class, it is reachable only as far as
        /// the class itself is.
        /// </summary>
        public static string KR() {
            return CoreStringTable.stringCache[375] ?? DecodeString(375, 11533, 0);
        }
        
        public static string Kp() {
            return CoreStringTable.stringCache[376] ?? DecodeString(376, 11533, 0);
        }
        
        /// <summary>
        /// ID 377. A non-null cache entry is returned without calling DecodeString at all.
        /// </summary>
        public static string Kt() {
            return CoreStringTable.stringCache[377] ?? DecodeString(377, 11533, 0);
        }
        
        public static string LE() {
            return CoreStringTable.stringCache[378] ?? DecodeString(378, 11533, 0);
        }
        
        /// <summary>
        /// Slot 379; the cache read and the DecodeString call both use 379, keeping lookup and
        /// fallback on the same ID.
        /// </summary>
        public static string LJ() {
            return CoreStringTable.stringCache[379] ?? DecodeString(379, 11533, 0);
        }
        
        public static string Lb() {
            return CoreStringTable.stringCache[380] ?? DecodeString(380, 11533, 0);
        }
        
        /// <summary>
        /// ID 381, 27 above the first ID here, 354.
        /// </summary>
        public static string Mo() {
            return CoreStringTable.stringCache[381] ?? DecodeString(381, 11533, 0);
        }
        
        public static string NQ() {
            return CoreStringTable.stringCache[382] ?? DecodeString(382, 11533, 0);
        }
        
        /// <summary>
        /// Slot 383. NQ, NX, NY and NZ hold 382 to 385 in a row, following ordinal name order.
        /// </summary>
        public static string NX() {
            return CoreStringTable.stringCache[383] ?? DecodeString(383, 11533, 0);
        }
        
        public static string NY() {
            return CoreStringTable.stringCache[384] ?? DecodeString(384, 11533, 0);
        }
        
        public static string NZ() {
            return CoreStringTable.stringCache[385] ?? DecodeString(385, 11533, 0);
        }
        
        /// <summary>
        /// Nd follows NZ because any lower-case letter sorts after any upper-case one; its ID, 386,
        /// continues the run.
        /// </summary>
        public static string Nd() {
            return CoreStringTable.stringCache[386] ?? DecodeString(386, 11533, 0);
        }
        
        public static string Nw() {
            return CoreStringTable.stringCache[387] ?? DecodeString(387, 11533, 0);
        }
        
        /// <summary>
        /// Reads slot 388. If another thread fills slot 388 concurrently, the next call returns the
        /// stored entry instead of decoding again.
        /// </summary>
        public static string Nx() {
            return CoreStringTable.stringCache[388] ?? DecodeString(388, 11533, 0);
        }
        
        public static string Ny() {
            return CoreStringTable.stringCache[389] ?? DecodeString(389, 11533, 0);
        }
        
        public static string Nz() {
            return CoreStringTable.stringCache[390] ?? DecodeString(390, 11533, 0);
        }
        
        /// <summary>
        /// OA (391) and Oa (402) differ only by letter case, eleven IDs apart.
        /// </summary>
        public static string OA() {
            return CoreStringTable.stringCache[391] ?? DecodeString(391, 11533, 0);
        }
        
        public static string OB() {
            return CoreStringTable.stringCache[392] ?? DecodeString(392, 11533, 0);
        }
        
        public static string OC() {
            return CoreStringTable.stringCache[393] ?? DecodeString(393, 11533, 0);
        }
        
        /// <summary>
        /// ID 394. The array lookup comes first, so DecodeString runs only while slot 394 is null.
        /// </summary>
        public static string OD() {
            return CoreStringTable.stringCache[394] ?? DecodeString(394, 11533, 0);
        }
        
        public static string OE() {
            return CoreStringTable.stringCache[395] ?? DecodeString(395, 11533, 0);
        }
        
        public static string OF() {
            return CoreStringTable.stringCache[396] ?? DecodeString(396, 11533, 0);
        }
        
        /// <summary>
        /// Slot 397. Like every accessor here, this method has no effect of its own apart from the
        /// array read and any DecodeString call.
        /// </summary>
        public static string OG() {
            return CoreStringTable.stringCache[397] ?? DecodeString(397, 11533, 0);
        }
        
        public static string OH() {
            return CoreStringTable.stringCache[398] ?? DecodeString(398, 11533, 0);
        }
        
        public static string OI() {
            return CoreStringTable.stringCache[399] ?? DecodeString(399, 11533, 0);
        }
        
        /// <summary>
        /// ID 400 − 354 = 46, so OJ is the 47th accessor counted from DV.
        /// </summary>
        public static string OJ() {
            return CoreStringTable.stringCache[400] ?? DecodeString(400, 11533, 0);
        }
        
        /// <summary>
        /// Slot 401. OJ and OQ sit next to each other in ordinal order, so their IDs 400 and 401
        /// are adjacent too.
        /// </summary>
        public static string OQ() {
            return CoreStringTable.stringCache[401] ?? DecodeString(401, 11533, 0);
        }
        
        public static string Oa() {
            return CoreStringTable.stringCache[402] ?? DecodeString(402, 11533, 0);
        }
        
        /// <summary>
        /// Reads slot 403; the index is well inside the 0–898 range that the cache array allows.
        /// </summary>
        public static string Ob() {
            return CoreStringTable.stringCache[403] ?? DecodeString(403, 11533, 0);
        }
        
        public static string Oc() {
            return CoreStringTable.stringCache[404] ?? DecodeString(404, 11533, 0);
        }
        
        public static string Od() {
            return CoreStringTable.stringCache[405] ?? DecodeString(405, 11533, 0);
        }
        
        /// <summary>
        /// ID 406. Returns the same result as a direct stringCache[406] read whenever that slot is
        /// non-null.
        /// </summary>
        public static string Oe() {
            return CoreStringTable.stringCache[406] ?? DecodeString(406, 11533, 0);
        }
        
        public static string Of() {
            return CoreStringTable.stringCache[407] ?? DecodeString(407, 11533, 0);
        }
        
        public static string Og() {
            return CoreStringTable.stringCache[408] ?? DecodeString(408, 11533, 0);
        }
        
        /// <summary>
        /// Slot 409, the second-to-last of the upper-case O accessors before the lower-case Oi at
        /// 410.
        /// </summary>
        public static string Oh() {
            return CoreStringTable.stringCache[409] ?? DecodeString(409, 11533, 0);
        }
        
        public static string Oi() {
            return CoreStringTable.stringCache[410] ?? DecodeString(410, 11533, 0);
        }
        
        /// <summary>
        /// Opens the P run, which covers IDs 411 through 454, PA through Px, with no gap.
        /// </summary>
        public static string PA() {
            return CoreStringTable.stringCache[411] ?? DecodeString(411, 11533, 0);
        }
        
        public static string PB() {
            return CoreStringTable.stringCache[412] ?? DecodeString(412, 11533, 0);
        }
        
        public static string PC() {
            return CoreStringTable.stringCache[413] ?? DecodeString(413, 11533, 0);
        }
        
        public static string PD() {
            return CoreStringTable.stringCache[414] ?? DecodeString(414, 11533, 0);
        }
        
        /// <summary>
        /// PE (415) and Pe (438) differ only in case, 23 IDs apart, and each reads its own slot.
        /// </summary>
        public static string PE() {
            return CoreStringTable.stringCache[415] ?? DecodeString(415, 11533, 0);
        }
        
        public static string PF() {
            return CoreStringTable.stringCache[416] ?? DecodeString(416, 11533, 0);
        }
        
        public static string PG() {
            return CoreStringTable.stringCache[417] ?? DecodeString(417, 11533, 0);
        }
        
        public static string PH() {
            return CoreStringTable.stringCache[418] ?? DecodeString(418, 11533, 0);
        }
        
        /// <summary>
        /// Reads slot 419. Changing this index to one already used by another accessor would make
        /// the two methods return the same entry.
        /// </summary>
        public static string PI() {
            return CoreStringTable.stringCache[419] ?? DecodeString(419, 11533, 0);
        }
        
        public static string PJ() {
            return CoreStringTable.stringCache[420] ?? DecodeString(420, 11533, 0);
        }
        
        public static string PK() {
            return CoreStringTable.stringCache[421] ?? DecodeString(421, 11533, 0);
        }
        
        /// <summary>
        /// ID 422, directly after PK's 421. The slot numbering does not depend on which letters the
        /// names use.
        /// </summary>
        public static string PN() {
            return CoreStringTable.stringCache[422] ?? DecodeString(422, 11533, 0);
        }
        
        public static string PO() {
            return CoreStringTable.stringCache[423] ?? DecodeString(423, 11533, 0);
        }
        
        public static string PP() {
            return CoreStringTable.stringCache[424] ?? DecodeString(424, 11533, 0);
        }
        
        /// <summary>
        /// Slot 425; the block length 11533 passed alongside it matches stringBytes as the static
        /// constructor allocates it.
        /// </summary>
        public static string PQ() {
            return CoreStringTable.stringCache[425] ?? DecodeString(425, 11533, 0);
        }
        
        public static string PR() {
            return CoreStringTable.stringCache[426] ?? DecodeString(426, 11533, 0);
        }
        
        public static string PS() {
            return CoreStringTable.stringCache[427] ?? DecodeString(427, 11533, 0);
        }
        
        public static string PT() {
            return CoreStringTable.stringCache[428] ?? DecodeString(428, 11533, 0);
        }
        
        /// <summary>
        /// ID 429. A null slot leads to DecodeString(429, 11533, 0), and a filled slot to its
        /// stored string.
        /// </summary>
        public static string PU() {
            return CoreStringTable.stringCache[429] ?? DecodeString(429, 11533, 0);
        }
        
        public static string PV() {
            return CoreStringTable.stringCache[430] ?? DecodeString(430, 11533, 0);
        }
        
        public static string PW() {
            return CoreStringTable.stringCache[431] ?? DecodeString(431, 11533, 0);
        }
        
        /// <summary>
        /// Slot 432, the last upper-case P accessor but one before PY at 433.
        /// </summary>
        public static string PX() {
            return CoreStringTable.stringCache[432] ?? DecodeString(432, 11533, 0);
        }
        
        public static string PY() {
            return CoreStringTable.stringCache[433] ?? DecodeString(433, 11533, 0);
        }
        
        /// <summary>
        /// Pa follows PY in ordinal order and takes ID 434, continuing the P run without a gap.
        /// </summary>
        public static string Pa() {
            return CoreStringTable.stringCache[434] ?? DecodeString(434, 11533, 0);
        }
        
        public static string Pb() {
            return CoreStringTable.stringCache[435] ?? DecodeString(435, 11533, 0);
        }
        
        public static string Pc() {
            return CoreStringTable.stringCache[436] ?? DecodeString(436, 11533, 0);
        }
        
        public static string Pd() {
            return CoreStringTable.stringCache[437] ?? DecodeString(437, 11533, 0);
        }
        
        /// <summary>
        /// Reads slot 438, the lower-case twin of PE at 415.
        /// </summary>
        public static string Pe() {
            return CoreStringTable.stringCache[438] ?? DecodeString(438, 11533, 0);
        }
        
        public static string Pf() {
            return CoreStringTable.stringCache[439] ?? DecodeString(439, 11533, 0);
        }
        
        public static string Pg() {
            return CoreStringTable.stringCache[440] ?? DecodeString(440, 11533, 0);
        }
        
        public static string Ph() {
            return CoreStringTable.stringCache[441] ?? DecodeString(441, 11533, 0);
        }
        
        /// <summary>
        /// ID 442. Each call re-reads the array slot, so a value stored there later is returned by
        /// later calls.
        /// </summary>
        public static string Pi() {
            return CoreStringTable.stringCache[442] ?? DecodeString(442, 11533, 0);
        }
        
        /// <summary>
        /// Slot 443. Pi and Pm are adjacent in the class, and so are their IDs 442 and 443.
        /// </summary>
        public static string Pm() {
            return CoreStringTable.stringCache[443] ?? DecodeString(443, 11533, 0);
        }
        
        public static string Pn() {
            return CoreStringTable.stringCache[444] ?? DecodeString(444, 11533, 0);
        }
        
        public static string Po() {
            return CoreStringTable.stringCache[445] ?? DecodeString(445, 11533, 0);
        }
        
        public static string Pp() {
            return CoreStringTable.stringCache[446] ?? DecodeString(446, 11533, 0);
        }
        
        /// <summary>
        /// ID 447 sits 93 places after DV's 354.
        /// </summary>
        public static string Pq() {
            return CoreStringTable.stringCache[447] ?? DecodeString(447, 11533, 0);
        }
        
        public static string Pr() {
            return CoreStringTable.stringCache[448] ?? DecodeString(448, 11533, 0);
        }
        
        public static string Ps() {
            return CoreStringTable.stringCache[449] ?? DecodeString(449, 11533, 0);
        }
        
        public static string Pt() {
            return CoreStringTable.stringCache[450] ?? DecodeString(450, 11533, 0);
        }
        
        /// <summary>
        /// Reads slot 451; nothing here guards against a null result coming back from DecodeString.
        /// </summary>
        public static string Pu() {
            return CoreStringTable.stringCache[451] ?? DecodeString(451, 11533, 0);
        }
        
        public static string Pv() {
            return CoreStringTable.stringCache[452] ?? DecodeString(452, 11533, 0);
        }
        
        public static string Pw() {
            return CoreStringTable.stringCache[453] ?? DecodeString(453, 11533, 0);
        }
        
        /// <summary>
        /// Slot 454 ends the P run that started at PA's 411; QR below goes on at 455.
        /// </summary>
        public static string Px() {
            return CoreStringTable.stringCache[454] ?? DecodeString(454, 11533, 0);
        }
        
        /// <summary>
        /// ID 455. Q, S and T upper-case names follow in ordinal order with IDs 455 onward.
        /// </summary>
        public static string QR() {
            return CoreStringTable.stringCache[455] ?? DecodeString(455, 11533, 0);
        }
        
        public static string Qe() {
            return CoreStringTable.stringCache[456] ?? DecodeString(456, 11533, 0);
        }
        
        /// <summary>
        /// Slot 457. Like the others, the method reads the array once per call and does no caching
        /// of its own beyond that read.
        /// </summary>
        public static string SI() {
            return CoreStringTable.stringCache[457] ?? DecodeString(457, 11533, 0);
        }
        
        public static string SR() {
            return CoreStringTable.stringCache[458] ?? DecodeString(458, 11533, 0);
        }
        
        /// <summary>
        /// ID 459. TB, TW, TX, TY and TZ take 459 to 463 in order.
        /// </summary>
        public static string TB() {
            return CoreStringTable.stringCache[459] ?? DecodeString(459, 11533, 0);
        }
        
        public static string TW() {
            return CoreStringTable.stringCache[460] ?? DecodeString(460, 11533, 0);
        }
        
        public static string TX() {
            return CoreStringTable.stringCache[461] ?? DecodeString(461, 11533, 0);
        }
        
        /// <summary>
        /// Slot 462. The literal appears twice in the body and both copies must stay equal.
        /// </summary>
        public static string TY() {
            return CoreStringTable.stringCache[462] ?? DecodeString(462, 11533, 0);
        }
        
        public static string TZ() {
            return CoreStringTable.stringCache[463] ?? DecodeString(463, 11533, 0);
        }
        
        public static string Tv() {
            return CoreStringTable.stringCache[464] ?? DecodeString(464, 11533, 0);
        }
        
        /// <summary>
        /// Reads slot 465. Tw follows TZ because lower-case w sorts after upper-case Z.
        /// </summary>
        public static string Tw() {
            return CoreStringTable.stringCache[465] ?? DecodeString(465, 11533, 0);
        }
        
        public static string Tx() {
            return CoreStringTable.stringCache[466] ?? DecodeString(466, 11533, 0);
        }
        
        public static string Ty() {
            return CoreStringTable.stringCache[467] ?? DecodeString(467, 11533, 0);
        }
        
        /// <summary>
        /// ID 468, the last T accessor before the V run starts at 469.
        /// </summary>
        public static string Tz() {
            return CoreStringTable.stringCache[468] ?? DecodeString(468, 11533, 0);
        }
        
        /// <summary>
        /// Slot 469. VA through VD hold 469 to 472, and Va through Vc hold 473 to 475.
        /// </summary>
        public static string VA() {
            return CoreStringTable.stringCache[469] ?? DecodeString(469, 11533, 0);
        }
        
        public static string VB() {
            return CoreStringTable.stringCache[470] ?? DecodeString(470, 11533, 0);
        }
        
        public static string VC() {
            return CoreStringTable.stringCache[471] ?? DecodeString(471, 11533, 0);
        }
        
        public static string VD() {
            return CoreStringTable.stringCache[472] ?? DecodeString(472, 11533, 0);
        }
        
        /// <summary>
        /// ID 473. Va and VA (469) differ only in case and read different slots.
        /// </summary>
        public static string Va() {
            return CoreStringTable.stringCache[473] ?? DecodeString(473, 11533, 0);
        }
        
        public static string Vb() {
            return CoreStringTable.stringCache[474] ?? DecodeString(474, 11533, 0);
        }
        
        public static string Vc() {
            return CoreStringTable.stringCache[475] ?? DecodeString(475, 11533, 0);
        }
        
        /// <summary>
        /// Begins the W run, which spans IDs 476 to 524 from WC to Wz, 49 accessors in all.
        /// </summary>
        public static string WC() {
            return CoreStringTable.stringCache[476] ?? DecodeString(476, 11533, 0);
        }
        
        public static string WD() {
            return CoreStringTable.stringCache[477] ?? DecodeString(477, 11533, 0);
        }
        
        public static string WE() {
            return CoreStringTable.stringCache[478] ?? DecodeString(478, 11533, 0);
        }
        
        public static string WF() {
            return CoreStringTable.stringCache[479] ?? DecodeString(479, 11533, 0);
        }
        
        /// <summary>
        /// Slot 480. The cache read is a plain array access; no bounds issue arises while the index
        /// stays below 899.
        /// </summary>
        public static string WG() {
            return CoreStringTable.stringCache[480] ?? DecodeString(480, 11533, 0);
        }
        
        public static string WH() {
            return CoreStringTable.stringCache[481] ?? DecodeString(481, 11533, 0);
        }
        
        public static string WI() {
            return CoreStringTable.stringCache[482] ?? DecodeString(482, 11533, 0);
        }
        
        public static string WJ() {
            return CoreStringTable.stringCache[483] ?? DecodeString(483, 11533, 0);
        }
        
        /// <summary>
        /// ID 484, eight after WC at 476.
        /// </summary>
        public static string WK() {
            return CoreStringTable.stringCache[484] ?? DecodeString(484, 11533, 0);
        }
        
        public static string WL() {
            return CoreStringTable.stringCache[485] ?? DecodeString(485, 11533, 0);
        }
        
        public static string WM() {
            return CoreStringTable.stringCache[486] ?? DecodeString(486, 11533, 0);
        }
        
        public static string WN() {
            return CoreStringTable.stringCache[487] ?? DecodeString(487, 11533, 0);
        }
        
        /// <summary>
        /// Reads slot 488. A null there sends ID 488 to DecodeString together with 11533 and 0.
        /// </summary>
        public static string WO() {
            return CoreStringTable.stringCache[488] ?? DecodeString(488, 11533, 0);
        }
        
        public static string WP() {
            return CoreStringTable.stringCache[489] ?? DecodeString(489, 11533, 0);
        }
        
        public static string WQ() {
            return CoreStringTable.stringCache[490] ?? DecodeString(490, 11533, 0);
        }
        
        public static string WR() {
            return CoreStringTable.stringCache[491] ?? DecodeString(491, 11533, 0);
        }
        
        /// <summary>
        /// Slot 492. The method has no parameters, so the caller cannot choose a different ID
        /// through it.
        /// </summary>
        public static string WS() {
            return CoreStringTable.stringCache[492] ?? DecodeString(492, 11533, 0);
        }
        
        public static string WT() {
            return CoreStringTable.stringCache[493] ?? DecodeString(493, 11533, 0);
        }
        
        public static string WU() {
            return CoreStringTable.stringCache[494] ?? DecodeString(494, 11533, 0);
        }
        
        public static string WV() {
            return CoreStringTable.stringCache[495] ?? DecodeString(495, 11533, 0);
        }
        
        /// <summary>
        /// ID 496, the last upper-case W accessor before Wb.
        /// </summary>
        public static string WW() {
            return CoreStringTable.stringCache[496] ?? DecodeString(496, 11533, 0);
        }
        
        public static string WX() {
            return CoreStringTable.stringCache[497] ?? DecodeString(497, 11533, 0);
        }
        
        public static string WY() {
            return CoreStringTable.stringCache[498] ?? DecodeString(498, 11533, 0);
        }
        
        public static string WZ() {
            return CoreStringTable.stringCache[499] ?? DecodeString(499, 11533, 0);
        }
        
        /// <summary>
        /// Slot 500. 500 − 354 = 146, so Wb is the 147th accessor from the top.
        /// </summary>
        public static string Wb() {
            return CoreStringTable.stringCache[500] ?? DecodeString(500, 11533, 0);
        }
        
        public static string Wc() {
            return CoreStringTable.stringCache[501] ?? DecodeString(501, 11533, 0);
        }
        
        public static string Wd() {
            return CoreStringTable.stringCache[502] ?? DecodeString(502, 11533, 0);
        }
        
        public static string We() {
            return CoreStringTable.stringCache[503] ?? DecodeString(503, 11533, 0);
        }
        
        /// <summary>
        /// Reads slot 504. A non-null entry stored by any earlier call or code path is returned
        /// here as is.
        /// </summary>
        public static string Wf() {
            return CoreStringTable.stringCache[504] ?? DecodeString(504, 11533, 0);
        }
        
        public static string Wg() {
            return CoreStringTable.stringCache[505] ?? DecodeString(505, 11533, 0);
        }
        
        public static string Wh() {
            return CoreStringTable.stringCache[506] ?? DecodeString(506, 11533, 0);
        }
        
        public static string Wi() {
            return CoreStringTable.stringCache[507] ?? DecodeString(507, 11533, 0);
        }
        
        /// <summary>
        /// ID 508. As everywhere in this class, the fallback call passes 11533 and 0 after the ID.
        /// </summary>
        public static string Wj() {
            return CoreStringTable.stringCache[508] ?? DecodeString(508, 11533, 0);
        }
        
        public static string Wk() {
            return CoreStringTable.stringCache[509] ?? DecodeString(509, 11533, 0);
        }
        
        public static string Wl() {
            return CoreStringTable.stringCache[510] ?? DecodeString(510, 11533, 0);
        }
        
        public static string Wm() {
            return CoreStringTable.stringCache[511] ?? DecodeString(511, 11533, 0);
        }
        
        /// <summary>
        /// Slot 512. Wn and its neighbours Wm (511) and Wo (513) keep the one-per-ID pattern.
        /// </summary>
        public static string Wn() {
            return CoreStringTable.stringCache[512] ?? DecodeString(512, 11533, 0);
        }
        
        public static string Wo() {
            return CoreStringTable.stringCache[513] ?? DecodeString(513, 11533, 0);
        }
        
        public static string Wp() {
            return CoreStringTable.stringCache[514] ?? DecodeString(514, 11533, 0);
        }
        
        public static string Wq() {
            return CoreStringTable.stringCache[515] ?? DecodeString(515, 11533, 0);
        }
        
        /// <summary>
        /// ID 516. The lookup and the fallback name the same slot, so a decoded ID and a cached
        /// slot always agree here.
        /// </summary>
        public static string Wr() {
            return CoreStringTable.stringCache[516] ?? DecodeString(516, 11533, 0);
        }
        
        public static string Ws() {
            return CoreStringTable.stringCache[517] ?? DecodeString(517, 11533, 0);
        }
        
        public static string Wt() {
            return CoreStringTable.stringCache[518] ?? DecodeString(518, 11533, 0);
        }
        
        public static string Wu() {
            return CoreStringTable.stringCache[519] ?? DecodeString(519, 11533, 0);
        }
        
        /// <summary>
        /// Reads slot 520, four before the end of the W run.
        /// </summary>
        public static string Wv() {
            return CoreStringTable.stringCache[520] ?? DecodeString(520, 11533, 0);
        }
        
        public static string Ww() {
            return CoreStringTable.stringCache[521] ?? DecodeString(521, 11533, 0);
        }
        
        public static string Wx() {
            return CoreStringTable.stringCache[522] ?? DecodeString(522, 11533, 0);
        }
        
        public static string Wy() {
            return CoreStringTable.stringCache[523] ?? DecodeString(523, 11533, 0);
        }
        
        /// <summary>
        /// ID 524 closes the W run; XD continues at 525.
        /// </summary>
        public static string Wz() {
            return CoreStringTable.stringCache[524] ?? DecodeString(524, 11533, 0);
        }
        
        /// <summary>
        /// Slot 525. XD and XE (526) are the only upper-case X names, followed by lower-case Xe at
        /// 527.
        /// </summary>
        public static string XD() {
            return CoreStringTable.stringCache[525] ?? DecodeString(525, 11533, 0);
        }
        
        public static string XE() {
            return CoreStringTable.stringCache[526] ?? DecodeString(526, 11533, 0);
        }
        
        public static string Xe() {
            return CoreStringTable.stringCache[527] ?? DecodeString(527, 11533, 0);
        }
        
        /// <summary>
        /// ID 528. Ye sits alone between Xe and the Z run.
        /// </summary>
        public static string Ye() {
            return CoreStringTable.stringCache[528] ?? DecodeString(528, 11533, 0);
        }
        
        public static string ZX() {
            return CoreStringTable.stringCache[529] ?? DecodeString(529, 11533, 0);
        }
        
        public static string ZY() {
            return CoreStringTable.stringCache[530] ?? DecodeString(530, 11533, 0);
        }
        
        /// <summary>
        /// Reads slot 531. ZX, ZY and ZZ take 529 to 531 before the lower-case Z names.
        /// </summary>
        public static string ZZ() {
            return CoreStringTable.stringCache[531] ?? DecodeString(531, 11533, 0);
        }
        
        public static string Zd() {
            return CoreStringTable.stringCache[532] ?? DecodeString(532, 11533, 0);
        }
        
        public static string Zl() {
            return CoreStringTable.stringCache[533] ?? DecodeString(533, 11533, 0);
        }
        
        public static string Zw() {
            return CoreStringTable.stringCache[534] ?? DecodeString(534, 11533, 0);
        }
        
        public static string Zx() {
            return CoreStringTable.stringCache[535] ?? DecodeString(535, 11533, 0);
        }
        
        public static string Zy() {
            return CoreStringTable.stringCache[536] ?? DecodeString(536, 11533, 0);
        }
        
        /// <summary>
        /// ID 537, the last two-letter name before aCS; the next ID is 538.
        /// </summary>
        public static string Zz() {
            return CoreStringTable.stringCache[537] ?? DecodeString(537, 11533, 0);
        }
        
        /// <summary>
        /// aCS is the first three-letter name, yet its ID simply continues at 538; name length
        /// plays no part in the numbering.
        /// </summary>
        public static string aCS() {
            return CoreStringTable.stringCache[538] ?? DecodeString(538, 11533, 0);
        }
        
        public static string aCY() {
            return CoreStringTable.stringCache[539] ?? DecodeString(539, 11533, 0);
        }
        
        public static string aCZ() {
            return CoreStringTable.stringCache[540] ?? DecodeString(540, 11533, 0);
        }
        
        public static string aCy() {
            return CoreStringTable.stringCache[541] ?? DecodeString(541, 11533, 0);
        }
        
        public static string aCz() {
            return CoreStringTable.stringCache[542] ?? DecodeString(542, 11533, 0);
        }
        
        /// <summary>
        /// Slot 543. aDA sorts after aCz because D follows C, and the IDs follow the same order.
        /// </summary>
        public static string aDA() {
            return CoreStringTable.stringCache[543] ?? DecodeString(543, 11533, 0);
        }
        
        public static string aDB() {
            return CoreStringTable.stringCache[544] ?? DecodeString(544, 11533, 0);
        }
        
        public static string aDD() {
            return CoreStringTable.stringCache[545] ?? DecodeString(545, 11533, 0);
        }
        
        public static string aDa() {
            return CoreStringTable.stringCache[546] ?? DecodeString(546, 11533, 0);
        }
        
        public static string aDb() {
            return CoreStringTable.stringCache[547] ?? DecodeString(547, 11533, 0);
        }
        
        /// <summary>
        /// ID 548. aEV, aEW, aEu and aEv hold 548 to 551.
        /// </summary>
        public static string aEV() {
            return CoreStringTable.stringCache[548] ?? DecodeString(548, 11533, 0);
        }
        
        public static string aEW() {
            return CoreStringTable.stringCache[549] ?? DecodeString(549, 11533, 0);
        }
        
        public static string aEu() {
            return CoreStringTable.stringCache[550] ?? DecodeString(550, 11533, 0);
        }
        
        public static string aEv() {
            return CoreStringTable.stringCache[551] ?? DecodeString(551, 11533, 0);
        }
        
        /// <summary>
        /// Opens the acA–acz run, IDs 552 to 603, 52 accessors in a row.
        /// </summary>
        public static string acA() {
            return CoreStringTable.stringCache[552] ?? DecodeString(552, 11533, 0);
        }
        
        public static string acB() {
            return CoreStringTable.stringCache[553] ?? DecodeString(553, 11533, 0);
        }
        
        public static string acC() {
            return CoreStringTable.stringCache[554] ?? DecodeString(554, 11533, 0);
        }
        
        public static string acD() {
            return CoreStringTable.stringCache[555] ?? DecodeString(555, 11533, 0);
        }
        
        public static string acE() {
            return CoreStringTable.stringCache[556] ?? DecodeString(556, 11533, 0);
        }
        
        /// <summary>
        /// Slot 557, five after acA's 552.
        /// </summary>
        public static string acF() {
            return CoreStringTable.stringCache[557] ?? DecodeString(557, 11533, 0);
        }
        
        public static string acG() {
            return CoreStringTable.stringCache[558] ?? DecodeString(558, 11533, 0);
        }
        
        public static string acH() {
            return CoreStringTable.stringCache[559] ?? DecodeString(559, 11533, 0);
        }
        
        public static string acI() {
            return CoreStringTable.stringCache[560] ?? DecodeString(560, 11533, 0);
        }
        
        public static string acJ() {
            return CoreStringTable.stringCache[561] ?? DecodeString(561, 11533, 0);
        }
        
        /// <summary>
        /// ID 562. The method's result for this ID depends only on slot 562 and, when it is null,
        /// on DecodeString.
        /// </summary>
        public static string acK() {
            return CoreStringTable.stringCache[562] ?? DecodeString(562, 11533, 0);
        }
        
        public static string acL() {
            return CoreStringTable.stringCache[563] ?? DecodeString(563, 11533, 0);
        }
        
        public static string acM() {
            return CoreStringTable.stringCache[564] ?? DecodeString(564, 11533, 0);
        }
        
        public static string acN() {
            return CoreStringTable.stringCache[565] ?? DecodeString(565, 11533, 0);
        }
        
        public static string acO() {
            return CoreStringTable.stringCache[566] ?? DecodeString(566, 11533, 0);
        }
        
        /// <summary>
        /// Reads slot 567; this index and the DecodeString argument must change together if ever
        /// changed.
        /// </summary>
        public static string acP() {
            return CoreStringTable.stringCache[567] ?? DecodeString(567, 11533, 0);
        }
        
        public static string acQ() {
            return CoreStringTable.stringCache[568] ?? DecodeString(568, 11533, 0);
        }
        
        public static string acR() {
            return CoreStringTable.stringCache[569] ?? DecodeString(569, 11533, 0);
        }
        
        public static string acS() {
            return CoreStringTable.stringCache[570] ?? DecodeString(570, 11533, 0);
        }
        
        public static string acT() {
            return CoreStringTable.stringCache[571] ?? DecodeString(571, 11533, 0);
        }
        
        /// <summary>
        /// ID 572, 20 places into the ac run.
        /// </summary>
        public static string acU() {
            return CoreStringTable.stringCache[572] ?? DecodeString(572, 11533, 0);
        }
        
        public static string acV() {
            return CoreStringTable.stringCache[573] ?? DecodeString(573, 11533, 0);
        }
        
        public static string acW() {
            return CoreStringTable.stringCache[574] ?? DecodeString(574, 11533, 0);
        }
        
        public static string acX() {
            return CoreStringTable.stringCache[575] ?? DecodeString(575, 11533, 0);
        }
        
        public static string acY() {
            return CoreStringTable.stringCache[576] ?? DecodeString(576, 11533, 0);
        }
        
        /// <summary>
        /// Slot 577 is the last upper-case third letter in the ac run; aca at 578 starts the
        /// lower-case half.
        /// </summary>
        public static string acZ() {
            return CoreStringTable.stringCache[577] ?? DecodeString(577, 11533, 0);
        }
        
        public static string aca() {
            return CoreStringTable.stringCache[578] ?? DecodeString(578, 11533, 0);
        }
        
        public static string acb() {
            return CoreStringTable.stringCache[579] ?? DecodeString(579, 11533, 0);
        }
        
        public static string acc() {
            return CoreStringTable.stringCache[580] ?? DecodeString(580, 11533, 0);
        }
        
        public static string acd() {
            return CoreStringTable.stringCache[581] ?? DecodeString(581, 11533, 0);
        }
        
        /// <summary>
        /// ID 582. A concurrent first call for this ID from another thread may call DecodeString at
        /// the same time as this one.
        /// </summary>
        public static string ace() {
            return CoreStringTable.stringCache[582] ?? DecodeString(582, 11533, 0);
        }
        
        public static string acf() {
            return CoreStringTable.stringCache[583] ?? DecodeString(583, 11533, 0);
        }
        
        public static string acg() {
            return CoreStringTable.stringCache[584] ?? DecodeString(584, 11533, 0);
        }
        
        public static string ach() {
            return CoreStringTable.stringCache[585] ?? DecodeString(585, 11533, 0);
        }
        
        public static string aci() {
            return CoreStringTable.stringCache[586] ?? DecodeString(586, 11533, 0);
        }
        
        /// <summary>
        /// Slot 587. The constant 11533 here matches the byte-array length set in the static
        /// constructor.
        /// </summary>
        public static string acj() {
            return CoreStringTable.stringCache[587] ?? DecodeString(587, 11533, 0);
        }
        
        public static string ack() {
            return CoreStringTable.stringCache[588] ?? DecodeString(588, 11533, 0);
        }
        
        public static string acl() {
            return CoreStringTable.stringCache[589] ?? DecodeString(589, 11533, 0);
        }
        
        public static string acm() {
            return CoreStringTable.stringCache[590] ?? DecodeString(590, 11533, 0);
        }
        
        public static string acn() {
            return CoreStringTable.stringCache[591] ?? DecodeString(591, 11533, 0);
        }
        
        /// <summary>
        /// ID 592, 238 places after DV's 354.
        /// </summary>
        public static string aco() {
            return CoreStringTable.stringCache[592] ?? DecodeString(592, 11533, 0);
        }
        
        public static string acp() {
            return CoreStringTable.stringCache[593] ?? DecodeString(593, 11533, 0);
        }
        
        public static string acq() {
            return CoreStringTable.stringCache[594] ?? DecodeString(594, 11533, 0);
        }
        
        public static string acr() {
            return CoreStringTable.stringCache[595] ?? DecodeString(595, 11533, 0);
        }
        
        public static string acs() {
            return CoreStringTable.stringCache[596] ?? DecodeString(596, 11533, 0);
        }
        
        /// <summary>
        /// Reads slot 597, six before the end of the ac run at acz.
        /// </summary>
        public static string act() {
            return CoreStringTable.stringCache[597] ?? DecodeString(597, 11533, 0);
        }
        
        public static string acu() {
            return CoreStringTable.stringCache[598] ?? DecodeString(598, 11533, 0);
        }
        
        public static string acv() {
            return CoreStringTable.stringCache[599] ?? DecodeString(599, 11533, 0);
        }
        
        public static string acw() {
            return CoreStringTable.stringCache[600] ?? DecodeString(600, 11533, 0);
        }
        
        public static string acx() {
            return CoreStringTable.stringCache[601] ?? DecodeString(601, 11533, 0);
        }
        
        public static string acy() {
            return CoreStringTable.stringCache[602] ?? DecodeString(602, 11533, 0);
        }
        
        /// <summary>
        /// ID 603 closes the ac run; adG follows at 604.
        /// </summary>
        public static string acz() {
            return CoreStringTable.stringCache[603] ?? DecodeString(603, 11533, 0);
        }
        
        /// <summary>
        /// Slot 604. adG through adL hold 604 to 609, and adg through adl hold 610 to 615.
        /// </summary>
        public static string adG() {
            return CoreStringTable.stringCache[604] ?? DecodeString(604, 11533, 0);
        }
        
        public static string adH() {
            return CoreStringTable.stringCache[605] ?? DecodeString(605, 11533, 0);
        }
        
        public static string adI() {
            return CoreStringTable.stringCache[606] ?? DecodeString(606, 11533, 0);
        }
        
        public static string adJ() {
            return CoreStringTable.stringCache[607] ?? DecodeString(607, 11533, 0);
        }
        
        public static string adK() {
            return CoreStringTable.stringCache[608] ?? DecodeString(608, 11533, 0);
        }
        
        public static string adL() {
            return CoreStringTable.stringCache[609] ?? DecodeString(609, 11533, 0);
        }
        
        /// <summary>
        /// ID 610. adg and adG (604) differ only in the case of the last letter.
        /// </summary>
        public static string adg() {
            return CoreStringTable.stringCache[610] ?? DecodeString(610, 11533, 0);
        }
        
        public static string adh() {
            return CoreStringTable.stringCache[611] ?? DecodeString(611, 11533, 0);
        }
        
        public static string adi() {
            return CoreStringTable.stringCache[612] ?? DecodeString(612, 11533, 0);
        }
        
        public static string adj() {
            return CoreStringTable.stringCache[613] ?? DecodeString(613, 11533, 0);
        }
        
        public static string adk() {
            return CoreStringTable.stringCache[614] ?? DecodeString(614, 11533, 0);
        }
        
        /// <summary>
        /// Slot 615 ends the three-letter names; dA below returns to two letters at 616.
        /// </summary>
        public static string adl() {
            return CoreStringTable.stringCache[615] ?? DecodeString(615, 11533, 0);
        }
        
        /// <summary>
        /// ID 616. dA through dL, da through dk, and dp hold 616 to 639.
        /// </summary>
        public static string dA() {
            return CoreStringTable.stringCache[616] ?? DecodeString(616, 11533, 0);
        }
        
        public static string dB() {
            return CoreStringTable.stringCache[617] ?? DecodeString(617, 11533, 0);
        }
        
        public static string dC() {
            return CoreStringTable.stringCache[618] ?? DecodeString(618, 11533, 0);
        }
        
        public static string dD() {
            return CoreStringTable.stringCache[619] ?? DecodeString(619, 11533, 0);
        }
        
        public static string dE() {
            return CoreStringTable.stringCache[620] ?? DecodeString(620, 11533, 0);
        }
        
        public static string dF() {
            return CoreStringTable.stringCache[621] ?? DecodeString(621, 11533, 0);
        }
        
        /// <summary>
        /// Reads slot 622. This method and the constant-named DG-style names above are unrelated
        /// apart from the shared pattern.
        /// </summary>
        public static string dG() {
            return CoreStringTable.stringCache[622] ?? DecodeString(622, 11533, 0);
        }
        
        public static string dH() {
            return CoreStringTable.stringCache[623] ?? DecodeString(623, 11533, 0);
        }
        
        public static string dI() {
            return CoreStringTable.stringCache[624] ?? DecodeString(624, 11533, 0);
        }
        
        public static string dJ() {
            return CoreStringTable.stringCache[625] ?? DecodeString(625, 11533, 0);
        }
        
        public static string dK() {
            return CoreStringTable.stringCache[626] ?? DecodeString(626, 11533, 0);
        }
        
        public static string dL() {
            return CoreStringTable.stringCache[627] ?? DecodeString(627, 11533, 0);
        }
        
        /// <summary>
        /// ID 628, twelve after dA at 616.
        /// </summary>
        public static string da() {
            return CoreStringTable.stringCache[628] ?? DecodeString(628, 11533, 0);
        }
        
        public static string db() {
            return CoreStringTable.stringCache[629] ?? DecodeString(629, 11533, 0);
        }
        
        public static string dc() {
            return CoreStringTable.stringCache[630] ?? DecodeString(630, 11533, 0);
        }
        
        public static string dd() {
            return CoreStringTable.stringCache[631] ?? DecodeString(631, 11533, 0);
        }
        
        public static string de() {
            return CoreStringTable.stringCache[632] ?? DecodeString(632, 11533, 0);
        }
        
        public static string df() {
            return CoreStringTable.stringCache[633] ?? DecodeString(633, 11533, 0);
        }
        
        /// <summary>
        /// Slot 634. The array index and the DecodeString ID are the same number, 634.
        /// </summary>
        public static string dg() {
            return CoreStringTable.stringCache[634] ?? DecodeString(634, 11533, 0);
        }
        
        public static string dh() {
            return CoreStringTable.stringCache[635] ?? DecodeString(635, 11533, 0);
        }
        
        public static string di() {
            return CoreStringTable.stringCache[636] ?? DecodeString(636, 11533, 0);
        }
        
        public static string dj() {
            return CoreStringTable.stringCache[637] ?? DecodeString(637, 11533, 0);
        }
        
        public static string dk() {
            return CoreStringTable.stringCache[638] ?? DecodeString(638, 11533, 0);
        }
        
        /// <summary>
        /// ID 639, the last d accessor; eN continues at 640.
        /// </summary>
        public static string dp() {
            return CoreStringTable.stringCache[639] ?? DecodeString(639, 11533, 0);
        }
        
        /// <summary>
        /// Slot 640. eN, eo, ep and eu take 640 to 643.
        /// </summary>
        public static string eN() {
            return CoreStringTable.stringCache[640] ?? DecodeString(640, 11533, 0);
        }
        
        public static string eo() {
            return CoreStringTable.stringCache[641] ?? DecodeString(641, 11533, 0);
        }
        
        public static string ep() {
            return CoreStringTable.stringCache[642] ?? DecodeString(642, 11533, 0);
        }
        
        public static string eu() {
            return CoreStringTable.stringCache[643] ?? DecodeString(643, 11533, 0);
        }
        
        /// <summary>
        /// ID 644. gT and gV are the only g names, holding 644 and 645.
        /// </summary>
        public static string gT() {
            return CoreStringTable.stringCache[644] ?? DecodeString(644, 11533, 0);
        }
        
        public static string gV() {
            return CoreStringTable.stringCache[645] ?? DecodeString(645, 11533, 0);
        }
        
        /// <summary>
        /// Reads slot 646. iI, ie, iw and ix take 646 to 649.
        /// </summary>
        public static string iI() {
            return CoreStringTable.stringCache[646] ?? DecodeString(646, 11533, 0);
        }
        
        public static string ie() {
            return CoreStringTable.stringCache[647] ?? DecodeString(647, 11533, 0);
        }
        
        public static string iw() {
            return CoreStringTable.stringCache[648] ?? DecodeString(648, 11533, 0);
        }
        
        public static string ix() {
            return CoreStringTable.stringCache[649] ?? DecodeString(649, 11533, 0);
        }
        
        /// <summary>
        /// ID 650. The j names run from jF at 650 to jx at 656.
        /// </summary>
        public static string jF() {
            return CoreStringTable.stringCache[650] ?? DecodeString(650, 11533, 0);
        }
        
        public static string jN() {
            return CoreStringTable.stringCache[651] ?? DecodeString(651, 11533, 0);
        }
        
        public static string jS() {
            return CoreStringTable.stringCache[652] ?? DecodeString(652, 11533, 0);
        }
        
        public static string jX() {
            return CoreStringTable.stringCache[653] ?? DecodeString(653, 11533, 0);
        }
        
        public static string jY() {
            return CoreStringTable.stringCache[654] ?? DecodeString(654, 11533, 0);
        }
        
        public static string jq() {
            return CoreStringTable.stringCache[655] ?? DecodeString(655, 11533, 0);
        }
        
        public static string jx() {
            return CoreStringTable.stringCache[656] ?? DecodeString(656, 11533, 0);
        }
        
        /// <summary>
        /// Slot 657. kN through kx hold 657 to 662.
        /// </summary>
        public static string kN() {
            return CoreStringTable.stringCache[657] ?? DecodeString(657, 11533, 0);
        }
        
        public static string kk() {
            return CoreStringTable.stringCache[658] ?? DecodeString(658, 11533, 0);
        }
        
        public static string km() {
            return CoreStringTable.stringCache[659] ?? DecodeString(659, 11533, 0);
        }
        
        public static string kn() {
            return CoreStringTable.stringCache[660] ?? DecodeString(660, 11533, 0);
        }
        
        public static string ks() {
            return CoreStringTable.stringCache[661] ?? DecodeString(661, 11533, 0);
        }
        
        public static string kx() {
            return CoreStringTable.stringCache[662] ?? DecodeString(662, 11533, 0);
        }
        
        /// <summary>
        /// ID 663. lK and lp hold 663 and 664 before the n run.
        /// </summary>
        public static string lK() {
            return CoreStringTable.stringCache[663] ?? DecodeString(663, 11533, 0);
        }
        
        public static string lp() {
            return CoreStringTable.stringCache[664] ?? DecodeString(664, 11533, 0);
        }
        
        /// <summary>
        /// Starts the n run, which spans IDs 665 to 715 from nA to nz, 51 accessors.
        /// </summary>
        public static string nA() {
            return CoreStringTable.stringCache[665] ?? DecodeString(665, 11533, 0);
        }
        
        public static string nB() {
            return CoreStringTable.stringCache[666] ?? DecodeString(666, 11533, 0);
        }
        
        public static string nC() {
            return CoreStringTable.stringCache[667] ?? DecodeString(667, 11533, 0);
        }
        
        public static string nD() {
            return CoreStringTable.stringCache[668] ?? DecodeString(668, 11533, 0);
        }
        
        public static string nE() {
            return CoreStringTable.stringCache[669] ?? DecodeString(669, 11533, 0);
        }
        
        public static string nF() {
            return CoreStringTable.stringCache[670] ?? DecodeString(670, 11533, 0);
        }
        
        public static string nG() {
            return CoreStringTable.stringCache[671] ?? DecodeString(671, 11533, 0);
        }
        
        /// <summary>
        /// Slot 672, seven after nA.
        /// </summary>
        public static string nH() {
            return CoreStringTable.stringCache[672] ?? DecodeString(672, 11533, 0);
        }
        
        public static string nI() {
            return CoreStringTable.stringCache[673] ?? DecodeString(673, 11533, 0);
        }
        
        public static string nJ() {
            return CoreStringTable.stringCache[674] ?? DecodeString(674, 11533, 0);
        }
        
        public static string nK() {
            return CoreStringTable.stringCache[675] ?? DecodeString(675, 11533, 0);
        }
        
        public static string nL() {
            return CoreStringTable.stringCache[676] ?? DecodeString(676, 11533, 0);
        }
        
        public static string nM() {
            return CoreStringTable.stringCache[677] ?? DecodeString(677, 11533, 0);
        }
        
        public static string nN() {
            return CoreStringTable.stringCache[678] ?? DecodeString(678, 11533, 0);
        }
        
        /// <summary>
        /// ID 679. Like the rest, a non-null cached entry here is returned without any DecodeString
        /// call.
        /// </summary>
        public static string nO() {
            return CoreStringTable.stringCache[679] ?? DecodeString(679, 11533, 0);
        }
        
        public static string nP() {
            return CoreStringTable.stringCache[680] ?? DecodeString(680, 11533, 0);
        }
        
        public static string nQ() {
            return CoreStringTable.stringCache[681] ?? DecodeString(681, 11533, 0);
        }
        
        public static string nR() {
            return CoreStringTable.stringCache[682] ?? DecodeString(682, 11533, 0);
        }
        
        public static string nS() {
            return CoreStringTable.stringCache[683] ?? DecodeString(683, 11533, 0);
        }
        
        /// <summary>
        /// Reads slot 684. nU follows nS directly, so IDs 683 and 684 are adjacent.
        /// </summary>
        public static string nU() {
            return CoreStringTable.stringCache[684] ?? DecodeString(684, 11533, 0);
        }
        
        public static string nV() {
            return CoreStringTable.stringCache[685] ?? DecodeString(685, 11533, 0);
        }
        
        public static string nW() {
            return CoreStringTable.stringCache[686] ?? DecodeString(686, 11533, 0);
        }
        
        public static string nX() {
            return CoreStringTable.stringCache[687] ?? DecodeString(687, 11533, 0);
        }
        
        public static string nY() {
            return CoreStringTable.stringCache[688] ?? DecodeString(688, 11533, 0);
        }
        
        public static string nZ() {
            return CoreStringTable.stringCache[689] ?? DecodeString(689, 11533, 0);
        }
        
        /// <summary>
        /// ID 690. na follows nZ at 689 because lower-case letters sort after upper-case ones.
        /// </summary>
        public static string na() {
            return CoreStringTable.stringCache[690] ?? DecodeString(690, 11533, 0);
        }
        
        public static string nb() {
            return CoreStringTable.stringCache[691] ?? DecodeString(691, 11533, 0);
        }
        
        public static string nc() {
            return CoreStringTable.stringCache[692] ?? DecodeString(692, 11533, 0);
        }
        
        public static string nd() {
            return CoreStringTable.stringCache[693] ?? DecodeString(693, 11533, 0);
        }
        
        public static string ne() {
            return CoreStringTable.stringCache[694] ?? DecodeString(694, 11533, 0);
        }
        
        public static string nf() {
            return CoreStringTable.stringCache[695] ?? DecodeString(695, 11533, 0);
        }
        
        public static string ng() {
            return CoreStringTable.stringCache[696] ?? DecodeString(696, 11533, 0);
        }
        
        /// <summary>
        /// Slot 697. A null slot sends 697 to DecodeString together with the same 11533 and 0 as
        /// every other accessor.
        /// </summary>
        public static string nh() {
            return CoreStringTable.stringCache[697] ?? DecodeString(697, 11533, 0);
        }
        
        public static string ni() {
            return CoreStringTable.stringCache[698] ?? DecodeString(698, 11533, 0);
        }
        
        public static string nj() {
            return CoreStringTable.stringCache[699] ?? DecodeString(699, 11533, 0);
        }
        
        public static string nk() {
            return CoreStringTable.stringCache[700] ?? DecodeString(700, 11533, 0);
        }
        
        public static string nl() {
            return CoreStringTable.stringCache[701] ?? DecodeString(701, 11533, 0);
        }
        
        public static string nm() {
            return CoreStringTable.stringCache[702] ?? DecodeString(702, 11533, 0);
        }
        
        public static string nn() {
            return CoreStringTable.stringCache[703] ?? DecodeString(703, 11533, 0);
        }
        
        /// <summary>
        /// ID 704. no is a valid identifier, being no C# keyword.
        /// </summary>
        public static string no() {
            return CoreStringTable.stringCache[704] ?? DecodeString(704, 11533, 0);
        }
        
        public static string np() {
            return CoreStringTable.stringCache[705] ?? DecodeString(705, 11533, 0);
        }
        
        public static string nq() {
            return CoreStringTable.stringCache[706] ?? DecodeString(706, 11533, 0);
        }
        
        public static string nr() {
            return CoreStringTable.stringCache[707] ?? DecodeString(707, 11533, 0);
        }
        
        public static string ns() {
            return CoreStringTable.stringCache[708] ?? DecodeString(708, 11533, 0);
        }
        
        public static string nt() {
            return CoreStringTable.stringCache[709] ?? DecodeString(709, 11533, 0);
        }
        
        public static string nu() {
            return CoreStringTable.stringCache[710] ?? DecodeString(710, 11533, 0);
        }
        
        /// <summary>
        /// Reads slot 711, four before the n run ends at 715.
        /// </summary>
        public static string nv() {
            return CoreStringTable.stringCache[711] ?? DecodeString(711, 11533, 0);
        }
        
        public static string nw() {
            return CoreStringTable.stringCache[712] ?? DecodeString(712, 11533, 0);
        }
        
        public static string nx() {
            return CoreStringTable.stringCache[713] ?? DecodeString(713, 11533, 0);
        }
        
        public static string ny() {
            return CoreStringTable.stringCache[714] ?? DecodeString(714, 11533, 0);
        }
        
        public static string nz() {
            return CoreStringTable.stringCache[715] ?? DecodeString(715, 11533, 0);
        }
        
        /// <summary>
        /// ID 716 begins the o names, which run to oz at 751.
        /// </summary>
        public static string oG() {
            return CoreStringTable.stringCache[716] ?? DecodeString(716, 11533, 0);
        }
        
        public static string oH() {
            return CoreStringTable.stringCache[717] ?? DecodeString(717, 11533, 0);
        }
        
        public static string oJ() {
            return CoreStringTable.stringCache[718] ?? DecodeString(718, 11533, 0);
        }
        
        public static string oK() {
            return CoreStringTable.stringCache[719] ?? DecodeString(719, 11533, 0);
        }
        
        public static string oL() {
            return CoreStringTable.stringCache[720] ?? DecodeString(720, 11533, 0);
        }
        
        public static string oM() {
            return CoreStringTable.stringCache[721] ?? DecodeString(721, 11533, 0);
        }
        
        public static string oN() {
            return CoreStringTable.stringCache[722] ?? DecodeString(722, 11533, 0);
        }
        
        /// <summary>
        /// Slot 723. oO and oP (724) continue the upper-case o names.
        /// </summary>
        public static string oO() {
            return CoreStringTable.stringCache[723] ?? DecodeString(723, 11533, 0);
        }
        
        public static string oP() {
            return CoreStringTable.stringCache[724] ?? DecodeString(724, 11533, 0);
        }
        
        public static string oQ() {
            return CoreStringTable.stringCache[725] ?? DecodeString(725, 11533, 0);
        }
        
        public static string oR() {
            return CoreStringTable.stringCache[726] ?? DecodeString(726, 11533, 0);
        }
        
        public static string oS() {
            return CoreStringTable.stringCache[727] ?? DecodeString(727, 11533, 0);
        }
        
        public static string oT() {
            return CoreStringTable.stringCache[728] ?? DecodeString(728, 11533, 0);
        }
        
        public static string oU() {
            return CoreStringTable.stringCache[729] ?? DecodeString(729, 11533, 0);
        }
        
        /// <summary>
        /// ID 730, fourteen after oG at 716.
        /// </summary>
        public static string oV() {
            return CoreStringTable.stringCache[730] ?? DecodeString(730, 11533, 0);
        }
        
        public static string oW() {
            return CoreStringTable.stringCache[731] ?? DecodeString(731, 11533, 0);
        }
        
        public static string oX() {
            return CoreStringTable.stringCache[732] ?? DecodeString(732, 11533, 0);
        }
        
        public static string oY() {
            return CoreStringTable.stringCache[733] ?? DecodeString(733, 11533, 0);
        }
        
        public static string oZ() {
            return CoreStringTable.stringCache[734] ?? DecodeString(734, 11533, 0);
        }
        
        /// <summary>
        /// Slot 735. og follows oZ at 734 in ordinal order.
        /// </summary>
        public static string og() {
            return CoreStringTable.stringCache[735] ?? DecodeString(735, 11533, 0);
        }
        
        public static string ok() {
            return CoreStringTable.stringCache[736] ?? DecodeString(736, 11533, 0);
        }
        
        public static string ol() {
            return CoreStringTable.stringCache[737] ?? DecodeString(737, 11533, 0);
        }
        
        public static string om() {
            return CoreStringTable.stringCache[738] ?? DecodeString(738, 11533, 0);
        }
        
        /// <summary>
        /// ID 739. on is a contextual keyword only inside query expressions, so it needs no @ as a
        /// method name.
        /// </summary>
        public static string on() {
            return CoreStringTable.stringCache[739] ?? DecodeString(739, 11533, 0);
        }
        
        public static string oo() {
            return CoreStringTable.stringCache[740] ?? DecodeString(740, 11533, 0);
        }
        
        public static string op() {
            return CoreStringTable.stringCache[741] ?? DecodeString(741, 11533, 0);
        }
        
        public static string oq() {
            return CoreStringTable.stringCache[742] ?? DecodeString(742, 11533, 0);
        }
        
        /// <summary>
        /// The @ marks a verbatim identifier, letting or, a contextual keyword in patterns, serve
        /// as this method's name; it reads slot 743.
        /// </summary>
        public static string @or() {
            return CoreStringTable.stringCache[743] ?? DecodeString(743, 11533, 0);
        }
        
        public static string os() {
            return CoreStringTable.stringCache[744] ?? DecodeString(744, 11533, 0);
        }
        
        public static string ot() {
            return CoreStringTable.stringCache[745] ?? DecodeString(745, 11533, 0);
        }
        
        public static string ou() {
            return CoreStringTable.stringCache[746] ?? DecodeString(746, 11533, 0);
        }
        
        public static string ov() {
            return CoreStringTable.stringCache[747] ?? DecodeString(747, 11533, 0);
        }
        
        public static string ow() {
            return CoreStringTable.stringCache[748] ?? DecodeString(748, 11533, 0);
        }
        
        public static string ox() {
            return CoreStringTable.stringCache[749] ?? DecodeString(749, 11533, 0);
        }
        
        public static string oy() {
            return CoreStringTable.stringCache[750] ?? DecodeString(750, 11533, 0);
        }
        
        public static string oz() {
            return CoreStringTable.stringCache[751] ?? DecodeString(751, 11533, 0);
        }
        
        /// <summary>
        /// Slot 752. py sits alone between the o run and rL at 753.
        /// </summary>
        public static string py() {
            return CoreStringTable.stringCache[752] ?? DecodeString(752, 11533, 0);
        }
        
        public static string rL() {
            return CoreStringTable.stringCache[753] ?? DecodeString(753, 11533, 0);
        }
        
        public static string rm() {
            return CoreStringTable.stringCache[754] ?? DecodeString(754, 11533, 0);
        }
        
        public static string rt() {
            return CoreStringTable.stringCache[755] ?? DecodeString(755, 11533, 0);
        }
        
        /// <summary>
        /// ID 756. sA sits alone between the r names and the t run.
        /// </summary>
        public static string sA() {
            return CoreStringTable.stringCache[756] ?? DecodeString(756, 11533, 0);
        }
        
        /// <summary>
        /// Slot 757 begins the t run, which continues through tt at 788.
        /// </summary>
        public static string tA() {
            return CoreStringTable.stringCache[757] ?? DecodeString(757, 11533, 0);
        }
        
        public static string tB() {
            return CoreStringTable.stringCache[758] ?? DecodeString(758, 11533, 0);
        }
        
        public static string tC() {
            return CoreStringTable.stringCache[759] ?? DecodeString(759, 11533, 0);
        }
        
        public static string tD() {
            return CoreStringTable.stringCache[760] ?? DecodeString(760, 11533, 0);
        }
        
        public static string tE() {
            return CoreStringTable.stringCache[761] ?? DecodeString(761, 11533, 0);
        }
        
        public static string tF() {
            return CoreStringTable.stringCache[762] ?? DecodeString(762, 11533, 0);
        }
        
        public static string tG() {
            return CoreStringTable.stringCache[763] ?? DecodeString(763, 11533, 0);
        }
        
        public static string tH() {
            return CoreStringTable.stringCache[764] ?? DecodeString(764, 11533, 0);
        }
        
        /// <summary>
        /// ID 765, eight after tA.
        /// </summary>
        public static string tI() {
            return CoreStringTable.stringCache[765] ?? DecodeString(765, 11533, 0);
        }
        
        public static string tJ() {
            return CoreStringTable.stringCache[766] ?? DecodeString(766, 11533, 0);
        }
        
        public static string tK() {
            return CoreStringTable.stringCache[767] ?? DecodeString(767, 11533, 0);
        }
        
        public static string tL() {
            return CoreStringTable.stringCache[768] ?? DecodeString(768, 11533, 0);
        }
        
        public static string tM() {
            return CoreStringTable.stringCache[769] ?? DecodeString(769, 11533, 0);
        }
        
        public static string tP() {
            return CoreStringTable.stringCache[770] ?? DecodeString(770, 11533, 0);
        }
        
        /// <summary>
        /// Reads slot 771. tS follows tP, so IDs 770 and 771 are adjacent.
        /// </summary>
        public static string tS() {
            return CoreStringTable.stringCache[771] ?? DecodeString(771, 11533, 0);
        }
        
        public static string tT() {
            return CoreStringTable.stringCache[772] ?? DecodeString(772, 11533, 0);
        }
        
        public static string tU() {
            return CoreStringTable.stringCache[773] ?? DecodeString(773, 11533, 0);
        }
        
        public static string ta() {
            return CoreStringTable.stringCache[774] ?? DecodeString(774, 11533, 0);
        }
        
        public static string tb() {
            return CoreStringTable.stringCache[775] ?? DecodeString(775, 11533, 0);
        }
        
        public static string tc() {
            return CoreStringTable.stringCache[776] ?? DecodeString(776, 11533, 0);
        }
        
        /// <summary>
        /// ID 777. The two literals in the body must both read 777 for lookup and fallback to
        /// match.
        /// </summary>
        public static string td() {
            return CoreStringTable.stringCache[777] ?? DecodeString(777, 11533, 0);
        }
        
        public static string te() {
            return CoreStringTable.stringCache[778] ?? DecodeString(778, 11533, 0);
        }
        
        public static string tf() {
            return CoreStringTable.stringCache[779] ?? DecodeString(779, 11533, 0);
        }
        
        public static string tg() {
            return CoreStringTable.stringCache[780] ?? DecodeString(780, 11533, 0);
        }
        
        public static string th() {
            return CoreStringTable.stringCache[781] ?? DecodeString(781, 11533, 0);
        }
        
        public static string ti() {
            return CoreStringTable.stringCache[782] ?? DecodeString(782, 11533, 0);
        }
        
        /// <summary>
        /// Slot 783. A cached non-null entry short-circuits the ?? and skips DecodeString.
        /// </summary>
        public static string tj() {
            return CoreStringTable.stringCache[783] ?? DecodeString(783, 11533, 0);
        }
        
        public static string tk() {
            return CoreStringTable.stringCache[784] ?? DecodeString(784, 11533, 0);
        }
        
        public static string tl() {
            return CoreStringTable.stringCache[785] ?? DecodeString(785, 11533, 0);
        }
        
        public static string tm() {
            return CoreStringTable.stringCache[786] ?? DecodeString(786, 11533, 0);
        }
        
        public static string ts() {
            return CoreStringTable.stringCache[787] ?? DecodeString(787, 11533, 0);
        }
        
        /// <summary>
        /// ID 788 closes the t run; uH continues at 789.
        /// </summary>
        public static string tt() {
            return CoreStringTable.stringCache[788] ?? DecodeString(788, 11533, 0);
        }
        
        /// <summary>
        /// Slot 789 begins the u run, which ends at uz, 817.
        /// </summary>
        public static string uH() {
            return CoreStringTable.stringCache[789] ?? DecodeString(789, 11533, 0);
        }
        
        public static string uM() {
            return CoreStringTable.stringCache[790] ?? DecodeString(790, 11533, 0);
        }
        
        public static string uN() {
            return CoreStringTable.stringCache[791] ?? DecodeString(791, 11533, 0);
        }
        
        public static string uO() {
            return CoreStringTable.stringCache[792] ?? DecodeString(792, 11533, 0);
        }
        
        public static string uP() {
            return CoreStringTable.stringCache[793] ?? DecodeString(793, 11533, 0);
        }
        
        public static string uQ() {
            return CoreStringTable.stringCache[794] ?? DecodeString(794, 11533, 0);
        }
        
        public static string uR() {
            return CoreStringTable.stringCache[795] ?? DecodeString(795, 11533, 0);
        }
        
        /// <summary>
        /// ID 796. uS sits among uM through uZ, which hold 790 to 803.
        /// </summary>
        public static string uS() {
            return CoreStringTable.stringCache[796] ?? DecodeString(796, 11533, 0);
        }
        
        public static string uT() {
            return CoreStringTable.stringCache[797] ?? DecodeString(797, 11533, 0);
        }
        
        public static string uU() {
            return CoreStringTable.stringCache[798] ?? DecodeString(798, 11533, 0);
        }
        
        public static string uV() {
            return CoreStringTable.stringCache[799] ?? DecodeString(799, 11533, 0);
        }
        
        public static string uW() {
            return CoreStringTable.stringCache[800] ?? DecodeString(800, 11533, 0);
        }
        
        public static string uX() {
            return CoreStringTable.stringCache[801] ?? DecodeString(801, 11533, 0);
        }
        
        public static string uY() {
            return CoreStringTable.stringCache[802] ?? DecodeString(802, 11533, 0);
        }
        
        public static string uZ() {
            return CoreStringTable.stringCache[803] ?? DecodeString(803, 11533, 0);
        }
        
        /// <summary>
        /// Reads slot 804. um starts the lower-case half of the u run.
        /// </summary>
        public static string um() {
            return CoreStringTable.stringCache[804] ?? DecodeString(804, 11533, 0);
        }
        
        public static string un() {
            return CoreStringTable.stringCache[805] ?? DecodeString(805, 11533, 0);
        }
        
        public static string uo() {
            return CoreStringTable.stringCache[806] ?? DecodeString(806, 11533, 0);
        }
        
        public static string up() {
            return CoreStringTable.stringCache[807] ?? DecodeString(807, 11533, 0);
        }
        
        public static string uq() {
            return CoreStringTable.stringCache[808] ?? DecodeString(808, 11533, 0);
        }
        
        public static string ur() {
            return CoreStringTable.stringCache[809] ?? DecodeString(809, 11533, 0);
        }
        
        /// <summary>
        /// ID 810, six after um at 804.
        /// </summary>
        public static string us() {
            return CoreStringTable.stringCache[810] ?? DecodeString(810, 11533, 0);
        }
        
        public static string ut() {
            return CoreStringTable.stringCache[811] ?? DecodeString(811, 11533, 0);
        }
        
        public static string uu() {
            return CoreStringTable.stringCache[812] ?? DecodeString(812, 11533, 0);
        }
        
        public static string uv() {
            return CoreStringTable.stringCache[813] ?? DecodeString(813, 11533, 0);
        }
        
        public static string uw() {
            return CoreStringTable.stringCache[814] ?? DecodeString(814, 11533, 0);
        }
        
        public static string ux() {
            return CoreStringTable.stringCache[815] ?? DecodeString(815, 11533, 0);
        }
        
        public static string uy() {
            return CoreStringTable.stringCache[816] ?? DecodeString(816, 11533, 0);
        }
        
        /// <summary>
        /// Slot 817 closes the u run; wA continues at 818.
        /// </summary>
        public static string uz() {
            return CoreStringTable.stringCache[817] ?? DecodeString(817, 11533, 0);
        }
        
        /// <summary>
        /// ID 818 begins the w run, which ends at ww, 863.
        /// </summary>
        public static string wA() {
            return CoreStringTable.stringCache[818] ?? DecodeString(818, 11533, 0);
        }
        
        public static string wB() {
            return CoreStringTable.stringCache[819] ?? DecodeString(819, 11533, 0);
        }
        
        public static string wC() {
            return CoreStringTable.stringCache[820] ?? DecodeString(820, 11533, 0);
        }
        
        public static string wD() {
            return CoreStringTable.stringCache[821] ?? DecodeString(821, 11533, 0);
        }
        
        public static string wE() {
            return CoreStringTable.stringCache[822] ?? DecodeString(822, 11533, 0);
        }
        
        public static string wF() {
            return CoreStringTable.stringCache[823] ?? DecodeString(823, 11533, 0);
        }
        
        public static string wG() {
            return CoreStringTable.stringCache[824] ?? DecodeString(824, 11533, 0);
        }
        
        /// <summary>
        /// Reads slot 825, seven after wA.
        /// </summary>
        public static string wH() {
            return CoreStringTable.stringCache[825] ?? DecodeString(825, 11533, 0);
        }
        
        public static string wI() {
            return CoreStringTable.stringCache[826] ?? DecodeString(826, 11533, 0);
        }
        
        public static string wJ() {
            return CoreStringTable.stringCache[827] ?? DecodeString(827, 11533, 0);
        }
        
        public static string wK() {
            return CoreStringTable.stringCache[828] ?? DecodeString(828, 11533, 0);
        }
        
        public static string wL() {
            return CoreStringTable.stringCache[829] ?? DecodeString(829, 11533, 0);
        }
        
        public static string wM() {
            return CoreStringTable.stringCache[830] ?? DecodeString(830, 11533, 0);
        }
        
        public static string wN() {
            return CoreStringTable.stringCache[831] ?? DecodeString(831, 11533, 0);
        }
        
        /// <summary>
        /// ID 832. The method reads slot 832 on every call; nothing else selects the slot.
        /// </summary>
        public static string wO() {
            return CoreStringTable.stringCache[832] ?? DecodeString(832, 11533, 0);
        }
        
        public static string wP() {
            return CoreStringTable.stringCache[833] ?? DecodeString(833, 11533, 0);
        }
        
        public static string wQ() {
            return CoreStringTable.stringCache[834] ?? DecodeString(834, 11533, 0);
        }
        
        public static string wR() {
            return CoreStringTable.stringCache[835] ?? DecodeString(835, 11533, 0);
        }
        
        public static string wS() {
            return CoreStringTable.stringCache[836] ?? DecodeString(836, 11533, 0);
        }
        
        public static string wT() {
            return CoreStringTable.stringCache[837] ?? DecodeString(837, 11533, 0);
        }
        
        public static string wU() {
            return CoreStringTable.stringCache[838] ?? DecodeString(838, 11533, 0);
        }
        
        public static string wV() {
            return CoreStringTable.stringCache[839] ?? DecodeString(839, 11533, 0);
        }
        
        /// <summary>
        /// Slot 840 ends the upper-case w names; wa follows at 841.
        /// </summary>
        public static string wW() {
            return CoreStringTable.stringCache[840] ?? DecodeString(840, 11533, 0);
        }
        
        /// <summary>
        /// ID 841. wa and wA (818) differ only in case, 23 IDs apart.
        /// </summary>
        public static string wa() {
            return CoreStringTable.stringCache[841] ?? DecodeString(841, 11533, 0);
        }
        
        public static string wb() {
            return CoreStringTable.stringCache[842] ?? DecodeString(842, 11533, 0);
        }
        
        public static string wc() {
            return CoreStringTable.stringCache[843] ?? DecodeString(843, 11533, 0);
        }
        
        public static string wd() {
            return CoreStringTable.stringCache[844] ?? DecodeString(844, 11533, 0);
        }
        
        public static string we() {
            return CoreStringTable.stringCache[845] ?? DecodeString(845, 11533, 0);
        }
        
        public static string wf() {
            return CoreStringTable.stringCache[846] ?? DecodeString(846, 11533, 0);
        }
        
        /// <summary>
        /// Reads slot 847. DecodeString receives the ID, the block length 11533 and 0, in that
        /// order.
        /// </summary>
        public static string wg() {
            return CoreStringTable.stringCache[847] ?? DecodeString(847, 11533, 0);
        }
        
        public static string wh() {
            return CoreStringTable.stringCache[848] ?? DecodeString(848, 11533, 0);
        }
        
        public static string wi() {
            return CoreStringTable.stringCache[849] ?? DecodeString(849, 11533, 0);
        }
        
        public static string wj() {
            return CoreStringTable.stringCache[850] ?? DecodeString(850, 11533, 0);
        }
        
        public static string wk() {
            return CoreStringTable.stringCache[851] ?? DecodeString(851, 11533, 0);
        }
        
        public static string wl() {
            return CoreStringTable.stringCache[852] ?? DecodeString(852, 11533, 0);
        }
        
        public static string wm() {
            return CoreStringTable.stringCache[853] ?? DecodeString(853, 11533, 0);
        }
        
        /// <summary>
        /// ID 854. Each accessor in the w run maps to its own ID, with none repeated.
        /// </summary>
        public static string wn() {
            return CoreStringTable.stringCache[854] ?? DecodeString(854, 11533, 0);
        }
        
        public static string wo() {
            return CoreStringTable.stringCache[855] ?? DecodeString(855, 11533, 0);
        }
        
        public static string wp() {
            return CoreStringTable.stringCache[856] ?? DecodeString(856, 11533, 0);
        }
        
        public static string wq() {
            return CoreStringTable.stringCache[857] ?? DecodeString(857, 11533, 0);
        }
        
        public static string wr() {
            return CoreStringTable.stringCache[858] ?? DecodeString(858, 11533, 0);
        }
        
        public static string ws() {
            return CoreStringTable.stringCache[859] ?? DecodeString(859, 11533, 0);
        }
        
        public static string wt() {
            return CoreStringTable.stringCache[860] ?? DecodeString(860, 11533, 0);
        }
        
        public static string wu() {
            return CoreStringTable.stringCache[861] ?? DecodeString(861, 11533, 0);
        }
        
        public static string wv() {
            return CoreStringTable.stringCache[862] ?? DecodeString(862, 11533, 0);
        }
        
        /// <summary>
        /// Slot 863 closes the w run; zA starts the last run at 864.
        /// </summary>
        public static string ww() {
            return CoreStringTable.stringCache[863] ?? DecodeString(863, 11533, 0);
        }
        
        /// <summary>
        /// ID 864 begins the z run, which ends the class at zq, 898.
        /// </summary>
        public static string zA() {
            return CoreStringTable.stringCache[864] ?? DecodeString(864, 11533, 0);
        }
        
        public static string zB() {
            return CoreStringTable.stringCache[865] ?? DecodeString(865, 11533, 0);
        }
        
        public static string zC() {
            return CoreStringTable.stringCache[866] ?? DecodeString(866, 11533, 0);
        }
        
        public static string zD() {
            return CoreStringTable.stringCache[867] ?? DecodeString(867, 11533, 0);
        }
        
        public static string zE() {
            return CoreStringTable.stringCache[868] ?? DecodeString(868, 11533, 0);
        }
        
        public static string zF() {
            return CoreStringTable.stringCache[869] ?? DecodeString(869, 11533, 0);
        }
        
        public static string zG() {
            return CoreStringTable.stringCache[870] ?? DecodeString(870, 11533, 0);
        }
        
        /// <summary>
        /// Reads slot 871, seven into the z run.
        /// </summary>
        public static string zH() {
            return CoreStringTable.stringCache[871] ?? DecodeString(871, 11533, 0);
        }
        
        public static string zI() {
            return CoreStringTable.stringCache[872] ?? DecodeString(872, 11533, 0);
        }
        
        public static string zJ() {
            return CoreStringTable.stringCache[873] ?? DecodeString(873, 11533, 0);
        }
        
        public static string zK() {
            return CoreStringTable.stringCache[874] ?? DecodeString(874, 11533, 0);
        }
        
        public static string zL() {
            return CoreStringTable.stringCache[875] ?? DecodeString(875, 11533, 0);
        }
        
        public static string zM() {
            return CoreStringTable.stringCache[876] ?? DecodeString(876, 11533, 0);
        }
        
        public static string zN() {
            return CoreStringTable.stringCache[877] ?? DecodeString(877, 11533, 0);
        }
        
        /// <summary>
        /// ID 878. zA through zR hold 864 to 881.
        /// </summary>
        public static string zO() {
            return CoreStringTable.stringCache[878] ?? DecodeString(878, 11533, 0);
        }
        
        public static string zP() {
            return CoreStringTable.stringCache[879] ?? DecodeString(879, 11533, 0);
        }
        
        public static string zQ() {
            return CoreStringTable.stringCache[880] ?? DecodeString(880, 11533, 0);
        }
        
        public static string zR() {
            return CoreStringTable.stringCache[881] ?? DecodeString(881, 11533, 0);
        }
        
        /// <summary>
        /// Slot 882. za follows zR because lower-case letters sort after upper-case ones.
        /// </summary>
        public static string za() {
            return CoreStringTable.stringCache[882] ?? DecodeString(882, 11533, 0);
        }
        
        public static string zb() {
            return CoreStringTable.stringCache[883] ?? DecodeString(883, 11533, 0);
        }
        
        public static string zc() {
            return CoreStringTable.stringCache[884] ?? DecodeString(884, 11533, 0);
        }
        
        public static string zd() {
            return CoreStringTable.stringCache[885] ?? DecodeString(885, 11533, 0);
        }
        
        public static string ze() {
            return CoreStringTable.stringCache[886] ?? DecodeString(886, 11533, 0);
        }
        
        public static string zf() {
            return CoreStringTable.stringCache[887] ?? DecodeString(887, 11533, 0);
        }
        
        /// <summary>
        /// ID 888, ten before the last ID, 898.
        /// </summary>
        public static string zg() {
            return CoreStringTable.stringCache[888] ?? DecodeString(888, 11533, 0);
        }
        
        public static string zh() {
            return CoreStringTable.stringCache[889] ?? DecodeString(889, 11533, 0);
        }
        
        public static string zi() {
            return CoreStringTable.stringCache[890] ?? DecodeString(890, 11533, 0);
        }
        
        public static string zj() {
            return CoreStringTable.stringCache[891] ?? DecodeString(891, 11533, 0);
        }
        
        public static string zk() {
            return CoreStringTable.stringCache[892] ?? DecodeString(892, 11533, 0);
        }
        
        public static string zl() {
            return CoreStringTable.stringCache[893] ?? DecodeString(893, 11533, 0);
        }
        
        /// <summary>
        /// Reads slot 894; four accessors, zn through zq, follow it.
        /// </summary>
        public static string zm() {
            return CoreStringTable.stringCache[894] ?? DecodeString(894, 11533, 0);
        }
        
        public static string zn() {
            return CoreStringTable.stringCache[895] ?? DecodeString(895, 11533, 0);
        }
        
        public static string zo() {
            return CoreStringTable.stringCache[896] ?? DecodeString(896, 11533, 0);
        }
        
        public static string zp() {
            return CoreStringTable.stringCache[897] ?? DecodeString(897, 11533, 0);
        }
        
        /// <summary>
        /// Slot 898 is the highest index the 899-slot cache allows, so zq is the last accessor that
        /// fits without resizing stringCache.
        /// </summary>
        public static string zq() {
            return CoreStringTable.stringCache[898] ?? DecodeString(898, 11533, 0);
        }
    }
}
