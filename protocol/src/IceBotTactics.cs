/*
 * Runs the offline bots and tracks resources for remote human players in local battles. Each actor
 * gets a Brain, created lazily by Get and keyed by animal guid, which holds its budget, skill kit,
 * timers and behavior state. All brains are discarded whenever battle_guid changes. Tick does
 * per-tick upkeep for managed bots, then on think ticks picks a target and tries a chain of
 * behaviors in priority order until one acts. TickHuman, HealHuman and CastHuman keep the same
 * bookkeeping for remote humans. Cast sets castingActor and castingSlot only for the duration of a
 * release, which is how AcceptRelease and Cooldown tell kit casts from other releases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class IceBotTactics
{
    public static bool Enabled { get { return !Battle.is_online && !Battle.is_newplayer_guide; } }

    public static bool Managed(BattleAnimal actor)
    {
        // A bot is managed only in offline, non-guide battles, and only if it is a player actor
        // other than the local one with is_ai strictly between 0 and 100. For example, is_ai 1 is
        // managed, while 0 and 100 are not.
        return Enabled && actor is BattleAnimalPlayer && !ReferenceEquals(actor, BattlePlayers.me) &&
            actor.animal.is_ai > 0 && actor.animal.is_ai < 100;
    }

    public static bool ControlsResources(BattleAnimal actor)
    {
        // Resource hooks cover both managed bots and remote humans, so callers use this rather
        // than Managed.
        return ResourceManaged(actor);
    }

    static bool ResourceManaged(BattleAnimal actor)
    {
        // A remote human is never driven by Tick, but its ammo, medicine, armor and cooldowns
        // still live in a Brain.
        return Managed(actor) || IcePartyGame.RemoteHuman(actor);
    }

    /// <summary>
    /// Brains are looked up by animal guid. Entries outlive a respawn and are only cleared by Reset
    /// or when a new battle guid is seen.
    /// </summary>
    static readonly Dictionary<string, Brain> brains = new Dictionary<string, Brain>();
    /// <summary>
    /// These are slot indices in the order SelectSkill tries them for each tier. Slot 1 is listed
    /// in none of them, and SelectSkill would skip it anyway.
    /// </summary>
    static readonly int[] legacySkillOrder = { 3, 2, 1, 0 };
    static readonly int[] basicSkillOrder = { 0, 2, 3 };
    static readonly int[] controlSkillOrder = { 2, 0, 3 };
    static readonly int[] advancedSkillOrder = { 2, 3, 0 };
    /// <summary>
    /// Holds the battle_guid that the current brains belong to, so Get can detect a new battle.
    /// </summary>
    static string session = "";
    /// <summary>
    /// Per-actor state. Tick-valued fields are in BattlePlayers.zhen units, which Inspect converts
    /// to seconds by dividing by 20.
    /// </summary>
    class Brain
    {
        public BattleAnimalPlayer Actor;
        public IceBotRules.Budget Bag;
        public System.Random Random;
        public IcePcSkillKit.SlotDefinition[] Kit;
        public int Profile, NextThink, SeenAt, SeenX, SeenY, SeenUntil, LastHp;
        public int Difficulty = 2, Rating = 45;
        public int Tier = 0, ModelVersion = 0, ConfigVersion = 0;
        /// <summary>
        /// Starts far in the past so the regeneration delay and the 35-tick heal wait count as
        /// already elapsed at spawn.
        /// </summary>
        public int InjuredAt = -100000, RegenTick;
        public float RegenRate, RegenRemainder;
        public float ArmorReduction = .08f, RegenDelay = 5f;
        public int ArmorDurability = 100, ArmorWear = 1;
        public int HealAt, HealHp, HealX, HealY;
        public int NextWander, WanderX, WanderY, Decisions, LastRetid, LastSkill;
        /// <summary>
        /// Earliest tick at which each of the four kit slots may cast again; written by Cast after
        /// a successful release.
        /// </summary>
        public int[] NextCast = new int[4];
        /// <summary>
        /// A PendingSkill of -1 means no aimed skill is queued. Otherwise the slot fires at
        /// PendingAt toward PendingX/PendingY.
        /// </summary>
        public int PendingSkill = -1, PendingAt, PendingX, PendingY, PendingAngle, NextBasic;
        public int LastX, LastY, StuckAt, NextMotion, NextStrafe = 0, StrafeSide;
        public int TargetUntil;
        public bool Retreating;
        public string Weapon = "gun", Target = "";
        public string Behavior = "巡视", LastKitSkillName = "";
        public string TierName = "baseline";
        public int WeaponAmmo = 1;
        public float WeaponDamage = 1f, WeaponInterval = 1f;
        public int NextLootTick, HazardAt;
        /// <summary>
        /// A HazardId of -1 means no enemy area effect is currently being reacted to.
        /// </summary>
        public int HazardId = -1;
        /// <summary>
        /// Capacity is counted in bag cells. OtherCargoCells holds server cargo that this class
        /// does not itemise, and it is added into LootCells.
        /// </summary>
        public int Capacity = 12, OtherCargoCells;
        /// <summary>
        /// These are the highest server-acknowledged spend counters, so older acknowledgements can
        /// be ignored by ReconcileInventory.
        /// </summary>
        public int AckAmmoSpent, AckMedSpent;
        /// <summary>
        /// Maps an item id to a unit count for picked-up items other than ammo and medicine.
        /// </summary>
        public readonly Dictionary<string, int> Loot = new Dictionary<string, int>();
        /// <summary>
        /// Holds the extraction wait state: the tick when an attempt is due, plus the position and
        /// hp at which waiting began.
        /// </summary>
        public int EvacAt, EvacX, EvacY, EvacHp;
        public bool Extracted, WasDead;
    }
    static Brain Get(BattleAnimalPlayer actor)
    {
        // A changed battle guid clears every brain before lookup, so no state carries over between
        // battles.
        if (session != BattlePlayers.battle_guid) Reset();
        // A cached brain is reused only for the same actor object. A new object under the same
        // guid gets a fresh brain that replaces the old entry.
        if (brains.TryGetValue(actor.animal.guid, out Brain b) && ReferenceEquals(b.Actor, actor)) return b;
        // Masking with int.MaxValue keeps the seed non-negative. That means seed % 3 gives Profile
        // 0..2, seed % 2 gives StrafeSide, and seed % 7 gives a think offset.
        int seed = (IceBotRules.StableSeed(actor.animal.guid) ^ IceLocalModes.Seed) & int.MaxValue;
        // The default kit is the catalog entries for q, w, e and r in slot order. First throws if
        // any of them is missing from the catalog.
        b = new Brain
        {
            Actor = actor,
            Bag = new IceBotRules.Budget(BattlePlayers.zhen),
            Random = new System.Random(seed),
            Profile = seed % 3,
            LastHp = actor.animal.hp,
            LastX = actor.animal.x,
            LastY = actor.animal.y,
            StuckAt = BattlePlayers.zhen,
            StrafeSide = seed % 2 == 0 ? 1 : -1,
            RegenTick = BattlePlayers.zhen,
            Kit = new[]
            {
                IcePcSkillKit.Catalog.First(v => v.ItemId == "q"),
                IcePcSkillKit.Catalog.First(v => v.ItemId == "w"),
                IcePcSkillKit.Catalog.First(v => v.ItemId == "e"),
                IcePcSkillKit.Catalog.First(v => v.ItemId == "r")
            }
        };
        int roomId;
        // Roster entries exist only for guids that parse as integers. Other guids fall through to
        // the raid check or keep the defaults.
        IceLocalModes.RosterSlot entry = int.TryParse(actor.animal.guid, out roomId) ? IceLocalModes.GetBot(roomId) : null;
        // When a remote raid exists, its equipment and bag overwrite the matching roster slot.
        // First throws if the raid lacks any of the four slots.
        IceExtractionGame.Raid raid = IcePartyGame.GetRemoteRaid(actor.animal.guid);
        if (raid != null)
        {
            entry = IceLocalModes.Ticket.roster.FirstOrDefault(v => v.guid == actor.animal.guid);
            if (entry != null)
            {
                entry.weaponId = raid.equipment.First(v => v.slot == "武器").id;
                entry.qId = raid.equipment.First(v => v.slot == "Q").id;
                entry.eId = raid.equipment.First(v => v.slot == "E").id;
                entry.rId = raid.equipment.First(v => v.slot == "R").id;
                // Ammo and medicine are the summed quantities of every bag stack with that id.
                entry.ammo = raid.bag.Where(v => v.id == "ammo").Sum(v => v.qty);
                entry.med = raid.bag.Where(v => v.id == "med").Sum(v => v.qty);
                entry.capacity = raid.capacity;
            }
        }
        if (entry != null)
        {
            // Maps easy to 1, hard to 3, and anything else, including null, to 2.
            b.Difficulty = entry.difficulty == "easy" ? 1 :
                (entry.difficulty == "hard" ? 3 : 2);
            // A positive rating is clamped to 10..95, so 120 becomes 95. A zero or negative rating
            // falls back to 20, 45 or 80 by difficulty.
            b.Rating = entry.skillRating > 0 ? Mathf.Clamp(entry.skillRating, 10, 95) :
                (b.Difficulty == 1 ? 20 : (b.Difficulty == 3 ? 80 : 45));
            // Tier and version fields are taken only for bot entries of model version 1 whose tier
            // name IceBotRules recognises. Otherwise Tier stays 0 and TierName stays baseline.
            if (entry.bot && entry.botModelVersion == 1 && IceBotRules.TierIndex(entry.botTier) >= 0)
            {
                b.Tier = IceBotRules.TierIndex(entry.botTier);
                b.TierName = entry.botTier;
                b.ModelVersion = entry.botModelVersion;
                b.ConfigVersion = entry.botConfigVersion;
            }
            b.Bag.Ammo = entry.ammo; b.Bag.Medicines = entry.med; b.Capacity = entry.capacity;
            // Only gun_fast and gun_heavy are kept; any other weapon id becomes gun.
            b.Weapon = entry.weaponId == "gun_fast" || entry.weaponId == "gun_heavy" ? entry.weaponId : "gun";
            // Slot 1 is always w. A replacement for another slot must share that slot's Key, so an
            // item can never land in a different slot.
            string[] ids = { entry.qId, "w", entry.eId, entry.rId };
            for (int i = 0; i < 4; i++)
            {
                foreach (IcePcSkillKit.SlotDefinition candidate in IcePcSkillKit.Catalog)
                    if (candidate.ItemId == ids[i] && candidate.Key == b.Kit[i].Key)
                    {
                        b.Kit[i] = candidate;
                        break;
                    }
            }
        }
        // Extraction data is read from the game instance when present, and null otherwise.
        IceExtractionGame.State extractionState = !IceExtractionGame.Instance ||
            IceExtractionGame.Instance.data == null ? null : IceExtractionGame.Instance.data;
        IceExtractionGame.BotState remoteBot = extractionState == null || extractionState.raid == null ||
            extractionState.raid.bots == null ? null :
            extractionState.raid.bots.FirstOrDefault(v => v.guid == actor.animal.guid);
        // Catalog definitions override each slot's energy, cooldown and ammo cost. Durability
        // comes from the raid equipment, else the bot's raid record, else the definition, and the
        // budget is configured with that durability and the wear rate.
        if (extractionState != null && extractionState.catalog != null)
        {
            for (int i = 0; i < 4; i++)
            {
                IcePcSkillKit.SlotDefinition old = b.Kit[i];
                IceExtractionGame.Definition def = extractionState.catalog.FirstOrDefault(v => v.id == old.ItemId);
                if (def != null)
                {
                    b.Kit[i] = new IcePcSkillKit.SlotDefinition(old.Name, old.Description, old.IconName,
                        old.Key, old.SkillId, def.energy, def.cooldown, old.Targeted, def.ammoCost, old.ItemId);
                    // The player's raid takes precedence. The extraction bot record is consulted
                    // only when there is no raid.
                    IceExtractionGame.Item remote = raid != null ? raid.equipment.FirstOrDefault(v => v.id == old.ItemId) :
                        remoteBot == null ? null : remoteBot.equipment.FirstOrDefault(v => v.id == old.ItemId);
                    b.Bag.Configure(old.SkillId, remote == null ? def.durability : remote.durability, def.wearEvery);
                }
            }
            // The weapon definition sets ammo per shot, the damage and interval scales, and the
            // durability of the basic skill.
            IceExtractionGame.Definition weapon = extractionState.catalog.FirstOrDefault(v => v.id == b.Weapon);
            if (weapon != null)
            {
                b.WeaponAmmo = weapon.ammoCost; b.WeaponDamage = weapon.damageScale; b.WeaponInterval = weapon.attackIntervalScale;
                IceExtractionGame.Item remote = raid != null ? raid.equipment.FirstOrDefault(v => v.slot == "武器") :
                    remoteBot == null ? null : remoteBot.equipment.FirstOrDefault(v => v.slot == "武器");
                b.Bag.Configure(IcePcSkillKit.BasicSkillId, remote == null ? weapon.durability : remote.durability, weapon.wearEvery);
            }
            IceExtractionGame.Item armorItem = raid != null ? raid.equipment.FirstOrDefault(v => v.slot == "防具") :
                remoteBot == null ? null : remoteBot.equipment.FirstOrDefault(v => v.slot == "防具");
            // With no item in the 防具 slot, the definition with id armor is used and its own
            // durability applies.
            IceExtractionGame.Definition armor = extractionState.catalog.FirstOrDefault(v => v.id == (armorItem == null ? "armor" : armorItem.id));
            if (armor != null)
            {
                // ArmorWear is at least 1 so the Hits / ArmorWear division used for the
                // armor-broken test cannot divide by zero.
                b.ArmorReduction = armor.defenseRate; b.ArmorDurability = armorItem == null ? armor.durability : armorItem.durability; b.ArmorWear = Math.Max(1, armor.wearEvery);
                b.RegenRate = armor.regenPerSecond; b.RegenDelay = armor.regenDelaySeconds;
                b.RegenTick = BattlePlayers.zhen;
            }
        }
        // The first decision is delayed by 5 to 11 ticks depending on the seed, so bots spawned
        // together do not all think on the same tick.
        b.NextThink = BattlePlayers.zhen + 5 + seed % 7;
        brains[actor.animal.guid] = b;
        return b;
    }
    [Serializable]
    public sealed class Snapshot
    {
        public string guid, behavior, target, weaponId, q, e, r;
        public int ammo, medicines, energy, shots, casts, heals, decisions, capacity, profile,
            ammoSpent, medSpent, lootCells, hits, qUses, wUses, eUses, rUses;
        public int skillRating;
        public string botTier;
        public int botModelVersion, botConfigVersion;
        public int reactionTicks, aimDegrees;
        public bool dead, alive, extracted;
        public float healingSeconds, medicineCooldownSeconds;
        public float[] cooldowns;
    }
    /// <summary>
    /// Returns null for an unknown guid. Remaining times are tick differences clamped at zero and
    /// divided by 20; for example, a NextCast 30 ticks ahead reports 1.5. medSpent reports the heal
    /// count.
    /// </summary>
    public static Snapshot Inspect(string guid)
    {
        if (!brains.TryGetValue(guid, out Brain b)) return null;
        return new Snapshot
        {
            guid = guid, behavior = b.Behavior, target = b.Target, weaponId = b.Weapon,
            ammo = b.Bag.Ammo, medicines = b.Bag.Medicines, energy = b.Bag.Energy,
            shots = b.Bag.Shots, casts = b.Bag.Casts, heals = b.Bag.Heals, decisions = b.Decisions,
            capacity = b.Capacity, profile = b.Profile,
            q = b.Kit[0].ItemId, e = b.Kit[2].ItemId, r = b.Kit[3].ItemId,
            ammoSpent = b.Bag.AmmoSpent, medSpent = b.Bag.Heals, lootCells = LootCells(b),
            hits = b.Bag.Hits,
            qUses = b.Bag.Uses(b.Kit[0].SkillId), wUses = b.Bag.Uses(b.Kit[1].SkillId),
            eUses = b.Bag.Uses(b.Kit[2].SkillId), rUses = b.Bag.Uses(b.Kit[3].SkillId),
            skillRating = b.Rating, botTier = b.TierName, botModelVersion = b.ModelVersion,
            botConfigVersion = b.ConfigVersion,
            reactionTicks = IceBotRules.ReactionTicks(b.Tier, b.Rating),
            aimDegrees = IceBotRules.AimDegrees(b.Tier),
            dead = b.Actor.is_die || b.Actor.animal.hp <= 0,
            alive = !b.Extracted && !b.Actor.is_die && b.Actor.animal.hp > 0, extracted = b.Extracted,
            healingSeconds = b.HealAt > 0 ? Math.Max(0, b.HealAt - BattlePlayers.zhen) / 20f : 0,
            medicineCooldownSeconds = Math.Max(0, b.Bag.NextHealTick - BattlePlayers.zhen) / 20f,
            cooldowns = new[]
            {
                Math.Max(0, b.NextCast[0]-BattlePlayers.zhen)/20f,
                Math.Max(0, b.NextCast[1]-BattlePlayers.zhen)/20f,
                Math.Max(0, b.NextCast[2]-BattlePlayers.zhen)/20f,
                Math.Max(0, b.NextCast[3]-BattlePlayers.zhen)/20f
            }
        };
    }
    public static bool TryGetSnapshot(string guid, out Snapshot snapshot)
    {
        snapshot = Inspect(guid);
        return snapshot != null;
    }
    /// <summary>
    /// Lets outside code cast a managed bot's kit slot at a world point. Positions are scaled by
    /// 10000 from world x and z into battle coordinates. Cast returns silently on failure, so
    /// success is judged by the cast counter rising.
    /// </summary>
    public static bool TryCastEquipped(string guid, int slot, Vector3 target)
    {
        if (!brains.TryGetValue(guid, out Brain b) || slot < 0 || slot >= 4 || b.Extracted) return false;
        if (!Managed(b.Actor) || b.Actor.is_die || b.Actor.animal.hp <= 0 || !b.Actor.can_do() ||
            b.Actor.animal.is_xueren || (IceExtractionGame.ModeActive && !IceExtractionGame.ActiveRaid))
            return false;
        if (float.IsNaN(target.x) || float.IsNaN(target.z) || float.IsInfinity(target.x) ||
            float.IsInfinity(target.z)) return false;
        int before = b.Bag.Casts;
        int x = Mathf.RoundToInt(target.x * 10000f), y = Mathf.RoundToInt(target.z * 10000f);
        Cast(b, slot, x, y, BattleOperation.get_r(b.Actor.animal.x, b.Actor.animal.y, x, y));
        return b.Bag.Casts > before;
    }
    public static float WeaponDamage(BattleAnimal actor)
    {
        // Applies the weapon's scale only in extraction mode. Note that calling Get creates a
        // brain if none exists yet.
        return ResourceManaged(actor) && IceExtractionGame.ModeActive ? Get((BattleAnimalPlayer)actor).WeaponDamage : 1f;
    }
    public static float WeaponInterval(BattleAnimal actor)
    {
        return ResourceManaged(actor) && IceExtractionGame.ModeActive ? Get((BattleAnimalPlayer)actor).WeaponInterval : 1f;
    }
    /// <summary>
    /// Each call records a hit and cancels any heal or evacuation wait. The armor is treated as
    /// broken once the integer quotient of Bag.Hits by ArmorWear reaches ArmorDurability. For
    /// example, with durability 100, wear 1 and reduction .08, the factor is 0.92 until that point
    /// and 1 afterward. The reduction is capped at .75.
    /// </summary>
    public static float DamageFactor(BattleAnimal actor)
    {
        if (!ResourceManaged(actor) || !IceExtractionGame.ActiveRaid) return 1f;
        Brain b = Get((BattleAnimalPlayer)actor);
        b.Bag.RecordDamage(BattlePlayers.zhen);
        b.InjuredAt = BattlePlayers.zhen;
        b.HealAt = 0;
        b.EvacAt = 0;
        return b.Bag.Hits / b.ArmorWear >= b.ArmorDurability ?
            1f : 1f - Mathf.Clamp(b.ArmorReduction, 0f, .75f);
    }
    /// <summary>
    /// Resolves the weapon model in order: a local brain, then the remote raid, then the stored
    /// room loadout's extraction record, then the roster. Unknown weapons fall back to the caller's
    /// model.
    /// </summary>
    public static string WeaponModel(string guid, string fallback)
    {
        if (brains.TryGetValue(guid, out Brain b))
            return b.Weapon == "gun_fast" ? "sn_shp003" : b.Weapon == "gun_heavy" ? "sn_shp004" : fallback;
        // Ordinary clients cannot see every bot's Brain. The durable extraction
        // snapshot is synchronized with each room load and carries the bot's own
        // weapon, so references must follow that record instead of the local player.
        IceExtractionGame.Raid raid = IcePartyGame.GetRemoteRaid(guid);
        if (raid == null && IcePartyClient.ActiveRoom != null)
        {
            // A null loadouts array is treated as empty.
            IcePartyClient.Loadout stored = (IcePartyClient.ActiveRoom.loadouts ?? new IcePartyClient.Loadout[0])
                .FirstOrDefault(v => v.guid == guid);
            if (stored != null && !string.IsNullOrEmpty(stored.extraction))
            {
                IceExtractionGame.State state = JsonUtility.FromJson<IceExtractionGame.State>(stored.extraction);
                if (state != null) raid = state.raid;
            }
        }
        if (raid != null)
        {
            IceExtractionGame.Item weapon = (raid.equipment ?? new IceExtractionGame.Item[0])
                .FirstOrDefault(v => v.slot == "武器");
            return weapon != null && weapon.id == "gun_fast" ? "sn_shp003" :
                weapon != null && weapon.id == "gun_heavy" ? "sn_shp004" : fallback;
        }
        int id;
        // The roster is the last source, again only for numeric guids.
        IceLocalModes.RosterSlot entry = int.TryParse(guid, out id) ? IceLocalModes.GetBot(id) : null;
        if (entry != null)
            return entry.weaponId == "gun_fast" ? "sn_shp003" : entry.weaponId == "gun_heavy" ? "sn_shp004" : fallback;
        return fallback;
    }
    public static void Reset()
    {
        // Also clears navigation and the casting context, and adopts the current battle guid so
        // Get does not reset again.
        brains.Clear(); IceNpcNavigation.Reset();
        castingActor = null; castingSlot = null; session = BattlePlayers.battle_guid;
    }
    public static void ConfigureRound(string modeId) { Reset(); }
    static string spawnSession = "";
    static readonly Dictionary<int, int[]> campSpawns = new Dictionary<int, int[]>();
    /// <summary>
    /// Gives each camp one origin per battle, then places the player on a seeded ring around it.
    /// The first camp takes the first random point, since with no other origins its separation is
    /// long.MaxValue. Later camps keep the best of up to 30 random points by squared distance to
    /// the nearest existing origin.
    /// </summary>
    public static void PlaceAtCamp(battle_player player)
    {
        if (!IceLocalModes.IsConfigured) return;
        if (spawnSession != BattlePlayers.battle_guid) { spawnSession = BattlePlayers.battle_guid; campSpawns.Clear(); }
        if (!campSpawns.TryGetValue(player.camp, out int[] origin))
        {
            long best = -1;
            for (int n = 0; n < 30; n++)
            {
                int[] candidate = BattleOperation.get_avilialbe_xy();
                long separation = long.MaxValue;
                foreach (int[] other in campSpawns.Values)
                    separation = Math.Min(separation, Distance(candidate[0], candidate[1], other[0], other[1]));
                if (separation > best) { best = separation; origin = candidate; }
                // A squared distance of 10000000000 is 100000 units, which is far enough to stop
                // sampling early.
                if (separation >= 10000000000L) break;
            }
            // If no candidate was recorded, the player's current position becomes the camp origin.
            origin = origin ?? new[] { player.x, player.y };
            campSpawns[player.camp] = origin;
        }
        int seed = IceBotRules.StableSeed(player.guid);
        int x = origin[0], y = origin[1];
        for (int offset = 0; offset < 12; offset++)
        {
            // The 12 attempts sweep the full circle in 30-degree steps from a seeded start angle.
            // For example, a seed remainder of 45 tries 45, 75, 105 degrees and so on, at a radius
            // of 8000 plus seed % 10000. If no point is walkable, the player stays on the origin.
            int angle = (seed % 360 + offset * 30) % 360;
            int[] candidate = BattleOperation.add_distance2(origin[0], origin[1], angle, 8000 + seed % 10000);
            if (BattleGrid.can_move(candidate[0], candidate[1])) { x = candidate[0]; y = candidate[1]; break; }
        }
        player.x = x; player.y = y;
        player.birth_x = x; player.birth_y = y;
    }
    /// <summary>
    /// Ignores acknowledgements whose counters are lower than those already applied. Otherwise it
    /// rebuilds the remaining ammo and medicine from the server values and the local spend
    /// counters, then stores the new acknowledgement levels.
    /// </summary>
    public static void ReconcileInventory(string guid, int serverAmmoRemaining, int serverMedRemaining,
        int ackAmmoSpent, int ackMedSpent)
    {
        if (!brains.TryGetValue(guid, out Brain b) || ackAmmoSpent < b.AckAmmoSpent ||
            ackMedSpent < b.AckMedSpent) return;
        b.Bag.Ammo = IceBotRules.ReconciledRemaining(serverAmmoRemaining, b.Bag.AmmoSpent, ackAmmoSpent);
        b.Bag.Medicines = IceBotRules.ReconciledRemaining(serverMedRemaining, b.Bag.Heals, ackMedSpent);
        b.AckAmmoSpent = ackAmmoSpent;
        b.AckMedSpent = ackMedSpent;
    }
    public static void ReconcileBagCells(string guid, int totalServerCells, int serverAmmoRemaining,
        int serverMedRemaining)
    {
        if (!brains.TryGetValue(guid, out Brain b)) return;
        // Ammo takes one cell per 100 and medicine one per 5, rounded up; the rest of the server
        // total is other cargo. For example, 10 cells with 150 ammo and 6 medicine gives 10 - 2 -
        // 2 = 6. The result never drops below 0.
        b.OtherCargoCells = Math.Max(0, totalServerCells - (serverAmmoRemaining + 99) / 100 -
            (serverMedRemaining + 4) / 5);
    }
    public static void SetSearchProvider(Func<string, Vector3?> provider, Action<string> interact)
    { LootTargetProvider = provider; LootInteraction = interact; }
    /// <summary>
    /// Creates a brain for a player actor if needed, and does nothing on a repeat call. The actor
    /// is taken off the grid, moved to a fixed distant coordinate and hidden, so CanPerceive,
    /// FollowTeam and Tick all skip it from then on.
    /// </summary>
    public static void MarkExtracted(string guid)
    {
        if (!brains.TryGetValue(guid, out Brain b))
        {
            if (!BattlePlayers.players.TryGetValue(guid, out BattleAnimal a) || !(a is BattleAnimalPlayer)) return;
            b = Get((BattleAnimalPlayer)a);
        }
        if (b.Extracted) return;
        b.Extracted = true; b.PendingSkill = -1; b.HealAt = 0; b.Behavior = "已撤離";
        IceNpcNavigation.Stop(b.Actor); b.Actor.animal.re_state = 0; b.Actor.animal.is_jf = false;
        BattleGrid.del(grid_type.et_player, guid);
        b.Actor.animal.x = 18000000; b.Actor.animal.y = 18000000;
        if (b.Actor.posobj != null) b.Actor.posobj.SetActive(false);
        if (Battle.battle_panel != null) Battle.battle_panel.del_min_pro(guid);
    }
    public static bool IsExtracted(BattleAnimal actor)
    {
        return actor != null && brains.TryGetValue(actor.animal.guid, out Brain b) && b.Extracted;
    }
    /// <summary>
    /// Ammo and medicine use the same cell sizes as ReconcileBagCells. Fiber packs 20 per cell,
    /// rounded up, and every other loot unit takes one cell. For example, 25 fiber uses 2 cells and
    /// 3 money uses 3.
    /// </summary>
    static int LootCells(Brain b)
    {
        int cells = b.OtherCargoCells + (b.Bag.Ammo + 99) / 100 + (b.Bag.Medicines + 4) / 5;
        foreach (var pair in b.Loot) cells += (pair.Value + (pair.Key == "fiber" ? 19 : 0)) / (pair.Key == "fiber" ? 20 : 1);
        return cells;
    }
    /// <summary>
    /// Accepts only the five listed item ids. Units are added one at a time, at most 1000 per call,
    /// and the unit that would exceed Capacity is rolled back. The return value is how many fitted;
    /// for example, capacity 12 with 11 cells used and 3 money offered returns 1.
    /// </summary>
    public static int TryAddLoot(string guid, string itemId, int quantity)
    {
        if (!brains.TryGetValue(guid, out Brain b) || quantity <= 0 || b.Actor.is_die || b.Actor.animal.hp <= 0)
            return 0;
        if (itemId != "ammo" && itemId != "med" && itemId != "fiber" && itemId != "money" &&
            itemId != "super_money") return 0;
        int added = 0;
        for (int n = 0; n < Math.Min(quantity, 1000); n++)
        {
            if (itemId == "ammo") b.Bag.Ammo++;
            else if (itemId == "med") b.Bag.Medicines++;
            else
            {
                if (!b.Loot.ContainsKey(itemId)) b.Loot[itemId] = 0; b.Loot[itemId]++;
            }
            if (LootCells(b) > b.Capacity)
            {
                if (itemId == "ammo") b.Bag.Ammo--;
                else if (itemId == "med") b.Bag.Medicines--;
                else b.Loot[itemId]--;
                break;
            }
            added++;
        }
        return added;
    }
    /// <summary>
    /// Returns one snapshot for each brain, including extracted and dead actors.
    /// </summary>
    public static Snapshot[] InspectAll()
    {
        var list = new List<Snapshot>();
        foreach (string guid in brains.Keys) list.Add(Inspect(guid));
        return list.ToArray();
    }

    /// <summary>
    /// Non-null only inside Cast's try block. That is how the release hooks recognise a kit cast
    /// this class started.
    /// </summary>
    static BattleAnimal castingActor;
    static IcePcSkillKit.SlotDefinition castingSlot;
    /// <summary>
    /// These hooks are installed by the hosting game mode. While they are null, the looting and
    /// extraction behaviors are skipped.
    /// </summary>
    public static Func<string, Vector3?> LootTargetProvider;
    public static Action<string> LootInteraction;
    public static Func<string, Vector3?> ExtractionTargetProvider;
    public static Func<string, bool> TryBotExtraction;
    public static bool IsKitRelease(BattleAnimal actor, int id)
    {
        // True only while Cast is releasing this exact actor's kit skill with the given id.
        return ReferenceEquals(castingActor, actor) && castingSlot != null && castingSlot.SkillId == id &&
            ResourceManaged(actor);
    }
    public static bool IsKitAnimation(BattleAnimal actor)
    {
        // Matches the actor's current release against the last kit cast by both release tid and
        // skill id. Skill 300201 is excluded explicitly.
        return ResourceManaged(actor) && brains.TryGetValue(actor.animal.guid, out Brain b) &&
            b.LastSkill != 300201 && actor.animal.re_tid == b.LastRetid && actor.animal.re_id == b.LastSkill;
    }
    public static int Cooldown(BattleAnimal actor, int id, int fallback)
    {
        // During a kit release the slot's cooldown is converted to milliseconds less one; for
        // example, 2.5 seconds gives 2499. Otherwise the caller's value is kept.
        return IsKitRelease(actor, id) ? Math.Max(0, Mathf.RoundToInt(castingSlot.CooldownSeconds*1000)-1) : fallback;
    }
    /// <summary>
    /// Unmanaged actors always pass, and a busy inventory blocks every release. The basic attack
    /// spends the weapon's ammo cost and interrupts healing when paid. A non-kit skill is allowed
    /// only outside extraction mode, and a kit cast spends the slot's ammo and energy.
    /// </summary>
    public static bool AcceptRelease(BattleAnimal actor, int id)
    {
        if (!ResourceManaged(actor)) return true;
        if (IcePartyGame.InventoryBusy(actor.animal.guid)) return false;
        Brain b = Get((BattleAnimalPlayer)actor);
        if (id == IcePcSkillKit.BasicSkillId)
        {
            bool ok = b.Bag.Spend(id, b.WeaponAmmo, 0, IceExtractionGame.ModeActive);
            if (ok) b.HealAt = 0;
            return ok;
        }
        if (!IsKitRelease(actor, id)) return !IceExtractionGame.ModeActive;
        return b.Bag.Spend(id, castingSlot.AmmoCost, castingSlot.EnergyCost, IceExtractionGame.ModeActive);
    }
    /// <summary>
    /// Returns the squared distance in long, so comparisons throughout use squared thresholds such
    /// as 2500000000 for 50000 units.
    /// </summary>
    static long Distance(int x, int y, int xx, int yy)
    { long dx = (long)x - xx, dy = (long)y - yy; return dx*dx + dy*dy; }
    public static void RegisterHuman(BattleAnimalPlayer actor)
    { if (IcePartyGame.RemoteHuman(actor)) Get(actor); }
    public static void TickHuman(BattleAnimalPlayer actor)
    {
        if (!IcePartyGame.RemoteHuman(actor)) return;
        Brain b = Get(actor);
        int now = BattlePlayers.zhen;
        // Local remote players, including the default room player, do not run the
        // bot think loop. Their cooldowns therefore must be driven every logic tick.
        b.Bag.Tick(now);
        // A dead human drops any heal and restarts regeneration timing, so no regeneration accrues
        // for time spent dead.
        if (actor.is_die || actor.animal.hp <= 0) { b.HealAt = 0; b.RegenTick = now; b.RegenRemainder = 0f; return; }
        // Remote humans spend from the server-confirmed bag instead of the local
        // budget. They are also interrupted by the same sustained-fire disruption.
        if (actor.animal.hp < b.LastHp) { b.InjuredAt = now; b.Bag.RecordDamage(now); b.HealAt = 0; }
        b.LastHp = actor.animal.hp;
        // Fractional regeneration is carried between ticks. For example, a rate of 1.5 per second
        // over 10 ticks adds 0.75, which heals nothing yet. It needs unbroken armor, RegenDelay
        // seconds since the last injury, and hp below maximum. When any condition fails the
        // remainder is discarded.
        int elapsedTicks = Math.Max(0, now-b.RegenTick); b.RegenTick = now;
        if (b.RegenRate > 0f && b.Bag.Hits / b.ArmorWear < b.ArmorDurability &&
            now-b.InjuredAt >= b.RegenDelay*20f && actor.animal.hp < actor.attr.max_hp())
        {
            b.RegenRemainder += b.RegenRate*elapsedTicks/20f;
            int heal = (int)b.RegenRemainder;
            if (heal > 0)
            {
                b.RegenRemainder -= heal;
                actor.set_hp(Math.Min(actor.attr.max_hp(), actor.animal.hp+heal), true); b.LastHp = actor.animal.hp;
            }
        }
        else b.RegenRemainder = 0f;
        if (b.HealAt <= 0) return;
        // A human's heal is cancelled after moving more than 2500 units, since 6250000 is 2500
        // squared.
        if (Distance(actor.animal.x, actor.animal.y, b.HealX, b.HealY) > 6250000L) { b.HealAt = 0; return; }
        if (now >= b.HealAt)
        {
            // A quarter of maximum hp is restored only if the budget accepts the heal, and the
            // result is capped at maximum.
            if (b.Bag.CompleteHeal(now))
                actor.set_hp(Math.Min(actor.attr.max_hp(), actor.animal.hp + actor.attr.max_hp()/4), true);
            b.HealAt = 0; b.LastHp = actor.animal.hp;
        }
    }
    /// <summary>
    /// Starts a 40-tick (2-second) medicine channel at the current position. It is refused while
    /// already healing, with no medicine, during the medicine cooldown, or at full hp.
    /// </summary>
    public static bool HealHuman(BattleAnimalPlayer actor)
    {
        if (!IcePartyGame.RemoteHuman(actor) || actor.is_die || actor.animal.hp <= 0) return false;
        Brain b = Get(actor);
        if (b.HealAt > 0 || b.Bag.Medicines <= 0 || BattlePlayers.zhen < b.Bag.NextHealTick ||
            actor.animal.hp >= actor.attr.max_hp()) return false;
        b.HealAt = BattlePlayers.zhen + 40;
        b.HealX = actor.animal.x; b.HealY = actor.animal.y; b.HealHp = actor.animal.hp;
        BattlePlayers.Stop1(actor, actor.animal.r);
        return true;
    }
    public static void CancelHumanHeal(BattleAnimalPlayer actor)
    {
        if (actor != null && IcePartyGame.RemoteHuman(actor)) Get(actor).HealAt = 0;
    }
    /// <summary>
    /// Casts a remote human's kit slot through the same Cast path as bots, but only during an
    /// active raid and while idle. Targeted skills aimed beyond range are pulled back along the aim
    /// line, untargeted skills are centered on the actor, and a successful cast interrupts healing.
    /// </summary>
    public static bool CastHuman(BattleAnimalPlayer actor, int slot, Vector3 target)
    {
        if (!IcePartyGame.RemoteHuman(actor) || actor.is_die || actor.animal.hp <= 0 ||
            !actor.can_do() || actor.animal.re_state != 0 || !IceExtractionGame.ActiveRaid) return false;
        Brain b = Get(actor);
        if (slot < 0 || slot > 3 || !CanCast(b, slot)) return false;
        IcePcSkillKit.SlotDefinition define = b.Kit[slot];
        BattleDB.t_skill skill = Config.get_t_skill(define.SkillId, 1, actor.get_skill_level_add(define.SkillId));
        if (skill == null) return false;
        int x = Mathf.RoundToInt(target.x * 10000f), y = Mathf.RoundToInt(target.z * 10000f);
        long squared = Distance(actor.animal.x, actor.animal.y, x, y);
        int range = skill.get_range(actor);
        if (define.Targeted && squared > (long)range*range && squared > 0)
        {
            // Scales the offset to land exactly on the range circle; for example, a range of 50000
            // with the target 100000 away halves both offsets.
            double scale = range / Math.Sqrt(squared);
            x = actor.animal.x + (int)((x - actor.animal.x)*scale);
            y = actor.animal.y + (int)((y - actor.animal.y)*scale);
        }
        if (!define.Targeted) { x = actor.animal.x; y = actor.animal.y; }
        // Skills with release_type 2 use the projectile angle. A cast at the actor's own position
        // keeps its attackr, and anything else faces the target point.
        int r = skill.release_type == 2 ? IcePcSkillKit.ProjectileAngle(actor, x, y) :
            (x == actor.animal.x && y == actor.animal.y ? actor.animal.attackr :
            BattleOperation.get_r(actor.animal.x, actor.animal.y, x, y));
        int before = b.Bag.Casts;
        Cast(b, slot, x, y, r);
        if (b.Bag.Casts <= before) return false;
        b.HealAt = 0;
        return true;
    }
    static bool ClearLine(int x, int y, int xx, int yy)
    { return IcePcControls.IsWorldProjectileSegmentClear(
        new Vector3(x / 10000f, 0, y / 10000f), new Vector3(xx / 10000f, 0, yy / 10000f)); }
    /// <summary>
    /// Sight range is eyeRange clamped to 60000..100000. Extracted actors can never be seen. A line
    /// of sight is counted only within range and with a clear projectile segment, and
    /// IceBotRules.Visible combines that with life, camp, stealth and cao state.
    /// </summary>
    public static bool CanPerceive(BattleAnimal observer, BattleAnimal target)
    {
        if (observer == null || target == null || ReferenceEquals(observer, target) || target.attr == null) return false;
        int range = Mathf.Clamp(observer.animal.eyeRange, 60000, 100000);
        if (brains.TryGetValue(target.animal.guid, out Brain escaped) && escaped.Extracted) return false;
        long distance = Distance(observer.animal.x, observer.animal.y, target.animal.x, target.animal.y);
        bool line = distance <= (long)range * range &&
            ClearLine(observer.animal.x, observer.animal.y, target.animal.x, target.animal.y);
        return IceBotRules.Visible(!target.is_die && target.animal.hp > 0 && !target.animal.is_xueren,
            observer.animal.camp != target.animal.camp, target.attr.is_yinshen(),
            observer.cao, target.cao, distance, (long)range * range, line);
    }
    /// <summary>
    /// Keeps the remembered target while its stickiness lasts and it is still perceived. Otherwise
    /// it scores every perceived actor by squared distance and picks the lowest. The current target
    /// is scaled by .72 and monsters by 1.3. Profile 1 also scales by .7 plus .3 times the hp
    /// ratio, so a half-health foe scores .85 of its distance.
    /// </summary>
    static BattleAnimal FindTarget(Brain b)
    {
        if (BattlePlayers.zhen < b.TargetUntil && BattlePlayers.players.TryGetValue(b.Target,
            out BattleAnimal remembered) && CanPerceive(b.Actor, remembered)) return remembered;
        BattleAnimal best = null; double bestScore = double.MaxValue;
        foreach (var item in BattlePlayers.players)
        {
            BattleAnimal other = item.Value;
            if (!CanPerceive(b.Actor, other)) continue;
            double score = Distance(b.Actor.animal.x, b.Actor.animal.y, other.animal.x, other.animal.y);
            // A bot continues tracking the same instantaneous target, but still
            // re-prioritizes after the one-second stickiness elapses.
            if (other.animal.guid == b.Target) score *= .72;
            if (other is BattleAnimalMonster) score *= 1.3;
            if (b.Profile == 1) score *= .7 + .3*other.animal.hp / Math.Max(1, other.attr.max_hp());
            if (score < bestScore) { best = other; bestScore = score; }
        }
        return best;
    }
    /// <summary>
    /// Returns false only for actors this class does not manage. True means the actor's tick was
    /// handled here, even when the bot did nothing.
    /// </summary>
    public static bool Tick(BattleAnimalPlayer actor)
    {
        if (!Managed(actor)) return false;
        if (IceNpcNavigationChecks.Active)
        {
            // While navigation checks are active, their simulation replaces all bot logic.
            IceNpcNavigationChecks.SimulationTick(actor);
            return true;
        }
        Brain b = Get(actor);
        int now = BattlePlayers.zhen;
        if (b.Extracted) return true;
        if (IceExtractionGame.ModeActive && !IceExtractionGame.ActiveRaid) return true;
        b.Bag.Tick(now);
        // Dying marks the bot for a respawn reset and clears queued skills, healing and movement.
        if (actor.is_die || actor.animal.hp <= 0) { b.WasDead = true; b.PendingSkill = -1; b.HealAt = 0; b.Behavior = "倒下"; IceNpcNavigation.Stop(actor); return true; }
        // On the first tick after death, targeting and regeneration restart. Outside extraction
        // mode the budget and cooldowns are also rebuilt; in extraction mode the existing budget
        // carries over.
        if (b.WasDead)
        {
            b.WasDead = false; b.LastHp = actor.animal.hp; b.Target = ""; b.PendingSkill = -1;
            b.RegenTick = now; b.RegenRemainder = 0f;
            if (!IceExtractionGame.ModeActive)
            {
                b.Bag = new IceBotRules.Budget(now);
                b.NextCast = new int[4]; b.NextBasic = now + 5;
            }
        }
        if (actor.animal.hp < b.LastHp) { b.InjuredAt = now; b.Bag.RecordDamage(now); b.HealAt = 0; b.EvacAt = 0; }
        b.LastHp = actor.animal.hp;
        int elapsedTicks = Math.Max(0, now-b.RegenTick); b.RegenTick = now;
        if (b.RegenRate > 0f && b.Bag.Hits / b.ArmorWear < b.ArmorDurability &&
            now-b.InjuredAt >= b.RegenDelay*20f && actor.animal.hp < actor.attr.max_hp())
        {
            b.RegenRemainder += b.RegenRate*elapsedTicks/20f;
            int heal = (int)b.RegenRemainder;
            if (heal > 0)
            {
                b.RegenRemainder -= heal;
                actor.set_hp(Math.Min(actor.attr.max_hp(), actor.animal.hp+heal), true); b.LastHp = actor.animal.hp;
            }
        }
        else b.RegenRemainder = 0f;
        // Upkeep above runs even when the bot cannot act. Decisions stop here while the battle is
        // ended, unstarted, paused, or the actor cannot act.
        if (Battle.is_end || !BattlePlayers.start || Battle.isPause || !actor.can_do() || actor.player.is_xueren) return true;
        if (b.HealAt > 0)
        {
            // A bot's heal is cancelled by any hp loss below the starting hp or by moving more
            // than 2000 units (4000000 squared). While channeling, the bot stands still and skips
            // thinking.
            if (actor.animal.hp < b.HealHp || Distance(actor.animal.x, actor.animal.y, b.HealX, b.HealY) > 4000000) b.HealAt = 0;
            else if (now >= b.HealAt)
            {
                if (b.Bag.CompleteHeal(now))
                    actor.set_hp(Math.Min(actor.attr.max_hp(), actor.animal.hp + actor.attr.max_hp()/4), true);
                b.HealAt = 0; b.LastHp = actor.animal.hp;
            }
            else { IceNpcNavigation.Stop(actor); return true; }
        }
        // Navigation advances every tick, but decisions run only when NextThink is reached.
        IceNpcNavigation.Tick(actor);
        if (now < b.NextThink) return true;
        // The think interval comes from tier and rating, plus 0 to 2 ticks of jitter.
        b.NextThink = now + IceBotRules.ThinkTicks(b.Tier, b.Rating) + b.Random.Next(3);
        b.Decisions++;
        // Unspent talent points are assigned on every seventh decision.
        if (actor.player.talent_point > 0 && b.Decisions % 7 == 0) BattlePlayerAI.auto_add_talent(actor);
        BattleAnimal target = FindTarget(b);
        if (target != null)
        {
            // Switching target gives 24 ticks of stickiness and a reaction delay before engaging,
            // and drops any skill aimed at the old target.
            if (b.Target != target.animal.guid)
            { b.Target = target.animal.guid; b.TargetUntil = now + 24; b.SeenAt = now + IceBotRules.ReactionTicks(b.Tier, b.Rating) + b.Random.Next(4); b.PendingSkill = -1; }
            // The last sighting is remembered for 20 ticks so the bot can search there after
            // losing sight.
            b.SeenX = target.animal.x; b.SeenY = target.animal.y; b.SeenUntil = now + 20;
        }
        else
        {
            b.PendingSkill = -1;
            if (now > b.SeenUntil) b.Target = "";
        }
        double hpRatio = actor.animal.hp / Math.Max(1d, actor.attr.max_hp());
        bool ammoNeeded = IceExtractionGame.ModeActive && b.Bag.Ammo < 8;
        bool retreating = b.Retreating = IceBotRules.KeepRetreating(b.Retreating, hpRatio, b.Bag.Ammo,
            IceExtractionGame.ModeActive, b.Profile);
        // Heals only in extraction mode, below 70% hp, with medicine and no cooldown. It also
        // needs at least 35 ticks since the last injury and no target within 50000 units.
        if (IceExtractionGame.ModeActive && hpRatio < .7 && b.Bag.Medicines > 0 &&
            now >= b.Bag.NextHealTick && now-b.InjuredAt >= 35 &&
            (target == null || Distance(actor.animal.x, actor.animal.y,
             target.animal.x, target.animal.y) > 2500000000))
        {
            b.PendingSkill = -1; b.EvacAt = 0; b.HealAt = now + 40; b.HealHp = actor.animal.hp;
            b.HealX = actor.animal.x; b.HealY = actor.animal.y; b.Behavior = "使用药品";
            IceNpcNavigation.Stop(actor); return true;
        }
        // Waits while a release is in progress.
        if (actor.animal.re_state > 0) return true;
        if (DodgeVisibleArea(b)) return true;
        // Role 3006 with skill 200801 in slot 3 casts it on itself when a wounded ally is near,
        // before any other behavior below.
        if (actor.player.role_id == 3006 && b.Kit[3].SkillId == 200801 && CanCast(b, 3) && InjuredAllyNearby(b))
        { b.Behavior = "支援治疗"; Cast(b, 3, actor.animal.x, actor.animal.y, actor.animal.r); return true; }
        if (TryExtraction(b, target)) return true;
        if (target != null && now >= b.SeenAt)
        {
            int angle = BattleOperation.get_r(actor.animal.x, actor.animal.y, target.animal.x, target.animal.y);
            long distance = Distance(actor.animal.x, actor.animal.y, target.animal.x, target.animal.y);
            // A retreating bot uses slot 1, or slot 2 if it holds skill 201101, and moves directly
            // away. The angle is skewed by profile: -20 degrees for profile 0, 0 for 1 and +20 for
            // 2.
            if (retreating)
            {
                b.PendingSkill = -1; b.Behavior = "退守";
                if (CanCast(b, 1)) Cast(b, 1, actor.animal.x, actor.animal.y, angle);
                else if (b.Kit[2].SkillId == 201101 && CanCast(b, 2)) Cast(b, 2, actor.animal.x, actor.animal.y, angle);
                Move(b, angle + 180 + (b.Profile - 1) * 20);
                return true;
            }
            // A queued skill fires at PendingAt toward its aimed point. Until then the bot holds
            // position and takes no other action.
            if (b.PendingSkill >= 0)
            {
                if (now >= b.PendingAt)
                {
                    int pending = b.PendingSkill;
                    b.PendingSkill = -1;
                    Cast(b, pending, b.PendingX, b.PendingY, b.PendingAngle);
                }
                return true;
            }
            int skill = SelectSkill(b, target, distance);
            // A skill is queued only on a chance roll. The aim point is offset by a random error
            // of up to the tier's value in each axis, with 600 extra for slot 3, and the bot stops
            // and faces the target while winding up.
            if (skill >= 0 && b.Random.Next(100) < IceBotRules.SkillChance(b.Tier, b.Rating))
            {
                b.PendingSkill = skill;
                b.PendingAt = now + IceBotRules.WindupTicks(b.Tier, b.Rating) + b.Random.Next(4);
                int error = IceBotRules.SkillError(b.Tier, b.Rating) + (skill == 3 ? 600 : 0);
                b.PendingX = target.animal.x + b.Random.Next(-error, error + 1);
                b.PendingY = target.animal.y + b.Random.Next(-error, error + 1);
                b.PendingAngle = BattleOperation.get_r(actor.animal.x, actor.animal.y, b.PendingX, b.PendingY);
                b.Behavior = "瞄准技能"; IceNpcNavigation.Stop(actor);
                BattlePlayers.Stop1(actor, angle); return true;
            }
            // Basic attacks need the target within max(20000, attack range), the shot delay
            // elapsed, ammo in the budget and enough cost. A changed re_tid shows a release
            // happened, and only then is the next shot scheduled.
            int preferred = Math.Max(20000, actor.attr.range());
            if (distance <= (long)preferred * preferred && now >= b.NextBasic &&
                b.Bag.CanSpend(IcePcSkillKit.BasicSkillId, b.WeaponAmmo, 0, IceExtractionGame.ModeActive) &&
                actor.player.cost >= Config.get_t_skill(IcePcSkillKit.BasicSkillId, 1, 0).cost * BattlePlayers.POWERUP)
            {
                int before = actor.animal.re_tid;
                BattlePlayers.PreRelease1(actor, 0);
                int aim = IceBotRules.AimDegrees(b.Tier);
                BattlePlayers.Release1(actor, IcePcSkillKit.BasicSkillId, target.animal.x, target.animal.y,
                    BattleOperation.checkr(angle + b.Random.Next(-aim, aim + 1)));
                if (actor.animal.re_tid != before) { b.NextBasic = now + IceBotRules.BasicDelayTicks(b.Tier) + b.Random.Next(4); IceNpcNavigation.Stop(actor); return true; }
            }
            b.Behavior = "交战走位";
            if (now >= b.NextStrafe)
            {
                b.NextStrafe = now + IceBotRules.StrafeTicks(b.Tier) + b.Random.Next(25);
                if (b.Random.Next(100) < IceBotRules.StrafeChance(b.Tier)) b.StrafeSide = -b.StrafeSide;
            }
            // Bands compare squared distances, so .4 and .8 of the squared range mean about 63%
            // and 89% of the range. With a range of 20000, the bot backs off below about 12650,
            // closes in beyond about 17890 and circles in between.
            if (distance < (long)preferred * preferred * .4) Move(b, angle + 165 * b.StrafeSide);
            else if (distance > (long)preferred * preferred * .8) MoveTo(b, target.animal.x, target.animal.y);
            else Move(b, angle + 80 * b.StrafeSide);
            return true;
        }
        // A target still within its reaction delay is only watched.
        if (target != null) { b.Behavior = "观察"; return true; }
        // Without a target, the fallbacks are tried in order: shared loot, resupply retreat,
        // searching the last sighting, following the team, pickups, then wandering.
        if (TrySharedLoot(b)) return true;
        if (retreating && ammoNeeded) { b.Behavior = "返回补给"; MoveTo(b, actor.player.birth_x, actor.player.birth_y); return true; }
        if (b.Target != "" && now <= b.SeenUntil) { b.Behavior = "搜索最后位置"; MoveTo(b, b.SeenX, b.SeenY); return true; }
        if (FollowTeam(b)) return true;
        if (FindPickup(b)) return true;
        Wander(b);
        return true;
    }
    /// <summary>
    /// Tiers 0, 1 and 2 use fixed orders. Higher tiers use the basic order against a target under a
    /// quarter hp and the advanced order otherwise. The first targeted, castable slot in range
    /// wins; slot 1 and the 3006 support skill are never picked here. Ranges below 10000 count as
    /// 10000, and slot 3 is held back against monsters under half hp.
    /// </summary>
    static int SelectSkill(Brain b, BattleAnimal target, long distance)
    {
        int[] order = b.Tier == 0 ? legacySkillOrder : b.Tier == 1 ? basicSkillOrder : b.Tier == 2 ? controlSkillOrder : target.animal.hp < target.attr.max_hp() / 4 ? basicSkillOrder : advancedSkillOrder;
        foreach (int index in order)
        {
            if (index == 1 || !b.Kit[index].Targeted || !CanCast(b, index)) continue;
            if (b.Actor.player.role_id == 3006 && b.Kit[index].SkillId == 200801) continue;
            var skill = Config.get_t_skill(b.Kit[index].SkillId, 1, b.Actor.get_skill_level_add(b.Kit[index].SkillId));
            if (skill == null) continue;
            int range = Math.Max(10000, skill.get_range(b.Actor));
            if (distance > (long)range * range) continue;
            if (index == 3 && target is BattleAnimalMonster &&
                target.animal.hp < target.attr.max_hp() / 2) continue;
            return index;
        }
        return -1;
    }
    static bool InjuredAllyNearby(Brain b)
    {
        // An ally counts when it is alive, not extracted, in the same camp, below 75% hp and
        // within 30000 units.
        foreach (var other in BattlePlayers.players_list)
            if (!other.is_die && !IsExtracted(other) && other.animal.camp == b.Actor.animal.camp && other.animal.hp < other.attr.max_hp() * .75 &&
                Distance(b.Actor.animal.x, b.Actor.animal.y, other.animal.x, other.animal.y) < 900000000)
                return true;
        return false;
    }
    /// <summary>
    /// Reacts to enemy area effects of type 7 from skills whose id divided by 100 is 2007 or 2009.
    /// The range comes from the effect or its linked effect, widened by ur() and capped at 40000. A
    /// newly seen effect starts a dodge delay; after it, the bot casts slot 1 if possible and moves
    /// away. Only the first threatening effect is handled.
    /// </summary>
    static bool DodgeVisibleArea(Brain b)
    {
        foreach (var effect in BattlePlayers.effects_list)
        {
            if (effect.effect.camp == b.Actor.animal.camp || effect.re_bp == null) continue;
            BattleDB.t_skill_effect define = Config.get_t_skill_effect(effect.effect.id);
            if (define == null || define.type != 7 || (define.skill_id / 100 != 2007 && define.skill_id / 100 != 2009)) continue;
            int range = define.get_range_param(effect.re_bp, effect.effect.pre_zhen);
            if (range == 0 && define.link_effect > 0)
            {
                BattleDB.t_skill_effect linked = Config.get_t_skill_effect(define.link_effect);
                if (linked != null) range = linked.get_range_param(effect.re_bp, effect.effect.pre_zhen);
            }
            range = Math.Min(40000, range + b.Actor.ur());
            long squared = Distance(b.Actor.animal.x, b.Actor.animal.y, effect.effect.x, effect.effect.y);
            if (range <= 0 || squared > (long)range * range ||
                !ClearLine(b.Actor.animal.x, b.Actor.animal.y, effect.effect.x, effect.effect.y)) continue;

            if (b.HazardId != effect.effect.tid)
            {
                b.HazardId = effect.effect.tid;
                b.HazardAt = BattlePlayers.zhen + IceBotRules.DodgeTicks(b.Tier, b.Rating) + b.Random.Next(4);
                return false;
            }
            if (BattlePlayers.zhen < b.HazardAt) return false;
            b.PendingSkill = -1; b.EvacAt = 0; b.Behavior = "避开范围技能";
            int awayAngle = BattleOperation.get_r(effect.effect.x, effect.effect.y,
                b.Actor.animal.x, b.Actor.animal.y);
            if (CanCast(b, 1))
                Cast(b, 1, b.Actor.animal.x, b.Actor.animal.y, awayAngle);
            Move(b, awayAngle);
            return true;
        }
        // No threatening effect remains, so the next one seen starts a fresh reaction delay.
        b.HazardId = -1;
        return false;
    }
    /// <summary>
    /// A slot is castable once its per-slot cooldown has passed and the budget can pay its ammo and
    /// energy.
    /// </summary>
    static bool CanCast(Brain b, int index)
    {
        IcePcSkillKit.SlotDefinition define = b.Kit[index];
        return BattlePlayers.zhen >= b.NextCast[index] &&
            b.Bag.CanSpend(define.SkillId, define.AmmoCost, define.EnergyCost, IceExtractionGame.ModeActive);
    }
    /// <summary>
    /// Release_type 3 skills are refused when the target cell fails can_effect_move. The finally
    /// block guarantees the casting context is cleared even if the release throws. The cooldown and
    /// last-skill record are set only when the budget counted a cast; for example, 1.25 seconds
    /// becomes 25 ticks.
    /// </summary>
    static void Cast(Brain b, int index, int x, int y, int angle)
    {
        if (!CanCast(b, index)) return;
        IcePcSkillKit.SlotDefinition define = b.Kit[index]; BattleAnimalPlayer actor = b.Actor;
        BattleDB.t_skill skill = Config.get_t_skill(define.SkillId, 1, actor.get_skill_level_add(define.SkillId));
        if (skill == null || (skill.release_type == 3 && !BattleGrid.can_effect_move(x, y))) return;
        int before = b.Bag.Casts;
        castingActor = actor; castingSlot = define;
        try { BattlePlayers.PreRelease1(actor, 0); BattlePlayers.Release1(actor, define.SkillId, x, y, BattleOperation.checkr(angle)); }
        finally { castingActor = null; castingSlot = null; }
        if (b.Bag.Casts == before) return;
        b.NextCast[index] = BattlePlayers.zhen + Mathf.CeilToInt(define.CooldownSeconds*20);
        b.LastSkill = define.SkillId; b.LastRetid = actor.animal.re_tid;
        b.LastKitSkillName = define.Name;
    }
    /// <summary>
    /// The local player in the same camp is always the leader. Otherwise it is the living teammate
    /// with the smallest guid that sorts before this bot's guid, so the lowest guid in a camp
    /// follows nobody. The bot follows only when more than 50000 units away, offset sideways by
    /// profile.
    /// </summary>
    static bool FollowTeam(Brain b)
    {
        BattleAnimalPlayer leader = null;
        foreach (BattleAnimalPlayer other in BattlePlayers.players_list)
        {
            if (ReferenceEquals(other, b.Actor) || other.is_die || IsExtracted(other) || other.animal.hp <= 0 ||
                other.animal.camp != b.Actor.animal.camp) continue;
            if (ReferenceEquals(other, BattlePlayers.me)) { leader = other; break; }
            if (string.CompareOrdinal(other.animal.guid, b.Actor.animal.guid) < 0 &&
                (leader == null || string.CompareOrdinal(other.animal.guid, leader.animal.guid) < 0))
                leader = other;
        }
        if (leader == null || Distance(b.Actor.animal.x, b.Actor.animal.y,
            leader.animal.x, leader.animal.y) < 2500000000) return false;
        b.Behavior = "跟随小队";
        MoveTo(b, leader.animal.x + (b.Profile - 1) * 9000, leader.animal.y - 12000);
        return true;
    }
    static bool FindPickup(Brain b)
    {
        BattleDB.battle_item best = null;
        // The squared limit 180000 * 20000 equals 60000 squared, so only pickups closer than 60000
        // units with a clear line are considered.
        long bestDistance = (long)180000 * 20000;
        foreach (var entry in BattlePlayers.items)
        {
            BattleDB.battle_item item = entry.Value;
            long d = Distance(b.Actor.animal.x, b.Actor.animal.y, item.item.x, item.item.y);
            if (d >= bestDistance || !ClearLine(b.Actor.animal.x, b.Actor.animal.y, item.item.x, item.item.y)) continue;
            BattleDB.t_battle_item config = Config.get_t_battle_item(item.item.id);
            // Items with config type 4 are skipped when the player already has a skill_id.
            if (config == null || (config.type == 4 && b.Actor.player.skill_id != 0)) continue;
            best = item; bestDistance = d;
        }
        if (best == null) return false;
        b.Behavior = "收集补给"; MoveTo(b, best.item.x, best.item.y);
        return true;
    }
    /// <summary>
    /// Applies only in extraction mode with a provider installed and free bag cells. The loot point
    /// must be within 80000 units with a clear line. Within 20000 the bot stops and interacts at
    /// most once every 40 ticks; farther away it walks there.
    /// </summary>
    static bool TrySharedLoot(Brain b)
    {
        if (!IceExtractionGame.ModeActive || LootTargetProvider == null || LootCells(b) >= b.Capacity) return false;
        Vector3? target = LootTargetProvider(b.Actor.animal.guid);
        if (!target.HasValue) return false;
        int x = Mathf.RoundToInt(target.Value.x * 10000), y = Mathf.RoundToInt(target.Value.z * 10000);
        long distance = Distance(b.Actor.animal.x, b.Actor.animal.y, x, y);
        if (distance > (long)80000*80000 || !ClearLine(b.Actor.animal.x, b.Actor.animal.y, x, y)) return false;
        if (distance <= (long)20000*20000)
        {
            b.Behavior = "搜索物资"; IceNpcNavigation.Stop(b.Actor);
            if (BattlePlayers.zhen >= b.NextLootTick && LootInteraction != null)
            { b.NextLootTick = BattlePlayers.zhen + 40; LootInteraction(b.Actor.animal.guid); }
        }
        else { b.Behavior = "寻找补给箱"; MoveTo(b, x, y); }
        return true;
    }
    /// <summary>
    /// Gives way to combat when a target is within 30000 units, and walks to an exit more than
    /// 20000 away. At the exit it must wait 160 ticks (8 seconds) without losing hp or drifting
    /// over 2000 units. After that it attempts extraction every 40 ticks, and each success marks
    /// the bot extracted.
    /// </summary>
    static bool TryExtraction(Brain b, BattleAnimal target)
    {
        if (!IceExtractionGame.ModeActive || ExtractionTargetProvider == null) return false;
        Vector3? exit = ExtractionTargetProvider(b.Actor.animal.guid);
        if (!exit.HasValue) { b.EvacAt = 0; return false; }
        if (target != null && Distance(b.Actor.animal.x, b.Actor.animal.y, target.animal.x, target.animal.y) < 900000000)
        { b.EvacAt = 0; return false; }
        int x = Mathf.RoundToInt(exit.Value.x*10000), y = Mathf.RoundToInt(exit.Value.z*10000);
        if (Distance(b.Actor.animal.x, b.Actor.animal.y, x, y) > 20000L*20000L)
        { b.EvacAt = 0; b.Behavior = "前往撤离"; MoveTo(b, x, y); return true; }
        b.PendingSkill = -1; b.Behavior = "守候撤离"; IceNpcNavigation.Stop(b.Actor);
        if (b.EvacAt == 0)
        {
            b.EvacAt = BattlePlayers.zhen + 160;
            b.EvacX = b.Actor.animal.x; b.EvacY = b.Actor.animal.y; b.EvacHp = b.Actor.animal.hp;
        }
        if (b.Actor.animal.hp < b.EvacHp ||
            Distance(b.Actor.animal.x, b.Actor.animal.y, b.EvacX, b.EvacY) > 2000L*2000L)
        { b.EvacAt = 0; return false; }
        if (BattlePlayers.zhen >= b.EvacAt && TryBotExtraction != null)
        { b.EvacAt = BattlePlayers.zhen + 40; if (TryBotExtraction(b.Actor.animal.guid)) MarkExtracted(b.Actor.animal.guid); }
        return true;
    }
    /// <summary>
    /// Picks a new point when the timer expires, the current point is within 6000 units, or the
    /// route failed; while a failed route is still in its cooldown, the bot waits. Up to 10 random
    /// points 35000 to 84999 units away are tried, and the old point is kept if none is walkable.
    /// </summary>
    static void Wander(Brain b)
    {
        int now = BattlePlayers.zhen;
        IceNpcRoute route = IceNpcNavigation.Inspect(b.Actor);
        if (now >= b.NextWander || Distance(b.Actor.animal.x, b.Actor.animal.y, b.WanderX, b.WanderY) < 36000000L || route.Failed)
        {
            if (route.Failed && now < route.FailedUntil) return;
            b.NextWander = now + 160 + b.Random.Next(100);
            for (int attempt = 0; attempt < 10; attempt++)
            {
                int angle = b.Random.Next(360);
                int distance = 35000 + b.Random.Next(50000);
                int[] p = BattleOperation.add_distance2(b.Actor.animal.x, b.Actor.animal.y, angle, distance);
                if (BattleGrid.can_move(p[0], p[1])) { b.WanderX = p[0]; b.WanderY = p[1]; break; }
            }
        }
        b.Behavior = "巡视"; MoveTo(b, b.WanderX, b.WanderY);
    }
    static void MoveTo(Brain b, int x, int y)
    {
        // Goals within 3000 units count as reached, so navigation is stopped rather than set.
        if (Distance(b.Actor.animal.x, b.Actor.animal.y, x, y) < 9000000) { IceNpcNavigation.Stop(b.Actor); return; }
        IceNpcNavigation.Goal(b.Actor, x, y, false);
    }
    /// <summary>
    /// Does nothing during a release or a heal channel. While a route is active, re-steering is
    /// throttled to every 12 to 18 ticks. It tries 16000-unit steps at offsets 0, +30, -30, +60,
    /// -60, +90 and -90 degrees relative to StrafeSide, then falls back to a 22000-unit goal
    /// straight along the angle.
    /// </summary>
    static void Move(Brain b, int angle)
    {
        if (b.Actor.animal.re_state > 0 || b.HealAt > 0) return;
        int now = BattlePlayers.zhen;
        IceNpcRoute route = IceNpcNavigation.Inspect(b.Actor);
        if (now < b.NextMotion && route.Active) return;
        b.NextMotion = now + 12 + b.Random.Next(7);
        for (int attempt = 0; attempt < 7; attempt++)
        {
            int offset = attempt == 0 ? 0 : ((attempt + 1) / 2) * 30 * (attempt % 2 == 1 ? b.StrafeSide : -b.StrafeSide);
            int[] p = BattleOperation.add_distance2(b.Actor.animal.x, b.Actor.animal.y,
                BattleOperation.checkr(angle + offset), 16000);
            if (BattleGrid.can_move(p[0], p[1]) && IceNpcNavigation.Clear(b.Actor.animal.x, b.Actor.animal.y, p[0], p[1]))
            { IceNpcNavigation.Goal(b.Actor, p[0], p[1], true); return; }
        }
        int[] lead = BattleOperation.add_distance2(b.Actor.animal.x, b.Actor.animal.y,
            BattleOperation.checkr(angle), 22000);
        IceNpcNavigation.Goal(b.Actor, lead[0], lead[1], false);
    }
}
