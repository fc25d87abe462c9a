/*
 * Holds a chat message with the Xamarin.Forms styling needed to show it: bubble and text colors,
 * layout options, and an optional image with its width and height on each side. The class is
 * internal to the assembly.
 */
using System;
using Xamarin.Forms;

namespace GroupDiscount.DataObjects
{
    class ChatMessageToDisplay
    {
        public String Username { get; set; }
        public String Message { get; set; }
        public Color color { get; set; }
        public Color textColor { get; set; }
        public LayoutOptions alignment { get; set; }
        public LayoutOptions location { get; set; }
        public ImageSource imageLeft { get; set; }
        public ImageSource imageRight { get; set; }
        public double widhtLeft { get; set; }
        public double heightLeft { get; set; }
        public double widhtRight { get; set; }
        public double heightRight { get; set; }
    }
}
