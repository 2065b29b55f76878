using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Own-character prediction front end: feeds sent commands and server frames into one shared state,
/// bound to a single actor guid.
/// </summary>
public static class IceOwnMovementPresentation
{
    private static readonly IceVisualMovementState state = new IceVisualMovementState();
    private static string guid;
    /// <summary>
    /// -100 makes any age check against receivedAt stale until a real frame arrives.
    /// </summary>
    private static float receivedAt = -100f;
    public static bool Predicting { get { return state.Moving; } }
    public static bool OverrideLocomotion { get { return state.OverrideLocomotion; } }
    public static int Sequence { get { return state.Sequence; } }
    public static int PresentationMode { get { return state.ModeCode; } }
    public static float PreviewDistance { get { return state.PreviewDistance; } }

    public static void Reset()
    {
        state.Reset();
        guid = null;
        receivedAt = -100f;
    }

    /// <summary>
    /// A nonzero re_state takes priority; otherwise fighting actors face attackr and others face r.
    /// </summary>
    public static float AuthoritativeFacing(BattleAnimal actor)
    {
        if (actor.animal.re_state > 0)
            return actor.animal.re_r;
        return actor.is_fight() ? actor.animal.attackr : actor.animal.r;
    }

    public static void Command(IcePartyClient.Command command, int sequence)
    {
        var actor = BattlePlayers.me;
        if (!IcePartyGame.Guest || actor == null || actor.posobj == null || command == null)
            return;
        // A new own character invalidates all pending sequences and paths, so the state starts
        // over.
        if (guid != actor.animal.guid) {
            Reset();
            guid = actor.animal.guid;
        }
        var from = actor.posobj.transform.localPosition;
        // Mirror Battle.transRotation/trans_face. Server rotations use
        // North=0, East=90, South=180 and West=270 degrees.
        float facing = actor.obj == null
            ? AuthoritativeFacing(actor)
            : 90f - actor.obj.transform.localEulerAngles.y;
        if (command.kind == "move") {
            var route = IcePcControls.PathBetweenWorld(from, new Vector3(command.x, 0f, command.y));
            IceMotionProbe.MovementPlan(sequence, route);
            state.Move(route, from, facing, sequence, Time.unscaledTime,
                IcePcControls.IsWorldSegmentWalkable);
            if (route.Count > 0)
                IcePcControls.ShowMoveFeedback(route[route.Count - 1]);
        }
        else if (command.kind == "stop" || command.kind == "medicine" || command.kind == "extract") {
            // Stop, medicine and extract all freeze the preview at the current shown position.
            state.Stop(from, facing, sequence, Time.unscaledTime);
        }
        else if (command.kind == "skill" && command.slot != 1 ||
                 command.kind == "attack" && !string.IsNullOrEmpty(command.targetId)) {
            // Skills and attacks already carry an authoritative position in
            // the command. Queueing their rotation behind an old walk would
            // make attacks feel delayed.
            state.Cancel();
        }
        else if (command.kind == "leave") {
            Reset();
        }
    }

    public static void Confirm(IcePartyGame.PlayerFrame frame)
    {
        // Only frames for the own actor count; frames for anyone else are ignored.
        if (frame == null || BattlePlayers.me == null || frame.guid != BattlePlayers.me.animal.guid)
            return;
        if (guid != frame.guid) {
            Reset();
            guid = frame.guid;
        }
        receivedAt = Time.unscaledTime;
        // movementApplied is always true here, so even stationary frames acknowledge their
        // sequence.
        state.Confirm(frame.movementInputSeq, BattlePlayers.me.animal.is_move, true);
        IceMotionProbe.Confirmed(frame.processedInputSeq);
    }

    public static void Reject(int sequence)
    {
        state.Reject(sequence);
    }

    /// <summary>
    /// The re_state exception allows re_id values in the 100000 to 199999 band, since integer
    /// division by 100000 gives 1 only there.
    /// </summary>
    private static bool ControlAllowsPrediction(BattleAnimal actor)
    {
        // Never render client-selected locomotion while the server body is
        // unavailable, locked or confused.
        return !actor.is_die && actor.animal.hp > 0 && !actor._lock && !actor.animal.is_jf
            && actor.can_do() && !actor.attr.is_hunluan() && (actor.animal.re_state == 0 ||
                actor.animal.re_id / 100000 == 1);
    }

