/*
 * Start logs several ways of escaping file URLs so their outputs can be compared in the console.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TestUIVR : MonoBehaviour
{
	public List<string> list;
	public List<string> listFiltered;
	public List<int> listIndexes;



	// Use this for initialization
	void Start ()
	{

		//fix for the UTF-8 escape characters from URI
		string path = "http://127.0.0.1:59777/smb/192.168.1.128/Public/!#$%&'()+,-.0123456789;=@ABCDEFGHIJKLMNOPQRSTUVWXYZ[]^_`abcdefghijklmnopqrstuvwxyz{}~`‚ƒ„…†‡ˆ‰Š‹ŒŽ\u008F‘’“”•–—˜™š›œžŸ¡¢£¤¥¦§¨©ª«¬®¯°±²³´µ¶·¸¹º»¼½¾¿ÀÁÂÃÄÅÆÇÈÉÊËÌÍÎÏÐÑÒÓÔÕÖ×ØÙÚÛÜÝÞßàáâãäåæçèéêëìíîïðñòóôõö÷øùúûüýþÿ.mp4";
		path = Uri.EscapeUriString(path);
		Debug.Log(path);
		// Reserved characters are percent-coded by hand after escaping; '%' is not replaced, so
		// codes from the earlier escape stay single-encoded.
		path = path.Replace("#","%23").Replace("$","%24").Replace("&","%26").Replace("+","%2B").Replace(",","%2C").Replace(";","%3B").Replace("=","%3D").Replace("@","%40");
		Debug.Log(path);
		var uri = new UriBuilder();
		uri.Path = path;
		Debug.Log(uri);


		// Escapes the already-escaped path again, so each '%' becomes %25 and the result is
		// double-encoded.
		Debug.Log(Uri.EscapeUriString(path));
		Debug.Log(UnityEngine.WWW.EscapeURL("smb://192.168.1.128/Public/VID-20160914-WA0002 (        +               ).mp4"));
		// EscapeUriString keeps '+', so it is coded by hand.
		Debug.Log(Uri.EscapeUriString("smb://192.168.1.128/Public/VID-20160914-WA0002 (        +               ).mp4").Replace("+", "%2B"));
		Debug.Log(Uri.EscapeDataString("smb://192.168.1.128/Public/VID-20160914-WA0002 (        +               ).mp4"));
		// Input already holds %20 and %2B, so their '%' signs are escaped again to %25.
		Debug.Log(Uri.EscapeUriString("smb://192.168.1.128/Public/VID-20160914-WA0002%20(%20%20%20%20%20%20%20%20%2B%20%20%20%20%20%20%20%20%20%20%20%20%20%20%20).mp4"));
		Debug.Log("UnescapeDataString " + Uri.UnescapeDataString("smb://192.168.1.128/Public/VID-20160914-WA0002 (        +               ).mp4"));
	}
}
