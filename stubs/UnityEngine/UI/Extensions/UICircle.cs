// Stand-in for UI Extensions' UICircle: a round Graphic filled to fillPercent (0..100).
namespace UnityEngine.UI.Extensions
{
    public class UICircle : Graphic
    {
        public int fillPercent;
    }
}
