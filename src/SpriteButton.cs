/*
 * A sprite-swapping button: setting State shows the sprite at that state's index in
 * ButtonStateSprites. ButtonDown, ButtonUp and ButtonCancel move between Up and Down but leave
 * Disabled and Selected buttons alone.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class SpriteButton : MonoBehaviour 
{
	public int ButtonLayer = 0;
	
	public Sprite[] ButtonStateSprites;
	protected EButtonState _State = EButtonState.Up;
	
	 public enum EButtonState{
		Up = 0,
		Down = 1,
		Disabled = 2,
		Selected = 3,
		First = 4,
		Second = 5,
		Third = 6,
		Fourth = 7,
		Fifth = 8,
		Sixth = 9
	} 
	
	public virtual EButtonState State{
		get
		{
			return _State;
		}
		set
		{
			_State = value;
			
			// With no entry, or a null entry, for the state, the state still changes but the
			// sprite stays as it was.
			if(_State < (EButtonState)ButtonStateSprites.Length && null != ButtonStateSprites[(int)_State])
			{
				sRenderer.sprite = ButtonStateSprites[(int)_State];
			}
		}
	}
	
	public SpriteRenderer sRenderer{
		get{ return renderer as SpriteRenderer; }
	}

	
	void Start () 
	{
		
	}
	
	public virtual void ButtonDown()
	{
		if(State == EButtonState.Up)
			State = EButtonState.Down;
		
	}
	
	public virtual void ButtonUp()
	{
		if(State == EButtonState.Down)
			State = EButtonState.Up;
	}
	
	public virtual void ButtonCancel()
	{
		if(State != EButtonState.Disabled && State != EButtonState.Selected)
			State = EButtonState.Up;
		
	}
}
