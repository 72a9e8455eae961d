/*
 * Holds the command ShopUI runs when this button is released.
 */
using UnityEngine;

public class ShopUIButton : UIButton
{
	public ShopUI.EShopButtons Command;
}
