/// <summary>
/// Rarity levels from Frequent as 0 to Legendary as 7; None is -1, so the default value is
/// Frequent.
/// </summary>
public enum Rarity
{
    None = -1,
    Frequent,
    Average,
    Uncommon,
    Rare,
    Epic,
    DaBomb,
    Mythical,
    Legendary
}
