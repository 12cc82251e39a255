/*
 * Exception type that adds no members of its own; each of its four constructors passes its
 * arguments unchanged to the matching Exception constructor.
 */
using System;
using System.Runtime.Serialization;
namespace BrateNix.Ellipter
{
	public class MachineInfoException : Exception
	{
		public MachineInfoException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public MachineInfoException(string message, Exception innerException) : base(message, innerException)
		{
		}

		public MachineInfoException(string message) : base(message)
		{
		}

		public MachineInfoException()
		{
		}
	}
}
