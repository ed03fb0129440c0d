// Stand-in for TextMeshPro: the input field and UI text components the game touches.
using UnityEngine;
using UnityEngine.Events;

namespace TMPro
{
    public class TMP_InputField : MonoBehaviour
    {
        private string m_text = string.Empty;

        public OnChangeEvent onValueChanged = new OnChangeEvent();

        public string text
        {
            get { return m_text; }
            set
            {
                if (value == m_text)
                    return;
                m_text = value;
                onValueChanged.Invoke(value);
            }
        }

        public class OnChangeEvent : UnityEvent<string>
        {
        }
    }

    public class TextMeshProUGUI : MonoBehaviour
    {
        /// <summary>
        /// These are plain fields here, whereas TextMeshPro's setters also mark the text for
        /// redraw.
        /// </summary>
        public string text = string.Empty;
        public Color color = Color.white;
    }
}
