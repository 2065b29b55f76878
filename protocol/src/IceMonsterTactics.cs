/*
 * Runs the per-frame AI for monster actors that have a t_penguin config row. Each actor gets a
 * brain keyed by its guid, holding a home point, a seeded random source and timers counted in
 * BattlePlayers.zhen frames. Decisions are made only every 4 to 6 frames: walk back home, engage a
 * perceived player, chase the last seen position, or patrol near home. All movement goes through
 * IceNpcNavigation goals and stops. Returning false hands the actor back to the caller; that
 * happens only when tactics are disabled, the actor is null, or it has no config row.
 */
using System;
using System.Collections.Generic;
using BattleDB;

public static class IceMonsterTactics {
	/// <summary>
	/// Per-actor memory kept between ticks; every timer field is compared against
	/// BattlePlayers.zhen, and Target uses "" for no target.
	/// </summary>
	private sealed class Brain {
		public BattleAnimalMonster Actor;
		public int HomeX, HomeY;
		public int NextThink, NextPatrol;
		public int PatrolX, PatrolY;
		public int LastSeen, SeenX, SeenY;
		public int IgnoreUntil;
		public bool Returning, WasDead;
		public string Target = "";
		public Random Random;
	}

	/// <summary>
	/// Keyed by animal guid; an entry is rebuilt when a different actor object shows up under the
	/// same guid, and Reset clears all of them.
	/// </summary>
	private static readonly Dictionary<string, Brain> brains = new Dictionary<string, Brain>();

	public static void Reset() {
		brains.Clear();
	}

	/// <summary>
	/// Squared distance in long, so callers compare against squared radii without int overflow; for
	/// example (0,0) to (3000,4000) gives 25000000, which is 5000 squared.
	/// </summary>
	private static long Distance(int x, int y, int xx, int yy) {
		long dx = (long)x - xx, dy = (long)y - yy;
		return dx * dx + dy * dy;
	}

