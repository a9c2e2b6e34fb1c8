/*
 * Holds a shortcut's target path, arguments, description and icon location, each defaulting to
 * empty.
 */
namespace LormeMex.Transfer.Util
{
	public class LinkInfo
	{
		public LinkInfo()
		{
		}

		public string Arguments = string.Empty;

		public string Description = string.Empty;

		public string IconLocation = string.Empty;

		public string TargetPath = string.Empty;
	}
}
