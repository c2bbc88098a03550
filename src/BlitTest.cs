using UnityEngine;

// The screen effect on the camera. Game turns it off when the device shuts down; nothing else of
// it is called.
public class BlitTest : MonoBehaviour
{
}
