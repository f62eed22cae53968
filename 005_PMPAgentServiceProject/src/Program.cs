using System.ServiceProcess;

namespace PMPAgentServiceProject
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // Hands control to the Service Control Manager, which calls OnStart and OnStop on this
            // single service.
            ServiceBase.Run(new ServiceBase[]
            {
                new AgentService()
            });
        }
    }
}
