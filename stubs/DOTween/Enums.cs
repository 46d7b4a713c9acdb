// Stand-in for DOTween's enums (DG.Tweening.Ease, LoopType, RotateMode, UpdateType, LogBehaviour): the members the game uses.
namespace DG.Tweening
{
    // Numbered as in DOTween's public list, so values stored by the editor keep their meaning.
    // Unset (0) is what an Ease field holds when nothing was chosen: it plays as the default ease.
    public enum Ease
    {
        Unset = 0,
        Linear = 1,
        OutSine = 3,
        InQuad = 5,
        OutQuad = 6,
        InOutQuad = 7,
        InCubic = 8,
        OutCubic = 9,
        InOutCubic = 10,
        InQuart = 11,
        InOutQuart = 13,
        OutQuint = 15,
        OutExpo = 18,
        InCirc = 20,
        OutCirc = 21,
        OutElastic = 24,
        InBack = 26,
        OutBack = 27
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public enum RotateMode
    {
        Fast,
        FastBeyond360,
        LocalAxisAdd = 3
    }

    public enum UpdateType
    {
        Normal,
        Fixed = 2
    }

    public enum LogBehaviour
    {
        Default,
        Verbose,
        ErrorsOnly
    }
}
