/// <summary>
/// What IconObjectBase.Render is drawn for besides the template. Every caller passes null: the
/// icons draw from the template and the meeting state alone.
/// </summary>
internal sealed class RenderContext
{
}
