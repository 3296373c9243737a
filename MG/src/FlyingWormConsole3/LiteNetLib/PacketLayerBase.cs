/*
 * Exception types for rejected packets; TooBigPacketException derives from InvalidPacketException,
 * so a handler catching InvalidPacketException also receives the too-big case.
 */
using System;

namespace FlyingWormConsole3.LiteNetLib
{
    public class InvalidPacketException : ArgumentException
    {
        public InvalidPacketException(string message) : base(message)
        {
        }
    }

    public class TooBigPacketException : InvalidPacketException
    {
        public TooBigPacketException(string message) : base(message)
        {
        }
    }
}
