using System;

/// <summary>Angle, distance and sight rules on fixed-point positions (10000 per world unit).</summary>
public static class BattleOperation
{
	/// <summary>Degrees from (x, y) toward (xx, yy): 0 along +x, 90 along +y. The same point gives 0.</summary>
	public static int get_r(int x, int y, int xx, int yy)
	{
		return checkr(Math.Atan2((double)yy - y, (double)xx - x) * 180.0 / Math.PI);
	}

	/// <summary>Rounds to whole degrees in 0..359, e.g. -90 gives 270 and 450 gives 90.</summary>
	public static int checkr(double r)
	{
		int value = (int)(Math.Round(r) % 360);
		return value < 0 ? value + 360 : value;
	}

	/// <summary>The point distance away from (x, y) at angle r.</summary>
	public static int[] add_distance2(int x, int y, int r, int distance)
	{
		double angle = r * Math.PI / 180.0;
		return new[] { x + (int)Math.Round(Math.Cos(angle) * distance), y + (int)Math.Round(Math.Sin(angle) * distance) };
	}

	/// <summary>
	/// A walkable point drawn from the battle's seeded random, so every peer with the same seed
	/// draws the same points. Falls back to the map centre.
	/// </summary>
	public static int[] get_avilialbe_xy()
	{
		int width = Math.Max(1, BattleGrid.width_) * BattlePlayers.GRID, height = Math.Max(1, BattleGrid.height_) * BattlePlayers.GRID;
		for (int attempt = 0; attempt < 200; attempt++)
		{
			int x = BattlePlayers.random(0, width), y = BattlePlayers.random(0, height);
			if (BattleGrid.can_move(x, y)) return new[] { x, y };
		}
		return new[] { width / 2, height / 2 };
	}

	/// <summary>
	/// Whether viewer's camp sees target: always its own camp; others unless the target is
	/// invisible or hides in grass the viewer is not standing in.
	/// </summary>
	public static bool can_see(BattleAnimal viewer, BattleAnimal target)
	{
		if (viewer == null || target == null) return false;
		if (viewer == target || viewer.animal.camp == target.animal.camp) return true;
		if (target.attr.is_yinshen()) return false;
		return target.cao == 0 || target.cao == viewer.cao;
	}
}
