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
            Service service = new Service ();
            // ServiceBase.Run blocks until the service stops; the instance passed here is the one
            // that runs.
            ServiceBase.Run(new ServiceBase[] { new Service() });
        }
    }
}
