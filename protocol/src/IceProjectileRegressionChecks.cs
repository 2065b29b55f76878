// Bounded lifetime and GPU-culling record for presentation only. All decisions
// come from the existing battle tick, client event identities, current camera
// culling result, and pooled renderer/particle lifecycle.
public static class IceProjectileRegressionChecks {
    /// <summary>
    /// Per-projectile record; a firstVisibleSeconds of -1 means the shot was never seen on camera.
    /// </summary>
    [System.Serializable] public sealed class Shot {
        public string owner, target, objectEntityId;
        public int releaseId, effectTid, effectId, bornTick, endTick, hitCalls, hpLost;
        public int presentations, visibleFrames, trailPositionsAtSpawn;
        public float x, z, endX, endZ;
        public bool born, ended, focusedWhenVisible;
        public float firstVisibleSeconds = -1;
    }
    /// <summary>
    /// JsonUtility cannot serialize dictionaries, so shots are written as an array.
    /// </summary>
    [System.Serializable] private sealed class Report {
        public bool complete, worker; public string side; public Shot[] shots;
    }
    /// <summary>
    /// Links a spawned object to its shot, with renderers and particles cached at spawn, including
    /// inactive children.
    /// </summary>
    private sealed class Lease {
        public Shot shot; public UnityEngine.GameObject obj;
        public UnityEngine.Renderer[] renderers; public UnityEngine.ParticleSystem[] particles;
    }
    private static readonly bool Enabled = System.Array.IndexOf(
        System.Environment.GetCommandLineArgs(), "--ice-projectile-v12") >= 0;
    /// <summary>
    /// Keyed as owner:tid, the same form used by the worker callbacks and Spawned.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<string, Shot> shots =
        new System.Collections.Generic.Dictionary<string, Shot>();
    private static readonly System.Collections.Generic.List<Lease> leases =
        new System.Collections.Generic.List<Lease>();
    /// <summary>
    /// Reused for every frustum calculation to avoid a per-frame allocation.
    /// </summary>
    private static readonly UnityEngine.Plane[] planes = new UnityEngine.Plane[6];
    private static bool running;
    private static float started;

