using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
namespace RalriZo {
 /// <summary>
 /// A flat button with the launcher frame's cut corners (top-right and bottom-left). Primary fills
 /// it with the ice accent; IconOnly drops the frame so only the glyph shows, lit on hover.
 /// </summary>
 public sealed class CutButton : Button {
  private bool primary, iconOnly, hover, pressed;
  public bool Primary { get { return primary; } set { primary=value; Invalidate(); } }
  public bool IconOnly { get { return iconOnly; } set { iconOnly=value; Invalidate(); } }
  public CutButton(){ SetStyle(ControlStyles.UserPaint|ControlStyles.AllPaintingInWmPaint|ControlStyles.OptimizedDoubleBuffer|ControlStyles.ResizeRedraw,true); FlatStyle=FlatStyle.Flat; FlatAppearance.BorderSize=0; Cursor=Cursors.Hand; BackColor=Color.FromArgb(5,17,28); ForeColor=Color.FromArgb(222,245,248); }
  protected override void OnMouseEnter(EventArgs e){ hover=true; Invalidate(); base.OnMouseEnter(e); }
  protected override void OnMouseLeave(EventArgs e){ hover=pressed=false; Invalidate(); base.OnMouseLeave(e); }
  protected override void OnMouseDown(MouseEventArgs e){ pressed=e.Button==MouseButtons.Left; Invalidate(); base.OnMouseDown(e); }
  protected override void OnMouseUp(MouseEventArgs e){ pressed=false; Invalidate(); base.OnMouseUp(e); }
  /// <summary>
  /// The cut is a quarter of the height, so a 42-pixel button loses about 10 pixels at each corner,
  /// in proportion to the window's 22 of 430.
  /// </summary>
  private PointF[] Outline(){ float w=Width-1,h=Height-1,c=iconOnly?0:Height/4f; return new[]{new PointF(0,0),new PointF(w-c,0),new PointF(w,c),new PointF(w,h),new PointF(c,h),new PointF(0,h-c)}; }
  protected override void OnPaint(PaintEventArgs e){
   Graphics g=e.Graphics; g.SmoothingMode=SmoothingMode.AntiAlias; g.Clear(Parent!=null?Parent.BackColor:BackColor);
   Color fill=primary?(pressed?Color.FromArgb(74,190,214):hover?Color.FromArgb(160,247,252):Color.FromArgb(117,237,251)):(pressed?Color.FromArgb(23,58,76):hover?Color.FromArgb(17,45,61):Color.FromArgb(9,29,43));
   Color text=!Enabled?Color.FromArgb(70,100,114):primary?Color.FromArgb(4,20,31):(iconOnly&&hover?Color.FromArgb(126,241,251):ForeColor);
   if(!iconOnly||hover){ using(SolidBrush brush=new SolidBrush(iconOnly?Color.FromArgb(17,45,61):fill)) g.FillPolygon(brush,Outline()); }
   if(!iconOnly&&!primary){ using(Pen pen=new Pen(Focused?Color.FromArgb(126,241,251):Color.FromArgb(55,106,124))) g.DrawPolygon(pen,Outline()); }
   TextRenderer.DrawText(g,Text,Font,ClientRectangle,text,TextFormatFlags.HorizontalCenter|TextFormatFlags.VerticalCenter|TextFormatFlags.SingleLine|TextFormatFlags.EndEllipsis);
  }
 }
}
