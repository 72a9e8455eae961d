/*
 * Shows an integer as digit sprites, one renderer per digit starting from the least significant,
 * hiding renderers beyond the digit count and centering the visible ones on local x 0.
 */
using UnityEngine;

public class NumberSpriteFont : MonoBehaviour {

	public Sprite[] SpriteNumbers;
	public SpriteRenderer[] SpriteRenderers;

	public int Number
	{
		set
		{
			char[] digits = value.ToString().ToCharArray();
			int[] numbers = new int[digits.Length];
			for (int i = 0; i < digits.Length; i++)
			{
				numbers[i] = (int)char.GetNumericValue(digits[i]);
			}
			// initial positions set based on number of number
			float width = 0;
			for (int i = 0; i < SpriteRenderers.Length; i++)
			{
				if (numbers.Length - i - 1 < 0)
				{
					SpriteRenderers[i].gameObject.SetActive(false);
				}
				else
				{
					SpriteRenderers[i].gameObject.SetActive(true);
					SpriteRenderers[i].sprite = SpriteNumbers[numbers[numbers.Length-i-1]];
					width += SpriteRenderers[i].sprite.bounds.extents.x;
				}
			}

			for (int i = SpriteRenderers.Length - 1; i >= 0; i--)
			{
				if (numbers.Length - i - 1 < 0)
				{
					continue;
				}
				// Walking from the leading digit, each half-width is subtracted before and after
				// placing it; two digits of half-width 0.5 land at -0.5 and 0.5.
				width -= SpriteRenderers[i].sprite.bounds.extents.x;
				Vector3 newLocation = new Vector3(-width, SpriteRenderers[i].gameObject.transform.localPosition.y, SpriteRenderers[i].gameObject.transform.localPosition.z);
				SpriteRenderers[i].gameObject.transform.localPosition = newLocation;

				width -= SpriteRenderers[i].sprite.bounds.extents.x;
			}
		}
	}

	void Start ()
	{	
	}
	
	void Update ()
	{	
	}
}
