// Stand-in for UnityEngine.CanvasGroup (Unity UI module): alpha, interactable and raycast blocking for a part of the UI tree.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField]
        private float m_Alpha = 1f;

        [SerializeField]
        private bool m_Interactable = true;

        [SerializeField]
        private bool m_BlocksRaycasts = true;

        [SerializeField]
        private bool m_IgnoreParentGroups;

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = Mathf.Clamp01(value); }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public bool blocksRaycasts
        {
            get { return m_BlocksRaycasts; }
            set { m_BlocksRaycasts = value; }
        }

        public bool ignoreParentGroups
        {
            get { return m_IgnoreParentGroups; }
            set { m_IgnoreParentGroups = value; }
        }

        // Walks the enabled groups from t upwards, up to one that ignores its parents: false if any says no.
        private static bool AllGroupsAllow(Transform t, System.Func<CanvasGroup, bool> allows)
        {
            for (; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled)
                        continue;
                    if (!allows(g))
                        return false;
                    if (g.ignoreParentGroups)
                        stop = true;
                }
                if (stop)
                    return true;
            }
            return true;
        }

        // Whether the groups above let a Selectable there be used.
        internal static bool AllowsInteractionAt(Transform t)
        {
            return AllGroupsAllow(t, g => g.interactable);
        }

        // Whether the groups above let a raycast (a touch) reach an object there.
        internal static bool BlocksRaycastsAt(Transform t)
        {
            return AllGroupsAllow(t, g => g.blocksRaycasts);
        }
    }
}
