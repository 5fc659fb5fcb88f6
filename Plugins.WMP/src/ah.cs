using System.IO;

internal static class ah
{
	/// <summary>
	/// Hands back the stream it is given.
	/// </summary>
	internal static T bn<T>(T stream) where T : Stream
	{
		return stream;
	}
}
