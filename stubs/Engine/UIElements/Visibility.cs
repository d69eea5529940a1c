// Stand-in for UnityEngine.UIElements.Visibility, the enum a model names.
namespace UnityEngine.UIElements
{
    public enum Visibility
    {
        Visible,
        Hidden
    }
}
