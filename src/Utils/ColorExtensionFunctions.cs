using UnityEngine;

namespace Utils.ColorExtensionFunctions
{
    public static class ColorExtensionFunctions
    {
        /// <summary>
        /// The same colour with another alpha.
        /// </summary>
        public static Color ColorWithAlpha(this Color c, float alpha)
        {
            return new Color(c.r, c.g, c.b, alpha);
        }
    }
}
