/*
 * Pairs a map position with a radius describing a circle.
 */
using System;

namespace altavel.Controls
{
    public class MapCircle
    {
        public Xamarin.Forms.Maps.Position Position { get; set; } 
        public Double Radius { get; set; }
    }
}
