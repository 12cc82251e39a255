using System.Collections.Generic;

/// <summary>
/// What the post-installer keeps between its steps.
/// </summary>
static class SetupState
{
	/// <summary>When set, the password steps ask nothing.</summary>
	public static bool SkipPassword;
}

/// <summary>
/// The verb table, built on the first argument.
/// </summary>
static class Tallies
{
	public static Dictionary<string, int> CountsByName;
}
