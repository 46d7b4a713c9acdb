// Stand-in for UnityEngine.UI.InputField (Unity UI): an editable text field; the stand-in keeps its text.
namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        [SerializeField]
        protected string m_Text = string.Empty;

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }
    }
}
