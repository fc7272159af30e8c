/*
 * Lists installed Windows app (AppX) packages by running PowerShell's get-appxpackage and parsing
 * its text output into AppPackageInfo objects, and launches a package through the explorer
 * shell:appsFolder URI. PrepareAppXToLaunch resolves the package family name and the application
 * id, each through a fresh PowerShell call, and stores the resulting start info in static state.
 * LaunchAppX must come after it, because it throws InvalidOperationException while that state is
 * unset. Every read of InstalledAppXPackages starts a new PowerShell process; nothing is cached.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using Installer.Core.Utilities.Logging;

namespace Installer.Utilities;

// ReSharper disable StringLiteralTypo
public static class AppXPackageReader
{
    /// <summary>
    /// The output is a series of blocks separated by blank lines, with one "Name : value" pair per
    /// line; each blank line closes the current block. Blocks that end up without a Name, such as
    /// those produced by leading or consecutive blank lines, are dropped at the end.
    /// </summary>
    public static ICollection<AppPackageInfo> InstalledAppXPackages
    {
        get
        {
            var                    result   = ReadInstalledAppPackages();
            var                    packages = new List<AppPackageInfo>();
            var                    package  = new AppPackageInfo();

            if (result == null)
            {
                Logger.Error("Something went wrong, while collecting info about installed app packages using \"get-appxpackage\" command.");
                return packages;
            }

            foreach (var line in result.Split(Environment.NewLine))
                if (string.IsNullOrEmpty(line))
                {
                    packages.Add(package);
                    package = new AppPackageInfo();
                }
                else
                {
                    // Only the first colon separates name from value, and the rest is rejoined
                    // with colons. For example, "InstallLocation : C:\Program Files\App" yields
                    // name "InstallLocation" and value "C:\Program Files\App".
                    var propertyName = line?.Split(':').FirstOrDefault()?.Trim() ?? string.Empty;
                    var propertyText = string.Join(":", line?.Split(':').Skip(1))?.Trim() ?? string.Empty;
                    package[propertyName] = propertyText;
                }

            return packages.Where(info => info.Name != null).ToList();
        }
    }

    /// <summary>
    /// Matches Name case-insensitively; each call runs get-appxpackage again.
    /// </summary>
    public static bool PackageExist(string packageName) => InstalledAppXPackages.Any(pack => pack.Name?.Equals(packageName, StringComparison.OrdinalIgnoreCase) ?? false);

    private static ProcessStartInfo? PackageLaunchProcessStartInfo { get; set; } = default;

    public static void LaunchAppX()
    {
        using var process = new Process();
        // Throws unless PrepareAppXToLaunch has stored start info.
        process.StartInfo = PackageLaunchProcessStartInfo ?? throw new InvalidOperationException();
        process?.Start();
    }

    public static void PrepareAppXToLaunch(string packageName)
    {
        var applicationId     = GetAppXApplicationId(packageName);
        var packageFamilyName = GetPackageFamilyName(packageName);

        // PowerShell runs explorer.exe with shell:appsFolder\<family name>!<application id>;
        // family "Pkg_abc" and id "App" give shell:appsFolder\Pkg_abc!App. A null from either
        // lookup is concatenated as an empty string.
        PackageLaunchProcessStartInfo = new ProcessStartInfo
        {
            FileName               = "powershell.exe",
            Arguments              = "explorer.exe shell:appsFolder\\" + packageFamilyName + "!" + applicationId,
            RedirectStandardOutput = true,
            RedirectStandardError  = true,
            UseShellExecute        = false,
            CreateNoWindow         = false
        };
    }

    private static string? GetPackageFamilyName(string packageName)
    {
        try
        {
            if (packageName is null) throw new ArgumentNullException(nameof(packageName));

            // Returns null when no installed package has this name, and also when the lookup
            // throws, because the exception is logged and swallowed.
            return InstalledAppXPackages.FirstOrDefault(pack => pack.Name.Equals(packageName, StringComparison.OrdinalIgnoreCase))?.PackageFamilyName;
        }
        catch (Exception e)
        {
            Logger.Exception(e);
        }

        return null;
    }

    private static string? GetAppXApplicationId(string packageName)
    {
        try
        {
            if (packageName is null) throw new ArgumentNullException(nameof(packageName));

            // Single quotes in the name are doubled so the name stays inside the PowerShell
            // single-quoted literal. The expression reads the application id from the package
            // manifest.
            var procInfo = new ProcessStartInfo
                           {
                               FileName               = "powershell.exe",
                               Arguments              = "(Get-AppxPackage -Name '" + packageName.Replace("'", "''") + "' | Get-AppxPackageManifest).package.applications.application.id",
                               RedirectStandardOutput = true,
                               RedirectStandardError  = true,
                               UseShellExecute        = false,
                               CreateNoWindow         = true
                           };

            using var proc = new Process { StartInfo = procInfo };
            proc.Start();
            var result = proc.StandardOutput.ReadToEnd();
            // Removes all whitespace, including the trailing newline PowerShell writes, so only
            // the bare id is left.
            return Regex.Replace(result, @"\s+", string.Empty);
        }
        catch (Exception e)
        {
            Logger.Exception(e);
        }

        return null;
    }

    private static string? ReadInstalledAppPackages()
    {
        try
        {
            using var process = new Process
                                {
                                    StartInfo = new ProcessStartInfo
                                                {
                                                    FileName               = "powershell.exe",
                                                    Arguments              = "get-appxpackage",
                                                    RedirectStandardOutput = true,
                                                    RedirectStandardError  = true,
                                                    UseShellExecute        = false,
                                                    CreateNoWindow         = true
                                                }
                                };

            process.Start();
            // Reading standard output to the end blocks until PowerShell closes it.
            return process.StandardOutput.ReadToEnd();
        }
        catch (Exception e)
        {
            Logger.Exception(e);
        }

        return null;
    }
}

public class AppPackageInfo
{
    public AppPackageInfo() { }

    /// <summary>
    /// Maps a property name from the get-appxpackage output to the matching string property by
    /// reflection. The lookup is case-sensitive. A name with no matching property is ignored on set
    /// and reads as null on get.
    /// </summary>
    public object this[string propertyName]
    {
        get => typeof(AppPackageInfo)?.GetProperty(propertyName)?.GetValue(this, null)!;

        set
        {
            var property = typeof(AppPackageInfo)?.GetProperty(propertyName);
            if (property != null) property.SetValue(this, value, null);
        }
    }

    public string? Name                { get; set; }
    public string? Publisher           { get; set; }
    public string? Architecture        { get; set; }
    public string? ResourceId          { get; set; }
    public string? Version             { get; set; }
    public string? PackageFullName     { get; set; }
    public string? InstallLocation     { get; set; }
    /// <summary>
    /// Flags such as this one stay raw strings, exactly as PowerShell printed them.
    /// </summary>
    public string? IsFramework         { get; set; }
    public string? PackageFamilyName   { get; set; }
    public string? PublisherId         { get; set; }
    public string? IsResourcePackage   { get; set; }
    public string? IsBundle            { get; set; }
    public string? IsDevelopmentMode   { get; set; }
    public string? NonRemovable        { get; set; }
    public string? IsPartiallyStaged   { get; set; }
    public string? SignatureKind       { get; set; }
    public string? Status              { get; set; }
}
