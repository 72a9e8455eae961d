/*
 * Assertion helpers that throw a plain Exception when the condition is false; their calls are
 * compiled away unless DEBUG is defined.
 */
using System;
using System.Diagnostics;

public class DebugUtil
{
	[Conditional("DEBUG")]
	public static void Assert(bool condition) 
	{
		if (!condition) throw new Exception(); 
	}
	[Conditional("DEBUG")]
	public static void Assert(bool condition, string errorMsg)	
	{ 
		if (!condition) throw new Exception(errorMsg); 
	}
}
