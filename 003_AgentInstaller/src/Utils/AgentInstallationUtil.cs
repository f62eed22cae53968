namespace AgentInstaller.Utils
{
    /// <summary>
    /// The numbers match the Windows service start types, so keep them unchanged.
    /// </summary>
    public enum ServiceBootFlag
    {
        Start = 0,
        SystemStart = 1,
        AutoStart = 2,
        DemandStart = 3,
        Disabled = 4
    }

    /// <summary>
    /// The numbers match the Windows service error-control levels.
    /// </summary>
    public enum ServiceError
    {
        Ignore = 0,
        Normal = 1,
        Severe = 2,
        Critical = 3
    }
}
