/*
 * Handles taps on the shop's own buttons: a release over the pressed button on this layer runs its
 * Command, and BackToMap loads the world map scene.
 */
using UnityEngine;

public class ShopUI : UIButtonManager
{
	public enum EShopButtons
	{
		BackToMap,
	};
		
	protected override void TouchUp(Vector2 inputPos)
	{
		if(currentButton == HitObject(inputPos)) {
			if(currentButton.ButtonLayer == ButtonLayer)
			{
				currentButton.ButtonUp();
				
				ShopUIButton currentShopButton = currentButton as ShopUIButton;
				
				if(currentShopButton != null) {
					ExecuteCommand(currentShopButton.Command);
				}
			}
		}
		
		TouchCancel();
	}
		
	private void ExecuteCommand(EShopButtons command)
	{
		switch(command) {
		case EShopButtons.BackToMap:
			GameData.Instance.LoadSceneFromScaleform("WorldMap");
			break;
		}
	}
}
