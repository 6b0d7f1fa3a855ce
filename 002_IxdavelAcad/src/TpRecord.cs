/*
 * TpRecord holds one substation's data: its drawing object and position, its transformer keys, its
 * input, protection and coupler apparatus, and an optional 6(10) kV switchgear scheme. RuToScheme
 * copies the upper apparatus and the coupler from Ru into the flat properties, and SchemeToRu
 * copies them back into Ru. RuOrDefault builds a standard scheme from those same properties when
 * Ru is null. FeederData is a flat set of inputs for one feeder branch, with a shallow copy.
 */
using System.Linq;
namespace Ixdavel.Acad;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Scheme;

public sealed class TpRecord
{
	public ObjectId Id { get; set; }

	public Point3d Position { get; set; }

	public string Name { get; set; } = "";

	public string TransformerKey { get; set; } = "";

	public string Transformer2Key { get; set; } = "";

	/// <summary>
	/// The transformer is looked up by key on every read, and the result is null when no reference
	/// entry matches.
	/// </summary>
	public TransformerInfo? Transformer => App.Reference.Transformers.FirstOrDefault(b => b.Key == TransformerKey);

	/// <summary>
	/// An empty key gives null. That makes the substation single-section in RuOrDefault and
	/// SchemeToRu.
	/// </summary>
	public TransformerInfo? Transformer2
		=> Transformer2Key.Length > 0
			? App.Reference.Transformers.FirstOrDefault(b => b.Key == Transformer2Key)
			: null;

	public double? InputA { get; set; }

	public string InputKind { get; set; } = DeviceKinds.CircuitBreaker;

	public string InputType { get; set; } = "";

	public double? InputProtA { get; set; }

	public string InputProtKind { get; set; } = DeviceKinds.None;

	public string InputProtType { get; set; } = "";

	public bool Existing { get; set; }

	public ExistingLoad Existing1 { get; set; } = new();

	public ExistingLoad Existing2 { get; set; } = new();

	public bool ManualRotation { get; set; }

	public double? CouplerA { get; set; }

	public string CouplerKind { get; set; } = DeviceKinds.CircuitBreaker;

	public string CouplerType { get; set; } = "";

	/// <summary>Трансформатор секции: 1 → по умолчанию, 2 → секция 2.</summary>
	public TransformerInfo? TransformerOf(int bus) => bus == 2 && Transformer2 != null ? Transformer2 : Transformer;

	public double? ExistingK { get; set; }

	/// <summary>Учтённая нагрузка секции: 1 → Existing1, 2 → Existing2.</summary>
	public ExistingLoad ExistingOf(int bus) => bus == 2 ? Existing2 : Existing1;

	/// <summary>Схема РУ 6(10) кВ.</summary>
	public RuConfig? Ru { get; set; }

	/// <summary>Схема РУ, при отсутствии — типовая под секции ТП.</summary>
	public RuConfig RuOrDefault()
	{
		// The section count depends on whether the second key resolves to a transformer, not just
		// on whether a key is set.
		var buses = Transformer2 != null ? 2 : 1;
		var c = Ru;
		// A stored scheme is aligned to the section count in place and then returned, so this call
		// can change Ru.
		if (c != null) { c.Align(buses); return c; }
		var def = RuConfig.Default(buses);
		// A protection device takes precedence over the input breaker. For example, if
		// InputProtKind is not None, its kind, type and rating are used instead of the Input
		// fields.
		var src = InputProtKind != DeviceKinds.None ? (InputProtKind, InputProtType, InputProtA) : (InputKind, InputType, InputA);
		// Generator sources are skipped. If the chosen kind is None, the source keeps the
		// apparatus that the default scheme gave it.
		foreach (var s in def.Sources.Where(b => !b.IsGenerator))
			if (src.Item1 != DeviceKinds.None)
				s.Apparatus = new RuApparatus { Kind = src.Item1, Type = src.Item2, NominalA = src.Item3 };
		// Couplers always take the coupler fields, even when CouplerKind is None.
		foreach (var x in def.Couplers)
			x.Apparatus = new RuApparatus { Kind = CouplerKind, Type = CouplerType, NominalA = CouplerA };
		return def;
	}

