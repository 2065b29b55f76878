using System;
using System.Collections.Generic;
using BattleDB;
using UnityEngine;

/// <summary>
/// Attribute slots in BattleAnimal.attr_value. The host sends the whole list to guests, so both
/// sides read the same values.
/// </summary>
public static class BattleAttrType
{
	public const int MaxHp = 1;
	public const int Speed = 2;
	public const int Range = 3;
	public const int Hunluan = 4;
	public const int Yinshen = 5;
	public const int Count = 201;
}

/// <summary>Reads an actor's current attributes from its attr_value list.</summary>
public class BattleAttr
{
	readonly BattleAnimal actor;

	public BattleAttr(BattleAnimal actor) { this.actor = actor; }

	int Value(int type) { return type < actor.attr_value.Count ? actor.attr_value[type] : 0; }

	public int max_hp() { return Math.Max(1, Value(BattleAttrType.MaxHp)); }

	/// <summary>Cached in cattr.speed until an attribute change clears it.</summary>
	public int speed()
	{
		if (actor.cattr.speed == null) actor.cattr.speed = Math.Max(0, Value(BattleAttrType.Speed));
		return actor.cattr.speed.Value;
	}

	public int range() { return Value(BattleAttrType.Range); }

	/// <summary>Confused: own movement is not predicted.</summary>
	public bool is_hunluan() { return Value(BattleAttrType.Hunluan) > 0; }

	/// <summary>Invisible to other camps.</summary>
	public bool is_yinshen() { return Value(BattleAttrType.Yinshen) > 0; }
}

/// <summary>Cached attribute values; null means not computed yet.</summary>
public class BattleCAttr
{
	public int? speed;
}

/// <summary>
/// A battle unit with its visual. animal is the simulated state; the visual fields only hold the
/// objects and values that BattlePlayers and the presentation set. The animated model (unit) is
/// in BattleAnimal.Model.cs.
/// </summary>
public partial class BattleAnimal
{
	public battle_unit animal;
	public readonly BattleAttr attr;
	public readonly BattleCAttr cattr = new BattleCAttr();
	public readonly List<int> attr_value = new List<int>();
	public GameObject posobj;
	public Transform posobjt;
	public int posobjid = -1;
	public GameObject obj;
	public Transform objt;
	public int objid = -1;
	public GameObject shadow_res;
	public float alpha = 1f;
	public bool is_die;
	public bool _lock;
	/// <summary>The grass patch the unit stands in, 0 for none.</summary>
	public int cao;
	public string action = "";
	public float action_speed = 1f;
	/// <summary>Buffs whose visual is shown.</summary>
	public readonly HashSet<int> buff_effects = new HashSet<int>();

	public BattleAnimal(battle_unit animal)
	{
		this.animal = animal;
		attr = new BattleAttr(this);
		t_role role = Config.get_t_role(animal.role_id);
		while (attr_value.Count < BattleAttrType.Count) attr_value.Add(0);
		if (role != null)
		{
			attr_value[BattleAttrType.MaxHp] = role.hp;
			attr_value[BattleAttrType.Speed] = role.speed;
			attr_value[BattleAttrType.Range] = role.range;
		}
	}

	/// <summary>Alive, unlocked and not in a dash.</summary>
	public bool can_do()
	{
		return !is_die && animal.hp > 0 && !_lock && !animal.is_jf;
	}

	public bool is_fight()
	{
		return animal.rtime > 0 && BattlePlayers.zhen - animal.rtime < 60;
	}

	/// <summary>Sets hp within 0..max_hp. Death is decided by the hit that empties it.</summary>
	public void set_hp(int hp, bool show)
	{
		animal.hp = Math.Max(0, Math.Min(attr.max_hp(), hp));
	}

	/// <summary>Skill levels added by talents.</summary>
	public virtual int get_skill_level_add(int skill_id) { return 0; }

	/// <summary>Body radius.</summary>
	public int ur()
	{
		t_role role = Config.get_t_role(animal.role_id);
		return role == null || role.radius <= 0 ? 5000 : role.radius;
	}

	/// <summary>Model scale, 10000 = 1.</summary>
	public int get_scale()
	{
		t_role role = Config.get_t_role(animal.role_id);
		return role == null || role.scale <= 0 ? 10000 : role.scale;
	}

	public void do_scale()
	{
		if (objt != null) objt.localScale = Vector3.one * (get_scale() / 10000f);
	}

	public void add_buff_effect(int buff) { buff_effects.Add(buff); }

	public void remove_buff_effect(int buff) { buff_effects.Remove(buff); }
}

public class BattleAnimalPlayer : BattleAnimal
{
	public battle_player player;

	public BattleAnimalPlayer(battle_player player) : base(player) { this.player = player; }

	public override int get_skill_level_add(int skill_id)
	{
		int index = player.talent_id.IndexOf(skill_id);
		return index >= 0 && index < player.talent_level.Count ? player.talent_level[index] : 0;
	}
}

public class BattleAnimalMonster : BattleAnimal
{
	public battle_monster player;

	public BattleAnimalMonster(battle_monster player) : base(player) { this.player = player; }
}

public class BattleAnimalBoss : BattleAnimal
{
	public battle_boss player;

	public BattleAnimalBoss(battle_boss player) : base(player) { this.player = player; }
}
