// Stand-in for UnityEngine.UI.MaskableGraphic (Unity engine, not available here): a Graphic; no masking here.
namespace UnityEngine.UI
{
    public abstract class MaskableGraphic : Graphic
    {
        private bool m_maskable = true;

        public bool maskable
        {
            get { return m_maskable; }
            set { m_maskable = value; }
        }
    }
}
