using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using Fennovan.JalsaVel.NetMessaging;
using Xunit;

namespace Fennovan.JalsaVel.Tests
{
    /// <summary>
    /// The update-message list the message server sends.
    /// Not covered under Mono: MessageCenter itself (choosing the latest message and comparing its
    /// version with the running one). The type cannot even load: its m_libraryPage field is a
    /// PresentationFramework Page, its constructor reads App.GetString("MessageServerUrl") and the
    /// check reads PersistentSettings.
    /// </summary>
    public class MessagesTests
    {
        [Fact]
        public void MessageListReadsIntoServerMessagesWithTheirVersionsAndInstallers()
        {
            const string json = "[" +
                "{\"id\":1,\"versionNumber\":\"1.0\",\"description\":\"Old\",\"date\":1500000000000,\"installerUrl\":\"http://127.0.0.1/old.msi\",\"assemblyVersion\":\"1.0.0.0\"}," +
                "{\"id\":2,\"versionNumber\":\"9.1\",\"description\":\"New reader\",\"date\":1700000000000,\"installerUrl\":\"http://127.0.0.1/installer/new.msi\",\"assemblyVersion\":\"9.1.0.0\"}]";

            // The serializer MessageCenter makes for the reply.
            var serializer = new DataContractJsonSerializer(typeof(IEnumerable<ServerMessage>));
            ServerMessage[] messages = ((IEnumerable<ServerMessage>)serializer.ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(json)))).ToArray();

            Assert.Equal(2, messages.Length);
            Assert.Equal(1500000000000, messages[0].Timestamp);
            ServerMessage latest = messages[1];
            Assert.Equal(2, latest.Id);
            Assert.Equal(1700000000000, latest.Timestamp);
            Assert.Equal("9.1", latest.Version);
            Assert.Equal("New reader", latest.Description);
            Assert.Equal("http://127.0.0.1/installer/new.msi", latest.InstallerUrl);
            Assert.Equal("9.1.0.0", latest.AssemblyVersion);
        }
    }
}
