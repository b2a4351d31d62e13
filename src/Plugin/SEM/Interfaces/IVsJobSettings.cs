using System.ComponentModel;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// The state of the serial sectioning job; raises PropertyChanged when a value changes.
    /// </summary>
    public interface IVsJobSettings : INotifyPropertyChanged
    {
        bool IsProcessingSuspended { get; }
        int TotalNumberOfSlicesPerformed { get; }
        /// <summary>
        /// The number of cuts the job plans.
        /// </summary>
        int TotalNumberOfSlices { get; }
    }
}
