/*
 * Exposes fixed build values: BuildAt comes from a hard-coded tick count, and TimeStampedBy from a
 * literal string.
 */
using System;

namespace ZenviNia
{
	public static class Timestamp
	{
		public static DateTime BuildAt
		{
			get
			{
				return new DateTime(638848272307534854L);
			}
		}

		public static string TimeStampedBy
		{
			get
			{
				return "9/23/2025 7:57 PM";
			}
		}
	}
}
