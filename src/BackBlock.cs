/*
 * Drives one board cell's background block through an Animator. Assigning a puzzle piece activates
 * the cell, pushes the piece's type and number into animator parameters and rescales the cell.
 * Rubble pieces lose their color and are also kept as the back overlay. TakeDamage lowers the
 * rubble number and fires the Destroy trigger, either at once or after a delay counted down in
 * Update. SetCleared reports the cell to MatchThreeGame for counting, and getSpecialTilePoints
 * returns the rubble score from its score data.
 */
using UnityEngine;

public class BackBlock : MonoBehaviour
{
    public GameObject backOverlay;

    public MatchThreeGame matchGame;

    private PuzzlePiece _piece;

    private PuzzlePiece _backOverlay;

    public Vector2 position;// used for things like halving, where we'd reference the piece behind where you cannot actually see in pause mode

    public bool cleared = false;// was it cleared at all, this was to allow separation of animating between curtain clear and item clear

    float takeDamageDelay = 0.0f;// time till take damage properly

    bool delayedTakeDamage = false;// queued up for takeDamage false until the delay is up?

    bool destroyed = false;// used to store wether or not the block as been destroyed

    Animator animator;// reference for game

    private float baseScale = 1.0f;

    public PuzzlePiece piece
    {
        get { return _piece; }
        // Assigning a piece re-enables an inactive cell and refreshes the animator right away.
        // Rubble also becomes the back overlay, so both fields refer to the same piece.
        set
        {
            if(!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
            _piece = value;
            MatchMaterialWithNumber();

            if (_piece.blockType == EBlockType.Rubble)
            {
                _piece.colorType = EColorType.None;
                _backOverlay = _piece;
            }
        }
    }

    public PuzzlePiece BackOverlay
    {
        get { return _backOverlay; }
        set { _backOverlay = value; }
    }

    public int Number
    {
        get { return _piece.number; }
        set
        {
            // Writes both the piece and the overlay, so the overlay must be set before this is
            // used.
            _piece.number = value;
            _backOverlay.number = value;
        }
    }

    void Awake()
    {
        animator = GetComponent<Animator>();
    }

    void Start()
    {

    }

    void Update()
    {
        // Counts down a damage delay queued by TakeDamage and fires the Destroy trigger when it
        // runs out.
        if (delayedTakeDamage)
        {
            takeDamageDelay -= Time.deltaTime;
            if (takeDamageDelay <= 0.0f)
            {
                animator.SetTrigger("Destroy");
                delayedTakeDamage = false;
                destroyed = true;
            }
        }
    }
    //------------------------------------------------------------------
    public int getSpecialTilePoints()
    {
        int points = 0;

        switch (piece.blockType)
        {
            case EBlockType.Rubble:
                points += matchGame.scoreData_.MudPool;
                break;
            default:
                break;
        }

        Debug.Log("Special Tile points: " + points);

        return points;
    }// end getSpecialTilePoints
    //------------------------------------------------------------------
    public bool TakeDamage(float delayTime = 0.0f)
    {
        // Returns true when the block has no number left or is not rubble, and false while rubble
        // still has hits left. Every rubble hit plays the Destroy trigger, not only the last one.
        if(_piece.blockType == EBlockType.Rubble)
        {
            _piece.number--;
            _backOverlay.number--;
            if(delayTime > 0.0f)
            {
                takeDamageDelay = delayTime;
                delayedTakeDamage = true;
            }
            else
            {
                animator.SetTrigger("Destroy");
                destroyed = true;
            }
            if(_piece.number <= 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        // Non-rubble blocks count as finished at once and play no animation.
        return true;

    }// end TakeDamage
    //------------------------------------------------------------------
    public void SetCleared()
    {
        cleared = true;

        // Make sure we count this as cleared
        matchGame.CountCleared(piece);
    }// end SetCleared
    //------------------------------------------------------------------
    public void ClearPuzzlePiece()
    {
        // Goes through the piece setter, so the blank piece also resets the animator and scale.
        piece = PuzzlePiece.BlankPiece();
    }
    //------------------------------------------------------------------
    public void ClearType()
    {
        _piece.blockType = EBlockType.None;
    }// end ClearType
    //------------------------------------------------------------------
    public void MatchMaterialWithNumber()
    {
        // Clears any pending Destroy trigger so a reused block does not play a leftover destroy.
        animator.ResetTrigger("Destroy");
        animator.SetInteger("BlockType", _piece.blockType.ToInt());
        animator.SetInteger("Number", _piece.number);
        animator.SetTrigger("ResetBlock");
        if(_piece.blockType == EBlockType.Rubble)
        {
            // Rubble is drawn at 1.1 times the base scale.
            ScaleTo(baseScale + .1f);
        }
        else
        {
            ScaleTo(baseScale);
        }

    }
    //------------------------------------------------------------------
    public bool IsSpecialTile(PuzzlePiece puzzlePiece)
    {
        return puzzlePiece.blockType == EBlockType.Rubble ? true : false;
    }// end IsSpecialTile
    //------------------------------------------------------------------
    public void ScaleTo(float scale)
    {
        transform.localScale = new Vector3(scale, scale, scale);
    }
}
