/*
 * Declares a controller that exposes a name and a command analyzer.
 */
using RemotelyOS7.Core;
using System;

namespace RemotelyOS.Basic
{

    public interface IRemotelyOSCommandController : IController
    {
        String Name { get; }

        CommandAnalyzer CommandAnalyzer { get; }
    }
}
