/// <summary>
/// The signed-in player as the client holds it, and the effect quality setting (0: low, for which
/// ResourceManager.CreateEffect takes an effect's "_low" prefab where the game ships one).
/// </summary>
public static class self
{
	public static landaren.player_t player;
	public static int eff_quatity;
}
