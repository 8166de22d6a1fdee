/*
 * Closed interval over any IComparable type. Both bounds are inclusive, and both range checks fail
 * when either range has Minimum above Maximum.
 */
using System;

public class Range<T> where T : IComparable<T>
{
    public T Minimum { get; set; }
    public T Maximum { get; set; }

    public override string ToString()
    {
        return string.Format("[{0} - {1}]",
            Minimum,
            Maximum);
    }

    public bool IsValid()
    {
        return Minimum.CompareTo(Maximum) <= 0;
    }

    public bool ContainsValue(T value)
    {
        return (Minimum.CompareTo(value) <= 0) && (value.CompareTo(Maximum) <= 0);
    }

    /// <summary>
    /// True when this range lies within the argument; ContainsRange is the reverse. For example, [2
    /// - 5].ContainsRange([3 - 4]) and [3 - 4].IsInsideRange([2 - 5]) both hold.
    /// </summary>
    public bool IsInsideRange(Range<T> Range)
    {
        return
            this.IsValid() &&
            Range.IsValid() &&
            Range.ContainsValue(Minimum) &&
            Range.ContainsValue(Maximum);
    }

    public bool ContainsRange(Range<T> Range)
    {
        return
            this.IsValid() &&
            Range.IsValid() &&
            this.ContainsValue(Range.Minimum) &&
            this.ContainsValue(Range.Maximum);
    }
}
