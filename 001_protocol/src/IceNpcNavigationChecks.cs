/// <summary>
/// The NPC navigation check that IceBotTactics and IceMonsterTactics ask each tick: while it is
/// active, bots and monsters only walk their navigation routes between random walkable goals, with
/// no combat decisions. No argument or setting of the game turns it on, so it is never active.
/// </summary>
public static class IceNpcNavigationChecks
{
    public static bool Active { get { return false; } }

    public static void SimulationTick(BattleAnimal actor)
    {
        if (actor == null || actor.is_die || actor.animal.hp <= 0) { IceNpcNavigation.Stop(actor); return; }
        // Each finished or failed route is followed by a new goal at a walkable random point.
        IceNpcRoute route = IceNpcNavigation.Inspect(actor);
        if (route == null || !route.Active)
        {
            int[] goal = BattleOperation.get_avilialbe_xy();
            IceNpcNavigation.Goal(actor, goal[0], goal[1], false);
        }
        IceNpcNavigation.Tick(actor);
    }
}
