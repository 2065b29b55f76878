/*
 * Runs a coroutine that steps the client through a file-driven check of projectiles and world
 * presentation. Each frame it re-reads projectile-fixture.json from a directory and acts on its
 * phase: "presentation" checks two health bars, "chest" checks one map box, "ready" fires one
 * numbered shot, "complete" closes out and "failed" or a non-empty error aborts. Every handled
 * step ends by writing a small ack file into the same directory, and shot results are read back
 * from the fixture file. Each phase's camera view gets five seconds to become ready, and the whole
 * run must finish within 145 seconds.
 */
using System;
using System.Collections;
using System.Linq;
using System.IO;
using UnityEngine;

public static class IceV12ControlledChecks
{
    /// <summary>
    /// Filled by JsonUtility, so field names must match the fixture's JSON keys exactly; absent
    /// keys keep default values.
    /// </summary>
    [Serializable]
    public sealed class Fixture
    {
        public string phase;
        public string ownerGuid;
        public string targetGuid;
        public string presentationHeroGuid;
        public string presentationMonsterGuid;
        public string boxId;
        public string error;
        public int sequence;
        public int tick;
        public int mapBoxes;
        public float sourceX;
        public float sourceZ;
        public float targetX;
        public float targetZ;
        public float boxX;
        public float boxZ;
        public bool expectedHit;
        public bool passed;
    }

    /// <summary>
    /// Returns null when the file cannot be read, which callers treat as "not written yet" and
    /// retry on the next frame.
    /// </summary>
    static Fixture Read(string directory)
    {
        string text, path = Path.Combine(directory, "projectile-fixture.json");
        return IceQaFiles.TryReadText(path, out text) ? JsonUtility.FromJson<Fixture>(text) : null;
    }

    /// <summary>
    /// Animal coordinates are divided by 10000 and mapped to the x/z plane: x = 25000, y = -5000
    /// gives (2.5, 0, -0.5).
    /// </summary>
    static Vector3 Point(BattleAnimal a) { return new Vector3(a.animal.x / 10000f, 0f, a.animal.y / 10000f); }

    /// <summary>
    /// The file body is always {"ok":true}; only the file name distinguishes one acknowledgement
    /// from another.
    /// </summary>
    static void Signal(string directory, string name)
    {
        IceQaFiles.WriteText(Path.Combine(directory, name + ".json"), "{\"ok\":true}");
    }

