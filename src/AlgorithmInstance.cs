/*
 * Declares static P/Invoke bindings into the native LetterRecognition library, which the other
 * scripts call directly: they set the flip and correction parameters first, then pass pixel
 * buffers.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class AlgorithmInstance
{

	[DllImport ("LetterRecognition", EntryPoint="SetFilpImage")]
	public static extern void SetFilpImage (int flipFlag);

	/// <summary>
	/// Each ref parameter takes the first element of a managed array, so the native side gets the
	/// address of the whole buffer. The callers here pass eight floats per point list, as four x,y
	/// pairs.
	/// </summary>
	[DllImport ("LetterRecognition", EntryPoint="SetAffineCorrection")]
	public static extern void SetAffineCorrection (int flag, ref float srcplist, ref float dstplist, int dstImgWidth, int dstImgHeight);

	[DllImport ("LetterRecognition", EntryPoint="DetectLetters")]
	public static extern void DetectLetters (ref Color32 srcData, int srcWidth, int srcHeight, ref byte lettersData, ref byte colorsData, int dataSize);

	[DllImport ("LetterRecognition", EntryPoint="DetectEdges")]
	public static extern void DetectEdges (ref Color32 data, int srcWidth, int srcHeight, int flipFlag,
	                                       double canny_p1, double canny_p2,
	                                       byte e_r, byte e_g, byte e_b, byte e_a, byte b_r, byte b_g, byte b_b, byte b_a);

	[DllImport ("LetterRecognition", EntryPoint="AffineCorrectionImage")]
	public static extern void AffineCorrectionImage (ref Color32 srcData, int srcWidth, int srcHeight, int flipFlag, 
	                                                 ref Color32 dstData, byte b_r, byte b_g, byte b_b, byte b_a);
}
