using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

// Tek dosya halinde derlenip .exe olarak sunulan ajan oturum baslaticisi.
// Icindeki 'app.zip' gomulu kaynagini AppData'ya acar (surum degistiyse
// eski kopyayi silip yeniden acar), sonra PowerShell ajanini baslatir.
internal static class Launcher
{
    private static int Main(string[] args)
    {
        Console.Title = "RallaLix";
        string dayanakKlasoru = AppDomain.CurrentDomain.BaseDirectory;
        string hedef = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "RallaLix", "app");
        string arsivKlasoru = Path.Combine(dayanakKlasoru, "PCCheck-Veri");

        // Eski "EzercomWin-Veri" arsivi varsa kullanicinin arsivine aktarilir.
        string eski = Path.Combine(dayanakKlasoru, "EzercomWin-Veri");
        try
        {
            // The move happens only when the new folder is absent, so existing data is never
            // overwritten.
            if (Directory.Exists(eski) && !Directory.Exists(arsivKlasoru))
                Directory.Move(eski, arsivKlasoru);
        }
        catch { /* gecis basarisizsa arsiv yeniden olusturulur */ }

        Assembly kendim = Assembly.GetExecutingAssembly();
        DateTime surum = File.GetLastWriteTimeUtc(kendim.Location);
        // Any change to the exe's write time triggers re-extraction.
        string damga = surum.Ticks.ToString();
        string damgaDosyasi = Path.Combine(hedef, ".surum");

        try
        {
            bool guncel = File.Exists(damgaDosyasi)
                && File.ReadAllText(damgaDosyasi) == damga;
            if (!guncel)
            {
                if (Directory.Exists(hedef))
                {
                    // ExtractToDirectory throws on existing files, so the old copy is removed
                    // first.
                    Directory.Delete(hedef, true);
                }
                Directory.CreateDirectory(hedef);
                using (Stream akis = kendim.GetManifestResourceStream("app.zip"))
                using (ZipArchive arsiv = new ZipArchive(akis))
                    arsiv.ExtractToDirectory(hedef);
                // The stamp is written last, so a failed extraction leaves none and the next run
                // retries.
                File.WriteAllText(damgaDosyasi, damga);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Dosyalar acilamadi: " + ex.Message);
            Console.ReadKey();
            return 1;
        }

        Directory.CreateDirectory(arsivKlasoru);

        StringBuilder arguman = new StringBuilder();
        arguman.Append("-NoProfile -ExecutionPolicy Bypass -File \""
            + Path.Combine(hedef, "agent.ps1") + "\" -Port 8766 -VeriKlasoru \""
            + arsivKlasoru + "\"");
        foreach (string a in args)
            arguman.Append(" " + Tirnakla(a));

        ProcessStartInfo psi = new ProcessStartInfo("powershell.exe", arguman.ToString());
        // This lets PowerShell share this console window.
        psi.UseShellExecute = false;
        using (Process surec = Process.Start(psi))
        {
            surec.WaitForExit();
            if (surec.ExitCode != 0)
            {
                Console.WriteLine("Ajan durdu (kod " + surec.ExitCode + "). Kapatmak icin bir tusa basin.");
                Console.ReadKey();
            }
            return surec.ExitCode;
        }
    }

    // Komut satiri icin degeri tirnak icine alir; ic tirnak ve sondaki ters egik cizgiler kacislanir.
    private static string Tirnakla(string deger)
    {
        // Backslashes before a quote are doubled and the quote is escaped, so a\"b becomes a\\\"b.
        // Null is passed as an empty quoted argument.
        string kacisli = Regex.Replace(deger ?? string.Empty, "(\\\\*)\"", "$1$1\\\"");
        // Trailing backslashes are doubled so they don't escape the closing quote: C:\dir\ becomes
        // "C:\dir\\".
        kacisli = Regex.Replace(kacisli, "(\\\\+)$", "$1$1");
        return "\"" + kacisli + "\"";
    }
}
