/// <summary>
/// Contract for invoking named Scaleform methods on a UI screen, with optional arguments and a bool
/// result.
/// </summary>
public interface IScaleformCallInvoker
{
	ScaleformUI.UIScreen UIType { get; }

	bool IsVisible { get; set; }

	bool CallScaleformMethod(string methodToInvoke);

	bool CallScaleformMethod(string methodToInvoke, params object[] objs);
}
