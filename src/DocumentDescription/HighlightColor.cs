/*
 * Maps each highlight type to a fixed display color through two parallel lists filled once in the
 * static constructor, where the entry at one index of the type list pairs with the same index of
 * the color list. GetColor finds the type's index and returns the color at that index.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Fennovan.JalsaVel.Interop;

namespace Fennovan.JalsaVel.DocumentDescription
{
    public static class HighlightColor
    {
        static List<HighlightType> m_highlightTypes;
        static List<Color> m_colors;

        static HighlightColor()
        {
            m_highlightTypes = new List<HighlightType>();
            m_colors = new List<Color>();

            m_highlightTypes.Add(HighlightType.Selection);
            m_colors.Add(Color.FromArgb(0, 0xff, 0x80, 0x80));
            
            m_highlightTypes.Add(HighlightType.Annotation);
            m_colors.Add(Color.FromArgb(0, 0xff, 0xff, 0x66));
        }


        public static Color GetColor(HighlightType highlightType)
        {
            // A type not added in the static constructor gives index -1 and throws below.
            int itemIndex = m_highlightTypes.FindIndex(h => (h == highlightType));
            if (itemIndex < 0)
            {
                throw new ArgumentOutOfRangeException("You searched for the color of a highlight type that is not defined.");
            }

            return (m_colors[itemIndex]);
        }
    }
}
