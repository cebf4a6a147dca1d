// Stand-in for the Unity engine (UnityEngine): what the player sees of pictures made at run time, for `show`.
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.StandIn
{
    public static partial class PlayerHooks
    {
        static partial void RegisterSenses()
        {
            Describers.Add(Picture);
        }

        // A texture drawn at run time (a painting; placeholder art is 2x2): its size and its colours after the most
        // common one (the paper), by share of the pixels.
        static string Picture(GameObject g)
        {
            var graphic = g.GetComponent<Graphic>();
            var texture = graphic is RawImage raw ? raw.texture as Texture2D : graphic is Image image && image.sprite != null ? image.sprite.texture : null;
            if (texture == null || !graphic.enabled || texture.width * texture.height <= 4) return null;
            var pixels = texture.GetPixels32();
            var shares = pixels.GroupBy(p => (p.r, p.g, p.b)).OrderByDescending(c => c.Count()).Skip(1)
                .Where(c => c.Count() * 1000 >= pixels.Length).Take(3)
                .Select(c => $"#{c.Key.r:X2}{c.Key.g:X2}{c.Key.b:X2} {(c.Count() * 100f / pixels.Length).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture)}%");
            var inks = string.Join(", ", shares);
            return $"[picture {texture.width}x{texture.height}{(inks.Length > 0 ? ": " + inks : ", blank")}]";
        }
    }
}
