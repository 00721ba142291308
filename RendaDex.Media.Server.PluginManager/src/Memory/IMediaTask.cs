/*
 * A named media task with an id, started with the shared PluginCore and stopped later.
 */
using System;
using RendaDex.Media.Server.PluginManager.Utilities;

namespace RendaDex.Media.Server.PluginManager.Memory
{
    public interface IMediaTask
    {
        string TaskId { get; set; }
        string Name { get; set; }

        void Start(PluginCore core);

        void Stop();
    }
}
