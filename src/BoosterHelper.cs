/*
 * Moves one booster character through a timed sequence: it slides in to a target point, plays its
 * booster animation, then slides away. TriggerBooster picks the character, works out the path and
 * starts the sequence. After that, Update moves the stage forward each frame, using shared timer
 * and position fields. Other code reads IsReady and IsFinished to follow the sequence and checks
 * triggerEffect to know when to apply the effect. SetReady then returns the helper to Ready for
 * the next booster.
 */
using UnityEngine;

public class BoosterHelper : MonoBehaviour
{
	/// <summary>
	/// Each of these four objects needs an Animator component, because TriggerBooster uses it
	/// without a null check.
	/// </summary>
	public GameObject MivilinGreedy;
	public GameObject MivilinHandy;
	public GameObject MivilinHefty;
	public GameObject MivilinTimber;
	/// <summary>
	/// TriggerBooster reparents this object under the active character, so it follows that
	/// character while it moves.
	/// </summary>
	public GameObject Starburst;
	private GameObject activeMivilin;
	private Animator activeAnimator;
	/// <summary>
	/// Both slide stages use this timer, and it is set back to zero at every stage change.
	/// </summary>
	private float activeBoosterTimer;
	/// <summary>
	/// Sets how many seconds each slide takes and divides the timer to get alpha, so it must not be
	/// zero.
	/// </summary>
	private float activeBoosterAnimateTime = 1.0f;
	private Vector3 startPosition;
	/// <summary>
	/// Holds the horizontal offset from startPosition to the target point; y and z stay at zero, so
	/// the character only moves sideways.
	/// </summary>
	private Vector3 deltaPosition;
	/// <summary>
	/// SlideOut adds this offset on top of the target point.
	/// </summary>
	private Vector3 endDeltaPosition;
	public Vector3 defaultPositionLeft;
	public Vector3 defaultPositionRight;
	/// <summary>
	/// Set true only when the booster animation finishes, and cleared only by SetReady.
	/// </summary>
	public bool triggerEffect = false;
	
	enum BoosterStage
	{ 	Ready,
		SlideIn,
		Animate,
		SlideOut,
		Finished
	};
	/// <summary>
	/// Starts as Ready, the first enum value, and Update does nothing in that stage.
	/// </summary>
	private BoosterStage stage;
		
	// Use this for initialization
	void Start () 
	{
		// All four characters start parked at the left default position.
		MivilinGreedy.transform.localPosition = defaultPositionLeft;
		MivilinHandy.transform.localPosition = defaultPositionLeft;
		MivilinHefty.transform.localPosition = defaultPositionLeft;
		MivilinTimber.transform.localPosition = defaultPositionLeft;
	}
	
	// Update is called once per frame
	void Update () 
	{
		switch(stage)
		{
		case BoosterStage.SlideIn:
			if(activeMivilin != null)
			{	
				bool moveFinished = false;
				activeBoosterTimer += Time.deltaTime;
				// Clamping the timer makes the last frame land exactly on alpha 1, so the
				// character never overshoots the target.
				if(activeBoosterTimer > activeBoosterAnimateTime)
				{
					activeBoosterTimer = activeBoosterAnimateTime;	
					moveFinished = true;
				}
				
				// For example, with a left x of -10 and a target x of 2, the offset is 12, so
				// after 0.5s the character is at x = -4.
				float alpha = (activeBoosterTimer / activeBoosterAnimateTime);
				// Lerp Position
				Vector3 newPosition = startPosition + (deltaPosition * alpha);
				activeMivilin.transform.localPosition = newPosition;	
				if (moveFinished)
				{
				 	stage = BoosterStage.Animate;
					activeAnimator.SetTrigger("Booster");
					activeBoosterTimer = 0.0f;
				}
			}
			else
			{
				stage = BoosterStage.Finished;
			}
			break;
		case BoosterStage.Animate:
			if(activeMivilin != null)
			{	
				bool animateFinished = false;
				// The Animator controller must tag the end state of the booster animation
				// "finished", or the sequence waits here forever.
				if(activeAnimator.GetCurrentAnimatorStateInfo(0).IsTag("finished")) 				
				{
					animateFinished = true;
				}
				
				if(animateFinished)
				{
					stage = BoosterStage.SlideOut;
					activeAnimator.SetTrigger("RunOut");
					activeBoosterTimer = 0.0f;
					// This flag is raised as the slide-out begins, so the effect fires while the
					// character is leaving.
					triggerEffect = true;
				}
			}
			else
			{
				stage = BoosterStage.Finished;
			}
			break;
		case BoosterStage.SlideOut:
			if(activeMivilin != null)
			{	
				bool moveFinished = false;
				activeBoosterTimer += Time.deltaTime;
				if(activeBoosterTimer > activeBoosterAnimateTime)
				{
					activeBoosterTimer = activeBoosterAnimateTime;	
					moveFinished = true;
				}
				
				float alpha = (activeBoosterTimer / activeBoosterAnimateTime);
				// Lerp Position
				Vector3 newPosition = startPosition + deltaPosition + (endDeltaPosition * alpha);
				activeMivilin.transform.localPosition = newPosition;
				
				if(moveFinished)
				{
					activeAnimator.SetTrigger("Done");
					// The character and starburst are hidden here, but they stay where they are
					// until Finished moves the character back.
					activeMivilin.SetActive(false);
					Starburst.SetActive (false);
					stage = BoosterStage.Finished;
					activeBoosterTimer = 0.0f;
				}
			}
			else
			{
				stage = BoosterStage.Finished;
			}
			break;
		case BoosterStage.Finished:
			// While the stage stays Finished, the last character is snapped to the left default
			// position on every frame.
			if(activeMivilin != null)
			{
				activeMivilin.transform.localPosition = defaultPositionLeft;
			}
			break;
		default:
			break;
		};
	}
	
