// Stand-in for I2.Loc.Localize (I2 Localization by Inter Illusion, not available here): the component that localizes a
// UI text. The game only writes its static MainTranslation (I2 reads it while localizing a target); nothing reads it here.
using UnityEngine;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        public static string MainTranslation;
    }
}
