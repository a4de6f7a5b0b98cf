using UnityEngine;

/// <summary>
/// Component the share button can hand a Facebook share to.
/// </summary>
public class FacebookHelper : MonoBehaviour
{
}
