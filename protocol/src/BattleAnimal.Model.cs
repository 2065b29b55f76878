/// <summary>The actor's animated model, and the battle playing its animations on it.</summary>
public partial class BattleAnimal
{
	public unit unit;
}

public static partial class BattlePlayers
{
	static partial void PlayOnModel(BattleAnimal actor, string clip, float speed)
	{
		if (actor.unit != null && actor.unit.has_atcion(clip)) actor.unit.action(0, clip, speed);
	}
}
