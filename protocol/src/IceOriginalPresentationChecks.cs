/*
 * Static checks that report whether the loading screen and enemy health bars are the original NGUI
 * widgets behaving correctly, passing each condition and its description to a caller-supplied
 * callback. VerifyLoading inspects the LoadPanel object and its bottom-anchored children.
 * VerifyBar is a coroutine: it confirms the actor is alive and visible, waits until the end of the
 * frame, then compares that actor's bar fill and screen position against values computed from the
 * actor.
 */
using UnityEngine;
using System.Collections;
using System;

public static class IceOriginalPresentationChecks
{
    public static bool LoadingVisible {
        get {
            var original = GameObject.Find("LoadPanel");
            return original != null && original.activeInHierarchy;
        }
    }

    public static void VerifyLoading(Action<bool, string> check)
    {
        var original = GameObject.Find("LoadPanel");
        check(original != null && original.activeInHierarchy, "Original LoadPanel is active during actual preparation/loading");
        check(original.GetComponent<UIPanel>() != null, "Loading uses the original NGUI panel instead of a replacement canvas");
        var bar = original.transform.Find("Anchor_bottom/pro_slider").GetComponent<UISlider>();
        var text = original.transform.Find("Anchor_bottom/des").GetComponent<UILabel>();
        var art = original.transform.Find("Anchor_bottom/am_sprite");
        check(bar != null && text != null && art != null, "Original loading progress, text and moving artwork remain present");
        check(bar.value >= 0f && bar.value <= 1f && !string.IsNullOrEmpty(text.text), "Original loading widgets contain a finite resource progress and visible status");
        check(GameObject.Find("LoadingTitle") == null && GameObject.Find("LoadingState") == null, "No opaque desktop replacement covers the original loading artwork");
    }

    public static IEnumerator VerifyBar(BattleAnimal actor, Action<bool, string> check)
    {
        check(actor != null && actor.animal.hp > 0 && !actor.is_die, "Health bar check observes a living server actor");
        check(BattleOperation.can_see(BattlePlayers.me, actor) && actor.unit.is_vis(), "Health bar subject is already legitimately visible through the original visibility rules");
        // Waits until the end of the frame so the bar reflects this frame's health and camera
        // position before it is compared.
        yield return new WaitForEndOfFrame();
        var panel = Battle.battle_panel;
        BattlePanel.xt_info info;
        check(panel != null && panel.min_pro_map_.TryGetValue(actor.animal.guid, out info), "Visible server actor has its original authored health bar");
        info = panel.min_pro_map_[actor.animal.guid];
        check(info.obj != null && info.obj.activeInHierarchy, "Visible enemy or monster health bar is enabled without an exact modulo tick");
        // Fill is expected to be hp divided by max_hp, clamped to 0..1; for example, 250 of 1000
        // gives 0.25 and must match within 0.01. Max(1, ...) keeps a zero max_hp from dividing by
        // zero.
        check(info.hp != null && Math.Abs(info.hp.value - Mathf.Clamp01(actor.animal.hp / (float)Mathf.Max(1, actor.attr.max_hp()))) < 0.01f, "Original health fill equals the latest authoritative actor health");
        var anchor = actor.objt.position;
        // The anchor is lifted 1 unit plus a height scaled by the parent's Y scale: 3 for bosses,
        // 1.5 otherwise. With a Y scale of 2, a normal actor's anchor is 1 + 1.5 × 2 = 4 units
        // above its position.
        anchor.y += 1f + (actor is BattleAnimalBoss ? 3f : 1.5f) * actor.objt.parent.localScale.y;
        var expected = LuaHelper.GetMapManager().WorldToScreenPoint(anchor);
        check(Vector3.Distance(info.objt.localPosition, expected) < 0.05f, "Original health bar follows the rendered model and final camera in the same frame");
        check(info.obj.GetComponent<UIPanel>() != null && info.objt.Find("bg/hp").GetComponent<UISprite>() != null, "Health bar retains the original NGUI prefab and sprite artwork");
    }
}
