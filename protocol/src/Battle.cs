using System.Collections.Generic;

/// <summary>
/// Battle-wide flags and the local player's commands. The commands are queued for the local
/// player (BattlePlayers.me) and applied at the start of the next tick.
/// </summary>
public static partial class Battle
{
	public static bool is_online;
	public static bool is_newplayer_guide;
	/// <summary>Set when the round time runs out or the host reports the end.</summary>
	public static bool is_end;
	/// <summary>While paused BattlePlayers does not tick.</summary>
	public static bool isPause;
	/// <summary>Round length in minutes.</summary>
	public static double turnTime = 8;

	static readonly List<int[]> pending = new List<int[]>();

	public static void send_move(int r) { Send(BattlePlayers.OP_MOVE, r); }

	public static void send_stop(int r) { Send(BattlePlayers.OP_STOP, r); }

	/// <summary>Applies the queued move and stop commands now instead of at the next tick.</summary>
	public static void send_move_stop_true()
	{
		int[][] ops = pending.ToArray();
		pending.Clear();
		foreach (int[] op in ops)
		{
			if (op[0] == BattlePlayers.OP_MOVE) BattlePlayers.Move1(BattlePlayers.me, op[1]);
			else BattlePlayers.Stop1(BattlePlayers.me, op[1]);
		}
	}

	/// <summary>Called by BattlePlayers at the start of each tick.</summary>
	internal static void Flush() { send_move_stop_true(); }

	internal static void Clear() { pending.Clear(); }

	static void Send(int opcode, int r)
	{
		if (BattlePlayers.me != null) pending.Add(new[] { opcode, BattleOperation.checkr(r) });
	}
}
