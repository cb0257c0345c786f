/*
 * Reads the live keyboard state: Control is checked for the left and right keys separately, while
 * Shift counts either side.
 */
using System.Windows.Input;

namespace Pridanor.Client.Common
{
    public static class KeyUtils
    {
        public static bool IsLeftControlKeyDown()
        {
            return Keyboard.IsKeyDown(Key.LeftCtrl);
        }

        public static bool IsRightControlKeyDown()
        {
            return Keyboard.IsKeyDown(Key.RightCtrl);
        }

        public static bool IsShiftKeyDown()
        {
            return Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
        }
    }
}
