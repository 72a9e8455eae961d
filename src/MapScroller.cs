/*
 * Turns one-finger drags into a scroll velocity and two-finger pinches into an orthographic size,
 * then moves the camera inside four bound transforms. MoveCamera runs in Update and only writes
 * scrollVelocity and cameraZoom. LateUpdate first applies last frame's nextCameraPosition and
 * nextCameraZoom, then integrates and decays the velocity, clamps, and stores the next values, so
 * input reaches the screen a frame later. Touches are ignored while ScaleformUI shows a popup,
 * level windows, popups or the tutorial.
 */
using UnityEngine;

public class MapScroller : MonoBehaviour
{
	/// <summary>
	/// World units per second, x on world x and y on world z; Start's small seed is applied once,
	/// then zeroed by the decay cutoff.
	/// </summary>
	private Vector2 scrollVelocity = Vector2.zero;

	public float longTouch = 1;
	public float dragDistance = 10f;
	static public float ButtonScale
	{
		get
		{
			// For example, a 960-pixel-high screen gives 960/640*1.5 = 2.25.
			return Screen.height/640f*1.5f;
		}
	}
	public float maxZoom = 0.45f;
	public Camera mainCamera;

	private Vector3 nextCameraPosition;
	private float nextCameraZoom;
	private float cameraZoom;

	private float touchEndTime;
	private float totalDistance;
	
	private Vector2 lastMousePosition;
	private float lastZoomDistance;

	private float aspectRatio;
	
	private bool move;
	private RaycastHit hit;
	private Ray leftRay;
	private Ray rightRay;
	private Ray frontRay;
	private Ray backRay;

	public Transform leftBound;
	public Transform rightBound;
	public Transform frontBound;
	public Transform backBound;

	public GameObject MapBackground;

	public TutorialDialog tutorialDialog;
	ScaleformUI sfUI;

	void Start ()
	{
		aspectRatio = (float)Screen.width/(float)Screen.height;
		sfUI = GameData.Instance.GetComponent<ScaleformUI>();

		scrollVelocity.x = 0.01f;
		
		nextCameraPosition = mainCamera.transform.position;
		cameraZoom = nextCameraZoom = mainCamera.orthographicSize;
		totalDistance = 0;
		// Runs once so a clamped nextCameraPosition exists before the first frame.
		LateUpdate();
	}

	void Update ()
	{
		MoveCamera();
		aspectRatio = (float)Screen.width/(float)Screen.height;
	}
	
	private void MoveCamera()
	{
		// get touch info
		bool tapped = false;
		bool tapped2 = false;
		Vector2 currentMousePosition = new Vector2(0, 0);
		float zoomDistance = 0;
		if (Input.touchCount >= 1)
		{
			tapped = true;
			currentMousePosition = Input.GetTouch(0).position;
			if (Input.touchCount >= 2)
			{
				tapped2 = true;
				zoomDistance = (currentMousePosition - Input.GetTouch(1).position).magnitude;
				// When the second finger lands, the drag origin is reset to the first finger so
				// the start of the pinch is not read as a scroll; the same happens when the pinch
				// ends.
				if (Mathf.Approximately(lastZoomDistance, 0))
				{
					lastMousePosition = currentMousePosition;	// anti-trolling
				}
			}
			else if (!Mathf.Approximately(lastZoomDistance, 0))
			{
				lastMousePosition = currentMousePosition;	// anti-trolling
			}
		}

		// lastMousePosition is stored as zero when nothing touches, so zero marks the first frame
		// of a touch.
		bool tapPrevious = !(Mathf.Approximately(lastMousePosition.x, 0) && Mathf.Approximately(lastMousePosition.y, 0));
		
		// is this the start of the touch?
		if (!tapPrevious && tapped)
		{
			totalDistance = 0;
		}
		
		bool touching = sfUI == null? true : !sfUI.IsPopupActive() && !sfUI.IsUIActive(ScaleformUI.UIScreen.LevelWindows)
					&& !sfUI.IsUIActive(ScaleformUI.UIScreen.PopUps) && !sfUI.IsTutorialVisible;
		if (touching)
		{
			if (tapped && tapPrevious)
			{
				// Both finger positions are projected onto a horizontal plane through
				// MapBackground, so the velocity is in world units and the map tracks the finger
				// at any zoom.
				Plane plane = new Plane(new Vector3(0, 1, 0), MapBackground.transform.position);
				Ray lastRay = mainCamera.ScreenPointToRay(lastMousePosition);
				Ray currentRay = mainCamera.ScreenPointToRay(currentMousePosition);
				float lastDist, currentDist;
				if (plane.Raycast(lastRay, out lastDist) && plane.Raycast(currentRay, out currentDist))
				{
					Vector3 lastPos = lastRay.GetPoint(lastDist);
					Vector3 currentPos = currentRay.GetPoint(currentDist);
					Vector3 delta = currentPos - lastPos;
					delta.y = 0;
					scrollVelocity.x = delta.x/Time.deltaTime;
					scrollVelocity.y = delta.z/Time.deltaTime;
				}
			}
			if (tapped2 && !Mathf.Approximately(zoomDistance, 0) && !Mathf.Approximately(lastZoomDistance, 0))
			{
				// Pinching in zooms out: on a 640-pixel screen, a gap shrinking from 300 to 236
				// pixels adds 64/640*2 = 0.2. The upper limit keeps the view no wider than the
				// space between the left and right bounds.
				float zoomDelta = (lastZoomDistance - zoomDistance)/Screen.height * 2;
				cameraZoom = Mathf.Clamp(nextCameraZoom + zoomDelta, maxZoom,
					 (rightBound.transform.position.x - leftBound.transform.position.x)*.5f/aspectRatio);
			}
		}
		lastMousePosition = currentMousePosition;
		lastZoomDistance = zoomDistance;
	}
	
