using System;
using BattleDB;

/// <summary>Small rules the bots share with the battle: cooldowns and talent spending.</summary>
public static class BattlePlayerAI
{
	/// <summary>True while the skill's cooldown from its last release has not run out.</summary>
	public static bool IsCd(BattleAnimal actor, t_skill skill)
	{
		if (actor == null || skill == null) return true;
		int index = actor.animal.save_re_id.IndexOf(skill.id);
		return index >= 0 && index < actor.animal.save_re_zhen.Count && BattlePlayers.zhen < actor.animal.save_re_zhen[index];
	}

	/// <summary>Spends every talent point, one level at a time on the lowest-levelled role skill.</summary>
	public static void auto_add_talent(BattleAnimalPlayer actor)
	{
		t_role role = actor == null ? null : Config.get_t_role(actor.player.role_id);
		if (role == null || role.skills == null || role.skills.Length == 0) return;
		battle_player player = actor.player;
		while (player.talent_point > 0)
		{
			int best = -1, bestLevel = int.MaxValue;
			foreach (int skill in role.skills)
			{
				int level = actor.get_skill_level_add(skill);
				if (level < bestLevel) { best = skill; bestLevel = level; }
			}
			int index = player.talent_id.IndexOf(best);
			if (index < 0) { player.talent_id.Add(best); player.talent_level.Add(1); }
			else
			{
				while (player.talent_level.Count <= index) player.talent_level.Add(0);
				player.talent_level[index]++;
			}
			player.talent_point--;
		}
	}
}
