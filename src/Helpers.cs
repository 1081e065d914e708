/// <summary>
/// Unpacks a 32-bit unsigned value into 32 booleans, least significant bit first.
/// </summary>
internal static class Helpers {
    public static bool[] DeserializeUint(uint value) {
        var bits = new bool[32];
        for (int i = 0; i < 32; i++) {
			bits[i] = (value & 1) == 1;
			value >>= 1;
        }
        return bits;
    }
}
