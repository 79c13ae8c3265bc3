/*
 * A data contract that maps the JSON keys id, versionNumber, description, date, installerUrl and
 * assemblyVersion onto properties of a server message.
 */
using System.Runtime.Serialization;

namespace Fennovan.JalsaVel.NetMessaging
{
	[DataContract()]
	public class ServerMessage
	{
		[DataMember(Name = "id")]
		public long Id { get; set; }

		[DataMember(Name = "versionNumber")]
		public string Version { get; set; }

		[DataMember(Name = "description")]
		public string Description { get; set; }

		[DataMember(Name = "date")]
		public long Timestamp { get; set; }

		[DataMember(Name = "installerUrl")]
		public string InstallerUrl { get; set; }

		[DataMember(Name = "assemblyVersion")]
		public string AssemblyVersion { get; set; }
	}
}
