namespace Ixdavel.Core.Reference
{
    /// <summary>Марка СИП из каталога кабелей: жилы, сечения, диаметр и масса.</summary>
    public sealed class SipMark
    {
        /// <summary>Марка, например «4х16+1х25».</summary>
        public string Mark { get; set; } = "";
        /// <summary>Основные жилы и их сечение, мм².</summary>
        public int MainCores { get; set; }
        public int Section { get; set; }
        /// <summary>Дополнительные жилы (освещения) и их сечение; 0 — нет.</summary>
        public int AuxCores { get; set; }
        public int AuxSection { get; set; }
        public double OuterDiameterMm { get; set; }
        public double MassKgPerKm { get; set; }

        /// <summary>Число фаз: все основные жилы, кроме нулевой.</summary>
        public int Phases => MainCores > 1 ? MainCores - 1 : 1;

        /// <summary>Вид марки: 1 — однофазная, 2 — трёхфазная, 3 — с жилами освещения.</summary>
        public int Kind => AuxCores > 0 ? 3 : MainCores >= 4 ? 2 : 1;
    }
}
