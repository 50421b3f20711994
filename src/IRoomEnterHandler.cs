/// <summary>
/// Callback contract that receives the LevelType, Standard or Shop, of a room being entered.
/// </summary>
public interface IRoomEnterHandler
{
    void OnRoomEntered(LevelType levelType);
}
