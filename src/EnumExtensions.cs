/*
 * Gives every enum value a ToInt(), so that enum members can size and index arrays
 * (new string[ETouchArea.Count.ToInt()]).
 */
public static class EnumExtensions {
	public static int ToInt(this System.Enum value)
	{
		return System.Convert.ToInt32(value);
	}
}
