using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The battle screen. It keeps a health bar (xt_info) over each shown player, monster and boss by
/// guid; every frame a bar follows its actor's model through the map camera and fills with the
/// actor's health, and shows only while the actor is alive and visible.
/// </summary>
public class BattlePanel : BEventListener
{
	public class xt_info
	{
		public GameObject obj;
		public Transform objt;
		public UISlider hp;
		public BattleAnimal actor;
	}

	public Dictionary<string, xt_info> min_pro_map_ = new Dictionary<string, xt_info>();

	public void add_min_pro(BattleAnimalPlayer actor)
	{
		Add(actor, "min_pro");
	}

	public void add_monster_min_pro(BattleAnimalMonster actor)
	{
		Add(actor, "min_monster_pro");
	}

	public void add_min_boss_pro(BattleAnimalBoss actor)
	{
		Add(actor, "min_boss_pro");
	}

	public void del_min_pro(string guid)
	{
		xt_info info;
		if (!min_pro_map_.TryGetValue(guid, out info))
			return;
		min_pro_map_.Remove(guid);
		if (info.obj != null)
			Destroy(info.obj);
	}

	/// <summary>The bar is the prefab Resources/UI/&lt;bar&gt;; a plain slider stands in where it is absent.</summary>
	private void Add(BattleAnimal actor, string bar)
	{
		string guid = actor.animal.guid;
		del_min_pro(guid);
		GameObject prefab = Resources.Load<GameObject>("UI/" + bar);
		GameObject obj = prefab != null ? Instantiate(prefab) : new GameObject();
		obj.name = guid;
		obj.transform.SetParent(transform, false);
		UISlider hp = obj.GetComponentInChildren<UISlider>() ?? obj.AddComponent<UISlider>();
		min_pro_map_[guid] = new xt_info { obj = obj, objt = obj.transform, hp = hp, actor = actor };
	}

	void LateUpdate()
	{
		MapManager map = LuaHelper.GetMapManager();
		foreach (xt_info info in min_pro_map_.Values)
		{
			BattleAnimal actor = info.actor;
			if (info.obj == null)
				continue;
			bool shown = actor.objt != null && !actor.is_die && actor.unit != null && actor.unit.is_vis();
			if (info.obj.activeSelf != shown)
				info.obj.SetActive(shown);
			if (!shown)
				continue;
			Vector3 anchor = actor.objt.position;
			float scale = actor.objt.parent != null ? actor.objt.parent.localScale.y : 1f;
			anchor.y += 1f + (actor is BattleAnimalBoss ? 3f : 1.5f) * scale;
			if (map != null)
				info.objt.localPosition = map.WorldToScreenPoint(anchor);
			info.hp.value = Mathf.Clamp01(actor.animal.hp / (float)Mathf.Max(1, actor.attr.max_hp()));
		}
	}
}
