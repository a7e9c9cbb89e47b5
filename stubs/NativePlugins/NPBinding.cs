// Stand-in for VoxelBusters NativePlugins (the device's album and camera): PickImage hands back the picture the
// setting albumImage names, or null (cancelled) where none, a frame later as a device does.
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;

namespace VoxelBusters.NativePlugins
{
    public enum eImageSource { ALBUM, CAMERA, BOTH }
    public enum ePickImageFinishReason { SELECTED, CANCELLED, FAILED }

    public delegate void PickImageCompletion(ePickImageFinishReason reason, Texture2D image);

    public static class NPBinding
    {
        public static readonly UIBinding UI = new UIBinding();
        public static readonly MediaLibraryBinding MediaLibrary = new MediaLibraryBinding();
    }

    public class UIBinding
    {
        public void SetPopoverPointAtLastTouchPosition() { }
    }

    public class MediaLibraryBinding
    {
        /// <summary>
        /// scaleFactor is ignored, so the picture returns at its file's own size, where the plugin
        /// scales it.
        /// </summary>
        public void PickImage(eImageSource source, float scaleFactor, PickImageCompletion onCompletion)
        {
            Engine.Write("[device] pick image from " + source);
            var picker = new GameObject("~PickImage").AddComponent<Picker>();
            picker.StartCoroutine(Pick(picker.gameObject, onCompletion));
        }

        static IEnumerator Pick(GameObject picker, PickImageCompletion onCompletion)
        {
            yield return null;
            Engine.DestroyNow(picker);
            string file = Settings.GetPath("albumImage");
            if (file == "" || !File.Exists(file))
            {
                Engine.Write("[device] pick cancelled");
                onCompletion(ePickImageFinishReason.CANCELLED, null);
                yield break;
            }
            var tex = new Texture2D(2, 2);
            tex.LoadImage(File.ReadAllBytes(file));
            tex.name = Path.GetFileNameWithoutExtension(file);
            Engine.Write("[device] picked " + file);
            onCompletion(ePickImageFinishReason.SELECTED, tex);
        }

        class Picker : MonoBehaviour { }
    }
}
