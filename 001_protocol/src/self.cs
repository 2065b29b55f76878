/// <summary>
/// The signed-in player as the client holds it, and the effect quality setting (0: low, which
/// asks ResourceManager.CreateEffect for the plain variant).
/// </summary>
public static class self
{
	public static landaren.player_t player;
	public static int eff_quatity;
}
