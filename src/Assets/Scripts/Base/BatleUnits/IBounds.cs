/// <summary>
/// Four float edges of an extent: left, right, front and back.
/// </summary>
public interface IBounds
{
    float Left { get; }
    float Right { get; }
    float Front { get; }
    float Back { get; }
}
