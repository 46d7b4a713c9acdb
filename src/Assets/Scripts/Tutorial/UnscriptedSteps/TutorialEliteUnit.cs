/// <summary>
/// Unscripted step that carries only the elite unit tutorial's name.
/// </summary>
public class TutorialEliteUnit : UnscriptedStep
{
    #region Overrides

    public override string TutorialName { get { return "TutorialEliteUnit"; } }

    #endregion
}
