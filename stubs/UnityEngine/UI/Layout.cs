// Stand-in for Unity UI's layout components (LayoutGroup, VerticalLayoutGroup, ContentSizeFitter),
// which src only attaches (Accordion requires them); they hold no state the code reads.
namespace UnityEngine.UI
{
    public abstract class LayoutGroup : Behaviour { }
    public class VerticalLayoutGroup : LayoutGroup { }
    public class ContentSizeFitter : Behaviour { }
}
