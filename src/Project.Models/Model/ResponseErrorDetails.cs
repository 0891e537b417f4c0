/*
 * Shapes an error response. Only members marked DataMember are serialized, so responseContent and
 * _errorMsg stay out of the output.
 */
using Project.Models.Functions;
using System.Runtime.Serialization;

namespace Project.Models.Model
{
	[DataContract]
	public class ResponseErrorDetails
	{
		private string responseText;
		private string _setError;

		[DataMember]
		public int statusCode { get; set; }

		[DataMember]
		public string displayMsg { get; set; }

		[DataMember]
		public string errorMsg { get; set; }


		/// <summary>
		/// content and responseContent share responseText. content applies ToBase64 on read and
		/// ToBase64ToString on write, and it reads null when the text is null or empty.
		/// </summary>
		[DataMember]
		public string content
		{
			get
			{
				if(!string.IsNullOrEmpty(responseText))
					return responseText.ToBase64();
				else
					return null;
			}
			set
			{
				responseText = string.IsNullOrEmpty(value) ? value : value.ToBase64ToString();
			}
		}

		public string responseContent
		{
			get
			{
				return responseText;
			}
			set
			{
				responseText = value;
			}
		}


		public string _errorMsg
		{
			get
			{
				return _setError;
			}
			set
			{
				_setError = value;
				errorMsg = AppSettingsGet.ProductionMode ? "Internal Server Error" : value;
			}
		}

		/// <summary>
		/// Ignores this instance and returns a new one with status 550. "MissingUser" maps to a
		/// fixed message even in production mode. The later errorMsg assignment overrides what the
		/// _errorMsg setter wrote; for example, it restores that message over "Internal Server
		/// Error".
		/// </summary>
		public ResponseErrorDetails ReturnResponse(string actualError = "")
		{
			if(actualError == "MissingUser")
			{
				actualError = "User details not found !";
			}
			else
			{
				actualError = AppSettingsGet.ProductionMode ? "Internal Server Error" : actualError;
			}

			return new ResponseErrorDetails() { statusCode = 550, displayMsg = "Something Went Wrong", _errorMsg = actualError, errorMsg = actualError };
		}
	}
}
