using System.Collections.Generic;

namespace LanmeRo.Carousel
{
    /// <summary>
    /// One entry of a carousel row; the listener is optional.
    /// </summary>
    public class ItemModel
    {
        public ItemModel()
        {
            // Starts with an empty list so builders can add actions without null checks.
            this.Actions = new List<ActionModel>();
        }

        public string Title { get; set; }

        public string ImageURI { get; set; }

        public bool IsEnabled { get; set; }

        public bool IsLocked { get; set; }

        public IActivityListener ItemListener { get; set; }

        public List<ActionModel> Actions { get; set; }
    }
}