	private void LateUpdate()
	{
		mainCamera.transform.position = nextCameraPosition;
		mainCamera.orthographicSize = nextCameraZoom;
		
		// cameraZoom is the half-extent along z and, times aspectRatio, the half-extent along x;
		// the clamps keep both edges inside the bounds.
		float currentWidth = cameraZoom;
		float currentHeight = currentWidth*aspectRatio;

		Vector2 moveDelta = scrollVelocity*Time.deltaTime;
		// Negated so the map follows the finger.
		Vector3 positionDelta = new Vector3(-moveDelta.x, 0, -moveDelta.y);

		Vector3 cameraPosition = mainCamera.transform.position + positionDelta;

		if (cameraPosition.x - currentHeight < leftBound.transform.position.x)
		{
			cameraPosition.x = leftBound.transform.position.x + currentHeight;
		}
		if (cameraPosition.x + currentHeight > rightBound.transform.position.x)
		{
			cameraPosition.x = rightBound.transform.position.x - currentHeight;
		}
		if (cameraPosition.z - currentWidth < frontBound.transform.position.z)
		{
			cameraPosition.z = frontBound.transform.position.z + currentWidth;
		}
		if (cameraPosition.z + currentWidth > backBound.transform.position.z)
		{
			cameraPosition.z = backBound.transform.position.z - currentWidth;
		}
		nextCameraPosition = cameraPosition;
		nextCameraZoom = cameraZoom;

		// decay
		scrollVelocity *= Mathf.Max(0, 1 - 5 * Time.deltaTime);
		// Velocity shrinks by 5·deltaTime of itself each frame, about 1/12 at 60 fps, and each
		// axis stops once it falls below 0.1.
		if (Mathf.Abs(scrollVelocity.x) < 0.1f)
		{
			scrollVelocity.x = 0;
		}
		if (Mathf.Abs(scrollVelocity.y) < 0.1f)
		{
			scrollVelocity.y = 0;
		}

		if (sfUI != null)
		{
			float value1 = -cameraPosition.x;
			float value2 = cameraPosition.z;
			float value3 = 0.5f/cameraZoom;

			sfUI.FlushCallQueue();
		}
	}

	/// <summary>
	/// Uses the same clamp as LateUpdate at the current zoom; the camera moves there at the next
	/// LateUpdate, and scrollVelocity keeps its value.
	/// </summary>
	public void SetCameraPosition(Vector3 cameraPosition)
	{
		float currentWidth = cameraZoom;
		float currentHeight = currentWidth*aspectRatio;
		
		if (cameraPosition.x - currentHeight < leftBound.transform.position.x)
		{
			cameraPosition.x = leftBound.transform.position.x + currentHeight;
		}
		if (cameraPosition.x + currentHeight > rightBound.transform.position.x)
		{
			cameraPosition.x = rightBound.transform.position.x - currentHeight;
		}
		if (cameraPosition.z - currentWidth < frontBound.transform.position.z)
		{
			cameraPosition.z = frontBound.transform.position.z + currentWidth;
		}
		if (cameraPosition.z + currentWidth > backBound.transform.position.z)
		{
			cameraPosition.z = backBound.transform.position.z - currentWidth;
		}

		nextCameraPosition = cameraPosition;
	}
}
