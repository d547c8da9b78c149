/*
 * Holds a titled row of items along with a listener; the constructor gives the row an empty item
 * list.
 */
using System.Collections.Generic;
using LanmeRo.Carousel;

namespace LanmeRo.Carousel
{
    public class RowModel
    {
        public RowModel()
        {
            // Because the list starts empty, callers can add items without creating it first.
            this.Items = new List<ItemModel>();
        }

        public string Title { get; set; }

        public List<ItemModel> Items { get; set; }

        public IActivityListener RowListener { get; set; }
    }
}
