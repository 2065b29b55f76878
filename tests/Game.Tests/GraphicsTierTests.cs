// The graphics tier: Low/Medium/High applied to the quality settings and saved, and kept by the
// watchdog (four polls a second) when something else changes them or writes the preference.
using System.Reflection;
using UnityEngine;
using Xunit;

[Collection("IceLocale")]
public class GraphicsTierTests
{
    // One Update with its quarter-second poll due (the stand-in's clock moves only inside the player loop).
    static void Frame(IcePcGraphics graphics)
    {
        typeof(IcePcGraphics).GetField("pollAt", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(graphics, 0f);
        typeof(IcePcGraphics).GetMethod("Update", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(graphics, null);
    }

    [Fact]
    public void TierIsAppliedSavedAndReappliedByTheWatchdog()
    {
        string data = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ice-graphics-" + System.Guid.NewGuid().ToString("N"));
        string previous = System.Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
        System.Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", data);   // the prefs file goes there
        var graphics = new GameObject("IcePcGraphics").AddComponent<IcePcGraphics>();
        try
        {
            IcePcGraphics.SetTier(2);
            Assert.Equal(2, QualitySettings.GetQualityLevel());
            Assert.Equal(4, QualitySettings.antiAliasing);
            Assert.Equal(ShadowQuality.All, QualitySettings.shadows);
            Assert.Equal(2, PlayerPrefs.GetInt(IcePcGraphics.PreferenceKey, -1));
            Assert.Equal(IceLocalization.T("高 · 精细"), IcePcGraphics.TierLabel);
            QualitySettings.antiAliasing = 0;                       // changed behind the tier's back
            QualitySettings.globalTextureMipmapLimit = 1;
            Frame(graphics);
            Assert.Equal(4, QualitySettings.antiAliasing);
            Assert.Equal(0, QualitySettings.globalTextureMipmapLimit);
            PlayerPrefs.SetInt(IcePcGraphics.PreferenceKey, 0);     // another path stores Low
            Frame(graphics);
            Assert.Equal(0, IcePcGraphics.Tier);
            Assert.Equal(0, QualitySettings.GetQualityLevel());
            Assert.Equal(0, QualitySettings.antiAliasing);
            Assert.Equal(ShadowQuality.Disable, QualitySettings.shadows);
            IcePcGraphics.SetTier(7);                                // clamped to High
            Assert.Equal(2, IcePcGraphics.Tier);
        }
        finally
        {
            IcePcGraphics.SetTier(1);
            Object.DestroyImmediate(graphics.gameObject);
            System.Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", previous);
            System.IO.Directory.Delete(data, true);
        }
    }
}
