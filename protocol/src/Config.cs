using System;
using System.Collections.Generic;
using System.Linq;
using BattleDB;
using UnityEngine;

/// <summary>
/// Battle tables read from Resources/battle_db.json. Init loads them; every getter loads them on
/// first use and returns null for an unknown id, except get_t_cup, which clamps.
/// </summary>
public static class Config
{
	[Serializable]
	private class Tables
	{
		public t_role[] roles;
		public t_skill[] skills;
		public t_skill_effect[] effects;
		public t_battle_item[] items;
		public t_penguin[] penguins;
		public t_boss_attr[] bosses;
		public t_avatar[] avatars;
		public t_fashion[] fashions;
		public t_cup[] cups;
		public t_toukuang[] toukuangs;
		public t_foregion[] foregions;
		public t_ui_string[] ui_strings;
		public t_teamid[] teamids;
	}

	public static Dictionary<int, t_role> t_roles;
	public static Dictionary<int, t_fashion> t_fashions = new Dictionary<int, t_fashion>();
	/// <summary>Camp labels; IceLocalModes adds the missing ones for a round.</summary>
	public static Dictionary<int, t_teamid> t_teamids = new Dictionary<int, t_teamid>();
	internal static Dictionary<int, t_battle_item> t_battle_items = new Dictionary<int, t_battle_item>();
	internal static Dictionary<int, t_penguin> t_penguins = new Dictionary<int, t_penguin>();
	static Dictionary<int, List<t_skill>> skills = new Dictionary<int, List<t_skill>>();
	static Dictionary<int, t_skill_effect> effects = new Dictionary<int, t_skill_effect>();
	static Dictionary<int, t_boss_attr> bosses = new Dictionary<int, t_boss_attr>();
	static Dictionary<int, t_avatar> avatars = new Dictionary<int, t_avatar>();
	static Dictionary<int, t_toukuang> toukuangs = new Dictionary<int, t_toukuang>();
	static Dictionary<int, t_foregion> foregions = new Dictionary<int, t_foregion>();
	static Dictionary<string, string> ui_strings = new Dictionary<string, string>();
	static t_cup[] cups = new t_cup[0];

	public static void Init()
	{
		TextAsset asset = Resources.Load<TextAsset>("battle_db");
		Tables tables = asset == null ? null : JsonUtility.FromJson<Tables>(asset.text);
		if (tables == null)
		{
			Debug.LogWarning("ICE_CONFIG_MISSING battle_db");
			tables = new Tables();
		}
		t_roles = (tables.roles ?? new t_role[0]).ToDictionary(v => v.id);
		t_fashions = (tables.fashions ?? new t_fashion[0]).ToDictionary(v => v.id);
		t_battle_items = (tables.items ?? new t_battle_item[0]).ToDictionary(v => v.id);
		t_penguins = (tables.penguins ?? new t_penguin[0]).ToDictionary(v => v.id);
		skills = (tables.skills ?? new t_skill[0]).GroupBy(v => v.id).ToDictionary(v => v.Key, v => v.OrderBy(s => s.level).ToList());
		effects = (tables.effects ?? new t_skill_effect[0]).ToDictionary(v => v.id);
		bosses = (tables.bosses ?? new t_boss_attr[0]).ToDictionary(v => v.id);
		avatars = (tables.avatars ?? new t_avatar[0]).ToDictionary(v => v.id);
		toukuangs = (tables.toukuangs ?? new t_toukuang[0]).ToDictionary(v => v.id);
		foregions = (tables.foregions ?? new t_foregion[0]).ToDictionary(v => v.id);
		ui_strings = (tables.ui_strings ?? new t_ui_string[0]).ToDictionary(v => v.id, v => v.text);
		cups = (tables.cups ?? new t_cup[0]).OrderBy(v => v.id).ToArray();
		// Table labels are refreshed in place, so labels a round added for other camps stay.
		foreach (t_teamid team in tables.teamids ?? new t_teamid[0]) t_teamids[team.id] = team;
	}

	static void Load()
	{
		if (t_roles == null) Init();
	}

	static T Find<T>(Dictionary<int, T> table, int id) where T : class
	{
		T value;
		return table.TryGetValue(id, out value) ? value : null;
	}

	/// <summary>
	/// The row of level + level_add, held to the levels the table has; null for an unknown skill.
	/// </summary>
	public static t_skill get_t_skill(int id, int level, int level_add)
	{
		Load();
		List<t_skill> levels;
		if (!skills.TryGetValue(id, out levels) || levels.Count == 0) return null;
		int wanted = level + level_add;
		t_skill found = levels[0];
		foreach (t_skill row in levels) if (row.level <= wanted) found = row;
		return found;
	}

	public static t_skill_effect get_t_skill_effect(int id) { Load(); return Find(effects, id); }
	public static t_battle_item get_t_battle_item(int id) { Load(); return Find(t_battle_items, id); }
	public static t_penguin get_t_penguin(int id) { Load(); return Find(t_penguins, id); }
	public static t_boss_attr get_t_boss_attr(int id) { Load(); return Find(bosses, id); }
	public static t_role get_t_role(int id) { Load(); return Find(t_roles, id); }
	public static t_avatar get_t_avatar(int id) { Load(); return Find(avatars, id); }
	public static t_fashion get_t_fashion(int id) { Load(); return Find(t_fashions, id); }
	public static t_toukuang get_t_toukuang(int id) { Load(); return Find(toukuangs, id); }
	public static t_foregion get_t_foregion(int id) { Load(); return Find(foregions, id); }

	/// <summary>The text of a UI key; an unknown key is shown as itself.</summary>
	public static string get_t_ui_string(string key)
	{
		Load();
		string text;
		return key != null && ui_strings.TryGetValue(key, out text) ? text : key;
	}

	/// <summary>
	/// Never null: the last row at or below id, the first row below the table, the last above it.
	/// For example with rows 1, 4 and 9, id 6 gives row 4 and id 20 gives row 9.
	/// </summary>
	public static t_cup get_t_cup(int id)
	{
		Load();
		if (cups.Length == 0) return new t_cup { id = id, name = "", icon = "", dai_icon = "" };
		t_cup found = cups[0];
		foreach (t_cup row in cups) if (row.id <= id) found = row;
		return found;
	}
}
