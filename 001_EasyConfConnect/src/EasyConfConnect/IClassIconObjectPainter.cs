using NameSpaceSynopticEditor;

namespace EasyConfConnect{
    interface IClassIconObjectPainter
    {
        void DrawIconObject(CoreGraphics.CGContext g, ClassIconObjectPair iconObject);

        void SetCurrentTemplate(ClassTemplateLayout template);

        void StartDrawing();

        void EndDrawing();
    }
}