    public static bool TryRender(BattleAnimal actor, Vector3 normal, out Vector3 point,
                                 out float facing, out bool moving)
    {
        point = normal;
        facing = AuthoritativeFacing(actor);
        moving = actor.animal.is_move;
        // Returning false leaves the caller on the normal server-driven position; the out values
        // were already set to it.
        if (actor != BattlePlayers.me || guid != actor.animal.guid || !IcePartyGame.Guest)
            return false;
        // Death or is_jf clears the state completely, unlike a lock, which only cancels the walk.
        if (actor.is_die || actor.animal.hp <= 0 || actor.animal.is_jf) {
            state.Reset();
            return false;
        }
        if (!ControlAllowsPrediction(actor))
            state.Cancel();
        // Server coordinates are fixed point scaled by 10000, e.g. x = 25000 gives 2.5 world
        // units.
        var auth = new Vector3(actor.animal.x / 10000f, normal.y, actor.animal.y / 10000f);
        // Speed uses the same 10000 scale, further divided by 1.2, so the preview runs slower than
        // the raw attribute.
        float speed = (float)(actor.attr.speed() / 1.2 / 10000.0);
        return state.Render(normal, auth, facing, Time.unscaledTime, Time.unscaledDeltaTime,
            receivedAt, speed, IcePcControls.IsWorldSegmentWalkable, out point, out facing,
            out moving, IcePcControls.PathBetweenWorld);
    }
}

// Pure visual movement model. The renderer previews the latest sent intent and
// then returns the live body to its latest server position.
public sealed class IceVisualMovementState
{
    /// <summary>
    /// Limit, in seconds, on how long a frame or unacknowledged command may sit before the preview
    /// counts as stale.
    /// </summary>
    public const float MaximumAge = 0.35f;
    private struct Pending { public int sequence; public float at; }
    private readonly List<Vector3> path = new List<Vector3>();
    private readonly List<Pending> pending = new List<Pending>();
    private readonly List<Vector3> correctionPath = new List<Vector3>();
    private int waypoint;
    /// <summary>
    /// Mode codes: 0 idle, 1 walking the preview path, 2 stopped at the preview, 3 correcting
    /// toward a goal, 4 following live authority after a confirmed stop.
    /// </summary>
    private int mode;
    private int acknowledged;
    private int correctionWaypoint;
    private float angle;
    private float nextCorrectionPlan;
    private float speedScale = 1f;
    private float lastError;
    private Vector3 shown;
    private Vector3 moveDirection;
    private Vector3 previousAuthority;
    private Vector3 correctionGoal;
    private bool haveAuthority;
    public int Sequence { get; private set; }
    public int ModeCode { get { return mode; } }
    public float PreviewDistance { get { return lastError; } }
    public bool OverrideLocomotion { get { return mode == 1 || mode == 2 || mode == 4; } }
    public bool Moving { get { return mode == 1 && waypoint < path.Count; } }

    public void Reset()
    {
        path.Clear(); pending.Clear(); correctionPath.Clear();
        // Reset leaves shown untouched, and haveAuthority = false makes the next teleport check
        // compare against shown.
        waypoint = mode = acknowledged = correctionWaypoint = Sequence = 0;
        lastError = nextCorrectionPlan = 0f;
        speedScale = 1f; haveAuthority = false;
    }

    /// <summary>
    /// Cancel never starts a correction from idle; any other mode turns into mode 3.
    /// </summary>
    public void Cancel()
    {
        path.Clear();
        waypoint = 0;
        if (mode != 0)
            mode = 3;
    }

    public void Reject(int sequence)
    {
        // Walks backwards so RemoveAt does not skip an entry.
        for (int i = pending.Count - 1; i >= 0; --i)
            if (pending[i].sequence == sequence)
                pending.RemoveAt(i);
        // If the rejected command is still current, do not let an older
        // snapshot temporarily resume its displaced walking animation before
        // the newer correction is confirmed.
        if (sequence >= Sequence)
            Cancel();
    }

    private void Track(int seq, float now)
    {
        // Each sequence is tracked once; already acknowledged ones are never re-added.
        if (seq <= acknowledged || pending.Exists(v => v.sequence == seq))
            return;
        // Capped at 128 entries; past that the last slot takes the new sequence but keeps its old
        // timestamp, so staleness still advances.
        if (pending.Count < 128) {
            pending.Add(new Pending { sequence = seq, at = now });
            return;
        }
        // Slow-client safety bound: render the live body to its latest
        // authority instead of allowing old client-only commands to remain
        // visible indefinitely if too many server confirmations are lost.
        pending[pending.Count - 1] = new Pending { sequence = seq, at = pending[pending.Count - 1].at };
    }

