/*
 * Exception type for reporting licensing errors with a message.
 */
using System;

internal class LicenseException : Exception
{
	public LicenseException(String msg)
      : base(msg)
	{
	}
}
