/*
 * Runs the pizza board as a per-frame state machine on moveState. Start fills BlockGrid with
 * blocks one world unit apart and parks one spare, subBlock, off the grid. In state None, a
 * selected block with a moused-over neighbour starts a shift: the line from that cell to the board
 * edge slides one unit over moveTime, the spare enters at the selected cell and the block pushed
 * off the edge becomes the spare. CheckMatches then scores the board and either cycles through
 * FadeBlocks, ClearMatches and FallingBlocks back to itself, undoes a scoreless shift through a
 * Revert state, or returns to None.
 */
using UnityEngine;
/**
* Provides functionality for initializing, display and interaction on the
* stored pizza screen
*
* Inherits from Monobehaviour
*
* @version Fall 2012
*/
public class StoredBlock : MonoBehaviour 
{
    /**
	* Width of grid
	*/
    public int gridX = 9;

    /**
	* Height of grid
	*/
	public int gridY = 9;
  
	/**
	* The time allowed for a move
	*/
	public float moveTime = 1000f;

	/**
	* Reference to the block prefab
	*/
	public GameObject block;

	/**
	* Reference to the 'back' button
	*/
	public Button back;

	/**
	* Text used to display the score
	*/
	public GUIText pointsText;

	/**
	* The players current score
	*/
	 private int pointsTotal;

	/**
	* The modifier for calculating the block score
	*/
	private int cascade;

	/**
	* Used to determine if the blocks should revert back to their state
	* if a bad move is made
	*/

	public bool revertBadMoves;

	/**
	* Total move time elapsed
	*/

	public float moveTimeElapsed;

	/**
	* The moveState the board is currently in
	*/
	private MoveState moveState = MoveState.CheckMatches;

	/**
	* The grid the blocks (pizza toppings) are stored in
	*/
	private Block[,] BlockGrid;

	/**
	* A block used to hold the first block when a move is made
	*/
	private Block subBlock;

	/**
	* Stores the previous moveState
	*/
	private MoveState prevState;

	/**
	* The column of a displated move, if any
	*/
	private int moveColumn = -1;

	/**
	* The row of a displayed move, if any
	*/
	private int moveRow = -1;


   /**
	* Function is called when the game starts
	* Initializes the grid of blocks
	*
	* @return	void
	*/
	void Start () 
	{
		// The grid is sized from gridX and gridY, and cell [i, j] is placed at world (i - 1, j -
		// 1), so neighbouring cells are exactly one unit apart; the shift and fall animations rely
		// on this when they move blocks by whole units.
		BlockGrid = new Block[gridX, gridY];
		for(int i = 0; i < BlockGrid.GetLength(0); i++)
		{
			for(int j = 0; j < BlockGrid.GetLength(1); j++)
			{
				Vector3 position = new Vector3(i - 1, j - 1, 4); 
				Quaternion rotation = Quaternion.identity;
				// Each cell gets its own instance of the block prefab and the grid keeps its Block
				// component; after this, blocks are only moved between cells and recolored, never
				// created or destroyed.
				GameObject instance = (GameObject)Instantiate(block, position, rotation);
				BlockGrid[i,j] = instance.GetComponent<Block>();
			}
		}
		// The spare block sits at a fixed spot outside the grid, and every shift or revert swaps
		// it with a grid block and then puts whichever block is now spare back at this same
		// position.
		Vector3 position2 = new Vector3(3, 9, 4); 
		Quaternion rotation2 = Quaternion.identity;
		GameObject instance2 = (GameObject)Instantiate(block, position2, rotation2);
		subBlock = instance2.GetComponent<Block>();
	}


