using NameSpaceSynopticEditor;

namespace EasyConfConnect{
    /// <summary>
    /// Painter contract; each DrawIconObject call receives the Graphics to draw on.
    /// </summary>
    interface IClassIconObjectPainter
    {
        void DrawIconObject(Graphics g, ClassIconObjectPair iconObject);

        void SetCurrentTemplate(ClassTemplateLayout template);

        void StartDrawing();

        void EndDrawing();
    }
}
