/*
 * Builds a form-encoded request body from name/value pairs. CloudParameterSet joins each pair's
 * GenerateParamString output with '&' and encodes the result as UTF-8 bytes.
 */
using System;
using System.Linq;
using System.Text;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
	public class CloudParameter
	{
		readonly private string m_parameterName;
		readonly private string m_parameterValue;
		
		public CloudParameter(string paramName, string paramValue)
		{
			m_parameterName = paramName;
			m_parameterValue = paramValue;
		}

		/// <summary>
		/// Only the value is escaped, so a name must already be URL-safe; ("bookmark", "1 2")
		/// yields "bookmark=1%202".
		/// </summary>
		public string GenerateParamString()
		{
			return m_parameterName + "=" + Uri.EscapeDataString(m_parameterValue);
		}
	}
	
	public class CloudParameterSet
	{
		readonly private CloudParameter[] m_parameters;
	
		public CloudParameterSet(CloudParameter[] parameters)
		{
			m_parameters = parameters;
		}
		
		/// <summary>
		/// An empty parameter array returns null rather than an empty byte array.
		/// </summary>
		public byte[] GeneratePostData()
		{
			// First, right this as an ASCII string -- there should be no non-ascii characters in most of these parameters
			if (m_parameters.Length == 0)
				return null;

			StringBuilder builder = new StringBuilder();

			builder.Append(m_parameters[0].GenerateParamString());

			for (int i = 1; i < m_parameters.Length; ++i)
			{
				builder.Append("&");
				builder.Append(m_parameters[i].GenerateParamString());
			}

			return Encoding.UTF8.GetBytes(builder.ToString());
		}
	}
}
