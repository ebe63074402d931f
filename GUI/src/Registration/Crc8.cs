/*
 * Computes an 8-bit checksum by shifting each byte, least significant bit first, through a
 * register that starts at zero; the string overload turns each character into one byte before
 * that.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GUI.Registration
{
    public class Crc8
    {
        const byte PolyFull = 0x8C;

        static byte Crcnifull(byte dato, byte crcbyte)
        {
            for (int contabit = 0; contabit < 8; contabit++)
            {
                // Each data bit enters at bit 7 as the low bit leaves; PolyFull is XORed in only
                // when that leaving bit was 1.
                int verifdato = crcbyte & 1;
                crcbyte >>= 1;
                if ((dato & 1) > 0)
                    crcbyte |= 128;
                if (verifdato > 0)
                    crcbyte ^= PolyFull;
                dato >>= 1;
            }
            return crcbyte;
        }

        static byte[] ToByteArray(string sbin)
        {
            List<byte> data = new List<byte>();
            for (int i = 0, j = sbin.Length; i < j; i++) // ascii
                data.Add(Convert.ToByte(sbin[i]));
            return data.ToArray();
        }

        public static byte Checksum(byte[] bytes, int? length = null)
        {
            // A length past the array's end throws IndexOutOfRangeException.
            if (length == null)
                length = bytes.Length;
            byte checksum = 0;
            
            for (int i=0; i<length; i++)
            {
                checksum = Crcnifull(bytes[i], checksum);
            }
            return checksum;
        }

        public static byte Checksum(string asciiString)
        {
            return Checksum(ToByteArray(asciiString));
        }


    }
}
