/*
 * Reads one sign-in option from an XML element. The method and type come from attributes and the
 * display name from the element text. A missing attribute leaves its field null. Hide is set for
 * methods that appear in a fixed list.
 */
using System;
using System.Xml.Linq;


namespace Fennovan.JalsaVel.Reader
{
    public class SignInMethodDescriptor
    {
        private readonly string m_method;
        private readonly string m_type;
        private readonly string m_name;
        private readonly bool m_hide;
        private static string[] s_removeMethods = new string[] { "anonymous", "Google" };


        public string Method
        {
            get { return m_method; }
        }
        public string Type
        {
            get { return m_type; }
        }
        public string Name
        {
            get { return m_name; }
        }
        public bool Hide
        {
            get { return m_hide; }
        }
        

        public SignInMethodDescriptor(XElement signInElement)
        {
            if (null == signInElement)
            {
                throw new ArgumentNullException("Parametr 'signInElement' should not be null.");
            }

            XAttribute methodAttr = signInElement.Attribute(@"method");
            if (null != methodAttr)
            {
                m_method = methodAttr.Value;
            }
            XAttribute typeAttr = signInElement.Attribute(@"type");
            if (null != typeAttr)
            {
                m_type = typeAttr.Value;
            }

            m_name = signInElement.Value;
            // Empty element text falls back to the method, so an element with method="X" and no
            // text gets the name X.
            if (string.IsNullOrEmpty(m_name))
            {
                m_name = m_method;
            }

            m_hide = false;
            foreach (string s in s_removeMethods)
            {
                // The match ignores case, so "GOOGLE" or "Anonymous" are hidden as well; a null
                // method matches no entry and stays visible.
                if (string.Compare(m_method, s, true) == 0)
                    m_hide = true;
            }
        }
    }
}