	public static bool Tick(BattleAnimalMonster actor) {
		if (!IceBotTactics.Enabled || actor == null) return false;
		if (IceNpcNavigationChecks.Active) {
			IceNpcNavigationChecks.SimulationTick(actor);
			return true;
		}
		t_penguin data = Config.get_t_penguin(actor.player.monster_id);
		if (data == null) return false;
		Brain brain;
		if (!brains.TryGetValue(actor.animal.guid, out brain) || brain.Actor != actor) {
			brain = new Brain { Actor = actor, HomeX = actor.player.birth_x, HomeY = actor.player.birth_y,
				Random = new Random(IceBotRules.StableSeed(actor.animal.guid)) };
			brains[actor.animal.guid] = brain;
		}
		int now = BattlePlayers.zhen;
		// While dead, WasDead is set so that on revival the home point moves to where the actor
		// now stands and any chase state is dropped.
		if (actor.is_die || actor.animal.hp <= 0) { brain.WasDead = true; IceNpcNavigation.Stop(actor); return true; }
		if (brain.WasDead) {
			brain.WasDead = false; brain.HomeX = actor.animal.x; brain.HomeY = actor.animal.y;
			brain.Target = ""; brain.Returning = false;
		}
		// Returns before the navigation tick, so routes do not advance while the battle is paused
		// or ended, or while the actor cannot act or has re_state above zero.
		if (Battle.is_end || !BattlePlayers.start || Battle.isPause || !actor.can_do() || actor.animal.re_state > 0) return true;
		IceNpcNavigation.Tick(actor);
		if (now < brain.NextThink) return true;
		// Thinking runs every 4, 5 or 6 frames, while the navigation tick above still runs on
		// every frame.
		brain.NextThink = now + 4 + brain.Random.Next(3);
		// The leash radius is eyeRange clamped to 30000..90000; an eyeRange of 120000 gives 90000,
		// whose square of 8.1e9 needs long.
		int leash = Math.Max(30000, Math.Min(90000, actor.animal.eyeRange));
		if (Distance(actor.animal.x, actor.animal.y, brain.HomeX, brain.HomeY) > (long)leash * leash) brain.Returning = true;
		if (brain.Returning) {
			actor.player.attack_guid = ""; brain.Target = "";
			// 9000000 is 3000 squared, so within 3000 units of home the return ends; targets are
			// then ignored for 30 frames and patrol waits 40 frames.
			if (Distance(actor.animal.x, actor.animal.y, brain.HomeX, brain.HomeY) < 9000000) {
				brain.Returning = false; brain.IgnoreUntil = now + 30; brain.NextPatrol = now + 40;
				IceNpcNavigation.Stop(actor);
			} else IceNpcNavigation.Goal(actor, brain.HomeX, brain.HomeY, false);
			return true;
		}
		BattleAnimal victim = null;
		// A non-empty attack_guid on the player takes precedence over the brain's own remembered
		// target.
		string current = !string.IsNullOrEmpty(actor.player.attack_guid) ? actor.player.attack_guid : brain.Target;
		BattleAnimal candidate;
		// The current target is kept only if it is a player, the monster can perceive it, and it
		// stands inside the leash circle around home rather than merely near the monster.
		if (now >= brain.IgnoreUntil && !string.IsNullOrEmpty(current) && BattlePlayers.players.TryGetValue(current, out candidate) &&
			candidate is BattleAnimalPlayer && IceBotTactics.CanPerceive(actor, candidate) &&
			Distance(candidate.animal.x, candidate.animal.y, brain.HomeX, brain.HomeY) < (long)leash * leash) {
			victim = candidate;
		}
		// Only type 3 searches for new victims; since best starts at the squared leash, a player
		// must be within the leash of the monster, within the leash of home and perceivable, and
		// the nearest such player wins.
		if (victim == null && data.type == 3 && now >= brain.IgnoreUntil) {
			long best = (long)leash * leash;
			for (int i = 0; i < BattlePlayers.players_list.Count; i++) {
				BattleAnimalPlayer player = BattlePlayers.players_list[i];
				long perception = Distance(actor.animal.x, actor.animal.y, player.animal.x, player.animal.y);
				if (perception < best && Distance(player.animal.x, player.animal.y, brain.HomeX, brain.HomeY) < (long)leash * leash &&
					IceBotTactics.CanPerceive(actor, player)) { best = perception; victim = player; }
			}
		}
		if (victim != null) {
			brain.Target = victim.animal.guid; actor.player.attack_guid = brain.Target;
			brain.SeenX = victim.animal.x; brain.SeenY = victim.animal.y; brain.LastSeen = now;
			// Type 1 never casts. Every 30 frames, or when no route is active, it tries the get_r
			// angle plus 0, 35, ... 245 through checkr, 18000 units from itself, and takes the
			// first walkable point inside the leash.
			if (data.type == 1) {
				if (now >= brain.NextPatrol || !IceNpcNavigation.Inspect(actor).Active) {
					int preferred = BattleOperation.get_r(victim.animal.x, victim.animal.y, actor.animal.x, actor.animal.y);
					for (int attempt = 0; attempt < 8; attempt++) {
						int[] point = BattleOperation.add_distance2(actor.animal.x, actor.animal.y, BattleOperation.checkr(preferred + attempt * 35), 18000);
						if (BattleGrid.can_move(point[0], point[1]) && Distance(point[0], point[1], brain.HomeX, brain.HomeY) <= (long)leash * leash) {
							IceNpcNavigation.Goal(actor, point[0], point[1], false); brain.NextPatrol = now + 30; break;
						}
					}
				}
				return true;
			}
			t_skill skill = Config.get_t_skill(actor.player.skill_id, 1, 0);
			if (skill == null) { IceNpcNavigation.Stop(actor); return true; }
			// Skill range is clamped to 6000..14000; inside it the monster stops and casts toward
			// the victim unless the skill is on cooldown, and outside it the monster routes toward
			// the victim.
			int range = Math.Max(6000, Math.Min(14000, skill.get_range(actor)));
			if (Distance(actor.animal.x, actor.animal.y, victim.animal.x, victim.animal.y) < (long)range * range) {
				IceNpcNavigation.Stop(actor);
				if (!BattlePlayerAI.IsCd(actor, skill)) {
					int r = BattleOperation.get_r(actor.animal.x, actor.animal.y, victim.animal.x, victim.animal.y);
					BattlePlayers.Release1(actor, skill.id, actor.animal.x, actor.animal.y, r);
				}
			} else {
				IceNpcRoute route = IceNpcNavigation.Inspect(actor);
				// A route that failed and is still inside its failure window makes the monster
				// give up: it returns home and ignores targets for 40 frames.
				if (route.Failed && now < route.FailedUntil) {
					brain.Returning = true; brain.IgnoreUntil = now + 40; actor.player.attack_guid = "";
				} else IceNpcNavigation.Goal(actor, victim.animal.x, victim.animal.y, false);
			}
			return true;
		}
		// For under 24 frames after losing sight the monster walks to the last seen position;
		// after that it clears the target and heads home.
		if (brain.Target != "" && now - brain.LastSeen < 24) {
			IceNpcNavigation.Goal(actor, brain.SeenX, brain.SeenY, false); return true;
		}
		if (brain.Target != "") {
			brain.Target = ""; actor.player.attack_guid = ""; brain.Returning = true; return true;
		}
		if (IceNpcNavigation.Inspect(actor).Active) return true;
		// Before the next patrol time the monster stands still rather than keeping an old goal.
		if (now < brain.NextPatrol) { IceNpcNavigation.Stop(actor); return true; }
		// Ordinary monsters patrol a compact area around their original post.
		brain.NextPatrol = now + 80 + brain.Random.Next(60);
		for (int attempt = 0; attempt < 8; attempt++) {
			// Patrol points lie at a random angle, 6000 to 19999 units from home, and must be
			// walkable and at least 4000 units from the actor; after 8 misses it stops until the
			// already advanced patrol time.
			int[] point = BattleOperation.add_distance2(brain.HomeX, brain.HomeY, brain.Random.Next(360), 6000 + brain.Random.Next(14000));
			if (BattleGrid.can_move(point[0], point[1]) && Distance(actor.animal.x, actor.animal.y, point[0], point[1]) >= 4000 * 4000L) {
				brain.PatrolX = point[0]; brain.PatrolY = point[1];
				IceNpcNavigation.Goal(actor, point[0], point[1], false);
				return true;
			}
		}
		IceNpcNavigation.Stop(actor);
		return true;
	}
}
