/*
 * Drives a clickable UI widget through four looks (normal, hover, pressed, disabled) in response
 * to input messages such as OnHover, OnPress, OnDragOver, OnDragOut and OnClick. Every such event
 * funnels into SetState, which does work only when the state actually changes: it recolors the
 * main sprite, the optional extra images and up to three labels, then swaps sprite names or Sprite
 * assets. A click plays the optional sound and runs the onClick delegates. When bPressing is set,
 * the press itself fires, and Update repeats the call while the button is held. OnInit lazily
 * caches the target widget, its color and its normal sprite, and most entry points call it first.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class UIButtonIV : UIWidgetContainer
{
	public enum eState {
		Normal = 0,
		Hover = 1,
		Pressed = 2,
		Disabled = 3,
	}

    [System.Serializable]
    public class BtnLabelItem
    {
        public UILabel label;
		public Color clrDefault = Color.white;
		public Color clrDisabled = Color.white;
        public Color clrDefaultEffect = Color.white;
        public Color clrDisabledEffect = Color.white;
        public Color clrDefaultGrdTop = Color.white;
        public Color clrDefaultGrdBot = Color.white;
        public Color clrDisabledGrdTop = Color.white;
        public Color clrDisabledGrdBot = Color.white;
    }

	[System.Serializable]
	public class BtnImageItem
	{
		public UISprite uispr;
		public Color clrDefault = Color.white;
		public Color clrDisabled = Color.white;
		public string strDefault;
		public string strDisabled;
		public bool bPixelSnap;
	}

	/// <summary>
	/// Holds the button whose onClick delegates are running and is cleared right after. OnClick and
	/// the first press in OnPress skip firing while it is non-null, so a handler that triggers
	/// another button's click does not cascade. Update's repeats neither set nor check it.
	/// </summary>
	public static UIButtonIV current;

	[System.NonSerialized]
	protected bool bInit = false;
	[System.NonSerialized]
	protected UIWidget widget;
    [System.NonSerialized]
    protected bool bEnable = true;
    /// <summary>
    /// The last state applied. SetState compares against it and does nothing when they are equal,
    /// so a refresh requires making it differ first, as the clrNormal setter does.
    /// </summary>
    [System.NonSerialized]
    protected eState uiState;
	[System.NonSerialized]
	private UISprite uiBtnSprite;	
	[System.NonSerialized]
	private UI2DSprite ui2dBtnSprite;

    [System.NonSerialized]
    protected Color clrStarting;
    [System.NonSerialized]
	protected Color clrDefault;
    [System.NonSerialized]
	private string strNormal;
    [System.NonSerialized]
	private Sprite sprNormal;

    /// <summary>
    /// bPressed, bFirstPressed and fPressTick together form the hold-to-repeat state used by Update
    /// when bPressing is on.
    /// </summary>
    [System.NonSerialized]
	protected bool bPressed;
    [System.NonSerialized]
	protected bool bFirstPressed;
    [System.NonSerialized]
	protected float fPressTick;

    /// <summary>
    /// These colors are applied only to the main UISprite or UI2DSprite through SetColor. Normal
    /// uses clrDefault instead.
    /// </summary>
    public Color	clrHover = new Color(0.882352948f, 0.784313738f, 0.588235319f, 1f);
	public Color	clrPressed = new Color(0.7176471f, 0.6392157f, 0.482352942f, 1f);
	public Color	clrDisabled = Color.grey;

    public GameObject tweenTarget;
    [SerializeField]
    public BtnLabelItem labelItem1;
    [SerializeField]
	public BtnLabelItem labelItem2;
    [SerializeField]
	public BtnLabelItem labelItem3;
	[SerializeField]
	public BtnImageItem imageItem2;
	[SerializeField]
	public BtnImageItem imageItem3;

	/// <summary>
	/// Seconds, counted on unscaled time. With the defaults 1.0 and 0.2, holding for 2 s fires at
	/// the press, near 1.0 s, and then about every 0.2 s. The tick resets to 0 rather than
	/// subtracting, so each gap can stretch by up to one frame.
	/// </summary>
	public float			fFirstPressDelay = 1.0f;
	public float			fPressDelay = 0.2f;
	public string 			strHover;
	public string 			strPressed;
	public string 			strDisabled;
	public Sprite			sprHover;
	public Sprite			sprPressed;
	public Sprite			sprDisabled;

    // This will override the settings in NGUI UIButton to always highlight the button.
    public bool              bDragHighlight;

	public bool				bPixelSnap;
	public bool 			bSetLabel1;
	public bool				bSetLabel2;
	public bool 			bSetLabel3;
	public bool				bSetImage2;
	public bool				bSetImage3;
	public bool 			bPressing = false;
	public AudioSource		asBtnPressed;
    public List<EventDelegate> onClick = new List<EventDelegate>();

    /// <summary>
    /// Ensures the caches exist and shows the disabled look if IsEnabled was turned off before
    /// Start ran.
    /// </summary>
    void Start()
    {
        if (!bInit) OnInit();
        if (!IsEnabled) SetState(eState.Disabled);
    }

    protected void Update()
    {
        // Repeating happens only while enabled, in bPressing mode and with the button held.
        // Disabling or dragging clears bPressed, which stops it.
        if (bEnable && bPressing && bPressed)
        {
            // Unscaled time keeps the repeat running when Time.timeScale is 0.
            fPressTick += Time.unscaledDeltaTime;
            // Once the first, longer fFirstPressDelay has elapsed, the shorter fPressDelay governs
            // every later repeat.
            if (bFirstPressed)
            {
                if (fPressTick >= fPressDelay)
                {
                    fPressTick = 0;
                    if (IsEnabled && UICamera.currentTouchID != -2 && UICamera.currentTouchID != -3)
                    {
                        PlaySound();
                        EventDelegate.Execute(onClick);
                    }
                }
            }
            else
            {
                if (fPressTick >= fFirstPressDelay)
                {
                    fPressTick = 0;
                    bFirstPressed = true;
                    if (IsEnabled && UICamera.currentTouchID != -2 && UICamera.currentTouchID != -3)
                    {
                        PlaySound();
                        EventDelegate.Execute(onClick);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Re-syncs the hover look with whether the pointer is over this object right now. Before
    /// initialization, Start takes care of the initial look.
    /// </summary>
    protected void OnEnable()
	{
        if (IsEnabled)
        {
            if (bInit) OnHover(UICamera.hoveredObject == gameObject);
        }
		else SetState(eState.Disabled);
    }

    /// <summary>
    /// Drops any hover or pressed look so re-enabling the object does not show a stale state.
    /// </summary>
    protected void OnDisable()
	{
        if (bInit && uiState != eState.Normal) SetState(eState.Normal);
    }
			
	protected void OnHover(bool isOver)
	{
        if (IsEnabled)
		{
			if (!bInit) OnInit();
			// Visuals change only once tweenTarget is resolved. OnInit clears it when the target
			// has no widget, renderer or light.
			if (tweenTarget != null) SetState(isOver ? eState.Hover : eState.Normal);
		}
    }
	
	/// <summary>
	/// Does nothing unless UICamera.currentTouch is set. A disabled button is forced to its
	/// Disabled look instead.
	/// </summary>
	protected void OnPress(bool isPressed)
	{
		if (IsEnabled && UICamera.currentTouch != null)
		{
			if (!bInit) OnInit();
			
			// In repeat mode the action fires on press-down here, and OnClick ignores the click,
			// so it is not fired twice.
			if (bPressing)
			{
				// Resetting on both press and release makes Update measure fFirstPressDelay from
				// the moment of this press.
				fPressTick = 0;
				bPressed = isPressed;
				if (isPressed)
				{
					bFirstPressed = false;
					
					if ( current == null && IsEnabled && UICamera.currentTouchID != -2 && UICamera.currentTouchID != -3)
					{
						current = this;
						PlaySound();
						EventDelegate.Execute(onClick);
						current = null;
					}
				}
			}
			
			if (tweenTarget != null)
			{
				// On release over this object, a controller always returns to Hover, and a mouse
				// does so only if it still hovers the object. Touch and releases elsewhere return
				// to Normal.
				if (isPressed) SetState(eState.Pressed);
				else if (UICamera.currentTouch.current == gameObject)
				{
				    if(UICamera.currentScheme == UICamera.ControlScheme.Controller) SetState(eState.Hover);
				    else if (UICamera.currentScheme == UICamera.ControlScheme.Mouse && UICamera.hoveredObject == gameObject)SetState(eState.Hover);
				    else SetState(eState.Normal);
				}
				else SetState(eState.Normal);
			}
		}
		else if (!IsEnabled && tweenTarget != null)SetState(eState.Disabled);
	}
	
	/// <summary>
	/// Acts when bDragHighlight is set or when the touch began on this button. Clearing bPressed
	/// stops hold-to-repeat as soon as the touch is dragged.
	/// </summary>
	protected void OnDragOver()
	{
		if (IsEnabled)
		{
			if (bDragHighlight || UICamera.currentTouch.pressed == gameObject)
			{
				if (!bInit) OnInit();
				if (bPressing) bPressed = false;
				if (tweenTarget != null)SetState(eState.Pressed);
			}
		}
	}
	
	protected void OnDragOut()
	{
		if (IsEnabled)
		{
			if (bDragHighlight || UICamera.currentTouch.pressed == gameObject)
			{
				if (!bInit) OnInit();
				if (bPressing) bPressed = false;
				if (tweenTarget != null)SetState(eState.Normal);
			}
		}
	}

	/// <summary>
	/// Skipped in bPressing mode because OnPress and Update already deliver those clicks.
	/// </summary>
	protected void OnClick()
	{
        if (!bPressing && current == null && IsEnabled && UICamera.currentTouchID != -2 && UICamera.currentTouchID != -3)
        {
            current = this;
			PlaySound();
			EventDelegate.Execute(onClick);
            current = null;
        }
    }

    /// <summary>
    /// Resolves the starting color in order: a UIWidget's color, else the Renderer material color,
    /// else a Light's color. If none is found, tweenTarget is cleared and bInit is reset so
    /// initialization retries on the next call.
    /// </summary>
    protected void OnInit()
    {
        bInit = true;
 		bInit = true;

        // In the editor the button defaults to styling its own object.
        if (tweenTarget == null && !Application.isPlaying) tweenTarget = gameObject;

		if (tweenTarget!=null) widget = tweenTarget.GetComponent<UIWidget>();
		
		if (widget!=null)
		{
			clrDefault = widget.color;
			clrStarting = clrDefault;
		}
		else if (tweenTarget != null)
		{
            Renderer ren = tweenTarget.GetComponent<Renderer>();
			if (ren != null)
			{
                // In play mode material yields a per-object instance. In the editor sharedMaterial
                // is read so no material instance is created.
                clrDefault = Application.isPlaying ? ren.material.color : ren.sharedMaterial.color;
                clrStarting = clrDefault;
            }
			else
			{
                Light lig = tweenTarget.GetComponent<Light>();
                if (lig != null)
				{
                    clrDefault = lig.color;
                    clrStarting = clrDefault;
                }
				else
				{
                    tweenTarget = null;
                    bInit = false;
                }
            }
        }
		
		// The as casts give null for other widget types, so at most one of the two sprite
		// references is set.
		uiBtnSprite = widget as UISprite;
		ui2dBtnSprite = widget as UI2DSprite;
		
		// The sprite shown at initialization becomes the Normal sprite that SetState restores.
		if (uiBtnSprite != null) strNormal = uiBtnSprite.spriteName;
		if (ui2dBtnSprite != null) sprNormal = ui2dBtnSprite.sprite2D;
	}

	/// <summary>
	/// The setter forces a refresh by temporarily marking the state Disabled so SetState sees a
	/// change. If the button is already Disabled, the new color shows only at the next transition.
	/// </summary>
	public Color clrNormal
	{
		get
		{
			if (!bInit) OnInit();
			return clrDefault;
		}
		set
		{
			if (!bInit) OnInit();
			clrDefault = value;
            eState state = uiState;
            uiState = eState.Disabled;
			SetState (state);
		}
	}

    /// <summary>
    /// The setter acts only on a real change. Disabling clears the hold flags so Update stops
    /// repeating.
    /// </summary>
    public bool IsEnabled
    {
        get { return bEnable; }

        set
        {
            if (IsEnabled != value)
            {
                bEnable = value;
                if (!value)
                {
                    bPressed = false;
                    bFirstPressed = false;
                }
                SetState(value ? eState.Normal : eState.Disabled);
            }
        }
    }

    /// <summary>
    /// Initializes first, then updates colors before sprites. Everything is skipped when the state
    /// is unchanged.
    /// </summary>
    public void SetState  (eState state) 
	{
        if (!bInit)
		{
            bInit = true;
            OnInit();
        }
		
		if (uiState!=state)
		{	
	        uiState = state;
	        SetColor();
			SetColor2();
			SetColor3();
	        SetLabelColor();
			
	        if (uiBtnSprite != null)
			{
				switch (state)
				{
		            case eState.Normal:
						SetSprite(strNormal);
		                break;
		            case eState.Hover:
						// Hover falls back to the normal sprite when strHover is empty. An empty
						// Pressed or Disabled name leaves the current sprite in place, because
						// SetSprite ignores empty names.
						SetSprite(string.IsNullOrEmpty(strHover) ? strNormal : strHover);
		                break;
		            case eState.Pressed:
						SetSprite(strPressed);
		                break;
		            case eState.Disabled:
						SetSprite(strDisabled);
		                break;
		        }
			}
			else if (ui2dBtnSprite != null)
			{
				switch (state)
				{
				    case eState.Normal:
						SetSprite(sprNormal);
				        break;
				    case eState.Hover:
						SetSprite((sprHover == null ? sprNormal : sprHover));
						break;
				    case eState.Pressed:
						SetSprite(sprPressed);
						break;
				    case eState.Disabled:
						SetSprite(sprDisabled);
						break;
				}
			}
			
			
			// sprites for image #2
			if (bSetImage2 && imageItem2.uispr != null)
			{
				// Only Normal and Disabled swap this image, so Hover and Pressed keep whatever
				// sprite it already shows.
				switch (state)
				{
		            case eState.Normal:
						SetSprite2(imageItem2.strDefault);
		                break;
		            case eState.Disabled:
						SetSprite2(imageItem2.strDisabled);
		                break;
		        }
			}

			// sprites for image #3
			if (bSetImage3 && imageItem3.uispr != null)
			{
				switch (state)
				{
		            case eState.Normal:
						SetSprite3(imageItem3.strDefault);
		                break;
		            case eState.Disabled:
						SetSprite3(imageItem3.strDisabled);
		                break;
		        }
			}
			
		} // end if state changes
    }
    /// <summary>
    /// Covers both sprite kinds. At most one of the two references is non-null, set by OnInit.
    /// </summary>
    protected void SetColor()
    {
        if (uiBtnSprite != null)
		{
			switch (uiState)
			{
				case eState.Hover:
				    uiBtnSprite.color = clrHover;
					break;
				case eState.Pressed:
				    uiBtnSprite.color = clrPressed;
					break;
				case eState.Disabled:
				    uiBtnSprite.color = clrDisabled;
					break;
				default:
				    uiBtnSprite.color = clrDefault;
					break;
			}
        }
		if (ui2dBtnSprite != null)
		{
			switch (uiState)
			{
				case eState.Hover:
				    ui2dBtnSprite.color = clrHover;
					break;
				case eState.Pressed:
				    ui2dBtnSprite.color = clrPressed;
					break;
				case eState.Disabled:
				    ui2dBtnSprite.color = clrDisabled;
					break;
				default:
				    ui2dBtnSprite.color = clrDefault;
					break;
			}
        }
    }

	/// <summary>
	/// Images 2 and 3 have only two colors: Disabled uses clrDisabled and every other state uses
	/// clrDefault.
	/// </summary>
	protected void SetColor2()
	{
		if (!bSetImage2) return;
		
		if (imageItem2.uispr!=null)
		{
			switch (uiState)
			{
				case eState.Disabled:
				    imageItem2.uispr.color = imageItem2.clrDisabled;
					break;
				default:
				    imageItem2.uispr.color = imageItem2.clrDefault;
					break;
			}
		}
	}
	
	protected void SetColor3()
	{
		if (!bSetImage3) return;
		
		if (imageItem3.uispr!=null)
		{
			switch (uiState)
			{
				case eState.Disabled:
				    imageItem3.uispr.color = imageItem3.clrDisabled;
					break;
				default:
				    imageItem3.uispr.color = imageItem3.clrDefault;
					break;
			}
		}
	}

	/// <summary>
	/// Empty or unchanged names are ignored, so MakePixelPerfect runs only on a real swap.
	/// </summary>
	protected void SetSprite(string sp)
	{
		if (uiBtnSprite != null && !string.IsNullOrEmpty(sp) &&uiBtnSprite.spriteName != sp)
		{
			uiBtnSprite.spriteName = sp;
			if (bPixelSnap) uiBtnSprite.MakePixelPerfect();
		}
	}
	protected void SetSprite2(string sp)
	{
		if (!bSetImage2) return;
		
		if (imageItem2.uispr != null && !string.IsNullOrEmpty(sp) && imageItem2.uispr.spriteName != sp)
		{
			imageItem2.uispr.spriteName = sp;
			if (imageItem2.bPixelSnap) imageItem2.uispr.MakePixelPerfect();
		}
	}
	protected void SetSprite3(string sp)
	{
		if (!bSetImage3) return;
		
		if (imageItem3.uispr != null && !string.IsNullOrEmpty(sp) && imageItem3.uispr.spriteName != sp)
		{
			imageItem3.uispr.spriteName = sp;
			if (imageItem3.bPixelSnap) imageItem3.uispr.MakePixelPerfect();
		}
	}
		
	/// <summary>
	/// A null Sprite is ignored, which leaves the current one shown.
	/// </summary>
	protected void SetSprite(Sprite sp)
	{
		if (sp!=null && ui2dBtnSprite!=null && ui2dBtnSprite.sprite2D != sp)
		{
			ui2dBtnSprite.sprite2D = sp;
			if (bPixelSnap) ui2dBtnSprite.MakePixelPerfect();
		}
	}
	
	/// <summary>
	/// Each enabled label switches between its disabled colors and its default colors. Gradient
	/// colors are written only when the label uses a gradient. Setting bSetLabelN assumes that
	/// item's label is assigned, because only the item is null-checked.
	/// </summary>
	protected void SetLabelColor()
	{
		if (bSetLabel1 && labelItem1 != null)
		{
			switch (uiState)
			{
				case eState.Disabled:
                    labelItem1.label.color = labelItem1.clrDisabled;
                    labelItem1.label.effectColor = labelItem1.clrDisabledEffect;
                    if (labelItem1.label.applyGradient)
                    {
                        labelItem1.label.gradientTop = labelItem1.clrDisabledGrdTop;
                        labelItem1.label.gradientBottom = labelItem1.clrDisabledGrdBot;
                    }
					break;
				default:
                    labelItem1.label.color = labelItem1.clrDefault;
                    labelItem1.label.effectColor = labelItem1.clrDefaultEffect;
                    if (labelItem1.label.applyGradient)
                    {
                        labelItem1.label.gradientTop = labelItem1.clrDefaultGrdTop;
                        labelItem1.label.gradientBottom = labelItem1.clrDefaultGrdBot;
                    }
					break;
			}
        }
		if (bSetLabel2 && labelItem2 != null)
		{
			switch (uiState)
			{
				case eState.Disabled:
                    labelItem2.label.color = labelItem2.clrDisabled;
                    labelItem2.label.effectColor = labelItem2.clrDisabledEffect;
                    if (labelItem2.label.applyGradient)
                    {
                        labelItem2.label.gradientTop = labelItem2.clrDisabledGrdTop;
                        labelItem2.label.gradientBottom = labelItem2.clrDisabledGrdBot;
                    }
					break;
				default:
                    labelItem2.label.color = labelItem2.clrDefault;
                    labelItem2.label.effectColor = labelItem2.clrDefaultEffect;
                    if (labelItem2.label.applyGradient)
                    {
                        labelItem2.label.gradientTop = labelItem2.clrDefaultGrdTop;
                        labelItem2.label.gradientBottom = labelItem2.clrDefaultGrdBot;
                    }
					break;
			}
        }
		if (bSetLabel3 && labelItem3 != null)
		{
			switch (uiState)
			{
				case eState.Disabled:
                    labelItem3.label.color = labelItem3.clrDisabled;
                    labelItem3.label.effectColor = labelItem3.clrDisabledEffect;
                    if (labelItem3.label.applyGradient)
                    {
                        labelItem3.label.gradientTop = labelItem3.clrDisabledGrdTop;
                        labelItem3.label.gradientBottom = labelItem3.clrDisabledGrdBot;
                    }
					break;
				default:
                    labelItem3.label.color = labelItem3.clrDefault;
                    labelItem3.label.effectColor = labelItem3.clrDefaultEffect;
                    if (labelItem3.label.applyGradient)
                    {
                        labelItem3.label.gradientTop = labelItem3.clrDefaultGrdTop;
                        labelItem3.label.gradientBottom = labelItem3.clrDefaultGrdBot;
                    }
					break;
			}
        }

	}

	/// <summary>
	/// The sound is optional. Without an AudioSource the click stays silent.
	/// </summary>
	protected void PlaySound()
	{
        if (asBtnPressed!=null) asBtnPressed.Play();
    }

    /// <summary>
    /// The setter updates the visible sprite at once when the current normal name is the one
    /// displayed, and marks it dirty through NGUITools.SetDirty. Otherwise it stores the name and
    /// shows it only if the state is Normal.
    /// </summary>
    public string normalSprite
	{
		get
		{
			if (!bInit) OnInit();
			return strNormal;
		}
		set
		{
			if (!bInit) OnInit();
			if (uiBtnSprite!=null && !string.IsNullOrEmpty(strNormal) && strNormal==uiBtnSprite.spriteName)
			{
				strNormal = value;
				SetSprite(value);
				NGUITools.SetDirty(uiBtnSprite);
			}
			else
			{
				strNormal = value;
				if (uiState==eState.Normal) SetSprite(value);
			}
		}
	}
	/// <summary>
	/// Follows the same rule as normalSprite but compares Sprite references, and it has no empty
	/// check, so a null normal sprite can match a null displayed sprite.
	/// </summary>
	public Sprite normalSprite2D
	{
		get
		{
			if (!bInit) OnInit();
			return sprNormal;
		}
		set
		{
			if (!bInit) OnInit();
			if (ui2dBtnSprite!=null && sprNormal==ui2dBtnSprite.sprite2D)
			{
				sprNormal = value;
				SetSprite(value);
				NGUITools.SetDirty(ui2dBtnSprite);
			}
			else
			{
				sprNormal = value;
				if (uiState==eState.Normal) SetSprite(value);
			}
		}
	}
}
