using System.Windows;

namespace Rendario.Applications.Perseus.Plugin.SEM.MEA.Datastructures
{
    /// <summary>
    /// What is scanned of a single tile.
    /// </summary>
    public class ScanSet
    {
        /// <summary>
        /// The scanned part of the tile, relative to the tile (1 x 1); null scans the whole tile.
        /// </summary>
        public Rect? ReducedArea { get; set; }
    }
}
