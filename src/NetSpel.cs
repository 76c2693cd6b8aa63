namespace GDF_shockwave
{
    public enum NetRol
    {
        Geen,   // geen online spel
        Host,   // rekent de spelsimulatie
        Klant,  // ontvangt toestanden
    }

    /// <summary>Wat er verzonden wordt (1 = stil, 2 = nabootsen, 3 = volgen).</summary>
    public enum NetSoort
    {
        Geen,
        Stil,
        Nabootsen,
        Volgen,
    }
}
