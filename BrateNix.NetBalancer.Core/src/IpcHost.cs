/*
 * Publishes the service's IpcLink on a local IPC channel so that client processes can reach it.
 * Register runs in the service before any client connects, and GetAuthorizedGroup supplies the
 * group allowed to connect, which the client's channel setup reuses.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Security.Principal;

/// <summary>
/// Avaliable on localhost only
/// </summary>
public static class IpcHost
{
    public static void Register ()
    {
        Hashtable props = new Hashtable ();

        props[ "name" ] = "NetBalancerIpc";
        props[ "portName" ] = "NetBalancer";
        props[ "typeFilterLevel" ] = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;
        props[ "authorizedGroup" ] = GetAuthorizedGroup();
        props[ "exclusiveAddressUse" ] = false;

        var ipcSP = new System.Runtime.Remoting.Channels.BinaryServerFormatterSinkProvider();
        ipcSP.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;

        var bcfsp = new System.Runtime.Remoting.Channels.BinaryClientFormatterSinkProvider();
        var c = new IpcChannel(props, bcfsp, ipcSP);

        ChannelServices.RegisterChannel( c, Type.GetType("Mono.Runtime") == null );

        // In Singleton mode a single IpcLink instance answers every client, so its cached
        // controller and counter are shared.
        RemotingConfiguration.RegisterWellKnownServiceType(typeof(IpcLink),
                                                           "IPCLink",
                                                           WellKnownObjectMode.Singleton);
    }

    public static string GetAuthorizedGroup()
    {
        SecurityIdentifier sid = new SecurityIdentifier ( WellKnownSidType.WorldSid, null );

        // Translates the well-known world SID into its local account name, which can differ by
        // system language; the literal "Everyone" is used when the result is not an NTAccount.
        if ( sid.Translate ( typeof ( NTAccount ) ) is NTAccount ntAccount )
            return ntAccount.Value;

        return "Everyone";
    }
}
