// Stand-in for the host program's log (Evritor.CommonServices): each message is written to standard output.
using System;

namespace Evritor.CommonServices
{
    public static class LogManager
    {
        public static void WriteMessage(String message)
        {
            Console.WriteLine(message);
        }
    }
}