   /**
	* Function is called once per frame during the game
	* Handles updating and checking move states and user input
	*
	* @return	void
	*/
	void Update () 
	{
		// The back button is polled every frame whatever the state, so leaving for the main menu
		// can interrupt a shift or a clearing chain.
		if(back.pressed)
		{
			Application.LoadLevel("MainMenu");
		}
		switch(moveState)
		{
			case MoveState.None:
			{
				// -1 means not found; if several blocks report selected or moused over, the scan
				// keeps the last one, the highest i and then the highest j.
				int selectedX = -1;
				int selectedY = -1;
				int overX = -1;
				int overY = -1;
				for(int i = 0; i < BlockGrid.GetLength(0); i++)
				{
					for(int j = 0; j < BlockGrid.GetLength(1); j++)
					{
						if(BlockGrid[i, j].IsSelected())
						{
							Debug.Log("Found Selected");
							selectedX = i;
							selectedY = j;
						}
						if(BlockGrid[i, j].IsMouseOver())
						{
							Debug.Log("Found moused Over");
							overX = i;
							overY = j;
						}
					}
				}
				// A shift starts only when a selected and a moused-over block both exist and are
				// orthogonal neighbours; the same cell, a diagonal or a distant pair does nothing
				// and the state stays None.
				if(selectedX >= 0 && selectedY >= 0 && overX >= 0 && overY >= 0)
				{
					if(selectedX == overX && selectedY == overY)
					{
						Debug.Log("Same?");
					}
					else if(selectedX - overX == -1 && selectedY - overY == 0)
					{
						// Over is one cell to the right, so selectedX is at most gridX - 2, which
						// keeps the Right changeover's moveColumn + 1 lookup inside the grid.
						Debug.Log("Move Right!");
						moveColumn = selectedX;
						moveRow = selectedY;
						moveTimeElapsed = 0f;
						// prevState is set to None here and replaced by the direction when the
						// shift finishes; CheckMatches reads that direction to choose the matching
						// revert.
						prevState = moveState;
						moveState = MoveState.Right;
					}
					else if(selectedX - overX == 1 && selectedY - overY == 0)
					{
						// Over is one cell to the left, so selectedX is at least 1 and the Left
						// changeover can read moveColumn - 1.
						Debug.Log("Move Left!");
						moveColumn = selectedX;
						moveRow = selectedY;
						moveTimeElapsed = 0f;
						prevState = moveState;
						moveState = MoveState.Left;
					}
					else if(selectedX - overX == 0 && selectedY - overY == -1)
					{
						// Over is one cell above, so selectedY is at most gridY - 2 and the Up
						// changeover can read moveRow + 1.
						Debug.Log("Move Up!");
						moveColumn = selectedX;
						moveRow = selectedY;
						moveTimeElapsed = 0f;
						prevState = moveState;
						moveState = MoveState.Up;
					}
					else if(selectedX - overX == 0 && selectedY - overY == 1)
					{
						// Over is one cell below, so selectedY is at least 1 and the Down
						// changeover can read moveRow - 1.
						Debug.Log("Move Down!");
						moveColumn = selectedX;
						moveRow = selectedY;
						moveTimeElapsed = 0f;
						prevState = moveState;
						moveState = MoveState.Down;
					}
				}
				break;
			}

			case MoveState.Up:
			{
				Debug.Log("Moving Up!");
				// Each frame moves the blocks only by the fraction of moveTime that passed since
				// the last frame, and the final frame clamps moveTimeElapsed to moveTime so the
				// fractions add up to exactly one unit. With moveTime 0.5 and frames of 0.2,
				// elapsed goes 0.2, 0.4, then 0.6 clamped to 0.5, giving fractions 0.4, 0.4 and
				// 0.2.
				float prevTimeElapsed = moveTimeElapsed;
				moveTimeElapsed += Time.deltaTime;
				bool changeover = false;
				if(moveTimeElapsed >= moveTime)
				{
					// The state switches before this frame's movement is applied, so the last
					// partial step and the rotation below still run in this frame, and prevState
					// becomes Up for CheckMatches.
					prevState = moveState;
					moveState = MoveState.CheckMatches;
					moveTimeElapsed = moveTime;
					changeover = true;
				}
				float diffTime = moveTimeElapsed - prevTimeElapsed;
				float percentTime = diffTime / moveTime;
				// Only the cells from the selected one to the top edge move; the rest of the
				// column stays put.
				for(int j = moveRow; j < gridY; j++)
				{
					Vector3 pos = BlockGrid[moveColumn, j].transform.position;
					pos.y += 1 * percentTime;
					BlockGrid[moveColumn, j].transform.position = pos;
				}
				if(changeover)
				{
					// The column's references are rotated so BlockGrid matches what is drawn: the
					// top block is set aside, each cell from the top down to moveRow + 1 takes the
					// block below it, the spare fills moveRow one unit beneath the block now at
					// moveRow + 1, and the old top block becomes the spare at the spare's former
					// position.
					Block outBlock = BlockGrid[moveColumn, gridY - 1];
					for(int j = gridY - 1; j > moveRow; j--)
					{
						BlockGrid[moveColumn, j] = BlockGrid[moveColumn, j - 1];
					}
					Vector3 subPos = subBlock.transform.position;
					BlockGrid[moveColumn, moveRow] = subBlock;
					Vector3 vec = BlockGrid[moveColumn, moveRow + 1].transform.position;
					vec.y -= 1;
					BlockGrid[moveColumn, moveRow].transform.position = vec;
					subBlock = outBlock;
					subBlock.transform.position = subPos;
				}
				break;
			}

			case MoveState.Down:
			{
				Debug.Log("Moving Down!");
				float prevTimeElapsed = moveTimeElapsed;
				moveTimeElapsed += Time.deltaTime;
				bool changeover = false;
				if(moveTimeElapsed >= moveTime)
				{
					prevState = moveState;
					moveState = MoveState.CheckMatches;
					moveTimeElapsed = moveTime;
					changeover = true;
				}
				float diffTime = moveTimeElapsed - prevTimeElapsed;
				float percentTime = diffTime / moveTime;
				// Cells 0 through moveRow slide down one unit; the part of the column above the
				// selection stays put.
				for(int j = 0; j < moveRow + 1; j++)
				{
					Vector3 pos = BlockGrid[moveColumn, j].transform.position;
					pos.y -= 1 * percentTime;
					BlockGrid[moveColumn, j].transform.position = pos;
				}
				if(changeover)
				{
					// The bottom block leaves, cells 0 to moveRow - 1 take the block above them,
					// and the spare enters at moveRow one unit above the block now at moveRow - 1.
					Block outBlock = BlockGrid[moveColumn, 0];
					for(int j = 0; j < moveRow; j++)
					{
						BlockGrid[moveColumn, j] = BlockGrid[moveColumn, j + 1];
					}
					Vector3 subPos = subBlock.transform.position;
					BlockGrid[moveColumn, moveRow] = subBlock;
					Vector3 vec = BlockGrid[moveColumn, moveRow - 1].transform.position;
					vec.y += 1;
					BlockGrid[moveColumn, moveRow].transform.position = vec;
					subBlock = outBlock;
					subBlock.transform.position = subPos;
				}
				break;
			}

			case MoveState.Left:
			{
				Debug.Log("Moving Left!");
				float prevTimeElapsed = moveTimeElapsed;
				moveTimeElapsed += Time.deltaTime;
				bool changeover = false;
				if(moveTimeElapsed >= moveTime)
				{
					prevState = moveState;
					moveState = MoveState.CheckMatches;
					moveTimeElapsed = moveTime;
					changeover = true;
				}
				float diffTime = moveTimeElapsed - prevTimeElapsed;
				float percentTime = diffTime / moveTime;
				// Cells 0 through moveColumn slide left one unit; the part of the row right of the
				// selection stays put.
				for(int i = 0; i < moveColumn + 1; i++)
				{
					Vector3 pos = BlockGrid[i, moveRow].transform.position;
					pos.x -= 1 * percentTime;
					BlockGrid[i, moveRow].transform.position = pos;
				}
				if(changeover)
				{
					// The leftmost block leaves, cells 0 to moveColumn - 1 take the block to their
					// right, and the spare enters at moveColumn one unit right of the block now at
					// moveColumn - 1.
					Block outBlock = BlockGrid[0, moveRow];
					for(int i = 0; i < moveColumn; i++)
					{
						BlockGrid[i, moveRow] = BlockGrid[i + 1, moveRow];
					}
					Vector3 subPos = subBlock.transform.position;
					BlockGrid[moveColumn, moveRow] = subBlock;
					Vector3 vec = BlockGrid[moveColumn - 1, moveRow].transform.position;
					vec.x += 1;
					BlockGrid[moveColumn, moveRow].transform.position = vec;
					subBlock = outBlock;
					subBlock.transform.position = subPos;
				}
				break;
			}

			case MoveState.Right:
			{
				Debug.Log("Moving Right!");
				float prevTimeElapsed = moveTimeElapsed;
				moveTimeElapsed += Time.deltaTime;
				bool changeover = false;
				if(moveTimeElapsed >= moveTime)
				{
					prevState = moveState;
					moveState = MoveState.CheckMatches;
					moveTimeElapsed = moveTime;
					changeover = true;
				}
				float diffTime = moveTimeElapsed - prevTimeElapsed;
				float percentTime = diffTime / moveTime;
				// Cells from moveColumn to the right edge slide right one unit.
				for(int i = moveColumn; i < gridX; i++)
				{
					Vector3 pos = BlockGrid[i, moveRow].transform.position;
					pos.x += 1 * percentTime;
					BlockGrid[i, moveRow].transform.position = pos;
				}
				if(changeover)
				{
					// The rightmost block leaves, each cell down to moveColumn + 1 takes the block
					// on its left, and the spare enters at moveColumn one unit left of the block
					// now at moveColumn + 1.
					Block outBlock = BlockGrid[gridX - 1, moveRow];
					for(int i = gridX - 1; i > moveColumn; i--)
					{
						BlockGrid[i, moveRow] = BlockGrid[i - 1, moveRow];
					}
					Vector3 subPos = subBlock.transform.position;
					BlockGrid[moveColumn, moveRow] = subBlock;
					Vector3 vec = BlockGrid[moveColumn + 1, moveRow].transform.position;
					vec.x -= 1;
					BlockGrid[moveColumn, moveRow].transform.position = vec;
					subBlock = outBlock;
					subBlock.transform.position = subPos;
				}
				break;
			}

			case MoveState.RevertUp:
			{
				Debug.Log("Reverting Up!");
				float prevTimeElapsed = moveTimeElapsed;
				moveTimeElapsed += Time.deltaTime;
				bool changeover = false;
				if(moveTimeElapsed >= moveTime)
				{
					// The revert also ends in CheckMatches, but with prevState set to RevertUp; no
					// Revert state is tested there, so a board that still scores nothing returns
					// to None instead of reverting again.
					prevState = moveState;
					moveState = MoveState.CheckMatches;
					moveTimeElapsed = moveTime;
					changeover = true;
				}
				float diffTime = moveTimeElapsed - prevTimeElapsed;
				float percentTime = diffTime / moveTime;
				// Undoing Up slides the same cells, moveRow to the top, one unit back down.
				for(int j = moveRow; j < gridY; j++)
				{
					Vector3 pos = BlockGrid[moveColumn, j].transform.position;
					pos.y -= 1 * percentTime;
					BlockGrid[moveColumn, j].transform.position = pos;
				}
				if(changeover)
				{
					// The block at moveRow is the one the shift brought in from the spare; it is
					// taken back out, the cells above move down one index, and the current spare,
					// the block the shift pushed off the top, returns to the top cell one unit
					// above gridY - 2.
					Block outBlock = BlockGrid[moveColumn, moveRow];
					for(int j = moveRow; j < gridY - 1; j++)
					{
						BlockGrid[moveColumn, j] = BlockGrid[moveColumn, j + 1];
					}
					Vector3 subPos = subBlock.transform.position;
					BlockGrid[moveColumn, gridY - 1] = subBlock;
					Vector3 vec = BlockGrid[moveColumn, gridY - 2].transform.position;
					vec.y += 1;
					BlockGrid[moveColumn, gridY - 1].transform.position = vec;
					subBlock = outBlock;
					subBlock.transform.position = subPos;
				}
				break;
			}

			case MoveState.RevertDown:
			{
				Debug.Log("Reverting Down!");
				float prevTimeElapsed = moveTimeElapsed;
				moveTimeElapsed += Time.deltaTime;
				bool changeover = false;
				if(moveTimeElapsed >= moveTime)
				{
					prevState = moveState;
					moveState = MoveState.CheckMatches;
					moveTimeElapsed = moveTime;
					changeover = true;
				}
				float diffTime = moveTimeElapsed - prevTimeElapsed;
				float percentTime = diffTime / moveTime;
				// Undoing Down slides cells 0 through moveRow one unit back up.
				for(int j = 0; j < moveRow + 1; j++)
				{
					Vector3 pos = BlockGrid[moveColumn, j].transform.position;
					pos.y += 1 * percentTime;
					BlockGrid[moveColumn, j].transform.position = pos;
				}
				if(changeover)
				{
					// The inserted block at moveRow leaves, cells moveRow down to 1 take the block
					// below them, and the spare, the former bottom block, returns to cell 0 one
					// unit below cell 1.
					Block outBlock = BlockGrid[moveColumn, moveRow];
					for(int j = moveRow; j > 0; j--)
					{
						BlockGrid[moveColumn, j] = BlockGrid[moveColumn, j - 1];
					}
					Vector3 subPos = subBlock.transform.position;
					BlockGrid[moveColumn, 0] = subBlock;
					Vector3 vec = BlockGrid[moveColumn, 1].transform.position;
					vec.y -= 1;
					BlockGrid[moveColumn, 0].transform.position = vec;
					subBlock = outBlock;
					subBlock.transform.position = subPos;
				}
				break;
			}

			case MoveState.RevertLeft:
			{
				Debug.Log("Reverting Left!");
				float prevTimeElapsed = moveTimeElapsed;
				moveTimeElapsed += Time.deltaTime;
				bool changeover = false;
				if(moveTimeElapsed >= moveTime)
				{
					prevState = moveState;
					moveState = MoveState.CheckMatches;
					moveTimeElapsed = moveTime;
					changeover = true;
				}
				float diffTime = moveTimeElapsed - prevTimeElapsed;
				float percentTime = diffTime / moveTime;
				// Undoing Left slides cells 0 through moveColumn one unit back to the right.
				for(int i = 0; i < moveColumn + 1; i++)
				{
					Vector3 pos = BlockGrid[i, moveRow].transform.position;
					pos.x += 1 * percentTime;
					BlockGrid[i, moveRow].transform.position = pos;
				}
				if(changeover)
				{
					// The inserted block at moveColumn leaves, cells from moveColumn down to 1
					// take the block on their left, and the spare, the former leftmost block,
					// returns to cell 0 one unit left of cell 1.
					Block outBlock = BlockGrid[moveColumn, moveRow];
					for(int i = moveColumn; i > 0; i--)
					{
						BlockGrid[i, moveRow] = BlockGrid[i - 1, moveRow];
					}
					Vector3 subPos = subBlock.transform.position;
					BlockGrid[0, moveRow] = subBlock;
					Vector3 vec = BlockGrid[1, moveRow].transform.position;
					vec.x -= 1;
					BlockGrid[0, moveRow].transform.position = vec;
					subBlock = outBlock;
					subBlock.transform.position = subPos;
				}
				break;
			}

			case MoveState.RevertRight:
			{
				Debug.Log("Reverting Right!");
				float prevTimeElapsed = moveTimeElapsed;
				moveTimeElapsed += Time.deltaTime;
				bool changeover = false;
				if(moveTimeElapsed >= moveTime)
				{
					prevState = moveState;
					moveState = MoveState.CheckMatches;
					moveTimeElapsed = moveTime;
					changeover = true;
				}
				float diffTime = moveTimeElapsed - prevTimeElapsed;
				float percentTime = diffTime / moveTime;
				// Undoing Right slides cells moveColumn to the right edge one unit back to the
				// left.
				for(int i = moveColumn; i < gridX; i++)
				{
					Vector3 pos = BlockGrid[i, moveRow].transform.position;
					pos.x -= 1 * percentTime;
					BlockGrid[i, moveRow].transform.position = pos;
				}
				if(changeover)
				{
					// The inserted block at moveColumn leaves, cells from moveColumn to gridX - 2
					// take the block on their right, and the spare, the former rightmost block,
					// returns to the last cell one unit right of gridX - 2.
					Block outBlock = BlockGrid[moveColumn, moveRow];
					for(int i = moveColumn; i < gridX - 1; i++)
					{
						BlockGrid[i, moveRow] = BlockGrid[i + 1, moveRow];
					}
					Vector3 subPos = subBlock.transform.position;
					BlockGrid[gridX - 1, moveRow] = subBlock;
					Vector3 vec = BlockGrid[gridX - 2, moveRow].transform.position;
					vec.x += 1;
					BlockGrid[gridX - 1, moveRow].transform.position = vec;
					subBlock = outBlock;
					subBlock.transform.position = subPos;
				}
				break;
			}

			case MoveState.CheckMatches:
				CheckMatches();
				break;
			case MoveState.FadeBlocks:
				FadeBlocks();
				break;
			case MoveState.ClearMatches:
				ClearMatches();
				break;

			case MoveState.Falling:
				FallingBlocks();
				break;
			}
	}
	
