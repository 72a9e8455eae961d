/*
 * Shows a score through animator-driven digit objects, fades them near the end of the animation
 * and then returns itself to the pool. SetScoreValue sends each digit to its own Animator's Number
 * parameter and tells the parent Animator how many digits to use. Update fades the digits out
 * while the state is tagged "animating". Once the state is tagged "finished", it resets the digits
 * and fires Wait before storing the object.
 */
using UnityEngine;

public class ScoreDisplay : MonoBehaviour {
	public GameObject[] Digits;
	
	public Animator animator;
	public ObjectPool pool;

	Color baseColor = Color.white;

	void Update () {
		// Fade out nicely
		if(animator.GetCurrentAnimatorStateInfo(0).IsTag("animating"))
		{
			float time = animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
			float alpha = 1.0f;
			if(time >= 0.75f)
			{
				// Alpha is 1 until 75% of the state, then falls linearly; at normalizedTime 0.875
				// it is 0.5.
				alpha = (1.0f-time)/0.25f;
			}
			
			Color color = baseColor;
			color.a = alpha;
			AdjustDigitColor(color);
		}

		// Release self
		if(animator.GetCurrentAnimatorStateInfo(0).IsTag("finished"))
		{
			for(int i = 0; i < Digits.GetLength(0); i++)
			{
				// Number -1 together with Update clears each digit before the object goes back to
				// the pool.
				Digits[i].GetComponent<Animator>().SetInteger("Number", -1);
				Digits[i].GetComponent<Animator>().SetTrigger("Update");
			}

			animator.SetTrigger("Wait");

			if(pool != null){
				pool.Store(this.gameObject);
			}
		}
	}

	public void SetScoreValue(int score, Color color)
	{
		int[] digits = new int[5];
		int size = 0;
		int temp = score;

		if(score > 9999)
		{
			digits[4] = temp/10000;
			temp %= 10000;
			if(digits[4] > 9)
				digits[4] = 9;
			size = 5;
		}
		if(score > 999)
		{
			digits[3] = temp/1000;
			temp %= 1000;
			size = Mathf.Max(size, 4);
		}
		if(score > 99)
		{
			digits[2] = temp/100;
			temp %= 100;
			size = Mathf.Max(size, 3);
		}
		if(score > 9)
		{
			digits[1] = temp/10;
			temp %= 10;
			size = Mathf.Max(size, 2);
		}
		digits[0] = temp;
		size = Mathf.Max(size, 1);

		for(int i = 0; i < size; i++)
		{
			Digits[i].GetComponent<Animator>().SetInteger("Number", digits[i]);
			Digits[i].GetComponent<Animator>().SetTrigger("Update");
		}

		animator.SetInteger("Digits", size);
		animator.SetTrigger("Update");

		// Kept so that the fade in Update reuses this color with only the alpha changed.
		baseColor = color;
		AdjustDigitColor(baseColor);
	}

	void AdjustDigitColor(Color color)
	{
		for(int i = 0; i < 5; i++)
		{
			((SpriteRenderer)Digits[i].renderer).color = color;
		}
	}
}
