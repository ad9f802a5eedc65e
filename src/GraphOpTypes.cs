/*
 * Declares the shared enums and property-name constants for graph operations: operation kinds,
 * shadow sides, arrow ends and hit results.
 */
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace capit
{
	public enum eGraphOp
	{
		none,
		hit,
		selection,
		resize,
		line,
		crop,
		rectangleFill,
		rectangle,
		text,
		ellipse,
		shade,
        move,
        BW
	}

    /// <summary>
    /// Each side is one bit, so sides combine; topleft and bottomright are such combinations.
    /// </summary>
    [System.Flags]
    public enum Shadow
    {
        none = 0,
        top = 1,
        left = 2,
        right = 4,
        bottom = 8,
        topleft = top | left,
        bottomright = bottom | right
    }

    /// <summary>
    /// startend has the value of start and end together, but the enum has no Flags attribute and
    /// GraphOpLine compares with ==, so startend needs its own check.
    /// </summary>
    public enum Arrows
    {
        none = 0,
        start = 1,
        end = 2,
        startend = 3
    }

	public struct GraphOpProperties
	{
		/// <summary>
		/// These are string keys naming pen properties.
		/// </summary>
		public const string width = "width";
        public const string arrows = "arrows";
        public const string shadow  = "shadow";
	}

    public enum HitType
    {
        none = 0,
        GraphObject = 1,
        ObjectStart = 2,
        ObjectEnd = 3,
        ObjectArea = 4
    }
}
