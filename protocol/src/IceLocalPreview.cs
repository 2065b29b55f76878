/// <summary>
/// The locked local preview build: it reaches no service but the loopback port 1, and refuses
/// service changes and checkout. This client is the full build, so the preview lock is off.
/// </summary>
public static class IceLocalPreview
{
    public static bool Enabled { get { return false; } }

    public static string LockedMessage { get { return IceLocalization.T("本地预览版不连接账号服务。"); } }
}
