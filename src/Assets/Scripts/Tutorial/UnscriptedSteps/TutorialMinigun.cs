/// <summary>
/// Unscripted step that carries only the minigun tutorial's name.
/// </summary>
public class TutorialMinigun : UnscriptedStep
{
    #region Overrides

    public override string TutorialName { get { return "TutorialMinigun"; } }

    #endregion
}
