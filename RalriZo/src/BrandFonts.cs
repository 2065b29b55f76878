using System;
using System.Drawing;
namespace RalriZo {
 /// <summary>
 /// The launcher's two faces. Display is the wide brand face for the title (TextAt keeps it for
 /// English and the "ICE CLASH" mark only); Body follows the locale's UI font. A face the system
 /// lacks falls back to the generic sans serif, so drawing never fails for a missing font.
 /// </summary>
 public sealed class BrandFonts : IDisposable {
  public readonly FontFamily Display=Load("Bahnschrift"), Body=Load(DesktopLocale.BodyFont);
  private static FontFamily Load(string name){ try{ return new FontFamily(name); }catch(ArgumentException){ return new FontFamily(System.Drawing.Text.GenericFontFamilies.SansSerif); } }
  public void Dispose(){ Display.Dispose(); Body.Dispose(); }
 }
}
