/// <summary>
/// Converts a Color's red, green and blue channels to a six-digit uppercase hex string, ignoring
/// alpha.
/// </summary>
public class ColorUtil
{
    public static string ColorToHexString(UnityEngine.Color color)
    {
        byte[] bytes = new byte[3];
        // Convert.ToByte rounds to the nearest even value and throws outside 0 to 255, so channels
        // must lie in 0 to 1. Example: 0.5 gives 127.5, which rounds to 128 and becomes "80".
        bytes[0] = System.Convert.ToByte(color.r * 255f);
        bytes[1] = System.Convert.ToByte(color.g * 255f);
        bytes[2] = System.Convert.ToByte(color.b * 255f);

        char[] hexArray = new char[bytes.Length * 2];
        for (int j = 0; j < bytes.Length; j++)
        {
            int v = bytes[j];
            hexArray[j * 2] = hexDigits[(int)((uint)v >> 4)];
            hexArray[j * 2 + 1] = hexDigits[v & 0xF];
        }

        string stringFormat = new string(hexArray);

        return stringFormat;
    }

    private static char[] hexDigits
        = { '0', '1', '2', '3', '4', '5', '6', '7',
        '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };
}