    public void Move(List<Vector3> route, Vector3 from, float facing, int seq, float now,
                     Func<Vector3, Vector3, bool> walkable)
    {
        // UDP/reliable-command race: an old mouse movement can arrive after
        // sending attack-with-target. It must not resume its walking pose and
        // delay the already accepted attack command behind it.
        if (seq < Sequence)
            return;
        Track(seq, now);
        Sequence = seq;
        shown = from; angle = facing;
        path.Clear(); waypoint = 0; correctionPath.Clear(); correctionWaypoint = 0;
        // Routes that are empty, longer than 256 points, or whose first leg is blocked become a
        // correction instead of a walk.
        if (route == null || route.Count == 0 || route.Count > 256 || !walkable(from, route[0])) {
            mode = 3;
            return;
        }
        path.AddRange(route); mode = 1;
        var first = route[0] - from;
        // The facing angle is measured from +X toward +Z in degrees; a first leg shorter than
        // 0.001 keeps the given facing.
        if (first.magnitude > 0.001f) { moveDirection = first.normalized; angle = Mathf.Atan2(first.z, first.x) * Mathf.Rad2Deg; }
    }

    public void Stop(Vector3 from, float facing, int seq, float now)
    {
        if (seq < Sequence)
            return;
        Track(seq, now);
        Sequence = seq;
        shown = from; angle = facing; path.Clear(); waypoint = 0; mode = 2;
    }

    public void Confirm(int seq, bool moving, bool movementApplied = false)
    {
        // A key-up snapshot is authoritative even when screen rays produce the
        // same quantized normal position and therefore yield zero
        // server-valid steps. Do not mistake that deliberate empty tap path for
        // a movement the server merely ignored.
        if ((!moving && !movementApplied) || seq < acknowledged)
            return;
        acknowledged = seq;
        // Confirming a sequence also clears every earlier one still pending.
        for (int i = pending.Count - 1; i >= 0; --i)
            if (pending[i].sequence <= seq)
                pending.RemoveAt(i);

        if (mode == 0 || Sequence == 0)
            return;
        // A delayed stop from a route the client already superseded can arrive
        // after a newer accepted move. Seeing that old confirmation must not
        // rubber-band or delete the newer prediction merely because the last
        // snapshot was marked stationary.
        if (seq < Sequence)
            return;
        // Reached only when the frame confirms the current or a newer sequence.
        if (!moving) {
            path.Clear();
            waypoint = 0;
            mode = 4;
        }
    }

