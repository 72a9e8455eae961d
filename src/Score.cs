/*
 * Floating score that lays out up to five ScoreNumber digit children, plus an optional time
 * symbol, centred on its own position, then animates itself. Over bounceTime it grows from zero
 * and moves toward targetPositionOffset. Up to startLifeTime it shrinks back and fades out, then
 * it deactivates and is pooled or destroyed. Start creates the children. Initialize must run after
 * the object is placed, because both animation phases work from the position and scale it
 * captures. Digits are laid out again only when currentValue changes, and a positive sleepTime
 * holds everything back.
 */
using UnityEngine;

public class Score : MonoBehaviour {
		public int currentValue;

		public GameObject digit;
		public GameObject timeSymbol;
		private ScoreNumber[] digits;
		private GameObject symbol;

		/// <summary>
		/// Starts at -1 so that the first active frame always lays out the digits, even for a value
		/// of 0.
		/// </summary>
		private int oldValue = -1;

		public int maxDigits = 5;
		/// <summary>
		/// Seconds of animation elapsed; this class advances it but never resets it.
		/// </summary>
		public float lifeTime;
		public float startLifeTime = 2.0f;
		public float bounceTime = 1.5f;
		/// <summary>
		/// While positive, Update only counts this down, so layout, animation and lifetime all
		/// wait.
		/// </summary>
		public float sleepTime;
		public bool finished;
		public Color color;
		public bool time = true;
		
		private Vector3 startPosition;
		public Vector3 targetPositionOffset;
		
		private Vector3 startScale;
		public Vector3 targetScaleMultiplier;
		
		public bool destroyOnFinish;
		public ObjectPool pool;

		// Use this for initialization
		void Start () {
				digits = new ScoreNumber[maxDigits];
				for (int i = 0; i < maxDigits; i++) {
						GameObject go = (GameObject)GameObject.Instantiate(digit);
						// Children take this object's layer so that the same cameras render them.
						go.layer = gameObject.layer;
						digits[i] = go.GetComponent<ScoreNumber>();
						digits[i].gameObject.SetActive(false);
						digits[i].transform.parent = this.transform;
				}

				symbol = (GameObject)GameObject.Instantiate(timeSymbol);
				symbol.layer = gameObject.layer;
				symbol.SetActive(false);
				symbol.transform.parent = this.transform;
		}

		public void Initialize() {
				startPosition = this.transform.position;
				startScale = this.transform.localScale;
		}

