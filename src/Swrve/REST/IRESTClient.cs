/*
 * GET and POST return enumerators suited to Unity coroutines and hand the response string and a
 * WwwDeducedError to the listener. The bodyExpected argument says whether a body should arrive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Swrve.Helpers;

namespace Swrve.REST
{
	public interface IRESTClient
	{
		IEnumerator Get(string url, Action<string, WwwDeducedError> listener, bool bodyExpected);

		IEnumerator Post(string url, byte[] encodedData, Dictionary<string, string> headers, Action<string, WwwDeducedError> listener, bool bodyExpected);
	}
}
