using UnityEngine;

namespace Start
{
    public static class RoomsBuilder
    {
        public static void BuildMenuPart(GameObject menuRoot)
        {
        }

        public static void BuildArvinPart(GameObject arvinRoot)
        {
        }
    }
}
