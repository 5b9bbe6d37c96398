using GlobalSharedDataLib.GalmeTo.Models.Enums;
using NameSpaceMeetingPresenter;

namespace GalmeTo
{
    /// <summary>
    /// The stored description of one icon of a template layout: where it sits, how its label and
    /// images look, and what it does. It travels inside the layout's XML, so every public field
    /// is written under its own name. Images are raw bytes next to a Hash field of the same name.
    /// </summary>
    [Serializable]
    public class ClassIconObjectBase
    {
        public EnumDragDropType type;
        public EnumTouchControlAction Action;
        public int Value;
        public long TemplateID;
        public Guid guid = Guid.Empty;
        public Guid UniqueIdentifier = Guid.NewGuid();
        public string Name = string.Empty;
        public string Tag = string.Empty;
        public string TagGroup = string.Empty;
        public string TagUid = string.Empty;
        public string TagLanguage = string.Empty;
        public string TagVisibility = string.Empty;

        public int PositionX;
        public int PositionY;
        public int Width;
        public int Height;
        public AnchorStyle Anchors = AnchorStyle.None;
        public int IconAngle;

        public int LabelX;
        public int LabelY;
        public string CustomText = string.Empty;
        public int LabelColor = System.Drawing.Color.Black.ToArgb();
        public string LabelFontName = "Arial";
        public string LabelFontStyle = "Regular";
        public float LabelFontSize = 15;
        public int LabelFontAngle;
        public int LabelFontGlow;
        public EnumAllignment TextAllignment = EnumAllignment.Left;
        public int MaxLabelWidth;
        public bool UseMaxLabelWidth;
        public bool CrunchTxt;

        public bool UseActiveFont;
        public string ActiveLabelFontName = "Arial";
        public string ActiveLabelFontStyle = "Regular";
        public float ActiveLabelFontSize = 15;
        public int ActiveLabelFontGlow;
        public int ActiveLabelColor = System.Drawing.Color.Black.ToArgb();

        public byte[] IconImage;
        public byte[] IconImageHash;
        public byte[] IconActiveImage;
        public byte[] IconActiveImageHash;

        public bool ShowName = true;
        public bool ReplaceSeatName = true;
        public bool ReplaceIconGroup;
        public bool ReplaceIconDelegate;
        public bool Fill;
        public bool ClickRemovesDelegate;
        public bool TemplateCurrentControl = true;
        public bool TemplateAllControl;
        public bool TemplateOpenAppOnDevices;
        public EnumControlButtonActiveState defaultButtonState = EnumControlButtonActiveState.DefaultDefined;
        public EnumControlButtonEnabledState defaultButtonEnabledState = EnumControlButtonEnabledState.Enabled;

        public virtual void Dispose()
        {
        }
    }

    /// <summary>
    /// The edges an icon is anchored to, as bits of AnchorStyle. An icon anchored Horizontal
    /// (right) follows the right edge of a grown render, and stretches when also anchored Left;
    /// Vertical (bottom) and Top work the same way on the other axis.
    /// </summary>
    [Flags]
    public enum EnumAnchor
    {
        Top = 1,
        Vertical = 2,
        Left = 4,
        Horizontal = 8
    }
}
