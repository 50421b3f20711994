/// <summary>
/// Single-method contract whose parameterless handler implementers provide for respawning.
/// </summary>
public interface IRespawnable
{
    void IRespawnHandler();
}
