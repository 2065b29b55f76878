/*
 * Runs an in-battle movement self-test that drives the own character only through player input
 * entry points and judges it by the service position and the rendered transform. Verify walks the
 * nested coroutines with its own stack, so Run, ReturnTo, WaitAck and VerifyStartup can yield one
 * another while only one-frame waits reach the caller. Run finds a walkable centre, then tests
 * eight directional moves, rapid reversals and a move-to-skill switch, returning to the centre
 * between legs. With the v13 flag on, VerifyStartup also records per-frame samples into the static
 * startups list, which WriteStartupReport serializes to JSON. Every result goes to the caller's
 * check callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Whole-body motion gate. It drives the actual player-controlled path:
// click -> local walking -> service correction -> measured stop.
public static class IceInputMotionChecks {
    /// <summary>
    /// Either command-line flag enables the checks, but only the v13 flag also turns on the startup
    /// window measurement and its report.
    /// </summary>
    public static bool Enabled { get { return StartupEnabled || Array.IndexOf(Environment.GetCommandLineArgs(), "--ice-motion-v12") >= 0; } }
    static bool StartupEnabled { get { return Array.IndexOf(Environment.GetCommandLineArgs(), "--ice-motion-v13") >= 0; } }
    /// <summary>
    /// One row per rendered frame of a startup window: distance and speed come from the rendered
    /// transform delta, and appliedSequence comes from the service frame's movement sequence (0
    /// while no frame exists).
    /// </summary>
    [Serializable]
    public sealed class StartupSample { public float milliseconds; public float frameMs; public float distance; public float expectedSpeed; public float speed; public float x; public float z; public float remaining; public int mode; public int appliedSequence; public bool focused; public bool canMove; public bool feedback; }
    [Serializable]
    public sealed class StartupCase {
        /// <summary>
        /// direction is in degrees, rounded from 22.5° steps; longestPauseMs is the longest run of
        /// consecutive slow frames in the window.
        /// </summary>
        public int direction; public int sequence; public bool repeatClicks; public bool passed; public float targetX; public float targetZ;
        public float longestPauseMs;
        public List<StartupSample> samples = new List<StartupSample>();
    }
    [Serializable] sealed class StartupReport { public List<StartupCase> cases; public string scope = "Actual screen-right-click entry and rendered own-character transforms over the first 500ms. Every sampled frame is retained; no AI, HP, speed, clock or network manipulation."; }
    /// <summary>
    /// Static and only appended to here, so a report holds every case recorded in the process, not
    /// just the latest run.
    /// </summary>
    static readonly List<StartupCase> startups = new List<StartupCase>();
    /// <summary>
    /// Writes nothing unless the v13 flag is set; the file is side + "-startup-motion-v13.json" in
    /// directory, pretty-printed.
    /// </summary>
    public static void WriteStartupReport(string directory, string side) { if (StartupEnabled) IceQaFiles.WriteText(System.IO.Path.Combine(directory, side + "-startup-motion-v13.json"), JsonUtility.ToJson(new StartupReport { cases = startups }, true)); }
    /// <summary>
    /// Converts the service's integer position to world units and maps animal.y onto world z, e.g.
    /// x=25000, y=-5000 gives (2.5, 0, -0.5); unlike posobj, this is the authoritative rather than
    /// the rendered position.
    /// </summary>
    static Vector3 Authority { get { BattleAnimalPlayer p = BattlePlayers.me; return new Vector3(p.animal.x / 10000f, 0f, p.animal.y / 10000f); } }
    static float Facing { get { return BattlePlayers.me.obj.transform.localEulerAngles.y; } }
    static bool Alive { get { return BattlePlayers.me != null && !BattlePlayers.me.is_die && BattlePlayers.me.animal.hp > 0; } }
    /// <summary>
    /// True once the own service frame reports a processed input sequence at or beyond seq; false
    /// while no frame exists.
    /// </summary>
    static bool Ack(int seq) { return IcePartyGame.OwnFrame != null && IcePartyGame.OwnFrame.processedInputSeq >= seq; }
    /// <summary>
    /// Each step waits one frame and then, unless the performance journey is running, lets the
    /// motion probe observe that frame.
    /// </summary>
    static IEnumerator Frame() {
        yield return null;
        if (!IcePerformanceJourney.Enabled) IceMotionProbe.Observe();
    }
    /// <summary>
    /// Polls once per frame for up to 3 s real time; the check fails on timeout or death, and the
    /// coroutine returns either way.
    /// </summary>
    static IEnumerator WaitAck(int seq, Action<bool, string> check, string label) {
        float deadline = Time.realtimeSinceStartup + 3f;
        while (Alive && !Ack(seq) && Time.realtimeSinceStartup < deadline) yield return Frame();
        check(Alive && Ack(seq), label + " processed by the real service worker");
    }
    /// <summary>
    /// Moves through normal navigation, waits up to 4 s for the authoritative position to come
    /// within 0.22 of centre, then stops, waits for the stop's ack and idles 0.15 s so the next leg
    /// starts from rest.
    /// </summary>
    static IEnumerator ReturnTo(Vector3 centre, Action<bool, string> check) {
        check(IcePcControls.MoveToWorld(centre), "Return command uses the normal player navigation entry");
        float until = Time.realtimeSinceStartup + 4f;
        while (Alive && Vector3.Distance(Authority, centre) > 0.22f && Time.realtimeSinceStartup < until) yield return Frame();
        check(Alive && Vector3.Distance(Authority, centre) <= 0.22f, "The service, not the fixture, moved back to the reachable centre");
        IcePcControls.StopMovement();
        // Read right after StopMovement, so the sequence belongs to the stop command itself.
        int seq = IceMotionProbe.LatestInput.seq;
        yield return WaitAck(seq, check, "Centre stop");
        float settle = Time.realtimeSinceStartup + 0.15f;
        while (Time.realtimeSinceStartup < settle) yield return Frame();
    }
    /// <summary>
    /// Any IEnumerator yielded by the current coroutine is pushed and run to completion before its
    /// parent resumes; every other yielded value (the null from Frame) is passed out, so each outer
    /// step is one frame.
    /// </summary>
    public static IEnumerator Verify(Action<bool, string> check, Action<string> capture = null) {
        Stack<IEnumerator> stack = new Stack<IEnumerator>();
        stack.Push(Run(check, capture));
        while (stack.Count > 0) {
            IEnumerator current = stack.Peek();
            if (!current.MoveNext()) { stack.Pop(); continue; }
            if (current.Current is IEnumerator nested) stack.Push(nested); else yield return current.Current;
        }
    }
    static IEnumerator Run(Action<bool, string> check, Action<string> capture) {
        if (!Enabled) yield break;
        // Waits up to 30 s for window focus and battle presentation; both checks are only
        // recorded, and the run continues even if they fail.
        float focusDeadline = Time.realtimeSinceStartup + 30f;
        while ((!Application.isFocused || !IcePcGame.BattlePresentationReady) && Time.realtimeSinceStartup < focusDeadline) yield return Frame();
        check(Application.isFocused && IcePcGame.BattlePresentationReady, "Motion input checks begin in the actual focused, presented player window");
        check(IcePartyGame.Guest && Alive && IcePcGame.BattlePresentationReady, "Motion test observes a presented authoritative online battle");
        Vector3 centre = Authority;
        bool found = false;
        // Searches radii 0 to 5 units, one candidate at radius 0 and eight at 45° steps otherwise,
        // nearest radius first. A candidate is accepted only if the segment to it and eight
        // 1.3-unit spokes from it are walkable, which covers the 1.2-unit test legs; e.g. radius
        // 2, d=2 gives offset (0, 0, 2).
        for (int radius = 0; radius <= 5 && !found; radius++) {
            int directions = radius == 0 ? 1 : 8;
            for (int d = 0; d < directions && !found; d++) {
                float a = d * Mathf.PI / 4f;
                Vector3 c = Authority + new Vector3(Mathf.Cos(a) * radius, 0f, Mathf.Sin(a) * radius);
                bool clear = IcePcControls.IsWorldSegmentWalkable(Authority, c);
                for (int n = 0; n < 8 && clear; n++) {
                    float na = n * Mathf.PI / 4f;
                    clear = IcePcControls.IsWorldSegmentWalkable(c, c + new Vector3(Mathf.Cos(na), 0f, Mathf.Sin(na)) * 1.3f);
                }
                if (clear) { centre = c; found = true; }
            }
        }
        check(found, "Eight-direction test has real walkable legs rather than teleporting or disabling collision");
        if (!found) yield break;
        yield return ReturnTo(centre, check);
        if (StartupEnabled) yield return VerifyStartup(centre, check, capture);
        // Each leg aims 1.2 units from the current authoritative position at d*45° and measures
        // for 0.16 s before stopping.
        for (int d = 0; d < 8; d++) {
            float a = d * Mathf.PI / 4f;
            Vector3 goal = Authority + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 1.2f;
            Vector3 before = BattlePlayers.me.posobj.transform.localPosition;
            check(IcePcControls.MoveToWorld(goal), "Native directional move " + (d * 45).ToString());
            IceMotionProbe.InputTrace trace = IceMotionProbe.LatestInput;
            float until = Time.realtimeSinceStartup + 0.16f;
            while (Alive && Time.realtimeSinceStartup < until) yield return Frame();
            float yaw = Facing;
            check(Alive && Vector3.Distance(before, BattlePlayers.me.posobj.transform.localPosition) > 0.01f, "Actual rendered displacement for direction " + (d * 45).ToString());
            // Expected yaw is 90 - d*45: d=0 (+x) expects 90°, d=2 (+z) expects 0°, d=4 (-x)
            // expects -90°, i.e. 270°. DeltaAngle handles the wrap, and the tolerance is 8°.
            check(Mathf.Abs(Mathf.DeltaAngle(yaw, 90f - d * 45f)) < 8f, "Actual renderer turns to requested direction " + (d * 45).ToString());
            // A negative firstDisplayMs means no rendered motion was traced, and that always
            // fails; the 80 ms limit applies only when the input was traced as focused.
            check(trace.firstDisplayMs >= 0d && (!trace.focused || trace.firstDisplayMs <= 80d), "Input to first rendered motion " + (d * 45).ToString() + ": " + trace.firstDisplayMs.ToString("F2") + " ms");
            IcePcControls.StopMovement();
            IceMotionProbe.InputTrace stop = IceMotionProbe.LatestInput;
            // One frame after the stop, facing must still be within 5° of the moving yaw.
            yield return Frame();
            float retained = Facing;
            check(Mathf.Abs(Mathf.DeltaAngle(yaw, retained)) < 5f, "S immediately retains facing " + (d * 45).ToString());
            int seq = stop.seq;
            yield return WaitAck(seq, check, "Directional stop " + (d * 45).ToString());
            until = Time.realtimeSinceStartup + 0.15f;
            while (Time.realtimeSinceStartup < until) yield return Frame();
            // After the stop's ack and a 0.15 s settle, the service must report no movement, and
            // facing must stay within 8° of the moving yaw.
            check(!BattlePlayers.me.animal.is_move && Mathf.Abs(Mathf.DeltaAngle(Facing, yaw)) < 8f, "Confirmed stop does not snap toward default left " + (d * 45).ToString());
            yield return ReturnTo(centre, check);
        }
        // Eight clicks alternate between +x (even d) and -x (odd d), 1.2 units each and 0.1 s
        // apart, with no stop in between, so each command replaces a path in progress; the
        // expected facing is 90° or 270°.
        for (int d = 0; d <= 7; d++) {
            float side = d % 2 == 0 ? 1f : -1f;
            Vector3 goal = Authority + new Vector3(side * 1.2f, 0f, 0f);
            check(IcePcControls.MoveToWorld(goal), "Rapid reverse click " + d.ToString());
            // Trace of the move command just issued, used for its display latency.
            IceMotionProbe.InputTrace stop = IceMotionProbe.LatestInput;
            float until = Time.realtimeSinceStartup + 0.10f;
            while (Alive && Time.realtimeSinceStartup < until) yield return Frame();
            check(Mathf.Abs(Mathf.DeltaAngle(Facing, side > 0f ? 90f : 270f)) < 8f, "Rapid reversal is shown before an old path can reappear " + d.ToString());
            check(stop.firstDisplayMs >= 0d && (!stop.focused || stop.firstDisplayMs <= 80d), "Reverse command display latency " + d.ToString() + ": " + stop.firstDisplayMs.ToString("F2") + " ms");
        }
        // A single stop ends the reversal run and must be acknowledged before the skill phase.
        IcePcControls.StopMovement();
        yield return WaitAck(IceMotionProbe.LatestInput.seq, check, "Rapid sequence final stop");
        // Waits up to 12 s for skill slot 0 to become castable.
        float readyDeadline = Time.realtimeSinceStartup + 12f;
        while (Alive && !IcePcSkillKit.CanCast(0) && Time.realtimeSinceStartup < readyDeadline) yield return Frame();
        check(IcePcSkillKit.CanCast(0), "Real equipped Q cooldown and resources permit a skill-switch test");
        // A walk is started first and one frame passes, so the cast 4 units along +x interrupts a
        // live move.
        check(IcePcControls.MoveToWorld(Authority + new Vector3(1f, 0f, 0f)), "Move before real Q uses normal input");
        yield return Frame();
        check(IcePcSkillKit.TryCastWorld(0, Authority + new Vector3(4f, 0f, 0f)), "Move to actual equipped Q uses normal skill validation");
        IceMotionProbe.InputTrace cast = IceMotionProbe.LatestInput;
        yield return WaitAck(cast.seq, check, "Q after movement");
        // Once the cast is acknowledged, local movement prediction must have ended.
        check(!IceOwnMovementPresentation.Predicting, "Whole-body Q does not keep a stale local walking path");
        check(IcePcControls.MoveToWorld(centre), "Movement after skill remains a real ordered command");
        yield return WaitAck(IceMotionProbe.LatestInput.seq, check, "Movement after Q");
        IcePcControls.StopMovement();
        yield return WaitAck(IceMotionProbe.LatestInput.seq, check, "Final stop after skill switch");
        if (capture != null) capture("motion-eight-directions");
    }
    /// <summary>
    /// Tries up to 16 headings at 22.5° steps until four cases are recorded. A heading is skipped
    /// if its segment is not walkable, it projects behind the camera or inside the screen margins
    /// (60 px at the sides, 220 at the bottom, 80 at the top), the pointer is blocked there, or
    /// another player stands within 1.2 units.
    /// </summary>
    static IEnumerator VerifyStartup(Vector3 centre, Action<bool, string> check, Action<string> capture) {
        int count = 0;
        Vector3 feedbackGoal = centre;
        for (int i = 0; i < 16 && count < 4; i++) {
            float a = i * Mathf.PI / 8f;
            Vector3 dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
            // speed()/1.2/10000 gives units per second; the target covers 0.6 s of travel plus
            // 0.6, but never less than 3.8, e.g. speed 48000 gives 4 u/s, then 3.0, clamped to
            // 3.8.
            float distance = Mathf.Max(3.8f, (float)(BattlePlayers.me.attr.speed() / 1.2 / 10000d) * 0.6f + 0.6f);
            Vector3 goal = centre + dir * distance;
            if (!IcePcControls.IsWorldSegmentWalkable(centre, goal)) continue;
            Vector3 screen = Camera.main.WorldToScreenPoint(goal);
            if (screen.z <= 0f || screen.x < 60f || screen.x > Screen.width - 60 || screen.y < 220f || screen.y > Screen.height - 80 || IcePcControls.IsPointerBlocked(screen)) continue;
            bool occupied = false;
            foreach (KeyValuePair<string, BattleAnimal> other in BattlePlayers.players) {
                if (other.Value != BattlePlayers.me && Vector3.Distance(goal, new Vector3(other.Value.animal.x / 10000f, 0f, other.Value.animal.y / 10000f)) < 1.2f) occupied = true;
            }
            if (occupied) continue;
            yield return ReturnTo(centre, check);
            // Projected again after returning, so the click matches the camera as it is now.
            screen = Camera.main.WorldToScreenPoint(goal);
            // The third and fourth recorded cases (count 2 and 3) re-click every 0.12 s during the
            // window.
            StartupCase row = new StartupCase { direction = Mathf.RoundToInt(i * 22.5f), repeatClicks = count >= 2, targetX = goal.x, targetZ = goal.z };
            startups.Add(row);
            Vector3 previous = BattlePlayers.me.posobj.transform.localPosition;
            float began = Time.realtimeSinceStartup;
            float lastAt = began;
            float nextClick = began + .12f;
            float pause = 0f;
            check(IcePcControls.TryHandleScreenClick(screen, 1), "V13 startup uses the real screen right-click entry " + count.ToString());
            // The first case's goal is kept for the later feedback screenshot.
            if (count == 0) feedbackGoal = goal;
            row.sequence = IceMotionProbe.LatestInput.seq;
            bool markerSeen = false, bounded = true, focused = true, controllable = true;
            // Samples every frame for 0.5 s, with speed taken from rendered displacement over real
            // frame time.
            while (Alive && Time.realtimeSinceStartup - began < .5f) {
                yield return Frame();
                float now = Time.realtimeSinceStartup;
                float dt = now - lastAt;
                Vector3 current = BattlePlayers.me.posobj.transform.localPosition;
                float expectedSpeed = (float)(BattlePlayers.me.attr.speed() / 1.2 / 10000d);
                float distanceStep = Vector3.Distance(previous, current);
                // The re_id / 100000 == 1 test uses integer division, so it accepts only ids from
                // 100000 to 199999.
                bool can = BattlePlayers.me.can_do() && !BattlePlayers.me._lock && !BattlePlayers.me.animal.is_jf && (BattlePlayers.me.animal.re_state == 0 || BattlePlayers.me.animal.re_id / 100000 == 1);
                float speed = dt > 0f ? distanceStep / dt : 0f;
                row.samples.Add(new StartupSample { milliseconds = (now - began) * 1000f, frameMs = dt * 1000f, distance = distanceStep, expectedSpeed = expectedSpeed, speed = speed, x = current.x, z = current.z, remaining = Vector3.Distance(current, goal), mode = IceOwnMovementPresentation.PresentationMode, appliedSequence = IcePartyGame.OwnFrame == null ? 0 : IcePartyGame.OwnFrame.movementInputSeq, focused = Application.isFocused, canMove = can, feedback = IcePcControls.MoveFeedbackVisible });
                // A frame slower than 30% of the expected speed adds its length to the running
                // pause, and a faster frame resets it; at 4 u/s the threshold is 1.2 u/s, and two
                // slow 16 ms frames make a 32 ms pause, which fails the 30 ms limit.
                if (speed < expectedSpeed * .3f) { pause += dt * 1000f; row.longestPauseMs = Mathf.Max(row.longestPauseMs, pause); }
                else pause = 0f;
                markerSeen |= IcePcControls.MoveFeedbackVisible && Vector3.Distance(IcePcControls.MoveFeedbackPoint, goal) < .2f;
                focused &= Application.isFocused; controllable &= can;
                // A step may be at most 1.3 times the expected distance for the frame plus 0.01,
                // with dt floored at 1 ms; e.g. 4 u/s and dt 0.016 allow 0.0932.
                bounded &= distanceStep <= expectedSpeed * Mathf.Max(dt, .001f) * 1.3f + .01f;
                previous = current; lastAt = now;
                if (row.repeatClicks && now >= nextClick) { check(IcePcControls.TryHandleScreenClick(Camera.main.WorldToScreenPoint(goal), 1), "V13 repeated real right-click retains continuous motion"); nextClick += .12f; }
            }
            // Requiring 20 samples in 500 ms means the window must render at about 40 fps or
            // faster.
            row.passed = Alive && row.samples.Count >= 20 && focused && controllable && bounded && markerSeen && row.longestPauseMs < 30f;
            check(markerSeen, "V13 ground-click feedback is visibly rendered at the requested destination " + count.ToString());
            check(Alive && focused && controllable && row.samples.Count >= 20, "V13 startup records an uninterrupted focused 500ms movement window " + count.ToString());
            check(bounded && row.longestPauseMs < 30f, "V13 first 500ms has no repeated quota/ACK pause " + count.ToString() + ": " + row.longestPauseMs.ToString("F2") + " ms");
            IcePcControls.StopMovement();
            yield return WaitAck(IceMotionProbe.LatestInput.seq, check, "V13 startup final stop");
            count++;
        }
        // Fewer than four cases means the 16 headings ran out of valid targets.
        check(count == 4, "V13 checks four valid real-map click paths including repeated clicks");
        yield return ReturnTo(centre, check);
        // The screenshot click comes after all measured windows, so it never affects their
        // samples.
        if (capture != null) {
            check(IcePcControls.TryHandleScreenClick(Camera.main.WorldToScreenPoint(feedbackGoal), 1), "V13 feedback screenshot uses a separate real screen right-click after all measured windows");
            yield return Frame();
            check(IcePcControls.MoveFeedbackVisible && Vector3.Distance(IcePcControls.MoveFeedbackPoint, feedbackGoal) < .2f, "V13 screenshot observes the genuine ground-click renderer at the clicked destination");
            capture("startup-right-click-feedback");
            yield return Frame();
            yield return ReturnTo(centre, check);
        }
    }
}
