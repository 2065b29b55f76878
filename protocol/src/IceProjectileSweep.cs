/// <summary>
/// Where a projectile is shown leaving its owner: the effect's start point (sx, sy), in the
/// battle's 1/10000 units.
/// </summary>
public static class IceProjectileSweep
{
    public static void PresentationLaunch(BattleDB.battle_effect effect, BattleDB.t_skill_effect config, out int launchX, out int launchZ)
    {
        launchX = effect.effect.sx;
        launchZ = effect.effect.sy;
    }
}
