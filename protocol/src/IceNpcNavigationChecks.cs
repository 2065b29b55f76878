/// <summary>
/// The NPC navigation check that IceBotTactics and IceMonsterTactics ask each tick before their own
/// decisions. No argument or setting of the game turns it on, so it is never active and the
/// tactics always decide for themselves.
/// </summary>
public static class IceNpcNavigationChecks
{
    public static bool Active { get { return false; } }

    /// <summary>Runs only while Active, which it never is, so there is nothing to do.</summary>
    public static void SimulationTick(BattleAnimal actor)
    {
    }
}
