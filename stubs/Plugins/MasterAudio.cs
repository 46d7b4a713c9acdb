// Stand-in for Dark Tonic's Master Audio (namespace DarkTonic.MasterAudio): src only imports the namespace and calls nothing in it.
namespace DarkTonic.MasterAudio
{
	// Master Audio's central API; nothing in src uses it beyond the namespace.
	public static class MasterAudio
	{
	}
}
