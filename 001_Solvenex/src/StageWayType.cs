namespace Solvenex
{
/// <summary>
/// Entry and exit connect to other stages, while the last two link the main stage with secret
/// rooms.
/// </summary>
public enum StageWayType
{
    StageEntry,     //该stage（某关）的入口
    StageExit,      //该stage（某关）的出口
    StageToRoom,    //main stage（主线某关）通往秘密关卡的道路
    RoomToStage    //secrect stage（秘密某关）通往主线Stage的的道路
}
}
