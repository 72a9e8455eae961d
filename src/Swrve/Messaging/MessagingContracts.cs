/*
 * Contracts for in-app messages. A button listener receives the format, action type, action string
 * and game id and returns a bool. An animator sets up and animates formats and buttons and reports
 * when a format is dismissed. Listeners hear show, showing and dismiss, and a triggered-message
 * listener receives messages and can dismiss the current one. The action and orientation enums
 * carry explicit values.
 */
namespace Swrve.Messaging
{
	public interface ISwrveButtonListener
	{
		bool OnAction(SwrveMessageFormat format, SwrveActionType type, string action, int gameId);
	}

	public interface ISwrveMessageAnimator
	{
		void InitMessage(SwrveMessageFormat format);

		void AnimateMessage(SwrveMessageFormat format);

		void AnimateButton(SwrveButton button);

		void AnimateButtonPressed(SwrveButton button);

		bool IsMessageDismissed(SwrveMessageFormat format);
	}

	public interface ISwrveMessageListener
	{
		void OnShow(SwrveMessageFormat format);

		void OnShowing(SwrveMessageFormat format);

		void OnDismiss(SwrveMessageFormat format);
	}

	public interface ISwrveTriggeredMessageListener
	{
		void OnMessageTriggered(SwrveMessage message);

		void DismissCurrentMessage();
	}

	public enum SwrveActionType
	{
		Install = 0,
		Dismiss = 1,
		Custom = 2,
	}

	public enum SwrveOrientation
	{
		Portrait = 0,
		Landscape = 1,
		Both = 2,
	}
}
