/*
 * Data contract for bookmark server replies. CloudService parses both update and read replies into
 * it and, after an update, queues SaveDate on the book's timestamp queue.
 */
using System.Runtime.Serialization;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
	[DataContract]
	public class PageResultToken
	{
		#region Implementation
		[DataMember(Name = "status")]
		public string Status { get; set; }

		[DataMember(Name = "serverLocation")]
		public double ServerLocation { get; set; }

		[DataMember(Name = "saveDate")]
		public long SaveDate { get; set; }

		[DataMember(Name = "deviceName")]
		public string DeviceName { get; set; }

        [DataMember(Name = "serverCfi")]
        public string Cfi { get; set; }
		#endregion
	}
}
