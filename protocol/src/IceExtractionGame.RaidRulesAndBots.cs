/*
 * Settles a raid, gates equipment use and damage for the local player, and keeps backend-owned
 * bots in step with their local tactics. Local counters such as localHits and localGearUses grow
 * during the raid and feed EquipmentWear, so usable durability is the stored durability minus
 * locally derived wear. Each bot's local snapshot is aligned to backend state by ReconcileBots and
 * reported back by BotChanges through CheckpointBots. Bot search, evacuation and extraction
 * requests go through QueueBotAction, whose per-guid count in botQueuedActions and botPending
 * blocks new bot actions while one is in flight. A bot's evacuation is armed locally by recording
 * its position and action counter, and it extracts only once the server's evacAt is at least 8
 * seconds old.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed partial class IceExtractionGame : MonoBehaviour
{
    /// <summary>
    /// Settles the current raid with the given outcome; done is handed to the settlement
    /// continuation and runs once the backend confirms.
    /// </summary>
    public void Finish(string outcome, Action done = null)
    {
        // A server owns settlement and never builds client UI.
        if (IceServerWorker.Active)
            return;
        // A guest abandoning only waits, asks the party to leave and returns without sending its
        // own finish request.
        if (IcePartyGame.Guest && outcome == "abandon")
        {
            IceSettlementPresentation.Waiting(outcome, RefreshPartySettlement);
            IcePartyClient.SendCommand(new IcePartyClient.Command { kind = "leave" });
            Tell(IceLocalization.T("正在结束本次行动…"));
            return;
        }
        // The finishing flag stops a second settlement from being queued while one is in flight;
        // it is cleared in the callback.
        if (data == null || data.raid == null || finishing) return;
        // The continuation is tracked before the rejection check, so done is still recorded when
        // nothing is resent.
        TrackSettlementContinuation(done);
        // An already rejected settlement is not resent.
        if (HasRejectedSettlement) return;
        // A "load_failure" outcome skips closing panels and the waiting screen, since the raid UI
        // may never have been shown.
        if (outcome != "load_failure")
        {
            CloseLoot();
            CloseLeave();
            if (hud != null) hud.SetActive(false);
            // The waiting screen's retry calls Finish again with the same outcome and
            // continuation.
            IceSettlementPresentation.Waiting(outcome, () => Finish(outcome, done));
        }
        // Host status, own guid and position are captured now because the callback runs later,
        // after the world may have changed.
        bool roomHost = IcePartyClient.InRoom && IcePartyClient.IsHost;
        string ownGuid = BattlePlayers.me != null ? BattlePlayers.me.animal.guid : "";
        Vector3 deathPoint = PlayerPoint();
        finishing = true;
        healing = false;
        evacAt = 0f;
        // The match is already over; stop any movement before settlement.
        IcePcControls.StopMovement();
        // Only a raid still "active" gets a final player and forced bot checkpoint before the
        // finish request.
        if (data.raid.status == "active")
        {
            Checkpoint();
            CheckpointBots(true);
        }
        var req = RaidRequest("finish");
        req.outcome = outcome;
        req.combatStats = IceMatchmaking.CaptureStats(BattlePlayers.me);
        Enqueue(req, () =>
        {
            finishing = false;
            CloseLoot();
            CloseLeave();
            if (hud != null) hud.SetActive(false);
            // A room host stays in the world to spectate, dropping its own party loot at the
            // captured point on death, abandon or timeout; everyone else pauses and destroys the
            // world.
            if (roomHost)
            {
                if (outcome == "death" || outcome == "abandon" || outcome == "timeout") PartyDrop(ownGuid, deathPoint);
                IcePartyGame.MarkSelfFinished(outcome);
                RefreshSpectatorWorld();
                Battle.isPause = false;
                DrawResults();
            }
            else
            {
                Battle.isPause = true;
                DestroyWorld();
                DrawResults();
            }
            CompleteSettlementContinuation();
            Debug.Log("ICE_EXTRACTION_SETTLED " + outcome);
        }, true);
    }

    /// <summary>
    /// Leaves the extraction mode for the lobby, settling first if a raid is still open.
    /// </summary>
    public void Return()
    {
        if (IcePartyGame.IsSpectatingHost && IcePartyClient.InRoom)
        {
            Tell(IceLocalization.T("队友仍在行动，请继续观战，全部离场后可返回大厅。"));
            return;
        }
        // An open raid is settled as abandoned before returning to the lobby.
        if (data != null && data.raid != null)
        {
            // Return is passed as the continuation, so it runs again once settlement completes.
            Finish("abandon", Return);
            return;
        }
        if (resultScreen != null) ReleaseUi(resultScreen);
        if (hud != null) hud.SetActive(false);
        ModeActive = false;
        Util.CallMethod("OfflineBootstrap", "ExtractionSetActive", new object[] { false });
        IcePcGame.ReturnToLobby();
    }

    /// <summary>
    /// Wear is the count of uses divided by the definition's wearEvery, or a per-slot fallback when
    /// no positive value exists. "防具" and "背包" use the shared localHits; other slots use the
    /// per-uid use count. "背包" always adds 1. Example: a "武器" item with no definition and 25 uses
    /// wears 25 / 10 = 2; a "背包" with 12 hits wears 1 + 12 / 5 = 3.
    /// </summary>
    int EquipmentWear(Item e)
    {
        Definition d = GearDefinition(e);
        int actions = e.slot == "防具" || e.slot == "背包" ? localHits
            : (localGearUses.ContainsKey(e.uid) ? localGearUses[e.uid] : 0);
        int fallback = e.slot == "武器" ? 10 : e.slot == "防具" ? 1 : e.slot == "背包" ? 5 : 20;
        return (e.slot == "背包" ? 1 : 0) + actions / Math.Max(1, d != null && d.wearEvery > 0 ? d.wearEvery : fallback);
    }
    /// <summary>
    /// Usable durability never goes below zero.
    /// </summary>
    public int RemainingDurability(Item e) { return Math.Max(0, e.durability - EquipmentWear(e)); }
    /// <summary>
    /// Read-only check that mirrors AcceptRelease's ammo and durability rules without spending
    /// anything.
    /// </summary>
    public static bool CanUse(int id, int cost)
    {
        if (!ModeActive) return true;
        // Spectators and closed raids cannot use equipment.
        if (IcePartyGame.IsSpectatingHost || !ActiveRaid) return false;
        string slot = IcePcSkillKit.GetEquipmentSlot(id);
        if (string.IsNullOrEmpty(slot)) return false;
        int ammoCost = IcePcSkillKit.GetAmmoCost(id);
        if (Count(Instance.data.raid.bag, "ammo") < ammoCost) return false;
        Item gear = Instance.data.raid.equipment.FirstOrDefault(v => v.slot == slot);
        return gear != null && gear.durability - Instance.EquipmentWear(gear) > 0;
    }

    /// <summary>
    /// Called when a skill is released; returning false blocks the release, and returning true for
    /// the local player has already spent ammo and counted the use.
    /// </summary>
    public static bool AcceptRelease(BattleAnimal actor, int id, BattleDB.t_skill skill)
    {
        // Server workers accept every release.
        if (IceServerWorker.Active) return true;
        // Only the local player's releases are checked; other actors and play outside the mode
        // pass.
        if (!ModeActive || actor != BattlePlayers.me) return true;
        // Guests and spectators never spend locally.
        if (IcePartyGame.Guest || IcePartyGame.IsSpectatingHost) return false;
        if (!ActiveRaid) return false;
        string slot = IcePcSkillKit.GetEquipmentSlot(id);
        if (string.IsNullOrEmpty(slot)) return false;
        int ammoCost = IcePcSkillKit.GetAmmoCost(id);
        if (Count(Instance.data.raid.bag, "ammo") < ammoCost)
        {
            IcePcGame.ShowNotice(IceLocalization.T("雪球弹药不足，先搜索补给。"));
            return false;
        }
        Item gear = Instance.data.raid.equipment.FirstOrDefault(v => v.slot == slot);
        if (gear == null || gear.durability - Instance.EquipmentWear(gear) <= 0)
        {
            IcePcGame.ShowNotice(IceLocalization.T("装备已损坏，无法使用，请撤离后维修。"));
            return false;
        }
        // Spend at release.
        Consume(Instance.data.raid.bag, "ammo", ammoCost);
        Instance.localAmmo += ammoCost;
        if (slot == "武器") Instance.localShots++; else Instance.localCasts++;
        // The per-uid use count is what EquipmentWear divides for non-armour slots.
        Instance.localGearUses[gear.uid] = (Instance.localGearUses.ContainsKey(gear.uid) ? Instance.localGearUses[gear.uid] : 0) + 1;
        // Releasing a skill stops healing and cancels the player's pending evacuation.
        Instance.healing = false;
        Instance.CancelEvac();
        return true;
    }

    /// <summary>
    /// Returns the multiplier applied to damage taken; only the local player in an active raid gets
    /// anything other than 1.
    /// </summary>
    public static float DamageFactor(BattleAnimal actor)
    {
        if (IceServerWorker.Active)
            return 1f;
        if (IcePartyGame.Guest || IcePartyGame.IsSpectatingHost)
            return 1f;
        if (!ActiveRaid || actor != BattlePlayers.me) return 1f;
        if (IceExtractionSmoke.DamageProtected)
            return 0f;
        // A hit interrupts armour regeneration and counts at most once per second.
        Instance.armorInjuredTick = BattlePlayers.zhen;
        Instance.armorRegenFraction = 0f;
        // The hit is counted before the armour check, so localHits grows even without working
        // armour, and that count drives "防具" and "背包" wear.
        if (Time.unscaledTime - Instance.lastHitAt >= 1f) { Instance.localHits++; Instance.lastHitAt = Time.unscaledTime; }
        Item a = Instance.data.raid.equipment.FirstOrDefault(v => v.slot == "防具");
        Definition d = Instance.GearDefinition(a);
        // Missing or broken armour gives no reduction.
        if (a == null || Instance.RemainingDurability(a) <= 0) return 1f;
        // defenseRate is clamped to 0..0.75, so at least a quarter of damage always lands; a rate
        // of 0.3 gives a factor of 0.7.
        return 1f - Mathf.Clamp(d != null ? d.defenseRate : 0f, 0f, 0.75f);
    }

    // Regeneration per call is capped at one second of ticks.
    void UpdateArmorRegeneration()
    {
        // Ticks are treated as 50 ms each throughout this method.
        int now = BattlePlayers.zhen;
        int elapsedTicks = Math.Max(0, now - armorRegenTick);
        // The tick mark is advanced before any early return, so time spent paused or dead is never
        // credited later.
        armorRegenTick = now;
        if (Battle.isPause || Battle.is_end || BattlePlayers.me == null
            || BattlePlayers.me.is_die || BattlePlayers.me.animal.hp <= 0)
        { armorRegenFraction = 0f; return; }
        Item a = data.raid.equipment.FirstOrDefault(v => v.slot == "防具");
        Definition d = GearDefinition(a);
        // Regeneration waits regenDelaySeconds after the last hit; with a 3 second delay that is
        // 60 ticks since armorInjuredTick.
        if (a == null || d == null || d.regenPerSecond <= 0f || RemainingDurability(a) <= 0
            || (now - armorInjuredTick) * 50 < d.regenDelaySeconds * 1000f)
        { armorRegenFraction = 0f; return; }
        // Healing accumulates as a fraction. Example: regenPerSecond 2 over 10 ticks (500 ms) adds
        // 1.0; 40 ticks are capped at 1000 ms and add 2.0.
        armorRegenFraction += d.regenPerSecond * Math.Min(elapsedTicks * 50, 1000) / 1000f;
        int gain = Mathf.FloorToInt(armorRegenFraction);
        if (gain <= 0) return;
        armorRegenFraction -= gain;
        BattleAnimalPlayer me = BattlePlayers.me;
        // Only whole points are applied, and hp is capped at max_hp.
        me.set_hp(Math.Min(me.attr.max_hp(), me.animal.hp + gain), true);
    }

    /// <summary>
    /// Turns a kill into a world drop and, when local modes are configured, a backend loot request.
    /// </summary>
    public static void OnKill(BattleAnimal killer, BattleAnimal victim)
    {
        if (Instance == null || !ModeActive || Instance.WorldRaid == null || Instance.WorldRaid.status != "active" || IcePartyGame.Guest) return;
        // While the local player is finishing, kills are ignored unless WorldOwnerId is positive.
        if (Instance.finishing && IcePartyGame.WorldOwnerId <= 0) return;
        // Remote human deaths are handed to the party code; the local player's death settles the
        // raid as "death".
        if (IsExtractionRaid && IcePartyGame.RemoteHuman(victim)) { IcePartyGame.OnRemoteDeath(victim); return; }
        if (IsExtractionRaid && victim == BattlePlayers.me) { Instance.Finish("death"); return; }
        if (victim.animal.type != unit_type.Monster && victim.animal.type != unit_type.Boss && victim.animal.type != unit_type.Player) return;
        string kind = victim.animal.type == unit_type.Player ? "player" : victim.animal.type == unit_type.Boss ? "boss" : "monster";
        // In extraction raids the key is kind and guid only, so each victim yields one drop;
        // elsewhere the tick is appended, e.g. "monster:abc:1234", so repeat kills of one guid
        // each drop.
        string key = kind + ":" + victim.animal.guid + (IsExtractionRaid ? "" : ":" + BattlePlayers.zhen);
        // At most 64 drops exist, and an existing key is never added twice.
        if (Instance.drops.Count >= 64 || Instance.drops.Any(v => v.victim == key)) return;
        // Unit coordinates are divided by 10000 to give world positions, matching BotPoint.
        Instance.AddDrop(key, kind, new Vector3(victim.animal.x, 0f, victim.animal.y) / 10000f);
        Drop created = Instance.drops.First(v => v.victim == key);
        // Retain the actual killer.
        created.killer = killer == null ? "environment"
            : killer.animal.type == unit_type.Player ? killer.animal.guid
            : killer.animal.type == unit_type.Monster ? "monster:" + killer.animal.guid
            : killer.animal.type == unit_type.Boss ? "boss:" + killer.animal.guid : "environment";
        // Bots are checkpointed before the loot request so their usage is recorded first; the
        // request is queued quietly with no callbacks.
        if (IceLocalModes.IsConfigured)
        {
            Instance.CheckpointBots(true);
            var request = Instance.RaidRequest("loot");
            request.victim = key;
            request.kind = kind;
            request.killerGuid = created.killer;
            Instance.EnqueueQuiet(() => request, null, null);
        }
    }

    /// <summary>
    /// Returns null when there is no raid or no bot list, as well as when the guid is unknown.
    /// </summary>
    BotState Bot(string guid) { return data != null && WorldRaid != null && WorldRaid.bots != null ? WorldRaid.bots.FirstOrDefault(v => v.guid == guid) : null; }
    static BattleAnimalPlayer BotActor(string guid)
    {
        BattleAnimal animal;
        return BattlePlayers.players.TryGetValue(guid, out animal) ? animal as BattleAnimalPlayer : null;
    }
    static Vector3 BotPoint(BattleAnimalPlayer actor) { return new Vector3(actor.animal.x, 0f, actor.animal.y) / 10000f; }

    /// <summary>
    /// Counts bag cells: unknown items and items with a slot take one cell per unit; other items
    /// are summed per id and packed by their stack size. Example: 45 of an item with stack 20 takes
    /// (45 + 19) / 20 = 3 cells.
    /// </summary>
    int InventoryCells(Item[] bag)
    {
        int cells = 0;
        var stacked = new Dictionary<string, int>();
        // An absent bag has no occupied cell.
        foreach (var item in bag ?? new Item[0])
        {
            if (item.qty <= 0) continue;
            var d = data.catalog.FirstOrDefault(v => v.id == item.id);
            if (d == null || !string.IsNullOrEmpty(d.slot)) { cells += item.qty; continue; }
            if (!stacked.ContainsKey(item.id)) stacked[item.id] = 0;
            stacked[item.id] += item.qty;
        }
        foreach (var stack in stacked)
        {
            Definition d = data.catalog.First(v => v.id == stack.Key);
            cells += (stack.Value + Math.Max(1, d.stack) - 1) / Math.Max(1, d.stack);
        }
        return cells;
    }
    /// <summary>
    /// Pushes backend ammo, medicine, spent totals and used cells into each bot's local tactics;
    /// bots without a local snapshot are skipped.
    /// </summary>
    void ReconcileBots()
    {
        if (!ModeActive || data == null || WorldRaid == null || WorldRaid.bots == null) return;
        foreach (var durable in WorldRaid.bots)
        {
            IceBotTactics.Snapshot local;
            if (!IceBotTactics.TryGetSnapshot(durable.guid, out local)) continue;
            int backendAmmo = Count(durable.bag, "ammo");
            int backendMed = Count(durable.bag, "med");
            IceBotTactics.ReconcileInventory(durable.guid, backendAmmo, backendMed, durable.ammoSpent, durable.medSpent);
            if (data.catalog != null) IceBotTactics.ReconcileBagCells(durable.guid, InventoryCells(durable.bag), backendAmmo, backendMed);
            // Retire the local mind of a bot the server has already extracted.
            if (durable.status == "extracted")
                IceBotTactics.MarkExtracted(durable.guid);
            // Any bot no longer "active" loses its local evacuation baseline.
            if (durable.status != "active") { botEvacOrigins.Remove(durable.guid); botEvacActions.Remove(durable.guid); }
        }
    }

    /// <summary>
    /// Lists bots whose local usage totals differ from the backend's, as absolute totals rather
    /// than deltas.
    /// </summary>
    BotUsage[] BotChanges()
    {
        var result = new List<BotUsage>();
        if (data == null || WorldRaid == null || WorldRaid.bots == null) return result.ToArray();
        foreach (var durable in WorldRaid.bots)
        {
            IceBotTactics.Snapshot local;
            if (durable.status != "active" || !IceBotTactics.TryGetSnapshot(durable.guid, out local)) continue;
            // A bot with any local counter below the backend value is skipped, so a lagging
            // snapshot never reports a lower total.
            if (local.ammoSpent < durable.ammoSpent || local.medSpent < durable.medSpent
                || local.shots < durable.shots || local.casts < durable.casts || local.hits < durable.hits
                || local.qUses < durable.qUses || local.wUses < durable.wUses || local.eUses < durable.eUses
                || local.rUses < durable.rUses) continue;
            if (local.ammoSpent != durable.ammoSpent || local.medSpent != durable.medSpent
                || local.shots != durable.shots || local.casts != durable.casts || local.hits != durable.hits
                || local.qUses != durable.qUses || local.wUses != durable.wUses || local.eUses != durable.eUses || local.rUses != durable.rUses)
                result.Add(new BotUsage { guid = durable.guid, ammoSpent = local.ammoSpent, medSpent = local.medSpent, shots = local.shots,
                    casts = local.casts, hits = local.hits, qUses = local.qUses, wUses = local.wUses, eUses = local.eUses, rUses = local.rUses });
        }
        return result.ToArray();
    }

    /// <summary>
    /// Sends bot usage to the backend; unforced calls are skipped while one checkpoint is queued or
    /// when nothing changed.
    /// </summary>
    void CheckpointBots(bool force = false)
    {
        if (data == null || WorldRaid == null || WorldRaid.status != "active" || WorldRaid.bots == null || WorldRaid.bots.Length == 0
            || (!force && botCheckpointsQueued > 0)) return;
        if (!force && BotChanges().Length == 0) return;
        string raidId = WorldRaid.id;
        botCheckpointsQueued++;
        // The request is built when sent, so BotChanges reflects usage at that moment; the queued
        // count is released in the final callback and never goes below zero.
        EnqueueQuiet(() => new Request { action = "bot_checkpoint", raidId = raidId, bots = BotChanges() },
            null, () => botCheckpointsQueued = Math.Max(0, botCheckpointsQueued - 1));
    }

    /// <summary>
    /// Counts queued requests per bot; the bot stays in botPending until its last queued request
    /// finishes.
    /// </summary>
    void QueueBotAction(string guid, Request request, Action done = null, Action always = null)
    {
        botQueuedActions[guid] = botQueuedActions.ContainsKey(guid) ? botQueuedActions[guid] + 1 : 1;
        botPending.Add(guid);
        EnqueueQuiet(() =>
        {
            // Revalidate search / extraction actions when they are sent; a stale
            // action is replaced by a plain checkpoint.
            if (request.action == "bot_search" || request.action == "bot_extract")
            {
                BotState bot; BattleAnimalPlayer actor; IceBotTactics.Snapshot snapshot;
                bool valid = BotCanAct(guid, out bot, out actor, out snapshot);
                if (request.action == "bot_search")
                {
                    var drop = drops.FirstOrDefault(v => v.victim == request.victim);
                    valid = valid && drop != null && HasLoot(drop) && Vector3.Distance(BotPoint(actor), drop.point) <= 2.0f;
                }
                else
                    valid = valid && botEvacOrigins.ContainsKey(guid) && Vector3.Distance(BotPoint(actor), evacPoint) <= 2.0f
                        && Vector3.Distance(BotPoint(actor), botEvacOrigins[guid]) <= 0.25f
                        && BotActionCounter(snapshot) == botEvacActions[guid] && !Battle.isPause;
                // A search or extraction that is no longer valid at send time is sent as a plain
                // checkpoint instead.
                if (!valid) return new Request { action = "bot_checkpoint", raidId = request.raidId, bots = BotChanges() };
            }
            return request;
        }, done, () =>
        {
            int value = botQueuedActions.ContainsKey(guid) ? botQueuedActions[guid] - 1 : 0;
            if (value <= 0) { botQueuedActions.Remove(guid); botPending.Remove(guid); }
            else botQueuedActions[guid] = value;
            if (always != null) always();
        });
    }

    /// <summary>
    /// Changes whenever the bot shoots, casts, is hit or spends medicine; ability use counters are
    /// not included.
    /// </summary>
    static int BotActionCounter(IceBotTactics.Snapshot s) { return s.shots + s.casts + s.hits + s.medSpent; }

    /// <summary>
    /// True only for an "active" backend bot whose actor is alive and whose local snapshot exists
    /// and is alive.
    /// </summary>
    bool BotCanAct(string guid, out BotState bot, out BattleAnimalPlayer actor, out IceBotTactics.Snapshot snapshot)
    {
        bot = Bot(guid); actor = BotActor(guid); snapshot = null;
        return ActiveRaid && bot != null && bot.status == "active" && actor != null && !actor.is_die
            && actor.animal.hp > 0 && IceBotTactics.TryGetSnapshot(guid, out snapshot) && snapshot.alive;
    }

    /// <summary>
    /// Drops the local baseline first, then asks the backend to cancel only if an evacuation was
    /// armed locally or on the server.
    /// </summary>
    void CancelBotEvac(string guid)
    {
        BotState bot = Bot(guid);
        bool locallyArmed = botEvacOrigins.Remove(guid);
        botEvacActions.Remove(guid);
        // Only an armed or server-side evacuation needs a backend cancel.
        if (bot == null || bot.status != "active" || (!locallyArmed && bot.evacAt <= 0)) return;
        Request r = RaidRequest("bot_evac_cancel"); r.botGuid = guid; QueueBotAction(guid, r);
    }

    /// <summary>
    /// Runs bot upkeep each frame: periodic sync, evacuation interruption, and starting at most one
    /// new evacuation.
    /// </summary>
    void UpdateBots()
    {
        if (WorldRaid.bots == null || WorldRaid.bots.Length == 0) return;
        if (Time.unscaledTime >= nextBotSync)
        {
            // Reconciliation and an unforced checkpoint run at most every 3 seconds.
            nextBotSync = Time.unscaledTime + 3f;
            ReconcileBots();
            CheckpointBots(false);
        }
        // Keys are copied because CancelBotEvac removes entries while iterating.
        foreach (string guid in botEvacOrigins.Keys.ToArray())
        {
            BotState bot; BattleAnimalPlayer actor; IceBotTactics.Snapshot snapshot;
            if (!BotCanAct(guid, out bot, out actor, out snapshot)) CancelBotEvac(guid);
            // Moving, acting or healing interrupts a pending evacuation.
            else if (Battle.isPause || Vector3.Distance(BotPoint(actor), evacPoint) > 2.0f || Vector3.Distance(BotPoint(actor), botEvacOrigins[guid]) > 0.25f
                || BotActionCounter(snapshot) != botEvacActions[guid] || snapshot.behavior == "使用药品") CancelBotEvac(guid);
        }
        // A server-side evacuation with no local baseline and no pending request is cancelled on
        // the backend.
        foreach (BotState bot in WorldRaid.bots)
            if (bot.status == "active" && bot.evacAt > 0 && !botEvacOrigins.ContainsKey(bot.guid) && !botPending.Contains(bot.guid)) CancelBotEvac(bot.guid);
        // New evacuations start only while extraction is open, unpaused and at least 0.5 seconds
        // after the last bot action.
        if (!ExtractionOpen || Battle.isPause || Time.unscaledTime < nextBotAction) return;
        foreach (BotState durable in WorldRaid.bots)
        {
            if (botPending.Contains(durable.guid) || botEvacOrigins.ContainsKey(durable.guid)) continue;
            BotState bot; BattleAnimalPlayer actor; IceBotTactics.Snapshot snapshot;
            if (!BotCanAct(durable.guid, out bot, out actor, out snapshot) || !BotExtractionTarget(durable.guid).HasValue
                || Vector3.Distance(BotPoint(actor), evacPoint) > 2.0f || actor.animal.is_move
                || actor.animal.re_state > 0 || snapshot.behavior == "使用药品") continue;
            // The baseline is recorded before the request so movement or actions during the round
            // trip still cancel it.
            botEvacOrigins[durable.guid] = BotPoint(actor);
            botEvacActions[durable.guid] = BotActionCounter(snapshot);
            CheckpointBots(false);
            Request request = RaidRequest("bot_evac_start");
            request.botGuid = durable.guid;
            string guid = durable.guid;
            QueueBotAction(guid, request, null, () =>
            {
                // Keep the local baseline only if the server armed the evacuation.
                BotState confirmed = Bot(guid);
                if (confirmed == null || confirmed.evacAt <= 0) { botEvacOrigins.Remove(guid); botEvacActions.Remove(guid); }
            });
            nextBotAction = Time.unscaledTime + 0.5f;
            // Only one bot starts an evacuation per pass.
            break;
        }
    }

    /// <summary>
    /// A drop is visible within 8 units, in the same grid zone if it has one, with every half-unit
    /// sample along the line passable. Example: 3.2 units gives 7 steps and 6 sampled points, in
    /// unit coordinates.
    /// </summary>
    bool BotSeesDrop(BattleAnimalPlayer actor, Drop drop)
    {
        Vector3 from = BotPoint(actor);
        if ((drop.point - from).sqrMagnitude > 8f * 8f) return false;
        int dropX = Mathf.RoundToInt(drop.point.x * 10000f), dropY = Mathf.RoundToInt(drop.point.z * 10000f);
        int dropCao = BattleGrid.get_cao(dropX, dropY);
        if (dropCao > 0 && dropCao != actor.cao) return false;
        int steps = Math.Max(1, Mathf.CeilToInt(Vector3.Distance(from, drop.point) * 2f));
        for (int i = 1; i < steps; i++) if (!BattleGrid.can_effect_move(
            actor.animal.x + (dropX - actor.animal.x) * i / steps,
            actor.animal.y + (dropY - actor.animal.y) * i / steps)) return false;
        return true;
    }

    /// <summary>
    /// Picks the nearest visible drop with loot that is a box or matches a raid container.
    /// </summary>
    Drop BotDrop(string guid, BattleAnimalPlayer actor)
    {
        return drops.Where(v => HasLoot(v) && BotSeesDrop(actor, v)
            && (v.kind == "box" || (WorldRaid.containers ?? new Container[0]).Any(c => c.victim == v.victim)))
            .OrderBy(v => (v.point - BotPoint(actor)).sqrMagnitude).FirstOrDefault();
    }

    /// <summary>
    /// Returns no loot target while the bot is full, evacuating or inside its 3 second retry
    /// window.
    /// </summary>
    Vector3? BotLootTarget(string guid)
    {
        BotState bot; BattleAnimalPlayer actor; IceBotTactics.Snapshot s;
        if (!BotCanAct(guid, out bot, out actor, out s) || Battle.isPause || s.lootCells >= s.capacity || botEvacOrigins.ContainsKey(guid)) return null;
        float retryAt; if (botLootRetryAt.TryGetValue(guid, out retryAt) && Time.unscaledTime < retryAt) return null;
        Drop nearest = BotDrop(guid, actor);
        return nearest == null ? (Vector3?)null : nearest.point;
    }

    /// <summary>
    /// Searches the chosen drop only within 2 units and with free cells; any evacuation is
    /// cancelled and usage checkpointed first.
    /// </summary>
    void BotSearch(string guid)
    {
        BotState bot; BattleAnimalPlayer actor; IceBotTactics.Snapshot s;
        if (!BotCanAct(guid, out bot, out actor, out s) || Battle.isPause || botPending.Contains(guid) || Time.unscaledTime < nextBotAction) return;
        Drop best = BotDrop(guid, actor);
        if (best == null || Vector3.Distance(BotPoint(actor), best.point) > 2.0f || s.lootCells >= s.capacity) return;
        CancelBotEvac(guid);
        CheckpointBots(true);
        Request r = RaidRequest("bot_search"); r.botGuid = guid; r.victim = best.victim;
        // A 3 second retry delay keeps BotLootTarget from steering the bot back to the same drop
        // at once.
        botLootRetryAt[guid] = Time.unscaledTime + 3f;
        nextBotAction = Time.unscaledTime + 0.5f;
        QueueBotAction(guid, r, () => Debug.Log("ICE_BOT_SEARCH " + guid + " " + best.victim), null);
    }

    /// <summary>
    /// Sends an active bot to the exit while extraction is open and any listed condition holds;
    /// otherwise returns null.
    /// </summary>
    Vector3? BotExtractionTarget(string guid)
    {
        BotState bot; BattleAnimalPlayer actor; IceBotTactics.Snapshot s;
        if (!ExtractionOpen || !BotCanAct(guid, out bot, out actor, out s) || Battle.isPause) return null;
        // Loot means any "money", "super_money" or catalog item with a slot.
        bool hasLoot = (bot.bag ?? new Item[0]).Any(v => v.qty > 0 && (v.id == "money" || v.id == "super_money"
            || (data.catalog ?? new Definition[0]).Any(d => d.id == v.id && !string.IsNullOrEmpty(d.slot))));
        // Head for the exit when armed, carrying loot, low on ammo, full, hurt, or late.
        return botEvacOrigins.ContainsKey(guid) || hasLoot || s.ammo < 12 || s.lootCells >= Math.Max(2, s.capacity - 2)
            || actor.animal.hp < actor.attr.max_hp() * 0.35 || elapsed >= 420 ? evacPoint : (Vector3?)null;
    }

    /// <summary>
    /// Returns true only when the bot is already "extracted" on the backend; a new extraction
    /// request still returns false and is confirmed in its callback.
    /// </summary>
    bool BotExtract(string guid)
    {
        BotState bot; BattleAnimalPlayer actor; IceBotTactics.Snapshot snapshot;
        if (!BotCanAct(guid, out bot, out actor, out snapshot)) return Bot(guid) != null && Bot(guid).status == "extracted";
        // The evacuation must still be armed, in place and uninterrupted.
        if (botPending.Contains(guid) || !ExtractionOpen || Battle.isPause || !botEvacOrigins.ContainsKey(guid)
            || Vector3.Distance(BotPoint(actor), evacPoint) > 2.0f || Vector3.Distance(BotPoint(actor), botEvacOrigins[guid]) > 0.25f
            || BotActionCounter(snapshot) != botEvacActions[guid] || snapshot.behavior == "使用药品") return false;
        // Current Unix time in seconds, compared with the server's evacAt.
        double now = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        // The server-armed evacuation must be at least 8 seconds old.
        if (bot.evacAt <= 0 || now - bot.evacAt < 8) return false;
        CheckpointBots(true);
        Request r = RaidRequest("bot_extract"); r.botGuid = guid;
        QueueBotAction(guid, r, () =>
        {
            BotState confirmed = Bot(guid);
            // Only a backend-confirmed extraction retires the bot's local tactics and evacuation
            // baseline.
            if (confirmed != null && confirmed.status == "extracted")
            {
                IceBotTactics.MarkExtracted(guid);
                botEvacOrigins.Remove(guid); botEvacActions.Remove(guid);
                Debug.Log("ICE_BOT_EXTRACTED " + guid);
            }
        }, null);
        return false;
    }
}
