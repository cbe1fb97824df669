/*
 * A delegate type for handlers that receive a source object and plain EventArgs.
 */
using System;

namespace talnerex.SPS.DataLayer.Command
{
    public delegate void ScalarQueryEventHandler(object source, EventArgs args);
}
