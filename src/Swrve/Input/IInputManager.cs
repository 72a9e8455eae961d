/*
 * Puts mouse button and position queries behind an interface, using UnityEngine's Vector3.
 */
using UnityEngine;

namespace Swrve.Input
{
	public interface IInputManager
	{
		bool GetMouseButtonUp(int buttonId);

		bool GetMouseButtonDown(int buttonId);

		Vector3 GetMousePosition();
	}
}
