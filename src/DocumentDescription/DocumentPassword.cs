/*
 * Three password holders: a base that only records whether a password was given, a single-text
 * password, and a username and password pair.
 */
using System;

namespace Fennovan.JalsaVel.DocumentDescription
{
	public class DocumentPassword
	{
		private readonly bool m_isSet;

		public bool IsSet { get { return m_isSet;} }

		public DocumentPassword()
		{
			m_isSet = false;
		}

		/// <summary>
		/// Subclasses pass true only from their value-taking constructors, so IsSet is true even
		/// when those values are empty.
		/// </summary>
		public DocumentPassword(bool isSet)
		{
			m_isSet = isSet;
		}
	}

	public class DocumentSimplePassword : DocumentPassword
	{
		private readonly string m_text;

		public string Text { get { return m_text; } }

		public DocumentSimplePassword() : base(false)
		{
			// The unset forms store empty strings rather than null.
			m_text = String.Empty;
		}

		public DocumentSimplePassword(string text) : base(true)
		{
			m_text = text;
		}
	}

	public class DocumentPassHashCredentials : DocumentPassword
	{
		private readonly string m_username;
		private readonly string m_password;

		public string Username { get { return m_username; } }

		public string Password { get { return m_password; } }

		public DocumentPassHashCredentials() : base(false)
		{
			m_username = String.Empty;
			m_password = String.Empty;
		}

		public DocumentPassHashCredentials(string username, string password) : base(true)
		{
			m_username = username;
			m_password = password;
		}
	}
}
