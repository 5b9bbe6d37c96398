/*
 * Holds a line segment's two PointF endpoints, which can be read and replaced through paired get
 * and set methods.
 */
using System.Diagnostics;
using System.Drawing;

public sealed class LineSegment
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private PointF start;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private PointF end;

	public LineSegment(PointF start, PointF end)
	{
		// The constructor assigns through the setters, so both endpoints start as the given
		// values.
		SetStart(start);
		SetEnd(end);
	}

	public PointF GetStart()
	{
		return start;
	}

	public void SetStart(PointF value)
	{
		start = value;
	}

	public PointF GetEnd()
	{
		return end;
	}

	public void SetEnd(PointF value)
	{
		end = value;
	}
}
