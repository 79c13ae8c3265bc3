/*
 * Loads the list of sign-in vendors from a web service for an authorization dialog.
 * PopulateSignInDescriptors empties the list and starts a background task that downloads and
 * parses XML, keeps the sign-in methods not marked hidden, swaps the new list in and raises change
 * notifications for Vendors and AreSignInDescriptorsLoaded on the UI thread through the
 * dispatcher. On a failed request it shows a no-connection message and closes the dialog, which
 * needs AuthorizationDialogBox set beforehand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennovan.JalsaVel.Settings;
using System.Xml.Linq;
using Fennovan.JalsaVel.Reader;
using System.Net;
using Fennovan.JalsaVel.Controls;
using System.Windows.Threading;
using System.Threading.Tasks;

namespace Fennovan.JalsaVel.ViewModels
{
    public class AuthorizationViewModel : ViewModelBase
    {
        private static XNamespace s_adeptNamespace = "http://ns.adobe.com/adept";
        private List<SignInMethodDescriptor> m_signInDescriptors = new List<SignInMethodDescriptor>();

        public bool AreSignInDescriptorsLoaded
        {
            get
            {
                return m_signInDescriptors.Count > 0;
            }
        }

        public string[] Vendors
        {
            get
            {
                if (m_signInDescriptors == null)
                {
                    return (null);
                }

                // The array keeps the list's order, so a position chosen from Vendors is the index
                // GetSignInMethodDescriptor expects.
                return m_signInDescriptors.Select(s => s.Name).ToArray();
            }
        }

        public IAuthorizationDialogBox AuthorizationDialogBox
        {
            private get;
            set;
        }

        public AuthorizationViewModel(ViewModelLocator locator)
            : base(locator)
        {
        }

        public void PopulateSignInDescriptors(Dispatcher dispatcher)
        {
            m_signInDescriptors.Clear();
            
            // The dispatcher is passed as the task's state object, which RetrieveVendorList casts
            // back.
            Task t = new Task(RetrieveVendorList, dispatcher);
            t.Start();
        }

        public SignInMethodDescriptor GetSignInMethodDescriptor(int index)
        {
            // Out-of-range indexes, including any index while the list is still empty, give null
            // rather than throwing.
            if ( (index < 0) || (index >= m_signInDescriptors.Count) )
            {
                return (null);
            }

            return (m_signInDescriptors[index]);
        }

        private void RetrieveVendorList(object dispatcherObj)
        {
            Dispatcher dispatcher = (dispatcherObj as Dispatcher);
            if (dispatcher == null)
            {
                // This check runs before the try, so unlike the later errors it is not swallowed
                // and faults the task.
                throw new ArgumentException("The parameter 'dispatcherObj' must point to a valid Dispatcher object.");
            }

            try
            {
                // Use Web Request object to read from the AuthenticationServiceInfoUrl setting. The
                // list is filled here and then replaces the shown one, so the UI thread never
                // reads a list that this thread is changing.
                var signInDescriptors = new List<SignInMethodDescriptor>();
                var req = WebRequest.Create(App.GetString("AuthenticationServiceInfoUrl")) as HttpWebRequest;
                // The request goes through the system proxy settings.
                req.Proxy = WebRequest.GetSystemWebProxy();
                HttpWebResponse response = null;
                try
                {
                    response = req.GetResponse() as HttpWebResponse;
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        response.Close();
                        // Invoke blocks this worker thread until the dialog calls have run on the
                        // UI thread.
                        dispatcher.Invoke(new Action(DisplayNotConnectedDialogBox));
                        return;
                    }
                }
                catch (Exception)
                {
                    dispatcher.Invoke(new Action(DisplayNotConnectedDialogBox));
                    return;
                }

                // Turn data into an XML Document
                XDocument doc;
                using (response)
                {
                    doc = XDocument.Load(response.GetResponseStream());
                }

                // Loop through each sign-in method element and add the visible ones to the list
                var signInMethodsElement = doc.Root.Element(s_adeptNamespace + "signInMethods");
                if (signInMethodsElement == null)
                {
                    // Without a signInMethods element the method returns with no notification,
                    // leaving the list empty.
                    return;
                }

                foreach (var element in signInMethodsElement.Elements(s_adeptNamespace + "signInMethod"))
                {
                    if (element == null)
                    {
                        continue;
                    }

                    var descriptor = new SignInMethodDescriptor(element);
                    // Hidden methods are left out, so they get no entry in Vendors and no index in
                    // GetSignInMethodDescriptor.
                    if (descriptor.Hide)
                    {
                        continue;
                    }

                    signInDescriptors.Add(descriptor);
                }

                // Update the user interface
                m_signInDescriptors = signInDescriptors;
                // Exceptions from parsing or from here are dropped by the outer catch, which shows
                // no message and leaves the list empty unless the swap above already ran.
                dispatcher.Invoke(new Action(UpdateVendorList));
            }
            catch (Exception)
            {
            }
        }

        private void UpdateVendorList()
        {
            OnPropertyChanged("Vendors");
            OnPropertyChanged("AreSignInDescriptorsLoaded");
        }

        private void DisplayNotConnectedDialogBox()
        {
            AuthorizationDialogBox.DisplayNoInternetConnection();
            AuthorizationDialogBox.CloseDialog();
        }
    }
}
