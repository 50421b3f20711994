/// <summary>
/// Seven primary states, numbered from Avoid as 0 to ShootChase as 6.
/// </summary>
public enum PrimaryState
{
    Avoid,
    Chase,
    Hunt,
    Eat,
    EatChase,
    Shoot,
    ShootChase
}
