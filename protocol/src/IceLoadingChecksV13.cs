/// <summary>
/// The loading check IcePartyGame asks before a room reports ready. No argument or setting of the
/// game turns a hold on, so no room is held.
/// </summary>
public static class IceLoadingChecksV13
{
    public static bool HoldReady(string roomId)
    {
        return false;
    }
}
