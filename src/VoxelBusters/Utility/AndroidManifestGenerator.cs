/*
 * Defines a feature record, a name plus a required flag, that can be set only through its
 * constructor.
 */
namespace VoxelBusters.Utility
{
	public class AndroidManifestGenerator
	{
		#region Properties

		public struct Feature
		{
			public string Name { get; private set; }
			public bool Required { get; private set; }

			/// <summary>
			/// Chaining to this() lets the constructor assign auto-properties before every field is
			/// set.
			/// </summary>
			public Feature(string _name, bool _required) : this() {
				this.Name = _name;
				this.Required = _required;
			}
		}

		#endregion
	}
}
