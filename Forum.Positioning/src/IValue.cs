namespace Forum.Positioning
{
    /// <summary>
    /// A value stored on a graph edge: it has a scalar size and can be added to another value
    /// (e.g. distances along a path).
    /// </summary>
    public interface IValue
    {
        double Value { get; }

        IValue Plus(IValue other);
    }
}
