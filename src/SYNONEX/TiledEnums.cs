namespace SYNONEX
{
    // Values of a Tiled JSON map's "orientation" and a layer's "type".
    public enum Orientation { orthogonal, isometric, staggered, hexagonal }

    public enum LayerType { tilelayer, objectgroup, imagelayer, group }
}
