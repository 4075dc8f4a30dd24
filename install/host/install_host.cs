// Example install host: does the part of installutil or a setup's custom action that Installer1
// needs and Mono's installutil does not do (it passes no arguments and sets no Context). It gives
// Installer1 an InstallContext with install_location, then calls Install and Commit, or Uninstall.
//
//     install_host.exe <install location>        install
//     install_host.exe /u <install location>     uninstall
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;

static class install_host
{
    static int Main(string[] args)
    {
        bool uninstall = args.Length == 2 && args[0] == "/u";
        if (args.Length != (uninstall ? 2 : 1))
        {
            Console.Error.WriteLine("usage: install_host.exe [/u] <install location>");
            return 2;
        }
        // Installer1 joins file names to install_location, so it ends in a separator
        string location = Path.GetFullPath(args[args.Length - 1]).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        install.Installer1 installer = new install.Installer1();
        installer.Context = new InstallContext(null, new[] { "install_location=" + location });
        Hashtable state = new Hashtable();
        if (uninstall)
        {
            installer.Uninstall(state);
        }
        else
        {
            installer.Install(state);
            installer.Commit(state);
        }
        Console.WriteLine((uninstall ? "uninstalled from " : "installed into ") + location);
        return 0;
    }
}
