using System;
using System.Collections.Generic;
using protocol.game;
using UnityEngine;

/// <summary>
/// Battle table rows, loaded by Config from Resources/battle_db.json, and the live battle records
/// (effects and ground items) that BattlePlayers keeps in its pools.
/// </summary>
namespace BattleDB
{
	[Serializable]
	public class t_role
	{
		public int id;
		public string name;
		public string icon;
		public int sex;
		/// <summary>0 is a hero that holds a weapon model; other types are creatures.</summary>
		public int type;
		public int hp;
		/// <summary>Fixed point per second times 1.2; one tick moves speed / 1.2 / 20.</summary>
		public int speed;
		public int range;
		/// <summary>Body radius (ur) used by hits and pickups.</summary>
		public int radius;
		public int eye;
		/// <summary>Model scale, 10000 = 1.</summary>
		public int scale;
		public int[] skills;
	}

	[Serializable]
	public class t_skill
	{
		public int id;
		public int level;
		public string action;
		/// <summary>Energy spent per release, times BattlePlayers.POWERUP.</summary>
		public int cost;
		/// <summary>Cooldown in milliseconds.</summary>
		public int cd;
		public int range;
		/// <summary>1 at the caster, 2 aimed by angle, 3 at a target point.</summary>
		public int release_type;
		/// <summary>Windup ticks before the effects are released.</summary>
		public int pre_time;
		/// <summary>Recovery ticks after the release.</summary>
		public int after_time;
		public int[] effects;

		/// <summary>A zero range means the caster's attack range.</summary>
		public int get_range(BattleAnimal actor)
		{
			return range > 0 || actor == null ? range : actor.attr.range();
		}
	}

	[Serializable]
	public class t_skill_effect
	{
		public int id;
		public int skill_id;
		/// <summary>1 marks a projectile skill.</summary>
		public int skill_type;
		/// <summary>1 projectile, 5 caster dash, 7 damage area, 8 heal area.</summary>
		public int type;
		/// <summary>Travel per tick.</summary>
		public int speed;
		/// <summary>Travel length of a projectile or dash.</summary>
		public int range;
		/// <summary>Hit radius.</summary>
		public int radius;
		public int damage;
		/// <summary>Lifetime in ticks of an area.</summary>
		public int time;
		/// <summary>Effect released where this one ends.</summary>
		public int link_effect;
		public int fx_hight;
		/// <summary>Visual scale, 10000 = 1.</summary>
		public int scale;
		public string resource;

		public int get_range_param(BattleAnimal re_bp, int pre_zhen)
		{
			return type == 1 ? 0 : radius;
		}

		public double get_effect_scale(BattleAnimal re_bp, int pre_zhen)
		{
			return (scale > 0 ? scale : 10000) / 10000.0;
		}
	}

	[Serializable]
	public class t_battle_item
	{
		public int id;
		/// <summary>1 restores hp, 2 restores energy, 4 grants the skill in param.</summary>
		public int type;
		public int param;
		/// <summary>How many of this item lie on the field at once.</summary>
		public int num;
		public string resource;
	}

	[Serializable]
	public class t_penguin
	{
		public int id;
		public int role_id;
		/// <summary>1 flees, 2 fights back, 3 hunts players in sight.</summary>
		public int type;
		public int skill_id;
		public int num;
	}

	[Serializable]
	public class t_boss_attr
	{
		public int id;
		public int role_id;
		public int skill_id;
	}

	[Serializable]
	public class t_avatar
	{
		public int id;
		public string icon;
	}

	[Serializable]
	public class t_fashion
	{
		public int id;
		public string model;
	}

	[Serializable]
	public class t_cup
	{
		public int id;
		public string name;
		public string icon;
		public string dai_icon;
		public int star;
		public int max_star;
	}

	[Serializable]
	public class t_toukuang
	{
		public int id;
		public string big_icon;
	}

	[Serializable]
	public class t_foregion
	{
		public int id;
		public string icon;
	}

	[Serializable]
	public class t_ui_string
	{
		public string id;
		public string text;
	}

	[Serializable]
	public class t_teamid
	{
		public int id;
		public string name;
	}

	/// <summary>
	/// A ground item as the battle and the wire know it. birth_pos above zero marks an item laid at
	/// the start of the battle.
	/// </summary>
	public class battle_item_base
	{
		public int tid;
		public int id;
		public int x;
		public int y;
		public int param;
		public int zhen;
		public int birth_pos;
	}

	/// <summary>A ground item in BattlePlayers.items with its visual.</summary>
	public class battle_item
	{
		public battle_item_base item;
		public GameObject obj;
		public int objid = -1;
	}

	/// <summary>A live skill effect in BattlePlayers.effects; its state is the wire message itself.</summary>
	public class battle_effect
	{
		public msg_battle_effect effect;
		public BattleAnimal re_bp;
		public GameObject obj;
		public Transform objt;
		public int objid = -1;
	}
}
