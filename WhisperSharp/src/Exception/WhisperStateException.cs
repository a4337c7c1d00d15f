/*
 * This type is internal, so code outside the assembly can only catch it as WhisperException; the
 * constructors just forward to the base.
 */
using System;

namespace WhisperSharp.Exception;

internal class WhisperStateException : WhisperException
{
    public WhisperStateException() { }
    public WhisperStateException(string message) : base(message) { }
    public WhisperStateException(string message, System.Exception innerException) : base(message, innerException) { }
}
