/*
 * Declares two parameterless lifecycle events, AppReady and AppClosed, for implementers to raise.
 */
using RemotelyOS7.Core;
using System;

namespace RemotelyOS.Basic
{
    public interface IRemotelyOSLife
    {
        event EventHandler AppReady;
        event EventHandler AppClosed;
    }
}
