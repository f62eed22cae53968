using System.ServiceProcess;
using Service = PMPAgentServiceProject.AgentService;

namespace ONPREMKMPAGENT
{
    static class AgentService
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // ServiceBase.Run blocks until the service stops.
            ServiceBase.Run(new ServiceBase[] { new Service() });
        }
    }
}
