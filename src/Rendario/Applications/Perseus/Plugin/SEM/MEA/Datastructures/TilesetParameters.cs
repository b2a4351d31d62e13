namespace Rendario.Applications.Perseus.Plugin.SEM.MEA.Datastructures
{
    /// <summary>
    /// The tile grid of a tileset: Nx columns and Ny rows overlapping by a fraction of a tile.
    /// </summary>
    public class TilesetParameters
    {
        public string Name { get; set; }
        public int Nx { get; set; }
        public int Ny { get; set; }
        public double OverlapX { get; set; }
        public double OverlapY { get; set; }
        public ScanSet ScanSetForSingleTile { get; set; }
    }
}
