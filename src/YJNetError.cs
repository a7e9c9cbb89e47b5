/// <summary>
/// Why the connection to the game server failed.
/// </summary>
public enum YJNetError
{
    ConnectFailed,
    SendFailed,
    Disconnected
}
