namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// The processing state of one acquired plane.
    /// </summary>
    public interface ISemPlaneInfo
    {
        int PlaneIndex { get; }
        bool IsProcessed { get; }
        bool IsDeleted { get; }
        /// <summary>
        /// True when the next plane continues this one in the same stack.
        /// </summary>
        bool IsBoundToNext { get; }
    }
}