	/**
	* Checks for matches on the board
	*
	* @return	void
	*/
	void CheckMatches()
	{
		Debug.Log("Check Matches!!");
		// score totals every line found in this pass and numMatches counts them; superBlocks is
		// reset for each line before counting the super blocks in it.
		int score = 0;
		int numMatches = 0;
		int superBlocks = 0;
		// check rows
		for(int i = 0; i < gridX; i++)
		{	
			// With i fixed, this walks j along one vertical line, counting consecutive blocks of
			// the same color; a change of color closes the current run and starts a new one at the
			// current block.
			int mat = 1;
			BlockColor color = BlockGrid[i, 0].GetColor();
			for(int j = 1; j < gridY; j++)
			{
				if(BlockGrid[i, j].GetColor() == color)
				{
					mat++;
				}
				else
				{
					// A closed run of three or more ends at j - 1, so cells j - 1 down to j - mat
					// are marked cleared.
					if(mat >= 3)
					{
						superBlocks = 0;
						for(int m = 1; m < mat + 1; m++)
						{
							BlockGrid[i, j - m].SetCleared();
							if(BlockGrid[i,j-m].superBlock)
							{
								superBlocks++;
							}
						}

						// Each run scores (length + 4 per super block) times a modifier that is 1
						// for length 3 and length - 2 above that: a run of 3 with no super block
						// gives 3, a run of 5 with one super block gives (5 + 4) * 3 = 27.
						int mod = 1;
						if(mat > 3)
						{
							mod = mat - 2;
						}
						score += (mat + superBlocks * 4) * mod;
						numMatches++;
					}
					color = BlockGrid[i,j].GetColor();
					mat = 1;
				}
			}
			// A run that reaches the end of the line is never closed inside the loop, so it is
			// scored here as ending at gridY - 1.
			if(mat >= 3)
			{
				superBlocks = 0;
				for(int m = 1; m < mat + 1; m++)
				{
					BlockGrid[i, gridY - m].SetCleared();
					if(BlockGrid[i, gridY - m].superBlock)
					{
						superBlocks++;
					}
				}

				int mod = 1;
				if(mat > 3)
				{
					mod = mat - 2;
				}
				score += (mat + superBlocks * 4) * mod;
				numMatches++;
			}
		}
		// check columns
		for(int j = 0; j < gridY; j++)
		{	
			// The second pass fixes j and walks i along each horizontal line with the same rules;
			// a block in both a vertical and a horizontal run is marked once but counts in both
			// runs' scores.
			int mat = 1;
			BlockColor color = BlockGrid[0, j].GetColor();
			for(int i = 1; i < gridX; i++)
			{
				if(BlockGrid[i, j].GetColor() == color)
				{
					mat++;
				}	
				else
				{
					if(mat >= 3)
					{
						superBlocks = 0;
						for(int m = 1; m < mat + 1; m++)
						{
							BlockGrid[i - m, j].SetCleared();
							if(BlockGrid[i-m, j].superBlock)
							{
								superBlocks++;
							}
						}

						int mod = 1;
						if(mat > 3)
						{
							mod = mat - 2;
						}
						score += (mat + superBlocks * 4) * mod;					
						numMatches++;
					}
					color = BlockGrid[i, j].GetColor();
					mat = 1;
				}
			}
			// The final run of a horizontal line is scored here as ending at gridX - 1.
			if(mat >= 3)
			{
				superBlocks = 0;
					for(int m = 1; m < mat + 1; m++)
					{
						BlockGrid[gridX - m, j].SetCleared();
						if(BlockGrid[gridX - m, j].superBlock)
						{
							superBlocks++;
						}
					}

				int mod = 1;
				if(mat > 3)
				{
					mod = mat - 2;
				}
				score += (mat + superBlocks * 4) * mod;

				numMatches++;
				
			}
		}
		// The pass total is multiplied by the number of lines plus cascade, the count of earlier
		// passes in this chain, and cascade then grows. Two runs of 3 after a fresh move give (3 +
		// 3) * (2 + 0) = 12; one run of 3 on the next pass gives 3 * (1 + 1) = 6.
		score *= numMatches + cascade;
		cascade ++;

		// A zero score ends the chain: cascade goes back to 0 and the text shows only the total.
		if(score == 0)
		{
			// prevState still holds a direction only right after a shift, so only a scoreless
			// shift is undone; a scoreless pass after a revert or a fall returns to None.
			if(revertBadMoves)
			{
				//revert the blocks to their state prior to a bad move
				if(prevState == MoveState.Up)
				{
					moveTimeElapsed = 0f;
					prevState = moveState;
					moveState = MoveState.RevertUp;
				}
				else if(prevState == MoveState.Down)
				{
					moveTimeElapsed = 0f;
					prevState = moveState;
					moveState = MoveState.RevertDown;
				}
				else if(prevState == MoveState.Left)
				{
					moveTimeElapsed = 0f;
					prevState = moveState;
					moveState = MoveState.RevertLeft;
				}
				else if(prevState == MoveState.Right)
				{
					moveTimeElapsed = 0f;
					prevState = moveState;
					moveState = MoveState.RevertRight;
				}
				else
				{
					prevState = moveState;
					moveState = MoveState.None;
				}
				pointsText.text = pointsTotal.ToString();
				cascade = 0;
				}
			else
			{	
				prevState = moveState;
				moveState = MoveState.None;
				pointsText.text = pointsTotal.ToString();
				cascade = 0;
			}
		}
		else
		{
			// A scoring pass adds to the total, shows the gain beside it, and zeroes the timer
			// that FadeBlocks counts.
			moveTimeElapsed = 0f;
			prevState = moveState;
			moveState = MoveState.FadeBlocks;
			pointsTotal += score;
			pointsText.text = pointsTotal.ToString() + " (+" + score.ToString() + ")";
		}
	}
	
