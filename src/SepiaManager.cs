/*
 * Slides this object's z toward Height at Speed units per second and places Fill and Fade relative
 * to the camera's z. With the camera above Fade, Fill shows and follows the camera once it passes
 * Fade plus FillHeight; before that, Fill stays parked there with Fade visible. Within FillHeight
 * below Fade only Fade shows, and lower still both are hidden.
 */
using UnityEngine;

public class SepiaManager : MonoBehaviour {

	public GameObject Fill;
	public GameObject Fade;

	public Camera FollowCamera;

	private float FillHeight;

	private bool isMoving;

	private float offsetHeight;
	private float _Height;
	public float Height
	{
		get
		{
			return _Height;
		}
		set
		{
			// A value within 0.01 of the current z stops any motion and is not stored.
			if (Mathf.Abs(transform.position.z - value) > 0.01f)	// otherwise, wont move.
			{
				_Height = value;
				isMoving = true;
			}
			else
			{
				isMoving = false;
			}
		}
	}
	public float Speed = 2f;

	// Use this for initialization
	void Start ()
	{
		// Fill's depth along z sets the width of the band that the Update cases use.
		FillHeight = Fill.renderer.bounds.size.z;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (isMoving)
		{
			float modifier = 1;
			float heightOffset = Height + offsetHeight - transform.position.z;
			if (heightOffset < 0)
			{
				modifier = -1;
			}

			// Snaps to the target when this frame's step would overshoot: at Speed 2 and 60 fps a
			// step is about 0.033, so a remaining gap of 0.02 snaps.
			if (Speed*Time.deltaTime > Mathf.Abs(heightOffset))
			{
				transform.position = new Vector3(transform.position.x, transform.position.y, Height + offsetHeight);
				isMoving = false;
			}
			else
			{
				transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z + modifier * Speed * Time.deltaTime);
			}
		}

		if (FollowCamera.transform.position.z > Fade.transform.position.z)
		{
			if (!Fill.activeSelf)
			{
				Fill.SetActive(true);
			}
			if (FollowCamera.transform.position.z > Fade.transform.position.z + FillHeight)
			{
				Fill.transform.position = new Vector3(Fill.transform.position.x, Fill.transform.position.y, FollowCamera.transform.position.z);
				if (Fade.activeSelf)
				{
					Fade.SetActive(false);
				}
			}
			else if (FollowCamera.transform.position.z != Fade.transform.position.z + FillHeight)
			{
				Fill.transform.position = new Vector3(Fill.transform.position.x, Fill.transform.position.y, Fade.transform.position.z + FillHeight);
				if (!Fade.activeSelf)
				{
					Fade.SetActive(true);
				}
			}
		}
		else if (FollowCamera.transform.position.z > Fade.transform.position.z - FillHeight)
		{
			if (Fill.activeSelf)
			{
				Fill.SetActive(false);
				Fill.transform.position = new Vector3(Fill.transform.position.x, Fill.transform.position.y, Fade.transform.position.z + FillHeight);
			}
			if (!Fade.activeSelf)
			{
				Fade.SetActive(true);
			}
		}
		else
		{
			if (Fill.activeSelf)
			{
				Fill.SetActive(false);
				Fill.transform.position = new Vector3(Fill.transform.position.x, Fill.transform.position.y, Fade.transform.position.z + FillHeight);
			}
			if (Fade.activeSelf)
			{
				Fade.SetActive(false);
			}
		}
	}
}
