/*
 * Reads the first 2048 bytes of the assembly's file, takes a 32-bit count of seconds since 1970
 * UTC from its header, and returns that moment in the given time zone, or in local time when the
 * zone is null.
 */
using System;
using System.IO;
using System.Reflection;

public static class AssemblyBuildTimeExtensions
{
	public static DateTime GetBuildDate(this Assembly assembly, TimeZoneInfo target)
	{
		string location = assembly.Location;
		byte[] buffer = new byte[2048];
		FileStream fileStream = new FileStream(location, FileMode.Open, FileAccess.Read);
		try
		{
			fileStream.Read(buffer, 0, 2048);
		}
		finally
		{
			if (fileStream != null)
			{
				((IDisposable)fileStream).Dispose();
			}
		}
		// The int at byte 60 is an offset, and the timestamp sits 8 bytes past it. BitConverter
		// throws when that offset is negative or above 2036, since the read would pass the
		// 2048-byte buffer.
		int headerOffset = BitConverter.ToInt32(buffer, 60);
		int secondsSinceEpoch = BitConverter.ToInt32(buffer, headerOffset + 8);
		DateTime linkTimeUtc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds((double)secondsSinceEpoch);
		TimeZoneInfo timeZoneInfo = target;
		if (target == null)
		{
			timeZoneInfo = TimeZoneInfo.Local;
		}
		return TimeZoneInfo.ConvertTimeFromUtc(linkTimeUtc, timeZoneInfo);
	}
}
