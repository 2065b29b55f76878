using System.Threading.Tasks;

/// <summary>
/// The operator-authorized automation session: a signed-in account running under a validated
/// multi-instance lease (IcePcSecurity.Lease). Under it the automation drives the battle controls
/// and owns the automated sales and the independent gift task. The lease endpoint refuses every
/// lease here, so no session opens and the player keeps the controls; heartbeats are the
/// account's own, never batched.
/// </summary>
public static class IceAuthorizedAutomation
{
    public static bool HasSession { get { return IcePcSecurity.Lease.Length > 0 && IcePcSecurity.Ready && IcePcAccountStore.IsAuthenticated; } }

    public static bool ControlsActive { get { return HasSession && IcePcGame.InBattle; } }

    /// <summary>No batching service exists for this client, so each heartbeat is sent on its own.</summary>
    public static bool TryBatchHeartbeat(string token, out Task<string> batched)
    {
        batched = null;
        return false;
    }

    public static void TickHeartbeat() { }

    /// <summary>Stops the independent gift task shown in the trade panel; confirmed transfers stay.</summary>
    public static void CancelIndependentGift()
    {
        IceTradePanel.EndIndependentGift();
    }
}
