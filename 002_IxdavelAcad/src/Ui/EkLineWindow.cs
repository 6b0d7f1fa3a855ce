/*
 * Edits one line record's switch, feeder protection, metering and head-cable settings in a window
 * built on KlWindowBase. UpdateEnabled and TryApply both derive the same chain of flags from the
 * place, connection and CT-place combos: metered, in cabinet, via CT, CT in cabinet and has head.
 * UpdateEnabled uses the flags to enable controls, and TryApply uses them to validate input and
 * write it into _l. The place, meter and connection handlers call UpdateEnabled after each change.
 * RefreshHeadChoices rebuilds the cores and section lists for the chosen cable mark, and the
 * _loading flag stops handlers from repopulating lists while they are being filled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AcadTools;
using App.Text;
using Ixdavel.Core;
using Ixdavel.Core.Scheme;

namespace Ixdavel.Acad.Ui
{
    public sealed class EkLineWindow : KlWindowBase
    {
        /// <summary>
        /// Record being edited. TryApply changes it only after every check has passed, so a
        /// rejected apply leaves it untouched.
        /// </summary>
        private readonly KlLineRecord _l;
        /// <summary>
        /// Reference data that resolves a cable mark name to its cores options and sizes.
        /// </summary>
        private readonly Ixdavel.Core.Kl.KlReference _rf;
        private readonly DeviceInputPanel _switch, _mInput, _mAfter;
        private readonly ComboBox _place, _conn, _hMark, _hCores, _hSection, _protKind,
            _ctPlace, _meter, _ctPrim, _ctSec, _ctClass;
        private readonly TextBox _cab, _hLen, _hLay, _ctl;
        private readonly TextBlock _protText;
        /// <summary>
        /// Protection settings edited through FeederWindow. They are shown by RefreshProtectionText
        /// and assigned to _l.Feeder on apply.
        /// </summary>
        private readonly FeederData _feeder;
        /// <summary>
        /// True while lists are being repopulated, so that selection handlers skip their reload
        /// work.
        /// </summary>
        private bool _loading;

        private TextBlock SmallLabel(string text)
        {
            return new TextBlock()
            {
                Text = text,
                Foreground = Text2,
                FontSize = 11.0,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(8.0, 0.0, 4.0, 0.0)
            };
        }

        /// <summary>
        /// Keeps the current cores and section choices when the new mark still offers them and
        /// otherwise selects the first item. With nothing selected, cores fall back to
        /// _l.HeadCores, and section falls back to HeadSection, or to Section when HeadSection is 0
        /// or less. Example: the wanted cores value is 4 and the mark offers 3 and 5, so 3 is
        /// selected.
        /// </summary>
        private void RefreshHeadChoices()
        {
            bool wasLoading = this._loading;
            // Resetting ItemsSource raises selection events, and this flag keeps OnCoresChanged
            // from calling back in.
            this._loading = true;
            // A null mark, for example an unknown name, leads to the default lists built below.
            Ixdavel.Core.Kl.CableMark cableMark = this._rf.Cable(KlWindowBase.Value<string>(this._hMark) ?? StringTable.GetString30());
            int? selected = (this._hCores.SelectedItem as KlWindowBase.Choice)?.Value as int?;
            int wantCores = (!selected.HasValue ? this._l.HeadCores : selected.GetValueOrDefault());
            selected = (this._hSection.SelectedItem as KlWindowBase.Choice)?.Value as int?;
            int wantSection = (!selected.HasValue ? (this._l.HeadSection > 0 ? this._l.HeadSection : this._l.Section) : selected.GetValueOrDefault());
            // With no mark, 4 cores is the only option.
            this._hCores.ItemsSource = (
                from c in ((IEnumerable<int>)(cableMark?.CoresOptions ?? new int[]{ 4 }))
                select new KlWindowBase.Choice(c.ToString(CultureInfo.InvariantCulture), c)).ToArray<KlWindowBase.Choice>();
            this._hCores.SelectedItem = this._hCores.Items.Cast<KlWindowBase.Choice>().FirstOrDefault<KlWindowBase.Choice>((KlWindowBase.Choice c) => object.Equals(c.Value, wantCores)) ?? this._hCores.Items[0];
            ComboBox comboBox = this._hSection;
            IEnumerable<int> sizes = cableMark == null ? null : cableMark.Sizes.Select<Ixdavel.Core.Kl.CableSize, int>((Ixdavel.Core.Kl.CableSize s) => s.SectionMm2);
            // With no mark, the list holds only the wanted section, so the previous value stays
            // selectable.
            if (sizes == null)
            {
                sizes = new int[]{ wantSection };
            }
            comboBox.ItemsSource = (
                from s in sizes
                select new KlWindowBase.Choice(s.ToString(CultureInfo.InvariantCulture), s)).ToArray<KlWindowBase.Choice>();
            this._hSection.SelectedItem = this._hSection.Items.Cast<KlWindowBase.Choice>().FirstOrDefault<KlWindowBase.Choice>((KlWindowBase.Choice s) => object.Equals(s.Value, wantSection)) ?? this._hSection.Items[0];
            // Restoring the saved value, rather than clearing the flag, lets a call made during
            // loading leave loading in effect.
            this._loading = wasLoading;
        }

        /// <summary>
        /// Example of the flags: with a place inside a cabinet and a direct meter, hasHead is true
        /// and the CT and control-cable fields are disabled. With CT metering and the CT outside
        /// the cabinet, hasHead is false and only the control cable is enabled. The flag derivation
        /// must stay identical to the one in TryApply.
        /// </summary>
        private void UpdateEnabled()
        {
            string place = KlWindowBase.Value<string>(this._place) ?? StringTable.pp();
            bool metered = place != StringTable.pp();
            bool inCabinet = MeterPlaces.Cabinet(place);
            // The connection is read only when metered, so a leftover choice has no effect for an
            // unmetered place.
            bool viaCt = (metered ? KlWindowBase.Value<bool>(this._conn) : false);
            bool cabinetCt = (inCabinet ? viaCt : false);
            bool ctInCabinet = (cabinetCt ? KlWindowBase.Value<bool>(this._ctPlace) : false);
            bool directInCabinet = (inCabinet ? !viaCt : false);
            bool hasHead = (directInCabinet ? true : ctInCabinet);
            this._conn.IsEnabled = metered;
            this._meter.IsEnabled = metered;
            this._ctPrim.IsEnabled = viaCt;
            this._ctSec.IsEnabled = viaCt;
            this._ctClass.IsEnabled = viaCt;
            this._ctPlace.IsEnabled = (inCabinet ? viaCt : false);
            this._mInput.IsEnabled = hasHead;
            this._mAfter.IsEnabled = hasHead;
            this._cab.IsEnabled = inCabinet;
            this._hMark.IsEnabled = hasHead;
            this._hCores.IsEnabled = hasHead;
            this._hSection.IsEnabled = hasHead;
            this._hLen.IsEnabled = hasHead;
            this._hLay.IsEnabled = hasHead;
            // Enabled only for CT metering in a cabinet where the CT is not inside that cabinet.
            this._ctl.IsEnabled = ((!inCabinet ? false : viaCt) ? !ctInCabinet : false);
        }

        /// <summary>
        /// Checks run in a fixed order: switch, CT primary, CT secondary, input device, after
        /// device, then head mark and length. The first failure puts its message in Status and
        /// returns false before any field of _l or its feeder is written.
        /// </summary>
        private bool TryApply()
        {
            string place = KlWindowBase.Value<string>(this._place) ?? StringTable.pp();
            bool metered = place != StringTable.pp();
            bool inCabinet = MeterPlaces.Cabinet(place);
            bool viaCt = (metered ? KlWindowBase.Value<bool>(this._conn) : false);
            bool cabinetCt = (inCabinet ? viaCt : false);
            bool ctInCabinet = (cabinetCt ? KlWindowBase.Value<bool>(this._ctPlace) : false);
            bool directInCabinet = (inCabinet ? !viaCt : false);
            bool hasHead = (directInCabinet ? true : ctInCabinet);
            OneLineDevice switchDevice = new OneLineDevice();
            OneLineDevice inputDevice = new OneLineDevice();
            OneLineDevice afterDevice = new OneLineDevice();
            bool switchRead = this._switch.TryReadInput(switchDevice);
            if (!switchRead)
            {
                base.Status.Text = StringTable.DyM();
                return false;
            }
            double ctPrimary;
            // A blank CT primary is accepted. Non-blank text must parse to a number above zero, so
            // "0" is rejected.
            if (viaCt && this._ctPrim.Text.Trim().Length > 0 && (!KlWindowBase.Number(this._ctPrim.Text, out ctPrimary) || ctPrimary <= 0))
            {
                base.Status.Text = StringTable.Dym();
                return false;
            }
            double ctSecondary;
            if (viaCt && this._ctSec.Text.Trim().Length > 0 && (!KlWindowBase.Number(this._ctSec.Text, out ctSecondary) || ctSecondary <= 0))
            {
                base.Status.Text = StringTable.DyN();
                return false;
            }
            if (!this._mInput.TryReadInput(inputDevice))
            {
                base.Status.Text = StringTable.Dyn();
                return false;
            }
            if (!this._mAfter.TryReadInput(afterDevice))
            {
                base.Status.Text = StringTable.DyO();
                return false;
            }
            // The head mark is read only when a head exists. The tests below apply only in that
            // case.
            string headMark = (hasHead ? KlWindowBase.Value<string>(this._hMark) ?? StringTable.GetString30() : StringTable.GetString30());
            double headLength = 0;
            if (hasHead)
            {
                if (headMark.Length == 0)
                {
                    base.Status.Text = StringTable.Dyo();
                    return false;
                }
                // Length stays 0 when there is no head, and that 0 is what gets stored in
                // HeadLengthM.
                if (!KlWindowBase.Number(this._hLen.Text, out headLength) || headLength <= 0)
                {
                    base.Status.Text = StringTable.DyP();
                    return false;
                }
            }
            this._l.SwitchOn = switchDevice.Present;
            this._l.SwitchType = switchDevice.Type;
            this._l.SwitchA = switchDevice.NominalA;
            this._feeder.Fuse = KlWindowBase.Value<bool>(this._protKind);
            // When protection is switched away from a fuse while a fuse-type apparatus is still
            // set, apparatus type and catalog key are reset so the two do not disagree.
            if (!this._feeder.Fuse && DeviceKinds.IsFuseType(this._feeder.ApparatusType))
            {
                this._feeder.ApparatusType = StringTable.GetString30();
                this._feeder.CatalogKey = StringTable.GetString30();
            }
            // The manual flag is set whenever the feeder differs from the stored one. Nothing here
            // clears it.
            if (!CableLayout.SameFeeder(this._feeder, this._l.Feeder))
            {
                this._l.FeederManual = true;
            }
            this._l.Feeder = this._feeder;
            // Fields that do not apply under the current flags get the StringTable fallback or
            // fresh devices, so values left in disabled controls are not stored.
            OneLineMeter oneLineMeter = new OneLineMeter()
            {
                Place = place,
                ViaCt = viaCt,
                CtInCabinet = (cabinetCt ? ctInCabinet : cabinetCt),
                CtRatio = (viaCt ? MeteringReference.Ratio(this._ctPrim.Text, this._ctSec.Text) : StringTable.GetString30()),
                CtClass = (viaCt ? this._ctClass.Text.Trim() : StringTable.GetString30()),
                MeterType = (metered ? this._meter.Text.Trim() : StringTable.GetString30()),
                Input = (hasHead ? inputDevice : new OneLineDevice()),
                After = (hasHead ? afterDevice : new OneLineDevice()),
                CabinetText = (inCabinet ? this._cab.Text.Trim() : StringTable.GetString30()),
                ControlCable = ((inCabinet ? viaCt : false) ? this._ctl.Text.Trim() : StringTable.GetString30()),
                HeadLaying = (hasHead ? this._hLay.Text.Trim() : StringTable.GetString30()),
                HeadLengthM = headLength
            };
            this._l.Meter = oneLineMeter;
            this._l.HeadMark = headMark;
            if (hasHead)
            {
                this._l.HeadCores = KlWindowBase.Value<int>(this._hCores);
                this._l.HeadSection = KlWindowBase.Value<int>(this._hSection);
            }
            else
            {
                // These reset values match the fallbacks RefreshHeadChoices uses: a section of 0
                // makes it fall back to Section, and cores default to 4.
                this._l.HeadSection = 0;
                this._l.HeadCores = 4;
            }
            return true;
        }

        private static KlWindowBase.Choice ToPlaceChoice(string place)
        {
            return new KlWindowBase.Choice(MeterPlaces.Title(place), place);
        }

        private static string NumberLabel(double value)
        {
            return App.Num(value, StringTable.eW());
        }

        private static KlWindowBase.Choice ToMarkChoice(Ixdavel.Core.Kl.CableMark mark)
        {
            // The label combines the mark with material and armour texts. The choice value is the
            // bare mark, so selection matches by mark name.
            string text = mark.Mark
                + StringTable.mW()
                + (mark.Material == StringTable.CMq() ? StringTable.cMK() : StringTable.cMj())
                + StringTable.GetString223()
                + (mark.Armoured ? StringTable.dkR() : StringTable.dCM());
            return new KlWindowBase.Choice(text, mark.Mark);
        }

        private bool MatchesHead(Ixdavel.Core.Kl.CableMark mark)
        {
            // Accepts marks rated up to 1 kV, plus the mark already stored on the line, so an
            // existing higher-voltage choice still matches.
            return mark.VoltageKv <= 1 || mark.Mark == this._l.HeadMark;
        }

        private void RefreshProtectionText()
        {
            string text = CableLayout.FeederText(this._feeder);
            // A null or empty feeder text is replaced by a fallback message.
            this._protText.Text = text != null && text.Length > 0 ? text : StringTable.dkr();
        }

        private void OnFeederClick(object sender, RoutedEventArgs e)
        {
            // The label is refreshed only when the dialog returns true. A null result counts as
            // false.
            if (new FeederWindow(this._feeder, NetCalc.Reference, this._l.Name) { Owner = this }.ShowDialog().GetValueOrDefault())
            {
                this.RefreshProtectionText();
            }
        }

        private void OnPlaceChanged(object sender, SelectionChangedEventArgs e)
        {
            // While CT metering is chosen, the CT-place combo follows whether the new place equals
            // COx(). This is skipped during loading so stored values are not overwritten.
            if (!this._loading && KlWindowBase.Value<bool>(this._conn))
            {
                KlWindowBase.Select(this._ctPlace, (KlWindowBase.Value<string>(this._place) ?? StringTable.GetString30()) == StringTable.COx());
            }
            this.UpdateEnabled();
        }

        private void OnMeterTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this._loading)
            {
                string meterText = this._meter.Text;
                // The meter list depends on the connection kind. The text is saved and restored so
                // the current meter survives the new ItemsSource.
                this._meter.ItemsSource = EkScheme.Metering.MetersFor(KlWindowBase.Value<bool>(this._conn)).ToArray();
                this._meter.Text = meterText;
            }
            this.UpdateEnabled();
        }

        private void OnConnectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.UpdateEnabled();
        }

        private void OnCoresChanged(object sender, SelectionChangedEventArgs e)
        {
            // No rebuild during loading, because RefreshHeadChoices itself changes these
            // selections.
            if (!this._loading)
            {
                this.RefreshHeadChoices();
            }
        }
    }
}
