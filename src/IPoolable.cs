/// <summary>
/// Pairs a parameterless event subscribers can hook with a handler method, for objects kept in a
/// pool.
/// </summary>
public interface IPoolable
{
    event System.Action OnReturnedToPool;

    void OnReturnToPoolHandler();
}
