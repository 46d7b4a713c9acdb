/// <summary>
/// Local notification kinds; None is -1, so StaminaFull starts at 0.
/// </summary>
public enum NotificationType
{
    None = -1,
    
    StaminaFull,
    ClaimTimeBox,
    
    EventStarted,
    EventFinished,
    NoOneEventTry,
}
