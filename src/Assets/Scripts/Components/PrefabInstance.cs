using UnityEngine;
using UnityEngine.UI;

public class PrefabInstance : MonoBehaviour {
    [SerializeField] GameObject prefab;
    [SerializeField] bool instantiateOnly;

    GameObject instance;

    void Awake() {
        if (instance == null) {
            CreateInstance();
        }
    }

    public T GetInstance<T>() {
        if (instance == null) {
            CreateInstance();
        }
        return instance.GetComponent<T>();
    }

    public void CreateInstance(bool isEditor = false) {
        for (int i = transform.childCount - 1; i >= 0; i--) {
            DestroyHelper(transform.GetChild(i).gameObject);
        }

        if (isEditor) {
#if UNITY_EDITOR
            instance = (GameObject) UnityEditor.PrefabUtility.InstantiatePrefab(prefab);
#endif
        } else {
            instance = Instantiate(prefab);
            instance.transform.SetParent(transform, false);
        }

        if (instantiateOnly) {
            return;
        }

        RectTransform parent = transform as RectTransform;
        if (parent == null) {
            return;
        }
        RectTransform rt = (RectTransform) instance.transform;
        if (rt == null) {
            return;
        }

        if (HasParentGroup()) {
            float preferredWidth = LayoutUtility.GetPreferredWidth(rt);
            float preferredHeight = LayoutUtility.GetPreferredHeight(rt);
            DestroyHelper(GetComponent<ContentSizeFitter>());
            DestroyHelper(GetComponent<LayoutElement>());
            if (preferredWidth == 0 || preferredHeight == 0 || rt.GetComponent<LayoutElement>() == null) {
                AddGroup(preferredWidth == 0 || preferredHeight == 0);
            } else {
                DestroyHelper(GetComponent<HorizontalLayoutGroup>());
                LayoutElement component = gameObject.AddComponent<LayoutElement>();
                component.preferredWidth = preferredWidth;
                component.preferredHeight = preferredHeight;
                rt.sizeDelta = new Vector2(preferredWidth, preferredHeight);
            }
        } else {
            DestroyHelper(GetComponent<LayoutElement>());
            AddFitter();
            AddGroup(false);
        }
    }

    void AddFitter() {
        ContentSizeFitter fitter = GetComponent<ContentSizeFitter>();
        if (fitter == null) {
            fitter = gameObject.AddComponent<ContentSizeFitter>();
        }
        fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
    }

    void AddGroup(bool childForceExpand) {
        HorizontalLayoutGroup group = GetComponent<HorizontalLayoutGroup>();
        if (group == null) {
            group = gameObject.AddComponent<HorizontalLayoutGroup>();
        }
        group.childForceExpandWidth = childForceExpand;
        group.childForceExpandHeight = childForceExpand;
        group.childControlWidth = true;
        group.childControlHeight = true;
    }

    bool HasParentGroup() {
        ILayoutIgnorer layoutIgnorer = GetComponent(typeof(ILayoutIgnorer)) as ILayoutIgnorer;
        if (layoutIgnorer != null && layoutIgnorer.ignoreLayout) {
            return false;
        }

        RectTransform parent = transform.parent as RectTransform;
        if (parent != null) {
            Behaviour component = parent.GetComponent(typeof(ILayoutGroup)) as Behaviour;
            if (component != null && component.enabled) {
                return true;
            }
        }
        return false;
    }

    void DestroyHelper(Object obj) {
        if (obj == null) {
            return;
        }

        if (Application.isPlaying) {
            Destroy(obj);
        } else {
            DestroyImmediate(obj);
        }
    }
}
