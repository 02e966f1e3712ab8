// Stand-in for the UnityEngine.Networking namespace (not the real engine): src imports it and uses nothing.
namespace UnityEngine.Networking
{
	internal static class Placeholder {}
}
