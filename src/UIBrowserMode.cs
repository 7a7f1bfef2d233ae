/*
 * Runs a Unity menu screen where the user picks a media source and edits playback settings that
 * are stored in PlayerPrefs. Start restores every setting from PlayerPrefs and routes every source
 * button to one Click dispatcher, which either loads another scene or slides panels with the
 * PanelFuera and PanelDentro coroutines. The toggle handlers flip the stored value and then bring
 * the toggle and its description text back in line with it. OnVideoSelected and OnImageSelected
 * store the chosen path in PlayerPrefs and move on to the next scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.IO;

public class UIBrowserMode : MonoBehaviour {	
	public Button gallery;
	public Button browse;
	public Button video;
	public Button image;
	public Button back;
	public Button backPicker;
	public Button settings;
	public Button backSettings;
	public Button youtube;
    public Button network;
	public Button http;
	public GameObject panelPicker;
	public GameObject panelSelectMode;
    public GameObject panelSettings;
	public GameObject loading;
	public GameObject selectMedia;
	public GameObject giroscopio;
	public Toggle vrControl;
	public Toggle trueColor;
	public Toggle imageSettings;
	public Toggle lensDistortion;
	public Toggle hardwareAcceleration;
	public Button previousVideoMode;
	public Button nextVideoMode;
	public Button previousPlayingMode;
	public Button nextPlayingMode;
	/// <summary>
	/// vm indexes videoModes and pm indexes playingModes, so the wrap limits in Click (2 and 1)
	/// must match these array lengths if entries are added or removed.
	/// </summary>
	private string[] videoModes = { "FORMAT:RGB24", "FORMAT:RGB16", "FORMAT:YUV" };
	private string[] videoModesDescription = { "Best quality", "", "Best performance" };
	private string[] playingModes = { "MODE:LITE", "MODE:FULL" };
	private string[] playingModesDescription = { "Max performance, no codecs, no subtitles", "All options" };
	/// <summary>
	/// Start reads this from the VideoMode key and uses it as an array index without a range check,
	/// so a stored value must lie between 0 and 2.
	/// </summary>
	private int vm;
	private int pm;
	/// <summary>
	/// These are looked up by name with GameObject.Find in Start, which finds only active objects,
	/// so the named text objects must exist and be active when the scene starts.
	/// </summary>
	private GameObject currentVideoMode;
	private GameObject currentVideoModeDescription;
	private GameObject currentPlayingMode;
	private GameObject currentPlayingModeDescription;
	public Slider networkCaching;
	public Text networkCachingText;

	void Start(){
		// Clears any subtitle choice left in PlayerPrefs each time this screen starts.
		PlayerPrefs.SetString("SelectedSubtitle", null);

		loading.SetActive(false);
		
		//si no tenemos giroscopio nos mostrara un mensaje
		if (SystemInfo.supportsGyroscope == false){
			// The coroutine restarts itself at its end, so the fading message repeats for as long
			// as this component runs.
			StartCoroutine(NoGiroscopio());
			selectMedia.GetComponent<RectTransform>().sizeDelta = new Vector2(480,30);
		}
		
		// Each delegate captures its own button, and Click tells them apart by comparing
		// references.
		gallery.onClick.AddListener(delegate{Click(gallery);});
		browse.onClick.AddListener(delegate{Click(browse);});
		video.onClick.AddListener(delegate{Click(video);});
		image.onClick.AddListener(delegate{Click(image);});
		back.onClick.AddListener(delegate{Click(back);});
		backPicker.onClick.AddListener(delegate{Click(backPicker);});
		settings.onClick.AddListener(delegate{Click(settings);});
		backSettings.onClick.AddListener(delegate{Click(backSettings);});
		youtube.onClick.AddListener(delegate{Click(youtube);});
		network.onClick.AddListener(delegate{Click(network);});
		http.onClick.AddListener(delegate{Click(http);});
		previousVideoMode.onClick.AddListener(delegate{Click(previousVideoMode);});
		nextVideoMode.onClick.AddListener(delegate{Click(nextVideoMode);});		
		previousPlayingMode.onClick.AddListener(delegate{Click(previousPlayingMode);});				
		nextPlayingMode.onClick.AddListener(delegate{Click(nextPlayingMode);});	    
		
		//Gestion de settings
		int vr = PlayerPrefs.GetInt("VRControl",0);
		if (vr==1) vrControl.isOn = true; else vrControl.isOn = false;
		// The listener is added after isOn is set from PlayerPrefs, so restoring the state does
		// not fire the handler; the true argument is ignored by the handler.
		vrControl.onValueChanged.AddListener(delegate {VRControl(true);});

		//Video mode
		vm = PlayerPrefs.GetInt("VideoMode",1);
		currentVideoMode = GameObject.Find("CurrentVideoMode");
		currentVideoModeDescription = GameObject.Find("CurrentVideoModeDescription");
		currentVideoMode.GetComponent<Text>().text = videoModes[vm];		
		currentVideoModeDescription.GetComponent<Text>().text = videoModesDescription[vm];		

		//Playing mode
		pm = PlayerPrefs.GetInt("PlayingMode",1);
		currentPlayingMode = GameObject.Find("CurrentPlayingMode");
		currentPlayingModeDescription = GameObject.Find("CurrentPlayingModeDescription");
		currentPlayingMode.GetComponent<Text>().text = playingModes[pm];
		currentPlayingModeDescription.GetComponent<Text>().text = playingModesDescription[pm];
		
		//ImageSettings
		int imageSettingsInt = PlayerPrefs.GetInt("ImageSettings",1);
		// The description names the feature while it is off and gives the performance hint while
		// it is on; ImageSettings uses the same texts.
		if (imageSettingsInt==1) 
		{
			imageSettings.isOn = true; 
			GameObject.Find("ImageSettingsDescription").GetComponent<Text>().text = "Disable to increase performance";
		} 
		else 
		{
			imageSettings.isOn = false;
			GameObject.Find("ImageSettingsDescription").GetComponent<Text>().text = "Brightness, Color and Contrast settings";
		}			
			
		imageSettings.onValueChanged.AddListener(delegate {ImageSettings(true);});

		int lensDistortionInt = PlayerPrefs.GetInt("LensDistortion",1);
		if (lensDistortionInt==1) 
		{
			lensDistortion.isOn = true; 
			GameObject.Find("LensDistortionDescription").GetComponent<Text>().text = "Disable to increase performance";
		} 
		else 
		{
			lensDistortion.isOn = false;
			GameObject.Find("LensDistortionDescription").GetComponent<Text>().text = "Real time lens correction";
		}			
		lensDistortion.onValueChanged.AddListener(delegate {LensDistortion(true);});
		
		// Defaults to 3 when the key is absent, and the label then reads "3s".
		networkCaching.value = PlayerPrefs.GetFloat("NetworkCaching", 3);
		networkCachingText.text = networkCaching.value.ToString()+"s";
		networkCaching.onValueChanged.AddListener(delegate {NetworkCaching(networkCaching.value);});

		int hardwareAccelerationInt = PlayerPrefs.GetInt("HardwareAcceleration",1);
		if (hardwareAccelerationInt==1) 
		{
			hardwareAcceleration.isOn = true; 
			GameObject.Find("HWDescription").GetComponent<Text>().text = "Disable if there is pixelation or artifacts";
		} 
		else 
		{
			hardwareAcceleration.isOn = false;
			GameObject.Find("HWDescription").GetComponent<Text>().text = "Enable to increase performance";
		}			
			
		hardwareAcceleration.onValueChanged.AddListener(delegate {HardwareAcceleration(true);});
	}
	
	//Gestion de settings
	void VRControl(bool toogle){
		// Flips the stored value, not the toggle's, and then sets isOn to match. For example,
		// stored 0 and the user switches it on: 1 is stored and isOn stays true. The toggle stays
		// in step only while nothing else writes this key.
		if (PlayerPrefs.GetInt("VRControl",0)==0) {PlayerPrefs.SetInt("VRControl",1); vrControl.isOn = true;} else {PlayerPrefs.SetInt("VRControl",0); vrControl.isOn = false;}
	}
	void TrueColor(bool toogle){
		// When the key is absent the default here is 1, so the first call stores 0 and switches
		// the toggle off.
		if (PlayerPrefs.GetInt("TrueColor",1)==0) {PlayerPrefs.SetInt("TrueColor",1); trueColor.isOn = true;} else {PlayerPrefs.SetInt("TrueColor",0); trueColor.isOn = false;}
	}
	void ImageSettings(bool toogle){
		if (PlayerPrefs.GetInt("ImageSettings",1)==0) 
		{
			PlayerPrefs.SetInt("ImageSettings",1); 
			imageSettings.isOn = true;
			GameObject.Find("ImageSettingsDescription").GetComponent<Text>().text = "Disable to increase performance";
		} 
		else 
		{
			PlayerPrefs.SetInt("ImageSettings",0); 
			imageSettings.isOn = false;
			GameObject.Find("ImageSettingsDescription").GetComponent<Text>().text = "Brightness, Color and Contrast settings";
		}
	}
	void LensDistortion(bool toogle){
		if (PlayerPrefs.GetInt("LensDistortion",1)==0) 
		{
			PlayerPrefs.SetInt("LensDistortion",1); 
			lensDistortion.isOn = true;
			GameObject.Find("LensDistortionDescription").GetComponent<Text>().text = "Disable to increase performance";
		} 
		else 
		{
			PlayerPrefs.SetInt("LensDistortion",0); 
			lensDistortion.isOn = false;
			GameObject.Find("LensDistortionDescription").GetComponent<Text>().text = "Real time lens correction";
		}
	}
	void NetworkCaching(float value){
		PlayerPrefs.SetFloat("NetworkCaching", value);
		// Builds the label from the slider rather than from the parameter; both hold the same
		// value when the slider triggers this.
		networkCachingText.text = networkCaching.value.ToString()+"s";
	}
	void HardwareAcceleration(bool toogle){
		if (PlayerPrefs.GetInt("HardwareAcceleration",1)==0) 
		{
			PlayerPrefs.SetInt("HardwareAcceleration",1); 
			hardwareAcceleration.isOn = true;
			GameObject.Find("HWDescription").GetComponent<Text>().text = "Disable if there is pixelation or artifacts";
		} 
		else 
		{
			PlayerPrefs.SetInt("HardwareAcceleration",0); 
			hardwareAcceleration.isOn = false;
			GameObject.Find("HWDescription").GetComponent<Text>().text = "Enable to increase performance";
		}
	}
	
	IEnumerator NoGiroscopio(){
		float t = 0;
		// Fades in over about one second, because t grows by each frame's deltaTime until it
		// reaches 1. It then holds for a second and fades out the same way.
		while (t<1){
			giroscopio.GetComponent<CanvasGroup>().alpha = t;
			t = t + Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}
		yield return new WaitForSeconds(1);
		while (t>0){
			giroscopio.GetComponent<CanvasGroup>().alpha = t;
			t = t - Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}
		StartCoroutine(NoGiroscopio());
	}
	
	void Update(){
		// On Android the Escape key code also reports the system back button.
		if (Input.GetKeyDown(KeyCode.Escape)) {
			Application.LoadLevel("MainMenu");
		}
	}
	
	/// <summary>
	/// The checks are separate ifs, not else-ifs, so only the branch whose field holds the same
	/// Button reference as go runs.
	/// </summary>
	void Click(Button go){
		if (go == gallery) {
			StartCoroutine(PanelFuera(panelSelectMode));
			// Both coroutines run at the same time, so one panel slides out while the other slides
			// in.
			StartCoroutine(PanelDentro(panelPicker));
		}
		if (go == browse) {
			Application.LoadLevel("Browser");	
		}
		if (go == video) {
			ShowVideo();			
		}
		if (go == image) {
			ShowImage();
		}		
		if (go == back) {
			Application.LoadLevel("MainMenu");
		}
		if (go == backPicker) {
			StartCoroutine(PanelFuera(panelPicker));
			StartCoroutine(PanelDentro(panelSelectMode));
		}		
		if (go == settings) {
            // Stores 0 under SettingsBack before the Settings scene loads.
            PlayerPrefs.SetInt("SettingsBack",0);
			Application.LoadLevel("Settings");
		}		
		if (go == youtube) {
			Application.LoadLevel("Youtube");			
		}
        if (go == network) {
            Application.LoadLevel("BrowserNetwork");            
        }
		if (go == http) {
			Application.LoadLevel("BrowserHttp");
		}
		
		//Settings	
		if (go == backSettings) {
            StartCoroutine(PanelFuera(panelSettings));
            StartCoroutine(PanelDentro(panelSelectMode));
		}		
		if (go == previousVideoMode) {			
			// Wraps the index around: from 0, "previous" gives 2, and from 2, "next" (below) gives
			// 0.
			vm--; if (vm<0) vm=2;
			PlayerPrefs.SetInt("VideoMode",vm);
			currentVideoMode.GetComponent<Text>().text = videoModes[vm];
			currentVideoModeDescription.GetComponent<Text>().text = videoModesDescription[vm];
		}		
		if (go == nextVideoMode) {			
			vm++; if (vm>2) vm=0;
			PlayerPrefs.SetInt("VideoMode",vm);
			currentVideoMode.GetComponent<Text>().text = videoModes[vm];
			currentVideoModeDescription.GetComponent<Text>().text = videoModesDescription[vm];
		}		
		if (go == previousPlayingMode) {			
			// There are only two playing modes, so both directions simply alternate between 0 and
			// 1.
			pm--; if (pm<0) pm=1;
			PlayerPrefs.SetInt("PlayingMode",pm);
			currentPlayingMode.GetComponent<Text>().text = playingModes[pm];
			currentPlayingModeDescription.GetComponent<Text>().text = playingModesDescription[pm];
		}		
		if (go == nextPlayingMode) {			
			pm++; if (pm>1) pm=0;
			PlayerPrefs.SetInt("PlayingMode",pm);
			currentPlayingMode.GetComponent<Text>().text = playingModes[pm];
			currentPlayingModeDescription.GetComponent<Text>().text = playingModesDescription[pm];
		}		
	}
	
	IEnumerator PanelFuera(GameObject go){
		float t = 0;
		// An x of 1000 places the panel to the side, out of the way; PanelDentro brings it back to
		// the origin.
		Vector3 finalPos = new Vector3(1000,0,0);
		// Each frame moves the panel a fraction t of its remaining distance to the target, so it
		// eases in from a standstill at t = 0. After about half a second it snaps to the exact
		// target.
		while (t<0.5){
			go.transform.localPosition = Vector3.Lerp(go.transform.localPosition,finalPos,t);
			t = t + Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}		
		go.transform.localPosition = finalPos;
	}
	
	IEnumerator PanelDentro(GameObject go){
		float t = 0;
		Vector3 finalPos = new Vector3(0,0,0);
		while (t<0.5){
			go.transform.localPosition = Vector3.Lerp(go.transform.localPosition,finalPos,t);
			t = t + Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}		
		go.transform.localPosition = finalPos;
	}	
	
	IEnumerator CargarImagen(){
		// The short wait lets at least one frame pass after OnImageSelected shows the loading
		// object, before the scene load begins.
		yield return new WaitForSeconds(0.05F);
		Application.LoadLevel("CameraCardboard");
	}
	
	public void ShowVideo(){
		// Calls a static Java method through Unity's Android bridge, so this works only on an
		// Android build. The using block disposes the Java class reference afterwards.
		using(AndroidJavaClass jo = new AndroidJavaClass("com.var.filepicker.FilePicker")){
			jo.CallStatic("ShowVideo");
		}
	}
	
	public void ShowImage(){
		using(AndroidJavaClass jo = new AndroidJavaClass("com.var.filepicker.FilePicker")){
			jo.CallStatic("ShowImage");
		}
	}
	
	void OnVideoSelected(string path){
		PlayerPrefs.SetString("SelectedFile","file://"+path);
		PlayerPrefs.SetString("FileName",Path.GetFileName(path));
		PlayerPrefs.SetString("BrowserMode","Gallery");
		Application.LoadLevel("SelectMode");
	}
	
	void OnImageSelected(string path){
		// The loading object stays visible until CargarImagen replaces the scene.
		loading.SetActive(true);
		PlayerPrefs.SetString("SelectedFile",path);
		PlayerPrefs.SetString("BrowserMode","Gallery");
		StartCoroutine(CargarImagen());
	}
}
