// The stand-in player that IcePcTest.exe runs: installers by load type, the first scene, MonoBehaviour messages in
// Unity's order (with DefaultExecutionOrder), coroutines, deferred Destroy, and Application.Quit's code after wantsToQuit.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class PlayerLoopTests
{
    internal static readonly List<string> Log = new List<string>();
    static int refusals, firstFrame;
    // Frames of this run (other tests may have run frames earlier in the process).
    static int F => Time.frameCount - firstFrame;

    [RuntimeInitializeOnLoadMethod] static void AfterScene() => Log.Add("init:AfterSceneLoad");
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void BeforeScene()
    {
        Log.Add("init:BeforeSceneLoad");
        firstFrame = Time.frameCount;
        SceneManager.sceneLoaded += (s, m) => Log.Add("sceneLoaded:" + s.name);
        Application.wantsToQuit += () => refusals++ > 0;
        new GameObject("late").AddComponent<Late>();
        new GameObject("early").AddComponent<Early>();
    }
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)] static void Subsystems() => Log.Add("init:SubsystemRegistration");

    [DefaultExecutionOrder(-100)]
    class Early : MonoBehaviour
    {
        void Update() { if (F <= 2) Log.Add("Early.Update" + F); if (F >= 4) Application.Quit(7); }
        void OnApplicationQuit() => Log.Add("OnApplicationQuit" + F);
    }

    class Late : MonoBehaviour
    {
        void Awake() => Log.Add("Awake");
        void OnEnable() => Log.Add("OnEnable");
        IEnumerator Start() { Log.Add("Start"); yield return Nested(); Log.Add("after nested"); yield return new WaitForEndOfFrame(); Log.Add("end of frame" + F); }
        IEnumerator Nested() { yield return null; Log.Add("nested" + F); }
        void Update()
        {
            if (F <= 2) Log.Add("Late.Update" + F);
            if (F == 3) { Destroy(gameObject); Log.Add("still alive:" + (this != null)); }
        }
        void LateUpdate() { if (F <= 2) Log.Add("LateUpdate" + F); }
        void OnDisable() => Log.Add("OnDisable");
        void OnDestroy() => Log.Add("OnDestroy");
    }

    [Fact]
    public void LifecycleRunsInUnityOrderAndQuitCodeEndsTheRun()
    {
        System.Environment.SetEnvironmentVariable("UNITY_PLAYER_FAST", "1");
        // Objects other tests left behind would otherwise take part in this run.
        foreach (var g in Object.FindObjectsOfType<GameObject>(true)) if (g != null && g.transform.parent == null) Object.DestroyImmediate(g);
        int code = PlayerLoop.Run(typeof(PlayerLoopTests).Assembly);
        Assert.Equal(7, code);
        Assert.Equal(new[] {
            "init:SubsystemRegistration", "init:BeforeSceneLoad", "Awake", "OnEnable", "sceneLoaded:Main", "init:AfterSceneLoad",
            "Start", "Early.Update1", "Late.Update1", "LateUpdate1",
            "Early.Update2", "Late.Update2", "nested2", "after nested", "LateUpdate2", "end of frame2",
            "still alive:True", "OnDisable", "OnDestroy", "OnApplicationQuit5" }, Log);
        Assert.Equal(2, refusals);
    }
}
