// Stand-in for Unity's UnityEngine.Input (keyboard) and UnityEngine.KeyCode: there is no keyboard here, so no key is ever held.
namespace UnityEngine
{
    public enum KeyCode
    {
        E = 101,
        LeftShift = 304,
        LeftControl = 306
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key)
        {
            return false;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return false;
        }
    }
}
