// Stand-in for UnityEngine.UI: Image (plain).
namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
    }
}
