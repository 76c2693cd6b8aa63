namespace GDF_shockwave
{
    /// <summary>Hoe een instantie zich gedraagt: zelf rekenen, stilstaan, nabootsen of volgen.</summary>
    public enum Gedrag
    {
        Rekenen,
        Stil,
        Nabootsen,
        Volgen,
    }

    /// <summary>
    /// De standaardvorm van een instantie.
    /// </summary>
    public enum Vorm
    {
        Blok,    // het exacte blokje

        Cilinder,
        Bol,
        Kegel,
    }
}
