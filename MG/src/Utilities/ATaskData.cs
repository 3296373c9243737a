/*
 * Abstract, serializable base for the payload that each queued task carries to its executor.
 */
using System;

namespace Utilities
{
    [Serializable]
    public abstract class ATaskData {}
}
