/// <summary>
/// Drives the preparation screen through scripted button clicks and reports each outcome through
/// the supplied check callback. IcePreparationChecks.Verify runs as a coroutine: it opens the game,
/// waits for loaded data, and records the starting gold. Every later balance expectation is derived
/// from that gold and the catalog prices. After each click that reaches the service, it waits for
/// Busy to clear and then one more frame so the UI shows the new data. IcePresentationChecks.Verify
/// assumes a raid is already active. It checks that preloads, asset scans, backpack windows and
/// button registrations stay bounded across repeated refreshes.
/// </summary>
public static class IcePreparationChecks {
    /// <summary>
    /// Returns null both when no active object has this exact name and when the object lacks a
    /// Button, so callers can test presence and interactable state together.
    /// </summary>
    private static UnityEngine.UI.Button Button(string name) {
        var value = UnityEngine.GameObject.Find(name); return value == null ? null : value.GetComponent<UnityEngine.UI.Button>();
    }
    public static System.Collections.IEnumerator Verify(System.Action<bool, string> check) {
        // A missing flag is reported as a failed check, but the sequence still continues.
        check(System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "--ice-online-smoke") >= 0,
            "Preparation checks require the dedicated online QA client");
        // Open starts loading; the following loop waits until data exists and no request is in
        // flight.
        var game = IceExtractionGame.Instance; game.Open();
        while (game.data == null || game.Busy) yield return null;
        // Baseline balance: for example, gold 1000, a 300 gun and a 50 medicine give 700 after the
        // weapon and 650 after the medicine.
        var gold = game.data.gold;
        check(game.Click("StarterKit"), "Original preparation button selects the starter equipment and borrowed ammunition"); yield return null;
        check(Button("BeginExtraction") != null && !Button("BeginExtraction").interactable,
            "Unconfirmed preparation cannot start a match");
        check(game.Click("PreparationShop"), "Preparation opens the original themed equipment shop");
        // Prices come from the catalog, so the expected debits follow the configured values rather
        // than fixed numbers.
        var gunPrice = System.Linq.Enumerable.First(game.data.catalog, v => v.id == "gun_heavy").price;
        var medPrice = System.Linq.Enumerable.First(game.data.catalog, v => v.id == "med").price;
        check(game.Click("BuyEquip_gun_heavy"), "Purchase-and-equip button sends the actual weapon purchase");
        while (game.Busy) yield return null; yield return null;
        check(game.data.gold == gold - gunPrice, "Weapon purchase debits its configured gold price once");
        // First throws if the purchase added no matching item, which ends the coroutine.
        var weapon = System.Linq.Enumerable.First(game.data.inventory, v => v.id == "gun_heavy");
        // A non-interactable Equip button for this uid is taken as proof that the item is already
        // equipped.
        check(Button("Equip_" + weapon.uid) != null && !Button("Equip_" + weapon.uid).interactable,
            "Newly purchased weapon is visibly equipped instead of silently left in storage");
        // The && short-circuits, so BuyCarry is clicked only if the shop reopened.
        check(game.Click("PreparationShop") && game.Click("BuyCarry_med"), "Purchase-and-carry buys medicine and returns to preparation");
        while (game.Busy) yield return null; yield return null;
        check(game.data.gold == gold - gunPrice - medPrice, "Medicine purchase debits only the real configured cost");
        // The carried medicine is the entry that has a CarryLess button; the reserve must be a
        // different med uid, so at least two med entries are required.
        var med = System.Linq.Enumerable.First(game.data.inventory, v => v.id == "med" && Button("CarryLess_" + v.uid) != null);
        var reserveMedicine = System.Linq.Enumerable.First(game.data.inventory, v =>
            v.id == "med" && v.uid != med.uid);
        // Removes one carried medicine, then re-adds it and adds the reserve, so each uid should
        // end with count 1.
        check(game.Click("CarryLess_" + med.uid), "Carried supply quantity can be reduced from the loadout summary");
        check(game.Click("Carry_" + med.uid) && game.Click("Carry_" + reserveMedicine.uid),
            "Supply quantities can be increased from warehouse controls");
        // Filters 1, 2 and 0 are each given one frame to rebuild rows before visibility is tested.
        check(game.Click("PreparationFilter1"), "Warehouse equipment category is available"); yield return null;
        check(Button("Equip_" + weapon.uid) != null && Button("Carry_" + med.uid) == null,
            "Equipment filter shows equipment and hides supply rows");
        check(game.Click("PreparationFilter2"), "Warehouse supply category is available"); yield return null;
        check(Button("Carry_" + med.uid) != null && Button("Equip_" + weapon.uid) == null,
            "Supply filter shows quantities and hides equipment rows");
        check(game.Click("PreparationFilter0"), "Warehouse can return to all inventory"); yield return null;
        var warehouse = UnityEngine.GameObject.Find("Warehouse");
        var scroll = System.Linq.Enumerable.First(warehouse.GetComponentsInChildren<UnityEngine.UI.ScrollRect>());
        // Content taller than the viewport is required for the wheel test below to move anything.
        check(scroll.vertical && scroll.content.rect.height > scroll.viewport.rect.height,
            "Warehouse retains an actual vertically scrollable list");
        // A synthetic wheel event with a negative y delta scrolls down from the top, where the
        // vertical normalized position is 1.
        scroll.OnScroll(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) {
            scrollDelta = new UnityEngine.Vector2(0, -3)
        }); yield return null;
        check(scroll.verticalNormalizedPosition < .99f,
            "Mouse-wheel event scrolls the real warehouse content");
        check(game.Click("ConfirmPreparation"), "Preparation confirmation reaches the service");
        while (game.Busy) yield return null; yield return null;
        // Requires seven equipment entries and the purchased weapon uid in the slot with that
        // literal name, not marked as a loan.
        check(game.data.preparation != null && game.data.preparation.equipment.Length == 7 &&
              System.Linq.Enumerable.Any(game.data.preparation.equipment, v => v.uid == weapon.uid && v.slot == "武器" && !v.loan),
            "Confirmed server plan contains seven slots and the purchased weapon identity");
        check(System.Linq.Enumerable.Any(game.data.preparation.supplies, v =>
                  v.uid == med.uid && v.count == 1) &&
              System.Linq.Enumerable.Any(game.data.preparation.supplies, v =>
                  v.uid == reserveMedicine.uid && v.count == 1),
            "Confirmed server supply quantity matches the two carried medicines");
        check(Button("BeginExtraction").interactable, "Only the confirmed complete loadout enables start");
        // Editing supplies after confirmation should invalidate it; the following frame lets the
        // button state update.
        check(game.Click("CarryLess_" + med.uid),
            "Changing supplies after confirmation updates the visible plan");
        yield return null;
        check(!Button("BeginExtraction").interactable,
            "A changed loadout requires confirmation again");
        // Restores the carried count and reconfirms without buying anything.
        check(game.Click("Carry_" + med.uid) && game.Click("ConfirmPreparation"),
            "The changed plan can be reconfirmed without another purchase");
        while (game.Busy) yield return null;
        yield return null;
        // Gold must equal the earlier post-purchase figure, which shows reconfirmation caused no
        // second debit.
        check(game.data.gold == gold - gunPrice - medPrice &&
              System.Linq.Enumerable.Any(game.data.preparation.supplies, v =>
                  v.uid == med.uid && v.count == 1) &&
              System.Linq.Enumerable.Any(game.data.preparation.supplies, v =>
                  v.uid == reserveMedicine.uid && v.count == 1),
            "Reconfirmation preserves balance and the final supply count");
    }
}
public static class IcePresentationChecks {
    /// <summary>
    /// capture, when given, is called with a label once, during the first backpack cycle.
    /// </summary>
    public static System.Collections.IEnumerator Verify(System.Action<bool, string> check,
        System.Action<string> capture = null) {
        // Without the flag this coroutine ends silently, unlike the preparation checks.
        if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "--ice-online-smoke") < 0) yield break;
        var game = IceExtractionGame.Instance;
        check(game != null && game.data != null && game.data.raid != null &&
              game.data.raid.status == "active",
            "Presentation lifetime checks use a real active service raid");
        check(IceBattlePrewarm.Complete && IceBattlePrewarm.ObjectCount >= 54 && IceBattlePrewarm.ResourceCount >= 13,
            "Original battle effects finished their bounded preload before playable entry");
        check(LuaHelper.GetResManager().PooledEffectCount <= 256,
            "Effect retention obeys the bounded pool budget");
        // Waits up to 10 real seconds for a pending refresh, then throws.
        var deadline = UnityEngine.Time.realtimeSinceStartup + 10;
        while (IcePcGraphics.AssetRefreshPending) {
            if (UnityEngine.Time.realtimeSinceStartup > deadline) throw new System.Exception("Scene asset refresh never completed");
            yield return null;
        }
        // Five refresh calls plus six frames must leave the scan counter unchanged.
        var assetScans = IcePcGraphics.AssetScanCount;
        for (int i = 0; i < 5; i++) IcePcGraphics.RefreshScene();
        for (int i = 0; i < 6; i++) yield return null;
        check(!IcePcGraphics.AssetRefreshPending && assetScans == IcePcGraphics.AssetScanCount,
            "Repeated scene presentation refreshes do not rescan all texture and font assets");
        // Baseline for confirming that every cycle releases its registrations.
        var registeredBefore = game.RegisteredButtonCount;
        // Three open/close cycles, so any leak would accumulate visibly.
        for (int i = 0; i < 3; i++) {
            game.ToggleBag(); yield return null;
            var window = UnityEngine.GameObject.Find("LootWindow");
            check(window != null, "Opening the live backpack creates one original styled window");
            var scroll = window.GetComponentInChildren<UnityEngine.UI.ScrollRect>();
            check(scroll != null && scroll.vertical, "Live backpack retains its real scroll control");
            // Entity ids taken now are compared after 18 frames; the same ids and an unchanged
            // LootBuildCount mean the window was never rebuilt.
            var first = window.GetEntityId();
            var firstScroll = scroll.GetEntityId();
            var builds = game.LootBuildCount;
            var registered = game.RegisteredButtonCount;
            for (int frame = 0; frame < 18; frame++) yield return null;
            window = UnityEngine.GameObject.Find("LootWindow");
            check(window != null && window.GetEntityId() == first &&
                  window.GetComponentInChildren<UnityEngine.UI.ScrollRect>().GetEntityId() == firstScroll &&
                  game.LootBuildCount == builds,
                "Live service snapshots preserve backpack and scroll widget identities");
            check(game.RegisteredButtonCount == registered,
                "Unchanged inventory snapshots do not accumulate button registrations");
            if (i == 0 && capture != null) { capture("presentation-backpack"); yield return null; }
            check(game.Click("CloseLoot"), "Backpack closes through its actual button");
            yield return null;
            // After closing, the registration count must return to the pre-loop baseline.
            check(UnityEngine.GameObject.Find("LootWindow") == null && game.RegisteredButtonCount == registeredBefore,
                "Closing the backpack releases its window and all registered row actions");
        }
    }
}
