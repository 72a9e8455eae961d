/*
 * Pooled sprite effect played through an Animator. A caller sets the effect type and optionally a
 * target point, travel time and fade, then calls StartEffect directly or SetTimer for a delayed
 * start. Update counts the delay down, then moves the object linearly toward the target and fades
 * it over the last quarter of the trip. Once the Animator reaches a state tagged finished with no
 * travel left, the effect resets and returns to the pool given by SetObjectPool.
 */
using UnityEngine;

public class SpriteEffect : MonoBehaviour
{
	public GameObject effect;
	public GameObject underlay;
	public GameObject overlay;
	public GameObject noncolored;
	private ObjectPool pool;
	private Animator animator;
	private ESpriteEffectType effectType;
	private float delayTime;
	private float translationTimeTotal;
	private float translationTimeCurrent;
	private Vector3 startPosition;
	private Vector3 deltaPosition;
	private bool timerStarted;
	
	private bool fadeOut;
	
	void Awake()
	{
		animator = effect.GetComponent<Animator>();
	}
	
	void Update ()
	{
		// The delay phase runs first; travel only advances once the timer has fired and been
		// cleared.
		if(timerStarted && delayTime >= 0)
		{
			delayTime -= Time.deltaTime;
			if(delayTime <= 0)
			{
				StartEffect();
				timerStarted = false;
			}
		}
		else if(!timerStarted && translationTimeCurrent > 0 && translationTimeTotal > 0)
		{
			translationTimeCurrent -= Time.deltaTime;
			if(translationTimeCurrent < 0)
			{
				translationTimeCurrent = 0;
				animator.SetTrigger("Done");
			}
			
			// Example: total 2 s with 0.5 s left gives percent 0.75, so the object sits three
			// quarters of the way along deltaPosition.
			float percent = 1.0f - (translationTimeCurrent / translationTimeTotal);
			Vector3 pos = startPosition + (deltaPosition * percent);
			this.transform.position = pos;
			
			if(fadeOut && effect.renderer is SpriteRenderer)
			{
				Color c = ((SpriteRenderer)effect.renderer).color;
				if(percent >= 0.75f)
				{
					// Alpha falls linearly from 1 to 0 over the last quarter: percent 0.9 gives
					// 0.4.
					c.a = (1.0f - percent) * 4.0f;
				}
				SetColor(c);
			}
		}
		
		// Zero remaining travel is required so a moving effect is not pooled mid-flight; Wait puts
		// the Animator back to its waiting state for reuse.
		if(animator.GetCurrentAnimatorStateInfo(0).IsTag ("finished") && translationTimeCurrent == 0)
		{
			translationTimeTotal = 0.0f;
			translationTimeCurrent = 0.0f;
			animator.SetTrigger("Wait");
			pool.Store(gameObject);
		}
	}
	
	public void SetLayer(int l)
	{
		gameObject.layer = l;
		effect.layer = l;
		underlay.layer = l;
		overlay.layer = l;
		noncolored.layer = l;
	}
	
	public void StartEffect()
	{
		animator.SetInteger("EffectType", (int)effectType);
		animator.SetTrigger("ResetEffect");
	}
	
	public void SetTimer(float time)
	{
		timerStarted = true;
		delayTime = time;
	}
	
	public void SetObjectPool(ObjectPool p)
	{
		pool = p;
	}
	public ObjectPool GetObjectPool()
	{
		return pool;
	}
	public void SetColor(Color c)
	{
		if(effect.renderer is SpriteRenderer)
		{
			((SpriteRenderer)effect.renderer).color = c;
		}
		
		if(underlay.renderer is SpriteRenderer)
		{
			((SpriteRenderer)underlay.renderer).color = c;
		}
		
		if(overlay.renderer is SpriteRenderer)
		{
			((SpriteRenderer)overlay.renderer).color = c;
		}
		
		// The noncolored sprite stays white and only follows the alpha, and only while fading.
		if(fadeOut && noncolored.renderer is SpriteRenderer)
		{
			Color overrideColor = Color.white;
			overrideColor.a = c.a;
			((SpriteRenderer)noncolored.renderer).color = overrideColor;
		}
	}
	
	public void SetSpriteEffectType(ESpriteEffectType t, float endX, float endY, float transTime, bool fade)
	{
		translationTimeTotal = transTime;
		translationTimeCurrent = transTime;
		// The start is the current position, so the object must be placed before this call.
		startPosition = new Vector3(transform.position.x, transform.position.y, transform.position.z);
		deltaPosition = new Vector3(endX - startPosition.x, endY - startPosition.y, 0.0f);
		
		SetSpriteEffectType(t);
		
		fadeOut = fade;
	}
	
	public void SetSpriteEffectType(ESpriteEffectType t)
	{
		effectType = t;
	}
	
	/// <summary>
	/// Returns 0 during the delay, then during travel the remaining fraction (1 falling to 0), else
	/// the Animator's normalized time in an effect state, or 1 once finished.
	/// </summary>
	public float percentFinished()
	{
		if(delayTime > 0)
		{
			return 0.0f;
		}
		else if(translationTimeTotal > 0.0f)
		{
			return (translationTimeCurrent / translationTimeTotal);
		}
		else if(animator.GetCurrentAnimatorStateInfo(0).IsTag("effect"))
		{
			return animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
		}
		else if(animator.GetCurrentAnimatorStateInfo(0).IsTag("finished"))
		{
			return 1.0f;
		}
		return 0.0f;
	}
}
