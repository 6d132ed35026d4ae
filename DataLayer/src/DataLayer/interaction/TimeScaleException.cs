/*
 * Exception type that only passes its message to the base exception.
 */
using System;

namespace DataLayer.interaction
{
    public class TimeScaleException : System.Exception
    {
        public TimeScaleException(string message) : base(message) { }
    }
}
