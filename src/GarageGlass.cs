/*
 * Draws IMGUI decoration from textures it builds in code on first use and then reuses: gradient
 * rounded panels in six finishes, a triangular speech-bubble tip, and white outline icons that
 * take their colour from a tint. Each texture is made by evaluating a coverage or distance formula
 * per pixel and going through the shared Texture helper. Panel styles are cached by size and
 * finish, and icons by glyph. Every texture is also recorded in one list, so Dispose can destroy
 * them all. Tinted draws save GUI.color and restore it afterwards.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EventRental
{
    /// <summary>Painted glass panels, speech tips and outline icons for IMGUI.</summary>
    internal sealed class GarageGlass
    {
        /// <summary>
        /// Panel styles keyed by the packed height, border width and finish value that Surface
        /// computes.
        /// </summary>
        private readonly Dictionary<int, GUIStyle> surfaces = new Dictionary<int, GUIStyle>();
        private readonly Dictionary<Glyph, Texture2D> symbols = new Dictionary<Glyph, Texture2D>();
        /// <summary>
        /// Every texture this instance creates, so Dispose can release all of them in one pass.
        /// </summary>
        private readonly List<Texture2D> owned = new List<Texture2D>();
        private Texture2D speechTip;

        // Top and base gradient colours for each finish.
        private static readonly Color32[] tops = { new Color32(45, 78, 86, 243), new Color32(70, 109, 116, 229),
            new Color32(255, 223, 154, 255), new Color32(45, 77, 84, 157), new Color32(82, 100, 102, 163),
            new Color32(166, 234, 211, 255) };
        /// <summary>
        /// Indexed by (int)Finish, so both arrays must keep one entry per Finish value, in enum
        /// order.
        /// </summary>
        private static readonly Color32[] bases = { new Color32(12, 34, 41, 235), new Color32(26, 57, 65, 225),
            new Color32(236, 157, 72, 255), new Color32(20, 47, 54, 183), new Color32(45, 64, 68, 178),
            new Color32(89, 181, 169, 255) };

        internal enum Finish { Panel, Control, Amber, Inset, Muted, Mint }
        internal enum Glyph { Clock, Wallet, Star, Book, Map, Case, Return, Check, Tool, Arrow, Back, Pin,
            Play, Pause, Sun, Mail, Phone, Help, Settings, Bank }

        public void SpeechTip(Rect rect, bool pointsUp)
        {
            // Unity's object truth test treats a destroyed texture like null, so the tip is
            // rebuilt after its texture has been destroyed.
            if (!speechTip)
            {
                var pixels = new Color32[28 * 16];
                for (var y = 0; y < 16; y++)
                    for (var x = 0; x < 28; x++)
                    {
                        // Coverage of a triangle: row 0 holds only a narrow point at the centre,
                        // and each row up adds 0.875 to the half-width until row 15 spans nearly
                        // all 28 columns. The extra 0.5 and the clamp give a one-pixel
                        // anti-aliased edge.
                        var cover = Mathf.Clamp01((y + .5f) * 28f / 32f
                            - Mathf.Abs(x + .5f - 14f) + .5f);
                        pixels[y * 28 + x] = new Color32(255, 255, 255, (byte)(255 * cover));
                    }
                speechTip = Texture(28, 16, pixels);
                owned.Add(speechTip);
            }
            var previous = GUI.color;
            GUI.color = pointsUp ? new Color32(47, 77, 84, 249) : new Color32(22, 45, 51, 249);
            // Texture rows count from the bottom, so the unflipped texture coordinates point the
            // tip down. Flipping v with (0,1,1,-1) points it up without needing a second texture.
            GUI.DrawTextureWithTexCoords(rect, speechTip, pointsUp
                ? new Rect(0, 1, 1, -1) : new Rect(0, 0, 1, 1));
            // Restoring the colour keeps the tip's tint from leaking into later GUI draws.
            GUI.color = previous;
        }

        private static Texture2D Texture(int width, int height, Color32[] pixels)
        {
            // Clamp wrapping stops bilinear filtering from blending one edge with the opposite
            // edge. HideAndDontSave keeps the texture out of saved scenes, and such objects need
            // an explicit destroy.
            var texture = new Texture2D(width, height, TextureFormat.RGBA32, false)
            { hideFlags = HideFlags.HideAndDontSave, filterMode = FilterMode.Bilinear,
              wrapMode = TextureWrapMode.Clamp };
            texture.SetPixels32(pixels);
            // Passing true frees the CPU-side copy, so these pixels cannot be read back or edited
            // after upload.
            texture.Apply(false, true);
            return texture;
        }

        public void Surface(Rect rect, Finish finish)
        {
            var height = Mathf.Max(2, Mathf.RoundToInt(rect.height));
            // The corner radius is half the shorter side minus one, clamped to 1..24. For a 200x40
            // rect: height 40, border min(24, 20-1) = 19, texture width 46.
            var borderWidth = Mathf.Max(1, Mathf.Min(24, Mathf.FloorToInt(
                Mathf.Min(rect.width, rect.height) * .5f) - 1));
            var width = borderWidth * 2 + 8;
            // Border width stays below 32 and finish below 8, so the packing is unique per
            // combination. The 200x40 Panel example gives (40*32+19)*8+0 = 10392.
            var key = (height * 32 + borderWidth) * 8 + (int)finish;
            GUIStyle style;
            if (!surfaces.TryGetValue(key, out style))
            {
                var pixels = new Color32[width * height];
                for (var y = 0; y < height; y++)
                    for (var x = 0; x < width; x++)
                    {
                        // dx and dy measure how far the pixel lies outside the inner rectangle
                        // inset by borderWidth. Their length subtracted from borderWidth gives a
                        // rounded-rectangle signed distance that is positive inside.
                        var dx = Mathf.Max(0f, Mathf.Abs(x + .5f - width * .5f) - (width * .5f - borderWidth));
                        var dy = Mathf.Max(0f, Mathf.Abs(y + .5f - height * .5f) - (height * .5f - borderWidth));
                        var inside = borderWidth - Mathf.Sqrt(dx * dx + dy * dy);
                        // This runs from 0 at the bottom row to 1 at the top row. The minimum
                        // height of 2 keeps the divisor from being zero.
                        var vertical = y / (height - 1f);
                        var glass = Color.Lerp(bases[(int)finish], tops[(int)finish],
                            Mathf.SmoothStep(0f, 1f, vertical));
                        // Lightens pixels within about 1.6 units of the edge, more strongly toward
                        // the top.
                        var rim = Mathf.Clamp01(1.6f - inside) * (.19f + .54f * vertical);
                        // A faint highlight band peaks at row height-4, near the top. It decays
                        // exponentially away from that row and weakens slightly from left to
                        // right.
                        var pane = .09f * Mathf.Exp(-Mathf.Abs(height - 4 - y) * .28f) * (1 - x * .006f);
                        var a = glass.a;
                        glass = Color.Lerp(glass, Color.white, rim + pane);
                        // The original alpha is restored after the lerp toward white. Pixels more
                        // than 0.35 outside the shape become transparent, which anti-aliases the
                        // outline.
                        glass.a = a * Mathf.Clamp01(inside + .35f);
                        pixels[y * width + x] = glass;
                    }
                var glassTexture = Texture(width, height, pixels);
                owned.Add(glassTexture);
                // The texture height equals the rect's rounded height, so only a horizontal border
                // is needed. The eight middle columns stretch while the rounded ends keep their
                // shape.
                style = new GUIStyle { border = new RectOffset(borderWidth, borderWidth, 0, 0) };
                style.normal.background = glassTexture;
                surfaces.Add(key, style);
            }
            style.Draw(rect, GUIContent.none, false, false, false, false);
        }

        // 24x24 outline symbols, each on its own 48x48 texture, scaled by IMGUI.
        private static float Segment(Vector2 p, Vector2 a, Vector2 b)
        {
            var d = b - a;
            // Projects p onto ab, clamps to the segment's ends, and returns the distance to that
            // nearest point.
            return (p - a - d * Mathf.Clamp01(Vector2.Dot(p - a, d) / d.sqrMagnitude)).magnitude;
        }

        public void Icon(Glyph glyph, Rect rect, Color tint)
        {
            Texture2D texture;
            if (!symbols.TryGetValue(glyph, out texture))
            {
                var lines = new List<Vector2[]>();
                var circles = new List<Vector3>(); // centre x/y and radius in 24px units
                // Turns a flat x,y list into one polyline in 24-unit icon coordinates. In these
                // coordinates y grows downward.
                System.Action<float[]> add = coords =>
                {
                    var points = new Vector2[coords.Length / 2];
                    for (var i = 0; i < points.Length; i++) points[i] = new Vector2(coords[2 * i], coords[2 * i + 1]);
                    lines.Add(points);
                };
                switch (glyph)
                {
                    // A glyph with no case leaves both lists empty, which produces a fully
                    // transparent texture.
                    case Glyph.Mail: add(new[] { 3f,6,21,6,21,18,3,18,3,6,12,13,21,6 }); break;
                    case Glyph.Phone: add(new[] { 6f,3.5f,9,4,10.5f,8,8.5f,10,10,13,14,16,16,14,20,15.5f,20.5f,18,18,21,14,20,9,17,5,12,3.5f,7,6,3.5f }); break;
                    case Glyph.Help: circles.Add(new Vector3(12,12,9)); add(new[] { 9f,9,10,7,13,7,15,9,14,11,12,12,12,14 }); add(new[] { 12f,16.5f,12,17 }); break;
                    case Glyph.Settings: add(new[] { 4f,7,10,7 }); add(new[] { 15f,7,20,7 }); circles.Add(new Vector3(12.5f,7,2.5f)); add(new[] { 4f,16,6,16 }); circles.Add(new Vector3(8.5f,16,2.5f)); add(new[] { 11f,16,20,16 }); break;
                    case Glyph.Bank: add(new[] { 3f,9,12,4,21,9,3,9 }); add(new[] { 6f,11,6,17 }); add(new[] { 12f,11,12,17 }); add(new[] { 18f,11,18,17 }); add(new[] { 4f,20,20,20 }); break;
                    case Glyph.Clock: circles.Add(new Vector3(12, 12, 8.6f)); add(new[] { 12f, 6.5f, 12, 12, 16, 14 }); break;
                    case Glyph.Wallet:
                        add(new[] { 19f,7, 19,5, 5,7, 5,19, 20,19, 20,8, 6,8 });
                        add(new[] { 20f,12, 15,12, 15,15, 20,15 });
                        break;
                    case Glyph.Star: add(new[] { 12f, 3, 14.8f, 8.8f, 21, 9.8f, 16.4f, 14.4f, 17.4f, 21, 12, 17.8f, 6.5f, 21, 7.6f, 14.4f, 3, 9.8f, 9.3f, 8.8f, 12, 3 }); break;
                    case Glyph.Book:
                        add(new[] { 5f,5, 18,5, 18,20, 5,20, 5,5 });
                        add(new[] { 8f,5, 8,20 });
                        add(new[] { 11f,9, 15,9 });
                        break;
                    case Glyph.Map:
                        add(new[] { 3f,6, 9,4, 15,7, 21,5, 21,18, 15,20, 9,17, 3,19, 3,6 });
                        add(new[] { 9f,4, 9,17 });
                        add(new[] { 15f,7, 15,20 });
                        break;
                    case Glyph.Case:
                        add(new[] { 3f,8, 21,8, 21,20, 3,20, 3,8 });
                        add(new[] { 8f,8, 8,5, 16,5, 16,8 });
                        add(new[] { 4f,13, 20,13 });
                        break;
                    case Glyph.Return: add(new[] { 9f,5, 4,10, 9,15 }); add(new[] { 5f,10, 15,10, 19,13, 19,16, 16,19, 10,19 }); break;
                    case Glyph.Check: add(new[] { 4f,12, 9,17, 20,6 }); break;
                    case Glyph.Tool: add(new[] { 19f,4, 15,8, 17,11, 21,7, 21,12, 17,15, 14,14, 7,21, 3,17, 11,10, 10,7, 13,3, 17,3 }); break;
                    case Glyph.Arrow: add(new[] { 8f,4, 16,12, 8,20 }); break;
                    case Glyph.Back: add(new[] { 16f,4, 8,12, 16,20 }); break;
                    case Glyph.Pin: circles.Add(new Vector3(12, 10, 2.4f)); add(new[] { 12f,21, 6,13, 5,9, 7,5, 11,3, 15,3.5f, 19,7, 19,11, 17,15, 12,21 }); break;
                    case Glyph.Play: add(new[] { 7f,4, 20,12, 7,20, 7,4 }); break;
                    case Glyph.Pause: add(new[] { 8f,5, 8,19 }); add(new[] { 16f,5, 16,19 }); break;
                    case Glyph.Sun:
                        circles.Add(new Vector3(12, 12, 4));
                        for (var ray = 0; ray < 8; ray++)
                        {
                            // Eight rays at 45 degree steps, each running from radius 7 to radius
                            // 9 around the central circle of radius 4.
                            var angle = ray * Mathf.PI / 4f;
                            var direction = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                            lines.Add(new[] { new Vector2(12, 12) + direction * 7f,
                                new Vector2(12, 12) + direction * 9f });
                        }
                        break;
                }
                var pixels = new Color32[48 * 48];
                for (var y = 0; y < 48; y++)
                    for (var x = 0; x < 48; x++)
                    {
                        // Maps a texel centre to icon units and flips y, because texture rows
                        // count upward. For example, texel (0,0) becomes (0.25, 23.75).
                        var p = new Vector2((x + .5f) * 24f / 48f, 24f - (y + .5f) * 24f / 48f);
                        var distance = 24f;
                        foreach (var points in lines)
                            for (var i = 1; i < points.Length; i++)
                                distance = Mathf.Min(distance, Segment(p, points[i - 1], points[i]));
                        foreach (var circle in circles)
                            distance = Mathf.Min(distance, Mathf.Abs((p - new Vector2(circle.x, circle.y)).magnitude - circle.z));
                        // Fully opaque within 0.68 units of a stroke and clear beyond 1.18, so
                        // strokes are about 2.4 units wide with a soft edge.
                        var alpha = Mathf.Clamp01((1.18f - distance) * 2f);
                        // Icons are white so the GUI.color tint set below sets their final colour.
                        pixels[y * 48 + x] = new Color(1, 1, 1, alpha);
                    }
                texture = Texture(48, 48, pixels);
                owned.Add(texture);
                symbols.Add(glyph, texture);
            }
            var previousColor = GUI.color;
            GUI.color = tint;
            GUI.DrawTexture(rect, texture);
            GUI.color = previousColor;
        }

        public void Dispose()
        {
            // Destroys each texture made by SpeechTip, Surface and Icon. HideAndDontSave textures
            // are not unloaded automatically.
            foreach (var texture in owned) Object.Destroy(texture);
        }
    }
}
