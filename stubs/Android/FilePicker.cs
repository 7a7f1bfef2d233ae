// Stand-in for the Android file picker: it says it opened. The file picked comes back as the
// picker's message, OnVideoSelected or OnImageSelected, which the host sends.
using UnityEngine;

namespace com.var.filepicker
{
	public static class FilePicker
	{
		public static void ShowVideo() { Debug.Log("File picker opened for a video"); }
		public static void ShowImage() { Debug.Log("File picker opened for an image"); }
	}
}
