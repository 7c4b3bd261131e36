namespace DesertWars
{
    // Named by the weapon and car defs; nothing here names a value.
    public enum F3DFXType
    {
    }

    public enum CrosshairType
    {
    }

    public enum CarHullType
    {
    }
}
