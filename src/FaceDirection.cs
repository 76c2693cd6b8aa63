/*
 * Declares an object type that adds nothing to GmObject.
 */
namespace GDF_shockwave;

public class FaceDirection(uint id) : GmObject(id);
