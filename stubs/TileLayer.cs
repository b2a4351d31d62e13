// Stand-in for the host program's tile sets (Maps.Plugins.Interfaces): the interfaces the plug-in
// reads and the plain classes the host would create for them.
using System.Collections.Generic;

namespace Maps.Plugins.Interfaces
{
    /// <summary>
    /// A grid of tiles acquired plane by plane; Tiles is indexed [column, row].
    /// </summary>
    public interface ITileLayer
    {
        string DisplayName { get; }
        int Rows { get; }
        int Columns { get; }
        int TilePixelWidth { get; }
        int TilePixelHeight { get; }
        /// <summary>Overlap of neighbouring tiles as a fraction of the tile width.</summary>
        double OverlapX { get; }
        /// <summary>Overlap of neighbouring tiles as a fraction of the tile height.</summary>
        double OverlapY { get; }
        ITile[,] Tiles { get; }
        /// <summary>The acquired planes, keyed by plane index.</summary>
        IDictionary<int, PlaneInfo> PlaneInfos { get; }
    }

    public interface ITile
    {
        bool Acquired { get; }
    }

    /// <summary>
    /// A length, as the host gives the depth of a plane.
    /// </summary>
    public class Length
    {
        public double Meters { get; set; }
    }

    public class PlaneInfo
    {
        public PlaneInfo(double depthInMeters)
        {
            PlaneDepth = new Length { Meters = depthInMeters };
        }

        public Length PlaneDepth { get; }
    }

    public class Project
    {
        public string DisplayName { get; set; }
    }

    public class Tile : ITile
    {
        public bool Acquired { get; set; }
    }

    public class TileLayer : ITileLayer
    {
        /// <summary>
        /// Creates the layer with a tile, not yet acquired, at each of its columns and rows.
        /// </summary>
        public TileLayer(string displayName, int columns, int rows)
        {
            DisplayName = displayName;
            Columns = columns;
            Rows = rows;
            Tiles = new ITile[columns, rows];
            for (var column = 0; column < columns; column++)
                for (var row = 0; row < rows; row++)
                    Tiles[column, row] = new Tile();
        }

        public string DisplayName { get; }
        public int Rows { get; }
        public int Columns { get; }
        public int TilePixelWidth { get; set; }
        public int TilePixelHeight { get; set; }
        public double OverlapX { get; set; }
        public double OverlapY { get; set; }
        public ITile[,] Tiles { get; }
        public IDictionary<int, PlaneInfo> PlaneInfos { get; } = new Dictionary<int, PlaneInfo>();
    }
}
