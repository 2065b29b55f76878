/*
 * Shows a single-window installer whose labels are translated through DesktopLocale.T. Clicking
 * the action button runs Setup.Install on a worker thread and feeds its progress back into the bar
 * and status label. After a successful install, the same button launches the installed launcher
 * and closes the form. The static Result field records 0 for success or 1 for failure, and closing
 * is blocked while an install is running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace RalriZoInstaller {
public sealed class InstallerForm : Form {
    private TextBox path;
    private Button browse, action;
    private CheckBox desktop;
    private ProgressBar progress;
    private Label status;
    /// <summary>
    /// True while Setup.Install is running; it blocks re-entry and window closing.
    /// </summary>
    private bool installing;
    /// <summary>
    /// Once set, the action button launches the game instead of installing.
    /// </summary>
    private bool completed;
    private string installedRoot;
    /// <summary>
    /// Set to 0 after a successful install and 1 after a failed one, for use outside the form.
    /// </summary>
    public static int Result;
    private readonly Color gold = Color.FromArgb(234, 188, 99);

    public InstallerForm(string target) {
        Text = DesktopLocale.T("冰雪大作战 · 安装");
        ClientSize = new Size(760, 460);
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        BackColor = Color.FromArgb(8, 25, 39);
        ForeColor = Color.FromArgb(222, 241, 246);
        Font = new Font(DesktopLocale.BodyFont, 10);
        Icon = Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location);

        var title = new Label { Text = DesktopLocale.T("冰雪大作战"), Font = new Font(DesktopLocale.BodyFont, 29, FontStyle.Bold), ForeColor = gold, AutoSize = true, Location = new Point(38, 32) };
        var subtitle = new Label { Text = DesktopLocale.T("每一次出发，都有新的收获。"), AutoSize = true, Location = new Point(42, 101), ForeColor = Color.FromArgb(139, 188, 204) };
        var line = new Panel { BackColor = Color.FromArgb(38, 80, 96), Location = new Point(42, 144), Size = new Size(676, 1) };
        var pathLabel = new Label { Text = DesktopLocale.T("安装位置"), Location = new Point(42, 165), AutoSize = true };
        path = new TextBox { Text = target, Location = new Point(42, 198), Size = new Size(561, 31), BackColor = Color.FromArgb(15, 39, 56), ForeColor = ForeColor, BorderStyle = BorderStyle.FixedSingle };
        browse = ButtonAt(DesktopLocale.T("浏览…"), 618, 195, 100, 35);
        browse.Click += delegate {
            using (var folder = new FolderBrowserDialog { Description = DesktopLocale.T("选择冰雪大作战的安装文件夹"), SelectedPath = path.Text })
                if (folder.ShowDialog() == DialogResult.OK) path.Text = Path.Combine(folder.SelectedPath, "RalriZo");
        };
        desktop = new CheckBox { Text = DesktopLocale.T("创建桌面快捷方式"), Checked = true, AutoSize = true, Location = new Point(42, 252) };
        var note = new Label { Text = DesktopLocale.T("双击桌面的冰雪大作战，自动更新后进入游戏。\n账号与官网、游戏共用，安装过程不会更改服务器上的角色资料。"), Location = new Point(42, 291), Size = new Size(675, 53), ForeColor = Color.FromArgb(139, 188, 204), Font = new Font(DesktopLocale.BodyFont, 9) };
        progress = new ProgressBar { Location = new Point(42, 359), Size = new Size(455, 7), Maximum = 100, Style = ProgressBarStyle.Continuous, Visible = false };
        status = new Label { Text = DesktopLocale.T("Windows 64 位 · 在线更新"), Location = new Point(42, 387), Size = new Size(455, 43), Font = new Font(DesktopLocale.BodyFont, 9), ForeColor = Color.FromArgb(139, 188, 204) };
        action = ButtonAt(DesktopLocale.T("开始安装"), 524, 368, 194, 53);
        action.BackColor = gold;
        action.ForeColor = Color.FromArgb(13, 31, 43);
        action.Font = new Font(DesktopLocale.BodyFont, 13, FontStyle.Bold);
        action.Click += async delegate { await InstallClicked(); };
        Controls.AddRange(new Control[] { title, subtitle, line, pathLabel, path, browse, desktop, note, progress, status, action });
        // Cancelling the close keeps the window open until the worker finishes, so the install is
        // never interrupted by closing the form.
        FormClosing += delegate(object sender, FormClosingEventArgs e) { if (installing) { e.Cancel = true; status.Text = DesktopLocale.T("正在完成文件写入，请稍候…"); } };
    }

    private Button ButtonAt(string text, int x, int y, int w, int h) {
        Button b = new Button { Text = text, Location = new Point(x, y), Size = new Size(w, h), FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(20, 57, 73), ForeColor = ForeColor };
        b.FlatAppearance.BorderColor = Color.FromArgb(54, 117, 137);
        return b;
    }

    private async Task InstallClicked() {
        // installedRoot is only set on success, so this branch can rely on it being present.
        if (completed) { Process.Start(new ProcessStartInfo(Path.Combine(installedRoot, "RalriZoLauncher.exe")) { WorkingDirectory = installedRoot }); Close(); return; }
        if (installing) return;
        installing = true; action.Enabled = false; path.Enabled = false; browse.Enabled = false; desktop.Enabled = false; progress.Visible = true;
        // Control values are read here on the UI thread because the worker must not touch the
        // controls.
        string target = path.Text; bool shortcut = desktop.Checked;
        // Progress is created on the UI thread, so its callback runs there. The percent is clamped
        // to 0–100 because the bar's Maximum is 100.
        var updates = new Progress<InstallProgress>(delegate(InstallProgress p) { progress.Value = Math.Max(0, Math.Min(100, p.percent)); status.Text = p.text; });
        // The full path is taken only after the install succeeds. Inputs stay disabled afterwards,
        // so the launch path cannot change.
        try { await Task.Run(delegate { Setup.Install(target, shortcut, updates); }); installedRoot = Path.GetFullPath(target); completed = true; Result = 0; action.Text = DesktopLocale.T("进入游戏"); }
        catch (Exception error) { Result = 1; status.Text = DesktopLocale.T("安装未完成，可修正后重试。"); MessageBox.Show(this, DesktopLocale.T(error.Message), DesktopLocale.T("安装未完成"), MessageBoxButtons.OK, MessageBoxIcon.Error); path.Enabled = true; browse.Enabled = true; desktop.Enabled = true; }
        finally { installing = false; action.Enabled = true; }
    }
}
}
