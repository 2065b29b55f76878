// Stand-in helper for Texture2D.LoadImage/EncodeToPNG: decodes and encodes with System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace UnityEngine
{
    static class ImageCodec
    {
        internal static bool Decode(Texture2D t, byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            // Unreadable data leaves the texture unchanged here. Unity's LoadImage replaces it
            // with a small error image.
            try
            {
                using (var ms = new MemoryStream(data))
                using (var bmp = new Bitmap(ms))
                {
                    t.Reinitialize(bmp.Width, bmp.Height);
                    var px = new Color32[bmp.Width * bmp.Height];
                    for (int y = 0; y < bmp.Height; y++)
                        for (int x = 0; x < bmp.Width; x++)
                        {
                            var c = bmp.GetPixel(x, bmp.Height - 1 - y);
                            px[y * bmp.Width + x] = new Color32(c.R, c.G, c.B, c.A);
                        }
                    t.SetPixels32(px);
                    return true;
                }
            }
            catch (Exception) { return false; }
        }

        internal static byte[] EncodePng(Texture2D t)
        {
            using (var bmp = new Bitmap(t.width, t.height, PixelFormat.Format32bppArgb))
            {
                var px = t.GetPixels32();
                for (int y = 0; y < t.height; y++)
                    for (int x = 0; x < t.width; x++)
                    {
                        var c = px[y * t.width + x];
                        bmp.SetPixel(x, t.height - 1 - y, System.Drawing.Color.FromArgb(c.a, c.r, c.g, c.b));
                    }
                using (var ms = new MemoryStream()) { bmp.Save(ms, ImageFormat.Png); return ms.ToArray(); }
            }
        }
    }
}
