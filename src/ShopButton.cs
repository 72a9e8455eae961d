/*
 * Shop tile for one clothing item, built on SpriteButton. Setting State swaps the button sprite
 * and shows or hides the select box, coin or star icon, lock, check mark, overlay and cost text to
 * match. ButtonDown, ButtonUp and ButtonCancel move between paired pressed and released states.
 * Type picks a category icon, Cost writes the price text and ItemSpriteName loads the item image.
 * Start moves the child renderers onto this button's sorting layer.
 */
using UnityEngine;

public class ShopButton : SpriteButton
{
	/// <summary>
	/// Starts at Count, which no real type equals, so the first assignment of any real type always
	/// reaches the icon check.
	/// </summary>
	private EClothingType _type = EClothingType.Count;

    public EClothingType Type
    {
        get
        {
            return _type;
        }
        set
        {
            if (_type != value)
            {
                // The icon only changes for an index inside both the enum range and TypeIcons, yet
                // the new type is stored either way: with three icons, assigning 4 stores 4 and
                // keeps the old icon.
                if ((int)value < (int)EClothingType.Count &&(int) value < TypeIcons.Length)
                {
                    TypeIcon.sprite = TypeIcons[(int)value];
                }

                _type = value;
            }
        }
    }


    public TextMesh CostText;
    public SpriteRenderer ItemSprite;
    public GameObject SelectBox;
    public GameObject StarIcon;
    public GameObject CoinIcon;
    public GameObject LockIcon;
    public GameObject CheckIcon;
    public GameObject Overlay;
    public SpriteRenderer TypeIcon;
    public Sprite[] TypeIcons;

    public int CurrencyType; // 0 = coin, 1 = star


    private int _Cost; 
    public int ItemIndex;

    public override EButtonState State
    {
        get
        {
            return _State;
        }
        set
        {
            _State = value;

            // With no sprite for this state, or a null one, the state is still stored but neither
            // the sprite nor any child object changes.
            if (ButtonStateSprites.Length > (int)_State && ButtonStateSprites[(int)_State] != null)
            {
                sRenderer.sprite = ButtonStateSprites[(int)_State];

                // Up, Down and Selected hide the price. First to Third show the price with its
                // currency icon, and Fourth to Sixth show it with the lock. Down, Second, Third,
                // Fifth and Sixth also show the select box, and every priced state shows the
                // overlay.
                switch (_State)
                {
                    case EButtonState.Up:
                        SelectBox.SetActive(false);
                        CoinIcon.SetActive(false);
                        StarIcon.SetActive(false);
                        LockIcon.SetActive(false);
                        CheckIcon.SetActive(false);
                        Overlay.SetActive(false);
                        CostText.gameObject.SetActive(false);
                        break;
                    case EButtonState.Down:
                        SelectBox.SetActive(true);
                        CoinIcon.SetActive(false);
                        StarIcon.SetActive(false);
                        LockIcon.SetActive(false);
                        CheckIcon.SetActive(false);
                        Overlay.SetActive(false);
                        CostText.gameObject.SetActive(false);
                        break;
                    case EButtonState.Selected:
                        SelectBox.SetActive(false);
                        CoinIcon.SetActive(false);
                        StarIcon.SetActive(false);
                        LockIcon.SetActive(false);
                        CheckIcon.SetActive(true);
                        Overlay.SetActive(false);
                        CostText.gameObject.SetActive(false);
                        break;
                    case EButtonState.First:
                        SelectBox.SetActive(false);
                        // A CurrencyType other than 0 or 1 leaves both the coin and star icons as
                        // they were.
                        if (CurrencyType == 0)
                        {
                            CoinIcon.SetActive(true);
                            StarIcon.SetActive(false);
                        }
                        else if (CurrencyType == 1)
                        {
                            CoinIcon.SetActive(false);
                            StarIcon.SetActive(true);
                        }
                        LockIcon.SetActive(false);
                        CheckIcon.SetActive(false);
                        Overlay.SetActive(true);
                        CostText.gameObject.SetActive(true);
                        break;
                    case EButtonState.Second:
                        SelectBox.SetActive(true);
                        if (CurrencyType == 0)
                        {
                            CoinIcon.SetActive(true);
                            StarIcon.SetActive(false);
                        }
                        else if (CurrencyType == 1)
                        {
                            CoinIcon.SetActive(false);
                            StarIcon.SetActive(true);
                        }
                        LockIcon.SetActive(false);
                        CheckIcon.SetActive(false);
                        Overlay.SetActive(true);
                        CostText.gameObject.SetActive(true);
                        break;
                    case EButtonState.Third:
                        SelectBox.SetActive(true);
                        if (CurrencyType == 0)
                        {
                            CoinIcon.SetActive(true);
                            StarIcon.SetActive(false);
                        }
                        else if (CurrencyType == 1)
                        {
                            CoinIcon.SetActive(false);
                            StarIcon.SetActive(true);
                        }
                        LockIcon.SetActive(false);
                        CheckIcon.SetActive(false);
                        Overlay.SetActive(true);
                        CostText.gameObject.SetActive(true);
                        break;
                    case EButtonState.Fourth:
                        SelectBox.SetActive(false);
                        CoinIcon.SetActive(false);
                        StarIcon.SetActive(false);
                        LockIcon.SetActive(true);
                        CheckIcon.SetActive(false);
                        Overlay.SetActive(true);
                        CostText.gameObject.SetActive(true);
                        break;
                    case EButtonState.Fifth:
                        SelectBox.SetActive(true);
                        CoinIcon.SetActive(false);
                        StarIcon.SetActive(false);
                        LockIcon.SetActive(true);
                        CheckIcon.SetActive(false);
                        Overlay.SetActive(true);
                        CostText.gameObject.SetActive(true);
                        break;
                    case EButtonState.Sixth:
                        SelectBox.SetActive(true);
                        CoinIcon.SetActive(false);
                        StarIcon.SetActive(false);
                        LockIcon.SetActive(true);
                        CheckIcon.SetActive(false);
                        Overlay.SetActive(true);
                        CostText.gameObject.SetActive(true);
                        break;
                    default:

                        break;
                }
            }
        }
    }

