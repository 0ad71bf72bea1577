using UnityEngine;

namespace Cat
{
    //Collection of useful math functions
    public class Math
    {
        //Round to nearest rule should be consistent between client and server. https://en.wikipedia.org/wiki/Rounding#Round_half_up
        public static int Round(float v)
        {

            return v >= 0.0f ? (int)(v + 0.5f) : (int)(v - 0.5f);
        }

        //Round to nearest unit of precision
        public static int Round(float v, int precision)
        {
            //Divide - Round - Multiply
            return Round(v / (float)precision) * precision;
        }

        //Return absolute value of int
        public static int Abs(int v)
        {
            if (v < 0) return -v;
            return v;
        }
    }
}
