/// <summary>
/// Read-only width and depth, as floats, of a sized object.
/// </summary>
public interface ISize
{
    float Width { get; }

    float Depth { get; }
}
