// Stands in for NGUI's widgets (UIRect, UIWidget, UIBasicSprite, UILabel, UISprite, UI2DSprite, UIPanel,
// UIDrawCall, UIAtlas, UIProgressBar, UISpriteAnimation, UIWidgetContainer): no rendering, only the state
// the game writes and reads back (text, sprite names, colour, alpha, size, progress value).
using System;
using UnityEngine;

/// <summary>Base of widgets and panels: something with an alpha.</summary>
public abstract class UIRect : MonoBehaviour
{
    public abstract float alpha { get; set; }
}

/// <summary>Base NGUI drawable. Alpha is the colour's alpha, as in NGUI.</summary>
public class UIWidget : UIRect
{
    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;

    public Color color { get { return mColor; } set { mColor = value; } }
    public override float alpha { get { return mColor.a; } set { mColor.a = value; } }
    public int width { get { return mWidth; } set { mWidth = value; } }
    public int height { get { return mHeight; } set { mHeight = value; } }

    /// <summary>The draw call this widget is batched into; none here (nothing is drawn).</summary>
    public UIDrawCall drawCall { get; set; }

    public virtual void MakePixelPerfect() { }
}

/// <summary>Common base of UISprite and UI2DSprite (gradient settings).</summary>
public abstract class UIBasicSprite : UIWidget
{
    public bool applyGradient;
}

public class UILabel : UIWidget
{
    [SerializeField] protected string mText = "";
    public bool applyGradient;
    public Color effectColor = Color.black;
    public Color gradientTop = Color.white;
    public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f, 1f);

    /// <summary>Stored exactly as written.</summary>
    public string text { get { return mText; } set { mText = value; } }
}

public class UISprite : UIBasicSprite
{
    [SerializeField] protected UIAtlas mAtlas;
    [SerializeField] protected string mSpriteName;
    public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }
    public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }
}

public class UI2DSprite : UIBasicSprite
{
    [SerializeField] protected Sprite mSprite;
    public Sprite sprite2D { get { return mSprite; } set { mSprite = value; } }
}

/// <summary>A panel: clipping region and an alpha applied to its widgets (kept as a value only).</summary>
public class UIPanel : UIRect
{
    [SerializeField] protected float mAlpha = 1f;
    [SerializeField] protected Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
    public override float alpha { get { return mAlpha; } set { mAlpha = Math.Clamp(value, 0f, 1f); } }
    public Vector4 baseClipRegion { get { return mClipRange; } set { mClipRange = value; } }
}

public class UIDrawCall : MonoBehaviour
{
    public int sortingOrder;
}

/// <summary>Sprite atlas: only passed around and assigned to UISprite.atlas.</summary>
public class UIAtlas : MonoBehaviour
{
}

public class UIProgressBar : UIWidgetContainer
{
    [SerializeField] protected float mValue = 1f;
    /// <summary>Clamped to 0..1 as in NGUI.</summary>
    public float value { get { return mValue; } set { mValue = Math.Clamp(value, 0f, 1f); } }
}

/// <summary>Frame animation over sprite names: no frames here, only its playing state.</summary>
public class UISpriteAnimation : MonoBehaviour
{
    [SerializeField] protected bool mActive = true;
    public void Play() { mActive = true; }
    public void ResetToBeginning() { mActive = true; }
}

/// <summary>Base of NGUI's interactive controls (buttons, sliders, grids).</summary>
public class UIWidgetContainer : MonoBehaviour
{
}
