/*
 * Represents a display aspect ratio as an integer pair and picks, from a fixed table, the entry
 * whose ratio is closest to a given pixel width over line count. Ratio returns 0 when the
 * denominator is zero, and Name formats the pair as "N:D", which ToString reuses.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CORIOmaster.Core.Helpers
{
    public class AspectHelper
    {
        public int Numerator { get; set; }
        public int Denominator { get; set; }
        public string Name { get { return string.Format("{0}:{1}", Numerator, Denominator); } }

        public double Ratio
        {
            get
            {
                if(Denominator != 0)
                {
                    return (double)Numerator / Denominator;
                }
                return 0;
            }
        }

        public static List<AspectHelper> SupportedAspects = new List<AspectHelper>() { new AspectHelper(1,1), new AspectHelper(4, 3), new AspectHelper(5, 3), new AspectHelper(5, 4), new AspectHelper(16, 6), new AspectHelper(16, 9), new AspectHelper(16, 10), new AspectHelper(64, 27), new AspectHelper(256, 135) };


        public AspectHelper(int numerator, int denominator)
        {
            Numerator = numerator;
            Denominator = denominator;
        }

        public override string ToString()
        {
            return Name;
        }

        public static AspectHelper FindNearestAspect(double horizontalPixels, double veritcalLines)
        {
            var aspect = horizontalPixels / veritcalLines;
            // Ties keep table order because OrderBy is stable; for example, 1920 by 1080 gives
            // 1.777…, which matches 16:9 exactly.
            return SupportedAspects.OrderBy(a => Math.Abs(a.Ratio - aspect)).First();
        }

    }
}
