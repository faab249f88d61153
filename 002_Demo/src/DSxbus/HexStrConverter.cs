/*
 * Converts between hex text and byte arrays. strToToHexByte parses digit pairs into bytes.
 * byteToHexStr and nByteToHexStr write bytes back as uppercase pairs, each followed by a space.
 */
using System;

using System.Management;

using System.Security;

namespace DSxbus
{
    internal class HexStrConverter
    {
        // 一个字符串转化为16进制byte测试程序，只熟悉函数用（可以使用内存拷贝代替循环读转换，可拆封成3个模块：字符串拆分成单个字符，存储到容器中；字符转16进制模块；不处理刚才的字符）
        public static byte[] strToToHexByte(string hexString)
        {
            // Only plain spaces are removed. Tabs or line breaks reach Convert.ToByte, which then
            // throws a FormatException.
            hexString = hexString.Replace(" ", "");
            if ((hexString.Length % 2) != 0)
                hexString = hexString.Insert(hexString.Length - 1, "0");

            // An odd count of digits gets a 0 before its last digit, so "AA B" gives AA 0B; an
            // empty input returns an empty array.
            byte[] returnBytes = new byte[hexString.Length / 2];

            for (int i = 0; i < returnBytes.Length; i++)
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);

            return returnBytes;
        }

        // byte数组转16进制字符串
        public static string byteToHexStr(byte[] bytes)
        {
            string returnStr = "";
            if (bytes != null)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    // Each byte becomes two uppercase digits plus a space, so {0x0A, 0xFF} gives
                    // "0A FF " with a trailing space. A null array gives an empty string.
                    returnStr += bytes[i].ToString("X2") + " ";
                }
            }
            return returnStr;

        }

        public static string nByteToHexStr(byte[] bytes, int LEN)
        {
            string returnStr = "";
            if (bytes != null)
            {
                // LEN counts bytes from the start. A LEN above bytes.Length throws
                // IndexOutOfRangeException, and a LEN of zero or less gives an empty string.
                for (int i = 0; i < LEN; i++)
                {
                    returnStr += bytes[i].ToString("X2") + " ";
                }
            }
            return returnStr;

        }
    }
}
