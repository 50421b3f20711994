/// <summary>
/// Adds no behaviour; only its box data and prefab differ.
/// </summary>
public class BlackBox : Box
{
}
