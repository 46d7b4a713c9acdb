using System;
using UnityEngine;
using UnityEngine.UI;

// The platform's alert dialog: a message with an OK button and, when a text is given for it, a Cancel
// button. The handlers added to OKClicked / CancelClicked before Show belong to that alert; the tapped
// button calls its handlers once and the alert closes. Shown over everything, across scene loads.
public class NativeAlert
{
    private const string DefaultOkText = "OK";

    private static readonly NativeAlert instance = new NativeAlert();

    private int shownCount;

    private NativeAlert() { }

    public static NativeAlert Instance { get { return instance; } }

    public event Action OKClicked;
    public event Action CancelClicked;

    // okText null: "OK"; cancelText null: no Cancel button; verticalButtons puts the buttons one under
    // the other (for long button texts).
    public void Show(string message, string okText = null, string cancelText = null, bool verticalButtons = false)
    {
        Action onOk = OKClicked;
        Action onCancel = CancelClicked;
        OKClicked = null;
        CancelClicked = null;

        Debug.Log("NativeAlert: " + message);

        var root = new GameObject("NativeAlert", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
        var canvas = root.GetComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = short.MaxValue - 100 + (shownCount++ % 100);
        UnityEngine.Object.DontDestroyOnLoad(root);

        // blocks the taps on what is under the alert
        var background = CreateChild(root.transform, "Background", typeof(Image)).GetComponent<Image>();
        background.color = new Color(0f, 0f, 0f, 0.5f);
        Stretch(background.rectTransform);

        CreateText(root.transform, "Message", message);

        var buttons = CreateChild(root.transform, "Buttons",
            verticalButtons ? typeof(VerticalLayoutGroup) : typeof(HorizontalLayoutGroup));

        CreateButton(buttons.transform, "OK", okText ?? DefaultOkText, () => Close(root, onOk));
        if (cancelText != null)
        {
            CreateButton(buttons.transform, "Cancel", cancelText, () => Close(root, onCancel));
        }
    }

    private static void Close(GameObject root, Action handlers)
    {
        if (root == null)
        {
            return;
        }

        UnityEngine.Object.Destroy(root);
        if (handlers != null)
        {
            handlers();
        }
    }

    private static GameObject CreateChild(Transform parent, string name, params Type[] components)
    {
        var types = new Type[components.Length + 1];
        types[0] = typeof(RectTransform);
        Array.Copy(components, 0, types, 1, components.Length);

        var child = new GameObject(name, types);
        child.transform.SetParent(parent, false);
        return child;
    }

    private static Text CreateText(Transform parent, string name, string value)
    {
        var text = CreateChild(parent, name, typeof(Text)).GetComponent<Text>();
        text.text = value;
        text.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        text.raycastTarget = false;
        return text;
    }

    private static void CreateButton(Transform parent, string name, string label, Action onClick)
    {
        var buttonObject = CreateChild(parent, name, typeof(Image), typeof(Button));
        buttonObject.GetComponent<Button>().onClick.AddListener(() => onClick());
        CreateText(buttonObject.transform, "Text", label);
    }

    private static void Stretch(RectTransform rectTransform)
    {
        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = Vector2.one;
        rectTransform.sizeDelta = Vector2.zero;
    }
}
