using System;

/// <summary>
/// Loops that can't run away
/// </summary>
public static class Code
{
	/// <summary>
	/// Runs body, then again as long as condition holds; throws once body has run safetyLoopBreaker times
	/// </summary>
	public static void SafeDoWhile(Action body, Func<bool> condition, int safetyLoopBreaker)
	{
		int n = 0;
		do
		{
			if (n++ >= safetyLoopBreaker)
			{
				throw new Exception("SafeDoWhile: still looping after " + safetyLoopBreaker + " runs");
			}
			body();
		}
		while (condition());
	}
}
