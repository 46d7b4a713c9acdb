// Stand-in for UnityEngine.UI.Text (Unity UI): a text with its font and alignment; the stand-in keeps them and draws nothing.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField]
        protected string m_Text = string.Empty;

        [SerializeField]
        private Font m_Font;

        [SerializeField]
        private TextAnchor m_Alignment = TextAnchor.UpperLeft;

        public virtual string text
        {
            get { return m_Text; }
            // Unlike Unity's, a changed text marks only the vertices dirty, not the layout.
            set
            {
                string v = value ?? string.Empty;
                if (m_Text == v)
                    return;
                m_Text = v;
                SetVerticesDirty();
            }
        }

        public virtual Font font
        {
            get { return m_Font; }
            set
            {
                if (m_Font == value)
                    return;
                m_Font = value;
                SetAllDirty();
            }
        }

        public TextAnchor alignment
        {
            get { return m_Alignment; }
            set
            {
                if (m_Alignment == value)
                    return;
                m_Alignment = value;
                SetVerticesDirty();
            }
        }
    }
}