	/**
	* 'Removes' blocks marked for 'clearing' from the board
	* only acts to make them transparent
	*
	* @return	void
	*/
	void FadeBlocks()
	{
		// The fade lasts three times moveTime; on the frame the state moves on, Fade is still
		// applied once more to every cleared block.
		moveTimeElapsed += Time.deltaTime;
		if(moveTimeElapsed > moveTime * 3)
		{
			prevState = moveState;
			moveState = MoveState.ClearMatches;
		}
		for(int i = 0; i < gridX; i++)
		{
			for(int j = 0; j < gridY; j++)
			{	
				if(BlockGrid[i, j].cleared)
				{
					BlockGrid[i, j].Fade();
				}
			}
		}
	}
	
	/**
	* Updates blocks that have been 'cleared' and marks blocks for falling
	* is called after FadeBlocks
	*
	* @return	void
	*/
	void ClearMatches()
	{
		Debug.Log("Clear Matches!!");
		// Each block directly above a cleared or falling block is marked falling; since j rises,
		// the mark spreads upward, so everything above the lowest cleared block in a column falls,
		// cleared blocks included, and row 0 is never marked.
		bool falling = false;
		for(int i = 0; i < gridX; i++)
		{
			for(int j = 1; j < gridY; j++)
			{	
				if(BlockGrid[i, j-1].cleared || BlockGrid[i, j-1].falling)
				{
					BlockGrid[i, j].falling = true;
					falling = true;
				}
			}
		}
		// Any falling block means another one-cell drop; ClearMatches runs again after every drop,
		// so a column with several cleared cells drops once per cleared cell.
		if(falling)
		{
			moveTimeElapsed = 0f;
			prevState = moveState;
			moveState = MoveState.Falling;
		}
		else
		{
			// With nothing left to fall, remaining cleared blocks get a new random color in place
			// and the board is checked again for matches the new pieces may form.
			for(int i = 0; i < gridX; i++)
			{
				for(int j = 1; j < gridY; j++)
				{	
					if(BlockGrid[i, j].cleared)
					{
						BlockGrid[i, j].RandomizeColor();
						BlockGrid[i, j].cleared = false;
					}
				}
			}
			prevState = moveState;
			moveState = MoveState.CheckMatches;
		}
	}
	
