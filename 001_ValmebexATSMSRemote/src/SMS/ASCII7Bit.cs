/*
 * Translates text to and from character codes through one table that the constructor builds,
 * mapping each supported char to a short. Codes below 0x80 stand for one byte, and larger codes
 * stand for two bytes led by the 0x1B extension byte. EncodeBytes looks chars up by key.
 * DecodeBytes splits a byte stream into one- or two-byte codes, and DecodeByte then searches the
 * table by value to get each char back. The remaining methods expose the table's keys or fixed
 * letter and digit lists.
 */
namespace Valmebex.ATSMS.Remote.SMS
{
    using System;
    using System.Collections.Generic;

    public class ASCII7Bit
    {
        /// <summary>
        /// Keys must be unique, so adding a char that is already present throws ArgumentException
        /// while the object is being built.
        /// </summary>
        private Dictionary<char, short> m_Ascii7Bit = new Dictionary<char, short>();
        /// <summary>
        /// DecodeBytes treats this byte as the start of a two-byte code; it matches the high byte
        /// of every two-byte value in the table.
        /// </summary>
        private byte m_Extension = 0x1b;

        public ASCII7Bit()
        {
            this.m_Ascii7Bit.Add('@', 0);
            this.m_Ascii7Bit.Add('£', 1);
            this.m_Ascii7Bit.Add('$', 2);
            this.m_Ascii7Bit.Add('¥', 3);
            this.m_Ascii7Bit.Add('è', 4);
            this.m_Ascii7Bit.Add('é', 5);
            this.m_Ascii7Bit.Add('ù', 6);
            this.m_Ascii7Bit.Add('ì', 7);
            this.m_Ascii7Bit.Add('ò', 8);
            this.m_Ascii7Bit.Add('Ç', 9);
            this.m_Ascii7Bit.Add('\n', 10);
            this.m_Ascii7Bit.Add('Ø', 11);
            this.m_Ascii7Bit.Add('ø', 12);
            this.m_Ascii7Bit.Add('\r', 13);
            this.m_Ascii7Bit.Add('Å', 14);
            this.m_Ascii7Bit.Add('å', 15);
            this.m_Ascii7Bit.Add('Δ', 0x10);
            this.m_Ascii7Bit.Add('_', 0x11);
            this.m_Ascii7Bit.Add('Φ', 0x12);
            this.m_Ascii7Bit.Add('Γ', 0x13);
            this.m_Ascii7Bit.Add('Λ', 20);
            this.m_Ascii7Bit.Add('Ω', 0x15);
            this.m_Ascii7Bit.Add('Π', 0x16);
            this.m_Ascii7Bit.Add('Ψ', 0x17);
            this.m_Ascii7Bit.Add('Σ', 0x18);
            this.m_Ascii7Bit.Add('Θ', 0x19);
            this.m_Ascii7Bit.Add('Ξ', 0x1a);
            // DecodeBytes reads a 0x1B byte as the start of a two-byte pair, so this character
            // goes out as the escape twice.
            this.m_Ascii7Bit.Add('»', 0x1b1b);
            // The decimal values from here to 6976 lie in 0x1B00–0x1BFF (6922 is 0x1B0A), so, like
            // the hex entries around them, they encode as 0x1B followed by one more byte.
            this.m_Ascii7Bit.Add('\f', 6922);
            this.m_Ascii7Bit.Add('^', 6932);
            this.m_Ascii7Bit.Add('{', 6952);
            this.m_Ascii7Bit.Add('}', 6953);
            this.m_Ascii7Bit.Add('\\', 6959);
            this.m_Ascii7Bit.Add('[', 6972);
            this.m_Ascii7Bit.Add('~', 6973);
            this.m_Ascii7Bit.Add(']', 6974);
            this.m_Ascii7Bit.Add('|', 6976);
            this.m_Ascii7Bit.Add('€', 0x1b65);
            this.m_Ascii7Bit.Add('Æ', 0x1c);
            this.m_Ascii7Bit.Add('æ', 0x1d);
            this.m_Ascii7Bit.Add('ß', 30);
            this.m_Ascii7Bit.Add('É', 0x1f);
            this.m_Ascii7Bit.Add(' ', 0x20);
            this.m_Ascii7Bit.Add('!', 0x21);
            this.m_Ascii7Bit.Add('"', 0x22);
            this.m_Ascii7Bit.Add('#', 0x23);
            this.m_Ascii7Bit.Add('•', 0x24);
            this.m_Ascii7Bit.Add('%', 0x25);
            this.m_Ascii7Bit.Add('&', 0x26);
            this.m_Ascii7Bit.Add('\'', 0x27);
            this.m_Ascii7Bit.Add('(', 40);
            this.m_Ascii7Bit.Add(')', 0x29);
            this.m_Ascii7Bit.Add('*', 0x2a);
            this.m_Ascii7Bit.Add('+', 0x2b);
            this.m_Ascii7Bit.Add(',', 0x2c);
            this.m_Ascii7Bit.Add('-', 0x2d);
            this.m_Ascii7Bit.Add('.', 0x2e);
            this.m_Ascii7Bit.Add('/', 0x2f);
            this.m_Ascii7Bit.Add('0', 0x30);
            this.m_Ascii7Bit.Add('1', 0x31);
            this.m_Ascii7Bit.Add('2', 50);
            this.m_Ascii7Bit.Add('3', 0x33);
            this.m_Ascii7Bit.Add('4', 0x34);
            this.m_Ascii7Bit.Add('5', 0x35);
            this.m_Ascii7Bit.Add('6', 0x36);
            this.m_Ascii7Bit.Add('7', 0x37);
            this.m_Ascii7Bit.Add('8', 0x38);
            this.m_Ascii7Bit.Add('9', 0x39);
            this.m_Ascii7Bit.Add(':', 0x3a);
            this.m_Ascii7Bit.Add(';', 0x3b);
            this.m_Ascii7Bit.Add('<', 60);
            this.m_Ascii7Bit.Add('=', 0x3d);
            this.m_Ascii7Bit.Add('>', 0x3e);
            this.m_Ascii7Bit.Add('?', 0x3f);
            this.m_Ascii7Bit.Add('¡', 0x40);
            this.m_Ascii7Bit.Add('A', 0x41);
            this.m_Ascii7Bit.Add('B', 0x42);
            this.m_Ascii7Bit.Add('C', 0x43);
            this.m_Ascii7Bit.Add('D', 0x44);
            this.m_Ascii7Bit.Add('E', 0x45);
            this.m_Ascii7Bit.Add('F', 70);
            this.m_Ascii7Bit.Add('G', 0x47);
            this.m_Ascii7Bit.Add('H', 0x48);
            this.m_Ascii7Bit.Add('I', 0x49);
            this.m_Ascii7Bit.Add('J', 0x4a);
            this.m_Ascii7Bit.Add('K', 0x4b);
            this.m_Ascii7Bit.Add('L', 0x4c);
            this.m_Ascii7Bit.Add('M', 0x4d);
            this.m_Ascii7Bit.Add('N', 0x4e);
            this.m_Ascii7Bit.Add('O', 0x4f);
            this.m_Ascii7Bit.Add('P', 80);
            this.m_Ascii7Bit.Add('Q', 0x51);
            this.m_Ascii7Bit.Add('R', 0x52);
            this.m_Ascii7Bit.Add('S', 0x53);
            this.m_Ascii7Bit.Add('T', 0x54);
            this.m_Ascii7Bit.Add('U', 0x55);
            this.m_Ascii7Bit.Add('V', 0x56);
            this.m_Ascii7Bit.Add('W', 0x57);
            this.m_Ascii7Bit.Add('X', 0x58);
            this.m_Ascii7Bit.Add('Y', 0x59);
            this.m_Ascii7Bit.Add('Z', 90);
            this.m_Ascii7Bit.Add('Ä', 0x5b);
            this.m_Ascii7Bit.Add('Ö', 0x5c);
            this.m_Ascii7Bit.Add('Ñ', 0x5d);
            this.m_Ascii7Bit.Add('Ü', 0x5e);
            this.m_Ascii7Bit.Add('§', 0x5f);
            this.m_Ascii7Bit.Add('¿', 0x60);
            this.m_Ascii7Bit.Add('a', 0x61);
            this.m_Ascii7Bit.Add('b', 0x62);
            this.m_Ascii7Bit.Add('c', 0x63);
            this.m_Ascii7Bit.Add('d', 100);
            this.m_Ascii7Bit.Add('e', 0x65);
            this.m_Ascii7Bit.Add('f', 0x66);
            this.m_Ascii7Bit.Add('g', 0x67);
            this.m_Ascii7Bit.Add('h', 0x68);
            this.m_Ascii7Bit.Add('i', 0x69);
            this.m_Ascii7Bit.Add('j', 0x6a);
            this.m_Ascii7Bit.Add('k', 0x6b);
            this.m_Ascii7Bit.Add('l', 0x6c);
            this.m_Ascii7Bit.Add('m', 0x6d);
            this.m_Ascii7Bit.Add('n', 110);
            this.m_Ascii7Bit.Add('o', 0x6f);
            this.m_Ascii7Bit.Add('p', 0x70);
            this.m_Ascii7Bit.Add('q', 0x71);
            this.m_Ascii7Bit.Add('r', 0x72);
            this.m_Ascii7Bit.Add('s', 0x73);
            this.m_Ascii7Bit.Add('t', 0x74);
            this.m_Ascii7Bit.Add('u', 0x75);
            this.m_Ascii7Bit.Add('v', 0x76);
            this.m_Ascii7Bit.Add('w', 0x77);
            this.m_Ascii7Bit.Add('x', 120);
            this.m_Ascii7Bit.Add('y', 0x79);
            this.m_Ascii7Bit.Add('z', 0x7a);
            this.m_Ascii7Bit.Add('ä', 0x7b);
            this.m_Ascii7Bit.Add('ö', 0x7c);
            this.m_Ascii7Bit.Add('ñ', 0x7d);
            this.m_Ascii7Bit.Add('ü', 0x7e);
            this.m_Ascii7Bit.Add('à', 0x7f);
        }

