// Stand-in for the UIFlippable UI effect (outside code): it keeps the flip flags that a renderer would
// apply to the graphic's vertices.
using UnityEngine;

public class UIFlippable : MonoBehaviour
{
    public bool horizontal;
    public bool vertical;
}
