// Stand-in for the Easy Mobile plug-in (namespace EasyMobile): src only imports the namespace and calls nothing in it.
namespace EasyMobile
{
	// Easy Mobile's initializer; nothing in src uses it beyond the namespace.
	public static class RuntimeManager
	{
	}
}
