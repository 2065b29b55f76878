/*
 * Mirrors a running battle between a host and its guests. On the host, Capture, CaptureForRoom and
 * the Record hooks turn live BattlePlayers state into a JSON Frame. The Frame holds a base64
 * protobuf msg_battle_state, per-actor visuals, effect heights, a short journal of presentation
 * events and loot drops, and it can be filtered to what one camp's living players see. On a guest,
 * Apply decodes and validates a frame, drops stale ticks, rewrites actors, effects, events and
 * items in place, and stores a Motion per actor and effect that RenderGuest interpolates each
 * rendered frame. All state is static and shared by both roles, and Reset clears it between
 * matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using protocol.game;
using ProtoBuf;
using UnityEngine;

// Host encodes the already-running server battle; guests decode it and render.
public static class IcePartyWorld {
    /// <summary>
    /// The host prunes journal entries older than this many ticks. Guests forget remembered
    /// sequences and displayed projectile ids after the same span, and EventEligible refuses any
    /// event older than it.
    /// </summary>
    private const int EventLifetimeTicks = 20;
    /// <summary>
    /// Cap on the host journal: PruneEvents removes the oldest entry while the journal is at or
    /// above it. Validate reuses the same number as the limit for events, monsters and actor
    /// attribute arrays.
    /// </summary>
    private const int EventCapacity = 256;
    /// <summary>
    /// Tick of the last frame Apply accepted, or -1 before the first. At -1 the first frame snaps
    /// with zero interpolation, and EventEligible accepts only events within two ticks of the
    /// current one.
    /// </summary>
    public static int LastTick { get; private set; } = -1;
    /// <summary>
    /// Guest interpolation state per actor guid. ApplyActor replaces it on every applied frame and
    /// RenderGuest reads it.
    /// </summary>
    private static readonly Dictionary<string, Motion> actors = new Dictionary<string, Motion>();
    /// <summary>
    /// Guest interpolation state per effect tid. ApplyEffects sets it and RenderGuest reads it.
    /// </summary>
    private static readonly Dictionary<int, Motion> effects = new Dictionary<int, Motion>();
    /// <summary>
    /// Last release id handled per actor guid, so ApplyActor starts a skill animation once per
    /// release instead of on every frame that still reports it.
    /// </summary>
    private static readonly Dictionary<string, int> releaseIds = new Dictionary<string, int>();
    /// <summary>
    /// Guest-side visibility per actor guid as sent by the host. ApplyActor writes the frame's
    /// active flag and HideActor writes false.
    /// </summary>
    private static readonly Dictionary<string, bool> liveVisibility = new Dictionary<string, bool>();
    /// <summary>
    /// Weapon model last loaded onto each actor, so change_static_part runs only when the host
    /// reports a different model.
    /// </summary>
    private static readonly Dictionary<string, string> weaponModels = new Dictionary<string, string>();
    /// <summary>
    /// Host journal of presentation events in recording order, oldest at index 0, so pruning always
    /// removes from the front.
    /// </summary>
    private static readonly List<VisualEvent> eventJournal = new List<VisualEvent>();
    /// <summary>
    /// Host index from effect tid to its projectile event. RecordProjectileEnd uses it to fill in
    /// the end point of the same object that sits in the journal.
    /// </summary>
    private static readonly Dictionary<int, VisualEvent> recordedProjectiles = new Dictionary<int, VisualEvent>();
    /// <summary>
    /// Host: last release tid journaled per actor, so one attack or skill is recorded once even
    /// when RecordAction is called on many frames of that release.
    /// </summary>
    private static readonly Dictionary<string, int> recordedActions = new Dictionary<string, int>();
    /// <summary>
    /// Guest: event sequence mapped to the tick it was recorded at, used to skip events already
    /// received in an earlier frame. Entries expire after EventLifetimeTicks.
    /// </summary>
    private static readonly Dictionary<int, int> receivedEvents = new Dictionary<int, int>();
    /// <summary>
    /// Guest: projectile effect tids already shown, whether as a transient event or as a snapshot
    /// effect, mapped to a tick. It stops the same projectile from being spawned twice.
    /// </summary>
    private static readonly Dictionary<int, int> displayedProjectiles = new Dictionary<int, int>();
    /// <summary>
    /// Guest: unscaled time until which an event-driven clip owns the actor's layer 0, so
    /// ApplyActor does not overwrite it with the snapshot's action.
    /// </summary>
    private static readonly Dictionary<string, float> actionUntil = new Dictionary<string, float>();
    /// <summary>
    /// Short-lived objects spawned from events. The list is capped at 64, and the oldest entry is
    /// retired first when it is full.
    /// </summary>
    private static readonly List<TransientVisual> transientVisuals = new List<TransientVisual>();
    /// <summary>
    /// Sequence assigned by Record. After Reset it starts again at 1, and guests identify events by
    /// it.
    /// </summary>
    private static int eventSequence;
    /// <summary>
    /// Per-tick cache of each camp's living eyes. EventEyes rebuilds it at most once per value of
    /// BattlePlayers.zhen.
    /// </summary>
    private static EventVision[] eventVision = new EventVision[0];
    /// <summary>
    /// -1 forces a rebuild on the next EventEyes call.
    /// </summary>
    private static int eventVisionTick = -1;
    /// <summary>
    /// Clip names a guest may play directly from ActorVisual.action. Any other name falls back to
    /// run or ready.
    /// </summary>
    private static readonly HashSet<string> actions = new HashSet<string> {
        "ready", "ready02", "run", "run02", "death", "attack01", "attack01a", "attack02", "attack03", "attack04",
        "skill01", "skill02", "skill03", "hit"
    };
    /// <summary>
    /// True when the last applied frame was built by CaptureForRoom with camp vision applied on the
    /// host.
    /// </summary>
    public static bool HasServerVisibility { get; private set; }
    /// <summary>
    /// Null actors and guids never marked by a frame give false, as do actors whose last frame
    /// marked them inactive.
    /// </summary>
    public static bool IsServerVisible(BattleAnimal actor) {
        bool visible;
        return actor != null && liveVisibility.TryGetValue(actor.animal.guid, out visible) && visible;
    }

    /// <summary>
    /// Per-actor presentation data that msg_battle_state does not carry. For opaque actors every
    /// field is blanked: dead is true, active is false, and there are no attributes.
    /// </summary>
    [Serializable]
    public sealed class ActorVisual {
        public string guid;
        public string action;
        public string weaponModel;
        /// <summary>
        /// Height read from the host's object pool, since the battle state only carries ground
        /// coordinates.
        /// </summary>
        public float y;
        public float speed;
        public bool dead;
        public bool locked;
        public bool active;
        /// <summary>
        /// Set for actors sent only as fogged placeholders. Guests pass these to HideActor.
        /// </summary>
        public bool opaque;
        /// <summary>
        /// Copy of attr_value. ApplyActor pads it with zeros up to BattleAttrType.Count.
        /// </summary>
        public int[] attributes;
    }

    /// <summary>
    /// Height of one snapshot effect object, matched to its effect by tid on the guest.
    /// </summary>
    [Serializable]
    public sealed class EffectVisual {
        public int tid;
        public float y;
    }

    /// <summary>
    /// One journaled presentation cue. Positions are world units, meaning fixed-point battle
    /// coordinates divided by 10000.
    /// </summary>
    [Serializable]
    public sealed class VisualEvent {
        public int sequence;
        public int tick;
        public int kind;        // 1 projectile, 2 impact, 3 actor action, 4 attached cast
        public int effectTid;
        public int effectId;
        public int skillId;
        public int releaseId;
        public int layer;
        public int angle;
        /// <summary>
        /// Zero until RecordProjectileEnd stamps the tick the projectile ended. While it is zero,
        /// guests leave the object where it spawned.
        /// </summary>
        public int endTick;
        public string owner;
        public string resource;
        public string clip;
        /// <summary>
        /// Scale and speed default to 1, so event kinds that never set them still pass the range
        /// checks in Validate.
        /// </summary>
        public float x, y, z, endX, endY, endZ, scale = 1f, speed = 1f;
        /// <summary>
        /// camps is a bitmask with bit n set for camp n. NonSerialized keeps camps and followed out
        /// of the JSON, so they exist only on the host.
        /// </summary>
        [NonSerialized] public uint camps;
        [NonSerialized] public string followed;
    }

    /// <summary>
    /// JSON envelope sent to guests. battle holds the base64 protobuf msg_battle_state, and
    /// Validate rejects any version other than 1.
    /// </summary>
    [Serializable]
    public sealed class Frame {
        public int version = 1;
        public string battle;
        public bool ended;
        /// <summary>
        /// Apply copies this flag to HasServerVisibility.
        /// </summary>
        public bool visibilityFiltered;
        public ActorVisual[] actors;
        public EffectVisual[] effects;
        public VisualEvent[] events;
        public IceExtractionGame.DropVisual[] drops;
    }

    /// <summary>
    /// A Frame paired with its deserialized battle state, passed from DecodeTransport to Apply.
    /// </summary>
    public sealed class DecodedFrame {
        public Frame frame;
        public msg_battle_state state;
    }

    /// <summary>
    /// One camp's snapshot: world is the JSON Frame, and guids lists the room members of that camp
    /// who should receive it.
    /// </summary>
    [Serializable]
    public sealed class ViewerFrame {
        public string[] guids;
        public string world;
        public IceExtractionGame.DropVisual[] drops;
    }

    /// <summary>
    /// Interpolates from a start point to a target over duration seconds of unscaled time. After
    /// the target is reached it can carry on by a short continuation.
    /// </summary>
    private sealed class Motion {
        public Vector3 from;
        public Vector3 to;
        public float started;
        public float duration;
        /// <summary>
        /// wasMoving, confirmedStep and confirmedVelocity carry the local player's last observed
        /// step into the next OwnMotionTo call.
        /// </summary>
        public bool wasMoving;
        public bool confirmedStep;
        public Vector3 confirmedVelocity;
        public Vector3 continuation;

        /// <summary>
        /// Example: from (0,0,0) to (1,0,0) with duration 0.2 gives (0.5,0,0) at 0.1 s. At 0.25 s
        /// with continuation (0.1,0,0), the factor (0.25-0.2)/0.05 clamps to 1, giving (1.1,0,0). A
        /// zero or negative duration jumps straight to the target.
        /// </summary>
        public Vector3 Point {
            get {
                float elapsed = Time.unscaledTime - started;
                Vector3 point = Vector3.Lerp(from, to, duration <= 0f ? 1f : Mathf.Clamp01(elapsed / duration));
                if (elapsed > duration && continuation.sqrMagnitude > 0f) point += continuation * Mathf.Clamp01((elapsed - duration) / 0.05f);
                return point;
            }
        }
    }
    /// <summary>
    /// An object spawned by an event, kept with that event, its start time and its lifetime in
    /// unscaled seconds.
    /// </summary>
    private sealed class TransientVisual {
        public GameObject obj;
        public VisualEvent data;
        public float started;
        public float lifetime;
    }
    /// <summary>
    /// A camp number with its living, non-extracted, active players, which serve as that camp's
    /// eyes for event visibility.
    /// </summary>
    private sealed class EventVision {
        public int camp;
        public BattleAnimal[] eyes;
    }

    /// <summary>
    /// Clears every host and guest cache and deletes spawned transient objects before emptying
    /// their list. Without a Reset between battles, the old LastTick would make Apply refuse a new
    /// match whose tick is lower, and stale sequences would hide new events.
    /// </summary>
    public static void Reset() {
        actors.Clear();
        effects.Clear();
        releaseIds.Clear();
        liveVisibility.Clear();
        weaponModels.Clear();
        HasServerVisibility = false;
        foreach (TransientVisual visual in transientVisuals) {
            if (visual.obj != null) LuaHelper.GetResManager().DeleteEffect(visual.obj);
        }
        transientVisuals.Clear();
        eventJournal.Clear();
        recordedProjectiles.Clear();
        recordedActions.Clear();
        receivedEvents.Clear();
        displayedProjectiles.Clear();
        actionUntil.Clear();
        eventSequence = 0;
        eventVisionTick = -1;
        eventVision = new EventVision[0];
        LastTick = -1;
        AppliedFrames = 0;
        LastError = "";
        spectatorGuid = null;
        viewerFrame = -1;
        viewer = null;
        hasCameraPoint = false;
        cameraPoint = Vector3.zero;
    }
    /// <summary>
    /// Per-rendered-frame cache stamp for ViewActor. -1 forces a fresh search.
    /// </summary>
    private static int viewerFrame = -1;
    /// <summary>
    /// Guid of the teammate being spectated. ViewActor keeps following that teammate while it stays
    /// eligible.
    /// </summary>
    private static string spectatorGuid;
    private static BattleAnimalPlayer viewer;
    /// <summary>
    /// Last valid camera point, reused when the current view actor gives no usable position.
    /// </summary>
    private static Vector3 cameraPoint;
    private static bool hasCameraPoint;
    /// <summary>
    /// True while spectating the host, or when the local member's room status is finished or left.
    /// False with no active room, or when the local guid is not among the members.
    /// </summary>
    public static bool LocalFinished {
        get {
            if (IcePartyGame.IsSpectatingHost) return true;
            IcePartyClient.RoomState room = IcePartyClient.ActiveRoom;
            if (room == null) return false;
            foreach (IcePartyClient.Member member in room.members ?? new IcePartyClient.Member[0]) {
                if (member.guid == room.selfGuid) return member.status == "finished" || member.status == "left";
            }
            return false;
        }
    }
    /// <summary>
    /// While the local player is still playing, returns BattlePlayers.me. Afterwards it picks a
    /// same-camp teammate who is active in the room, alive and shown, preferring the remembered
    /// guid and otherwise taking the first match in member order. The result is cached per
    /// Time.frameCount, so repeated calls within one rendered frame do not rescan the roster.
    /// </summary>
    public static BattleAnimalPlayer ViewActor {
        get {
            if (!LocalFinished) return BattlePlayers.me;
            if (viewerFrame == Time.frameCount) return viewer;
            viewerFrame = Time.frameCount;
            // Clearing before the search means a search that finds nobody returns null for the
            // rest of this frame.
            viewer = null;
            IcePartyClient.RoomState room = IcePartyClient.ActiveRoom;
            if (room == null || BattlePlayers.me == null) return null;
            foreach (IcePartyClient.Member member in room.members ?? new IcePartyClient.Member[0]) {
                BattleAnimal actor;
                if (member.guid == room.selfGuid || member.status != "active" ||
                    !BattlePlayers.players.TryGetValue(member.guid, out actor) || !(actor is BattleAnimalPlayer player) ||
                    player.animal.camp != BattlePlayers.me.animal.camp || player.is_die || player.animal.hp <= 0 ||
                    player.posobj == null || !player.posobj.activeSelf) continue;
                // The first eligible player is taken, but the remembered spectator replaces it.
                // The break then stops later players from overriding that choice.
                if (viewer == null || player.animal.guid == spectatorGuid) viewer = player;
                if (player.animal.guid == spectatorGuid) break;
            }
            // The choice is remembered for later frames. When nobody qualifies, the old guid
            // stays, so that teammate is picked again if it becomes eligible.
            if (viewer != null) spectatorGuid = viewer.animal.guid;
            return viewer;
        }
    }
    /// <summary>
    /// The cached point is updated only from a finite position within 1000 units of the origin on x
    /// and z. Otherwise the last good point is returned, and the method returns false until any
    /// good point has been seen.
    /// </summary>
    public static bool TryCameraPoint(out Vector3 point) {
        BattleAnimalPlayer actor = ViewActor;
        if (actor != null && actor.posobj != null && BattlePlayers.bobjpool != null) {
            BattlePlayers.bobjpool.get_localPosition(actor.posobjid, out float x, out float y, out float z);
            if (Finite(x) && Finite(y) && Finite(z) && Math.Abs(x) < 1000f && Math.Abs(z) < 1000f) {
                cameraPoint = new Vector3(x, y, z);
                hasCameraPoint = true;
            }
        }
        point = cameraPoint;
        return hasCameraPoint;
    }
    /// <summary>
    /// NaN or infinity becomes 0, so the height passes the finiteness checks in Validate.
    /// </summary>
    private static float Height(int id) {
        BattlePlayers.bobjpool.get_localPosition(id, out float x, out float y, out float z);
        return float.IsNaN(y) || float.IsInfinity(y) ? 0f : y;
    }

    /// <summary>
    /// Unfiltered snapshot of the whole battle: no visible set, no eyes and camp -1, so every
    /// journaled event is included.
    /// </summary>
    public static string Capture() => CaptureVisible(null);

    /// <summary>
    /// Builds one filtered frame per camp present in the room, only on the host during a running
    /// battle. Within a camp, every teammate is visible. Any other actor is visible when a living,
    /// active, non-extracted teammate can_see it and also has its position in view. Drops are
    /// gathered once and then narrowed per camp. Without a room, off the host, or before start, it
    /// returns an empty array.
    /// </summary>
    public static ViewerFrame[] CaptureForRoom(IceExtractionGame.DropVisual[] allDrops = null) {
        IcePartyClient.RoomState room = IcePartyClient.ActiveRoom;
        if (room == null || !IcePartyClient.IsHost || !BattlePlayers.start) return new ViewerFrame[0];
        if (allDrops == null) allDrops = VisibleDrops(null, null);
        var snapshots = new List<ViewerFrame>();
        foreach (var group in (room.members ?? new IcePartyClient.Member[0]).GroupBy(v => v.camp)) {
            BattleAnimalPlayer[] teamPlayers = BattlePlayers.players_list.Where(v => v.animal.camp == group.Key).ToArray();
            BattleAnimal[] eyes = teamPlayers.Cast<BattleAnimal>().Where(v =>
                !v.is_die && v.animal.hp > 0 && !IceBotTactics.IsExtracted(v) && v.posobj != null &&
                v.posobj.activeSelf).ToArray();
            HashSet<string> visible = new HashSet<string>(teamPlayers.Select(v => v.animal.guid));
            foreach (BattleAnimal actor in BattlePlayers.players.Values) {
                if (eyes.Any(eye => BattleOperation.can_see(eye, actor) &&
                    VisiblePoint(new[]{eye}, actor.animal.x, actor.animal.y))) visible.Add(actor.animal.guid);
            }
            IceExtractionGame.DropVisual[] drops = VisibleDrops(eyes, allDrops);
            // filtered = true makes CaptureVisible send unseen players as fogged placeholders and
            // strip effect details.
            string world = CaptureVisible(visible, eyes, true, group.Key, drops);
            snapshots.Add(new ViewerFrame {
                guids = group.Select(v => v.guid).ToArray(),
                world = world,
                drops = drops
            });
        }
        return snapshots.ToArray();
    }
    /// <summary>
    /// Null eyes means no filtering, so every point is visible, while an empty array sees nothing.
    /// Coordinates are fixed-point with 10000 per world unit, and the subtraction is done in long
    /// so large values cannot overflow int.
    /// </summary>
    private static bool VisiblePoint(BattleAnimal[] eyes, int x, int y) {
        if (eyes == null) return true;
        foreach (BattleAnimal eye in eyes) {
            if (IsPointInOriginalView((x - (long)eye.animal.x) / 10000d, (y - (long)eye.animal.y) / 10000d)) return true;
        }
        return false;
    }
    /// <summary>
    /// Tests an offset (x, z) in world units from the viewer against a rectangle whose half extents
    /// grow with z. Offsets with far &lt;= 0, that is z at or below -33.2, are rejected. Both half
    /// extents get a 2.5 unit margin. Example: z = 0.8 gives far ≈ 24.04 and y = 0, so halfHeight ≈
    /// 5.33 and any x within about 11.97 passes.
    /// </summary>
    internal static bool IsPointInOriginalView(double x, double z) {
        double far = (z + 34.0 - 0.8) * Math.Cos(Math.PI / 4d);
        if (far <= 0) return false;
        double y = (z - 0.8) * Math.Cos(Math.PI / 4d);
        double halfHeight = far * 0.22169466264293988;
        return Math.Abs(y) <= halfHeight + 2.5 && Math.Abs(x) <= halfHeight * 1.7777777777777777 + 2.5;
    }

    /// <summary>
    /// With no drops given, uses the extraction game's party drops, or an empty array when that
    /// game is absent. With eyes, it keeps only drops that lie in some eye's view, measured from
    /// the eye's fixed-point position scaled to world units.
    /// </summary>
    private static IceExtractionGame.DropVisual[] VisibleDrops(BattleAnimal[] eyes,
                                                               IceExtractionGame.DropVisual[] drops = null) {
        drops = drops ?? (IceExtractionGame.Instance != null
            ? IceExtractionGame.Instance.CapturePartyDrops()
            : new IceExtractionGame.DropVisual[0]);
        if (eyes == null) return drops;
        return drops.Where(v => eyes.Any(eye =>
            IsDropPointVisible(new Vector3(eye.animal.x / 10000f, 0f, eye.animal.y / 10000f),
                               new Vector3(v.x, 0f, v.z), eye.animal.eyeRange))).ToArray();
    }
    /// <summary>
    /// Memoizes VisiblePoint for one snapshot by packing x into the high 32 bits of a long and y
    /// into the low 32. Casting y to uint stops a negative y from sign-extending over x. A null
    /// cache computes the result directly.
    /// </summary>
    private static bool CachedVisiblePoint(BattleAnimal[] eyes, int x, int y,
                                           Dictionary<long, bool> points) {
        if (points == null) return VisiblePoint(eyes, x, y);
        long key = ((long)x << 32) | (uint)y;
        bool visible;
        if (!points.TryGetValue(key, out visible)) {
            visible = VisiblePoint(eyes, x, y);
            points.Add(key, visible);
        }
        return visible;
    }
    /// <summary>
    /// Only the x and z differences reach IsPointInOriginalView, so the heights of both points play
    /// no part.
    /// </summary>
    internal static bool IsDropPointVisible(Vector3 from, Vector3 point, int sightRange) {
        return IsPointInOriginalView(point.x - from.x, point.z - from.z);
    }

    /// <summary>
    /// Non-players get an empty string. Players use the model of fashion slot 2 when that slot
    /// exists, is nonzero and has a config row, and otherwise the default model. The result then
    /// passes through IceBotTactics.WeaponModel with the actor's guid.
    /// </summary>
    private static string WeaponModel(BattleAnimal actor) {
        if (!(actor is BattleAnimalPlayer player)) return "";
        string model = "sn_shp002";
        if (player.player.fashion.Count >= 3 && player.player.fashion[2] != 0) {
            BattleDB.t_fashion fashion = Config.get_t_fashion(player.player.fashion[2]);
            if (fashion != null) model = fashion.model;
        }
        return IceBotTactics.WeaponModel(actor.animal.guid, model);
    }
    /// <summary>
    /// Events are journaled only on a host that is not SoloHost, while the battle runs and
    /// BattlePlayers.jiasu is false.
    /// </summary>
    private static bool Recording {
        get { return IcePartyClient.IsHost && !IcePartyClient.SoloHost && BattlePlayers.start && !BattlePlayers.jiasu; }
    }

    /// <summary>
    /// Rebuilds once per tick. For each distinct room camp from 0 to 31, so that it fits a bit of a
    /// uint mask, it collects that camp's living, non-extracted, active players. Camps outside that
    /// range get no entry and so never see an event.
    /// </summary>
    private static EventVision[] EventEyes() {
        if (eventVisionTick == BattlePlayers.zhen) return eventVision;
        eventVisionTick = BattlePlayers.zhen;
        eventVision = (IcePartyClient.ActiveRoom.members ?? new IcePartyClient.Member[0]).Select(v => v.camp).Distinct().Where(camp => camp >= 0 && camp < 32).Select(camp =>
            new EventVision {
                camp = camp,
                eyes = BattlePlayers.players_list.Where(v => v.animal.camp == camp && !v.is_die && v.animal.hp > 0 &&
                    !IceBotTactics.IsExtracted(v) && v.posobj != null && v.posobj.activeSelf).Cast<BattleAnimal>().ToArray()
            }).ToArray();
        return eventVision;
    }
    /// <summary>
    /// Builds the mask of camps that have the point in some eye's view. When visibleActor is given,
    /// each camp other than that actor's own also needs an eye that can_see the actor. Example:
    /// camp 0 sees the point and the camp-1 actor, camp 2 sees only the point, so the result is 1u.
    /// </summary>
    private static uint EventCamps(int x, int z, BattleAnimal visibleActor = null) {
        uint result = 0;
        foreach (EventVision team in EventEyes()) {
            if (!VisiblePoint(team.eyes, x, z)) continue;
            if (visibleActor != null && visibleActor.animal.camp != team.camp &&
                !team.eyes.Any(eye => BattleOperation.can_see(eye, visibleActor))) continue;
            result |= 1u << team.camp;
        }
        return result;
    }
    /// <summary>
    /// The actor's own camp always gets its bit. Another camp gets it only when a single eye both
    /// can_see the actor and has the actor's position in view.
    /// </summary>
    private static uint ActionCamps(BattleAnimal actor) {
        uint result = 0;
        foreach (EventVision team in EventEyes()) {
            if (actor.animal.camp != team.camp &&
                !team.eyes.Any(eye => BattleOperation.can_see(eye, actor) &&
                    VisiblePoint(new[]{eye}, actor.animal.x, actor.animal.y))) continue;
            result |= 1u << team.camp;
        }
        return result;
    }
    /// <summary>
    /// Removes from the front while the journal is at capacity or its oldest entry is more than
    /// EventLifetimeTicks behind tick, stopping at the first entry that is neither. Dropping a
    /// projectile also drops its tid index, so RecordProjectileEnd stops updating it. Example: at
    /// tick 100 an entry from tick 79 is removed and one from tick 80 stays.
    /// </summary>
    private static void PruneEvents(int tick) {
        while (eventJournal.Count > 0 && (eventJournal.Count >= EventCapacity ||
            eventJournal[0].tick < tick - EventLifetimeTicks)) {
            VisualEvent expired = eventJournal[0];
            eventJournal.RemoveAt(0);
            if (expired.kind == 1) recordedProjectiles.Remove(expired.effectTid);
        }
    }
    /// <summary>
    /// Pruning first keeps the journal below capacity before the append. An event no camp may see
    /// is discarded without using a sequence number; any other event gets the next sequence and the
    /// current tick.
    /// </summary>
    private static void Record(VisualEvent value) {
        PruneEvents(BattlePlayers.zhen);
        if (value.camps == 0) return;
        value.sequence = ++eventSequence;
        value.tick = BattlePlayers.zhen;
        eventJournal.Add(value);
        if (value.kind == 1) recordedProjectiles[value.effectTid] = value;
    }
    /// <summary>
    /// Journals a projectile launch at the launch point from IceProjectileSweep, with the end point
    /// initially equal to the start. Camp visibility is decided at launch and includes the followed
    /// actor when there is one. RecordProjectileEnd may later narrow it.
    /// </summary>
    public static void RecordProjectile(BattleDB.battle_effect effect, string resource) {
        if (!Recording || effect == null || string.IsNullOrEmpty(resource)) return;
        msg_battle_effect raw = effect.effect;
        BattleDB.t_skill_effect config = Config.get_t_skill_effect(raw.id);
        BattleAnimal followed = null;
        if (!string.IsNullOrEmpty(raw.follow_guid)) BattlePlayers.players.TryGetValue(raw.follow_guid, out followed);
        // Example: fx_hight 2 with a releaser scale of 15000 gives 2 * 15000 / 10000 = 3.
        float height = config.fx_hight * (float)effect.re_bp.get_scale() / 10000f;
        IceProjectileSweep.PresentationLaunch(effect, config, out int launchX, out int launchZ);
        Record(new VisualEvent {
            kind = 1,
            effectTid = raw.tid,
            effectId = raw.id,
            skillId = config.skill_id,
            releaseId = raw.re_tid,
            owner = raw.re_guid,
            resource = resource,
            angle = raw.r,
            followed = raw.follow_guid,
            x = launchX / 10000f,
            y = height,
            z = launchZ / 10000f,
            endX = launchX / 10000f,
            endY = height,
            endZ = launchZ / 10000f,
            scale = (float)config.get_effect_scale(effect.re_bp, raw.pre_zhen),
            camps = EventCamps(launchX, launchZ, followed)
        });
    }
    /// <summary>
    /// Updates the journaled launch in place, since the same object sits in eventJournal. Its mask
    /// is ANDed with the camps that see the end point, so a camp must see both ends. A projectile
    /// no longer in the index is ignored. For effect type 1, ClampMuzzleImpact may move the start
    /// onto the end.
    /// </summary>
    public static void RecordProjectileEnd(BattleDB.battle_effect effect) {
        if (!Recording || effect == null || !recordedProjectiles.TryGetValue(effect.effect.tid, out VisualEvent start)) return;
        start.camps &= EventCamps(effect.effect.x, effect.effect.y);
        start.endX = effect.effect.x / 10000f;
        start.endZ = effect.effect.y / 10000f;
        start.endY = effect.obj != null ? Height(effect.objid) : start.y;
        start.endTick = BattlePlayers.zhen;
        if (Config.get_t_skill_effect(effect.effect.id).type == 1) ClampMuzzleImpact(start);
    }
    /// <summary>
    /// Acts only when the projectile ended within one tick of launch. It projects the start-to-end
    /// vector onto the heading given by angle in degrees. A negative result, beyond a tiny
    /// tolerance, moves the start onto the end. Example: angle 0 with an end 0.5 units lower in x
    /// than the start gives -0.5, so the start is snapped.
    /// </summary>
    internal static void ClampMuzzleImpact(VisualEvent value)
    {
        if (value.endTick > value.tick + 1) return;
        double r = value.angle * Math.PI / 180d;
        if ((value.endX - value.x) * Math.Cos(r) + (value.endZ - value.z) * Math.Sin(r) >= -0.00001) return;
        value.x = value.endX;
        value.y = value.endY;
        value.z = value.endZ;
    }
    /// <summary>
    /// Journals a one-off impact at fixed-point (x, z) with an explicit height. Without a source
    /// effect, the owner, effect id and skill id stay empty or zero, and no followed actor narrows
    /// visibility.
    /// </summary>
    public static void RecordImpact(int x, int z, double height, int angle, double scale, string resource, BattleDB.battle_effect source) {
        if (!Recording || string.IsNullOrEmpty(resource)) return;
        BattleAnimal followed = null;
        if (source != null && !string.IsNullOrEmpty(source.effect.follow_guid))
            BattlePlayers.players.TryGetValue(source.effect.follow_guid, out followed);
        BattleDB.t_skill_effect config = source == null ? null : Config.get_t_skill_effect(source.effect.id);
        Record(new VisualEvent {
            kind = 2, x = x / 10000f, y = (float)height, z = z / 10000f, angle = angle, scale = (float)scale,
            resource = resource, owner = source == null ? "" : source.effect.re_guid,
            effectId = source == null ? 0 : source.effect.id, skillId = config == null ? 0 : config.skill_id,
            followed = source == null ? "" : source.effect.follow_guid, camps = EventCamps(x, z, followed)
        });
    }
    /// <summary>
    /// Journals only attack or skill clips during an active release, where re_state and re_tid are
    /// both positive, and at most once per release tid per actor. Speed is clamped to 0.1–4, the
    /// same range Validate demands.
    /// </summary>
    public static void RecordAction(BattleAnimal actor, string clip, int layer, float speed) {
        if (!Recording || actor == null || actor.animal.re_state <= 0 || actor.animal.re_tid <= 0 ||
            string.IsNullOrEmpty(clip) || (!clip.StartsWith("attack", StringComparison.Ordinal) &&
                !clip.StartsWith("skill", StringComparison.Ordinal))) return;
        if (recordedActions.TryGetValue(actor.animal.guid, out int recorded) &&
            recorded == actor.animal.re_tid) return;
        recordedActions[actor.animal.guid] = actor.animal.re_tid;
        Record(new VisualEvent {
            kind = 3, owner = actor.animal.guid, releaseId = actor.animal.re_tid, skillId = actor.animal.re_id,
            clip = clip, layer = layer, speed = Mathf.Clamp(speed, .1f, 4f),
            angle = actor.animal.re_r, x = actor.animal.x / 10000f, z = actor.animal.y / 10000f,
            camps = ActionCamps(actor)
        });
    }
    /// <summary>
    /// Journals an effect attached to the caster at the actor's position. Visibility follows the
    /// actor, as for an action.
    /// </summary>
    public static void RecordAttachedCast(BattleAnimal actor, int skillId, int effectId, string resource) {
        if (!Recording || actor == null || string.IsNullOrEmpty(resource)) return;
        Record(new VisualEvent {
            kind = 4, owner = actor.animal.guid, skillId = skillId, effectId = effectId, resource = resource,
            x = actor.animal.x / 10000f, z = actor.animal.y / 10000f,
            camps = ActionCamps(actor)
        });
    }
    /// <summary>
    /// A guest shows an event only if it is unseen, not from a later tick, and at most
    /// EventLifetimeTicks old. After the first frame it must also be no older than the previous
    /// applied tick. Example: with previous tick 100 and current 104, ticks 100–104 pass and 99
    /// fails. With previous -1 and current 500, only ticks 498–500 pass.
    /// </summary>
    internal static bool EventEligible(VisualEvent value, int currentTick, int previousTick, bool seen) {
        if (seen || value.tick > currentTick || currentTick - value.tick > EventLifetimeTicks) return false;
        // A brand-new room may start at a high tick; never replay history.
        return previousTick >= 0 ? value.tick >= previousTick : currentTick - value.tick <= 2;
    }
    /// <summary>
    /// Filters the journal for one camp. The camp's bit must be set, except at camp -1. Actions and
    /// attached casts need a visible owner, while other kinds need the start point in view. A
    /// followed actor must be visible, and a projectile with an end point also needs that end in
    /// view. Positions are converted back to fixed-point to share the point cache.
    /// </summary>
    private static VisualEvent[] CaptureEvents(HashSet<string> visible, BattleAnimal[] eyes, int camp,
                                               Dictionary<long, bool> points = null) {
        PruneEvents(BattlePlayers.zhen);
        return eventJournal.Where(value => (camp < 0 || (value.camps & (1u << camp)) != 0) &&
            (value.kind == 3 || value.kind == 4 ? visible == null || visible.Contains(value.owner) :
             CachedVisiblePoint(eyes, Mathf.RoundToInt(value.x * 10000f), Mathf.RoundToInt(value.z * 10000f), points)) &&
            (string.IsNullOrEmpty(value.followed) || visible == null || visible.Contains(value.followed)) &&
            (value.kind != 1 || value.endTick == 0 ||
             CachedVisiblePoint(eyes, Mathf.RoundToInt(value.endX * 10000f),
                                Mathf.RoundToInt(value.endZ * 10000f), points))).ToArray();
    }

    /// <summary>
    /// Encodes a snapshot, returning an empty string when the battle has not started, there is no
    /// local player, BattlePlayers.jiasu is set, or the size limits are exceeded. In filtered mode,
    /// players outside visible, and owners of kept effects who are outside visible, are still sent
    /// as opaque placeholders. These carry only identity, role and profile fields, so guests keep a
    /// full roster without learning their positions.
    /// </summary>
    private static string CaptureVisible(HashSet<string> visible, BattleAnimal[] eyes = null, bool filtered = false,
                                         int camp = -1, IceExtractionGame.DropVisual[] drops = null) {
        if (!BattlePlayers.start || BattlePlayers.me == null || BattlePlayers.jiasu) return "";
        var pointVisibility = eyes == null ? null : new Dictionary<long, bool>();
        msg_battle_state state = new protocol.game.msg_battle_state {
            zhen = BattlePlayers.zhen, tid = BattlePlayers.tid, init_item = BattlePlayers.init_item
        };
        // With visible null, every actor is sent.
        List<BattleAnimal> actorsForWorld = BattlePlayers.players.Values.Where(v => visible == null || visible.Contains(v.animal.guid)).ToList();
        var opaque = new HashSet<string>();
        if (filtered) {
            foreach (BattleAnimalPlayer hidden in BattlePlayers.players_list) {
                // opaque.Add returns false for a guid it already holds, so no placeholder is added
                // twice.
                if (!visible.Contains(hidden.animal.guid) && opaque.Add(hidden.animal.guid))
                    actorsForWorld.Add(hidden);
            }
        }
        // Ordering by key keeps the protobuf effects list and the parallel effects visuals array
        // in the same order from frame to frame.
        BattleDB.battle_effect[] orderedEffects = BattlePlayers.effects.OrderBy(v => v.Key).Select(v => v.Value)
            .Where(v => CachedVisiblePoint(eyes, v.effect.x, v.effect.y, pointVisibility) &&
                        (!filtered || string.IsNullOrEmpty(v.effect.follow_guid) || visible.Contains(v.effect.follow_guid))).ToArray();
        foreach (BattleDB.battle_effect item in orderedEffects) {
            BattleAnimal actor;
            // Validate requires every effect's re_guid to be one of the frame's units, so an owner
            // this camp cannot see is added as a placeholder.
            if (filtered && !visible.Contains(item.effect.re_guid) && BattlePlayers.players.TryGetValue(item.effect.re_guid, out actor) &&
                opaque.Add(actor.animal.guid)) actorsForWorld.Add(actor);
        }
        foreach (BattleAnimal actor in actorsForWorld) {
            bool fogged = opaque.Contains(actor.animal.guid);
            // Placeholders keep guid, role and, for monsters, is_ai, because Validate needs a
            // known role and a known monster definition for every unit.
            msg_battle_unit unit = fogged ? new msg_battle_unit {
                guid = ulong.Parse(actor.animal.guid),
                role_id = actor.animal.role_id,
                is_ai = actor is BattleAnimalMonster ? actor.animal.is_ai : 0
            } : null;
            switch (actor) {
                case BattleAnimalPlayer player:
                    // Player placeholders keep camp and profile fields, with both levels raised to
                    // at least 1.
                    state.players.Add(fogged ? new msg_battle_player {
                        unit = unit, camp = player.player.camp, name = player.player.name,
                        role_level = Math.Max(1, player.player.role_level), level = Math.Max(1, player.player.level),
                        score = player.player.score, score_level = player.player.score_level, sha = player.player.sha,
                        die = player.player.die, avatar = player.player.avatar, cup = player.player.cup,
                        skill_id = IcePcSkillKit.BasicSkillId, skill_level = 1
                    } : TypeTransform.toMsgBattlePlayer(player.player));
                    break;
                case BattleAnimalMonster monster:
                    state.monsters.Add(fogged ? new msg_battle_monster { unit = unit } : TypeTransform.toMsgBattleMonster(monster.player));
                    break;
                case BattleAnimalBoss boss:
                    state.boss.Add(fogged ? new msg_battle_boss { unit = unit } : TypeTransform.toMsgBattleBoss(boss.player));
                    break;
            }
        }
        // Negative hp is raised to zero, because UnitError rejects any unit with hp below zero.
        foreach (msg_battle_unit unit in state.players.Select(v => v.unit).Concat(state.monsters.Select(v => v.unit))
            .Concat(state.boss.Select(v => v.unit))) unit.hp = Math.Max(0, unit.hp);
        foreach (BattleDB.battle_effect item in orderedEffects) {
            msg_battle_effect effect = item.effect;
            // Filtered effects are rebuilt from the listed fields only. Their current point is
            // copied into the other point fields, len is fixed at 10000, both times are set to the
            // current tick, and follow_guid is kept only when that actor is visible.
            state.effects.Add(filtered ? new msg_battle_effect {
                tid = effect.tid, id = effect.id, re_tid = effect.re_tid, x = effect.x, y = effect.y,
                sx = effect.x, sy = effect.y, xx = effect.x, yy = effect.y, r = effect.r, re_guid = effect.re_guid,
                re_ur = effect.re_ur, camp = effect.camp, time = BattlePlayers.zhen, dd_time = BattlePlayers.zhen, state = effect.state,
                len = 10000, pre_zhen = effect.pre_zhen, follow_guid = visible.Contains(effect.follow_guid ?? "") ? effect.follow_guid : ""
            } : effect);
        }
        // Items outside every eye's view are left out, and toBattleItem splits the rest into item
        // and base messages.
        TypeTransform.toBattleItem(BattlePlayers.items.OrderBy(v => v.Key).Select(v => v.Value.item)
            .Where(v => CachedVisiblePoint(eyes, v.x, v.y, pointVisibility)).ToList(), out List<msg_battle_item> items, out List<msg_battle_item_base> bases);
        state.items.AddRange(items);
        state.bases.AddRange(bases);
        string encoded;
        // The state is protobuf-serialized and then base64-encoded, so it fits in the JSON string
        // field battle.
        using (var ms = new MemoryStream()) { Serializer.Serialize(ms, state); encoded = Convert.ToBase64String(ms.ToArray()); }
        // drops falls back to VisibleDrops(eyes) when the caller passed none; with null eyes, that
        // means all drops.
        string result = JsonUtility.ToJson(new Frame { battle = encoded, ended = Battle.is_end, visibilityFiltered = filtered,
            actors = actorsForWorld.Select(v => new ActorVisual {
                guid = v.animal.guid, action = opaque.Contains(v.animal.guid) ? "" : v.action,
                y = opaque.Contains(v.animal.guid) ? 0f : Height(v.posobjid),
                speed = opaque.Contains(v.animal.guid) ? 1f : v.action_speed,
                dead = opaque.Contains(v.animal.guid) || v.is_die,
                locked = !opaque.Contains(v.animal.guid) && v._lock,
                active = !opaque.Contains(v.animal.guid) && v.posobj != null && v.posobj.activeSelf,
                opaque = opaque.Contains(v.animal.guid), weaponModel = opaque.Contains(v.animal.guid) ? "" : WeaponModel(v),
                attributes = opaque.Contains(v.animal.guid) || v.attr_value == null ? new int[0] : v.attr_value.ToArray()
            }).ToArray(),
            effects = orderedEffects.Select(v => new EffectVisual { tid = v.effect.tid, y = v.obj != null ? Height(v.objid) : 0f }).ToArray(),
            events = CaptureEvents(visible, eyes, camp, pointVisibility), drops = drops ?? VisibleDrops(eyes) });
        // These limits sit under the guest's checks in DecodeTransport and Validate: 460000 for
        // the base64 payload, and 512000 for the JSON length, which a 480000-byte UTF-8 string
        // cannot exceed. A frame the host sends is therefore never refused for its size.
        if (encoded.Length > 460000 || Encoding.UTF8.GetByteCount(result) > 480000) { LastError = "战场快照超出同步上限。"; return ""; }
        return result;
    }

    /// <summary>
    /// Throws InvalidDataException carrying the reason. The Apply overloads catch it and store the
    /// message in LastError.
    /// </summary>
    private static void Require(bool valid, string reason) {
        if (!valid) throw new InvalidDataException(reason);
    }

    private static bool Finite(float value) { return !float.IsNaN(value) && !float.IsInfinity(value); }

    /// <summary>
    /// Returns null when the unit passes, otherwise a reason. Coordinates must stay within
    /// ±100000000 fixed-point and hp within 0–100000000, and the role must exist in config. Buffs
    /// and their times must pair up, with at most 128. Saved release ids and their ticks must also
    /// pair up, with at most 64.
    /// </summary>
    private static string UnitError(msg_battle_unit unit) {
        if (unit == null) return "missing unit";
        if (unit.guid == 0) return "zero guid";
        if (unit.x < -100000000 || unit.x > 100000000 || unit.y < -100000000 || unit.y > 100000000)
            return "position out of range: " + unit.x + "," + unit.y;
        if (unit.hp < 0 || unit.hp > 100000000) return "noncanonical hp: " + unit.hp;
        if (Config.get_t_role(unit.role_id) == null) return "unknown role: " + unit.role_id;
        if (unit.buffs.Count > 128 || unit.buffs.Count != unit.buffs_time.Count)
            return "buff count mismatch: " + unit.buffs.Count + "/" + unit.buffs_time.Count;
        if (unit.save_re_id.Count > 64 || unit.save_re_id.Count != unit.save_re_zhen.Count)
            return "release count mismatch: " + unit.save_re_id.Count + "/" + unit.save_re_zhen.Count;
        return null;
    }

    /// <summary>
    /// Parses the JSON envelope and the base64 protobuf inside it without touching battle state.
    /// Malformed base64 or protobuf throws, and Apply(string) reports that as a rejection.
    /// </summary>
    public static DecodedFrame DecodeTransport(string json) {
        Require(!string.IsNullOrEmpty(json) && json.Length <= 512000, "invalid snapshot size");
        Frame frame = JsonUtility.FromJson<Frame>(json);
        Require(frame != null && frame.version == 1 && !string.IsNullOrEmpty(frame.battle) && frame.battle.Length <= 460000, "invalid snapshot envelope");
        msg_battle_state state;
        using (var ms = new MemoryStream(Convert.FromBase64String(frame.battle))) state = Serializer.Deserialize<msg_battle_state>(ms);
        return new DecodedFrame { frame = frame, state = state };
    }

    // Reject a corrupt frame before mutating the fixed battle pools.
    private static msg_battle_state Validate(DecodedFrame decoded) {
        // The checks run in this order: counts, units, roster, monster and boss definitions,
        // effects, actor visuals, events, drops, items, and finally role stability for known
        // guids. Any failure throws before Apply has changed anything.
        Require(decoded != null && decoded.frame != null, "missing decoded world");
        Frame frame = decoded.frame;
        msg_battle_state state = decoded.state;
        // Example: a frame with no players, two bosses or 513 effects is rejected here.
        Require(state != null && state.zhen >= 0 && state.zhen <= 20000 &&
                        state.players.Count >= 1 && state.players.Count <= 24 && state.monsters.Count <= EventCapacity &&
                        state.boss.Count <= 1 && state.effects.Count <= 512 && state.items.Count <= 4096 && state.bases.Count <= 4096, "invalid snapshot counts");
        var unitIds = new HashSet<string>();
        msg_battle_unit[] units = state.players.Select(v => v.unit).Concat(state.monsters.Select(v => v.unit)).Concat(state.boss.Select(v => v.unit)).ToArray();
        var unitGuids = new HashSet<ulong>();
        foreach (msg_battle_unit unit in units) {
            string reason = UnitError(unit);
            if (reason != null) throw new InvalidDataException("invalid snapshot unit " + (unit == null ? "null" : unit.guid.ToString()) + ": " + reason);
            // Guids must be unique across players, monsters and the boss together.
            if (!unitGuids.Add(unit.guid)) throw new InvalidDataException("duplicate snapshot unit: " + unit.guid);
        }
        // Every player must be in the local ticket's roster and in a camp from 0 to TeamCount - 1.
        // With no ticket the roster is empty, so every frame fails.
        var roster = IceLocalModes.Ticket == null ? new HashSet<string>() : new HashSet<string>(IceLocalModes.Ticket.roster.Select(v => v.guid));
        Require(roster.Count > 0 && state.players.All(v => roster.Contains(v.unit.guid.ToString()) &&
                        v.camp >= 0 && v.camp < IceLocalModes.TeamCount), "snapshot does not match roster");
        unitIds = new HashSet<string>(units.Select(v => v.guid.ToString()));
        // A boss's guid doubles as its config id, so it must fit in an int.
        Require(state.monsters.All(v => Config.get_t_penguin(v.unit.is_ai) != null) &&
                        state.boss.All(v => v.unit.guid <= int.MaxValue && Config.get_t_boss_attr((int)v.unit.guid) != null), "unknown monster definition");
        // Effect tids must be unique, every effect id must have config, and every releaser must be
        // one of the frame's units.
        Require(state.effects.Select(v => v.tid).Distinct().Count() == state.effects.Count && state.effects.All(v => Config.get_t_skill_effect(v.id) != null && unitIds.Contains(v.re_guid)), "invalid effects");
        // There must be exactly one actor visual per unit, with unique guids, a finite height
        // within ±100, a speed from 0 to 10, and at most EventCapacity attributes.
        Require(frame.actors != null && frame.actors.Length == units.Length && frame.actors.Select(v => v.guid).Distinct().Count() == frame.actors.Length && frame.actors.All(v => unitIds.Contains(v.guid) && Finite(v.y) && Math.Abs(v.y) <= 100f && Finite(v.speed) && v.speed >= 0f && v.speed <= 10f && v.attributes != null && v.attributes.Length <= EventCapacity), "invalid actor visuals");
        Require(frame.effects != null && frame.effects.Length <= 512 && frame.effects.All(v => Finite(v.y) && Math.Abs(v.y) <= 100f), "invalid effect visuals");
        // Older guests and failure tests may publish no events; a modern host may
        // not exceed the bounded journal and must only name involved actors.
        Require(frame.events == null || (frame.events.Length <= EventCapacity && frame.events.All(value =>
            value != null && value.sequence > 0 && value.tick >= 0 && value.tick <= state.zhen && value.kind >= 1 && value.kind <= 4 &&
                        Finite(value.x) && Finite(value.y) && Finite(value.z) && Math.Abs(value.x) <= 1000f && Math.Abs(value.z) <= 1000f && Math.Abs(value.y) <= 100f &&
                        Finite(value.endX) && Finite(value.endY) && Finite(value.endZ) && Math.Abs(value.endX) <= 1000f && Math.Abs(value.endZ) <= 1000f && Math.Abs(value.endY) <= 100f &&
                        Finite(value.scale) && value.scale > 0f && value.scale <= 100f && Finite(value.speed) && value.speed >= .1f && value.speed <= 4f &&
                        (value.kind != 4 || unitIds.Contains(value.owner)) && (value.kind == 3 ? unitIds.Contains(value.owner) && !string.IsNullOrEmpty(value.clip) &&
                        value.clip.Length <= 48 && value.clip.All(c => char.IsLetterOrDigit(c) || c == '_') && value.layer >= 0 && value.layer <= 1 :
                        !string.IsNullOrEmpty(value.resource) && value.resource.Length <= 96 &&
                        value.resource.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '-')))), "invalid presentation events");
        // An older host or unit-test snapshot may omit the marker envelope; an
        // explicit but oversized envelope is rejected, never partially applied.
        Require(frame.drops == null || frame.drops.Length <= 256, "invalid loot markers");
        // Validate static item references too.
        List<BattleDB.battle_item_base> items = TypeTransform.toBattleItem(state.items, state.bases);
        // After conversion the item list must have unique tids and known ids. ApplyItems repeats
        // the tid check before it changes anything.
        Require(items.Count <= 4096 && items.Select(v => v.tid).Distinct().Count() == items.Count &&
                        items.All(v => Config.get_t_battle_item(v.id) != null), "invalid ground items");
        foreach (msg_battle_unit unit in units) {
            BattleAnimal actor;
            // An existing participant must keep its role.
            if (BattlePlayers.players.TryGetValue(unit.guid.ToString(), out actor))
                Require(actor.animal.role_id == unit.role_id, "actor role changed mid-match");
        }
        return state;
    }

    /// <summary>
    /// Cheap size and battle-state checks run before decoding. Any exception is stored in LastError
    /// and logged, and the method returns false.
    /// </summary>
    public static bool Apply(string json) {
        if (string.IsNullOrEmpty(json) || json.Length > 512000 || !BattlePlayers.start || BattlePlayers.me == null) return false;
        try { return Apply(DecodeTransport(json)); }
        catch (Exception ex) {
            LastError = ex.Message;
            UnityEngine.Debug.LogWarning("ICE_PARTY_SNAPSHOT_REJECT " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Order matters here. Validation runs first; then players, monsters and the boss are created
    /// or updated, actors missing from the frame are hidden, and effects, events, items and drops
    /// are applied. Only after that are the battle counters and LastTick advanced, because
    /// ApplyEvents reads LastTick as the previous tick.
    /// </summary>
    public static bool Apply(DecodedFrame decoded) {
        if (!BattlePlayers.start || BattlePlayers.me == null) return false;
        try {
            msg_battle_state state = Validate(decoded);
            Frame frame = decoded.frame;
            // Older frames are dropped. A repeat of the same tick applies only when it newly
            // reports the battle's end. Example: with LastTick 40, an ended frame at tick 40
            // applies while Battle.is_end is false, and the same frame again does not.
            if (state.zhen < LastTick || (state.zhen == LastTick && (!frame.ended || Battle.is_end))) return false;
            // Interpolation spans the tick gap at 50 ms per tick, clamped to 0.05–0.3 s, and the
            // first frame snaps. Example: a gap of 3 ticks gives 0.15 s, and a gap of 10 gives 0.3
            // s.
            float duration = LastTick < 0 ? 0f : Mathf.Clamp((state.zhen - LastTick) * 50 / 1000f, .05f, .3f);
            var visual = frame.actors.ToDictionary(v => v.guid);
            HasServerVisibility = frame.visibilityFiltered;
            BattlePlayers.jiasu = false;
            foreach (msg_battle_player sent in state.players) {
                string guid = sent.unit.guid.ToString();
                BattleAnimal actor;
                if (!BattlePlayers.players.TryGetValue(guid, out actor)) {
                    // A new guid is created through addplayer and then fetched from
                    // BattlePlayers.players, so actor refers to the registered object.
                    BattlePlayers.addplayer(TypeTransform.toBattlePlayer(sent), false);
                    actor = BattlePlayers.players[guid];
                }
                // Repeats the role check from Validate and also makes sure the guid belongs to a
                // player object, not a monster or boss.
                Require(actor is BattleAnimalPlayer && actor.animal.role_id == sent.unit.role_id, "actor role changed mid-match");
                // visual[guid] cannot miss, because Validate required one actor visual per unit.
                // eventDriven is true whenever the frame has an events array, even an empty one.
                ApplyActor(actor, TypeTransform.toBattlePlayer(sent), visual[guid], duration, frame.events != null);
            }
            foreach (msg_battle_monster sent in state.monsters) {
                string guid = sent.unit.guid.ToString();
                BattleAnimal actor;
                if (!BattlePlayers.players.TryGetValue(guid, out actor)) {
                    BattlePlayers.addmonster(TypeTransform.toBattleMonster(sent), false);
                    actor = BattlePlayers.players[guid];
                }
                ApplyActor(actor, TypeTransform.toBattleMonster(sent), visual[guid], duration, frame.events != null);
            }
            foreach (msg_battle_boss sent in state.boss) {
                string guid = sent.unit.guid.ToString();
                BattleAnimal actor;
                if (!BattlePlayers.players.TryGetValue(guid, out actor)) {
                    BattlePlayers.addboss(TypeTransform.toBattleBoss(sent), false);
                    actor = BattlePlayers.players[guid];
                }
                ApplyActor(actor, TypeTransform.toBattleBoss(sent), visual[guid], duration, frame.events != null);
            }
            // Actors known locally but missing from the frame are hidden and zeroed, not removed.
            var present = new HashSet<string>(visual.Keys);
            foreach (var actor in BattlePlayers.players.Values.Where(v => !present.Contains(v.animal.guid)).ToArray()) HideActor(actor);
            ApplyEffects(state, frame.effects, duration);
            ApplyEvents(frame.events, state.zhen);
            ApplyItems(state);
            if (IceExtractionGame.Instance != null) IceExtractionGame.Instance.ApplyPartyDrops(frame.drops);
            BattlePlayers.zhen = state.zhen; BattlePlayers.max_zhen = state.zhen;
            BattlePlayers.tid = state.tid; BattlePlayers.init_item = state.init_item;
            BattlePlayers.change_player_list(); BattlePlayers.change_effect_list();
            // LastTick moves only here, after every earlier step succeeded. An exception before
            // this point leaves LastTick and AppliedFrames unchanged.
            Battle.is_end = frame.ended; LastTick = state.zhen; AppliedFrames++; LastError = "";
            return true;
        } catch (Exception ex) {
            // The previous render remains valid.
            LastError = ex.Message;
            UnityEngine.Debug.LogWarning("ICE_PARTY_SNAPSHOT_REJECT " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Number of frames Apply accepted since the last Reset.
    /// </summary>
    public static int AppliedFrames { get; private set; }
    /// <summary>
    /// Message of the last rejection. Apply clears it on success, and Reset sets it to empty.
    /// </summary>
    public static string LastError { get; private set; }

    /// <summary>
    /// Starts a new interpolation from wherever the old one currently is, or from fallback when
    /// there is none. A jump longer than 8 units, a squared distance above 64, snaps instead of
    /// sliding.
    /// </summary>
    private static Motion MotionTo(Motion current, Vector3 target, float duration, Vector3 fallback) {
        Vector3 from = current == null ? fallback : current.Point;
        if ((from - target).sqrMagnitude > 64f) duration = 0f;
        return new Motion { from = from, to = target, started = Time.unscaledTime, duration = duration };
    }
    /// <summary>
    /// For the local player, a step is confirmed when the player was moving in both frames, the gap
    /// is at most 0.15 s, and the horizontal move is between 0.001 and 3 units. Two confirmed steps
    /// within about 11.5° of each other (dot ≥ 0.98) confirm a heading. The motion then carries on
    /// past the target by 50 ms of that velocity, up to 0.35 units, if that segment is walkable.
    /// </summary>
    private static Motion OwnMotionTo(Motion current, Vector3 target, float duration, Vector3 fallback, bool moving) {
        Motion result = MotionTo(current, target, duration, fallback);
        result.wasMoving = moving;
        if (current == null) return result;
        Vector3 delta = target - current.to; delta.y = 0;
        bool observedStep = moving && current.wasMoving && duration > 0f && duration <= .15f &&
                            delta.sqrMagnitude > 1e-6f && delta.sqrMagnitude < 9f;
        // Example: a move of 0.2 units over 0.05 s gives a velocity of 4 units/s, and 50 ms of it
        // is a 0.2 unit continuation, under the 0.35 cap.
        if (observedStep) { result.confirmedStep = true; result.confirmedVelocity = delta / duration; }
        bool confirmedHeading = observedStep && current.confirmedStep &&
                                Vector3.Dot(result.confirmedVelocity.normalized, current.confirmedVelocity.normalized) >= .98f;
        // The wall check also runs when the old motion had a continuation, because the previous
        // frame may have drawn the actor past the server point.
        if ((confirmedHeading || current.continuation.sqrMagnitude > 0f) &&
            !IcePcControls.IsWorldSegmentWalkable(result.from, target)) {
            // Never overshoot an authoritative correction through a wall. Hold
            // at the server point and begin again from the next observed move.
            result.from = target; result.duration = 0f; result.confirmedStep = false;
            return result;
        }
        if (!confirmedHeading) return result;
        Vector3 sample = result.confirmedVelocity * .05f;
        if (sample.sqrMagnitude > .35f * .35f) sample = sample.normalized * .35f;
        // Carry a confirmed heading briefly past each 50 ms step.
        if (IcePcControls.IsWorldSegmentWalkable(target, target + sample)) result.continuation = sample;
        return result;
    }
    /// <summary>
    /// Continuation is allowed only for a visible, living, unlocked, moving actor that is not
    /// is_jf. The actor must also be either not releasing or releasing a skill whose re_id divided
    /// by 100000 is 1.
    /// </summary>
    private static bool CanContinueOwnMotion(battle_unit unit, ActorVisual visual) {
        return visual.active && !visual.opaque && !visual.dead && !visual.locked && unit.hp > 0 && unit.is_move &&
               !unit.is_jf && (unit.re_state == 0 || unit.re_id / 100000 == 1);
    }

    /// <summary>
    /// Makes the actor invisible and dead on the guest. It drops the actor's motion, release and
    /// action timers, removes it from the grid, zeroes its coordinates, hp and birth point,
    /// deactivates and recenters its object, and removes its panel marker. The actor stays in
    /// BattlePlayers.players, so a later frame can bring it back through ApplyActor.
    /// </summary>
    private static void HideActor(BattleAnimal actor) {
        String guid = actor.animal.guid;
        liveVisibility[guid] = false;
        actors.Remove(guid);
        releaseIds.Remove(guid);
        actionUntil.Remove(guid);
        BattleGrid.del(grid_type.et_player, guid);
        actor.animal.x = actor.animal.y = actor.animal.re_x = actor.animal.re_y = actor.animal.jf_sx = actor.animal.jf_sy =
            actor.animal.jf_xx = actor.animal.jf_yy = actor.animal.nextPoint_x = actor.animal.nextPoint_y = 0;
        actor.animal.is_move = false; actor.animal.re_state = actor.animal.hp = 0;
        actor.is_die = true;
        if (actor is BattleAnimalPlayer localPlayer) localPlayer.player.birth_x = localPlayer.player.birth_y = 0;
        if (actor is BattleAnimalMonster localMonster) localMonster.player.birth_x = localMonster.player.birth_y = 0;
        if (actor.posobj != null) {
            actor.posobj.SetActive(false);
            BattlePlayers.bobjpool.set_localPosition(actor.posobjid, 0, 0, 0);
        }
        if (Battle.battle_panel != null) Battle.battle_panel.del_min_pro(guid);
    }

    /// <summary>
    /// Swaps in the decoded battle unit, diffing buffs so only removed buff effects are torn down
    /// and only new ones are added. It then syncs attributes, death and lock flags, grid
    /// membership, visibility and the panel marker, and passes opaque actors to HideActor.
    /// Otherwise it sets the next Motion, changes the weapon model and picks an animation.
    /// </summary>
    private static void ApplyActor(BattleAnimal actor, battle_unit next, ActorVisual visual, float duration, bool eventDriven) {
        // The old is_xueren flag and buff list are captured before the unit is replaced, because
        // the comparisons below need them.
        bool wasXueren = actor.animal.is_xueren;
        int[] oldBuffs = actor.animal.buffs.ToArray();
        foreach (int buff in oldBuffs)
            if (!next.buffs.Contains(buff)) actor.remove_buff_effect(buff);
        actor.animal = next;
        if (actor is BattleAnimalPlayer player) player.player = (battle_player)next;
        else if (actor is BattleAnimalMonster monster) monster.player = (battle_monster)next;
        else if (actor is BattleAnimalBoss boss) boss.player = (battle_boss)next;
        actor.attr_value.Clear(); actor.attr_value.AddRange(visual.attributes);
        while (actor.attr_value.Count < BattleAttrType.Count) actor.attr_value.Add(0);
        actor.cattr.speed = null;
        actor.is_die = visual.dead; actor._lock = visual.locked;
        foreach (int buff in next.buffs)
            if (!oldBuffs.Contains(buff)) actor.add_buff_effect(buff);
        if (actor is BattleAnimalPlayer && wasXueren != next.is_xueren)
            BattlePlayers.MakeXueren((BattleAnimalPlayer)actor, next.is_xueren, true);
        actor.cao = visual.active ? BattleGrid.get_cao(next.x, next.y) : 0;
        if (visual.active && !visual.dead) BattleGrid.add(grid_type.et_player, next.guid, next.x, next.y);
        else BattleGrid.del(grid_type.et_player, next.guid);
        if (actor.posobj != null) actor.posobj.SetActive(visual.active);
        liveVisibility[next.guid] = visual.active;
        if (visual.opaque) {
            HideActor(actor);
            return;
        }
        if (visual.active && Battle.battle_panel != null && !Battle.battle_panel.min_pro_map_.ContainsKey(next.guid)) {
            if (actor is BattleAnimalPlayer playerActor) Battle.battle_panel.add_min_pro(playerActor);
            else if (actor is BattleAnimalMonster monsterActor) Battle.battle_panel.add_monster_min_pro(monsterActor);
            else if (actor is BattleAnimalBoss bossActor) Battle.battle_panel.add_min_boss_pro(bossActor);
        }
        actors.TryGetValue(next.guid, out Motion oldMotion);
        Vector3 target = new Vector3(next.x / 10000f, visual.y, next.y / 10000f);
        Vector3 origin = actor.posobjt != null ? actor.posobjt.localPosition : target;
        bool ownActor = actor == BattlePlayers.me;
        bool canContinue = CanContinueOwnMotion(next, visual);
        // Only the local player gets step continuation; every other actor uses plain
        // interpolation.
        actors[next.guid] = ownActor ? OwnMotionTo(oldMotion, target, duration, origin, canContinue) :
            MotionTo(oldMotion, target, duration, origin);
        actor.do_scale();
        // Weapon and animation changes below need a loaded unit.
        if (actor.unit == null) return;
        if (actor is BattleAnimalPlayer && Config.get_t_role(next.role_id).type == 0 &&
            !string.IsNullOrEmpty(visual.weaponModel)) {
            weaponModels.TryGetValue(next.guid, out string loaded);
            // A new weapon is loaded only when it is one of three built-in models or matches some
            // fashion's model, so no other string from the host reaches change_static_part.
            if (loaded != visual.weaponModel && (visual.weaponModel == "sn_shp002" ||
                visual.weaponModel == "sn_shp003" || visual.weaponModel == "sn_shp004" ||
                Config.t_fashions.Values.Any(v => v.model == visual.weaponModel))) {
                actor.unit.change_static_part("weapon", visual.weaponModel, "Bone001");
                weaponModels[next.guid] = visual.weaponModel;
            }
        }
        // Dead actors play death and skip the rest of animation selection.
        if (visual.dead) { BattlePlayers.action(actor, "death"); return; }
        releaseIds.TryGetValue(next.guid, out int previousRelease);
        // In frames with events, releases are animated by action events, so snapshot-driven skill
        // animations are skipped. Example: with re_state 2, re_tid 7 and a stored release of 6, a
        // frame without events starts the skill's action.
        bool newRelease = !eventDriven && next.re_state >= 2 && next.re_tid > 0 && next.re_tid != previousRelease;
        // Falls back to attack01 when the skill row has no action name, but plays nothing when the
        // row itself is missing.
        if (newRelease && next.re_id > 0) {
            BattleDB.t_skill row = Config.get_t_skill(next.re_id, Math.Max(1, next.re_level), actor.get_skill_level_add(next.re_id));
            string label = row != null && !string.IsNullOrEmpty(row.action) ? row.action : "attack01";
            if (row != null) BattlePlayers.action(actor, label, 0, 1f);
        } else if ((next.re_state == 0 || !visual.locked) && (!actionUntil.ContainsKey(next.guid) ||
            Time.unscaledTime >= actionUntil[next.guid])) {
            // Otherwise, once an event-driven clip's reserved time has passed, the snapshot's
            // action is played when it is listed, and run or ready by is_move when not. A speed
            // that is not positive counts as 1.
            string label = !string.IsNullOrEmpty(visual.action) && actions.Contains(visual.action) ? visual.action :
                           (next.is_move ? "run" : "ready");
            float speed = Mathf.Clamp(visual.speed <= 0f ? 1f : visual.speed, .1f, 4f);
            // These attack clips are never started from the snapshot. A listed clip is restarted
            // only when its name or its speed, by more than 0.01, differs from the current one.
            if (label != "attack01" && label != "attack01a" && label != "attack03" && label != "attack04" &&
                (actor.action != label || Math.Abs(actor.action_speed - speed) > 0.01f))
                BattlePlayers.action(actor, label, speed);
        }
        // Frames with events still record the release id, so a later frame without events does not
        // replay a release already shown.
        if (newRelease || eventDriven) releaseIds[next.guid] = next.re_tid;
    }

    /// <summary>
    /// First disposes every local effect whose tid is missing from the frame, removing its object
    /// from bobjpool, deleting it, and clearing its grid and motion entries. Then each sent effect
    /// is created if new, after retiring any event-spawned projectile with the same tid so it is
    /// not shown twice. Each then gets a fresh Motion toward its position and the host's height,
    /// which is 0 when no height was sent.
    /// </summary>
    private static void ApplyEffects(msg_battle_state state, EffectVisual[] visuals, float duration) {
        var current = new HashSet<int>(state.effects.Select(v => v.tid));
        foreach (int tid in BattlePlayers.effects.Keys.Where(v => !current.Contains(v)).ToArray()) {
            BattleDB.battle_effect old = BattlePlayers.effects[tid];
            IcePerformance.EffectEvent("disposed", old.effect.re_guid, old.effect.id, old.obj, Config.get_t_skill_effect(old.effect.id).skill_id);
            IceProjectileRegressionChecks.Retired(old.obj);
            if (old.obj != null) { BattlePlayers.bobjpool.remove(old.objid); LuaHelper.GetResManager().DeleteEffect(old.obj); }
            BattlePlayers.effects.Remove(tid); BattleGrid.del(grid_type.et_effect, tid);
            effects.Remove(tid); BattlePlayers.effects_list_change = true;
        }
        var heights = new Dictionary<int, float>();
        foreach (EffectVisual item in visuals) heights[item.tid] = item.y;
        foreach (msg_battle_effect sent in state.effects) {
            BattleDB.battle_effect value;
            if (!BattlePlayers.effects.TryGetValue(sent.tid, out value)) {
                for (int localIndex = transientVisuals.Count - 1; localIndex >= 0; localIndex--) {
                    if (transientVisuals[localIndex].data.kind == 1 &&
                        transientVisuals[localIndex].data.effectTid == sent.tid) RetireTransient(localIndex);
                }
                int skillId = Config.get_t_skill_effect(sent.id).skill_id;
                IcePerformance.EffectEvent("received", sent.re_guid, sent.id, null, skillId);
                BattlePlayers.add_effect2(sent);
                // add_effect2 may not create the effect, and then it is skipped for this frame.
                if (!BattlePlayers.effects.TryGetValue(sent.tid, out value)) continue;
                if (value.obj != null) IcePerformance.EffectEvent("spawned", sent.re_guid, sent.id, value.obj, skillId);
                IceProjectileRegressionChecks.Spawned(sent.re_guid, sent.re_tid, sent.tid, sent.id, value.obj);
            }
            // Marks the tid as displayed, so a later projectile event for it is ignored.
            displayedProjectiles[sent.tid] = state.zhen;
            // The lookup has no guard: Validate made re_guid one of the frame's units, and the
            // actor loops in Apply created every unit.
            value.effect = sent; value.re_bp = BattlePlayers.players[sent.re_guid];
            heights.TryGetValue(sent.tid, out float height);
            Vector3 target = new Vector3(sent.x / 10000f, height, sent.y / 10000f);
            effects.TryGetValue(sent.tid, out Motion old);
            effects[sent.tid] = MotionTo(old, target, duration, value.objt != null ? value.objt.localPosition : target);
            BattleGrid.add(grid_type.et_effect, sent.tid, sent.x, sent.y);
            // Yaw is 90 minus r, the same mapping event objects use for angle.
            if (value.obj != null) BattlePlayers.bobjpool.set_localEulerAngles(value.objid, 0f, 90 - sent.r, 0f);
        }
    }

    /// <summary>
    /// Expires guest bookkeeping older than EventLifetimeTicks, then walks the incoming events.
    /// Every sequence is remembered even when the event is ineligible, so it is never shown later.
    /// Attached casts and actions play only on a visible, living actor with a loaded unit.
    /// Projectiles and impacts spawn an effect object under UnitRoot, unless the projectile's tid
    /// is already displayed.
    /// </summary>
    private static void ApplyEvents(VisualEvent[] incoming, int currentTick) {
        foreach (int sequence in receivedEvents.Where(v => v.Value < currentTick - EventLifetimeTicks)
            .Select(v => v.Key).ToArray()) receivedEvents.Remove(sequence);
        foreach (int tid in displayedProjectiles.Where(v => v.Value < currentTick - EventLifetimeTicks)
            .Select(v => v.Key).ToArray()) displayedProjectiles.Remove(tid);
        foreach (VisualEvent value in incoming ?? new VisualEvent[0]) {
            bool eligible = EventEligible(value, currentTick, LastTick, receivedEvents.ContainsKey(value.sequence));
            receivedEvents[value.sequence] = value.tick;
            if (!eligible) continue;
            if (value.kind == 4) {
                BattleAnimal actor;
                if (BattlePlayers.players.TryGetValue(value.owner, out actor) && actor.unit != null &&
                    IsServerVisible(actor) && !actor.is_die) {
                    IcePerformance.EffectEvent("action", value.owner, 0, null, value.skillId);
                    IcePerformance.EffectEvent("received", value.owner, value.effectId, null, value.skillId);
                    GameObject attached = BattlePlayers.Attach(actor, "accept", value.resource, true);
                    if (attached != null) {
                        // The transient list stays at 64 or fewer by retiring the oldest entry
                        // first.
                        if (transientVisuals.Count >= 64) RetireTransient(0);
                        transientVisuals.Add(new TransientVisual { obj = attached, data = value, started = Time.unscaledTime, lifetime = 2f });
                        IcePerformance.EffectEvent("spawned", value.owner, value.effectId, attached, value.skillId);
                    }
                }
                continue;
            }
            if (value.kind == 3) {
                BattleAnimal actor;
                if (BattlePlayers.players.TryGetValue(value.owner, out actor) && actor.unit != null &&
                    IsServerVisible(actor) && !actor.is_die && actor.unit.has_atcion(value.clip)) {
                    // The value returned by action, divided by the event's speed and clamped to
                    // 0.12–0.8 s, sets how long layer 0 is reserved. Example: 1.2 at speed 2 gives
                    // 0.6 s, and 2.0 at speed 1 is clamped to 0.8 s.
                    float measured = actor.unit.action(value.layer, value.clip, value.speed);
                    // Storing the release id stops ApplyActor from replaying the same release from
                    // the snapshot.
                    releaseIds[value.owner] = value.releaseId;
                    if (value.layer == 0) {
                        actor.action = value.clip;
                        actor.action_speed = value.speed;
                        actionUntil[value.owner] = Time.unscaledTime + Mathf.Clamp(measured / value.speed, .12f, .8f);
                    }
                    IcePerformance.EffectEvent("action", value.owner, 0, null, value.skillId);
                }
                continue;
            }
            // A projectile already shown, by an earlier event or as a snapshot effect, is not
            // spawned again.
            if (value.kind == 1 && displayedProjectiles.ContainsKey(value.effectTid)) continue;
            if (value.kind == 1) displayedProjectiles[value.effectTid] = currentTick;
            IcePerformance.EffectEvent("received", value.owner, value.effectId, null, value.skillId);
            GameObject obj = LuaHelper.GetResManager().CreateEffect(value.resource, self.eff_quatity == 0);
            if (obj == null) continue;
            Transform t = obj.transform;
            t.parent = LuaHelper.GetResManager().UnitRoot;
            t.localPosition = new Vector3(value.x, value.y, value.z);
            t.localEulerAngles = new Vector3(0, 90 - value.angle, 0);
            t.localScale = Vector3.one * value.scale;
            LuaHelper.GetResManager().RestartEffectAtPose(obj);
            // Impacts live 1.8 s. Projectiles live for their flight at 50 ms per tick, clamped to
            // 0.1–0.3 s. Example: tick 90 to endTick 94 gives 0.2 s, while endTick 0 gives a
            // negative span that is clamped to 0.1 s.
            float life = value.kind == 2 ? 1.8f : Mathf.Clamp((value.endTick - value.tick) * 50 / 1000f, .1f, .3f);
            if (transientVisuals.Count >= 64) RetireTransient(0);
            transientVisuals.Add(new TransientVisual { obj = obj, data = value, started = Time.unscaledTime, lifetime = life });
            if (value.kind == 1) {
                IceProjectileRegressionChecks.Spawned(value.owner, value.releaseId, value.effectTid, value.effectId, obj);
            }
            IcePerformance.EffectEvent("spawned", value.owner, value.effectId, obj, value.skillId);
        }
    }
    /// <summary>
    /// Reports the disposal and deletes the object when it still exists, then removes the entry.
    /// Callers that loop over the list go backwards, so the removal does not skip entries.
    /// </summary>
    private static void RetireTransient(int index) {
        TransientVisual old = transientVisuals[index];
        if (old.obj != null) {
            IcePerformance.EffectEvent("disposed", old.data.owner, old.data.effectId, old.obj, old.data.skillId);
            IceProjectileRegressionChecks.Retired(old.obj);
            LuaHelper.GetResManager().DeleteEffect(old.obj);
        }
        transientVisuals.RemoveAt(index);
    }
    /// <summary>
    /// An attached cast stays only while its owner is a known, server-visible, living actor.
    /// </summary>
    private static bool AttachedOwnerVisible(VisualEvent value) {
        BattleAnimal actor;
        return BattlePlayers.players.TryGetValue(value.owner, out actor) && IsServerVisible(actor) && !actor.is_die;
    }

    /// <summary>
    /// Removes local items missing from the frame. Each removal releases the object, the speed and
    /// follow entries and the grid cell, and lowers the per-type count without going below zero.
    /// New items are then added and existing ones updated, with objects placed 0.1 units above the
    /// ground.
    /// </summary>
    private static void ApplyItems(msg_battle_state state) {
        List<BattleDB.battle_item_base> snapshots = TypeTransform.toBattleItem(state.items, state.bases);
        Require(snapshots.Count <= 4096 && snapshots.Select(v => v.tid).Distinct().Count() == snapshots.Count, "invalid ground item identifiers");
        var present = new HashSet<int>(snapshots.Select(v => v.tid));
        foreach (int tid in BattlePlayers.items.Keys.Where(v => !present.Contains(v)).ToArray()) {
            BattleDB.battle_item old = BattlePlayers.items[tid];
            BattleDB.t_battle_item config = Config.get_t_battle_item(old.item.id);
            if (old.obj != null) { BattlePlayers.bobjpool.remove(old.objid); LuaHelper.GetResManager().DeleteEffect(old.obj); }
            BattlePlayers.item_speeds.Remove(old); BattlePlayers.item_follows.Remove(tid);
            BattlePlayers.items.Remove(tid); BattleGrid.del(grid_type.et_item, tid);
            if (config != null && BattlePlayers.item_num.ContainsKey(config.type)) BattlePlayers.item_num[config.type] = Math.Max(0, BattlePlayers.item_num[config.type] - 1);
        }
        foreach (BattleDB.battle_item_base item in snapshots) {
            // Items without config are skipped here as well, although Validate already rejects
            // them.
            if (Config.get_t_battle_item(item.id) == null) continue;
            BattleDB.battle_item value;
            if (!BattlePlayers.items.TryGetValue(item.tid, out value)) value = BattlePlayers.add_item2(item);
            else value.item = item;
            if (value != null && value.obj != null)
                BattlePlayers.bobjpool.set_localPosition(value.objid, item.x / 10000f, .1f, item.y / 10000f);
        }
    }

    /// <summary>
    /// Called each rendered frame on a guest. Actors marked invisible are not moved; the others are
    /// placed at their Motion point or at IceOwnMovementPresentation's pose and turned to a facing.
    /// Effects follow their Motions, and transient objects expire, track their owner's visibility
    /// or slide to their end point. Items are then positioned, and the camera follows
    /// TryCameraPoint.
    /// </summary>
    public static void RenderGuest() {
        if (!BattlePlayers.start || BattlePlayers.bobjpool == null || BattlePlayers.me == null) return;
        foreach (var pair in actors) {
            BattleAnimal actor;
            if (!BattlePlayers.players.TryGetValue(pair.Key, out actor) || actor.posobj == null) continue;
            bool visible;
            if (liveVisibility.TryGetValue(pair.Key, out visible) && !visible) continue;
            Vector3 point = pair.Value.Point;
            float facing = IceOwnMovementPresentation.AuthoritativeFacing(actor);
            bool moving;
            // When the own-movement presenter supplies the pose and the actor is not releasing,
            // locomotion is picked here: run or ready, or the 02 variants while is_fight holds.
            if (IceOwnMovementPresentation.TryRender(actor, point, out point, out facing, out moving) &&
                IceOwnMovementPresentation.OverrideLocomotion && actor.animal.re_state == 0)
                BattlePlayers.action(actor,
                    actor.is_fight() ? (moving ? "run02" : "ready02") : (moving ? "run" : "ready"));
            BattlePlayers.bobjpool.set_localPosition(actor.posobjid, point.x, point.y, point.z);
            BattlePlayers.bobjpool.set_localEulerAngles(actor.objid, 0f, 90f - facing, 0f);
            BattlePlayers.CalcCao(actor);
        }
        foreach (var pair in effects) {
            BattleDB.battle_effect effect;
            if (!BattlePlayers.effects.TryGetValue(pair.Key, out effect) || effect.obj == null) continue;
            Vector3 point = pair.Value.Point;
            BattlePlayers.bobjpool.set_localPosition(effect.objid, point.x, point.y, point.z);
        }
        // Walks backwards because RetireTransient removes entries.
        for (int index = transientVisuals.Count - 1; index >= 0; index--) {
            TransientVisual visual = transientVisuals[index];
            float elapsed = Time.unscaledTime - visual.started;
            if (visual.obj == null || elapsed >= visual.lifetime) { RetireTransient(index); continue; }
            if (visual.data.kind == 4 && !AttachedOwnerVisible(visual.data)) { RetireTransient(index); continue; }
            // Projectiles with an end point slide linearly over their lifetime; those without one
            // stay where they spawned. Example: with a lifetime of 0.2 s, at 0.1 s the object sits
            // midway.
            if (visual.data.kind == 1 && visual.data.endTick > 0) {
                Vector3 point = Vector3.Lerp(new Vector3(visual.data.x, visual.data.y, visual.data.z),
                                             new Vector3(visual.data.endX, visual.data.endY, visual.data.endZ),
                                             elapsed / visual.lifetime);
                visual.obj.transform.localPosition = point;
            }
        }
        BattlePlayers.ItemPos();
        Vector3 cameraPoint;
        if (TryCameraPoint(out cameraPoint)) {
            LuaHelper.GetMapManager().SetCurCam(cameraPoint.x, cameraPoint.y, cameraPoint.z);
            // The camera offset comes from BattlePlayers.dis. Example: dis 100 gives (0, 10,
            // -9.2).
            LuaHelper.GetMapManager().SetVCam(0f, BattlePlayers.dis / 10f, -BattlePlayers.dis / 10f + .8f);
        }
    }
}