    public int Cost
    {
        get
        {
            return _Cost;
        }
        set
        {
            _Cost = value;
            // The value is stored even without a text mesh, so Cost still reads back the last
            // price.
            if (CostText != null)
            {
                CostText.text = value.ToString();
            }
        }
    }

    public string ItemSpriteName
    {
        set
        {
            Sprite sprite = Resources.Load<Sprite>("Sprites/Shop/Icons/" + value);

            // A name with no matching resource under Sprites/Shop/Icons leaves the current item
            // image in place.
            if (sprite != null)
                ItemSprite.sprite = sprite;
        }
    }

	// Use this for initialization
	void Start () {
        // Every child renderer takes this button's sorting layer, so they draw in the same layer
        // as the button.
        ItemSprite.sortingLayerName = renderer.sortingLayerName;
        CostText.renderer.sortingLayerName = renderer.sortingLayerName;
        SelectBox.renderer.sortingLayerName = renderer.sortingLayerName;
        CoinIcon.renderer.sortingLayerName = renderer.sortingLayerName;
        StarIcon.renderer.sortingLayerName = renderer.sortingLayerName;
        LockIcon.renderer.sortingLayerName = renderer.sortingLayerName;
        CheckIcon.renderer.sortingLayerName = renderer.sortingLayerName;
        Overlay.renderer.sortingLayerName = renderer.sortingLayerName;
        TypeIcon.sortingLayerName = renderer.sortingLayerName;
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// A press moves Up to Down, First to Second and Fourth to Fifth; other states ignore it.
    /// </summary>
    public override void ButtonDown()
    {
        if (State == EButtonState.Up)
        {
            State = EButtonState.Down;
            // Showing the box here covers the case where the state setter skipped its toggles
            // because no Down sprite was set.
            SelectBox.SetActive(true);
        }
        else if (State == EButtonState.First)
        {
            State = EButtonState.Second;
        }
        else if (State == EButtonState.Fourth)
        {
            State = EButtonState.Fifth;
        }
        
    }

    /// <summary>
    /// Release turns Down into Selected, but Second and Fifth fall back to First and Fourth, so
    /// these handlers never mark a priced or locked item as selected.
    /// </summary>
    public override void ButtonUp()
    {
        if (State == EButtonState.Down)
        {
            State = EButtonState.Selected;
        }
        else if (State == EButtonState.Second)
        {
            State = EButtonState.First;
        }
        else if (State == EButtonState.Fifth)
        {
            State = EButtonState.Fourth;
        }

        // The click sound plays on every release, whatever the state.
        GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
    }

    /// <summary>
    /// Cancel undoes a press without sound: Down returns to Up rather than becoming Selected, and
    /// the priced and locked pairs revert as they do on release.
    /// </summary>
    public override void ButtonCancel()
    {
        if (State == EButtonState.Down)
        {
            State = EButtonState.Up;
        }
        else if (State == EButtonState.Second)
        {
            State = EButtonState.First;
        }
        else if (State == EButtonState.Fifth)
        {
            State = EButtonState.Fourth;
        }
    }

}
