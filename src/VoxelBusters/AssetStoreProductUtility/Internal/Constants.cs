using UnityEngine;

namespace VoxelBusters.AssetStoreProductUtility.Internal
{
	/// <summary>
	/// Fixed caption strings for three buttons, kept as constants so each is written once.
	/// </summary>
	internal class Constants : MonoBehaviour
	{

		#region Constants

		internal const string kCopyrights	= "Copyright © 2015 Voxel Busters Interactive LLP. All rights reserved.";

		internal const string kButtonSkipVersion                = "Skip";
		internal const string kButtonDownloadFromAssetStore		= "Go To Asset Store";
		internal const string kButtonDownloadFromOurServer		= "Download";

		#endregion
	}
}