		// Update is called once per frame
		void Update () {
				if (sleepTime > 0) {
						sleepTime -= Time.deltaTime;
						return;
				}

				if (currentValue != oldValue)
				{
						oldValue = currentValue;
						int tempValue = currentValue;
						int[] digitsValues = new int[maxDigits];
      			int highestDigit = 1;
						float digitOffset = 0.0f;

						// Index 0 is the ones digit. For 1234 this yields [4,3,2,1] with
						// highestDigit 4 and digitOffset 0.375. The leading digit is capped at 9,
						// so no more than five digits ever show.
						if (tempValue > 9999) {
								digitsValues[4] = tempValue / 10000;
								tempValue %= 10000;
								if (digitsValues[4] > 9)
										digitsValues[4] = 9;
								highestDigit = 5;
								digitOffset = 0.5f;
						}

						if (currentValue > 999) {
								digitsValues[3] = tempValue / 1000;
								tempValue %= 1000;
								highestDigit = Mathf.Max(highestDigit, 4);
								digitOffset = Mathf.Max(digitOffset, 0.375f);
						}

						if (currentValue > 99) {
								digitsValues[2] = tempValue / 100;
								tempValue %= 100;
								highestDigit = Mathf.Max(highestDigit, 3);
								digitOffset = Mathf.Max(digitOffset, 0.25f);
						}

						if (currentValue > 9) {
								digitsValues[1] = tempValue / 10;
								tempValue %= 10;
								highestDigit = Mathf.Max(highestDigit, 2);
								digitOffset = Mathf.Max(digitOffset, 0.125f);
						}

						// Shifts every digit right by half a slot to leave room for the time
						// symbol on the left.
						if (time) {
								digitOffset += 0.125f;
						}

						digitsValues[0] = tempValue;
      			highestDigit = Mathf.Max(highestDigit, 1);

						for (int i = 0; i < maxDigits; i++) {
								if (i < highestDigit) {
										// Digit i sits 0.25 left of digit i-1, and digitOffset is
										// half the total width. For four digits they span x+0.375
										// to x-0.375, with the ones digit rightmost.
										Vector3 position = new Vector3(transform.position.x + digitOffset - 0.25f * i,
										                               transform.position.y,
										                               transform.position.z);
				          	Quaternion rotation = Quaternion.Euler(0,0,0);
			          
			     						digits[i].gameObject.transform.position = position;
			     						digits[i].gameObject.transform.rotation = rotation;

										digits[i].gameObject.SetActive(true);

					          	digits[i].number = digitsValues[i];
										digits[i].gameObject.SetActive(true);
								} else {
										if (digits[i].gameObject.activeSelf)
												digits[i].gameObject.SetActive(false);
								}
						}

						if (time) {
								// Places the symbol one and a half slots left of the position the
								// highest digit would use.
								Vector3 position = new Vector3(transform.position.x + digitOffset - 0.25f * highestDigit - 0.125f,
							                               transform.position.y,
							                               transform.position.z);
		          	Quaternion rotation = Quaternion.Euler(0,0,0);
	          
	     					this.symbol.transform.position = position;
	     					this.symbol.transform.rotation = rotation;

							this.symbol.SetActive(true);
				} else {
						if (this.symbol.gameObject.activeSelf)
								this.symbol.gameObject.SetActive(false);
				}
				}

				if (!finished) {
						// Grow phase: scale runs from 0 to 1. With bounceTime 1.5 and lifeTime
						// 0.75 it is 0.5, giving half the offset and half the target size.
						if (lifeTime < bounceTime) {
								float scale = lifeTime / bounceTime;
								Vector3 position = startPosition + targetPositionOffset * scale;
								transform.position = position;

								Vector3 newScale = startScale;
								newScale.x *= targetScaleMultiplier.x * scale;
								newScale.y *= targetScaleMultiplier.y * scale;
								newScale.z *= targetScaleMultiplier.z * scale;
								transform.localScale = newScale;

								for (int i = 0; i < maxDigits; i++) {
										if (digits[i] != null)
												digits[i].SetColor(color);
								}
						} else {
								// Fade phase: scale runs from 1 back to 0 and also sets the alpha.
								// With startLifeTime 2 and lifeTime 1.75 it is 0.5. startLifeTime
								// must exceed bounceTime, or this divides by zero.
								float scale = 1.0f - ((lifeTime - bounceTime) / (startLifeTime - bounceTime));
								Vector3 position = startPosition + targetPositionOffset * scale;
								transform.position = position;

								Vector3 newScale = startScale;
								newScale.x *= targetScaleMultiplier.x * scale;
								newScale.y *= targetScaleMultiplier.y * scale;
								newScale.z *= targetScaleMultiplier.z * scale;
								transform.localScale = newScale;

								// Writes into the color field itself, so a reused instance keeps
								// the faded alpha until SetColor sets a new color.
								color.a = scale;
								for (int i = 0; i < maxDigits; i++) {
										if (digits[i] != null)
												digits[i].SetColor(color);
								}
						}
						lifeTime += Time.deltaTime;
				}

				// This runs in the same frame that deactivates the object, so the pool or destroy
				// step below still runs even though Update stops afterwards.
				if (lifeTime > startLifeTime) {
						finished = true;

						if (gameObject.activeSelf)
								gameObject.SetActive(false);
				}

				if (finished && destroyOnFinish) {
						if (pool != null)
								StoreInPool();
						else
								Destroy(gameObject);
				}
		}

  public void SetColor(Color c) {
			  color = c;
		}

		/// <summary>
		/// Clears finished so that a reused instance animates again. lifeTime and sleepTime are
		/// left as they are.
		/// </summary>
		public void StoreInPool() {
				finished = false;
				pool.Store(gameObject);
		}
}