    /// <summary>
    /// Presentation and chest each run once thanks to their flags; shots are accepted only in
    /// order, each needing sequence equal to completed + 1, and a repeated or skipped sequence
    /// simply waits.
    /// </summary>
    public static IEnumerator Verify(string directory, Action<bool, string> check, Action<string> capture)
    {
        IceProjectileRegressionChecks.Begin();
        int completed = 0;
        bool presentation = false, chest = false;
        // The view deadline stays zero until a phase first starts watching its view.
        float deadline = Time.realtimeSinceStartup + 145f, viewDeadline = 0f;
        string viewKey = null;
        while (true)
        {
            if (Time.realtimeSinceStartup > deadline) throw new Exception("V12 controlled fixture timeout after " + completed + " shots");
            var f = Read(directory);
            if (f == null) { yield return null; continue; }
            if (!string.IsNullOrEmpty(f.error) || f.phase == "failed") throw new Exception("Worker V12 fixture failed: " + f.error);
            if (f.phase == "presentation" && !presentation)
            {
                var source = new Vector3(f.sourceX, 0f, f.sourceZ);
                var target = new Vector3(f.targetX, 0f, f.targetZ);
                // Watch is started only when the view key changes, so the five-second window
                // begins at the first frame of this phase and is not renewed on later frames.
                if (viewKey != "presentation") { viewKey = "presentation"; viewDeadline = Time.realtimeSinceStartup + 5f; IceV12PresentationProbe.Watch(viewKey, source, target); }
                var hero = IceV12PresentationProbe.GetBar(f.presentationHeroGuid);
                var monster = IceV12PresentationProbe.GetBar(f.presentationMonsterGuid);
                // Both bars must exist, be alive, active and rendered, and have reached the
                // fixture tick, and the view must be ready at that tick; otherwise the loop
                // retries until the view deadline.
                if (hero == null || monster == null || !hero.alive || !monster.alive || !hero.active || !monster.active || !hero.rendered || !monster.rendered || hero.tick < f.tick || monster.tick < f.tick ||
                    !IceV12PresentationProbe.ViewReady(IceV12PresentationProbe.View(viewKey), f.tick, source))
                {
                    if (Time.realtimeSinceStartup > viewDeadline)
                    {
                        IceV12PresentationProbe.SaveDiagnostic(); capture("original-enemy-monster-bars-failure");
                        yield return null;
                        throw new Exception("Original enemy/monster bars did not become visible within five seconds; see projectile-presentation-authority.json and EOF presentation views/bars diagnostic");
                    }
                    yield return null;
                    continue;
                }
                IceV12PresentationProbe.VerifyBar(f.presentationHeroGuid, check);
                IceV12PresentationProbe.VerifyBar(f.presentationMonsterGuid, check);
                // Confirms the two bars belong to a player and a monster, not two of the same
                // kind.
                check(hero.kind == "BattleAnimalPlayer" && monster.kind == "BattleAnimalMonster", "Health bar fixture includes both a real enemy hero and a real monster");
                capture("original-enemy-monster-bars");
                yield return null;
                // Setting the flag before the ack stops this block running again while the fixture
                // file still says "presentation".
                presentation = true;
                Signal(directory, "projectile-presentation-ack");
                continue;
            }
            if (f.phase == "chest" && !chest)
            {
                Vector3 source = new Vector3(f.sourceX, 0f, f.sourceZ), box = new Vector3(f.boxX, 0f, f.boxZ);
                if (viewKey != "chest") { viewKey = "chest"; viewDeadline = Time.realtimeSinceStartup + 5f; IceV12PresentationProbe.Watch(viewKey, source, box); }
                var view = IceV12PresentationProbe.View(viewKey);
                // The marker and drop are both matched to the fixture's boxId; the drop must also
                // be available.
                var inspected = view == null ? null : view.markers.FirstOrDefault(v => v.victim == f.boxId);
                var drop = view == null ? null : view.drops.FirstOrDefault(v => v.victim == f.boxId && v.available);
                if (!IceV12PresentationProbe.ViewReady(view, f.tick, source) || drop == null ||
                    inspected == null || !inspected.active || !inspected.available || !inspected.hasRenderer || !inspected.rendererVisible)
                {
                    if (Time.realtimeSinceStartup > viewDeadline)
                    {
                        IceV12PresentationProbe.SaveDiagnostic(); capture("original-map-box-failure");
                        yield return null;
                        throw new Exception("Original map box did not enter the actual rendered camera within five seconds; see EOF views/bounds diagnostic");
                    }
                    yield return null;
                    continue;
                }
                IceV12PresentationProbe.SaveDiagnostic();
                var game = IceExtractionGame.Instance;
                check(f.mapBoxes > 0, "Dedicated authority created real map boxes");
                // The drop must sit within 0.02 of the fixture box position on each axis
                // separately.
                check(drop.kind == "box" && Math.Abs(drop.x - f.boxX) < 0.02f && Math.Abs(drop.z - f.boxZ) < 0.02f,
                    "Authorized viewer drops contain the same server map box and position");
                check(inspected != null && inspected.active && inspected.available,
                    "Authenticated map box has an active world presentation");
                check(inspected.hasRenderer && inspected.rendererVisible,
                    "Original box art has a genuinely visible renderer in the player's camera");
                // Passes with a model, or with a sprite from the one named resource.
                check(inspected.hasOriginalModel || (inspected.hasSprite && inspected.originalResource == "HallPanel/baoxiang"),
                    "Box presentation uses an existing original resource, not missing artwork");
                // The game's nearest loot point must lie within 0.1 of the fixture box.
                check(Vector3.Distance(game.NearestLootPoint, new Vector3(f.boxX, 0f, f.boxZ)) < 0.1f,
                    "Nearby interaction selects the same authoritative box");
                capture("original-map-box");
                yield return null;
                chest = true;
                Signal(directory, "projectile-chest-ack");
                continue;
            }
            if (f.phase == "ready" && f.sequence == completed + 1)
            {
                var key = "shot-" + f.sequence;
                Vector3 source = new Vector3(f.sourceX, 0f, f.sourceZ), target = new Vector3(f.targetX, 0f, f.targetZ);
                if (viewKey != key) { viewKey = key; viewDeadline = Time.realtimeSinceStartup + 5f; IceV12PresentationProbe.Watch(viewKey, source, target); }
                if (!IceV12PresentationProbe.ViewReady(IceV12PresentationProbe.View(viewKey), f.tick, source))
                {
                    if (Time.realtimeSinceStartup > viewDeadline)
                    {
                        IceV12PresentationProbe.SaveDiagnostic(); capture("projectile-camera-failure");
                        yield return null;
                        throw new Exception("Shot " + f.sequence + " camera/model did not align with its authoritative fixture within five seconds; see EOF views diagnostic");
                    }
                    yield return null;
                    continue;
                }
                // Waits out the basic-attack cooldown rather than firing into a refused attack.
                if (IcePcSkillKit.BasicCooldownRemaining > 0f) { yield return null; continue; }
                BattleAnimal local = null;
                // For an expected hit, the target must be known locally, visible per the server
                // and within 0.18 of the fixture target; any failure retries next frame.
                if (f.expectedHit && (!BattlePlayers.players.TryGetValue(f.targetGuid, out local) || !IcePartyWorld.IsServerVisible(local) || Vector3.Distance(Point(local), new Vector3(f.targetX, 0f, f.targetZ)) > 0.18f)) { yield return null; continue; }
                // An expected hit attacks the target by guid; a miss attacks the world point
                // instead.
                bool attacked = f.expectedHit ? IcePcSkillKit.TryBasicAttack(f.targetGuid) : IcePcSkillKit.TryBasicAttackWorld(new Vector3(f.targetX, 0f, f.targetZ));
                check(attacked, "Single actual client attack passes the original weapon/cooldown/ammo validation: " + f.sequence);
                Signal(directory, "projectile-client-" + f.sequence);
                // The result wait has its own eight-second limit and polls the fixture file each
                // frame.
                var shotDeadline = Time.realtimeSinceStartup + 8f;
                while (true)
                {
                    var result = Read(directory);
                    if (result != null && result.phase == "failed") throw new Exception(result.error);
                    // Only a result carrying this shot's sequence ends the wait; older results are
                    // ignored.
                    if (result != null && result.phase == "result" && result.sequence == f.sequence) { check(result.passed, "Real authoritative projectile result passed for shot " + f.sequence); break; }
                    if (Time.realtimeSinceStartup > shotDeadline) throw new Exception("Actual projectile result missing for shot " + f.sequence);
                    yield return null;
                }
                completed++;
                // Captures are taken only after shots 1, 7, 13 and 19, each followed by one frame.
                if (completed == 1 || completed == 7 || completed == 13 || completed == 19) { capture("projectile-case-" + completed); yield return null; }
                Signal(directory, "projectile-ack-" + f.sequence);
            }
            else if (f.phase == "complete")
            {
                // Both one-time checks must have run before the fixture reported completion.
                check(presentation && chest, "Original health bars and map box were verified before projectile cases");
                // Exactly 21 acknowledged shots are expected; fewer or more fail this check.
                check(completed == 21, "All twenty-one actual near/medium/far/wall attacks were individually acknowledged");
                // Yields frames for 0.4 seconds before End and Finish are called.
                float evidenceFlush = Time.realtimeSinceStartup + 0.4f;
                while (Time.realtimeSinceStartup < evidenceFlush) yield return null;
                IceProjectileRegressionChecks.End(directory, "host", true);
                IceV12PresentationProbe.Finish(); break;
            }
            else yield return null;
        }
    }
}
