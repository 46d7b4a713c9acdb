/*
 * Exposes three references, set in the Unity Inspector, through getter-only properties so other
 * scripts can read them but not reassign them.
 */
using UnityEngine;

public class DriverMenu : MonoBehaviour
{
    /// <summary>
    /// Nothing here assigns these fields, so each stays null unless set in the Inspector.
    /// </summary>
    [SerializeField] private Character driver;
    [SerializeField] private BalloonAppear balloon;
    [SerializeField] private TextV2 textBarrelTip;

    public Character Driver
    {
        get { return driver; }
    }

    public BalloonAppear Balloon
    {
        get { return balloon; }
    }

    public TextV2 TextBarrelTip
    {
        get { return textBarrelTip; }
    }
}
