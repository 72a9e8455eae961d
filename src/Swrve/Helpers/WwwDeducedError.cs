/*
 * Error categories deduced from a web response, with NoError as 0.
 */
namespace Swrve.Helpers
{
	public enum WwwDeducedError
	{
		NoError = 0,
		NetworkError = 1,
		ApplicationErrorHeader = 2,
		ApplicationErrorBody = 3,
	}
}
