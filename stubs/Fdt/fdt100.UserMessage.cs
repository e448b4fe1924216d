// Stand-in for the FDT 1.2 user message schema (Jigfdt.fdt100): the message a DTM shows through the frame and its answer.
namespace Jigfdt.fdt100
{
    using System.Collections.Generic;

    public enum MessageType
    {
        INFORMATION,
        WARNING,
        ERROR,
        QUESTION
    }

    public enum MessageButtons
    {
        OK,
        OK_CANCEL,
        YES_NO,
        YES_NO_CANCEL
    }

    public enum MessageDefault
    {
        BUTTON1,
        BUTTON2,
        BUTTON3
    }

    public enum ResultMessage
    {
        OK_PRESSED,
        CANCEL_PRESSED,
        YES_PRESSED,
        NO_PRESSED
    }

    public class TextLine
    {
        public string String { get; set; }
    }

    public class FDTUserMessage
    {
        public string Title { get; set; }

        public List<TextLine> TextLine { get; set; }

        public MessageButtons MessageButtons { get; set; }

        public MessageType MessageType { get; set; }

        public MessageDefault MessageDefault { get; set; }
    }
}
