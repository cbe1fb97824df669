using System;
using talnerex.SPS.DataLayer;
using talnerex.SPS.WebUI.Components.Controls.Images;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
	public class SPSImageSelectorContextProvider : BaseImageSelectorContextProvider
	{
		public override string GenerateContext(ImageSelector imageSelector)
		{
			SPSImageSelector selector = imageSelector as SPSImageSelector;
			// Other selectors fall back to the base context.
			if (selector == null)
			{
				return base.GenerateContext(imageSelector);
			}
			// A class name takes precedence; the type is used only when no class is given, and an
			// unknown name throws.
			if (!string.IsNullOrEmpty(selector.SpsClass))
			{
				if (!SPSDataEngineSchemaReader.ClassExists(selector.SpsClass))
				{
					throw new ArgumentException(string.Format("Class {0} not found", selector.SpsClass));
				}
				// A class was specified, so we want the class icon
				return SPSDataEngineSchemaReader.ClassGetIDFromName(selector.SpsClass).ToString();
			}
			else
			{
				if (!SPSDataEngineSchemaReader.TypeExists(selector.SpsType))
				{
					throw new ArgumentException(string.Format("Type {0} not found", selector.SpsType));
				}
				// A type was specified, so we want the type icon
				return SPSDataEngineSchemaReader.TypeGetIDFromName(selector.SpsType).ToString();
			}
		}

		protected override string GetRelativeImagePath(string context)
		{
			// The context must be a Guid string, as GenerateContext produces; anything else makes
			// Guid.Parse throw.
			Guid conextRecognizer = Guid.Parse(context);
			if (SPSDataEngineSchemaReader.ClassExists(conextRecognizer))
			{
				// A class was provided as context
				return SPSDataEngineSchemaReader.ClassGetNameFromID(conextRecognizer);
			}
			if (SPSDataEngineSchemaReader.TypeExists(conextRecognizer))
			{
				// A type was provided as context
				return SPSDataEngineSchemaReader.TypeGetNameFromID(conextRecognizer);
			}
			return base.GetRelativeImagePath(context);
		}
	}
}
