using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// Derlenen Launcher.exe'yi kullanici gibi calistirir: kendi klasorunde, kendi AppData'siyla.
public class LauncherTests
{
    private readonly string klasor = Directory.CreateTempSubdirectory().FullName;
    private readonly string veri = Directory.CreateTempSubdirectory().FullName;

    public LauncherTests()
    {
        File.Copy(Path.Combine(AppContext.BaseDirectory, "../../../../src/bin/Debug/net48/Launcher.exe"),
            Path.Combine(klasor, "Launcher.exe"));
    }

    private (int Kod, string[] Satirlar) Calistir(params string[] args)
    {
        ProcessStartInfo psi = new ProcessStartInfo("mono", ["Launcher.exe", .. args])
            { WorkingDirectory = klasor, RedirectStandardInput = true, RedirectStandardOutput = true };
        // Under mono the per-user data folder follows XDG_DATA_HOME, so each test gets an empty
        // AppData of its own.
        psi.Environment["XDG_DATA_HOME"] = veri;
        using Process surec = Process.Start(psi)!;
        // With stdin closed, any read by the launcher sees end of input instead of blocking.
        surec.StandardInput.Close();
        // Output is read to the end before WaitForExit, since waiting first can hang once the pipe
        // buffer fills.
        string cikti = surec.StandardOutput.ReadToEnd();
        surec.WaitForExit();
        return (surec.ExitCode, cikti.Split('\n', StringSplitOptions.RemoveEmptyEntries));
    }

    [Fact]
    public void Baslatma()
    {
        // The space, trailing backslash and quote must pass through unchanged.
        var (kod, satirlar) = Calistir("a b", @"C:\dir\", "x\"y");
        Assert.Equal(new[] { "8766", Path.Combine(klasor, "PCCheck-Veri"), "a b", @"C:\dir\", "x\"y" }, satirlar);
        Assert.Equal(0, kod);
        Assert.True(File.Exists(Path.Combine(veri, "RallaLix/app/agent.ps1")));
        Assert.True(File.Exists(Path.Combine(veri, "RallaLix/app/.surum")));
    }

    [Fact]
    public void Yenileme()
    {
        Calistir();
        string fazla = Path.Combine(veri, "RallaLix/app/fazla.txt");
        File.WriteAllText(fazla, "x");
        Calistir();
        Assert.True(File.Exists(fazla));
        // Only the exe's write time changes, yet the next run rewrites app/ and drops the unknown
        // file.
        File.SetLastWriteTimeUtc(Path.Combine(klasor, "Launcher.exe"), DateTime.UtcNow.AddDays(-1));
        Calistir();
        Assert.False(File.Exists(fazla));
    }

    [Fact]
    public void EskiKlasor()
    {
        Directory.CreateDirectory(Path.Combine(klasor, "EzercomWin-Veri"));
        File.WriteAllText(Path.Combine(klasor, "EzercomWin-Veri/a.txt"), "eski");
        Calistir();
        Assert.False(Directory.Exists(Path.Combine(klasor, "EzercomWin-Veri")));
        Assert.Equal("eski", File.ReadAllText(Path.Combine(klasor, "PCCheck-Veri/a.txt")));

        // PCCheck-Veri zaten varsa ikisi de kalir, icindeki dosya ezilmez.
        Directory.CreateDirectory(Path.Combine(klasor, "EzercomWin-Veri"));
        File.WriteAllText(Path.Combine(klasor, "EzercomWin-Veri/a.txt"), "yeni");
        Calistir();
        Assert.Equal("yeni", File.ReadAllText(Path.Combine(klasor, "EzercomWin-Veri/a.txt")));
        Assert.Equal("eski", File.ReadAllText(Path.Combine(klasor, "PCCheck-Veri/a.txt")));
    }

    [Fact]
    public void AjanHatasi()
    {
        var (kod, satirlar) = Calistir("-Port", "1");
        Assert.Contains(satirlar, s => s.StartsWith("Ajan durdu (kod 1)"));
        Assert.Equal(1, kod);
    }

    [Fact]
    public void AcmaHatasi()
    {
        // A file in place of the RallaLix folder makes extraction fail.
        File.WriteAllText(Path.Combine(veri, "RallaLix"), "");
        var (kod, satirlar) = Calistir();
        Assert.StartsWith("Dosyalar acilamadi", Assert.Single(satirlar));
        Assert.Equal(1, kod);
    }
}
