/// <summary>
/// The UI layers under YJUI/UI, from the lowest to the topmost.
/// </summary>
public enum YJUIType
{
    Hud,
    Normal,
    Cover,
    Overlay
}
