// Stand-in for the host program's base types (Rendario.Applications.Perseus.Base.Types).
using System;

namespace Rendario.Applications.Perseus.Base.Types
{
    /// <summary>
    /// Event data that carries one value.
    /// </summary>
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T data)
        {
            Data = data;
        }

        public T Data { get; }
    }

    /// <summary>
    /// Two values of one type, such as the column (X) and row (Y) of a tile.
    /// </summary>
    public class Pair<T>
    {
        public Pair(T x, T y)
        {
            X = x;
            Y = y;
        }

        public T X { get; }
        public T Y { get; }
    }
}
