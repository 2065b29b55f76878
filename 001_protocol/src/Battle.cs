using System.Collections.Generic;
using protocol.game;

/// <summary>
/// Battle-wide flags and the local player's commands. Offline (is_online false) the commands go
/// straight into BattlePlayers as msg_battle_op, applied at the next tick.
/// </summary>
public static class Battle
{
	public static bool is_online;
	public static bool is_newplayer_guide;
	/// <summary>Set when the round time runs out or the host reports the end.</summary>
	public static bool is_end;
	/// <summary>While paused BattlePlayers does not tick.</summary>
	public static bool isPause;
	/// <summary>Round length in minutes.</summary>
	public static double turnTime = 8;
	public static BattlePanel battle_panel;

	static readonly List<msg_battle_op> pending = new List<msg_battle_op>();

	public static void send_move(int r) { Send(BattlePlayers.OP_MOVE, r); }

	public static void send_stop(int r) { Send(BattlePlayers.OP_STOP, r); }

	/// <summary>Applies the queued move and stop commands now instead of at the next tick.</summary>
	public static void send_move_stop_true()
	{
		msg_battle_op[] ops = pending.ToArray();
		pending.Clear();
		foreach (msg_battle_op op in ops) BattlePlayers.In(op);
	}

	/// <summary>Called by BattlePlayers at the start of each tick.</summary>
	internal static void Flush() { send_move_stop_true(); }

	internal static void Clear() { pending.Clear(); }

	static void Send(int opcode, int r)
	{
		if (BattlePlayers.me == null) return;
		ulong guid;
		if (!ulong.TryParse(BattlePlayers.me.animal.guid, out guid)) return;
		var op = new msg_battle_op { zhen = BattlePlayers.zhen, opcode = opcode, guid = guid };
		op.param_ints.Add(BattleOperation.checkr(r));
		pending.Add(op);
	}
}
