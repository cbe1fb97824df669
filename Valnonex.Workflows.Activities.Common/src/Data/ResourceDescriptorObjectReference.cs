/*
 * Object reference wrapping a ResourceDescriptor; ToString delegates to it and returns an empty
 * string when none is set.
 */
namespace Valnonex.Workflows.Activities.Common.Data
{
	public class ResourceDescriptorObjectReference:ObjectReference
	{
		public ResourceDescriptor ResourceDescriptor
		{
			get;
			set;
		}

		public override string ToString()
		{
			if (this.ResourceDescriptor == null)
			{
				return string.Empty;
			}

			return this.ResourceDescriptor.ToString();
		}
	}
}
