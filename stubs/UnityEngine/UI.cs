// Stand-in for the Unity engine and TextMesh Pro, written for this project from its callers; not
// their code. UI elements keep their values and draw nothing.
using UnityEngine;

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public float fillAmount = 1;
    }

    public class InputField : MonoBehaviour
    {
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text = "";
        public Color color = Color.white;
    }
}
