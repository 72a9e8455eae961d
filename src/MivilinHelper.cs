/*
 * Plays the character's animations by firing named Animator triggers. It returns to the first idle
 * whenever the current state in layer 0 is tagged "Finished".
 */
using UnityEngine;

public class MivilinHelper : MonoBehaviour
{
	private Animator animator;
	
	/// <summary>
	/// Last trigger sent. It starts at the enum's default value, so a first Trigger call with that
	/// value is ignored.
	/// </summary>
	private EMivilinAnimTriggers currentAnimTrigger;
	
	private void Awake()
	{
		animator = this.gameObject.GetComponent<Animator>();
	}
	
	private void Start()
	{
	
	}
	
	private void Update()
	{
		// This runs every frame, but Trigger ignores repeats, so Idle01 is sent only once until
		// some other trigger is set.
		if(animator != null) {
			if(animator.GetCurrentAnimatorStateInfo(0).IsTag("Finished"))
			{
				Trigger(EMivilinAnimTriggers.Idle01);
			}
		}
	}
	
	/// <summary>
	/// Does nothing without an Animator, or when the trigger equals the last one sent. Idle and
	/// talk variants share one Animator trigger and are told apart by the "Index" integer, which is
	/// set before the trigger fires. Other triggers leave Index unchanged.
	/// </summary>
	public void Trigger(EMivilinAnimTriggers trigger)
	{
		if(animator != null && currentAnimTrigger != trigger)
		{
			currentAnimTrigger = trigger;
			switch(trigger)
			{
				// Blank, Idle01 and Talk01 use Index 0, while Idle02 and Talk02 use Index 1.
				case EMivilinAnimTriggers.Blank:			animator.SetInteger("Index", 0);
														animator.SetTrigger("Blank");
														break;
														
				case EMivilinAnimTriggers.Idle01:			animator.SetInteger("Index", 0);
														animator.SetTrigger("Idle");
														break;
														
				case EMivilinAnimTriggers.Idle02:			animator.SetInteger("Index", 1);
														animator.SetTrigger("Idle");
														break;
														
				case EMivilinAnimTriggers.Talk01:			animator.SetInteger("Index", 0);
														animator.SetTrigger("Talk");
														break;
														
				case EMivilinAnimTriggers.Talk02:			animator.SetInteger("Index", 1);
														animator.SetTrigger("Talk");
														break;
														
				case EMivilinAnimTriggers.Walk:			animator.SetTrigger("Walk");
														break;
				case EMivilinAnimTriggers.Run:			animator.SetTrigger("Run");
														break;
				case EMivilinAnimTriggers.Timber:			animator.SetTrigger("Timber");
														break;
				case EMivilinAnimTriggers.BrainyHit:		animator.SetTrigger("BrainyHit");
														break;
				case EMivilinAnimTriggers.Jokey:			animator.SetTrigger("Jokey");
														break;
				case EMivilinAnimTriggers.Handy:			animator.SetTrigger("Handy");
														break;
				case EMivilinAnimTriggers.HandyTalks:		animator.SetTrigger("HandyTalks");
														break;
				case EMivilinAnimTriggers.Greedy:			animator.SetTrigger("Greedy");
														break;
				case EMivilinAnimTriggers.TimberEnd:		animator.SetTrigger("TimberEnd");
														break;
				case EMivilinAnimTriggers.BrainyDizzy:	animator.SetTrigger("BrainyDizzy");
														break;

				case EMivilinAnimTriggers.Finished:		animator.SetTrigger("Finished");
														break;
				case EMivilinAnimTriggers.EvilLaugh:		animator.SetTrigger("EvilLaugh");
														break;
				case EMivilinAnimTriggers.TalkHoldingItem:animator.SetTrigger("TalkHoldingItem");
														break;
				case EMivilinAnimTriggers.IdleHoldingItem:animator.SetTrigger("IdleHoldingItem");
														break;
				case EMivilinAnimTriggers.IdleG:animator.SetTrigger("IdleG");
														break;
				case EMivilinAnimTriggers.IdleG2:animator.SetTrigger("IdleG2");
														break;
				case EMivilinAnimTriggers.TalkG:animator.SetTrigger("TalkG");
														break;
				case EMivilinAnimTriggers.TalkG2:animator.SetTrigger("TalkG2");
														break;
				case EMivilinAnimTriggers.IdleHoldLong:animator.SetTrigger("IdleHoldLong");
														break;
				case EMivilinAnimTriggers.TalkHoldingItem2:animator.SetTrigger("TalkHoldingItem2");
														break;
			}
		}
	}
}