    public bool Render(Vector3 normal, Vector3 authority, float authoritativeFacing,
                       float now, float dt, float receivedAt, float speed,
                       Func<Vector3, Vector3, bool> walkable, out Vector3 point,
                       out float facing, out bool moving,
                       Func<Vector3, Vector3, List<Vector3>> planner = null)
    {
        point = normal;
        facing = authoritativeFacing;
        moving = false;
        // A server relocation is necessarily discontinuous; blending across a
        // transporter or respawn would draw an incorrect route through it.
        bool teleported = haveAuthority
            ? Vector3.Distance(previousAuthority, authority) > 3f
            : Vector3.Distance(shown, authority) > 3f;
        // Updated even in idle mode, so the first active frame has a baseline to compare against.
        previousAuthority = authority; haveAuthority = true;
        if (mode == 0) {
            return false;
        }
        if (teleported) {
            Reset();
            return false;
        }
        // Clamping dt to 0.05 s keeps a long hitch from moving the body far in one step.
        float step = Mathf.Clamp(dt, 0f, 0.05f);
        // `speed` is already a world-space units/second result from the client
        // model. Do not additionally interpret the fixed-point server scale.
        float metric = Mathf.Max(0f, speed);
        // A stop/encounter can prevent any terminal confirmation. Bound
        // visual reconciliation by the unacknowledged command instead of
        // permanently using the presentation channel every frame.
        bool stale = now - receivedAt > MaximumAge || (pending.Count > 0 && now - pending[0].at > MaximumAge);
        if (mode != 4 && stale) {
            Cancel();
        }
        if (mode == 1) {
            lastError = Vector3.Distance(shown, authority);
            // Do not continue into territory the authority has clearly left.
            if (lastError > metric * MaximumAge + 0.6f)
                Cancel();
        }
        if (mode == 1) {
            float targetScale = 1f;
            // Compare client and authority positions along the current intent,
            // not as an isotropic box. Moving perpendicular through a door jamb
            // is geometry, not permission to bank around the obstacle.
            if (acknowledged >= Sequence) {
                Vector3 delta = shown - authority;
                float along = delta.x * moveDirection.x + delta.z * moveDirection.z;
                // Ahead of authority along the heading: slow to 0.8. Behind by more than 10% of
                // speed: speed up to 1.1.
                if (along > metric * 0.18f + 0.08f) targetScale = 0.8f;
                else if (along < -metric * 0.1f) targetScale = 1.1f;
            }
            // speedScale changes by at most 2 per second, so pace shifts smoothly.
            speedScale += Mathf.Clamp(targetScale - speedScale, -step * 2f, step * 2f);
            float remaining = metric * step * speedScale;
            // guard caps the loop at 32 iterations, which bounds the skipping of coincident
            // waypoints.
            for (int guard = 0; waypoint < path.Count && guard++ < 32; ) {
                var target = path[waypoint]; target.y = shown.y;
                var delta = target - shown; float distance = delta.magnitude;
                if (distance < 1e-5f) { ++waypoint; continue; }
                moveDirection = delta / distance;
                float stepDistance = Mathf.Min(remaining, distance);
                Vector3 next = shown + moveDirection * stepDistance;
                // Never let client-side projection render movement through
                // unknown/blocked geometry. If this segment conflicts with
                // the server, correct instead of drawing a phantom trail.
                if (!walkable(shown, next)) {
                    Cancel();
                    break;
                }
                moving = stepDistance > 1e-5f;
                shown = next;
                angle = Mathf.Atan2(delta.z, delta.x) * Mathf.Rad2Deg;
                // Advance at most one waypoint per frame.
                if (stepDistance < distance) break;
                ++waypoint; break;
            }
            if (mode == 1 && waypoint >= path.Count) mode = 2;
        }
        if (mode == 3 || mode == 4) {
            bool keepForward = mode == 4;
            // Correct any possible stall/contradictory relative intent along
            // the actual replicated route. Do not blithely teleport whenever a
            // confirmation is merely late; move toward authority at its speed.
            Vector3 goal = keepForward || stale ? authority : normal;
            float remaining = Mathf.Max(0f, speed) * Mathf.Clamp(dt, 0f, 0.05f);
            // Move straight toward the goal when that segment is walkable;
            // otherwise follow a planned correction path.
            Vector3 nextPoint = shown;
            if (walkable(shown, goal)) {
                correctionPath.Clear();
                correctionWaypoint = 0;
                nextPoint = Vector3.MoveTowards(shown, goal, remaining);
            } else {
                // Replan only when the path is used up or the goal moved,
                // and at most every 0.25 seconds.
                if ((correctionWaypoint >= correctionPath.Count ||
                        Vector3.Distance(goal, correctionGoal) > 1f) &&
                    planner != null && now >= nextCorrectionPlan) {
                    nextCorrectionPlan = now + 0.25f;
                    correctionPath.Clear();
                    correctionWaypoint = 0;
                    var planned = planner(shown, goal);
                    var previous = shown;
                    // A planned path must have 1 to 256 nodes and be walkable link by link from
                    // shown, or it is dropped.
                    bool usable = planned != null && planned.Count > 0 && planned.Count <= 256;
                    if (usable)
                        foreach (var node in planned) {
                            if (!walkable(previous, node)) { usable = false; break; }
                            previous = node;
                        }
                    if (usable) {
                        correctionPath.AddRange(planned);
                        correctionGoal = goal;
                    }
                }
                for (int guard = 0; correctionWaypoint < correctionPath.Count && remaining > 0f && guard++ < 32;) {
                    var target = correctionPath[correctionWaypoint]; target.y = shown.y;
                    if (!walkable(nextPoint, target)) { correctionPath.Clear(); correctionWaypoint = 0; break; }
                    float distance = Vector3.Distance(nextPoint, target);
                    float stepDistance = Mathf.Min(distance, remaining);
                    nextPoint = Vector3.MoveTowards(nextPoint, target, stepDistance);
                    remaining -= stepDistance;
                    // Only skip past waypoints the body is already standing on.
                    if (distance > stepDistance) break;
                    ++correctionWaypoint;
                    // A waypoint actually reached ends this frame's movement; only zero-length
                    // hops continue.
                    if (distance > 1e-6f) break;
                }
            }
            // Non-circular edge safety: do not let a correction boundary pull
            // the rendered body back through geometry it was previously shown
            // past. A velocity-based blend means shown==previous is not itself
            // evidence the cell is legal.
            if (!walkable(shown, nextPoint)) {
                path.Clear();
                waypoint = 0;
                mode = 3;
                shown.y = normal.y;
                point = shown;
                facing = authoritativeFacing;
                return true;
            }
            shown = nextPoint;
            angle = authoritativeFacing;
            // Mode 4 keeps following the live authority; only a finished
            // correction that is not stale returns to mode 0.
            if (Vector3.Distance(shown, goal) < 1e-5f && !keepForward && !stale)
                mode = 0;
        }
        lastError = Vector3.Distance(shown, authority);
        // Height always comes from the normal position; the preview drives only X and Z.
        shown.y = normal.y;
        point = shown; facing = angle;
        return true;
    }
}
