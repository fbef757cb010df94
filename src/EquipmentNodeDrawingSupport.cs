/*
 * Lays out and paints a flowsheet diagram of equipment nodes with GDI+, and overlays composition
 * charts on it. Size works out a node's bounding box recursively, stacking each node's downstream
 * sheets one below the other to its right. Draw repeats that layout while it paints children,
 * connecting arrows and the node itself, and fills the shared drawnEquipment and drawnStreams
 * dictionaries with rectangles and widened hit paths. A furnace bank with a valid furnace wrapper
 * is laid out as a sub-flowsheet of feeds, manifold, furnaces and manifold. The overlay methods
 * later read drawnEquipment, and the selection methods save and restore pixels around a
 * highlighted area.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;



namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// Owns its pens, brushes, font and any saved selection bitmap, so it must be disposed. Some
    /// pens are created only on first use.
    /// </summary>
    public class EquipmentNodeDrawingSupport : IDisposable
    {
        private Pen _linePen = null;
        private Pen _selectPen = null;
        private Pen _internalLinePen = null;
        /// <summary>
        /// Pixel snapshot taken by SaveSelection and where it sits in the image. RestoreSelection
        /// paints it back to undo a highlight, and ClearSelection or Dispose releases it.
        /// </summary>
        private Point _selectedLocation = Point.Empty;
        private Bitmap _selectedBitmap = null;
        
        // Pens and brushes for composition charts
        private Color _chartColour;
        private Color _chartSelectedColour;
        private Pen _chartPen;
        private Pen _chartSelectedPen;
        private Brush _chartBackgroundBrush;
        private Brush _chartSelectedBrush;
        private Brush _chartFillBrush;
        private Font _textFont;

        private DrawMode _drawMode = DrawMode.Normal;
        private bool _labelStreams = false;
        private bool _connectInternalStreams = false;
        private bool _disposed = false;
        /// <summary>
        /// Chart bars are clamped to between -0.1 and 1.1 of the full chart size, so a value above
        /// the normalising maximum still shows as a visible overshoot.
        /// </summary>
        private const float _maximumPlotExceed = 1.1f;
        private const float _maximumPlotUnderceed = -0.1f;

        #region Disposal Logic
        /// <summary>
        /// Releases all GDI+ resources and skips the finalizer, because nothing is left for it to
        /// do.
        /// </summary>
        public void Dispose()
        {
			Dispose(true);
			GC.SuppressFinalize(this);
        }

		/// <summary>
		/// Managed resources are released only when disposing is true. The finalizer path just sets
		/// the flag. The flag makes repeated calls do nothing.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if(!_disposed)
			{
				if(disposing)
				{
                    // Drawing resources
					if(_linePen != null)
                    {
						_linePen.Dispose();
                        _linePen = null;
                    }

                    if (_internalLinePen != null)
                    {
                        _internalLinePen.Dispose();
                        _internalLinePen = null;
                    }

					if(_selectPen != null)
                    {
						_selectPen.Dispose();
                        _selectPen = null;
                    }

					if (_chartPen != null)
                    {
						_chartPen.Dispose();
                        _chartPen = null;
					}

                    if (_chartSelectedPen != null)
                    {
                        _chartSelectedPen.Dispose();
                        _chartSelectedPen = null;
                    }

					if(_textFont != null)
                    {
						_textFont.Dispose();
                        _textFont = null;
                    }

                    // Disposes and forgets the saved selection bitmap, in the same way as an
                    // explicit ClearSelection call.
                    ClearSelection();

				    if (_chartBackgroundBrush != null)
                    {
					    _chartBackgroundBrush.Dispose();
                        _chartBackgroundBrush = null;
                    }

				    if (_chartSelectedBrush != null)
                    {
					    _chartSelectedBrush.Dispose();
                        _chartSelectedBrush = null;
                    }

				    if (_chartFillBrush != null)
                    {
					    _chartFillBrush.Dispose();
                        _chartFillBrush = null;
                    }
				}

                // mark as disposed
				_disposed = true;
			}
		}

        /// <summary>
        /// Runs only if Dispose was never called. It passes false, so no pens or brushes are
        /// touched from the finalizer thread.
        /// </summary>
        ~EquipmentNodeDrawingSupport()
        {
            Dispose(false);
        }
        #endregion

        private int _spacing = 32;              // vertical and horizontal offset
        private float _headX = 4f;            // horizontal size of the arrow head
        private float _headY = 3f;            // vertical size of the arrow head
        private float _lineGap = 4f;          // vertical distance between parallel lines
        private float _selectOffset = 3f;     // horizontal and vertical offset of the selection rectangle
        private float _selectPenWidth = 3f;   // line width of the selection rectangle
        private float _linePenWidth = 1f;     // line width of the arrows
        private int _chartWidth = 16;           // chart dimensions - actual stream charts may be smaller
        private int _chartHeight = 50;          // ..if there are more than 16 interesting components
        private int _interruptedLineLimit = 200;// connecting lines may get interrupted to make them shorter
        private int _interruptedLineStub = 20;  // ..and this is the length of the interruption

        /// <summary>
        /// The chart pen and fill share a dark green at alpha 128, and the chart background is
        /// white at alpha 192, so the icon under a chart stays faintly visible.
        /// </summary>
        public EquipmentNodeDrawingSupport()
        {
            // charts look nicer and have a smaller memory footprint if we cache the pens and brushes here
            _chartColour = Color.FromArgb(128, Color.DarkGreen);
            _chartSelectedColour = Color.Red;

            _chartPen = new Pen(_chartColour);
            _chartSelectedPen = new Pen(_chartSelectedColour);

            _chartBackgroundBrush = new SolidBrush(Color.FromArgb(192, Color.White));
            _chartFillBrush = new SolidBrush(_chartColour);
            _chartSelectedBrush = new SolidBrush(_chartSelectedColour);

            _textFont = new Font(FontFamily.GenericSansSerif, 7, FontStyle.Regular);
            
            // Runs last, so the LabelStreams and ConnectInternalStreams flags start from the
            // stored preferences. Setting the properties afterwards overrides them.
            LoadDefaultPreferences();
        }

        /// <summary>
        /// Loads settings such as Connect Internal Streams and Label Streams that are stored in SolverPreferences.
        /// </summary>
        public void LoadDefaultPreferences()
        {
            // Calling this again throws away values set through the properties since construction.
            _labelStreams = SolverPreferences.LabelStreams;
            _connectInternalStreams = SolverPreferences.ConnectInternalStreams;
        }

        public bool ConnectInternalStreams
        {
            get { return _connectInternalStreams; }
            set { _connectInternalStreams = value; }
        }

        public bool LabelStreams
        {
            get { return _labelStreams; }
            set { _labelStreams = value; }
        }

        /// <summary>
        /// The font is owned and disposed by this instance. Its Height also sets the label and
        /// margin sizes in InflateSheet and SizeSubFlowsheet.
        /// </summary>
        public Font TextFont { get { return _textFont; } }

        /// <summary>
        /// Defines how much space to leave between the equipment nodes in the diagram.
        /// </summary>
        public float Spacing { get { return _spacing; } }

        /// <summary>
        /// The icon of a recycle stream, i.e. the standard representation of a "black box" equipment item.
        /// </summary>
        public Bitmap RecycleStreamIcon { get { return Properties.Resources.Recycle; } }

        public DrawMode DrawMode { get { return _drawMode; } set { _drawMode = value; } }

        /// <summary>
        /// The icon of a feed/product stream or manifold, i.e. the standard representation of an 
        /// "input" or "output" equipment item.
        /// </summary>
        public Bitmap FeedStreamIcon { get { return Properties.Resources.ExternalStream; } }

        /// <summary>
        /// The icon of a furnace, i.e. the standard representation of furnace equipment item.
        /// </summary>
        public Bitmap FurnaceIcon { get { return Properties.Resources.Furnace; } }

        /// <summary>
        /// Composition charts will be scaled to fit inside a rectangle no bigger than this
        /// in pixel units.
        /// </summary>
        public float ChartWidth { get { return _chartWidth; } }

        /// <summary>
        /// Composition charts will be scaled to fit inside a rectangle no bigger than this
        /// in pixel units.
        /// </summary>
        public float ChartHeight { get { return _chartHeight; } }

        /// <summary>
        /// Grows a laid-out sheet by the selection offset, the line gap and two text lines on every
        /// side. With a font height of 11, delta is 3 + 4 + 22 = 29, so a 100 by 60 sheet becomes
        /// 158 by 118. The top is taken from Y + Up.
        /// </summary>
        public RectangleF InflateSheet(UnitSizeInfo equipmentSize)
        {
            float deltaWidth = _selectOffset + _lineGap + _textFont.Height * 2;
            float deltaHeight = _selectOffset + _lineGap + _textFont.Height * 2;

            return new RectangleF(equipmentSize.X - deltaWidth,
                                  equipmentSize.Y + equipmentSize.Up - deltaHeight,
                                  equipmentSize.Width + deltaWidth * 2,
                                  equipmentSize.Height + deltaHeight * 2);
        }

        /// <summary>
        /// Recursively computes the box of a node together with every node downstream of it. Each
        /// child's sheet is stacked below the previous ones, and the whole stack is placed one
        /// spacing to the right of this node. Draw calls this for each child to know where to put
        /// it.
        /// </summary>
        public UnitSizeInfo Size(Graphics canvas, EquipmentNodeBase node, float minimumWidth, float minimumHeight)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            UnitSizeInfo us;

            FurnaceBankNode subFlowsheetNode = node as FurnaceBankNode;
            // A furnace bank is sized as a sub-flowsheet only when its model has a valid furnace
            // wrapper. In that case no minimum size is applied to the bank as a whole.
            if (subFlowsheetNode != null && node.FlowsheetModel.FurnaceWrapper != null &&
                node.FlowsheetModel.FurnaceWrapper.IsValid)
            {
                us = SizeSubFlowsheet(subFlowsheetNode, canvas, minimumWidth, minimumHeight);
            }
            else
            {
                us = node.Size(canvas, this);
                // The minimum width is rounded up to a whole pixel, so 20.2 becomes 21.
                us.EnsureMinimumSize((int)Math.Ceiling(minimumWidth), minimumHeight);
            }

            // A node with no downstream streams is a leaf, and its own box is the result.
            if (node.NumberStreams == 0)
            {
                return us;
            }

            // Calculate sizes for all downstream node and their descendants
            UnitSizeInfo downstreamSheet = null;
            for (int i = 0; i < node.NumberStreams; i++)
            {
                // The first child's box becomes the accumulator itself and is changed by later Add
                // calls. Draw takes a copy instead, because it keeps each child's box.
                UnitSizeInfo downstreamUsi = Size(canvas, node.Downstream[i], minimumWidth, minimumHeight);

                if (downstreamSheet == null) downstreamSheet = downstreamUsi;
                else
                {
                    // Each further child is placed below what has been stacked so far, with a
                    // 32-pixel gap both ways, and its Y is updated before it is merged.
                    float position = downstreamSheet.CalculatePositionBelow(downstreamUsi, _spacing, _spacing);
                    downstreamUsi.Y = position;
                    downstreamSheet.Add(downstreamUsi);
                }
            }

            // Position all the downstream node relative to this one
            downstreamSheet.X += us.X + us.Width + _spacing;
            // A single child shares the parent's Y, so their connecting arrow is straight.
            if (node.NumberStreams == 1) downstreamSheet.Y = us.Y;
            else
            {
                // Moves the stack by the offset between its Y and the midpoint of its Up and Down
                // values. For example, Up -50, Down 150 and Y 0 give a midpoint of 50, so Y
                // becomes us.Y - 50.
                downstreamSheet.Y = us.Y - ((downstreamSheet.Down + downstreamSheet.Up) / 2 - downstreamSheet.Y);
            }

            // The parent's box grows to enclose the positioned children.
            us.Add(downstreamSheet);
            return us;
        }

        /// <summary>
        /// Sizes a furnace bank as two columns, feeds and furnaces, with a manifold before and
        /// after the furnaces. As a side effect, it rebuilds the manifold icon to match the taller
        /// column.
        /// </summary>
        private UnitSizeInfo SizeSubFlowsheet(FurnaceBankNode node, Graphics canvas, float minimumWidth, float minimumHeight)
        {
            int smallSpacing = (int)Spacing;
            // largeSpacing is half the spacing (16 with the default 32), and it is used for the
            // horizontal gaps between columns.
            int largeSpacing = smallSpacing / 2;
            // Starting at minus one spacing leaves n-1 gaps for n items. Three feeds 40 high give
            // -32 + 3 * (32 + 40) = 184, which is 120 + 2 * 32.
            int feedHeight = -smallSpacing;
            int feedWidth = 0;
            foreach (FeedNodeBase feedNode in node.FeedNodes)
            {
                UnitSizeInfo feedUs = feedNode.Size(canvas, this);
                feedUs.EnsureMinimumSize((int)Math.Ceiling(minimumWidth), minimumHeight);
                feedHeight += smallSpacing + (int)feedUs.Height;
                feedWidth = Math.Max(feedWidth, feedUs.Width);
            }

            int furnaceHeight = -smallSpacing;
            int furnaceWidth = 0;
            foreach (FurnaceNode furnaceNode in node.FurnaceNodes)
            {
                UnitSizeInfo furnUs = furnaceNode.Size(canvas, this);
                furnUs.EnsureMinimumSize((int)Math.Ceiling(minimumWidth), minimumHeight);
                furnaceHeight += smallSpacing + (int)furnUs.Height;
                furnaceWidth = Math.Max(furnaceWidth, furnUs.Width);
            }

            // The manifold bar is as tall as the taller of the feed and furnace columns.
            int manifoldHeight = Math.Max(feedHeight, furnaceHeight);
            if (node.ManifoldNode.Icon == null || node.ManifoldNode.Icon.Height != manifoldHeight)
            {
                // The icon is only regenerated when it is missing or its height no longer matches,
                // so repeated sizing reuses the same bitmap. It is a 5-pixel-wide silver bar with
                // a 3-pixel black outline.
                node.ManifoldNode.Icon = new Bitmap(5, manifoldHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                using (Graphics manifoldGraphics = Graphics.FromImage(node.ManifoldNode.Icon))
                {
                    Rectangle r = new Rectangle(0, 0, node.ManifoldNode.Icon.Width, node.ManifoldNode.Icon.Height);
                    manifoldGraphics.FillRectangle(Brushes.Silver, r);
                    using (Pen p = new Pen(Color.Black, 3f))
                    {
                        // The outline rectangle is shrunk by one pixel, so its right and bottom
                        // edges fall inside the bitmap.
                        r.Width -= 1;
                        r.Height -= 1;
                        manifoldGraphics.DrawRectangle(p, r);
                    }
                }
            }

            // Width covers both columns, three half-spacing gaps, and the manifold icon twice,
            // because the same icon is drawn before and after the furnaces.
            int sheetWidth = feedWidth + furnaceWidth + largeSpacing * 3 + node.ManifoldNode.Icon.Width * 2;
            int sheetHeight = Math.Max(furnaceHeight, feedHeight) + TextFont.Height * 2;

            // Passing minus half the height centres the block on the connection row.
            // DrawSubFlowsheet draws everything around origin.Y on the same basis.
            return new UnitSizeInfo(-sheetHeight / 2f, sheetWidth, sheetHeight);
        }

        /// <summary>
        /// Draws a node and everything downstream of it, with origin at the node's left edge on its
        /// connection row. Children are sized with Size, drawn recursively to the right, and joined
        /// by arrows. The node is drawn afterwards, then optional dashed links from internal stream
        /// nodes to mixers.
        /// </summary>
        public void Draw(Graphics canvas, PointF origin, EquipmentDrawDictionary drawnEquipment, StreamDrawDictionary drawnStreams, EquipmentNodeBase node, float minimumWidth, float minimumHeight)
        {
            UnitSizeInfo us;

            FurnaceBankNode subFlowsheetNode = node as FurnaceBankNode;
            if (subFlowsheetNode != null && node.FlowsheetModel.FurnaceWrapper != null && node.FlowsheetModel.FurnaceWrapper.IsValid)
            {
                us = SizeSubFlowsheet(subFlowsheetNode, canvas, minimumWidth, minimumHeight);
            }
            else
            {
                // Unlike Size, this branch applies no minimum size to the node's own box.
                us = node.Size(canvas, this);
            }

            if (node.NumberStreams > 0)
            {
				int x = 0, y = 0;

                // Keeps every child's own box so its Y offset can be read later. downstreamSheet
                // below only accumulates the overall extent.
                List<UnitSizeInfo> downstreamSheets = new List<UnitSizeInfo>();

				// Calculate sizes of all downstream nodes and their downstream nodes
                UnitSizeInfo downstreamSheet = null;
				foreach(EquipmentNodeBase downstreamNode in node.Downstream)
				{
                    UnitSizeInfo downstreamUsi = Size(canvas, downstreamNode, minimumWidth, minimumHeight);
                    downstreamSheets.Add(downstreamUsi);

                    // Copies the first box, so merging later children into the accumulator leaves
                    // the entry in downstreamSheets unchanged.
                    if (downstreamSheet == null) downstreamSheet = new UnitSizeInfo(downstreamUsi);
                    else
					{
                        float position = downstreamSheet.CalculatePositionBelow(downstreamUsi, _spacing, _spacing);
                        downstreamUsi.Y = position;
                        downstreamSheet.Add(downstreamUsi);
					}
				}
                
                // Place all downstream nodes somewhere convenient
                float x2 = origin.X + us.Width + _spacing;
                // With one child, the arrow has no jog. x1 and x2 are both the parent's right
                // edge, and y1 and y2 are both origin.Y.
                if (node.NumberStreams == 1)
                {
                    Draw(canvas, new PointF(x2, origin.Y), drawnEquipment, drawnStreams, node.Downstream[0], minimumWidth, minimumHeight);
                    // The arrow tip lands Internal units into the child's sheet rather than at its
                    // left edge.
                    DrawArrow(canvas, origin.X + us.Width, origin.X + us.Width, x2 + downstreamSheets[0].Internal, origin.Y, origin.Y, node.Downstream[0], drawnStreams);
                }
                else
                {
                    // Same centring shift as in Size. Here it is applied to each child's own Y.
                    float adjust = -((downstreamSheet.Down + downstreamSheet.Up) / 2 - downstreamSheet.Y);
                    // The outgoing lines leave the parent in slots lineGap apart and centred on
                    // zero. For 3 streams and a gap of 4, the slots are -4, 0 and 4.
                    float difference = -_lineGap * (node.NumberStreams - 1) / 2;
					foreach(UnitSizeInfo downstreamSize in downstreamSheets)
					{
						downstreamSize.Y += adjust;
						// x counts the children above their slot and y counts those below, and the
						// larger count widens the jog column.
						if (downstreamSize.Y < difference) x++;
						else if (downstreamSize.Y > difference) y++;

						difference += _lineGap;
					}

					// The slots are rebuilt in absolute coordinates around origin.Y for the actual
					// drawing.
					difference = origin.Y - _lineGap * (node.NumberStreams - 1) / 2;
					// The vertical jog sits half a spacing right of the parent, plus half a gap
					// per line on the busier side. With width 40, origin 0 and max(x, y) 2, that
					// is 40 + 16 + 4 = 60.
					float gap = origin.X + us.Width + _spacing / 2 + Math.Max(x, y) * _lineGap / 2;
                    for (int i = 0; i < node.NumberStreams; i++)
                    {
						// The first x children are treated as the upper ones. Their jog moves left
						// by one gap per position from the centre, so with x = 2, child 0 jogs at
						// gap - 4 and child 1 at gap. Lower children mirror this, so the outermost
						// jogs first and lines do not cross.
						Draw(canvas, new PointF(x2, origin.Y + downstreamSheets[i].Y), drawnEquipment, drawnStreams, node.Downstream[i], minimumWidth, minimumHeight);

						// When a child's Y equals its slot value, the arrow runs from the slot to
						// origin.Y instead of to the child's own row.
						if (downstreamSheets[i].Y == difference) DrawArrow(canvas, origin.X + us.Width, gap, x2 + downstreamSheets[i].Internal, difference, origin.Y, node.Downstream[i], drawnStreams);
                        else if (i < x) DrawArrow(canvas, origin.X + us.Width, gap - _lineGap * (x - (i + 1)), x2 + downstreamSheets[i].Internal, difference, origin.Y + downstreamSheets[i].Y, node.Downstream[i], drawnStreams);
                        else DrawArrow(canvas, origin.X + us.Width, gap - _lineGap * (y - (node.NumberStreams - i)), x2 + downstreamSheets[i].Internal, difference, origin.Y + downstreamSheets[i].Y, node.Downstream[i], drawnStreams);

						// Moves to the next child's slot, 4 pixels lower with the default gap.
						difference += _lineGap;
                    }
                }
            }

            // Draw this node - but not the nodes published earlier
            if (subFlowsheetNode != null && node.FlowsheetModel.FurnaceWrapper != null && node.FlowsheetModel.FurnaceWrapper.IsValid)
            {
                // The node is painted after its children and arrows, so its icon covers any line
                // ends that overlap it.
                DrawSubFlowsheet(subFlowsheetNode, canvas, origin, drawnEquipment, drawnStreams, minimumWidth, minimumHeight);
            }
            else
            {
                node.Draw(canvas, origin, this, drawnEquipment, drawnStreams);
            }

            // Connect internal input nodes to their parent mixers, if requested
            if (_connectInternalStreams && drawnEquipment != null)
            {
                // drawnEquipment is shared across the recursion, so each Draw call walks every
                // node recorded so far, including nodes drawn by nested calls.
                foreach (EquipmentNodeBase n in drawnEquipment.Keys)
                {
                    MixingNode mixer = n as MixingNode;
                    MultiMixerNode multimixer = n as MultiMixerNode;
                    if (mixer != null && mixer.InternalStreamNode != null)
                    {
                        // Created on first need from the arrow pen's colour at alpha 25, dashed 4
                        // on and 3 off. The arrow pen exists once DrawArrow has run.
                        if (_internalLinePen == null)
                        {
                            _internalLinePen = new Pen(Color.FromArgb(25, _linePen.Color), _linePenWidth);
                            _internalLinePen.DashPattern = new float[] { 4, 3 };
                            _internalLinePen.DashCap = DashCap.Flat;
                        }

                        RectangleF mxrect, istrect;
                        // A link is drawn only when both the mixer and its internal stream node
                        // have been recorded with rectangles.
                        if (drawnEquipment.TryGetValue(mixer, out mxrect) && drawnEquipment.TryGetValue(mixer.InternalStreamNode,
                            out istrect))
                        {
                            PointF p2;
                            // The target sits left of the mixer. It goes above the mixer when its
                            // stream number is in the upper half of the upstream streams, and
                            // below otherwise. With 4 upstream streams, number 1 gives 2 < 4, so
                            // above. Number 2 gives 4 < 4, which is false, so below.
                            if (2 * mixer.MyStreamNumber < mixer.Upstream.NumberStreams)
                            {
                                p2 = new PointF(mxrect.Left - 10 - mixer.InternalStreamNode.Icon.Width / 2,
                                    mxrect.Top - .25f * mixer.Icon.Height - .5f * mixer.InternalStreamNode.Icon.Height);
                            }
                            else
                            {
                                p2 = new PointF(mxrect.Left - 10 - mixer.InternalStreamNode.Icon.Width / 2,
                                    mxrect.Top + 1.25f * mixer.Icon.Height + .5f * mixer.InternalStreamNode.Icon.Height);
                            }

                            // Draw the connecting line, avoiding the icon for the internal stream
                            DrawInterruptedArrow(canvas, _internalLinePen, istrect.Right, istrect.Top + istrect.Height / 2, p2.X, p2.Y,
                                istrect.Width, mixer.InternalStreamNode.Icon.Width);
                        }
                    }
                    else if (multimixer != null)
                    {
                        // i is 1-based and counts every mixing stream, with or without an internal
                        // node, so targets keep their positions even when some streams are
                        // skipped.
                        int i = 0;
                        foreach (MixerFeedStream mfs in multimixer.MixingStreams)
                        {
                            i++;
                            if (mfs.InternalStreamNode != null)
                            {
                                if (_internalLinePen == null)
                                {
                                    _internalLinePen = new Pen(Color.FromArgb(25, _linePen.Color), _linePenWidth);
                                    _internalLinePen.DashPattern = new float[] { 4, 3 };
                                    _internalLinePen.DashCap = DashCap.Flat;
                                }

                                RectangleF mxrect, istrect;
                                if (drawnEquipment.TryGetValue(multimixer, out mxrect) && drawnEquipment.TryGetValue(mfs.InternalStreamNode,
                                    out istrect))
                                {
                                    PointF p2;
                                    // Each further internal feed is pushed away from the mixer by
                                    // its icon height plus half the spare height over the text.
                                    // With icon 32 and text 11, integer division gives a step of
                                    // 32 + 10 = 42 pixels.
                                    if (2 * multimixer.MyStreamNumber < multimixer.Upstream.NumberStreams)
                                    {
                                        p2 = new PointF(mxrect.Left - 10 - mfs.InternalStreamNode.Icon.Width / 2,
                                            mxrect.Top - .25f * multimixer.Icon.Height - .5f * mfs.InternalStreamNode.Icon.Height - (i - 1) * (mfs.InternalStreamNode.Icon.Height + (mfs.InternalStreamNode.Icon.Height - TextFont.Height) / 2));
                                    }
                                    else
                                    {
                                        p2 = new PointF(mxrect.Left - 10 - mfs.InternalStreamNode.Icon.Width / 2,
                                            mxrect.Top + 1.25f * multimixer.Icon.Height + .5f * mfs.InternalStreamNode.Icon.Height + (i - 1) * (mfs.InternalStreamNode.Icon.Height + (mfs.InternalStreamNode.Icon.Height - TextFont.Height) / 2));
                                    }

                                    // Draw the connecting line, avoiding the icon for the internal stream
                                    DrawInterruptedArrow(canvas, _internalLinePen, istrect.Right, istrect.Top + istrect.Height / 2, p2.X, p2.Y,
                                        istrect.Width, mfs.InternalStreamNode.Icon.Width);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draw the named feed streams to the left of the furnaces, with the furnaces stacked
        /// in the middle like an amorphous jelly of steel, and with the resulting stream(s),
        /// if any, combined into a manifold icon on the right.  Each of these three areas is
        /// positioned vertically for best visual effect.
        /// </summary>
        //------------------------------------------------------------------------------------//
        private void DrawSubFlowsheet(FurnaceBankNode node, Graphics canvas, PointF origin,
            EquipmentDrawDictionary drawnEquipment, StreamDrawDictionary drawnStreams, float minimumWidth,
            float minimumHeight)
        {
            // In this method the column heights are summed as floats, adding a spacing before
            // every item but the first, rather than starting from minus one spacing.
            float smallSpacing = Spacing;
            float largeSpacing = smallSpacing / 2;
            float feedHeight = 0;
            float feedWidth = 0;
            PointF drawStart;
            Dictionary<EquipmentNodeBase, UnitSizeInfo> usi = new Dictionary<EquipmentNodeBase, UnitSizeInfo>();
            UnitSizeInfo subSheet;

            // Each feed's box is kept in usi, so the drawing passes below can reuse it without
            // sizing again.
            for (int i = 0; i < node.FeedNodes.Count; i++)
            {
                subSheet = node.FeedNodes[i].Size(canvas, this);
                subSheet.EnsureMinimumSize((int)Math.Ceiling(minimumWidth), minimumHeight);
                usi.Add(node.FeedNodes[i], subSheet);
                if (i > 0)
                {
                    feedHeight += smallSpacing;
                }
                feedHeight += subSheet.Height;
                feedWidth = Math.Max(feedWidth, subSheet.Width);
            }

            float furnaceHeight = 0;
            float furnaceWidth = 0;
            for (int i = 0; i < node.FurnaceNodes.Count; i++)
            {
                subSheet = node.FurnaceNodes[i].Size(canvas, this);
                subSheet.EnsureMinimumSize((int)Math.Ceiling(minimumWidth), minimumHeight);
                usi.Add(node.FurnaceNodes[i], subSheet);
                if (i > 0)
                {
                    furnaceHeight += smallSpacing;
                }
                furnaceHeight += subSheet.Height;
                furnaceWidth = Math.Max(furnaceWidth, subSheet.Width);
            }

            // Draw the feed node icons
            drawStart = new PointF(origin.X, origin.Y - feedHeight / 2);
            // The feed column starts half its height above origin.Y, so it is centred on the
            // connection row.
            foreach (FeedNodeBase fn in node.FeedNodes)
            {
                subSheet = usi[fn];
                drawStart.Y -= subSheet.Y;
                fn.Draw(canvas, drawStart, this, drawnEquipment, drawnStreams);
                // A short straight arrow, half a spacing long, runs from each feed to the first
                // manifold.
                DrawArrow(canvas, drawStart.X + subSheet.Width, drawStart.X + subSheet.Width,
                    drawStart.X + subSheet.Width + largeSpacing, drawStart.Y, drawStart.Y, fn, drawnStreams);
                drawStart.Y += subSheet.Height + subSheet.Y + smallSpacing;
            }

            // Draw the manifold node between the feeds and the furnaces
            drawStart.X += feedWidth + largeSpacing;
            // The first manifold is drawn centred on origin.Y between the feed and furnace
            // columns.
            drawStart.Y = origin.Y;
            subSheet = node.ManifoldNode.Size(canvas, this);
            node.ManifoldNode.Draw(canvas, drawStart, this, drawnEquipment, drawnStreams);

            // Draw the furnaces
            drawStart.Y = origin.Y - furnaceHeight / 2;
            // The furnace column is centred the same way, and each furnace sits Up above its row.
            drawStart.X += subSheet.Width + largeSpacing;
            foreach (FurnaceNode fc in node.FurnaceNodes)
            {
                subSheet = usi[fc];
                drawStart.Y -= subSheet.Up;
                fc.Draw(canvas, drawStart, this, drawnEquipment, drawnStreams);
                // Each furnace gets an arrow in from the first manifold and an arrow out towards
                // the second.
                DrawArrow(canvas, drawStart.X - largeSpacing, drawStart.X - largeSpacing, drawStart.X, drawStart.Y, drawStart.Y,
                    fc, drawnStreams);
                DrawArrow(canvas, drawStart.X + subSheet.Width, drawStart.X + subSheet.Width, drawStart.X + subSheet.Width + largeSpacing, drawStart.Y, drawStart.Y,
                    fc, drawnStreams);
                drawStart.Y += subSheet.Height + smallSpacing + subSheet.Up;

            }

            // Draw the manifold
            drawStart.X += furnaceWidth + largeSpacing;
            drawStart.Y = origin.Y;
            subSheet = node.ManifoldNode.Size(canvas, this);
            // The second manifold is drawn directly from its icon and centred vertically on
            // origin.Y.
            RectangleF rect = new RectangleF(drawStart.X, drawStart.Y - subSheet.Height / 2, subSheet.Width, subSheet.Height);
            if (drawnEquipment != null)
            {
                // The rectangle is recorded under the furnace bank node itself, so selecting or
                // charting that area refers to the whole bank.
                drawnEquipment.Add(node, rect);
            }
            canvas.DrawImage(node.ManifoldNode.Icon, rect);
            if (!String.IsNullOrEmpty(node.Name))
            {
                // The label box is three times the wider of the icon width and 16 pixels, centred
                // under the bar, two text lines high and trimmed with an ellipsis.
                int textWidth = Math.Max(node.ManifoldNode.Icon.Width, 16);
                StringFormat centring = new StringFormat();
                centring.Alignment = StringAlignment.Center;
                centring.Trimming = StringTrimming.EllipsisCharacter;
                canvas.DrawString(
                    node.Name, TextFont, Brushes.Black,
                    new RectangleF(drawStart.X + node.ManifoldNode.Icon.Width/2 - 1.5f*textWidth,
                                   drawStart.Y + node.ManifoldNode.Icon.Height/2,
                                   textWidth*3,
                                   TextFont.Height*2),
                    centring);
            }

            
        }

        /// <summary>
        /// Draws a plain line, without a head. Lines of 200 pixels or more are drawn as two stubs,
        /// one at each end, leaving the middle out.
        /// </summary>
        public void DrawInterruptedArrow(Graphics canvas, Pen pen, float x1, float y1, float x2, float y2, float fromWidth, float toWidth)
        {
            float deltaX = x2 - x1;
            float deltaY = y2 - y1;

            // The deltas are squared in place, so the length test needs no square root.
            deltaX *= deltaX;
            deltaY *= deltaY;

            if (deltaX + deltaY < _interruptedLineLimit * _interruptedLineLimit)
            {
                // The line is short enough to draw it uninterrupted
                canvas.DrawLine(pen, x1, y1, x2, y2);
            }
            else
            {
                // We need an interrupted line
                float mag = (float)Math.Sqrt(deltaX + deltaY);
                // f and t are the fractions along the line where the first stub ends and the last
                // stub starts. For a 300-pixel line going right, the stubs are 20 pixels each.
                // Going left, they are lengthened by toWidth and fromWidth so they clear the
                // icons.
                float f = (_interruptedLineStub + (x2 < x1 ? toWidth : 0)) / mag;
                float t = (mag - (_interruptedLineStub + (x2 < x1 ? fromWidth : 0))) / mag;
                // The points are found by linear interpolation between the two ends.
                canvas.DrawLine(pen, x1, y1, x1*(1-f) + x2*f, y1*(1-f) + y2*f);
                canvas.DrawLine(pen, x1*(1 - t) + x2*t, y1*(1 - t) + y2*t, x2, y2);
            }
        }

        /// <summary>
        /// Draws an orthogonal arrow. It runs across at y1 to x2, then vertically to y2, then
        /// across to x3, and ends in a head pointing right. It also records a hit path and an
        /// optional stream label for the node.
        /// </summary>
        public void DrawArrow(Graphics canvas, float x1, float x2, float x3, float y1, float y2, EquipmentNodeBase node, StreamDrawDictionary drawnStreams)
        {
            if (canvas == null)
            {
                throw new ArgumentNullException("canvas");
            }

            // The blue arrow pen is created on first use with width 1, and it is reused for every
            // later arrow.
            if (_linePen == null)
            {
                _linePen = new Pen(Color.Blue);
                _linePen.Width = _linePenWidth;
                _linePen.LineJoin = LineJoin.Round;
                _linePen.Alignment = PenAlignment.Center;
            }

            // Draw the arrow shaft etc
            PointF[] pointsLine = new PointF[] { 
                new PointF(x1, y1), new PointF(x2, y1), new PointF(x2, y2), new PointF(x3, y2) 
            };
            canvas.DrawLines(_linePen, pointsLine);

            // Draw the arrow head
            PointF[] arrowHead = new PointF[] { 
                new PointF(x3, y2), 
                new PointF(x3 - _headX, y2 + _headY), 
                new PointF(x3 - _headX, y2 - _headY), 
                new PointF(x3, y2)
            };
            // The head is a filled triangle 4 pixels long and 6 pixels tall, with its tip at (x3,
            // y2).
            canvas.FillPolygon(Brushes.Blue, arrowHead);

            if (node != null)
            {
                // Add to list of areas to mark when selected
                if (drawnStreams != null)
                {
                    // The stream's path is widened with the 3-pixel selection pen, so a click near
                    // the line still hits it. The path is passed to drawnStreams and is not
                    // disposed here.
                    GraphicsPath path = new GraphicsPath();
                    path.AddLines(pointsLine);
                    path.Widen(SelectPen);
                    drawnStreams.Add(path, node);
                }

                // Attach a label to the stream if requested and if it has one
                if (_labelStreams && !String.IsNullOrEmpty(node.FeedStreamName) && !(node is RecycleNode) && !(node is StreamNodeBase))
                {
                    // The label goes above the vertical segment when the line rises, below it when
                    // the line falls, and centred between x1 and x3 just under a flat line.
                    SizeF textSize = canvas.MeasureString(node.FeedStreamName, TextFont);
                    PointF drawAt;
                    if (y1 > y2) drawAt = new PointF(x2 - textSize.Width / 2, y2 - textSize.Height);
                    else if (y1 < y2) drawAt = new PointF(x2 - textSize.Width / 2, y2);
                    else drawAt = new PointF((x1 + x3 - textSize.Width) / 2, y2);
                    canvas.DrawString(node.FeedStreamName, TextFont, Brushes.Gray, drawAt);
                }
            }
        }

        /// <summary>
        /// The same pen widens the hit paths and draws highlights, so the clickable band matches
        /// the drawn highlight.
        /// </summary>
        public Pen SelectPen
        {
            get
            {
                if (_selectPen == null)
                {
                    _selectPen = new Pen(Color.DarkSeaGreen);
                    // The miter limit is raised to four times its default, and joins are round, so
                    // corners of thick highlight paths stay tidy.
                    _selectPen.MiterLimit *= 4;
                    _selectPen.LineJoin = LineJoin.Round;
                    _selectPen.Width = _selectPenWidth;
                    _selectPen.Alignment = PenAlignment.Center;
                }

                return _selectPen;
            }
        }

        /// <summary>
        /// Does nothing when the canvas or path is null.
        /// </summary>
        public void AddSelection(Graphics canvas, GraphicsPath path)
        {
            if (canvas == null)
            {
                return;
            }

            if (path == null)
            {
                return;
            }

            canvas.DrawPath(SelectPen, path);
        }

        /// <summary>
        /// Outlines the area 3 pixels outside each edge, with one pixel trimmed from the width and
        /// height. An area of (10, 10, 40, 20) gives a rectangle at (7, 7) of size 45 by 25.
        /// </summary>
        public void AddSelection(Graphics canvas, RectangleF area)
        {
            if (canvas == null)
            {
                return;
            }

            canvas.DrawRectangle(SelectPen, area.X - _selectOffset, area.Y - _selectOffset,
                area.Width + (_selectOffset * 2) - 1, area.Height + (_selectOffset * 2) - 1);
        }

        /// <summary>
        /// Copies the pixels a highlight of the area would cover, so RestoreSelection can erase it
        /// later. The area is grown by the offset plus the pen width, 6 pixels, with floor and
        /// ceiling.
        /// </summary>
        public void SaveSelection(Bitmap image, RectangleF area)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }

            // For example, (10.5, 20, 30, 15) becomes X floor(4.5) = 4, Y 14, width 42 and height
            // 27.
            float border = _selectOffset + _selectPenWidth;
            Rectangle selectArea = new Rectangle(
                (int)Math.Floor(area.X - border),
                (int)Math.Floor(area.Y - border), 
                (int)Math.Ceiling(area.Width + (border * 2)),
                (int)Math.Ceiling(area.Height + (border * 2)));
                
            // The copy is clipped to the image bounds, so a highlight near an edge does not ask
            // Clone for pixels outside the bitmap.
            selectArea.Intersect(new Rectangle(0, 0, image.Width, image.Height));

            // Any earlier snapshot is released first, so only one is held at a time.
            ClearSelection();
            _selectedBitmap = image.Clone(selectArea, image.PixelFormat);
            _selectedLocation = new Point(selectArea.X, selectArea.Y);
        }

        /// <summary>
        /// Paints the saved pixels back unscaled at their original position. It does nothing when
        /// no snapshot exists.
        /// </summary>
        public void RestoreSelection(Bitmap image)
        {
            if (_selectedBitmap != null)
            {
                Graphics g = Graphics.FromImage(image);
                g.DrawImageUnscaled(_selectedBitmap, _selectedLocation);
            }
        }

        public void ClearSelection()
        {
            if (_selectedBitmap != null)
            {
                _selectedBitmap.Dispose();
                _selectedBitmap = null;
            }
        }

        /// <summary>
        /// Returns a list of maximum flow values for all known components from the
        /// composition information at the end of the flowsheet.
        /// Normalising to the maximum flow of each component, we get a picture of the
        /// composition of all the output streams that is specifically tailored to
        /// emphasise that composition whatever the flows may be.  So, a big flow
        /// may have a small chart and a small flow a large chart.
        /// </summary>
        //------------------------------------------------------------------------------------//
        private static MassFlowCollection MaximumComponentFlow(FurnaceBankNode root, ComponentChartNormalisation
            normalisation)
        {
            // Builds the per-component maximums that chart bars are divided by. The loops run over
            // the collection's own Count.
            MassFlowCollection compCollection = new MassFlowCollection();
            // Manifold normalisation needs a valid sub-flowsheet. Otherwise the furnace bank's
            // output is used instead.
            if (normalisation == ComponentChartNormalisation.ManifoldFlow && !root.IsValidSubFlowsheet)
            {
                normalisation = ComponentChartNormalisation.FurnaceOutputFlow;
            }

            switch (normalisation)
            {
                case ComponentChartNormalisation.StreamComposition:
                    // For stream composition, zeros are returned. Callers replace them with each
                    // stream's own largest value.
                    for (int i = 0; i < compCollection.Count; ++i) compCollection[i] = 0;
                    return compCollection;
                case ComponentChartNormalisation.FurnaceOutputFlow:
                    for (int i = 0; i < compCollection.Count; ++i) compCollection[i] = root.CalculatedCurrentFullMassComposition[i];
                    break;
                case ComponentChartNormalisation.ManifoldFlow:
                    for (int i = 0; i < compCollection.Count; ++i) compCollection[i] =
                        root.ManifoldNode.CalculatedCurrentFullMassComposition[i];
                    break;
                // Any other setting returns the collection as constructed.
                default:
                    break;
            }

            return compCollection;
        }

        /// <summary>
        /// Plot the values of 'componentIndex' for every stream found in 'root' 
        /// onto the 'canvas' scaled to the maximum value in each stream.
        /// </summary>
        //------------------------------------------------------------------------------------//
        public void OverlaySingleComponent(Graphics canvas, FurnaceBankNode root, EquipmentDrawDictionary drawn,
            int componentIndex, ComponentChartNormalisation normalisation)
        {

            // Shared across all nodes. In stream-composition mode it is overwritten for each node,
            // so no earlier node's values carry over.
            MassFlowCollection maximums = MaximumComponentFlow(root, normalisation);

            foreach (EquipmentNodeBase res in drawn.Keys)
            {
                float plotAt = 0f;
                // Every component's maximum becomes this stream's largest component value, so the
                // bar shows the component's share relative to the stream's main component.
                if (normalisation == ComponentChartNormalisation.StreamComposition)
                {
                    // For stream composition, strong brush is proportional to
                    // the greatest value of any component in the same stream.
                    double streamMaximum = 0;
                    for (int ind = 0; ind < CompositionDataCollection.Components.Count; ++ind)
                    {
                        streamMaximum = Math.Max(streamMaximum, res.CalculatedCurrentFullMassComposition[ind]);
                    }

                    for (int ind = 0; ind < CompositionDataCollection.Components.Count; ++ind)
                    {
                        maximums[ind] = streamMaximum;
                    }
                }

                // A negative index leaves plotAt at 0, so only the empty chart box is drawn.
                if (componentIndex >= 0)
                {
                    // Algorithmically represent the resultant mass/flow of the component in the given result
                    // compared to the greatest value for that component seen in the final of the furnace bank
                    double plotMaximum = Math.Max(0, maximums[componentIndex]);
                    double plotActual = res.CalculatedCurrentFullMassComposition[componentIndex];
                    // With no positive maximum, any positive value shows as a full overshoot, any
                    // negative value as -0.1, and zero as nothing.
                    if (plotMaximum <= 0)
                    {
                        if (plotActual > 0) plotAt = _maximumPlotExceed;
                        else if (plotActual < 0) plotAt = _maximumPlotUnderceed;
                        else plotAt = 0;
                    }
                    else
                    {
                        // For example, 30 against a maximum of 40 gives 0.75. Ratios are clamped
                        // to between -0.1 and 1.1.
                        plotAt = (float)Math.Min(_maximumPlotExceed, Math.Max(_maximumPlotUnderceed, plotActual / plotMaximum));
                    }
                }

                // Now draw the composition plot atop the icon for the node
                RectangleF parentRect = drawn[res];
                // A 16 by 50 chart box is centred on the node's drawn rectangle.
                RectangleF chartRect = new RectangleF(parentRect.X + parentRect.Width / 2 - _chartWidth / 2, 
                    parentRect.Y + parentRect.Height / 2 - _chartHeight / 2, 
                    _chartWidth, _chartHeight);
                canvas.FillRectangle(_chartBackgroundBrush, chartRect);
                canvas.DrawRectangle(Pens.Black, chartRect.X, chartRect.Y, chartRect.Width, chartRect.Height);
                // Negative and zero values draw no bar.
                if (plotAt > 0)
                {
                    // The bar is 12 pixels wide and grows upward from the box's bottom edge. At
                    // 0.75 it is 37.5 tall and its top is 12.5 above centre. At 1.1 it pokes 5
                    // pixels above the box.
                    chartRect = new RectangleF(parentRect.X + parentRect.Width / 2 - _chartWidth * 3 / 8,
                        parentRect.Y + parentRect.Height / 2 + (0.5f - plotAt) * _chartHeight,
                        _chartWidth * 3 / 4, _chartHeight * plotAt);
                    canvas.FillRectangle(_chartFillBrush, chartRect);
                    canvas.DrawRectangle(Pens.Black, chartRect.X, chartRect.Y, chartRect.Width, chartRect.Height);
                }
            }
        }

        /// <summary>
        /// Plot the values of each member of 'componentIndices' for every stream found in 'root' 
        /// onto the 'canvas'.
        /// You can then visually compare the amount of each component in each stream with
        /// all the others.
        /// </summary>
        //------------------------------------------------------------------------------------//
        public void OverlayMultipleComponent(Graphics canvas, FurnaceBankNode root, EquipmentDrawDictionary drawn,
            IList<int> componentIndices, int selectedIndex, ComponentChartNormalisation normalisation)
        {
            // Does nothing without a list of components.
            if (componentIndices == null)
            {
                return;
            }

            // Anti-aliasing is switched off so the one-pixel lines stay crisp. The finally block
            // restores the caller's setting even if drawing throws.
            SmoothingMode saveSM = canvas.SmoothingMode;
            try
            {
                canvas.SmoothingMode = SmoothingMode.None;
                MassFlowCollection maximums = MaximumComponentFlow(root, normalisation);
                int listHeight = componentIndices.Count;

                foreach (EquipmentNodeBase res in drawn.Keys)
                {
                    RectangleF parentRect = drawn[res];
                    // The box is 16 wide and one pixel taller than the number of components, and
                    // it is centred on the node with integer truncation. Each component gets one
                    // pixel row.
                    Rectangle chartRect = new Rectangle((int)parentRect.X + ((int)parentRect.Width - _chartWidth) / 2,
                        (int)parentRect.Y + ((int)parentRect.Height - listHeight) / 2 - 1, _chartWidth, listHeight + 1);
                    canvas.FillRectangle(_chartBackgroundBrush, chartRect);
                    canvas.DrawRectangle(Pens.Black, chartRect.X, chartRect.Y, chartRect.Width, chartRect.Height);

                    // Keep track of where to draw the arrow when this stream has a
                    // maximum representation--all other cases leave it outside the
                    // plotted area
                    int selectedLine = -1;

                    // Only the listed components' maximums are replaced, with the largest value
                    // among those listed components.
                    if (normalisation == ComponentChartNormalisation.StreamComposition)
                    {
                        // For stream composition, strong brush is proportional to the greatest value
                        // of any component in the same stream.
                        double streamMaximum = 0;
                        for (int ind = 0; ind < componentIndices.Count; ++ind)
                        {
                            streamMaximum = Math.Max(streamMaximum, res.CalculatedCurrentFullMassComposition[componentIndices[ind]]);
                        }

                        for (int ind = 0; ind < componentIndices.Count; ++ind)
                        {
                            maximums[componentIndices[ind]] = streamMaximum;
                        }
                    }

                    // The line for list entry ind is drawn on row ind + 1 and runs rightwards for
                    // its fraction of the 16-pixel width, so 0.75 gives 12 pixels. Negative
                    // fractions run slightly left of the box.
                    for (int ind = 0; ind < componentIndices.Count; ++ind)
                    {
                        // Algorithmically represent the resultant mass/flow of the component in the given result
                        // compared to the greatest value for that component seen in the final of the furnace bank
                        int compound = (int)componentIndices[ind];
                        double plotMaximum = Math.Max(0, maximums[compound]);
                        double plotActual = res.CalculatedCurrentFullMassComposition[compound];
                        double plotLength;
                        if (plotMaximum <= 0)
                        {
                            if (plotActual > 0) plotLength = _maximumPlotExceed;
                            else if (plotActual < 0) plotLength = _maximumPlotUnderceed;
                            else plotLength = 0;
                        }
                        else
                        {
                            plotLength = Math.Min(_maximumPlotExceed, Math.Max(_maximumPlotUnderceed, plotActual / plotMaximum));
                        }

                        // This is a plot of one compound that has this final composition
                        canvas.DrawLine((selectedIndex == compound) ? (_chartSelectedPen) : (_chartPen),
                            chartRect.X, chartRect.Y + ind + 1, (float)(chartRect.X + chartRect.Width * plotLength),
                            chartRect.Y + ind + 1);
                        // The selected component's line is drawn with the red pen, and its row is
                        // remembered for the markers.
                        if (selectedIndex == compound)
                        {
                            selectedLine = (int)(chartRect.Y + ind + 1);
                        }
                    }

                    // Draw an arrow beside the streams which have
                    // representations of the selected component
                    if (selectedLine >= 0)
                    {
                        // Small red triangles on both sides of the box point at the selected
                        // component's row. selectedLine stays -1 when that component is not
                        // listed.
                        int workX = chartRect.X;
                        Point[] arrow = new Point[] { new Point(workX - 4, selectedLine - 2), new Point(workX, selectedLine),
                                                      new Point(workX - 4, selectedLine + 2) };
                        canvas.FillPolygon(_chartSelectedBrush, arrow);
                        workX = chartRect.X + chartRect.Width;
                        arrow = new Point[] { new Point(workX + 4, selectedLine - 2), new Point(workX, selectedLine),
                                              new Point(workX + 4, selectedLine + 2) };
                        canvas.FillPolygon(_chartSelectedBrush, arrow);
                    }
                }
            }
            finally
            {
                canvas.SmoothingMode = saveSM;
            }
        }

        /// <summary>
        /// Returns a new bitmap shaped like the source. Every pixel with any opacity becomes opaque
        /// silver-grey, and every fully transparent pixel stays transparent. The source is left
        /// unchanged, and the caller owns the result.
        /// </summary>
        public static unsafe Bitmap Shadow(Image source)
        {
            const byte alpha = 255;
            // The source is first drawn into a 32-bit ARGB copy, so the byte loop below can rely
            // on four bytes per pixel.
            Bitmap b = new Bitmap(source.Width, source.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(b))
                g.DrawImage(source, 0, 0);
            // Locks the whole bitmap for direct read and write access. The finally block unlocks
            // it even if the loop fails.
            System.Drawing.Imaging.BitmapData data = b.LockBits(new Rectangle(0, 0, b.Width, b.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            try
            {
                byte grayShade = Color.Silver.G;
                byte* row = (byte*)data.Scan0.ToPointer();
                for (int y = 0; y < data.Height; y++)
                {
                    // Each row starts at Scan0 plus y times Stride, because rows can be padded
                    // beyond width times four bytes.
                    row = ((byte*)data.Scan0.ToPointer()) + (y * data.Stride);
                    for (int x = 0; x < data.Width; x++)
                    {
                        // In memory each pixel is stored as blue, green, red, alpha, so byte 3 is
                        // the alpha. All three colour bytes take the green value of Silver.
                        if (row[3] != 0)
                        {
                            *row = row[1] = row[2] = grayShade;
                            row[3] = alpha;
                        }
                        else
                        {
                            // Transparent pixels are set to white with zero alpha.
                            row[0] = row[1] = row[2] = 255;
                            row[3] = 0;
                        }
                        row += 4;
                    }
                }
            }
            finally
            {
                b.UnlockBits(data);
            }
            return b;
        }
    }
}
