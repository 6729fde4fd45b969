/*
 * Tests the installer and uninstaller assemblies through reflection on their non-public members.
 * The cases are a silent install through Main, a windowed install driven by clicking the private
 * _kur button, and the uninstaller's Sil run against fake shortcuts and a registry key.
 * OyunAcilmis is the shared check that the embedded game archive was unpacked in full next to
 * Kaldir.exe.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

public class KurulumTestleri
{
    const BindingFlags Gizli = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
    static readonly Assembly Kurulum = Assembly.Load("Kurulum");
    /// <summary>
    /// Each test gets a unique folder under the temp path, so runs do not collide.
    /// </summary>
    static string YeniKlasor() => Path.Combine(Path.GetTempPath(), "kizilcephe-" + Guid.NewGuid().ToString("N"));

    // Gömülü oyun.zip'in her dosyası klasörde aynı boyda durur.
    static void OyunAcilmis(string klasor)
    {
        using (var zip = new ZipArchive(Kurulum.GetManifestResourceStream("oyun.zip")))
        {
            Assert.Contains(zip.Entries, e => e.FullName == "RtsOyun.exe");
            // Sizes are compared with each entry's uncompressed Length, so a truncated extract
            // fails.
            foreach (var dosya in zip.Entries)
                Assert.Equal(dosya.Length, new FileInfo(Path.Combine(klasor, dosya.FullName)).Length);
        }
        Assert.True(File.Exists(Path.Combine(klasor, "Kaldir.exe")));
    }

    [Fact]
    public void SessizKurulumOyunuVeKaldiriciyiYazar()
    {
        string klasor = YeniKlasor();
        try
        {
            Kurulum.GetType("Kurulum").GetMethod("Main", Gizli).Invoke(null, new object[] { new[] { "/sessiz", klasor } });
        }
        catch (TargetInvocationException e) when (e.InnerException is NotImplementedException) { } // Mono'da COM yok: Kisayol
        OyunAcilmis(klasor);
    }

    [Fact]
    public void PenceredeKurDosyalariAcar()
    {
        var tip = Kurulum.GetType("Kurulum");
        // The true argument allows a non-public constructor.
        var form = (Form)Activator.CreateInstance(tip, true);
        T Alan<T>(string ad) => (T)tip.GetField(ad, Gizli).GetValue(form);
        string klasor = YeniKlasor();
        Alan<TextBox>("_yol").Text = klasor;
        form.Show();
        var kur = Alan<Button>("_kur");
        kur.PerformClick();
        Assert.False(kur.Enabled);
        // Installation continues while the message loop runs, so events are pumped for up to 60 s
        // until KUR is enabled again.
        for (var sure = Stopwatch.StartNew(); !kur.Enabled && sure.ElapsedMilliseconds < 60000; ) Application.DoEvents();
        OyunAcilmis(klasor);
        Assert.Equal(100, Alan<ProgressBar>("_cubuk").Value);
        // Mono'da Kisayol'da durur: hata kırmızı yazılır, KUR geri gelir, OYNA kapalı kalır.
        Assert.True(kur.Enabled);
        Assert.Equal(Color.Salmon, Alan<Label>("_durum").ForeColor);
        Assert.False(Alan<Button>("_baslat").Enabled);
        form.Close();
    }

    [Fact]
    public void KaldiriciKlasoruKisayollariVeKaydiSiler()
    {
        string klasor = YeniKlasor();
        Directory.CreateDirectory(klasor);
        File.WriteAllText(Path.Combine(klasor, "RtsOyun.exe"), "");
        // Mono'da Programs boştur: menü kısayolları çalışma klasörüne düşer.
        Directory.SetCurrentDirectory(Path.GetTempPath());
        string menu = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
        var kisayollar = new[] { Path.Combine(menu, "KIZIL CEPHE.lnk"), Path.Combine(menu, "KIZIL CEPHE Kaldır.lnk"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "KIZIL CEPHE.lnk") };
        foreach (var lnk in kisayollar)
        {
            // GetFullPath resolves the shortcut path when Programs is empty and the path is
            // relative.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(lnk)));
            File.WriteAllText(lnk, "");
        }
        const string anahtar = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\RtsOyun";
        // The key is created and closed at once; Sil must then delete it.
        Registry.CurrentUser.CreateSubKey(anahtar).Dispose();

        // Sil is called directly, which skips Main's confirmation dialog and its move of the
        // running exe.
        Assembly.Load("Kaldir").GetType("Kaldir").GetMethod("Sil", Gizli).Invoke(null, new object[] { klasor });

        // All three removals are checked: the folder, the shortcut files and the uninstall key.
        Assert.False(Directory.Exists(klasor));
        Assert.DoesNotContain(kisayollar, File.Exists);
        Assert.Null(Registry.CurrentUser.OpenSubKey(anahtar));
    }
}
