/*
 * Converts one YUV pixel to RGB at construction with the BT.601 limited-range formulas, clamping
 * each channel to 0–255. None of the six values can be set from outside.
 */
using System;

namespace KVM.Utilities
{
    public class Yuv2Rgb
    {
        public int R { get; private set; }
        public int G { get; private set; }
        public int B { get; private set; }

        public int Y { get; private set; }
        public int U { get; private set; }
        public int V { get; private set; }

        public Yuv2Rgb(int y, int u, int v)
        {
            Y = y;
            U = u;
            V = v;

            Convert();
        }

        private void Convert()
        {
            // The int cast truncates toward zero: Y=235, U=V=128 gives 1.164×219 = 254.9, so each
            // channel is 254.
            this.R = (int)(1.164 * (Y - 16) + 1.596 * (V - 128));
            this.G = (int)(1.164 * (Y - 16) - 0.813 * (V - 128) - 0.391 * (U - 128));
            this.B = (int)(1.164 * (Y - 16) + 2.018 * (U - 128));

            this.R = prepareRGBValue(this.R);
            this.G = prepareRGBValue(this.G);
            this.B = prepareRGBValue(this.B);
        }

        private int prepareRGBValue(int val)
        {
            // Y=0, U=V=128 gives -18 for each channel, which is clamped to 0.
            if (val < 0)
                return 0;

            if (val > 255)
                return 255;

            return val;
        }
    }
}
