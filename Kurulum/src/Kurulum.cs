/*
 * Installs a game from a zip archive embedded in this executable, either silently from the command
 * line or through a small fixed-size window. Both paths extract the archive's file entries into a
 * target folder and then call KurulumuKaydet. KurulumuKaydet writes the embedded uninstaller next
 * to the game, creates Start menu shortcuts and an optional desktop shortcut through Kisayol, and
 * registers the install under the current user's Uninstall registry key. In the window, Kur runs
 * the extraction on a background thread and passes every control update back to the UI thread with
 * Invoke.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// The fields are set once in the constructor; Kur reads the path and checkbox and toggles the two
/// buttons.
/// </summary>
class Kurulum : Form
{
    private readonly TextBox _yol;
    private readonly CheckBox _masaustu;
    private readonly ProgressBar _cubuk;
    private readonly Label _durum;
    private readonly Button _kur;
    private readonly Button _baslat;

    /// <summary>
    /// The window is skipped only when there are exactly two arguments and the first is the silent
    /// switch; any other argument list opens the form. Both paths return 0, and an exception in the
    /// silent path is not caught here.
    /// </summary>
    [STAThread]
    static int Main(string[] args)
    {
        // Sessiz kurulum: arayüz olmadan verilen klasöre kur.
        if (args.Length == 2 && args[0] == "/sessiz")
        {
            using (var kaynak = Assembly.GetExecutingAssembly()
                .GetManifestResourceStream("oyun.zip"))
            using (var arsiv = new ZipArchive(kaynak, ZipArchiveMode.Read))
            {
                foreach (var dosya in arsiv.Entries)
                {
                    string hedef = Path.Combine(args[1],
                        dosya.FullName.Replace('/', Path.DirectorySeparatorChar));
                    // Directory entries end in a slash and are skipped, because folders are
                    // created from each file's parent path instead. As a result, an empty folder
                    // in the archive is not reproduced by this path.
                    if (dosya.FullName.EndsWith("/")) continue;
                    Directory.CreateDirectory(Path.GetDirectoryName(hedef));
                    // Existing files are overwritten, so a second silent install over the same
                    // folder replaces them.
                    dosya.ExtractToFile(hedef, true);
                }
            }
            // Silent installs never create the desktop shortcut.
            KurulumuKaydet(args[1], false);
            return 0;
        }
        Application.EnableVisualStyles();
        Application.Run(new Kurulum());
        return 0;
    }

    /// <summary>
    /// Builds the layout with absolute coordinates; only the folder picker, install and play
    /// buttons carry behaviour.
    /// </summary>
    Kurulum()
    {
        Text = "KIZIL CEPHE - Kurulum";
        ClientSize = new System.Drawing.Size(520, 250);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        BackColor = System.Drawing.Color.FromArgb(20, 22, 28);
        ForeColor = System.Drawing.Color.White;
        Font = new System.Drawing.Font("Segoe UI", 10f);
        // If no icon can be extracted from the running executable, the form keeps its default
        // icon.
        try { Icon = System.Drawing.Icon.ExtractAssociatedIcon(Application.ExecutablePath); }
        catch { }

        var baslik = new Label
        {
            Text = "KIZIL CEPHE",
            Font = new System.Drawing.Font("Segoe UI", 20f, System.Drawing.FontStyle.Bold),
            ForeColor = System.Drawing.Color.FromArgb(240, 200, 90),
            AutoSize = true,
            Location = new System.Drawing.Point(20, 12),
        };
        var alt = new Label
        {
            Text = "Gerçek zamanlı strateji oyunu",
            ForeColor = System.Drawing.Color.Silver,
            AutoSize = true,
            Location = new System.Drawing.Point(24, 52),
        };
        var yolEtiket = new Label
        {
            Text = "Kurulacak klasör:",
            AutoSize = true,
            Location = new System.Drawing.Point(20, 88),
        };
        // The default target is a per-user folder under local application data.
        _yol = new TextBox
        {
            Text = Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.LocalApplicationData), "RtsOyun", "Oyun"),
        };
        _yol.SetBounds(20, 110, 400, 26);
        var sec = new Button
        {
            Text = "Seç...",
            FlatStyle = FlatStyle.Flat,
            BackColor = System.Drawing.Color.FromArgb(40, 44, 52),
        };
        sec.SetBounds(428, 108, 72, 28);
        // A subfolder named RtsOyun is appended to whatever folder is picked, so the picker never
        // yields the chosen folder itself.
        sec.Click += delegate {
            using (var d = new FolderBrowserDialog())
                if (d.ShowDialog() == DialogResult.OK)
                    _yol.Text = Path.Combine(d.SelectedPath, "RtsOyun");
        };
        _masaustu = new CheckBox { Text = "Masaüstüne kısayol koy", Checked = true, AutoSize = true,
            Location = new System.Drawing.Point(20, 144) };
        _cubuk = new ProgressBar();
        _cubuk.SetBounds(20, 176, 480, 18);
        _durum = new Label();
        _durum.SetBounds(20, 200, 300, 40);
        _durum.ForeColor = System.Drawing.Color.Silver;
        _kur = new Button
        {
            Text = "KUR",
        };
        _kur.SetBounds(330, 204, 80, 34);
        _kur.FlatStyle = FlatStyle.Flat;
        _kur.BackColor = System.Drawing.Color.FromArgb(90, 70, 20);
        _kur.Click += delegate { Kur(); };
        _baslat = new Button
        {
            Text = "OYNA",
        };
        _baslat.SetBounds(420, 204, 80, 34);
        _baslat.FlatStyle = FlatStyle.Flat;
        _baslat.BackColor = System.Drawing.Color.FromArgb(30, 90, 40);
        // Stays disabled until Kur finishes without an exception.
        _baslat.Enabled = false;
        _baslat.Click += delegate {
            // The game starts with the install folder as its current directory, and then the
            // installer window closes.
            Process.Start(new ProcessStartInfo(Path.Combine(_yol.Text, "RtsOyun.exe"))
                { WorkingDirectory = _yol.Text });
            Close();
        };

        Controls.AddRange(new Control[] { baslik, alt, yolEtiket, _yol, sec, _masaustu,
            _cubuk, _durum, _kur, _baslat });
    }

    /// <summary>
    /// Disabling the button stops a second click from starting a parallel extraction; it is
    /// re-enabled only on failure.
    /// </summary>
    void Kur()
    {
        _kur.Enabled = false;
        // The path and checkbox are read here on the UI thread, because the worker thread below
        // must not touch the controls directly.
        string hedef = _yol.Text;
        bool kisayol = _masaustu.Checked;
        // The thread is a background thread, so an unfinished extraction does not keep the process
        // alive after the window closes.
        new Thread(delegate () {
            try
            {
                Directory.CreateDirectory(hedef);
                using (var kaynak = Assembly.GetExecutingAssembly()
                    .GetManifestResourceStream("oyun.zip"))
                using (var arsiv = new ZipArchive(kaynak, ZipArchiveMode.Read))
                {
                    // toplam counts only file entries, the same entries that increment sayac, so
                    // the last file reports exactly 100. If the archive holds no files, sayac
                    // never increases and the division below never runs.
                    int sayac = 0, toplam = arsiv.Entries.Count(e => !e.FullName.EndsWith("/"));
                    foreach (var dosya in arsiv.Entries)
                    {
                        // Unlike the silent path, this path uses a fixed backslash separator and
                        // creates directory entries, so empty folders are kept.
                        string hedefDosya = Path.Combine(hedef,
                            dosya.FullName.Replace('/', '\\'));
                        if (dosya.FullName.EndsWith("/"))
                        {
                            Directory.CreateDirectory(hedefDosya);
                            continue;
                        }
                        Directory.CreateDirectory(Path.GetDirectoryName(hedefDosya));
                        dosya.ExtractToFile(hedefDosya, true);
                        sayac++;
                        // Updates are throttled to every 20th file plus the last one. For 45
                        // files, the bar shows 44 at file 20, 88 at file 40 and 100 at file 45.
                        if (sayac % 20 == 0 || sayac == toplam)
                        {
                            int yuzde = sayac * 100 / toplam;
                            Invoke(new MethodInvoker(delegate {
                                _cubuk.Value = yuzde;
                                _durum.Text = "Dosyalar açılıyor... %" + yuzde;
                            }));
                        }
                    }
                }
                // Runs on the worker thread; if it fails, the error reaches the catch below, with
                // the extracted files already on disk.
                KurulumuKaydet(hedef, kisayol);
                Invoke(new MethodInvoker(delegate {
                    _durum.Text = "Kurulum tamam. OYNA'ya bas.";
                    _durum.ForeColor = System.Drawing.Color.LightGreen;
                    _baslat.Enabled = true;
                }));
            }
            catch (Exception ex)
            {
                // Any failure re-enables the install button so the user can retry; IO errors add a
                // hint to close the running game first.
                Invoke(new MethodInvoker(delegate {
                    _durum.Text = "Hata: " + ex.Message
                        + (ex is IOException ? " (oyun açıksa kapatıp tekrar dene)" : "");
                    _durum.ForeColor = System.Drawing.Color.Salmon;
                    _kur.Enabled = true;
                }));
            }
        }) { IsBackground = true }.Start();
    }

    // Kaldir.exe'yi yaz + kısayollar + "Programlar ve Özellikler" kaydı.
    static void KurulumuKaydet(string hedef, bool masaustu)
    {
        // The game executable is expected to come from the archive. The uninstaller comes from a
        // second embedded resource, and File.Create replaces any copy already there.
        string exe = Path.Combine(hedef, "RtsOyun.exe");
        string kaldir = Path.Combine(hedef, "Kaldir.exe");
        using (var kaynak = Assembly.GetExecutingAssembly()
            .GetManifestResourceStream("Kaldir.exe"))
        using (var cikti = File.Create(kaldir))
            kaynak.CopyTo(cikti);

        // Programs is the current user's Start menu programs folder, so these shortcuts are per
        // user.
        string menu = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
        Kisayol(Path.Combine(menu, "KIZIL CEPHE.lnk"), exe, hedef);
        Kisayol(Path.Combine(menu, "KIZIL CEPHE Kaldır.lnk"), kaldir, hedef);
        if (masaustu)
            Kisayol(Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.DesktopDirectory), "KIZIL CEPHE.lnk"), exe, hedef);

        // The size is summed after the uninstaller is written, so the uninstaller is included. The
        // registry value is in kilobytes: 5,242,880 bytes gives 5120.
        long boyut = 0;
        foreach (var f in new DirectoryInfo(hedef)
                .GetFiles("*", SearchOption.AllDirectories))
            boyut += f.Length;
        // CreateSubKey opens the key if it already exists, so reinstalling overwrites the same
        // entry instead of adding a second one.
        using (var anahtar = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(
            @"Software\Microsoft\Windows\CurrentVersion\Uninstall\RtsOyun"))
        {
            anahtar.SetValue("DisplayName", "KIZIL CEPHE");
            anahtar.SetValue("DisplayIcon", exe + ",0");
            anahtar.SetValue("DisplayVersion", "0.1");
            anahtar.SetValue("Publisher", "TorsaRen");
            anahtar.SetValue("InstallLocation", hedef);
            // The path is quoted so that a path containing spaces is read as a single executable.
            anahtar.SetValue("UninstallString", "\"" + kaldir + "\"");
            anahtar.SetValue("EstimatedSize", (int)(boyut / 1024), Microsoft.Win32.RegistryValueKind.DWord);
            // Together, these two flags leave only the remove action for this entry in the Windows
            // programs list.
            anahtar.SetValue("NoModify", 1, Microsoft.Win32.RegistryValueKind.DWord);
            anahtar.SetValue("NoRepair", 1, Microsoft.Win32.RegistryValueKind.DWord);
        }
    }

    // WScript.Shell üzerinden geç bağlama ile .lnk oluştur.
    static void Kisayol(string lnk, string hedefExe, string klasor)
    {
        // No interop assembly is referenced: the shell object is created from its ProgID, and
        // every member is reached by name through InvokeMember. The suffix ",0" selects the first
        // icon in the executable, and nothing is written to disk until Save is called.
        Type tip = Type.GetTypeFromProgID("WScript.Shell");
        object kabuk = Activator.CreateInstance(tip);
        object kisayol = tip.InvokeMember("CreateShortcut",
            BindingFlags.InvokeMethod, null, kabuk, new object[] { lnk });
        Type t = kisayol.GetType();
        t.InvokeMember("TargetPath", BindingFlags.SetProperty, null, kisayol, new object[] { hedefExe });
        t.InvokeMember("WorkingDirectory", BindingFlags.SetProperty, null, kisayol, new object[] { klasor });
        t.InvokeMember("IconLocation", BindingFlags.SetProperty, null, kisayol, new object[] { hedefExe + ",0" });
        t.InvokeMember("Save", BindingFlags.InvokeMethod, null, kisayol, null);
    }
}
