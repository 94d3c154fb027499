// Stand-in for TMPro (TextMeshPro): text labels and the input field.
using UnityEngine;
using UnityEngine.Events;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        [SerializeField] private string m_text = "";

        public string text
        {
            get => m_text;
            set => m_text = value ?? "";
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : MonoBehaviour
    {
        [SerializeField] private string m_Text = "";
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();

        /// <summary>
        /// Settable here, while TMP's isFocused is read-only and follows real input focus.
        /// </summary>
        public bool isFocused { get; set; }

        public string text
        {
            get => m_Text;
            set
            {
                string v = value ?? "";
                if (v != m_Text)
                {
                    m_Text = v;
                    onValueChanged.Invoke(v);
                }
            }
        }
    }
}
