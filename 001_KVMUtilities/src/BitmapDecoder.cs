/*
 * Decodes bytes lazily from a bitmap's pixels. Each pixel in a fixed region becomes one RGB565
 * value, yielded as two bytes. Decoding stops after the tenth pure-grey (128,128,128) pixel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace KVM.Utilities
{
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

            // Rows run bottom-up from Height-21 to row 11, so a bitmap 31 rows tall or less yields
            // nothing.
            for (int i = _bitmap.Height - 21; i > 10; i--)
            {
                for (int j = 36; j < 836; j++)//Pic-Width = 836
                {
                    Color px = _bitmap.GetPixel(j, i);
                    Byte red = px.R;

                    Byte green = px.G;
                    Byte blue = px.B;


                    // Grey pixels are counted over the whole scan, not only when they are
                    // consecutive.
                    if (red == 128 && green == 128 && blue == 128) //Endof datablockcount
                        nodatacount++;

                    // The top 5/6/5 bits are kept, high byte first: (255,128,16) gives
                    // 0xF800|0x0400|0x0002 = 0xFC02, which is yielded as 0xFC, 0x02.
                    ushort red5 = (ushort)((red & 0xF8) << 8); //RGB565
                    ushort green6 = (ushort)((green & 0xFC) << 3);
                    ushort blue5 = (ushort)((blue & 0xF8) >> 3);

                    ushort rgb565 = (ushort)(red5 | green6 | blue5);

                    byte highByte = (byte)(rgb565 >> 8);
                    byte lowByte = (byte)(rgb565 & 0xff);
                    yield return highByte;
                    yield return lowByte;

                    // This check runs after the yield, so the tenth grey pixel's bytes (0x84,
                    // 0x10) are still emitted.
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
