/*
 * Reads and writes single bits in a wrapped byte array, numbering bits from the least significant
 * bit of byte 0 upward, and renders the first 168 bits as a string of '0' and '1' characters.
 */
namespace talnerex.SPS.WebUI.Components.Controls
{
    public class BitExt
    {
        public byte[] byteArr;
        public int shift = 0;
        public BitExt(byte[] byteArray)
        {
            byteArr = byteArray;
        }
        public byte SetBit(int bit, bool val)
        {
            if (byteArr == null) return 0;
            // Bit 10 gives index 1 and shift 2, so mask 0x04 is set or cleared in byte 1, and the
            // new byte value is returned.
            int indx = bit / 8;
            int shift = bit % 8;
            byte mask = (byte)(1 << shift);
            if (val) return (byteArr[indx] = (byte)(byteArr[indx] | mask));
            else return (byteArr[indx] = (byte)(byteArr[indx] & (~mask)));
        }

        public string GetQueryString
        {
            get
            {
                string s = "";
                // The 168 positions need an array of at least 21 bytes; with no array every
                // position reads '0'.
                for (int i = 0; i <= 167; i++) s += GetBit(i);
                return s;
            }
        }

        public string GetBit(int bit)
        {
            if (byteArr == null) return "0";
            int indx = bit / 8;
            int shift = bit % 8;
            return ((byteArr[indx] & (byte)(1 << shift)) == 0) ? "0" : "1";
        }
       
	}
}
