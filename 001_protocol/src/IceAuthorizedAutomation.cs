using System.Threading.Tasks;

/// <summary>
/// The operator-authorized automation session (batched heartbeats, automated sales and the
/// independent gift task). The session is granted only by the operator's tool, which this client
/// does not include, so no session exists: the account's own heartbeat runs and the player keeps
/// the controls.
/// </summary>
public static class IceAuthorizedAutomation
{
    public static bool HasSession { get { return false; } }

    public static bool ControlsActive { get { return HasSession; } }

    public static bool TryBatchHeartbeat(string token, out Task<string> batched)
    {
        batched = null;
        return HasSession && !string.IsNullOrEmpty(token);
    }

    public static void TickHeartbeat() { }

    /// <summary>Stops the independent gift task shown in the trade panel; confirmed transfers stay.</summary>
    public static void CancelIndependentGift()
    {
        IceTradePanel.EndIndependentGift();
    }
}
