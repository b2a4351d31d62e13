namespace Rendario.Applications.Perseus.Plugin.SEM.MEA.Datastructures
{
    /// <summary>
    /// The energies of one cut: their number, the reference energy and the position of each
    /// energy in the cut's slices.
    /// </summary>
    public class EnergyStackInfo
    {
        public int Ne { get; set; }
        public int RefEnergyIndex { get; set; }
        public int[] OrderedEnergyPositions { get; set; }
    }
}
