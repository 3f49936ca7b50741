// Stand-in for NGUI's widgets: they hold what the game sets (colour, width, text, tween direction).
// A press reaches a widget's behaviours as SendMessage("OnPress", bool), as NGUI's UICamera does.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public Color color = Color.white;
    public int width;
}

public class UISprite : UIWidget { }

public class UILabel : UIWidget
{
    public string text = string.Empty;
}

public class UITweener : MonoBehaviour
{
    public float tweenFactor;
    public void PlayForward() { tweenFactor = 1f; }
    public void PlayReverse() { tweenFactor = 0f; }
}

public static class NGUITools
{
    public static Vector2 screenSize = new Vector2(1280, 720);
}
