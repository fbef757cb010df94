namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    /// <summary>
    /// A control to present a drawing of the flowsheet.
    /// </summary>
    public class FlowsheetControl : UserControl
    {
        /// <summary>
        /// The root of the equipment list to draw.
        /// </summary>
        private EquipmentNodeBase _root;

        /// <summary>
        /// What we currently have selected.
        /// </summary>
        private EquipmentNodeBase _selectedEquipment;

        /// <summary>
        /// What we are currently hovering over.
        /// </summary>
        private EquipmentNodeBase _hover;

        /// <summary>
        /// What we drew.
        /// </summary>
        private EquipmentDrawDictionary _drawnEquipment = new EquipmentDrawDictionary();

        /// <summary>
        /// Any streams we drew (feed to furnace not recorded in the equipment draw list).
        /// </summary>
        private StreamDrawDictionary _drawnStreams = new StreamDrawDictionary();

        /// <summary>
        /// The equipment drawing support class.
        /// </summary>
        private EquipmentNodeDrawingSupport _equipmentSupport = new EquipmentNodeDrawingSupport();

        /// <summary>
        /// What overlay mode are we in? (this takes precedence over selection support)
        /// </summary>
        private OverlayMode _overlayMode;

        /// <summary>
        /// If <see cref="OverlayMode"/> is <see cref="BelneLia.Ethylene.Downstream.PropertyEditors.OverlayMode.Multiple"/> then
        /// this governs the components to draw.
        /// </summary>
        private CompositionIndexCollection _overlayOrder;

        /// <summary>
        /// What normalisation the overlay graph should use.
        /// </summary>
        private ComponentChartNormalisation _overlayNormalisation;

        /// <summary>
        /// If <see cref="OverlayMode"/> is <see cref="BelneLia.Ethylene.Downstream.PropertyEditors.OverlayMode.Single"/> then
        /// this governs the component to draw.
        /// </summary>
        private int _overlayIndex = -1;

        /// <summary>
        /// Our friend, a callback that says to never abort.
        /// </summary>
        private Image.GetThumbnailImageAbort _thumbnailCallback;

        /// <summary>
        /// Standard windows form's designer clutter container.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Contained panel.
        /// </summary>
        private Panel picturePanel;

        /// <summary>
        /// Contained picture box.
        /// </summary>
        private PictureBox pictureBox1;

        /// <summary>
        /// Shows a copy of the active image set at quarter scale.
        /// </summary>
        private PictureBox navigatorImage;

        /// <summary>
        /// Tooltip for use when hovering over items. We don't dispose
        /// of this because we populate it at design time, so designs are
        /// brittle as it is! This is code generation's fault.
        /// </summary>
        private ToolTip toolTip1;

        /// <summary>
        /// Initializes a new instance of the <see cref="FlowsheetControl"/> class. 
        /// </summary>
        public FlowsheetControl()
        {
            // InitializeComponent must run first, as the fields touched below are created there.
            this.InitializeComponent();
            this.picturePanel.BackColor = Color.White;
            // A 1x1 placeholder so Regenerate always has an image to get a Graphics from when
            // sizing.
            this.pictureBox1.Image = new Bitmap(1, 1);
            // The callback is kept in a field so one delegate instance serves every thumbnail
            // call.
            this._thumbnailCallback = new Image.GetThumbnailImageAbort(this.ThumbnailCallback);
        }

        /// <summary>
        /// Gets a collection that says which components to overlay, if
        /// <see cref="OverlayMode"/> has that set as a value.
        /// </summary>
        /// <remarks>
        /// If <see cref="OverlayMode"/> is already set (or later switches) to overlay equipment
        /// components, it will overlay with the list present (but it must also be set, or no overlay will happen).
        /// </remarks>
        public CompositionIndexCollection OverlayOrder
        {
            get
            {
                // Created lazily, so reading the property never yields null and an unused
                // collection costs nothing.
                if (this._overlayOrder == null)
                {
                    this._overlayOrder = new CompositionIndexCollection();
                }

                return this._overlayOrder;
            }
        }

        /// <summary>
        /// Gets or sets what normalisation overlay graphs should use.
        /// </summary>
        public ComponentChartNormalisation OverlayNormalisation
        {
            get
            {
                return this._overlayNormalisation;
            }

            set
            {
                this._overlayNormalisation = value;
            }
        }

        /// <summary>
        /// Occurs when a node is selected on the spreadsheet. Also triggered with a null node
        /// if the user clicks on an empty area.
        /// </summary>
        [Category("Action")]
        [Description("Occurs when a node is selected on the spreadsheet. Also triggered with a null node if the user clicks on an empty area.")]
        public event EventHandler<FlowsheetClickEventArgs> FlowsheetClick;

        /// <summary>
        /// Occurs when the mouse hovers over a node on the spreadsheet, or moves off a node.
        /// </summary>
        [Category("Action")]
        [Description("Occurs when the mouse hovers over a node on the spreadsheet, or moves off a node.")]
        public event EventHandler<FlowsheetHoverEventArgs> FlowsheetHover;

        /// <summary>
        /// Gets or sets the root of the equipment tree to display.
        /// </summary>
        public EquipmentNodeBase Root
        {
            get 
            {
                return this._root;
            }

            set
            {
                // Setting the root always redraws, even when the same node is assigned again.
                this._root = value;
                this.Regenerate();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating what component overlay style we should do.
        /// </summary>
        public OverlayMode OverlayMode
        {
            get
            {
                return this._overlayMode;
            }

            set
            {
                // Changing the mode does not redraw; call Regenerate afterwards for it to show.
                this._overlayMode = value;
            }
        }

        /// <summary>
        /// Gets the draw list for equipment.
        /// </summary>
        public EquipmentDrawDictionary EquipmentDrawList
        {
            get
            {
                return this._drawnEquipment;
            }
        }

        /// <summary>
        /// Gets or sets the component index to overlay when in component overlay mode.
        /// A return of -1 indicates normal drawing.
        /// </summary>
        public int OverlayComponentGraphic
        {
            get
            {
                return this._overlayIndex;
            }

            set
            {
                // Like the overlay mode, this takes effect only on the next Regenerate.
                this._overlayIndex = value;
            }
        }

        /// <summary>
        /// Gets or sets the way furnace charge streams are drawn.
        /// </summary>
        /// <value>Mimic graphical or text drawing.</value>
        public Downstream.DrawMode DrawMode
        {
            get
            {
                return this._equipmentSupport.DrawMode;
            }

            set
            {
                // The draw mode changes layout, so the whole sheet is rebuilt.
                this._equipmentSupport.DrawMode = value;
                this.Regenerate();
            }
        }

        /// <summary>
        /// Gets or sets what equipment has been chosen as selected on the spreadsheet.
        /// </summary>
        /// <value>The last <see cref="EquipmentNodeBase"/> to have been clicked on in the spreadsheet.</value>
        public EquipmentNodeBase SelectedEquipment
        {
            get
            {
                return this._selectedEquipment;
            }

            set
            {
                // While a component overlay is showing, re-selecting the same node still re-runs
                // selection and raises the event.
                if (value != this._selectedEquipment || this._overlayIndex >= 0)
                {
                    EquipmentNodeBase old = this._selectedEquipment;
                    this.SelectNode(value);

                    EventHandler<FlowsheetClickEventArgs> fc = this.FlowsheetClick;
                    if (fc != null)
                    {
                        // Programmatic selection always reports feedStream as false, even for a
                        // feed node.
                        fc(this, new FlowsheetClickEventArgs(value, old, false));
                    }
                }
            }
        }

        /// <summary>
        /// Gets the current bitmap being drawn.
        /// </summary>
        public Bitmap Bitmap
        {
            get
            {
                return this.pictureBox1.Image as Bitmap;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this is inside a navigator
        /// or a normal control without a self-navigated parent.
        /// </summary>
        public bool IsNavigator
        {
            get
            {
                return this.navigatorImage.Visible;
            }

            set
            {
                this.navigatorImage.Visible = value;
            }
        }

        /// <summary>
        /// Calls the on click event.
        /// </summary>
        /// <param name="clickLocation">First point of clicklocation.</param>
        /// <returns>passes the clicklocation</returns>
        protected virtual bool OnFlowsheetClick(Point clickLocation)
        {
            EventHandler<FlowsheetClickEventArgs> fc = this.FlowsheetClick;
            bool feedStream = false;
            // Equipment hit areas are tested before streams, so an overlap resolves to the
            // equipment.
            EquipmentNodeBase nextSelected = this._drawnEquipment.FindNodeAtPoint(clickLocation); 
            if (nextSelected == null)
            {
                nextSelected = this._drawnStreams.FindNodeAtPoint(clickLocation);
                // A stream hit maps to its node's feed stream when it has one; otherwise the
                // downstream node itself is selected.
                if (nextSelected != null && nextSelected.EquipmentFeedStream != null)
                {
                    nextSelected = nextSelected.EquipmentFeedStream;
                }

                // Set even when nothing was hit, so a click on empty space reports feedStream as
                // true with a null selection.
                feedStream = true;
            }
            
            // Clicking the current selection again raises no event and returns false.
            if (nextSelected != this._selectedEquipment)
            {
                EquipmentNodeBase old = this._selectedEquipment;
                this.SelectNode(nextSelected);

                if (fc != null)
                {
                    fc(this, new FlowsheetClickEventArgs(nextSelected, old, feedStream));
                }

                // True only when something new is now selected; deselecting returns false.
                return nextSelected != null;
            }

            return false;
        }

        /// <summary>
        /// Tell the callback we don't need to abort, fixes an excessive field shadow warning on refusing abort param.
        /// </summary>
        /// <returns>always returns false.</returns>
        private bool ThumbnailCallback()
        {
            return false;
        }

        /// <summary>
        /// Get a rounded value of a float upwards.
        /// </summary>
        /// <param name="value">The value to round.</param>
        /// <param name="unit">The unit to round to.</param>
        /// <returns>A result so value %% unit = 0.</returns>
        private static int Roundup(float value, int unit)
        {
            // Rounds up to a whole multiple; for example value 101 with unit 4 gives 4 * 26 = 104.
            // A unit of zero would divide by zero.
            return unit * (int)Math.Ceiling(value / unit);
        }

        /// <summary>
        /// Regenerate this control.
        /// </summary>
        public void Regenerate()
        {
            // Hit lists and the saved selection patch belong to the old bitmap, so they are
            // cleared before anything is drawn.
            this._drawnEquipment.Clear();
            this._drawnStreams.Clear();
            this._equipmentSupport.ClearSelection();
            this._equipmentSupport.LoadDefaultPreferences();
            if (this._root == null)
            {
                // With no root, a blank 1x1 image is shared by the main view and the navigator,
                // and the selection is left untouched.
                this.pictureBox1.Image = new Bitmap(1, 1);
                this.navigatorImage.Image = this.pictureBox1.Image;
                this.pictureBox1.Invalidate();
                this.navigatorImage.Invalidate();
                return;
            }

            float chartHeight; 
            float chartWidth;
            switch (this._overlayMode)
            {
                case OverlayMode.Single:
                    chartHeight = this._equipmentSupport.ChartHeight;
                    chartWidth = this._equipmentSupport.ChartWidth;
                    break;
                case OverlayMode.Multiple:
                    // In Multiple mode the chart height is the number of components to overlay and
                    // the width is doubled.
                    chartHeight = this.OverlayOrder.Count;
                    chartWidth = this._equipmentSupport.ChartWidth * 2;
                    break;
                default:
                    chartHeight = 0;
                    chartWidth = 0;
                    break;
            }

            UnitSizeInfo size;
            // The Graphics used for measuring is never disposed here.
            size = this._equipmentSupport.Size(Graphics.FromImage(this.pictureBox1.Image), this._root, chartWidth, chartHeight);

            RectangleF rect = this._equipmentSupport.InflateSheet(size);
            // The sheet size is truncated to int, then rounded up to a multiple of 4 pixels in
            // each direction.
            Bitmap bigger = new Bitmap(Roundup((int)rect.Width, 4), Roundup((int)rect.Height, 4));
            this.pictureBox1.Image = bigger;

            using (Graphics graph = Graphics.FromImage(bigger))
            {
                // Only the sheet area is filled; the up to 3 pixels of rounding padding stay at
                // the bitmap's initial colour.
                graph.FillRectangle(Brushes.White, 0, 0, rect.Width, rect.Height);

                graph.SmoothingMode = SmoothingMode.AntiAlias;

                // Shifts drawing so the sheet's top-left lands at pixel (1,1) even when the
                // inflated rectangle starts at a negative offset.
                PointF origin = new PointF((1 - rect.X), (1 - rect.Y));

                this._equipmentSupport.Draw(graph, origin, this._drawnEquipment, this._drawnStreams, this._root, chartWidth, chartHeight);
               
                switch (this._overlayMode)
                {
                    case OverlayMode.Single:
                        // The root is cast with "as", so a root that is not a FurnaceBankNode is
                        // passed as null.
                        this._equipmentSupport.OverlaySingleComponent(graph, this._root as FurnaceBankNode, this._drawnEquipment, this._overlayIndex, this._overlayNormalisation);
                        break;
                    case OverlayMode.Multiple:
                        this._equipmentSupport.OverlayMultipleComponent(graph, this._root as FurnaceBankNode, this._drawnEquipment, this.OverlayOrder, this._overlayIndex, this._overlayNormalisation);
                        break;
                }
            }

            // Need the navigator. We scale it a bit to be more manageable (40,000 pixels at most).
            double navScale = Math.Sqrt(Math.Min(1, 40000.0 / (bigger.Width * bigger.Height)));
            this.navigatorImage.Image = bigger.GetThumbnailImage((int)(navScale * bigger.Width), (int)(navScale * bigger.Height), this._thumbnailCallback, IntPtr.Zero);
            // Resets the navigator to its collapsed size, a quarter of the new thumbnail.
            this.NavigatorImage_MouseLeave(null, null);

            if (this._selectedEquipment != null)
            {
                // This needs to find a new node if there is one.
                if (this._drawnEquipment.ContainsKey(this._selectedEquipment)
                    || (this._selectedEquipment is EquipmentFeedNode
                    && this._drawnStreams.ContainsValue((this._selectedEquipment as EquipmentFeedNode).DownstreamNode)))
                {
                    this.SelectNode(this._selectedEquipment);
                }
                else
                {
                    // A click at Point.Empty clears a selection that is no longer drawn and raises
                    // FlowsheetClick with the old node.
                    this.OnFlowsheetClick(Point.Empty);
                }
            }

            // Positioning runs last so centering and navigator visibility use the new bitmap's
            // size.
            this.MoveImage();
            this.picturePanel.Invalidate(true);
            this.navigatorImage.Invalidate();
        }

        /// <summary>
        /// This is a mess. How can it be so hard to do something like centering a control??
        /// </summary>
        private void MoveImage()
        {
            // if smaller than the panel, this centers it, but to check if we need to scroll we need autoscroll set,
            // which means we can't just have left always 0, because it never will be. Thinking of which... does
            // this thing really need to be centered? The card in the other direction suggests we don't
            // need to worry.
            int left = Math.Max(0, (this.picturePanel.Width - this.pictureBox1.Width) / 2);
            // The picture box is centered only when it is smaller than the panel; otherwise it is
            // pinned at 0 before the scroll offset is applied.
            int top = Math.Max(0, (this.picturePanel.Height - this.pictureBox1.Height) / 2);
            // AutoScrollPosition is zero or negative, so adding it moves the image by the amount
            // scrolled.
            left += this.picturePanel.AutoScrollPosition.X;
            top += this.picturePanel.AutoScrollPosition.Y;
            // Assigning Location only on a change avoids resize and layout events re-entering this
            // method.
            if (this.pictureBox1.Left != left || this.pictureBox1.Top != top)
            {
                this.pictureBox1.Location = new Point(left, top);
            }

            // The navigator shows only when the image overflows the panel in either direction,
            // overriding any IsNavigator setting.
            this.navigatorImage.Visible = this.pictureBox1.Height > this.picturePanel.ClientSize.Height || this.pictureBox1.Width > this.picturePanel.ClientSize.Width;
        }

        /// <summary>
        /// Tell the user via the mouse what they're hovering over.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The mouse.</param>
        private void PictureBox1_MouseMove(object sender, MouseEventArgs e)
        {
            // Kinda like mouse clicking, except hover.
            // Find a node at this point.
            bool feedStream = false;
            EquipmentNodeBase nextHover = this._drawnEquipment.FindNodeAtPoint(e.Location);
            if (nextHover == null)
            {
                // As with clicks, streams are tested only when no equipment is under the pointer.
                nextHover = this._drawnStreams.FindNodeAtPoint(e.Location);
                feedStream = true;
            }

            // But only raise event when necessary.
            if (nextHover != null)
            {
                this.pictureBox1.Cursor = Cursors.Hand;
            }
            else
            {
                this.pictureBox1.Cursor = Cursors.Default;
            }

            // The event and the tooltip are updated only when the hovered item changes, not on
            // every mouse move.
            if (nextHover != this._hover)
            {
                this._hover = nextHover;
                // With a FlowsheetHover subscriber, the built-in tooltip is never updated, so the
                // subscriber owns it.
                if (this.FlowsheetHover != null)
                {
                    this.FlowsheetHover(this, new FlowsheetHoverEventArgs(this._hover, feedStream));
                }
                else if (nextHover == null)
                {
                    this.toolTip1.SetToolTip(this.pictureBox1, string.Empty);
                }
                else if (feedStream)
                {
                    this.toolTip1.SetToolTip(this.pictureBox1, nextHover.FeedHint());
                }
                else
                {
                    this.toolTip1.SetToolTip(this.pictureBox1, nextHover.UnitHint());
                }
            }
        }

        /// <summary>
        /// A choice.
        /// </summary>
        /// <param name="newSelection">New selection.</param>
        private void SelectNode(EquipmentNodeBase newSelection)
        {
            if (this._selectedEquipment != null)
            {
                // The pixels saved behind the previous highlight are put back before a new one is
                // drawn, or old highlights would pile up on the bitmap.
                this._equipmentSupport.RestoreSelection((Bitmap)this.pictureBox1.Image);
            }

            this._selectedEquipment = newSelection;
            if (this._selectedEquipment != null)
            {
                RectangleF rect = new RectangleF();
                GraphicsPath path = null;
                bool found = false;
                if (this._selectedEquipment is EquipmentFeedNode)
                {
                    // Feed nodes are found by the stream drawn into their downstream node and
                    // highlighted with its path instead of a rectangle.
                    path = this._drawnStreams.FindGraphicPathForNode((this._selectedEquipment as EquipmentFeedNode).DownstreamNode);
                    if (path != null)
                    {
                        rect = path.GetBounds();
                        found = true;
                    }
                }
                else
                {
                    found = this._drawnEquipment.TryGetValue(this._selectedEquipment, out rect);
                }

                if (found)
                {
                    int scroll = -1;
                    // The pixels under the highlight are saved first so RestoreSelection can undo
                    // it later.
                    this._equipmentSupport.SaveSelection((Bitmap)this.pictureBox1.Image, rect);
                    if (path != null)
                    {
                        // The Graphics created here for highlighting is not disposed.
                        this._equipmentSupport.AddSelection(Graphics.FromImage(this.pictureBox1.Image), path);
                    }
                    else
                    {
                        this._equipmentSupport.AddSelection(Graphics.FromImage(this.pictureBox1.Image), rect);
                    }

                    // Scrolls only when the selection is outside the visible area; the top edge is
                    // checked second, so it wins when the item is taller than the view.
                    if (rect.Bottom > this.picturePanel.VerticalScroll.Value + this.picturePanel.ClientRectangle.Height)
                    {
                        scroll = (int)rect.Bottom - this.picturePanel.ClientRectangle.Height;
                    }

                    if (rect.Top < this.picturePanel.VerticalScroll.Value)
                    {
                        scroll = (int)rect.Top;
                    }

                    if (scroll >= 0)
                    {
                        // This looks stupid, but it has some effect as we're then directly affecting scroll position.
                        this.picturePanel.VerticalScroll.Value = scroll;
                        // The value is assigned twice on purpose; one assignment alone does not
                        // reliably move the panel's scroll.
                        this.picturePanel.VerticalScroll.Value = scroll;
                    }

                    scroll = -1;
                    if (rect.Right > this.picturePanel.HorizontalScroll.Value + this.picturePanel.ClientRectangle.Width)
                    {
                        scroll = (int)rect.Right - this.picturePanel.ClientRectangle.Width;
                    }

                    if (rect.Left < this.picturePanel.HorizontalScroll.Value)
                    {
                        scroll = (int)rect.Left;
                    }

                    if (scroll >= 0)
                    {
                        this.picturePanel.HorizontalScroll.Value = scroll;
                        this.picturePanel.HorizontalScroll.Value = scroll;
                    }
                }
            }

            this.pictureBox1.Invalidate();
        }

        /// <summary>
        /// The user clicked the flowsheet.
        /// </summary>
        /// <param name="sender">Standard.</param>
        /// <param name="e">Standard.</param>
        private void PictureBox1_MouseClick(object sender, MouseEventArgs e)
        {
            this.OnFlowsheetClick(e.Location);
        }

        /// <summary>
        /// Click in the navigator, so we have to move around the main image to that point.
        /// </summary>
        /// <param name="sender">The navigator image.</param>
        /// <param name="e">The click location.</param>
        private void NavigatorImage_MouseClick(object sender, MouseEventArgs e)
        {
            // MouseMove is also wired here, so dragging with the left button held pans the main
            // view continuously.
            if (e.Button == MouseButtons.Left)
            {
                // The mouse is in the navigator. We need to look at what proportion of the navigator it's in.
                Rectangle imageSize = this.navigatorImage.ClientRectangle;
                // Each axis is mapped on its own from the navigator's client area onto the full
                // bitmap.
                Point newPosition = new Point(
                    Locate(this.picturePanel.HorizontalScroll, this.pictureBox1.Image.Width, this.picturePanel.ClientRectangle.Width, imageSize.Left, e.X, imageSize.Right),
                    Locate(this.picturePanel.VerticalScroll, this.pictureBox1.Image.Height, this.picturePanel.ClientRectangle.Height, imageSize.Top, e.Y, imageSize.Bottom));
                // AutoScrollPosition takes positive offsets even though reading it back gives
                // negative ones.
                this.picturePanel.AutoScrollPosition = newPosition;
            }
        }

        /// <summary>
        /// Determine a point's position on the large bitmap from its position in the navigator. This centralises
        /// (ha) the logic that was cut and pasted for each dimension.
        /// </summary>
        /// <param name="control">Scroll bar controller.</param>
        /// <param name="imageSize">Image size.</param>
        /// <param name="viewSize">Client size on control.</param>
        /// <param name="min">Potential minimum.</param>
        /// <param name="value">The point being checked (along an axis).</param>
        /// <param name="max">The potential maximum value for this scrollbar.</param>
        /// <returns>Where the centre of the view should be, based on a point in the navigator.</returns>
        private static int Locate(ScrollProperties control, int imageSize, int viewSize, int min, int value, int max)
        {
            // Overhang is how far the image exceeds the view; if there is none, the scroll
            // position is left as it is.
            int overhang = imageSize - viewSize;
            // max > min guards the division below against a zero-width navigator.
            if (control != null && control.Enabled && max > min && overhang > control.Minimum)
            {
                // If it's not really big enough to need to scroll, this will offset outside the control's boundries.
                // however the assignment to AutoScrollToPosition does check to see whether we can, so this is safe to do.
                // No it's not, because you can actually set AutoScrollPosition and yes it will get out of range (set
                // negative), so there IS a wrap-around check in here.
                int difference = (int)(imageSize * (double)(value - min) / (max - min));
                // The view is centered on the mapped point and clamped to the scroll range,
                // because AutoScrollPosition accepts values out of range.
                return Math.Max(Math.Min(control.Minimum + difference - viewSize / 2, control.Maximum), control.Minimum);
            }

            // Stable.
            return control.Value;
        }

        /// <summary>
        /// Some kind of resize event on the panel (scrollbar adding, removal) has occured, so
        /// check the image position again.
        /// </summary>
        /// <param name="sender">The panel.</param>
        /// <param name="e">Standard.</param>
        private void PicturePanel_Resize(object sender, EventArgs e)
        {
            // Just validate the image position.
            this.MoveImage();
        }

        /// <summary>
        /// Copy to clipboard.
        /// </summary>
        public void CopyToClipboard()
        {
            // The full bitmap is copied, including any selection highlight currently drawn on it.
            System.Windows.Forms.Clipboard.SetImage(this.pictureBox1.Image);
        }

        /// <summary>
        /// Full scale.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Ignored.</param>
        private void NavigatorImage_MouseEnter(object sender, EventArgs e)
        {
            // Expands to the thumbnail's real size plus the border on both sides; the image must
            // be set before the mouse can enter.
            this.navigatorImage.SetBounds(0, 0, this.navigatorImage.Image.Width + 2 * SystemInformation.BorderSize.Width, this.navigatorImage.Image.Height + 2 * SystemInformation.BorderSize.Height);
        }

        /// <summary>
        /// Zoom back out.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Ignored.</param>
        private void NavigatorImage_MouseLeave(object sender, EventArgs e)
        {
            // Collapses to a quarter of the thumbnail size; Regenerate calls this directly with
            // null arguments, which it does not read.
            this.navigatorImage.SetBounds(0, 0, this.navigatorImage.Image.Width / 4 + 2 * SystemInformation.BorderSize.Width, this.navigatorImage.Image.Height / 4 + 2 * SystemInformation.BorderSize.Height);
        }

        /// <summary>
        /// Clean up after ourselves.
        /// </summary>
        /// <param name="disposing">Is this a call to <see cref="IDisposable.Dispose"/> or natural finalisation?</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }

            // Runs on finalisation as well as Dispose, so the tooltip's entries are dropped either
            // way.
            if (this.toolTip1 != null)
            {
                this.toolTip1.RemoveAll();
                this.toolTip1 = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Designer code, always this way.")]
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Designer code, known problem, cannot move statements without breaking designer.")]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.picturePanel = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.navigatorImage = new System.Windows.Forms.PictureBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.picturePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.navigatorImage)).BeginInit();
            this.SuspendLayout();
            // 
            // picturePanel
            // 
            this.picturePanel.AutoScroll = true;
            this.picturePanel.BackColor = System.Drawing.SystemColors.Control;
            this.picturePanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.picturePanel.Controls.Add(this.pictureBox1);
            this.picturePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.picturePanel.Location = new System.Drawing.Point(0, 0);
            this.picturePanel.Name = "picturePanel";
            this.picturePanel.Size = new System.Drawing.Size(604, 470);
            this.picturePanel.TabIndex = 7;
            this.picturePanel.Resize += new System.EventHandler(this.PicturePanel_Resize);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(100, 100);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.PictureBox1_MouseMove);
            this.pictureBox1.Resize += new System.EventHandler(this.PicturePanel_Resize);
            // Under Mono a late window-system notice can put the picture back where it was; it is placed again.
            this.pictureBox1.LocationChanged += new System.EventHandler(this.PicturePanel_Resize);
            this.pictureBox1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.PictureBox1_MouseClick);
            // 
            // navigatorImage
            // 
            this.navigatorImage.BackColor = System.Drawing.Color.White;
            this.navigatorImage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.navigatorImage.Location = new System.Drawing.Point(2, 2);
            this.navigatorImage.Name = "navigatorImage";
            this.navigatorImage.Size = new System.Drawing.Size(50, 50);
            this.navigatorImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.navigatorImage.TabIndex = 8;
            this.navigatorImage.TabStop = false;
            this.navigatorImage.MouseLeave += new System.EventHandler(this.NavigatorImage_MouseLeave);
            this.navigatorImage.MouseMove += new System.Windows.Forms.MouseEventHandler(this.NavigatorImage_MouseClick);
            this.navigatorImage.MouseClick += new System.Windows.Forms.MouseEventHandler(this.NavigatorImage_MouseClick);
            this.navigatorImage.MouseEnter += new System.EventHandler(this.NavigatorImage_MouseEnter);
            // 
            // FlowsheetControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.navigatorImage);
            this.Controls.Add(this.picturePanel);
            this.Name = "FlowsheetControl";
            this.Size = new System.Drawing.Size(604, 470);
            this.picturePanel.ResumeLayout(false);
            this.picturePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.navigatorImage)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
