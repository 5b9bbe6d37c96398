using System.Drawing;
using NameSpaceSynopticEditor;

namespace EasyConfConnect
{
    interface IMouseEventListener
    {
        void ControlClicked(ClassIconObjectPair clickedItem);
        void ControlScrolled(ClassIconObjectPair scrolledItem, int delta);
        /// <summary>
        /// Both current and previous points are supplied, so the movement between calls can be
        /// derived.
        /// </summary>
        void ControlDragged(ClassIconObjectPair draggedItem, Point locationInTemplate, Point previousLocationInTemplate);
    }
}
