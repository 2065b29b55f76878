using System;

/// <summary>
/// The NPC navigation check (--ice-npc-navigation-checks): bots and monsters only walk their
/// navigation routes between random walkable goals, with no combat decisions, so the routes
/// can be observed on their own.
/// </summary>
public static class IceNpcNavigationChecks
{
    public static bool Active { get { return Array.IndexOf(Environment.GetCommandLineArgs(), "--ice-npc-navigation-checks") >= 0 && BattlePlayers.start; } }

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
