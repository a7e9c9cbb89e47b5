/*
 * Records a webcam drawing session as numbered JPG frames in a "video" folder, thinning older
 * frames so about 300 stay on disk. The constructor sets up AlgorithmInstance's affine correction
 * from YQMessageReceiver's corner values to a 480x680 target, picks folders and loads the
 * saved-video list. InitRecord must run first; each CaptureScreen then corrects the current frame
 * from DrawPanel.Instance.webCamTextureData, writes it and adds it to newRecords. Full batches of
 * 300 move on to assembling and then to original, and each pass over original doubles the
 * compression ratio. StopRecord merges and trims what remains, SaveVideo or MoveFolder put the
 * frames under a chosen name, and UpdateVideoDataList adds a thumbnail and a list entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using System.IO;

public class ScreenCapturer
{

    /// <summary>
    /// Used both as the frame subfolder name and as the JSON key of the saved-video array.
    /// </summary>
    public const string folder = "video";

    private string folderPath = string.Empty;
    /// <summary>
    /// Parent folder of the recording folder, the named video folders and the list file.
    /// </summary>
    public string folderPathPre = string.Empty;

    /// <summary>
    /// JSON text of the saved-video list; it stays empty until a list file is loaded or the first
    /// video is saved.
    /// </summary>
    public string videoDataList = string.Empty;

    public string dataKey = "fenlanix_draw_video";

    public string videoPath;

    /// <summary>
    /// With 15 fps and 20 seconds a cycle is 300 frames, and the 3600-second limit allows 54000
    /// frames.
    /// </summary>
    private const int fps = 15;
    private const int totalSeconds = 20;
    private const int limitedSeconds = 3600;

    // 抽幀記錄路徑
    public List<string> original;
    /// <summary>
    /// Frame paths move from newRecords to assembling and then to original, oldest first in each
    /// list.
    /// </summary>
    public List<string> assembling;
    public List<string> newRecords;

    /// <summary>
    /// Stays 0 until the first assembling cycle, then becomes 2^compressTimes: 1, then 2, then 4,
    /// and so on.
    /// </summary>
    private int compressRatio = 0;
    private float compressTimes = 0;

    private int index = 0;
    /// <summary>
    /// Overwritten with 1/15 s by the constructor and by InitRecord.
    /// </summary>
    public float frameInterval = 0.5f;

    public int cycle;
    private int limitedIndex;

    public Texture2D Snap;
    public Texture2D Final;

    public int mDstImgWidth = 480;
    public int mDstImgHeight = 680;

    private Color32[] correctedColor;

    public ScreenCapturer()
    {
        AlgorithmInstance.SetFilpImage(0);

        float[] corners = new float[8];
        float[] newCorners = new float[8];
        // The first eight paramand values are four x,y source corners, mapped in order onto the
        // target rectangle corners (0,0), (w,0), (w,h) and (0,h).
        corners[0] = YQMessageReceiver.Instance.paramand[0];
        corners[1] = YQMessageReceiver.Instance.paramand[1];
        corners[2] = YQMessageReceiver.Instance.paramand[2];
        corners[3] = YQMessageReceiver.Instance.paramand[3];
        corners[4] = YQMessageReceiver.Instance.paramand[4];
        corners[5] = YQMessageReceiver.Instance.paramand[5];
        corners[6] = YQMessageReceiver.Instance.paramand[6];
        corners[7] = YQMessageReceiver.Instance.paramand[7];

        newCorners[0] = 0;
        newCorners[1] = 0;
        newCorners[2] = mDstImgWidth;
        newCorners[3] = 0;
        newCorners[4] = mDstImgWidth;
        newCorners[5] = mDstImgHeight;
        newCorners[6] = 0;
        newCorners[7] = mDstImgHeight;

        AlgorithmInstance.SetAffineCorrection(1, ref corners[0], ref newCorners[0], mDstImgWidth, mDstImgHeight);


        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
        {
            folderPath = Application.dataPath + string.Format("{0}/{0}", folder);
            folderPathPre = Application.dataPath + string.Format("{0}/", folder);
        }
        else
        {
            folderPath = Application.persistentDataPath + string.Format("/{0}", folder);
            // On device folderPathPre is persistentDataPath plus "/", since this format string has
            // no placeholder.
            folderPathPre = Application.persistentDataPath + string.Format("/", folder);
        }

        videoPath = folderPathPre + dataKey;

        // 制作user已保存影片的列表資料
        if (File.Exists(videoPath))
        {
            // Stored as text; UpdateVideoDataList parses it again before appending.
            videoDataList = JSONNode.LoadFromCompressedFile(videoPath).ToString();
        }

        frameInterval = 1.0f / fps;
    }

    public void InitRecord()
    {
        // Discards any earlier recording's frames; CaptureScreen and StopRecord need the lists
        // created here.
        if (Directory.Exists(folderPath))
        {
            Directory.Delete(folderPath, true);
        }

        Directory.CreateDirectory(folderPath);

        original = new List<string>();
        assembling = new List<string>();
        newRecords = new List<string>();

        compressRatio = 0;
        compressTimes = 0;
        index = 0;

        this.frameInterval = 1.0f / fps;
        cycle = fps * totalSeconds; // 300
        limitedIndex = limitedSeconds * fps; // 54000
    }

    public bool CaptureScreen(int width, int height)
    {
        string fileName = string.Empty;

        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
        {
            // Each frame file is named by its index with a .yj extension and holds JPG bytes.
            fileName = Application.dataPath + string.Format("{0}/{0}/{1}.yj", folder, index);
        }
        else
        {
            fileName = Application.persistentDataPath + string.Format("/{0}/{1}.yj", folder, index);
        }

        // The frame is corrected even past the limit, so Snap stays current.
        CaptureFromWebCam(width, height);

        // Past the limit nothing is written. After the frame at index 53999 is written, index
        // becomes 54000 and the method returns false.
        if (index > limitedIndex)
        {
            return false;
        }

        File.WriteAllBytes(fileName, Snap.EncodeToJPG());

        newRecords.Add(fileName);

        // Runs before index++, so a cycle check sees the frame just added.
        CheckNewCycle();

        index++;
        return index < limitedIndex;
    }

    /// <summary>
    /// Shares the corrected buffer with Snap but keeps its own texture, so later captures do not
    /// change it. UpdateVideoDataList reads Final, so this must run first.
    /// </summary>
    public Texture2D CaptureFinalScreen(int width, int height)
    {
        CaptureFromWebCam(width, height);

        if (Final == null)
        {
            Final = new Texture2D(Snap.width, Snap.height, TextureFormat.RGB24, false);
        }

        Final.SetPixels32(correctedColor);
        Final.Apply();

        return Final;
    }

    void CaptureFromWebCam(int width, int height)
    {
        // Both buffers are created once at 480x680; width and height are the source frame size,
        // not the output size.
        if (Snap == null)
        {
            Snap = new Texture2D(mDstImgWidth, mDstImgHeight, TextureFormat.RGB24, false);
        }

        if (correctedColor == null)
        {
            correctedColor = new Color32[mDstImgWidth * mDstImgHeight];
        }

        AffineCorrection(width, height);

        Snap.SetPixels32(correctedColor);
        Snap.Apply();
    }

    void AffineCorrection(int width, int height)
    {
        // Reads DrawPanel's webcam pixels as the source and writes the corrected 480x680 image
        // into correctedColor.
        AlgorithmInstance.AffineCorrectionImage(ref DrawPanel.Instance.webCamTextureData[0], width, height, 0, ref correctedColor[0], 255, 255, 255, 0);
    }

    // 錄影停止
    public void StopRecord()
    {
        // 停止的時候，做一個全部壓縮並保存
        Debug.LogWarning("Stopping");

        Debug.LogWarning("compress current new records");
        // Leftover frames are thinned at the current ratio, then assembling and these are appended
        // after original in time order, and CompressOriginal trims the result to 300.
        var compressedNew = new List<string>(Compress(newRecords));

        Debug.LogWarning("combine origin, assembling, and compressed new");
        original.AddRange(assembling);
        original.AddRange(compressedNew);

        Debug.LogWarning("compress origin");
        LogCompressOriginalBefore();
        CompressOriginal();
        LogCompressOriginalAfter();

        Debug.LogWarning("Done");
    }

    public bool SaveVideo(string TargetFolderName)
    {
        try {
            // An existing folder with this name makes the save fail with false.
            string targetpath = folderPathPre + TargetFolderName + "/";

            if (Directory.Exists(targetpath))
            {
                return false;
            }

            // After copying, every frame in original is renamed to its zero-padded position, e.g.
            // the first frame's 37.yj becomes 000.yj. Any exception returns false without removing
            // a partial copy.
            copyDirectory(folderPath, targetpath);

            for (var i = 0; i < original.Count; i++)
            {
                var newName = targetpath + string.Format("{0}.yj", i.ToString("000"));

                var arr = original[i].Split('/');
                File.Move(targetpath + arr[arr.Length - 1], newName);
            }

            return true;
        }
        catch {
            return false;
        }

    }

    public static void copyDirectory(string sourceDirectory, string destDirectory)
    {
        if (!Directory.Exists(sourceDirectory))
        {
            // A missing source folder is created, so an empty copy results instead of an
            // exception.
            Directory.CreateDirectory(sourceDirectory);
        }

        if (!Directory.Exists(destDirectory))
        {
            Directory.CreateDirectory(destDirectory);
        }

        copyFile(sourceDirectory, destDirectory);

        string[] directionArray = Directory.GetDirectories(sourceDirectory);
        foreach (string item in directionArray)
        {
            // The relative name is the item path with the source prefix and one separator removed.
            string dest = destDirectory + "/" + item.Substring(sourceDirectory.Length + 1);
            copyDirectory(item, dest);
        }
    }

    public static void copyFile(string sourceDirectory, string destDirectory)
    {
        string[] fileArray = Directory.GetFiles(sourceDirectory);
        foreach (string item in fileArray)
        {
            string dest = destDirectory + "/" + item.Substring(sourceDirectory.Length + 1);
            // Both branches copy; overwrite is requested only when the destination exists.
            if (File.Exists(dest))
            {
                File.Copy(item, dest, true);
            }
            else
            {
                File.Copy(item, dest);
            }
        }
    }


    public int DateTimeToStamp(DateTime time)
    {
        // TimeZone.ToLocalTime treats the Unspecified epoch value as UTC, so the result counts
        // seconds from the epoch in local time.
        DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
        return (int)(time - startTime).TotalSeconds; // 相差秒数 
    }

    public void UpdateVideoDataList(string videoName, string sharUrl)
    {
        string PicFolderPath = folderPathPre + videoName + "/Pic/";

        if (!Directory.Exists(PicFolderPath))
        {
            Directory.CreateDirectory(PicFolderPath);
        }

        // Requires Final, so CaptureFinalScreen must have run; the thumbnail goes into a Pic
        // folder inside the named video folder.
        File.WriteAllBytes(PicFolderPath + "thumb.yj", Final.EncodeToJPG());

        // 第一次保存影片的時候，videoDataList禁力為空值
        if (videoDataList == string.Empty)
        {
            // First save: a fresh object gets a "video" array holding one entry.
            JSONClass videoData = new JSONClass();

            JSONClass tmp = new JSONClass();

            tmp["name"] = videoName;

            if (string.IsNullOrEmpty(sharUrl))
            {
                // A missing share URL is stored as the text "nil".
                tmp["shareUrl"] = "nil";
            }
            else
            {
                tmp["shareUrl"] = sharUrl;
            }

            videoData[folder].Add(tmp);

            string lastRecord = videoData.ToString();

            videoDataList = lastRecord;

            videoData.SaveToCompressedFile(videoPath);
        }
        else // 之後有保存過至少一次影片，會有曾經保存过影片得列表，然后新加入一条資料
        {
            // Later saves parse the stored text and append to the same array before writing the
            // whole list back compressed.
            JSONNode videoData = JSON.Parse(videoDataList);

            JSONClass tmp = new JSONClass();

            tmp["name"] = videoName;

            if (string.IsNullOrEmpty(sharUrl))
            {
                tmp["shareUrl"] = "nil";
            }
            else
            {
                tmp["shareUrl"] = sharUrl;
            }

            videoData[folder].Add(tmp);

            string lastRecord = videoData.ToString();

            videoDataList = lastRecord;

            videoData.SaveToCompressedFile(videoPath);
        }
    }

    public bool MoveFolder(string TargetFolderName)
    {
        try {
            string targetpath = folderPathPre + TargetFolderName;

            if (Directory.Exists(targetpath))
            {
                return false;
            }

            // Renames the recording folder as it is, without the renumbering SaveVideo does; an
            // existing target or any exception gives false.
            Directory.Move(folderPath, targetpath);
            return true;
        }
        catch {
            return false;
        }

    }

    /// <summary>
    /// 檢查新資料夹已滿300個jpg
    /// </summary>
    void CheckNewCycle()
    {

        // Checked after every single add, so equality catches the count at exactly 300.
        if (newRecords.Count == cycle)
        {
            // 壓縮
            var compressedNew = new List<string>(Compress(newRecords));

            // 直接加到組裝
            assembling.AddRange(compressedNew);

            newRecords = new List<string>();

            // 檢查下組裝資料夾
            CheckAssemblingCycle();
        }
    }

    /// <summary>
    /// 檢查組裝資料夹已滿300個jpg
    /// </summary>
    void CheckAssemblingCycle()
    {
        // Uses >= because batch sizes shrink with the ratio. Trace: batch 1 (ratio 0) fills 300,
        // moves to original and sets the ratio to 1. Batch 2 moves 300 more, trims original to 300
        // and sets the ratio to 2. After that two batches of 150 are needed per move, and the
        // ratio becomes 4.
        if (assembling.Count >= cycle)
        {
            // 組裝資料夹的紀錄轉到原始資料夾
            original.AddRange(assembling);

            assembling = new List<string>();

            // 壓縮
            LogCompressOriginalBefore();
            CompressOriginal();
            LogCompressOriginalAfter();

            // 修改 Total frames / How many frames per compress (fpc)

            if (compressRatio > 0)
            {
                compressTimes += 1;
            }

            compressRatio = Mathf.RoundToInt(Mathf.Pow(2, compressTimes));

            Debug.LogWarning(string.Format("Compress ration up {0}", compressRatio));
        }
    }

    /// <summary>
    /// 壓縮
    /// </summary>
    /// <param name="list"></param>
    List<string> Compress(List<string> list)
    {
        // At ratio 0 or 1 the same list object comes back and nothing is deleted.
        if (compressRatio == 0 || compressRatio == 1)
        {
            return list;
        }

        List<string> result = new List<string>();

        // 從最後面的數字依次往前包含ratio個數字，算一個
        int i = list.Count - 1;

        while (i >= 0)
        {
            result.Add(list[i]);
            i -= compressRatio;
        }

        // 排序完，把結果反轉
        result.Reverse();

        // 把沒選中的刪除
        for (int j = 0; j < list.Count; j++)
        {
            // Every frame not selected has its file deleted.
            if (!result.Contains(list[j]))
            {
                File.Delete(list[j]);
            }
        }

        LogCompressAssembling(list, result);

        return result;
    }

    void CompressOriginal()
    {
        // How much need to be compressed
        var tbc = original.Count - cycle;

        // Recursion stops once original holds at most one cycle of frames.
        if (tbc <= 0)
        {
            return;
        }

        // 赋多少权重
        var weight = Mathf.FloorToInt((1.0f * cycle) / tbc);
        // floor(300/excess), at least 1, so the removal step is weight+1: with 450 frames the
        // excess is 150, the weight is 2, and positions 0, 3 … 447 are removed, leaving 300.
        if (weight < 1)
        {
            weight = 1;
        }

        var tbd = new List<string>();

        // Let the latter goes to compress

        for (int i = 0, j = 0; i < original.Count && j < tbc; j++)
        {
            tbd.Add(original[i]);
            i += weight + 1;
        }


        for (var i = 0; i < tbd.Count; i++)
        {
            original.Remove(tbd[i]);
            File.Delete(tbd[i]);
        }

        // Repeats when stepping runs out before enough removals, e.g. 700 frames with step 2
        // remove 350, leaving 350, and the next pass trims those to 300.
        CompressOriginal();
    }



    void LogCompressAssembling(List<string> l1, List<string> l2)
    {
        string list1 = string.Empty;
        string list2 = string.Empty;

        foreach (var item in l1)
        {
            // Takes the three characters before the last four, which are the digits of a
            // three-digit name such as 123.yj.
            list1 += item.Substring(item.Length - 7, 3) + ", ";
        }

        foreach (var item in l2)
        {
            list2 += item.Substring(item.Length - 7, 3) + ", ";
        }

        string msg =
            "--- Compressing Assembling ---\n" +
            "Time Stamp: " + DateTime.Now.ToString("yyyy-MM-dd_hh:mm:ss_fff") + "\n" +
            "Ratio: " + compressRatio + "\n" +
            "Before: " + list1 + "\n" +
            "After: " + list2 + "\n";

        Debug.LogWarning(msg);
    }

    /// <summary>
    /// Before and after logging are identical: each writes every path in original as a warning.
    /// </summary>
    void LogCompressOriginalBefore()
    {
        foreach (var item in original)
        {
            Debug.LogWarning(item);
        }
    }

    void LogCompressOriginalAfter()
    {
        foreach (var item in original)
        {
            Debug.LogWarning(item);
        }
    }
}