        /// <summary>
        /// Emits one byte for a code below 0x80, and otherwise two bytes with the high byte first,
        /// so '€' (0x1B65) becomes 0x1B, 0x65. A char that is not in the table throws, which
        /// IsAvailable can check in advance. An empty string gives an empty array. Encode7BitData
        /// uses the array length as its code count, so a two-byte char counts twice.
        /// </summary>
        public byte[] EncodeBytes(string eightBitString)
        {
            List<byte> bytes = new List<byte>();
            foreach (char ch in eightBitString.ToCharArray())
            {
                if (this.m_Ascii7Bit.ContainsKey(ch))
                {
                    if (this.m_Ascii7Bit[ch] < 0x80)
                    {
                        bytes.Add((byte)this.m_Ascii7Bit[ch]);
                        continue;
                    }
                    bytes.Add((byte)((this.m_Ascii7Bit[ch] & 0xff00) >> 8));
                    bytes.Add((byte)(this.m_Ascii7Bit[ch] & 0xff));
                    continue;
                }
                throw new Exception("Isn't supported by 7 bit character set!");
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// A single byte is used as is, and two bytes are joined high first into one short, so
        /// 0x1B, 0x65 gives 0x1B65. The lookup is a linear search by value: ContainsValue runs
        /// first, then the key loop. A code with no entry returns '©' instead of throwing.
        /// </summary>
        private char DecodeByte(params byte[] a_bytes)
        {
            char c = '©';
            short b = (a_bytes.Length == 1) ? ((short)a_bytes[0]) : ((short)((a_bytes[0] << 8) | a_bytes[1]));
            if (this.m_Ascii7Bit.ContainsValue(b))
            {
                foreach (char ch2 in this.m_Ascii7Bit.Keys)
                {
                    if (this.m_Ascii7Bit[ch2] == b)
                    {
                        c = ch2;
                        break;
                    }
                }
            }
            return c;
        }

        /// <summary>
        /// Each 0x1B byte consumes itself and the next byte as one code, and the loop's own
        /// increment then steps past both; any other byte decodes alone. A 0x1B as the very last
        /// byte reads past the end and throws IndexOutOfRangeException. Empty input returns an
        /// empty string.
        /// </summary>
        public string DecodeBytes(byte[] bytes)
        {
            string str = "";
            for (int i = 0; i < bytes.Length; i++)
            {
                if (bytes[i] == this.m_Extension)
                {
                    // The array initializer runs left to right, so the first element is bytes[i]
                    // before the increment and the second is the byte after it.
                    str = str + this.DecodeByte(new byte[] { bytes[i++], bytes[i] }).ToString();
                }
                else
                {
                    str = str + this.DecodeByte(new byte[] { bytes[i] }).ToString();
                }
            }
            return str;
        }

        /// <summary>
        /// Returns a new array of the keys, so changing it leaves the table untouched; the order is
        /// whatever the dictionary enumerates.
        /// </summary>
        public char[] GetAvailableCharacters()
        {
            char[] keys = new char[this.m_Ascii7Bit.Keys.Count];
            m_Ascii7Bit.Keys.CopyTo(keys, 0);
            return keys;
        }

        /// <summary>
        /// These fixed rows do not depend on the table, although every letter in them is also a
        /// table key.
        /// </summary>
        public char[] GetQwertyLetters(bool upperCase)
        {
            if (upperCase)
            {
                return "QWERTYUIOPASDFGHJKLZXCVBNM".ToCharArray();
            }
            return "qwertyuiopasdfghjklzxcvbnm".ToCharArray();
        }

        public char[] GetQwertyNumbers()
        {
            return "1234567890".ToCharArray();
        }

        /// <summary>
        /// True exactly when EncodeBytes would accept this char instead of throwing.
        /// </summary>
        public bool IsAvailable(char character)
        {
            return m_Ascii7Bit.ContainsKey(character);
        }
    }
}
