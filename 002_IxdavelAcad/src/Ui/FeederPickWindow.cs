/*
 * Lists feeder candidates as radio buttons and, on confirm, stores the checked candidate in
 * Chosen. The first usable candidate in list order is preselected and named in a top paragraph. If
 * none is usable, that paragraph is styled as a warning. Each shown option gets a status suffix
 * and up to three failures and two open items beneath it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using App.Text;

namespace Ixdavel.Acad.Ui
{
    public sealed class FeederPickWindow : KlWindowBase
    {
        public CableLayout.FeederCandidate Chosen { get; private set; }

        private readonly List<(RadioButton Button, CableLayout.FeederCandidate Candidate)> _options = new List<(RadioButton, CableLayout.FeederCandidate)>();

        public FeederPickWindow(string lineName, double currentA, IReadOnlyList<CableLayout.FeederCandidate> list) : base(StringTable.Dys() + lineName, 980, 230, 190)
        {
            // Preselection depends on list order: the earliest usable candidate wins.
            CableLayout.FeederCandidate best = list.FirstOrDefault(c => c.Usable);
            Body.Children.Add(Hint(StringTable.DyT() + App.Num(currentA, StringTable.qB()) + StringTable.Dyt()));
            Body.Children.Add(Para(best == null ? StringTable.Dyu() : StringTable.DyU() + best.Text + StringTable.GetString203(), best == null));
            int failedCount = 0;
            foreach (CableLayout.FeederCandidate candidate in list)
            {
                // Passing candidates are always shown, and only the first six failing ones are.
                // The counter advances only for failing candidates, so with eight failures the
                // seventh and eighth are skipped.
                if (!candidate.Passes && ++failedCount > 6)
                    continue;

                RadioButton radioButton = new RadioButton
                {
                    GroupName = StringTable.DyV(),
                    Foreground = Text,
                    Margin = new Thickness(0, 8, 0, 0),
                    FontWeight = candidate == best ? FontWeights.SemiBold : FontWeights.Normal,
                    IsChecked = candidate == best,
                    Content = new TextBlock
                    {
                        Text = candidate.Text + (candidate == best ? StringTable.DyX() : !candidate.Passes ? StringTable.Dyw() : !candidate.Usable ? StringTable.DyW() : best != null && candidate.Open.Count > best.Open.Count ? StringTable.Dyv() : StringTable.GetString30()),
                        TextWrapping = TextWrapping.Wrap
                    }
                };
                Body.Children.Add(radioButton);
                StackPanel details = new StackPanel { Margin = new Thickness(22, 0, 0, 0) };
                foreach (string fail in candidate.Fails.Take(3))
                {
                    details.Children.Add(Para(StringTable.Cjy() + fail, true));
                }
                foreach (string open in candidate.Open.Take(2))
                {
                    details.Children.Add(new TextBlock
                    {
                        Text = StringTable.Dyx() + open,
                        Foreground = Muted,
                        FontSize = 11.0,
                        TextWrapping = TextWrapping.Wrap
                    });
                }
                if (details.Children.Count > 0)
                {
                    Body.Children.Add(details);
                }
                _options.Add((radioButton, candidate));
            }
            Finish(StringTable.DyY(), delegate
            {
                (RadioButton Button, CableLayout.FeederCandidate Candidate) option = _options.FirstOrDefault(o => o.Button.IsChecked == true);
                if (option.Button == null)
                {
                    Status.Text = StringTable.Dyy();
                    return false;
                }
                Chosen = option.Candidate;
                return true;
            });
        }
    }
}
