/*
 * Starts the update applier as a separate process with a plan path, automatic UI mode and an
 * optional culture, and returns without waiting for it. On Windows the applier runs directly;
 * elsewhere /bin/sh wraps it so that it ignores hangup and its standard streams are detached.
 * Launch and Start are virtual, so a subclass can replace the actual process start.
 */
using System.Diagnostics;

namespace Ixvidor.Updater.Manifest.Internal;

internal class ManifestUpdateApplierLauncher
{
    internal virtual void Launch(string updateApplierPath, string applyPlanPath, string? culture)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(updateApplierPath);
        ArgumentException.ThrowIfNullOrWhiteSpace(applyPlanPath);

        if (!File.Exists(updateApplierPath))
        {
            throw new UpdaterException($"UpdateApplier cannot be located at '{updateApplierPath}'.");
        }

        var startInfo = CreateStartInfo(updateApplierPath, applyPlanPath, culture);
        var process = Start(startInfo);

        // Process.Start returns null when no new process was started, and that is reported as a
        // failure.
        if (process is null)
        {
            throw new UpdaterException("Failed to start UpdateApplier process.");
        }
    }

    internal virtual Process? Start(ProcessStartInfo startInfo)
    {
        return Process.Start(startInfo);
    }

    private static ProcessStartInfo CreateStartInfo(string updateApplierPath, string applyPlanPath, string? culture)
    {
        if (OperatingSystem.IsWindows())
        {
            var startInfo = new ProcessStartInfo(updateApplierPath)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            AddApplierArguments(startInfo, applyPlanPath, culture);
            return startInfo;
        }

        var unixStartInfo = new ProcessStartInfo("/bin/sh")
        {
            UseShellExecute = false,
            CreateNoWindow = true,
        };
        unixStartInfo.ArgumentList.Add("-c");
        // The script ignores SIGHUP, sends stdin, stdout and stderr to /dev/null, then execs its
        // remaining arguments; the next argument becomes $0, so the applier path and its flags
        // form $@.
        unixStartInfo.ArgumentList.Add("trap '' HUP; exec </dev/null >/dev/null 2>&1; exec \"$@\"");
        unixStartInfo.ArgumentList.Add("ixvidor-update-applier");
        unixStartInfo.ArgumentList.Add(updateApplierPath);
        AddApplierArguments(unixStartInfo, applyPlanPath, culture);
        return unixStartInfo;
    }

    private static void AddApplierArguments(ProcessStartInfo startInfo, string applyPlanPath, string? culture)
    {
        startInfo.ArgumentList.Add("--plan");
        startInfo.ArgumentList.Add(applyPlanPath);
        startInfo.ArgumentList.Add("--ui");
        startInfo.ArgumentList.Add("auto");
        // A null, empty or whitespace culture leaves out the whole flag pair.
        if (!string.IsNullOrWhiteSpace(culture))
        {
            startInfo.ArgumentList.Add("--culture");
            startInfo.ArgumentList.Add(culture);
        }
    }
}
