using System;
using System.ServiceProcess;
using BrateNix.NetBalancer.Core.Utils;

/// <summary>
/// The Windows service "NetBalancerService": balancing starts with it and its clients reach it over
/// IPC (the tools through IpcLink, the desk band through DeskLink).
/// </summary>
public class NetBalancerService : ServiceBase
{
    public NetBalancerService()
    {
        ServiceName = AppConstants.ServiceName;
        CanStop = true;
        CanShutdown = true;
    }

    public static void Main()
    {
        Run(new NetBalancerService());
    }

    protected override void OnStart(string[] args)
    {
        AdaptersManager.InitBalancing();
        IpcHost.Register();
        DeskLinkServer.RegisterServer();
    }

    protected override void OnStop()
    {
        AdaptersManager.StopBalancingForExit();
        AdaptersManager.SaveSettings();
        CoreSettings.SaveSettings();
    }

    protected override void OnShutdown()
    {
        OnStop();
    }
}
