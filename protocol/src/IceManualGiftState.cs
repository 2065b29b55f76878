using System;

/// <summary>
/// The public server state of one manual gold transfer, as the trade panel shows it: the target,
/// gold spent against the limit, the state and reason, and when the next batch may go.
/// </summary>
[Serializable]
public sealed class IceManualGiftState
{
    public bool receiverHold;
    public bool complete;
    public string state = "";
    public string reason = "";
    public int targetUid;
    public int spentGold;
    public int limitGold;
    public long waitUntil;
}
