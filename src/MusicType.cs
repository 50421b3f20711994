/// <summary>
/// Music kinds, numbered Tutorial 0, Level 1 and Store 2.
/// </summary>
public enum MusicType
{
    Tutorial,
    Level,
    Store
}
