/*
 * Moves the map avatar toward a target position at a fixed speed, switching the Animator between
 * its Walk and Idle triggers, and plays an inactivity animation after a quiet spell. Setting
 * StandingPosition starts a walk only when the target is far enough away. Update then steps toward
 * the target each frame and snaps onto it on arrival. While the tutorial is visible a walk is held
 * in deferredWalk and resumed once the tutorial closes. NextPosition sets the facing through the
 * sign of the x scale.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class MapAvatar : MonoBehaviour {
	private float inactivityTimer;
	private float inactivityTimerTotal = 15.0f;

	private Animator _avatarAnimator;
	private GalsafenHelper _animHelper;

	public GameObject ButtonLocationParent;

	private Vector3 _StandingPosition = Vector3.zero;
	public Vector3 StandingPosition {
		get{return _StandingPosition;}
		set{
			// Squared distance against 0.01 is a 0.1-unit threshold; a closer target leaves the
			// stored position unchanged and the avatar does not move.
			if ((transform.position - value).sqrMagnitude > 0.01f){
				_StandingPosition = value; 
				isWalking = true;
			}
			else
				isWalking = false;
		}
	}
	
	[System.NonSerialized]
	public Vector3 _NextPosition = Vector3.zero;
	public Vector3 NextPosition{
		get{return _NextPosition;}
		set{
			_NextPosition = value;
			// While walking, facing is left to the walk step and to arrival; only a standing
			// avatar turns at once.
			if (!isWalking){
				UpdateFlip();
			}
		}
	}
	
	private bool _isWalking = false;
	private Animator avatarAnimator {
		get {
			if(_avatarAnimator == null)
				_avatarAnimator = GetComponent<Animator>();
            return _avatarAnimator; 
        }
		set { _avatarAnimator = value; }
	}

    private GalsafenHelper animHelper
    {
        get
        {
            if (_animHelper == null)
                _animHelper = GetComponent<GalsafenHelper>();
            return _animHelper;
        }
        set { _animHelper = value; }
    }

	private bool isWalking {
		get {return _isWalking;}
		set {
			// Triggers fire only on a real change of state, so assigning the same value again
			// never retriggers the animator.
			if (_isWalking && !value){
				avatarAnimator.SetTrigger("Idle");
			}
			else if (!_isWalking && value){
				// The walk is recorded in deferredWalk and _isWalking stays false, so Update can
				// start it later.
				if (sfUI != null && sfUI.IsTutorialVisible){
					deferredWalk=true;
                    return;
				}
				avatarAnimator.SetTrigger("Walk");
			}
			_isWalking = value;
		}
	}
	
	[System.NonSerialized]
	public float Speed = 0.5f;
	
	void Start () {
        inactivityTimer = inactivityTimerTotal;
		avatarAnimator = GetComponent<Animator>();
		sfUI = GameData.Instance.GetComponent<ScaleformUI>();
	}
	
	private bool deferredWalk = false;
	private ScaleformUI sfUI;
	
	void Update () {
		// Resumes a held walk once the tutorial closes and restarts the inactivity countdown.
		if (deferredWalk && sfUI != null && !sfUI.IsTutorialVisible){
			isWalking=true;
			deferredWalk=false;
            inactivityTimer = inactivityTimerTotal;
		}
		if (isWalking) {
			if (sfUI != null && sfUI.IsTutorialVisible){
				isWalking = false;
				deferredWalk=true;
                inactivityTimer = inactivityTimerTotal;
				return;
			}
			
			Vector3 moveVector = _StandingPosition - transform.position;
			// If this frame's step is longer than the remaining distance, the avatar snaps onto
			// the target instead of overshooting. E.g. Speed 0.5 at deltaTime 0.02 gives a 0.01
			// step, so any remaining distance under 0.01 ends the walk.
			if (Speed * Time.deltaTime > moveVector.magnitude){//we have walked far enough to stop.
				transform.position = StandingPosition;
				isWalking = false;
				UpdateFlip();
            }
            else {
                Vector3 newPos = transform.position + moveVector.normalized * Speed * Time.deltaTime;
                transform.position = newPos;
                if (moveVector.x < 0) {
                    if (transform.localScale.x < 0) {
                        transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
                    }
                } else if (moveVector.x > 0 && transform.localScale.x > 0) {
                    transform.localScale = new Vector3(-Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
                }
            }
        }//End if (isWalking)
		
        // The countdown runs only while standing with no held walk; it first fires after 15 s,
        // then every 30 s because the reset uses twice the total.
        if (!deferredWalk && !isWalking) {
            inactivityTimer -= Time.deltaTime;
            if (inactivityTimer <= 0) {
                animHelper.Trigger(EGalsafenAnimTriggers.Inactivity);
                inactivityTimer = inactivityTimerTotal * 2;
            }           
        }

	}
	
	/// <summary>
	/// Positive x scale when the next position lies to the left, negative otherwise; the scale's
	/// magnitude is kept.
	/// </summary>
	private void UpdateFlip (){
		if (transform.position.x > NextPosition.x){
			transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
		} else { 
			transform.localScale = new Vector3(-Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
		}
	}
}
