using System.Runtime.InteropServices;

/// <summary>
/// Opens and closes connections to a remote resource (such as \\server\IPC$) with given
/// credentials, through NetUseAdd and NetUseDel of the Windows network API.
/// </summary>
public class UNCAccess
{
    private const uint USE_WILDCARD = 0xFFFFFFFF;
    private const uint USE_LOTS_OF_FORCE = 2;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct USE_INFO_2
    {
        public string ui2_local;
        public string ui2_remote;
        public string ui2_password;
        public uint ui2_status;
        public uint ui2_asg_type;
        public uint ui2_refcount;
        public uint ui2_usecount;
        public string ui2_username;
        public string ui2_domainname;
    }

    [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
    private static extern int NetUseAdd(string uncServerName, uint level, ref USE_INFO_2 buf, out uint parmError);

    [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
    private static extern int NetUseDel(string uncServerName, string useName, uint forceCond);

    /// <summary>The status code of the last failed call, 0 after a success.</summary>
    public int LastError { get; private set; }

    public bool login(string remoteUNC, string userName, string domain, string password)
    {
        USE_INFO_2 useInfo = new USE_INFO_2
        {
            ui2_remote = remoteUNC,
            ui2_username = userName,
            ui2_domainname = domain,
            ui2_password = password,
            ui2_asg_type = USE_WILDCARD,
            ui2_usecount = 1
        };
        uint parmError;
        LastError = NetUseAdd(null, 2, ref useInfo, out parmError);
        return LastError == 0;
    }

    public bool NetUseDelete(string remoteUNC)
    {
        LastError = NetUseDel(null, remoteUNC, USE_LOTS_OF_FORCE);
        return LastError == 0;
    }
}
