/*
 * Registers a Windows service with the .NET installer framework. The constructor builds a service
 * installer and a service process installer, configures them, and adds both to this installer's
 * Installers collection. The service starts automatically and runs under the LocalSystem account,
 * so no username or password is supplied. The internal static helpers each wrap a single
 * constructor, property assignment, collection read or AddRange call on the instance passed in.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

/// <summary>
/// Passing true to RunInstaller is what lets installation tools discover this class and run it.
/// </summary>
[RunInstaller( true )]
public class NetBalancerServiceInstaller : System.Configuration.Install.Installer
{
    /// <summary>
    ///     Required designer variable.
    /// </summary>
    private IContainer components;

    private ServiceInstaller serviceInstaller;

    private ServiceProcessInstaller serviceProcessInstaller;

    public NetBalancerServiceInstaller()
    {
        // All installer setup happens here, so the Installers collection is already filled once
        // construction finishes.
        InitializeComponent();
    }

    /// <summary>
    ///     Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
        // The container is released only on the explicit-dispose path, while base disposal runs in
        // both cases.
        if ( disposing && ( components != null ) )
        {
            components.Dispose();
        }
        base.Dispose( disposing );
    }

    #region Component Designer generated code

    /// <summary>
    ///     Required method for Designer support - do not modify
    ///     the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        serviceInstaller = new ServiceInstaller();
        serviceProcessInstaller = new ServiceProcessInstaller();
        // 
        // serviceInstaller
        // 
        serviceInstaller.Description = "Helper service for BrateNix NetBalancer";
        serviceInstaller.DisplayName = "NetBalancerService";
        serviceInstaller.ServiceName = "NetBalancerService";
        serviceInstaller.StartType = ServiceStartMode.Automatic;
        // 
        // serviceProcessInstaller
        // 
        serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
        serviceProcessInstaller.Password = null;
        serviceProcessInstaller.Username = null;
        // 
        // Installer
        // 
        Installers.AddRange( new System.Configuration.Install.Installer[] {
        serviceInstaller,
        serviceProcessInstaller} );
    }

    #endregion

    #region Internals

    /// <summary>
    /// Each helper dereferences its instance argument, so passing null throws a
    /// NullReferenceException.
    /// </summary>
    internal static void DisposeObject( IDisposable instance )
    {
        instance.Dispose();
    }

    internal static ServiceInstaller CreateServiceInstaller()
    {
        return new ServiceInstaller();
    }

    internal static ServiceProcessInstaller CreateServiceProcessInstaller()
    {
        return new ServiceProcessInstaller();
    }

    internal static void SetDescription( ServiceInstaller instance, string value )
    {
        instance.Description = value;
    }

    internal static void SetDisplayName( ServiceInstaller instance, string value )
    {
        instance.DisplayName = value;
    }

    internal static void SetServiceName( ServiceInstaller instance, string value )
    {
        instance.ServiceName = value;
    }

    internal static void SetStartType( ServiceInstaller instance, ServiceStartMode value )
    {
        instance.StartType = value;
    }

    internal static void SetAccount( ServiceProcessInstaller instance, ServiceAccount value )
    {
        instance.Account = value;
    }

    internal static void SetPassword( ServiceProcessInstaller instance, string value )
    {
        instance.Password = value;
    }

    internal static void SetUsername( ServiceProcessInstaller instance, string value )
    {
        instance.Username = value;
    }

    internal static InstallerCollection GetInstallers( System.Configuration.Install.Installer instance )
    {
        return instance.Installers;
    }

    /// <summary>
    /// AddRange appends the installers in array order, which is the order the framework runs them
    /// in.
    /// </summary>
    internal static void AddInstallers( InstallerCollection instance, System.Configuration.Install.Installer[] values )
    {
        instance.AddRange( values );
    }

    #endregion
}
