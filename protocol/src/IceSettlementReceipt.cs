/*
 * Holds one pending raid settlement and confirms it from a game state. Begin records the raid,
 * mode, user and generation and clears any earlier result, and Accept then checks a state against
 * them.
 */
using System;
using System.Linq;
using static IceExtractionGame;

public sealed class IceSettlementReceipt {
    public string RaidId { get; private set; }
    public string ModeId { get; private set; }
    public string Username { get; private set; }
    public int Generation { get; private set; }
    public History History { get; private set; }
    public bool Confirmed { get { return History != null; } }
    public void Begin(string raidId, string modeId, string username, int generation) {
        RaidId = raidId; ModeId = modeId; Username = username; Generation = generation;
        History = null;
    }
    /// <summary>
    /// Returns false until Begin has set a raid id, and also on a user or generation mismatch or
    /// while a raid is still active.
    /// </summary>
    public bool Accept(State state, string username, int generation) {
        if (string.IsNullOrEmpty(RaidId) || username != Username || generation != Generation ||
            state == null || state.raid != null) return false;
        // A null history counts as empty, and the first entry matching both raid and mode is used.
        History h = (state.history ?? new History[0]).FirstOrDefault(v => v != null && v.id == RaidId && v.modeId == ModeId);
        if (h == null || h.reward == null || h.stats == null || h.finished <= 0) return false;
        if (!new[] { "success", "completed", "death", "timeout", "abandon", "load_failure", "server_error" }.Contains(h.outcome)) return false;
        if (h.cash < 0 || h.reward.gold < 0 || h.reward.experience < 0 || h.stats.rank < 1) return false;
        // Only the first accepted entry is kept, so repeat calls return true without replacing it.
        if (History == null) History = h;
        return true;
    }
}
