/*
 * Contract through which an app receives command-line arguments signalled from outside.
 */
using System.Collections.Generic;

namespace Microsoft.Shell {
    public interface ISingleInstanceApp {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }
}
