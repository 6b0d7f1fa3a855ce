/*
 * Builds the AutoCAD right-click menus for each object kind. A static item table tags every item
 * with the kinds it applies to, and WhatKind expands it per kind into ordered rows, each with an
 * optional visibility predicate. Start registers these rows once with the ObjectActions registry,
 * along with CurrentKind as the kind resolver. CurrentKind clears the shared State cache each time
 * it runs and then classifies the pickfirst selection. The predicates read the drawing through
 * short open/close transactions, and the cached readers store their answers in State so that
 * checks of the same state read the drawing once between clears. ItemsFor returns the same rows as
 * plain tuples for other callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Ixdavel.Acad.Ui
{
    /// <summary>Контекстные меню AutoCAD по типу объекта и их команды.</summary>
    public static class ContextMenus
    {
        /// <summary>
        /// Three (caption, command) pairs used as the Sub list of one ObjectItems entry. WhatKind
        /// turns each pair into its own row, renames it through SwapTitle and gates it through
        /// SectionShow. The parent entry's own caption and command never become a row.
        /// </summary>
        private static readonly (string Title, string Command)[] GroundSub =
        {
            (StringTable.cNr(), StringTable.BCQ()),
            (StringTable.cNS(), StringTable.BCq()),
            (StringTable.cnD(), StringTable.BCR()),
        };

        /// <summary>
        /// Plain literal captions exposed to other code in the assembly, unlike the string-table
        /// captions used elsewhere in this class.
        /// </summary>
        internal const string FeedConnectText = "Подключить к ТП…";
        internal const string FeedText = "Питание линии…";
        internal const string FeedPoleText = "Кабель от ТП в эту опору…";
        private const string Owner = "out";

        /// <summary>
        /// Section titles looked up by Group(i) with a raw group index; the seven entries cover
        /// indexes 0 to 6.
        /// </summary>
        private static readonly string[] GroupTitles =
        {
            StringTable.cnd(), StringTable.cnd(), StringTable.GetString57(), StringTable.GetString58(),
            StringTable.GetString59(), StringTable.GetString60(), StringTable.GetString61(),
        };

        /// <summary>
        /// Per lookup kind, the commands promoted to group 1 whatever their table group. WhatKind
        /// matches the key against its lookup kind, so a kind that borrows another kind's items
        /// also borrows that kind's list. WhatKind consumes a command from a copy of the list, so
        /// only its first matching entry is promoted.
        /// </summary>
        private static readonly Dictionary<string, string[]> FrequentOf = new()
        {
            [StringTable.aiV()] = new[] { StringTable.VT(), StringTable.WT(), StringTable.Wi(), StringTable.BTX() },
            [StringTable.Text1033()] = new[] { StringTable.ug(), StringTable.blr(), StringTable.yw(), StringTable.Vq() },
            [StringTable.aiF()] = new[] { StringTable.Sw(), StringTable.BEA(), StringTable.wG() },
            [StringTable.aif()] = new[] { StringTable.BEA() },
            [StringTable.GetString107()] = new[] { StringTable.BAq(), StringTable.BgC(), StringTable.Bfq(), StringTable.Bgz() },
            [StringTable.Bzr()] = new[] { StringTable.Bgz(), StringTable.bXu(), StringTable.Bhn() },
            [StringTable.cCS()] = new[] { StringTable.aRc(), StringTable.BAQ(), StringTable.aRz() },
            [StringTable.BsQ()] = new[] { StringTable.bHu(), StringTable.aRr(), StringTable.aRa() },
        };

        /// <summary>
        /// Commands that Rank always places last (rank 6), unless FrequentOf promotes them first.
        /// </summary>
        private static readonly HashSet<string> LookCommands = new()
        {
            StringTable.aoy(), StringTable.CfZ(), StringTable.aPG(), StringTable.WP(),
            StringTable.BbO(), StringTable.Bbo(),
        };

        /// <summary>
        /// Master item table. Each Item call gives the table group (0 to 5), caption, command, icon
        /// key and the kinds whose menus list it; one entry is built explicitly so it can carry the
        /// GroundSub submenu. The first fourteen entries use the bLB command with a Props.MenuTitle
        /// caption, and WhatKind ranks these 0 and marks them Main. A command may appear in several
        /// entries with different kinds. Table order is kept within each sorted group. Start
        /// registers a menu for every kind named here.
        /// </summary>
        private static readonly List<MenuItemDef> ObjectItems = new()
        {
            Item(0, Props.MenuTitle(StringTable.aiV()), StringTable.bLB(), StringTable.cNp(), StringTable.aiV()),
            Item(0, Props.MenuTitle(StringTable.cCL()), StringTable.bLB(), StringTable.cNp(), StringTable.cCL()),
            Item(0, Props.MenuTitle(StringTable.Text1033()), StringTable.bLB(), StringTable.cNp(), StringTable.Text1033()),
            Item(0, Props.MenuTitle(StringTable.aiF()), StringTable.bLB(), StringTable.cNp(), StringTable.aiF()),
            Item(0, Props.MenuTitle(StringTable.aif()), StringTable.bLB(), StringTable.cNp(), StringTable.aif()),
            Item(0, Props.MenuTitle(StringTable.Text860()), StringTable.bLB(), StringTable.cNp(), StringTable.Text860()),
            Item(0, Props.MenuTitle(StringTable.GetString107()), StringTable.bLB(), StringTable.cNp(), StringTable.GetString107()),
            Item(0, Props.MenuTitle(StringTable.Bzr()), StringTable.bLB(), StringTable.cNp(), StringTable.Bzr()),
            Item(0, Props.MenuTitle(StringTable.aPI()), StringTable.bLB(), StringTable.cNp(), StringTable.aPI()),
            Item(0, Props.MenuTitle(StringTable.BsQ()), StringTable.bLB(), StringTable.cNp(), StringTable.BsQ()),
            Item(0, Props.MenuTitle(StringTable.cCS()), StringTable.bLB(), StringTable.cNp(), StringTable.cCS()),
            Item(0, Props.MenuTitle(StringTable.bGs()), StringTable.bLB(), StringTable.cNp(), StringTable.bGs()),
            Item(0, Props.MenuTitle(StringTable.CfH()), StringTable.bLB(), StringTable.cNp(), StringTable.CfH()),
            Item(0, Props.MenuTitle(StringTable.Vo()), StringTable.bLB(), StringTable.cNp(), StringTable.Vo()),
            Item(0, StringTable.ccO(), StringTable.VT(), StringTable.LN(), StringTable.aiV()),
            Item(1, StringTable.ccn(), StringTable.WT(), StringTable.cNo(), StringTable.aiV()),
            Item(1, StringTable.cnE(), StringTable.BDE(), StringTable.aif(), StringTable.aiV()),
            Item(1, StringTable.cne(), StringTable.BTX(), StringTable.Vo(), StringTable.aiV()),
            Item(1, StringTable.cnF(), StringTable.bMP(), StringTable.Bjp(), StringTable.Text1033()),
            Item(1, StringTable.cNO(), StringTable.sv(), StringTable.cNo(), StringTable.Text1033(), StringTable.aiF()),
            Item(1, StringTable.cnf(), StringTable.BgC(), StringTable.Bzr(), StringTable.GetString107()),
            Item(2, StringTable.cnG(), StringTable.BAq(), StringTable.cng(), StringTable.GetString107()),
            Item(1, StringTable.cnH(), StringTable.BgM(), StringTable.cnh(), StringTable.GetString107(), StringTable.Bzr()),
            Item(1, StringTable.cnI(), StringTable.aRO(), StringTable.GetString234(), StringTable.cCM()),
            Item(1, StringTable.cni(), StringTable.BGT(), StringTable.GetString234(), StringTable.cCS()),
            Item(1, StringTable.cnf(), StringTable.BgC(), StringTable.Bzr(), StringTable.cCS()),
            Item(2, StringTable.cnJ(), StringTable.aRc(), StringTable.Vx(), StringTable.cCS()),
            Item(2, StringTable.cnj(), StringTable.BAQ(), StringTable.cng(), StringTable.cCS(), StringTable.BsQ()),
            Item(2, StringTable.cnC(), StringTable.aRa(), StringTable.aiV(), StringTable.cCS(), StringTable.BsQ()),
            Item(2, StringTable.cnK(), StringTable.aqM(), StringTable.cnk(), StringTable.BsQ()),
            Item(2, StringTable.cnL(), StringTable.Bgz(), StringTable.cnl(), StringTable.cCS()),
            Item(2, StringTable.cnM(), StringTable.BHE(), StringTable.cnl(), StringTable.cCS()),
            Item(3, StringTable.cnm(), StringTable.bHu(), StringTable.cnN(), StringTable.BsQ()),
            Item(3, StringTable.cnn(), StringTable.aRr(), StringTable.cNv(), StringTable.BsQ(), StringTable.cCM()),
            Item(3, StringTable.cnO(), StringTable.aRt(), StringTable.cno(), StringTable.BsQ()),
            Item(3, StringTable.cnP(), StringTable.aRz(), StringTable.adt(), StringTable.cCS(), StringTable.BsQ()),
            Item(3, StringTable.cDV(), StringTable.are(), StringTable.cnp(), StringTable.cCS(), StringTable.BsQ()),
            Item(3, StringTable.cnQ(), StringTable.azP(), StringTable.ph(), StringTable.cCS(), StringTable.BsQ()),
            Item(3, StringTable.cnq(), StringTable.azt(), StringTable.ph(), StringTable.cCS()),
            Item(3, StringTable.cnR(), StringTable.Bfq(), StringTable.LT(), StringTable.cCS()),
            Item(3, StringTable.cnr(), StringTable.BfR(), StringTable.BfS(), StringTable.cCS()),
            Item(3, StringTable.cnS(), StringTable.BOE(), StringTable.cNv(), StringTable.cCS()),
            Item(4, StringTable.cns(), StringTable.arH(), StringTable.Text1038(), StringTable.cCS(), StringTable.BsQ(), StringTable.cCM()),
            Item(4, StringTable.BSA(), StringTable.BSS(), StringTable.aPJ(), StringTable.cCS(), StringTable.BsQ(), StringTable.cCM(), StringTable.bGs()),
            Item(5, StringTable.CGJ(), StringTable.arS(), StringTable.cnT(), StringTable.cCS(), StringTable.BsQ(), StringTable.cCM()),
            Item(5, StringTable.cnt(), StringTable.BAC(), StringTable.lI(), StringTable.cCS(), StringTable.BsQ(), StringTable.cCM()),
            Item(5, StringTable.cnU(), StringTable.aSY(), StringTable.BnX(), StringTable.cCS()),
            Item(5, StringTable.cei(), StringTable.Cft(), StringTable.Li(), StringTable.cCS(), StringTable.BsQ(), StringTable.bGs()),
            Item(5, StringTable.cnu(), StringTable.Bhn(), StringTable.Text849(), StringTable.cCS()),
            Item(2, StringTable.cnV(), StringTable.Wi(), StringTable.aif(), StringTable.aiV()),
            Item(2, StringTable.cnv(), StringTable.BAR(), StringTable.cnW(), StringTable.aiV()),
            Item(2, StringTable.cnw(), StringTable.yD(), StringTable.cnk(), StringTable.aiV()),
            Item(2, StringTable.cnX(), StringTable.yd(), StringTable.CKt(), StringTable.aiV()),
            Item(2, StringTable.bNc(), StringTable.ug(), StringTable.Vx(), StringTable.Text1033()),
            Item(2, StringTable.cnx(), StringTable.Bty(), StringTable.cnY(), StringTable.Text1033()),
            Item(2, StringTable.cny(), StringTable.bKw(), StringTable.cnZ(), StringTable.cCL()),
            Item(2, StringTable.ccp(), StringTable.BrM(), StringTable.aoZ(), StringTable.Text1033(), StringTable.aiV()),
            Item(2, StringTable.cnz(), StringTable.BCx(), StringTable.auu(), StringTable.aiF(), StringTable.Text1033()),
            Item(2, StringTable.cNY(), StringTable.Sw(), StringTable.cOA(), StringTable.aiF()),
            Item(2, StringTable.cDX(), StringTable.SI(), StringTable.cOa(), StringTable.Text1033()),
            Item(2, StringTable.cnA(), StringTable.BEA(), StringTable.kg(), StringTable.aiF(), StringTable.aif()),
            Item(2, StringTable.cOB(), StringTable.BEj(), StringTable.aif(), StringTable.GetString107(), StringTable.aiF()),
            Item(2, StringTable.cOb(), StringTable.Wf(), StringTable.Vx(), StringTable.aif(), StringTable.Text860()),
            Item(2, StringTable.cOC(), StringTable.BfE(), StringTable.aie(), StringTable.GetString107()),
            Item(2, StringTable.cnL(), StringTable.Bgz(), StringTable.cnl(), StringTable.GetString107(), StringTable.Bzr()),
            Item(2, StringTable.cnM(), StringTable.BHE(), StringTable.cnl(), StringTable.GetString107(), StringTable.Bzr()),
            Item(3, StringTable.cOc(), StringTable.BTm(), StringTable.Text824(), StringTable.aiV(), StringTable.cCL()),
            Item(3, StringTable.cOD(), StringTable.BTN(), StringTable.KY(), StringTable.aiV(), StringTable.cCL()),
            Item(3, StringTable.cOd(), StringTable.BTn(), StringTable.Text824(), StringTable.aiV(), StringTable.cCL()),
            Item(3, StringTable.cOE(), StringTable.BTO(), StringTable.KY(), StringTable.aiV(), StringTable.cCL()),
            Item(3, StringTable.cDz(), StringTable.BTo(), StringTable.KY(), StringTable.Text1033()),
            Item(3, StringTable.cOe(), StringTable.bXE(), StringTable.cOF(), StringTable.Text1033()),
            Item(3, StringTable.btk(), StringTable.Cfd(), StringTable.cOF(), StringTable.CfH()),
            Item(3, StringTable.cDy(), StringTable.BaI(), StringTable.cOf(), StringTable.Text1033(), StringTable.aiF()),
            Item(3, StringTable.cDx(), StringTable.BaI(), StringTable.cOf(), StringTable.Text1033()),
            Item(3, StringTable.cOG(), StringTable.BaI(), StringTable.kg(), StringTable.aiV()),
            Item(3, StringTable.cOg(), StringTable.aQn(), StringTable.cOF(), StringTable.Text1033(), StringTable.aiF()),
            Item(3, StringTable.cOH(), StringTable.bwV(), StringTable.CKt(), StringTable.Text1033()),
            Item(3, StringTable.cOh(), StringTable.bwU(), StringTable.CKt(), StringTable.Text1033()),
            Item(3, StringTable.cOI(), StringTable.bwu(), StringTable.CKt(), StringTable.Text1033()),
            Item(3, StringTable.cOi(), StringTable.BbD(), StringTable.cOJ(), StringTable.aiV(), StringTable.cCL()),
            new MenuItemDef
            {
                Group = 3,
                Text = StringTable.Bcg(),
                Command = StringTable.GetString30(),
                Icon = StringTable.auu(),
                Kinds = new[] { StringTable.aiV(), StringTable.cCL() },
                Sub = GroundSub,
            },
            Item(3, StringTable.cOj(), StringTable.Btq(), StringTable.cIA(), StringTable.aiV()),
            Item(3, StringTable.cOK(), StringTable.VY(), StringTable.cNv(), StringTable.aiV()),
            Item(3, StringTable.cOk(), StringTable.bYd(), StringTable.cOL(), StringTable.aiV()),
            Item(3, StringTable.cco(), StringTable.bXh(), StringTable.cOl(), StringTable.aiV()),
            Item(3, StringTable.cOM(), StringTable.bXK(), StringTable.cOl(), StringTable.aiV(), StringTable.cCL()),
            Item(3, StringTable.cOm(), StringTable.bXk(), StringTable.cOl(), StringTable.aiV()),
            Item(3, StringTable.cON(), StringTable.BTX(), StringTable.Vo(), StringTable.aiV()),
            Item(3, StringTable.cOn(), StringTable.WZ(), StringTable.kk(), StringTable.aiV()),
            Item(3, StringTable.cOO(), StringTable.blr(), StringTable.cng(), StringTable.Text1033()),
            Item(3, StringTable.cOo(), StringTable.bMC(), StringTable.cOP(), StringTable.Text1033()),
            Item(3, StringTable.cOp(), StringTable.bMM(), StringTable.cOQ(), StringTable.Text1033()),
            Item(3, StringTable.cOq(), StringTable.rY(), StringTable.cOR(), StringTable.Text1033()),
            Item(3, StringTable.cOr(), StringTable.SL(), StringTable.adt(), StringTable.Text1033()),
            Item(3, StringTable.cOS(), StringTable.sL(), StringTable.adt(), StringTable.aiV(), StringTable.cCL()),
            Item(3, StringTable.Ze(), StringTable.yw(), StringTable.cno(), StringTable.Text1033()),
            Item(3, StringTable.ZF(), StringTable.yy(), StringTable.cOs(), StringTable.Text1033()),
            Item(3, StringTable.bXf(), StringTable.bXe(), StringTable.cno(), StringTable.Text1033()),
            Item(3, StringTable.cDV(), StringTable.blI(), StringTable.cnp(), StringTable.aiF(), StringTable.Text1033()),
            Item(3, StringTable.cOT(), StringTable.aoy(), StringTable.cOt(),
                StringTable.aiV(), StringTable.cCL(), StringTable.Text1033(), StringTable.aif(), StringTable.Text860(), StringTable.Vo()),
            Item(3, StringTable.cOU(), StringTable.CfZ(), StringTable.cNv(),
                StringTable.aiF(), StringTable.aif(), StringTable.BsQ(), StringTable.bGs()),
            Item(3, StringTable.cOu(), StringTable.aPG(), StringTable.cNv(),
                StringTable.aiV(), StringTable.cCL(), StringTable.Text1033(), StringTable.aiF(), StringTable.aif(),
                StringTable.Text860(), StringTable.GetString107(), StringTable.Bzr(), StringTable.aPI(), StringTable.BsQ(),
                StringTable.cCM(), StringTable.cCS(), StringTable.cNP()),
            Item(3, StringTable.cOV(), StringTable.aPo(), StringTable.cOF(),
                StringTable.aiV(), StringTable.cCL(), StringTable.Text1033(), StringTable.aiF(), StringTable.aif(),
                StringTable.Text860(), StringTable.GetString107(), StringTable.Bzr(), StringTable.aPI(), StringTable.BsQ(),
                StringTable.cCM(), StringTable.cCS(), StringTable.bGs(), StringTable.CfH(), StringTable.Vo()),
            Item(3, StringTable.cOv(), StringTable.BeP(), StringTable.cOW(), StringTable.GetString107(), StringTable.Bzr()),
            Item(3, StringTable.cOw(), StringTable.TG(), StringTable.cOX(), StringTable.GetString107(), StringTable.Bzr()),
            Item(3, StringTable.cOx(), StringTable.tW(), StringTable.cOY(), StringTable.GetString107(), StringTable.Bzr()),
            Item(3, StringTable.BFh(), StringTable.Tn(), StringTable.cOy(), StringTable.GetString107(), StringTable.Bzr()),
            Item(3, StringTable.cOZ(), StringTable.Brc(), StringTable.cOz(), StringTable.GetString107()),
            Item(3, StringTable.cNQ(), StringTable.bXu(), StringTable.cNq(), StringTable.Vo(), StringTable.Bzr(), StringTable.GetString107()),
            Item(3, StringTable.coA(), StringTable.bXL(), StringTable.coa(), StringTable.Vo(), StringTable.Bzr(), StringTable.GetString107()),
            Item(3, StringTable.coB(), StringTable.bxx(), StringTable.cnp(), StringTable.Vo(), StringTable.Bzr()),
            Item(3, StringTable.cnR(), StringTable.Bfq(), StringTable.LT(), StringTable.GetString107()),
            Item(3, StringTable.cnr(), StringTable.BfR(), StringTable.BfS(), StringTable.GetString107()),
            Item(3, StringTable.cob(), StringTable.Boi(), StringTable.Text849(), StringTable.GetString107()),
            Item(3, StringTable.coC(), StringTable.BHR(), StringTable.cnp(), StringTable.aPI(), StringTable.GetString107()),
            Item(4, StringTable.cdA(), StringTable.uu(), StringTable.Text1038(), StringTable.Text1033()),
            Item(4, StringTable.cNZ(), StringTable.wG(), StringTable.kC(), StringTable.aiF()),
            Item(4, StringTable.coc(), StringTable.wG(), StringTable.kC(), StringTable.Text1033(), StringTable.aiV()),
            Item(4, StringTable.coD(), StringTable.wJ(), StringTable.cod(), StringTable.aiF()),
            Item(4, StringTable.coE(), StringTable.BtD(), StringTable.coe(), StringTable.aiF(), StringTable.GetString107()),
            Item(4, StringTable.coF(), StringTable.BHv(), StringTable.cod(), StringTable.GetString107()),
            Item(4, StringTable.cof(), StringTable.BhD(), StringTable.Bjp(), StringTable.GetString107()),
            Item(4, StringTable.coG(), StringTable.Bgo(), StringTable.Text1038(), StringTable.GetString107(), StringTable.Bzr()),
            Item(4, StringTable.cog(), StringTable.BQb(), StringTable.coH(), StringTable.GetString107(), StringTable.Bzr()),
            Item(4, StringTable.coh(), StringTable.BbI(), StringTable.coI(),
                StringTable.GetString107(), StringTable.Text1033(), StringTable.aiV(), StringTable.cCL(), StringTable.CfH(), StringTable.Vo()),
            Item(4, StringTable.coi(), StringTable.BbO(), StringTable.coJ(), StringTable.Vo()),
            Item(4, StringTable.coj(), StringTable.Bbo(), StringTable.coJ(), StringTable.CfH()),
            Item(4, StringTable.cnS(), StringTable.BOE(), StringTable.cNv(), StringTable.GetString107()),
            Item(5, StringTable.cda(), StringTable.Vq(), StringTable.ph(), StringTable.Text1033()),
            Item(5, StringTable.coK(), StringTable.aQl(), StringTable.ph(), StringTable.Text1033()),
            Item(5, StringTable.cok(), StringTable.bMn(), StringTable.Li(), StringTable.Text1033()),
            Item(5, StringTable.coL(), StringTable.WP(), StringTable.cNv(), StringTable.cNP()),
            Item(5, StringTable.ccQ(), StringTable.aAY(), StringTable.col(), StringTable.aiV()),
            Item(5, StringTable.coM(), StringTable.ZK(), StringTable.kv(), StringTable.cCL()),
            Item(5, StringTable.com(), StringTable.wn(), StringTable.lI(), StringTable.aiF()),
            Item(5, StringTable.coN(), StringTable.BIg(), StringTable.lI(), StringTable.aiF(), StringTable.GetString107()),
            Item(5, StringTable.con(), StringTable.bYA(), StringTable.coO(), StringTable.aiF(), StringTable.GetString107()),
            Item(5, StringTable.coo(), StringTable.BXh(), StringTable.lI(), StringTable.aiF()),
            Item(5, StringTable.coP(), StringTable.BIE(), StringTable.lI(), StringTable.aiF()),
            Item(5, StringTable.cop(), StringTable.BRw(), StringTable.coQ(), StringTable.aiF()),
            Item(5, StringTable.cnu(), StringTable.Bhn(), StringTable.Text849(), StringTable.GetString107(), StringTable.Bzr()),
            Item(5, StringTable.cei(), StringTable.Cft(), StringTable.Li(),
                StringTable.GetString107(), StringTable.Bzr(), StringTable.aiF(), StringTable.aif()),
            Item(5, StringTable.coq(), StringTable.BgJ(), StringTable.Li(), StringTable.GetString107(), StringTable.Bzr()),
            Item(5, StringTable.CGh(), StringTable.BHU(), StringTable.coR(), StringTable.GetString107(), StringTable.Bzr(), StringTable.aPI()),
            Item(5, StringTable.zu(), StringTable.BgY(), StringTable.BnX(), StringTable.GetString107()),
            Item(5, StringTable.ayi(), StringTable.BIo(), StringTable.cor(), StringTable.Bzr(), StringTable.GetString107()),
            Item(5, StringTable.coS(), StringTable.GetString10734(), StringTable.cos(), StringTable.cNw(), StringTable.cNn()),
            Item(5, StringTable.coT(), StringTable.GetString10735(), StringTable.cos(), StringTable.cNw(), StringTable.cNn()),
        };

        /// <summary>Кэш проверок текущего выбора; сбрасывается при определении типа объекта.</summary>
        private static readonly Dictionary<string, object> State = new();

        /// <summary>
        /// Shorthand for entries without a submenu. The kinds are the params tail, so an entry
        /// given no kinds would never match in WhatKind.
        /// </summary>
        private static MenuItemDef Item(int group, string text, string command, string icon, params string[] kinds) =>
            new() { Group = group, Text = text, Command = command, Icon = icon, Kinds = kinds };

        /// <summary>
        /// Maps an entry to its sort group in the built menu. The bLB command comes first (0) and
        /// LookCommands come last (6). Otherwise table group 0 becomes 1, groups 1 and 3 both
        /// become 2, group 2 becomes 3, group 4 stays 4, and group 5 or anything else becomes 5.
        /// Example: a group-3 entry outside LookCommands sorts at 2, ahead of a group-2 entry at 3.
        /// </summary>
        private static int Rank(MenuItemDef item) =>
            item.Command == StringTable.bLB() ? 0
            : LookCommands.Contains(item.Command) ? 6
            : item.Group switch
            {
                0 => 1,
                1 or 3 => 2,
                2 => 3,
                4 => 4,
                _ => 5,
            };

        /// <summary>
        /// Builds the rows for one kind. Kind-specific rows are added first. Every table entry
        /// tagged with the lookup kind is then expanded, given a sort group and given its
        /// predicate, and the rows are finally sorted by group. Predicates are closures that run
        /// only when evaluated, so building the rows never runs a selection check itself.
        /// </summary>
        private static List<MenuEntry> WhatKind(string kind)
        {
            // Rows are collected in insertion order; only the final sort changes that order.
            var rows = new List<MenuEntry>();
            // The cCl kind has no entries of its own and borrows every entry of the aif kind,
            // along with its FrequentOf list; its title caption is swapped back further down.
            var lookup = kind == StringTable.cCl() ? StringTable.aif() : kind;
            // A fresh set is made on every call, because promotions are used up with Remove below
            // and the shared dictionary must stay intact for the next kind.
            var frequent = FrequentOf.TryGetValue(lookup, out var list)
                ? new HashSet<string>(list) : new HashSet<string>();
            // These rows come from no table entry and are all flagged Main. Because the first two
            // have group 0, they sort ahead of everything except other group-0 rows.
            if (kind == StringTable.cNn())
                rows.Add(new MenuEntry(0, StringTable.cNO(), StringTable.sv(), StringTable.cNo(), null, true));
            // This title row uses the bLB command, like the table's title entries, but with no
            // predicate.
            if (kind == StringTable.cNP())
                rows.Add(new MenuEntry(0, Props.MenuTitle(kind), StringTable.bLB(), StringTable.cNp(), null, true));
            // For this kind the bXu command gets a group-1 row shown only when the single selected
            // object's stored kind equals aPj. The table entry for the same command is skipped in
            // the loop so the command isn't listed twice.
            if (kind == StringTable.Vo())
                rows.Add(new MenuEntry(1, StringTable.cNQ(), StringTable.bXu(), StringTable.cNq(),
                    () => SelectionSubKind() == StringTable.aPj(), true));

            // Entries are matched by exact kind string, in table order.
            foreach (var it in ObjectItems.Where(it => it.Kinds.Contains(lookup)))
            {
                // Skips the table copy of the row already added above for this kind.
                if (kind == StringTable.Vo() && it.Command == StringTable.bXu())
                    continue;
                // A FrequentOf command takes group 1 only the first time it is met, since Remove
                // returns true once. The aRO command is forced into group 0 for the cCM kind, and
                // everything else uses Rank. Example: for kind cCS the BAQ entry has table group 2
                // and would rank 3, but FrequentOf lists it, so it lands in group 1.
                var g = frequent.Remove(it.Command) ? 1
                    : it.Command == StringTable.aRO() && kind == StringTable.cCM() ? 0
                    : Rank(it);
                // An entry with a submenu contributes only its Sub pairs, and every resulting row
                // shares the parent's group and icon.
                if (it.Sub.Length > 0)
                    foreach (var (cap, cmd) in it.Sub)
                        rows.Add(new MenuEntry(g, SwapTitle(cap, kind), cmd, it.Icon, SectionShow(cmd)));
                else if (it.Command == StringTable.BbD())
                {
                    // The BbD command yields two rows with the same command. The table caption
                    // appears only when the connection check returns false. The cNR caption
                    // appears only when it returns true, and it is flagged MenuOnly so ItemsFor
                    // omits it. A null check result, from no document or a failed read, hides
                    // both.
                    rows.Add(new MenuEntry(g, it.Text, it.Command, it.Icon,
                        () => SelectionConnected() == false));
                    rows.Add(new MenuEntry(g, StringTable.cNR(), it.Command, it.Icon,
                        () => SelectionConnected() == true, false, true));
                }
                else
                {
                    // Only the borrowing kind's title row gets a caption of its own; every other
                    // row keeps the table caption.
                    var text = it.Command == StringTable.bLB() && kind == StringTable.cCl()
                        ? Props.MenuTitle(kind) : it.Text;
                    // The last argument flags title rows as Main.
                    rows.Add(new MenuEntry(g, text, it.Command, it.Icon,
                        MenuShow(it.Command, it.Text, kind),
                        it.Command == StringTable.bLB()));
                }
            }
            // OrderBy is stable, so within each group the special rows stay ahead of table rows,
            // and table rows keep their table order.
            return rows.OrderBy(r => r.Group).ToList();
        }

        /// <summary>
        /// Same rows as WhatKind, except that Main rows carrying a predicate move to the front. The
        /// stable sort leaves all other rows in their group order.
        /// </summary>
        private static List<MenuEntry> StartEntries(string kind) =>
            WhatKind(kind).OrderBy(r => r.Main && r.Show != null ? 0 : 1).ToList();

        /// <summary>
        /// Chooses the caption for a GroundSub row. Each of the first two known captions maps to
        /// one of two replacements, depending on whether the kind is cCL. Any other caption maps to
        /// a third pair chosen the same way.
        /// </summary>
        private static string SwapTitle(string caption, string kind)
        {
            var group = kind == StringTable.cCL();
            if (caption == StringTable.cNr())
                return group ? StringTable.cNT() : StringTable.cNs();
            if (caption == StringTable.cNS())
                return group ? StringTable.cNU() : StringTable.cNt();
            return kind == StringTable.cCL() ? StringTable.cNV() : StringTable.cNu();
        }

        /// <summary>
        /// A section row is hidden when the common stored kind of the whole selection equals the
        /// value paired with its command. BCQ pairs with anm, BCq with BCr, and any other command
        /// with GetString30. For a mixed or empty selection, no document or a failed read the
        /// common kind is null, so the row shows.
        /// </summary>
        private static Func<bool> SectionShow(string command) =>
            () => SelectionNzKind() != (command == StringTable.BCQ() ? StringTable.anm()
                : command == StringTable.BCq() ? StringTable.BCr()
                : StringTable.GetString30());

        /// <summary>
        /// Returns the visibility predicate for a table row, or null when the command has no
        /// condition for this kind. Commands are compared in order and the first match wins. Most
        /// predicates call the cached readers, so rows testing the same state share one drawing
        /// read between cache clears.
        /// </summary>
        private static Func<bool> MenuShow(string command, string text, string kind)
        {
            if (command == null)
                return null;
            // Route-span checks apply only in the Text1033 menu. The first span flag gates SI, and
            // the second gates both rY and SL; in other kinds these rows have no condition.
            if (command == StringTable.SI())
                return kind == StringTable.Text1033() ? () => RouteSpans().Item1 : null;
            if (command == StringTable.rY() || command == StringTable.SL())
                return kind == StringTable.Text1033() ? () => RouteSpans().Item2 : null;
            // PoleLocks returns (any place-locked, any not place-locked, any mark-locked, any not
            // mark-locked). BTm shows while some pole is still unlocked and BTN while some is
            // locked; BTn and BTO do the same for marks, and BTo shows when anything is locked. A
            // mixed selection can show a lock and its matching unlock together.
            if (command == StringTable.BTm())
                return () => PoleLocks(kind).Item2;
            if (command == StringTable.BTN())
                return () => PoleLocks(kind).Item1;
            if (command == StringTable.BTn())
                return () => PoleLocks(kind).Item4;
            if (command == StringTable.BTO())
                return () => PoleLocks(kind).Item3;
            if (command == StringTable.BTo())
                return () => PoleLocks(kind).Item1 || PoleLocks(kind).Item3;
            // The first feed flag means a route fed from a source, or for the aiF kind any
            // non-cable feeder line.
            if (command == StringTable.aQn())
                return () => FeedState(kind).Item1;
            // BaI appears in several entries. The aiF kind gets no condition, and the aiV kind
            // shows the item for any of the three feed states. Other kinds split by caption: the
            // cDy entry needs the third flag (neither source nor overhead), and the rest need
            // either of the first two. Example: a route with a SourceId gives (true, false,
            // false), which hides cDy and shows cDx.
            if (command == StringTable.BaI())
            {
                if (kind == StringTable.aiF())
                    return null;
                if (kind == StringTable.aiV())
                    return () => FeedState(kind).Item3 || FeedState(kind).Item1 || FeedState(kind).Item2;
                return text == StringTable.cDy()
                    ? () => FeedState(kind).Item3
                    : () => FeedState(kind).Item1 || FeedState(kind).Item2;
            }
            // bwU shows when the route has no slack at its start and bwu when it does. A route
            // that doesn't qualify gives (false, false), which hides both.
            if (command == StringTable.bwU())
                return () => SlackFlags().Item1;
            if (command == StringTable.bwu())
                return () => SlackFlags().Item2;
            // VertexEditable is null when unknown. VY shows when the pole is not on an interior
            // vertex or the answer is unknown, and bYd shows when it is or the answer is unknown.
            // So an unknown answer shows both rows, and a known one shows exactly one.
            if (command == StringTable.VY())
                return () => !VertexEditable().GetValueOrDefault();
            if (command == StringTable.bYd())
                return () => VertexEditable() != false;
            // Compares the stored kind of the single selected object; with several objects
            // selected SelectionSubKind is null and the row hides.
            if (command == StringTable.BbO())
                return () => SelectionSubKind() == StringTable.bmT();
            // bXL and bxx are conditional only in this kind's menu; in the other kinds whose
            // entries list them they always show.
            if (command == StringTable.bXL() || command == StringTable.bxx())
                return kind == StringTable.Vo() ? () => SelectionSubKind() == StringTable.aPj() : null;
            if (command == StringTable.BbI())
                return kind == StringTable.Vo() ? () => SelectionSubKind() == StringTable.bmT() : null;
            // These two are passed as method groups and are not cached, so each evaluation opens
            // its own transaction.
            if (command == StringTable.bXE())
                return IsDuplicateRoute;
            if (command == StringTable.Btq())
                return HasLinkedObjects;
            return null;
        }

        /// <summary>
        /// Memoizes one reader result per key in State until the next CurrentKind call clears it. A
        /// failed read's default is stored too, so it is not retried before the next clear. The
        /// cast back to T requires each key to be used by one reader type only.
        /// </summary>
        private static T Cached<T>(string key, Func<T> read)
        {
            if (State.TryGetValue(key, out var value))
                return (T)value;
            // Runs the reader only on a cache miss.
            var result = read();
            State[key] = result;
            return result;
        }

        /// <summary>
        /// Wraps the out-parameter reader in a tuple so its result can be cached.
        /// </summary>
        private static (bool, bool) RouteSpans() =>
            Cached(StringTable.CKp(), () =>
            {
                ReadSelectedRouteSpans(out var first, out var second);
                return (first, second);
            });

        /// <summary>
        /// The cache key ignores kind. The first caller after a clear therefore decides whether
        /// poles are gathered by route (kind Text1033) or taken straight from the selection.
        /// </summary>
        private static (bool, bool, bool, bool) PoleLocks(string kind) =>
            Cached(StringTable.nL(), () => ReadPoleLocks(kind == StringTable.Text1033()));

        /// <summary>
        /// As with PoleLocks, the key ignores kind, so the first kind passed after a clear fixes
        /// the cached answer.
        /// </summary>
        private static (bool, bool, bool) FeedState(string kind) =>
            Cached(StringTable.Ckd(), () => ReadFeedState(kind));

        private static (bool, bool) SlackFlags() =>
            Cached(StringTable.CKt(), ReadSlackFlags);

        private static bool? VertexEditable() =>
            Cached(StringTable.cNv(), ReadVertexEditable);

        private static string SelectionSubKind() =>
            Cached(StringTable.Vo(), ReadSelectionSubKind);

        private static bool? SelectionConnected() =>
            Cached(StringTable.cNW(), ReadSelectionConnected);

        private static string SelectionNzKind() =>
            Cached(StringTable.auu(), ReadSelectionNzKind);

        /// <summary>
        /// The kind resolver registered in Start. It clears the reader cache first, so every later
        /// predicate reads fresh drawing state. Stored labels are tested before stored markers,
        /// because a label carries a type value that the marker test also accepts. Only after both
        /// tests fails does the general category run.
        /// </summary>
        private static string CurrentKind()
        {
            State.Clear();
            if (IsStoredLabel())
                return StringTable.cNn();
            if (IsStoredMarker())
                return StringTable.cNw();
            var kind = SelectionCategory(out _);
            // A single aif object with a Vru supply becomes the cCl kind, which borrows aif's
            // items but has its own title.
            if (kind == StringTable.aif() && SelectionHasVruSupply())
                return StringTable.cCl();
            // The no-selection category and the unknown category both collapse to the same
            // fallback kind.
            if (kind == StringTable.pp() || kind == StringTable.cNX())
                return StringTable.GetString30();
            return kind;
        }

        /// <summary>
        /// True only when exactly one object is selected, after label-to-pole mapping, and
        /// Props.HasVruSupply confirms it. No document or any exception gives false.
        /// </summary>
        private static bool SelectionHasVruSupply()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return false;
            try
            {
                // The shared reader pattern: an open/close transaction for reads, wrapped in
                // TransactionGuard.BeginCommitScope, with the answer computed inside the using
                // blocks.
                using (var tr = doc.Database.TransactionManager.StartOpenCloseTransaction())
                using (TransactionGuard.BeginCommitScope(tr))
                {
                    var ids = SelectedObjects(doc, tr);
                    return ids.Length == 1 && Props.HasVruSupply(tr, ids[0]);
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>Пункты меню объекта этого типа: имя, команда, раздел.</summary>
        public static List<(string Title, string Command, int Group)> ItemsFor(string kind)
        {
            // Callers outside the menu pass the plain aif kind, so the supply check runs here too
            // to reach the kind CurrentKind would give.
            if (kind == StringTable.aif())
            {
                try
                {
                    if (SelectionHasVruSupply())
                        kind = StringTable.cCl();
                }
                catch
                {
                }
            }
            // MenuOnly rows (the second BbD caption) are left out, and group 0 is reported as 1,
            // so title rows merge into the first section. Example: a title row built with Group 0
            // comes back with Group 1.
            return WhatKind(kind).Where(r => !r.MenuOnly)
                .Select(r => (r.Text, r.Command, r.Group == 0 ? 1 : r.Group)).ToList();
        }

        /// <summary>
        /// Negative indexes and indexes past the seventh title return the fallback string instead
        /// of throwing.
        /// </summary>
        internal static string Group(int i) =>
            i < 0 || i >= GroupTitles.Length ? StringTable.GetString30() : GroupTitles[i];

        /// <summary>
        /// Registers everything once: the kind resolver, the rows for every kind, three fixed start
        /// lists, and then the cursor watcher. Rows are built only here, and only their predicates
        /// run later, so table changes apply at the next Start.
        /// </summary>
        public static void Start()
        {
            // CurrentKind runs later, whenever the registry resolves a kind.
            Obvovio.Acad.ObjectActions.SetKind(StringTable.GetString315(), CurrentKind);
            // Every kind named in the table, plus three kinds that WhatKind handles specially;
            // Distinct keeps each kind to a single registration.
            var kinds = ObjectItems.SelectMany(it => it.Kinds)
                .Concat(new[] { StringTable.cNn(), StringTable.cCl(), StringTable.cNw() })
                .Distinct();
            foreach (var kind in kinds)
            {
                // StartEntries puts Main rows that have a predicate ahead of the rest before
                // registration.
                foreach (var entry in StartEntries(kind))
                {
                    var command = entry.Command;
                    // Only rows with the bLB command get an open action. It records the double
                    // click with CursorWatch and then sends the command to the command line; every
                    // other row passes null.
                    Action open = command == StringTable.bLB()
                        ? () =>
                        {
                            CursorWatch.DoubleClick();
                            SendCommand(command);
                        }
                        : null;
                    // Each row is registered for its one kind, with its group, caption, command,
                    // predicate, open action, Main flag and resolved icon.
                    Obvovio.Acad.ObjectActions.Add(StringTable.GetString315(), new[] { kind }, entry.Group, entry.Text,
                        command, entry.Show, open, entry.Main, Icons.GetIcon(entry.Icon));
                }
            }
            // Fixed start lists for three categories, passed as (caption, command) pairs without
            // predicates.
            Obvovio.Acad.ObjectActions.SetStart(StringTable.GetString106(), new[]
            {
                (StringTable.cNx(), StringTable.vA()),
                (StringTable.cNY(), StringTable.Sw()),
                (StringTable.cNy(), StringTable.Uw()),
                (StringTable.uQ(), StringTable.up()),
                (StringTable.cNZ(), StringTable.wG()),
            });
            Obvovio.Acad.ObjectActions.SetStart(StringTable.GetString107(), new[]
            {
                (StringTable.cNx(), StringTable.vA()),
                (StringTable.cNz(), StringTable.vj()),
                (StringTable.cnA(), StringTable.BEA()),
                (StringTable.cna(), StringTable.BEj()),
                (StringTable.cNZ(), StringTable.wG()),
            });
            Obvovio.Acad.ObjectActions.SetStart(StringTable.GetString108(), new[]
            {
                (StringTable.cnB(), StringTable.BEj()),
                (StringTable.cnb(), StringTable.aqM()),
                (StringTable.cnC(), StringTable.aRa()),
                (StringTable.cnc(), StringTable.BEA()),
                (StringTable.cNZ(), StringTable.wG()),
            });
            // Started only after every registration above is in place.
            CursorWatch.Start();
        }

        /// <summary>
        /// Queues the command on the active document with the GetString53 suffix appended. The
        /// flags activate the document, do not wrap up an inactive one and do not echo the command.
        /// Without an active document nothing is sent.
        /// </summary>
        private static void SendCommand(string command)
        {
            Application.DocumentManager.MdiActiveDocument?.SendStringToExecute(
                command + StringTable.GetString53(), true, false, false);
        }

        /// <summary>
        /// True when exactly one object is selected and KlStack.OnTop returns at least one entry
        /// for it under the project settings; otherwise, or on any error, false.
        /// </summary>
        private static bool HasLinkedObjects()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return false;
            try
            {
                using (var tr = doc.Database.TransactionManager.StartOpenCloseTransaction())
                using (TransactionGuard.BeginCommitScope(tr))
                {
                    var ids = SelectedObjects(doc, tr);
                    // Project settings are loaded from the database on each evaluation because
                    // this check is uncached.
                    return ids.Length == 1
                        && KlStack.OnTop(doc.Database, tr, ids[0], ProjectSettings.Load(doc.Database)).Count > 0;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// True when the single selected object is a key of the map from Drawing.DuplicateRoutes.
        /// The map is requested again on every evaluation, since this check is uncached.
        /// </summary>
        private static bool IsDuplicateRoute()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return false;
            try
            {
                using (var tr = doc.Database.TransactionManager.StartOpenCloseTransaction())
                using (TransactionGuard.BeginCommitScope(tr))
                {
                    var ids = SelectedObjects(doc, tr);
                    return ids.Length == 1
                        && Drawing.DuplicateRoutes(doc.Database, tr, ProjectSettings.Load(doc.Database)).ContainsKey(ids[0]);
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// For routes returns (fed from source, fed overhead, neither). For the aiF kind it returns
        /// (any non-cable feeder line, any cable feeder line, false), and for the aiV kind the
        /// pole's route is used. No document, a selection other than one object, or an error gives
        /// all false.
        /// </summary>
        private static (bool, bool, bool) ReadFeedState(string kind)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return default;
            try
            {
                using (var tr = doc.Database.TransactionManager.StartOpenCloseTransaction())
                using (TransactionGuard.BeginCommitScope(tr))
                {
                    var ids = SelectedObjects(doc, tr);
                    if (ids.Length != 1)
                        return default;
                    var settings = ProjectSettings.Load(doc.Database);
                    if (kind == StringTable.aiF())
                    {
                        var lines = FeedChecks.FeederLines(doc.Database, tr, ids[0], settings);
                        return (lines.Any(l => !l.IsCable), lines.Any(l => l.IsCable), false);
                    }
                    // Kinds other than aiV are expected to have the route itself selected.
                    var routeId = kind != StringTable.aiV()
                        ? ids[0]
                        : Drawing.ReadPole(tr, ids[0])?.RouteId ?? ObjectId.Null;
                    // A pole without a route ends here with all flags false.
                    if (routeId.IsNull)
                        return default;
                    var route = Drawing.ReadRoute(tr, routeId, settings);
                    // Only a readable route without a start pole that isn't a service branch takes
                    // part; any other route gives all false.
                    if (route == null || !route.StartPoleId.IsNull || route.ServiceBranch)
                        return default;
                    var fromSource = !route.SourceId.IsNull;
                    // Overhead feed is checked only when there is no source, so in the route case
                    // exactly one flag is true. Example: no SourceId and CableLayout.FedOverhead
                    // accepts the route gives (false, true, false).
                    var fromOverhead = !fromSource && CableLayout.FedOverhead(doc.Database, tr, routeId, settings);
                    return (fromSource, fromOverhead, !fromSource && !fromOverhead);
                }
            }
            catch
            {
                return default;
            }
        }

        /// <summary>
        /// Only a single selected route that starts at a pole and isn't a service branch gives a
        /// non-default answer, and then exactly one flag is set.
        /// </summary>
        private static (bool, bool) ReadSlackFlags()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return default;
            try
            {
                using (var tr = doc.Database.TransactionManager.StartOpenCloseTransaction())
                using (TransactionGuard.BeginCommitScope(tr))
                {
                    var ids = SelectedObjects(doc, tr);
                    if (ids.Length == 1)
                    {
                        var route = Drawing.ReadRoute(tr, ids[0], ProjectSettings.Load(doc.Database));
                        if (route != null && !route.StartPoleId.IsNull && !route.ServiceBranch)
                            return (!route.SlackStart, route.SlackStart);
                    }
                    return default;
                }
            }
            catch
            {
                return default;
            }
        }

        /// <summary>
        /// Tri-state result of Commands.CheckAllPolesValid over the mapped selection; null when
        /// there is no document or on error.
        /// </summary>
        private static bool? ReadSelectionConnected()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return null;
            try
            {
                using (var tr = doc.Database.TransactionManager.StartOpenCloseTransaction())
                using (TransactionGuard.BeginCommitScope(tr))
                {
                    // The whole mapped selection is passed, not just a single object.
                    return Commands.CheckAllPolesValid(tr, SelectedObjects(doc, tr));
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Null for no document, an error, an empty selection or a mixed selection.
        /// </summary>
        private static string ReadSelectionNzKind()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return null;
            try
            {
                using (var tr = doc.Database.TransactionManager.StartOpenCloseTransaction())
                using (TransactionGuard.BeginCommitScope(tr))
                {
                    return CommonKind(tr, SelectedObjects(doc, tr));
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>The object kind shared by every selected object; null when none or mixed.</summary>
        private static string CommonKind(Transaction tr, ObjectId[] ids)
        {
            // Each object is opened for read in the caller's transaction and its stored kinds are
            // made distinct. An empty selection gives zero kinds, so it too returns null.
            var kinds = ids.Select(id => NzStore.Kind(tr, tr.GetObject(id, OpenMode.ForRead))).Distinct().ToList();
            return kinds.Count == 1 ? kinds[0] : null;
        }

        /// <summary>
        /// The stored kind of the single selected object; null for several objects, no document or
        /// an error.
        /// </summary>
        private static string ReadSelectionSubKind()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return null;
            try
            {
                using (var tr = doc.Database.TransactionManager.StartOpenCloseTransaction())
                using (TransactionGuard.BeginCommitScope(tr))
                {
                    var ids = SelectedObjects(doc, tr);
                    return ids.Length == 1 ? NzStore.Kind(tr, tr.GetObject(ids[0], OpenMode.ForRead)) : null;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Decides whether the single selected pole stands on an interior vertex of its route
        /// polyline. Route vertices and the pole position are both scaled by MetersPerUnit (1 when
        /// unset) before NearestVertex is given 0.2 in those units. Only an index strictly between
        /// the first and last vertex counts. Example: on a five-vertex route, vertex 0 or 4 gives
        /// false and vertex 2 gives true.
        /// </summary>
        private static bool? ReadVertexEditable()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return null;
            try
            {
                using (var tr = doc.Database.TransactionManager.StartOpenCloseTransaction())
                using (TransactionGuard.BeginCommitScope(tr))
                {
                    var ids = SelectedObjects(doc, tr);
                    var settings = ProjectSettings.Load(doc.Database);
                    if (ids.Length != 1)
                        return null;
                    var pole = Drawing.ReadPole(tr, ids[0]);
                    // A missing pole, a pole with no route or an erased route gives null, which
                    // leaves both vertex rows visible.
                    if (pole == null || pole.RouteId.IsNull || pole.RouteId.IsErased)
                        return null;
                    // The route must open as a Polyline; any other entity gives null.
                    if (tr.GetObject(pole.RouteId, OpenMode.ForRead) is not Polyline route)
                        return null;
                    var scale = settings.MetersPerUnit.GetValueOrDefault(1d);
                    var vertices = Drawing.VerticesM(route, scale);
                    var index = Ixdavel.Core.Placement.RouteEditPlanner.NearestVertex(vertices,
                        new Ixdavel.Core.Placement.Pt(pole.Position.X * scale, pole.Position.Y * scale), 0.2);
                    // index > 0 also rejects any negative index.
                    return index > 0 && index < vertices.Count - 1;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// With byRoute, every pole in the drawing whose RouteId matches a selected entity of the
        /// aaj DXF class is collected. Otherwise each selected object is read as a pole and
        /// non-poles are dropped. No poles gives all four flags false.
        /// </summary>
        private static (bool, bool, bool, bool) ReadPoleLocks(bool byRoute)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return default;
            try
            {
                using (var tr = doc.Database.TransactionManager.StartOpenCloseTransaction())
                {
                    var ids = SelectedObjects(doc, tr);
                    var poles = byRoute
                        ? ids.Where(id => id.ObjectClass.DxfName == StringTable.aaj())
                            .SelectMany(id => Drawing.ReadPoles(doc.Database, tr, null).Where(p => p.RouteId == id))
                            .ToList()
                        : ids.Select(id => Drawing.ReadPole(tr, id)).Where(p => p != null).ToList();
                    // The poles are materialized with ToList before this commit, so the flags
                    // below use objects already read.
                    tr.Commit();
                    return (poles.Any(p => p.PlaceLocked), poles.Any(p => !p.PlaceLocked),
                        poles.Any(p => p.MarkLocked), poles.Any(p => !p.MarkLocked));
                }
            }
            catch
            {
                return default;
            }
        }

        /// <summary>
        /// Returns the pickfirst selection with each id replaced by its pole whenever Labels.PoleOf
        /// finds one. Duplicates are dropped and first-seen order is kept. Example: a pole plus its
        /// own label gives one id. Selections over 500 skip the mapping and come back raw, with
        /// labels unreplaced.
        /// </summary>
        internal static ObjectId[] SelectedObjects(Document doc, Transaction tr)
        {
            var ids = SelectionHelper.GetImpliedSelection(doc.Editor);
            if (ids.Length == 0)
                return ids;
            if (ids.Length > 500)
                return ids;
            var result = new List<ObjectId>();
            var seen = new HashSet<ObjectId>();
            foreach (var id in ids)
            {
                var pole = Labels.PoleOf(tr, id);
                var target = pole.IsNull ? id : pole;
                // HashSet.Add returns false for a target already added, so each target enters the
                // result once.
                if (seen.Add(target))
                    result.Add(target);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Classifies the mapped selection and reports its size in count, which stays 0 when there
        /// is no document or nothing is selected. No document, an empty selection or an error all
        /// return pp.
        /// </summary>
        internal static string SelectionCategory(out int count)
        {
            count = 0;
            var doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return StringTable.pp();
            try
            {
                using (var tr = doc.Database.TransactionManager.StartOpenCloseTransaction())
                using (TransactionGuard.BeginCommitScope(tr))
                {
                    var ids = SelectedObjects(doc, tr);
                    if (ids.Length == 0)
                        return StringTable.pp();
                    // count is set before the multi-selection branch, so callers get the size
                    // whichever category is returned.
                    count = ids.Length;
                    if (count > 1)
                    {
                        // For multiple objects the tests run in order: all poles readable by
                        // Drawing.ReadPole give cCL, then all readable by PoleLayout.ReadPole give
                        // cCM.
                        if (ids.All(id => Drawing.ReadPole(tr, id) != null))
                            return StringTable.cCL();
                        if (ids.All(id => PoleLayout.ReadPole(tr, id) != null))
                            return StringTable.cCM();
                        // Otherwise the result is GetString107 only if every object is of the aaj
                        // DXF class and has stored kind GetString107 or Bzr; any other mix gives
                        // cNX.
                        return ids.All(id =>
                        {
                            if (id.ObjectClass.DxfName != StringTable.aaj())
                                return false;
                            var nzKind = NzStore.Kind(tr, tr.GetObject(id, OpenMode.ForRead));
                            return nzKind == StringTable.GetString107() || nzKind == StringTable.Bzr();
                        })
                            ? StringTable.GetString107()
                            : StringTable.cNX();
                    }
                    // A single object counts as a label only when its DXF class and its stored
                    // kind both match.
                    var isLabel = ids[0].ObjectClass.DxfName == StringTable.Wp();
                    if (isLabel)
                    {
                        var nzKind = NzStore.Kind(tr, tr.GetObject(ids[0], OpenMode.ForRead));
                        isLabel = nzKind == StringTable.WQ() || nzKind == StringTable.Wq();
                    }
                    if (isLabel)
                        return StringTable.cNP();
                    var kind = Props.KindOf(tr, ids[0]);
                    // Props.KindOf returning an empty string maps to the unknown category cNX.
                    return kind.Length > 0 ? kind : StringTable.cNX();
                }
            }
            catch
            {
                return StringTable.pp();
            }
        }

        /// <summary>
        /// Both flags default to true. With no document, a selection that isn't exactly one object,
        /// or an error, the span items stay visible.
        /// </summary>
        private static void ReadSelectedRouteSpans(out bool first, out bool second)
        {
            first = true;
            second = true;
            var doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return;
            try
            {
                using (var tr = doc.Database.TransactionManager.StartOpenCloseTransaction())
                using (TransactionGuard.BeginCommitScope(tr))
                {
                    var ids = SelectedObjects(doc, tr);
                    if (ids.Length == 1)
                        ReadRouteSpans(doc.Database, tr, ids[0], out first, out second);
                }
            }
            catch
            {
                first = true;
                second = true;
            }
        }

        /// <summary>
        /// For a route, first requires a non-null FeedChecks.FeederTp result, no service branch and
        /// fewer than three circuits; second requires that result and more than one circuit.
        /// Example: a fed route with 2 circuits gives (true, true), 3 circuits gives (false, true),
        /// 1 circuit gives (true, false), and an unfed route gives (false, false). An id that isn't
        /// a route leaves both true.
        /// </summary>
        internal static void ReadRouteSpans(Database db, Transaction tr, ObjectId id, out bool first, out bool second)
        {
            first = true;
            second = true;
            var route = Drawing.ReadRoute(tr, id, ProjectSettings.Load(db));
            if (route == null)
                return;
            var fed = FeedChecks.FeederTp(db, tr, route, ProjectSettings.Load(db)) != null;
            first = fed && !route.ServiceBranch && route.Circuits.Count < 3;
            second = fed && route.Circuits.Count > 1;
        }

        /// <summary>
        /// Uses the raw pickfirst selection rather than SelectedObjects, so a label is examined
        /// itself and not swapped for its pole. Returns true when the single object's stored data
        /// has one of three type values. One of those values, sW, is also the label type, which is
        /// why CurrentKind calls IsStoredLabel first.
        /// </summary>
        private static bool IsStoredMarker()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return false;
            try
            {
                var ids = SelectionHelper.GetImpliedSelection(doc.Editor);
                if (ids.Length != 1)
                    return false;
                using (var tr = doc.Database.TransactionManager.StartOpenCloseTransaction())
                using (TransactionGuard.BeginCommitScope(tr))
                {
                    var obj = tr.GetObject(ids[0], OpenMode.ForRead);
                    var data = NzStore.Read(tr, obj);
                    // Data that can't be read, or has no type entry, gives a null type, which
                    // matches none of the three values.
                    var type = data?.GetValueOrDefault(StringTable.Nw());
                    return type == StringTable.sW() || type == StringTable.aaP() || type == StringTable.aPg();
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// True for a single object whose stored type is sW and whose stored name starts with
        /// either of two prefixes, compared ordinally. A missing name falls back to GetString30 and
        /// must still match a prefix.
        /// </summary>
        private static bool IsStoredLabel()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return false;
            try
            {
                var ids = SelectionHelper.GetImpliedSelection(doc.Editor);
                if (ids.Length != 1)
                    return false;
                using (var tr = doc.Database.TransactionManager.StartOpenCloseTransaction())
                using (TransactionGuard.BeginCommitScope(tr))
                {
                    var obj = tr.GetObject(ids[0], OpenMode.ForRead);
                    var data = NzStore.Read(tr, obj);
                    if (data != null && data.GetValueOrDefault(StringTable.Nw()) == StringTable.sW())
                    {
                        var name = data.GetValueOrDefault(StringTable.GetString191()) ?? StringTable.GetString30();
                        return name.StartsWith(StringTable.sw(), StringComparison.Ordinal)
                            || name.StartsWith(StringTable.sX(), StringComparison.Ordinal);
                    }
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Mutable table entry. Kinds and Sub default to empty arrays instead of null, so
        /// WhatKind's Contains and Length checks need no null guard.
        /// </summary>
        private sealed class MenuItemDef
        {
            public int Group;
            public string Text = StringTable.GetString30();
            public string Command = StringTable.GetString30();
            public string Icon = StringTable.GetString30();
            public string[] Kinds = Array.Empty<string>();
            public (string Title, string Command)[] Sub = Array.Empty<(string, string)>();
        }

        /// <summary>
        /// One built menu row. A null Show means no condition, Main flags the title or primary row
        /// for the registry, and MenuOnly keeps the row out of ItemsFor.
        /// </summary>
        private sealed record MenuEntry(
            int Group,
            string Text,
            string Command,
            string Icon,
            Func<bool> Show = null,
            bool Main = false,
            bool MenuOnly = false);
    }
}
