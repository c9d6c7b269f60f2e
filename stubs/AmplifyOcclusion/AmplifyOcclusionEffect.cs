// Stand-in for Amplify Occlusion's camera effect: a plain component that can be enabled and disabled.
using UnityEngine;

/// <summary>
/// Draws nothing, unlike the real effect, which renders ambient occlusion.
/// </summary>
public sealed class AmplifyOcclusionEffect : MonoBehaviour
{
}
