using UnityEngine;

namespace Start
{
    public static class SocialBuilder
    {
        public static void BuildMenuPart(GameObject menuRoot)
        {
        }

        public static void BuildArvinPart(GameObject arvinRoot)
        {
        }
    }
}
