using UnityEngine;

// Held by Service; the game has no purchase flow yet.
public class InAppController : MonoBehaviour
{
}
