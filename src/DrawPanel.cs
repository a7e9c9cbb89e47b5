/*
 * Runs one drawing session in a Unity panel, from loading the picture to recording, replay, save
 * and upload. A color image and a wireframe are shown over the live webcam, with a slider
 * cross-fading between them. The wireframe comes either from Resources or from edge detection on a
 * texture. Once the camera is granted, the Record coroutine captures frames through ScreenCapturer
 * while Update runs an on-screen timer. The pauseCapture and stopCapture flags are shared by
 * Record, Update and the button handlers. A countdown leads to a final snapshot and a share panel,
 * whose upload zips the frames on a worker thread while CheckZip polls iszipDone on the main
 * thread.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.IO;
using SimpleJSON;

/// <summary>
/// AddDraw，OnAddImage是有其他图片叠加上画的情况
/// </summary>
public class DrawPanel : YJPanel {
	/// <summary>
	/// Assigned in Awake, so code outside this class can reach the panel through this static.
	/// </summary>
	public static DrawPanel Instance;
	/// <summary>
	/// CountDown shows indices 2, 1 and 0 in that order, so this array needs at least three
	/// sprites.
	/// </summary>
	public Sprite[] CountDowns;
	public Transform processingPanel{ get; set; }
	public Transform saveTip{ get; set; }
	public Transform errorTip{ get; set; }
	public Transform videoTip{ get; set; }

	private Transform content;
	private RawImage rawImage;
	private RawImage finalImage;
	private Image drawCanvasLine;
	private Image drawCanvasColor;
	private Slider colorSlider;
	private Button back;
	private Button check;
	private Button addBtn;
	private Button resetBtn;

	private Button cancel;
	private Image countdown;
	private Transform drawContent;
	private Transform countdownPanel;
	private Transform finalPanel;
	private Button finalConfirm;
	private Button finalCancel;
	private Transform timerPanel;
	private Transform pointImage;
	private Text timeText;

	private Transform sharePanel;
	private RawImage videoImage;
	private RectTransform maskPanel;
	private Button play;
	private Button stop;
	private Button share;
	private Button save;
	private Button backToSelection;

	private Transform videoListPanel;
	private Button videoBack;

	private Transform uploadPanel;
	private Text uploadText;
	private Transform hint;

	/// <summary>
	/// Stays null until ShowCamera or IOpenCamera gets camera permission and creates it. Record and
	/// IContinueRecod poll for it.
	/// </summary>
	public WebCamTexture webCamTexture {
		get;
		set;
	}

	/// <summary>
	/// Refilled on every pass of Record. The only check made on it is that its length is not zero.
	/// </summary>
	public Color32[] webCamTextureData;
	/// <summary>
	/// Once true, the Record loop exits and StopRecord returns at once, so repeated stops do
	/// nothing. InitRecord and IContinueRecod clear it again.
	/// </summary>
	private bool stopCapture = false;
	/// <summary>
	/// While set, Record idles frame by frame and Update neither advances the timer nor blinks the
	/// point.
	/// </summary>
	private bool pauseCapture = false;
	public ScreenCapturer screenCapturer { get; set; }
	private Texture2D snapLoaded;
	/// <summary>
	/// Folder name of the saved or loaded video. It is the key matched against the "name" fields in
	/// videoDataList.
	/// </summary>
	private string currentLocalVideoName = string.Empty;
	/// <summary>
	/// Empty means no upload has happened yet, and the server's response text is stored here. For a
	/// local video, OnShare treats the literal "nil" as a request to upload.
	/// </summary>
	private string shareUrl;
	/// <summary>
	/// Written by the zip worker thread and polled each frame by CheckZip on the main thread.
	/// </summary>
	private bool iszipDone = false;
	/// <summary>
	/// Root folder for the "video" frame folder and for video.zip.
	/// </summary>
	private string persistentPath;
	private Thread zipThread;

	/// <summary>
	/// Set by SetImageSize so the RawImage sizes are computed only once. No shown code resets it.
	/// </summary>
	private bool setImageSize;

	/// <summary>
	/// Pixel buffer that DetectEdges changes in place through a ref to its first element; it is
	/// then copied into wireFrame.
	/// </summary>
	private Color32[] edgeData;  
	private Texture2D color;
	private Texture2D wireFrame;
	/// <summary>
	/// Frame numbers parsed from ".yj" file names and sorted as ints. ReplayLocal and the zip
	/// thread use them to rebuild three-digit names.
	/// </summary>
	private ArrayList localVideoFrameList = new ArrayList();
	private bool isLocalVideo;

	private bool isTimerStart;
	private float recordTimer;
	private bool isPointShow;
	private float pointShowTimer;

	//橡皮擦需要用到临时变量
	private Image imgColorTemp;
	private Image imgLineTemp;

	public string lanmenixLogoPath = string.Empty;

	/// <summary>
	/// In the editor, the video root is built from the project data path. On a device it is the
	/// persistent data path.
	/// </summary>
	protected override void Awake(){
		base.Awake ();
		if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor) {
			persistentPath = Application.dataPath + "video";
		} else {
			persistentPath = Application.persistentDataPath;
		}
		Instance = this;
	}

	/// <summary>
	/// Finds every child by a fixed hierarchy path, so renaming or moving a child in the prefab
	/// makes the lookup return null. All button and slider listeners are attached here. The panel
	/// ends hidden, with Progress and Inited set only after every lookup is done.
	/// </summary>
	protected override IEnumerator InitChildren()
	{
		content = transform.Find ("Content");
		rawImage = content.Find ("RawImage").GetComponent<RawImage> ();
		finalImage = content.Find ("FinalImage").GetComponent<RawImage> ();

		drawContent = content.Find ("DrawContent");
		drawCanvasLine = content.Find ("DrawContent/DrawContainer/DrawCanvasLine").GetComponent<Image>();
		drawCanvasColor = content.Find ("DrawContent/DrawContainer/DrawCanvasColor").GetComponent<Image>();

		colorSlider = content.Find ("DrawContent/Slider").GetComponent<Slider> ();
		back = content.Find ("DrawContent/Back").GetComponent<Button> ();
		check = content.Find ("DrawContent/Check").GetComponent<Button> ();
		addBtn = content.Find ("DrawContent/Add").GetComponent<Button> ();
		resetBtn = content.Find ("DrawContent/Reset").GetComponent<Button> ();

		countdownPanel = content.Find ("CountdownPanel");
		cancel = content.Find ("CountdownPanel/Cancel").GetComponent<Button> ();
		countdown = content.Find ("CountdownPanel/Countdown").GetComponent<Image> ();

		finalPanel = content.Find ("FinalPanel");
		finalConfirm = finalPanel.Find ("Confirm").GetComponent<Button> ();
		finalCancel = finalPanel.Find ("Cancel").GetComponent<Button> ();

		timerPanel = content.Find ("TimerPanel");
		pointImage = timerPanel.Find ("Point");
		timeText = timerPanel.Find ("Time").GetComponent<Text> ();

		sharePanel = content.Find ("SharePanel");
		maskPanel = sharePanel.Find("MaskPanel").GetComponent<RectTransform> ();
		videoImage = sharePanel.Find ("MaskPanel/VideoImage").GetComponent<RawImage> ();
		play = sharePanel.Find ("Play").GetComponent<Button> ();
		stop = sharePanel.Find ("Stop").GetComponent<Button> ();
		share = sharePanel.Find ("Share").GetComponent<Button> ();
		save = sharePanel.Find ("Save").GetComponent<Button> ();
		backToSelection = sharePanel.Find ("Back").GetComponent<Button> ();

		videoListPanel = content.Find ("VideoListPanel");
		videoBack = videoListPanel.Find ("Back").GetComponent<Button> ();

		uploadPanel = content.Find ("UploadPanel");
		uploadText = uploadPanel.Find ("Text").GetComponent<Text> ();

		processingPanel = content.Find ("ProcessingPanel");
		hint = content.Find ("Hint");

		saveTip = content.Find ("SaveTip");
		errorTip = content.Find ("ErrorTip");
		videoTip = content.Find ("VideoTip");

		colorSlider.onValueChanged.AddListener (OnValueChange);
		back.onClick.AddListener (OnBack);
		check.onClick.AddListener (OnCheck);
		addBtn.onClick.AddListener (OnAddImage);
		resetBtn.onClick.AddListener (OnResetImage);
		cancel.onClick.AddListener (OnCancel);
		play.onClick.AddListener (PlayVideo);
		stop.onClick.AddListener (StopVideo);
		backToSelection.onClick.AddListener (OnBackToSelection);
		share.onClick.AddListener (OnShare);
		save.onClick.AddListener (OnSave);
		videoBack.onClick.AddListener (OnVideoBack);
		finalConfirm.onClick.AddListener (OnFinalConfirm);
		finalCancel.onClick.AddListener (OnFinalCancel);

		screenCapturer = new ScreenCapturer();
		// The screen does not dim or sleep during a drawing session.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		Hide ();
		Progress = 1;
		Inited = true;
		yield break;
	}

	/// <summary>
	/// Writes the bundled logo texture as a JPEG into the capturer's folder, overwriting any
	/// earlier copy, and keeps its path in lanmenixLogoPath.
	/// </summary>
	void Start(){
		lanmenixLogoPath = screenCapturer.folderPathPre +"lanmenix_logo.jpg";
		Texture2D tex = (Texture2D)Resources.Load("lanmenix_logo", typeof(Texture2D));
		File.WriteAllBytes (lanmenixLogoPath, tex.EncodeToJPG());
	}

	/// <summary>
	/// The timer advances in real frame time. The point toggles each time more than 0.5 s has built
	/// up, so it blinks roughly once per second.
	/// </summary>
	void Update(){
		if (isTimerStart && !pauseCapture) {
			recordTimer += Time.deltaTime;
			secondToString ((int)recordTimer);
			pointShowTimer += Time.deltaTime;
			if (pointShowTimer > 0.5f) {
				pointShowTimer = 0.0f;
				if (isPointShow) {
					pointImage.gameObject.SetActive (false);
				} else {
					pointImage.gameObject.SetActive (true);
				}
				isPointShow = !isPointShow;
			}
		}
		// While paused the point is forced visible, so a paused recording shows a steady point.
		if (pauseCapture) {
			pointImage.gameObject.SetActive (true);
		}
	}

	/// <summary>
	/// Formats whole seconds as hh:mm:ss. For example, 3725 gives hour 1, minute 62 % 60 = 2 and
	/// second 5, which shows as "01:02:05". Hours of 100 or more show three digits.
	/// </summary>
	void secondToString(int currentNum){
		int hour = currentNum / 3600;
		int minute = (currentNum / 60) % 60;
		int second = currentNum % 60;
		string hourStr;
		string minuteStr;
		string secondStr;
		if (hour < 10) {
			hourStr = "0" + hour.ToString ();
		} else {
			hourStr = hour.ToString ();
		}
		if (minute < 10) {
			minuteStr = "0" + minute.ToString ();
		} else {
			minuteStr = minute.ToString ();
		}
		if (second < 10) {
			secondStr = "0" + second.ToString ();
		} else {
			secondStr = second.ToString ();
		}
		timeText.text = hourStr + ":" + minuteStr + ":" + secondStr;
	}

	/// <summary>
	/// Looks up the color and wireframe names in the "pictures" table under this index, loads both
	/// from Resources/Pictures, then goes on through Draw().
	/// </summary>
	public void Draw(int index)
	{
		string dataColor = YJDataManager.Instance.GetString("pictures", index.ToString (), "color");
		string dataWireFrame = YJDataManager.Instance.GetString("pictures", index.ToString (), "wireframe");
		this.color = (Texture2D)Resources.Load (string.Format ("Pictures/{0}", dataColor), typeof(Texture2D));
		this.wireFrame = (Texture2D)Resources.Load (string.Format ("Pictures/{0}", dataWireFrame), typeof(Texture2D));
		Draw ();
	}

	/// <summary>
	/// Slider value 1.0 fades the line layer out and the color layer fully in while the processing
	/// panel is shown. The wireframe is built afterwards by ProcessEdge.
	/// </summary>
	public void Draw(Texture2D c){
		processingPanel.gameObject.SetActive (true);
		this.color = c;
		SetColor();
		OnValueChange (1.0f);
		StartCoroutine (ProcessEdge());
	}

	/// <summary>
	/// The half-second wait gives the processing panel frames to appear before the edge pass blocks
	/// the main thread. The edge detector's numeric arguments are passed through unchanged.
	/// </summary>
	IEnumerator ProcessEdge(){
		yield return new WaitForSeconds(0.5f);
		edgeData = color.GetPixels32();
		AlgorithmInstance.DetectEdges(ref edgeData[0], color.width, color.height, 0, 50, 80, 255, 0, 0, 255, 0, 0, 0, 0);
		if(null != wireFrame)
		{
			wireFrame = null;
			// The old wireframe reference is dropped and one frame passes before the replacement
			// is allocated.
			yield return null;
		}
		// The new texture has the same size as the color image, so SetPixels32 gets exactly one
		// value per pixel; Apply uploads it.
		wireFrame = new Texture2D(color.width, color.height, TextureFormat.RGBA32, false);
		wireFrame.SetPixels32(edgeData);
		wireFrame.Apply();
		Draw ();
		processingPanel.gameObject.SetActive (false);
	}

	/// <summary>
	/// Resets the slider to 0.25 and then starts the camera, which leads to InitRecord. At 0.25,
	/// OnValueChange gives the line layer alpha (0.5-0.25)*2 = 0.5 and the color layer alpha 0.
	/// </summary>
	public void Draw() 
	{
		colorSlider.value = 0.25f;
		SetColor();
		SetWireframe();
		OnValueChange(0.25f);
		InitWebcam ();
	}

	private void SetColor()
	{
		if (null != color) 
		{
			// Each call builds a new sprite over the whole texture with a centered pivot; only x
			// and y of the pivot are used. The wireframe sprite below is built the same way.
			Sprite colorOutput = Sprite.Create(color, new Rect(0, 0, color.width, color.height), new Vector3(0.5f, 0.5f, 0.5f));  
			drawCanvasColor.sprite = colorOutput;
		} 
		else
		{
			drawCanvasColor.sprite = null;
			Debug.LogError("color texture is null");
		}
	}

	private void SetWireframe()
	{
		if(null != wireFrame)
		{
			Sprite wireFrameOutput = Sprite.Create(wireFrame, new Rect(0, 0, wireFrame.width, wireFrame.height), new Vector3(0.5f, 0.5f, 0.5f));  
			drawCanvasLine.sprite = wireFrameOutput;
		}
		else
		{
			drawCanvasLine.sprite = null;
			Debug.LogError("wireframe texture is null");
		}
	}

	//已有图片叠画
	public void AddDraw(int index)
	{
		string dataColor = YJDataManager.Instance.GetString("pictures", index.ToString (), "color");
		string dataWireFrame = YJDataManager.Instance.GetString("pictures", index.ToString (), "wireframe");
		this.color = (Texture2D)Resources.Load (string.Format ("Pictures/{0}", dataColor), typeof(Texture2D));
		this.wireFrame = (Texture2D)Resources.Load (string.Format ("Pictures/{0}", dataWireFrame), typeof(Texture2D));
		colorSlider.value = 0.25f;
		SetColor();
		SetWireframe();
		OnValueChange(0.25f);
		ResetImage ();
	}

	//重新拍照后得到的片继续画
	public void StartContinueRecod(){
		StartCoroutine (IContinueRecod ());
	}

	/// <summary>
	/// Polls once per frame interval until a camera texture exists, then waits one more second
	/// before resuming. Record is stopped and started by name because StopCoroutine with a string
	/// only stops coroutines that were started with that string.
	/// </summary>
	private IEnumerator IContinueRecod(){
		while (true) {
			if (webCamTexture != null){
				yield return new WaitForSeconds (1.0f);
				processingPanel.gameObject.SetActive (false);
				ContinueRecod ();
				stopCapture = false;
				StopCoroutine ("Record");
				StartCoroutine ("Record");
				break;
			} else {
				yield return new WaitForSeconds (screenCapturer.frameInterval);
			}
		}
	}

	//视频叠画
	public void AddDraw(Texture2D tex, bool isOpenCamera){
		YQImageControl.Instance.myImageList [0].gameObject.SetActive (false);
		processingPanel.gameObject.SetActive (true);
		this.color = tex;
		StartCoroutine (AddProcessEdge (isOpenCamera));
	}

	/// <summary>
	/// Builds the wireframe the same way as ProcessEdge, but after a 0.1 s wait. It then resets the
	/// stacked images with OnResetImage, which also plays the button sound.
	/// </summary>
	IEnumerator AddProcessEdge(bool isOpenCamera){
		yield return new WaitForSeconds(0.1f);
		edgeData = color.GetPixels32();
		AlgorithmInstance.DetectEdges(ref edgeData[0], color.width, color.height, 0, 50, 80, 255, 0, 0, 255, 0, 0, 0, 0);
		if(null != wireFrame)
		{
			wireFrame = null;
			yield return null;
		}
		wireFrame = new Texture2D(color.width, color.height, TextureFormat.RGBA32, false);
		wireFrame.SetPixels32(edgeData);
		wireFrame.Apply();
		colorSlider.value = 0.25f;
		SetColor();
		SetWireframe();
		OnValueChange(0.25f);
		OnResetImage ();
		YQImageControl.Instance.myImageList [0].gameObject.SetActive (true);
		// With a camera being opened, resuming waits in IContinueRecod until the texture exists;
		// otherwise capture is unpaused at once.
		if (isOpenCamera == true) {
			StartCoroutine (IContinueRecod ());
		} else {
			processingPanel.gameObject.SetActive (false);
			ContinueRecod ();
		}
	}

	/// <summary>
	/// Capture is paused before the mobile side is asked to open a confirm dialog. Nothing in this
	/// method unpauses it.
	/// </summary>
	private void OnBack(){
		YQAudioManager.Instance.PlayButtonSound ();
		pauseCapture = true;
		string[] paramList = new string[]{ "backToSelection", string.Empty, "要放弃这次绘画成果吗？" };
		YQMessageReceiver.Instance.SendMessageToMobile ("openAlertDialog", paramList);
	}

	/// <summary>
	/// StopRecord runs first, so the capturer and camera stop before the panel hides.
	/// StopAllCoroutines then ends Record, any countdown, replay or tip coroutine, and
	/// UnloadUnusedAssets frees textures that are no longer referenced.
	/// </summary>
	public void confirmBack(){
		StopRecord ();
		SelectionTablePanel.Instance.Show ();
		ResetImage ();
		Hide ();
		initTimerData ();
		drawContent.gameObject.SetActive (true);
		countdownPanel.gameObject.SetActive (false);
		finalPanel.gameObject.SetActive (false);
		sharePanel.gameObject.SetActive (false);
		hint.gameObject.SetActive (false);
		StopAllCoroutines ();
		Resources.UnloadUnusedAssets ();
	}

	private void OnCheck(){
		YQAudioManager.Instance.PlayButtonSound ();
		StartCountdown ();
	}

	// 重新拍照，把叠加的图片清除
	private void OnResetImage(){
		YQAudioManager.Instance.PlayButtonSound ();
		List<Transform> temp = YQImageControl.Instance.myImageList;
		while (temp.Count > 1) {
			Debug.Log("remove: " + temp [temp.Count - 1].name);
			// Destroy takes effect at the end of the frame, while RemoveAt updates the list at
			// once, so the loop count stays correct.
			Destroy (temp [temp.Count - 1].gameObject);
			temp.RemoveAt (temp.Count - 1);
		}
		temp [0].localPosition = Vector3.zero;
		temp [0].localScale = new Vector3 (1.0f, 1.0f, 1.0f);
		temp [0].eulerAngles = YQImageControl.Instance.oldEulerAngle;
		OnValueChange(0.25f);
		colorSlider.value = 0.25f;
	}

	/// <summary>
	/// Button-free copy of OnResetImage, used by code paths that should not play a sound.
	/// </summary>
	private void ResetImage(){
		List<Transform> temp = YQImageControl.Instance.myImageList;
		while (temp.Count > 1) {
			Debug.Log("remove: " + temp [temp.Count - 1].name);
			Destroy (temp [temp.Count - 1].gameObject);
			temp.RemoveAt (temp.Count - 1);
		}
		temp [0].localPosition = Vector3.zero;
		temp [0].localScale = new Vector3 (1.0f, 1.0f, 1.0f);
		temp [0].eulerAngles = YQImageControl.Instance.oldEulerAngle;
		OnValueChange(0.25f);
		colorSlider.value = 0.25f;
	}

	//叠加其他图片
	private void OnAddImage(){
		YQAudioManager.Instance.PlayButtonSound ();
		pauseCapture = true;
		SelectionTablePanel.Instance.ShowCancelBtn (true);
		SelectionTablePanel.Instance.Show ();
		Hide ();
	}

	//判断是否继续画
	public void ContinueRecod(){
		pauseCapture = false;
	}

	public void Show(){
		content.gameObject.SetActive (true);
		processingPanel.gameObject.SetActive (false);
		uploadPanel.gameObject.SetActive (false);
		hint.gameObject.SetActive (false);
	}

	/// <summary>
	/// Unlike Show, this leaves the processing panel as it is.
	/// </summary>
	public void ShowFormCamera(){
		content.gameObject.SetActive (true);
		uploadPanel.gameObject.SetActive (false);
		hint.gameObject.SetActive (false);
	}

	public void Hide(){
		content.gameObject.SetActive (false);
	}

	/// <summary>
	/// Cross-fades the two layers with a gap at the middle of the slider. At 0 the line alpha is 1
	/// and the color alpha 0; at 0.5 both are 0; at 1 the line alpha is 0 and the color alpha 1.
	/// </summary>
	private void OnValueChange(float value){
		drawCanvasLine.color = new Color (1.0f, 1.0f, 1.0f, Mathf.Clamp01 ((0.5f - value) * 2f));
		drawCanvasColor.color = new Color (1.0f, 1.0f, 1.0f, Mathf.Clamp01 ((value - 0.5f) * 2f));
	}

	/// <summary>
	/// Setting stopCapture also makes a running Record loop break on its next unpaused pass.
	/// </summary>
	private void StopRecord(){
		
		if (stopCapture) {
			return;
		}
		screenCapturer.StopRecord ();
		if (webCamTexture != null && webCamTexture.isPlaying) {
			webCamTexture.Stop ();
		}

		stopCapture = true;
	}

	/// <summary>
	/// Sets stopCapture only when the camera was playing, and it leaves the screen capturer
	/// running.
	/// </summary>
	public void CloseWebCam(){
		if (webCamTexture != null && webCamTexture.isPlaying) {
			webCamTexture.Stop ();
			stopCapture = true;
		}
	}

	public void ShowVideoPanel(){
		content.gameObject.SetActive (true);
		videoListPanel.gameObject.SetActive (true);
		processingPanel.gameObject.SetActive (false);
		uploadPanel.gameObject.SetActive (false);
		hint.gameObject.SetActive (false);
	}

	/// <summary>
	/// The dictionary is cleared only after the loop, because clearing it inside the foreach would
	/// invalidate the enumerator.
	/// </summary>
	private void OnVideoBack(){
		YQAudioManager.Instance.PlayButtonSound ();
		foreach (KeyValuePair<string,GameObject> item in YQSrollControl.Instance.videoItemList) {
			Destroy (item.Value);
		}
		YQSrollControl.Instance.videoItemList.Clear ();
		YQSrollControl.Instance.resetGridHeight ();
		videoListPanel.gameObject.SetActive (false);
		videoTip.gameObject.SetActive (false);
		SelectionTablePanel.Instance.Show ();
		Hide ();
		Resources.UnloadUnusedAssets ();
	}
		
	private void InitWebcam(){
		StartCoroutine (ShowCamera ());
	}

	/// <summary>
	/// After permission is granted, the second camera is used when there is more than one,
	/// otherwise the first. Width and height logged right after Play can still be placeholder
	/// values, which is why Record skips tiny frames.
	/// </summary>
	private IEnumerator ShowCamera(){
		yield return Application.RequestUserAuthorization (UserAuthorization.WebCam);
		if (Application.HasUserAuthorization (UserAuthorization.WebCam)) {
			WebCamDevice[] devices = WebCamTexture.devices;
			string webcamName;
			if (devices.Length > 1) {
				webcamName = devices [1].name;
			} else {
				webcamName = devices [0].name;
			}
			webCamTexture = new WebCamTexture(webcamName, 640, 480);
			webCamTexture.Play ();
			Debug.Log ("width: " + webCamTexture.width);
			Debug.Log ("height: " + webCamTexture.height);
			InitRecord ();
		}
	}

	/// <summary>
	/// Resets capture flags, the share state and the panels, initializes the capturer and restarts
	/// Record by name. It does not zero recordTimer; initTimerData does that.
	/// </summary>
	private void InitRecord(){
		stopCapture = false;
		pauseCapture = false;
		shareUrl = string.Empty;
		currentLocalVideoName = string.Empty;
		drawContent.gameObject.SetActive (true);
		countdownPanel.gameObject.SetActive (false);
		finalPanel.gameObject.SetActive (false);
		sharePanel.gameObject.SetActive (false);
		rawImage.gameObject.SetActive (true);
		finalImage.gameObject.SetActive (false);
		screenCapturer.InitRecord();
		StopCoroutine ("Record");
		StartCoroutine ("Record");
		isTimerStart = true;
		isPointShow = true;
	}

	/// <summary>
	/// The pause check comes before the stop check, so a paused loop does not exit until it is
	/// unpaused. Frames are taken once per frameInterval.
	/// </summary>
	IEnumerator Record(){
		while(true){
			if (pauseCapture == true) {
				yield return null;
				continue;
			}

			if (stopCapture == true) {
				break;
			}

			if (webCamTexture == null || !webCamTexture.isPlaying) {
				yield return null;
				continue;
			}

			webCamTextureData = webCamTexture.GetPixels32 ();

			// A width or height of 16 or less, or an empty buffer, means the camera has not
			// delivered a real frame yet, so this pass is skipped.
			if (webCamTexture.width <= 16 || webCamTexture.height <= 16 || webCamTextureData.Length == 0) {
				yield return null;
				continue;
			}

			if (!setImageSize && webCamTexture.width > 16 && webCamTexture.height > 16) {
				SetImageSize ();
			}
				
			// A failed capture shows the hint, and recording keeps going.
			if (!screenCapturer.CaptureScreen (webCamTexture.width, webCamTexture.height)) {
				hint.gameObject.SetActive (true);
			}
				
			rawImage.texture = screenCapturer.Snap;

			yield return new WaitForSeconds (screenCapturer.frameInterval);
		}
	}

	/// <summary>
	/// The sizes applied fill the content width and keep the capturer's output aspect. For example,
	/// a content width of 1080 with a 640x480 output gives a height of 1080*480/640 = 810. The
	/// video image is fitted to the mask width the same way.
	/// </summary>
	void SetImageSize(){
		setImageSize = true;
		float x = content.GetComponent<RectTransform> ().rect.size.y;
		float y = x * webCamTexture.width / webCamTexture.height;
		y = content.GetComponent<RectTransform> ().rect.size.x;
		x = y * screenCapturer.mDstImgHeight / screenCapturer.mDstImgWidth;
		rawImage.GetComponent<RectTransform> ().sizeDelta = new Vector2 (y, x);
		finalImage.GetComponent<RectTransform> ().sizeDelta = new Vector2 (y, x);

		y = maskPanel.rect.size.x;
		x = y * screenCapturer.mDstImgHeight / screenCapturer.mDstImgWidth;
		videoImage.GetComponent<RectTransform>().sizeDelta = new Vector2 (y, x);
	}

	private void initTimerData(){
		isTimerStart = false;
		recordTimer = 0;
		isPointShow = false;
		pointShowTimer = 0;
		timeText.text = "00:00:00";
	}

	public void openWebcam(){
		StartCoroutine (IOpenCamera ());
	}

	/// <summary>
	/// Picks the camera the same way as ShowCamera but starts no recording. IContinueRecod picks
	/// the texture up once it exists.
	/// </summary>
	private IEnumerator IOpenCamera(){
		yield return Application.RequestUserAuthorization (UserAuthorization.WebCam);
		if (Application.HasUserAuthorization (UserAuthorization.WebCam)) {
			WebCamDevice[] devices = WebCamTexture.devices;
			string webcamName;
			if (devices.Length > 1) {
				webcamName = devices [1].name;
			} else {
				webcamName = devices [0].name;
			}
			webCamTexture = new WebCamTexture(webcamName, 640, 480);
			webCamTexture.Play ();
			Debug.Log ("width: " + webCamTexture.width);
			Debug.Log ("height: " + webCamTexture.height);
		}
	}

	/// <summary>
	/// CountDown is started by name so OnCancel can stop it with StopCoroutine("CountDown").
	/// </summary>
	private void StartCountdown(){
		drawContent.gameObject.SetActive (false);
		countdownPanel.gameObject.SetActive (true);
		finalPanel.gameObject.SetActive (false);
		sharePanel.gameObject.SetActive (false);
		StartCoroutine ("CountDown");
	}

	private void OnCancel(){
		YQAudioManager.Instance.PlayButtonSound ();
		StopCoroutine ("CountDown");
		drawContent.gameObject.SetActive (true);
		countdownPanel.gameObject.SetActive (false);
		finalPanel.gameObject.SetActive (false);
		sharePanel.gameObject.SetActive (false);
	}

	/// <summary>
	/// Three one-second steps, showing sprites 2, 1 and 0, before the final snapshot.
	/// </summary>
	private IEnumerator CountDown(){
		countdown.sprite = CountDowns [2];
		yield return new WaitForSeconds (1.0f);
		countdown.sprite = CountDowns [1];
		yield return new WaitForSeconds (1.0f);
		countdown.sprite = CountDowns [0];
		yield return new WaitForSeconds (1.0f);
		ShowFinalImage ();
	}
		
	/// <summary>
	/// Pausing first keeps Record from capturing while the final frame is taken at the camera's
	/// current size.
	/// </summary>
	private void ShowFinalImage(){
		pauseCapture = true;
		drawContent.gameObject.SetActive (false);
		countdownPanel.gameObject.SetActive (false);
		finalPanel.gameObject.SetActive (true);
		sharePanel.gameObject.SetActive (false);
		finalImage.texture = screenCapturer.CaptureFinalScreen (webCamTexture.width, webCamTexture.height);
		finalImage.gameObject.SetActive (true);
	}

	private void OnFinalCancel(){
		YQAudioManager.Instance.PlayButtonSound ();
		pauseCapture = false;
		drawContent.gameObject.SetActive (true);
		countdownPanel.gameObject.SetActive (false);
		finalPanel.gameObject.SetActive (false);
		sharePanel.gameObject.SetActive (false);
		finalImage.gameObject.SetActive (false);
	}

	/// <summary>
	/// Clearing pause before StopRecord lets the Record loop get past its pause check, reach the
	/// stop check and exit.
	/// </summary>
	private void OnFinalConfirm(){
		YQAudioManager.Instance.PlayButtonSound ();
		pauseCapture = false;
		StopRecord ();
		drawContent.gameObject.SetActive (false);
		countdownPanel.gameObject.SetActive (false);
		finalPanel.gameObject.SetActive (false);
		sharePanel.gameObject.SetActive (true);
		play.gameObject.SetActive (true);
		save.gameObject.SetActive (true);
		share.gameObject.SetActive (true);
		saveTip.gameObject.SetActive (false);
		errorTip.gameObject.SetActive (false);
		stop.gameObject.SetActive (false);
		videoImage.texture = finalImage.texture;
	}

	/// <summary>
	/// Replays are started by name so StopVideo can end the matching one.
	/// </summary>
	private void PlayVideo(){
		play.gameObject.SetActive (false);
		stop.gameObject.SetActive (true);
		if (isLocalVideo) {
			StartCoroutine ("ReplayLocal");
		} else {
			StartCoroutine ("Replay");
		}
	}

	/// <summary>
	/// Shows the final snapshot again in place of the last replayed frame.
	/// </summary>
	private void StopVideo(){
		videoImage.texture = finalImage.texture;
		play.gameObject.SetActive (true);
		stop.gameObject.SetActive (false);
		if (isLocalVideo) {
			StopCoroutine ("ReplayLocal");
		} else {
			StopCoroutine ("Replay");
		}
	}

	private void OnSave(){
		YQAudioManager.Instance.PlayButtonSound ();
		if (SelectionTablePanel.Instance.isActive == true) {
			StartCoroutine (ISave ());
		}else {
			string[] paramList = new string[] { string.Empty, "激活游戏后才可以保存和分享视频哦"};
			YQMessageReceiver.Instance.SendMessageToMobile ("openActiveDialog", paramList);
		}
	}

	/// <summary>
	/// The video is named from a timestamp of the current time. Only on success is the save button
	/// hidden and the entry added to the video list with the current shareUrl.
	/// </summary>
	IEnumerator ISave(){
		StopVideo ();
		processingPanel.gameObject.SetActive (true);
		yield return new WaitForSeconds (0.5f);
		int currentTime = screenCapturer.DateTimeToStamp (DateTime.Now);
		string newName = currentTime.ToString ();
		currentLocalVideoName = newName;
		bool re = screenCapturer.SaveVideo (newName);
		processingPanel.gameObject.SetActive (false);

		if (re == true) {
			save.gameObject.SetActive (false);
			screenCapturer.UpdateVideoDataList (newName, shareUrl);
			ShowTip (saveTip.gameObject, "保存成功", 3.0f);
		}
	}

	/// <summary>
	/// Needs an active selection table. A local video uploads when shareUrl is "nil", and otherwise
	/// shares and hides the share button. A fresh recording shares if it already has a URL, and
	/// otherwise uploads. Each upload starts the zip thread half a second after the upload panel is
	/// shown.
	/// </summary>
	private void OnShare(){
		YQAudioManager.Instance.PlayButtonSound ();

		if (SelectionTablePanel.Instance.isActive == true) {
			if (isLocalVideo) {
				if(shareUrl == "nil"){
					uploadPanel.gameObject.SetActive (true);
					//开启多线程进行上传
					YJScheduleManager.Instance.RunAfterTime (0.5f, (object o) => {
						StartZipThread ();
					}, null);
				}else{
					if (!string.IsNullOrEmpty (shareUrl)) {
						share.gameObject.SetActive (false);
						ShareManager.Instance.ShareToWechatTimeline (shareUrl);
					}
				}
			} else {
				if (!string.IsNullOrEmpty (shareUrl)) {
					ShareManager.Instance.ShareToWechatTimeline (shareUrl);
				} else {
					uploadPanel.gameObject.SetActive (true);
					//开启多线程进行上传
					YJScheduleManager.Instance.RunAfterTime (0.5f, (object o) => {
						StartZipThread ();
					}, null);
				}
			}
		} else {
			string[] paramList = new string[] { string.Empty, "激活应用后才可以保存和分享视频哦"};
			YQMessageReceiver.Instance.SendMessageToMobile ("openActiveDialog", paramList);
		}
	}

	/// <summary>
	/// A local video returns to the video list; a fresh recording ends the whole session through
	/// confirmBack.
	/// </summary>
	private void OnBackToSelection(){
		YQAudioManager.Instance.PlayButtonSound ();
		StopAllCoroutines ();
		saveTip.gameObject.SetActive (false);
		errorTip.gameObject.SetActive (false);
		if (isLocalVideo) {
			isLocalVideo = false;
			videoListPanel.gameObject.SetActive (true);
			sharePanel.gameObject.SetActive (false);
		} else {
			confirmBack ();
		}
	}

	/// <summary>
	/// Plays the recorded frame files in order, one per frame interval. LoadImage resizes the
	/// texture to each file's size, so the starting size only matters before the first load.
	/// </summary>
	IEnumerator Replay(){
		if (snapLoaded == null) {
			snapLoaded = new Texture2D (webCamTexture.width, webCamTexture.height, TextureFormat.RGB24, false);
			Debug.Log ("webCamTexture width: " + webCamTexture.width);
			Debug.Log ("webCamTexture height: " + webCamTexture.height);
		}
		for(int i = 0; i < screenCapturer.original.Count; i++){
			byte[] bytes= System.IO.File.ReadAllBytes (screenCapturer.original [i]);  
			snapLoaded.LoadImage(bytes);
			videoImage.texture = snapLoaded;
			yield return new WaitForSeconds (screenCapturer.frameInterval);
		}
		play.gameObject.SetActive (true);
		stop.gameObject.SetActive (false);
	}

	public void LoadLocalVideo(string path, Texture2D tex){
		isLocalVideo = true;
		currentLocalVideoName = path;
		localVideoFrameList.Clear ();
		StartCoroutine (ILoadLocalVideo (path, tex));
	}

	/// <summary>
	/// Looks up this video's shareUrl in the saved JSON by name. It then keeps only ".yj" files,
	/// turning "007.yj" into 7. Sorting as ints plays frame 10 after frame 9.
	/// </summary>
	IEnumerator ILoadLocalVideo(string path, Texture2D tex){
		processingPanel.gameObject.SetActive (true);
		drawContent.gameObject.SetActive (false);
		countdownPanel.gameObject.SetActive (false);
		finalPanel.gameObject.SetActive (false);
		sharePanel.gameObject.SetActive (true);
		videoListPanel.gameObject.SetActive (false);
		play.gameObject.SetActive (true);
		share.gameObject.SetActive (true);
		save.gameObject.SetActive (false);
		saveTip.gameObject.SetActive (false);
		errorTip.gameObject.SetActive (false);
		stop.gameObject.SetActive (false);
		videoImage.texture = tex;
		finalImage.texture = tex;
		yield return new WaitForSeconds (0.2f);
		//读取视频分享url
		JSONNode videoJson = JSON.Parse (screenCapturer.videoDataList);
		for (int i = 0; i < videoJson ["video"].Count; i++) {
			string nameStr = (string)videoJson ["video"] [i] ["name"];
			if (nameStr == currentLocalVideoName) {
				shareUrl = (string)videoJson ["video"] [i] ["shareUrl"];
				Debug.Log ("shareUrl: " + shareUrl);
				break;
			}
		}
		DirectoryInfo d = new DirectoryInfo (screenCapturer.folderPathPre + path);
		ArrayList Flst = GetAll (d);//获取目录下文件名
		//判断是不是视频的图片为了防止隐藏文件，或者是上传zip文件时顺便将文件也上传上来
		foreach (var item in Flst) {
			if (item.ToString().Contains(".yj")) {
				//获得图片名称
				string[] str=item.ToString().Split('.');
				//去掉图片名前的0 --Parse把字符串转换成int类型
				localVideoFrameList.Add(int.Parse(str[0]));
			}
		}
		localVideoFrameList.Sort ();
		processingPanel.gameObject.SetActive (false);
	}
		
	/// <summary>
	/// Rebuilds each file name from its number with three-digit padding, so 7 becomes "007.yj";
	/// numbers above 999 come out longer.
	/// </summary>
	IEnumerator ReplayLocal(){
		string path = screenCapturer.folderPathPre + currentLocalVideoName;
		if (snapLoaded == null) {
			snapLoaded = new Texture2D (screenCapturer.mDstImgWidth, screenCapturer.mDstImgHeight, TextureFormat.RGB24, false);
		}
		for(int i = 0; i < localVideoFrameList.Count; i++){
			string frameName = int.Parse(localVideoFrameList [i].ToString ()).ToString("000");
			byte[] bytes= System.IO.File.ReadAllBytes(path + "/" + frameName + ".yj");  
			snapLoaded.LoadImage(bytes);
			videoImage.texture = snapLoaded;
			yield return new WaitForSeconds (screenCapturer.frameInterval);
		}
		play.gameObject.SetActive (true);
		stop.gameObject.SetActive (false);
	}

	//查找文件夹中文件名的尾数是.yj
	public ArrayList GetAll(DirectoryInfo dir){
		ArrayList list=new ArrayList();
		FileInfo[] fil = dir.GetFiles();
		foreach (FileInfo f in fil) {
			list.Add (f.Name);
		}
		DirectoryInfo[] dii = dir.GetDirectories();
		foreach (DirectoryInfo d in dii) {
			GetAll(d);
		}
		return list;
	}

	/// <summary>
	/// The target object must carry a Text component, and it is hidden again after the duration.
	/// </summary>
	public void ShowTip(GameObject go, string contentStr, float duartion){
		StartCoroutine (IShowTip (go, contentStr, duartion));
	}

	IEnumerator IShowTip(GameObject go, string contentStr, float duartion){
		go.GetComponent<Text> ().text = contentStr;
		go.SetActive (true);
		yield return new WaitForSeconds (duartion);
		go.SetActive (false);
	}


	#region 多线程上传到服务器
	/*压缩用sharpzip*/
	void StartZipThread()
	{
		StopVideo ();
		iszipDone = false;
		StartCoroutine (CheckZip ());

		zipThread = new Thread(new ThreadStart(ZipFilesThread));
		zipThread.Start();
	}

	/// <summary>
	/// Polls once per frame without blocking the main thread.
	/// </summary>
	IEnumerator CheckZip()
	{
		float start = Time.realtimeSinceStartup;
		while (true) {
			if (!iszipDone) {
				yield return null;
				continue;
			}
			break;
		}

		// This runs only after the worker thread has set iszipDone. Reading the archive before
		// then could see a file that is still being written. A failed zip leaves no archive.
		if (!File.Exists (persistentPath + "/video.zip")) {
			uploadPanel.gameObject.SetActive (false);
			yield break;
		}
		byte[] bytes = File.ReadAllBytes(persistentPath + "/video.zip"); 
		Debug.LogWarning("start upload");
		Debug.LogWarning(string.Format("Bytes length is {0}", bytes.Length));

		WWWForm form = new WWWForm ();
		string url = YQMessageReceiver.Instance.hostUrlVideo;
		// The archive is sent as the "video" field to the host URL. The response text becomes the
		// share URL, is saved into the video list and is then shared.
		form.AddBinaryData ("video", bytes);

		WWW www = new WWW (url, form);
		yield return www;
		if (www.isDone) {
			if (!string.IsNullOrEmpty (www.error)) {
				YJLogManager.Instance.LogDebug (www.error, "red");
			} else {
				YJLogManager.Instance.LogDebug (www.text, "yellow");
				shareUrl = www.text;
				updeteShareUrl ();
				share.gameObject.SetActive (false);
			} 
		}
		uploadPanel.gameObject.SetActive (false);
		if (!string.IsNullOrEmpty (shareUrl) && shareUrl != "nil") {
			ShareManager.Instance.ShareToWechatTimeline (shareUrl);
		}

		Debug.LogWarning (string.Format ("Total time {0}", Time.realtimeSinceStartup - start));
	}

	/// <summary>
	/// Runs on a worker thread and deletes any earlier archive first. For a fresh recording, each
	/// frame is moved into the video folder as a three-digit ".yj" name, and original is updated so
	/// later replays find the moved files.
	/// </summary>
	void ZipFilesThread()
	{
		string zipPath = persistentPath + "/video.zip";
		if (File.Exists (zipPath)) {
			File.Delete (zipPath);
		}
		try
		{
			if(!isLocalVideo){
				string[] newOriginal = new string[screenCapturer.original.Count];
				for (int i = 0; i < screenCapturer.original.Count; i++) {
					string path = persistentPath + "/video/" + string.Format ("{0}.yj", i.ToString ("000"));
					File.Move (screenCapturer.original [i], path);
					newOriginal [i] = path;
				}
				screenCapturer.original = new List<string> (newOriginal);
			}
			string[] filenames;
			if (!isLocalVideo) {
				// Every file in the video folder is zipped, not only the frames just moved.
				filenames = Directory.GetFiles (persistentPath + "/video");
			} else {
				filenames = new string[localVideoFrameList.Count];
				for (int i = 0; i < localVideoFrameList.Count; i++) {
					filenames [i] = persistentPath + "/" + currentLocalVideoName + "/" + int.Parse (localVideoFrameList [i].ToString ()).ToString ("000") + ".yj";
				}
			}
			using (var s = new ZipOutputStream(File.Create(zipPath))) 
			{
				// Level 0 stores the frames without compressing them.
				s.SetLevel(0); //压缩器等级，0为不压缩，9为最高压缩比
				s.UseZip64 = UseZip64.Off; //SharpZipLib有BUG－不设置此项会造成压缩包自动修复
				byte[] buffer = new byte[4096];
				foreach (string file in filenames)
				{
					string name = Path.GetFileName(file); //单独获得文件名用来在压缩包内建立文件
					if(name!=null){
						// Entries are renamed from ".yj" to ".jpg" inside the archive.
						string realName = name.Replace(".yj",".jpg");
						ZipEntry entry = new ZipEntry(realName);
						entry.DateTime = DateTime.Now;
						s.PutNextEntry(entry); //将文件添加进压缩包
					}

					using (FileStream fs = File.OpenRead(file))
					{
						int sourceBytes;
						do
						{
							// Copies in 4096-byte chunks. The last read returns 0 and writes
							// nothing, which ends the loop.
							sourceBytes = fs.Read(buffer, 0, buffer.Length);
							s.Write(buffer, 0, sourceBytes);
						} while (sourceBytes > 0);
					}
				}
				s.Finish();
				s.Close();
			}
		}
		catch(Exception ex)
		{
			Debug.LogWarningFormat("Exception during processing {0}", ex);
			File.Delete (zipPath);
		}
		// The flag is raised even after an exception, so CheckZip always moves on. In that case
		// the partial archive is deleted, and CheckZip uploads nothing.
		iszipDone = true;
	}

	/// <summary>
	/// Does nothing when shareUrl or the video list is empty. Otherwise it writes shareUrl into the
	/// entry named currentLocalVideoName, then updates both the in-memory JSON string and the
	/// compressed file. When no entry matches, nothing is saved.
	/// </summary>
	void updeteShareUrl(){
		//更新分享地址
		if (!string.IsNullOrEmpty (shareUrl)) {
			if (screenCapturer.videoDataList == string.Empty) {
				return;
			}
			JSONNode videoJson = JSON.Parse (screenCapturer.videoDataList);
			for (int i = 0; i < videoJson ["video"].Count; i++) {
				string nameStr = (string)videoJson ["video"] [i] ["name"];
				if (nameStr == currentLocalVideoName) {
					videoJson ["video"] [i] ["shareUrl"] = shareUrl;
					screenCapturer.videoDataList = videoJson.ToString ();
					videoJson.SaveToCompressedFile (screenCapturer.videoPath);
					break;
				}
			}
		}
	}
	#endregion
}
