/*
 * Mutable processing state of one plane; only its index is fixed at construction.
 */
using Plugin.SEM.Interfaces;

namespace Plugin.SEM.Model.Project
{
    /// <summary>
    /// The processing state of one acquired plane.
    /// </summary>
    public class SemPlaneInfo : ISemPlaneInfo
    {
        /// <summary>
        /// By default a plane is bound to the next plane and not yet processed; IsDeleted starts
        /// false.
        /// </summary>
        public SemPlaneInfo(int planeIndex, bool isBoundToNext = true, bool isProcessed = false)
        {
            PlaneIndex = planeIndex;
            IsBoundToNext = isBoundToNext;
            IsProcessed = isProcessed;
        }

        public int PlaneIndex { get; }
        public bool IsProcessed { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsBoundToNext { get; set; }
    }
}
