using UnityEngine;

// On-screen log viewer added when the debug console is on; it shows nothing here, the log goes to standard output.
public class InGameLog : MonoBehaviour
{
}
