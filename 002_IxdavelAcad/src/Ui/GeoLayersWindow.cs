/*
 * Lists each layer with a combo for assigning a GeoKinds kind. The first item leaves the layer to
 * the rule and is labelled with the kind that Classify finds. Apply rebuilds Assigned from scratch
 * from the combos, and Assigned compares layer names ignoring case.
 */
using App.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Ixdavel.Core.Geo;

namespace Ixdavel.Acad.Ui;

public sealed class GeoLayersWindow : KlWindowBase
{
   /// <summary>Назначенные пользователем виды: слой → ключ вида. Пустой ключ
   /// (по правилу) в словарь не попадает.</summary>
   public Dictionary<string, string> Assigned { get; } = new(StringComparer.OrdinalIgnoreCase);

   private readonly List<(string Layer, ComboBox Pick)> _rows = [];

   private const string ByRule = "";

   public GeoLayersWindow(IReadOnlyList<(string Layer, int Features, string LayerColor)> layers,
      GeoKinds kinds, IReadOnlyDictionary<string, string> assigned)
      : base(StringTable.BCl(), 960, 220, 440)
   {
      Body.Children.Add(Hint(StringTable.dag()));
      if (layers.Count == 0)
         Body.Children.Add(Para(StringTable.daH(), true));

      foreach (var (layer, count, color) in layers)
      {
         // Classify is called with a null third argument. A null result changes the first item's
         // text and, when no assignment exists, appends a warning to the row hint.
         var kind = kinds.Classify(layer, color, null);
         var pick = new ComboBox { Height = 24 };
         var items = new List<Choice> { new(StringTable.dah() + (kind is null ? StringTable.daI() : kind.Title), StringTable.GetString30()) };
         items.AddRange(kinds.Kinds.Select(k => new Choice(k.Title, k.Key)));
         pick.ItemsSource = items;
         // Preselects the earlier assignment for this layer, otherwise the rule item.
         Select(pick, assigned.TryGetValue(layer, out var chosen) ? chosen : StringTable.GetString30());

         // Names longer than 40 characters are cut to 40 plus a suffix for display only; _rows
         // keeps the full name for the Assigned key.
         var tail = layer.Length > 40 ? layer.Substring(0, 40) + StringTable.mt() : layer;
         Row(tail, pick, StringTable.dai() + count + (color.Length > 0 ? StringTable.daJ() + color + StringTable.GK() : StringTable.GetString30())
              + (kind is null && !assigned.ContainsKey(layer) ? StringTable.daj() : StringTable.GetString30()));
         _rows.Add((layer, pick));
      }

      Finish(StringTable.Text913(), Apply);
   }

   private bool Apply()
   {
      // Clearing first means a layer switched back to the rule item loses its entry.
      Assigned.Clear();
      foreach (var row in _rows)
      {
         var (layer, pick) = row;
         var key = Value<string>(pick);
         // The pattern skips both null and empty keys, so rule rows add nothing.
         if (key is { Length: > 0 })
            Assigned[layer] = key;
      }
      return true;
   }
}
