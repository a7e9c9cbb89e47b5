/*
 * Fills one video list item with a thumbnail sprite and date text. It also wires the item's close
 * and play buttons to the scroll and draw panel controllers, passing the stored index.
 */
using UnityEngine;

using UnityEngine.UI;

public class YQItemControl : MonoBehaviour {

	string index;

	Texture2D tex;

	public bool SetItemValue(Texture2D texture,string str,string _index,string _shareUrl)
    {     
		index = _index;
		tex = texture;

		// The sprite covers the whole texture and has a centered pivot.
		Sprite sp =Sprite.Create(texture,new Rect(0,0,texture.width,texture.height),new Vector2(0.5f,0.5f));

     	transform.FindChild("Image").GetComponent<Image>().sprite = sp;
     	transform.FindChild("TextDate").GetComponent<Text>().text = str;

     	transform.FindChild("Button").GetComponent<Button>().onClick.AddListener(CloseBtnClick);
     	transform.FindChild("Play").GetComponent<Button>().onClick.AddListener(PlayBtnClick);

     	return true;
    }

    public void CloseBtnClick()
    {
    	YQAudioManager.Instance.PlayButtonSound();

    	YQSrollControl.Instance.VerifyDelectItem(index,gameObject);  

    }
	public void PlayBtnClick()
    {
    	YQAudioManager.Instance.PlayButtonSound();

    	DrawPanel.Instance.LoadLocalVideo(index,tex);        //发送视频路径

    }
}
