/*
 * Shared UI palette of light and dark pairs for green, red and purple plus a light grey; the light
 * shades carry low alpha so they tint rather than cover.
 */
using UnityEngine;
namespace Veldador.UI { public static class ColorReferences  { 
    public static Color LightGreen = new Color32(148, 218, 152, 40);
    public static Color DarkGreen = new Color32(75, 117, 77, 255);

    public static Color LightRed = new Color32(255, 0, 0, 100);
    public static Color DarkRed = new Color32(117, 75, 78, 255);

    public static Color LightPurple = new Color32(174, 160, 255, 38);
    public static Color DarkPurple = new Color32(76, 65, 148, 255);

    public static Color LightGrey = new Color32(250, 250, 250, 255);
};
}
