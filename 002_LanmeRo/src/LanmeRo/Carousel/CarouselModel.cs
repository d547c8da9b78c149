using System.Collections.Generic;

namespace LanmeRo.Carousel
{
    /// <summary>
    /// Rows of a carousel screen, with whether its actions line is shown and whether it takes input.
    /// </summary>
    public class CarouselModel
    {
        public CarouselModel()
        {
            // Starts with an empty list so builders can add rows without null checks.
            this.Rows = new List<RowModel>();
        }

        public bool HasVisibleActions { get; set; }

        public bool IsEnabled { get; set; }

        public List<RowModel> Rows { get; set; }
    }
}
