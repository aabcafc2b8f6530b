using System.Collections.Generic;

namespace LaTeX.Omml
{
    // abstract syntax tree of a LaTeX formula
    public sealed class TexMatrix : TexNode
    {
        /// <summary>
        /// Never null: the list starts empty and is filled in place, never replaced.
        /// </summary>
        public List<List<TexNode>> Rows { get; } = new List<List<TexNode>>();

        // horizontal alignment of matrix rows: left or center
        public string Alignment { get; set; } = "left";
    }

    /// <summary>
    /// Marker node that carries no data.
    /// </summary>
    public sealed class TexLineBreak : TexNode
    {
    }
}
