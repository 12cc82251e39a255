using System;
using System.Runtime.Serialization;

/// <summary>
/// A generic exception.
/// </summary>
public class StorageException : Exception
{
    /// <summary>
    /// Creates an exception from serialized data.
    /// </summary>
    public StorageException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base( serializationInfo, streamingContext ) { }

    /// <summary>
    /// Creates an exception with a message and an inner exception.
    /// </summary>
    public StorageException( string message, Exception exception ) : base( message, exception ) { }

    /// <summary>
    /// Creates an exception with a message.
    /// </summary>
    public StorageException( string message ) : base( message ) { }

    /// <summary>
    /// Creates a generic exception.
    /// </summary>
    public StorageException( ) { }
}
