/*
 * Turns PC mouse and keyboard input into battle movement and basic attacks for the local player,
 * and draws ground rings for click feedback and for the selected enemy. A single persistent
 * component, created on demand, holds the path and chase state; the static entry points either
 * send a party command when running as a guest or plan locally. Planning snaps the goal onto
 * walkable ground, runs an A* search over the navigation triangles, threads the route through
 * shared-edge midpoints and shortens it with grid walkability checks. Update then replans chases
 * once per change of BattlePlayers.zhen, and FollowPath steers along the waypoints, replanning or
 * stopping when progress stalls. World positions and logical grid coordinates differ by a factor
 * of 10000, applied by ToLogical and ToWorld.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A value of 100 makes Unity run this Update after scripts on the default order 0, so input and
/// steering see that frame's battle state.
/// </summary>
[DefaultExecutionOrder(100)]
public sealed class IcePcControls : MonoBehaviour {
    /// <summary>
    /// Singleton reference. Awake sets it, OnDestroy clears it, and EnsureInstance creates a host
    /// object when it is null.
    /// </summary>
    private static IcePcControls instance;
    /// <summary>
    /// Read once, at type initialisation, from the process command line; it never changes while the
    /// process runs.
    /// </summary>
    private static readonly bool automated = HasAutomationFlag();
    /// <summary>
    /// True in battle or under any automation flag, whether or not a component exists yet.
    /// </summary>
    public static bool OwnsInput => IcePcGame.InBattle || automated;

    /// <summary>
    /// HaltPath sets waypoint to 0 and clears path, so both counts are zero afterwards and this
    /// reads false.
    /// </summary>
    public static bool IsMoving => instance != null && instance.waypoint < instance.path.Count;
    /// <summary>
    /// Creates the component on first access. The view wraps the live path list, so callers see
    /// later replans without asking again.
    /// </summary>
    public static IReadOnlyList<Vector3> PathPoints => EnsureInstance().pathView;
    public static int WaypointIndex => instance == null ? 0 : instance.waypoint;
    public static int PathProgressCount => instance == null ? 0 : instance.pathProgressCount;
    public static int LastCompletedWaypoints => instance == null ? 0 : instance.lastCompletedWaypoints;
    public static Vector3 Destination => instance == null ? Vector3.zero : instance.destination;
    public static Vector3 RequestedDestination => instance == null ? Vector3.zero : instance.requestedDestination;
    public static string SelectedTargetGuid => instance == null ? null : instance.selectedGuid;
    public static string AttackTargetGuid => instance == null ? null : instance.chaseGuid;
    public static int PathRequestCount => instance == null ? 0 : instance.pathRequests;
    public static int LastPathExpandedNodes => instance == null ? 0 : instance.pathExpanded;
    public static string LastPathStatus => instance == null ? "idle" : instance.pathStatus;
    public static bool MoveFeedbackVisible => instance != null && instance.moveRing != null && instance.moveRing.enabled;
    public static Vector3 MoveFeedbackPoint => instance == null ? Vector3.zero : instance.clickPoint;

    /// <summary>
    /// Only records the point and the time; LateUpdate draws the shrinking ring from these for 0.7
    /// seconds after clickAt.
    /// </summary>
    public static void ShowMoveFeedback(Vector3 point) {
        IcePcControls controls = EnsureInstance();
        controls.clickPoint = point;
        controls.clickAt = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// The host survives scene loads. AddComponent runs Awake at once, which also assigns instance
    /// and builds pathView before this returns.
    /// </summary>
    private static IcePcControls EnsureInstance() {
        if (instance != null) return instance;
        var host = new GameObject("IcePcControls");
        DontDestroyOnLoad(host);
        instance = host.AddComponent<IcePcControls>();
        return instance;
    }

    /// <summary>
    /// A second component destroys only itself, not its GameObject, so exactly one instance drives
    /// input. pathView must be built here because PathPoints hands it out without checking.
    /// </summary>
    private void Awake() {
        if (instance != null && instance != this) {
            Destroy(this);
            return;
        }
        instance = this;
        pathView = path.AsReadOnly();
    }

    /// <summary>
    /// The material was created with new Material, so it is destroyed here; the ring objects are
    /// children of this host.
    /// </summary>
    private void OnDestroy() {
        if (instance == this) instance = null;
        if (indicatorMaterial != null) Destroy(indicatorMaterial);
    }

    /// <summary>
    /// World-space points; index 0 is the start position and is skipped by setting waypoint to 1
    /// after planning.
    /// </summary>
    private readonly List<Vector3> path = new List<Vector3>();
    private IReadOnlyList<Vector3> pathView;
    /// <summary>
    /// Index of the waypoint being steered toward; equal to or above path.Count means not moving.
    /// </summary>
    private int waypoint;
    /// <summary>
    /// Last direction sent with Battle.send_move; -1 forces the next FollowPath tick to send one.
    /// </summary>
    private int lastDirection = -1;
    /// <summary>
    /// Last BattlePlayers.zhen value FollowPath acted on; -1 makes the next call act regardless.
    /// </summary>
    private int lastTick = -1;
    private int lastChaseTick = -1;
    /// <summary>
    /// Stall replans since the last non-chase Plan. Chase and stall replans call Plan with chase
    /// true and do not reset it, so more than 3 stops the move.
    /// </summary>
    private int stuckRetries;
    /// <summary>
    /// Waypoint whose distance is tracked in bestWaypointDistance; -1 forces the tracker to restart
    /// on the next tick.
    /// </summary>
    private int progressWaypoint = -1;
    private float bestWaypointDistance;
    private float lastMotionAt;
    private float lastPlanAt;
    /// <summary>
    /// Realtime before which UpdateChase will not replan; AttackTarget sets it to 0 so the first
    /// chase plans at once.
    /// </summary>
    private float nextChasePlan;
    /// <summary>
    /// Set when a move direction was sent, so HaltPath knows a stop must follow.
    /// </summary>
    private bool issuedMove;
    private BattleAnimalPlayer controlled;
    private string selectedGuid;
    private string chaseGuid;
    private Vector3 destination;
    private Vector3 requestedDestination;
    private Vector3 chasePlannedPosition;
    private int pathRequests;
    private int pathExpanded;
    private int pathProgressCount;
    private int currentPathProgress;
    private int lastCompletedWaypoints;
    private string pathStatus = "idle";
    private Material indicatorMaterial;
    private LineRenderer moveRing;
    private LineRenderer selectionRing;
    private Vector3 clickPoint;
    /// <summary>
    /// Starts far in the past so elapsed is at least 100 seconds and the move ring stays hidden
    /// until a click.
    /// </summary>
    private float clickAt = -100f;

    /// <summary>
    /// Any one of the listed flags among the command-line arguments enables automation, which
    /// disables manual mouse and keyboard handling in Update.
    /// </summary>
    private static bool HasAutomationFlag() {
        string[] args = Environment.GetCommandLineArgs();
        return Array.IndexOf(args, "--ice-online-smoke") >= 0 ||
            Array.IndexOf(args, "--ice-equipment-modes-smoke") >= 0 ||
            Array.IndexOf(args, "--ice-party-smoke") >= 0 ||
            Array.IndexOf(args, "--ice-modes-smoke") >= 0 ||
            Array.IndexOf(args, "--ice-extraction-smoke") >= 0 ||
            Array.IndexOf(args, "--ice-smoke") >= 0 ||
            Array.IndexOf(args, "--ice-combat-smoke") >= 0 ||
            Array.IndexOf(args, "--ice-end-smoke") >= 0 ||
            Array.IndexOf(args, "--ice-pc-smoke") >= 0 ||
            Array.IndexOf(args, "--ice-pc-combat-smoke") >= 0 ||
            Array.IndexOf(args, "--ice-graphics-smoke") >= 0;
    }

    /// <summary>
    /// Shared gate for every input and steering path: the local player must exist, be alive with hp
    /// above 0, the battle must be running and unpaused, and a navigation mesh must be loaded.
    /// </summary>
    private static bool BattleAvailable() {
        return IcePcGame.InBattle &&
               !IcePcGame.BlockInput &&
               BattlePlayers.me != null &&
               BattlePlayers.start &&
               !BattlePlayers.jiasu &&
               !Battle.is_end &&
               !Battle.isPause &&
               !BattlePlayers.me.is_die &&
               BattlePlayers.me.animal.hp > 0 &&
               NavUtil.navList != null &&
               NavUtil.navList.Count > 0;
    }

    /// <summary>
    /// Guests forward the target as a party command, with world z sent as y, and report success
    /// without any local planning. Hosts drop any chase and plan locally; under client hosting the
    /// first step is taken at once, with lastTick reset so the same zhen value does not suppress
    /// it.
    /// </summary>
    public static bool MoveToWorld(Vector3 worldPosition) {
        if (!BattleAvailable()) return false;
        if (IcePartyGame.Guest) {
            IcePcSkillKit.CancelPendingInput();
            IcePartyClient.SendCommand(new IcePartyClient.Command { kind = "move", x = worldPosition.x, y = worldPosition.z });
            return true;
        }
        IcePcSkillKit.CancelPendingInput();
        var controls = EnsureInstance();
        controls.chaseGuid = null;
        bool planned = controls.Plan(worldPosition, false);
        if (planned && IcePartyClient.ClientHosted) { controls.controlled = BattlePlayers.me; controls.lastTick = -1; controls.FollowPath(); }
        return planned;
    }

    /// <summary>
    /// For guests this only sends the command; locally it clears the chase and path and sets the
    /// status, which FollowPath overwrites with "blocked" when it stops a stalled move.
    /// </summary>
    public static void StopMovement() {
        if (IcePartyGame.Guest) {
            IcePcSkillKit.CancelPendingInput();
            IcePartyClient.SendCommand(new IcePartyClient.Command { kind = "stop" });
            return;
        }
        IcePcSkillKit.CancelPendingInput();
        if (instance == null) return;
        instance.chaseGuid = null;
        instance.HaltPath();
        instance.pathStatus = "stopped";
    }

    /// <summary>
    /// The target must be a visible living enemy before anything changes. Locally the old path is
    /// halted and the chase is run immediately; recording lastChaseTick afterwards keeps Update
    /// from running the same chase step again on this zhen value.
    /// </summary>
    public static bool AttackTarget(string guid) {
        if (!BattleAvailable() || !TryVisibleEnemy(guid, out BattleAnimal _)) return false;
        if (IcePartyGame.Guest) {
            IcePartyClient.SendCommand(new IcePartyClient.Command { kind = "attack", targetId = guid });
            return true;
        }
        IcePcSkillKit.CancelAim();
        var controls = EnsureInstance();
        controls.controlled = BattlePlayers.me;
        controls.selectedGuid = controls.chaseGuid = guid;
        controls.nextChasePlan = 0f;
        controls.HaltPath();
        controls.pathStatus = "chasing";
        controls.UpdateChase();
        controls.lastChaseTick = BattlePlayers.zhen;
        return true;
    }

    /// <summary>
    /// EventSystem.IsPointerOverGameObject tests the real pointer, so it is only trusted when
    /// screenPosition lies within one pixel of the mouse; other positions, such as automated
    /// clicks, fall through to IcePcGame.IsPointerOverUI.
    /// </summary>
    public static bool IsPointerBlocked(Vector2 screenPosition) {
        if (UnityEngine.EventSystems.EventSystem.current != null && (new Vector2(Input.mousePosition.x, Input.mousePosition.y) - screenPosition).sqrMagnitude < 1f && UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject()) return true;
        return IcePcGame.IsPointerOverUI(screenPosition);
    }

    /// <summary>
    /// Button 0 attacks: an enemy under the cursor starts a chase, otherwise the selection is
    /// cleared and a basic attack is aimed at the ground point. Button 1 moves, snapping to an
    /// enemy's position when one is under the cursor. Left clicks yield to a pending skill input or
    /// an active aim slot.
    /// </summary>
    public static bool TryHandleScreenClick(Vector2 screenPosition, int mouseButton) {
        if (!BattleAvailable() || IsPointerBlocked(screenPosition)) return false;
        if (mouseButton != 0 && mouseButton != 1) return false;
        if (mouseButton == 0 && (IcePcSkillKit.PointerInputConsumed || IcePcSkillKit.AimingSlot >= 0)) return false;
        Camera camera = Camera.main;
        if (camera == null || screenPosition.x < 0 || screenPosition.y < 0 || screenPosition.x >= Screen.width || screenPosition.y >= Screen.height) return false;
        var controls = EnsureInstance();
        string enemy = controls.PickEnemy(camera, screenPosition);
        // The ground point is needed for both buttons, so a ray that misses the ground plane
        // rejects the click even when an enemy was picked.
        if (!ScreenToWorld(screenPosition, out Vector3 world)) return false;
        if (mouseButton == 0) {
            if (!string.IsNullOrEmpty(enemy)) return AttackTarget(enemy);
            controls.selectedGuid = null;
            return IcePcSkillKit.RequestBasicAttackWorld(world);
        }
        IcePcSkillKit.CancelAim();
        if (!string.IsNullOrEmpty(enemy) && TryVisibleEnemy(enemy, out BattleAnimal target)) world = ToWorld(target.animal.x, target.animal.y);
        return MoveToWorld(world);
    }

    /// <summary>
    /// Intersects the camera ray with the y = 0 plane; a ray parallel to or pointing away from the
    /// plane, or a non-finite hit, returns false with world at zero.
    /// </summary>
    public static bool ScreenToWorld(Vector2 screenPosition, out Vector3 world) {
        world = Vector3.zero;
        Camera camera = Camera.main;
        if (camera == null) return false;
        Ray ray = camera.ScreenPointToRay(new Vector3(screenPosition.x, screenPosition.y, 0f));
        var plane = new Plane(Vector3.up, Vector3.zero);
        if (!plane.Raycast(ray, out float distance) || distance < 0f) return false;
        world = ray.GetPoint(distance);
        return IsFinite(world.x) && IsFinite(world.z);
    }

    /// <summary>
    /// Same screen bounds as click handling, but the result prefers a visible enemy's logical
    /// position over the ground hit under the cursor.
    /// </summary>
    public static bool PointerTargetToWorld(Vector2 screenPosition, out Vector3 world) {
        world = Vector3.zero;
        if (!BattleAvailable() || Camera.main == null ||
            !IsFinite(screenPosition.x) || !IsFinite(screenPosition.y) ||
            screenPosition.x < 0f || screenPosition.y < 0f ||
            screenPosition.x >= Screen.width || screenPosition.y >= Screen.height) return false;
        string enemy = EnsureInstance().PickEnemy(Camera.main, screenPosition);
        if (!string.IsNullOrEmpty(enemy) && TryVisibleEnemy(enemy, out BattleAnimal target)) {
            world = ToWorld(target.animal.x, target.animal.y);
            return true;
        }
        return ScreenToWorld(screenPosition, out world);
    }

    /// <summary>
    /// Requires a non-empty guid in BattlePlayers.players, a different camp from the local player,
    /// is_xueren false, hp above 0 and a passing BattleOperation.can_see check; the out value is
    /// only meaningful when this returns true.
    /// </summary>
    private static bool TryVisibleEnemy(string guid, out BattleAnimal target) {
        target = null;
        return !string.IsNullOrEmpty(guid) && BattlePlayers.players != null &&
            BattlePlayers.players.TryGetValue(guid, out target) && target != null &&
            target != BattlePlayers.me && !target.is_die && target.animal.hp > 0 &&
            !target.animal.is_xueren && target.animal.camp != BattlePlayers.me.animal.camp &&
            BattleOperation.can_see(BattlePlayers.me, target);
    }

    /// <summary>
    /// Picks the visible enemy whose marker, 0.65 units above posobjt, projects closest to the
    /// screen point. The radius scales with screen height and is clamped: at 1080 pixels it is
    /// 37.8, at 720 it is 25.2, and at 1440 it would be 50.4 but is capped at 40.
    /// </summary>
    private string PickEnemy(Camera camera, Vector2 screen) {
        string selected = null;
        float threshold = Mathf.Clamp(Screen.height * 0.035f, 24f, 40f);
        float best = threshold * threshold;
        foreach (KeyValuePair<string, BattleAnimal> entry in BattlePlayers.players) {
            BattleAnimal value = entry.Value;
            if (!TryVisibleEnemy(entry.Key, out value) || value.posobjt == null ||
                !value.posobjt.gameObject.activeInHierarchy) continue;
            Vector3 projected = camera.WorldToScreenPoint(value.posobjt.position + Vector3.up * 0.65f);
            // A non-positive depth means the point is behind the camera and its screen coordinates
            // are meaningless.
            if (projected.z <= 0f) continue;
            var point = new Vector2(projected.x, projected.y);
            float distance = (point - screen).sqrMagnitude;
            // The search starts at the squared radius, so only enemies inside it can win and null
            // is returned when none qualify.
            if (distance < best) {
                best = distance;
                selected = entry.Key;
            }
        }
        return selected;
    }

    /// <summary>
    /// Order matters: leftover movement is stopped when the battle becomes unavailable, state is
    /// reset if the local player object changed, input is read, then the chase step runs before
    /// FollowPath so a fresh chase plan is followed in the same frame.
    /// </summary>
    private void Update() {
        if (!BattleAvailable()) {
            // Only calls StopMovement while something is still active, so an idle component does
            // not resend stop commands every frame.
            if (issuedMove || path.Count > 0 || !string.IsNullOrEmpty(chaseGuid)) StopMovement();
            return;
        }
        if (controlled != BattlePlayers.me) {
            HaltPath();
            controlled = BattlePlayers.me;
            selectedGuid = chaseGuid = null;
            lastTick = -1;
        }

        // When both buttons go down in one frame, the move is handled before the attack.
        if (!automated && !IceAuthorizedAutomation.ControlsActive) {
            if (Input.GetKeyDown(KeyCode.S)) StopMovement();
            if (Input.GetMouseButtonDown(1)) TryHandleScreenClick(Input.mousePosition, 1);
            if (Input.GetMouseButtonDown(0)) TryHandleScreenClick(Input.mousePosition, 0);
        }

        if (!string.IsNullOrEmpty(selectedGuid) && !TryVisibleEnemy(selectedGuid, out BattleAnimal _)) selectedGuid = null;
        // Chase steps run at most once per distinct BattlePlayers.zhen value, not once per
        // rendered frame.
        if (!string.IsNullOrEmpty(chaseGuid) && BattlePlayers.zhen != lastChaseTick) {
            lastChaseTick = BattlePlayers.zhen;
            UpdateChase();
        }
        FollowPath();
    }

    /// <summary>
    /// Stops the chase when the target is no longer a visible enemy, and pauses movement while a
    /// skill is aimed or pending so the player does not walk away from it.
    /// </summary>
    private void UpdateChase() {
        if (!TryVisibleEnemy(chaseGuid, out BattleAnimal target)) {
            StopMovement();
            return;
        }
        if (IcePcSkillKit.AimingSlot >= 0 || IcePcSkillKit.HasPendingInput) {
            HaltPath();
            return;
        }
        BattleAnimalPlayer me = BattlePlayers.me;
        Vector3 mine = ToWorld(me.animal.x, me.animal.y);
        Vector3 enemy = ToWorld(target.animal.x, target.animal.y);
        // Uses 90% of the basic attack range with a floor of 0.35; a range of 2 gives 1.8, and 0.3
        // gives 0.35. Attacking also needs a clear projectile line.
        float range = Mathf.Max(0.35f, IcePcSkillKit.BasicAttackRange * 0.9f);
        if ((enemy - mine).sqrMagnitude <= range * range && IsWorldProjectileSegmentClear(mine, enemy)) {
            HaltPath();
            if (IcePcSkillKit.CanBasicAttack(chaseGuid)) IcePcSkillKit.TryBasicAttack(chaseGuid);
            return;
        }
        float now = Time.realtimeSinceStartup;
        // Replans at most every 0.45 seconds, and only when idle or when the enemy has moved more
        // than 0.75 world units since the last chase plan.
        if (now >= nextChasePlan && (!IsMoving || (enemy - chasePlannedPosition).sqrMagnitude > 0.75f * 0.75f)) {
            nextChasePlan = now + 0.45f;
            chasePlannedPosition = enemy;
            Plan(enemy, true);
        }
    }

    /// <summary>
    /// A null actor yields an empty list.
    /// </summary>
    public static List<Vector3> PathForActor(BattleAnimal actor, Vector3 world) {
        return actor == null ? new List<Vector3>() : PathBetweenWorld(ToWorld(actor.animal.x, actor.animal.y), world);
    }

    /// <summary>
    /// Query-only planner that leaves the current path untouched. The returned points omit the
    /// start; an empty list covers non-finite input, no mesh, a goal that cannot be snapped, no
    /// route and a blocked raw segment.
    /// </summary>
    public static List<Vector3> PathBetweenWorld(Vector3 source, Vector3 world) {
        var result = new List<Vector3>();
        if (!IsFinite(source.x) || !IsFinite(source.z) || !IsFinite(world.x) || !IsFinite(world.z)) return result;
        List<NavTriangle> triangles = NavUtil.navList;
        if (triangles == null || triangles.Count == 0) return result;
        Vector2 start = ToLogical(source);
        Vector2 goal = ToLogical(world);
        NavTriangle startTriangle = NavUtil.GetClosestTriangle(triangles, Point(start));
        if (startTriangle == null || !SnapGoal(triangles, ref goal)) return result;
        NavTriangle goalTriangle = NavUtil.GetClosestTriangle(triangles, Point(goal));
        if (goalTriangle == null) return result;

        IcePcControls controls = EnsureInstance();
        // FindPath counts expansions in pathExpanded against its limit, so the counter must start
        // at 0; the old value is restored so LastPathExpandedNodes still reports the last Plan.
        int previousExpanded = controls.pathExpanded;
        controls.pathExpanded = 0;
        List<Vector2> raw = controls.FindPath(triangles, startTriangle, goalTriangle, start, goal);
        controls.pathExpanded = previousExpanded;
        if (raw == null || raw.Count < 2) return result;
        for (int i = 1; i < raw.Count; i++) {
            if (!SegmentWalkable(raw[i - 1], raw[i])) return result;
        }
        List<Vector2> smooth = Smooth(raw);
        for (int i = 1; i < smooth.Count; i++) {
            result.Add(ToWorld(Mathf.RoundToInt(smooth[i].x), Mathf.RoundToInt(smooth[i].y)));
        }
        return result;
    }

    /// <summary>
    /// Starts from the controlled animal's logical coordinates, snaps the goal onto walkable
    /// ground, and on success replaces the path and resets progress tracking. Each failure leaves
    /// the old path in place and records the reason in pathStatus.
    /// </summary>
    private bool Plan(Vector3 world, bool chase) {
        if (!IsFinite(world.x) || !IsFinite(world.z)) return false;
        controlled = BattlePlayers.me;
        requestedDestination = world;
        Vector2 start = new Vector2(controlled.animal.x, controlled.animal.y);
        Vector2 goal = ToLogical(world);
        pathRequests++;
        pathExpanded = 0;

        List<NavTriangle> triangles = NavUtil.navList;
        NavTriangle startTriangle = NavUtil.GetClosestTriangle(triangles, Point(start));
        if (startTriangle == null || !SnapGoal(triangles, ref goal)) {
            pathStatus = "outside navigation";
            return false;
        }
        NavTriangle goalTriangle = NavUtil.GetClosestTriangle(triangles, Point(goal));
        if (goalTriangle == null) {
            pathStatus = "invalid destination";
            return false;
        }

        List<Vector2> raw = FindPath(triangles, startTriangle, goalTriangle, start, goal);
        if (raw == null || raw.Count < 2) {
            pathStatus = "unreachable";
            return false;
        }
        for (int i = 1; i < raw.Count; i++) {
            if (!SegmentWalkable(raw[i - 1], raw[i])) {
                pathStatus = "blocked navigation edge";
                return false;
            }
        }
        List<Vector2> smooth = Smooth(raw);
        path.Clear();
        foreach (Vector2 point in smooth) path.Add(ToWorld(Mathf.RoundToInt(point.x), Mathf.RoundToInt(point.y)));
        // path[0] is the start position, so steering begins at the first real waypoint.
        waypoint = 1;
        currentPathProgress = 0;
        lastCompletedWaypoints = 0;
        destination = ToWorld(Mathf.RoundToInt(goal.x), Mathf.RoundToInt(goal.y));
        lastDirection = -1;
        lastMotionAt = lastPlanAt = Time.realtimeSinceStartup;
        progressWaypoint = -1;
        // Chase and stall replans keep the retry count so that repeated stalls still end the move.
        if (!chase) stuckRetries = 0;
        pathStatus = "following";
        if (!chase) ShowMoveFeedback(destination);
        return true;
    }

    /// <summary>
    /// cost is the travelled distance between triangle centres; priority adds the straight-line
    /// distance from the node's centre to the goal triangle's centre.
    /// </summary>
    private struct SearchNode {
        public int id;
        public float cost;
        public float priority;
        public SearchNode(int id, float cost, float priority) {
            this.id = id;
            this.cost = cost;
            this.priority = priority;
        }
    }

    /// <summary>
    /// Binary min-heap on priority, stored in a list with children of i at 2i+1 and 2i+2. Both
    /// operations move a hole instead of swapping; Pop reads items[0], so callers check Count
    /// first.
    /// </summary>
    private sealed class MinHeap {
        private readonly List<SearchNode> items = new List<SearchNode>();
        public int Count => items.Count;
        public void Add(SearchNode node) {
            items.Add(node);
            int index = items.Count - 1;
            while (index > 0) {
                int parent = (index - 1) / 2;
                // Stops at equal priority, so a new node does not move above an existing node with
                // the same priority.
                if (items[parent].priority <= node.priority) break;
                items[index] = items[parent];
                index = parent;
            }
            items[index] = node;
        }

        public SearchNode Pop() {
            SearchNode result = items[0];
            SearchNode last = items[items.Count - 1];
            items.RemoveAt(items.Count - 1);
            if (items.Count == 0) return result;
            int index = 0;
            while (index * 2 + 1 < items.Count) {
                int child = index * 2 + 1;
                if (child + 1 < items.Count && items[child + 1].priority < items[child].priority) child++;
                if (last.priority <= items[child].priority) break;
                items[index] = items[child];
                index = child;
            }
            items[index] = last;
            return result;
        }
    }

    /// <summary>
    /// A* over triangle adjacency, indexing triangles by their ID, so each ID must equal its list
    /// position; out-of-range IDs return null. Stale heap entries are skipped by the closed and
    /// cost checks instead of being removed. Expansions are capped at min(count, 10000), counted in
    /// pathExpanded, which the caller must zero.
    /// </summary>
    private List<Vector2> FindPath(List<NavTriangle> triangles, NavTriangle startTriangle, NavTriangle goalTriangle, Vector2 start, Vector2 goal) {
        int count = triangles.Count;
        int startId = startTriangle.ID, goalId = goalTriangle.ID;
        if (startId < 0 || startId >= count || goalId < 0 || goalId >= count) return null;
        var cost = new float[count];
        var parent = new int[count];
        var closed = new bool[count];
        for (int i = 0; i < count; i++) { cost[i] = float.PositiveInfinity; parent[i] = -1; }
        var open = new MinHeap();
        cost[startId] = 0f;
        Vector2 goalCenter = Center(goalTriangle);
        open.Add(new SearchNode(startId, 0f, Vector2.Distance(Center(startTriangle), goalCenter)));
        bool found = false;
        int expansionLimit = Math.Min(count, 10000);
        while (open.Count > 0 && pathExpanded < expansionLimit) {
            SearchNode node = open.Pop();
            if (closed[node.id] || node.cost > cost[node.id]) continue;
            closed[node.id] = true;
            pathExpanded++;
            if (node.id == goalId) { found = true; break; }
            NavTriangle triangle = triangles[node.id];
            for (int side = 0; side < 3; side++) {
                int next = triangle.GetNeighbor(side);
                if (next < 0 || next >= count || closed[next]) continue;
                float candidate = cost[node.id] + Vector2.Distance(Center(triangle), Center(triangles[next]));
                if (candidate >= cost[next]) continue;
                cost[next] = candidate;
                parent[next] = node.id;
                open.Add(new SearchNode(next, candidate, candidate + Vector2.Distance(Center(triangles[next]), goalCenter)));
            }
        }
        if (!found) return null;

        var route = new List<int>();
        // The start triangle keeps parent -1, which ends the backward walk.
        for (int id = goalId; id >= 0; id = parent[id]) route.Add(id);
        route.Reverse();
        // The route becomes the start, then the midpoint of each shared edge, then the goal; three
        // triangles give four points.
        var points = new List<Vector2> { start };
        for (int i = 0; i < route.Count - 1; i++) {
            NavTriangle current = triangles[route[i]];
            int side = current.GetWallIndex(route[i + 1]);
            // A pair of consecutive triangles with no shared wall index aborts the whole path.
            if (side < 0) return null;
            Line2D edge = current.GetSide(side);
            points.Add(new Vector2((edge.startPoint.x + edge.endPoint.x) * 0.5f, (edge.startPoint.y + edge.endPoint.y) * 0.5f));
        }
        points.Add(goal);
        return points;
    }

    /// <summary>
    /// Greedy shortcutting: from each kept point it looks up to 24 points ahead and keeps the
    /// farthest one reachable in a straight walkable line, otherwise the next point. The first and
    /// last points are always kept; for five points with 0 to 4 walkable the result is points 0 and
    /// 4. Expects at least one point.
    /// </summary>
    private static List<Vector2> Smooth(List<Vector2> raw) {
        var result = new List<Vector2>();
        int index = 0;
        result.Add(raw[index]);
        while (index < raw.Count - 1) {
            int next = index + 1;
            for (int candidate = Math.Min(raw.Count - 1, index + 24); candidate > next; candidate--) {
                if (SegmentWalkable(raw[index], raw[candidate])) { next = candidate; break; }
            }
            result.Add(raw[next]);
            index = next;
        }
        return result;
    }

    /// <summary>
    /// A goal on a walkable cell is kept. Otherwise it moves to the nearest point on any triangle
    /// edge, then 200 logical units toward that triangle's centre, and must land on a walkable
    /// cell. The initial squared distance of 1.6e9 limits snapping to edges within 40000 logical
    /// units, 4 world units.
    /// </summary>
    private static bool SnapGoal(List<NavTriangle> triangles, ref Vector2 point) {
        if (BattleGrid.can_move(Mathf.RoundToInt(point.x), Mathf.RoundToInt(point.y))) return true;
        Vector2 best = point;
        NavTriangle owner = null;
        float bestDistance = 1.6e9f;
        foreach (NavTriangle triangle in triangles) {
            for (int side = 0; side < 3; side++) {
                Line2D edge = triangle.GetSide(side);
                Vector2 a = new Vector2(edge.startPoint.x, edge.startPoint.y);
                Vector2 b = new Vector2(edge.endPoint.x, edge.endPoint.y);
                Vector2 ab = b - a;
                // A zero-length edge uses its start point; otherwise the projection is clamped to
                // the segment.
                float time = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector2.Dot(point - a, ab) / ab.sqrMagnitude) : 0f;
                Vector2 closest = a + ab * time;
                float distance = (closest - point).sqrMagnitude;
                if (distance >= bestDistance) continue;
                bestDistance = distance;
                best = closest;
                owner = triangle;
            }
        }
        if (owner == null) return false;
        best = Vector2.MoveTowards(best, Center(owner), 200f);
        if (!BattleGrid.can_move(Mathf.RoundToInt(best.x), Mathf.RoundToInt(best.y))) return false;
        point = best;
        return true;
    }

    public static bool IsWorldSegmentWalkable(Vector3 from, Vector3 to) {
        if (NavUtil.navList == null || NavUtil.navList.Count == 0) return false;
        return SegmentWalkable(ToLogical(from), ToLogical(to));
    }

    /// <summary>
    /// Same sampling as SegmentWalkable, but tests BattleGrid.can_effect_move instead of can_move.
    /// </summary>
    public static bool IsWorldProjectileSegmentClear(Vector3 from, Vector3 to) {
        if (NavUtil.navList == null || NavUtil.navList.Count == 0) return false;
        Vector2 start = ToLogical(from), end = ToLogical(to);
        if (!IsFinite(start.x) || !IsFinite(start.y) || !IsFinite(end.x) || !IsFinite(end.y)) return false;
        float distance = Vector2.Distance(start, end);
        // Samples at most 1000 logical units (0.1 world units) apart: a distance of 2500 gives 3
        // steps and 4 samples about 833 apart, and zero distance samples only the start. Segments
        // needing over 2000 steps, longer than 2,000,000 units, are rejected.
        int steps = Mathf.CeilToInt(distance / 1000f);
        if (steps > 2000) return false;
        for (int step = 0; step <= steps; step++) {
            Vector2 point = steps > 0 ? Vector2.Lerp(start, end, step / (float)steps) : start;
            if (!BattleGrid.can_effect_move(Mathf.RoundToInt(point.x), Mathf.RoundToInt(point.y))) return false;
        }
        return true;
    }

    private static bool SegmentWalkable(Vector2 from, Vector2 to) {
        if (!IsFinite(from.x) || !IsFinite(from.y) || !IsFinite(to.x) || !IsFinite(to.y)) return false;
        float distance = Vector2.Distance(from, to);
        int steps = Mathf.CeilToInt(distance / 1000f);
        if (steps > 2000) return false;
        for (int step = 0; step <= steps; step++) {
            Vector2 point = steps > 0 ? Vector2.Lerp(from, to, step / (float)steps) : from;
            if (!BattleGrid.can_move(Mathf.RoundToInt(point.x), Mathf.RoundToInt(point.y))) return false;
        }
        return true;
    }

    /// <summary>
    /// Acts once per change of BattlePlayers.zhen. It advances past reached waypoints, detects
    /// stalls and replans, and sends a move direction only when it changes or the player has
    /// stopped moving.
    /// </summary>
    private void FollowPath() {
        if (waypoint >= path.Count) return;
        BattleAnimalPlayer me = BattlePlayers.me;
        // While the player cannot act, the stall timer is refreshed so time spent locked is not
        // counted as being stuck.
        if (me._lock || me.animal.re_state != 0 || !me.can_do()) { lastMotionAt = Time.realtimeSinceStartup; return; }
        if (BattlePlayers.zhen == lastTick) return;
        lastTick = BattlePlayers.zhen;

        var position = new Vector2(me.animal.x, me.animal.y);
        // Arrival radius in logical units is 60% of the per-tick step with a floor of 350; a speed
        // of 60000 gives a step of 2500 and a radius of 1500.
        float step = (float)(me.attr.speed() / 1.2 / 20.0);
        float threshold = Mathf.Max(350f, step * 0.6f);
        while (waypoint < path.Count) {
            if ((ToLogical(path[waypoint]) - position).sqrMagnitude > threshold * threshold) break;
            // A waypoint counts as reached only if the next one is walkable in a straight line
            // from the current position, so corners are not cut through walls.
            if (waypoint + 1 < path.Count && !SegmentWalkable(position, ToLogical(path[waypoint + 1]))) break;
            waypoint++; currentPathProgress++; pathProgressCount++;
        }
        // The final waypoint was reached: the count is kept for LastCompletedWaypoints, and a
        // chase keeps its status because it is still active.
        if (waypoint >= path.Count) {
            lastCompletedWaypoints = currentPathProgress;
            HaltPath();
            pathStatus = string.IsNullOrEmpty(chaseGuid) ? "arrived" : "chasing";
            return;
        }

        float now = Time.realtimeSinceStartup;
        float distance = Vector2.Distance(position, ToLogical(path[waypoint]));
        // Progress means a new waypoint or getting more than 300 logical units closer than the
        // best distance so far. A stall is over 1.2 seconds without progress and 0.65 seconds
        // since the last plan.
        if (progressWaypoint != waypoint || distance < bestWaypointDistance - 300f) {
            lastMotionAt = now;
            progressWaypoint = waypoint;
            bestWaypointDistance = distance;
        } else if (now - lastMotionAt > 1.2f && now - lastPlanAt > 0.65f) {
            // The fourth stall stops the move; a failed replan stops it at once. This tick sends
            // no direction either way.
            if (++stuckRetries > 3) {
                StopMovement();
                pathStatus = "blocked";
            } else if (!Plan(destination, true)) {
                StopMovement();
                pathStatus = "blocked";
            }
            return;
        }

        Vector2 target = ToLogical(path[waypoint]);
        // The angle from the player to the waypoint, in degrees, goes through
        // BattleOperation.checkr before it is sent.
        int direction = BattleOperation.checkr(Math.Atan2(target.y - position.y, target.x - position.x) * 180.0 / Math.PI);
        if (direction != lastDirection || !me.animal.is_move) {
            Battle.send_move(direction);
            if (IcePartyClient.ClientHosted && !IcePartyGame.Guest) Battle.send_move_stop_true();
            lastDirection = direction;
            issuedMove = true;
        }
    }

    /// <summary>
    /// A stop is sent only when this component issued a move or the controlled player is still
    /// moving, using the animal's current r. Path state is cleared in every case, so IsMoving reads
    /// false afterwards.
    /// </summary>
    private void HaltPath() {
        if (BattlePlayers.me != null && (issuedMove || (controlled == BattlePlayers.me && BattlePlayers.me.animal.is_move))) {
            Battle.send_stop(BattlePlayers.me.animal.r);
            if (IcePartyClient.ClientHosted && !IcePartyGame.Guest) Battle.send_move_stop_true();
        }
        issuedMove = false;
        lastDirection = -1;
        path.Clear();
        waypoint = 0;
    }

    private static bool IsFinite(float value) => !float.IsNaN(value) && !float.IsInfinity(value);
    /// <summary>
    /// Drops world y: world (1.25, y, -0.5) becomes logical (12500, -5000).
    /// </summary>
    private static Vector2 ToLogical(Vector3 world) => new Vector2(world.x * 10000f, world.z * 10000f);
    /// <summary>
    /// Returns a point on the ground plane, y = 0.
    /// </summary>
    private static Vector3 ToWorld(int x, int y) => new Vector3(x / 10000f, 0f, y / 10000f);
    private static Vector2 Center(NavTriangle triangle) => new Vector2((float)triangle.Center.x, (float)triangle.Center.y);
    /// <summary>
    /// Rounds to the nearest integer cell for NavUtil and BattleGrid lookups.
    /// </summary>
    private static Vector2i Point(Vector2 point) => new Vector2i(Mathf.RoundToInt(point.x), Mathf.RoundToInt(point.y));

    // MARK: - PC presentation only

    private void LateUpdate() {
        // Creation is retried every frame until the shader is found; both rings are hidden when
        // battle input is unavailable.
        if (moveRing == null) CreateIndicators();
        if (moveRing == null) return;
        if (!BattleAvailable()) {
            moveRing.enabled = selectionRing.enabled = false;
            return;
        }
        float elapsed = Time.realtimeSinceStartup - clickAt;
        bool showMove = elapsed >= 0f && elapsed < 0.7f;
        moveRing.enabled = showMove;
        // Over 0.7 seconds the radius shrinks from 0.55 to 0.3 while alpha falls from 1 to 0; at
        // 0.35 seconds the radius is 0.425 and alpha is 0.5.
        if (showMove) DrawRing(moveRing, clickPoint, Mathf.Lerp(0.55f, 0.3f, elapsed / 0.7f), new Color(0.30f, 0.96f, 0.82f, 1f - elapsed / 0.7f));
        bool showSelection = TryVisibleEnemy(selectedGuid, out BattleAnimal selected) && selected.posobjt != null;
        selectionRing.enabled = showSelection;
        if (showSelection) DrawRing(selectionRing, selected.posobjt.position, 0.72f, new Color(0.98f, 0.38f, 0.30f, 0.86f));
    }

    /// <summary>
    /// Without the shader nothing is created, and LateUpdate tries again next frame.
    /// </summary>
    private void CreateIndicators() {
        Shader shader = Shader.Find("Sprites/Default");
        if (shader == null) return;
        indicatorMaterial = new Material(shader);
        moveRing = MakeRing("PcDestinationRing");
        selectionRing = MakeRing("PcSelectionRing");
    }

    /// <summary>
    /// Rings are children of the controls host, so they share its lifetime across scene loads.
    /// Their positions are in world space, independent of the host transform.
    /// </summary>
    private LineRenderer MakeRing(string name) {
        var host = new GameObject(name);
        host.transform.SetParent(transform, false);
        var ring = host.AddComponent<LineRenderer>();
        ring.sharedMaterial = indicatorMaterial;
        ring.useWorldSpace = true;
        ring.loop = true;
        ring.positionCount = 32;
        ring.startWidth = ring.endWidth = 0.035f;
        ring.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        ring.receiveShadows = false;
        ring.enabled = false;
        return ring;
    }

    /// <summary>
    /// Spaces ring.positionCount points evenly around the circle at a fixed height of 0.065; the
    /// loop flag set in MakeRing closes the last segment.
    /// </summary>
    private static void DrawRing(LineRenderer ring, Vector3 centre, float radius, Color colour) {
        ring.startColor = ring.endColor = colour;
        for (int i = 0; i < ring.positionCount; i++) {
            float angle = i * Mathf.PI * 2f / ring.positionCount;
            ring.SetPosition(i, new Vector3(centre.x + Mathf.Cos(angle) * radius, 0.065f, centre.z + Mathf.Sin(angle) * radius));
        }
    }
}
