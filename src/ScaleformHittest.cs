/*
 * Tints this object's material every frame to show whether the first touch hit the ScaleformUI
 * interface: grey with no touch, green on a hit and red on a miss. The ScaleformUI component is
 * fetched from GameData in Start, so Update relies on Start having run first.
 */
using UnityEngine;

/// <summary>
/// Hit test for use with the ScaleformUI interface
/// </summary>
public class ScaleformHittest : MonoBehaviour
{
	public ScaleformUI.UIScreen screen;

	private ScaleformUI scaleform = null;

	void Start() {
		scaleform = (ScaleformUI)GameData.Instance.GetComponent(typeof(ScaleformUI));
	}

	private static Color NeutralColor = new Color(0.5f, 0.5f, 0.5f);
	private static Color HitColor = new Color(0.0f, 1.0f, 0.0f);
	private static Color MissColor = new Color(1.0f, 0.0f, 0.0f);

	void Update() {
		bool doTest = false;
		Vector2 uiPosition = Vector2.zero;
		if (doTest = (Input.touchCount > 0)) {
			var t = Input.GetTouch(0);
			uiPosition = t.position;
		}

		Color colour = NeutralColor;
		if (doTest) {
			bool uiHit = false;

			// When screen is None, every UIScreen value is tested, None included, and the loop
			// stops at the first hit.
			if (screen == ScaleformUI.UIScreen.None) {
				foreach(ScaleformUI.UIScreen uiScreen in System.Enum.GetValues(typeof(ScaleformUI.UIScreen))) {
					if (uiHit = scaleform.WasUIHit(uiScreen)) break;
				}
			} else {
				uiHit = scaleform.WasUIHit(screen);
			}

			colour = uiHit ? HitColor : MissColor;
		}

		renderer.material.color = colour;
	}
}
