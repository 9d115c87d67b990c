/*
 * Entry point: constructs the one service, whose constructor takes the mutex and mapping, then
 * blocks in ServiceBase.Run until it stops.
 */
using System.Security.Principal;
using System.ServiceProcess;

namespace Sony.SDScanUtility
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        static void Main()
        {

            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new SDScanUtilityService()
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
