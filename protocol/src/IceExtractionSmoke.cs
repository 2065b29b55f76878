using UnityEngine;

/// <summary>
/// The local-test smoke run (--ice-smoke, --ice-combat-smoke, --ice-end-smoke): once the shell
/// reaches the lobby it starts the match through IcePcGame.StartMatch, as the lobby's battle
/// button does. IceLocalTestOverlay then judges the running battle, logs the result and quits.
/// While it drives the game the local player takes no raid damage, so the observation window
/// never ends early on a death.
/// </summary>
public sealed class IceExtractionSmoke : MonoBehaviour
{
    static IceExtractionSmoke instance;
    bool started;

    public static bool DamageProtected { get { return instance != null; } }

    void Awake() { instance = this; }

    void OnDestroy() { if (instance == this) instance = null; }

    void Update()
    {
        if (started || IcePcGame.Mode != IcePcGame.PcMode.Lobby) return;
        started = true;
        bool ok = IcePcGame.StartMatch();
        Debug.Log("ICE_LOCAL_SMOKE_START " + (ok ? "match" : "refused"));
        if (!ok)
        {
            Debug.LogError("ICE_LOCAL_SMOKE_FAIL: the local match did not start from the lobby.");
            Application.Quit(2);
        }
    }
}
