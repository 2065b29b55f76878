/*
 * Drives and records a fixed 90-second patrol for the local player, then writes a JSON evidence
 * report of what the patrol covered. The constructor builds walkable targets from map boxes and
 * navmesh triangle centroids and records the starting area. Observe is expected on every frame: it
 * accumulates movement, frame times and first sightings of on-screen enemies. Destination hands
 * the mover the current goal and prefers targets away from areas Observe has already recorded.
 * Finish turns the gathered evidence into pass or shortfall reasons and saves the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

public sealed class IcePatrolJourney
{
    public const float RequiredSeconds = 90.0f;
    public static bool Enabled
    {
        get
        {
            // The command line is scanned again on every read, so callers that check often pay for
            // an array search each time.
            return System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "--ice-performance-patrol") >= 0;
        }
    }

    private readonly string path;
    /// <summary>
    /// Candidate places in insertion order; AddTarget keeps them at least 4 metres apart.
    /// </summary>
    private readonly List<Place> targets = new List<Place>();
    private readonly List<Place> areas = new List<Place>();
    private readonly List<Place> requested = new List<Place>();
    private readonly List<Encounter> encounters = new List<Encounter>();
    private readonly List<Sample> positions = new List<Sample>();
    private readonly Dictionary<string, ActorRenderers> actorRenderers = new Dictionary<string, ActorRenderers>();
    private readonly HashSet<string> seen = new HashSet<string>();
    /// <summary>
    /// Ids of every candidate ever examined by Destination, reachable or not, so none is offered
    /// twice.
    /// </summary>
    private readonly HashSet<string> tried = new HashSet<string>();
    /// <summary>
    /// Rolling window holding only the last second of frame times, used for the worst frame before
    /// a first sighting.
    /// </summary>
    private readonly Queue<TimedFrame> frames = new Queue<TimedFrame>();
    /// <summary>
    /// Reused buffer for camera frustum planes, filled at most every 0.2 seconds.
    /// </summary>
    private readonly Plane[] planes = new Plane[6];
    private readonly Evidence evidence = new Evidence();
    private readonly float began;
    private readonly Vector3 origin;
    private Vector3 previous;
    private Place goal;
    private float goalAt;
    private float nextObservation;
    private float nextPosition;

    public IcePatrolJourney(string directory, string side)
    {
        path = System.IO.Path.Combine(directory, side + "-patrol-v11.json");
        began = Time.realtimeSinceStartup;
        // Both origin and previous start at the spawn position, so the first Observe measures
        // movement since construction.
        origin = previous = Point(BattlePlayers.me);
        IceExtractionGame game = IceExtractionGame.Instance;
        foreach (IceExtractionGame.MapBox box in game.data.raid.mapBoxes ?? new IceExtractionGame.MapBox[0])
        {
            // Map box coordinates are offsets from the party supply point.
            AddTarget(box.id, "public-map-box", game.PartySupplyPoint + new Vector3(box.x, 0, box.z));
        }
        if (NavUtil.navList != null)
        {
            foreach (NavTriangle triangle in NavUtil.navList)
            {
                if (triangle == null || triangle.PointA == null || triangle.PointB == null || triangle.PointC == null)
                {
                    continue;
                }
                // Sums three vertex coordinates and divides by 30000, which both averages them and
                // converts from the 10000-per-metre units Point uses; x values 30000, 60000 and
                // 90000 give 180000 / 30000 = 6 metres.
                Vector3 centroid = new Vector3((triangle.PointA.x + triangle.PointB.x + triangle.PointC.x) / 30000f,
                    0, (triangle.PointA.y + triangle.PointB.y + triangle.PointC.y) / 30000f);
                AddTarget("nav:" + triangle.ID, "public-navmesh", centroid);
            }
        }
        AddArea(origin);
        IcePerformanceJourney.Milestone("patrol-start:90-seconds");
    }

    /// <summary>
    /// Maps the actor's integer x and y onto the XZ plane in metres, dividing by 10000.
    /// </summary>
    private static Vector3 Point(BattleAnimal actor)
    {
        return new Vector3(actor.animal.x / 10000f, 0, actor.animal.y / 10000f);
    }
    private void AddTarget(string id, string source, Vector3 p)
    {
        // Drops NaN points, cells the grid says cannot be moved to, and points within 4 metres (16
        // squared) of an existing target; map boxes are added first, so they win over nearby
        // navmesh centroids.
        if (float.IsNaN(p.x) || float.IsNaN(p.z) ||
            !BattleGrid.can_move(Mathf.RoundToInt(p.x * 10000), Mathf.RoundToInt(p.z * 10000)) ||
            !targets.All(v => (new Vector3(v.x, 0, v.z) - p).sqrMagnitude >= 16f)) return;
        targets.Add(new Place { id = id, source = source, x = p.x, z = p.z });
    }
    private void AddArea(Vector3 point)
    {
        // A new area is only recorded at least 10 metres (100 squared) from every earlier one; the
        // first is the spawn point.
        if (!areas.All(v => (point - new Vector3(v.x, 0, v.z)).sqrMagnitude >= 100f))
        {
            return;
        }
        areas.Add(new Place { id = "area:" + areas.Count, source = "authoritative-player-position",
            x = point.x, z = point.z, at = Time.realtimeSinceStartup - began });
        IcePerformanceJourney.Milestone("patrol-enter-area:" + (areas.Count - 1));
    }
    public void Observe()
    {
        BattleAnimalPlayer me = BattlePlayers.me;
        if (me == null) return;
        float n = Time.realtimeSinceStartup;
        float at = n - began;
        Vector3 p = Point(me);
        float moved = Vector3.Distance(p, previous);
        previous = p;
        // A single step over 20 metres counts as a discontinuity instead of distance: 0.3 metres
        // adds to movedMetres, a 25 metre jump bumps the counter.
        if (moved <= 20) evidence.movedMetres += moved;
        else evidence.positionDiscontinuities += 1;
        evidence.maxDisplacementMetres = Math.Max(evidence.maxDisplacementMetres, Vector3.Distance(p, origin));
        AddArea(p);
        double frameMs = Time.unscaledDeltaTime * 1000.0;
        frames.Enqueue(new TimedFrame { at = at, ms = frameMs });
        while (frames.Count > 0 && frames.Peek().at < at - 1.0f) frames.Dequeue();
        // For one second after an enemy's first sighting, each frame updates that encounter's
        // worst frame time and frame count.
        foreach (Encounter e in encounters)
        {
            if (at >= e.at && at <= e.at + 1.0f)
            {
                e.followingMaxMs = Math.Max(e.followingMaxMs, frameMs);
                e.followingFrames += 1;
            }
        }
        // Frame statistics above run every call; the visibility scan and position sampling below
        // are limited to once per 0.2 seconds.
        if (n < nextObservation) return;
        nextObservation = n + 0.2f;
        Camera camera = Camera.main;
        if (camera == null) return;
        GeometryUtility.CalculateFrustumPlanes(camera, planes);
        int visibleEnemies = 0;
        foreach (BattleAnimal actor in BattlePlayers.players.Values)
        {
            if (actor == me || actor == null || actor.is_die || actor.obj == null || !actor.obj.activeInHierarchy || actor.animal.camp == me.animal.camp || !IcePartyWorld.IsServerVisible(actor)) continue;
            ActorRenderers cached;
            // Renderer arrays are cached by guid and rebuilt when the actor's GameObject instance
            // changes.
            if (!actorRenderers.TryGetValue(actor.animal.guid, out cached) || cached.obj != actor.obj)
            {
                cached = new ActorRenderers { obj = actor.obj, renderers = actor.obj.GetComponentsInChildren<Renderer>(true) };
                actorRenderers[actor.animal.guid] = cached;
            }
            // Counts as visible when any enabled, active renderer is on a layer the camera draws
            // and its bounds touch the frustum; occlusion is not tested.
            if (!cached.renderers.Any(r => r != null && r.enabled && r.gameObject.activeInHierarchy &&
                (camera.cullingMask & (1 << r.gameObject.layer)) != 0 && GeometryUtility.TestPlanesAABB(planes, r.bounds))) continue;
            visibleEnemies += 1;
            // visibleEnemies counts every visible enemy this tick, but an encounter is recorded
            // only on the first sighting of each guid.
            if (!seen.Add(actor.animal.guid)) continue;
            Vector3 world = Point(actor);
            string type = actor.animal.type.ToString();
            encounters.Add(new Encounter { guid = actor.animal.guid, type = type, at = at, x = world.x, z = world.z,
                precedingMaxMs = frames.Count == 0 ? 0 : frames.Max(v => v.ms) });
            if (actor.animal.type == unit_type.Player) evidence.distinctEnemyPlayers += 1;
            if (actor.animal.type == unit_type.Monster || actor.animal.type == unit_type.Boss) evidence.distinctMonsters += 1;
            IcePerformanceJourney.Milestone("patrol-first-visible:" + type + ":" + actor.animal.guid);
        }
        // One position sample per second; Math.Max keeps the hp ratio's divisor at least 1.
        if (n >= nextPosition)
        {
            nextPosition = n + 1.0f;
            positions.Add(new Sample { at = at, x = p.x, z = p.z, hpRatio = me.animal.hp / (float)Math.Max(1, me.attr.max_hp()),
                focused = Application.isFocused, visibleEnemies = visibleEnemies });
        }
    }
    public Vector3 Destination(Vector3 current)
    {
        float n = Time.realtimeSinceStartup;
        // The goal is dropped once within 2.5 metres (6.25 squared) or after 18 seconds; only the
        // timeout counts as expired, even when both hold.
        if (goal != null && ((new Vector3(goal.x, 0, goal.z) - current).sqrMagnitude < 6.25f || n - goalAt > 18.0f))
        {
            if (n - goalAt > 18.0f) evidence.expiredTargets += 1;
            goal = null;
        }
        if (goal == null)
        {
            // Untried targets more than 10 metres away, those not near a visited area first, then
            // nearest first, capped at 12 path queries per call.
            Place[] candidates = targets.Where(v => !tried.Contains(v.id) && (new Vector3(v.x, 0, v.z) - current).sqrMagnitude > 100f)
                .OrderBy(v => areas.Any(a => (new Vector3(a.x, 0, a.z) - new Vector3(v.x, 0, v.z)).sqrMagnitude < 100f) ? 1 : 0)
                .ThenBy(v => (new Vector3(v.x, 0, v.z) - current).sqrMagnitude).Take(12).ToArray();
            foreach (Place c in candidates)
            {
                tried.Add(c.id);
                List<Vector3> result = IcePcControls.PathForActor(BattlePlayers.me, new Vector3(c.x, 0, c.z));
                if (result.Count == 0)
                {
                    evidence.unreachableTargets += 1;
                    continue;
                }
                Vector3 last = result[result.Count - 1];
                // A path ending within 10 metres of the current position gains no new ground and
                // is treated as unreachable.
                if ((last - current).sqrMagnitude < 100f)
                {
                    evidence.unreachableTargets += 1;
                    continue;
                }
                // The goal is the path's reachable end point, not the original target location.
                goal = new Place { id = c.id, source = c.source, x = last.x, z = last.z, at = n - began };
                goalAt = n;
                requested.Add(goal);
                IcePerformanceJourney.Milestone("patrol-target:" + goal.id);
                break;
            }
        }
        // With no reachable candidate the player is told to stay where they are.
        return goal == null ? current : new Vector3(goal.x, 0, goal.z);
    }
    public void Finish(bool complete, string reason)
    {
        evidence.complete = complete;
        evidence.finishReason = reason;
        evidence.seconds = Time.realtimeSinceStartup - began;
        List<string> reasons = new List<string>();
        // Each unmet requirement adds a readable reason; an empty list means full coverage.
        if (!complete || evidence.seconds < RequiredSeconds) reasons.Add("Did not complete the fixed 90-second live workload");
        if (areas.Count < 3) reasons.Add("Fewer than three observed areas separated by at least 10 metres");
        if (evidence.movedMetres < 30.0f) reasons.Add("Less than 30 metres of actual authoritative movement");
        if (evidence.distinctMonsters < 1) reasons.Add("No real visible monster encountered");
        if (evidence.distinctEnemyPlayers < 1) reasons.Add("No real visible opposing character encountered");
        if (evidence.positionDiscontinuities > 0) reasons.Add("Authoritative position discontinuity requires inspection");
        evidence.coverageComplete = reasons.Count == 0;
        evidence.incompleteReasons = reasons.ToArray();
        evidence.requestedTargets = requested.ToArray();
        evidence.visitedAreas = areas.ToArray();
        evidence.firstSeen = encounters.ToArray();
        evidence.positions = positions.ToArray();
        // Pretty-printed JSON overwrites the side-specific file each time Finish runs.
        IceQaFiles.WriteText(path, JsonUtility.ToJson(evidence, true));
    }

    /// <summary>
    /// Shared shape for targets, visited areas and requested goals; at is seconds since the patrol
    /// began and stays zero for plain targets.
    /// </summary>
    [Serializable] public sealed class Place { public string id; public string source; public float x; public float z; public float at; }
    [Serializable] public sealed class Encounter { public string guid; public string type; public float at; public float x; public float z; public double precedingMaxMs; public double followingMaxMs; public int followingFrames; }
    [Serializable] public sealed class Sample { public float at; public float x; public float z; public float hpRatio; public bool focused; public int visibleEnemies; }
    /// <summary>
    /// Serialized by JsonUtility, so only these public fields reach the report.
    /// </summary>
    [Serializable] public sealed class Evidence
    {
        public string scope = "90-second ordinary solo patrol using only public navigation and authenticated visible actors. Three separated areas are partial coverage, never proof of the entire map.";
        public string finishReason;
        public float requiredSeconds = RequiredSeconds;
        public bool complete, coverageComplete;
        public float seconds, movedMetres, maxDisplacementMetres;
        public int distinctEnemyPlayers, distinctMonsters, positionDiscontinuities, unreachableTargets, expiredTargets;
        public string[] incompleteReasons;
        public Place[] requestedTargets, visitedAreas;
        public Encounter[] firstSeen;
        public Sample[] positions;
    }
    /// <summary>
    /// One frame's time since start and its unscaled duration in milliseconds.
    /// </summary>
    private struct TimedFrame { public float at; public double ms; }
    /// <summary>
    /// Pairs a renderer list with the GameObject it came from so a replaced object forces a
    /// rebuild.
    /// </summary>
    private sealed class ActorRenderers
    {
        public GameObject obj;
        public Renderer[] renderers;
    }
}
