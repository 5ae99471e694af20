/*
 * Small helpers for the plugin's immediate-mode GUI: they turn screen fractions into pixels, build
 * GUIStyles with a size or a solid background, and give the temporary cache path.
 */
using System.IO;
using UnityEngine;

namespace PM.Utils {
    public static class PMUtils {
        public static readonly string DirSeparator = Path.DirectorySeparatorChar.ToString();

        public static string TemporaryCachePath {
            get { return Application.temporaryCachePath; }
        }

        public static int GetPixelHeight(float screenRatio) {
            // Truncates toward zero; for example, 0.15 of a 1920-pixel height is 288.
            return (int)(Screen.height * screenRatio);
        }

        public static int GetPixelWidth(float screenRatio) {
            return (int)(Screen.width * screenRatio);
        }

        public static GUIStyle CreateStyle(GUIStyle baseStyle, int fontSize) {
            // Works on a copy, so the base style stays unchanged.
            var style = new GUIStyle(baseStyle);
            style.fontSize = fontSize;
            return style;
        }

        public static GUIStyle CreateStyle(GUIStyle baseStyle, Color background, float backgroundAlpha, Color textColor, int fontSize) {
            var style = CreateStyle(baseStyle, fontSize);
            background.a = backgroundAlpha;
            // GUI stretches the 1×1 texture over the whole area. backgroundAlpha replaces the
            // colour's own alpha.
            style.normal.background = CreateColorTexture(1, 1, background);
            style.normal.textColor = textColor;
            return style;
        }

        public static Texture2D CreateColorTexture(int width, int height, Color color) {
            var texture = new Texture2D(width, height, TextureFormat.ARGB32, false);
            for (int y = 0; y < height; y++) {
                for (int x = 0; x < width; x++) {
                    texture.SetPixel(x, y, color);
                }
            }
            // Apply uploads the set pixels to the GPU; without it, the texture would not show
            // them.
            texture.Apply();
            return texture;
        }
    }
}
