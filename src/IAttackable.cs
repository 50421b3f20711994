/// <summary>
/// Contract for things that take float damage through a handler and report current and maximum
/// health.
/// </summary>
public interface IAttackable
{
    void OnAttackedHandler(float damageAmount);

    float CurrentHealth();

    float MaxHealth();
}
