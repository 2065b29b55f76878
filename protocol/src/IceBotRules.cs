using System;
using System.Collections.Generic;

/// <summary>
/// The tuning rules the bot and monster AI read. Times are battle ticks at 20 per second; chances
/// are percentages; distances are in the battle's units (1/10000 of a world unit). Bots come in
/// four tiers (baseline, basic, control, advanced; the index picks the skill order in IceBotTactics)
/// and have a skill rating from 10 to 95: a higher tier or rating reacts, thinks and aims faster.
/// </summary>
public static class IceBotRules
{
	static readonly string[] tiers = { "baseline", "basic", "control", "advanced" };

	/// <summary>
	/// A seed from a guid that is the same on every run and machine (FNV-1a over the characters;
	/// string.GetHashCode differs between runtimes), never negative.
	/// </summary>
	public static int StableSeed(string guid)
	{
		uint hash = 2166136261;
		foreach (char c in guid ?? "") {
			hash ^= c;
			hash *= 16777619;
		}
		return (int)(hash & int.MaxValue);
	}

	/// <summary>The tier's index (0 to 3), or -1 for a name that is not a tier.</summary>
	public static int TierIndex(string tier)
	{
		return Array.IndexOf(tiers, tier);
	}

	static int Tier(int tier)
	{
		return Math.Max(0, Math.Min(tiers.Length - 1, tier));
	}

	static int Rating(int rating)
	{
		return Math.Max(10, Math.Min(95, rating));
	}

	static int Clamp(int value, int min, int max)
	{
		return Math.Max(min, Math.Min(max, value));
	}

	/// <summary>Delay from first seeing a target to acting on it: 15 ticks at rating 10 down to 3.</summary>
	public static int ReactionTicks(int tier, int rating)
	{
		return Clamp(16 - Rating(rating) * 12 / 100 - Tier(tier), 3, 16);
	}

	/// <summary>Ticks between decisions (before up to 2 random ones): 8 at rating 10 down to 3.</summary>
	public static int ThinkTicks(int tier, int rating)
	{
		return Clamp(8 - Rating(rating) / 20 - Tier(tier), 3, 8);
	}

	/// <summary>Chance that a usable skill is cast on a decision: 30% at rating 10, at most 90%.</summary>
	public static int SkillChance(int tier, int rating)
	{
		return Clamp(25 + Rating(rating) / 2 + Tier(tier) * 5, 20, 90);
	}

	/// <summary>Aiming time before a chosen skill fires: 11 ticks at rating 10 down to 2.</summary>
	public static int WindupTicks(int tier, int rating)
	{
		return Clamp(12 - Rating(rating) / 10 - Tier(tier), 2, 12);
	}

	/// <summary>Largest miss of a skill's aim point on each axis: 3700 units at rating 10 down to 200.</summary>
	public static int SkillError(int tier, int rating)
	{
		return Math.Max(200, 4000 - Rating(rating) * 30 - Tier(tier) * 400);
	}

	/// <summary>Delay before stepping out of a seen hazard: 13 ticks at rating 10 down to 2.</summary>
	public static int DodgeTicks(int tier, int rating)
	{
		return Clamp(14 - Rating(rating) / 8 - Tier(tier) * 2, 2, 14);
	}

	/// <summary>Largest angle, either way, a basic attack strays from its target.</summary>
	public static int AimDegrees(int tier)
	{
		return new[] { 12, 9, 6, 4 }[Tier(tier)];
	}

	/// <summary>Ticks between basic attacks (before up to 3 random ones).</summary>
	public static int BasicDelayTicks(int tier)
	{
		return new[] { 16, 14, 12, 10 }[Tier(tier)];
	}

	/// <summary>Ticks before the strafe side is reconsidered (before up to 24 random ones).</summary>
	public static int StrafeTicks(int tier)
	{
		return new[] { 40, 34, 28, 22 }[Tier(tier)];
	}

	/// <summary>Chance the strafe side flips when reconsidered.</summary>
	public static int StrafeChance(int tier)
	{
		return new[] { 20, 30, 40, 50 }[Tier(tier)];
	}

