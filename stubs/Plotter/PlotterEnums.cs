// Stand-in for the enumerations of the ActiveX plotting control (BelneLia.ProcessTools.Plotter)
// that CompareCompositionForm, CompositionPlotCtrl and DatumPlotCtrl draw their plots with. Only
// the values those files use; each value has the one spelling most of them use.
namespace BelneLia.ProcessTools.Plotter
{
	/// <summary>Logical axis of a graph: x, y and the depth axis of a 3D graph.</summary>
	public enum PlotAxis { EP_XAXISID1, EP_YAXISID1, tyaxs }

	/// <summary>One drawn axis line; the first is the x axis, the others are the sides of a 3D graph.</summary>
	public enum EPAxisID { EP_XAXISID1, eY1RightAxis, eY2LeftAxis, eZBackAxis, eX2TopAxis, eX1FrontAxis, eXBackAxis }

	/// <summary>Axis scale.</summary>
	public enum AxisType { Linear }

	/// <summary>Label format of an axis; EP_USER takes a date format string (see SetAxisFormat).</summary>
	public enum EAxisFormat { EP_USER }

	/// <summary>Graph style: a normal 2D graph, a 3D graph seen from the top, or a small graph with a title and no labels.</summary>
	public enum PlotStyle { Normal, Top, TitleOnly }

	/// <summary>Where a graph's title goes.</summary>
	public enum TitlePos { Centre, EP_TITLE_TOPLEFT }

	/// <summary>Where the line annotations (legend) go.</summary>
	public enum AnnotatePos { None, AfterTitle, EP_ANNO_TOPRIGHT }

	/// <summary>How a line's points are drawn: joined, or in pairs as the opposite corners of bars.</summary>
	public enum LineType { Points, Bar }

	/// <summary>Pen of a line; NoLine hides it.</summary>
	public enum LineStyle { SolidLine, DashLine, EP_DOTTED, NoLine }

	/// <summary>Fill of bars: none (outline only) or filled.</summary>
	public enum FillStyle { None, TopToBackFilled, OverlayedDoubles }

	/// <summary>Symbol drawn at each point.</summary>
	public enum SymbolType { NoSymbols }

	/// <summary>Stage of a point track: the mouse button went down, or the mouse moved with it held.</summary>
	public enum TrackStatus { Start, Move }
}
