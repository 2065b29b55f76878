/*
 * Runs the raid frame by frame and places the map supply boxes before the raid starts. Update
 * first pumps pending work, then branches by role. The server worker and spectators only refresh
 * the world and bots. Party guests read keys and pass actions to the party client. The local or
 * host player gets the full loop: death and timeout checks, periodic checkpoints, a timed heal and
 * an eight-second evacuation. PrepareMapBoxPlacements moves each requested box to a spaced,
 * reachable point near the spawn, and CreateWorld refuses to build boxes unless that step
 * succeeded.
 */
using System.Collections.Generic;
using System.Linq;

public sealed partial class IceExtractionGame : UnityEngine.MonoBehaviour {
	private void Update() {
		// Without the canvas root nothing runs, not even Pump, so queued requests wait until it
		// exists.
		if (canvasRoot == null) return;
		Pump(); PollSettlementRecovery(); UpdateLeave();
		entry.SetActive(false);
		// The notice shows only until noticeUntil; after that the toast is cleared every frame.
		if (toast != null) toast.text = UnityEngine.Time.unscaledTime < noticeUntil ? notice : "";
		if (!ModeActive) return;
		ReconcileGroundDrops(); UpdatePendingDrop();
		// The server worker only mirrors the world and drives bots; it does no local input,
		// healing or evacuation.
		if (IceServerWorker.Active) {
			RefreshSpectatorWorld();
			if(ActiveRaid)UpdateBots();
			return;
		}
		if (IcePartyGame.IsSpectatingHost) {
			RefreshSpectatorWorld();
			if(ActiveRaid)UpdateBots();
			// Spectators also hide markers whose drop has no loot and turn each marker to face the
			// main camera.
			foreach(Drop drop in drops) if(drop.marker!=null){drop.marker.SetActive(HasLoot(drop));if(UnityEngine.Camera.main!=null)drop.marker.transform.rotation=UnityEngine.Camera.main.transform.rotation;}
			return;
		}
		// The ready request is sent once, guarded by readyRequested. It applies only outside a
		// party room, in battle, and while the raid is still "reserved".
		if (IcePartyClient.ActiveRoom == null && IcePcGame.InBattle && data != null && data.raid != null && data.raid.status == "reserved" && !readyRequested) {
			readyRequested = true;
			// The player's position at this moment becomes both the box-placement origin and the
			// evacuation point, so the player evacuates where they spawned.
			startPoint = PlayerPoint(); evacPoint = startPoint;
			// Box placements are checked before the ready request; if any box cannot be placed,
			// the raid ends as load_failure and ready is never sent.
			if(!PrepareMapBoxPlacements()){Tell(IceLocalization.T("地图补给点暂时无法安全布置，携带物将返还。"));Finish("load_failure",null);return;}
			Enqueue(RaidRequest("ready"), () => {
				// The ready callback sets the baseline HP and sets both armor ticks to the current
				// BattlePlayers.zhen value. This happens before the world and HUD are built, so
				// the first damage check compares against live HP.
				hpBefore = BattlePlayers.me.animal.hp;
				armorRegenTick = BattlePlayers.zhen; armorInjuredTick = armorRegenTick; armorRegenFraction = 0f;
				CreateWorld(); BuildHud();
				UnityEngine.Debug.Log("ICE_EXTRACTION_BATTLE_READY");
			}, false);
		}
		if (!ActiveRaid) return;
		if (BattlePlayers.me == null) return;
		// Guests only pass input to the party client and refresh visuals. Death, checkpoints,
		// healing and evacuation are decided elsewhere for them.
		if (IcePartyGame.Guest) {
			if(!IcePcGame.Automation && !Battle.isPause && !IceSettlementPresentation.Visible) {
				if(UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Alpha1))Heal();
				if(UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.B))ToggleBag();
				if(UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.P))OpenSupplyShop();
				if(UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.F))Interact();
			}
			UpdateHud();
			foreach(Drop drop in drops) if(drop.marker!=null&&UnityEngine.Camera.main!=null)drop.marker.transform.rotation=UnityEngine.Camera.main.transform.rotation;
			if(evacMarker!=null&&UnityEngine.Camera.main!=null)evacMarker.transform.rotation=UnityEngine.Camera.main.transform.rotation;
			return;
		}
		UpdateBots();
		// On death, heal and armor regeneration state is reset. Only extraction raids finish with
		// "death"; other raids simply stop processing here.
		if (BattlePlayers.me.is_die || BattlePlayers.me.animal.hp <= 0) {
			healing = false;
			armorRegenFraction = 0f;
			armorRegenTick = BattlePlayers.zhen;
			armorInjuredTick = armorRegenTick;
			if(IsExtractionRaid)Finish("death",null);
			return;
		}
		// When the battle ends on its own, an extraction raid is recorded as a timeout.
		if (Battle.is_end) { if(IsExtractionRaid)Finish("timeout",null); return; }
		// This check runs at most every 3 unscaled seconds while not Busy. A checkpoint is sent
		// only if a local counter (ammo, meds, hits or casts) differs from the raid record.
		if (UnityEngine.Time.unscaledTime >= checkpointAt && !Busy) {
			checkpointAt = UnityEngine.Time.unscaledTime + 3f;
			if (localAmmo != data.raid.ammoSpent || localMed != data.raid.medSpent || localHits != data.raid.hits || localCasts != data.raid.casts) Checkpoint();
		}
		var point = PlayerPoint();
		// Any HP drop since last frame cancels both healing and evacuation. hpBefore is then
		// updated every frame, so only new damage counts.
		if(BattlePlayers.me.animal.hp<hpBefore){healing=false;CancelEvac();} hpBefore=BattlePlayers.me.animal.hp;
		UpdateArmorRegeneration();
		// A heal in progress is abandoned if the player drifts more than 0.25 units from where it
		// started, or the game is paused.
		if (healing && (UnityEngine.Vector3.Distance(point, healPoint) > 0.25f || Battle.isPause)) healing = false;
		if (healing && UnityEngine.Time.unscaledTime >= healAt) {
			// After the 2-second channel, one med is used and a quarter of max HP is restored,
			// capped at max. For example, max 400 and hp 350 gives min(400, 450) = 400. Medicine
			// then has a 15-second cooldown.
			healing = false; Consume(data.raid.bag,"med",1); localMed++; BattlePlayers.me.set_hp(System.Math.Min(BattlePlayers.me.attr.max_hp(), BattlePlayers.me.animal.hp + BattlePlayers.me.attr.max_hp() / 4), true); medReadyAt = UnityEngine.Time.unscaledTime + 15f; Tell(IceLocalization.T("使用暖心药剂，恢复25%最大生命。"));
		}
		// Evacuation is cancelled by leaving the 2-unit evac radius, moving more than 0.25 units
		// from the evac start point, or pausing.
		if (evacAt > 0f && (UnityEngine.Vector3.Distance(point,evacPoint)>2f||UnityEngine.Vector3.Distance(point,evacStartPoint)>0.25f||Battle.isPause)) CancelEvac();
		// Staying still for 8 unscaled seconds after evacAt was set completes the raid as a
		// success.
		if (evacAt > 0f && UnityEngine.Time.unscaledTime - evacAt >= 8f) Finish("success",null);
		if(!IcePcGame.Automation&&!Battle.isPause&&!IceSettlementPresentation.Visible) {
			if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Alpha1)) Heal();
			if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.B)) ToggleBag();
			if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.P)) OpenSupplyShop();
			if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.F)) Interact();
		}
		UpdateHud();
		foreach (Drop drop in drops) if (drop.marker != null) { drop.marker.SetActive(HasLoot(drop)); if (UnityEngine.Camera.main != null) drop.marker.transform.rotation = UnityEngine.Camera.main.transform.rotation; }
		if (evacMarker != null && UnityEngine.Camera.main != null) evacMarker.transform.rotation = UnityEngine.Camera.main.transform.rotation;
	}
	/// <summary>
	/// Converts engine integer coordinates to world units by dividing by 10000; for example, x =
	/// 125000 becomes 12.5. Returns the origin when there is no local player.
	/// </summary>
	private UnityEngine.Vector3 PlayerPoint() { return BattlePlayers.me==null?UnityEngine.Vector3.zero:new UnityEngine.Vector3(BattlePlayers.me.animal.x/10000f,0f,BattlePlayers.me.animal.y/10000f); }
	/// <summary>
	/// Counts bag cells. An item with a slot takes one cell per unit. Other items are merged by id
	/// plus loan and packed into stacks using a rounded-up division; for example, 7 units with
	/// stack 5 gives (7+4)/5 = 2 cells.
	/// </summary>
	private int BagCells() {
		var stacks=new System.Collections.Generic.Dictionary<string,int>(); var cells=0;
		foreach(var item in data.raid.bag.Where(v=>v.qty>0)) {
			if(!string.IsNullOrEmpty(Def(item.id).slot))cells+=item.qty;else {var key=item.id+item.loan;stacks[key]=stacks.ContainsKey(key)?stacks[key]+item.qty:item.qty;}
		}
		// The stack size comes from the first bag entry with a matching id+loan key.
		foreach(var pair in stacks) {var item=data.raid.bag.First(v=>v.id+v.loan==pair.Key);cells+=(pair.Value+Def(item.id).stack-1)/Def(item.id).stack;}
		return cells;
	}
	public void Heal() {
		if (!ActiveRaid || healing || Blocking) return;
		if (IcePartyGame.Guest) {
			// A guest's heal timers come from party state and are checked here. The remaining
			// cooldown is shown rounded up to whole seconds.
			if (UnityEngine.Time.unscaledTime < partyHealUntil) { Tell(IceLocalization.T("正在使用药品，请保持不动。")); return; }
			if (UnityEngine.Time.unscaledTime < partyMedicineReadyAt) { Tell(IceLocalization.T("药品冷却中，还需") + UnityEngine.Mathf.CeilToInt(partyMedicineReadyAt - UnityEngine.Time.unscaledTime) + IceLocalization.T("秒。")); return; }
			if (Count(data.raid.bag, "med") == 0) { Tell(IceLocalization.T("随身包没有药品。")); return; }
			if (BattlePlayers.me.animal.hp >= BattlePlayers.me.attr.max_hp()) { Tell(IceLocalization.T("生命已满。")); return; }
			IcePartyClient.SendCommand(new IcePartyClient.Command { kind = "medicine" });
			return;
		}
		if (Count(data.raid.bag, "med") == 0) { Tell(IceLocalization.T("随身包没有药品。")); return; }
		if (BattlePlayers.me.animal.hp >= BattlePlayers.me.attr.max_hp()) { Tell(IceLocalization.T("生命已满。")); return; }
		if (UnityEngine.Time.unscaledTime < medReadyAt) { Tell(IceLocalization.T("药品冷却中。")); return; }
		// Movement is stopped because drifting 0.25 units from healPoint would cancel the heal in
		// Update.
		IcePcControls.StopMovement();
		CancelEvac();
		// Resetting hpBefore means only damage taken after this point interrupts the heal.
		hpBefore = BattlePlayers.me.animal.hp;
		healPoint = PlayerPoint();
		healAt = UnityEngine.Time.unscaledTime + 2f;
		healing = true;
	}
	private void CancelEvac() {
		// An evacAt of zero or less means no evacuation is running. Guests never own the timer.
		if (IcePartyGame.Guest || evacAt <= 0f) return;
		evacAt = 0f;
		// The server is told about the cancel only for extraction raids that have raid data.
		if (IsExtractionRaid && data != null && data.raid != null) Enqueue(RaidRequest("evac_cancel"), null, false);
	}
	public void Extract() {
		if (!ActiveRaid || !IsExtractionRaid || Busy || Blocking || evacAt > 0f) return;
		if (IcePartyGame.Guest) { IcePartyClient.SendCommand(new IcePartyClient.Command { kind = "extract" }); return; }
		if (UnityEngine.Vector3.Distance(PlayerPoint(), evacPoint) > 2f) { Tell(IceLocalization.T("请先移动到冰门撤离点附近。")); return; }
		// The evacuation point opens only after 120 seconds of elapsed raid time.
		if (elapsed < 120f) { Tell(IceLocalization.T("撤离点在开局2分钟后开放。")); return; }
		healing = false;
		IcePcControls.StopMovement();
		evacStartPoint = PlayerPoint();
		// Checkpoint is called before evac_start is queued. evacAt is set only when the request's
		// callback runs, so the 8-second countdown starts then, not now.
		Checkpoint();
		Enqueue(RaidRequest("evac_start"), () => { evacAt = UnityEngine.Time.unscaledTime; }, false);
	}
	private bool HasLoot(Drop drop) {
		// Guests see only drops listed in visiblePartyDrops.
		if (IcePartyGame.Guest && !visiblePartyDrops.Contains(drop.victim)) return false;
		Container container = data != null && WorldRaid != null && WorldRaid.containers != null ? WorldRaid.containers.FirstOrDefault(v => v.victim == drop.victim) : null;
		if (container != null) return (container.items ?? new Item[0]).Any(v => v.qty > 0);
		// A drop with no matching container counts as lootable only if it is a map box; ground
		// drops need a container with stock.
		return drop.kind == "box";
	}
	/// <summary>
	/// Turns each valid "ground" container in the world raid into a drop. Containers with no
	/// victim, non-finite coordinates, or coordinates beyond 1000 units on either axis are skipped.
	/// </summary>
	private void ReconcileGroundDrops() {
		if (IcePartyGame.Guest || WorldRaid == null) return;
		foreach (Container container in WorldRaid.containers ?? new Container[0]) {
			if (container == null || container.kind != "ground" || string.IsNullOrEmpty(container.victim)) continue;
			if (float.IsNaN(container.x) || float.IsNaN(container.z) || float.IsInfinity(container.x) || float.IsInfinity(container.z)) continue;
			if (System.Math.Abs(container.x) > 1000f || System.Math.Abs(container.z) > 1000f) continue;
			AddDrop(container.victim, "ground", new UnityEngine.Vector3(container.x, 0f, container.z));
			Drop drop = drops.First(v => v.victim == container.victim);
			// The marker is shown only while the container holds an item with positive quantity.
			if (drop.marker != null) drop.marker.SetActive((container.items ?? new Item[0]).Any(v => v.qty > 0));
		}
	}
	private void UpdatePendingDrop() {
		if (string.IsNullOrEmpty(pendingDropUid)) return;
		if (data == null || data.raid == null) { pendingDropUid = ""; return; }
		// A drop is confirmed when dropsMade has passed the recorded sequence and the bag no
		// longer holds the item's uid with positive quantity. Otherwise it gives up after 8
		// seconds, and either way pendingDropUid is cleared.
		if (data.raid.dropsMade > pendingDropSequence && !data.raid.bag.Any(v => v.uid == pendingDropUid && v.qty > 0)) {
			pendingDropUid = "";
			Tell(IceLocalization.T("物资已放到脚边，附近玩家可以拾取。"));
			if (lootOpen) DrawLoot();
		} else if (UnityEngine.Time.unscaledTime - pendingDropAt > 8f) {
			pendingDropUid = "";
			Tell(IceLocalization.T("尚未确认丢弃，请检查背包和地面物资后重试。"));
			if (lootOpen) DrawLoot();
		}
	}
	private Drop NearbyDrop() {
		var point = PlayerPoint();
		Drop nearest = null;
		// 6.25 is 2.5 squared, so only lootable drops within 2.5 units count, compared by squared
		// distance.
		float best = 6.25f;
		foreach (Drop drop in drops) {
			float distance = (point - drop.point).sqrMagnitude;
			if (distance <= best && HasLoot(drop)) { nearest = drop; best = distance; }
		}
		return nearest;
	}
	public UnityEngine.Vector3 NearestLootPoint {
		get {
			Drop drop = drops.Where(HasLoot).OrderBy(v => UnityEngine.Vector3.Distance(PlayerPoint(), v.point)).FirstOrDefault();
			// If there is no lootable drop, the player's own position is returned.
			return drop == null ? PlayerPoint() : drop.point;
		}
	}
	public UnityEngine.Vector3 ExtractionPoint { get { return evacPoint; } }
	public MapBoxPlacement[] InspectMapBoxes() {
		return drops.Where(v => v.kind == "box").Select(v => new MapBoxPlacement { id = v.victim, point = v.point }).ToArray();
	}
	private static bool PlacementWalkable(UnityEngine.Vector3 p) {
		// A point is walkable only if its coordinates are finite and BattleGrid.can_move accepts
		// it after scaling by 10000 and rounding.
		return !float.IsNaN(p.x) && !float.IsNaN(p.z) && !float.IsInfinity(p.x) && !float.IsInfinity(p.z) && BattleGrid.can_move(UnityEngine.Mathf.RoundToInt(p.x * 10000f), UnityEngine.Mathf.RoundToInt(p.z * 10000f));
	}
	private static UnityEngine.Vector3 NavPoint(Vector2i p) { return new UnityEngine.Vector3(p.x / 10000f, 0f, p.y / 10000f); }
	private static bool TriangleContains(NavTriangle t, UnityEngine.Vector3 p) {
		if (t == null || ReferenceEquals(t.PointA, null) || ReferenceEquals(t.PointB, null) || ReferenceEquals(t.PointC, null)) return false;
		// The test runs in engine integer space, using the same rounding as PlacementWalkable.
		double x = System.Math.Round(p.x * 10000f);
		double y = System.Math.Round(p.z * 10000f);
		double ab = (t.PointB.x - t.PointA.x) * (y - t.PointA.y) - (t.PointB.y - t.PointA.y) * (x - t.PointA.x);
		double bc = (t.PointC.x - t.PointB.x) * (y - t.PointB.y) - (t.PointC.y - t.PointB.y) * (x - t.PointB.x);
		double ca = (t.PointA.x - t.PointC.x) * (y - t.PointC.y) - (t.PointA.y - t.PointC.y) * (x - t.PointC.x);
		// The three cross products sum to twice the signed area. Near-zero sums reject degenerate
		// triangles. Points exactly on an edge count as inside, whatever the winding.
		return System.Math.Abs(ab + bc + ca) > 0.1 && (ab >= 0d && bc >= 0d && ca >= 0d || ab <= 0d && bc <= 0d && ca <= 0d);
	}
	/// <summary>
	/// Packs x into the high 32 bits and y, read as unsigned, into the low bits. For example, (1,
	/// -1) becomes 0x1FFFFFFFF, so negative offsets do not collide.
	/// </summary>
	private static long PlacementGridKey(int x, int y) { return (long)x << 32 ^ (uint)y; }
	private static bool PlacementSegment(UnityEngine.Vector3 a, UnityEngine.Vector3 b) {
		// The segment is sampled every 0.2 units, excluding the start; for example, a distance of
		// 0.5 gives ceil(2.5) = 3 samples.
		int steps = System.Math.Max(1, UnityEngine.Mathf.CeilToInt(UnityEngine.Vector3.Distance(a, b) / 0.2f));
		for (int i = 1; i <= steps; i++) if (!PlacementWalkable(UnityEngine.Vector3.Lerp(a, b, i / (float)steps))) return false;
		return true;
	}
	public bool SharesSpawnNavigationComponent(UnityEngine.Vector3 point) {
		// When triangles exist they decide alone; grid data is used only when the triangle flood
		// found nothing.
		if (placementTriangles.Count > 0) return placementTriangles.Any(t => TriangleContains(t, point));
		if (placementGrid.Count == 0) return false;
		// The point is snapped to the nearest half-unit cell around startPoint. That cell must
		// have been reached, and the straight line from it to the point must stay walkable.
		int x = UnityEngine.Mathf.RoundToInt((point.x - startPoint.x) * 2f);
		int z = UnityEngine.Mathf.RoundToInt((point.z - startPoint.z) * 2f);
		return placementGrid.Contains(PlacementGridKey(x, z)) && PlacementSegment(startPoint + new UnityEngine.Vector3(x * 0.5f, 0f, z * 0.5f), point);
	}
	/// <summary>
	/// Builds the area reachable from startPoint. It floods navigation triangles from the one
	/// containing the start, or else floods a 0.5-unit walkable grid. BoxPlacementNavigation
	/// records which method was used.
	/// </summary>
	private void BuildPlacementComponent() {
		placementTriangles.Clear(); placementGrid.Clear(); placementGridPoints.Clear();
		BoxPlacementNavigation = "none";
		List<NavTriangle> navList = NavUtil.navList;
		NavTriangle start = navList == null ? null : navList.FirstOrDefault(t => TriangleContains(t, startPoint));
		if (start != null) {
			var byId = new Dictionary<int, NavTriangle>();
			// Only the first triangle seen for each ID is kept.
			foreach (NavTriangle t in navList) if (t != null && !byId.ContainsKey(t.ID)) byId.Add(t.ID, t);
			var seen = new HashSet<int>();
			var queue = new Queue<NavTriangle>();
			seen.Add(start.ID);
			queue.Enqueue(start);
			while (queue.Count > 0) {
				NavTriangle current = queue.Dequeue();
				placementTriangles.Add(current);
				for (int i = 0; i < 3; i++) {
					int neighborId = current.GetNeighbor(i);
					NavTriangle neighbor;
					// A negative neighbor ID means no neighbor. seen.Add returns false for IDs
					// already queued, so each triangle is visited once.
					if (neighborId >= 0 && byId.TryGetValue(neighborId, out neighbor) && seen.Add(neighborId)) queue.Enqueue(neighbor);
				}
			}
			// Sorting by ID gives a fixed order for the search. ConsiderBoxPoint keeps the earlier
			// candidate on ties, so this order affects which point wins.
			placementTriangles.Sort((a, b) => a.ID.CompareTo(b.ID));
			BoxPlacementNavigation = "triangles";
			return;
		}
		// If no triangle holds the start and the start is not walkable, both sets stay empty and
		// the mode stays "none". Every later box placement will then fail.
		if (!PlacementWalkable(startPoint)) return;
		BoxPlacementNavigation = "connected-grid";
		var open = new Queue<UnityEngine.Vector2Int>();
		var visited = new HashSet<long>();
		open.Enqueue(UnityEngine.Vector2Int.zero);
		visited.Add(PlacementGridKey(0, 0));
		placementGrid.Add(PlacementGridKey(0, 0));
		placementGridPoints.Add(startPoint);
		// The flood is bounded by the battle grid's size, or by 24 units past the start when the
		// grid reports no size.
		float maxX = BattleGrid.width_ > 0 ? BattleGrid.width_ * BattleGrid.cell_size / 10000f : startPoint.x + 24f;
		float maxZ = BattleGrid.height_ > 0 ? BattleGrid.height_ * BattleGrid.cell_size / 10000f : startPoint.z + 24f;
		int[] dx = { 1, -1, 0, 0 };
		int[] dz = { 0, 0, 1, -1 };
		// The search stops after 120000 visited cells, whether or not they were accepted.
		while (open.Count > 0 && visited.Count < 120000) {
			UnityEngine.Vector2Int cell = open.Dequeue();
			UnityEngine.Vector3 from = startPoint + new UnityEngine.Vector3(cell.x * 0.5f, 0f, cell.y * 0.5f);
			for (int i = 0; i < 4; i++) {
				int x = cell.x + dx[i];
				int z = cell.y + dz[i];
				long key = PlacementGridKey(x, z);
				if (!visited.Add(key)) continue;
				UnityEngine.Vector3 to = startPoint + new UnityEngine.Vector3(x * 0.5f, 0f, z * 0.5f);
				// A cell is kept only if it is in bounds, walkable, and reachable in a straight
				// line from the cell it was found from.
				if (to.x >= 0f && to.z >= 0f && to.x < maxX && to.z < maxZ && PlacementWalkable(to) && PlacementSegment(from, to)) {
					placementGrid.Add(key);
					placementGridPoints.Add(to);
					open.Enqueue(new UnityEngine.Vector2Int(x, z));
				}
			}
		}
	}
	private bool BoxSpacing(UnityEngine.Vector3 point) {
		// A box must be at least 3 units from the evacuation point and at least 2 units from every
		// box already placed.
		return (point - evacPoint).sqrMagnitude >= 9f && mapBoxPlacements.All(v => (v.point - point).sqrMagnitude >= 4f);
	}
	private void ConsiderBoxPoint(UnityEngine.Vector3 candidate, UnityEngine.Vector3 requested, NavTriangle triangle, ref UnityEngine.Vector3 selected, ref float best) {
		float distance = (candidate - requested).sqrMagnitude;
		// Candidates are compared by squared distance to the requested point, and only strictly
		// closer points replace the current choice.
		if (distance >= best || !BoxSpacing(candidate) || !PlacementWalkable(candidate)) return;
		if (triangle != null && !TriangleContains(triangle, candidate)) return;
		selected = candidate;
		selected.y = 0f;
		best = distance;
	}
	private static UnityEngine.Vector3 ClosestEdgePoint(UnityEngine.Vector3 point, UnityEngine.Vector3 a, UnityEngine.Vector3 b) {
		UnityEngine.Vector3 edge = b - a;
		float lengthSq = edge.sqrMagnitude;
		// For a near-zero-length edge, the point a is returned instead of dividing by almost zero.
		if (lengthSq <= 1e-05f) return a;
		return a + edge * UnityEngine.Mathf.Clamp01(UnityEngine.Vector3.Dot(point - a, edge) / lengthSq);
	}
	private bool ResolveBoxPoint(UnityEngine.Vector3 requested, out UnityEngine.Vector3 selected) {
		selected = UnityEngine.Vector3.zero;
		// A requested point that already meets the spacing, walkability and reachability checks is
		// used unchanged.
		if (BoxSpacing(requested) && PlacementWalkable(requested) && SharesSpawnNavigationComponent(requested)) { selected = requested; return true; }
		float best = float.PositiveInfinity;
		// First pass: for each triangle, try its centroid, then for each edge try the point
		// nearest the request (pulled 0.2 units and halfway toward the centroid) and the corner
		// pulled 0.2 units inward.
		foreach (NavTriangle triangle in placementTriangles) {
			if (ReferenceEquals(triangle.PointA, null) || ReferenceEquals(triangle.PointB, null) || ReferenceEquals(triangle.PointC, null)) continue;
			UnityEngine.Vector3 a = NavPoint(triangle.PointA), b = NavPoint(triangle.PointB), c = NavPoint(triangle.PointC);
			UnityEngine.Vector3 center = (a + b + c) / 3f;
			ConsiderBoxPoint(center, requested, triangle, ref selected, ref best);
			UnityEngine.Vector3[] corners = { a, b, c };
			for (int i = 0; i < 3; i++) {
				UnityEngine.Vector3 edgePoint = ClosestEdgePoint(requested, corners[i], corners[(i + 1) % 3]);
				ConsiderBoxPoint(UnityEngine.Vector3.MoveTowards(edgePoint, center, 0.2f), requested, triangle, ref selected, ref best);
				ConsiderBoxPoint(UnityEngine.Vector3.Lerp(edgePoint, center, 0.5f), requested, triangle, ref selected, ref best);
				ConsiderBoxPoint(UnityEngine.Vector3.MoveTowards(corners[i], center, 0.2f), requested, triangle, ref selected, ref best);
			}
		}
		// Grid points are tried as well, with no triangle check.
		foreach (UnityEngine.Vector3 gridPoint in placementGridPoints) ConsiderBoxPoint(gridPoint, requested, null, ref selected, ref best);
		if (!float.IsPositiveInfinity(best)) return true;
		// Dense fallback used only when no candidate passed. Each triangle is sampled on a
		// barycentric lattice; for example, a longest edge of 6 gives 8 steps and 45 samples.
		foreach (NavTriangle triangle in placementTriangles) {
			if (ReferenceEquals(triangle.PointA, null) || ReferenceEquals(triangle.PointB, null) || ReferenceEquals(triangle.PointC, null)) continue;
			UnityEngine.Vector3 a = NavPoint(triangle.PointA), b = NavPoint(triangle.PointB), c = NavPoint(triangle.PointC);
			UnityEngine.Vector3 center = (a + b + c) / 3f;
			float longest = UnityEngine.Mathf.Max(UnityEngine.Vector3.Distance(a, b), UnityEngine.Vector3.Distance(b, c), UnityEngine.Vector3.Distance(c, a));
			int steps = UnityEngine.Mathf.Clamp(UnityEngine.Mathf.CeilToInt(longest / 0.75f), 4, 128);
			for (int i = 0; i <= steps; i++) {
				for (int j = 0; j <= steps - i; j++) {
					UnityEngine.Vector3 sample = a + (b - a) * (i / (float)steps) + (c - a) * (j / (float)steps);
					ConsiderBoxPoint(UnityEngine.Vector3.MoveTowards(sample, center, 0.2f), requested, triangle, ref selected, ref best);
				}
			}
		}
		return !float.IsPositiveInfinity(best);
	}
	private bool PrepareMapBoxPlacements() {
		boxPlacementReady = false;
		mapBoxPlacements.Clear();
		BuildPlacementComponent();
		// Boxes are read from WorldRaid when present, otherwise from data.raid.
		MapBox[] boxes = (WorldRaid != null ? WorldRaid : data.raid).mapBoxes ?? new MapBox[0];
		foreach (MapBox box in boxes) {
			// An empty or repeated box ID makes the whole placement fail, leaving
			// boxPlacementReady false.
			if (string.IsNullOrEmpty(box.id) || mapBoxPlacements.Any(v => v.id == box.id)) return false;
			UnityEngine.Vector3 point;
			// Box coordinates are offsets from startPoint.
			if (!ResolveBoxPoint(startPoint + new UnityEngine.Vector3(box.x, 0f, box.z), out point)) {
				UnityEngine.Debug.LogError("ICE_BOX_PLACEMENT_FAILED " + box.id + " " + BoxPlacementNavigation);
				return false;
			}
			mapBoxPlacements.Add(new MapBoxPlacement { id = box.id, point = point });
		}
		boxPlacementReady = true;
		UnityEngine.Debug.Log("ICE_BOX_PLACEMENTS_READY count=" + mapBoxPlacements.Count + " navigation=" + BoxPlacementNavigation);
		return true;
	}
	private void CreateWorld() {
		// worldCreated makes repeated calls do nothing.
		if (worldCreated) return;
		worldCreated = true;
		if (IsExtractionRaid) evacMarker = AddMarker("evac", "evac", evacPoint, "huicheng");
		if (IcePartyGame.Guest) return;
		// For non-guests, building the world without validated placements is an error, not a
		// silent skip.
		if (!boxPlacementReady) throw new System.InvalidOperationException("Map box placements were not validated before entering the raid.");
		foreach (MapBoxPlacement placement in mapBoxPlacements) AddDrop(placement.id, "box", placement.point);
		// The local ledger records absolute box positions together with the start point.
		if (IceLocalRaidLedger.Active) IceLocalRaidLedger.RecordMapLayout(mapBoxPlacements.Select(v => new MapBox { id = v.id, x = v.point.x, z = v.point.z }).ToArray(), startPoint);
		// Bots get loot search callbacks, plus extraction callbacks only in extraction raids;
		// otherwise the extraction callbacks are cleared to null.
		IceBotTactics.SetSearchProvider(new System.Func<string, UnityEngine.Vector3?>(BotLootTarget), new System.Action<string>(BotSearch));
		IceBotTactics.ExtractionTargetProvider = IsExtractionRaid ? new System.Func<string, UnityEngine.Vector3?>(BotExtractionTarget) : null;
		IceBotTactics.TryBotExtraction = IsExtractionRaid ? new System.Func<string, bool>(BotExtract) : null;
		ReconcileBots();
	}
}
