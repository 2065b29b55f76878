using System;
using System.Collections.Generic;

/// <summary>
/// An NPC's current route as the AI reads it. Active while the NPC follows it; Failed when the last
/// plan found no way or the NPC stopped making progress, in which case FailedUntil is the tick
/// (BattlePlayers.zhen) before which the same goal is not planned again.
/// </summary>
public class IceNpcRoute
{
	public bool Active;
	public bool Failed;
	public int FailedUntil;
	internal BattleAnimal Actor;
	internal int GoalX, GoalY;
	internal bool Direct;
	internal readonly List<Vector2i> Points = new List<Vector2i>();
	internal int Index, Direction = -1, ProgressAt;
	internal double BestDistance;
}

/// <summary>
/// Plans and follows routes for bots and monsters over the navigation mesh at the battle's 20 Hz
/// tick. Goal sets a destination, Tick steers the actor toward the next corner with
/// BattlePlayers.Move1 and stops it on arrival, Stop ends the route.
/// </summary>
public static class IceNpcNavigation
{
	/// <summary>Ticks a failed goal waits before it is planned again (2 seconds).</summary>
	const int RetryTicks = 40;
	/// <summary>Ticks without getting 300 units closer to the next corner before a route fails.</summary>
	const int StuckTicks = 30;
	/// <summary>A new goal closer than this to the current one keeps the current route.</summary>
	const int SameGoal = 2000;

	static readonly Dictionary<string, IceNpcRoute> routes = new Dictionary<string, IceNpcRoute>();

	/// <summary>Every plan made since the program started, for the performance report.</summary>
	public static int TotalPlans { get; private set; }

	public static void Reset()
	{
		routes.Clear();
	}

	static IceNpcRoute Route(BattleAnimal actor, bool create)
	{
		IceNpcRoute route;
		// A new actor object under an existing guid gets a fresh route.
		if (routes.TryGetValue(actor.animal.guid, out route) && ReferenceEquals(route.Actor, actor)) return route;
		if (!create) return null;
		route = new IceNpcRoute { Actor = actor };
		routes[actor.animal.guid] = route;
		return route;
	}

	public static IceNpcRoute Inspect(BattleAnimal actor)
	{
		return actor == null ? new IceNpcRoute() : Route(actor, false) ?? new IceNpcRoute();
	}

	/// <summary>
	/// Ends the route and stops the actor if the route was moving it. A failure stays recorded.
	/// </summary>
	public static void Stop(BattleAnimal actor)
	{
		IceNpcRoute route = actor == null ? null : Route(actor, false);
		if (route == null || !route.Active) return;
		route.Active = false;
		route.Points.Clear();
		if (actor.animal.is_move) BattlePlayers.Stop1(actor, actor.animal.r);
	}

	/// <summary>
	/// Heads for (x, y). direct goes in a straight line (the caller has checked it with Clear);
	/// otherwise the way is planned over the navigation mesh. A goal off walkable ground or
	/// beyond reach fails the route until FailedUntil.
	/// </summary>
	public static void Goal(BattleAnimal actor, int x, int y, bool direct)
	{
		if (actor == null) return;
		IceNpcRoute route = Route(actor, true);
		int now = BattlePlayers.zhen;
		bool sameGoal = Near(route.GoalX, route.GoalY, x, y, SameGoal);
		if (route.Active && route.Direct == direct && sameGoal) return;
		if (route.Failed && now < route.FailedUntil && sameGoal) return;
		route.GoalX = x;
		route.GoalY = y;
		route.Direct = direct;
		route.Points.Clear();
		TotalPlans++;
		if (BattleGrid.can_move(x, y)) {
			if (direct) route.Points.Add(new Vector2i(x, y));
			else {
				List<int> path = NavUtil.GetPathFromNavMesh(actor.animal.x, actor.animal.y, x, y);
				for (int i = 0; i + 1 < path.Count; i += 2) route.Points.Add(new Vector2i(path[i], path[i + 1]));
			}
		}
		if (route.Points.Count == 0) {
			Fail(actor, route, now);
			return;
		}
		route.Active = true;
		route.Failed = false;
		route.Index = 0;
		route.Direction = -1;
		route.ProgressAt = now;
		route.BestDistance = double.MaxValue;
	}

	static void Fail(BattleAnimal actor, IceNpcRoute route, int now)
	{
		bool wasActive = route.Active;
		route.Active = false;
		route.Failed = true;
		route.FailedUntil = now + RetryTicks;
		route.Points.Clear();
		if (wasActive && actor.animal.is_move) BattlePlayers.Stop1(actor, actor.animal.r);
	}

	/// <summary>
	/// One battle tick of following: passes every corner within reach of this tick's step, stops
	/// at the end, fails a route that stops making progress, and turns the actor toward the next
	/// corner when its heading changes or it is standing.
	/// </summary>
	public static void Tick(BattleAnimal actor)
	{
		IceNpcRoute route = actor == null ? null : Route(actor, false);
		if (route == null || !route.Active) return;
		int now = BattlePlayers.zhen;
		int x = actor.animal.x, y = actor.animal.y;
		// A tick's step is speed / 1.2 / 20 units; a corner within 60% of it (at least 350) is
		// reached.
		double step = actor.attr.speed() / 1.2 / 20.0;
		double reach = Math.Max(350.0, step * 0.6);
		while (route.Index < route.Points.Count && Distance(x, y, route.Points[route.Index]) <= reach) {
			route.Index++;
			route.BestDistance = double.MaxValue;
		}
		if (route.Index >= route.Points.Count) {
			route.Active = false;
			route.Points.Clear();
			BattlePlayers.Stop1(actor, actor.animal.r);
			return;
		}
		Vector2i next = route.Points[route.Index];
		double distance = Distance(x, y, next);
		if (distance < route.BestDistance - 300) {
			route.BestDistance = distance;
			route.ProgressAt = now;
		} else if (now - route.ProgressAt > StuckTicks) {
			Fail(actor, route, now);
			return;
		}
		int direction = BattleOperation.get_r(x, y, next.x, next.y);
		if (direction != route.Direction || !actor.animal.is_move) {
			BattlePlayers.Move1(actor, direction);
			route.Direction = direction;
		}
	}

	/// <summary>
	/// True when the straight line from (x, y) to (xx, yy) stays on walkable ground, sampled every
	/// 1000 units with both ends included.
	/// </summary>
	public static bool Clear(int x, int y, int xx, int yy)
	{
		double length = Math.Sqrt(((double)xx - x) * ((double)xx - x) + ((double)yy - y) * ((double)yy - y));
		int steps = (int)Math.Ceiling(length / 1000.0);
		for (int i = 0; i <= steps; i++) {
			long px = steps == 0 ? x : x + (long)Math.Round(((double)xx - x) * i / steps);
			long py = steps == 0 ? y : y + (long)Math.Round(((double)yy - y) * i / steps);
			if (!BattleGrid.can_move(px, py)) return false;
		}
		return true;
	}

	static bool Near(int x, int y, int xx, int yy, int range)
	{
		long dx = (long)x - xx, dy = (long)y - yy;
		return dx * dx + dy * dy < (long)range * range;
	}

	static double Distance(int x, int y, Vector2i p)
	{
		double dx = (double)p.x - x, dy = (double)p.y - y;
		return Math.Sqrt(dx * dx + dy * dy);
	}
}
