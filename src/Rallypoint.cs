/*
 * Marker object whose only setup is the rally-point collision mask.
 */
namespace GDF_shockwave;

public class Rallypoint(uint id) : GmObject(id)
{
    protected override void Voorbereiden()
    {
        masker = Masker.Rallypoint;
    }
}
