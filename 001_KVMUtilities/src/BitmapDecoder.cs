using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace KVM.Utilities
{
    /// <summary>
    /// Turns pixels of a screen bitmap back into bytes, two bytes per pixel, read lazily as the
    /// sequence is enumerated.
    /// </summary>
    public class BitmapDecoder : IEnumerable<byte>
    {
        readonly Bitmap _bitmap;

        public BitmapDecoder(Bitmap bm)
        {
            _bitmap = bm;
        }

        public IEnumerator<byte> GetEnumerator()
        {
            int nodatacount = 0;

            // Rows run bottom to top, from Height-21 down to row 11. Columns run 36 to 835, so
            // bands at the edges are never read.
            for (int i = _bitmap.Height - 21; i > 10; i--)
            {
                for (int j = 36; j < 836; j++)//Pic-Width = 836
                {
                    Color px = _bitmap.GetPixel(j, i);
                    Byte unchangedR = px.R;

                    Byte R = px.G;
                    Byte B = px.B;


                    // The count is total, not consecutive: the tenth pure-grey pixel anywhere ends
                    // decoding, and that pixel's bytes are still yielded.
                    if (unchangedR == 128 && R == 128 && B == 128) //Endof datablockcount
                        nodatacount++;

                    // Packs the pixel as RGB565: top 5 bits of red, 6 of green, 5 of blue. Grey
                    // (128,128,128) gives 0x8000|0x0400|0x0010 = 0x8410.
                    ushort u16 = (ushort)((unchangedR & 0xF8) << 8); //RGB565
                    ushort u17 = (ushort)((R & 0xFC) << 3);
                    ushort u18 = (ushort)((B & 0xF8) >> 3);

                    ushort u19 = (ushort)(u16 | u17 | u18);

                    // High byte first, so 0x8410 yields 0x84 then 0x10.
                    byte i16 = (byte)(u19 >> 8);
                    byte wordl = (byte)(u19 & 0xff);
                    yield return i16;
                    yield return wordl;

                    if (nodatacount == 10)
                    {
                        break;
                    }
                }
                if (nodatacount == 10)
                    break;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
