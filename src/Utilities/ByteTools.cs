/*
 * Extension helpers that copy byte ranges, render them as hex, and match a byte pattern at a given
 * offset.
 */
using System;

namespace FFXIVHook.Utilities
{
    public static class ByteTools
    {
        public static byte[] CopyRange(this byte[] bytes, int start, int length) {
            var bytes2 = new byte[length];
            Array.Copy(bytes, start, bytes2, 0, length);
            return bytes2;
        }
        public static string ToHexString(this byte[] ba) {
            // BitConverter separates bytes with dashes; removing them gives "0A1B" for { 0x0A,
            // 0x1B }.
            return BitConverter.ToString(ba).Replace("-", "");
        }

        public static string ToHexString(this byte[] ba, int start, int length) {
            return BitConverter.ToString(ba, start, length).Replace("-", "");
        }

        public static bool ContainsAt(this byte[] bytes, byte[] target, int index) {
            // A 10-byte array, a 2-byte target and index 9 would need 11 bytes, so this returns
            // false instead of reading past the end.
            if (bytes.Length < target.Length + index) return false;
            for (int i = 0; i < target.Length; i++) {
                if (bytes[index + i] != target[i]) {
                    return false;
                }
            }
            return true;
        }
    }
}
