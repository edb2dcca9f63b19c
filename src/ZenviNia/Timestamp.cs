/*
 * Holds a fixed build time as a DateTime tick count and the path of the stamping tool.
 */
using System;

namespace ZenviNia {
    public static class Timestamp {
        public static DateTime BuildAt => new DateTime(638848272307534854L);

        public static string TimeStampedBy => "V:\\Programs\\Rhino\\rhino5plugins\\ggTimestamp.exe";
    }
}
