/*
 * Uninstalls the game after a Yes/No prompt. The running exe first moves itself into the temp
 * folder. Sil then removes the shortcuts, the per-user uninstall registry key and the install
 * folder, and a message box reports success or the error.
 */
using System;
using System.IO;
using System.Windows.Forms;

// Kaldırıcı: Kurulum.KurulumuKaydet'in yaptıklarını geri alır.
class Kaldir
{
    [STAThread]
    static void Main()
    {
        const string baslik = "KIZIL CEPHE Kaldır";
        if (MessageBox.Show("KIZIL CEPHE kaldırılsın mı?", baslik, MessageBoxButtons.YesNo,
                MessageBoxIcon.Question) != DialogResult.Yes)
            return;
        try
        {
            // Çalışan exe silinemez: önce kendini geçici klasöre taşır, sonra klasörünü siler.
            string exe = Application.ExecutablePath;
            // A fresh GUID name avoids clashing with an earlier leftover. The exe path is read
            // before the move because Sil needs its original folder.
            File.Move(exe, Path.Combine(Path.GetTempPath(), "Kaldir_" + Guid.NewGuid().ToString("N") + ".exe"));
            Sil(Path.GetDirectoryName(exe));
            MessageBox.Show("KIZIL CEPHE kaldırıldı.", baslik);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Hata: " + ex.Message, baslik, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    // Kısayollar, "Programlar ve Özellikler" kaydı ve kurulum klasörü.
    static void Sil(string klasor)
    {
        string menu = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
        // File.Delete does not throw for a missing file, so absent shortcuts are skipped.
        File.Delete(Path.Combine(menu, "KIZIL CEPHE.lnk"));
        File.Delete(Path.Combine(menu, "KIZIL CEPHE Kaldır.lnk"));
        File.Delete(Path.Combine(Environment.GetFolderPath(
            Environment.SpecialFolder.DesktopDirectory), "KIZIL CEPHE.lnk"));
        // Passing false lets a missing key go by silently.
        Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(
            @"Software\Microsoft\Windows\CurrentVersion\Uninstall\RtsOyun", false);
        Directory.Delete(klasor, true);
    }
}
