namespace Plugin.SEM.Infrastructure
{
    /// <summary>
    /// The states of the running acquisition that every part of the plug-in reads, through S.
    /// </summary>
    public class PublicStates
    {
        public static PublicStates S { get; } = new PublicStates();

        public State<bool> SBFIJob_IsRunning { get; } = new State<bool>();
        public State<bool> SBFIJob_IsStopping { get; } = new State<bool>();
        public State<bool> TestAcquireIsRunning { get; } = new State<bool>();
    }

    /// <summary>
    /// A settable state; V is Value, shorter.
    /// </summary>
    public class State<T>
    {
        public T Value { get; set; }
        public T V => Value;
    }
}
