/*
 * Drives Scaleform UI rendering from a camera's render hooks, either before or after the camera
 * draws, as renderOrder selects.
 */
using UnityEngine;

public class ScaleformInvoker : MonoBehaviour
{
	public enum RenderOrder
	{
		BeforeCamera,
		AfterCamera
	}
	
	private ScaleformUI sf;

	public RenderOrder renderOrder = RenderOrder.AfterCamera;
	
	void Awake()
	{
        // Looked up once under GameData; if none is found, both hooks do nothing.
        sf = GameData.Instance.GetComponentInChildren<ScaleformUI>();
	}
	
	public void OnPreRender()
	{
		if(sf != null && sf.enabled && renderOrder == RenderOrder.BeforeCamera)
		{
			sf.WhenToRender = Scaleform.SFCamera.RenderTime.BEFORE_CAMERA_RENDER;
			sf.OnPreRender();
		}
	}
	
	public void OnPostRender()
	{
		if(sf != null && sf.enabled && renderOrder == RenderOrder.AfterCamera)
		{
			sf.WhenToRender = Scaleform.SFCamera.RenderTime.AFTER_CAMERA_RENDER;
			sf.OnPostRender();
		}
	}
}
