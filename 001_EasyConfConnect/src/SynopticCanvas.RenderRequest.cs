using EasyConfConnect;
using NameSpaceSynopticEditor;

internal sealed partial class SynopticCanvas
{
	private sealed partial class RenderRequest
	{
		/// <summary>
		/// Takes the layout (a copy, merged with its reference layout), the handler and the
		/// renderer, builds the icon pairs, sizes the canvas and draws it; the bitmaps go to the
		/// rendered handlers. The canvas redraws at every later render size.
		/// </summary>
		public void Run()
		{
			lock (SynopticCanvas.syncRoot)
			{
				ClassTemplateLayout template = AppUtilities.XmlDeepCopy(layout);
				ClassTemplateLayout reference = TemplateHandler.Instance.GetReferenceTemplate(template);
				if (reference != null)
				{
					template.IconObjects.AddRange(AppUtilities.XmlDeepCopy(reference.IconObjects));
					template.TouchInactiveHash = reference.TouchInactiveHash;
					template.TouchActiveHash = reference.TouchActiveHash;
					template.TouchIconImageHash = reference.TouchIconImageHash;
					template.genericColorSettings = reference.genericColorSettings;
					template.IconPlusHash = reference.IconPlusHash;
					template.IconMinusHash = reference.IconMinusHash;
					template.TouchIconMultivoteAnswerHash = reference.TouchIconMultivoteAnswerHash;
					template.TouchIconVotingAnswerHash = reference.TouchIconVotingAnswerHash;
				}
				owner.currentLayout = template;
				owner.fallbackLayout = reference;
				owner.interactionHandler = handler;
				owner.iconRenderer = renderer;
				renderer.SetCurrentTemplate(template);
				owner.BuildIconPairs(template);
				TemplateHandler.Instance.RecalculateRenderSize();
				owner.Resize(TemplateHandler.Instance.RenderSize);
				TemplateHandler.Instance.RenderSizeChanged += owner.Resize;
			}
		}
	}
}
