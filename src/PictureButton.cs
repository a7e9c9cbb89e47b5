/*
 * Turns an entry in the picture grid into a clickable thumbnail. Init looks up the image name for
 * its index in the pictures table, loads it from Resources/Pictures as a sprite and hooks up the
 * click. A click plays a sound and, 0.2 seconds later, either starts a new drawing or adds the
 * picture to the current one, depending on SelectionTablePanel.isAddImage.
 */
using UnityEngine;
using UnityEngine.UI;

public class PictureButton : MonoBehaviour
{

    private int index;
    private Image image;
    private Button button;

    public void Init(int i)
    {
        index = i;
        image = GetComponent<Image>();
        button = GetComponent<Button>();

        button.onClick.AddListener(OnDraw);

        string picName = YJDataManager.Instance.GetString("pictures", index.ToString(), "pic");
        Texture2D texture2d = Resources.Load(string.Format("Pictures/{0}", picName), typeof(Texture2D)) as Texture2D;
        if (texture2d != null)
        {
            // The pivot (0.5, 0.5) centres the sprite; if the load fails, the Image keeps whatever
            // sprite it already had.
            Sprite sprite = Sprite.Create(texture2d, new Rect(0, 0, texture2d.width, texture2d.height), new Vector2(0.5f, 0.5f));
            image.sprite = sprite;
        }
        else
        {
            Debug.LogError(string.Format("Getting sprite error while getting {0}", picName));
        }
    }

    private void OnDraw()
    {
        YQAudioManager.Instance.PlayButtonSound ();

        YJScheduleManager.Instance.RunAfterTime (0.2f, delegate(object o) {
            // The flag is read when the delay ends, not at the moment of the click.
            if (!SelectionTablePanel.Instance.isAddImage)
            {
                DrawPanel.Instance.Draw (index);
                SelectionTablePanel.Instance.Hide ();
                DrawPanel.Instance.Show ();
            } else {
                DrawPanel.Instance.AddDraw (index);
                SelectionTablePanel.Instance.OnCancel ();
                DrawPanel.Instance.ContinueRecod ();
            }
        });
    }
}
