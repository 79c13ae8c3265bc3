/*
 * Contract that passes a list of command-line arguments to an app and returns a bool.
 */
using System.Collections.Generic;

namespace Fennovan.JalsaVel.Controls
{
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }
}
