using UnityEngine;

namespace Start
{
    public static class StoreBuilder
    {
        public static void BuildMenuPart(GameObject menuRoot)
        {
        }

        public static void BuildArvinPart(GameObject arvinRoot)
        {
        }
    }
}
