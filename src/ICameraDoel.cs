namespace GDF_shockwave
{
    /// <summary>
    /// Een instantie die de camera mag volgen. De code speurt daarmee door alle instanties
    /// (zoals GML obj_parameter op naam) en kiest onder de doelen op beeld de meest nabije
    /// (uit GML: scr_DrawView).
    /// </summary>
    public interface ICameraDoel
    {
        bool Bestaat { get; }

        double TekenX { get; }

        double TekenY { get; }

        double TekenZ { get; }

        double TekenRichting { get; }
    }
}
