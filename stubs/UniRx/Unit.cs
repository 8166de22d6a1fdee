// Stand-in for UniRx's Unit, Pair<T> and FrameCountType.
namespace UniRx
{
    /// <summary>The one value of a stream that only says that something happened.</summary>
    public struct Unit
    {
        public override string ToString() => "()";
    }

    /// <summary>Two neighbouring values of a stream (Pairwise).</summary>
    public struct Pair<T>
    {
        public Pair(T previous, T current)
        {
            Previous = previous;
            Current = current;
        }

        public T Previous { get; }
        public T Current { get; }

        public override string ToString() => "(" + Previous + ", " + Current + ")";
    }

    /// <summary>Which moment of the frame a frame operator counts: after Update, or at the end of the frame.</summary>
    public enum FrameCountType
    {
        Update,
        EndOfFrame
    }
}
