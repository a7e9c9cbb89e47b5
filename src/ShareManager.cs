/// <summary>
/// Hands share links to the host app, which shares them.
/// </summary>
public class ShareManager
{
    private static ShareManager instance;

    public static ShareManager Instance
    {
        get { return instance ?? (instance = new ShareManager()); }
    }

    public void ShareToWechatTimeline(string url)
    {
        YQMessageReceiver.Instance.SendMessageToMobile("shareToWechatTimeline", new string[] { url });
    }
}
