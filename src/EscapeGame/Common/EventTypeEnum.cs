namespace EscapeGame.Common
{
    /// <summary>
    /// イベントの種類
    /// </summary>
    public enum EventTypeEnum
    {
        None,
        Script,
        BgPopup,
        GetItem,
        MoveStage,
        ReplaceBgPopup,
    }
}
