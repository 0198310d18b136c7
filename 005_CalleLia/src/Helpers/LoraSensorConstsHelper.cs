/*
 * Checks a double against a probe configuration tuple and converts it to a byte. The value is
 * rounded to the tuple's decimal places and compared with inclusive min and max, then multiplied
 * by koef and rounded. Out-of-range values give the caller's default byte, or an
 * ArgumentOutOfRangeException when no default is given.
 */
namespace CalleLia.Helpers {
    using System;

    public static class LoraSensorConstsHelper {
        public static class ExtPt1000ProbeCfg {
            /// <param name="cfg">Tuple of: koef, min, max, decPlaces (how many decimal places to round to)</param>
            /// <param name="val">Will be also rounded to the requested amount.</param>
            public static bool CheckRange(
                (int koef, double min, double max, int decPlaces) cfg,
                double val
            )
            {
                // Both bounds are inclusive and tested after rounding, e.g. with decPlaces 1 and
                // max 50.0, an input of 50.04 rounds to 50.0 and passes.
                return Math.Round(val, cfg.decPlaces) >= cfg.min && Math.Round(val, cfg.decPlaces) <= cfg.max;
            }

            public static byte ToByte(
                (int koef, double min, double max, int decPlaces) cfg,
                double val,
                byte? defWhenOutOfRange = null
            )
            {
                if(CheckRange(cfg, val)) {
                    // The unrounded value is scaled and rounded, then cast without a check, so max
                    // times koef must stay within 0 to 255; e.g. koef 10 and 12.34 give 123.4,
                    // which becomes 123.
                    return (byte)Math.Round(val * cfg.koef);
                } else if(defWhenOutOfRange != null) {
                    return (byte)defWhenOutOfRange;
                } else {
                    throw new ArgumentOutOfRangeException(@"LoraSensorConstsHelperExtPt1000ProbeCfg.ToByte: out of range (" + ToFriendlyString(cfg, val) + ")");
                }
            }

            private static string ToFriendlyString(
                (int koef, double min, double max, int decPlaces) cfg,
                double val
            )
            {
                return String.Format(@"cfg (koef:{0} min:{1} max:{2} decPlaces:{3}), value: {4}", cfg.koef, cfg.min, cfg.max, cfg.decPlaces, val);
            }
        }
    }
}