	/// <summary>Подтягивает из схемы: ввод от энергосистемы (верх), секционный. Секции — селект ТП.</summary>
	public void RuToScheme()
	{
		if (Ru is null) return;
		var up = Ru.Sources.FirstOrDefault(b => !b.IsGenerator)?.Apparatus;
		if (up != null)
		{
			// A None apparatus clears only the protection fields. The input breaker fields stay as
			// they were.
			if (up.Kind == DeviceKinds.None)
			{
				InputProtKind = DeviceKinds.None; InputProtType = ""; InputProtA = null;
			}
			else if (up.Kind == DeviceKinds.CircuitBreaker)
			{
				// A breaker becomes the input device, and any separate protection is cleared.
				InputKind = up.Kind; InputType = up.Type; InputA = up.NominalA;
				InputProtKind = DeviceKinds.None; InputProtType = ""; InputProtA = null;
			}
			else
			{
				// Any other kind becomes the protection device, and the input breaker fields are
				// left unchanged.
				InputProtKind = up.Kind; InputProtType = up.Type; InputProtA = up.NominalA;
			}
		}
		var cpl = Ru.Couplers.FirstOrDefault()?.Apparatus;
		// A coupler of kind None leaves the coupler fields unchanged.
		if (cpl != null && cpl.Kind != DeviceKinds.None)
		{
			CouplerKind = cpl.Kind; CouplerType = cpl.Type; CouplerA = cpl.NominalA;
		}
	}

	/// <summary>Верхний аппарат (защита или вводной) → схема РУ 6(10) кВ.</summary>
	public void SchemeToRu()
	{
		if (Ru is null) return;
		Ru.Align(Transformer2 != null ? 2 : 1);
		// This uses the same precedence as RuOrDefault: protection first, then the input device.
		var src = InputProtKind != DeviceKinds.None ? (InputProtKind, InputProtType, InputProtA) : (InputKind, InputType, InputA);
		foreach (var s in Ru.Sources.Where(b => !b.IsGenerator))
			if (src.Item1 != DeviceKinds.None)
			{
				// The values are written into the existing apparatus objects rather than into new
				// ones.
				s.Apparatus.Kind = src.Item1; s.Apparatus.Type = src.Item2; s.Apparatus.NominalA = src.Item3;
			}
		foreach (var x in Ru.Couplers)
		{
			// Unlike sources, couplers also receive a None kind.
			x.Apparatus.Kind = CouplerKind; x.Apparatus.Type = CouplerType; x.Apparatus.NominalA = CouplerA;
		}
	}
}

/// <summary>Исходные данные ветви фидера.</summary>
public sealed class FeederData
{
	public string Name { get; set; } = "";

	public string ApparatusType { get; set; } = "";

	public double? NominalA { get; set; }

	public bool Unz { get; set; }

	public double? UnzA { get; set; }

	public double? UnzK { get; set; }

	public double? UnzTimeS { get; set; }

	/// <summary>
	/// The UNZ settings count as complete only when all three values are set.
	/// </summary>
	public bool UnzData => UnzA != null && UnzK != null && UnzTimeS != null;

	public double? InstantaneousA { get; set; }

	public double? TripA { get; set; }

	public double? TripTimeS { get; set; }

	public string Curve { get; set; } = "";

	public bool Fuse { get; set; }

	/// <summary>
	/// The branch is treated as a fuse when the flag is set or when the apparatus type is
	/// recognised as a fuse type.
	/// </summary>
	public bool IsFuse => Fuse || DeviceKinds.IsFuseType(ApparatusType);

	public int Bus { get; set; } = 1;

	/// <summary>Выбранная позиция из каталога аппаратов; пустая — нет.</summary>
	public string CatalogKey { get; set; } = "";

	/// <summary>
	/// Every property is a string, a number or a bool, so the shallow copy can be edited separately
	/// from the original.
	/// </summary>
	public FeederData Clone() => (FeederData)MemberwiseClone();
}
