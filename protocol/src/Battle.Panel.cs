/// <summary>The battle screen that shows the units' health bars.</summary>
public static partial class Battle
{
	public static BattlePanel battle_panel;
}
