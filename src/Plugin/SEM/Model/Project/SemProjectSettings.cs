/*
 * Holds the project's job state in a single VsJobSettings that reports each real change. Every
 * setter goes through Set, which raises PropertyChanged only when the value differs.
 * ProcessingHelperNoExtDep forwards that event as SemProjectSettingsChanged with the property
 * name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Plugin.SEM.Interfaces;

namespace Plugin.SEM.Model.Project
{
    /// <summary>
    /// The settings of the current project.
    /// </summary>
    public class SemProjectSettings
    {
        /// <summary>
        /// This is get-only, so handlers subscribed to it at start-up stay attached for the life of
        /// the settings.
        /// </summary>
        public VsJobSettings VsJobSettings { get; } = new VsJobSettings();
    }

    /// <summary>
    /// The state of the serial sectioning job; each change raises PropertyChanged.
    /// </summary>
    public class VsJobSettings : IVsJobSettings
    {
        private bool isProcessingSuspended;
        private int totalNumberOfSlicesPerformed;
        private int totalNumberOfSlices;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsProcessingSuspended
        {
            get { return isProcessingSuspended; }
            set { Set(ref isProcessingSuspended, value); }
        }

        public int TotalNumberOfSlicesPerformed
        {
            get { return totalNumberOfSlicesPerformed; }
            set { Set(ref totalNumberOfSlicesPerformed, value); }
        }

        public int TotalNumberOfSlices
        {
            get { return totalNumberOfSlices; }
            set { Set(ref totalNumberOfSlices, value); }
        }

        /// <summary>
        /// CallerMemberName fills propertyName with the calling property, such as
        /// TotalNumberOfSlicesPerformed. Setting 4 when the value is already 4 returns early, so no
        /// event is raised.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            // The field is written before the event, so handlers read the new value.
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
