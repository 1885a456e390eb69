// Stand-in for Fabric Answers (Crashlytics analytics). The scripts only import its namespace and
// call nothing in it.
namespace Fabric.Answers
{
	public static class Answers
	{
	}
}
