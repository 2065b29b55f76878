/*
 * Fills in the partial hooks that the simulation in BattlePlayers calls, passing AI ticks, release
 * checks, cooldowns, hit factors and kills on to the Ice* rule classes. It also builds and removes
 * effect and item visuals through the resource manager. Each visual made in EffectBorn or ItemBorn
 * is registered in bobjpool and released in EffectEnd or ItemGone. Fixed-point positions are
 * divided by 10000 to get world units.
 */
using BattleDB;
using UnityEngine;

/// <summary>
/// Where the battle calls into the game's own rules and presentation: bot and monster tactics,
/// extraction spending and armour, kill drops, the host's event journal, the projectile checks,
/// and effect visuals from the resource manager.
/// </summary>
public static partial class BattlePlayers
{
	static partial void TickAI(BattleAnimal actor)
	{
		if (actor is BattleAnimalPlayer player) IceBotTactics.Tick(player);
		else if (actor is BattleAnimalMonster monster) IceMonsterTactics.Tick(monster);
	}

	static partial void PlaceAtCamp(battle_player player) { IceBotTactics.PlaceAtCamp(player); }

	static partial void AcceptRelease(BattleAnimal actor, int id, t_skill skill, ref bool ok)
	{
		// Both checks must agree, and && skips the extraction check once bot tactics refuse.
		ok = IceBotTactics.AcceptRelease(actor, id) && IceExtractionGame.AcceptRelease(actor, id, skill);
	}

	static partial void ReleaseCooldown(BattleAnimal actor, int id, ref int cd)
	{
		cd = IceBotTactics.Cooldown(actor, id, cd);
		// The cooldown is in milliseconds, and only basic attacks scale by weapon interval: 1000
		// ms at 1.5 gives 1500, which Release1 turns into (1500+49)/50 = 30 ticks.
		if (id == IcePcSkillKit.BasicSkillId) cd = Mathf.RoundToInt(cd * IceBotTactics.WeaponInterval(actor));
	}

	static partial void HitFactor(BattleAnimal owner, BattleAnimal victim, int skillId, ref float factor)
	{
		// Weapon damage applies only when an owner exists, while the victim's two factors always
		// multiply in: 2 × 0.5 × 1 gives 1.
		if (owner != null && skillId == IcePcSkillKit.BasicSkillId) factor *= IceBotTactics.WeaponDamage(owner);
		factor *= IceBotTactics.DamageFactor(victim) * IceExtractionGame.DamageFactor(victim);
	}

	static partial void Killed(BattleAnimal killer, BattleAnimal victim) { IceExtractionGame.OnKill(killer, victim); }

	static partial void EffectBorn(battle_effect effect)
	{
		t_skill_effect define = Config.get_t_skill_effect(effect.effect.id);
		if (!string.IsNullOrEmpty(define.resource) && LuaHelper.GetResManager() != null)
		{
			// The second argument is true only when eff_quatity is 0.
			effect.obj = LuaHelper.GetResManager().CreateEffect(define.resource, self.eff_quatity == 0);
			if (effect.obj != null)
			{
				effect.objt = effect.obj.transform;
				effect.objt.parent = LuaHelper.GetResManager().UnitRoot;
				// A fixed-point x of 25000 becomes 2.5 units, and the height comes from fx_hight
				// in the same scale.
				effect.objt.localPosition = new Vector3(effect.effect.x / 10000f, define.fx_hight / 10000f, effect.effect.y / 10000f);
				// Facing r in degrees becomes yaw 90 - r, the same mapping Render uses, so r 0
				// gives yaw 90.
				effect.objt.localEulerAngles = new Vector3(0f, 90f - effect.effect.r, 0f);
				// Render later moves this transform through objid each frame and keeps its y.
				effect.objid = bobjpool.add(effect.objt);
			}
		}
		// The check and the recording below run even when no visual was created.
		IceProjectileRegressionChecks.WorkerBorn(effect);
		// Type 5 is recorded only with a caster in re_bp, because the cast is attached to it.
		if (define.type == 1) IcePartyWorld.RecordProjectile(effect, define.resource);
		else if (define.type == 5 && effect.re_bp != null) IcePartyWorld.RecordAttachedCast(effect.re_bp, define.skill_id, define.id, define.resource);
	}

	static partial void EffectHit(battle_effect effect, BattleAnimal target, int previousHp)
	{
		IceProjectileRegressionChecks.WorkerHit(effect, target, previousHp);
		t_skill_effect define = Config.get_t_skill_effect(effect.effect.id);
		IcePartyWorld.RecordImpact(target.animal.x, target.animal.y, define.fx_hight / 10000.0, effect.effect.r,
			define.get_effect_scale(effect.re_bp, effect.effect.pre_zhen), define.resource, effect);
	}

	static partial void EffectEnd(battle_effect effect)
	{
		// The recording and the check run before the visual is freed, even for effects that never
		// had one.
		IcePartyWorld.RecordProjectileEnd(effect);
		IceProjectileRegressionChecks.WorkerEnd(effect);
		if (effect.obj != null)
		{
			bobjpool.remove(effect.objid);
			LuaHelper.GetResManager().DeleteEffect(effect.obj);
			// Clearing obj makes Render skip the effect from now on.
			effect.obj = null;
		}
	}

	static partial void ActionPlayed(BattleAnimal actor, string clip, int layer, float speed)
	{
		IcePartyWorld.RecordAction(actor, clip, layer, speed);
	}

	static partial void ItemBorn(battle_item item)
	{
		t_battle_item row = Config.get_t_battle_item(item.item.id);
		// An item that returns here has no visual, and ItemGone does nothing for it.
		if (row == null || string.IsNullOrEmpty(row.resource) || LuaHelper.GetResManager() == null) return;
		item.obj = LuaHelper.GetResManager().CreateEffect(row.resource, self.eff_quatity == 0);
		if (item.obj == null) return;
		item.obj.transform.parent = LuaHelper.GetResManager().UnitRoot;
		// ItemPos sets the position every frame at height 0.1.
		item.objid = bobjpool.add(item.obj.transform);
	}

	static partial void ItemGone(battle_item item)
	{
		if (item.obj == null) return;
		bobjpool.remove(item.objid);
		LuaHelper.GetResManager().DeleteEffect(item.obj);
		item.obj = null;
	}

	/// <summary>
	/// Shows resource on actor's model at its bone (the model itself when it has no such bone);
	/// follow keeps it on the model as it moves, otherwise it is left where the model stands.
	/// </summary>
	public static GameObject Attach(BattleAnimal actor, string bone, string resource, bool follow)
	{
		if (actor == null || actor.objt == null || string.IsNullOrEmpty(resource) || LuaHelper.GetResManager() == null) return null;
		GameObject value = LuaHelper.GetResManager().CreateEffect(resource, self.eff_quatity == 0);
		if (value == null) return null;
		Transform t = value.transform, anchor = string.IsNullOrEmpty(bone) ? null : actor.objt.Find(bone);
		if (anchor == null) anchor = actor.objt;
		// With follow false, the anchor's world position is used as the local position under
		// UnitRoot.
		t.parent = follow ? anchor : LuaHelper.GetResManager().UnitRoot;
		t.localPosition = follow ? Vector3.zero : anchor.position;
		t.localRotation = Quaternion.identity;
		LuaHelper.GetResManager().RestartEffectAtPose(value);
		// The object is not put in bobjpool, so Render never moves it.
		return value;
	}
}
