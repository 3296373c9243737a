/*
 * A sealed exception that adds no message, data or behaviour of its own.
 */
using System;

public sealed class CorruptedSaveException : Exception
{
    public CorruptedSaveException()
    {

    }
}
