using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
  /// <summary>
  /// Borderless dropdown that shows the flowsheet as a drawing. Clicking a drawn item picks it and
  /// raises NodeSelected. Losing focus closes the form.
  /// </summary>
  public class EquipmentFlowsheetPopup : System.Windows.Forms.Form
  {
    #region UnsafeNativeMethods helper class

    private static class UnsafeNativeMethods
    {
      [DllImport("user32.dll", EntryPoint = "PostMessage")]
      internal static extern int PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
    }

    #endregion
    private FlowsheetModel _model;

    /// <summary>
    /// Equipment whose property editor triggered the dropdown.
    /// This node will be marked as initially selected.
    /// </summary>
    private EquipmentNodeBase _selected;

    private EquipmentDrawDictionary _drawnEquipment;
    /// <summary>
    /// Size of the full-size drawing. FindNodeAt uses it to map picture box coordinates back onto
    /// drawing coordinates, because the picture box may hold a smaller thumbnail.
    /// </summary>
    private Rectangle _bitmapSize;

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.PictureBox pictureBox1;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.ToolTip toolTip1;

    /// <summary>
    /// Creates a new instance of the class.
    /// </summary>
    public EquipmentFlowsheetPopup()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Gets or sets the representation of the flowsheet to be displayed within the popup.
    /// </summary>
    public FlowsheetModel FlowsheetModel
    {
      get { return _model; }
      set { _model = value; }
    }

    /// <summary>
    /// Gets or sets the node to be initially highlighted in the dropdown.
    /// </summary>
    public EquipmentNodeBase Selected
    {
      get { return _selected; }
      set { _selected = value; }
    }

    /// <summary>
    /// The form is about to become visible. A new image of the flowsheet with equipment
    /// is drawn so that it can be displayed in the PictureBox on the form.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void EquipmentTreePopup_Shown(object sender, System.EventArgs e)
    {
      _drawnEquipment = new EquipmentDrawDictionary();
      var engine = new EquipmentNodeDrawingSupport();
      UnitSizeInfo sizeInfo;

      // first need to calculate the size to make sure the final image is big enough to contain the flowsheet
      using (Graphics g = Graphics.FromHwnd(this.Handle))
      {
        sizeInfo = engine.Size(g, _model.Root, 0.0f, 0.0f);
      }
      RectangleF sheetSize = engine.InflateSheet(sizeInfo) ;
      // now draw the equipment on a bitmap
      Bitmap bitmap = new Bitmap((int)sheetSize.Width, (int)sheetSize.Height);
      using (Graphics g = Graphics.FromImage(bitmap))
      {
        g.FillRectangle(Brushes.White, 0.0f, 0.0f, sheetSize.Width, sheetSize.Height);
        g.SmoothingMode = SmoothingMode.AntiAlias;
        // Shifts the drawing so that content with negative bounds lands inside the bitmap with a
        // one-pixel margin. For example, a sheet X of -20 gives an origin x of 21.
        PointF origin = new PointF(1.0f-sheetSize.X, 1.0f-sheetSize.Y);
        engine.Draw(g, origin, _drawnEquipment, null, _model.Root, 0.0f, 0.0f);
        // sheetSize is reused as the out variable. From here on it holds the selected node's drawn
        // rectangle, not the sheet size.
        if (_selected != null && _drawnEquipment.TryGetValue(_selected, out sheetSize))
        {
          engine.AddSelection(g, sheetSize);
        }
      }
      _bitmapSize = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
      // limit dimensions of image, and ensure maintenance of aspect ratio.
      var scale = Math.Sqrt(62500.0 / (bitmap.Width * bitmap.Height));
      if (scale < 1.0)
      {
        pictureBox1.Image = bitmap.GetThumbnailImage((int)(bitmap.Width * scale), (int)(bitmap.Height * scale), null, IntPtr.Zero);
        bitmap.Dispose();
      }
      else
      {
        pictureBox1.Image = bitmap;
      }
    }

    /// <summary>
    /// An event that is raised if a user explicitly selects a node on the image.
    /// </summary>
    public event System.EventHandler NodeSelected;

    /// <summary>
    /// The form is about to lose focus. Close the form if this occurs.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void EquipmentTreePopup_Deactivate(object sender, System.EventArgs e)
    {
      this.Close();
    }

    /// <summary>
    /// Converts a mouse point into full-size drawing coordinates. If the bitmap is smaller than the
    /// client area, the image is treated as centred and half the slack is subtracted. Otherwise the
    /// point is scaled by bitmap/picture box size. For example, a 1000-wide bitmap in a 250-wide
    /// box maps x=100 to 400.
    /// </summary>
    private EquipmentNodeBase FindNodeAt(Point location)
    {
      int x;
      if (_bitmapSize.Width < pictureBox1.ClientSize.Width)
      {
        x = (location.X - (pictureBox1.Width - _bitmapSize.Width) / 2);
      }
      else
      {
        x = (location.X * _bitmapSize.Width) / pictureBox1.Width;
      }
      int y;
      if (_bitmapSize.Height < pictureBox1.ClientSize.Height)
      {
        y = location.Y - (pictureBox1.Height - _bitmapSize.Height) / 2;
      }
      else
      {
        y = (location.Y * _bitmapSize.Height) / pictureBox1.Height;
      }

      return _drawnEquipment.FindNodeAtPoint(new Point(x, y));
    }

    /// <summary>
    /// Finds the equipment node that matches what was clicked, and records that as
    /// the one to be selected by the hosting cell. Raises an event if the selected
    /// node has changed. Starts the process of closing the form.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void pictureBox1_MouseClick(object sender, MouseEventArgs e)
    {
      EquipmentNodeBase node = FindNodeAt(e.Location);
      // A click on empty space does nothing, and the popup stays open.
      if (node != null)
      {
        // set the selected node
        _selected = node;
        // raise the event
        if (NodeSelected != null)
        {
          NodeSelected(_selected, new System.EventArgs());
        }
        // to close the form, post the close so that it is processed asynchronously.
        // This will reset the focus to the grid row. Else the focus will go to the dialog and stay there.
        this.BeginInvoke(new MethodInvoker(this.Close));
      }
    }

    private void pictureBox1_MouseMove(object sender, MouseEventArgs e)
    {
      EquipmentNodeBase node = FindNodeAt(e.Location);
      if (node == null)
      {
        pictureBox1.Cursor = Cursors.Arrow;
        toolTip1.SetToolTip(pictureBox1, string.Empty);
      }
      else
      {
        pictureBox1.Cursor = Cursors.Hand;
        // The description goes on a second line only when it is non-empty.
        toolTip1.SetToolTip(pictureBox1, node.Name + (string.IsNullOrEmpty(node.Description) ? "" : "\r\n" + node.Description));
        toolTip1.Active = true;
      }
    }
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }

      if (toolTip1 != null)
      {
        toolTip1.RemoveAll();
        toolTip1 = null;
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EquipmentFlowsheetPopup));
      this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
      this.panel1 = new System.Windows.Forms.Panel();
      this.pictureBox1 = new System.Windows.Forms.PictureBox();
      this.panel1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
      this.SuspendLayout();
      // 
      // panel1
      // 
      resources.ApplyResources(this.panel1, "panel1");
      this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.panel1.Controls.Add(this.pictureBox1);
      this.panel1.Name = "panel1";
      // 
      // pictureBox1
      // 
      this.pictureBox1.BackColor = System.Drawing.Color.White;
      resources.ApplyResources(this.pictureBox1, "pictureBox1");
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.TabStop = false;
      this.pictureBox1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseMove);
      this.pictureBox1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseClick);
      // 
      // EquipmentFlowsheetPopup
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.panel1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.Name = "EquipmentFlowsheetPopup";
      this.Deactivate += new System.EventHandler(this.EquipmentTreePopup_Deactivate);
      this.Shown += new System.EventHandler(this.EquipmentTreePopup_Shown);
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

  }
}
