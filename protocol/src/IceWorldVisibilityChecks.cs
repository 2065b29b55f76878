/*
 * Checks, through a check callback, that the worker's per-team world frames leave out far or
 * concealed opponents and leak no hidden details, and that guests keep no state for hidden actors.
 * VerifyWorker builds the frames for the active room and decodes each frame's embedded protobuf
 * battle state. It compares that state with the live players, then runs fixed map-geometry checks
 * in VerifyDropGeometry. VerifyGuest is the guest-side counterpart.
 */
using System;
using System.IO;
using System.Linq;
using protocol.game;
using UnityEngine;

public static class IceWorldVisibilityChecks {
    public static void VerifyWorker(Action<bool, string> check) {
        check(IceServerWorker.Active, "Visibility wire check runs on the authoritative worker");
        var room = IcePartyClient.ActiveRoom;
        var frames = IcePartyWorld.CaptureForRoom(null);
        // One frame per distinct camp among the room members.
        check(frames.Length == room.members.Select(v => v.camp).Distinct().Count(), "Exactly one privacy frame is built per actual team");
        // Flattened frame guids, sorted, must equal the sorted member guids, so no viewer is
        // missing or duplicated.
        check(frames.SelectMany(v => v.guids).OrderBy(v => v).SequenceEqual(room.members.Select(v => v.guid).OrderBy(v => v)), "Each authenticated viewer has exactly one frame");
        int concealedCount = 0;
        foreach (var part in frames) {
            var frame = JsonUtility.FromJson<IcePartyWorld.Frame>(part.world);
            check(frame != null && frame.visibilityFiltered, "Online world explicitly carries server visibility");
            msg_battle_state full;
            // The battle field holds a base64-encoded protobuf msg_battle_state.
            using (var stream = new MemoryStream(Convert.FromBase64String(frame.battle))) full = ProtoBuf.Serializer.Deserialize<msg_battle_state>(stream);
            // Wire actors are keyed by guid string. ToDictionary throws if a guid repeats across
            // players, monsters and boss.
            var wireActors = full.players.Select(v => v.unit).Concat(full.monsters.Select(v => v.unit)).Concat(full.boss.Select(v => v.unit)).ToDictionary(v => v.guid.ToString(), v => v);
            // The frame's camp is taken from its first viewer.
            int camp = room.members.First(v => v.guid == part.guids[0]).camp;
            // Only living, non-extracted teammates with an active position object count as
            // observers.
            var teammates = BattlePlayers.players_list.Where(v => v.animal.camp == camp && !v.is_die && v.animal.hp > 0 &&
                !IceBotTactics.IsExtracted(v) && v.posobj != null && v.posobj.activeSelf).ToArray();
            foreach (var actor in BattlePlayers.players.Values) {
                if (actor is BattleAnimalPlayer && actor.animal.camp == camp) {
                    check(wireActors.ContainsKey(actor.animal.guid), "Own party remains represented for control or spectating");
                    continue;
                }
                // Coordinates are subtracted as long so the difference can't overflow int, then
                // scaled down by 10000. The actor is far when it lies outside every observer's
                // view.
                bool far = teammates.All(v => !IcePartyWorld.IsPointInOriginalView((actor.animal.x - (long)v.animal.x) / 10000.0, (actor.animal.y - (long)v.animal.y) / 10000.0));
                // An actor is concealed when it is invisible, or when it has a nonzero cao that no
                // teammate shares.
                bool concealed = actor.attr.is_yinshen() || (actor.cao > 0 && teammates.All(v => v.cao != actor.cao));
                if (!far && !concealed) continue;
                concealedCount++;
                var visual = frame.actors.FirstOrDefault(v => v.guid == actor.animal.guid);
                // Such actors may appear on the wire only with an opaque visual entry.
                check(!wireActors.ContainsKey(actor.animal.guid) || (visual != null && visual.opaque),
                    "Far or concealed opponents never transmit live actor state");
            }
            foreach (var visual in frame.actors.Where(v => v.opaque)) {
                var wire = wireActors[visual.guid];
                // Opaque entries must be inactive and dead, with every position, target, path and
                // hp field zero.
                check(!visual.active && visual.dead && wire.x == 0 && wire.y == 0 && wire.re_x == 0 && wire.re_y == 0 &&
                    wire.jf_sx == 0 && wire.jf_sy == 0 && wire.jf_xx == 0 && wire.jf_yy == 0 &&
                    wire.nextPoint_x == 0 && wire.nextPoint_y == 0 && wire.hp == 0,
                    "Opaque projectile owners contain no actual position, target, path or HP");
            }
            foreach (var effect in full.effects) {
                // Each effect's start and end fields must equal its current point, and it must
                // list no hit guids.
                check(effect.sx == effect.x && effect.sy == effect.y && effect.xx == effect.x && effect.yy == effect.y && effect.hit_guids.Count == 0,
                    "Visible projectiles do not disclose launch points or hidden victims");
            }
            foreach (var drop in part.drops) {
                check(teammates.Any(v => IcePartyWorld.IsPointInOriginalView(drop.x - v.animal.x / 10000.0, drop.z - v.animal.y / 10000.0)),
                    "Loot markers remain within the team's original camera envelope");
            }
        }
        // Fails when the scene had nothing to hide, so the checks in the loop above are never
        // empty.
        check(concealedCount > 0, "Real scene contains concealed or distant opponents for privacy coverage");
        VerifyDropGeometry(check);
    }
    static void VerifyDropGeometry(Action<bool, string> check) {
        // Fixed world points on the loaded map; the grid calls take the same points times 10000,
        // so 9.6875 becomes 96875.
        var player = new Vector3(9.6875f, 0, 4.9583f);
        var nearbyCorner = new Vector3(9.7832f, 0, 5.1893f);
        var blockedPoint = new Vector3(8.3541f, 0, 5.8541f);
        check(BattleGrid.can_move(96875L, 49583L) && !BattleGrid.can_effect_move(96875, 49583),
            "Original map fixture is walkable but outside the projectile mesh");
        check(IcePcControls.IsWorldSegmentWalkable(nearbyCorner, player) && !IcePcControls.IsWorldProjectileSegmentClear(nearbyCorner, player),
            "Nearby real-map ground reproduces projectile-only visibility failure");
        check(IcePartyWorld.IsDropPointVisible(nearbyCorner, player, 60000), "Nearby loot on walkable-only ground remains visible");
        check(IcePartyWorld.IsDropPointVisible(player, player, 60000), "Standing on walkable-only loot does not hide it");
        // A drop 30 units away stays hidden even with the larger 120000 argument.
        check(!IcePartyWorld.IsDropPointVisible(player + new Vector3(30, 0, 0), player, 120000),
            "Ground loot beyond the original camera envelope remains filtered");
        var blockedWalkable = BattleGrid.can_move(83541L, 58541L);
        var blockedProjectile = IcePcControls.IsWorldProjectileSegmentClear(player, blockedPoint);
        var blockedSegmentWalkable = IcePcControls.IsWorldSegmentWalkable(player, blockedPoint);
        check(blockedWalkable && !blockedProjectile && !blockedSegmentWalkable,
            "Second real ground point lies behind an obstacle blocking both meshes");
        check(IcePartyWorld.IsDropPointVisible(player, blockedPoint, 60000),
            "Original camera view is not cut off by projectile or navigation collision walls");
        check(IcePartyWorld.IsPointInOriginalView(11, 10), "Original far corner remains visible outside the former AI-radius crop");
    }
    public static void VerifyGuest(Action<bool, string> check) {
        check(IcePartyGame.Guest && IcePartyWorld.HasServerVisibility, "Guest uses the selected server visibility frame");
        // Opponents the server frame does not show must be dead, at zero hp, at the origin, and
        // not rendered.
        foreach (var actor in BattlePlayers.players.Values.Where(v => v.animal.camp != IceLocalModes.PlayerCamp &&
            !IcePartyWorld.IsServerVisible(v)))
            check(actor.is_die && actor.animal.hp == 0 && actor.animal.x == 0 && actor.animal.y == 0 &&
                (actor.posobj == null || !actor.posobj.activeSelf), "Hidden guest actors retain no targetable state or rendered old position");
    }
    static long Distance(int x, int y, int xx, int yy) {
        long dx = x - (long)xx, dy = y - (long)yy; return dx * dx + dy * dy;
    }
}
