// Stand-in for TMPro: TMP_Text (plain).
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : Behaviour
    {
        public string text { get; set; } = "";
    }
}
