using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DeployLib
{
	public class SchemaDefinition
	{
		public enum RevisionNumber
		{
			Unchecked = -1,
			Unsupported = 0,
			V1,
			V2,
			V3,
			V4
		}

		public RevisionNumber Revision { get; set; }
	}
}
