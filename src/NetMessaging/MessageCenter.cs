/*
 * Fetches a JSON list of server messages from the MessageServerUrl resource. When the newest
 * message names an assembly version above the running one, it becomes a ClientCommand run against
 * the UI dispatcher. CheckMessages starts the work on a background Task. InnerCheckMessages
 * throttles, fetches, selects the message and checks its version while holding a lock on the
 * instance, so overlapping checks run one after another. Automatic checks are skipped within
 * c_minimalCheckWindow minutes of the previous check, and when the newest timestamp is not above
 * the stored one. Manual checks bypass both filters and report each outcome through a message
 * posted to the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Threading;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.NetMessaging
{
    public class MessageCenter
    {
        /// <summary>
        /// Used as the minutes component of the throttle TimeSpan in InnerCheckMessages.
        /// </summary>
        private const int c_minimalCheckWindow = 60; // one hour
        /// <summary>
        /// Built once in the static constructor and shared by every instance.
        /// </summary>
        private static readonly DataContractJsonSerializer s_messageDeserializer;
        private readonly string m_messageServer;
        private readonly Dispatcher m_uiDispatcher;
        private readonly LibraryPage m_libraryPage;

        static MessageCenter()
        {
            s_messageDeserializer = new DataContractJsonSerializer(typeof(IEnumerable<ServerMessage>));
        }
        public MessageCenter(Dispatcher dispatcher, LibraryPage libraryPage)
        {
            m_uiDispatcher = dispatcher;
            m_libraryPage = libraryPage;
            m_messageServer = App.GetString("MessageServerUrl");
        }

        public void CheckMessages(bool isManualCheck)
        {
            // there's no point in checking if we don't have a server
            if (string.IsNullOrEmpty(m_messageServer))
            {
                return;
            }
            // The flag travels as the task's state object. The task is started and not awaited, so
            // CheckMessages returns at once.
            var checkMessages = new Task(InnerCheckMessages, isManualCheck);
            checkMessages.Start();
        }

        public void InnerCheckMessages(object isManualCheckObj)
        {
            // Convert.ToBoolean turns a null state into false, which would make the check
            // automatic.
            bool isManualCheck = Convert.ToBoolean(isManualCheckObj);
            ServerMessage latestMessage = null;
            lock (this)
            {
                if (!isManualCheck)
                {
                    // check is not manual, check the last time when we asked for messages
                    if (PersistentSettings.Instance.LastServerMessageCheck != null)
                    {
                        // Example: if the last check was 30 minutes ago, now minus 60 minutes is
                        // earlier than that time and the method returns. At 90 minutes ago it goes
                        // on.
                        if (DateTime.UtcNow.Subtract(new TimeSpan(0, c_minimalCheckWindow, 0)) <
                            PersistentSettings.Instance.LastServerMessageCheck.Value)
                        {
                            return;
                        }
                    }
                }

                // Recorded before the request, so a failed fetch still counts as a check for the
                // throttle.
                PersistentSettings.Instance.LastServerMessageCheck = DateTime.UtcNow;

                bool networkError;
                var serverMessages = GetServerMessages(out networkError);

                // A null list means either a request failure or an unreadable body. networkError
                // tells the two apart for the manual-check message.
                if (serverMessages == null)
                {
                    if (isManualCheck)
                    {
                        if (networkError)
                        {
                            m_uiDispatcher.BeginInvoke(new Action(DisplayNetworkErrorMessage));
                        }
                        else
                        {
                            m_uiDispatcher.BeginInvoke(new Action(DisplayNoUpdatesAvailableMessage));
                        }
                    }
                    return;
                }

                // find the latest message
                long mostRecentTimestamp = 0;

                // The strict comparison keeps the first of equal timestamps. Messages with a
                // timestamp of zero or less are never chosen, so an empty list or all non-positive
                // timestamps leave latestMessage null.
                foreach (var message in serverMessages)
                {
                    if (message.Timestamp > mostRecentTimestamp)
                    {
                        mostRecentTimestamp = message.Timestamp;
                        latestMessage = message;
                    }
                }

                if (!isManualCheck)
                {
                    // check is not manual, check the last time when we got a message
                    if (PersistentSettings.Instance.LastServerMessageTimestamp != null)
                    {
                        // An automatic check stops when the stored timestamp is equal to or newer
                        // than the newest one from the server.
                        if (PersistentSettings.Instance.LastServerMessageTimestamp.Value >= mostRecentTimestamp)
                        {
                            // we're up to date
                            return;
                        }
                    }
                }

                if (latestMessage == null)
                {
                    if (isManualCheck)
                    {
                        m_uiDispatcher.BeginInvoke(new Action(DisplayNoUpdatesAvailableMessage));
                    }
                    return;
                }

                // we got some message, set the timestamp as as the last message we got
                PersistentSettings.Instance.LastServerMessageTimestamp = latestMessage.Timestamp;

                Version messageVersion;
                // Version throws on a null or malformed string, and any such failure is treated as
                // no update being available.
                try
                {
                    // verify that the version is valid
                    messageVersion = new Version(latestMessage.AssemblyVersion);
                }
                catch (Exception)
                {
                    if (isManualCheck)
                    {
                        m_uiDispatcher.BeginInvoke(new Action(DisplayNoUpdatesAvailableMessage));
                    }
                    return;
                }

                var currentAssemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
                // Version compares component by component. A message version equal to or below the
                // running assembly's version is reported as up to date on manual checks.
                if (messageVersion <= currentAssemblyVersion)
                {
                    if (isManualCheck)
                    {
                        m_uiDispatcher.BeginInvoke(new Action(DisplayAppIsUpToDateMessage));
                    }
                    return;
                }
            }

            // if we got here, we need to display something
            var command = ClientCommand.CreateCommand(latestMessage, m_libraryPage);
            // The command is created and run after the lock is released, so it does not hold up
            // other checks.
            command.Execute(m_uiDispatcher);
        }

        /// <summary>
        /// Returns null with networkError set when the request fails. Returns null with
        /// networkError clear when the body cannot be deserialized into
        /// IEnumerable&lt;ServerMessage&gt;. The response is disposed by the using block.
        /// </summary>
        private IEnumerable<ServerMessage> GetServerMessages(out bool networkError)
        {
            networkError = false;
            WebRequest request = WebRequest.Create(m_messageServer);
            HttpWebRequest httpWebRequest = request as HttpWebRequest;

            HttpWebResponse response;
            try
            {
                response = httpWebRequest.GetResponse() as HttpWebResponse;
            }
            catch (Exception)
            {
                networkError = true;
                return null;
            }
            
            try
            {
                using (response)
                {
                    var serverMessages = s_messageDeserializer.ReadObject(response.GetResponseStream()) as IEnumerable<ServerMessage>;
                    return serverMessages;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void DisplayNoUpdatesAvailableMessage()
        {
            App.DisplaySimpleMessage("UpdateQueryEmptyTitle", "UpdateQueryEmptyMessage");
        }

        private void DisplayAppIsUpToDateMessage()
        {
            App.DisplaySimpleMessage("UpdateAppIsUpToDateTitle", "UpdateAppIsUpToDateMessage");
        }

        private void DisplayNetworkErrorMessage()
        {
            App.DisplaySimpleMessage("UpdateServerErrorTitle", "UpdateServerErrorMessage");
        }
    }
}
