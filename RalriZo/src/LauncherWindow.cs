/*
 * Shows a borderless, DPI-scaled launcher window that runs an Updater on a background task,
 * launches the requested number of game processes and writes a JSON outcome report. The form
 * starts hidden and appears only if work is still running after the reveal delay or an error must
 * be shown. Progress reports from the worker thread are parked in a single slot, and a 50 ms UI
 * timer picks them up and repaints. Closing while busy becomes a cancellation request, and Run's
 * finally block closes the form once the work has unwound.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Web.Script.Serialization;
namespace RalriZo {
 public sealed class LauncherWindow : Form {
  /// <summary>
  /// launchedInstances is not reset by Run, so a retry continues counting from the windows already
  /// opened rather than starting over.
  /// </summary>
  private readonly string root; private readonly string report; private readonly string messageOnly; private readonly int requestedInstances; private int launchedInstances;
  private readonly BrandFonts brand=new BrandFonts(); private readonly CutButton minimize=new CutButton(), close=new CutButton(), retry=new CutButton(), exit=new CutButton();
  private readonly System.Windows.Forms.Timer revealTimer=new System.Windows.Forms.Timer(), animation=new System.Windows.Forms.Timer(); private readonly Stopwatch elapsed=new Stopwatch();
  /// <summary>
  /// pendingProgress is the hand-off slot written by the updater's thread; latest is read only by
  /// painting and replaced from that slot on the UI thread.
  /// </summary>
  private Updater updater; private CancellationTokenSource cancellation; private Image artwork; private Progress pendingProgress, latest=new Progress{ message=DesktopLocale.T("正在连接更新服务"), percent=0 };
  private string errorText="", errorTitle="", errorHelp="";
  private bool busy, closingRequested, finished, revealed, details, resourcesDisposed; private int pulse; private float scale=1f;
  [DllImport("user32.dll")] private static extern bool ReleaseCapture(); [DllImport("user32.dll")] private static extern IntPtr SendMessage(IntPtr window,int message,IntPtr w,IntPtr l);
  public LauncherWindow(string installRoot,string outputReport,int instances=1,string errorOnly=null){ root=installRoot; report=outputReport; requestedInstances=instances; messageOnly=errorOnly; FormBorderStyle=FormBorderStyle.None; StartPosition=FormStartPosition.CenterScreen; ShowInTaskbar=false; Text=DesktopLocale.T("冰雪大作战 · 正在准备"); BackColor=Color.FromArgb(5,17,28); ForeColor=Color.FromArgb(222,245,248); AutoScaleMode=AutoScaleMode.None; DoubleBuffered=true; KeyPreview=true;
   // Scale is the DPI ratio to 96 and never goes below 1, so at 144 DPI it is 1.5 and the client
   // area becomes 1140 by 645.
   using(Graphics graphics=this.CreateGraphics()){ scale=Math.Max(1f,graphics.DpiX/96f); } ClientSize=new Size((int)(760*scale),(int)(430*scale));
   // The decoded image is copied into a new Bitmap so the resource stream and the temporary image
   // can be disposed right away; a missing resource or a decode failure just leaves artwork null.
   try{ using(Stream stream=Assembly.GetExecutingAssembly().GetManifestResourceStream("Hero")) if(stream!=null) using(Image image=Image.FromStream(stream)) artwork=new Bitmap(image); }catch{}
   try{ string iconPath=Path.Combine(root,"app.ico"); if(File.Exists(iconPath)) Icon=new Icon(iconPath); }catch{}
   minimize.Text="—"; minimize.IconOnly=true; minimize.AccessibleName=DesktopLocale.T("最小化"); minimize.Click+=delegate{WindowState=FormWindowState.Minimized;};
   close.Text="×"; close.IconOnly=true; close.AccessibleName=DesktopLocale.T("关闭"); close.Click+=delegate{RequestClose();};
   retry.Text=DesktopLocale.T("重新连接"); retry.Primary=true; retry.AccessibleName=DesktopLocale.T("重新检查更新并启动"); retry.Click+=async delegate{await Run();};
   exit.Text=DesktopLocale.T("暂时退出"); exit.AccessibleName=DesktopLocale.T("退出"); exit.Click+=delegate{RequestClose();};
   Controls.AddRange(new Control[]{minimize,close,retry,exit}); LayoutControls(); retry.Visible=false; exit.Visible=false;
   // Fires once 900 ms after Run starts, so quick updates finish without the window ever being
   // shown.
   revealTimer.Interval=900; revealTimer.Tick+=delegate{revealTimer.Stop(); if(busy&&!finished) Reveal();};
   // Exchange empties the slot atomically, so each report is applied at most once. After a close
   // request, reports are dropped so the shutdown message stays. pulse wraps at 120 and drives the
   // indeterminate bar.
   animation.Interval=50; animation.Tick+=delegate{Progress pending=Interlocked.Exchange(ref pendingProgress,null); if(pending!=null && !closingRequested) latest=pending; if(Visible && WindowState!=FormWindowState.Minimized){ pulse=(pulse+1)%120; Invalidate(); }};
   // Left presses in the top 240 scaled pixels release capture and send a message to the form's
   // own handle. Lower presses at or below 390 toggle between error help and full error text, but
   // only while an error is shown.
   MouseDown+=delegate(object sender,MouseEventArgs e){ if(e.Button==MouseButtons.Left && e.Y<240*scale){ ReleaseCapture(); SendMessage(Handle,0xA1,(IntPtr)2,IntPtr.Zero); } else if(!string.IsNullOrEmpty(errorText)&&e.Button==MouseButtons.Left&&e.Y>=390*scale){ details=!details; Invalidate(); } };
   KeyDown+=delegate(object sender,KeyEventArgs e){ if(e.KeyCode==Keys.Escape){ RequestClose(); e.Handled=true; } };
   // Closing during unfinished work is vetoed and turned into a cancellation; Run's finally block
   // closes the form later.
   FormClosing+=delegate(object sender,FormClosingEventArgs e){ if(busy && !finished){ e.Cancel=true; RequestClose(); } };
   FormClosed+=delegate{ revealTimer.Stop(); animation.Stop(); if(updater!=null){ updater.Dispose(); updater=null; } if(cancellation!=null) cancellation.Dispose(); };
  }
  protected override void Dispose(bool disposing){
   if(disposing && !resourcesDisposed){
    resourcesDisposed=true; revealTimer.Dispose(); animation.Dispose(); if(cancellation!=null) cancellation.Cancel(); if(updater!=null){ updater.Dispose(); updater=null; }
    // Fonts are gathered before base disposal tears down the child controls. The form's own Font
    // is excluded because the base class owns it.
    Font[] ownedFonts=(from font in ControlFonts(this) where !ReferenceEquals(font,Font) select font).ToArray();
    base.Dispose(disposing);
    // Several controls may share one Font instance, so each font is disposed only at its first
    // occurrence in the array.
    for(int i=0;i<ownedFonts.Length;i++) if(!ownedFonts.Take(i).Any(previous=>ReferenceEquals(previous,ownedFonts[i]))) ownedFonts[i].Dispose();
    if(artwork!=null) artwork.Dispose(); brand.Dispose();
   } else base.Dispose(disposing);
  }
  /// <summary>
  /// Yields the control's font and then, depth first, the fonts of all nested children.
  /// </summary>
  private static IEnumerable<Font> ControlFonts(Control control){ yield return control.Font; foreach(Control child in control.Controls) foreach(Font font in ControlFonts(child)) yield return font; }
  private void LayoutControls(){
   minimize.SetBounds((int)(660*scale),(int)(16*scale),(int)(34*scale),(int)(30*scale)); close.SetBounds((int)(702*scale),(int)(16*scale),(int)(34*scale),(int)(30*scale));
   retry.SetBounds((int)(48*scale),(int)(334*scale),(int)(190*scale),(int)(42*scale)); exit.SetBounds((int)(254*scale),(int)(334*scale),(int)(128*scale),(int)(42*scale));
   // Each relayout gives every control a new pixel-sized font (19 for the two icon buttons, 12
   // otherwise, times scale) and disposes the one it replaces, unless that is the form's own Font.
   foreach(Control control in Controls){ Font previous=control.Font; control.Font=new Font(DesktopLocale.BodyFont,(control==minimize||control==close?19:12)*scale,FontStyle.Regular,GraphicsUnit.Pixel); if(previous!=null && !ReferenceEquals(previous,Font)) previous.Dispose(); }
   // The region cuts a 22-pixel diagonal off the top-right and bottom-left corners, matching the
   // outline OnPaint draws; the old region is disposed after the swap.
   using(GraphicsPath path=new GraphicsPath()){ path.AddPolygon(new[]{new Point(0,0),new Point(ClientSize.Width-(int)(22*scale),0),new Point(ClientSize.Width,(int)(22*scale)),new Point(ClientSize.Width,ClientSize.Height),new Point((int)(22*scale),ClientSize.Height),new Point(0,ClientSize.Height-(int)(22*scale))}); Region previous=Region; Region=new Region(path); if(previous!=null) previous.Dispose(); }
  }
  [StructLayout(LayoutKind.Sequential)] private struct NativeRect { public int left; public int top; public int right; public int bottom; }
  protected override void WndProc(ref Message m){
   const int WmDpiChanged=0x02E0;
   if(m.Msg==WmDpiChanged){
    // For a DPI change message the low word of WParam is the new DPI, and LParam points to the
    // rectangle the system suggests.
    scale=Math.Max(1f,(m.WParam.ToInt64()&0xffff)/96f);
    NativeRect suggested=(NativeRect)Marshal.PtrToStructure(m.LParam,typeof(NativeRect));
    // Only the suggested position is used; the size is rebuilt from the fixed 760 by 430 layout at
    // the new scale.
    SetBounds(suggested.left,suggested.top,(int)(760*scale),(int)(430*scale));
    LayoutControls(); Invalidate(); return;
   }
   base.WndProc(ref m);
  }
  /// <summary>
  /// Reading Handle creates the window without showing it, so BeginInvoke can queue work. In
  /// message-only mode the error is shown at once, the exit button takes the primary slot and a
  /// failed report is written.
  /// </summary>
  public void Start(){ _=Handle; BeginInvoke(new Action(async ()=>{ if(messageOnly!=null){ ShowError(new InvalidOperationException(messageOnly)); retry.Visible=false; exit.Visible=true; exit.Primary=true; exit.Text=DesktopLocale.T("知道了"); exit.SetBounds((int)(48*scale),(int)(334*scale),(int)(190*scale),(int)(42*scale)); exit.Focus(); WriteReport(false,messageOnly); } else await Run(); })); }
  private void Reveal(){ if(revealed||finished) return; revealed=true; ShowInTaskbar=true; Show(); animation.Start(); }
  /// <summary>
  /// While busy this only marks the request and cancels the token; the actual Close happens in
  /// Run's finally block.
  /// </summary>
  private void RequestClose(){ if(finished)return; if(busy){ closingRequested=true; latest.message=DesktopLocale.T("正在安全结束准备"); close.Enabled=false; if(cancellation!=null) cancellation.Cancel(); Invalidate(); return; } finished=true; Close(); }
  /// <summary>
  /// When an updater exists, its result object is reused and stamped with this run's outcome;
  /// failures to write the report are ignored.
  /// </summary>
  private void WriteReport(bool ok,string error){ if(report==null) return; try{ Outcome outcome=updater==null?new Outcome():updater.result; outcome.ok=ok; outcome.error=error; outcome.launchedInstances=launchedInstances; outcome.windowShown=revealed; File.WriteAllText(report,new JavaScriptSerializer().Serialize(outcome),new UTF8Encoding(false)); }catch{} }
  /// <summary>
  /// Re-entry is blocked while busy or after finishing. Each run gets a fresh token source,
  /// progress state, stopwatch and reveal timer.
  /// </summary>
  private async Task Run(){ if(busy||finished)return; busy=true; closingRequested=false; details=false; errorText=""; retry.Visible=false; exit.Visible=false; close.Enabled=true; latest=new Progress{ message=DesktopLocale.T("正在连接更新服务"), percent=0 }; pendingProgress=null; cancellation=new CancellationTokenSource(); elapsed.Restart(); revealTimer.Start(); animation.Start(); Invalidate();
   try{
    // The progress callback only swaps the report into the slot, so it can be called from the
    // worker thread.
    if(updater==null) updater=new Updater(root); updater.progress=progress=>Interlocked.Exchange(ref pendingProgress,progress);
    // Checking the token after Update turns a cancellation that the updater did not throw into an
    // exception before any launch.
    await Task.Run(()=>updater.Update(cancellation.Token)); cancellation.Token.ThrowIfCancellationRequested();
    latest.message=DesktopLocale.T("正在进入游戏"); Invalidate();
    // Each finished launch is counted before the next starts, so a failure midway leaves
    // launchedInstances equal to the windows already opened.
    while(launchedInstances<requestedInstances){
     // The returned Process is disposed immediately, which releases only this object's handle.
     using(Process process=await Task.Run(()=>updater.Launch(cancellation.Token,null))) {}
     launchedInstances++;
    }
    // In the catch block an exception raised after a close request is not shown, since the finally
    // block will close the form; otherwise the form stays open with retry and exit buttons.
    WriteReport(true,null); finished=true;
   }catch(Exception error){ if(!closingRequested){ ShowError(error); WriteReport(false,error.Message); } }
   finally{ busy=false; revealTimer.Stop(); cancellation.Dispose(); cancellation=null; if(finished || closingRequested){ finished=true; Close(); } else { retry.Visible=true; exit.Visible=true; retry.Focus(); Invalidate(); } }
  }
  /// <summary>
  /// Starts from a generic title and help, then narrows by exception type; the network branch comes
  /// before the IOException branch.
  /// </summary>
  private void ShowError(Exception error){ errorText=DesktopLocale.T(error.Message); errorTitle=DesktopLocale.T("暂时无法进入雪原"); errorHelp=DesktopLocale.T("请重新检查更新，或稍后再试。"); retry.Text=DesktopLocale.T("重新检查");
   if(error is LauncherNetworkException || error is WebException || error is SocketException) { errorTitle=DesktopLocale.T("连接暂时中断"); errorHelp=DesktopLocale.T("检查网络后重试，已下载的内容会保留。"); retry.Text=DesktopLocale.T("重新连接"); }
   else if(error is UnauthorizedAccessException) { errorTitle=DesktopLocale.T("无法写入游戏目录"); errorHelp=DesktopLocale.T("请确认安装目录可写，或使用安装包修复。"); }
   else if(error is UpdateBusyException) { errorTitle=DesktopLocale.T("暂时无法完成准备"); errorHelp=DesktopLocale.T("Another update is running. Please wait, then retry."); }
   else if(error is IOException && !(error is InvalidDataException)) { errorTitle=DesktopLocale.T("暂时无法完成准备"); errorHelp=errorText.Contains(DesktopLocale.T("磁盘"))?DesktopLocale.T("请清理磁盘空间后重新检查。"):DesktopLocale.T("请确认安装目录可写，或使用安装包修复。"); }
   else if(error is InvalidDataException) { errorTitle=DesktopLocale.T("更新尚未通过校验"); errorHelp=DesktopLocale.T("为保证文件完整，校验通过后才会启动游戏。"); }
   // A server mention in the message overrides whatever the type checks chose.
   if(errorText.Contains(DesktopLocale.T("服务器"))) { errorTitle=DesktopLocale.T("服务器暂时不可用"); errorHelp=DesktopLocale.T("请稍后重新连接，游戏文件与账号资料不会被清除。"); retry.Text=DesktopLocale.T("重新连接"); }
   // In message-only mode the help line shows the message itself.
   if(messageOnly!=null) { errorTitle=DesktopLocale.T("启动尚未完成"); errorHelp=errorText; }
   // Once any window has opened, the help states how many, since a retry opens only the rest.
   if(launchedInstances>0) errorHelp=DesktopLocale.T("已打开 ")+launchedInstances+DesktopLocale.T(" 个游戏窗口。重试只补开尚未启动的窗口。");
   Text=DesktopLocale.T("冰雪大作战 · ")+errorTitle; Reveal(); Invalidate(); }
  /// <summary>
  /// Outside the "en" locale the display family is replaced by the body family, except for the
  /// literal brand text.
  /// </summary>
  private void TextAt(Graphics g,string text,FontFamily family,float size,Color color,RectangleF rect,bool right=false){ text=DesktopLocale.T(text); if(ReferenceEquals(family,brand.Display) && DesktopLocale.Locale!="en" && text!="ICE CLASH") family=brand.Body;
   using(Font font=new Font(family,size,FontStyle.Regular,GraphicsUnit.Pixel)) using(SolidBrush brush=new SolidBrush(color)) using(StringFormat format=new StringFormat{Alignment=right?StringAlignment.Far:StringAlignment.Near,LineAlignment=StringAlignment.Near,Trimming=StringTrimming.EllipsisCharacter}) g.DrawString(text,font,brush,rect,format); }
  /// <summary>
  /// Draws six spokes 60 degrees apart, each with two short barbs branching from 62 percent of its
  /// length.
  /// </summary>
  private void SnowMark(Graphics g,float x,float y,float size){ using(Pen pen=new Pen(Color.FromArgb(117,237,251),2f)) for(int i=0;i<6;i++){ double a=i*Math.PI/3; float c=(float)Math.Cos(a),s=(float)Math.Sin(a); g.DrawLine(pen,x,y,x+c*size,y+s*size); float junctionX=x+c*size*.62f,junctionY=y+s*size*.62f; g.DrawLine(pen,junctionX,junctionY,junctionX+c*size*.08f-s*size*.27f,junctionY+s*size*.08f+c*size*.27f); g.DrawLine(pen,junctionX,junctionY,junctionX+c*size*.08f+s*size*.27f,junctionY+s*size*.08f-c*size*.27f); } }
  /// <summary>
  /// Painting uses the fixed 760 by 430 layout; ScaleTransform maps it to the real client size.
  /// </summary>
  protected override void OnPaint(PaintEventArgs e){ base.OnPaint(e); Graphics g=e.Graphics; g.ScaleTransform(scale,scale); g.SmoothingMode=SmoothingMode.AntiAlias; g.TextRenderingHint=TextRenderingHint.AntiAliasGridFit; using(LinearGradientBrush bg=new LinearGradientBrush(new Rectangle(0,0,760,430),Color.FromArgb(10,35,51),Color.FromArgb(4,15,26),40f)) g.FillRectangle(bg,0,0,760,430);
    // The artwork is clipped to the top-right panel, then two gradients fade it toward the left
    // edge and toward the bottom.
    if(artwork!=null){ GraphicsState h=g.Save(); g.SetClip(new Rectangle(330,0,430,253)); g.DrawImage(artwork,new Rectangle(120,-38,675,338)); g.Restore(h); using(LinearGradientBrush l=new LinearGradientBrush(new Rectangle(325,0,435,260),Color.FromArgb(255,7,25,39),Color.FromArgb(42,5,20,34),0f)) g.FillRectangle(l,325,0,435,260); using(LinearGradientBrush l=new LinearGradientBrush(new Rectangle(330,110,430,157),Color.FromArgb(0,6,21,33),Color.FromArgb(255,6,21,33),90)) g.FillRectangle(l,330,110,430,157); }
    using(Pen framePen=new Pen(Color.FromArgb(55,106,124))) g.DrawLines(framePen,new[]{new Point(0,0),new Point(738,0),new Point(759,21),new Point(759,429),new Point(22,429),new Point(0,407),new Point(0,0)}); using(Pen hi=new Pen(Color.FromArgb(126,241,251),2f)){ g.DrawLine(hi,28,1,148,1); g.DrawLine(hi,759,305,759,370); }
    SnowMark(g,61,47,15); TextAt(g,"ICE CLASH",brand.Body,11,Color.FromArgb(160,214,228),new RectangleF(88,37,220,24)); TextAt(g,DesktopLocale.T("冰雪大作战"),brand.Display,49,Color.FromArgb(230,251,255),new RectangleF(44,83,430,67)); TextAt(g,DesktopLocale.T("雪原已就位，下一场等你。"),brand.Body,13,Color.FromArgb(145,179,195),new RectangleF(48,160,360,27));
    using(Pen divider=new Pen(Color.FromArgb(37,70,88))) g.DrawLine(divider,48,214,712,214); bool isError=!string.IsNullOrEmpty(errorText); TextAt(g,isError?errorTitle:(latest.downloading?DesktopLocale.T("正在更新，马上出发"):DesktopLocale.T("正在准备雪原")),brand.Display,28,isError?Color.FromArgb(255,205,136):Color.FromArgb(217,250,255),new RectangleF(46,240,584,40));
    // The error view ends painting here, so no progress bar or byte counts appear with an error.
    if(isError){ TextAt(g,details?errorText:errorHelp,brand.Body,14,Color.FromArgb(174,201,213),new RectangleF(48,282,663,42)); TextAt(g,details?DesktopLocale.T("收起详情  ↑"):DesktopLocale.T("查看详情  ↓"),brand.Body,11,Color.FromArgb(100,156,179),new RectangleF(48,397,645,20)); return; }
    TextAt(g,latest.message,brand.Body,13,Color.FromArgb(164,200,214),new RectangleF(48,286,575,23)); TextAt(g,latest.percent+"%",brand.Body,19,Color.FromArgb(160,243,250),new RectangleF(636,281,77,32),true);
    // Percent is clamped to 0 to 100 before scaling, so 50 gives 332 of the 664 pixel track.
    using(SolidBrush track=new SolidBrush(Color.FromArgb(19,47,63))) g.FillRectangle(track,48,330,664,5); float width=664*Math.Max(0,Math.Min(100,latest.percent))/100f;
    if(width>0) using(LinearGradientBrush fill=new LinearGradientBrush(new RectangleF(48,330,Math.Max(1,width),5),Color.FromArgb(43,168,201),Color.FromArgb(160,247,252),0f)) g.FillRectangle(fill,48,330,width,5);
    // At 0 percent an 80-pixel block slides along the track; pulse modulo 75 times 7.1 reaches
    // 525.4, keeping its right end within the track.
    if(latest.percent==0) using(SolidBrush indeterminate=new SolidBrush(Color.FromArgb(110,224,240))) g.FillRectangle(indeterminate,48+(pulse%75)*7.1f,330,80,5);
    // Byte counts are divided by 1048576, so 5242880 bytes reads as 5.00 MB.
    string left=latest.downloadedBytes>0?DesktopLocale.T("本次更新文件  ")+(latest.downloadedBytes/1048576.0).ToString("0.00")+" MB":DesktopLocale.T("完成后自动进入游戏"); TextAt(g,left,brand.Body,12,Color.FromArgb(122,169,187),new RectangleF(48,353,435,25));
    if(latest.downloading) TextAt(g,(latest.bytesPerSecond/1048576.0).ToString("0.00")+" MB/s",brand.Body,12,Color.FromArgb(122,169,187),new RectangleF(544,353,168,25),true);
    TextAt(g,DesktopLocale.T("更新通过校验后自动启动  /  联网更新会使用流量"),brand.Body,11,Color.FromArgb(85,128,148),new RectangleF(48,397,654,20)); }
 }
}
