// Stand-in for the UnityStandardAssets.CrossPlatformInput and ImageEffects namespaces (not the real assets): src imports them and uses nothing.
namespace UnityStandardAssets.CrossPlatformInput
{
	internal static class Placeholder {}
}

namespace UnityStandardAssets.ImageEffects
{
	internal static class Placeholder {}
}