	/// <summary>
	/// Only tPosition's x and y are used; z comes from the default position on the side the
	/// character enters from.
	/// </summary>
	public void TriggerBooster(BoosterInfo.BoosterType bType, Vector2 tPosition, bool fromRight=false)
	{
		switch(bType)
		{
		case BoosterInfo.BoosterType.Greedy:
			activeMivilin = MivilinGreedy;
			// Hide Others
			MivilinHandy.transform.localPosition = defaultPositionLeft;
			MivilinHefty.transform.localPosition = defaultPositionLeft;
			MivilinTimber.transform.localPosition = defaultPositionLeft;
			break;
		case BoosterInfo.BoosterType.Handy:
			activeMivilin = MivilinHandy;
			// Hide Others
			MivilinGreedy.transform.localPosition = defaultPositionLeft;
			MivilinHefty.transform.localPosition = defaultPositionLeft;
			MivilinTimber.transform.localPosition = defaultPositionLeft;
			break;
		case BoosterInfo.BoosterType.Hefty:
			activeMivilin = MivilinHefty;
			// Hide Others
			MivilinGreedy.transform.localPosition = defaultPositionLeft;
			MivilinHandy.transform.localPosition = defaultPositionLeft;
			MivilinTimber.transform.localPosition = defaultPositionLeft;
			break;
		case BoosterInfo.BoosterType.Timber:
			activeMivilin = MivilinTimber;
			// Hide Others
			MivilinGreedy.transform.localPosition = defaultPositionLeft;
			MivilinHandy.transform.localPosition = defaultPositionLeft;
			MivilinHefty.transform.localPosition = defaultPositionLeft;
			break;
		default:
			// An unknown type leaves no active character, so the stage jumps straight to Finished.
			activeMivilin = null;
			break;
		};
		
		if(activeMivilin != null)
		{
			activeBoosterTimer = 0.0f;
			stage = BoosterStage.SlideIn;
			activeAnimator = activeMivilin.GetComponent<Animator>();
			if (fromRight)
			{
				// When entering from the right, the character starts at the right default x and
				// the target height and slides left to tPosition.x.
				startPosition = new Vector3(defaultPositionRight.x,tPosition.y,defaultPositionRight.z); 
				deltaPosition = new Vector3(tPosition.x - defaultPositionRight.x, 0.0f, 0.0f);
				endDeltaPosition = new Vector3(defaultPositionLeft.x - tPosition.x - defaultPositionRight.x, 0.0f, 0.0f);
			
				//keep mivilin sprite unflipped and make it come in from the right
				activeMivilin.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			}
			else
			{
				startPosition = new Vector3(defaultPositionLeft.x,tPosition.y,defaultPositionLeft.z); 
				deltaPosition = new Vector3(tPosition.x - defaultPositionLeft.x, 0.0f, 0.0f);
				endDeltaPosition = new Vector3(defaultPositionRight.x - tPosition.x - defaultPositionLeft.x, 0.0f, 0.0f);
				
				//flip mivilin sprite and make it come in from the left
				activeMivilin.transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
			}
			
			// Move to correct position before incrementing stage 
			activeMivilin.transform.localPosition = startPosition;
			
			// Move Starburst To Be Active Boosters Child
			Starburst.transform.parent = activeMivilin.transform;
			// This offset places the starburst above and in front of the character.
			Starburst.transform.localPosition = new Vector3(0.15f, 2.0f, -1.0f);

			// Enable Active Booster + Effect
			activeMivilin.SetActive(true);
			Starburst.SetActive (true);
			// RunIn plays during the slide-in; "Booster" is triggered only when that slide
			// completes.
			activeAnimator.SetTrigger("RunIn");
		}
		else
		{
			stage = BoosterStage.Finished;
			activeAnimator = null;
		}
	}
	
	public bool IsFinished()
	{
		return stage == BoosterStage.Finished;
	}
	public bool IsReady()
	{
		return stage == BoosterStage.Ready;
	}
	/// <summary>
	/// Callers use this after IsFinished to clear the effect flag and allow the next
	/// TriggerBooster.
	/// </summary>
	public void SetReady()
	{
		triggerEffect = false;
		stage = BoosterStage.Ready;
	}
	
}
