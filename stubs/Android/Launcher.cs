// Stand-in for the Android launcher class: the file that the content: address the app was opened
// with stands for, set by the host.
namespace com.quaberen.androidlauncher
{
	public static class Launcher
	{
		public static string content = "";

		public static string URLFromContent() { return content; }
	}
}
