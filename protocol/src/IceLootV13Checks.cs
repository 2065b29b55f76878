/*
 * Runs an end-to-end loot check through ordinary client UI when the --ice-loot-mode-v13 argument
 * is present. Verify is a coroutine. It waits for the battle view and walks to the nearest
 * published chest. It then picks the chest's first item, drops it to the ground and re-picks it,
 * reporting each step to check with a pass flag and a description. Waits poll once per frame
 * against realtimeSinceStartup deadlines, so Time.timeScale does not stretch them. Steps that
 * later code depends on end the coroutine when they fail.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

// No-asset command-line verifier. It creates no instance, toggle or helper
// action. Both the original themed drop button and its confirmation are
// reached as ordinary UI of this mode.
public static class IceLootV13Checks {
    public static bool Enabled { get { return Array.IndexOf(Environment.GetCommandLineArgs(), "--ice-loot-mode-v13") >= 0; } }
    /// <summary>
    /// Converts the position from units of 1/10000 to world X/Z, so x = 25000 becomes 2.5.
    /// </summary>
    static Vector3 Point { get { battle_unit animal = BattlePlayers.me.animal; return new Vector3(animal.x / 10000f, 0f, animal.y / 10000f); } }
    static bool Alive { get { return BattlePlayers.me != null && !BattlePlayers.me.is_die && BattlePlayers.me.animal.hp > 0; } }

    /// <summary>
    /// capture, when given, gets a checkpoint name near the chest, after the drop is published and
    /// after the re-pick.
    /// </summary>
    public static IEnumerator Verify(Action<bool, string> check, Action<string> capture = null) {
        if (!Enabled) yield break;
        var game = IceExtractionGame.Instance; float until;
        until = Time.realtimeSinceStartup + 15f; while (!IcePcGame.BattlePresentationReady && Time.realtimeSinceStartup < until) yield return null;
        check(IcePcGame.BattlePresentationReady && IcePartyGame.Guest, "Loot mode verification uses a presented ordinary network client");

        IceExtractionGame.DropVisual box = null; until = Time.realtimeSinceStartup + 12f;
        while (box == null && Time.realtimeSinceStartup < until) {
            // Wait for the nearest available chest published by the room.
            box = game.CapturePartyDrops().Where(v => v.available && v.kind == "box").OrderBy(v => Vector3.SqrMagnitude(Point - new Vector3(v.x, 0f, v.z))).FirstOrDefault();
            yield return null;
        }
        check(box != null, "This mode receives a server-authorized map chest");
        if (box == null) yield break;
        // The marker for the same victim id is logged as JSON before it is checked, so its fields
        // appear whether or not the check passes.
        var inspection = game.InspectDropMarkers().FirstOrDefault(v => v.victim == box.victim);
        UnityEngine.Debug.Log("ICE_LOOT_V13_MARKER " + (inspection == null ? "null" : JsonUtility.ToJson(inspection)));
        check(inspection != null && inspection.active && inspection.hasSprite && inspection.originalResource == "HallPanel/baoxiang", "Chest uses the original visible baoxiang sprite");
        // Send an ordinary movement request toward the chest and wait until
        // the character is close enough and a newer room snapshot arrived.
        var goal = new Vector3(box.x, 0f, box.z);
        // With the snapshot sequence recorded first, arrival can require a room update newer than
        // the move command, not only a nearby position.
        int beforeSnapshot = IcePartyClient.ActiveRoom.snapshotSeq;
        check(IcePcControls.MoveToWorld(goal), "A normal navigation command approaches the chest");
        until = Time.realtimeSinceStartup + 20f;
        while (Alive && Vector3.Distance(Point, goal) > 1.5f && Time.realtimeSinceStartup < until) yield return null;
        check(Alive && Vector3.Distance(Point, goal) <= 1.5f && IcePartyClient.ActiveRoom.snapshotSeq > beforeSnapshot, "Authoritative movement reaches the chest without fixture teleporting");
        IcePcControls.StopMovement();
        until = Time.realtimeSinceStartup + 0.25f; while (Time.realtimeSinceStartup < until) yield return null;
        if (capture != null) capture("loot-v13-near-chest");
        yield return null;
        game.Interact();
        IceExtractionGame.Container chest = null; until = Time.realtimeSinceStartup + 10f;
        while (chest == null && Time.realtimeSinceStartup < until) {
            // A container counts only once it holds at least one item, so First below cannot
            // throw.
            chest = game.data.raid.containers.FirstOrDefault(v => v.victim == box.victim && v.items.Length > 0);
            yield return null;
        }
        check(chest != null, "F searches the chest through the room service");
        if (chest == null) yield break;
        // These values are recorded so the final re-pick can be compared against them.
        var item = chest.items.First(); string uid = item.uid; int quantity = item.qty, durability = item.durability, maximum = item.maxDurability;
        until = Time.realtimeSinceStartup + 5f; bool clicked = false;
        // Click is retried each frame for up to 5 s until it returns true, which covers a button
        // that is not present yet.
        while (!clicked && Time.realtimeSinceStartup < until) { clicked = game.Click("Pick_" + uid); yield return null; }
        check(clicked, "The original themed loot button submits pickup");
        until = Time.realtimeSinceStartup + 10f; while (!game.data.raid.bag.Any(v => v.uid == uid) && Time.realtimeSinceStartup < until) yield return null;
        // Count is used rather than Any, so a duplicated uid fails the check.
        check(game.data.raid.bag.Count(v => v.uid == uid) == 1, "Exactly one picked equipment identity enters the bag");
        check(game.Click("CloseLoot"), "Loot window closes normally");

        game.ToggleBag(); yield return null;
        check(game.Click("Drop_" + uid), "This mode exposes the themed backpack drop button");
        check(game.data.raid.bag.Any(v => v.uid == uid), "Opening drop confirmation does not spend inventory");
        check(game.Click("CancelDrop"), "Cancelling the drop preserves the item");
        int drops = game.data.raid.dropsMade;
        // && short-circuits, so ConfirmDrop is clicked only when the drop button was found.
        check(game.Click("Drop_" + uid) && game.Click("ConfirmDrop"), "A confirmed drop submits one normal ownership-transfer command");
        until = Time.realtimeSinceStartup + 10f; IceExtractionGame.Container ground = null;
        while (Time.realtimeSinceStartup < until) {
            ground = game.data.raid.containers.FirstOrDefault(v => v.kind == "ground" && v.items.Any(i => i.uid == uid));
            // The wait ends only when the item is in a ground container and gone from the bag;
            // otherwise the loop yields and polls until the deadline.
            if (ground != null && !game.data.raid.bag.Any(v => v.uid == uid)) break; yield return null;
        }
        check(ground != null && !game.data.raid.bag.Any(v => v.uid == uid) && game.data.raid.dropsMade == drops + 1, "Drop moves rather than copies the exact item into one ground package");
        if (ground == null) yield break;
        // The package's victim id identifies it in the published drops after the loot window
        // closes.
        string groundVictim = ground.victim;
        game.Click("CloseLoot");
        // Keep this an ordinary bounded UI observation of the server-published
        // room; no fixture furnishes the client with the result.
        until = Time.realtimeSinceStartup + 8f;
        while (!game.CapturePartyDrops().Any(v => v.victim == groundVictim && v.available) && Time.realtimeSinceStartup < until) yield return null;
        check(game.CapturePartyDrops().Any(v => v.victim == groundVictim && v.available), "Server visibility publishes the dropped ground package");
        if (capture != null) capture("loot-v13-ground");
        yield return null;
        game.Interact();
        clicked = false; until = Time.realtimeSinceStartup + 5f;
        while (!clicked && Time.realtimeSinceStartup < until) { clicked = game.Click("Pick_" + uid); yield return null; }
        check(clicked, "Ground package can be reopened and picked through the same UI");
        until = Time.realtimeSinceStartup + 10f; while (!game.data.raid.bag.Any(v => v.uid == uid) && Time.realtimeSinceStartup < until) yield return null;
        var restored = game.data.raid.bag.Where(v => v.uid == uid).ToArray();
        // The item must return exactly once, with the quantity and durability recorded from the
        // chest.
        check(restored.Length == 1 && restored[0].qty == quantity && restored[0].durability == durability && restored[0].maxDurability == maximum, "Re-pick preserves the original UID, amount and durability exactly once");
        check(!game.data.raid.containers.SelectMany(v => v.items).Any(v => v.uid == uid), "No duplicate item remains in any shared container");
        if (capture != null) capture("loot-v13-repicked");
        yield return null;
        game.Click("CloseLoot");
    }
}
