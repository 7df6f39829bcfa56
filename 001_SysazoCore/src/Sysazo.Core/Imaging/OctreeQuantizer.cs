/*
 * Builds the palette in three steps that must run in order. The base Quantize first feeds every
 * opaque pixel into an octree. GetPalette then merges the tree's deepest nodes until at most
 * maxColors leaves remain, and numbers the leaves. Last, each pixel walks down to its leaf's
 * number. Nodes register themselves with their Octree as they are created, which keeps the leaf
 * count and the per-level reducible lists current. The tree only accumulates, so each instance
 * serves one image.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace Sysazo.Core.Imaging
{
    /// <summary>
    /// Octree colour quantization: the image's colours are added to an octree whose deepest nodes are
    /// merged until no more leaves than palette colours remain; each leaf's average colour is a palette entry.
    /// The entry after the colours is transparent and is used for fully transparent pixels.
    /// </summary>
    public class OctreeQuantizer : Quantizer
    {
        private readonly Octree _octree;
        /// <summary>
        /// Also the palette index of the transparent entry.
        /// </summary>
        private readonly int _maxColors;

        /// <param name="maxColors">The number of colours in the palette (at most 255; one more entry is transparent).</param>
        /// <param name="maxColorBits">The bits per colour channel the octree tells apart (1 to 8).</param>
        public OctreeQuantizer(int maxColors, int maxColorBits)
        {
            _maxColors = maxColors;
            _octree = new Octree(maxColorBits);
        }

        protected override void InitialQuantizePixel(Color pixel)
        {
            // Transparent pixels are skipped so they take no palette slot.
            if (pixel.A > 0)
            {
                _octree.AddColor(pixel);
            }
        }

        protected override byte QuantizePixel(Color pixel)
        {
            // Transparent pixels map to the extra entry at index _maxColors; for example, with 255
            // colours that is 255, the last of the 256 entries of an 8 bpp palette.
            return (byte)(pixel.A == 0 ? _maxColors : _octree.GetPaletteIndex(pixel));
        }

        protected override ColorPalette GetPalette(ColorPalette palette)
        {
            // May return fewer than _maxColors colours; the palette entries between them and the
            // transparent entry keep their previous values.
            List<Color> colors = _octree.Palletize(_maxColors);
            for (int i = 0; i < colors.Count; i++)
            {
                palette.Entries[i] = colors[i];
            }
            palette.Entries[_maxColors] = Color.FromArgb(0, 0, 0, 0);
            return palette;
        }

        private class Octree
        {
            /// <summary>
            /// Also the level at which nodes are created as leaves.
            /// </summary>
            private readonly int _maxColorBits;
            private readonly Node _root;
            // Per level, the nodes that have children (linked through Node.NextReducible).
            private readonly Node[] _reducibleNodes = new Node[9];
            /// <summary>
            /// Raised by the Node constructor for each new leaf and lowered by Reduce.
            /// </summary>
            private int _leafCount;

            public Octree(int maxColorBits)
            {
                _maxColorBits = maxColorBits;
                _root = new Node(0, this);
            }

            public void AddColor(Color pixel)
            {
                _root.AddColor(pixel, 0);
            }

            public List<Color> Palletize(int colorCount)
            {
                while (_leafCount > colorCount)
                {
                    // Each pass merges one node, so the count only falls.
                    Reduce();
                }
                var palette = new List<Color>(_leafCount);
                _root.ConstructPalette(palette);
                return palette;
            }

            public int GetPaletteIndex(Color pixel)
            {
                return _root.GetPaletteIndex(pixel, 0);
            }

            // Merges the children of the deepest node that has any into it.
            private void Reduce()
            {
                // Nodes at level _maxColorBits are always leaves, so the search starts one level
                // above and works up towards the root.
                int level = _maxColorBits - 1;
                while (level > 0 && _reducibleNodes[level] == null)
                {
                    level--;
                }
                Node node = _reducibleNodes[level];
                // The node is unlinked before merging so it is never picked again; nodes are taken
                // newest first at each level.
                _reducibleNodes[level] = node.NextReducible;
                // A node with 3 children turns 3 leaves into 1, so _leafCount drops by 2.
                _leafCount -= node.Reduce() - 1;
            }

            private class Node
            {
                private readonly Octree _octree;
                private bool _leaf;
                private int _pixelCount;
                private int _red;
                private int _green;
                private int _blue;
                private Node[] _children;
                private int _paletteIndex;

                public Node(int level, Octree octree)
                {
                    _octree = octree;
                    // For example, with maxColorBits 5, levels 0 to 4 are inner nodes and level 5
                    // holds the leaves.
                    _leaf = level == octree._maxColorBits;
                    if (_leaf)
                    {
                        octree._leafCount++;
                    }
                    else
                    {
                        // Pushes this node onto the front of its level's reducible list.
                        NextReducible = octree._reducibleNodes[level];
                        octree._reducibleNodes[level] = this;
                        _children = new Node[8];
                    }
                }

                public Node NextReducible { get; private set; }

                public void AddColor(Color pixel, int level)
                {
                    if (_leaf)
                    {
                        // A leaf only sums its channels and counts its pixels; ConstructPalette
                        // averages them later.
                        _pixelCount++;
                        _red += pixel.R;
                        _green += pixel.G;
                        _blue += pixel.B;
                        return;
                    }
                    int index = ChildIndex(pixel, level);
                    (_children[index] ?? (_children[index] = new Node(level + 1, _octree))).AddColor(pixel, level + 1);
                }

                // Makes this node a leaf holding its children's colours; returns the number of children.
                public int Reduce()
                {
                    int count = 0;
                    for (int i = 0; i < 8; i++)
                    {
                        Node child = _children[i];
                        if (child != null)
                        {
                            // The deepest level is reduced first, so the children here are leaves
                            // and their sums cover all of their pixels.
                            _red += child._red;
                            _green += child._green;
                            _blue += child._blue;
                            _pixelCount += child._pixelCount;
                            count++;
                        }
                    }
                    // With no children, GetPaletteIndex stops at this node.
                    _children = null;
                    _leaf = true;
                    return count;
                }

                public void ConstructPalette(List<Color> palette)
                {
                    if (_leaf)
                    {
                        // Leaves are numbered in depth-first child order, the same order the
                        // palette list is filled.
                        _paletteIndex = palette.Count;
                        // Integer average; for example, red sums 100 + 201 over 2 pixels give 150.
                        // Each leaf has counted at least one pixel.
                        palette.Add(Color.FromArgb(_red / _pixelCount, _green / _pixelCount, _blue / _pixelCount));
                        return;
                    }
                    foreach (Node child in _children)
                    {
                        if (child != null)
                        {
                            child.ConstructPalette(palette);
                        }
                    }
                }

                public int GetPaletteIndex(Color pixel, int level)
                {
                    if (_leaf)
                    {
                        return _paletteIndex;
                    }
                    Node child = _children[ChildIndex(pixel, level)];
                    // Every opaque pixel was added in the first pass, so its path leads to a leaf;
                    // the fallback applies only where a child was never created.
                    return child != null ? child.GetPaletteIndex(pixel, level + 1) : _paletteIndex;
                }

                // One bit of each channel, taken from the most significant bit down, picks one of 8 children.
                private static int ChildIndex(Color pixel, int level)
                {
                    // At level 0 the shift is 7; for example, R=200, G=100 and B=255 give bits 1,
                    // 0 and 1, which is child 5.
                    int shift = 7 - level;
                    return ((pixel.R >> shift) & 1) << 2 | ((pixel.G >> shift) & 1) << 1 | ((pixel.B >> shift) & 1);
                }
            }
        }
    }
}
