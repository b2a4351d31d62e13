namespace Rendario.Applications.Perseus.Plugin.SEM.MEA.Datastructures
{
    /// <summary>
    /// The energy levels of a multi-energy acquisition.
    /// </summary>
    public class MeaSettings
    {
        public int NumberOfEnergyLevels { get; set; }
        public int NumberOfUsedEnergyLevels { get; set; }
        /// <summary>
        /// The index, among the used energy levels, of the one the others are registered to.
        /// </summary>
        public int UsedEnergiesReferenceEnergyIndex { get; set; }
    }
}
