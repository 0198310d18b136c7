/*
 * Decodes a byte payload as UTF-8 for logging, giving "?" for null input or when decoding throws.
 */
using System.Text;

namespace CdbService.Common.Logging;

public static class LogHelper
{
	public static string GetPayloadStrForLog(byte[]? bytes)
	{
		if (bytes == null)
		{
			return "?";
		}

		try
		{
			return Encoding.UTF8.GetString(bytes);
		}
		catch
		{

		}

		return "?";
	}
}
