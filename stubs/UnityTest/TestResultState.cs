// Stand-in for UnityTest (integration test tools): the state of a test result.
namespace UnityTest
{
	public enum TestResultState : byte
	{
		Inconclusive,
		NotRunnable,
		Skipped,
		Ignored,
		Success,
		Failure,
		Error,
		Cancelled
	}
}