	/**
	* 'Animates' block falling down the board to their new positions
	*
	* @return	void
	*/
	void FallingBlocks()
	{
		Debug.Log("Falling!!");
		// Uses the same per-frame fraction scheme as the shifts: marked blocks slide down one unit
		// over moveTime, with the final frame clamped so the total is exactly one unit.
		float prevTimeElapsed = moveTimeElapsed;
		moveTimeElapsed += Time.deltaTime;

		bool changeover = false;

		if(moveTimeElapsed >= moveTime)
		{
			prevState = moveState;
			// Control goes back to ClearMatches, which decides whether another drop is needed.
			moveState = MoveState.ClearMatches;
			moveTimeElapsed = moveTime;
			changeover = true;
		}

		float diffTime = moveTimeElapsed - prevTimeElapsed;
		float percentTime = diffTime / moveTime;

		for(int i = 0; i < gridX; i++)
		{
			for(int j = 1; j < gridY; j++)
			{	
				if(BlockGrid[i, j].falling)
				{
					Vector3 pos = BlockGrid[i, j].transform.position;
					pos.y -= 1 * percentTime;
					BlockGrid[i, j].transform.position = pos;
				}
			}
		}

		if(changeover)
		{
			for(int i = 0; i < gridX; i++)
			{
				// Per column, the lowest cleared block, which is never itself falling, is
				// recolored and reused as the new top block, while each falling block moves down
				// one index. With gridY 9 and cell 2 cleared, blocks 3 to 8 move to cells 2 to 7
				// and the recycled block goes into cell 8.
				Block nullBlock = BlockGrid[i, 0];
				bool falling = false;
				for(int j = 0; j < gridY; j++)
				{
					if(BlockGrid[i, j].falling)
					{
						BlockGrid[i, j - 1] = BlockGrid[i, j];
						falling = true;
					} 
					else if(BlockGrid[i, j].cleared)
					{
						nullBlock = BlockGrid[i, j];
						nullBlock.RandomizeColor();
						nullBlock.cleared = false;
					}
				}
				if(falling)
				{
					// The recycled block is placed one unit above the block now in the
					// second-highest cell, and every falling flag in the column is cleared so
					// ClearMatches can mark afresh.
					BlockGrid[i, gridY - 1] = nullBlock;
					Vector3 vec = BlockGrid[i, gridY - 2].transform.position;
					vec.y += 1;
					BlockGrid[i, gridY - 1].transform.position = vec;
				
					for(int j = 0; j < gridY; j++)
					{	
						BlockGrid[i, j].falling = false;
					}
				}
				else
				{
					// A column with nothing falling still recolors its cleared blocks in place,
					// which covers a cleared block in the top cell with nothing above it.
					for(int j = 0; j < gridY; j++)
					{	
						if(BlockGrid[i, j].cleared)
						{
							BlockGrid[i, j].RandomizeColor();
							BlockGrid[i, j].cleared = false;
						}
					}
				}
			}
		}
	}
}