    public static void Begin() {
        if (!Enabled) return;
        shots.Clear(); leases.Clear(); started = UnityEngine.Time.realtimeSinceStartup;
        running = true;
    }
    /// <summary>
    /// An existing key returns its shot, and the release and effect arguments are then ignored.
    /// Past 2048 entries it returns null, and callers simply skip.
    /// </summary>
    private static Shot Get(string owner, int release, int tid, int effect) {
        var key = owner + ":" + tid; Shot found;
        if (shots.TryGetValue(key, out found)) return found;
        // A runaway adversarial stream cannot turn regression reporting into memory growth.
        if (shots.Count >= 2048) return null;
        found = new Shot {owner = owner, releaseId = release, effectTid = tid, effectId = effect};
        shots.Add(key, found); return found;
    }
    public static void WorkerBorn(BattleDB.battle_effect effect) {
        if (!Enabled || !running || !IceServerWorker.Active ||
            Config.get_t_skill_effect(effect.effect.id).skill_type != 1) return;
        var i = effect.effect; var s = Get(i.re_guid, i.re_tid, i.tid, i.id);
        if (s == null) return;
        s.born = true; s.bornTick = BattlePlayers.zhen;
        // Positions are fixed-point: 25000 becomes 2.5.
        s.x = i.x / 10000f; s.z = i.y / 10000f;
    }
    public static void WorkerHit(BattleDB.battle_effect effect, BattleAnimal target, int previousHp) {
        if (!Enabled || !running || !IceServerWorker.Active ||
            Config.get_t_skill_effect(effect.effect.id).skill_type != 1) return;
        var i = effect.effect; var s = Get(i.re_guid, i.re_tid, i.tid, i.id);
        if (s == null) return;
        s.hitCalls++; s.target = target.animal.guid;
        // Clamps both values at zero: 30 falling to -5 counts as 30 lost, and a rise in hp counts
        // as 0.
        s.hpLost += System.Math.Max(0, System.Math.Max(0, previousHp) - System.Math.Max(0, target.animal.hp));
    }
    public static void WorkerEnd(BattleDB.battle_effect effect) {
        if (!Enabled || !running || !IceServerWorker.Active) return;
        Shot s;
        // Only shots already created are marked ended, so no skill_type filter is needed here.
        if (!shots.TryGetValue(effect.effect.re_guid + ":" + effect.effect.tid, out s)) return;
        s.ended = true; s.endTick = BattlePlayers.zhen;
        s.endX = effect.effect.x / 10000f; s.endZ = effect.effect.y / 10000f;
    }
    public static void Spawned(string owner, int release, int tid, int effectId, UnityEngine.GameObject obj) {
        // Client-side only, and only for the local player's own skill_type 1 effects.
        if (!Enabled || !running || obj == null || IceServerWorker.Active || BattlePlayers.me == null ||
            owner != BattlePlayers.me.animal.guid ||
            Config.get_t_skill_effect(effectId).skill_type != 1) return;
        var s = Get(owner, release, tid, effectId); if (s == null) return;
        // Drops any earlier lease on the same pooled object so it is tracked once.
        Retired(obj);
        s.presentations++; s.objectEntityId = obj.GetEntityId().ToString();
        foreach (var trail in obj.GetComponentsInChildren<UnityEngine.TrailRenderer>(true))
            s.trailPositionsAtSpawn += trail.positionCount;
        leases.Add(new Lease {
            shot = s, obj = obj, renderers = obj.GetComponentsInChildren<UnityEngine.Renderer>(true),
            particles = obj.GetComponentsInChildren<UnityEngine.ParticleSystem>(true)
        });
    }
    public static void Retired(UnityEngine.GameObject obj) {
        if (!Enabled || !running) return;
        // The object casts compare references, bypassing Unity's overloaded ==, so destroyed
        // objects still match.
        for (int i = leases.Count - 1; i >= 0; i--) if ((object)leases[i].obj == (object)obj) leases.RemoveAt(i);
    }
    public static void Observe() {
        if (!Enabled || !running || IceServerWorker.Active || !BattlePlayers.start) return;
        var camera = UnityEngine.Camera.main; if (camera == null) return;
        UnityEngine.GeometryUtility.CalculateFrustumPlanes(camera, planes);
        foreach (var l in leases) {
            if (l.obj == null || !l.obj.activeInHierarchy) continue;
            foreach (var r in l.renderers) {
                // Counts a renderer only if it is enabled, active, on a camera-culled layer and
                // inside the frustum; a particle system with zero particles is skipped.
                if (r == null || !r.enabled || !r.gameObject.activeInHierarchy ||
                    (camera.cullingMask & (1 << r.gameObject.layer)) == 0 ||
                    !UnityEngine.GeometryUtility.TestPlanesAABB(planes, r.bounds)) continue;
                var ps = r.GetComponent<UnityEngine.ParticleSystem>();
                if (ps != null && ps.particleCount == 0) continue;
                l.shot.visibleFrames++;
                if (l.shot.firstVisibleSeconds < 0) {
                    l.shot.firstVisibleSeconds = UnityEngine.Time.realtimeSinceStartup - started;
                    l.shot.focusedWhenVisible = UnityEngine.Application.isFocused;
                }
                // The break limits visibleFrames to at most one increment per lease per call.
                break;
            }
        }
    }
    public static void End(string directory, string side, bool complete = true) {
        if (!Enabled || !running) return;
        // running is cleared before the path check, so a relative path throws and also stops
        // recording without writing.
        running = false;
        if (!System.IO.Path.IsPathRooted(directory))
            throw new System.ArgumentException("Projectile QA directory must be absolute");
        System.IO.Directory.CreateDirectory(directory);
        System.IO.File.WriteAllText(System.IO.Path.Combine(directory, side + "-projectiles-v12.json"),
            UnityEngine.JsonUtility.ToJson(new Report {
                complete = complete, worker = IceServerWorker.Active, side = side,
                shots = new System.Collections.Generic.List<Shot>(shots.Values).ToArray()
            }, true));
        // Leases are released here, but shots persist until the next Begin.
        leases.Clear();
    }
    public static Shot[] Snapshot() {
        if (!Enabled || !running) return new Shot[0];
        // The array is new, but it holds the same live Shot objects.
        return new System.Collections.Generic.List<Shot>(shots.Values).ToArray();
    }
}
