/*
 * Bridges the game and the Android activity: incoming messages arrive as JSON text through the
 * public methods, and SendMessageToMobile calls named Java methods on the current Unity activity.
 * SetActiveCode starts the activation flow. The IActive coroutine posts the code and udid through
 * PostStream and shows progress and result tips on whichever panel is visible. In the editor,
 * Update maps keys to the same handlers so these messages can be tried without a device.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;

using ICSharpCode.SharpZipLib.Zip;


public class YQMessageReceiver : MonoBehaviour
{
	public static YQMessageReceiver Instance = null;


	public string hostUrl;
	public string appKey;

	public string filePath;//解压文件路径
	public string fileName;
	public string fileName2;//图片
	public string hostUrlVideo;

	public float[] param;//视频参数
	public float[] paramand;//安卓端传来的视频参数，只获取其中的摄像机位置信息


	void Awake() {
		Instance = this;
	}

	PostStream postStream;

	void Start () 
	{
		// The activity object is fetched here, so SendMessageToMobile works only after Start has
		// run.
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		activity = jc.GetStatic<AndroidJavaObject>("currentActivity");//获取UnityActivity
		postStream = new PostStream();
		postStream.setSecretKey(appKey);
	}


	void  Update()
	{
		if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
		{
			// Y and N answer the back-to-selection dialog, and D and C answer the delete-video
			// dialog. R and S set the active state, and A sends an activation request with an
			// empty code and a fixed udid.
			if (Input.GetKeyDown(KeyCode.Y))
			{
				YQAlertDialogReturn("{\"dialogID\":\"backToSelection\",\"msg\":\"Yes\"}");
			}
			else if (Input.GetKeyDown(KeyCode.N))
			{
				YQAlertDialogReturn("{\"dialogID\":\"backToSelection\",\"msg\":\"No\"}");
			}

			if(Input.GetKeyDown(KeyCode.D)){
				YQAlertDialogReturn("{\"dialogID\":\"delectLocalVideo\",\"msg\":\"Yes\"}");
			}
			else if(Input.GetKeyDown(KeyCode.C)){
				YQAlertDialogReturn("{\"dialogID\":\"delectLocalVideo\",\"msg\":\"No\"}");
			}
			else if(Input.GetKeyDown(KeyCode.R)){
				GameActived(string.Empty);
			}
			else if(Input.GetKeyDown(KeyCode.S)){
				NotActived(string.Empty);
			}
			else if(Input.GetKeyDown(KeyCode.A)){
				SetActiveCode("{\"code\":\"\",\"udid\":\"123456789122\"}");
			}

		}
	}

	AndroidJavaObject activity;
	
	public void SendMessageToMobile(string method){
		activity.Call(method);
	}

	public void SendMessageToMobile(string method, string[] args)
	{
		activity.Call(method, args);
	}

	//从安卓端返回来的YQAlertDialog提示框消息
	public void YQAlertDialogReturn(string msgStr)
	{
		string dialogID, msg;
	  	var N=JSON.Parse(msgStr);
	  	dialogID= N["dialogID"];
	  	msg= N["msg"];

	  	// Any other dialogID or msg value is ignored.
	  	if(dialogID =="backToSelection"){
			if(msg == "Yes"){
				DrawPanel.Instance.confirmBack();
			}
			else if(msg == "No"){
				DrawPanel.Instance.ContinueRecod();
			}
	  	}
	  	else if(dialogID == "delectLocalVideo"){
	  		if(msg == "Yes"){
				YQSrollControl.Instance.ConfirmDelectVideo();
			}
			else if(msg == "No"){
				Debug.Log("取消删除视频");
			}
	  	}


	}


	//激活游戏
	public void GameActived(string msg)
	{
		SelectionTablePanel.Instance.isActive=true;
		SelectionTablePanel.Instance.ShowAndHideActiveBtn(false);


	}

	//未激活游戏
	public void NotActived(string msg)
	{
		SelectionTablePanel.Instance.ShowAndHideActiveBtn(true);
	}

	//设置激活码
	private string udidString;
	bool isSelect;
	public void SetActiveCode(string msgStr)
	{
	  	string code,udid;
	  	var N=JSON.Parse(msgStr);
	  	code= N["code"];
	  	udid= N["udid"];

	  	// isSelect records whether the selection table is showing, which decides which panel gets
	  	// the processing overlay and the later tips.
	  	if(GameObject.Find("YJUI").transform.FindChild("UI/Normal/SelectionTable/Content").gameObject.activeInHierarchy){
	  		isSelect =true;
	  	}
	  	else
	  	{
	  		isSelect =false;
	  	}


	  	if(!isSelect){
	  		DrawPanel.Instance.processingPanel.gameObject.SetActive(true);
	  	}
	  	else{
	  		SelectionTablePanel.Instance.processingPanel.gameObject.SetActive(true);
	  	}

	  	udidString =udid;

	  	// udidString is kept for saveUdidToMobile, which runs only after a success reply.
	  	StartCoroutine(IActive(code,udid));
	}

	IEnumerator IActive(string codeStr,string udidStr)
    {


		// POST部分
		postStream.BeginWrite(true);
			postStream.Write("code", codeStr);

			postStream.Write("udid", udidStr);
		postStream.EndWrite();
		// The body and headers come from PostStream, which was given appKey as its secret key in
		// Start.
		WWW www = new WWW(hostUrl, postStream.BYTES, postStream.Headers);

		yield return www;

		// isSelect is read again after the request returns, so it follows the most recent
		// SetActiveCode call.
		if(!isSelect){
  			DrawPanel.Instance.processingPanel.gameObject.SetActive(false);
  		}
  		else{
  			SelectionTablePanel.Instance.processingPanel.gameObject.SetActive(false);
  		}
		
		// A network error only shows a tip asking the user to activate while online, and the
		// active state stays unchanged.
		if(www.error!=null)
		{
			if(!isSelect){
	  			DrawPanel.Instance.ShowTip( DrawPanel.Instance.errorTip.gameObject, "请在联网状态下激活游戏",3);
	  		}
	  		else{
	  			SelectionTablePanel.Instance.ShowTip( SelectionTablePanel.Instance.errorTip.gameObject, "请在联网状态下激活游戏",3);
	  		}
		}
		else
		{
			string resultStr = string.Empty;
			postStream.BeginRead(www, true);
				postStream.ReadString(ref resultStr);
			// When EndRead reports failure, nothing is shown.
			bool ok = postStream.EndRead();

			if (ok)
			{
 				// A new verification and an already verified device both count as success: the
 				// game is marked active and the udid is sent to the phone. The other listed
 				// replies only show an error tip, and "update device udid error" or any unknown
 				// reply shows nothing.
 				if(resultStr=="verify device succeed"){
					if(!isSelect){
			  			DrawPanel.Instance.ShowTip( DrawPanel.Instance.saveTip.gameObject, "激活成功",3);
			  		}
			  		else{
			  			SelectionTablePanel.Instance.ShowTip( SelectionTablePanel.Instance.saveTip.gameObject, "激活成功",3);
			  		}

			  		GameActived(string.Empty);
			  		saveUdidToMobile();
 				}
 				else if(resultStr=="device had verified"){
 					
 					if(!isSelect){
			  			DrawPanel.Instance.ShowTip( DrawPanel.Instance.saveTip.gameObject, "激活成功",3);
			  		}
			  		else{
			  			SelectionTablePanel.Instance.ShowTip( SelectionTablePanel.Instance.saveTip.gameObject, "激活成功",3);
			  		}
			  		
			  		GameActived(string.Empty);
			  		saveUdidToMobile();
 				}
 				else if(resultStr=="more than device error"){
 					
 					if(!isSelect){
			  			DrawPanel.Instance.ShowTip( DrawPanel.Instance.errorTip.gameObject, "一个激活码只能激活3台设备",3);
			  		}
			  		else{
			  			SelectionTablePanel.Instance.ShowTip( SelectionTablePanel.Instance.errorTip.gameObject, "一个激活码只能激活3台设备",3);
			  		}
 				}
 				else if(resultStr=="verification core error"){
 					
 					if(!isSelect){
			  			DrawPanel.Instance.ShowTip( DrawPanel.Instance.errorTip.gameObject, "激活码错误",3);
			  		}
			  		else{
			  			SelectionTablePanel.Instance.ShowTip( SelectionTablePanel.Instance.errorTip.gameObject, "激活码错误",3);
			  		}
 				}
 				else if(resultStr=="database error"){
 					
 					if(!isSelect){
			  			DrawPanel.Instance.ShowTip( DrawPanel.Instance.errorTip.gameObject, "系统繁忙",3);
			  		}
			  		else{
			  			SelectionTablePanel.Instance.ShowTip( SelectionTablePanel.Instance.errorTip.gameObject, "系统繁忙",3);
			  		}
 				}
 				else if(resultStr=="update device udid error"){
 				}

			}
		}

    }

    private void  saveUdidToMobile()
    {
    	{
			string[] args = {filePath,fileName,udidString};//视频路径，视频名，udid
	  		SendMessageToMobile("saveUdid", args);
	  	}
    }

}
