using System.Collections.Generic;

public enum unit_type { Player, Monster, Boss }

/// <summary>What BattleGrid holds in a cell.</summary>
public enum grid_type { et_player, et_effect, et_item }

/// <summary>
/// The simulated state of one battle unit, field for field as msg_battle_unit carries it. Positions
/// are fixed point, 10000 per world unit; r, re_r and attackr are degrees with 0 along +x and 90
/// along +z. re_state is 0 idle, 1 winding up a release, 2 released and recovering.
/// </summary>
public class battle_unit
{
	public string guid = "";
	public unit_type type;
	public int camp;
	public int role_id;
	public int x;
	public int y;
	public int r;
	public int r_py;
	public bool is_move;
	public int re_tid;
	public int re_state;
	public int re_id;
	public int re_level;
	public int re_time;
	public int re_x;
	public int re_y;
	public int re_r;
	/// <summary>Skill ids and the ticks at which their cooldowns end, pairwise.</summary>
	public List<int> save_re_id = new List<int>();
	public List<int> save_re_zhen = new List<int>();
	/// <summary>A dash in progress from (jf_sx, jf_sy) to (jf_xx, jf_yy), jf_speed per tick.</summary>
	public bool is_jf;
	public int jf_sx;
	public int jf_sy;
	public int jf_xx;
	public int jf_yy;
	public int jf_speed;
	public int jf_r;
	/// <summary>Effect tids that have hit this unit.</summary>
	public List<int> bhit_tids = new List<int>();
	public int death_time;
	/// <summary>Tick of the last release; a unit is fighting for 3 seconds after it.</summary>
	public int rtime;
	public int attackr;
	public int hp;
	public List<int> buffs = new List<int>();
	public List<int> buffs_time = new List<int>();
	/// <summary>Players: 0 a human, 1..99 a local bot. Monsters: the t_penguin id.</summary>
	public int is_ai;
	public int eyeRange;
	public int ai_state;
	public int nextPoint_x;
	public int nextPoint_y;
	public int totalZhen;
	public bool is_xueren;
}

public class battle_player : battle_unit
{
	public string name = "";
	public int sex;
	public int role_level;
	public List<int> attr_type = new List<int>();
	public List<int> attr_param1 = new List<int>();
	public List<int> attr_param2 = new List<int>();
	public List<int> attr_param3 = new List<int>();
	public int avatar;
	public int cup;
	public int toukuang;
	public List<int> fashion = new List<int>();
	public int region_id;
	public int name_color;
	public int level;
	public int exp;
	public int score;
	public int score_level;
	public List<int> lattr_value = new List<int>();
	public List<int> talent_id = new List<int>();
	public List<int> talent_level = new List<int>();
	public int talent_point;
	public int die;
	public int sha;
	public int lsha;
	public int max_lsha;
	/// <summary>The skill granted by a picked item, 0 for none.</summary>
	public int skill_id;
	public int skill_level;
	public int re_pre;
	public int re_pre_zhen;
	public int re_pre_zhen1;
	public int xueren_zhen;
	/// <summary>Energy, spent by releases at t_skill.cost * BattlePlayers.POWERUP.</summary>
	public int cost;
	public int attack_state;
	public int attackZhen;
	public int birth_x;
	public int birth_y;
	public string attack_guid = "";
}

public class battle_monster : battle_unit
{
	public int monster_id;
	public int skill_id;
	public int birth_x;
	public int birth_y;
	public string attack_guid = "";
}

public class battle_boss : battle_unit
{
	public int skill_id;
	public int attack_state;
	public int attackZhen;
	public int boss_birth_time;
}
