// Stand-in for UnityEngine.Font (Unity text rendering): a font asset that a Text draws with; the stand-in draws no glyphs.
namespace UnityEngine
{
    public class Font : Object
    {
    }
}