	/// <summary>
	/// Whether a bot falls back from a fight. It starts below 30% hp (profile 1, the finisher: 25%;
	/// profile 2: 40%), or with no ammo left in extraction mode, and keeps going until hp is 25
	/// points of a hundred above that threshold and it has ammo again.
	/// </summary>
	public static bool KeepRetreating(bool retreating, double hpRatio, int ammo, bool extraction, int profile)
	{
		double threshold = profile == 1 ? .25 : profile == 2 ? .4 : .3;
		bool empty = extraction && ammo <= 0;
		if (retreating) return empty || hpRatio < threshold + .25;
		return empty || hpRatio < threshold;
	}

	/// <summary>
	/// What is left once the server's count, which includes spending up to ackSpent, also takes
	/// the spending made locally since then.
	/// </summary>
	public static int ReconciledRemaining(int serverRemaining, int localSpent, int ackSpent)
	{
		return Math.Max(0, serverRemaining - Math.Max(0, localSpent - ackSpent));
	}

	/// <summary>
	/// Whether an observer perceives a target: a living enemy that is not invisible, within range
	/// with a clear line, and not in a bush other than the observer's own.
	/// </summary>
	public static bool Visible(bool alive, bool enemy, bool invisible, int observerCao, int targetCao,
		long distance, long rangeSquared, bool line)
	{
		if (!alive || !enemy || invisible || distance > rangeSquared || !line) return false;
		return targetCao <= 0 || targetCao == observerCao;
	}

	/// <summary>
	/// A bot's resources in a battle: ammo, medicine and energy, the use count and durability of
	/// each skill (the basic attack is skill 100101), and hits taken. In extraction mode spending
	/// is checked against them; elsewhere only the counts are kept.
	/// </summary>
	public sealed class Budget
	{
		public const int MaxEnergy = 100;
		/// <summary>Medicine cooldown after a heal: 15 seconds, as for the player.</summary>
		public const int HealCooldownTicks = 300;

		public int Ammo, Medicines, Energy = MaxEnergy;
		public int Shots, Casts, Heals, Hits, AmmoSpent;
		public int NextHealTick;
		int lastTick, lastHit = int.MinValue / 2;
		readonly Dictionary<int, int> uses = new Dictionary<int, int>();
		readonly Dictionary<int, int[]> wear = new Dictionary<int, int[]>();

		public Budget(int zhen)
		{
			lastTick = zhen;
			NextHealTick = zhen;
		}

		/// <summary>Energy comes back at 5 per second (1 every 4 ticks) up to MaxEnergy.</summary>
		public void Tick(int now)
		{
			int gained = (now - lastTick) / 4;
			if (gained <= 0) return;
			lastTick += gained * 4;
			Energy = Math.Min(MaxEnergy, Energy + gained);
		}

		/// <summary>The item behind skillId loses a point every wearEvery uses and is spent at 0.</summary>
		public void Configure(int skillId, int durability, int wearEvery)
		{
			wear[skillId] = new[] { durability, Math.Max(1, wearEvery) };
		}

		public int Uses(int skillId)
		{
			int count;
			return uses.TryGetValue(skillId, out count) ? count : 0;
		}

		public bool CanSpend(int skillId, int ammo, int energy, bool extraction)
		{
			if (!extraction) return true;
			int[] item;
			if (wear.TryGetValue(skillId, out item) && Uses(skillId) / item[1] >= item[0]) return false;
			return Ammo >= ammo && Energy >= energy;
		}

		public bool Spend(int skillId, int ammo, int energy, bool extraction)
		{
			if (!CanSpend(skillId, ammo, energy, extraction)) return false;
			if (extraction) {
				Ammo -= ammo;
				AmmoSpent += ammo;
				Energy -= energy;
			}
			uses[skillId] = Uses(skillId) + 1;
			if (skillId == IcePcSkillKit.BasicSkillId) Shots++;
			else Casts++;
			return true;
		}

		/// <summary>A hit counts at most once a second.</summary>
		public void RecordDamage(int now)
		{
			if (now - lastHit < 20) return;
			lastHit = now;
			Hits++;
		}

		/// <summary>Uses one medicine when there is one and starts its cooldown.</summary>
		public bool CompleteHeal(int now)
		{
			if (Medicines <= 0) return false;
			Medicines--;
			Heals++;
			NextHealTick = now + HealCooldownTicks;
			return true;
		}
	}
}
