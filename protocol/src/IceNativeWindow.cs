/*
 * Replaces the system title bar and frame of an existing window in this process with a
 * custom-painted one by subclassing its window procedure. Attach installs WindowProc, strips the
 * caption from the style, turns off DWM frame rendering and resizes the outer window so the client
 * area keeps its screen position and size. WindowProc then reserves a header strip and thin
 * borders, answers hit tests itself and draws through Paint, which builds DPI-scaled GDI objects
 * in EnsureArt. Button clicks, close requests and fullscreen keys are not acted on directly: they
 * are queued as Action values that the caller drains with TryTake. Dispose restores the previous
 * procedure, style and DWM policy when this subclass is still the current one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
public sealed class IceNativeWindow : IDisposable
{
    [StructLayout(LayoutKind.Sequential)] struct Point
    {
        public int x; public int y;
        public Point(int x, int y) { this.x = x; this.y = y; }
    }
    /// <summary>
    /// Public because it appears in signatures; its four ints are laid out in the same order as the
    /// Win32 RECT.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)] public struct Rect { public int left,top,right,bottom; }
    [StructLayout(LayoutKind.Sequential)] struct Style { public uint oldStyle,newStyle; }
    /// <summary>
    /// Laid out for TrackMouseEvent; size must be filled in with the struct's own marshalled size
    /// before the call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)] struct Track { public uint size,flags; public IntPtr window; public uint hover; }
    /// <summary>
    /// Field order mirrors MINMAXINFO, so WM_GETMINMAXINFO data can be read and written through
    /// this struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)] struct MinMax { public Point reserved,maxSize,maxPosition,minTrack,maxTrack; }
    /// <summary>
    /// size must hold the marshalled size of this struct, or GetMonitorInfo fails.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)] struct MonitorInfo { public int size; public Rect monitor;public Rect work;public int flags; }
    const int GWL_STYLE=-16, GWLP_WNDPROC=-4;
    const long Caption=0xC00000L, ThickFrame=0x40000L, SystemMenu=0x80000L, MinBox=0x20000L, MaxBox=0x10000L;
    const uint FrameChanged=0x20, NoActivate=0x0010, NoZOrder=0x0004, NoMove=0x0002, NoSize=0x0001;
    const int DwmNcRenderingEnabled=1, DwmNcRenderingPolicy=2, NcRenderingDisabled=1, NcRenderingEnabled=2;
    const int SwMinimize=6, SwRestore=9, SwMaximize=3;
    const uint RdwInvalidate=0x0001, RdwFrame=0x0400;
    const uint MonitorDefaultToNearest=2;
    const uint TmeLeave=0x0002, TmeNonClient=0x0010;
    /// <summary>
    /// Values are the standard WM_NCHITTEST results; the buttons reuse them so a hit code can be
    /// compared directly with hovered.
    /// </summary>
    const int HitCaption=2, HitMinimize=8, HitMaximize=9, HitClose=20;
    const int ButtonMinimize=HitMinimize, ButtonMaximize=HitMaximize, ButtonClose=HitClose;
    const uint WmClose=0x0010, WmSize=0x0005, WmGetMinMaxInfo=0x0024, WmStyleChanging=0x007C;
    const uint WmNcCalcSize=0x0083, WmNcHitTest=0x0084, WmNcPaint=0x0085, WmNcActivate=0x0086;
    const uint WmNcMouseMove=0x00A0, WmNcLButtonDown=0x00A1, WmNcLButtonDblClk=0x00A3;
    const uint WmKeyDown=0x0100, WmSysKeyDown=0x0104, WmSysCommand=0x0112;
    const uint WmNcMouseLeave=0x02A2, WmDpiChanged=0x02E0;
    const uint WmDwmCompositionChanged=0x031E, WmDwmNcRenderingChanged=0x031F;
    const int ScClose=0xF060, ScMaximize=0xF030;
    const int VkF11=0x7A, VkReturn=0x0D;
    const uint CharsetDefault=1, CleartypeQuality=5, DiNormal=3;
    const int Transparent=1;
    const uint DtSingleLine=0x0020, DtNoPrefix=0x0800;
    public enum Action { Minimize, Maximize, Close, Fullscreen }
    /// <summary>
    /// previous is the procedure that was replaced and receives every message WindowProc does not
    /// consume; callbackAddress is compared in Dispose to tell whether this subclass is still the
    /// current one.
    /// </summary>
    IntPtr window, previous, callbackAddress;
    /// <summary>
    /// Held in a field so the delegate behind callbackAddress is not collected while native code
    /// can still call it.
    /// </summary>
    Procedure callback;
    /// <summary>
    /// Static, so delegates added in Dispose stay alive for the rest of the process.
    /// </summary>
    static readonly List<Procedure> retained=new List<Procedure>();
    long initialStyle;
    /// <summary>
    /// tracking records an active TrackMouseEvent request; compositorChanged is set by DWM
    /// notifications and makes Configure switch frame rendering off again.
    /// </summary>
    bool disposed, tracking, dwmPolicyCaptured, compositorChanged;
    /// <summary>
    /// hovered is the hit code of the button under the cursor, or 0 for none.
    /// </summary>
    int hovered, initialDwmPolicy;
    IntPtr fontResource, icon, titleFont, smallFont;
    byte[] iconBytes;
    /// <summary>
    /// Starts at 0, so the first EnsureArt call always builds the art.
    /// </summary>
    int artDpi;
    IntPtr background, lower, facet, button, hover, closeHover, borderPen, detailPen, iconPen;
    public IntPtr Handle { get { return window; } }
    bool windowed=true;
    readonly Queue<Action> actions=new Queue<Action>();
    readonly List<IntPtr> gdi=new List<IntPtr>();
    public bool Valid { get { return window != IntPtr.Zero && IsWindow(window); } }
    public bool Maximized { get { return Valid && IsZoomed(window) != false; } }
    public bool Minimized { get { return Valid && IsIconic(window) != false; } }
    public int HeaderHeight { get { return windowed ? Scale(44) : 0; } }
    public int BorderWidth { get { return windowed ? Math.Max(1,Scale(1)) : 0; } }
    /// <summary>
    /// Converts 96-DPI pixels to the window's DPI, rounded and at least 1; for example Scale(44) at
    /// 144 DPI gives 66, and with no valid window the factor is 1.
    /// </summary>
    int Scale(int value) { return Math.Max(1,(int)Math.Round(value*(long)(Valid?Dpi(window):96)/96.0)); }
    /// <summary>
    /// Clears the caption and resizing frame, then adds the system menu and minimize and maximize
    /// boxes; the resizing frame is added back only when windowed, so only windowed mode keeps edge
    /// resizing.
    /// </summary>
    public static long BorderlessStyle(long style,bool windowed) { return (style & ~(Caption|ThickFrame)) | SystemMenu | MinBox | MaxBox | (windowed ? ThickFrame : 0); }
    /// <summary>
    /// Coordinates are relative to the window's top-left corner. Corners are tested before single
    /// edges, so a point inside both edge bands resizes diagonally; resize edges are skipped when
    /// maximized.
    /// </summary>
    public static int HitTest(int x,int y,int width,int height,int edge,int header,int buttonWidth,bool maximized,bool windowed)
    {
        if(x<0||y<0||x>=width||y>=height)return 0; // HTNOWHERE
        if(!windowed)return 1; // HTCLIENT keeps fullscreen clicks in Unity.
        if(!maximized)
        {
            bool left=x<edge,right=x>=width-edge,top=y<edge,bottom=y>=height-edge;
            if(top&&left)return 13; if(top&&right)return 14; if(bottom&&left)return 16; if(bottom&&right)return 17;
            if(left)return 10; if(right)return 11; if(top)return 12; if(bottom)return 15;
        }
        // Buttons are laid out from the right: with width 1000 and buttonWidth 48, x at or past
        // 952 is close, 904 to 951 maximize, 856 to 903 minimize.
        if(y<header)
        {
            if(x>=width-buttonWidth)return HitClose;
            if(x>=width-buttonWidth*2)return HitMaximize;
            if(x>=width-buttonWidth*3)return HitMinimize;
            return HitCaption;
        }
        return 1; // Unity renders this area; do not let Windows treat it as a caption.
    }
    public static IntPtr FindCurrentUnityWindow()
    {
        // found is captured by the callback; returning false ends EnumWindows at the first visible
        // window of this process whose class is UnityWndClass, otherwise the result stays
        // IntPtr.Zero.
        IntPtr found=IntPtr.Zero; uint own=GetCurrentProcessId();
        EnumWindows(delegate(IntPtr h,IntPtr p)
        { uint pid; GetWindowThreadProcessId(h,out pid); if(pid!=own||!IsWindowVisible(h))return true;
          var name=new System.Text.StringBuilder(96); GetClassName(h,name,name.Capacity);
          if(name.ToString()!="UnityWndClass")return true; found=h; return false; },IntPtr.Zero);
        return found;
    }
    public void LoadArt(byte[] font,byte[] brandIcon)
    {
        // Registers the font in memory only once; EnsureArt can then create fonts by face name.
        // The icon bytes are only stored and are parsed by EnsureArt when it next rebuilds the art
        // for a new DPI.
        if(fontResource==IntPtr.Zero&&font!=null&&font.Length>0)
        {
            uint fonts=0; fontResource=AddFontMemResourceEx(font,(uint)font.Length,IntPtr.Zero,ref fonts);
        }
        iconBytes=brandIcon;
    }
    public bool Attach(IntPtr value,bool isWindowed=true)
    {
        // Only one window can be attached per instance, and never after Dispose.
        if(disposed||window!=IntPtr.Zero||value==IntPtr.Zero||!IsWindow(value))return false;
        uint pid; GetWindowThreadProcessId(value,out pid); if(pid!=GetCurrentProcessId())return false;
        window=value; windowed=isWindowed;
        // Saved so Dispose can put the original style back.
        initialStyle=GetLong(window,GWL_STYLE).ToInt64();
        // Client size and its screen origin are read before any change, because the new frame
        // sizes are applied around them.
        Rect priorClient; GetClientRect(window,out priorClient); Point priorOrigin=new Point();
        ClientToScreen(window,ref priorOrigin);
        callback=WindowProc; callbackAddress=Marshal.GetFunctionPointerForDelegate(callback);
        // The subclass has to be in place before the style changes, so that WM_STYLECHANGING and
        // WM_NCCALCSIZE triggered below already reach WindowProc. A zero result means installation
        // failed, and the instance stays detached.
        previous=SetLong(window,GWLP_WNDPROC,callbackAddress);
        if(previous==IntPtr.Zero){ window=IntPtr.Zero; return false; }
        SetWindowText(window,"ICE CLASH");
        try
        {
            // The current rendering state is stored as an enabled or disabled policy so Dispose
            // can restore it; older systems without dwmapi or the export skip this and
            // dwmPolicyCaptured stays false.
            int renderingEnabled; dwmPolicyCaptured=DwmGetWindowAttribute(window,DwmNcRenderingEnabled,out renderingEnabled,4)==0;
            initialDwmPolicy=renderingEnabled==0?NcRenderingDisabled:NcRenderingEnabled;
        }
        catch(DllNotFoundException) {}
        catch(EntryPointNotFoundException) {}
        DisableStockFrame();
        SetLong(window,GWL_STYLE,new IntPtr(BorderlessStyle(initialStyle,windowed)));
        // Grows the outer rectangle by the new frame so the client keeps its place; for example a
        // 1280x720 client at 96 DPI becomes a 1282x765 window starting 1 pixel left of and 44
        // pixels above the old client origin.
        SetWindowPos(window,IntPtr.Zero,priorOrigin.x-BorderWidth,priorOrigin.y-HeaderHeight,
            priorClient.right+BorderWidth*2,priorClient.bottom+HeaderHeight+BorderWidth,
            FrameChanged|NoZOrder|NoActivate);
        Repaint(); return true;
    }
    public void Configure(bool isWindowed)
    {
        if(!Valid)return;
        // A DWM notification may have turned standard frame rendering back on, so it is switched
        // off again first.
        if(compositorChanged)DisableStockFrame();
        bool changed=windowed!=isWindowed; Rect client; GetClientRect(window,out client); Point origin=new Point();
        // windowed is assigned before the sizes below are computed, so BorderWidth and
        // HeaderHeight already reflect the new mode and become 0 for fullscreen.
        ClientToScreen(window,ref origin); windowed=isWindowed;
        long style=GetLong(window,GWL_STYLE).ToInt64(); long desired=BorderlessStyle(style,windowed);
        if(style!=desired)SetLong(window,GWL_STYLE,new IntPtr(desired));
        // A mode switch resizes the window around its current client area; otherwise, if only the
        // style changed, a FrameChanged refresh makes Windows recompute the frame without moving
        // it.
        if(changed)
        {
            hovered=0;
            SetWindowPos(window,IntPtr.Zero,origin.x-BorderWidth,origin.y-HeaderHeight,
                client.right+BorderWidth*2,client.bottom+HeaderHeight+BorderWidth,
                FrameChanged|NoZOrder|NoActivate);
            Repaint();
        }
        else if(style!=desired)SetWindowPos(window,IntPtr.Zero,0,0,0,0,FrameChanged|NoMove|NoSize|NoZOrder|NoActivate);
    }
    /// <summary>
    /// Sets the outer size so the client area becomes exactly width by height; it does nothing in
    /// fullscreen, when maximized or minimized, or when the size already matches.
    /// </summary>
    public void ResizeClient(int width,int height)
    {
        if(!Valid||!windowed||Maximized||Minimized)return;
        DisableStockFrame();
        Rect client; GetClientRect(window,out client); if(client.right==width&&client.bottom==height)return;
        SetWindowPos(window,IntPtr.Zero,0,0,width+BorderWidth*2,height+HeaderHeight+BorderWidth,
            FrameChanged|NoMove|NoZOrder|NoActivate);
    }
    void DisableStockFrame()
    {
        // Cleared first, so a notification arriving during the call below sets it again.
        compositorChanged=false;
        try
        {
            // Stops DWM from drawing the standard frame over the custom painting.
            int disabled=NcRenderingDisabled; DwmSetWindowAttribute(window,DwmNcRenderingPolicy,ref disabled,4);
        }
        catch(DllNotFoundException) {}
        catch(EntryPointNotFoundException) {}
        Repaint();
    }
    /// <summary>
    /// When the queue is empty, action is set to Close only as a placeholder; callers must check
    /// the return value. The lock pairs with Queue, which runs on the window's thread.
    /// </summary>
    public bool TryTake(out Action action) { lock(actions) { if(actions.Count==0){action=Action.Close;return false;} action=actions.Dequeue(); return true; } }
    /// <summary>
    /// At most 8 actions wait; more are dropped until TryTake drains some.
    /// </summary>
    void Queue(Action value) { lock(actions) { if(actions.Count<8)actions.Enqueue(value); } }
    public void Minimize() { if(Valid)ShowWindow(window,SwMinimize); }
    public void ToggleMaximize() { if(Valid)ShowWindow(window,Maximized?SwRestore:SwMaximize); }
    public bool ClientSize(out int width,out int height) { width=height=0; Rect rect; if(!Valid||!GetClientRect(window,out rect))return false; width=rect.right-rect.left; height=rect.bottom-rect.top; return true; }
    /// <summary>
    /// Invalidates the frame as well as the client, which leads to WM_NCPAINT and so to Paint;
    /// fullscreen has no frame to redraw.
    /// </summary>
    void Repaint() { if(Valid&&windowed)RedrawWindow(window,IntPtr.Zero,IntPtr.Zero,RdwInvalidate|RdwFrame); }
    int NativeHit(IntPtr h,IntPtr position)
    {
        Rect rect; GetWindowRect(h,out rect);
        // lParam packs screen coordinates as signed 16-bit values, so the short casts keep
        // negative positions on monitors left of or above the primary one before they are made
        // window-relative.
        int x=(short)(position.ToInt64()&0xffff)-rect.left, y=(short)((position.ToInt64()>>16)&0xffff)-rect.top;
        return HitTest(x,y,rect.right-rect.left,rect.bottom-rect.top,Scale(5),HeaderHeight,Scale(48),IsZoomed(h)!=false,windowed);
    }
    IntPtr WindowProc(IntPtr h,uint m,IntPtr w,IntPtr l)
    {
        // Exceptions are swallowed so none leaves a native callback, and unconsumed messages still
        // reach the previous procedure.
        try
        {
            // && binds tighter than ||, so any composition change sets the flag, but a rendering
            // change does so only when wParam reports rendering turned on.
            if(m==WmDwmCompositionChanged||m==WmDwmNcRenderingChanged&&w!=IntPtr.Zero)compositorChanged=true;
            if(m==WmNcCalcSize)
            {
                // The proposed window rectangle is the first field whether lParam points to a RECT
                // or to NCCALCSIZE_PARAMS. Insetting it leaves the header and borders as
                // non-client area; in fullscreen both are 0 and the client covers the whole
                // window.
                Rect rect=(Rect)Marshal.PtrToStructure(l,typeof(Rect));
                rect.left+=BorderWidth; rect.right-=BorderWidth; rect.top+=HeaderHeight; rect.bottom-=BorderWidth;
                Marshal.StructureToPtr(rect,l,false); return IntPtr.Zero;
            }
            if(m==WmGetMinMaxInfo&&windowed)
            {
                MinMax limits=(MinMax)Marshal.PtrToStructure(l,typeof(MinMax));
                MonitorInfo info=new MonitorInfo(); info.size=Marshal.SizeOf(typeof(MonitorInfo));
                if(GetMonitorInfo(MonitorFromWindow(h,MonitorDefaultToNearest),ref info))
                {
                    // maxPosition is relative to the monitor, so a maximized window fills the work
                    // area and leaves the taskbar uncovered.
                    limits.maxPosition=new Point(info.work.left-info.monitor.left,info.work.top-info.monitor.top);
                    limits.maxSize=new Point(info.work.right-info.work.left,info.work.bottom-info.work.top);
                }
                // Minimum tracking size keeps at least a 640x400 client area plus the frame.
                limits.minTrack=new Point(640+BorderWidth*2,400+HeaderHeight+BorderWidth);
                Marshal.StructureToPtr(limits,l,false);return IntPtr.Zero;
            }
            // Any style set later by other code is rewritten the same way, so the caption cannot
            // return; the message still goes on to the previous procedure.
            if(m==WmStyleChanging&&w.ToInt64()==GWL_STYLE)
            {
                Style style=(Style)Marshal.PtrToStructure(l,typeof(Style));
                style.newStyle=(uint)BorderlessStyle(style.newStyle,windowed);
                Marshal.StructureToPtr(style,l,false);
            }
            if(m==WmNcHitTest) return new IntPtr(NativeHit(h,l));
            // Paints the custom frame instead of the default one; returning 1 for WM_NCACTIVATE
            // lets the activation change go ahead without default drawing.
            if(m==WmNcActivate||m==WmNcPaint) { Paint(); if(m==WmNcActivate)return new IntPtr(1); return IntPtr.Zero; }
            if(m==WmNcMouseMove&&windowed)
            {
                // wParam carries the hit-test code under the cursor; anything other than a button
                // counts as none.
                int button=w.ToInt32(); if(button!=ButtonMinimize&&button!=ButtonMaximize&&button!=ButtonClose)button=0;
                if(button!=hovered){hovered=button;Repaint();}
                if(!tracking)
                {
                    // Asks for WM_NCMOUSELEAVE so the hover highlight can be cleared; tracking is
                    // true only if the request succeeded, and it is renewed after each leave.
                    Track track=new Track{size=(uint)Marshal.SizeOf(typeof(Track)),flags=TmeLeave|TmeNonClient,window=h};
                    tracking=TrackMouseEvent(ref track);
                }
            }
            if(m==WmNcMouseLeave)
            {
                tracking=false;
                if(hovered!=0){hovered=0;Repaint();}
            }
            if(m==WmNcLButtonDown)
            {
                int hit=w.ToInt32();
                // Button presses are consumed and queued; other presses fall through so the
                // default handler can still move the window by the caption or resize it by the
                // edges.
                if(hit==HitMinimize||hit==HitMaximize||hit==HitClose)
                {
                    Queue(hit==HitClose?Action.Close:(hit==HitMaximize?Action.Maximize:Action.Minimize));
                    return IntPtr.Zero;
                }
            }
            if(m==WmNcLButtonDblClk && w.ToInt32()==HitCaption){Queue(Action.Maximize);return IntPtr.Zero;}
            // Close and maximize requests are queued instead of passed on, so the window does not
            // close or maximize by itself. The low four bits of a system command are used
            // internally, hence the 0xfff0 mask.
            if(m==WmClose||(m==WmSysCommand&&(w.ToInt64()&0xfff0)==ScClose)){Queue(Action.Close);return IntPtr.Zero;}
            if(m==WmSysCommand&&(w.ToInt64()&0xfff0)==ScMaximize){Queue(Action.Maximize);return IntPtr.Zero;}
            // Matches F11, or Enter with Alt held (WM_SYSKEYDOWN). Bit 30 of lParam is set on
            // auto-repeat, so holding the key queues Fullscreen only once; the key is consumed
            // either way.
            if((m==WmKeyDown&&w.ToInt32()==VkF11)||(m==WmSysKeyDown&&w.ToInt32()==VkReturn)) { if((l.ToInt64()&(1<<30))==0)Queue(Action.Fullscreen); return IntPtr.Zero; }
            if(m==WmSize||m==WmDpiChanged) Repaint();
        }
        catch(Exception) {}
        return CallWindowProc(previous,h,m,w,l);
    }
    /// <summary>
    /// Packs a COLORREF as 0x00BBGGRR; for example Colour(1,2,3) is 0x030201.
    /// </summary>
    static uint Colour(int r,int g,int b) { return (uint)(r|(g<<8)|(b<<16)); }
    /// <summary>
    /// Each created object is recorded in gdi so ClearArt can delete it.
    /// </summary>
    IntPtr Brush(int r,int g,int b) { IntPtr value=CreateSolidBrush(Colour(r,g,b)); gdi.Add(value); return value; }
    IntPtr Pen(int r,int g,int b,int width=1) { IntPtr value=CreatePen(0,width,Colour(r,g,b)); gdi.Add(value); return value; }
    void ClearArt()
    {
        // Deletes brushes, pens and both fonts recorded in gdi, then the icon, which is freed with
        // DestroyIcon instead.
        foreach(var value in gdi)if(value!=IntPtr.Zero)DeleteObject(value);
        gdi.Clear(); if(icon!=IntPtr.Zero)DestroyIcon(icon); icon=IntPtr.Zero;
    }
    void EnsureArt()
    {
        // Art is rebuilt only when the window's DPI differs from the DPI it was last built for.
        int current=(int)Dpi(window); if(artDpi==current)return;
        ClearArt(); artDpi=current;
        background=Brush(5,15,29); lower=Brush(8,28,46); facet=Brush(11,39,61);
        button=Brush(9,29,47); hover=Brush(12,58,78); closeHover=Brush(75,29,44);
        borderPen=Pen(72,194,211,1); detailPen=Pen(23,83,109,1); iconPen=Pen(191,231,239,Math.Max(1,Scale(1)));
        // Negative heights request a character height in pixels, scaled with the DPI.
        titleFont=CreateFont(-Scale(25),0,0,0,400,0,0,0,CharsetDefault,0,0,CleartypeQuality,0,"ZCOOL QingKe HuangYou");
        smallFont=CreateFont(-Scale(9),0,0,0,400,0,0,0,CharsetDefault,0,0,CleartypeQuality,0,"Segoe UI");
        gdi.Add(titleFont); gdi.Add(smallFont);
        // Reads an ICO directory: count at offset 4, then 16-byte entries from offset 6; the loop
        // stops at the count or when an entry would pass the end of the array.
        if(iconBytes!=null && iconBytes.Length>22)
        {
            int count=BitConverter.ToUInt16(iconBytes,4), best=-1, bestDistance=int.MaxValue;
            for(int i=0;i<count && 6+i*16+16<=iconBytes.Length;i++)
            {
                // A width byte of 0 means 256 pixels. The entry nearest Scale(32) wins and ties
                // keep the earlier one; at 144 DPI a 48-pixel entry beats 32 and 64.
                int p=6+i*16, size=iconBytes[p]==0?256:iconBytes[p], distance=Math.Abs(size-Scale(32));
                if(distance<bestDistance){best=p;bestDistance=distance;}
            }
            if(best>=0)
            {
                // Each entry holds the image byte length at +8 and its offset at +12; subtracting
                // from the array length avoids overflowing offset plus length.
                int length=BitConverter.ToInt32(iconBytes,best+8),offset=BitConverter.ToInt32(iconBytes,best+12);
                if(length>0&&offset>=0&&offset<=iconBytes.Length-length)
                {
                    byte[] image=new byte[length]; Buffer.BlockCopy(iconBytes,offset,image,0,length);
                    // 0x00030000 is the format version CreateIconFromResourceEx expects for icon
                    // data.
                    icon=CreateIconFromResourceEx(image,(uint)length,true,0x00030000,Scale(32),Scale(32),0);
                }
            }
        }
    }
    /// <summary>
    /// FillRect does not paint the right and bottom edges, so exactly width by height pixels are
    /// filled.
    /// </summary>
    static void Fill(IntPtr dc,IntPtr brush,int x,int y,int width,int height)
    { Rect r=new Rect{left=x,top=y,right=x+width,bottom=y+height};FillRect(dc,ref r,brush); }
    /// <summary>
    /// The previously selected object is put back so the pen is not left selected in the DC.
    /// </summary>
    static void Line(IntPtr dc,IntPtr pen,int x1,int y1,int x2,int y2)
    { IntPtr old=SelectObject(dc,pen); MoveToEx(dc,x1,y1,IntPtr.Zero); LineTo(dc,x2,y2); SelectObject(dc,old); }
    static void Shape(IntPtr dc,IntPtr brush,IntPtr pen,Point[] points)
    { IntPtr b=SelectObject(dc,brush),p=SelectObject(dc,pen);Polygon(dc,points,points.Length);SelectObject(dc,p);SelectObject(dc,b); }
    /// <summary>
    /// Draws in window coordinates on the window DC, which covers the non-client area set aside by
    /// WM_NCCALCSIZE.
    /// </summary>
    void Paint()
    {
        if(!windowed||!Valid||Minimized)return;
        EnsureArt(); Rect outer; GetWindowRect(window,out outer);
        int width=outer.right-outer.left,height=outer.bottom-outer.top,header=HeaderHeight,border=BorderWidth;
        IntPtr dc=GetWindowDC(window); if(dc==IntPtr.Zero)return;
        int saved=SaveDC(dc);
        try
        {
            // Clipping keeps the header drawing inside the top strip until RestoreDC lifts it for
            // the borders.
            IntersectClipRect(dc,0,0,width,header);
            Fill(dc,background,0,0,width,header); Fill(dc,lower,0,header/2,width,header/2);
            // The facet is a trapezoid from Scale(245) to Scale(155) short of the right edge,
            // shifted left by skew at its bottom; it is skipped when the window is too narrow.
            int skew=Scale(16); int left=Scale(245),right=width-Scale(155);
            if(right>left)
            {
                Shape(dc,facet,detailPen,new[]{new Point(left,0),new Point(right,0),new Point(right-skew,header-1),new Point(left-skew,header-1)});
                Line(dc,detailPen,left+Scale(14),Scale(7),right-Scale(16),Scale(7));
            }
            Line(dc,borderPen,0,header-1,width,header-1);Line(dc,detailPen,0,0,width,0);
            if(icon!=IntPtr.Zero)DrawIconEx(dc,Scale(12),Scale(6),icon,Scale(32),Scale(32),0,IntPtr.Zero,DiNormal);
            SetBkMode(dc,Transparent);SetTextColor(dc,Colour(198,240,245));
            // RestoreDC in the finally block undoes this font selection. The text box stops at
            // Scale(268) or before the button area, whichever is smaller.
            SelectObject(dc,titleFont);Rect text=new Rect{left=Scale(55),top=Scale(8),right=Math.Min(width-Scale(155),Scale(268)),bottom=header-Scale(5)};
            DrawText(dc,"ICE CLASH",-1,ref text,DtSingleLine|DtNoPrefix);
            int buttonWidth=Scale(48); int[] ids={ButtonMinimize,ButtonMaximize,ButtonClose};
            for(int i=0;i<ids.Length;i++)
            {
                // Button i starts buttonWidth*(3-i) from the right edge, matching the ranges in
                // HitTest, with 3 pixels of left inset and chamfered top-left and bottom-right
                // corners.
                int x=width-buttonWidth*(3-i)+Scale(3),y=Scale(6),w=buttonWidth-Scale(8),h=header-Scale(12),c=Scale(5);
                Shape(dc,hovered==ids[i]?(i==2?closeHover:hover):button,hovered==ids[i]?borderPen:detailPen,
                    new[]{new Point(x+c,y),new Point(x+w,y),new Point(x+w,y+h-c),new Point(x+w-c,y+h),new Point(x,y+h),new Point(x,y+c)});
                int cx=x+w/2,cy=y+h/2,s=Scale(5);
                if(i==0)Line(dc,iconPen,cx-s,cy+Scale(3),cx+s,cy+Scale(3));
                else if(i==1){Line(dc,iconPen,cx-s,cy-s,cx+s,cy-s);Line(dc,iconPen,cx+s,cy-s,cx+s,cy+s);Line(dc,iconPen,cx+s,cy+s,cx-s,cy+s);Line(dc,iconPen,cx-s,cy+s,cx-s,cy-s);}
                else {Line(dc,iconPen,cx-s,cy-s,cx+s,cy+s);Line(dc,iconPen,cx-s,cy+s,cx+s,cy-s);}
            }
            // Drops the header clip; the new save gives the finally block a state to restore.
            RestoreDC(dc,saved);saved=SaveDC(dc);
            // Paints the left, right and bottom borders below the header.
            Fill(dc,lower,0,header,border,height-header);Fill(dc,lower,width-border,header,border,height-header);Fill(dc,lower,0,height-border,width,border);
        }
        finally
        {
            RestoreDC(dc,saved); ReleaseDC(window,dc);
        }
    }
    public void Dispose()
    {
        if(disposed)return; disposed=true;
        // Unhooking is only done while WindowProc is still the installed procedure; otherwise a
        // later subclass chains to it, so its delegate is kept alive in retained instead.
        if(Valid && GetLong(window,GWLP_WNDPROC)==callbackAddress)
        {
            SetLong(window,GWLP_WNDPROC,previous);SetLong(window,GWL_STYLE,new IntPtr(initialStyle));
            // Only restored when the original policy was read in Attach.
            if(dwmPolicyCaptured)DwmSetWindowAttribute(window,DwmNcRenderingPolicy,ref initialDwmPolicy,4);
            SetWindowPos(window,IntPtr.Zero,0,0,0,0,FrameChanged|NoMove|NoSize|NoZOrder|NoActivate);
        }
        else if(Valid&&callback!=null)lock(retained)retained.Add(callback); // Still reachable through the later subclass's chain.
        // Art and font are freed whether or not the window was restored.
        ClearArt(); if(fontResource!=IntPtr.Zero)RemoveFontMemResourceEx(fontResource); window=IntPtr.Zero;callback=null;
    }
    /// <summary>
    /// Systems without GetDpiForWindow are treated as 96 DPI.
    /// </summary>
    static uint Dpi(IntPtr h) { try{return GetDpiForWindow(h);}catch(EntryPointNotFoundException){return 96;} }
    /// <summary>
    /// 64-bit processes use the pointer-sized exports; the 32-bit path goes through the int
    /// versions.
    /// </summary>
    static IntPtr GetLong(IntPtr h,int index) { return IntPtr.Size==8?GetWindowLongPtr(h,index):new IntPtr(GetWindowLong(h,index)); }
    static IntPtr SetLong(IntPtr h,int index,IntPtr v) { return IntPtr.Size==8?SetWindowLongPtr(h,index,v):new IntPtr(SetWindowLong(h,index,v.ToInt32())); }
    #region Native application boundary
    delegate bool EnumProc(IntPtr window,IntPtr parameter);
    /// <summary>
    /// The calling convention matches a native window procedure, so this delegate can be installed
    /// with GWLP_WNDPROC.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)] delegate IntPtr Procedure(IntPtr window,uint message,IntPtr wParam,IntPtr lParam);
    [DllImport("kernel32")] static extern uint GetCurrentProcessId();
    [DllImport("dwmapi")] static extern int DwmGetWindowAttribute(IntPtr window,int attribute,out int value,int size);
    [DllImport("dwmapi")] static extern int DwmSetWindowAttribute(IntPtr window,int attribute,ref int value,int size);
    [DllImport("user32")] static extern bool EnumWindows(EnumProc callback,IntPtr parameter);
    [DllImport("user32")] static extern uint GetWindowThreadProcessId(IntPtr window,out uint pid);
    [DllImport("user32",CharSet=CharSet.Unicode)] static extern int GetClassName(IntPtr window,System.Text.StringBuilder value,int capacity);
    [DllImport("user32",CharSet=CharSet.Unicode)] static extern bool SetWindowText(IntPtr window,string value);
    [DllImport("user32")] static extern bool IsWindow(IntPtr window);
    [DllImport("user32")] static extern bool IsWindowVisible(IntPtr window);
    [DllImport("user32")] static extern bool IsZoomed(IntPtr window);
    [DllImport("user32")] static extern bool IsIconic(IntPtr window);
    [DllImport("user32")] static extern bool GetClientRect(IntPtr window,out Rect rect);
    [DllImport("user32")] static extern bool GetWindowRect(IntPtr window,out Rect rect);
    [DllImport("user32")] static extern bool ClientToScreen(IntPtr window,ref Point point);
    [DllImport("user32")] static extern uint GetDpiForWindow(IntPtr window);
    [DllImport("user32",EntryPoint="GetWindowLongW")] static extern int GetWindowLong(IntPtr window,int index);
    [DllImport("user32",EntryPoint="SetWindowLongW")] static extern int SetWindowLong(IntPtr window,int index,int value);
    [DllImport("user32",EntryPoint="GetWindowLongPtrW")] static extern IntPtr GetWindowLongPtr(IntPtr window,int index);
    [DllImport("user32",EntryPoint="SetWindowLongPtrW")] static extern IntPtr SetWindowLongPtr(IntPtr window,int index,IntPtr value);
    [DllImport("user32",EntryPoint="CallWindowProc",CharSet=CharSet.Unicode)] static extern IntPtr CallWindowProc(IntPtr previous,IntPtr window,uint message,IntPtr wParam,IntPtr lParam);
    [DllImport("user32")] static extern bool SetWindowPos(IntPtr window,IntPtr after,int x,int y,int width,int height,uint flags);
    [DllImport("user32")] static extern bool ShowWindow(IntPtr window,int command);
    [DllImport("user32")] static extern IntPtr MonitorFromWindow(IntPtr window,uint flags);
    [DllImport("user32",CharSet=CharSet.Unicode)] static extern bool GetMonitorInfo(IntPtr monitor,ref MonitorInfo value);
    [DllImport("user32")] static extern bool TrackMouseEvent(ref Track value);
    [DllImport("user32")] static extern bool RedrawWindow(IntPtr h,IntPtr rect,IntPtr region,uint flags);
    [DllImport("user32")] static extern IntPtr GetWindowDC(IntPtr h);
    [DllImport("user32")] static extern int ReleaseDC(IntPtr h,IntPtr dc);
    [DllImport("user32")] static extern int FillRect(IntPtr dc,ref Rect rect,IntPtr brush);
    [DllImport("user32",CharSet=CharSet.Unicode)] static extern int DrawText(IntPtr dc,string text,int count,ref Rect rect,uint format);
    [DllImport("user32")] static extern IntPtr CreateIconFromResourceEx(byte[] data,uint size,bool icon,uint version,int width,int height,uint flags);
    [DllImport("user32")] static extern bool DrawIconEx(IntPtr dc,int x,int y,IntPtr icon,int width,int height,uint step,IntPtr brush,uint flags);
    [DllImport("user32")] static extern bool DestroyIcon(IntPtr icon);
    [DllImport("gdi32")] static extern IntPtr AddFontMemResourceEx(byte[] bytes,uint count,IntPtr reserved,ref uint fonts);
    [DllImport("gdi32")] static extern bool RemoveFontMemResourceEx(IntPtr font);
    [DllImport("gdi32")] static extern IntPtr CreateSolidBrush(uint colour);
    [DllImport("gdi32")] static extern IntPtr CreatePen(int style,int width,uint colour);
    [DllImport("gdi32",CharSet=CharSet.Unicode)] static extern IntPtr CreateFont(int height,int width,int escape,int orientation,int weight,uint italic,uint underline,uint strike,uint charset,uint outPrecision,uint clipPrecision,uint quality,uint pitch,string face);
    [DllImport("gdi32")] static extern IntPtr SelectObject(IntPtr dc,IntPtr value);
    [DllImport("gdi32")] static extern bool DeleteObject(IntPtr value);
    [DllImport("gdi32")] static extern int SaveDC(IntPtr dc);
    [DllImport("gdi32")] static extern bool RestoreDC(IntPtr dc,int saved);
    [DllImport("gdi32")] static extern int IntersectClipRect(IntPtr dc,int left,int top,int right,int bottom);
    [DllImport("gdi32")] static extern int SetBkMode(IntPtr dc,int mode);
    [DllImport("gdi32")] static extern uint SetTextColor(IntPtr dc,uint colour);
    [DllImport("gdi32")] static extern bool MoveToEx(IntPtr dc,int x,int y,IntPtr previous);
    [DllImport("gdi32")] static extern bool LineTo(IntPtr dc,int x,int y);
    [DllImport("gdi32")] static extern bool Polygon(IntPtr dc,Point[] points,int count);
    #endregion
}
