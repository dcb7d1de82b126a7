/*
 * Pairs a status flag with an Exception as one value describing a backup run.
 */
using System;

namespace syrotor.Cs
{
    public struct BackUpRunning
    {
        public bool status;
        public Exception e;
    }
}
