/// <summary>
/// Two level kinds; Standard is 0, so it is the default value.
/// </summary>
public enum LevelType
{
    Standard,
    Shop
}
