using Xunit;

/// <summary>
/// Navigation over the shipped map Resources/nmi/field: a 48 x 48 unit field with an 8 x 8 block in
/// the middle (20..28 on both axes) and one bush at x 6..12, z 34..42. Coordinates are the battle's
/// fixed-point units (1/10000 of a world unit).
/// </summary>
[Collection("battle world")]
public class NavigationTests
{
	[Fact]
	public void BotRulesAreDeterministicAndBounded()
	{
		// FNV-1a: the same seed on every runtime, never negative.
		Assert.Equal(597150807, IceBotRules.StableSeed("1001"));
		Assert.All(new[] { "", "bot-3", "9999999", "玩家" }, g => Assert.InRange(IceBotRules.StableSeed(g), 0, int.MaxValue));
		Assert.Equal(new[] { 0, 3, -1 }, new[] { IceBotRules.TierIndex("baseline"), IceBotRules.TierIndex("advanced"), IceBotRules.TierIndex("elite") });
		Assert.True(IceBotRules.ReactionTicks(3, 95) < IceBotRules.ReactionTicks(0, 10));
		Assert.InRange(IceBotRules.ThinkTicks(3, 95), 3, 8);
		Assert.InRange(IceBotRules.SkillChance(3, 95), 20, 90);

		// Retreat starts below 30% hp and holds until 55%.
		Assert.True(IceBotRules.KeepRetreating(false, .29, 50, false, 0));
		Assert.True(IceBotRules.KeepRetreating(true, .5, 50, false, 0));
		Assert.False(IceBotRules.KeepRetreating(true, .56, 50, false, 0));
		Assert.True(IceBotRules.KeepRetreating(false, 1, 0, true, 0));
		Assert.Equal(7, IceBotRules.ReconciledRemaining(10, 5, 2));
		Assert.Equal(0, IceBotRules.ReconciledRemaining(1, 9, 0));
		// A target in a bush is seen only from the same bush.
		Assert.True(IceBotRules.Visible(true, true, false, 2, 2, 100, 400, true));
		Assert.False(IceBotRules.Visible(true, true, false, 0, 2, 100, 400, true));
		Assert.False(IceBotRules.Visible(true, false, false, 0, 0, 100, 400, true));

		var bag = new IceBotRules.Budget(0) { Ammo = 3, Medicines = 1 };
		bag.Configure(100101, 1, 2);
		Assert.True(bag.Spend(100101, 1, 0, true));
		Assert.True(bag.Spend(100101, 1, 0, true));
		// Two uses wear the weapon's last point: it can no longer fire in extraction mode.
		Assert.False(bag.CanSpend(100101, 1, 0, true));
		Assert.Equal(new[] { 1, 2, 2 }, new[] { bag.Ammo, bag.Shots, bag.AmmoSpent });
		bag.RecordDamage(10);
		bag.RecordDamage(25);
		bag.RecordDamage(30);
		Assert.Equal(2, bag.Hits);
		Assert.True(bag.CompleteHeal(40));
		Assert.False(bag.CompleteHeal(41));
		Assert.Equal(340, bag.NextHealTick);
	}
}
